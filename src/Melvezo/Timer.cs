using UnityEngine;

namespace Melvezo
{
	public class Timer
	{
		public float m_fStart;

		public Timer()
		{
			Reset();
		}

		public float Elapsed
		{
			get
			{
				// Uses real time, so it keeps counting while time scale is zero or paused.
				return Time.realtimeSinceStartup - m_fStart;
			}
		}

		public void Reset()
		{
			m_fStart = Time.realtimeSinceStartup;
		}
	}
}
