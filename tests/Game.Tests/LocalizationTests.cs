using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;
using static Constants.Gameplay;
using Entries = LocalizationManager.Entries;

// LocalizationManager as MainManager creates it, and the names built from its texts.
public class LocalizationTests
{
	static JSONObject English()
	{
		return JSONObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "English.json")));
	}

	[Fact]
	public void TextsFillTheirPlacesAndIndexedEntriesCountFromOne()
	{
		Boot.NewWorld();
		LocalizationManager texts = new LocalizationManager();

		// The mega boss ghost title as GameplayManager builds it: mega boss names are 1-based.
		Assert.Equal("Ghost 2 of Dragon King", texts.GetEntryWithParams(Entries.MegaBossGhost, texts.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, 1), "2"));
		Assert.Equal("1h 2m 3s", texts.GetEntryWithParams(Entries.TimerCompactHoursMinutesSeconds, "1", "2", "3"));
		Assert.Equal("Copper Ring", texts.GetIndexedEntry(LocalizationManager.IndexedEntries.RingXXX, 1));
		Assert.Equal("Night Terror", texts.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, 60));
		Assert.Equal("Blade", texts.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.SwordNamesMain, 0));
		// Texts named at run time come from the same table; an unknown id shows as itself.
		Assert.Equal(texts.GetEntry(Entries.GameName), texts.GetStringEntry("GameName"));
		Assert.Equal("NoSuchText", texts.GetStringEntry("NoSuchText"));
		for (int i = 0; i < 50; i++)
		{
			Assert.False(string.IsNullOrEmpty(texts.GetComplexEntryByIndex(LocalizationManager.ComplexEntries.SplashTexts, texts.GetRandomComplexEntryIndex(LocalizationManager.ComplexEntries.SplashTexts))));
		}
	}

	[Fact]
	public void MonsterSpeechGrowsWithTheMegaBossAndNeverRepeatsALine()
	{
		Boot.NewWorld();
		LocalizationManager texts = new LocalizationManager();
		JSONArray levels = English().GetArray("MonsterSpeech");

		// Level 1 speaks from the first list; levels past the last list keep to the last one.
		foreach (int megaBossLevel in new[] { 1, 2, levels.Length + 5 })
		{
			JSONArray lines = levels[Math.Min(megaBossLevel, levels.Length) - 1].Array;
			int last = -1;
			for (int i = 0; i < 40; i++)
			{
				int previous = last;
				string line = texts.GetMonsterSpeechComplexEntry(megaBossLevel, last, out last);
				Assert.NotEqual(previous, last);
				Assert.Equal(lines[last].Str, line);
			}
		}
	}

	[Fact]
	public void EveryTextTheGameNamesIsWritten()
	{
		MainManager game = Boot.Game(true);
		LocalizationManager texts = game.GlobalLocalization;

		List<string> ids = Enum.GetNames(typeof(Entries)).ToList();
		ids.AddRange(Enum.GetNames(typeof(LocalizationManager.IndexedEntries)));
		ids.AddRange(Enum.GetNames(typeof(LocalizationManager.ComplexEntries)));
		ids.AddRange(Enum.GetNames(typeof(StatTypes)).Select(t => "Stat" + t));
		ids.AddRange(Enum.GetNames(typeof(TutorialTypes)).Where(t => t != "Wait").Select(t => "Tutorial" + t));
		ids.AddRange(Enum.GetNames(typeof(IngredientTypes)).Select(t => "Ingredient" + t));
		ids.AddRange(Enum.GetNames(typeof(UnlockableTypes)).Select(t => "Unlockable" + t));
		JSONObject english = English();
		Assert.Equal(new string[0], ids.Where(id => !english.ContainsKey(id)).ToArray());

		// The catalogues MainManager builds at boot read their names from the texts.
		Assert.Equal("Copper Ring", game.RingsDataDictionary.Values.First().NameData.GetName());
		Assert.Equal(texts.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, 60), game.EnemyDataDictionary["b60"].Name);
		HashSet<string> written = new HashSet<string>(english.Where(p => p.Value.Type == JSONValueType.String).Select(p => p.Value.Str));
		Assert.All(game.ArmorDataList, armor => Assert.Contains(armor.NameData.GetName(), written));
		Assert.Equal(Enum.GetValues(typeof(ArtefactTypes)).Length, game.ArtefactsDataDictionary.Count);
		// Artefact and potion texts hold "name|description".
		foreach (StringWithDescriptionNameData name in game.ArtefactsDataDictionary.Values.Select(a => a.NameData).Concat(game.PotionsDataList.Select(p => p.NameData)))
		{
			Assert.False(string.IsNullOrEmpty(name.GetName()));
			Assert.False(string.IsNullOrEmpty(name.GetDescription()));
			Assert.DoesNotContain("|", name.GetName() + name.GetDescription());
		}
	}

	[Fact]
	public void ChosenLanguageIsKeptAndALanguageWithoutTextsShowsEnglish()
	{
		MainManager game = Boot.Game(true);
		try
		{
			game.ChangeLanguage(LocalizationManager.Languages.English);
			string english = game.GlobalLocalization.GetEntry(Entries.OK);
			string ring = game.RingsDataDictionary.Values.First().NameData.GetName();

			// The language select scene's call: texts and fonts follow, and Chinese has no texts of its own.
			game.ChangeLanguage(LocalizationManager.Languages.Chinese);
			Assert.Equal(LocalizationManager.Languages.Chinese, game.GlobalLocalization.CurrentLanguage);
			Assert.Equal(FontsManager.FontTypes.Chinese, game.GlobalFonts.CurrentFontType);
			Assert.Equal(english, game.GlobalLocalization.GetEntry(Entries.OK));
			Assert.Equal(ring, game.RingsDataDictionary.Values.First().NameData.GetName());

			game = Boot.Game(false);
			Assert.Equal(LocalizationManager.Languages.Chinese, game.GlobalLocalization.CurrentLanguage);
			Assert.Equal(FontsManager.FontTypes.Chinese, game.GlobalFonts.CurrentFontType);
		}
		finally
		{
			PlayerPrefs.DeleteKey("language");
			PlayerPrefs.Save();
		}
	}

	[Fact]
	public void ChapterAndSwordNamesAreBuiltFromStoredParts()
	{
		MainManager game = Boot.Game(true);

		Assert.Equal("Valley of the Eternal Bones", new ChapterComplexNameData(JSONObject.Parse("{\"i\":[1,1,2]}")).GetName());
		Assert.Equal("Crimson Plains", new ChapterComplexNameData(JSONObject.Parse("{\"i\":[3,4]}")).GetName());
		// Sword parts are main, prefix, suffix; -1 leaves a part out, no parts is the starting dagger.
		Assert.Equal("Saber of Doom", new SwordsComplexNameData(JSONObject.Parse("{\"i\":[2,-1,0]}")).GetName());
		Assert.Equal("Royal Blade", new SwordsComplexNameData(JSONObject.Parse("{\"i\":[0,4,-1]}")).GetName());
		Assert.Equal(game.GlobalLocalization.GetEntry(Entries.DefaultDagger), new SwordsComplexNameData(true).GetName());

		// A generated sword keeps its name through the save form.
		for (int i = 0; i < 20; i++)
		{
			SwordsComplexNameData sword = new SwordsComplexNameData(false);
			Assert.Equal(sword.GetName(), new SwordsComplexNameData(sword.GetJSON()).GetName());
			Assert.Equal(sword.GetName(), sword.Copy().GetName());
		}

		// A new save's chapter is named from its parts.
		Assert.False(string.IsNullOrEmpty(game.SaveFile.currentChapterName.GetName()));
	}
}

