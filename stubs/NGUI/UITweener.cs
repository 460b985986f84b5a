// Stand-in for NGUI's UITweener: moves a value from its start to its end over its duration on the frames,
// then calls its onFinished delegates.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
	public enum Style { Once, Loop, PingPong }

	// The tween running its onFinished delegates.
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve = DefaultCurve();
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	// Not in stock NGUI (it has a string there): the code only sets it to false.
	public bool callWhenFinished;

	bool mStarted;
	float mDelayLeft;
	float mFactor;
	// Direction of play: +1 forward, -1 reverse.
	float mSign = 1f;

	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

	static AnimationCurve DefaultCurve()
	{
		return new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	}

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			return;
		}

		mFactor += (duration > 0f ? delta / duration : 1f) * mSign;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mSign = -mSign;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor - Mathf.Floor(-mFactor);
				mSign = -mSign;
			}
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			Finish();
		}
		else Sample(mFactor, false);
	}

	// Runs onFinished with current set to this tween. Delegates added while it runs are kept for the next finish.
	void Finish()
	{
		if (current != null) return;
		current = this;
		List<EventDelegate> ran = onFinished;
		onFinished = new List<EventDelegate>();
		try
		{
			EventDelegate.Execute(ran);
		}
		finally
		{
			foreach (EventDelegate ed in ran)
				if (ed != null && !ed.oneShot && !onFinished.Contains(ed)) onFinished.Add(ed);
			current = null;
		}
	}

	// Applies the value at the given point (0 = start, 1 = end), shaped by method and animationCurve.
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		if (method == Method.EaseIn) val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
		else if (method == Method.EaseOut) val = Mathf.Sin(0.5f * Mathf.PI * val);
		else if (method == Method.EaseInOut) val = val - Mathf.Sin(val * 2f * Mathf.PI) / (2f * Mathf.PI);
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mSign = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	// Back to the start of the current direction, with the delay to wait again.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mSign < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	// Adds the tween to the object if it has none, and starts it over from the beginning.
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mSign = 1f;
		comp.style = Style.Once;
		comp.animationCurve = DefaultCurve();
		comp.enabled = true;
		return comp;
	}

	// Ends a zero-length tween at once, as a subclass's Begin does.
	protected void FinishIfInstant(float duration)
	{
		if (duration > 0f) return;
		Sample(1f, true);
		enabled = false;
	}
}
