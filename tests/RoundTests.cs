// A round through the example's scene: play, out of evil, pause and focus, restart and menu, the HUD,
// achievements, and the example's command loop (J2, J8, J9, J10, J11, J14, §6).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class RoundTests
{
	// A round with the horse placed on the road node at (x, y) (DebugManager's spawn position), run until
	// it has woken. From (0, 0) a swipe east passes City Hall; from (-120, -120) only plain buildings.
	internal static Scene RoundAt(float x, float y, Action<Scene> setup = null)
	{
		// The horse position is set first, so a caller's setup runs after it and could still
		// change it.
		Scene s = Play.NewScene(c => {
			Play.HorseAt(c, new Vector3(x, y, 0f));
			setup?.Invoke(c);
		});
		Play.Click(s, "play");
		// Waiting for idle, rather than for a fixed time, hands callers a horse that is ready to
		// move.
		Assert.True(Play.RunUntil(() => s.Horse.IsState(s.Horse.StateIdle), 3f));
		return s;
	}

	// Little evil to start with, and no passers-by whose souls would feed the horse.
	internal static void LowEvil(Scene s, float evil)
	{
		// This lowers maxEvilPower on the first character prefab, the default selection.
		// Deactivating the spawner object stops street peeps entirely.
		s.Characters[0].GetComponent<Horse>().maxEvilPower = evil;
		s.PeepSpawner.gameObject.SetActive(false);
	}

	// A passer-by on the road, dx ahead of the horse: it dies under the horse and its soul is eaten.
	internal static void Passerby(Scene s, float dx)
	{
		// The spawn comes from the pool, dx along x from the horse's current position, in the path
		// of an eastward drag.
		PoolBoss.Spawn(s.PedestrianPrefab.transform, s.Horse.transform.position + new Vector3(dx, 0f, 0f), Quaternion.identity);
	}

	/// <summary>
	/// The end panel counts as done only once its restart button exists. Tests wait for that before
	/// clicking it.
	/// </summary>
	static bool EndPanelDone(Scene s) { return s.IsOpen("EndGame") && null != s.Button("restart"); }

	[Fact]
	public void PlayWakesTheCityAndTheHorse()
	{
		Scene s = Play.NewScene();
		// Before play, the city object is inactive.
		Assert.False(s.City.gameObject.activeSelf);
		Play.Click(s, "play");

		Horse horse = s.Horse;
		Assert.True(s.Game.IsGameActive());
		Assert.True(s.City.gameObject.activeSelf);
		Assert.True(horse.IsState(horse.StateDormant));
		// The horse must start within 0.01 of the nearest node of the first graph.
		Vector3 at = horse.transform.position, node = (Vector3)s.Graph.graphs[0].GetNearest(at).node.position;
		Assert.True(Vector3.Distance(at, node) < 0.01f, "horse at " + at + ", not on a road node");
		Assert.True(s.IsOpen("HUD") && s.IsOpen("Curtains") && !s.IsOpen("MainMenu"));

		// At 1.6 seconds the curtains have opened and closed, but the horse is still dormant. It
		// must go idle within the next second, with the clock between 1.9 and 2.2.
		Host.Run(1.6f);
		Assert.False(s.IsOpen("Curtains"));	// opened, then closed
		Assert.False(s.Game.IsGamePaused());
		Assert.True(horse.IsState(horse.StateDormant));	// still rising from the statue
		Assert.True(Play.RunUntil(() => horse.IsState(horse.StateIdle), 1f));
		Assert.InRange(s.Clock.GetElapsed(), 1.9f, 2.2f);

		// The camera is centred on the horse in x and y; z is not checked.
		Vector3 cam = s.Camera.transform.position;
		Assert.Equal(at.x, cam.x, 3);
		Assert.Equal(at.y, cam.y, 3);
		Bounds view = s.Game.spawnablesActivatorCollider.bounds;
		foreach (CityBlock block in s.Blocks)
		{
			Bounds b = block.GetComponent<Collider>().bounds;
			// This is a 2D box overlap. For example, centres 100 apart with half-widths 60 and 50
			// overlap, because 100 < 110. Blocks in view must have buildings, and blocks out of
			// view none.
			bool inView = Mathf.Abs(b.center.x - view.center.x) < b.extents.x + view.extents.x && Mathf.Abs(b.center.y - view.center.y) < b.extents.y + view.extents.y;
			int built = block.GetComponentsInChildren<Building>().Length;
			Assert.True(inView ? built > 0 : built == 0, block.name + ": " + built + " buildings");
		}
		// A peep on the peeps layer must appear within 150 units of the camera within 5 seconds.
		Assert.True(Play.RunUntil(() => Physics.CheckSphere(cam, 150f, 1 << SceneBuilder.LayerPeeps), 5f), "no peep spawned");
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void OutOfEvilTurnsTheHorseToStoneAndEndsTheRound()
	{
		// Starting at (-120, -120) with 3 max evil, a short gallop and one passer-by drain the
		// horse to stone away from any landmark.
		Scene s = RoundAt(-120f, -120f, c => LowEvil(c, 3f));
		Horse horse = s.Horse;
		Commands.Drag(s, 30f, 0f);
		Passerby(s, 30f);
		Assert.True(Play.RunUntil(() => horse.IsState(horse.StateOutOfEvil), 10f));
		Assert.Equal(0f, horse.GetEvilPowerCurrent());
		// One more frame after the out-of-evil state lets the game end the round.
		Host.Frame();
		Assert.False(s.Game.IsGameActive());
		Assert.False(s.IsOpen("HUD"));
		DataManager d = s.Data;
		float destruction = d.getScoreDestruction();
		int souls = d.getScoreSouls();	// souls still drifting to the mouth are eaten (and counted) after the end
		Assert.True(destruction > 0f && souls > 0, "nothing trampled or eaten");
		// The destruction high score is stored rounded to an int, while souls are stored as
		// counted.
		Assert.Equal(Mathf.RoundToInt(destruction), d.getHighScoreDestruction());
		Assert.Equal(souls, d.getHighScoreSouls());

		Assert.True(Play.RunUntil(() => EndPanelDone(s), 3f), "end panel with its buttons not shown");
		Assert.True(d.getDistanceTraveledInKilometers() > 0f);
		Assert.Equal("TROTTED FOR " + d.getDistanceTraveledInKilometers().ToString("N1") + "km OF TERROR!", s.EndGame.textDistance.text);
		Assert.Equal("$" + destruction.ToString("N0"), s.EndGame.textDestructionValue.text);
		// The souls label may exceed the score read at the end by up to four, allowing for souls
		// eaten before the panel fills in.
		Assert.InRange(int.Parse(s.EndGame.textSoulsValue.text), souls, souls + 4);
		// Nothing was voided, so the area reads zero formatted with two decimals.
		Assert.Equal(0f.ToString("N2") + " acres", s.EndGame.textAreaVoidedValue.text);
		Assert.True(s.EndGame.textSoulsValue.gameObject.activeInHierarchy && s.EndGame.textAreaVoidedValue.gameObject.activeInHierarchy);

		// NewScene set PlayCount to 1, so one finished round makes 2, and exactly one gameOver
		// event carries that count.
		Assert.Equal(2, d.getPlayCount());
		Assert.Contains("Analytics: startGame", Analytics.Sent);
		Assert.Equal(1, Analytics.Sent.Count(l => l.StartsWith("Analytics: gameOver") && l.Contains("playCount=2")));
		Assert.Contains((LeaderboardKeys.DESTRUCTION, (long)Mathf.RoundToInt(destruction)), Social.Scores);
		Assert.Contains((LeaderboardKeys.SOULS, (long)souls), Social.Scores);
		// Only the void leaderboard gets no score, because no void high score was set.
		Assert.DoesNotContain(Social.Scores, x => x.board == LeaderboardKeys.VOID);	// no new void high score
		// The assertion requires the old horse to be gone once its death effect has had three
		// seconds to run.
		Host.Run(3f);
		Assert.True(horse == null);	// the statue is gone after its death effect
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void DebugAndGodModeRoundsSendNoAnalytics()
	{
		// The failure message reads a factor of 0.01 as 1 evil. With no peeps spawning, no soul
		// can refill it, so the round ends by itself.
		Scene s = Play.NewScene(c => { c.DebugSettings.debugMode = true; c.DebugSettings.startingHorseEvilFactor = 0.01f; c.PeepSpawner.gameObject.SetActive(false); });
		Play.Click(s, "play");
		Assert.True(Play.RunUntil(() => s.IsOpen("EndGame"), 5f), "debug round with 1 evil did not end");
		Assert.Equal(2, s.Data.getPlayCount());	// counted all the same
		Assert.Empty(Analytics.Sent);

		// God mode gets a separate scene with its own saved data, so its play count also starts
		// from 1.
		Scene g = Play.NewScene(c => c.DebugSettings.godMode = true);
		Play.Click(g, "play");
		Host.Run(4f);
		Assert.Equal(100f, g.Horse.GetEvilPowerCurrent());	// nothing drains in god mode
		Play.Click(g, "pause");
		Play.Click(g, "menu");
		Assert.Equal(2, g.Data.getPlayCount());
		Assert.Empty(Analytics.Sent);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void PauseAndResumeByButton()
	{
		Scene s = Play.Round();
		Horse horse = s.Horse;
		Play.Click(s, "pause");
		Assert.True(s.Game.IsGamePaused() && s.IsOpen("Pause"));
		// Pausing sets timeScale to 0, so the clock and evil power stay frozen while frames run.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(horse.IsState(horse.StatePaused));
		float clock = s.Clock.GetElapsed(), evil = horse.GetEvilPowerCurrent();
		Host.Run(1f);
		Assert.Equal(clock, s.Clock.GetElapsed());
		Assert.Equal(evil, horse.GetEvilPowerCurrent());

		Play.Click(s, "resume");
		Assert.False(s.Game.IsGamePaused() || s.IsOpen("Pause"));
		Assert.True(horse.IsState(horse.StateIdle));
		Host.Run(1f);
		// After resuming, a second of frames moves the clock by about one second and drains evil.
		Assert.InRange(s.Clock.GetElapsed() - clock, 0.9f, 1.1f);
		Assert.True(horse.GetEvilPowerCurrent() < evil);
	}

	[Fact]
	public void LosingFocusPausesAnActiveRoundButNotAtLaunch()
	{
		// A round started at launch: the launch's unpause is ignored; the next one pauses.
		Scene s = Play.NewScene(c => c.DebugSettings.startImmediately = true);
		Assert.True(s.Game.IsGameActive());
		Assert.False(s.Game.IsGamePaused());
		Commands.Execute(s, "background", TextWriter.Null);
		Assert.False(s.Game.IsGamePaused());
		Commands.Execute(s, "foreground", TextWriter.Null);
		// This is the second focus change, and it pauses.
		Assert.True(s.Game.IsGamePaused());

		// In a round begun with the play button the player gets back through the pause panel.
		s = Play.Round();
		Commands.Execute(s, "background", TextWriter.Null);
		Commands.Execute(s, "foreground", TextWriter.Null);
		Assert.True(s.Game.IsGamePaused());
		Assert.Equal(0f, Time.timeScale);
		// A focus pause leaves the pause button on screen. The player opens the pause panel from
		// it and resumes from there.
		Play.Click(s, "pause");
		Play.Click(s, "resume");
		Assert.False(s.Game.IsGamePaused());
		Assert.True(s.Horse.IsState(s.Horse.StateIdle));

		// No round, nothing to pause.
		s = Play.NewScene();
		Commands.Execute(s, "foreground", TextWriter.Null);
		Assert.False(s.Game.IsGamePaused());
		// With no round, foreground neither pauses nor changes timeScale from 1.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void RestartFromPauseAndEndPanelsThenBackToMenu()
	{
		// With 1 max evil, each round ends on its own within the six seconds waited.
		Scene s = Play.NewScene(c => LowEvil(c, 1f));
		Play.Click(s, "play");
		Host.Run(1f);
		Horse first = s.Horse;
		Play.Click(s, "pause");
		// A restart from pause makes a new dormant horse, reopens HUD and curtains, and resets the
		// clock to near zero.
		Play.Click(s, "restart");
		Assert.True(s.Game.IsGameActive());
		Assert.False(s.Game.IsGamePaused() || s.IsOpen("Pause"));
		Assert.Equal(1f, Time.timeScale);
		Assert.NotSame(first, s.Horse);
		Assert.True(s.Horse.IsState(s.Horse.StateDormant));
		Assert.True(s.IsOpen("HUD") && s.IsOpen("Curtains"));
		Assert.True(s.Clock.GetElapsed() < 0.05f);
		Host.Frame();
		// The old horse is destroyed only at the end of the next frame.
		Assert.True(first == null);

		Assert.True(Play.RunUntil(() => EndPanelDone(s), 6f), "round did not end");
		Play.Click(s, "restart");
		Assert.True(s.Game.IsGameActive());
		Assert.True(s.IsOpen("HUD") && !s.IsOpen("EndGame"));
		Assert.True(s.Horse.IsState(s.Horse.StateDormant));

		Assert.True(Play.RunUntil(() => EndPanelDone(s), 6f), "restarted round did not end");
		// Menu from the end panel closes everything of the round and returns to the main menu.
		Play.Click(s, "menu");
		Assert.True(s.IsOpen("MainMenu"));
		Assert.False(s.IsOpen("EndGame") || s.IsOpen("HUD") || s.Game.IsGameActive());
		Assert.Equal(4, s.Data.getPlayCount());	// three rounds ended, the restarted one too
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void HudShowsDestructionNoticesAndPowerBars()
	{
		// A high rate of change makes the dollar counter reach the score within the three seconds
		// the test waits.
		Scene s = RoundAt(0f, 0f, c => c.Destruction.rateOfChangePerSecond = 20000f);
		Commands.Drag(s, 30f, 0f);
		Text notice = s.Destruction.textNotification;
		Assert.True(Play.RunUntil(() => notice.gameObject.activeInHierarchy, 2f), "no notice");
		Assert.Equal("City Hall Destroyed!", notice.text);
		string threat = "Level1";
		Messenger<string>.BroadcastToAllListeners(MsgKeys.ThreatLevelChanged, ref threat);	// queued behind it
		Assert.Equal("City Hall Destroyed!", notice.text);

		// The counter counts up to the score.
		Text dollars = s.Destruction.textDollarAmount;
		// Right after the notice, the counter still lags behind the score.
		Assert.NotEqual("$" + s.Data.getScoreDestruction().ToString("N0"), dollars.text);
		Assert.True(Play.RunUntil(() => notice.text == "Threat Level: Level1!", 3f), "queued notice not shown");
		// The threat notice appears only after the City Hall notice has had its turn.
		Assert.True(Play.RunUntil(() => dollars.text == "$" + s.Data.getScoreDestruction().ToString("N0"), 3f), "counter at " + dollars.text);

		// The bars follow evil and void power; the emptied landmark block gave void.
		Horse horse = s.Horse;
		Assert.True(horse.GetVoidPowerCurrent() > 0f);
		Slider evil = s.Evil.progressBarOfEvil, vacuum = s.Void.progressBarOfVoid;
		// Both bars must settle within 0.005 of the horse's percentages. Evil is then between 0.9
		// and 0.99, and void between 0.2 and 0.3.
		Assert.True(Play.RunUntil(() => Mathf.Abs(evil.value - horse.GetEvilPowerAsPercentOfMax()) < 0.005f
			&& Mathf.Abs(vacuum.value - horse.GetVoidPowerAsPercentOfMax()) < 0.005f, 4f), "bars at " + evil.value + ", " + vacuum.value);
		Assert.InRange(evil.value, 0.9f, 0.99f);
		Assert.InRange(vacuum.value, 0.2f, 0.3f);
		// The clock text equals GetElapsedAsTotal and reads as a colon and two digits, for example
		// ":05".
		Assert.Equal(s.Clock.GetElapsedAsTotal(), s.Clock.GetComponent<Text>().text);
		Assert.Matches(@"^:\d\d$", s.Clock.GetComponent<Text>().text);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void BossAnnounceAndHitPointsFollowABear()
	{
		// Hiding the boss message after one second keeps the fade check short.
		Scene s = Play.Round(c => c.BossAnnounce.timeUntilHideMessage = 1f);
		Text message = s.BossAnnounce.objectsToFade[0] as Text;
		Assert.Equal(0f, message.color.a);
		MultiTags tags = s.PolicePrefab.GetComponent<MultiTags>();
		tags.tags.Remove("police");
		// Changing the tags on the police prefab makes its next spawn a bear. The message's alpha
		// jumps from 0 to 1 at once.
		tags.tags.Add("bear");
		Vector3 far = s.Horse.transform.position + new Vector3(200f, 0f, 0f);
		Spawnable bear = PoolBoss.Spawn(s.PolicePrefab.transform, far, Quaternion.identity).GetComponent<Spawnable>();
		Assert.Equal(1f, message.color.a);

		s.HitPoints.SetSpawnable(bear);	// a public call: nothing in the project calls it
		Host.Frame();
		Assert.Equal(1f, s.HitPoints.progressBar.value);
		// One point of damage takes the bar from 1 to 0.5.
		bear.DoDamage(1);
		Host.Frame();
		Assert.Equal(0.5f, s.HitPoints.progressBar.value);

		// At 0.8 seconds after the hit-point checks the message is still fully shown. By 1.1
		// seconds, past its one-second limit, it has faded to 0.
		Host.Run(0.8f);
		Assert.Equal(1f, message.color.a);
		Host.Run(0.3f);
		Assert.Equal(0f, message.color.a);	// faded once its time is up
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void AchievementsAreReportedOnceAndHumanityAddsUp()
	{
		// Humanity progress starts from 7 saved. With 4 max evil, the horse can reach City Hall
		// and a passer-by before turning to stone.
		Scene s = RoundAt(0f, 0f, c => { LowEvil(c, 4f); PlayerPrefs.SetInt(AchievementKeys.OH_THE_HUMANITY, 7); });
		Commands.Drag(s, 30f, 0f);
		Passerby(s, 30f);
		Assert.True(Play.RunUntil(() => EndPanelDone(s), 10f), "first round did not end");
		int souls1 = s.Data.getScoreSouls();
		Assert.True(souls1 > 0 && s.Data.getScoreDestruction() > 25000f, "City Hall and a building not trampled");

		Play.Click(s, "restart");
		Assert.True(Play.RunUntil(() => EndPanelDone(s), 10f), "second round did not end");
		int souls2 = s.Data.getScoreSouls();

		Func<string, double[]> reports = id => Social.Progress.Where(p => p.id == id).Select(p => p.progress).ToArray();
		Assert.Equal(new double[] { 100 }, reports(AchievementKeys.RESPECT_FOR_AUTHORITY));	// $10,000 without police killed
		Assert.Equal(new double[] { 100 }, reports(AchievementKeys.PRECIOUS_MEMORIES));	// every landmark destroyed once
		// Humanity reports a running total each round. For example, 3 souls and then 2 souls give
		// reports of 10 and 12.
		Assert.Equal(new double[] { 7 + souls1, 7 + souls1 + souls2 }, reports(AchievementKeys.OH_THE_HUMANITY));
		Assert.Equal(7 + souls1 + souls2, PlayerPrefs.GetInt(AchievementKeys.OH_THE_HUMANITY));
		// Every other achievement is reported exactly once across both rounds.
		Assert.All(Social.Progress.Where(p => p.id != AchievementKeys.OH_THE_HUMANITY).GroupBy(p => p.id), g => Assert.Single(g));
	}

	// §6: the example's loop (Program.Main) fed piped lines.
	[Fact]
	public void ExampleLoopRunsPipedCommands()
	{
		Scene s = Play.NewScene();
		StringWriter output = new StringWriter();
		// Quit is the eleventh of twelve lines, so the last status is never read.
		TextReader input = new StringReader("click play\nrun 3\nclick closehowto\ndrag 30 0\nrun 5\nstatus\njump\nrun soon\ndrag 1\nstatus\nquit\nstatus\n");
		string line;
		int lines = 0;
		while (null != (line = input.ReadLine()) && Commands.Execute(s, line, output)) lines++;
		Assert.Equal(10, lines);	// stopped at quit

		string[] said = output.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		// The four errors come from the missing closehowto button, "jump", "run soon" and "drag
		// 1". Closehowto is missing because NewScene marks a round as already played.
		Assert.Equal(4, said.Count(l => l.StartsWith("error: ")));
		Assert.Contains("error: no button 'closehowto' on screen", said);
		Assert.Contains(said, l => l.StartsWith("error: unknown command 'jump'"));
		// Both status lines, after the drag, find the horse galloping.
		Assert.Equal(2, said.Count(l => l.StartsWith("horse: Galloping")));
		Assert.Contains(said, l => l.StartsWith("score: destruction ") && !l.StartsWith("score: destruction 0 "));
		Assert.True(s.Data.getScoreDestruction() > 0f && s.Data.getDistanceTraveledInKilometers() > 0f);
		// Only "run 3" and "run 5" advance time, which gives 8 seconds.
		Assert.Equal(8f, Time.time, 1);	// the bad lines ran nothing
	}
}
