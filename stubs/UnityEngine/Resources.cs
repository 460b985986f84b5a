// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject: assets are files under Resources/ beside
// the binaries (text/bytes as TextAsset, images as Texture2D holding the bytes) or objects the host registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] data) { this.data = data; }
		public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };

		public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		// For the host: makes Load(path) return obj (a blank placeholder prefab, a ScriptableObject...).
		public static void Register(string path, Object obj) { registered[Key(path)] = obj; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			var key = Key(path);
			if (registered.TryGetValue(key, out var r) && r && systemTypeInstance.IsInstanceOfType(r)) return r;
			if (!loaded.TryGetValue(key, out var asset))
			{
				asset = LoadFile(path);
				if (asset != null) { asset.name = Path.GetFileName(path); loaded[key] = asset; }
			}
			return asset != null && systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		static Object LoadFile(string path)
		{
			var full = Path.Combine(Folder, path.Replace('\\', '/'));
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var name = Path.GetFileName(full);
			foreach (var file in Directory.GetFiles(dir, name + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != name) continue;
				var ext = Path.GetExtension(file).ToLowerInvariant();
				if (ext == ".meta") continue;
				var bytes = File.ReadAllBytes(file);
				if (Array.IndexOf(imageExtensions, ext) >= 0) { var t = new Texture2D(0, 0); t.LoadImage(bytes); return t; }
				return new TextAsset(bytes);
			}
			return null;
		}

		static string Key(string path) { return path.Replace('\\', '/').ToLowerInvariant(); }

		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.Find(typeof(T), true).ConvertAll(o => (T)o).ToArray(); }
		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.Find(type, true).ToArray(); }
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var pair in new List<KeyValuePair<string, Object>>(loaded))
				if (ReferenceEquals(pair.Value, assetToUnload)) loaded.Remove(pair.Key);
		}
		/// <summary>
		/// Only a GC collection runs here and nothing held in loaded is released; Unity unloads
		/// assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); return new AsyncOperation(Time.frameCount); }

		internal static void Reset() { registered.Clear(); loaded.Clear(); }
	}

	// Stand-in for UnityEngine.ScriptableObject: a plain data object made with CreateInstance.
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			o.name = type.Name;
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}
}
