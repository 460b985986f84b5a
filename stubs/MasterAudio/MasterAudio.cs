// Stand-in for Master Audio's MasterAudio: finds a child group by name and plays one of its variations; nothing is audible.
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
	static MasterAudio instance;

	public static MasterAudio Instance
	{
		get { return instance; }
	}

	public static Transform InstanceTransform
	{
		get { return instance == null ? null : instance.transform; }
	}

	// The scene's AudioListener; without one, the Master Audio object stands in.
	public static Transform listenerTrans
	{
		get
		{
			var listener = FindObjectOfType<AudioListener>();
			return listener != null ? listener.transform : InstanceTransform;
		}
	}

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
	{
		MasterAudioGroup group = FindGroup(sType);
		if (group == null)
			return null;

		var result = new PlaySoundResult();
		var variations = group.GetComponentsInChildren<SoundGroupVariation>();
		var candidates = new System.Collections.Generic.List<SoundGroupVariation>();
		foreach (var v in variations)
			if (variationName == null || v.name == variationName)
				candidates.Add(v);
		if (candidates.Count == 0)
			return result;

		var variation = candidates[Random.Range(0, candidates.Count)];
		AudioSource source = variation.audio;
		if (source != null)
		{
			source.volume = group.isMuted ? 0f : volumePercentage;
			source.Play();
		}
		result.ActingVariation = variation;
		result.SoundPlayed = true;
		return result;
	}

	public static void MuteGroup(string sType)
	{
		var group = FindGroup(sType);
		if (group != null)
			group.isMuted = true;
	}

	public static void UnmuteGroup(string sType)
	{
		var group = FindGroup(sType);
		if (group != null)
			group.isMuted = false;
	}

	static MasterAudioGroup FindGroup(string sType)
	{
		if (instance == null)
			return null;
		foreach (var group in instance.GetComponentsInChildren<MasterAudioGroup>())
			if (group.name == sType)
				return group;
		return null;
	}
}
