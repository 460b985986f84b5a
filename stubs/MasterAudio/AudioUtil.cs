// Stand-in for Master Audio's AudioUtil: how far a source has played through its clip, in percent.
using UnityEngine;

public static class AudioUtil
{
	public static float GetAudioPlayedPercentage(AudioSource source)
	{
		if (source == null || source.clip == null || source.clip.length <= 0f)
			return 0f;
		return source.time / source.clip.length * 100f;
	}
}
