// Stand-in for NGUI's UIInput: holds its text; runs onChange when it changes and onSubmit on Submit.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	// The input running its delegates.
	public static UIInput current;

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			Run(onChange);
		}
	}

	// NGUI 3's older name of value.
	public string text { get { return value; } set { this.value = value; } }

	public void Submit() { Run(onSubmit); }

	void Run(List<EventDelegate> list)
	{
		UIInput before = current;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = before;
		}
	}
}
