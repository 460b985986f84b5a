// Stand-in for UnityEngine.Debug: log lines go to standard output ("Warning: "/"Error: "/"Exception: "
// prefixes) and to Application's log callbacks; drawing calls do nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		static readonly object gate = new object();
		/// <summary>
		/// Always true here, while Unity's is false in non-development player builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		internal static void Write(LogType type, string message, string stackTrace)
		{
			string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error || type == LogType.Assert ? "Error: " : type == LogType.Exception ? "Exception: " : "";
			lock (gate) Console.Out.WriteLine(prefix + message);
			Application.Report(message, stackTrace ?? "", type);
		}

		public static void Log(object message) { Write(LogType.Log, Str(message), null); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString(), exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
		public static void Break() { }

		static string Str(object o) { return o == null ? "Null" : o.ToString(); }
	}
}
