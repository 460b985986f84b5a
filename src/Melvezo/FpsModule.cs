using UnityEngine;

namespace Melvezo
{
	// Measures the frame rate over half-second windows.
	public class FpsModule : Module
	{
		const float Interval = 0.5f;

		// Frames per second of the last finished window.
		public float Fps;

		// True on the frame a new Fps value was measured.
		public bool Updated;

		int m_frames;
		float m_elapsed;

		public override void Update()
		{
			Updated = false;
			++m_frames;
			m_elapsed += Time.unscaledDeltaTime;
			if (m_elapsed < Interval)
				return;

			Fps = m_frames / m_elapsed;
			Updated = true;
			m_frames = 0;
			m_elapsed = 0f;
		}
	}
}
