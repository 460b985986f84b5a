// Stand-in for Unity's legacy animation (Animation, AnimationState, AnimationClip) and AnimationCurve/Keyframe:
// clips play on the game clock and only keep their state; curves are evaluated for real (Hermite, by tangents).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public int tangentMode { get; set; }
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) : this()
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> list = new List<Keyframe>();
		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return list.ToArray(); }
			set { list = new List<Keyframe>(value ?? new Keyframe[0]); list.Sort((a, b) => a.time.CompareTo(b.time)); }
		}
		public int length { get { return list.Count; } }
		public Keyframe this[int index] { get { return list[index]; } }

		// Returns the new key's index, or -1 when a key already sits at that time.
		public int AddKey(Keyframe key)
		{
			if (list.Exists(k => k.time == key.time)) return -1;
			int i = 0;
			while (i < list.Count && list[i].time < key.time) i++;
			list.Insert(i, key);
			return i;
		}
		// Adds a key with smooth tangents (the slope between its neighbours; flat at the ends).
		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i > 0 && i < list.Count - 1)
			{
				var k = list[i];
				k.inTangent = k.outTangent = (list[i + 1].value - list[i - 1].value) / (list[i + 1].time - list[i - 1].time);
				list[i] = k;
			}
			return i;
		}
		// Replaces the key at index; returns its index after re-sorting.
		public int MoveKey(int index, Keyframe key)
		{
			for (int j = 0; j < list.Count; j++) if (j != index && list[j].time == key.time) return index;
			list.RemoveAt(index);
			return AddKey(key);
		}
		public void RemoveKey(int index) { list.RemoveAt(index); }

		public float Evaluate(float time)
		{
			int n = list.Count;
			if (n == 0) return 0f;
			// Outside the key range this stub always clamps to the end values and ignores
			// preWrapMode and postWrapMode, unlike Unity, which also loops or ping-pongs there.
			if (n == 1 || time <= list[0].time) return list[0].value;
			if (time >= list[n - 1].time) return list[n - 1].value;
			int i = 1;
			while (list[i].time < time) i++;
			Keyframe a = list[i - 1], b = list[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float t = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; } = true;
	}

	public class AnimationState
	{
		internal float startedAt = -1f;
		internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public bool enabled { get { return startedAt >= 0f; } set { if (!value) startedAt = -1f; else if (startedAt < 0f) startedAt = Time.time; } }
		public float time
		{
			// Time is the elapsed game time times the current speed, so a later speed change
			// rescales time already played, unlike Unity, which advances it frame by frame.
			get { return startedAt < 0f ? 0f : (Time.time - startedAt) * speed; }
			set { startedAt = Time.time - (speed != 0f ? value / speed : 0f); }
		}
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		internal bool playing
		{
			get
			{
				if (startedAt < 0f) return false;
				var mode = wrapMode != WrapMode.Default ? wrapMode : clip != null ? clip.wrapMode : WrapMode.Default;
				return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever || time < length;
			}
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool isPlaying { get { return states.Exists(s => s.playing); } }

		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
		public int GetClipCount() { return states.Count; }

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState(clip, newName));
			if (this.clip == null) this.clip = clip;
		}
		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }

		public bool Play() { return clip != null && Play(states.Find(s => s.clip == clip)?.name ?? ""); }
		public bool Play(string animation)
		{
			var st = this[animation];
			if (st == null) return false;
			foreach (var s in states) if (s != st) s.startedAt = -1f;
			st.startedAt = Time.time;
			return true;
		}
		/// <summary>
		/// The mode is ignored and every other state stops, unlike Unity, where StopSameLayer
		/// leaves other layers playing.
		/// </summary>
		public bool Play(string animation, PlayMode mode) { return Play(animation); }
		public void CrossFade(string animation) { Play(animation); }
		/// <summary>
		/// Switches at once without blending, unlike Unity, which fades over fadeLength.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public bool IsPlaying(string name) { var s = this[name]; return s != null && s.playing; }
		public void Stop() { foreach (var s in states) s.startedAt = -1f; }
		public void Stop(string name) { var s = this[name]; if (s != null) s.startedAt = -1f; }
		/// <summary>
		/// Does nothing, unlike Unity, which applies the current animated values to the object.
		/// </summary>
		public void Sample() { }
	}
}
