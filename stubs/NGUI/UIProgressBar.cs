// Stand-in for NGUI's UIProgressBar and UISlider: hold a value from 0 to 1 and run onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	// The bar running its onChange delegates.
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (mValue == v) return;
			mValue = v;
			UIProgressBar before = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = before;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
	// NGUI 3's older name of value.
	public float sliderValue { get { return value; } set { this.value = value; } }
}
