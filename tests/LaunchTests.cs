/*
 * A fresh scene must open on the main menu, with no round running and no exceptions.
 */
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
}
