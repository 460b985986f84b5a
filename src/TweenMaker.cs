using UnityEngine;

/// <summary>
/// Static factory of NGUI tweens: each method starts a tween with UITweener.Begin, overrides
/// from/to, delay and method, and sometimes reshapes the tween's animationCurve; callWhenFinished
/// is always turned off.
/// </summary>
public class TweenMaker
{
	public const float defaultTweenDuration = 0.6f;		//main GUI
	public const float defaultTweenMove = 1500;			//main GUI
	public const float defaultTweenMoveInGamePanel = 1500;      //ingame

	private const float defaultTweenDurationShort = 0.3f;

    //Custom curve 1: Elastic Out - 2/22/15
    public static void easeElasticOut(AnimationCurve curve)
    {
		// Replaces the first and last existing keys and adds keys in between, so the curve passed
		// in must already hold at least one key; keys stay sorted by time, which is why the end
		// key is addressed as length - 1 after the adds.
		curve.MoveKey(0, createKeyframe(0f, 0.001610279f, 3.928483f, 3.928483f, 10));
		curve.AddKey(createKeyframe(0.2695788f, 1.060646f, 0f, 0f, 0));
		curve.AddKey(createKeyframe(0.4179266f, 0.9500823f, 0f, 0f, 0));
		curve.AddKey(createKeyframe(0.5652968f, 1.029231f, 0f, 0f, 0));
		curve.AddKey(createKeyframe(0.7100141f, 0.9794687f, 0.3733282f, 0.3733282f, 0));
		curve.AddKey(createKeyframe(0.8421234f, 1.004973f, -0.3266788f, -0.3266788f, 0));
		curve.MoveKey(curve.length - 1, createKeyframe(1f, 1.00161f, -0.02129927f, -0.02129927f, 10));
    }

