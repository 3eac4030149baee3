using UnityEngine;
using Xunit;

public class LaunchTests
{
	[Fact]
	public void MainMenuOpensAtLaunch()
	{
		Scene s = Play.NewScene();
		Assert.True(s.IsOpen("MainMenu"));
		Assert.False(s.Game.IsGameActive());
		Assert.Empty(Host.Exceptions);
	}

	// The badge counts landmarks destroyed for the first time and not yet seen in the scrapbook
	// (DataManager.newScrapbookEntries, raised in play by a first-ever landmark collapse).
	[Fact]
	public void MainMenuBadgeShowsNewScrapbookEntries()
	{
		Scene s = Play.NewScene();
		Assert.False(s.MainMenu.notificationScrapbook.activeSelf);

		s = Play.NewScene(c => c.Data.newScrapbookEntries = 2);
		Assert.True(s.MainMenu.notificationScrapbook.activeInHierarchy);
		Assert.Equal("2", s.MainMenu.textNotificationScrapbook.text);
	}
}
