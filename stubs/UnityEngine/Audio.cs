// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener: hold their settings and play state
// on the game clock; no sound is made.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int frequency { get; set; } = 44100;
		public int channels { get; set; } = 2;
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		float startedAt = -1f;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public int priority { get; set; } = 128;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float panLevel { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

		public float time
		{
			get
			{
				if (startedAt < 0f || clip == null) return 0f;
				float t = (Time.time - startedAt) * pitch;
				return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
			}
			set { startedAt = Time.time - value; }
		}
		public bool isPlaying
		{
			get { return startedAt >= 0f && clip != null && (loop || (Time.time - startedAt) * pitch < clip.length); }
		}
		public void Play() { startedAt = Time.time; }
		public void Play(ulong delay) { Play(); }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
		public void Stop() { startedAt = -1f; }
		/// <summary>
		/// Does nothing, so time and isPlaying keep advancing, unlike Unity, which halts playback
		/// until resumed.
		/// </summary>
		public void Pause() { }
	}
}
