using UnityEngine;
using System.Collections.Generic;

namespace Melvezo
{
	// 디버그 로그 버퍼(최근 줄)와 감시값 표
	public class DebugSystem
	{
		public delegate void LogAdded_Handler(string text);
		public static event LogAdded_Handler LogAdded;
		public static event System.Action LogCleared;

		/// <summary>
		/// Usable before Initialize, with room for 200 lines.
		/// </summary>
		public static DebugSystem Instance = new DebugSystem(200);
		public static Dictionary<string, string> Watches = new Dictionary<string, string>();

		private static bool unityLogInstalled;

		private int maxLines;
		private List<string> lines = new List<string>();

		private DebugSystem(int maxLines) {
			this.maxLines = maxLines;
		}

		public static void Initialize(int maxLines) {
			// Drops every kept line; LogCleared lets views empty themselves.
			Instance = new DebugSystem(maxLines);
			if(LogCleared != null) LogCleared();
		}

		// Unity's log lines are kept too; Log then goes through Unity's log.
		public static void InstallUnityLogHandler() {
			if(unityLogInstalled) return;
			unityLogInstalled = true;
			// Reads Instance on each line, so lines go to the buffer made by a later Initialize.
			Application.logMessageReceived += (string condition, string stackTrace, LogType type) => { Instance.Add(condition); };
		}

		public static void Log(string text) {
			if(unityLogInstalled) {
				// The installed Unity handler stores the line, so adding it here as well would
				// keep it twice.
				Debug.Log(text);
			}
			else {
				Instance.Add(text);
			}
		}

		public int LogCount { get { return lines.Count; } }

		public IEnumerable<string> Logs { get { return lines; } }

		// 0 is the newest line.
		public string LatestLine(int index) {
			// index must be below LogCount.
			return lines[lines.Count - 1 - index];
		}

		private void Add(string text) {
			lines.Add(text);
			if(lines.Count > maxLines) {
				// The oldest line goes first, so at most maxLines are kept.
				lines.RemoveAt(0);
			}
			if(LogAdded != null) LogAdded(text);
		}
	}
}
