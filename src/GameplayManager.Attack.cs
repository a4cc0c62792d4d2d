/*
 * Drives the gameplay clock and the tap-attack path of the game manager. EverySecondCoroutine
 * loops forever, waking once per second to tick counters (auto-attack, potions, aura, periodic
 * arrows, rage mode) and to expire date-based boosts, research and offers. Its combat block is
 * skipped while the GUI locks gameplay, so tick-counted timers pause then, while wall-clock timers
 * keep running. A screen tap enters through HandleGUIOnAttackColliderDown, then PlayerAttack, and
 * hits are applied in HandlePlayerOnAttack. GetActualPlayerDamage turns upgrade levels and
 * equipment effects into a damage value for each damage type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using Facebook.Unity;
using ScottGarland;
using UnityEngine;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	/// <summary>
	/// Started once as a coroutine and never returns by itself; each pass ends with a one-second
	/// wait, so every counter below is in whole seconds of scaled time.
	/// </summary>
	private IEnumerator EverySecondCoroutine()
	{
		// Reused across ticks and cleared after each use, so expired potions can be collected
		// during the loop over activePotionsList and removed afterwards; removing from that list
		// inside its own foreach would throw.
		List<Constants.Gameplay.PotionTypes> potionTypesToRemove = new List<Constants.Gameplay.PotionTypes>();
		for (; ; )
		{
			if (!gui.GUILocksGameplay)
			{
				// The auto-attack countdown only runs while the hero is running.
				// HandlePlayerOnAttack sets it back to 3 after each knight attack, so an idle
				// knight attacks by itself roughly every three seconds.
				if (player.State == PlayerController.States.Run)
				{
					heroAutoAttackInterval--;
					if (heroAutoAttackInterval <= 0)
					{
						PlayerAttack(false, true);
					}
				}

				if (!coinGhost.RushingNow)
				{
					// The coin ghost is eligible past the first megaboss level, or once the boss
					// level reaches the balance threshold.
					if (actualMegabossLevel > 1 || bossLevel >= MainManager.Instance.DynamicBalanceData.CoinGhostMinBossLevelToAppear)
					{
						// It also needs its scheduled date to have passed, no golden rain
						// summoned, and no coin-per-hit potion running, since those give coins in
						// their own way.
						if (coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0 && !goldenRainIsSummoned && !potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.CoinForEveryHitFor3Minutes))
						{
							if (activeObjective.Type == ObjectiveData.Types.KillBoss || activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear)
							{
								// The next appearance is a random interval shortened by the golden
								// dragon artefact; for example an interval of 100 s with a 0.2
								// bonus gives 80 s.
								coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f - Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency])));

								coinGhost.StartRush();
							}
						}
					}
				}

				if (potionTimeoutsDictionary.Count > 0)
				{
					// Potion timeouts count ticks rather than dates, so they freeze whenever the
					// GUI locks gameplay.
					foreach (Constants.Gameplay.PotionTypes key in activePotionsList)
					{
						potionTimeoutsDictionary[key]--;
						if (potionTimeoutsDictionary[key] <= 0)
						{
							potionTypesToRemove.Add(key);
						}
					}

					if (potionTypesToRemove.Count > 0)
					{
						foreach (Constants.Gameplay.PotionTypes potionType in potionTypesToRemove)
						{
							// Each case turns off the effect its potion switched on; cases with no
							// body need no cleanup here.
							switch (potionType)
							{
								case Constants.Gameplay.PotionTypes.HorseRunsFasterFor3Minutes:
									treasureHorse.ApplySpeedPotion(false);
									break;
								case Constants.Gameplay.PotionTypes.EnemiesSpawnDamagedFor5Minutes:
									break;
								case Constants.Gameplay.PotionTypes.SpearDeals4xDamageFor3Minutes:
									player.SuperSpearPotionApplied = false;
									if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
									{
										UpdateGUIUpgradesBar();
									}
									break;
								case Constants.Gameplay.PotionTypes.CooldownsAre2XFasterFor3Minutes:
									// Turns off the temporary cooldown booster this potion
									// enabled.
									powerupManager.AllPowerupsOneThirdCooldownsTempBooster = false;
									break;
								case Constants.Gameplay.PotionTypes.SpearIsEquippedFor5Minutes:
									// The spear powerup stays blocked while the potion forces
									// spear mode, so both are released together.
									powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Spear, false);
									SetSpearMode(false);
									break;
								case Constants.Gameplay.PotionTypes.CooldownsReloadImmediately:
									break;
								case Constants.Gameplay.PotionTypes.SingleLightningStrikesFor3Minutes:
									powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Lightning, false);
									singleLightningStrikesAreActive = false;
									break;
								case Constants.Gameplay.PotionTypes.AllDamage10XFor1Minute:
									player.Damage10XPotionApplied = false;
									if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
									{
										UpdateGUIUpgradesBar();
										UpdateGUIDragonsBar();
									}
									break;
								case Constants.Gameplay.PotionTypes.CoinForEveryHitFor3Minutes:
									currencyRewardForEveryHitIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.Reward2XForEnemiesFor3Minutes:
									// Divides the enemy reward multiplier by this potion's factor
									// of 2 and recomputes the total multiplier.
									potionEnemyRewardMultiplier /= 2;
									UpdateTotalRewardMultiplier(true);
									break;
								case Constants.Gameplay.PotionTypes.CriticalChance50For30Sec:
									player.Critical50PotionApplied = false;
									break;
								case Constants.Gameplay.PotionTypes.Reward10XForEnemiesFor1Minute:
									// Same as the 2x case with a factor of 10.
									potionEnemyRewardMultiplier /= 10;
									UpdateTotalRewardMultiplier(true);
									break;
								case Constants.Gameplay.PotionTypes.FirePotion:
									firePotionIsActive = false;
									powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Fire, false);
									break;
								case Constants.Gameplay.PotionTypes.RandomPoisonDropsAfterTapsFor3Minutes:
									randomPoisonDropsAfterTapsIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.SuperTapDamageAfterTapsFor1Minute:
									superTapDamageAfterTapsIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.EndlessAttackFor1Minute:
									endlessAttackFromPotionIsActive = false;
									// Rapid slash is unblocked only if rage mode with a levelled
									// adrenaline artefact is not also holding it blocked.
									powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.RapidSlash, endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0));
									break;
								case Constants.Gameplay.PotionTypes.BounceBackBossFor1Minute:
									bounceBackFromPotionIsActive = false;
									break;
								case Constants.Gameplay.PotionTypes.DragonHelperUpgrade:
									foreach (KeyValuePair<Constants.Gameplay.DragonHelperTypes, DragonHelperController> dragonHelperPair in dragonHelpersDictionary)
									{
										dragonHelperPair.Value.SetFuryMode(false);
									}
									break;
								case Constants.Gameplay.PotionTypes.SkullForBoss1:
								case Constants.Gameplay.PotionTypes.SkullForBoss2:
								case Constants.Gameplay.PotionTypes.SkullForBoss3:
									break;
							}
							// Both collections are cleared for the potion, keeping the timeout
							// dictionary and the active list in step.
							potionTimeoutsDictionary.Remove(potionType);
							activePotionsList.Remove(potionType);
						}
						potionTypesToRemove.Clear();
					}
					gui.TopBar.UpdateActivePotionScroll(activePotionsList, potionTimeoutsDictionary);
					// The potion scroll is hidden only when nothing is active and no new potion is
					// being made.
					if (activePotionsList.Count <= 0 && !newPotionIsBeingCreated)
					{
						gui.TopBar.SetActivePotionScrollActive(false, activePotionsList, potionTimeoutsDictionary, false);
					}
				}

				if (auraExplosionInterval > 0)
				{
					auraExplosionInterval--;
				}
				if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
				{
					// The UI receives the cooldown progress as 1 minus the ratio of remaining
					// interval to full interval.
					gui.UpgradesBar.SetAuraCooldownValue(1 - auraExplosionInterval / MainManager.Instance.DynamicBalanceData.AuraExplosionInterval);
				}

				if (singleLightningStrikesAreActive)
				{
					// While the single-lightning potion is active, one lightning strike is
					// launched each second whenever there are targets.
					List<IHittable> lightningTargets = GetLightningTargets(false);
					if (lightningTargets.Count > 0)
					{
						StartCoroutine(LightningCoroutine(false, lightningTargets));
					}
				}

				// With the freeze artefact, a frozen, rushing, living boss or megaboss takes hero
				// damage times the balance multiplier on each tick, the boss check matching the
				// active objective.
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.FreezeDealsDamage] > 0)
				{
					if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive && boss.Frozen)
					{
						BigInteger bossFreezeDamage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage);
						bossFreezeDamage *= MainManager.Instance.DynamicBalanceData.ArtefactFreezeDealsDamageMultiplier;
						HitEnemy(boss.gameObject, bossFreezeDamage, Constants.Gameplay.DamageTypes.Freeze, false);
					}
					else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive && megaBoss.Frozen)
					{
						BigInteger megaBossFreezeDamage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage);
						megaBossFreezeDamage *= MainManager.Instance.DynamicBalanceData.ArtefactFreezeDealsDamageMultiplier;
						HitEnemy(megaBoss.gameObject, megaBossFreezeDamage, Constants.Gameplay.DamageTypes.Freeze, false);
					}
				}

				// Arrows are added one tick in four: starting from 3 the interval counts 2, 1, 0,
				// then the next tick adds arrows equal to the artefact level (level 2 adds 2) and
				// resets to 3.
				if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PeriodicArrow] > 0)
				{
					if (periodicArrowsInterval > 0)
					{
						periodicArrowsInterval--;
					}
					else
					{
						periodicArrowsInterval = 3;
						periodicArrowsToShoot += artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PeriodicArrow];
					}
				}

				monsterSpeakInterval--;
				if (monsterSpeakInterval <= 0)
				{
					// Unity's integer Random.Range excludes its upper bound, so the +1 makes the
					// maximum reachable; min 5 and max 10 give 5 to 10 seconds.
					monsterSpeakInterval = UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMin, MainManager.Instance.DynamicBalanceData.MonsterSpeakIntervalMax + 1);
					List<MonsterController> visibleMonsters = new List<MonsterController>();
					// Walks the linked list of active monsters rightwards from the one nearest the
					// player, stopping at the first that is past two thirds of the camera rect's
					// right edge.
					for (MonsterController monsterController = activeMonsterNearestToPlayer; monsterController != null && monsterController.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax * 0.66f; monsterController = monsterController.ActiveMonsterToTheRight)
					{
						visibleMonsters.Add(monsterController);
					}
					if (visibleMonsters.Count > 0)
					{
						// The last speech index is passed in and written back, so the localization
						// lookup can tell which line was used last.
						visibleMonsters[UnityEngine.Random.Range(0, visibleMonsters.Count)].Speak(MainManager.Instance.GlobalLocalization.GetMonsterSpeechComplexEntry(actualMegabossLevel, monsterSpeakLastSpeechIndex, out monsterSpeakLastSpeechIndex));
					}

				}

				// Above 20 cannon projectiles the oldest is removed and the next one's damage
				// multiplier goes up by one, so capping the count keeps some of the lost damage.
				if (cannonProjectilesOnlyList.Count > 20)
				{
					ProjectileController oldestProjectile = cannonProjectilesOnlyList[0];
					ProjectileController nextProjectile = cannonProjectilesOnlyList[1];
					HandleProjectileOnDestroy(oldestProjectile);
					nextProjectile.DamageMultiplier++;
				}

				if (rageModeIsActive)
				{
					// Rage mode time is counted in ticks, like potions.
					rageModeTimeLeft--;	
					if (rageModeTimeLeft <= 0)
					{
						// On expiry rage mode is cleared, the treasure exchange flag is reset so
						// it can be used again, and the rage state is reapplied.
						rageModeTimeLeft = 0;
						rageModeIsActive = false;
						rageModeTreasuresAlreadyExchanged = false;
						UpdateRageMode();
						if (shortMegaRewardBoostState == 0)
						{
							//open short mega boosting if not bought
							shortMegaRewardBoostState = 1;
							gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
						}
					}

					// The top bar is refreshed every tick while rage mode was active at the start
					// of this tick, including the tick where it ends.
					gui.TopBar.SetRageMode(rageModeTreasuresAlreadyExchanged, videoAdsAvailable, rageModeIsActive, rageModeTimeLeft);
				}
			}
			
			// From here on the code runs even while the GUI locks gameplay; these timers are based
			// on dates or drive the UI.
			if (equipmentIsAvailable)
			{
                if (EquipmentGenerationTimeLeft.TotalSeconds > 0) 
				{
					if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Equipment))
					{
						gui.EquipmentSection.SetShopUpdateTimerText(EquipmentGenerationTimeLeft);
					}
				}
				else
				{
					// The arrival is handled only once, until newEquipmentArrivedAndUnchecked is
					// cleared elsewhere.
					if (!newEquipmentArrivedAndUnchecked)
					{
						if (gui.GetIfSectionIsShownNow(Constants.UI.SectionTypes.Equipment))
						{
							// An open equipment section is closed when new stock arrives, unless a
							// sword or ring equipment tutorial is running.
							if (activeTutorial == null || (activeTutorial.ObjectA != Constants.Gameplay.TutorialGroups.EquipmentSwords && activeTutorial.ObjectA != Constants.Gameplay.TutorialGroups.EquipmentRings))
							{
								ChangeGUISection(null, false, null);
							}
						}
						
						// If other sections are still queued, the flag stays unset and the same
						// branch is tried again next second.
						if (gui.GetIfSectionQueueIsEmpty())
						{
						newEquipmentArrivedAndUnchecked = true;
						gui.GameplayBar.SetEquipmentEnabled(equipmentIsAvailable, newEquipmentArrivedAndUnchecked, !openedEquipmentSectionAfterUnlock);
						gui.EquipmentSection.ResetScrollbarValues();
						gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NewStuffHaveArrived));
						}
					}
				}

				gui.GameplayBar.SetNewEquipmentProgress(EquipmentGenerationTimeLeft);
			}

            if (potionsAreAvailable && potionResearchStarted)
            {
                // Research finishes by wall-clock date, so it can complete during a GUI lock.
                TimeSpan TimeToResearchFinished = potionResearchCompleteDate.Subtract(DateTime.UtcNow);
                
                if (TimeToResearchFinished.TotalSeconds <= 0)
                {
                    potionsUnlocked++;
                    potionResearchStarted = false;
                    // The kill counter for the next research grows linearly with potions unlocked
                    // past the start amount; for example First 100, Next 50, Start 2 and four
                    // potions unlocked gives 100 + 50 × 2 = 200.
                    potionsResearchAvailableCounter = MainManager.Instance.DynamicBalanceData.FirstPotionResearchAvailableAfterMonstersKill + (MainManager.Instance.DynamicBalanceData.NextPotionResearchAvailableIntervalAfterMonstersKill * (potionsUnlocked - MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked));
                    // The complete date is moved to now so progress bars read as finished.
                    potionResearchCompleteDate = DateTime.UtcNow;
                    // Only on the first research past the starting potions, each ingredient the
                    // new potion needs is seeded to 1 if the player has none.
                    if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 1)
                    {
                        //add first ingredients after unlock
                        List<Constants.Gameplay.IngredientTypes> neededIngredientsList = MainManager.Instance.PotionsDataList[potionsUnlocked - 1].NeededIngredientsList;
                        foreach (Constants.Gameplay.IngredientTypes ingredient in neededIngredientsList)
                        {
                            if (ingredientAmountsDictionary[ingredient] <= 0)
                            {
                                ingredientAmountsDictionary[ingredient] = 1;
                            }
                        }
                        if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
                        {
                            gui.PotionSection.DispatchOnNeedToUpdateIngredientButtons();
                        }
                    }
                    // The potions roulette turns on once a completed research needs an ingredient
                    // from the black group; after that this check is skipped.
                    if (!enablePotionsRoulette)
                    {
                        //check the completed research for black ingredients
                        List<Constants.Gameplay.IngredientTypes> neededIngredientsList = MainManager.Instance.PotionsDataList[potionsUnlocked - 1].NeededIngredientsList;
                        foreach (Constants.Gameplay.IngredientTypes ingredient in neededIngredientsList)
                        {
                            if (Constants.Gameplay.GetGroupForIngredient(ingredient) == Constants.Gameplay.IngredientGroups.Black)
                            {
                                enablePotionsRoulette = true;
                                ShowTutorialGroup(Constants.Gameplay.TutorialGroups.PotionsRoulette);
                                break;
                            }
                        }
                        if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
                        {
                            gui.PotionSection.SetRouletteEnabled(enablePotionsRoulette, false);
                        }
                    }

                    // If the potions section is queued it is refreshed now; if not, the new potion
                    // is marked unchecked so the gameplay bar can flag it.
                    if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
                    {
                        gui.PotionSection.SetUnlockedPotions(potionsUnlocked);
                        gui.PotionSection.ResearchItem.SetData(potionsResearchAvailableCounter, potionResearchStarted, default(TimeSpan), 0, potionsUnlocked);
                        HandleGUIPotionSectionResetButtonOnClick();
                    }
                    else
                    {
                        newPotionsArrivedAndUnchecked = true;
                    }
                    gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);
                }
                else if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
                {
                    // While research runs and the section is queued, the remaining time and its
                    // skip price are refreshed every second.
                    BigInteger TimeSkipPrice = GetPotionResearchSkipPrice(TimeToResearchFinished);
                    gui.PotionSection.ResearchItem.SetData(potionsResearchAvailableCounter, potionResearchStarted, TimeToResearchFinished, TimeSkipPrice, potionsUnlocked);
                }
                
                gui.GameplayBar.SetPotionsResearchProgress(potionResearchStarted, potionResearchCompleteDate, potionsUnlocked);
            }


			// A roulette reward multiplier ends by date; setting the reward type to 0 and
			// recomputing the total removes it.
			if (timeRouletteUnlocked)
			{
				RouletteRewardMultiplierData activeRouletteMultiplierReward = GetActiveRouletteMultiplierReward();
				if (activeRouletteMultiplierReward != null)
				{
					if (DateTime.UtcNow > timeRouletteEnemyRewardMultiplierExpireDate)
					{
						timeRouletteRewardType = 0;
						UpdateTotalRewardMultiplier(true);
					}
					UpgradeRouletteButtonInUpgradesAndDragons();
					if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Roulette))
					{
						gui.RouletteSection.SetCurrentReward(timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
					}
				}
			}

			// Played minutes are counted from ticks; at 60 one minute is added and the remainder
			// kept, here 0.
			secondsCounter++;
			if (secondsCounter >= 60)
			{
				minutesPlayed += (int)(secondsCounter / 60);
				SetStatAndUpdateUI(Constants.Gameplay.StatTypes.MinutesPlayed);
				secondsCounter %= 60;
			}

			// The button data is refreshed every tick while the auto-attack helper is on.
			if (player.AutoAttackHelper.IsActive)
			{
				gui.GameplayBar.SetAutoTapButtonData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier], autoTapHelperExpireDate, videoAdsAvailable);
				if (DateTime.UtcNow >= autoTapHelperExpireDate)
				{
					// Reached only after the expiry date, so the date test here is false and the
					// helper is switched off.
					player.AutoAttackHelper.SetActive(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier] > 0 && DateTime.UtcNow < autoTapHelperExpireDate); //artefact should be always unlocked, check anyway
				}
			}

			// A multiplier above 1 means the short mega reward boost is running.
			if (shortMegaRewardBoostEnemyRewardMultiplier > 1)
			{
				//boost is open
				if (DateTime.UtcNow > shortMegaRewardBoostExpireDate)
				{
					//boost should be closed
					shortMegaRewardBoostEnemyRewardMultiplier = 1;
					shortMegaRewardBoostState = 0;
					UpdateTotalRewardMultiplier(true);
				}
				gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
			}

			// Mana and dragon states are updated every tick, whether or not gameplay is locked.
			UpdateMana();
			UpdateDragonStates();

			// The purchased damage booster ends by date; its multiplier goes back to 1 and the
			// combined damage multipliers are recomputed.
			if (iapDamageBoosterIsActive)
			{
				if (DateTime.UtcNow > iapDamageBoosterExpireDate)
				{
					iapDamageBoosterIsActive = false;
					iapDamageBoosterMultiplier = 1;
				}
				UpdateIAPDamageMultipliers();
			}

			// While the in-app purchase section is queued, each special offer refreshes its
			// matching store item every second; offers with other product ids are ignored.
			if (MainManager.Instance.Gow.SpecialOffersDictionary.Count > 0)
			{
				if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.InAppPurchases))
				{
					foreach (KeyValuePair<string, IAPSpecialOffer> specialOfferPair in MainManager.Instance.Gow.SpecialOffersDictionary)
					{
						switch (specialOfferPair.Value.Product)
						{
							case "com.branelio.tapknight.megapack":
								gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetMegaPackData();
								break;
							case "com.branelio.tapknight.25x1h":
								gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetDamageMultiplierSmallData();
								break;
							case "com.branelio.tapknight.25x1w":
								gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetDamageMultiplierLargeData();
								break;
							case "com.branelio.tapknight.diamonds01":
							case "com.branelio.tapknight.diamonds02":
							case "com.branelio.tapknight.diamonds03":
							case "com.branelio.tapknight.diamonds04":
							case "com.branelio.tapknight.diamonds05":
							case "com.branelio.tapknight.diamonds06":
								// The six diamond products share one dictionary keyed by product
								// id, so one lookup serves all of them.
								gui.InAppPurchasesSection.InAppPurchaseDiamondItemsDictionary[specialOfferPair.Value.Product].SetData();
								break;
						}
					}
				}
			}

			if (horseUnlocked)
			{
				if (horseSpeedUpIsActive)
				{
					// The horse speed-up ends by date; clearing the index and telling the horse
					// turns the ad speed-up mode off.
					if (DateTime.UtcNow > horseSpeedUpExpireDate)
					{
						horseSpeedUpIsActive = false;
						horseSpeedUpIndex = 0;
						treasureHorse.SetAdSpeedUpMode(horseSpeedUpIsActive);
					}
					if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Chest))
					{
						gui.ChestSection.SetSpeedUpData(horseSpeedUpIsActive, horseSpeedUpExpireDate, horseSpeedUpIndex, treasures, maxTreasures);
					}
				}
			}

			// The mini pool and every friend reward are ticked once per second here too.
			miniPool.EverySecondUpdate();
			foreach (KeyValuePair<string, FBFriendRewardData> friendRewardPair in facebookFriendRewardsDictionary)
			{
				friendRewardPair.Value.UpdateReward();
			}

			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Opening the dragons bar shows the dragon helper purchase tutorial group; other bar types do
	/// nothing here.
	/// </summary>
	private void HandleGUIOnCurrentGameplayBarTypeChanged(Constants.UI.GameplayBarTypes type)
	{
		switch (type)
		{
			case Constants.UI.GameplayBarTypes.Dragons:
				ShowTutorialGroup(Constants.Gameplay.TutorialGroups.DragonHelperBuy);
				break;
		}

	}

	/// <summary>
	/// Entry point for a player tap on the attack collider; a positive side value maps to index 1,
	/// anything else to index 0.
	/// </summary>
	private void HandleGUIOnAttackColliderDown(int touchedSide)
	{
		// Counts taps within the current second.
		tapsPerLastSecond++;
		PlayerAttack(true, true);

		if (!multitouchTutorialShown)
		{
			int tappedSide = 0;
			int otherSide = 1;
			if (touchedSide > 0)
			{
				tappedSide = 1;
				otherSide = 0;
			}
			// The per-side counts feed a one-time hint: once one side has at least 1000 taps and
			// one tenth of it exceeds the other side, for example 1000 against 99, a message
			// suggesting two-finger tapping is queued.
			multitouchScreenSidesTapped[tappedSide]++;
			if (multitouchScreenSidesTapped[tappedSide] >= 1000 && multitouchScreenSidesTapped[tappedSide] * 0.1f > (float)multitouchScreenSidesTapped[otherSide])
			{
				// Set before queuing so the hint is shown only once.
				multitouchTutorialShown = true;
				gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, delegate
						{
							gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ScreenSidesTapMessage), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ScreenSidesTapTitle), new List<Container2<tk2dSpriteCollectionData, string>>
							{
								new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "twoFingersTutor")
							}, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null, null);
						}, null, true));

			}
		}
		IncrementAchievement(Constants.Gameplay.AchievementTypes.TapXTimes, 1);
	}

	/// <summary>
	/// Shared by taps (causedByPlayer true) and the auto-attack timer (false). Tap-only side
	/// effects such as the super-tap counter, bow arrows and poison drops are skipped for auto
	/// attacks.
	/// </summary>
	private void PlayerAttack(bool causedByPlayer, bool playCriticalHitSound)
	{
		// Counts taps toward the next super tap; HandlePlayerOnAttack fires it when the counter
		// reaches 0.
		if (causedByPlayer && superTapDamageAfterTapsIsActive && superTapDamageCounter > 0)
		{
			superTapDamageCounter--;
		}

		player.Attack(boss, megaBoss, playCriticalHitSound);
		if (causedByPlayer && powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.Bow))
		{
			ShootArrow(true);
		}
		// While the random-poison potion is active, each tap has a 5% chance to drop poison.
		if (causedByPlayer && randomPoisonDropsAfterTapsIsActive && UnityEngine.Random.value <= 0.05f)
		{
			DropPoison(false);
		}
		// With the poison support artefact, poison is dropped every N taps, N coming from the
		// artefact level and reloaded after each drop.
		if (causedByPlayer && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSupport] > 0)
		{
			poisonSupportTapCounter--;
			if (poisonSupportTapCounter <= 0)
			{
				poisonSupportTapCounter = Constants.Gameplay.GetPoisonSupportTaps(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.PoisonSupport]);
				DropPoison(false);
			}
		}
	}

	/// <summary>
	/// Applies one attack to every enemy in range. Knight attacks first reset the auto-attack
	/// countdown, may become a super tap, and are scaled by the taps-per-second multiplier.
	/// </summary>
	private void HandlePlayerOnAttack(List<GameObject> enemiesInAttackRangeList, BigInteger damage, bool critical, bool attackPerformedByKnight)
	{
		if (attackPerformedByKnight)
		{
			heroAutoAttackInterval = 3f;
			// With the super-tap potion, an exhausted counter makes this hit critical with 100x
			// damage and reloads 25 taps; with a counter of 25 the 25th tap after the reload
			// triggers it.
			if (superTapDamageAfterTapsIsActive && superTapDamageCounter <= 0)
			{
				superTapDamageCounter = 25;
				critical = true;
				damage *= 100;
			}

			// The taps-per-second multiplier is applied after the x100, so both stack.
			damage *= tapsPerSecondDamageMultiplier;
		}

		if (critical)
		{
			// A critical hit shakes the camera once and puts a flare at the center of each enemy,
			// at a fixed z of -7.
			MainManager.Instance.ShakeCamera(0.4f, 0.5f);
			for (int i = 0; i < enemiesInAttackRangeList.Count; i++)
			{
				IHittable hittable = enemiesInAttackRangeList[i].GetComponent<IHittable>();
				CreateCriticalFlare(new Vector3(hittable.GetCenterPosition().x, hittable.GetCenterPosition().y, -7f));
			}
		}
		foreach (GameObject enemy in enemiesInAttackRangeList)
		{
			// Hits count as spear damage while spear mode is active, otherwise normal.
			HitEnemy(enemy, damage, (!player.SpearModeIsActive) ? Constants.Gameplay.DamageTypes.Normal : Constants.Gameplay.DamageTypes.Spear, critical, 1f, true, attackPerformedByKnight);
		}
	}

	/// <summary>
	/// Returns a damage value for the given property. Upgrade-based types index their balance list
	/// by level minus one (level 1 reads element 0); with no upgrade the base stays 0 before the
	/// equipment effect is applied.
	/// </summary>
	public BigInteger GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes type)
	{
		BigInteger damage = 0;
		switch (type)
		{
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage:
				// Hero damage comes straight from the player with no extra equipment step here.
				damage = player.GetActualDamage(1, true);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Snowball))
				{
					damage = MainManager.Instance.DynamicBalanceData.SnowballDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Snowball] - 1];
				}
				damage = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage, damage, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Fire))
				{
					damage = MainManager.Instance.DynamicBalanceData.FireDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Fire] - 1];
				}
				damage = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage, damage, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Poison))
				{
					damage = MainManager.Instance.DynamicBalanceData.PoisonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Poison] - 1];
				}
				damage = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage, damage, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Lightning))
				{
					damage = MainManager.Instance.DynamicBalanceData.LightningDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Lightning] - 1];
				}
				damage = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage, damage, null, false);
				break;
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance:
				// Critical chance is returned directly from the player, skipping the equipment
				// step used by the other cases.
				return player.GetCriticalHitChance();
			case Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage:
				if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Cannon))
				{
					damage = MainManager.Instance.DynamicBalanceData.CannonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Cannon] - 1];
				}
				damage = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage, damage, null, false);
				break;
		}
		// Types not listed in the switch return 0.
		return damage;
	}
}
