// Stand-in for 2D Toolkit's tk2dBaseSprite/tk2dSprite: holds the name of the sprite set on it; draws nothing.
// A sprite is drawn by the MeshRenderer beside it, which it requires, so it is added with it.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public string spriteName;

	public void SetSprite(string spriteName)
	{
		this.spriteName = spriteName;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}
