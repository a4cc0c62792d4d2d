/*
 * Prepares the gameplay scene from saved progress in a single Start pass. Scene objects are first
 * positioned relative to the camera rectangle, and later placements read earlier ones. Every saved
 * value is then moved from MainManager's save file into this manager's own fields and freshly
 * built collections. Balance values, upgrade predictors and the next dragon unlock are derived
 * from those fields, and the player, boss, mega boss, dragon helpers, horse and GUI are
 * initialised from them. Handlers are attached to GUI controls and to MainManager's services.
 * Last, the saved potion timeouts are handed to PostStartCoroutine.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ScottGarland;
using Facebook.Unity;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	private void Start()
	{
		// The manager's own y is a fixed distance below the top of the camera rectangle, pushed
		// down further by IPhoneXVerticalOffset. The player, cannon, horse cave and bow all take
		// their y from this position, so it has to be set first.
		transform.position = new Vector3(0, MainManager.Instance.GlobalCameraRect.yMax - 4.48f - MainManager.Instance.IPhoneXVerticalOffset - 2.78f, 0);

		// The player's x is the camera's left edge plus two cannon widths plus half the player's
		// collision width. That puts the left side of the collision box two cannon widths in from
		// the edge. The playerDefaultX field below repeats this formula, so a change here needs
		// the same change there.
		player.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin + cannon.GetBounds().size.x * 2 + player.GetCollisionBounds().extents.x,
			transform.position.y - 3.56f,
			-2f
		);

		// Only z is rewritten; x and y keep their scene values. The z values 2, 3 and 4 put the
		// three backgrounds in a fixed depth order.
		background1.transform.position = new Vector3(background1.transform.position.x, background1.transform.position.y, 2);
		background2.transform.position = new Vector3(background2.transform.position.x, background2.transform.position.y, 3);
		background3.transform.position = new Vector3(background3.transform.position.x, background3.transform.position.y, 4);
		// At z 2.99 the rage backdrop sits between background1 (2) and background2 (3), just in
		// front of background2.
		backgroundRage.transform.position = new Vector3(backgroundRage.transform.position.x, backgroundRage.transform.position.y, 2.99f);

		// The cannon's x is one cannon width in from the left edge, which is half of the player's
		// offset. It copies the player's y, so the player has to be positioned above it.
		cannon.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin + cannon.GetBounds().size.x,
			player.transform.position.y,
			-2f
		);

		// The cave is aligned to the camera's left edge. Its y is the manager's y minus half the
		// action-area height, plus 0.2. Its z keeps its scene value.
		horseCave.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin,
			transform.position.y - GetActionAreaBounds().extents.y + 0.2f,
			horseCave.transform.position.z
		);
		// The width is the camera width times 100, rounded up. For example, 5.625 units becomes
		// 562.5 and then 563. The height is left as it was.
		horseCave.dimensions = new Vector2(
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100),
			horseCave.dimensions.y
		);

		// The pole is moved in from the left edge by three quarters of its own half-width; its y
		// and z stay as placed in the scene.
		horseCavePole.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin + horseCavePole.GetBounds().extents.x * 0.75f,
			horseCavePole.transform.position.y,
			horseCavePole.transform.position.z
		);

		// The hangar's x is the camera's right edge minus half its width. With bounds centred on
		// the transform, its right side lines up with the camera's right edge.
		horseCaveHangar.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - horseCaveHangar.GetBounds().extents.x,
			horseCaveHangar.transform.position.y,
			horseCaveHangar.transform.position.z
		);

		// The ground reads the cave's position and bounds, so it must come after the cave is
		// placed and resized. Its y is the cave's lower bound (centre minus half-height) raised by
		// 0.2.
		ground.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin,
			horseCave.transform.position.y - horseCave.GetBounds().extents.y + 0.2f,
			ground.transform.position.z
		);
		// The ground is as wide as the cave. Its height covers the distance from its y down to the
		// camera bottom, times 100 and rounded up. For example, a ground y of -3.1 with yMin -5
		// gives 1.9 × 100 = 190.
		ground.dimensions = new Vector2(
			Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100),
			Mathf.CeilToInt(Mathf.Abs(ground.transform.position.y - MainManager.Instance.GlobalCameraRect.yMin) * 100)
		);

		// The bow's x is half its width left of the camera edge. If its bounds are centred, the
		// whole sprite sits off-screen to the left. Its y adds half its height to the player's
		// line (manager y minus 3.56), so its lower edge rests on that line.
		bowSprite.transform.position = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMin - bowSprite.GetBounds().extents.x,
			transform.position.y - 3.56f + bowSprite.GetBounds().extents.y,
			bowSprite.transform.position.z
		);

		// From here on, saved state is loaded. The Dictionary copy constructor builds a new
		// dictionary, so adding or removing keys here leaves the save file's collection unchanged.
		upgradeLevelsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>(MainManager.Instance.SaveFile.upgradeLevelsDictionary);
		equipmentIsAvailable = MainManager.Instance.SaveFile.equipmentIsAvailable;
		nextEquipmentGenerationDate = MainManager.Instance.SaveFile.nextEquipmentGenerationDate;
		equipmentFirstSwordBought = MainManager.Instance.SaveFile.equipmentFirstSwordBought;
		// The capacity is preset to the saved count. Each value stored is whatever the saved
		// entry's Copy() returns, not the save file's own reference.
		swordsPackInStockDictionary = new Dictionary<string, EquipmentData>(MainManager.Instance.SaveFile.swordsPackInStockDictionary.Count);
		foreach (KeyValuePair<string, EquipmentData> pair in MainManager.Instance.SaveFile.swordsPackInStockDictionary)
		{
			swordsPackInStockDictionary.Add(pair.Key, pair.Value.Copy());
		}
		// Owned equipment is copied the same way. The equipped IDs loaded next must all be keys of
		// this dictionary, because the player setup below looks each one up with the indexer.
		ownedEquipmentDictionary = new Dictionary<string, OwnedEquipmentData>(MainManager.Instance.SaveFile.ownedEquipmentDictionary.Count);
		foreach (KeyValuePair<string, OwnedEquipmentData> pair in MainManager.Instance.SaveFile.ownedEquipmentDictionary)
		{
			ownedEquipmentDictionary.Add(pair.Key, pair.Value.Copy());
		}
		equippedEquipmentIDsDictionary = new Dictionary<Constants.Gameplay.EquipmentTypes, string>(MainManager.Instance.SaveFile.equippedEquipmentIDsDictionary);
		unlockedSwordSlots = MainManager.Instance.SaveFile.unlockedSwordSlots;
		// This is called only after the owned, equipped and sword-slot data above are all loaded.
		SortOwnedEquipment();
		potionsAreAvailable = MainManager.Instance.SaveFile.potionsAreAvailable;
		ingredientAmountsDictionary = new Dictionary<Constants.Gameplay.IngredientTypes, int>(MainManager.Instance.SaveFile.ingredientAmountsDictionary);
		potionTimeoutsDictionary = new Dictionary<Constants.Gameplay.PotionTypes, int>(); //Will be populated shortly
		// The saved timeouts go into this local rather than the field. It is passed to
		// PostStartCoroutine at the end of Start, so the field stays empty for the rest of this
		// method, including the active-potion scroll setup below.
		Dictionary<Constants.Gameplay.PotionTypes, int> newTimeoutsDictionary = new Dictionary<Constants.Gameplay.PotionTypes, int>(MainManager.Instance.SaveFile.potionTimeoutsDictionary);
		usedPotionsList = new List<Constants.Gameplay.PotionTypes>(MainManager.Instance.SaveFile.usedPotionsList);
		// Achievement entries are copied through Copy() the same way as the equipment entries.
		achievementsDictionary = new Dictionary<Constants.Gameplay.AchievementTypes, DynamicAchievementData>(MainManager.Instance.SaveFile.achievementsDictionary.Count);
		foreach (KeyValuePair<Constants.Gameplay.AchievementTypes, DynamicAchievementData> pair in MainManager.Instance.SaveFile.achievementsDictionary)
		{
			achievementsDictionary.Add(pair.Key, pair.Value.Copy());
		}
		artefactLevelsDictionary = new Dictionary<Constants.Gameplay.ArtefactTypes, int>(MainManager.Instance.SaveFile.artefactLevelsDictionary);
		// Actual and displayed stats are held in separate dictionaries of arbitrary-size
		// BigInteger values. Both are later passed to gui.Init, and the stats star compares them
		// through GetIfMajorStatsHasDifference.
		actualStatsDictionary = new Dictionary<Constants.Gameplay.StatTypes, BigInteger>(MainManager.Instance.SaveFile.actualStatsDictionary);
		displayedStatsDictionary = new Dictionary<Constants.Gameplay.StatTypes, BigInteger>(MainManager.Instance.SaveFile.displayedStatsDictionary);
		upgradeOffsetsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>(MainManager.Instance.SaveFile.upgradeOffsetsDictionary);
		tutorialIndexesDictionary = new Dictionary<Constants.Gameplay.TutorialGroups, int>(MainManager.Instance.SaveFile.tutorialIndexesDictionary);

		enemiesEncounteredDictionary = new Dictionary<string, bool>(MainManager.Instance.SaveFile.enemiesEncounteredDictionary);

		// The powerup manager is built from its saved data here, but it receives its artefact
		// bonus multipliers later, through PostInit. Its two events are hooked straight after
		// construction.
		powerupManager = new PowerupManager(this, MainManager.Instance.SaveFile.powerupManagerDataDictionary);
		powerupManager.OnPowerupStateChanged += HandlePowerupManagerOnPowerupStateChanged;
		powerupManager.OnReloadingChanged += HandlePowerupManagerOnReloadingChanged;
		
		environmentLevel = MainManager.Instance.SaveFile.environmentLevel;
		chapterLevel = MainManager.Instance.SaveFile.chapterLevel;
		bossLevel = MainManager.Instance.SaveFile.bossLevel;
		megaBossLevel = MainManager.Instance.SaveFile.megaBossLevel;
		worldLevel = MainManager.Instance.SaveFile.worldLevel;
		monstersLevel = MainManager.Instance.SaveFile.monstersLevel;

		// This value depends on both worldLevel and megaBossLevel, so it has to follow their
		// loads. It drives the kingdom health loop and many of the GUI unlock checks below.
		actualMegabossLevel = Constants.Gameplay.GetActualMegabossLevel(worldLevel, megaBossLevel);

		strongMonstersSpawnIntervalIndex = MainManager.Instance.SaveFile.strongMonstersSpawnIntervalIndex;
		strongMonstersSpawnCountIndex = MainManager.Instance.SaveFile.strongMonstersSpawnCountIndex;
		// Two counters restore the strong-monster spawn cycle mid-way: how many normal monsters
		// are left before the next strong one, and how many strong ones remain in the current
		// interval.
		monstersLeftToSpawnBeforeStrongMonsterSpawn = MainManager.Instance.SaveFile.monstersLeftToSpawnBeforeStrongMonsterSpawn;
		strongMonstersLeftToSpawnDuringCurrentInterval = MainManager.Instance.SaveFile.strongMonstersLeftToSpawnDuringCurrentInterval;

		bossIngredientGiveIndex = MainManager.Instance.SaveFile.bossIngredientGiveIndex;

		coins = MainManager.Instance.SaveFile.coins;
		
		miniCoins = MainManager.Instance.SaveFile.miniCoins;
		diamonds = MainManager.Instance.SaveFile.diamonds;
		skulls = MainManager.Instance.SaveFile.skulls;
		treasures = MainManager.Instance.SaveFile.treasures;
		// Treasure income and coin-ghost dates are restored as saved, not reset to now.
		lastTreasureIncomeDate = MainManager.Instance.SaveFile.lastTreasureIncomeDate;
		coinGhostNextAppearanceDate = MainManager.Instance.SaveFile.coinGhostNextAppearanceDate;

		firstStrongMonstersSpawned = MainManager.Instance.SaveFile.firstStrongMonstersSpawned;

		//SOME SETTINGS
		potionsUnlocked = MainManager.Instance.SaveFile.potionsUnlocked;
		potionResearchStarted = MainManager.Instance.SaveFile.potionResearchStarted;
		potionsResearchAvailableCounter = MainManager.Instance.SaveFile.potionsResearchAvailableCounter;
		potionResearchCompleteDate = MainManager.Instance.SaveFile.potionResearchCompleteDate;

		swordGenerationsInARow = MainManager.Instance.SaveFile.swordGenerationsInARow;

		lastMissionAssignDate = MainManager.Instance.SaveFile.lastMissionAssignDate;
		currentMissionDay = MainManager.Instance.SaveFile.currentMissionDay;
		sequentialMissionDays = MainManager.Instance.SaveFile.sequentialMissionDays;

		bossesKilledInCurrentEnvironment = MainManager.Instance.SaveFile.bossesKilledInCurrentEnvironment;

		equipmentRingsAvailable = MainManager.Instance.SaveFile.equipmentRingsAvailable;
		equipmentAlreadyGenerated = MainManager.Instance.SaveFile.equipmentAlreadyGenerated;

		showUpgrades = MainManager.Instance.SaveFile.showUpgrades;
		showDragons = MainManager.Instance.SaveFile.showDragons;
		showAchievements = MainManager.Instance.SaveFile.showAchievements;

		minutesPlayed = MainManager.Instance.SaveFile.minutesPlayed;
		totalRating = MainManager.Instance.SaveFile.totalRating;
		totalRatingTargetIndex = MainManager.Instance.SaveFile.totalRatingTargetIndex;

		maxHeroLevelInAllKingdoms = MainManager.Instance.SaveFile.maxHeroLevelInAllKingdoms;
		newKingdomSkullsReward = MainManager.Instance.SaveFile.newKingdomSkullsReward;
		newKingdomIngredientReward = MainManager.Instance.SaveFile.newKingdomIngredientReward;
		coinGhostContactsCounter = MainManager.Instance.SaveFile.coinGhostContactsCounter;
		coinGhostFirstVideoAdOffered = MainManager.Instance.SaveFile.coinGhostFirstVideoAdOffered;
		chestExchangeAlreadyMade = MainManager.Instance.SaveFile.chestExchangeAlreadyMade;
		enablePotionsRoulette = MainManager.Instance.SaveFile.enablePotionsRoulette;

		totalDollarsSpent = MainManager.Instance.SaveFile.totalDollarsSpent;
		totalSharesMade = MainManager.Instance.SaveFile.totalSharesMade;

		kingdomLandsCleared = MainManager.Instance.SaveFile.kingdomLandsCleared;
		timeRouletteUnlocked = MainManager.Instance.SaveFile.timeRouletteUnlocked;
		timeRouletteRewardType = MainManager.Instance.SaveFile.timeRouletteRewardType;
		timeRouletteEnemyRewardMultiplierExpireDate = MainManager.Instance.SaveFile.timeRouletteEnemyRewardMultiplierExpireDate;
		timeRouletteFirstRewardTaken = MainManager.Instance.SaveFile.timeRouletteFirstRewardTaken;

		cooldownsRefillDiamondsBonusRecieved = MainManager.Instance.SaveFile.cooldownsRefillDiamondsBonusRecieved;
		potionsRouletteDiamondsBonusRecieved = MainManager.Instance.SaveFile.potionsRouletteDiamondsBonusRecieved;
		chestsDoubleState = MainManager.Instance.SaveFile.chestsDoubleState;

		autoTapHelperExpireDate = MainManager.Instance.SaveFile.autoTapHelperExpireDate;

		introShown = MainManager.Instance.SaveFile.introShown;

		shortMegaRewardBoostState = MainManager.Instance.SaveFile.shortMegaRewardBoostState;
		shortMegaRewardBoostExpireDate = MainManager.Instance.SaveFile.shortMegaRewardBoostExpireDate;
		shortMegaRewardBoostEnemyRewardMultiplier = MainManager.Instance.SaveFile.shortMegaRewardBoostEnemyRewardMultiplier;

		horseUnlocked = MainManager.Instance.SaveFile.horseUnlocked;

		// The result of Copy() is cast to ChapterComplexNameData. If Copy returns any other
		// runtime type, the cast throws InvalidCastException.
		currentChapterName = (ChapterComplexNameData)MainManager.Instance.SaveFile.currentChapterName.Copy();

		lastArmorBoughtDate = MainManager.Instance.SaveFile.lastArmorBoughtDate;

		bossIllbebackShown = MainManager.Instance.SaveFile.bossIllbebackShown;

		rageModeTimeLeft = MainManager.Instance.SaveFile.rageModeTimeLeft;
		rageModeIsActive = MainManager.Instance.SaveFile.rageModeIsActive;
		rageModeTreasuresAlreadyExchanged = MainManager.Instance.SaveFile.rageModeTreasuresAlreadyExchanged;

		horseSpeedUpExpireDate = MainManager.Instance.SaveFile.horseSpeedUpExpireDate;
		horseSpeedUpIsActive = MainManager.Instance.SaveFile.horseSpeedUpIsActive;
		horseSpeedUpIndex = MainManager.Instance.SaveFile.horseSpeedUpIndex;

		upgradesMultiplier = MainManager.Instance.SaveFile.upgradesMultiplier;
		hardenOverTimeBossCounter = MainManager.Instance.SaveFile.hardenOverTimeBossCounter;
		bossesKilledSinceLastReborn = MainManager.Instance.SaveFile.bossesKilledSinceLastReborn;
		starterPackAdShownInGame = MainManager.Instance.SaveFile.starterPackAdShownInGame;
		multitouchTutorialShown = MainManager.Instance.SaveFile.multitouchTutorialShown;

		bossesLeftToShowOptionalRefillTutorial = MainManager.Instance.SaveFile.bossesLeftToShowOptionalRefillTutorial;
		optionalRefillTutorialWasShownOnCurrentBoss = MainManager.Instance.SaveFile.optionalRefillTutorialWasShownOnCurrentBoss;

		iapDamageBoosterExpireDate = MainManager.Instance.SaveFile.iapDamageBoosterExpireDate;
		iapDamageBoosterIsActive = MainManager.Instance.SaveFile.iapDamageBoosterIsActive;
		iapDamageBoosterMultiplier = MainManager.Instance.SaveFile.iapDamageBoosterMultiplier;

		// The saved tapTutorialShown flag is loaded into tapTutorialIsShown. It controls whether
		// the tap tutorial is enabled in the GUI setup below.
		tapTutorialIsShown = MainManager.Instance.SaveFile.tapTutorialShown;
		lastSkullForBossPotionReward = MainManager.Instance.SaveFile.lastSkullForBossPotionReward;
		distanceCounter = MainManager.Instance.SaveFile.distanceCounter;
		megaStarterPackBoughtTimes = MainManager.Instance.SaveFile.megaStarterPackBoughtTimes;

		skullsSpentOnArtifact = MainManager.Instance.SaveFile.skullsSpentOnArtifact;

		facebookLoginRewardCollected = MainManager.Instance.SaveFile.facebookLoginRewardCollected;
		// Each friend-reward entry is copied, added, and then subscribed on the copy. As a result,
		// OnRewardUpdated events from the objects held here reach
		// HandleFacebookFriendRewardUpdated.
		facebookFriendRewardsDictionary = new Dictionary<string, FBFriendRewardData>(MainManager.Instance.SaveFile.facebookFriendRewardsDictionary.Count);
		foreach (KeyValuePair<string, FBFriendRewardData> pair in MainManager.Instance.SaveFile.facebookFriendRewardsDictionary)
		{
			FBFriendRewardData newFriendRewardData = pair.Value.Copy();
			facebookFriendRewardsDictionary.Add(pair.Key, newFriendRewardData);
			newFriendRewardData.OnRewardUpdated += HandleFacebookFriendRewardUpdated;
		}
		// The sync runs only after every entry is stored and subscribed, so any updates it raises
		// reach the handler.
		SyncFacebookFriendRewards(true);
		
		dragonHelperStatesDictionary = new Dictionary<Constants.Gameplay.DragonHelperTypes, DragonHelperStateData>(MainManager.Instance.SaveFile.dragonHelperStatesDictionary.Count);
		foreach (KeyValuePair<Constants.Gameplay.DragonHelperTypes, DragonHelperStateData> pair in MainManager.Instance.SaveFile.dragonHelperStatesDictionary)
		{
			// Each dragon helper's state is copied the same way. Both of its events are hooked on
			// the stored copy.
			DragonHelperStateData newDragonHelperStateData = pair.Value.Copy();
			dragonHelperStatesDictionary.Add(pair.Key, newDragonHelperStateData);
			newDragonHelperStateData.OnTimerStateStayed += HandleDragonHelperStateOnTimerStateStayed;
			newDragonHelperStateData.OnStateChanged += HandleDragonHelperStateOnStateChanged;
		}

		bossTypesOrderList = new List<int>(MainManager.Instance.SaveFile.bossTypesOrderList);
		// If the saved order list is empty, a new random order is generated. Otherwise the saved
		// order is kept, so boss types stay the same across sessions.
		if (bossTypesOrderList.Count == 0)
		{
			RandomizeBossTypesOrderList();
		}

		// The saved counter is taken as it is here. The dragon unlock loop below replaces a
		// negative value, or clamps a positive one, once it knows the target dragon.
		monstersLeftForNextDragonUnlock = MainManager.Instance.SaveFile.monstersLeftForNextDragonUnlock;

		mana = MainManager.Instance.SaveFile.mana;
		lastManaIncomeDate = MainManager.Instance.SaveFile.lastManaIncomeDate;

		equippedArmorIndex = MainManager.Instance.SaveFile.equippedArmorIndex;

		//Compute some settings here
		monstersHealthKingdomMultiplier = 1;
		// All three multipliers start at 1 and are multiplied once per kingdom past the first.
		bossesHealthKingdomMultiplier = 1;
		megaBossesHealthKingdomMultiplier = 1;
		// The loop runs actualMegabossLevel − 1 times. At level 3 it runs for i = 1 and 2, so each
		// multiplier ends as its coefficient squared. At level 1 or below it does not run, and the
		// multipliers stay at 1.
		for (int i = 1; i < actualMegabossLevel; i++)
		{
			monstersHealthKingdomMultiplier *= MainManager.Instance.DynamicBalanceData.NextKingdomMonstersHealthCoefficient;
			bossesHealthKingdomMultiplier *= MainManager.Instance.DynamicBalanceData.NextKingdomBossesHealthCoefficient;
			megaBossesHealthKingdomMultiplier *= MainManager.Instance.DynamicBalanceData.NextKingdomMegaBossesHealthCoefficient;
		}

		// The armor to unlock next shares its index with worldLevel while that index is in range.
		// For example, with 5 armors, worldLevel 2 gives 2, and worldLevel 5 or more gives −1,
		// meaning nothing is left to unlock.
		if (worldLevel < MainManager.Instance.ArmorDataList.Count)
		{
			armorIndexToUnlock = worldLevel;
		}
		else
		{
			armorIndexToUnlock = -1;
		}
		// The last unlocked armor is worldLevel − 1, kept within the list's range. With 5 armors,
		// worldLevel 1 gives 0, worldLevel 3 gives 2, and worldLevel 9 gives 4.
		armorIndexLastUnlocked = Mathf.Clamp(worldLevel - 1, 0, MainManager.Instance.ArmorDataList.Count - 1);

		//Init player
		player.Init();
		// Manual attacks and the auto-attack helper raise the same handler, so attack handling
		// does not tell the two apart.
		player.OnAttack += HandlePlayerOnAttack;
		player.AutoAttackHelper.OnAttack += HandlePlayerOnAttack;
		player.OnWorldTranslate += HandlePlayerOnWorldTranslate;
		player.ChangeState(PlayerController.States.Run, null);
		// The indexer requires a Hero entry in upgradeLevelsDictionary. If it is missing,
		// KeyNotFoundException is thrown.
		player.SyncLevel(upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]);
		// Each equipped slot is applied to the player. An equipped ID with no matching owned entry
		// throws KeyNotFoundException.
		foreach (KeyValuePair<Constants.Gameplay.EquipmentTypes, string> pair in equippedEquipmentIDsDictionary)
		{
			player.EquipNewItem(pair.Key, ownedEquipmentDictionary[pair.Value].Data);
		}
		player.EquipNewArmor(equippedArmorIndex, armorIndexLastUnlocked);
		// The helper is active only if its artefact has a level above zero and its UTC expiry date
		// is still in the future.
		player.AutoAttackHelper.SetActive(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier] > 0 && DateTime.UtcNow < autoTapHelperExpireDate);

		// SET THE ASSOCIATED BOSS BASE HEALTH
		if (MainManager.Instance.SaveFile.useDefaultBossAndMegabossData)
		{
			// The boss's default health is the monster health at monstersLevel − 1 times
			// BossHealthMultiplier, so monstersLevel must be at least 1. That base is then scaled
			// by the kingdom multiplier, a step for the boss's place within the rush interval, and
			// the hardening counter. For example, with interval 5 and bossLevel 7, (7 − 1) % 5 =
			// 1, so the step factor is 1 + BossHealthIncrementMultiplier.
			BigInteger bossDefaultHealth = Utils.MultiplyBigIntegerByFloat(
				 MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * MainManager.Instance.DynamicBalanceData.BossHealthMultiplier,
				 bossesHealthKingdomMultiplier 
				 * (1 + ((bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) * MainManager.Instance.DynamicBalanceData.BossHealthIncrementMultiplier) 
				 * (1 + hardenOverTimeBossCounter * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime));

			//No saved boss data! Have to use predefined boss health. Start a new boss
			boss.InitBoss(GetBossTypeByLevel(bossLevel), bossDefaultHealth, false, null);
		}
		else
		{
			//Saved bossHealth set
			boss.InitBoss(GetBossTypeByLevel(bossLevel), MainManager.Instance.SaveFile.bossInitialHealth, MainManager.Instance.SaveFile.bossAlreadyRushed, MainManager.Instance.SaveFile.bossHealth);
		}
		// The boss and mega boss share the poison and fire tick handlers. Rush-finish and
		// horse-contact events each have their own handler.
		boss.OnRushFinished += HandleBossOnRushFinished;
		boss.OnPoisonTick += HandleHittableOnPoisonTick;
		boss.OnFireTick += HandleHittableOnFireTick;
		boss.OnHorseContactedWhenDead += HandleBossOnHorseContactedWhenDead;
		// The poison slowdown percentage comes from the PoisonSlowsDownBosses artefact level, and
		// the same value is given to the mega boss.
		boss.SetPoisonSlowDownPercantage(Constants.Gameplay.GetPoisonSlowDownChance(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSlowsDownBosses]));
		// The boss is initialised but hidden at start. Both the boss and mega boss end Start
		// hidden.
		boss.Hide();

		//Init MegaBoss
		if (MainManager.Instance.SaveFile.useDefaultBossAndMegabossData)
		{
			// A fresh mega boss gets the starting lives for its level, an empty BigInteger as
			// initial health, no rush, and no current health.
			megaBoss.InitMegaBoss(megaBossLevel, Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel), new BigInteger(), false, null);
		}
		else
		{
			// A resumed mega boss takes its lives, health values and rush flag from the save file.
			megaBoss.InitMegaBoss(megaBossLevel, MainManager.Instance.SaveFile.megaBossLives, MainManager.Instance.SaveFile.megaBossInitialHealth, MainManager.Instance.SaveFile.megaBossAlreadyRushed, MainManager.Instance.SaveFile.megaBossHealth);
		}
		megaBoss.OnRushFinished += HandleMegaBossOnRushFinished;
		megaBoss.OnPoisonTick += HandleHittableOnPoisonTick;
		megaBoss.OnFireTick += HandleHittableOnFireTick;
		megaBoss.OnHorseContactedWhenDead += HandleMegaBossOnHorseContactedWhenDead;
		megaBoss.SetPoisonSlowDownPercantage(Constants.Gameplay.GetPoisonSlowDownChance(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSlowsDownBosses]));
		megaBoss.Hide();

		//Compute some data
		miniCoinsReward = MainManager.Instance.DynamicBalanceData.CurrencyList[monstersLevel - 1];
		// Any zero or negative value is raised to 1, so the reward is at least 1.
		if (miniCoinsReward <= new BigInteger(0))
		{
			miniCoinsReward = new BigInteger(1); //Security measure
		}
		heroAutoAttackInterval = 3f;
		cooldownsRefillCost = MainManager.Instance.DynamicBalanceData.CooldownRefillCostBase;
		auraExplosionInterval = 0;
		singleLightningStrikesAreActive = false;
		currencyRewardForEveryHitIsActive = false;
		potionEnemyRewardMultiplier = 1;
		// Since && binds before ||, this reads: equipment is available AND (the generation timer
		// has run out OR (the hero level has reached EquipmentRingsLevelToOpen AND rings aren't
		// available yet)). If equipment is not available at all, the result is false.
		newEquipmentArrivedAndUnchecked = equipmentIsAvailable && (EquipmentGenerationTimeLeft.TotalSeconds <= 0 || maxHeroLevelInAllKingdoms >= MainManager.Instance.DynamicBalanceData.EquipmentRingsLevelToOpen && !equipmentRingsAvailable);
		newPotionsArrivedAndUnchecked = false;
		recheckedArtefactsAfterSkullsChanged = true;
		openedPotionSectionAfterUnlock = true;
		openedEquipmentSectionAfterUnlock = true;
		potionSectionIsBusy = false;
		// Whole days since first launch are clamped to 0–365 and then truncated. The cast applies
		// to the clamped value before multiplying. For example, 10.7 days becomes 10, times
		// MaxChestsDailyIncrement. Any time past a year counts as 365 days.
		int maxTreasuresBasedOnDateIncrement = (int)Utils.Clamp((DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate)).TotalDays, 0, 365d) * MainManager.Instance.DynamicBalanceData.MaxChestsDailyIncrement;
		// The treasure cap is the default maximum plus the launch-age bonus plus the bonus from
		// the IncreaseMaxTreasures artefact.
		maxTreasures = MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax + maxTreasuresBasedOnDateIncrement + Constants.Gameplay.GetMaxTreasuresBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures]);
		// This uses the same formula as the player's starting x. It is the anchor x for the dragon
		// positioner and every dragon helper.
		playerDefaultX = MainManager.Instance.GlobalCameraRect.xMin + cannon.GetBounds().size.x * 2 + player.GetCollisionBounds().extents.x;
		activePotionsList = new List<Constants.Gameplay.PotionTypes>();
		// Each GUI update date is set 365 days before now, so it lies far in the past at start.
		coinsGUIUpdateDate = DateTime.Now.Subtract(TimeSpan.FromDays(365));
		diamondsGUIUpdateDate = DateTime.Now.Subtract(TimeSpan.FromDays(365));
		skullsGUIUpdateDate = DateTime.Now.Subtract(TimeSpan.FromDays(365));
		treasuresGUIUpdateDate = DateTime.Now.Subtract(TimeSpan.FromDays(365));
		manaGUIUpdateDate = DateTime.Now.Subtract(TimeSpan.FromDays(365));
		// With integer arguments, Unity's Random.Range excludes the upper bound, so the +1 lets
		// MonsterSpeakIntervalMax itself be picked.
		monsterSpeakInterval = UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMin, MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMax + 1);
		monsterSpeakLastSpeechIndex = -1;
		randomPoisonDropsAfterTapsIsActive = false;
		// The tap counter starts at the value for the current PoisonSupport artefact level.
		poisonSupportTapCounter = Constants.Gameplay.GetPoisonSupportTaps(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSupport]);
		periodicArrowsToShoot = 0;
		periodicArrowsInterval = 3f;
		superTapDamageAfterTapsIsActive = false;
		superTapDamageCounter = 0;
		secondsCounter = 0;
		endlessAttackFromPotionIsActive = false;
		monsterZCounter = -0.2f;
		activeTutorialGroupsList = new List<Constants.Gameplay.TutorialGroups>();
		activeTutorial = null;
		bounceBackHitCounterFromArtefact = 0;
		bounceBackHitCounterFromPotion = 0;
		bounceBackFromPotionIsActive = false;
		lastVideoAdZone = null;
		refillCooldownsButtonCopy = null;
		tapsPerSecondSkippedFrames = 0;
		tapsPerLastSecond = 0;
		tapsPerSecondAverage = 0;
		tapsPerSecondDamageMultiplier = 1;
		timeAffectedPanelShowDailyMission = false;
		newPotionIsBeingCreated = false;
		goldenRainIsSummoned = false;
		// Owning the permanent in-app purchase triples this multiplier; without it the multiplier
		// is 1.
		permanentInAppRewardMultiplier = MainManager.Instance.PermanentInAppPurchased ? 3 : 1;
		autoAttackHelperAttackInterval = Constants.Gameplay.GetGhostSwordAttackInterval(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]);
		nextTapsPerSecondEffectsMinimumDateToCreate = DateTime.UtcNow.Subtract(TimeSpan.FromDays(365));
		// Video-ad availability is read once here. The boost, rage and auto-tap GUI calls below
		// all use this snapshot.
		videoAdsAvailable = MainManager.Instance.Ads.RewardedVideoIsReady();
		// The artefact updates and UpdateTotalRewardMultiplier run before the GUI setup. Later GUI
		// calls read showArtefactsExclamation and totalRewardMultiplier.
		UpdateAtLeastOneArtefactIsAvailable();
		UpdateArtefactsExclamation();
		nextArrowAvailableDate = DateTime.UtcNow;
		UpdateTotalRewardMultiplier(false);

		quitConfirmIsShown = false;
		genuineWarningIsShown = false;
		dragonCriticalFireballCounter = 0;

		bossStunCounter = 0;

		activeArtefacts = 0;
		// Counts artefacts with a level above zero. For example, levels {0, 2, 1, 0} give 2.
		foreach (KeyValuePair<Constants.Gameplay.ArtefactTypes, int> pair in artefactLevelsDictionary)
		{
			if (pair.Value > 0)
			{
				activeArtefacts++;
			}
		}

		newMegaBossOrGhostBeaten = null;

		// This list holds one zero counter for each of two screen sides.
		multitouchScreenSidesTapped = new List<int>() { 0, 0};

		firePotionIsActive = false;

		// The predictor collections are rebuilt empty. The loop below adds one predictor for each
		// upgrade type in upgradeLevelsDictionary.
		upgradePredictorsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, UpgradePredictor>();
		dragonUpgradePredictorsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, DragonUpgradePredictor>();
		availableUpgradesHashset = new HashSet<Constants.Gameplay.UpgradeTypes>();
		availableDragonUnlocksHashset = new HashSet<Constants.Gameplay.UpgradeTypes>();
		availableDragonSummonMask = 0;

		// Helper-dragon upgrades get dragon predictors and all other upgrades get regular ones.
		// This has to finish before the unlock loop, which reads only the dragon predictors.
		foreach (KeyValuePair<Constants.Gameplay.UpgradeTypes, int> pair in upgradeLevelsDictionary)
		{
			if (Constants.Gameplay.GetIfUpgradeIsHelperDragon(pair.Key))
			{
				CreateDragonUpgradePredictor(pair.Key);
			}
			else
			{
				CreateUpgradePredictor(pair.Key);
			}
		}

		nextDragonUpgradeTypeToUnlock = null;
		// Walks the unlock list in order and skips dragons that have no predictor. The first
		// dragon still not unlocked becomes the next unlock target. If every dragon is unlocked,
		// the target stays null.
		foreach (Constants.Gameplay.DragonHelperTypes dragonType in MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList)
		{
			Constants.Gameplay.UpgradeTypes upgradeType = Constants.Gameplay.GetUpgradeTypeForHelper(dragonType);
			if (!dragonUpgradePredictorsDictionary.ContainsKey(upgradeType))
			{
				continue;
			}

			if (dragonUpgradePredictorsDictionary[upgradeType].GetIfNotUnlocked())
			{
				nextDragonUpgradeTypeToUnlock = upgradeType;
				// A negative saved counter means no count is running, so it starts from the
				// dragon's full requirement.
				if (monstersLeftForNextDragonUnlock.IsNegative)
				{
					monstersLeftForNextDragonUnlock = MainManager.Instance.DynamicBalanceData.HelpersUnlockMonsters[upgradeType];
				}
				else
				{
					// A saved count is clamped between zero and the requirement. For example, with
					// a requirement of 50, a saved 80 becomes 50 and a saved 30 stays 30.
					monstersLeftForNextDragonUnlock = Utils.Clamp(monstersLeftForNextDragonUnlock, new BigInteger(), MainManager.Instance.DynamicBalanceData.HelpersUnlockMonsters[upgradeType]);
				}
				// The remaining count is passed to the target's predictor. The break that follows
				// makes sure only the first not-yet-unlocked dragon is picked.
				dragonUpgradePredictorsDictionary[upgradeType].SetMonstersLeftToUnlock(monstersLeftForNextDragonUnlock, true);
				break;
			}
		}

		// Both lists are flagged for repositioning.
		repositionUpgrades = true;
		repositionDragons = true;

		// The positioner takes playerDefaultX (a world-space value) together with the player's
		// local y, not its world y. Each dragon helper below receives the same pair.
		dragonPositioner = new DragonHelperPositioner(playerDefaultX, player.transform.localPosition.y);
		// Mana restoration starts on if mana is below the maximum; it is off only when mana is at
		// the maximum or above.
		manaIsRestoringNow = mana < MainManager.Instance.DynamicBalanceData.MaxMana;
		// The objective and mission are rebuilt from flat saved fields; the mission's progress and
		// reward-taken flag resume from the save.
		activeObjective = new ObjectiveData
		(
			MainManager.Instance.SaveFile.activeObjectiveType,
			MainManager.Instance.SaveFile.activeObjectiveStartValue,
			MainManager.Instance.SaveFile.activeObjectiveTargetValue,
			MainManager.Instance.SaveFile.activeObjectiveCurrentValue
		);
		activeMission = new MissionData(
			MainManager.Instance.SaveFile.activeMissionTargetType,
			MainManager.Instance.SaveFile.activeMissionTargetWeaponType,
			MainManager.Instance.SaveFile.activeMissionTargetValue,
			MainManager.Instance.SaveFile.activeMissionCurrentValue,
			MainManager.Instance.SaveFile.activeMissionRewardDiamonds,
			MainManager.Instance.SaveFile.activeMissionRewardSkulls,
			MainManager.Instance.SaveFile.activeMissionRewardIngredients,
			MainManager.Instance.SaveFile.activeMissionRewardTaken
		);

		miniPool.Init(this);
		// Each bonus is passed as 1 plus the value for its artefact level, giving multipliers for
		// rapid slash, cannon cooldown and freeze.
		powerupManager.PostInit(
			1 + Constants.Gameplay.GetRapidSlashBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleRapidSlash]),
			1 + Constants.Gameplay.GetCannonCooldownBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleCannonCooldown]),
			1 + Constants.Gameplay.GetFreezeBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleFreeze])
		);

		//Init stuff
		background1.Init();
		background2.Init();
		background3.Init();
		backgroundRage.Init();
		// The rage backdrop is set to match the saved rage-mode state.
		backgroundRage.RagePostInit(rageModeIsActive);
		cannon.Init();
		coinGhost.Init();
		// The coin ghost's contact handler is attached before the ghost is hidden.
		coinGhost.OnContacted += HandleCoinGhostOnContacted;
		coinGhost.Hide();

		dragonHelpersDictionary = new Dictionary<Constants.Gameplay.DragonHelperTypes, DragonHelperController>();
		// Passing true also finds inactive children, so helpers disabled in the scene are still
		// registered.
		DragonHelperController[] dragonHelperControllersArray = GetComponentsInChildren<DragonHelperController>(true);
		foreach (DragonHelperController dragonHelper in dragonHelperControllersArray)
		{
			// Dictionary.Add throws if two child helpers report the same DragonType.
			dragonHelpersDictionary.Add(dragonHelper.DragonType, dragonHelper);
			dragonHelper.Init(playerDefaultX, player.transform.localPosition.y, false);
			dragonHelper.OnShoot += HandleDragonHelperOnShoot;

			//Pre-check if dragons should show right from the start
			if (dragonHelper.DragonType == Constants.Gameplay.DragonHelperTypes.SpiderInitial)
			{
				// The initial spider is controlled by the SpiderHelper artefact level, not by
				// saved state.
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.SpiderHelper] > 0)
				{
					// A position is reserved only for helpers being activated. Positions are
					// therefore reserved in child order, one per active helper.
					dragonHelper.Activate(dragonPositioner.ReservePosition(dragonHelper.DragonType));
				}
				else
				{
					dragonHelper.Deactivate();
				}
			}
			else if (dragonHelperStatesDictionary[dragonHelper.DragonType].State == DragonHelperStateData.States.Summoned)
			{
				// Other helpers appear only if their saved state is Summoned. A helper type with
				// no saved state entry makes this indexer throw.
				dragonHelper.Activate(dragonPositioner.ReservePosition(dragonHelper.DragonType));
			}
			else
			{
				dragonHelper.Deactivate();
			}
		}

		//Disable cannon if not unlocked yet
		cannon.SetEnabled(powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Cannon));

		// The horse's handlers are attached before Init. After Init, its mirror, bounce, diamond,
		// speed-up and unlocked modes are applied from artefact levels and saved flags.
		treasureHorse.OnHorseArrived += HandleGUITreasureHorseOnHorseArrived;
		treasureHorse.OnHorseTap += HandleGUITreasureHorseOnTapHandler;
		treasureHorse.Init(horseCave);
		treasureHorse.SetMirrorMode(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0);
		treasureHorse.SetBounceMode(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.HorseBounce]);
		treasureHorse.SetDiamondMode(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DiamondHorse], false);
		treasureHorse.SetAdSpeedUpMode(horseSpeedUpIsActive);
		treasureHorse.SetUnlocked(horseUnlocked);

		//Init GUI
		gui.Init(this, horseCave, actualStatsDictionary, displayedStatsDictionary, false);
		// These calls come after gui.Init and before any sub-bar is filled with loaded state.
		gui.ChangeGameplayBarType(Constants.UI.GameplayBarTypes.Gameplay, true);
		gui.TopBar.SetMiniCoinsData(miniCoins);
		// The reward display uses totalRewardMultiplier, which was computed above.
		gui.TopBar.SetMiniCoinsRewardData(MainManager.Instance.WrapBigInteger(miniCoinsReward), totalRewardMultiplier);
		gui.TopBar.SetCoinsData(MainManager.Instance.WrapBigInteger(coins));
		gui.TopBar.SetDiamondData(MainManager.Instance.WrapBigInteger(diamonds));
		gui.TopBar.SetTreasuresData(treasures.ToString(), chestExchangeAlreadyMade, GetMinimumTreasuresToConvert());
		// The flags are the horse-unlocked state, whether treasures have reached maxTreasures, and
		// whether they have reached the minimum needed to convert.
		gui.TopBar.SetTreasuresMode(horseUnlocked, treasures >= maxTreasures, treasures >= GetMinimumTreasuresToConvert());
		// The refill button needs three things: the objective targets a still-living boss or mega
		// boss; the player is past the first kingdom or past the second-unlock boss; and at least
		// one powerup is still reloading.
		gui.TopBar.SetCooldownsRefillButtonActive(
			 ((activeObjective.Type == ObjectiveData.Types.KillBoss && boss.IsStillAlive)
			|| (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.IsStillAlive))
			&& (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.GetSecondUnlockBossNumber(actualMegabossLevel))
			&& !powerupManager.GetIfAllPowerupsAreReloaded(),
			bossesLeftToShowOptionalRefillTutorial > 0,
			true
		);
		// In the first world, bossesKilledSinceLastReborn > StatsUnlockBossLevel − 1 means at
		// least StatsUnlockBossLevel kills. For example, if the level is 5, the star appears at 5
		// kills, and only if a major stat differs.
		gui.TopBar.SetStatsStarAvailable((worldLevel > 1 || bossesKilledSinceLastReborn > MainManager.Instance.DynamicBalanceData.StatsUnlockBossLevel - 1) && GetIfMajorStatsHasDifference());
		gui.TopBar.SetMapExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
		gui.TopBar.SetActivePotionScrollActive(false, activePotionsList, potionTimeoutsDictionary, true);
		gui.TopBar.SetTapsPerSecond(Mathf.FloorToInt(tapsPerSecondAverage), tapsPerSecondDamageMultiplier);
		gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
		gui.TopBar.SetRageMode(rageModeTreasuresAlreadyExchanged, videoAdsAvailable, rageModeIsActive, rageModeTimeLeft);
		// The mission bar is hidden when the mission is invalid, or when it is completed and its
		// reward has been taken.
		gui.TopBar.MissionProgressBar.gameObject.SetActive(activeMission.IsValid() && (!activeMission.IsCompleted() || !activeMission.RewardTaken));
		gui.TopBar.MissionProgressBar.CooldownValue = Utils.GetBigIntegerPercentage(activeMission.TargetValue, activeMission.CurrentValue);
		gui.TopBar.SetAchievementsEnabled(showAchievements);
		gui.TopBar.SetNewAchievementsIcon(achievementsDictionary, activeMission);
		gui.UpgradesBar.SetMultiplier(upgradesMultiplier, false);
		gui.UpgradesBar.NextWorldItem.SetData(worldLevel, megaBossLevel, megaBoss.Lives);
		// The upgrade multiplier control is enabled past the first kingdom, or once bossLevel
		// exceeds Upgrades10xAvailableAfterBoss.
		gui.UpgradesBar.SetMultiplierActive(actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.Upgrades10xAvailableAfterBoss || actualMegabossLevel > 2);
		gui.GameplayBar.SetEquipmentEnabled(equipmentIsAvailable, newEquipmentArrivedAndUnchecked, !openedEquipmentSectionAfterUnlock);
		gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);
		gui.GameplayBar.SetPotionsResearchProgress(potionResearchStarted, potionResearchCompleteDate, potionsUnlocked);
		gui.GameplayBar.SetNewEquipmentProgress(EquipmentGenerationTimeLeft);
		gui.GameplayBar.SetUpgradesEnabled(showUpgrades);
		gui.GameplayBar.SetUpgradesExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
		gui.GameplayBar.SetDragonsEnabled(showDragons);
		gui.GameplayBar.SetInAppsEnabled(showAchievements);
		gui.GameplayBar.SetCannonToBossDamageMultiplier(1 + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss]));
		gui.GameplayBar.SetAutoTapButtonData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier], autoTapHelperExpireDate, videoAdsAvailable);
		gui.GameplayBar.InitPowerupButtons(powerupManager.GetUnlockedPowerupsList(), actualMegabossLevel);
		gui.GameplayBar.SetArtefactsEnabled(actualMegabossLevel, bossLevel);
		gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
		// The tap tutorial is shown only on the very first boss of the first kingdom, and only if
		// it has not been shown before.
		gui.GameplayBar.SetTapTutorialEnabled(!tapTutorialIsShown && actualMegabossLevel == 1 && bossLevel == 1, true);
		gui.GameplayBar.SetInAppsExclamation(MainManager.Instance.Gow.SpecialOffersDictionary.Count > 0);
		gui.GameplayBar.SetDragonsUnlockProgress(monstersLeftForNextDragonUnlock, nextDragonUpgradeTypeToUnlock);
		// The next powerup stays null with cost 0 while the player is on the first boss of the
		// first kingdom and that boss is alive.
		Constants.Gameplay.PowerupTypes? nextPowerupType = null;
		int nextPowerupCost = 0;
		if (actualMegabossLevel > 1 || bossLevel > 1 || !boss.IsStillAlive)
		{
			// Passes GetIfPowerupIsUnlocked as a delegate so the balance data can check each
			// candidate; the result comes back through the two ref arguments.
			MainManager.Instance.DynamicBalanceData.GetNextPowerupData(
				actualMegabossLevel, 
				megaBossLevel,
				bossLevel,
				boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillBoss,
				powerupManager.GetIfPowerupIsUnlocked,
				ref nextPowerupType,
				ref nextPowerupCost
			);
		}
		// This is called in both cases, so the bar is also given the null and 0 result.
		gui.GameplayBar.SetNextPowerupData(nextPowerupType, nextPowerupCost, true);
		gui.EquipmentSection.SetCurrentSection(Constants.Gameplay.EquipmentTypes.Swords, equipmentRingsAvailable);
		// The sword slots are created before the loop fills them. The loop indexes
		// SwordItemsDictionary by stock ID, so every stocked sword needs an item.
		gui.EquipmentSection.PostInitSwordItems(unlockedSwordSlots, swordsPackInStockDictionary);
		foreach (KeyValuePair<string, EquipmentData> pair in swordsPackInStockDictionary)
		{
			gui.EquipmentSection.SwordItemsDictionary[pair.Key].SetData(pair.Value, player.EquippedSwordData, ownedEquipmentDictionary.ContainsKey(pair.Key), coins, diamonds, skulls, unlockedSwordSlots, upgradeLevelsDictionary);
		}
		gui.EquipmentSection.PostInitRingItems();
		// Ring items are filled from MainManager's ring catalogue, not from saved stock. Each one
		// needs a key in RingItemsDictionary.
		foreach (KeyValuePair<string, EquipmentData> pair in MainManager.Instance.RingsDataDictionary)
		{
			gui.EquipmentSection.RingItemsDictionary[pair.Key].SetData(pair.Value, player.EquippedRingData, ownedEquipmentDictionary.ContainsKey(pair.Key), coins, diamonds, skulls, unlockedSwordSlots, upgradeLevelsDictionary);
		}
		gui.EquipmentSection.ResetScrollbarValues();
		gui.MapSection.PostInit(megaBossLevel);
		gui.RouletteSection.PostInit(timeRouletteRewardType, miniCoinsReward);
		gui.MegaBossSection.PostInit(megaBossLevel);
		gui.ArmorSection.PostInit(worldLevel, megaBossLevel);
		// Both banners require progress past the very start: a later world, a later mega boss, or
		// at least one mega-boss life already taken.
		gui.AchievementsSection.SetBannerEnabled(worldLevel > 1 || megaBossLevel > 1 || megaBoss.Lives < Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel));
		gui.ArtefactsSection.SetBannerEnabled(worldLevel > 1 || megaBossLevel > 1 || megaBoss.Lives < Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel));

		// From here on, handlers are attached. Many controls share a handler, so a handler change
		// affects every control that uses it.
		gui.OnAttackColliderDown += HandleGUIOnAttackColliderDown;
		gui.OnCurrentGameplayBarTypeChanged += HandleGUIOnCurrentGameplayBarTypeChanged;

		gui.TopBar.OnNeedToUpdateCurrency += HandleOnNeedToUpdateCurrency;
		gui.TopBar.OnNeedToUpdateTreasures += HandleGUITopBarOnNeedToUpdateTreasures;
		gui.TopBar.ChestButton.OnClick += HandleGUITopBarChestButtonOnClick;
		// The in-apps buttons on the top bar and the gameplay bar both go to the same handler.
		gui.TopBar.InAppsButton.OnClick += HandleGUIGameplayBarInAppsButtonOnClick;
		gui.TopBar.CooldownsRefillButton.OnClick += HandleGUITopBarCooldownsRefillButtonOnClick;
		gui.TopBar.MapButton.OnClick += HandleGUITopBarMapButtonOnClick;
		gui.TopBar.ActivePotionsButton.OnDown += HandleGUIActivePotionsButtonOnClick;
		gui.TopBar.DailyMissionButton.OnClick += HandleGUITopBarDailyMissionButtonOnClick;
		gui.TopBar.ShortMegaRewardBoostButton.OnClick += HandleGUITopBarShortMegaRewardBoostButtonOnClick;
		gui.TopBar.RageModeButton.OnClick += HandleGUITopBarRageModeButtonOnClick;
		gui.TopBar.AchievementsButton.OnClick += HandleGUIGameplayBarAchievementsButtonOnClick;
		gui.TopBar.OnRefillCooldownsButtonBecameActive += HandleGUITopBarOnRefillCooldownsButtonBecameActive;
		gui.TopBar.OnRefillCooldownsOptionalTutorialBecameActive += HandleGUITopBarOnRefillCooldownsOptionalTutorialBecameActive;

		gui.GameplayBar.UpgradesButton.OnClick += HandleGUIGameplayBarUpgradesButtonOnClick;
		gui.GameplayBar.DragonsButton.OnClick += HandleGUIGameplayBarDragonsButtonOnClick;
		// Every powerup button gets all three handlers, including buttons for powerups that are
		// still locked.
		foreach (KeyValuePair<Constants.Gameplay.PowerupTypes, CooldownButton> pair in gui.GameplayBar.PowerupButtonsDictionary)
		{
			pair.Value.OnMainButtonDown += HandleGUIGameplayBarOnPowerupButtonDown;
			pair.Value.OnMainButtonRelease += HandleGUIGameplayBarOnPowerupButtonRelease;
			pair.Value.OnLockedButtonDown += HandleGUIGameplayBarOnLockedPowerupButtonDown;
		}
		gui.GameplayBar.EquipmentButton.OnClick += HandleGUIGameplayBarEquipmentButtonOnClick;
		gui.GameplayBar.PotionButton.OnClick += HandleGUIGameplayBarPotionButtonOnClick;
		gui.GameplayBar.InAppsButton.OnClick += HandleGUIGameplayBarInAppsButtonOnClick;
		gui.GameplayBar.AutoTapHelperButton.OnClick += HandleGUIGameplayBarAutoTapHelperButtonOnClick;
		gui.GameplayBar.ArtefactsButton.OnClick += HandleGUIMapSectionArtefactsButtonOnClick;

		gui.UpgradesBar.OnMultiplierChanged += HandleGUIUpgradesBarOnMultiplierChanged;
		gui.UpgradesBar.OnMultiplierChange += HandleGUIUpgradesBarOnMultiplierChange;
		gui.UpgradesBar.InAppsTabButton.OnClick += HandleGUIUpgradesBarInAppsButtonOnClick;
		gui.UpgradesBar.RouletteButton.OnClick += HandleGUIUpgradesBarRouletteButtonOnClick;
		foreach (KeyValuePair<Constants.Gameplay.UpgradeTypes, UpgradeItem> pair in gui.UpgradesBar.UpgradeItemsDictionary)
		{
			pair.Value.OnBuyButtonClicked += HandleGUIUpgradesBarOnUpgradeButtonClicked;
		}
		gui.UpgradesBar.NextWorldItem.OnNextKingdomClicked += HandleGUIUpgradesBarOnNextWorldClicked;

		gui.UpgradesBar.CloseButton.OnClick += HandleGUIUpgradesBarOnCloseButtonClicked;

		gui.DragonsBar.RefreshManaButton.OnClick += HandleGUIDragonsBarRefreshManaButtonOnClick;
		foreach (KeyValuePair<Constants.Gameplay.UpgradeTypes, UpgradeDragonItem> pair in gui.DragonsBar.DragonItemsDictionary)
		{
			pair.Value.OnBuyButtonClicked += HandleGUIDragonsBarOnBuyButtonClicked;
		}
		// The dragons bar's close button reuses the upgrades bar's close handler.
		gui.DragonsBar.CloseButton.OnClick += HandleGUIUpgradesBarOnCloseButtonClicked;

		// HandleGUISectionsBackButtonOnClick is shared by most section close buttons and by the
		// roulette's watch-cancel button.
		gui.EquipmentSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.EquipmentSection.InstantRefreshButton.OnClick += HandleGUIEquipmentSectionOnInstantRefreshButtonClick;
		foreach (KeyValuePair<Constants.Gameplay.EquipmentTypes, ToggleButton> pair in gui.EquipmentSection.SectionToggleButtonsDictionary)
		{
			pair.Value.OnMainButtonClicked += HandleGUIEquipmentBarSectionToggleButtonOnMainButtonClicked;
		}
		// Every pooled sword and ring item is subscribed, not only those filled with stock data
		// above.
		foreach (EquipmentItem item in gui.EquipmentSection.SwordItemsPoolList)
		{
			item.OnMainButtonClicked += HandleGUIEquipmentBarShopItemOnMainButtonClicked;
		}
		foreach (EquipmentItem item in gui.EquipmentSection.RingItemsPoolList)
		{
			item.OnMainButtonClicked += HandleGUIEquipmentBarShopItemOnMainButtonClicked;
		}

		// Currency refresh requests from the map, rating, chest, artefact and social sections, and
		// from the top bar, all go to HandleOnNeedToUpdateCurrency.
		gui.MapSection.OnNeedToUpdateCurrency += HandleOnNeedToUpdateCurrency;
		gui.MapSection.BackButton.OnClick += HandleGUIMapSectionBackButtonOnClick;
		gui.MapSection.AdvancedButton.OnClick += HandleGUIMapSectionAdvancedButtonOnClick;
		gui.MapSection.ArmorButton.OnClick += HandleGUIMapSectionArmorButtonOnClick;
		gui.MapSection.RatingButton.OnClick += HandleGUIMapSectionRatingButtonOnClick;
		gui.MapSection.SocialButton.OnClick += HandleGUIMapSectionSocialButtonOnClick;
		gui.MapSection.OnDisableCalled += HandleGUIMapSectionOnDisable;
		gui.MapSection.RessurrectionCrossButton.OnClick += HandleGUIMapRessurrectionCrossButtonOnClick;

		gui.AdvancedSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.AdvancedSection.ChangeLanguageButton.OnClick += HandleGUIAdvancedSectionChangeLanguageButtonOnClick;
		gui.AdvancedSection.ResetAllButton.OnClick += HandleGUIAdvancedSectionResetAllButtonOnClick;
		gui.AdvancedSection.ResetAllWithCloudButton.OnClick += HandleGUIAdvancedSectionResetAllWithCloudButtonOnClick;
		// Each cheat button in the advanced section is wired to its own handler, separate from the
		// reset buttons.
		gui.AdvancedSection.CheatCoinsButton.OnClick += HandleGUIAdvancedSectionCheatCoinsButtonOnClick;
		gui.AdvancedSection.CheatDiamondsButton.OnClick += HandleGUIAdvancedSectionCheatDiamondsButtonOnClick;
		gui.AdvancedSection.CheatBeatBossButton.OnClick += HandleGUIAdvancedSectionCheatBeatBossButtonOnClick;
		gui.AdvancedSection.CheatSkullsButton.OnClick += HandleGUIAdvancedSectionCheatSkullsButtonOnClick;
		gui.AdvancedSection.CheatBeatMonstersButton.OnClick += HandleGUIAdvancedSectionCheatBeatMonstersButtonOnClick;
		gui.AdvancedSection.CheatTreasuresButton.OnClick += HandleGUIAdvancedSectionCheatTreasuresButtonOnClick;
		gui.AdvancedSection.CheatNextWorldButton.OnClick += HandleGUIAdvancedSectionCheatNextWorldButtonOnClick;
		gui.AdvancedSection.CheatGoToGhostButton.OnClick += HandleGUIAdvancedSectionCheatGoToGhostButtonOnClick;

		gui.RatingSection.CloseButton.OnClick += HandleGUIRatingSectionCloseButtonOnClick;
		gui.RatingSection.FacebookShareButton.OnClick += HandleGUIRatingSectionFacebookShareButtonOnClick;
		gui.RatingSection.LeaderboardButton.OnClick += HandleGUIRatingSectionLeaderboardButtonOnClick;
		gui.RatingSection.OnStatItemTouched += HandleGUIRatingSectionOnStatItemTouched;
		gui.RatingSection.OnNeedToUpdateCurrency += HandleOnNeedToUpdateCurrency;

		gui.ArmorSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.ArmorSection.OnArmorSelected += HandleGUIArmorSectionOnArmorSelected;
		gui.ArmorSection.OnArmorBuy += HandleGUIArmorSectionOnArmorBuy;

		gui.RouletteSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.RouletteSection.WatchCancelButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.RouletteSection.OnWatchVideo += HandleDailySpinWindowOnWatchVideo;
		gui.RouletteSection.OnSpinStarted += HandleDailySpinWindowOnSpinStarted;
		gui.RouletteSection.OnSpinFinished += HandleDailySpinWindowOnSpinFinished;

		gui.PotionSection.OnNeedToUpdateIngredientButtons += HandleGUIPotionSectionOnNeedToUpdateIngredientButtons;
		gui.PotionSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.PotionSection.CreateButton.OnClick += HandleGUIPotionSectionCreateButtonOnClick;
		gui.PotionSection.ResetButton.OnClick += HandleGUIPotionSectionResetButtonOnClick;
		gui.PotionSection.RouletteButton.OnClick += HandleGUIPotionSectionInAppsButtonOnClick;
		foreach (KeyValuePair<Constants.Gameplay.IngredientTypes, IngredientButton> pair in gui.PotionSection.IngredientButtonsDictionary)
		{
			pair.Value.OnMainButtonClicked += HandleGUIPotionSectionIngredientButtonOnMainButtonClicked;
		}
		gui.PotionSection.ResearchItem.ResearchButton.OnClick += HandlePotionSectionResearchButtonOnClick;
		gui.PotionSection.OnRecipeSelectionChanged += HandlePotionSectionOnRecipeSelectionChanged;

		gui.AchievementsSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		foreach (KeyValuePair<Constants.Gameplay.AchievementTypes, AchievementItem> pair in gui.AchievementsSection.AchievementItemsDictionary)
		{
			pair.Value.OnGetRewardButtonClicked += HandleGUIAchievementSectionAchievementItemOnGetRewardButtonClicked;
		}
		gui.AchievementsSection.MissionItem.OnGetRewardButtonClicked += HandleGUIAchievementSectionMissionItemOnGetRewardButtonClicked;

		gui.InAppPurchasesSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnGoldenRainBuy += HandleInAppPurchasesGoldenRainSummonButtonOnClick;
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnRefillCooldowns += HandleInAppPurchasesRefillCooldownsButtonOnClick;
		foreach (KeyValuePair<string, InAppPurchaseItemDiamonds> pair in gui.InAppPurchasesSection.InAppPurchaseDiamondItemsDictionary)
		{
			pair.Value.OnBuyButtonClicked += HandleInAppPurchasesSectionItemOnBuyButtonClicked;
		}
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnPermanent3xBuy += HandleInAppPurchasesSectionOnPermanent3xBuy;
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnStarterPackBuy += HandleInAppPurchasesSectionOnStarterPackBuy;
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnMegaPackBuy += HandleInAppPurchasesSectionOnMegaPackBuy;
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnFreeDiamondsBuy += HandleInAppPurchasesSectionFreeItemOnGetButtonClicked;
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnSmallDamageMultiplierBuy += HandleInAppPurchasesSectionOnSmallDamageMultiplierBuy;
		gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.OnLargeDamageMultiplierBuy += HandleInAppPurchasesSectionOnLargeDamageMultiplierBuy;
		gui.InAppPurchasesSection.InAppPurchaseNotSoBestItemsContainer.OnRemoveAdsBuy += HandleInAppPurchasesSectionOnRemoveAdsBuy;
		gui.InAppPurchasesSection.RestorePurchasesButton.OnClick += HandleInAppPurchasesSectionItemOnRestorePurchasesButtonClicked;

		gui.ChestSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.ChestSection.ExchangeButton.OnClick += HandleChestSectionExchangeButtonOnClick;
		gui.ChestSection.DoubleButton.OnClick += HandleChestSectionDoubleButtonOnClick;
		gui.ChestSection.WatchButton.OnClick += HandleChestSectionHorseSpeedUpWatchButtonOnClick;
		gui.ChestSection.OnNeedToUpdateCurrency += HandleOnNeedToUpdateCurrency;

		gui.MegaBossSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.MegaBossSection.OnEnemySelected += HandeGUIMegabossSectionOnEnemySelected;

		gui.ArtefactsSection.OnNeedToUpdateCurrency += HandleOnNeedToUpdateCurrency;
		foreach (KeyValuePair<Constants.Gameplay.ArtefactTypes, ArtefactItem> pair in gui.ArtefactsSection.ArtefactItemsDictionary)
		{
			pair.Value.OnBuyButtonClicked += HandleGUIArtefactsSectionOnBuyArtefact;
		}
		gui.ArtefactsSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		// These artefact items get method callbacks, so they read the current treasure cap and
		// potion duration each time they ask.
		gui.ArtefactsSection.ArtefactItemsDictionary[Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures].SetGetMaxTreasuresCallback(GetMaxTreasures);
		gui.ArtefactsSection.ArtefactItemsDictionary[Constants.Gameplay.ArtefactTypes.ExtendedPotionTime].SetGetTotalPotionDurationCallback(GetTotalPotionDuration);

		gui.SocialSection.CloseButton.OnClick += HandleGUISectionsBackButtonOnClick;
		gui.SocialSection.LoginButton.OnClick += HandleGUISocialSectionLoginButtonOnClick;
		gui.SocialSection.OnNeedToUpdateCurrency += HandleOnNeedToUpdateCurrency;
		// Friend-reward requests from the social section go straight to FacebookTakeFriendReward.
		gui.SocialSection.OnTakeFriendReward += FacebookTakeFriendReward;

		gui.TopGUIOverlay.Tutorial.OnSkip += SkipTutorial;
		gui.TopGUIOverlay.MessageWindow.OnClose += HandleTheTopGUIOverlayMessageWindowOnClose;
		gui.TopGUIOverlay.MissionWindow.ActionButton.OnClick += HandleMissionWindowActionButtonOnClick;
		foreach (DailyMissionButton missionButton in gui.TopGUIOverlay.MissionWindow.DailyMissionButtons)
		{
			missionButton.OnMainButtonClick += HandleMissionWindowMissionButtonOnClick;
		}
		gui.TopGUIOverlay.BossRewardGetWindow.OnGetBossReward += HandleGUIRewardGetWindowOnGetBossReward;
		gui.TopGUIOverlay.BossRewardGetWindow.OnGetGhostReward += HandleGUIRewardGetWindowOnGetGhostReward;
		gui.TopGUIOverlay.RewardGetWindow.OnGetVariousReward += HandleGUIRewardGetWindowOnGetVariousReward;
		gui.TopGUIOverlay.AdvancedRewardGetWindow.OnGetReward += HandleGUIAdvancedRewardGetWindowOnGetReward;
		// Closing the active-potions list or the roulette spin window calls the overlay's own
		// RemoveActiveParams directly, without a handler on this class.
		gui.TopGUIOverlay.ActivePotionsListWindow.OnClose += gui.TopGUIOverlay.RemoveActiveParams;
		gui.TopGUIOverlay.MiniMessageWindow.OnClose += HandleTheTopGUIOverlayMiniMessageWindowOnClose;
		gui.TopGUIOverlay.BannerWindow.OnClose += HandleTheTopGUIOverlayBannerWindowOnClose;
		gui.TopGUIOverlay.RouletteSpinWindow.OnClose += gui.TopGUIOverlay.RemoveActiveParams;
		gui.TopGUIOverlay.RouletteSpinWindow.OnSpinStarted += HandlePotionSectionSpinWindowOnSpinStarted;
		gui.TopGUIOverlay.RouletteSpinWindow.OnSpinFinished += HandlePotionSectionSpinWindowOnSpinFinished;
		gui.TopGUIOverlay.RatingWindow.OnClose += HandleTheTopGUIOverlayRatingWindowOnClose;
		gui.TopGUIOverlay.OnFadeTapped += HandleTopGUIOverlayOnFadeTapped;

		// Save, pause, minute-tick, reset and in-app changes from the MainManager singleton are
		// routed into this manager.
		MainManager.Instance.OnAppPaused += HandleMainManagerOnAppPaused;
		MainManager.Instance.OnSave += HandleMainManagerOnSave;
		MainManager.Instance.OnMinuteTick += HandleMainManagerOnMinuteTick;
		MainManager.Instance.OnReset += HandleMainManagerOnReset;
		MainManager.Instance.OnInAppsChanged += HandleMainManagerOnInAppsChanged;

		// Facebook login, player and friends changes are routed to this manager's Facebook
		// handlers.
		MainManager.Instance.Facebook.OnLoginStatusChanged += FacebookLoginStatusChanged;
		MainManager.Instance.Facebook.OnPlayerChanged += FacebookPlayerChanged;
		MainManager.Instance.Facebook.OnFriendsChanged += FacebookFriendsChanged;

		MainManager.Instance.Ads.OnEvent += VideoAdEvent;
		MainManager.Instance.Ads.OnStateChanged += VideoAdStateChanged;

		// Purchase and restore completions from billing are routed to this manager; the last
		// statement of Start then launches PostStartCoroutine with the saved potion timeouts.
		MainManager.Instance.Billing.OnProductBuyCompleted += HandleBillingOnProductBuyCompleted;
		MainManager.Instance.Billing.OnProductsRestoreCompleted += HandleBillingOnProductsRestoreCompleted;

		//Do some post start with delay
		StartCoroutine(PostStartCoroutine(newTimeoutsDictionary));
	}
}
