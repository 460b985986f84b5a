// Stand-in for UnityEngine.MonoBehaviour and its coroutines (yield null/0, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate, a nested Coroutine, AsyncOperation/WWW); Engine runs them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonCopied] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (destroyed || go == null || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			coroutines.Add(c);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in coroutines.ToArray()) if (c.routine == routine) c.Stop();
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
		public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	// Something a coroutine can wait for until it is done (AsyncOperation, WWW).
	internal interface IAwaitable { bool IsDone { get; } }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Time, EndOfFrame, FixedUpdate, Other, Done }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal Wait wait;
		internal float resumeTime;
		internal Coroutine waitingOn;
		internal IAwaitable awaiting;
		readonly List<Coroutine> waiters = new List<Coroutine>();
		bool running;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
		internal bool done { get { return wait == Wait.Done; } }

		// Runs the routine to its next yield and records what it waits for.
		internal void Step()
		{
			if (done || running) return;
			if (owner.destroyed || !owner.go.activeInHierarchy) { Stop(); return; }
			running = true;
			bool more;
			try { more = routine.MoveNext(); }
			catch (System.Exception e) { Debug.LogException(e); more = false; }
			finally { running = false; }
			if (done) return;
			if (!more) { Stop(); return; }
			object y = routine.Current;
			waitingOn = null; awaiting = null;
			if (y is WaitForSeconds ws) { wait = Wait.Time; resumeTime = Time.time + ws.seconds; }
			else if (y is WaitForEndOfFrame) wait = Wait.EndOfFrame;
			else if (y is WaitForFixedUpdate) wait = Wait.FixedUpdate;
			else if (y is Coroutine c)
			{
				if (c.done) { wait = Wait.Frame; return; }
				wait = Wait.Other; waitingOn = c; c.waiters.Add(this);
			}
			else if (y is IAwaitable a) { wait = Wait.Other; awaiting = a; }
			else if (y is IEnumerator e)
			{
				var nested = owner.StartCoroutine(e);
				if (nested == null || nested.done) { wait = Wait.Frame; return; }
				wait = Wait.Other; waitingOn = nested; nested.waiters.Add(this);
			}
			else wait = Wait.Frame;
		}

		internal void Stop()
		{
			if (done) return;
			wait = Wait.Done;
			owner.coroutines.Remove(this);
			foreach (var w in waiters.ToArray()) if (w.waitingOn == this) w.Step();
			waiters.Clear();
		}
	}
}
