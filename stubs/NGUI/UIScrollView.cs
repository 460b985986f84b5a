// Stand-in for NGUI's UIScrollView: holds its momentum and returns to its start position on ResetPosition;
// nothing drags it.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public Vector3 currentMomentum { get; set; }

	bool mHasStart;
	Vector3 mStart;

	void Awake()
	{
		mHasStart = true;
		mStart = transform.localPosition;
	}

	public void ResetPosition()
	{
		currentMomentum = Vector3.zero;
		if (mHasStart) transform.localPosition = mStart;
	}

	// A press stops the view; with no drag there is no momentum to carry on release either.
	public void Press(bool pressed)
	{
		currentMomentum = Vector3.zero;
	}
}