    //Custom curve 2: Back In - 10/27/14
    public static void easeBackIn(AnimationCurve curve)
    {
		// The first key sits at a slightly negative time; the keys at 0 and just after it give a
		// tiny dip below zero before the rise to 1, the back-in overshoot.
		curve.MoveKey(0, createKeyframe(-0.001216694f, 0.0038989f, 0.7546263f, 0.7546263f, 0));
		curve.AddKey(createKeyframe(0f, 0f, -0.3490381f, -0.3490381f, 10));
		curve.AddKey(createKeyframe(0.001180637f, 0.00295918f, -4.065368f, -4.065368f, 0));
		curve.AddKey(createKeyframe(0.001467776f, 0.00179262f, -0.2523455f, -0.2523455f, 0));
		curve.AddKey(createKeyframe(0.7960491f, 0.4184352f, 2.327213f, 2.327213f, 0));
		curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 2.851494f, 2.851494f, 10));
    }
	
    //Custom curve 3: Back Out - 10/27/14
    public static void easeBackOut(AnimationCurve curve)
    {
		curve.MoveKey(0, createKeyframe(0f, 0f, 3.407159f, 3.407159f, 0));
		curve.AddKey(createKeyframe(0.3729719f, 0.9164931f, 1.123705f, 1.123705f, 0));
		curve.AddKey(createKeyframe(0.6599169f, 1.047673f, 0f, 0f, 0));
		// This key lands just past time 1, so it becomes the last key; the MoveKey below then
		// moves it back to exactly (1, 1) with flat tangents.
		curve.AddKey(createKeyframe(1.001101f, 1.000056f, 0f, 0f, 0));
		curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 0f, 0f, 0));		
    }
	
    //Custom curve 4: Cubic In Out - 3/12/15
    public static void easeCubicInOut(AnimationCurve curve)
    {
		curve.MoveKey(0, createKeyframe(0f, 0f, 0f, 0f, 0));
		curve.AddKey(createKeyframe(0.4001361f, 0.2100957f, 1.585482f, 1.585482f, 0));
		curve.AddKey(createKeyframe(0.60114f, 0.7868699f, 1.677561f, 1.677561f, 0));
		curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 0f, 0f, 0));		
    }
	
	//Custom curve: Strong in
	public static void easeStrongIn(AnimationCurve curve) {
		// Only adds keys and keeps whatever start and end keys the curve already had, so the final
		// shape depends on the curve passed in.
		curve.AddKey(0.9f, 0.65f);
		curve.AddKey(0.65f, 0.19999999f);
		curve.AddKey(0.19999999f, 0.01999998f);
	}
	
    //Custom curve 5: Strong out - 6/14/15
    public static void easeStrongOut(AnimationCurve curve)
    {
		curve.AddKey(0.1f, 0.35f);
		// Uses defaultTweenDurationShort (0.3) as a key time, not as a duration: the curve reaches
		// 0.8 at 30% of the tween.
		curve.AddKey(defaultTweenDurationShort, 0.8f);
		curve.MoveKey(curve.length - 1, createKeyframe(1f, 1f, 0.07f, 0.07f, 0));
    }
    
    //A quick-use function to create a Keyframe and specify the tangents and tangent mode. For internal use. 
	//You would think a constructor like this should exist but it doesn't.
	private static Keyframe createKeyframe(float time, float val, float tangentIn, float tangentOut, int weightMode)
	{
		Keyframe key = new Keyframe(time, val, tangentIn, tangentOut);
		// weightMode is written into tangentMode; callers pass 0 or 10.
		key.tangentMode = weightMode;
		return key;
	}


	//==================GUI Animations=================
	//This function binds together all of TweenPosition and easing curve
	//This uses Ease Strong Out curve
	public static TweenPosition PanelInner(GameObject go, Vector3 targetPos, float screenHeight = defaultTweenMove)
	{
		//Start from top
		TweenPosition tween = TweenPosition.Begin(go, defaultTweenDuration, targetPos);
		// Places the panel screenHeight above its target before the first frame, e.g. target y 0
		// with the default 1500 starts at y 1500, so it never flashes at the target.
		Vector3 sPos = new Vector3(targetPos.x, targetPos.y + screenHeight, targetPos.z);
		go.transform.localPosition = sPos;
		tween.from = sPos;
		tween.delay = 0;
		// Linear method so the custom curve alone shapes the motion.
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Curve 5: Strong Out
		TweenMaker.easeStrongOut(tween.animationCurve);
		return tween;
	}
	//End from the top
	//This uses Ease Strong In curve
	public static TweenPosition PanelOuter(GameObject go, Vector3 panelorg, float screenHeight = defaultTweenMove)
	{
		//Start from targetpos
		TweenPosition tween = TweenPosition.Begin(go, defaultTweenDuration, panelorg);
		//End position from top of screen
		tween.to = new Vector3(panelorg.x, panelorg.y + screenHeight, panelorg.z);
		tween.delay = 0;
		// EaseIn is applied together with the Strong In curve below.
		tween.method = UITweener.Method.EaseIn;
		tween.callWhenFinished = false;
		//Strong In
		TweenMaker.easeStrongIn(tween.animationCurve);
		return tween;
	}

	//Tween animation for panels
	//This uses Elastic Out curve
	public static TweenScale PopInner(GameObject go, float duration = 0.5f)
	{
		//Start from small
		TweenScale tween = TweenScale.Begin(go, duration, Vector3.one);
		// Starts the pop at 0.3 scale on x and y, using the short duration constant as the start
		// scale; z stays 1.
		tween.from = new Vector3(defaultTweenDurationShort, defaultTweenDurationShort, 1f);
		tween.delay = 0;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Curve 1: Elastic Out
		TweenMaker.easeElasticOut(tween.animationCurve);
		return tween;
	}
	//zoom out quickly
	//This uses Ease In curve
	public static TweenScale PopOuter(GameObject go, float duration = 0.5f)
	{
		//Start from normal
		TweenScale tween = TweenScale.Begin(go, duration, Vector3.zero);
		tween.from = Vector3.one;
		//small target
		tween.delay = 0;
		// No custom curve is set here; the tween keeps its current animationCurve and relies on
		// the EaseIn method.
		tween.method = UITweener.Method.EaseIn;
		tween.callWhenFinished = false;
		//Default Curve 2: Ease In
		return tween;
	}

	//background, tooltip tween function
	//This uses Linear curve
    public static TweenAlpha BackgroundInner(UIWidget go)
    {
		TweenAlpha tween = TweenAlpha.Begin(go.gameObject, defaultTweenDurationShort, 1f);
		Color c = go.color;
		// Sets the widget fully transparent at once so the fade starts from 0 rather than its
		// current alpha.
		c.a = 0f;
		go.color = c;
		tween.from = 0f;
		tween.delay = 0;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		return tween;
    }
	//fade out back-and-forth
	//This uses Linear curve
    public static TweenAlpha BackgroundOuter(UIWidget go)
    {
		TweenAlpha tween = TweenAlpha.Begin(go.gameObject, defaultTweenDurationShort, 1f);
		// Begin targets alpha 1 and is then redirected to 0, so the fade starts from whatever from
		// value Begin set.
		tween.to = 0f;
		tween.delay = 0;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		return tween;		
    }

	//small tween animation when button is pressed
	//This uses Elastic Out curve
	public static TweenScale ButtonPress(GameObject obj)
	{
		// Shrinks to 90% on x and y; the two-argument Vector3 leaves z at 0.
		TweenScale tween = TweenScale.Begin(obj, defaultTweenDurationShort, new Vector3(.9f, .9f));
		tween.from = Vector3.one;
		tween.delay = 0;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Elastic Out
		TweenMaker.easeElasticOut(tween.animationCurve);
		return tween;
	}

	//small tween animation when button is pressed
	//This uses Elastic Out curve
	public static TweenScale ButtonClick(GameObject go)
	{
		TweenScale tween = TweenScale.Begin(go, defaultTweenDurationShort, Vector3.one);
		tween.from = new Vector3(.8f, .8f, 1f);
		tween.delay = 0;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Elastic Out
		TweenMaker.easeElasticOut(tween.animationCurve);
		return tween;
	}




	//==================INGAME animations=============
	//this tween plays when StartAnimationCombo is called
	//TweenScale + TweenPosition + TweenAlpha
	public static TweenScale InGameComboInner(GameObject go, float zoomscale = 2f)
	{
		TweenScale tween = TweenScale.Begin(go, defaultTweenDuration, new Vector3(1f, 1f, 1f));
		//zoom in A LOT
		tween.from = new Vector3(zoomscale, zoomscale, 1f);
		tween.delay = 0;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Elastic Out
		TweenMaker.easeElasticOut(tween.animationCurve);
		return tween;
	}
	public static TweenPosition InGameComboOuterPosition(GameObject go)
	{
		// Offsets are absolute local positions, so the combo object should rest at the parent's
		// origin.
		TweenPosition tween = TweenPosition.Begin(go, 0.2f, new Vector3(0f, 60f, 0f));
		//move up 60 pixel
		tween.from = Vector3.zero;
		// Waits 0.5 seconds, about the length of the combo pop, before rising and fading; the
		// alpha tween uses the same delay and 0.2 duration so both run together.
		tween.delay = 0.5f;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Strong In
		TweenMaker.easeStrongIn(tween.animationCurve);
		return tween;
	}
	public static TweenAlpha InGameComboOuterAlpha(GameObject go)
	{
		TweenAlpha tween = TweenAlpha.Begin(go, 0.2f, 0f);
		//fade color
		tween.from = 1f;
		tween.delay = 0.5f;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Strong In
		TweenMaker.easeStrongIn(tween.animationCurve);
		return tween;
	}

	//this tween plays when Balloon object is shown
	public static TweenScale BalloonInner(GameObject go)
	{
		TweenScale tween = TweenScale.Begin(go, 0.5f, new Vector3(1f, 1f, 1f));
		//scale from 0 to 1
		go.transform.localScale = new Vector3(0f, 0f, 1f);
		tween.from = new Vector3(0f, 0f, 1f);
		tween.delay = 0;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//small zoom
		easeElasticOut(tween.animationCurve);
		return tween;
	}
	//this tween plays when Balloon object is hidden
	//you could also call this "burst the balloon"
	public static TweenScale BalloonOuter(GameObject go)
	{
		TweenScale tween = TweenScale.Begin(go, 0.2f, new Vector3(1f, 1f, 1f));
		//shrink to nothing
		tween.to = new Vector3(0f, 0f, 1f);
		// Keeps the balloon visible for one second before it shrinks over 0.2 seconds.
		tween.delay = 1f;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//quick tween
		easeStrongIn(tween.animationCurve);
		return tween;
	}
	
	//tween animation for if player performs 20 combo or more
	public static TweenPosition InGameRecordInner(GameObject go, Vector3 vorg)
	{
		TweenPosition tween = TweenPosition.Begin(go, 0.5f, vorg);
		//move off screen
		Vector3 sPos = new Vector3(vorg.x - 250f, vorg.y, vorg.z);
		go.transform.localPosition = sPos;
		tween.from = sPos;
		tween.delay = 0f;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//slide in
		easeStrongOut(tween.animationCurve);
		return tween;
	}
	//end animation for new record
	public static TweenPosition InGameRecordOuter(GameObject go, Vector3 vorg)
	{
		//Start from targetpos
		TweenPosition tween = TweenPosition.Begin(go, 0.5f, vorg);
		//End position to the left
		tween.to = new Vector3(vorg.x - 250f, vorg.y, vorg.z);
		tween.delay = 1f;
		tween.method = UITweener.Method.EaseIn;
		tween.callWhenFinished = false;
		//Strong In
		easeStrongIn(tween.animationCurve);
		return tween;
	}

	//tween animation for tutorial point
	public static TweenPosition TutorialPointInner(GameObject go, Vector3 vorg)
	{
		TweenPosition tween = TweenPosition.Begin(go, 0.5f, vorg);
		// Copies vorg, so the pointer starts exactly at its resting position.
		Vector3 sPos = new Vector3(vorg.x, vorg.y, vorg.z);
		go.transform.localPosition = sPos;
		//move back-and-forth
		Vector3 endpos = sPos;
		// PingPong bounces between 10 units above the resting point and the resting point,
		// repeating until stopped.
		endpos.y += 10f;
		tween.from = endpos;
		tween.style = UITweener.Style.PingPong;
		tween.method = UITweener.Method.EaseInOut;
		tween.callWhenFinished = false;
		return tween;
	}
	public static TweenAlpha TutorialPointOuter(GameObject go, float delay)
	{
		TweenAlpha tween = TweenAlpha.Begin(go, 0.2f, 0f);
		UISprite us = go.GetComponent<UISprite>();
		if (us != null) {
			// Refills a partly filled sprite so the fade-out shows the whole image.
			us.fillAmount = 1f;
		}
		//fade from alpha = 1
		tween.from = 1f;
		tween.delay = delay;
		tween.method = UITweener.Method.Linear;
		tween.callWhenFinished = false;
		//Strong In
		easeStrongIn(tween.animationCurve);
		return tween;
	}
}
