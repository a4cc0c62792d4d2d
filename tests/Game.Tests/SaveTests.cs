using Boomlagoon.JSON;
using ScottGarland;
using UnityEngine;
using Xunit;
using static Constants.Gameplay;

// The save as MainManager keeps it: SaveContainer <-> JSON, packed with CryptoHelper into PlayerPrefs "sda"/"sdb".
public class SaveTests
{
	internal const string SaveKey = "SAVE_DATA_KEY_PLACEHOLDER";

	public static JSONObject StoredSave()
	{
		return JSONObject.Parse(CryptoHelper.ExtractEncryptedData(PlayerPrefs.GetString("sda"), PlayerPrefs.GetString("sdb"), SaveKey));
	}

	[Fact]
	public void ChangedSaveComesBackOnTheNextBoot()
	{
		MainManager game = Boot.Game(true);
		string player = game.PlayerID;
		game.SaveFile.coins = new BigInteger("123456789012345678901234567890");
		game.SaveFile.bossLevel = 7;
		game.SaveFile.upgradeLevelsDictionary[UpgradeTypes.Hero] = 42;
		game.SaveFile.upgradeLevelsDictionary[UpgradeTypes.Dragon2] = 3;
		game.SaveFile.upgradeOffsetsDictionary[UpgradeTypes.Dragon2] = 0;
		game.SaveFile.artefactLevelsDictionary[ArtefactTypes.ExtendedPotionTime] = 2;
		game.SaveFile.achievementsDictionary[AchievementTypes.TapXTimes].IncrementValue(150);
		game.Save(true);

		// What was written reads back into an equal save, and writes the same JSON again.
		JSONObject stored = StoredSave();
		Assert.Equal(stored.ToString(), new SaveContainer(stored).GetJSON().ToString());

		game = Boot.Game(false);
		Assert.Equal(player, game.PlayerID);
		Assert.Equal("123456789012345678901234567890", game.SaveFile.coins.ToString());
		Assert.Equal(7, game.SaveFile.bossLevel);
		Assert.Equal(42, game.SaveFile.upgradeLevelsDictionary[UpgradeTypes.Hero]);
		// A save of this version goes through none of the migrations for older ones (which drop dragons and artefacts).
		Assert.Equal(3, game.SaveFile.upgradeLevelsDictionary[UpgradeTypes.Dragon2]);
		Assert.Equal(2, game.SaveFile.artefactLevelsDictionary[ArtefactTypes.ExtendedPotionTime]);
		DynamicAchievementData taps = game.SaveFile.achievementsDictionary[AchievementTypes.TapXTimes];
		Assert.Equal("150", taps.CurrentValue.ToString());
		Assert.True(taps.LevelCompleted);
	}

	[Fact]
	public void TamperedSaveIsReadAsNoneAndANewPlayerIsMade()
	{
		MainManager game = Boot.Game(true);
		string player = game.PlayerID;
		game.SaveFile.bossLevel = 9;
		game.Save(true);
		string data = PlayerPrefs.GetString("sda");
		PlayerPrefs.SetString("sda", (data[0] == 'A' ? "B" : "A") + data.Substring(1));

		game = Boot.Game(false);
		Assert.NotEqual(player, game.PlayerID);
		Assert.Equal(1, game.SaveFile.bossLevel);
		Assert.Equal(game.DynamicBalanceData.KnightUpgradeCostList[0], game.SaveFile.coins);
		// The new player's save replaces the broken one at once.
		Assert.Equal(game.PlayerID, StoredSave().GetString("PID#"));
	}

	[Fact]
	public void BadFieldsFallBackToTheirDefaults()
	{
		MainManager game = Boot.Game(true);
		JSONObject save = game.SaveFile.GetJSON();
		save["Cd"] = 500;
		save["UPGa"] = new JSONObject { { "0", 30 }, { "hero", 2 } };
		save["Dd"] = "77";

		SaveContainer read = new SaveContainer(save);
		// A number where a string is kept reads as the default, not as the number.
		Assert.Equal(game.DynamicBalanceData.KnightUpgradeCostList[0], read.coins);
		Assert.Equal("77", read.diamonds.ToString());
		// One bad key drops the whole level set: the hero and the first dragon start at level 1.
		Assert.Equal(2, read.upgradeLevelsDictionary.Count);
		Assert.Equal(1, read.upgradeLevelsDictionary[UpgradeTypes.Hero]);
		Assert.Equal(1, read.upgradeLevelsDictionary[GetUpgradeTypeForHelper(game.DynamicBalanceData.DragonHelpersUnlockList[0])]);
		// Every type gets an entry, so the game can index them all.
		Assert.Equal(game.DynamicBalanceData.StaticAchievementsDataDictionary.Count, read.achievementsDictionary.Count);
		Assert.Equal(INGREDIENT_TYPES.Length, read.ingredientAmountsDictionary.Count);
		Assert.Equal(ARTEFACT_TYPES.Length, read.artefactLevelsDictionary.Count);
	}
}
