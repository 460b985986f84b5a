// Stand-in for 2D Toolkit's tk2dSpriteFromTexture: holds its texture and scale; ForceBuild marks it built; draws nothing.
using UnityEngine;

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public Vector3 scale = Vector3.one;
	public bool built;

	public void Clear()
	{
		texture = null;
		built = false;
	}

	public void ForceBuild()
	{
		built = texture != null;
	}
}
