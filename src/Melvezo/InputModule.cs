using System;
using UnityEngine;

namespace Melvezo
{
	// Turns key presses into messages named with the boxed KeyCode, and applies sleep timeout requests.
	public class InputModule : Module
	{
		public class KeyDowned : MessageBase
		{
		}

		public class KeyUpped : MessageBase
		{
		}

		public class RequestSetSleepTimeout : MessageBase
		{
			public int sleepTimeout;
		}

		static readonly KeyCode[] s_keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

		public override void Update()
		{
			// Escape is also the Android back key.
			for (int i = 0; i < s_keys.Length; ++i)
			{
				KeyCode key = s_keys[i];
				if (Input.GetKeyDown(key))
					GameSystem.Dispatch(new KeyDowned(), key, this);
				if (Input.GetKeyUp(key))
					GameSystem.Dispatch(new KeyUpped(), key, this);
			}
		}

		[Handler]
		public void Handler_RequestSetSleepTimeout(RequestSetSleepTimeout msg)
		{
			Screen.sleepTimeout = msg.sleepTimeout;
		}
	}
}
