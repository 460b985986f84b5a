using UnityEngine;
using System.IO;
using System.Text;

namespace Melvezo
{
	// 리소스(Resources 폴더)와 디스크(HDD) 파일 읽기/쓰기
	public static class ResourcesEx
	{
		public static bool Exists(string resourcePath) {
			// Loads the asset to check it, so this costs as much as LoadText.
			return Resources.Load<TextAsset>(resourcePath) != null;
		}

		public static string LoadText(string resourcePath) {
			TextAsset asset = Resources.Load<TextAsset>(resourcePath);
			// Null when no TextAsset is at the path.
			return asset == null ? null : asset.text;
		}

		// Null when the file is missing.
		public static string LoadTextFromHDD(string path) {
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public static bool SaveTextToHDD(string path, string text, Encoding encoding = null) {
			try {
				AssureDirectory(path);
				// Defaults to UTF-8 without a byte order mark.
				File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
				return true;
			}
			catch(IOException e) {
				Debug.LogError("ResourcesEx.SaveTextToHDD(): " + path + ": " + e.Message);
				return false;
			}
		}

		public static StreamReader TextReaderFromHDD(string path) {
			// The caller owns and disposes the reader; null when the file is missing.
			return File.Exists(path) ? new StreamReader(path) : null;
		}

		public static void DeleteDirectory(string path) {
			if(Directory.Exists(path)) {
				// Recursive; a missing folder is no error.
				Directory.Delete(path, true);
			}
		}

		// Creates the folder part of a file path ("a/b/c.txt" -> "a/b", "Screenshot/" -> "Screenshot").
		public static void AssureDirectory(string path) {
			string directory = Path.GetDirectoryName(path);
			if(!directory.IsNullOrEmpty()) {
				Directory.CreateDirectory(directory);
			}
		}
	}
}
