// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms) on Google Play
// Games, with only the members src/ calls. Nobody is signed in: Authenticate, ReportScore and
// ReportProgress print and call back false at once, the UIs print.

using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		void Authenticate(Action<bool> callback);
	}

	class SignedOutUser : ILocalUser
	{
		public string id
		{
			get { return ""; }
		}

		public void Authenticate(Action<bool> callback)
		{
			Console.WriteLine("[Social] Authenticate: not signed in");
			if (callback != null)
			{
				callback(false);
			}
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		static readonly ILocalUser user = new SignedOutUser();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Console.WriteLine("[Social] ReportScore " + board + " = " + score + ": not signed in");
			if (callback != null)
			{
				callback(false);
			}
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Console.WriteLine("[Social] ReportProgress " + achievementID + " = " + progress + ": not signed in");
			if (callback != null)
			{
				callback(false);
			}
		}

		public static void ShowLeaderboardUI()
		{
			Console.WriteLine("[Social] ShowLeaderboardUI: not signed in");
		}

		public static void ShowAchievementsUI()
		{
			Console.WriteLine("[Social] ShowAchievementsUI: not signed in");
		}
	}
}
