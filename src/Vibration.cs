using UnityEngine;
using Melvezo;

/// <summary>
/// Short device vibrations for game feedback. The argument is the length in milliseconds.
/// </summary>
public static class Vibration
{
	public static void Play(int milliseconds)
	{
		if (!SystemInfo.supportsVibration)
			return;
		if (!WaterToss.Model.optionInfo.vibration)
			return;

		// Only the Android build has the native call that vibrates for a given length.
		if (!ApplicationEx.IsAndroid)
			return;

		AndroidJavaClass nativeCallClass = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall");
		nativeCallClass.CallStatic("Vibrate", milliseconds);
	}
}
