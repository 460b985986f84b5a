// Stand-in for UnityEngine.Social and the Game Center platform: a local user that always signs in;
// achievement progress and scores kept in memory; the Show*UI calls are only logged.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface IScore
	{
		string leaderboardID { get; set; }
		long value { get; set; }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value) { Debug.Log("GameCenter: achievement banner " + (value ? "on" : "off")); }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		sealed class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }
			public string userName { get { return "LocalPlayer"; } }
			public string id { get { return "local-" + SystemInfo.deviceUniqueIdentifier; } }
			/// <summary>
			/// Always succeeds and calls back true; on a real platform sign-in can fail or be
			/// cancelled.
			/// </summary>
			public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
		}

		sealed class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
		}

		sealed class Score : IScore
		{
			public string leaderboardID { get; set; }
			public long value { get; set; }
		}

		static LocalUser user = new LocalUser();
		static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		static readonly List<Score> scores = new List<Score>();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!achievements.TryGetValue(achievementID, out var a)) achievements[achievementID] = a = new Achievement { id = achievementID };
			a.percentCompleted = Math.Max(a.percentCompleted, progress);
			callback?.Invoke(user.authenticated);
		}
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			scores.Add(new Score { leaderboardID = board, value = score });
			callback?.Invoke(user.authenticated);
		}
		public static void LoadAchievements(Action<IAchievement[]> callback)
		{
			var list = new List<IAchievement>(achievements.Values);
			callback?.Invoke(list.ToArray());
		}
		// What was reported, for tests.
		public static IAchievement[] ReportedAchievements { get { return new List<IAchievement>(achievements.Values).ToArray(); } }
		public static IScore[] ReportedScores { get { return scores.ConvertAll(s => (IScore)s).ToArray(); } }

		public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI"); }
		public static void ShowLeaderboardUI() { Debug.Log("Social.ShowLeaderboardUI"); }

		internal static void Reset() { user = new LocalUser(); achievements.Clear(); scores.Clear(); }
	}
}
