using UnityEngine;
using Melvezo;

public static class NativeCall
{
    public class CannotShareOnLowiOSVersion : MessageBase
    {
    }

    /// <summary>
    /// Does nothing outside Android; no result reports whether sharing happened.
    /// </summary>
    public static void Share(string link, string text, string shareType)
    {
        bool isAndroid = ApplicationEx.IsAndroid;
        if (!isAndroid)
        {
            return;
        }
        AndroidJavaClass nativeCallClass = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall");
        nativeCallClass.CallStatic("Share", link, text, shareType);
    }

    public static string GetReferrer()
    {
        bool isAndroid = ApplicationEx.IsAndroid;
        if (!isAndroid)
        {
            return "-";
        }

        AndroidJavaClass nativeCallClass = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall");
        string result = nativeCallClass.CallStatic<string>("GetReferrer");
        // Null or empty referrers and non-Android platforms both come back as "-", so callers
        // always get a non-empty string.
        return result.IsNullOrEmpty() ? "-" : result;
    }

    public static bool IsMusicActive()
    {
        bool isAndroid = ApplicationEx.IsAndroid;
        if (!isAndroid)
        {
            // Off Android this always reports no music playing.
            return false;
        }

        AndroidJavaClass nativeCallClass = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.NativeCall");
        return nativeCallClass.CallStatic<bool>("IsMusicActive");
    }
}
