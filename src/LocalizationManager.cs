/*
 * Loads the English texts once and keeps them as the fallback, then picks the current language
 * from the saved choice or the device language and loads its texts as well. Every lookup goes
 * through GetValue, which reads the current language first and English second. Plain, indexed and
 * complex entries use their enum name as the JSON key, so an enum member and its JSON key must
 * match exactly. ChangeLanguage swaps the current texts at once and saves the choice to
 * PlayerPrefs for the next start.
 */
using System;
using Boomlagoon.JSON;
using UnityEngine;

// Texts of the game. Each language is one JSON file in Resources/Localization (entry name to text,
// indexed and complex entries as arrays); a text missing from a language comes from English.
public class LocalizationManager
{
	public enum Languages
	{
		/// <summary>
		/// At start-up a saved choice that parses to Undefined counts as no choice, and the device
		/// language is used instead.
		/// </summary>
		Undefined = -1,
		English,
		Chinese
	}

	// Values are stored in saves (EntryNameData) and scenes: append new names at the end only.
	public enum Entries
	{
		ALongTimeAgo, Accept, AchBounceOffTheHorseXTimes, AchBuyXSwords, AchCollectXChests, AchCollectXGold, AchCollectXIngredients,
		AchCompleteXKingdoms, AchCookXPotions, AchKillXBosses, AchKillXMonsters, AchKillXStrongMonsters, AchSummonGoldenDragonXTimes,
		AchTapHorseXTimes, AchTapXTimes, AchUpgLevelXTimes, AchWalkXKMs, Achievements, Armor, ArmorDescAllDmgBon,
		ArmorDescGoldMul, ArmorDescSkullsMb, ArmorInstructions, ArmorLocked, Artefacts, ArtefactsInstructions,
		AutoTapHelperName, AutoTapVideoConfirm, AwayFor14DaysLocalNotification, AwayFor3DaysLocalNotification,
		AwayFor7DaysLocalNotification, BestValue, BossIsComing, BossOnly, BoughtArmorAndGoneLocalNotification,
		Buy, BuyASlot, BuyDiamonds, BuyXDiamonds, ChangeLanguageConfirm, ChapterX, CheckItOut, ChestsInstructions,
		ChestsMinimumReadyLocalNotification, ChestsReadyLocalNotification1, ChestsReadyLocalNotification2, ChestsReadyLocalNotification3,
		CloudMessageIncompatibleSaveMsg, CloudMessageUpdateSaveMsg, CloudMessageUseCloud, CloudMessageUseLocal,
		CloudTitle, CoinGhostWatchVideoAndGetMoreCoins, Credits, DMGToBoss, DailyBonus, DailyBonusAdditionalBonus,
		DailyBonusMissedLocalNotification, DailyBonusPlay7Days, DailyBonusTapOnAChest, DailyRouletteRewardXDescription,
		DailyRouletteRewardXName, DayX, DayXPlus, DefaultDagger, DragonDamage, DragonDamageBoost, EqCannonDamage,
		EqLightningDamage, EqSnowDamage, EqTapDamage, Equip, Equipped, Exchange, ExchangeInstructionsUnavailable,
		FBConnected, FBDisconnected, FBError, FBLoggingIn, FBLogin, FBLogout, FacebookPage, FreezeOnlyForBosses,
		GameName, GenuineCheckFailed, GetIngredients, GetIngredientsVideoConfirm, GetReward, GetXCoins, Ghost,
		GoPrestige, Great, HeresYourReward, HorseSpeedDownIsOverLocalNotification, HorseSpeedUpMaxTimeLeft, HorseSpeedUpMaxTreasures,
		HorseSpeedUpTimeLeft, IllBeBack, IngredientMissing, KillMonsters, LightningNoOneToStrike, Loading, Locked,
		MBattleLost, MagicSpin, MagicSteel, ManaReadyLocalNotification, MaxPotionsWarning, MaxStars, MegaBoss,
		MegaBossFallback, MegaBossGhost, MegaPackName, MissionActive, MissionCompleted, MissionKillBossCannon,
		MissionKillBossFire, MissionKillBossFreeze, MissionKillBossPoison, MissionKillBossSnowball, MissionKillMonstersAnyWeapon,
		MissionKillMonstersBow, MissionKillMonstersCannon, MissionKillMonstersFire, MissionKillMonstersLightning,
		MissionKillMonstersPoison, MissionKillMonstersSpear, MultiplierIsOverLocalNotification, Music, NewAbilityX,
		NewHelperX, NewRoomX, NewStuffHaveArrived, NewStuffIn, NewSwordsNow, NextKingdomStartReward, NextKingdomStartRewardTitle,
		NextStar, NoThanks, NotEnoughDiamondsWndMessageA, NotEnoughDiamondsWndMessageB, NotEnoughDiamondsWndTitle,
		Notifications, OK, Permanent3xName, PersonalStats, PlayMarket, PlayOn, Popular, PotionActivated, PotionExtended,
		PotionReadyLocalNotification1, PotionReadyLocalNotification2, PotionReadyLocalNotification3, PreparingPurchase,
		PreparingVideo, Prestige, PrestigeInfo, PrestigeX, PurchaseNotAvailable, PurchaseOK, Purchased, Quit,
		RageMode, RageModeVideoConfirm, RateAppNo, RateUsOnStore, RatingShare, ReadyToSummon, Reborn, RebornAsNewHero,
		RebornConfirmation, RefillTutorialWindowMessage, RefillTutorialWindowTitle, RefillingTimeLeft, RemoveAdsDescription,
		RemoveAdsName, ResearchAfterKillingXMonsters, ResearchNewPotion, Researching, Reset, RestoreNotAvailable,
		RestoreOK, RestorePurchases, RestorePurchasesOffer, RestoringPurchases, ResurrectionCrossInfo, Reward,
		RouletteLadyTextRewardActive, RouletteLadyTextRewardInactive, ScreenSidesTapMessage, ScreenSidesTapTitle,
		SelectLanguage, Sharing, SharingNotAvailable, SharingOK, ShortMegaRewardBoostVideoConfirm, Skip, SlayCurrentBoss,
		SlayXBosses, SnowballOnlyForBosses, Sounds, StartResearch, StarterPackName, Summon, SummonedTimeLeft,
		SureQuit, TapsPerSecond, ThanksForPurchase, TimerCompactHoursMinutesSeconds, TimerCompactMinutesSeconds,
		TimerCompactSeconds, TimerDays, TimerHours, TimerMinutes, ToCritical, TotalRating, Treasures, TutorialEquipmentSummaryMessage,
		TutorialEquipmentWelcomeMessage, TutorialNotCompletedLocalNotification, TutorialTapOnScreen, Unavailable,
		Unlock, UpdateSwordsNowConfirm, UpgDMGBoost, UpgDMGTitle, UpgDescDragon1, UpgDescDragon10, UpgDescDragon11,
		UpgDescDragon12, UpgDescDragon13, UpgDescDragon14, UpgDescDragon15, UpgDescDragon16, UpgDescDragon17,
		UpgDescDragon18, UpgDescDragon19, UpgDescDragon2, UpgDescDragon20, UpgDescDragon3, UpgDescDragon4, UpgDescDragon5,
		UpgDescDragon6, UpgDescDragon7, UpgDescDragon8, UpgDescDragon9, UpgDescFire, UpgDescLightning, UpgDescPoison,
		UpgDescSnow, UpgDescTap, UpgMAXLVL, UpgNameCannon, UpgNameDragon1, UpgNameDragon10, UpgNameDragon11, UpgNameDragon12,
		UpgNameDragon13, UpgNameDragon14, UpgNameDragon15, UpgNameDragon16, UpgNameDragon17, UpgNameDragon18,
		UpgNameDragon19, UpgNameDragon2, UpgNameDragon20, UpgNameDragon3, UpgNameDragon4, UpgNameDragon5, UpgNameDragon6,
		UpgNameDragon7, UpgNameDragon8, UpgNameDragon9, UpgNameFire, UpgNameLightning, UpgNamePoison, UpgNameSnow,
		UpgNameTap, Upgrade, UpgradeNextWorld, VideoNotAvailable, Wait, WaitingForVideoResult, Watch, WatchAgain,
		WatchShortVideoAndRefill, WatchShortVideoTitle, WatchShortVideoToRespin, WatchShortVideoToSpin, WatchVideoAndSpeedUpHorse,
		WatchVideoAndSpeedUpHorseAgain, WheelStoppedFor24HoursLocalNotification, WhoArePlayingWithYou, XLeft,
		XMoreDiamonds, XMultiplier, XPercentOff, XTapDamage, XToBoss, YesSure, YouAreReadyToReborn, YourAlly, Potions
	}

