// Stand-in for the analytics and social (leaderboards, achievements) services: nothing leaves the machine.
// Each report is kept in memory (Analytics.Sent, Social.Scores, Social.Progress) and printed as one line.
// The local user counts as signed in: every report succeeds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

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

namespace UnityEngine
{
	public static class Social
	{
		public static readonly List<(string board, long score)> Scores = new List<(string, long)>();
		public static readonly List<(string id, double progress)> Progress = new List<(string, double)>();

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Report("score " + score + " to " + board, callback);
			Scores.Add((board, score));
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Report("progress " + progress.ToString(CultureInfo.InvariantCulture) + " on " + achievementID, callback);
			Progress.Add((achievementID, progress));
		}

		static void Report(string what, Action<bool> callback)
		{
			Console.WriteLine("Social: " + what);
			callback?.Invoke(true);
		}
	}
}
