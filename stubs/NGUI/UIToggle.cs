// Stand-in for NGUI's UIToggle: holds its state, flips it on click and runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	// The toggle running its onChange delegates.
	public static UIToggle current;

	// The checkmark, shown while the toggle is on.
	public UIWidget activeSprite;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive;

	public bool value { get { return mIsActive; } set { Set(value); } }

	void OnClick()
	{
		if (enabled) value = !value;
	}

	void Set(bool state)
	{
		if (mIsActive == state) return;
		mIsActive = state;

		if (activeSprite != null)
		{
			if (gameObject.activeInHierarchy) TweenAlpha.Begin(activeSprite.gameObject, 0.15f, state ? 1f : 0f);
			else activeSprite.alpha = state ? 1f : 0f;
		}

		// As in NGUI, a change made inside another toggle's onChange does not fire its own.
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = null;
		}
	}
}
