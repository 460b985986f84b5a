using System.Linq;
using UnityEngine;

/// <summary>
/// Sets Audio Source priorities based on how loud they are at the audio listener.
/// </summary>
public static class AudioPrioritizer {
	public const int MaxAudibleAudioSources = 255;

	/// <summary>
	/// Unity treats a lower number as more important.
	/// </summary>
	private const int LowestPriority = 16;
	private const int HighestPriority = 128;

	/// <summary>
	/// 2D audio sources are given the highest priority.
	/// </summary>
	public static void Set2dSoundPriority(AudioSource source) {
		source.priority = LowestPriority;
	}

	/// <summary>
	/// The rest of the audio sources are given a priority based on how much they contribute to the audio listener.
	/// </summary>
	/// <param name="source">The audio source which is given a priority based on how much it contributes to the audio listener where the lower the number, the higher the priority</param>
	public static void Set3dPriority(AudioSource source) {
		float dist = Vector3.Distance(source.transform.position, MasterAudio.listenerTrans.position);
		float vol;

		if (source.rolloffMode == AudioRolloffMode.Logarithmic) {
		 	vol = source.volume / Mathf.Max(source.minDistance, dist - source.minDistance);
		}
		else if (source.rolloffMode == AudioRolloffMode.Linear) {
			vol = Mathf.Lerp(source.volume, 0, Mathf.Max(0, dist - source.minDistance) / (source.maxDistance - source.minDistance));
		}
		else {
			vol = Mathf.Lerp(source.volume, 0, Mathf.Max(0, dist - source.minDistance) / (source.maxDistance - source.minDistance));
		}

		if (!source.loop) {
			// Played percentage runs 0 to 100, so a finished one-shot counts at a tenth of its
			// volume.
			vol = Mathf.Lerp(vol, vol * 0.1f, AudioUtil.GetAudioPlayedPercentage(source) * 0.01f);
		}
		
		// InverseLerp clamps, so a volume of 1 or more maps to 16 and 0 maps to 128; a volume of
		// 0.5 gives (int)72.
		source.priority = (int) Mathf.Lerp(LowestPriority, HighestPriority, Mathf.InverseLerp(1f, 0f, vol));
	}
}
