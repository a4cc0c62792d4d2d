using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
	[Fact]
	public void NewSaveBootsToTheBattleScene()
	{
		MainManager game = Boot.Game(true);

		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.False(string.IsNullOrEmpty(game.PlayerID));
		Assert.Equal(game.PlayerID, game.SaveFile.playerID);
		Assert.True(game.SaveFile.demoShown);
	}
}
