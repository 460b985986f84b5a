// Stand-in for NGUI's UIBasicSprite, UISprite, UIAtlas and UISpriteData: sprites hold their sprite name and
// fill; art is a blank placeholder, so an atlas has every sprite name asked of it.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	UIAtlas mAtlas = UIAtlas.blank;
	string mSpriteName;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	public override Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : null; } }

	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null && !string.IsNullOrEmpty(mSpriteName) ? mAtlas.GetSprite(mSpriteName) : null;
	}
}

public class UIAtlas
{
	// The atlas of a sprite nobody gave one.
	internal static readonly UIAtlas blank = new UIAtlas();

	// A blank stand-in for the atlas image.
	public Texture texture = new Texture2D(1024, 1024);

	readonly Dictionary<string, UISpriteData> mSprites = new Dictionary<string, UISpriteData>();

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		UISpriteData sprite;
		if (!mSprites.TryGetValue(name, out sprite))
		{
			sprite = new UISpriteData { name = name };
			mSprites.Add(name, sprite);
		}
		return sprite;
	}
}

public class UISpriteData
{
	public string name;
	public int x;
	public int y;
	public int width;
	public int height;
}
