// Stand-in for NGUI's TweenAlpha: tweens the alpha of the widget or panel on the object (or under it).
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	// Held here when the object has no widget or panel.
	float mAlpha = 1f;

	UIRect rect
	{
		get
		{
			UIRect r = GetComponent<UIRect>();
			return r != null ? r : GetComponentInChildren<UIRect>();
		}
	}

	public float value
	{
		get { UIRect r = rect; return r != null ? r.alpha : mAlpha; }
		set { UIRect r = rect; if (r != null) r.alpha = value; else mAlpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.FinishIfInstant(duration);
		return comp;
	}
}
