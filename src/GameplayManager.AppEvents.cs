/*
 * Reacts to application-level events from MainManager: resuming from pause, saving, a
 * once-a-minute tick, a reset, and in-app purchase changes. On resume,
 * HandleMainManagerOnAppPaused catches up on the time spent away. It recomputes the treasure cap,
 * awards horse treasures earned meanwhile, reschedules the coin ghost, expires timed boosts and
 * roulette rewards, and then refreshes any UI sections that are queued. HandleMainManagerOnSave
 * writes the live gameplay state into MainManager.Instance.SaveFile, copying collections so that
 * the save does not share them with the running game. HandleMainManagerOnReset removes every
 * handler this class attached to MainManager, its services and the per-entry data objects.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    /// <summary>
    /// Handles both the pause and resume notifications, but every step below is inside the resume
    /// branch, so pausing does nothing here. The order matters: the cap is rebuilt first, because
    /// the horse catch-up clamps its award to maxTreasures - treasures.
    /// </summary>
    private void HandleMainManagerOnAppPaused(bool paused)
    {
        if (!paused)
        {
            // The days since first launch are clamped to 0..365, cast to int (which truncates),
            // and then multiplied by the daily increment. For example, 10.7 days with an increment
            // of 2 gives 10 * 2 = 20 extra slots, and the growth stops after a year.
            int maxTreasuresBasedOnDateIncrement = (int) Utils.Clamp(DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays, 0, 365)*MainManager.Instance.DynamicBalanceData.MaxChestsDailyIncrement;
            // The cap is the balance default, plus the date-based growth, plus the bonus for the
            // current IncreaseMaxTreasures artefact level. It is rebuilt from scratch on each
            // resume rather than adjusted.
            maxTreasures = MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax + maxTreasuresBasedOnDateIncrement + Constants.Gameplay.GetMaxTreasuresBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures]);

            // Refreshes the treasure display now that the cap may have changed, even if no
            // treasures are awarded below.
            OnTreasuresChangedUpdateUI(DateTime.Now, int.MinValue);
			
            // The artefact item is updated only when the Artefacts section is in the GUI queue,
            // because it shows a value that depends on the cap that was just recomputed.
            if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Artefacts))
			{
				gui.ArtefactsSection.ArtefactItemsDictionary[Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures].SetData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures], skulls);
			}
            
            if(horseUnlocked)
            {
                // The catch-up measures from lastTreasureIncomeDate, which moves forward only when
                // at least one treasure is actually awarded below. A gap shorter than one interval
                // is therefore kept for the next resume.
                double secondsSinceLastTreasureIncome = DateTime.UtcNow.Subtract(lastTreasureIncomeDate).TotalSeconds;
                // Whole intervals are counted, and the interval is halved when the MirrorHorse
                // artefact level is above 0. For example, an interval of 600 s and 1900 s away
                // gives floor(3.16) = 3 without the artefact. The result is clamped to the free
                // room, so a player already at the cap gets 0.
                int treasuresAmount = (int) Utils.Clamp(Math.Floor(secondsSinceLastTreasureIncome/(MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval/(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0 ? 2 : 1))), 0, maxTreasures-treasures);

                if(horseSpeedUpIsActive)
                {
                    // horseSpeedUpIndex is used as index - 1 into HorseAccelerationDurations, so
                    // it must be at least 1 while the speed-up is active. The speed-up's start is
                    // found by stepping back from its expiry by that duration in minutes.
                    DateTime horseSpeedUpStartDate = horseSpeedUpExpireDate.Subtract(TimeSpan.FromMinutes(MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex-1]));

                    // This is how much of the speed-up had already elapsed before the last income,
                    // clamped to 0..duration in seconds. For example, a speed-up that started 600
                    // s before the last income, with a 30-minute duration, gives 600.
                    double secondsWithHorseBeingSpeededUp = Utils.Clamp(lastTreasureIncomeDate.Subtract(horseSpeedUpStartDate).TotalSeconds, 0, MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex-1]*60);
                    // The part of the speed-up still unused after the last income, capped by the
                    // time actually spent away. Continuing the example, 1800 - 600 = 1200 s, and
                    // with 3600 s away the value stays at 1200.
                    double remainingSecondsWithHorseBeingSpeededUp = Utils.Clamp((MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex-1]*60)-secondsWithHorseBeingSpeededUp, 0, secondsSinceLastTreasureIncome);

                    // The unused speed-up seconds are converted to treasures at the same rate as
                    // above and are added on top of the normal count. This doubles the yield for
                    // that stretch: 1200 s at a 600 s interval adds 2.
                    int treasuresAmountInRemainingSpeedUp = (int) Utils.Clamp(Math.Floor(remainingSecondsWithHorseBeingSpeededUp/(MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval/(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0 ? 2 : 1))), 0, maxTreasures-treasures);

                    // The combined amount is clamped again to the free room, since each part was
                    // capped separately and their sum could go over it.
                    treasuresAmount = Mathf.Clamp(treasuresAmount + treasuresAmountInRemainingSpeedUp, 0, maxTreasures-treasures);
                }
              	
	            // Nothing below runs for a zero award. This keeps lastTreasureIncomeDate where it
	            // was, so time that is not yet a full interval is not lost.
	            if (treasuresAmount > 0)
	            {
	                treasures += treasuresAmount;

	                MainManager.Instance.Leanplum.Track("chestEarn",new Dictionary<string, object> {{"source", "ResumeApp"},{"amount",treasures},{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}});

                    // Counting restarts from now, so the remainder of a partly completed interval
                    // is not carried forward.
                    lastTreasureIncomeDate = DateTime.UtcNow;

                    OnTreasuresChangedUpdateUI(DateTime.Now, int.MinValue);

                    // The horse is reset only after treasures are awarded, which ties its visible
                    // state to the new lastTreasureIncomeDate.
                    treasureHorse.Reset();

                    // The achievement is incremented by the amount just awarded, not by the new
                    // total.
                    IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXTreasures, treasuresAmount);
                    
                    ShowTutorialGroup(Constants.Gameplay.TutorialGroups.TreasureChest);
                }
                
                // Expiry is checked only after the catch-up, so the award above still counts the
                // speed-up seconds that fell before the expiry date.
                if(horseSpeedUpIsActive)
                {
                    // When the speed-up has run out, the index goes back to 0, which marks the
                    // inactive state. The horse is told the new mode through the same flag.
                    if(DateTime.UtcNow > horseSpeedUpExpireDate)
                    {
                        horseSpeedUpIsActive = false;
                        horseSpeedUpIndex = 0;

                        treasureHorse.SetAdSpeedUpMode(horseSpeedUpIsActive);
                    }
                    
                    // The Chest section is refreshed only if it is queued, and only on this
                    // active-speed-up path.
                    if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Chest))
                    {
                        gui.ChestSection.SetSpeedUpData(horseSpeedUpIsActive, horseSpeedUpExpireDate, horseSpeedUpIndex, treasures, maxTreasures);
                    }
                }
            }
            
            // The coin ghost is rescheduled only when its appearance date has already passed. A
            // date still in the future is kept, so resuming does not postpone a pending
            // appearance.
            if(coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0)
            {
                // A random delay between the balance minimum and maximum is shortened by the
                // GoldenDragonFrequency bonus fraction. For example, a roll of 200 s with a 0.25
                // bonus schedules the ghost 150 s from now.
                coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval)*(1f-Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency])));
            }
            
            if(timeRouletteUnlocked)
            {
                // The roulette steps run only when a multiplier reward is currently active. When
                // it returns null, the expiry and button refresh are skipped.
                RouletteRewardMultiplierData activeMultiplierReward = GetActiveRouletteMultiplierReward();
                
                if(activeMultiplierReward != null)
                {
                    // On expiry, reward type 0 is restored and the total multiplier is recomputed
                    // with the same flag used by the other expiry paths in this method.
                    if(DateTime.UtcNow > timeRouletteEnemyRewardMultiplierExpireDate)
                    {
                        timeRouletteRewardType = 0;
                        
                        UpdateTotalRewardMultiplier(true);
                    }

                    UpgradeRouletteButtonInUpgradesAndDragons();
                    
                    if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Roulette))
                    {
                        gui.RouletteSection.SetCurrentReward(timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
                    }
                }

                // This branch needs three things: the first roulette reward was taken earlier, the
                // Roulette section is queued, and that section reports its initial state.
                if(timeRouletteFirstRewardTaken && gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Roulette) && gui.RouletteSection.IsInInitialState())
                {
                    // The cast assumes that the first ReturnRouletteRewards entry is a
                    // RouletteRewardMultiplierData. Any other type throws an invalid-cast
                    // exception here.
                    RouletteRewardMultiplierData firstReturnReward = (RouletteRewardMultiplierData) MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[0];
                    
                    // The reward's start is rebuilt by stepping back from the stored expiry by the
                    // first return reward's duration in minutes. For example, a 60-minute duration
                    // that expires at 10:00 gives a start of 9:00.
                    DateTime returnRewardStartDate = timeRouletteEnemyRewardMultiplierExpireDate.Subtract(TimeSpan.FromMinutes(firstReturnReward.Duration));
                        
                    // Once a full day has passed since that start (9:00 the next day in the
                    // example), the section is driven through PrepareToWatchVideo and then
                    // VideoWatchedSuccessfully, in that order.
                    if(DateTime.UtcNow.Subtract(returnRewardStartDate).TotalDays >= 1)
                    {
                        gui.RouletteSection.PrepareToWatchVideo();
                        gui.RouletteSection.VideoWatchedSuccessfully();
                    }
                }
            }
            
            // Runs on every resume, whether or not the roulette or horse features are unlocked.
            UpdateTimeAffectedPanel();
            
            // The boost is reset only when its multiplier is above 1 and its expiry has passed.
            // Resetting puts the multiplier back to the neutral 1 and the state to 0, and the
            // total multiplier is then rebuilt.
            if(shortMegaRewardBoostEnemyRewardMultiplier > 1 && DateTime.UtcNow > shortMegaRewardBoostExpireDate)
            {
                shortMegaRewardBoostEnemyRewardMultiplier = 1;
                shortMegaRewardBoostState = 0;
                
                UpdateTotalRewardMultiplier(true);
            }
            
            // The top bar is always updated on resume. State 2 is the only one shown as the active
            // boost mode.
            gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
                
            // Mana and dragon states are refreshed after the boosts and multipliers above have
            // been settled.
            UpdateMana();
                        
            UpdateDragonStates();            
            
            // UpdateIAPDamageMultipliers runs whenever the booster was active at the start of this
            // check. So after an expiry it still runs once, now with the multiplier reset to 1.
            if(iapDamageBoosterIsActive)
            {
                if(DateTime.UtcNow > iapDamageBoosterExpireDate)
                {
                    iapDamageBoosterIsActive = false;
                    iapDamageBoosterMultiplier = 1;
                }
                
                UpdateIAPDamageMultipliers();
            }
            
            // The starter pack ad is offered only when the time since the last session suspend is
            // at least the balance timeout, measured in minutes.
            if(DateTime.UtcNow.Subtract(MainManager.Instance.LastSessionSuspendDate).TotalMinutes >= MainManager.Instance.DynamicBalanceData.StarterPackAdSuspendTimeout )
            {
                TryToShowStarterPackAd(false);
            }
			
			// Every friend reward is asked to update itself on each resume.
			foreach(KeyValuePair<string, FBFriendRewardData> PAIR in facebookFriendRewardsDictionary)
			{
				PAIR.Value.UpdateReward();
			}
        }
    }
    
    /// <summary>
    /// Writes the current game state into the shared save object. The collections are copied into
    /// new instances, so later gameplay changes do not alter what was handed to the save.
    /// </summary>
    private void HandleMainManagerOnSave()
    {
        //PLAYER PROGRESS
        MainManager.Instance.SaveFile.upgradeLevelsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>(upgradeLevelsDictionary);
        MainManager.Instance.SaveFile.equipmentIsAvailable = equipmentIsAvailable;
        MainManager.Instance.SaveFile.nextEquipmentGenerationDate = nextEquipmentGenerationDate;
        MainManager.Instance.SaveFile.equipmentFirstSwordBought = equipmentFirstSwordBought;
        // The capacity is preset from the source count. Each entry's value is then copied with
        // Copy() so that the save does not hold the live EquipmentData objects.
        MainManager.Instance.SaveFile.swordsPackInStockDictionary = new Dictionary<string, EquipmentData>(swordsPackInStockDictionary.Count);
        foreach(KeyValuePair<string, EquipmentData> PAIR in swordsPackInStockDictionary)
		{
            MainManager.Instance.SaveFile.swordsPackInStockDictionary.Add(PAIR.Key, PAIR.Value.Copy());
		}
        // The same per-entry Copy() approach is used for owned equipment. The dictionaries of enum
        // keys and int values just below only need a new dictionary, because their values are
        // plain ints.
        MainManager.Instance.SaveFile.ownedEquipmentDictionary = new Dictionary<string, OwnedEquipmentData>(ownedEquipmentDictionary.Count);
        foreach(KeyValuePair<string, OwnedEquipmentData> PAIR in ownedEquipmentDictionary)
		{
            MainManager.Instance.SaveFile.ownedEquipmentDictionary.Add(PAIR.Key, PAIR.Value.Copy());
		}
        MainManager.Instance.SaveFile.equippedEquipmentIDsDictionary = new Dictionary<Constants.Gameplay.EquipmentTypes,string>(equippedEquipmentIDsDictionary);
        MainManager.Instance.SaveFile.unlockedSwordSlots = unlockedSwordSlots;
        MainManager.Instance.SaveFile.potionsAreAvailable = potionsAreAvailable;
        MainManager.Instance.SaveFile.ingredientAmountsDictionary = new Dictionary<Constants.Gameplay.IngredientTypes, int>(ingredientAmountsDictionary);
        MainManager.Instance.SaveFile.potionTimeoutsDictionary = new Dictionary<Constants.Gameplay.PotionTypes, int>(potionTimeoutsDictionary);
        MainManager.Instance.SaveFile.usedPotionsList = new List<Constants.Gameplay.PotionTypes>(usedPotionsList);
        
        // Achievement data is copied entry by entry, because DynamicAchievementData objects are
        // changed during play.
        MainManager.Instance.SaveFile.achievementsDictionary = new Dictionary<Constants.Gameplay.AchievementTypes, DynamicAchievementData>(achievementsDictionary.Count);
        foreach(KeyValuePair<Constants.Gameplay.AchievementTypes, DynamicAchievementData> PAIR in achievementsDictionary)
		{
            MainManager.Instance.SaveFile.achievementsDictionary.Add(PAIR.Key, PAIR.Value.Copy());
		}
        
        //ARTEFACTS
        MainManager.Instance.SaveFile.artefactLevelsDictionary = new Dictionary<Constants.Gameplay.ArtefactTypes, int>(artefactLevelsDictionary);
        
        //STATS
        MainManager.Instance.SaveFile.actualStatsDictionary = new Dictionary<Constants.Gameplay.StatTypes, ScottGarland.BigInteger>(actualStatsDictionary);
        // These dictionaries are copied at the dictionary level only. The values themselves are
        // not cloned here.
        MainManager.Instance.SaveFile.displayedStatsDictionary = new Dictionary<Constants.Gameplay.StatTypes, ScottGarland.BigInteger>(displayedStatsDictionary);
        MainManager.Instance.SaveFile.upgradeOffsetsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, int>(upgradeOffsetsDictionary);
        MainManager.Instance.SaveFile.tutorialIndexesDictionary = new Dictionary<Constants.Gameplay.TutorialGroups, int>(tutorialIndexesDictionary);
        MainManager.Instance.SaveFile.enemiesEncounteredDictionary = new Dictionary<string, bool>(enemiesEncounteredDictionary);
        
        // Dragon helper states are copied per entry. The live objects also carry the event
        // subscriptions that HandleMainManagerOnReset removes.
        MainManager.Instance.SaveFile.dragonHelperStatesDictionary = new Dictionary<Constants.Gameplay.DragonHelperTypes, DragonHelperStateData>(dragonHelperStatesDictionary.Count);
        foreach(KeyValuePair<Constants.Gameplay.DragonHelperTypes, DragonHelperStateData> PAIR in dragonHelperStatesDictionary)
		{
            MainManager.Instance.SaveFile.dragonHelperStatesDictionary.Add(PAIR.Key, PAIR.Value.Copy());
		}
		
		//FB REWARDS
		MainManager.Instance.SaveFile.facebookFriendRewardsDictionary = new Dictionary<string, FBFriendRewardData>(facebookFriendRewardsDictionary.Count);
		// Friend rewards are copied per entry, in the same way as the live dictionary iterated on
		// resume.
		foreach(KeyValuePair<string, FBFriendRewardData> PAIR in facebookFriendRewardsDictionary)
		{
			MainManager.Instance.SaveFile.facebookFriendRewardsDictionary.Add(PAIR.Key, PAIR.Value.Copy());
        }

        //BOSSES AND MEGABOSSES
        MainManager.Instance.SaveFile.bossTypesOrderList = new List<int>(bossTypesOrderList);
        
        //POWERUPS
        MainManager.Instance.SaveFile.powerupManagerDataDictionary = powerupManager.GetDataDictionaryCopy();

        //BASIC STUFF
        MainManager.Instance.SaveFile.environmentLevel = environmentLevel;
        MainManager.Instance.SaveFile.chapterLevel = chapterLevel;
        MainManager.Instance.SaveFile.bossLevel = bossLevel;
        MainManager.Instance.SaveFile.megaBossLevel = megaBossLevel;
        MainManager.Instance.SaveFile.worldLevel = worldLevel;
        
        //MONSTERS
        MainManager.Instance.SaveFile.monstersLevel = monstersLevel;
        MainManager.Instance.SaveFile.strongMonstersSpawnIntervalIndex = strongMonstersSpawnIntervalIndex;
        MainManager.Instance.SaveFile.monstersLeftToSpawnBeforeStrongMonsterSpawn = monstersLeftToSpawnBeforeStrongMonsterSpawn;
        MainManager.Instance.SaveFile.strongMonstersSpawnCountIndex = strongMonstersSpawnCountIndex;
        MainManager.Instance.SaveFile.strongMonstersLeftToSpawnDuringCurrentInterval = strongMonstersLeftToSpawnDuringCurrentInterval;
        MainManager.Instance.SaveFile.bossIngredientGiveIndex = bossIngredientGiveIndex;
        MainManager.Instance.SaveFile.distanceCounter = distanceCounter;
        
        //RESOURCES
        MainManager.Instance.SaveFile.coins = coins;
        MainManager.Instance.SaveFile.miniCoins = miniCoins;
        MainManager.Instance.SaveFile.diamonds = diamonds;
        MainManager.Instance.SaveFile.skulls = skulls;
        MainManager.Instance.SaveFile.treasures = treasures;
        MainManager.Instance.SaveFile.lastTreasureIncomeDate = lastTreasureIncomeDate;
        MainManager.Instance.SaveFile.coinGhostNextAppearanceDate = coinGhostNextAppearanceDate;
        MainManager.Instance.SaveFile.firstStrongMonstersSpawned = firstStrongMonstersSpawned;
        MainManager.Instance.SaveFile.potionsUnlocked = potionsUnlocked;
        MainManager.Instance.SaveFile.potionsResearchAvailableCounter = potionsResearchAvailableCounter;
        MainManager.Instance.SaveFile.potionResearchStarted = potionResearchStarted;
        MainManager.Instance.SaveFile.potionResearchCompleteDate = potionResearchCompleteDate;
        MainManager.Instance.SaveFile.swordGenerationsInARow = swordGenerationsInARow;
        MainManager.Instance.SaveFile.lastMissionAssignDate = lastMissionAssignDate;
        
        // These mission and progression counters are stored as plain values alongside the
        // resources above.
        MainManager.Instance.SaveFile.currentMissionDay = currentMissionDay;
        MainManager.Instance.SaveFile.sequentialMissionDays = sequentialMissionDays;
        MainManager.Instance.SaveFile.bossesKilledInCurrentEnvironment = bossesKilledInCurrentEnvironment;
        MainManager.Instance.SaveFile.equipmentRingsAvailable = equipmentRingsAvailable;
        MainManager.Instance.SaveFile.equipmentAlreadyGenerated = equipmentAlreadyGenerated;
        
        MainManager.Instance.SaveFile.showUpgrades = showUpgrades;
        MainManager.Instance.SaveFile.showDragons = showDragons;
        MainManager.Instance.SaveFile.showAchievements = showAchievements;
        
        MainManager.Instance.SaveFile.minutesPlayed = minutesPlayed;
        MainManager.Instance.SaveFile.totalRating = totalRating;
        MainManager.Instance.SaveFile.totalRatingTargetIndex = totalRatingTargetIndex;
        MainManager.Instance.SaveFile.maxHeroLevelInAllKingdoms = maxHeroLevelInAllKingdoms;
        MainManager.Instance.SaveFile.newKingdomSkullsReward = newKingdomSkullsReward;
        MainManager.Instance.SaveFile.newKingdomIngredientReward = newKingdomIngredientReward;
        
        //Gold ghost
        MainManager.Instance.SaveFile.coinGhostContactsCounter = coinGhostContactsCounter;
        MainManager.Instance.SaveFile.coinGhostFirstVideoAdOffered = coinGhostFirstVideoAdOffered;
        
        MainManager.Instance.SaveFile.chestExchangeAlreadyMade = chestExchangeAlreadyMade;
        MainManager.Instance.SaveFile.enablePotionsRoulette = enablePotionsRoulette;
        
        MainManager.Instance.SaveFile.totalDollarsSpent = totalDollarsSpent;
        MainManager.Instance.SaveFile.totalSharesMade = totalSharesMade;
        
        MainManager.Instance.SaveFile.kingdomLandsCleared = kingdomLandsCleared;
        
        MainManager.Instance.SaveFile.timeRouletteUnlocked = timeRouletteUnlocked;
        MainManager.Instance.SaveFile.timeRouletteRewardType = timeRouletteRewardType;
        MainManager.Instance.SaveFile.timeRouletteEnemyRewardMultiplierExpireDate = timeRouletteEnemyRewardMultiplierExpireDate;
        
        MainManager.Instance.SaveFile.timeRouletteFirstRewardTaken = timeRouletteFirstRewardTaken;
        MainManager.Instance.SaveFile.cooldownsRefillDiamondsBonusRecieved = cooldownsRefillDiamondsBonusRecieved;
        MainManager.Instance.SaveFile.potionsRouletteDiamondsBonusRecieved = potionsRouletteDiamondsBonusRecieved;
        
        MainManager.Instance.SaveFile.chestsDoubleState = chestsDoubleState;
        MainManager.Instance.SaveFile.autoTapHelperExpireDate = autoTapHelperExpireDate;
        
        MainManager.Instance.SaveFile.introShown = introShown;
        
        MainManager.Instance.SaveFile.shortMegaRewardBoostState = shortMegaRewardBoostState;
        MainManager.Instance.SaveFile.shortMegaRewardBoostExpireDate = shortMegaRewardBoostExpireDate;
        MainManager.Instance.SaveFile.shortMegaRewardBoostEnemyRewardMultiplier = shortMegaRewardBoostEnemyRewardMultiplier;
        
        MainManager.Instance.SaveFile.horseUnlocked = horseUnlocked;
        // The chapter name is copied, and the result is cast back to ChapterComplexNameData before
        // storing.
        MainManager.Instance.SaveFile.currentChapterName =  (ChapterComplexNameData)currentChapterName.Copy();
        MainManager.Instance.SaveFile.lastArmorBoughtDate = lastArmorBoughtDate;
        
        MainManager.Instance.SaveFile.bossIllbebackShown = bossIllbebackShown;
        
        MainManager.Instance.SaveFile.rageModeTimeLeft = rageModeTimeLeft;
        MainManager.Instance.SaveFile.rageModeIsActive = rageModeIsActive;
        MainManager.Instance.SaveFile.rageModeTreasuresAlreadyExchanged = rageModeTreasuresAlreadyExchanged;
        
        // The speed-up expiry, flag and index are saved together, because the resume catch-up uses
        // index - 1 and the expiry date only while the flag is set.
        MainManager.Instance.SaveFile.horseSpeedUpExpireDate = horseSpeedUpExpireDate;
        MainManager.Instance.SaveFile.horseSpeedUpIsActive = horseSpeedUpIsActive;
        MainManager.Instance.SaveFile.horseSpeedUpIndex = horseSpeedUpIndex;
        MainManager.Instance.SaveFile.upgradesMultiplier = upgradesMultiplier;
        
        MainManager.Instance.SaveFile.hardenOverTimeBossCounter = hardenOverTimeBossCounter;
        MainManager.Instance.SaveFile.bossesKilledSinceLastReborn = bossesKilledSinceLastReborn;
        MainManager.Instance.SaveFile.starterPackAdShownInGame = starterPackAdShownInGame;
        
        MainManager.Instance.SaveFile.multitouchTutorialShown = multitouchTutorialShown;
        MainManager.Instance.SaveFile.tapTutorialShown = tapTutorialIsShown;
        MainManager.Instance.SaveFile.bossesLeftToShowOptionalRefillTutorial = bossesLeftToShowOptionalRefillTutorial;
        MainManager.Instance.SaveFile.optionalRefillTutorialWasShownOnCurrentBoss = optionalRefillTutorialWasShownOnCurrentBoss;
        
        MainManager.Instance.SaveFile.iapDamageBoosterExpireDate = iapDamageBoosterExpireDate;
        MainManager.Instance.SaveFile.iapDamageBoosterIsActive = iapDamageBoosterIsActive;
        MainManager.Instance.SaveFile.iapDamageBoosterMultiplier = iapDamageBoosterMultiplier;
        
        MainManager.Instance.SaveFile.lastSkullForBossPotionReward = lastSkullForBossPotionReward;
        MainManager.Instance.SaveFile.megaStarterPackBoughtTimes = megaStarterPackBoughtTimes;
        
        MainManager.Instance.SaveFile.skullsSpentOnArtifact = skullsSpentOnArtifact;
        MainManager.Instance.SaveFile.facebookLoginRewardCollected = facebookLoginRewardCollected;
        
        MainManager.Instance.SaveFile.monstersLeftForNextDragonUnlock = monstersLeftForNextDragonUnlock;
        MainManager.Instance.SaveFile.mana = mana;
        MainManager.Instance.SaveFile.lastManaIncomeDate = lastManaIncomeDate;
        
        MainManager.Instance.SaveFile.equippedArmorIndex = equippedArmorIndex;
        
        //BOSS AND MEGABOSS DATA
        MainManager.Instance.SaveFile.useDefaultBossAndMegabossData = false;
        
        // The boss and mega boss fields come straight from the live boss objects, written just
        // after the flag that marks the save as not using default boss data.
        MainManager.Instance.SaveFile.bossAlreadyRushed = boss.AlreadyRushed;
        MainManager.Instance.SaveFile.bossInitialHealth = boss.InitialHealth;
        MainManager.Instance.SaveFile.bossHealth = boss.Health;
        
        MainManager.Instance.SaveFile.megaBossAlreadyRushed = megaBoss.AlreadyRushed;
        MainManager.Instance.SaveFile.megaBossInitialHealth = megaBoss.InitialHealth;
        MainManager.Instance.SaveFile.megaBossHealth = megaBoss.Health;
        MainManager.Instance.SaveFile.megaBossLives = megaBoss.Lives;
        
        //OBJECTIVE AND MISSION DATA
        MainManager.Instance.SaveFile.activeObjectiveType = activeObjective.Type;
        // The active objective and mission are flattened into separate save fields, not stored as
        // objects.
        MainManager.Instance.SaveFile.activeObjectiveStartValue = activeObjective.StartValue;
        MainManager.Instance.SaveFile.activeObjectiveTargetValue = activeObjective.TargetValue;
        MainManager.Instance.SaveFile.activeObjectiveCurrentValue = activeObjective.CurrentValue;
        
        MainManager.Instance.SaveFile.activeMissionTargetType = activeMission.TargetType;
        MainManager.Instance.SaveFile.activeMissionTargetWeaponType = activeMission.TargetWeaponType;
        MainManager.Instance.SaveFile.activeMissionTargetValue = activeMission.TargetValue;
        MainManager.Instance.SaveFile.activeMissionCurrentValue = activeMission.CurrentValue;
        MainManager.Instance.SaveFile.activeMissionRewardDiamonds = activeMission.RewardDiamonds;
        MainManager.Instance.SaveFile.activeMissionRewardSkulls = activeMission.RewardSkulls;
        MainManager.Instance.SaveFile.activeMissionRewardIngredients = activeMission.RewardIngredients;
        MainManager.Instance.SaveFile.activeMissionRewardTaken = activeMission.RewardTaken;
    }
    
    /// <summary>
    /// Runs once per minute tick. It may queue a one-time warning, then pushes player attributes to
    /// the analytics services and sends the total rating to the leaderboard.
    /// </summary>
    private void HandleMainManagerOnMinuteTick()
    {
        // The warning path runs only when this monetization data flag is false and
        // MainManager.Instance.TotalPlayTime has reached 600.
        if(!MainManager.Instance.Leanplum.MonetizationData.Grisha)
        {
            if(MainManager.Instance.TotalPlayTime >= 600)
            {
                if(!genuineWarningIsShown)
                {
                    // The flag is set before the window is queued, so later ticks do not queue it
                    // again while this instance is alive. The flag is not among the values written
                    // by HandleMainManagerOnSave.
                    genuineWarningIsShown = true;
                    
                    // The lambda fills in the message window's text and button labels from
                    // localization when the queued window is handled, rather than at queue time.
                    gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
					{
						gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.Genuine, MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.GenuineCheckFailed, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PlayMarket)), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Reset), null);
					}, null, true));
                }
            }
        }
        
        //Update leanplum user attributes
        MainManager.Instance.Leanplum.SetUserAttributes(MainManager.Instance.PlayerID, upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero], GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.TreasureHorseUnlock), totalDollarsSpent, totalSharesMade, achievementsDictionary[Constants.Gameplay.AchievementTypes.TapXTimes].CurrentValue);
        
        //Update gameasaservice userattributes
        MainManager.Instance.Gow.SetUserAttributes(diamonds, skulls, bossesKilledSinceLastReborn, worldLevel, upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]);
        
        //Send leaderboard score
        MainManager.Instance.Leaderboards.SendLeaderboardProgress(totalRating);
    }
    
    /// <summary>
    /// Removes every handler subscribed to MainManager, its Facebook, Ads and Billing services, and
    /// the per-entry data events. Removing itself from OnReset inside the handler does not stop the
    /// current call, because the invocation list is fixed when the event is raised.
    /// </summary>
    private void HandleMainManagerOnReset()
    {      
        MainManager.Instance.OnAppPaused -= HandleMainManagerOnAppPaused;
        MainManager.Instance.OnSave -= HandleMainManagerOnSave;
        MainManager.Instance.OnReset -= HandleMainManagerOnReset;
        MainManager.Instance.OnInAppsChanged -= HandleMainManagerOnInAppsChanged;
        
        MainManager.Instance.OnMinuteTick -= HandleMainManagerOnMinuteTick;
        
        MainManager.Instance.Facebook.OnLoginStatusChanged -= FacebookLoginStatusChanged;
        MainManager.Instance.Facebook.OnPlayerChanged -= FacebookPlayerChanged;
		MainManager.Instance.Facebook.OnFriendsChanged -= FacebookFriendsChanged;
		
        MainManager.Instance.Ads.OnEvent -= VideoAdEvent;
        MainManager.Instance.Ads.OnStateChanged -= VideoAdStateChanged;

        MainManager.Instance.Billing.OnProductBuyCompleted -= HandleBillingOnProductBuyCompleted;
        MainManager.Instance.Billing.OnProductsRestoreCompleted -= HandleBillingOnProductsRestoreCompleted;
        
        // The null checks let the reset run even when these dictionaries were never assigned,
        // because iterating a null dictionary would throw.
        if(dragonHelperStatesDictionary != null)
        {
            foreach(KeyValuePair<Constants.Gameplay.DragonHelperTypes, DragonHelperStateData> PAIR in dragonHelperStatesDictionary)
            {
                PAIR.Value.OnTimerStateStayed -= HandleDragonHelperStateOnTimerStateStayed;
                PAIR.Value.OnStateChanged -= HandleDragonHelperStateOnStateChanged;
            }
		}
		
		// Each friend reward's OnRewardUpdated handler is detached individually, because those
		// subscriptions belong to the entry objects and not to MainManager.
		if(facebookFriendRewardsDictionary != null)
		{
			foreach(KeyValuePair<string, FBFriendRewardData> PAIR in facebookFriendRewardsDictionary)
			{
				PAIR.Value.OnRewardUpdated -= HandleFacebookFriendRewardUpdated;
			}
		}
    }
    
    /// <summary>
    /// Runs when in-app purchases change. It recomputes the reward multiplier and refreshes the
    /// purchase-related UI.
    /// </summary>
    private void HandleMainManagerOnInAppsChanged()
    {
        // Owning the permanent purchase gives a factor of 3, and otherwise the factor is 1. The
        // value is recomputed each time, so it drops back if the purchase is no longer reported.
        permanentInAppRewardMultiplier = MainManager.Instance.PermanentInAppPurchased ? 3 : 1;
        
        UpdateTotalRewardMultiplier(true);
        
        // The exclamation mark is shown whenever at least one special offer exists.
        gui.GameplayBar.SetInAppsExclamation(MainManager.Instance.Gow.SpecialOffersDictionary.Count > 0);
        
        // The in-app section is refreshed only if it is in the GUI queue.
        if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.InAppPurchases))
        {
            gui.InAppPurchasesSection.SetInAppsData(); 
        }
    }
}
