using System.Collections;
using System.Reflection;
using Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
	[Fact]
	public void NewSaveBootsToTheDemoScene()
	{
		MainManager game = Boot.Game(true);

		// The shipped balance's demoMode is 1: a new player sees the demo, which sets demoShown at its end.
		Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
		Assert.False(string.IsNullOrEmpty(game.PlayerID));
		Assert.Equal(game.PlayerID, game.SaveFile.playerID);
		Assert.False(game.SaveFile.demoShown);
	}

	[Fact]
	public void OlderSaveIsTrackedAsAnUpdateAndGetsTheAppVersion()
	{
		MainManager game = Boot.Game(true);
		string player = game.PlayerID;
		Assert.False(UpdateTracked(game));
		JSONObject save = SaveTests.StoredSave();
		save["V#"] = "1.0";
		save["MCd"] = 50;
		Store(save);

		game = Boot.Game(false);
		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.Equal(player, game.PlayerID);
		Assert.True(UpdateTracked(game));
		Assert.Equal(Application.version, game.SaveFile.appVersion);
		Assert.Equal(Application.version, SaveTests.StoredSave().GetString("V#"));
		// The save's migrations ran for the old version (1.21 keeps mini coins within 0..10).
		Assert.Equal(10, game.SaveFile.miniCoins);
	}

	static void Store(JSONObject save)
	{
		CryptoHelper.PackEncryptedData(save.ToString(), SaveTests.SaveKey, out string data, out string sha);
		PlayerPrefs.SetString("sda", data);
		PlayerPrefs.SetString("sdb", sha);
		PlayerPrefs.Save();
	}

	// The update event MainManager sends to Adjust (Leanplum drops events before it has started).
	static bool UpdateTracked(MainManager game)
	{
		IDictionary sent = (IDictionary)game.Adjust.GetType().GetField("_cachedEventsDictionary", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Adjust);
		return sent.Contains("ADJUST_EVENT_TOKEN_PLACEHOLDER");
	}
}
