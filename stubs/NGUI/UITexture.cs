// Stand-in for NGUI's UITexture: holds its texture; draws nothing.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	Texture mTexture;

	public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
