// Stand-in for UnityEngine.ParticleSystem: plays, pauses and stops on the game clock and keeps its
// settings; no particles are made. Plays when its object becomes active if playOnAwake.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing, paused;
		float elapsed, lastTime;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public float startLifetime { get; set; } = 5f;
		public float startDelay { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public bool enableEmission { get; set; } = true;
		/// <summary>
		/// Only 1 or 0 here, not a real particle count as in Unity.
		/// </summary>
		public int particleCount { get { return isPlaying && emissionRate > 0f ? 1 : 0; } }

		void Advance()
		{
			if (playing && !paused) elapsed += (Time.time - lastTime) * playbackSpeed;
			lastTime = Time.time;
		}

		public float time
		{
			get { Advance(); return loop ? (duration > 0f ? elapsed % duration : 0f) : Mathf.Min(elapsed, duration); }
			set { Advance(); elapsed = value; }
		}
		public bool isPlaying { get { Advance(); return playing && !paused && (loop || elapsed < duration + startLifetime); } }
		public bool isPaused { get { return playing && paused; } }
		public bool isStopped { get { return !playing; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			Advance();
			if (!playing || !paused) elapsed = 0f;
			playing = true; paused = false;
			if (withChildren) foreach (var c in Children()) c.Play(false);
		}
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			Advance();
			if (playing) paused = true;
			if (withChildren) foreach (var c in Children()) c.Pause(false);
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			Advance();
			playing = paused = false;
			if (withChildren) foreach (var c in Children()) c.Stop(false);
		}
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			if (withChildren) foreach (var c in Children()) c.Clear(false);
		}
		public void Simulate(float t) { elapsed += t; }
		/// <summary>
		/// Emits nothing here; Unity emits count particles at once.
		/// </summary>
		public void Emit(int count) { }

		ParticleSystem[] Children()
		{
			var all = GetComponentsInChildren<ParticleSystem>(true);
			return System.Array.FindAll(all, p => p != this);
		}

		// Called when the object becomes active or inactive in the hierarchy.
		internal void ActiveChanged(bool active)
		{
			if (active && playOnAwake) Play(false);
			else if (!active) { playing = paused = false; }
		}
	}
}
