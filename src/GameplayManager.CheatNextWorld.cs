/*
 * Replays the rest of the current world in one call, without any fight being played. The outer
 * loop runs once per remaining mega-boss life: its inner loop simulates each boss kill up to the
 * next rush point, and the step after it resolves a ghost while more than one life is left. Each
 * kill applies rewards, unlocks and next-boss health directly to the fields. It also adds to two
 * running totals, kills and the monsters those fights would have needed. After the loops, those
 * totals drive catch-up for minutes played, horse treasures, potion research, dragon unlocks and
 * achievements, with each kill counted as one minute. Everything is saved before the final
 * ResetGame call.
 */
using System;
using System.Collections.Generic;
using ScottGarland;
using UnityEngine;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {
	/// <summary>
	/// Takes no input; it works on GameplayManager fields, MainManager.Instance.DynamicBalanceData
	/// tables and the boss, megaBoss and powerupManager objects.
	/// </summary>
	private void HandleGUIAdvancedSectionCheatNextWorldButtonOnClick() {
		// Actual kill all boss lives in this world
		int bossLivesToKillSingleGhost = Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel);
		// Each boss kill adds 1 and each ghost adds 2; the total later stands for minutes of play.
		int bossesKilledAmount = 0;
		// Sum of monsters the simulated fights would have required; it feeds potion research,
		// dragon unlocks and the kill achievements.
		int monstersToKillNecessaryForCurrentGhostFights = 0;
		// i only counts passes; megaBoss.Lives itself drops in the ghost step after the inner
		// loop.
		for (int i = megaBoss.Lives; i > 0; i--) {
			// j and bossLevel both rise by one per pass, so this runs until bossLevel passes the
			// next rush point. Example: interval 10 and 3 initial lives give a bound of
			// 10*(3-3+1)=10 with 3 lives left, and 20 with 2 left.
			for (int j = bossLevel; j <= MainManager.Instance.DynamicBalanceData.MegaBossRushInterval * (bossLivesToKillSingleGhost - megaBoss.Lives + 1); j++) {
				if (boss.EnemyTag != null) {
					enemiesEncounteredDictionary[boss.EnemyTag] = true;
				}

				// Boss coins are the current monster coin value times the boss coefficient and the
				// reward multiplier, with a floor of 1.
				BigInteger coinsReward = Utils.MultiplyBigIntegerByFloat(miniCoinsReward, MainManager.Instance.DynamicBalanceData.BossCurrencyCoefficient) * totalRewardMultiplier;
				if (coinsReward == 0) {
					coinsReward = 1;
				}
				// In the first mega-boss level, the boss numbered CoinsBonusBossNumber pays at
				// least CoinsBonusBossAmount.
				if (actualMegabossLevel == 1 && bossLevel == MainManager.Instance.DynamicBalanceData.CoinsBonusBossNumber && coinsReward < MainManager.Instance.DynamicBalanceData.CoinsBonusBossAmount) {
					coinsReward = MainManager.Instance.DynamicBalanceData.CoinsBonusBossAmount;
				}


				Constants.Gameplay.IngredientTypes? ingredientReward = null;
				if (potionsAreAvailable) {
					// calculate what ingredient will be dropped:
					// before USING the current index we save next index in persistent data
					Constants.Gameplay.IngredientGroups currentIndexByIngredientType = MainManager.Instance.DynamicBalanceData.BossIngredientGiveList[bossIngredientGiveIndex];
					// We update the index for next reborn
					bossIngredientGiveIndex++;
					// The index wraps to 0 past the end of BossIngredientGiveList, and also when
					// negative, so the next read stays in range.
					if (bossIngredientGiveIndex >= MainManager.Instance.DynamicBalanceData.BossIngredientGiveList.Count || bossIngredientGiveIndex < 0) {
						bossIngredientGiveIndex = 0;
					}
					ingredientReward = GetMostRareIngredientFromGroup(currentIndexByIngredientType);
				}


				Constants.Gameplay.UnlockableTypes? unlockable = null;
				// Unlocks are keyed by boss level within each mega-boss level; a level with no
				// entry yields no unlockable.
				if (MainManager.Instance.DynamicBalanceData.GetBossUnlocksDictionary(actualMegabossLevel).ContainsKey(bossLevel)) {
					unlockable = MainManager.Instance.DynamicBalanceData.GetBossUnlocksDictionary(actualMegabossLevel)[bossLevel];
					Constants.Gameplay.PowerupTypes? powerup = Constants.Gameplay.ConvertUnlockableToPowerup(unlockable.Value);
					// If unlockable was already unlocked, ignore popup
					if ((unlockable == Constants.Gameplay.UnlockableTypes.EquipmentSection && equipmentIsAvailable) ||
					(unlockable == Constants.Gameplay.UnlockableTypes.PotionsSection && potionsAreAvailable) ||
					(unlockable == Constants.Gameplay.UnlockableTypes.Horse && horseUnlocked) ||
					(powerup != null && powerupManager.GetIfPowerupIsUnlocked(powerup.Value))) {
						// Clearing it here makes both switches below skip anything already owned.
						unlockable = null;
					}
				}


				if (unlockable != null) {
					// We simulate the powerup unlocking to set things accordingly
					BigInteger currentMonsterHealth = MainManager.Instance.DynamicBalanceData.MonstersHealthList[Mathf.Clamp(monstersLevel, 0, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count - 1)] * MainManager.Instance.DynamicBalanceData.BossHealthMultiplier;
					int balanceSavedLevel = 0;
					// Damage-based powerups start at the first upgrade whose damage exceeds that
					// health, shifted by the type's start offset and clamped to the list. If no
					// entry exceeds it, balanceSavedLevel stays 0.
					switch (unlockable.Value) {
						case Constants.Gameplay.UnlockableTypes.Spear:
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Spear, potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.SpearIsEquippedFor5Minutes));
							break;
						case Constants.Gameplay.UnlockableTypes.Lightning:
							// Example: if the first damage above the boss health is at k=4 and the
							// offset is 2, the saved level is 6. The stored upgrade level is then
							// 7 and the offset 6.
							for (int k = 0; k < MainManager.Instance.DynamicBalanceData.LightningDamageList.Count; k++) {
								if (MainManager.Instance.DynamicBalanceData.LightningDamageList[k] > currentMonsterHealth) {
									balanceSavedLevel = Mathf.Clamp(k + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Lightning], 0, MainManager.Instance.DynamicBalanceData.LightningDamageList.Count - 1);
									break;
								}
							}
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Lightning, potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.SingleLightningStrikesFor3Minutes));
							// Dictionary.Add throws if the key already exists, so this step
							// expects Lightning to have no entry yet.
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Lightning, 1 + balanceSavedLevel);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Lightning, balanceSavedLevel);
							break;
						case Constants.Gameplay.UnlockableTypes.Cannon:
							for (int k = 0; k < MainManager.Instance.DynamicBalanceData.CannonDamageList.Count; k++) {
								if (MainManager.Instance.DynamicBalanceData.CannonDamageList[k] > currentMonsterHealth) {
									balanceSavedLevel = Mathf.Clamp(k + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Cannon], 0, MainManager.Instance.DynamicBalanceData.CannonDamageList.Count - 1);
									break;
								}
							}
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Cannon, false);
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Cannon, 1 + balanceSavedLevel);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Cannon, balanceSavedLevel);
							break;
						// Both section unlocks and Horse only set flags, and that happens in the
						// second switch below.
						case Constants.Gameplay.UnlockableTypes.EquipmentSection:
							break;
						case Constants.Gameplay.UnlockableTypes.Snowball:
							for (int k = 0; k < MainManager.Instance.DynamicBalanceData.SnowballDamageList.Count; k++) {
								if (MainManager.Instance.DynamicBalanceData.SnowballDamageList[k] > currentMonsterHealth) {
									balanceSavedLevel = Mathf.Clamp(k + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Snowball], 0, MainManager.Instance.DynamicBalanceData.SnowballDamageList.Count - 1);
									break;
								}
							}
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Snowball, false);
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Snowball, 1 + balanceSavedLevel);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Snowball, balanceSavedLevel);
							break;
						case Constants.Gameplay.UnlockableTypes.PotionsSection:
							break;
						case Constants.Gameplay.UnlockableTypes.RapidSlash:
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.RapidSlash, potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.EndlessAttackFor1Minute));
							break;
						case Constants.Gameplay.UnlockableTypes.Poison:
							for (int k = 0; k < MainManager.Instance.DynamicBalanceData.PoisonDamageList.Count; k++) {
								if (MainManager.Instance.DynamicBalanceData.PoisonDamageList[k] > currentMonsterHealth) {
									balanceSavedLevel = Mathf.Clamp(k + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Poison], 0, MainManager.Instance.DynamicBalanceData.PoisonDamageList.Count - 1);
									break;
								}
							}
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Poison, false);
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Poison, 1 + balanceSavedLevel);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Poison, balanceSavedLevel);
							break;
						case Constants.Gameplay.UnlockableTypes.Bow:
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Bow, false);
							break;
						case Constants.Gameplay.UnlockableTypes.Fire:
							for (int k = 0; k < MainManager.Instance.DynamicBalanceData.FireDamageList.Count; k++) {
								if (MainManager.Instance.DynamicBalanceData.FireDamageList[k] > currentMonsterHealth) {
									balanceSavedLevel = Mathf.Clamp(k + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Fire], 0, MainManager.Instance.DynamicBalanceData.FireDamageList.Count - 1);
									break;
								}
							}
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Fire, false);
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Fire, 1 + balanceSavedLevel);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Fire, balanceSavedLevel);
							break;
						case Constants.Gameplay.UnlockableTypes.Freeze:
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Freeze, false);
							break;
						case Constants.Gameplay.UnlockableTypes.Horse:
							break;
					}
				}
				if (unlockable != null) {
					switch (unlockable.Value) {
						case Constants.Gameplay.UnlockableTypes.EquipmentSection:
							equipmentIsAvailable = true;
							newEquipmentArrivedAndUnchecked = true;
							openedEquipmentSectionAfterUnlock = false;
							// Rings open together with equipment once any kingdom's hero has
							// reached the ring level.
							if (maxHeroLevelInAllKingdoms >= MainManager.Instance.DynamicBalanceData.EquipmentRingsLevelToOpen && equipmentRingsAvailable == false) {
								equipmentRingsAvailable = true;
								if (GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.EquipmentRings) == false) {
									// Setting the tutorial index to the group's tutorial count
									// marks the group as finished, so it will not show.
									tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.EquipmentRings] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.EquipmentRings].Count;
								}
							}
							break;
						case Constants.Gameplay.UnlockableTypes.PotionsSection:
							potionsAreAvailable = true;
							newPotionsArrivedAndUnchecked = true;
							openedPotionSectionAfterUnlock = false;
							break;
						case Constants.Gameplay.UnlockableTypes.Horse:
							lastTreasureIncomeDate = DateTime.UtcNow;
							horseUnlocked = true;
							break;
					}
				}

				if (showUpgrades == false) {
					showUpgrades = true;
				}
				if (showDragons == false) {
					showDragons = true;
				}
				// The boss tutorials are marked finished, since the cheat passes the fights they
				// explain.
				if (GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.BossStartRushHit) == false)
					tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.BossStartRushHit] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.BossStartRushHit].Count;
				if (GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.BossGone) == false)
					tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.BossGone] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.BossGone].Count;

				IncrementAchievement(Constants.Gameplay.AchievementTypes.KillXBosses, 1);

				// The coin ghost is rescheduled at boss 5 of the first mega-boss level, or
				// whenever its date has passed. The delay is a random number of seconds between
				// the two balance bounds.
				if ((actualMegabossLevel == 1 && bossLevel == 5) || coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0) {
					coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval));
				}
				coins += coinsReward;
				IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, coinsReward);
				if (ingredientReward != null) {
					ingredientAmountsDictionary[ingredientReward.Value]++;
					IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXIngredients, 1);
				}

				// The level is clamped to 1..list count; the health lookups below use
				// monstersLevel - 1, which keeps them in range.
				monstersLevel = Mathf.Clamp(monstersLevel + 1, 1, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count);
				miniCoinsReward = MainManager.Instance.DynamicBalanceData.CurrencyList[monstersLevel];
				// A zero or negative currency entry is raised to 1, so later coin rewards built
				// from it never start at 0.
				if (miniCoinsReward <= 0) {
					miniCoinsReward = 1;
				}

				bossLevel++;
				hardenOverTimeBossCounter++;
				bossesKilledSinceLastReborn++;

				// Next boss health grows with its place inside the rush and with the harden
				// counter. Example: interval 10 and bossLevel 13 give a rush factor of 1 + 2 *
				// BossHealthIncrementMultiplier.
				BigInteger newBossHealth = Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * MainManager.Instance.DynamicBalanceData.BossHealthMultiplier, bossesHealthKingdomMultiplier * (1f + ((bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) * MainManager.Instance.DynamicBalanceData.BossHealthIncrementMultiplier) * (1f + (hardenOverTimeBossCounter * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime)));
				boss.InitBoss(GetBossTypeByLevel(bossLevel), newBossHealth, false);
				boss.Hide();
				
				// The level is saved before counting this kill, so the branch below can tell
				// whether the environment just changed.
				int environmentLevelBeforeConsideringBossKilled = environmentLevel;
				bossesKilledInCurrentEnvironment++;
				if (bossesKilledInCurrentEnvironment >= MainManager.Instance.DynamicBalanceData.KillBossesForEnvironmentChange) {
					bossesKilledInCurrentEnvironment = 0;
					environmentLevel++;
					chapterLevel++;
					currentChapterName = new ChapterComplexNameData();
				}
				// Example: with interval 10, bossLevel has just become 11, so the mega-boss or
				// ghost fight is set up.
				if (megaBoss.Lives > 0 && ((bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) == 0) { // but also we are inside world because megaBoss.Lives > 0
					BigInteger megaBossHealth = null;
					// The very first ghost of the first mega-boss level uses a fixed health. Other
					// fights use the ghost multiplier while more than one life remains, and the
					// mega-boss multiplier on the last life.
					if (actualMegabossLevel == 1 && megaBoss.Lives == Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel)) {
						megaBossHealth = MainManager.Instance.DynamicBalanceData.FirstGhostHealthOverwrite;
					} else {
						megaBossHealth = MainManager.Instance.DynamicBalanceData.MonstersHealthList[(monstersLevel - 1)] * (megaBoss.Lives > 1 ? MainManager.Instance.DynamicBalanceData.MegaBossGhostHealthMultiplier : MainManager.Instance.DynamicBalanceData.MegaBossHealthMultiplier);
						megaBossHealth = Utils.MultiplyBigIntegerByFloat(megaBossHealth, megaBossesHealthKingdomMultiplier * (1f + (hardenOverTimeBossCounter * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime)));
					}
					megaBoss.InitMegaBoss(megaBossLevel, megaBoss.Lives, megaBossHealth, false);
					// The second argument differs by case: 2 before a mega-boss, 1 after an
					// environment change, 0 otherwise.
					LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeMegaBossAppear, 2, true);
				} else if (environmentLevel != environmentLevelBeforeConsideringBossKilled) {
					LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 1, true);
				} else {
					LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 0, true);
				}
				// The time roulette opens once play is past the first rush of the first mega-boss
				// level, or in any later one.
				if (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) {
					if (timeRouletteUnlocked == false) {
						timeRouletteUnlocked = true;
					}
				}

				bossesKilledAmount++;
				// The monsters for this kill come from the list entry for the kills since the last
				// reborn, clamped to the last entry once the list runs out.
				monstersToKillNecessaryForCurrentGhostFights += MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[Mathf.Clamp(bossesKilledSinceLastReborn - 1, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)];
			}
			// A ghost is beaten only while more than one life remains. The last life is left
			// unbeaten when the loop ends.
			if (megaBoss.Lives > 1) {
				// we did not kill last ghost (of current level), meaning more ghosts left, the world continues
				newMegaBossOrGhostBeaten = megaBoss.Lives;

				// Inside this branch, Lives is above 1, so the ghost coefficient is the one
				// applied.
				BigInteger megaCurrencyReward = Utils.MultiplyBigIntegerByFloat(miniCoinsReward, megaBoss.Lives > 1 ? MainManager.Instance.DynamicBalanceData.MegaBossGhostCurrencyCoefficient : MainManager.Instance.DynamicBalanceData.MegaBossCurrencyCoefficient) * totalRewardMultiplier;
				if (megaCurrencyReward == 0) {
					megaCurrencyReward = 1;
				}
				// Skulls are the base ghost amount, plus a step for each world beyond the first,
				// plus the artefact bonus.
				BigInteger skullsReward = MainManager.Instance.DynamicBalanceData.SkullsForIllusion + ((worldLevel - 1) * MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement) + Constants.Gameplay.GetMegabossSkullsBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]);
				megaBoss.Hide();
				// The mega-boss is rebuilt with one life fewer and its initial health. The next
				// outer pass then raises the inner bound by one interval.
				megaBoss.InitMegaBoss(megaBossLevel, megaBoss.Lives - 1, megaBoss.InitialHealth, false);
				coins += megaCurrencyReward;
				IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, megaCurrencyReward);
				skulls += skullsReward;
				LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 1, true);
				if (coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0) {
					coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval));
				}
				UpdateAtLeastOneArtefactIsAvailable();
				recheckedArtefactsAfterSkullsChanged = false;
				UpdateArtefactsExclamation();

				// A ghost fight counts as two kills toward minutes and horse time.
				bossesKilledAmount += 2;
				monstersToKillNecessaryForCurrentGhostFights += MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[Mathf.Clamp(bossesKilledSinceLastReborn - 1, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)];
			}
		}
		// One minute is credited per kill.
		minutesPlayed += bossesKilledAmount;
		SetStatAndUpdateUI(Constants.Gameplay.StatTypes.MinutesPlayed);
		// Treasure horse income
		if (horseUnlocked) {
			// Time for the horse is simulated as 60 seconds per kill.
			double secondsSinceLastTreasureIncome = bossesKilledAmount * 60.0f;
			// Example: 5 kills give 300 s. With an interval of 120 and the mirror artefact, the
			// rate is one per 60 s, so 5 treasures, capped by the free space maxTreasures -
			// treasures.
			int treasuresAmount = (int)Utils.Clamp(Math.Floor(secondsSinceLastTreasureIncome / (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0 ? 2f : 1f))), 0, maxTreasures - treasures);
			if (horseSpeedUpIsActive) {
				// The speed-up start is worked back from its expiry date and the duration picked
				// by horseSpeedUpIndex - 1. This requires the index to be at least 1.
				DateTime horseSpeedUpStartDate = horseSpeedUpExpireDate.Subtract(TimeSpan.FromMinutes(MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1]));
				double secondsWithHorseBeingSpeededUp = Utils.Clamp((lastTreasureIncomeDate.Subtract(horseSpeedUpStartDate).TotalSeconds), 0, MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1] * 60);
				// Only the part of the speed-up still left after lastTreasureIncomeDate counts,
				// and no more than the simulated time. It adds treasures at the normal rate, so
				// that stretch yields double.
				double remainingSecondsWithHorseBeingSpeededUp = Utils.Clamp((MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1] * 60) - secondsWithHorseBeingSpeededUp, 0, secondsSinceLastTreasureIncome);
				int treasuresAmountInRemainingSpeedUp = (int)Utils.Clamp(Math.Floor(remainingSecondsWithHorseBeingSpeededUp / (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0 ? 2f : 1f))), 0, maxTreasures - treasures);
				treasuresAmount = Mathf.Clamp(treasuresAmount + treasuresAmountInRemainingSpeedUp, 0, maxTreasures - treasures);
			}
			if (treasuresAmount > 0) {
				treasures += treasuresAmount;
				// The income clock restarts only when treasures were actually added.
				lastTreasureIncomeDate = DateTime.UtcNow;
				treasureHorse.Reset();
				IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXTreasures, treasuresAmount);
			}
			// The speed-up ends once its real-time expiry has passed.
			if (horseSpeedUpIsActive && DateTime.UtcNow > horseSpeedUpExpireDate) {
				horseSpeedUpIsActive = false;
				treasureHorse.SetAdSpeedUpMode(horseSpeedUpIsActive);
			}
		}
		// Potions
		if (potionsAreAvailable) {
			int monstersKilledAmount = monstersToKillNecessaryForCurrentGhostFights;
			// Each unit moves the research date one minute earlier, the same one kill per minute
			// as above.
			int secondsToSimulatePotionResearchCompletion = bossesKilledAmount;
			// Each pass unlocks at most one potion; the loop ends when all potions are unlocked or
			// the monsters or minutes run out.
			while (potionsUnlocked < MainManager.Instance.PotionsDataDictionary.Count) {
				// Monsters pay down the counter until research starts. If the counter is already
				// 0, research starts without using a monster.
				while (monstersKilledAmount > 0 && potionResearchStarted == false) {
					if (potionsResearchAvailableCounter > 0) {
						potionsResearchAvailableCounter--;
						monstersKilledAmount--;
					}
					if (potionsResearchAvailableCounter <= 0) {
						potionResearchStarted = true;
						// The first three research steps after the starting potions have their own
						// durations; later ones share PotionResearchInterval.
						if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked) {
							potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.FirstPotionResearchInterval);
						} else if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 1) {
							potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.SecondPotionResearchInterval);
						} else if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 2) {
							potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.ThirdPotionResearchInterval);
						} else {
							potionResearchCompleteDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.PotionResearchInterval);
						}
					}
				}
				// Not enough monsters to start the next research, so the rest of the simulation
				// stops.
				if (potionResearchStarted == false) {
					break;
				}
				// The minutes are spent pulling the completion date toward now, and the potion
				// unlocks once it is reached.
				while (secondsToSimulatePotionResearchCompletion > 0 && potionResearchStarted) {
					potionResearchCompleteDate = potionResearchCompleteDate.Subtract(TimeSpan.FromMinutes(1));
					secondsToSimulatePotionResearchCompletion--;
					if (potionResearchCompleteDate.Subtract(DateTime.UtcNow).TotalSeconds <= 0) {
						potionsUnlocked += 1;
						potionResearchStarted = false;
						// Example: with a first amount of 50 and a step of 20, the third extra
						// potion needs 50 + 3*20 = 110 monsters before its research starts.
						potionsResearchAvailableCounter = MainManager.Instance.DynamicBalanceData.FirstPotionResearchAvailableAfterMonstersKill + (potionsUnlocked - MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked) * MainManager.Instance.DynamicBalanceData.NextPotionResearchAvailableIntervalAfterMonstersKill;
						potionResearchCompleteDate = DateTime.UtcNow;
						if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 1) { // We unlocked the first non-default potion
																												  // We fix all ingredients needed by the first non-default potion to have at least 1 of each.
							List<Constants.Gameplay.IngredientTypes> neededIngredientsList = MainManager.Instance.PotionsDataList[potionsUnlocked - 1].NeededIngredientsList;
							foreach (Constants.Gameplay.IngredientTypes neededIngredient in neededIngredientsList) {
								if (ingredientAmountsDictionary[neededIngredient] <= 0) {
									ingredientAmountsDictionary[neededIngredient] = 1;
								}
							}
						}

						// The roulette and its tutorial open with the first unlocked potion that
						// needs a Black-group ingredient.
						if (enablePotionsRoulette == false) {
							List<Constants.Gameplay.IngredientTypes> neededIngredientsList = MainManager.Instance.PotionsDataList[potionsUnlocked - 1].NeededIngredientsList;
							foreach (Constants.Gameplay.IngredientTypes neededIngredient in neededIngredientsList) {
								if (Constants.Gameplay.GetGroupForIngredient(neededIngredient) == Constants.Gameplay.IngredientGroups.Black) {
									enablePotionsRoulette = true;
									ShowTutorialGroup(Constants.Gameplay.TutorialGroups.PotionsRoulette);
									break;
								}
							}
						}
					}
				}
				// Minutes ran out mid-research, so the remaining completion date stays as is.
				if (potionResearchStarted) {
					break;
				}
			}
		}
		if (showDragons) {
			int monstersKilledAmount = monstersToKillNecessaryForCurrentGhostFights;
			// Monsters count down toward the next dragon unlock. Reaching zero calls the upgrade
			// handler, and the loop goes on with whatever type and counter it leaves behind.
			while (nextDragonUpgradeTypeToUnlock != null) {
				while (monstersKilledAmount > 0 && monstersLeftForNextDragonUnlock.IsZero == false) {
					monstersLeftForNextDragonUnlock--;
					dragonUpgradePredictorsDictionary[nextDragonUpgradeTypeToUnlock.Value].SetMonstersLeftToUnlock(monstersLeftForNextDragonUnlock, false);
					monstersKilledAmount--;
				}
				if (monstersLeftForNextDragonUnlock.IsZero) {
					HandleGUIUpgradesBarOnUpgradeButtonClicked(nextDragonUpgradeTypeToUnlock.Value);
				} else {
					break;
				}
			}
		}
		// The needed monsters are split 90/10 between normal and strong kills, each rounded.
		// Example: 25 monsters give 23 and 3.
		IncrementAchievement(Constants.Gameplay.AchievementTypes.KillXMonsters, Mathf.RoundToInt(monstersToKillNecessaryForCurrentGhostFights * 0.9f));
		IncrementAchievement(Constants.Gameplay.AchievementTypes.KillXStrongMonsters, Mathf.RoundToInt(monstersToKillNecessaryForCurrentGhostFights * 0.1f));
		// Each kill adds 8 times a random factor from 0.45 to 0.55. Example: 10 kills add between
		// 36 and 44.
		IncrementAchievement(Constants.Gameplay.AchievementTypes.WalkXKMs, Mathf.RoundToInt(8 * bossesKilledAmount * UnityEngine.Random.Range(0.45f, 0.55f)));  // average of 8 KMs per boss killed

		// Progress is saved before the reset, so the reset starts from the simulated state.
		MainManager.Instance.Save(true);
		MainManager.Instance.ResetGame(false, false);
	}
}
