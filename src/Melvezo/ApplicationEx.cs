using UnityEngine;

namespace Melvezo
{
	public static class ApplicationEx
	{
		public static bool IsPlaying { get { return Application.isPlaying; } }

		public static bool IsAndroid { get { return Application.platform == RuntimePlatform.Android; } }

		/// <summary>
		/// Debug.isDebugBuild is also true in the editor.
		/// </summary>
		public static bool IsDevelopBuild { get { return Debug.isDebugBuild; } }

		public static bool isMobilePlatform { get { return Application.isMobilePlatform; } }
	}


	// 에디터에서만 의미가 있다. 플레이어에서는 아무것도 하지 않는다.
	public static class EditorApplicationEx
	{
		public static void Pause() {
		}
	}


	public static class ColorEx
	{
		// 0..255 -> 0..1
		public static Color FromInt(int r, int g, int b, int a = 255) {
			// FromInt(255, 128, 0) gives (1, 0.502, 0, 1); values outside 0..255 are not clamped.
			return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
		}
	}


	public static class IntEx
	{
		// The first byte is the most significant.
		public static int FromByte(byte b0, byte b1, byte b2, byte b3) {
			// FromByte(0x12, 0x34, 0x56, 0x78) is 0x12345678; a b0 of 128 or more gives a negative
			// int.
			return (b0 << 24) | (b1 << 16) | (b2 << 8) | b3;
		}
	}


	public static class IntExtMethod
	{
		public static int CountLeadingZeroes(int value) {
			// Counted on the unsigned bits: 0 gives 32, and any negative value gives 0.
			return System.Numerics.BitOperations.LeadingZeroCount((uint)value);
		}
	}
}
