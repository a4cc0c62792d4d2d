/*
 * Runs the reward flow after a reward window is confirmed, and then moves the game on to the next
 * boss. Each handler starts one or more CollectCurrencyByParts coroutines and gives each one a
 * completion callback. When a handler runs several animations at once, a running-operations
 * counter is captured by its lambdas and shared between them, so only the last callback to finish
 * clears the top overlay and, for boss rewards, starts AfterBossCoroutine. AfterBossCoroutine
 * waits until the section queue is empty and time is not paused. It then raises the monster and
 * boss counters, works out the new health values and picks one of three next steps: a mega boss
 * turn, a new chapter, or ordinary monsters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	/// <summary>
	/// Chooses the flow by reward window type. Most branches hide the OK button, then start a
	/// currency animation whose callback turns off the tutorial highlights and removes the
	/// overlay's active params. A type with no case here falls through the switch and does nothing.
	/// </summary>
	void HandleGUIRewardGetWindowOnGetVariousReward(RewardWindow.Types type, Vector3 currencySpritePosition, Constants.Gameplay.CurrencyTypes currencyType, BigInteger currencyAmount)
	{
		switch (type)
		{
			case RewardWindow.Types.FreeInApp:
				// The OK button is hidden before the animation starts, so the window offers no
				// second confirm while the currency is still in flight.
				gui.TopGUIOverlay.RewardGetWindow.HideOKButton();
				// Free currency uses incrementActualCurrency true, so the stored balance is raised
				// through this collection. The target is the diamonds pad sprite moved 5 units
				// along negative z.
				StartCoroutine(
					CollectCurrencyByParts(
						currencySpritePosition,
						true,
						() =>
						{
							gui.InAppPurchasesSection.SetDiamondsTutorialMode(false, null);
							gui.TopGUIOverlay.RemoveActiveParams();
						},
						currencyType,
						currencyAmount,
						"FreeInApp",
						waitBetweenStepsInterval: 0.05f,
						targetOverridePosition: gui.InAppPurchasesSection.DiamondsPad.GetSpritePosition() - Vector3.forward * 5f,
						targetParent: gui.InAppPurchasesSection,
						incrementActualCurrency: true
					)
				);
				// After the animation has started, the purchase is reported to the analytics
				// trackers; none of them waits for the coroutine to finish.
				MainManager.Instance.Leanplum.Track("purchaseFreeCurrency", new Dictionary<string, object>()
				{
					{"amount", Utils.ConvertBigIntegerToUlong(diamonds)},
					{"currencyType", Constants.Gameplay.CurrencyTypes.Diamonds.ToString()},
					{"sourceFree", "InAppsMenu"}
				});
				MainManager.Instance.Adjust.Track("q3vtpz");
				MainManager.Instance.Gow.Acquire("diamonds", Utils.ConvertBigIntegerToLong(currencyAmount), "video", 1, "nodata");
				break;

			case RewardWindow.Types.ConsumableInApp:
				gui.TopGUIOverlay.RewardGetWindow.HideOKButton();
				// For a consumable purchase the balance is not incremented here, and the count
				// starts at diamonds minus the reward. For example, holding 150 after buying 100
				// makes the count start at 50.
				StartCoroutine(
					CollectCurrencyByParts(
						currencySpritePosition,
						true,
						() =>
						{
							gui.InAppPurchasesSection.SetDiamondsTutorialMode(false, null);
							gui.TopGUIOverlay.RemoveActiveParams();
						},
						currencyType,
						currencyAmount,
						"InAppPurchase",
						waitBetweenStepsInterval: 0.05f,
						targetOverridePosition: gui.InAppPurchasesSection.DiamondsPad.GetSpritePosition() - Vector3.forward * 5f,
						targetParent: gui.InAppPurchasesSection,
						incrementActualCurrency: false,
						startCurrencyAmount: diamonds - currencyAmount
					)
				);
				break;

			case RewardWindow.Types.RouletteCurrencyReward:
				gui.TopGUIOverlay.RewardGetWindow.HideOKButton();
				// timeRouletteRewardType is used as a 1-based index, so a value of 1 reads entry 0
				// and a value of 0 would index -1. The entry must be a RouletteRewardCurrencyData,
				// or the cast throws.
				var data = (RouletteRewardCurrencyData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[timeRouletteRewardType - 1];
				// This branch handles only coins and diamonds; any other currency type throws.
				switch (data.CurrencyType)
				{
					case Constants.Gameplay.CurrencyTypes.Coins:
						// The coin amount is miniCoinsReward times the entry's CurrencyAmount, so
						// it grows with monster level. For example, 40 mini coins times 10 gives
						// 400. Diamonds further down use CurrencyAmount unscaled.
						StartCoroutine(
							CollectCurrencyByParts(
								currencySpritePosition,
								true,
								() =>
								{
									// The callback resets timeRouletteRewardType to 0 before the
									// multiplier and roulette UI are refreshed. Because of that
									// order, SetCurrentReward receives the cleared value. The
									// reset happens only after the coins have landed.
									gui.RouletteSection.SetCoinsTutorialMode(false, null);
									gui.TopGUIOverlay.RemoveActiveParams();
									timeRouletteRewardType = 0;
									UpdateTotalRewardMultiplier(true);
									UpgradeRouletteButtonInUpgradesAndDragons();
									gui.RouletteSection.SetCurrentReward(timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
									gui.RouletteSection.ResetAfterVideo();
								},
								data.CurrencyType,
								miniCoinsReward * data.CurrencyAmount,
								"MultiplierWheel",
								waitBetweenStepsInterval: 0.05f,
								targetOverridePosition: gui.RouletteSection.CoinsPad.GetSpritePosition() - Vector3.forward * 5f,
								targetParent: gui.RouletteSection,
								incrementActualCurrency: true
							)
						);
						break;

					case Constants.Gameplay.CurrencyTypes.Diamonds:
						StartCoroutine(
							CollectCurrencyByParts(
								currencySpritePosition,
								true,
								() =>
								{
									gui.RouletteSection.SetDiamondsTutorialMode(false, null);
									gui.TopGUIOverlay.RemoveActiveParams();
									timeRouletteRewardType = 0;
									UpdateTotalRewardMultiplier(true);
									UpgradeRouletteButtonInUpgradesAndDragons();
									gui.RouletteSection.SetCurrentReward(timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
									gui.RouletteSection.ResetAfterVideo();
								},
								data.CurrencyType,
								data.CurrencyAmount,
								"MultiplierWheel",
								waitBetweenStepsInterval: 0.05f,
								targetOverridePosition: gui.RouletteSection.DiamondsPad.GetSpritePosition() - Vector3.forward * 5f,
								targetParent: gui.RouletteSection,
								incrementActualCurrency: true
							)
						);
						break;

					default:
						throw new Exception("no other currencies are implemented here");
				}

				break;

			// The coin ghost reward flies from the reward's own SourcePosition with no callback,
			// and the overlay params are removed at once instead of on completion. The cast
			// requires coinGhost.Reward to be a CoinGhostRewardCurrency.
			case RewardWindow.Types.CoinGhostNoAdReward:
				var dataCurrency = (CoinGhostRewardCurrency)coinGhost.Reward;
				StartCoroutine(CollectCurrencyByParts(dataCurrency.SourcePosition, false, null, dataCurrency.CurrencyType, dataCurrency.CurrencyAmount, "GoldenDragon"));
				gui.TopGUIOverlay.RemoveActiveParams();
				break;

			case RewardWindow.Types.FacebookLoginBonus:
				// The bonus is marked as collected before the animation runs. The social section
				// is updated only if it is in the section queue.
				facebookLoginRewardCollected = true;
				if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Social)) gui.SocialSection.SetLoginData(facebookLoginRewardCollected);
				gui.TopGUIOverlay.RewardGetWindow.HideOKButton();
				StartCoroutine(
					CollectCurrencyByParts(
						currencySpritePosition,
						true,
						() =>
						{
							gui.TopBar.SetInAppsButtonTutorialMode(false, null);
							gui.TopGUIOverlay.RemoveActiveParams();
						},
						currencyType,
						currencyAmount,
						"FacebookLogin"
					)
				);
				break;
		}
	}

	/// <summary>
	/// Called once by each finished animation that shares a counter. The overlay and both tutorial
	/// highlights are cleared only when the count reaches zero. The &lt;= test means extra calls
	/// past zero clear them again instead of being ignored.
	/// </summary>
	void DecrementRunningOperations(ref int runningOperations)
	{
		runningOperations--;
		if (runningOperations <= 0)
		{
			gui.TopBar.SetInAppsButtonTutorialMode(false, null);
			gui.GameplayBar.SetArtefactsButtonTutorialMode(false, null);
			gui.TopGUIOverlay.RemoveActiveParams();
		}
	}

	/// <summary>
	/// Boss-reward version of the counter: when the last operation ends, it removes the overlay
	/// params and starts AfterBossCoroutine with the same unlockable.
	/// </summary>
	void DecrementRunningOperations(ref int runningOperations, Constants.Gameplay.UnlockableTypes? unlockable)
	{
		runningOperations--;
		if (runningOperations <= 0)
		{
			gui.TopGUIOverlay.RemoveActiveParams();
			StartCoroutine(AfterBossCoroutine(unlockable));
		}
	}

	/// <summary>
	/// The counter starts at 2 because coins and skulls animate in parallel. Both lambdas capture
	/// the same local, so passing it by ref lowers one shared variable, and only the second
	/// completion runs the cleanup. Nothing starts until HideOKButton invokes its callback.
	/// </summary>
	void HandleGUIRewardGetWindowOnGetGhostReward(BigInteger coinsAmount, Vector3 coinsSpritePosition, BigInteger skullsAmount, Vector3 skullsSpritePosition)
	{
		var runningOperations = 2;
		gui.TopGUIOverlay.BossRewardGetWindow.HideOKButton(
			() =>
			{
				// Highlights the in-apps button under the overlay transform while the coins fly;
				// DecrementRunningOperations turns the highlight off again.
				gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
				// Neither currency is incremented by this call. Each count starts at the current
				// coins or skulls value and refreshes the UI on completion.
				StartCoroutine(
					CollectCurrencyByParts(
						coinsSpritePosition,
						true,
						() => DecrementRunningOperations(ref runningOperations),
						Constants.Gameplay.CurrencyTypes.Coins,
						coinsAmount,
						"MegaBoss",
						incrementActualCurrency: false,
						startCurrencyAmount: coins,
						updateUIOnComplete: true
					)
				);

				gui.GameplayBar.SetArtefactsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
				StartCoroutine(
					CollectCurrencyByParts(
						skullsSpritePosition,
						true,
						() => DecrementRunningOperations(ref runningOperations),
						Constants.Gameplay.CurrencyTypes.Skulls,
						skullsAmount,
						"MegaBoss",
						incrementActualCurrency: false,
						startCurrencyAmount: skulls,
						updateUIOnComplete: true
					)
				);
			}
		);
	}

	/// <summary>
	/// Only one operation is counted: the unlock animation. If unlockable is null, no callback ever
	/// lowers the counter, so this handler does not start AfterBossCoroutine.
	/// </summary>
	void HandleGUIRewardGetWindowOnGetBossReward(Constants.Gameplay.UnlockableTypes? unlockable, Vector3 unlockableSpritePosition)
	{
		var runningOperations = 1;
		gui.TopGUIOverlay.BossRewardGetWindow.HideOKButton(
			() =>
			{
				if (unlockable != null)
				{
					// The threshold is the boss health for the current monster level: the health
					// entry (index clamped into the list) times BossHealthMultiplier. The
					// damage-based unlocks use it to pick their starting upgrade level.
					var averageTotalDamage = MainManager.Instance.DynamicBalanceData.MonstersHealthList[Mathf.Clamp(monstersLevel, 0, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count - 1)] * MainManager.Instance.DynamicBalanceData.BossHealthMultiplier;
					// offset stays 0 for unlockables without a damage list, and when no damage
					// entry is greater than the threshold.
					int offset = default(int);
					switch (unlockable.Value)
					{
						case Constants.Gameplay.UnlockableTypes.Spear:
							// The second argument is whether a timer for the spear potion is
							// currently present in potionTimeoutsDictionary.
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Spear, potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.SpearIsEquippedFor5Minutes));
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Spear,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Lightning:
							// Finds the first lightning damage level above the threshold, adds the
							// configured start offset and clamps the result to the list. For
							// example, i=3 with a start offset of 2 in a 50-entry list gives
							// offset 5 and level 6; a sum above 49 is clamped to 49.
							for (int i = 0; i < MainManager.Instance.DynamicBalanceData.LightningDamageList.Count; i++)
							{
								if (MainManager.Instance.DynamicBalanceData.LightningDamageList[i] > averageTotalDamage)
								{
									offset = Mathf.Clamp(i + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Lightning], 0, MainManager.Instance.DynamicBalanceData.LightningDamageList.Count - 1);
									break;
								}
							}

							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Lightning, potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.SingleLightningStrikesFor3Minutes));
							// Add throws if Lightning is already a key, so this unlock must happen
							// only once. The level is 1 + offset, and offset is stored separately.
							// The predictor is created only after both dictionaries hold the
							// entry.
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Lightning, 1 + offset);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Lightning, offset);
							CreateUpgradePredictor(Constants.Gameplay.UpgradeTypes.Lightning);
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Lightning,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Cannon:
							// Same threshold search as lightning, using the cannon damage list and
							// start offset.
							for (int i = 0; i < MainManager.Instance.DynamicBalanceData.CannonDamageList.Count; i++)
							{
								if (MainManager.Instance.DynamicBalanceData.CannonDamageList[i] > averageTotalDamage)
								{
									offset = Mathf.Clamp(i + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Cannon], 0, MainManager.Instance.DynamicBalanceData.CannonDamageList.Count - 1);
									break;
								}
							}

							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Cannon);
							// As with lightning, Add requires Cannon to be absent from both
							// dictionaries.
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Cannon, 1 + offset);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Cannon, offset);
							CreateUpgradePredictor(Constants.Gameplay.UpgradeTypes.Cannon);
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Cannon,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						// A section unlock only plays the animation; it adds no powerup and no
						// upgrade entries.
						case Constants.Gameplay.UnlockableTypes.EquipmentSection:
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.EquipmentSection,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Snowball:
							// Same threshold search, using the snowball list.
							for (int i = 0; i < MainManager.Instance.DynamicBalanceData.SnowballDamageList.Count; i++)
							{
								if (MainManager.Instance.DynamicBalanceData.SnowballDamageList[i] > averageTotalDamage)
								{
									offset = Mathf.Clamp(i + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Snowball], 0, MainManager.Instance.DynamicBalanceData.SnowballDamageList.Count - 1);
									break;
								}
							}

							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Snowball);
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Snowball, 1 + offset);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Snowball, offset);
							CreateUpgradePredictor(Constants.Gameplay.UpgradeTypes.Snowball);
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Snowball,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						// Like the equipment section, this only animates the unlock.
						case Constants.Gameplay.UnlockableTypes.PotionsSection:
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.PotionsSection,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.RapidSlash:
							// The flag passed is whether the endless-attack potion timer is
							// active.
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.RapidSlash, potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.EndlessAttackFor1Minute));
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.RapidSlash,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Poison:
							// Same threshold search, using the poison list; the Add calls below
							// again require a first unlock.
							for (int i = 0; i < MainManager.Instance.DynamicBalanceData.PoisonDamageList.Count; i++)
							{
								if (MainManager.Instance.DynamicBalanceData.PoisonDamageList[i] > averageTotalDamage)
								{
									offset = Mathf.Clamp(i + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Poison], 0, MainManager.Instance.DynamicBalanceData.PoisonDamageList.Count - 1);
									break;
								}
							}

							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Poison);
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Poison, 1 + offset);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Poison, offset);
							CreateUpgradePredictor(Constants.Gameplay.UpgradeTypes.Poison);
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Poison,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Bow:
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Bow);
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Bow,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Fire:
							// Same threshold search, using the fire list.
							for (int i = 0; i < MainManager.Instance.DynamicBalanceData.FireDamageList.Count; i++)
							{
								if (MainManager.Instance.DynamicBalanceData.FireDamageList[i] > averageTotalDamage)
								{
									offset = Mathf.Clamp(i + MainManager.Instance.DynamicBalanceData.UpgradeStartOffsets[Constants.Gameplay.UpgradeTypes.Fire], 0, MainManager.Instance.DynamicBalanceData.FireDamageList.Count - 1);
									break;
								}
							}

							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Fire);
							upgradeLevelsDictionary.Add(Constants.Gameplay.UpgradeTypes.Fire, 1 + offset);
							upgradeOffsetsDictionary.Add(Constants.Gameplay.UpgradeTypes.Fire, offset);
							CreateUpgradePredictor(Constants.Gameplay.UpgradeTypes.Fire);
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Fire,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Freeze:
							powerupManager.UnlockPowerup(Constants.Gameplay.PowerupTypes.Freeze);
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Freeze,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								}
							);
							break;

						case Constants.Gameplay.UnlockableTypes.Horse:
							// The horse unlock also receives the horse's current world position as
							// an extra argument.
							gui.GameplayBar.UnlockUnlockable(
								Constants.Gameplay.UnlockableTypes.Horse,
								unlockableSpritePosition,
								() =>
								{
									CompleteUnlockingUnlockableUniversal(unlockable.Value);
									DecrementRunningOperations(ref runningOperations, unlockable);
								},
								treasureHorse.HorseTransform.position
							);
							break;
					}

					// These analytics events fire right away, before the unlock animation ends.
					// They read the hero level, so upgradeLevelsDictionary must contain Hero or
					// the indexer throws.
					if (unlockable == Constants.Gameplay.UnlockableTypes.EquipmentSection || unlockable == Constants.Gameplay.UnlockableTypes.PotionsSection || unlockable == Constants.Gameplay.UnlockableTypes.Horse)
					{
						if (unlockable == Constants.Gameplay.UnlockableTypes.EquipmentSection)
						{
							MainManager.Instance.Leanplum.Track("swordRoomUnlocked", new Dictionary<string, object>()
							{
								{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
							});
							MainManager.Instance.Adjust.Track("vhuf97");
						}
						else if (unlockable == Constants.Gameplay.UnlockableTypes.PotionsSection)
						{
							MainManager.Instance.Leanplum.Track("potionRoomUnlocked", new Dictionary<string, object>()
							{
								{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
							});
							MainManager.Instance.Adjust.Track("10v4w4");
						}
						else if (unlockable == Constants.Gameplay.UnlockableTypes.Horse)
						{
							MainManager.Instance.Leanplum.Track("horseUnlocked", new Dictionary<string, object>()
							{
								{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
							});
						}
					}
				}
			}
		);
	}

	/// <summary>
	/// Runs once the last boss reward operation has finished. It shows the follow-up tutorials,
	/// waits for the queued UI, and then advances every boss, monster and environment counter
	/// before launching the next wave.
	/// </summary>
	IEnumerator AfterBossCoroutine(Constants.Gameplay.UnlockableTypes? unlockable)
	{
		// Once the first boss is dead, the upgrade and dragon views are switched on and stay on.
		if (!showUpgrades) showUpgrades = true;
		if (!showDragons) showDragons = true;

		ShowTutorialGroup(Constants.Gameplay.TutorialGroups.BossDead);
		// Unless these groups are already complete, their index is set to the group's tutorial
		// count, which marks them as finished so they are skipped.
		if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.BossStartRushHit)) tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.BossStartRushHit] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.BossStartRushHit].Count;
		if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.BossGone)) tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.BossGone] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.BossGone].Count;
		ShowTutorialGroup(Constants.Gameplay.TutorialGroups.Stats);

		// The starter pack offer may queue a section. The loop below yields one frame at a time
		// until the queue is empty and time is unpaused, so the counters below change only after
		// any such window closes.
		TryToShowStarterPackAd(true);
		while (!gui.GetIfSectionQueueIsEmpty() || MainManager.Instance.IsTimePaused()) yield return null;

		MainManager.Instance.Leanplum.Track("bossKilled", new Dictionary<string, object>()
		{
			{"bossName", MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel))},
			{"bossNumber", bossLevel},
			{"bossType", "Normal"},
			{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
		});
		MainManager.Instance.Adjust.Track("i33mzt");

		// A new coin ghost date is drawn only once the old one has passed. The interval is a
		// random value between the configured min and max seconds, cut by the golden dragon
		// frequency bonus. For example, a roll of 100 with a 0.2 bonus gives 80 seconds.
		if (coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0)
		{
			coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f - Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency])));
		}

		// monstersLevel is clamped to the range 1 through the list count, so index monstersLevel -
		// 1 stays valid. The mini coin reward is read at that index, with a floor of 1.
		monstersLevel = Mathf.Clamp(monstersLevel + 1, 1, MainManager.Instance.DynamicBalanceData.MonstersHealthList.Count);
		miniCoinsReward = MainManager.Instance.DynamicBalanceData.CurrencyList[monstersLevel - 1];
		if (miniCoinsReward <= 0) miniCoinsReward = 1;
		MiniCoinsRewardChanged();
		gui.TopBar.SetMiniCoinsRewardData(MainManager.Instance.WrapBigInteger(miniCoinsReward), totalRewardMultiplier);
		// The upgrades icon effect is on only during the first mega boss cycle and within the
		// first rush interval, while a hero upgrade is available and monster health (times the
		// kingdom multiplier) is more than twice the player's damage.
		gui.GameplayBar.SetUpgradesIconEffects(actualMegabossLevel == 1 && bossLevel <= MainManager.Instance.DynamicBalanceData.MegaBossRushInterval && heroUpgradeIsAvailable && Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1], monstersHealthKingdomMultiplier) > player.GetActualDamage(1, false) * 2);
		// Boss counters are clamped at 999999999 so the int increments cannot overflow.
		bossLevel = Mathf.Clamp(bossLevel + 1, 1, 999999999);
		hardenOverTimeBossCounter = Mathf.Clamp(hardenOverTimeBossCounter + 1, 0, 999999999);
		bossesKilledSinceLastReborn = Mathf.Clamp(bossesKilledSinceLastReborn + 1, 0, 999999999);
		// New boss health is monster health × BossHealthMultiplier × kingdom multiplier × (1 +
		// position in rush × increment) × (1 + harden counter × over-time rate). For example, with
		// interval 10, bossLevel 13 sits at position 2, so an increment of 0.1 gives a factor of
		// 1.2.
		var newBossHealth = Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * MainManager.Instance.DynamicBalanceData.BossHealthMultiplier, bossesHealthKingdomMultiplier * (1f + ((bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) * MainManager.Instance.DynamicBalanceData.BossHealthIncrementMultiplier) * (1f + hardenOverTimeBossCounter * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime));

		// The next boss is set up with its type and health but stays hidden until a later
		// objective brings it out.
		boss.InitBoss(GetBossTypeByLevel(bossLevel), newBossHealth);
		boss.Hide();

		// The old level is saved so the code below can tell whether this kill started a new
		// chapter.
		var oldEnvironmentLevel = environmentLevel;
		bossesKilledInCurrentEnvironment++;
		// Every KillBossesForEnvironmentChange kills, environment and chapter each go up by one,
		// the counter restarts and a fresh chapter name is created.
		if (bossesKilledInCurrentEnvironment >= MainManager.Instance.DynamicBalanceData.KillBossesForEnvironmentChange)
		{
			bossesKilledInCurrentEnvironment = 0;
			environmentLevel = Mathf.Clamp(environmentLevel + 1, 1, 999999999);
			chapterLevel = Mathf.Clamp(chapterLevel + 1, 1, 999999999);
			currentChapterName = new ChapterComplexNameData();
		}

		// The 10x upgrade multiplier becomes active after the first mega boss cycle or after the
		// configured boss number.
		gui.UpgradesBar.SetMultiplierActive(actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.Upgrades10xAvailableAfterBoss || actualMegabossLevel > 2);
		gui.GameplayBar.SetUpgradesIconEffects(actualMegabossLevel == 1 && bossLevel <= MainManager.Instance.DynamicBalanceData.MegaBossRushInterval && heroUpgradeIsAvailable && Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1], monstersHealthKingdomMultiplier) > player.GetActualDamage(1, false) * 2);
		gui.GameplayBar.SetArtefactsEnabled(actualMegabossLevel, bossLevel);

		// The time roulette unlocks permanently once the player is past the first rush interval or
		// the first mega boss.
		if (!timeRouletteUnlocked)
		{
			if (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.MegaBossRushInterval) timeRouletteUnlocked = true;
		}

		// It is a mega boss turn when lives remain and bossLevel - 1 is a multiple of the
		// interval. With an interval of 10, that is bossLevel 11, 21, 31 and so on. This check
		// comes before the chapter check, so a chapter change on the same kill shows no chapter
		// banner.
		if (megaBoss.Lives > 0 && (bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval == 0)
		{
			BigInteger newMegabossHealth = null;
			// On the first mega boss cycle, a nonzero overwrite replaces the health for the first
			// ghost (lives still at their initial count) or for the final life (lives equal to 1).
			if (actualMegabossLevel == 1 && megaBoss.Lives == Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) && !MainManager.Instance.DynamicBalanceData.FirstGhostHealthOverwrite.IsZero)
			{
				newMegabossHealth = MainManager.Instance.DynamicBalanceData.FirstGhostHealthOverwrite;
			}
			else if (actualMegabossLevel == 1 && megaBoss.Lives == 1 && !MainManager.Instance.DynamicBalanceData.FirstMegabossHealthOverwrite.IsZero)
			{
				newMegabossHealth = MainManager.Instance.DynamicBalanceData.FirstMegabossHealthOverwrite;
			}
			else
			{
				// Otherwise health is monster health times the ghost multiplier while more than
				// one life remains, or the mega boss multiplier on the last life. It is then
				// scaled by the kingdom and harden-over-time factors.
				newMegabossHealth = MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1] * (megaBoss.Lives > 1 ? MainManager.Instance.DynamicBalanceData.MegaBossGhostHealthMultiplier : MainManager.Instance.DynamicBalanceData.MegaBossHealthMultiplier);
				newMegabossHealth = Utils.MultiplyBigIntegerByFloat(newMegabossHealth, megaBossesHealthKingdomMultiplier * (1f + hardenOverTimeBossCounter * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime));
			}

			megaBoss.InitMegaBoss(megaBossLevel, megaBoss.Lives, newMegabossHealth);
			// Queues a 2.25-second screen block over the attack buttons. Its callback shows the
			// ghost or mega boss title, completes the tween tagged purpledragonmove with its
			// callbacks, launches the mega boss objective and shows the tutorials.
			gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(
					2.25f,
					gui.AttackButtonTransforms,
					() =>
					{
						var chapterName = MainManager.Instance.GlobalLocalization.GetEntry(megaBoss.Lives > 1 ? LocalizationManager.Entries.Ghost : LocalizationManager.Entries.MegaBoss);
						gui.TopBar.ShowChapterNameInYourFace(0, chapterName);
						DOTween.Complete("purpledragonmove", true);
						LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeMegaBossAppear, 2);
						ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UpgradesReminder);
						ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UseTimeRoulette);
					}
				)
			);
		}
		else if (environmentLevel != oldEnvironmentLevel)
		{
			// A new chapter gets the same blocking overlay, showing the chapter number and name
			// before the regular boss objective starts.
			gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(
					2.25f,
					gui.AttackButtonTransforms,
					() =>
					{
						var chapterName = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChapterX, new string[] {chapterLevel.ToString(), currentChapterName.GetName()});
						gui.TopBar.ShowChapterNameInYourFace(environmentLevel, chapterName);
						DOTween.Complete("purpledragonmove", true);
						LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 1);
						ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UpgradesReminder);
						ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UseTimeRoulette);
					}
				)
			);
		}
		else
		{
			// With no mega boss turn and no new chapter, the monsters start immediately without
			// any overlay.
			LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 0);
			ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UpgradesReminder);
			ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UseTimeRoulette);
		}
	}
}
