// Shared by the tests: a fresh example scene per test, with its own saved data, and the player's actions
// through the example's own commands. Tests run one at a time: the engine stand-in is one process-wide scene.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	// A new scene with empty saved data; `played` marks one round as already played, so the first-round
	// how-to-play pause does not stop the round.
	public static Scene NewScene(Action<Scene> setup = null, bool played = true)
	{
		PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "horse-tests", Guid.NewGuid().ToString("N"), "PlayerPrefs.txt");
		if (played) PlayerPrefs.SetInt("PlayCount", 1);
		MessengerInternal.s_EventRegistry.Clear();
		Analytics.Sent.Clear();
		Social.Scores.Clear();
		Social.Progress.Clear();
		return SceneBuilder.Build(setup);
	}

	// A scene with a round started by the play button and run until the horse has woken.
	public static Scene Round(Action<Scene> setup = null)
	{
		Scene s = NewScene(setup);
		Click(s, "play");
		Host.Run(3f);
		return s;
	}

	public static void Click(Scene s, string button)
	{
		Assert.True(Commands.Click(s, button, TextWriter.Null), "no button " + button + " on screen");
	}

	// Setup: the horse starts at that spot (DebugManager's spawn position), e.g. a road node.
	public static void HorseAt(Scene s, Vector3 spot)
	{
		s.DebugSettings.spawnHorseAtSpecificPosition = true;
		s.DebugSettings.spawnAtPosition = spot;
	}

	// On a road: x or y lies within `tolerance` of a line of road nodes.
	public static bool OnRoad(Vector3 p, float tolerance)
	{
		float s = SceneBuilder.Spacing;
		return Mathf.Abs(p.x - s * (float)Math.Round(p.x / s)) < tolerance || Mathf.Abs(p.y - s * (float)Math.Round(p.y / s)) < tolerance;
	}

	// Runs frames until the condition holds or the seconds run out; true if it held.
	public static bool RunUntil(Func<bool> condition, float seconds)
	{
		for (int i = 0; i < seconds / 0.02f; i++)
		{
			if (condition()) return true;
			Host.Frame();
		}
		return condition();
	}
}