	// Indexes are 1-based: ring, boss and mega boss numbers.
	public enum IndexedEntries
	{
		RingXXX, BossXXXname, MegaBossXXXname
	}

	// Parts of generated names; the part indexes are stored in saves.
	public enum ComplexEntries
	{
		SplashTexts, ChapterNounsStartA, ChapterAdjectivesA, ChapterNounsEndA, ChapterAdjB, ChapterNounB,
		SwordNamesMain, SwordNamesPrefix, SwordNamesSuffix, MonsterSpeech
	}

	/// <summary>
	/// With the enum name appended this gives a Resources path such as Localization/Chinese, loaded
	/// as a TextAsset without an extension.
	/// </summary>
	private const string TEXTS_PATH = "Localization/";
	private const string LANGUAGE_PREFS_KEY = "language";

	/// <summary>
	/// Loaded in the constructor and, being readonly, never replaced; any key the current language
	/// lacks is read from here.
	/// </summary>
	private readonly JSONObject englishTexts;
	private JSONObject currentTexts;

	public Languages CurrentLanguage { get; private set; }

	public LocalizationManager()
	{
		englishTexts = LoadTexts(Languages.English);

		// The language picked in the language select scene wins over the device language.
		Languages language;
		// Three cases fall back to the device language: no saved key, a string that is neither a
		// Languages name nor a number, or Undefined. A saved "Chinese" skips the switch entirely.
		if (!PlayerPrefs.HasKey(LANGUAGE_PREFS_KEY) || !Enum.TryParse(PlayerPrefs.GetString(LANGUAGE_PREFS_KEY), out language) || language == Languages.Undefined)
		{
			// Any Chinese variant of the device language maps to Chinese; every other system
			// language, unknown included, gets English.
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Chinese:
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.ChineseTraditional:
					language = Languages.Chinese;
					break;
				default:
					language = Languages.English;
					break;
			}
		}
		// The detected language is not written to PlayerPrefs here, so the device language is
		// checked again on each start until ChangeLanguage saves a choice.
		SetLanguage(language);
	}

	public void ChangeLanguage(Languages language)
	{
		SetLanguage(language);
		// Stored as the enum name, the form the constructor parses back; Save writes it to disk
		// now instead of at application quit.
		PlayerPrefs.SetString(LANGUAGE_PREFS_KEY, language.ToString());
		PlayerPrefs.Save();
	}

	public string GetEntry(Entries entry)
	{
		// For example, Entries.Buy looks up the key "Buy", so renaming a member breaks its lookup.
		return GetStringEntry(entry.ToString());
	}

	// Fills the {0}, {1}... places of the text with the parameters in order.
	public string GetEntryWithParams(Entries entry, params string[] parameters)
	{
		// A text "{0} of {1}" with parameters "3" and "5" gives "3 of 5"; the cast passes the
		// strings as the argument list.
		return string.Format(GetEntry(entry), (object[])parameters);
	}

	// Entries named at run time ("Artefact" + type, "Armor" + key...). An unknown id shows as itself.
	public string GetStringEntry(string id)
	{
		JSONValue value = GetValue(id);
		// When GetValue gives null, the id itself is shown, so a missing text appears as its key
		// instead of failing.
		return value != null ? value.Str : id;
	}

	public string GetIndexedEntry(IndexedEntries entry, int index)
	{
		// The 1-based index is shifted to the array's 0-based slot: boss 1 reads element 0 and
		// boss 12 reads element 11. There is no null check here, so the entry must exist in the
		// current language or in English.
		return GetValue(entry.ToString()).Array[index - 1].Str;
	}

	public string GetComplexEntryByIndex(ComplexEntries entry, int index)
	{
		// This index is 0-based, as returned by GetRandomComplexEntryIndex, so a saved index reads
		// back the same part as long as the array keeps its order.
		return GetValue(entry.ToString()).Array[index].Str;
	}

	public int GetRandomComplexEntryIndex(ComplexEntries entry)
	{
		// The integer Range excludes its maximum, so an array of 5 gives 0 to 4.
		return UnityEngine.Random.Range(0, GetValue(entry.ToString()).Array.Length);
	}

	// Monsters say more daring things as the mega boss level grows: one list of lines per level, the
	// last list for every level past it. The line just said is not picked twice in a row.
	public string GetMonsterSpeechComplexEntry(int megaBossLevel, int lastIndex, out int newIndex)
	{
		JSONArray levels = GetValue(ComplexEntries.MonsterSpeech.ToString()).Array;
		// Levels are 1-based and clamped to the lists that exist: with 3 lists, level 1 reads list
		// 0, level 5 reads list 2, and level 0 or below reads list 0.
		JSONArray lines = levels[Mathf.Clamp(megaBossLevel - 1, 0, levels.Length - 1)].Array;
		// Redraws while the pick equals lastIndex; the length check stops a one-line list from
		// looping forever, and a lastIndex of -1 accepts the first draw.
		do
		{
			newIndex = UnityEngine.Random.Range(0, lines.Length);
		} while (newIndex == lastIndex && lines.Length > 1);
		return lines[newIndex].Str;
	}

	private void SetLanguage(Languages language)
	{
		CurrentLanguage = language;
		// English reuses the already parsed fallback instead of loading its file again, while any
		// other language is parsed again on every switch.
		currentTexts = language == Languages.English ? englishTexts : LoadTexts(language);
	}

	private static JSONObject LoadTexts(Languages language)
	{
		TextAsset asset = Resources.Load<TextAsset>(TEXTS_PATH + language);
		// A missing file yields an empty object, so every lookup then falls through to English.
		return asset != null ? JSONObject.Parse(asset.text) : new JSONObject();
	}

	private JSONValue GetValue(string key)
	{
		// A partly translated file still shows every text, because any key the current language
		// lacks is read from English.
		return currentTexts.ContainsKey(key) ? currentTexts[key] : englishTexts[key];
	}
}
