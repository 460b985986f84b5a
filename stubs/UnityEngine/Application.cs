// Stand-in for UnityEngine.Application: data folder from the setting WATERTOSS_DATA, OpenURL and
// screenshots logged, Quit through Engine, level loads that load nothing (the host may hook LevelLoader),
// and log callbacks (RegisterLogCallback / logMessageReceived).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback registered;
		public static event LogCallback logMessageReceived;
		public static void RegisterLogCallback(LogCallback handler) { registered = handler; }
		[ThreadStatic] static bool reporting;

		internal static void Report(string condition, string stackTrace, LogType type)
		{
			if (reporting) return;
			reporting = true;
			try
			{
				registered?.Invoke(condition, stackTrace, type);
				logMessageReceived?.Invoke(condition, stackTrace, type);
			}
			catch (Exception e) { Console.Out.WriteLine("Exception: in log callback: " + e); }
			finally { reporting = false; }
		}

		// Called with the level name by LoadLevel*; the host may build that scene's objects. Default null.
		public static Action<string> LevelLoader;

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		/// <summary>
		/// Stays false even when platform is set to an editor value, unlike Unity, where it is true
		/// in the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static string loadedLevelName { get; private set; } = "";
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static string persistentDataPath
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("WATERTOSS_DATA");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.CurrentDirectory, "PersistentData");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		/// <summary>
		/// Shares the persistent folder, unlike Unity, which gives a separate cache folder.
		/// </summary>
		public static string temporaryCachePath { get { return persistentDataPath; } }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot: " + filename); }
		public static void Quit() { Engine.Quit(); }

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Load(levelName); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Load(levelName); }
		public static void LoadLevelAdditive(string levelName) { Load(levelName); }

		static AsyncOperation Load(string levelName)
		{
			Debug.Log("Application.LoadLevel: " + levelName);
			loadedLevelName = levelName;
			var op = new AsyncOperation(Time.frameCount + 1);
			LevelLoader?.Invoke(levelName);
			return op;
		}
	}

	// A load or unload that completes on the next frame.
	public class AsyncOperation : YieldInstruction, IAwaitable
	{
		readonly int doneFrame;
		internal AsyncOperation(int doneFrame) { this.doneFrame = doneFrame; }
		public bool allowSceneActivation { get; set; } = true;
		public bool isDone { get { return Time.frameCount >= doneFrame && allowSceneActivation; } }
		public float progress { get { return isDone ? 1f : Time.frameCount >= doneFrame ? 0.9f : 0f; } }
		public int priority { get; set; }
		bool IAwaitable.IsDone { get { return isDone; } }
	}
}
