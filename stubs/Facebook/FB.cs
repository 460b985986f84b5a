// Stand-in for the Facebook SDK's FB: init and log-in succeed at once for a local user whose id is the setting
// WATERTOSS_FACEBOOK_ID (name: WATERTOSS_FACEBOOK_NAME); the friends are the setting WATERTOSS_FACEBOOK_FRIENDS
// ("id:name,id:name"). The sign-in is kept on the device (a file in its data folder) as the SDK keeps its token,
// so the device's next start begins signed in. Callbacks run inside the call.
using System;
using System.Collections.Generic;
using System.IO;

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

	static string SessionFile { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-session"); } }

	public static void Init(Action onInitComplete)
	{
		IsInitialized = true;
		UserId = File.Exists(SessionFile) ? File.ReadAllText(SessionFile).Trim() : null;
		IsLoggedIn = !string.IsNullOrEmpty(UserId);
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
		File.WriteAllText(SessionFile, UserId);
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
		File.Delete(SessionFile);
	}

	// Graph API: "me" answers the local user's id and name, "me/friends" the friends of the setting.
	public static void API(string query, FacebookDelegate callback)
	{
		FBResult result;
		if (!IsLoggedIn)
			result = new FBResult(null, "not logged in");
		else if (query.Contains("friends"))
		{
			var friends = new List<object>();
			foreach (string friend in Setting("WATERTOSS_FACEBOOK_FRIENDS", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] idName = friend.Split(new[] { ':' }, 2);
				friends.Add(new Dictionary<string, object> { { "id", idName[0].Trim() }, { "name", idName.Length > 1 ? idName[1].Trim() : "" } });
			}
			result = new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "data", friends } }));
		}
		else
			result = new FBResult(MiniJSON.Json.Serialize(new System.Collections.Generic.Dictionary<string, object>
			{
				{ "id", UserId }, { "name", Setting("WATERTOSS_FACEBOOK_NAME", "Local Player") }
			}));
		if (callback != null)
			callback(result);
	}
}
