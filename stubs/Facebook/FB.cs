// Stand-in for the Facebook SDK's FB: init and log-in succeed at once for a local user whose id is the setting
// WATERTOSS_FACEBOOK_ID (name: WATERTOSS_FACEBOOK_NAME); the friend list is empty. Callbacks run inside the call.
using System;

public delegate void FacebookDelegate(FBResult result);

// Text is the JSON answer; Error is null on success.
public class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	public FBResult(string text, string error = null)
	{
		Text = text;
		Error = error;
	}
}

public static class FB
{
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }

	static string Setting(string name, string fallback)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}

	public static void Init(Action onInitComplete)
	{
		IsInitialized = true;
		if (onInitComplete != null)
			onInitComplete();
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		if (!IsInitialized)
		{
			if (callback != null)
				callback(new FBResult(null, "FB.Login called before FB.Init"));
			return;
		}
		IsLoggedIn = true;
		UserId = Setting("WATERTOSS_FACEBOOK_ID", "100000000000001");
		if (callback != null)
			callback(new FBResult(MiniJSON.Json.Serialize(new System.Collections.Generic.Dictionary<string, object>
			{
				{ "is_logged_in", true }, { "user_id", UserId }
			})));
	}

	public static void Logout()
	{
		IsLoggedIn = false;
		UserId = null;
	}

	// Graph API: "me" answers the local user's id and name, "me/friends" an empty list.
	public static void API(string query, FacebookDelegate callback)
	{
		FBResult result;
		if (!IsLoggedIn)
			result = new FBResult(null, "not logged in");
		else if (query.Contains("friends"))
			result = new FBResult("{\"data\":[]}");
		else
			result = new FBResult(MiniJSON.Json.Serialize(new System.Collections.Generic.Dictionary<string, object>
			{
				{ "id", UserId }, { "name", Setting("WATERTOSS_FACEBOOK_NAME", "Local Player") }
			}));
		if (callback != null)
			callback(result);
	}
}
