using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// GameplayManager runs only inside the battle scene (its Start places and wires some forty scene objects), so its rules are
// tested where they leave it: the save and reset it ends a travel or reborn with, the language screen it sends the player
// to, and the objective it counts kills on. LanguageSelectManager runs its own scene, built here as Unity's loader would.
public class GameplayTests
{
	static void Reload(MainManager game)
	{
		for (int frame = 0; !Program.LoadingFinished(game); frame++)
		{
			Assert.True(frame < 3000, "the reload did not finish");
			Boot.Step(1f / 30f);
		}
	}

	// A travel or reborn ends with Save(true) and ResetGame(true): the reset is announced and the game reloads the saved
	// player into the battle. The genuine warning's reset deletes the saves in its callback, before the loader reads them.
	[Fact]
	public void ResetReloadsTheSavedPlayerAndAWipingCallbackMakesANewOne()
	{
		MainManager game = Boot.Game(true);
		game.SaveFile.demoShown = true; // as the demo's end sets it, so the reload asks for the battle
		string player = game.PlayerID;
		int resets = 0;
		game.OnReset += () => resets++;
		game.Save(true);
		game.ResetGame(true);
		Assert.Equal(1, resets);
		Reload(game);

		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.Equal(player, game.PlayerID);

		game.ResetGame(true, false, () => game.SpecialCallbackNukeSaves(true));
		Reload(game);
		Assert.Equal(2, resets);
		Assert.NotEqual(player, game.PlayerID);
		Assert.Empty(FrameLoop.Errors);
	}

	// Accepting the language change saves and resets into scene 4; picking a flag there changes the language at once and
	// OK resets back into the battle with the same save.
	[Fact]
	public void LanguageChangeGoesThroughTheLanguageSceneAndBackToTheBattle()
	{
		MainManager game = Boot.Game(true);
		game.SaveFile.demoShown = true;
		string player = game.PlayerID;
		game.Save(true);
		game.ResetGame(false, true, null);
		Reload(game);
		Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);

		GameObject root = new GameObject("LanguageSelect");
		root.SetActive(false);
		LanguageSelectManager screen = root.AddComponent<LanguageSelectManager>();
		SceneBuilder.Fill(screen, 2);
		List<LanguageSelectItem> items = SceneBuilder.Field<List<LanguageSelectItem>>(screen, "_items");
		foreach (LocalizationManager.Languages language in new[] { LocalizationManager.Languages.English, LocalizationManager.Languages.Chinese })
		{
			LanguageSelectItem item = (LanguageSelectItem)SceneBuilder.Child(screen, language.ToString(), typeof(LanguageSelectItem), 1);
			typeof(LanguageSelectItem).GetField("language", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(item, language);
			items.Add(item);
		}
		root.SetActive(true);
		Boot.Step(1f / 30f);

		Assert.Equal((1f, 0.5f), (Flag(items[0]), Flag(items[1])));
		SceneBuilder.Field<tk2dUIItem>(items[1], "button").SimulateClick();
		Assert.Equal(LocalizationManager.Languages.Chinese, game.GlobalLocalization.CurrentLanguage);
		Assert.Equal((0.5f, 1f), (Flag(items[0]), Flag(items[1])));
		Assert.Equal(game.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), SceneBuilder.Field<tk2dTextMesh>(screen, "_okButtonText").text);

		SceneBuilder.Field<tk2dUIItem>(screen, "_okButton").SimulateClick();
		Reload(game);

		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.Equal(player, game.PlayerID);
		Assert.Equal(LocalizationManager.Languages.Chinese, game.GlobalLocalization.CurrentLanguage);
		Assert.Empty(FrameLoop.Errors);
	}

	// A new player's objective, as GameplayManager builds it from the save: kills count up and complete it on the target
	// kill. A boss objective counts its health down instead and completes at zero.
	[Fact]
	public void KillObjectiveCompletesOnItsTargetKillAndBossObjectiveAtZeroHealth()
	{
		MainManager game = Boot.Game(true);
		SaveContainer save = game.SaveFile;
		ObjectiveData objective = new ObjectiveData(save.activeObjectiveType, save.activeObjectiveStartValue, save.activeObjectiveTargetValue, save.activeObjectiveCurrentValue);
		Assert.Equal(ObjectiveData.Types.KillMonstersToMakeBossAppear, objective.Type);
		Assert.Equal(game.DynamicBalanceData.MonstersToKillToMakeBossAppearList[0], objective.TargetValue);
		objective.CurrentValue = objective.TargetValue - 1;
		Assert.False(objective.IsCompleted());
		objective.CurrentValue++;
		Assert.True(objective.IsCompleted());
		Assert.Equal(1f, objective.GetProgressPercentage());

		ObjectiveData boss = new ObjectiveData(ObjectiveData.Types.KillBoss, 400, 0, 400);
		boss.CurrentValue = 100;
		Assert.Equal(0.25f, boss.GetProgressPercentage());
		Assert.False(boss.IsCompleted());
		boss.CurrentValue = -5;
		Assert.True(boss.IsCompleted());
	}

	static float Flag(LanguageSelectItem item)
	{
		return SceneBuilder.Field<tk2dSprite>(item, "flagSprite").color.a;
	}
}
