// Stand-in for 2D Toolkit's tk2dBaseSprite/tk2dSprite: holds the name of the sprite set on it; draws nothing.
using UnityEngine;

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