// SoundManager under MainManager: the player's sound and music settings.
public class SoundTests
{
	[Fact]
	public void SoundsSwitchedOffStaySilentAndSwitchedBackOnAreHeard()
	{
		SoundManager sound = Boot.Game(true).GlobalSound;
		sound.SoundsEnabled = false;
		sound.MusicEnabled = false;
		sound.PlaySound(SoundManager.Sounds.KnightAttack);
		sound.PlaySoundLoop(SoundManager.Sounds.HorseRun, true);
		sound.PlayMusic(SoundManager.MusicThemes.MainTheme1, null, 1f, true);
		Assert.DoesNotContain(sound.GetComponentsInChildren<AudioSource>(), s => s.isPlaying || (s.clip != null && s.clip.name == "KnightAttack"));

		// Switched back on, the same calls are heard.
		sound.SoundsEnabled = true;
		sound.MusicEnabled = true;
		sound.PlaySound(SoundManager.Sounds.KnightAttack);
		sound.PlaySoundLoop(SoundManager.Sounds.HorseRun, true);
		AudioSource[] sources = sound.GetComponentsInChildren<AudioSource>();
		Assert.Contains(sources, s => s.clip != null && s.clip.name == "KnightAttack");
		Assert.Contains(sources, s => s.isPlaying && s.clip.name == "HorseRun");
		Assert.Contains(sources, s => s.isPlaying && s.clip.name == "MainTheme1");
	}
}
