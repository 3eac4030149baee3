// The menus around a round: how to play, the scrapbook, the store and power-ups, the version text
// (J12, J13, J14 version, J15).
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Joins the names of the active how-to-play tabs with '|'. A single shown tab yields just its
	/// name, so an equality check such as "Tab 1" also fails if two tabs show at once.
	/// </summary>
	static string ShownTab(Scene s)
	{
		return string.Join("|", s.HowToPlay.rectsTabs.Where(t => t.gameObject.activeSelf).Select(t => t.name));
	}

	[Fact]
	public void HowToPlayStepsThroughItsTabsBothWays()
	{
		Scene s = Play.NewScene();
		Play.Click(s, "howto");
		Assert.True(s.IsOpen("HowToPlay"));
		Assert.Equal("Tab 1", ShownTab(s));
		Play.Click(s, "next");
		Assert.Equal("Tab 2", ShownTab(s));
		// From Tab 2, two more steps pass Tab 3 and land on Tab 1, so the panel has three tabs in
		// its cycle.
		Play.Click(s, "next");
		Play.Click(s, "next");
		Assert.Equal("Tab 1", ShownTab(s));	// past the last tab comes the first
		Play.Click(s, "previous");
		Assert.Equal("Tab 3", ShownTab(s));	// before the first comes the last
		Play.Click(s, "previous");
		Assert.Equal("Tab 2", ShownTab(s));
		// The toggle row follows the shown tab: while Tab 2 shows, only the second toggle is on.
		Assert.True(s.HowToPlay.toggles[1].isOn && !s.HowToPlay.toggles[0].isOn && !s.HowToPlay.toggles[2].isOn);
		Play.Click(s, "closehowto");
		Assert.False(s.IsOpen("HowToPlay"));
		Assert.True(s.IsOpen("MainMenu"));
		Assert.False(s.Game.IsGamePaused());
	}

	[Fact]
	public void FirstRoundEverPausesAfterTheCurtainsForHowToPlay()
	{
		// With played set to false, PlayCount stays unset, so this is the first round ever.
		Scene s = Play.NewScene(played: false);
		Play.Click(s, "play");
		// At 1.4 seconds the curtains are still running and nothing is paused. The pause must
		// arrive within the next 0.3 seconds, by about 1.7 seconds.
		Host.Run(1.4f);
		Assert.False(s.Game.IsGamePaused());
		Assert.True(Play.RunUntil(() => s.Game.IsGamePaused(), 0.3f));
		Assert.False(s.IsOpen("Curtains"));
		Assert.True(s.IsOpen("HowToPlay"));
		Assert.True(s.Horse.IsState(s.Horse.StatePaused));
		// While the how-to-play pause holds, a whole simulated second must leave the round clock
		// unchanged.
		float clock = s.Clock.GetElapsed();
		Host.Run(1f);
		Assert.Equal(clock, s.Clock.GetElapsed());

		Play.Click(s, "closehowto");
		Assert.False(s.Game.IsGamePaused() || s.IsOpen("HowToPlay"));
		// Closing the panel must bring the horse to idle within a second, and the clock must move
		// again.
		Assert.True(Play.RunUntil(() => s.Horse.IsState(s.Horse.StateIdle), 1f));
		Assert.True(s.Clock.GetElapsed() > clock);
	}

	[Fact]
	public void ScrapbookExposesTheDestroyedLandmarkAndClearsTheBadge()
	{
		// RoundAt(0, 0) places the horse where a swipe east passes City Hall. A destruction score
		// of 25000 or more is what the test waits for as the sign of its trampling.
		Scene s = RoundTests.RoundAt(0f, 0f);
		Commands.Drag(s, 30f, 0f);
		Assert.True(Play.RunUntil(() => s.Data.getScoreDestruction() >= 25000f, 3f), "City Hall not trampled");
		Play.Click(s, "pause");
		Play.Click(s, "menu");
		// Back at the menu, the scrapbook badge shows the one new entry.
		Assert.True(s.MainMenu.notificationScrapbook.activeSelf);
		Assert.Equal("1", s.MainMenu.textNotificationScrapbook.text);

		Play.Click(s, "scrapbook");
		ScrapbookEntry[] entries = s.Scrapbook.GetComponentsInChildren<ScrapbookEntry>();
		// The scrapbook lists one entry per landmark prefab, destroyed or not.
		Assert.Equal(s.Achievements.landmarkPrefabs.Length, entries.Length);
		Assert.Equal("City Hall", entries[0].textCaption.text);
		Assert.Equal(1f, entries[0].imageBGFrame.color.a);	// exposed
		// Opening the scrapbook resets the new-entry count to zero, so the badge is hidden after
		// closing.
		Assert.Equal(0, s.Data.newScrapbookEntries);
		Play.Click(s, "closescrapbook");
		Assert.True(s.IsOpen("MainMenu"));
		Assert.False(s.MainMenu.notificationScrapbook.activeSelf);
	}

	[Fact]
	public void OnlyALandmarksFirstEverDestructionIsANewEntry()
	{
		// The setup writes the key into the fresh saved data that NewScene has just set up, so
		// City Hall already has one recorded destruction.
		Scene s = Play.NewScene(c => PlayerPrefs.SetInt("LMD_City Hall", 1));	// destroyed in an earlier run
		Play.Click(s, "scrapbook");
		Assert.Equal(1f, s.Scrapbook.GetComponentInChildren<ScrapbookEntry>().imageBGFrame.color.a);
		Building hall = s.LandmarkPrefab, house = s.BuildingPrefab;
		// Broadcasting the collapse message directly counts destructions without a round. City
		// Hall goes from 1 to 2, so neither broadcast makes a new entry.
		Messenger<Building>.BroadcastToAllListeners(MsgKeys.BuildingCollapse, ref hall);
		Messenger<Building>.BroadcastToAllListeners(MsgKeys.BuildingCollapse, ref house);
		Assert.Equal(0, s.Data.newScrapbookEntries);
		Assert.Equal(2, s.Data.GetBuildingDestructionCount(hall));

		// Another new scene gets its own empty saved data, so there the same landmark shows
		// unexposed.
		Scene fresh = Play.NewScene();
		Play.Click(fresh, "scrapbook");
		Assert.True(fresh.Scrapbook.GetComponentInChildren<ScrapbookEntry>().imageBGFrame.color.a < 1f);	// not exposed
	}

	[Fact]
	public void StoreAtLaunchAndAfterARoundHidesTheHorseAndSelectsOwnedCharacters()
	{
		Scene s = Play.NewScene();
		StringWriter said = new StringWriter();
		// Passing a writer makes Commands.Click report problems as text. Empty output means the
		// store opened and closed at launch without a word.
		Commands.Click(s, "store", said);	// no horse yet to hide
		Commands.Click(s, "closestore", said);
		Assert.Equal("", said.ToString());
		Play.Click(s, "play");
		Host.Run(3f);
		Play.Click(s, "pause");
		Play.Click(s, "menu");
		// After a round, the main menu keeps the horse in view. The store hides that object while
		// it is open, and closing the store shows the same object again.
		Horse statue = s.Horse;
		Assert.True(statue.gameObject.activeInHierarchy);
		Play.Click(s, "store");
		Assert.False(statue.gameObject.activeInHierarchy);

		Play.Click(s, "select2");	// not owned: nothing changes
		Assert.Equal(0, s.Data.getSelectedCharacter());
		Play.Click(s, "closestore");
		Assert.Same(statue, s.Horse);
		Assert.True(statue.gameObject.activeInHierarchy);

		s.Game.purchaseCharacter(1);	// no button buys; the public call does
		Play.Click(s, "store");
		Play.Click(s, "select1");
		// The select buttons are numbered from 1: select1 picks index 0, the default character,
		// and select2 picks index 1, the one just bought.
		Assert.Equal(0, s.Data.getSelectedCharacter());
		Play.Click(s, "select2");
		Assert.Equal(1, s.Data.getSelectedCharacter());
		Play.Click(s, "closestore");
		Assert.Equal("Nightmare(Clone)", s.Horse.name);
		Assert.True(s.Horse.gameObject.activeInHierarchy);
		// Replacing the character destroys the old horse. Unity's overloaded == reports it as null
		// only after the frame in which the destruction completes.
		Host.Frame();
		Assert.True(statue == null);

		Play.Click(s, "play");
		// A round with the bought character starts at 120 evil power.
		Assert.Equal(120f, s.Horse.GetEvilPowerCurrent());
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void PurchaseUpgradeAndPowerUpsAsPublicCalls()
	{
		Scene s = Play.Round();
		DataManager d = s.Data;
		d.setSelectedCharacter(1);	// not owned: refused
		Assert.Equal(0, d.getSelectedCharacter());
		Assert.Equal(10000, d.getCharacterCost(1));
		s.Game.purchaseCharacter(1);
		// A cost of -1 marks an owned character, and the purchase also selects it.
		Assert.Equal(-1, d.getCharacterCost(1));
		Assert.Equal(1, d.getSelectedCharacter());

		// Soul Magnet costs 500 at level 0 and 1000 at level 1, and each level is saved under
		// "PowerUp1".
		Assert.Equal(500, d.getPowerUpCost(PowerUpTypes.SoulMagnet));
		s.Game.upgradePowerUp(PowerUpTypes.SoulMagnet);
		Assert.Equal(1, d.getPowerUpLevel(PowerUpTypes.SoulMagnet));
		Assert.Equal(1, PlayerPrefs.GetInt("PowerUp1"));
		Assert.Equal(1000, d.getPowerUpCost(PowerUpTypes.SoulMagnet));
		s.Game.upgradePowerUp(PowerUpTypes.SoulMagnet);
		s.Game.upgradePowerUp(PowerUpTypes.SoulMagnet);
		// Three upgrades reach the top level, where the cost reads -1.
		Assert.Equal(-1, d.getPowerUpCost(PowerUpTypes.SoulMagnet));	// top level

		// Activation sets the one active power-up and writes its name and duration to the HUD.
		// Deactivation empties that text.
		s.Game.activatePowerUp(PowerUpTypes.SoulMagnet, true);
		Assert.Equal(PowerUpTypes.SoulMagnet, PowerUpManager.instance.getActivePowerUp());
		Assert.Equal("Soul Magnet 20s", s.Gui.textPowerUp.text);
		s.Game.activatePowerUp(PowerUpTypes.SoulMagnet, false);
		Assert.Equal("", s.Gui.textPowerUp.text);
	}

	[Fact]
	public void VersionTextShowsBundleVersionAndBuildStamp()
	{
		Scene s = Play.NewScene();
		// The build stamp is a text resource of digits only. Appended to the bundle version, it
		// must form four dot-separated numbers, so the bundle version holds three.
		string stamp = (Resources.Load("CurrentBuildStamp") as TextAsset).text;
		Assert.Matches(@"^\d+$", stamp);
		Assert.Equal(CurrentBundleVersion.version + "." + stamp, s.VersionText.text);
		Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", s.VersionText.text);
	}
}
