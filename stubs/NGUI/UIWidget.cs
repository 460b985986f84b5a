// Stand-in for NGUI's UIWidget: holds colour, alpha and size; draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	Color mColor = Color.white;
	int mWidth = 100;
	int mHeight = 100;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }

	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }

	public virtual Vector2 localSize { get { return new Vector2(width, height); } }

	public virtual Texture mainTexture
	{
		get { return null; }
		set { throw new System.NotImplementedException(GetType() + " has no mainTexture setter"); }
	}

	// The nearest panel at or above the widget.
	public UIPanel panel
	{
		get
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				UIPanel p = t.GetComponent<UIPanel>();
				if (p != null) return p;
			}
			return null;
		}
	}

	// Bounds in the widget's own space, centred on it.
	public Bounds CalculateBounds()
	{
		Vector2 size = localSize;
		return new Bounds(Vector3.zero, new Vector3(size.x, size.y, 0f));
	}

	// Nothing is drawn, so the size is left as it is.
	public virtual void MakePixelPerfect() { }
}
