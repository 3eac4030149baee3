// Stand-in for the analytics and social (leaderboards, achievements) services: nothing leaves the machine.
// Each report is kept in memory (Analytics.Sent, Social.Scores, Social.Progress) and printed as one line.
// As on the engine's local social platform, the user must Authenticate first (it always succeeds);
// reports before that fail (callback false) and are not kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static readonly List<string> Sent = new List<string>();

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string line = "Analytics: " + customEventName + (null == eventData ? "" : " " + string.Join(", ",
				eventData.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
			Sent.Add(line);
			Console.WriteLine(line);
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }
			public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
		}

		public static readonly ILocalUser localUser = new LocalUser();
		public static readonly List<(string board, long score)> Scores = new List<(string, long)>();
		public static readonly List<(string id, double progress)> Progress = new List<(string, double)>();

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (Report("score " + score + " to " + board, callback)) Scores.Add((board, score));
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (Report("progress " + progress.ToString(CultureInfo.InvariantCulture) + " on " + achievementID, callback)) Progress.Add((achievementID, progress));
		}

		static bool Report(string what, Action<bool> callback)
		{
			bool ok = localUser.authenticated;
			Console.WriteLine("Social: " + what + (ok ? "" : " refused, user not authenticated"));
			callback?.Invoke(ok);
			return ok;
		}
	}
}
