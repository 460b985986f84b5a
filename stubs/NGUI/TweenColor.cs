// Stand-in for NGUI's TweenColor: tweens the colour of the widget on the object (or under it).
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	// Held here when the object has no widget.
	Color mColor = Color.white;

	UIWidget widget
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			return w != null ? w : GetComponentInChildren<UIWidget>();
		}
	}

	public Color value
	{
		get { UIWidget w = widget; return w != null ? w.color : mColor; }
		set { UIWidget w = widget; if (w != null) w.color = value; else mColor = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.FinishIfInstant(duration);
		return comp;
	}
}
