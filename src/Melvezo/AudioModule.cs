/*
 * Plays audio through two lookups: an event name maps to a clip name, and the clip name maps to an
 * AudioSource. Configure fills both tables from the children of one scene object. Effect and BGM
 * message handlers pass their names to PlaySoundByEvent and PlayBGM. Only one background track is
 * tracked, and starting a new one stops the previous one.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Melvezo
{
	public class AudioModule : Module
	{
		[System.Serializable]
		public class GroupConfig
		{
			public bool isShuffle = false;
			public bool isAutoNextWhenEnd = false;
			public bool isResuming = false;
			public bool is3DSpaceSound = false;
			public bool isLoop = false;
			public int playMaxCount = 0;
		}
		class Group
		{
			public List<AudioClip> audioClipList = new List<AudioClip>();
		}

		/// <summary>
		/// Keys are child object names from Configure and values are their clip names, so several
		/// events may point at the same clip.
		/// </summary>
		public Dictionary<string, string> m_audioEventTable = new Dictionary<string,string>();
		/// <summary>
		/// Keyed by clip name, so events whose children share a clip name resolve to a single
		/// AudioSource entry.
		/// </summary>
		public Dictionary<string, AudioSource> m_audioSourceTable = new Dictionary<string, AudioSource>();

		public string m_currentSoundEvent;
		public AudioSource m_currentSound;

		public string m_currentBGMEvent;
		public AudioSource m_currentBGM;
		
		public override void Update()
		{
		}
		public override void OnRegistered()
		{
		}

		public class Effect : MessageBase
		{	// PARAM : AudioName(String)
			public float volume = 1;
		}
		[Handler]
		public void Handler_SoundEvent(Effect message)
		{
			// A message whose First is not a string is ignored.
			string effectName = message.First as string;
			if (effectName != null)
			{
				PlaySoundByEvent(effectName);
			}
		}

		public class BGM : MessageBase
		{	// PARAM : AudioName(String)
			/// <summary>
			/// Defaults to true and is passed straight to PlayBGM, where it sets the source's loop
			/// flag.
			/// </summary>
			public bool isLoop = true;
		}
		[Handler]
		public void Handler_BGMEvent(BGM message)
		{
			string bgmName = message.First as string;
			if (bgmName != null)
			{
				PlayBGM(bgmName, message.isLoop);
			}
		}



		// Mono API
		public bool PlaySound(string audioName)
		{
			AudioSource audioSource = m_audioSourceTable.GetOrDefault(audioName);
			if (audioSource == null) return false;

			audioSource.Play();
			return true;
		}
		public bool PlaySoundByEvent(string eventName)
		{
			string clipGroup = m_audioEventTable.GetOrDefault(eventName);
			if (clipGroup == null) return false;

			return PlaySound(clipGroup);
		}

		public bool PlayBGM(string eventName, bool isLoop = true)
		{
			string clipGroup = m_audioEventTable.GetOrDefault(eventName);
			if (clipGroup == null) return false;

			AudioSource audioSource = m_audioSourceTable.GetOrDefault(clipGroup);
			if (audioSource == null) return false;

			// If either lookup above fails, the method returns before this point and the current
			// BGM keeps playing.
			if (m_currentBGM != null)
				m_currentBGM.Stop();
			m_currentBGM = audioSource;
			m_currentBGM.loop = isLoop;
			m_currentBGM.Play();
			// Stores the event name, not the clip name it resolved to.
			m_currentBGMEvent = eventName;
			return true;
		}

		public void Configure(string rootPath, string rootName)
		{
			GameObject root = GameObjectEx.Find(rootPath, rootName, false);
			if (root == null)
			{
				Debug.LogError("AudioModule.Configure(): Can't find " + rootPath + "/" + rootName);
				return;
			}
			Transform rootTransform = root.transform;
			// Only direct children are scanned, and children without an AudioSource or clip are
			// skipped.
			for (int i = 0; i < rootTransform.childCount; ++i)
			{
				Transform child = rootTransform.GetChild(i);
				AudioSource source = child.GetComponent<AudioSource>();
				if (source == null) continue;
				if (source.clip == null) continue;

				string key = child.name;
				string value = source.clip.name;

				// On a repeated child name only the first child is kept, and later ones are logged
				// and skipped.
				if (m_audioEventTable.AddIfNotExist(key, value) == false)
				{
					Debug.LogWarning("AudioModule.Configure(): " + key + " Duplicated");
					continue;
				}

				m_audioSourceTable.AddIfNotExist(value, source);
			}
		}
		public void Reset()
		{
			// The tables and the BGM reference are cleared, but the source that is playing is not
			// stopped.
			m_audioEventTable.Clear();
			m_audioSourceTable.Clear();
			m_currentBGMEvent = null;
			m_currentBGM = null;
		}
	}
}
