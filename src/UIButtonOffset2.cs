using UnityEngine;

/// <summary>
/// Moves the button's children by an offset while the button is pressed, like NGUI's
/// UIButtonOffset, for every child. RefreshTweenTarget takes the children's current positions as
/// their rest positions, for when code has moved them.
/// </summary>
public class UIButtonOffset2 : MonoBehaviour
{
	public Vector3 pressed = new Vector3(2f, -2f, 0f);
	public float duration = 0.2f;

	Transform[] targets;
	Vector3[] restPositions;

	void Start()
	{
		RefreshTweenTarget();
	}

	public void RefreshTweenTarget()
	{
		Transform t = transform;
		targets = new Transform[t.childCount];
		restPositions = new Vector3[t.childCount];
		for (int i = 0; i < t.childCount; ++i)
		{
			targets[i] = t.GetChild(i);
			restPositions[i] = targets[i].localPosition;
		}
	}

	void OnPress(bool isPressed)
	{
		if (!enabled || targets == null)
			return;

		for (int i = 0; i < targets.Length; ++i)
		{
			if (targets[i] == null)
				continue;
			Vector3 to = isPressed ? restPositions[i] + pressed : restPositions[i];
			TweenPosition.Begin(targets[i].gameObject, duration, to).method = UITweener.Method.EaseInOut;
		}
	}
}
