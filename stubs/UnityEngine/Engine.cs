// Not a Unity type: the host's handle on the stand-in engine. Engine.Frame(dt) runs one frame the way
// Unity orders it (Start, FixedUpdate + physics, Update, coroutines, LateUpdate, end of frame, destroy);
// Engine.Reset() clears everything between boots; messages are found by name and cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static float fixedAccumulator;

		public static bool QuitRequested { get; private set; }
		static bool inFrame, quitSent;

		// Runs one frame of deltaTime seconds (unscaled).
		public static void Frame(float deltaTime)
		{
			inFrame = true;
			Time.BeginFrame(deltaTime);
			RunStarts();
			fixedAccumulator += Time.deltaTime;
			float scaled = Time.deltaTime;
			int steps = 0;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && steps++ < 50)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				Physics.Step(Time.fixedDeltaTime);
			}
			Time.deltaTime = scaled;
			RunStarts();
			Broadcast("Update");
			ResumeCoroutines(Coroutine.Wait.Frame);
			Broadcast("LateUpdate");
			Renderer.UpdateVisibility();
			ResumeCoroutines(Coroutine.Wait.EndOfFrame);
			DestroyPending();
			Input.EndFrame();
			inFrame = false;
			if (QuitRequested) SendQuit();
		}

		// As in Unity, a quit asked for during a frame takes effect when the frame ends.
		public static void Quit()
		{
			QuitRequested = true;
			if (!inFrame) SendQuit();
		}

		static void SendQuit()
		{
			if (quitSent) return;
			quitSent = true;
			Broadcast("OnApplicationQuit");
		}
		public static void SendApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }
		public static void SendApplicationFocus(bool focused) { Broadcast("OnApplicationFocus", focused); }

		// Destroys every object and resets time, input and the engine's state.
		public static void Reset()
		{
			foreach (var go in gameObjects.ToArray())
				if (!go.destroyed && go.transform.parentRaw == null) DestroyNow(go);
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			fixedAccumulator = 0f;
			QuitRequested = false;
			inFrame = quitSent = false;
			Time.Reset();
			Input.Reset();
			Physics.Reset();
			Resources.Reset();
			Social.Reset();
			SystemInfo.ForgetId();
		}

		// Lifecycle ---------------------------------------------------------------------------

		internal static void ComponentAdded(Component c)
		{
			if (c is Behaviour b)
			{
				behaviours.Add(b);
				if (c.go.activeInHierarchy) Wake(b);
			}
		}

		static void Wake(Behaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Invoke(b as MonoBehaviour, "Awake", null, false);
			}
			if (b.enabledRaw && !b.destroyed && b.go.activeInHierarchy) Invoke(b as MonoBehaviour, "OnEnable", null, false);
		}

		// Called by Instantiate for a new tree: registers its behaviours and wakes the active ones.
		internal static void Activate(GameObject root)
		{
			var all = new List<Behaviour>();
			CollectBehaviours(root, all, true);
			behaviours.AddRange(all);
			if (root.activeInHierarchy) ActiveChanged(root, true);
		}

		// The behaviours of go and its children; without includeInactive, children switched off themselves are skipped.
		static void CollectBehaviours(GameObject go, List<Behaviour> into, bool includeInactive)
		{
			foreach (var c in go.components) if (c is Behaviour b && !b.destroyed) into.Add(b);
			foreach (var ch in go.transform.children.ToArray())
				if (includeInactive || ch.go.activeSelf) CollectBehaviours(ch.go, into, includeInactive);
		}

		// The object's active-in-hierarchy state changed: OnEnable/Awake or OnDisable down the active part of the tree.
		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			var list = new List<Behaviour>();
			CollectBehaviours(go, list, false);
			foreach (var b in list)
			{
				if (b.destroyed || b.go.activeInHierarchy != nowActive) continue;
				if (nowActive) Wake(b);
				else
				{
					if (b.awoken && b.enabledRaw) Invoke(b as MonoBehaviour, "OnDisable", null, false);
					(b as MonoBehaviour)?.StopAllCoroutines();
				}
			}
			foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
				if (ps.gameObject.activeInHierarchy == nowActive) ps.ActiveChanged(nowActive);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (var b in behaviours.ToArray())
				{
					if (b.started || !b.awoken || b.destroyed || !b.enabledRaw || !b.go.activeInHierarchy) continue;
					b.started = true;
					any = true;
					Invoke(b as MonoBehaviour, "Start", null, false);
				}
				if (!any) break;
			}
		}

		static void Broadcast(string message, object arg = null)
		{
			foreach (var b in behaviours.ToArray())
				if (b.started && !b.destroyed && b.enabledRaw && b.go.activeInHierarchy)
					Invoke(b as MonoBehaviour, message, arg, arg != null);
		}

		static void ResumeCoroutines(Coroutine.Wait phase)
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.wait == phase || (phase == Coroutine.Wait.Frame && (c.wait == Coroutine.Wait.Time && Time.time >= c.resumeTime ||
				    c.wait == Coroutine.Wait.Other && c.waitingOn == null && (c.awaiting == null || c.awaiting.IsDone))))
					c.Step();
			}
			coroutines.RemoveAll(c => c.done);
		}

		// Destruction ---------------------------------------------------------------------------

		internal static void ScheduleDestroy(Object obj, float at) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, at)); }

		static void DestroyPending()
		{
			if (pendingDestroy.Count == 0) return;
			var due = pendingDestroy.FindAll(p => p.Value <= Time.time);
			pendingDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) if (!p.Key.destroyed) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go) DestroyTree(go, true);
			else if (obj is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
			else if (obj is Component c) DestroyComponent(c);
			else obj.destroyed = true;
		}

		static void DestroyTree(GameObject go, bool detach)
		{
			foreach (var ch in go.transform.children.ToArray()) DestroyTree(ch.go, false);
			foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
			if (detach) go.transform.SetParentRaw(null);
			go.transform.destroyed = true;
			go.destroyed = true;
			gameObjects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b)
			{
				if (b.awoken && b.enabledRaw && b.go.activeInHierarchy) Invoke(b as MonoBehaviour, "OnDisable", null, false);
				(b as MonoBehaviour)?.StopAllCoroutines();
				if (b.awoken) Invoke(b as MonoBehaviour, "OnDestroy", null, false);
				behaviours.Remove(b);
			}
			c.destroyed = true;
			c.go.components.Remove(c);
		}

		// Messages ---------------------------------------------------------------------------

		sealed class Receiver { public MethodInfo none, one; }
		static readonly Dictionary<Type, Dictionary<string, Receiver>> receivers = new Dictionary<Type, Dictionary<string, Receiver>>();

		static Receiver Find(Type type, string name)
		{
			lock (receivers)
			{
				if (!receivers.TryGetValue(type, out var byName)) receivers[type] = byName = new Dictionary<string, Receiver>();
				if (byName.TryGetValue(name, out var r)) return r;
				for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						int n = m.GetParameters().Length;
						if (r == null) r = new Receiver();
						if (n == 0 && r.none == null) r.none = m;
						else if (n == 1 && r.one == null) r.one = m;
					}
				if (r != null && r.none == null && r.one == null) r = null;
				byName[name] = r;
				return r;
			}
		}

		// Calls the named message on a behaviour; logs what it throws. Returns whether it has one.
		internal static bool Invoke(MonoBehaviour target, string name, object arg, bool hasArg)
		{
			if (ReferenceEquals(target, null)) return false;
			var r = Find(target.GetType(), name);
			if (r == null) return false;
			MethodInfo m = hasArg && r.one != null ? r.one : r.none ?? r.one;
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				var pt = m.GetParameters()[0].ParameterType;
				args = new[] { arg != null && pt.IsInstanceOfType(arg) ? arg : (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			try
			{
				var result = m.Invoke(target, args);
				if (result is IEnumerator e && !target.destroyed) target.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return true;
		}
	}
}
