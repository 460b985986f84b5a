// Stand-in for NGUI's UICamera: keeps the mouse and touches from the engine's Input, and delivers OnPress,
// OnClick and the other event messages by name. It does no hit-testing: the host names the object to click,
// and a held touch or button counts as pressed on the camera's own object.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public GameObject current;
		public GameObject pressed;
	}

	// The touch or mouse button of the event being delivered, else the last one held down.
	public static MouseOrTouch currentTouch;

	static MouseOrTouch[] mMouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
	static Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	public static MouseOrTouch GetMouse(int button) { return mMouse[button]; }

	public static MouseOrTouch GetTouch(int id)
	{
		MouseOrTouch touch;
		if (!mTouches.TryGetValue(id, out touch))
		{
			touch = new MouseOrTouch();
			mTouches.Add(id, touch);
		}
		return touch;
	}

	// Sends a message to an active object, as NGUI delivers its events.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// The host's click: OnPress(true), OnPress(false) and OnClick on the object, with currentTouch pressed on it.
	// An inactive object, or one whose collider is off, is not clicked; returns whether it was.
	public static bool Click(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;

		MouseOrTouch touch = currentTouch ?? GetMouse(0);
		GameObject pressed = touch.pressed;
		GameObject current = touch.current;
		currentTouch = touch;
		touch.pressed = go;
		touch.current = go;
		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		touch.pressed = pressed;
		touch.current = current;
		return true;
	}

	void Update()
	{
		Dictionary<int, MouseOrTouch> held = new Dictionary<int, MouseOrTouch>();
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch t = Input.GetTouch(i);
			MouseOrTouch touch = GetTouch(t.fingerId);
			bool down = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
			Hold(touch, t.position, down);
			held[t.fingerId] = touch;
			if (down) currentTouch = touch;
		}
		// Touches no longer reported are gone, as in NGUI.
		mTouches = held;

		Vector2 mouse = Input.mousePosition;
		for (int button = 0; button < mMouse.Length; ++button)
		{
			bool down = Input.GetMouseButton(button);
			Hold(mMouse[button], mouse, down);
			if (down) currentTouch = mMouse[button];
		}
	}

	void Hold(MouseOrTouch touch, Vector2 pos, bool down)
	{
		touch.delta = pos - touch.pos;
		touch.pos = pos;
		touch.pressed = down ? gameObject : null;
		touch.current = down ? gameObject : null;
	}
}
