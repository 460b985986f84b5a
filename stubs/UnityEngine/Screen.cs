// Stand-in for UnityEngine.Screen, SleepTimeout, SystemInfo and Profiler: settable screen values,
// a device id kept in the data folder, and memory numbers read from the GC.
using System;
using System.IO;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 160f;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width; Screen.height = height; fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		static string id;
		// A random id made once and kept in the data folder, so it is stable per data folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (id != null) return id;
				var file = Path.Combine(Application.persistentDataPath, "device-id");
				try
				{
					if (File.Exists(file)) id = File.ReadAllText(file).Trim();
					if (string.IsNullOrEmpty(id)) { id = Guid.NewGuid().ToString("N"); File.WriteAllText(file, id); }
				}
				catch (IOException) { id = Guid.NewGuid().ToString("N"); }
				return id;
			}
		}
		internal static void ForgetId() { id = null; }
		public static string deviceModel { get { return "Stand-in PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		/// <summary>
		/// Always false here; Unity reports true on handheld devices that can vibrate.
		/// </summary>
		public static bool supportsVibration { get { return false; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
	}

	public static class Profiler
	{
		public static uint GetMonoHeapSize() { return (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().HeapSizeBytes); }
		public static uint GetMonoUsedSize() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
		public static uint GetTotalAllocatedMemory() { return GetMonoUsedSize(); }
		public static uint GetTotalReservedMemory() { return GetMonoHeapSize(); }
	}
}
