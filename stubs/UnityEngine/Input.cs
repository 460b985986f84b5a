// Stand-in for UnityEngine.Input (keys, one touch, mouse, acceleration) fed by the host between frames:
//   Input.SetKeyDown(KeyCode k)    - k goes down for one frame: GetKeyDown and GetKey true that frame, GetKeyUp the next.
//   Input.SetTouch(Vector2 screen) - one touch for one frame: touchCount 1, GetTouch(0)/touches (phase Began),
//                                    mousePosition, GetMouseButtonDown(0)/GetMouseButton(0); GetMouseButtonUp(0) the next frame.
//   Input.acceleration             - settable device tilt (default (0, 0, -1), lying flat).
// Engine.Frame clears the one-frame state at the end of each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<Touch> touchList = new List<Touch>();
		static bool mouseDown, mouseUp;

		public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);
		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool anyKey { get { return down.Count > 0 || mouseDown; } }
		public static bool anyKeyDown { get { return anyKey; } }

		public static void SetKeyDown(KeyCode key) { down.Add(key); }
		public static void SetTouch(Vector2 position)
		{
			touchList.Add(new Touch { fingerId = touchList.Count, position = position, phase = TouchPhase.Began, tapCount = 1 });
			mousePosition = position;
			mouseDown = true;
		}

		public static bool GetKey(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		/// <summary>
		/// Only button 0 can ever be pressed in this stub.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
		/// <summary>
		/// Always 0 in this stub. Unity returns the axis value from its input settings and throws
		/// for an unknown axis name.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }

		public static int touchCount { get { return touchList.Count; } }
		public static Touch[] touches { get { return touchList.ToArray(); } }
		public static Touch GetTouch(int index) { return touchList[index]; }

		internal static void EndFrame()
		{
			up.Clear(); up.UnionWith(down); down.Clear();
			mouseUp = mouseDown; mouseDown = false;
			touchList.Clear();
		}

		internal static void Reset()
		{
			down.Clear(); up.Clear(); touchList.Clear();
			mouseDown = mouseUp = false;
			mousePosition = Vector3.zero;
			acceleration = new Vector3(0f, 0f, -1f);
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Slash = 47,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		LeftShift = 304, RightShift = 303, LeftControl = 306, RightControl = 305, LeftAlt = 308, RightAlt = 307,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}
}
