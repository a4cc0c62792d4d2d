/*
 * Handles rewarded-video callbacks and the potion and alchemy workflow for the gameplay manager.
 * VideoAdEvent grants the reward for the zone stored in lastVideoAdZone, which must be set before
 * the ad plays and is cleared after a Reward or Error event. VideoAdStateChanged caches ad
 * readiness in videoAdsAvailable and pushes it to every ad-dependent widget. The create button
 * either crafts a higher-tier ingredient for diamonds, or starts CreatePotionAnimationCoroutine,
 * which flies the potion to the top bar and then calls ApplyPotion. ApplyPotion extends an active
 * potion's timeout, or starts its effect and registers it in potionTimeoutsDictionary and
 * activePotionsList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.adjust.sdk;
using DG.Tweening;
using Facebook.Unity;
using ScottGarland;


public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	/// <summary>
	/// Opened and Closed do nothing. Reward pays out by zone name and Error shows a warning. Both
	/// act only when lastVideoAdZone is non-empty, and both clear it afterwards, so a repeated
	/// event for the same ad does nothing. An unrecognised zone string grants nothing but is still
	/// cleared.
	/// </summary>
	private void VideoAdEvent(AdsConstants.EEvents newEvent)
	{
		switch (newEvent)
		{
			case AdsConstants.EEvents.Opened:
				break;
			case AdsConstants.EEvents.Closed:
				break;
			case AdsConstants.EEvents.Reward:
				if (!String.IsNullOrEmpty(lastVideoAdZone))
				{
					switch (lastVideoAdZone)
					{
						case "GoldenDragon":
							// The reward kind is read from coinGhost when the reward arrives, so
							// coinGhost.Reward must still describe the offer the video was watched
							// for. The MiniPotion case grants nothing here.
							switch (coinGhost.Reward.Type)
							{
								case Constants.OtherObjects.CoinGhostRewardTypes.Currency:
									CoinGhostRewardCurrency rewardCurrency = (CoinGhostRewardCurrency)coinGhost.Reward;
									// Currency is paid out over time by the CollectCurrencyByParts
									// coroutine, starting from the ghost's source position and
									// tagged with the source "GoldenDragon".
									StartCoroutine(CollectCurrencyByParts(rewardCurrency.SourcePosition, false, null, rewardCurrency.CurrencyType, rewardCurrency.CurrencyAmount, "GoldenDragon", null, null));
									MainManager.Instance.Leanplum.Track("goldenDragonCoinsForVideo", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
									break;
								case Constants.OtherObjects.CoinGhostRewardTypes.RefillCooldowns:
									RefillCooldownsWithFX(coinGhost.Reward.SourcePosition);
									MainManager.Instance.Leanplum.Track("goldenDragonRefreshAbilitiesForVideo", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
									break;
								case Constants.OtherObjects.CoinGhostRewardTypes.MiniPotion:
									break;
							}
							break;
						case "FreeInApp":
							// The window is queued as critical. The delegate runs only when the
							// overlay actually shows the window; it then switches the in-app
							// section to diamonds tutorial mode and fills the window with the
							// FreeInAppProfit diamond amount.
							gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.RewardGetWindow, delegate ()
							{
								gui.InAppPurchasesSection.SetDiamondsTutorialMode(true, gui.TopGUIOverlay.transform);
								gui.TopGUIOverlay.RewardGetWindow.SetData(RewardWindow.Types.FreeInApp, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.HeresYourReward), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetReward), Constants.Gameplay.CurrencyTypes.Diamonds, MainManager.Instance.Leanplum.MonetizationData.FreeInAppProfit);
							}));
							break;
						case "MultiplierWheel":
							gui.RouletteSection.VideoWatchedSuccessfully();
							break;
						case "ChestDoubleUp":
							// When the horse is locked, the reward is dropped, but the zone is
							// still cleared below.
							if (horseUnlocked)
							{
								chestsDoubleState = 2;

								// loot holds the count before doubling, so 7 treasures become 14,
								// and the achievement is credited with the 7 that were added.
								int loot = treasures;
								treasures += loot;
								MainManager.Instance.Leanplum.Track("chestEarn", new Dictionary<string, object>() { { "source", "DoubleUp" }, { "amount", treasures }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
								lastTreasureIncomeDate = DateTime.UtcNow;

								OnTreasuresChangedUpdateUI(DateTime.Now, int.MinValue);

								treasureHorse.Reset();

								IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXTreasures, loot);

								ShowTutorialGroup(Constants.Gameplay.TutorialGroups.TreasureChest);
							}
							break;
						case "GhostSwordExtend":
							// The ghost sword runs for 60 minutes from now. This replaces any
							// earlier expiry rather than adding to it.
							autoTapHelperExpireDate = DateTime.UtcNow.AddMinutes(60);
							autoAttackHelperAttackInterval = Constants.Gameplay.GetGhostSwordAttackInterval(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]);
							gui.GameplayBar.SetAutoTapButtonData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier], autoTapHelperExpireDate, videoAdsAvailable);
							// The helper is switched on only when the AutoAttackHelperMultiplier
							// artefact level is above 0 and the new expiry lies in the future. At
							// level 0 the timer is set but the helper stays off.
							player.AutoAttackHelper.SetActive(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier] > 0 && DateTime.UtcNow < autoTapHelperExpireDate);
							player.AutoAttackHelper.NearestMonster = player.NearestMonster;
							MainManager.Instance.Leanplum.Track("ghostSwordActivated", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
							break;
						case "ShortMegaRewardBoost":
							// The boost lasts 2 minutes and uses the X80RewardMultiplier balance
							// value. UpdateTotalRewardMultiplier must run after the multiplier is
							// assigned so that the new value is included.
							shortMegaRewardBoostExpireDate = DateTime.UtcNow.AddMinutes(2);
							shortMegaRewardBoostEnemyRewardMultiplier = MainManager.Instance.DynamicBalanceData.X80RewardMultiplier;
							UpdateTotalRewardMultiplier(true);
							// Because the state is set to 0, the first argument passed to the top
							// bar (state == 2) is false.
							shortMegaRewardBoostState = 0;
							gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
							MainManager.Instance.Leanplum.Track("80xActivated", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
							break;
						case "RageMode":
							// The duration is 60 plus the artefact bonus; for example, a bonus of
							// 15 gives 75. Clearing rageModeTreasuresAlreadyExchanged makes the
							// treasure exchange available again for this activation.
							rageModeTimeLeft = 60 + Constants.Gameplay.GetRageModeDurationBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeDurationBonus]);
							rageModeIsActive = true;
							UpdateRageMode();
							rageModeTreasuresAlreadyExchanged = false;
							gui.TopBar.SetRageMode(rageModeTreasuresAlreadyExchanged, videoAdsAvailable, rageModeIsActive, rageModeTimeLeft);
							MainManager.Instance.Leanplum.Track("rageModeActivated", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
							break;
						case "HorseSpeedUp":
							if (horseUnlocked)
							{
								// The index climbs by one per watch until it equals the length of
								// HorseAccelerationDurations, then stays there. With durations [5,
								// 10, 15], the first watch gives 5 minutes, the second 10, and the
								// third and every later watch 15.
								if (horseSpeedUpIndex < MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations.Count)
								{
									horseSpeedUpIndex++;
								}
								// An inactive speed-up starts counting from now. An active one has
								// the new minutes added to its existing expiry, so the remaining
								// time accumulates.
								if (!horseSpeedUpIsActive)
								{
									horseSpeedUpExpireDate = DateTime.UtcNow.AddMinutes(MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1]);
								}
								else
								{
									horseSpeedUpExpireDate = horseSpeedUpExpireDate.AddMinutes(MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1]);
								}
								horseSpeedUpIsActive = true;
								treasureHorse.SetAdSpeedUpMode(horseSpeedUpIsActive);
								// The chest section is refreshed only when it is in the GUI queue.
								if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Chest))
								{
									gui.ChestSection.SetSpeedUpData(horseSpeedUpIsActive, horseSpeedUpExpireDate, horseSpeedUpIndex, treasures, maxTreasures);
								}
								MainManager.Instance.Leanplum.Track("horseVideoSpeedUpActivated", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
							}
							break;
						case "GetIngredients":
							StartCoroutine(CollectGetIngredientsCoroutine());
							MainManager.Instance.Leanplum.Track("getIngredientsRewarded", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
							break;

					}

					lastVideoAdZone = null;
				}
				break;
			case AdsConstants.EEvents.Error:
				// MultiplierWheel gets its roulette reset first. Every zone then gets the "video
				// not available" message, queued as critical, with the error sound.
				if (!String.IsNullOrEmpty(lastVideoAdZone))
				{
					switch (lastVideoAdZone)
					{
						case "MultiplierWheel":
							gui.RouletteSection.ResetAfterVideo();
							break;
					}

					gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, delegate ()
                    {
                        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);
                        gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.VideoNotAvailable), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null);
                    }));
					lastVideoAdZone = null;
				}
				break;
		}
	}

	/// <summary>
	/// newState is ignored; readiness is polled from RewardedVideoIsReady instead. The widgets are
	/// updated only when the cached value flips, so repeated events with unchanged readiness cause
	/// no UI work. Each section is refreshed only while it is in the GUI queue.
	/// </summary>
	private void VideoAdStateChanged(AdsConstants.EStates newState)
	{
		bool videoIsAvailable = MainManager.Instance.Ads.RewardedVideoIsReady();

		if (videoAdsAvailable != videoIsAvailable)
		{
			videoAdsAvailable = videoIsAvailable;

			gui.GameplayBar.SetAutoTapButtonData(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier], autoTapHelperExpireDate, videoAdsAvailable);
			gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
			gui.TopBar.SetRageMode(rageModeTreasuresAlreadyExchanged, videoAdsAvailable, rageModeIsActive, rageModeTimeLeft);
			if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Chest))
			{
				gui.ChestSection.SetVideoAdsAvailable(videoAdsAvailable);
			}
			if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.InAppPurchases))
			{
				gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetVideoAdsAvailable(videoAdsAvailable);
			}
			if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Roulette))
			{
				gui.RouletteSection.SetVideoAdsAvailable(videoAdsAvailable);
			}
		}
	}

	private bool GetIfNewPotionIsReadyForResearch()
	{
		// True only when some potions remain locked, the research counter is at or below zero, and
		// no research is running.
		return (potionsUnlocked < MainManager.Instance.PotionsDataDictionary.Count && potionsResearchAvailableCounter <= 0 && !potionResearchStarted);
	}

	/// <summary>
	/// originalPotionUse controls the analytics and the achievement; subtractIngredients consumes
	/// the recipe. The timeout equals overrideTimeout when given, otherwise Duration plus the
	/// artefact bonus; for example, Duration 180 with bonus 30 adds 210.
	/// </summary>
	private void ApplyPotion(PotionData craftedPotion, bool originalPotionUse, bool subtractIngredients, int? overrideTimeout = null)
	{
		if (originalPotionUse)
		{
			MainManager.Instance.Leanplum.Track("potionUsed", new Dictionary<string, object>() { { "potionName", craftedPotion.NameData.GetName() }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
			MainManager.Instance.Adjust.Track("lapcnh");
			IncrementAchievement(Constants.Gameplay.AchievementTypes.CreateXPotions, 1);
		}

		if (subtractIngredients)
		{
			// One unit is removed per entry in NeededIngredientsList. Each entry needs an existing
			// dictionary key, since the indexer throws on a missing one. The caller must have made
			// sure the amounts are available.
			for (int i = 0; i < craftedPotion.NeededIngredientsList.Count; i++)
			{
				ingredientAmountsDictionary[craftedPotion.NeededIngredientsList[i]]--;
			}
		}

		// An already-active potion only has its time extended. Its effect is not re-applied, and
		// it is not added to the lists again.
		if (potionTimeoutsDictionary.ContainsKey(craftedPotion.Type))
		{
			potionTimeoutsDictionary[craftedPotion.Type] += (overrideTimeout != null ? overrideTimeout.Value : craftedPotion.Duration + Constants.Gameplay.GetPotionTimeBonus(craftedPotion.Type, artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.ExtendedPotionTime]));
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.PotionExtended, craftedPotion.NameData.GetName()));
		}
		else
		{
			switch (craftedPotion.Type)
			{
				case Constants.Gameplay.PotionTypes.HorseRunsFasterFor3Minutes:
					treasureHorse.ApplySpeedPotion(true);
					break;
				case Constants.Gameplay.PotionTypes.EnemiesSpawnDamagedFor5Minutes:
					BurstPlayerAura();
					break;
				case Constants.Gameplay.PotionTypes.SpearDeals4xDamageFor3Minutes:
					player.SuperSpearPotionApplied = true;
					// The upgrades bar is redrawn only while it is the bar on screen.
					if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
					{
						UpdateGUIUpgradesBar();
					}
					break;
				case Constants.Gameplay.PotionTypes.CooldownsAre2XFasterFor3Minutes:
					powerupManager.AllPowerupsOneThirdCooldownsTempBooster = true;
					break;
				case Constants.Gameplay.PotionTypes.SpearIsEquippedFor5Minutes:
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Spear, true);
					SetSpearMode(true);
					break;
				case Constants.Gameplay.PotionTypes.CooldownsReloadImmediately:
					RefillCooldownsWithFX(gui.TopBar.ActivePotionSprite.transform.position);
					break;
				case Constants.Gameplay.PotionTypes.SingleLightningStrikesFor3Minutes:
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Lightning, true);
					singleLightningStrikesAreActive = true;
					break;
				case Constants.Gameplay.PotionTypes.AllDamage10XFor1Minute:
					player.Damage10XPotionApplied = true;
					if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
					{
						UpdateGUIUpgradesBar();
						UpdateGUIDragonsBar();
					}
					break;
				case Constants.Gameplay.PotionTypes.CoinForEveryHitFor3Minutes:
					currencyRewardForEveryHitIsActive = true;
					break;
				case Constants.Gameplay.PotionTypes.Reward2XForEnemiesFor3Minutes:
					// The multiplier is multiplied rather than assigned, so both reward potions
					// stack: 2x and 10x together give 20x on top of the current value.
					potionEnemyRewardMultiplier *= 2;
					UpdateTotalRewardMultiplier(true);
					break;
				case Constants.Gameplay.PotionTypes.CriticalChance50For30Sec:
					player.Critical50PotionApplied = true;
					break;
				case Constants.Gameplay.PotionTypes.Reward10XForEnemiesFor1Minute:
					potionEnemyRewardMultiplier *= 10;
					UpdateTotalRewardMultiplier(true);
					break;
				case Constants.Gameplay.PotionTypes.FirePotion:
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.Fire, true);
					firePotionIsActive = true;
					StartCoroutine(CreateFireParticlesCoroutine(false));
					break;
				case Constants.Gameplay.PotionTypes.RandomPoisonDropsAfterTapsFor3Minutes:
					randomPoisonDropsAfterTapsIsActive = true;
					break;
				case Constants.Gameplay.PotionTypes.SuperTapDamageAfterTapsFor1Minute:
					superTapDamageAfterTapsIsActive = true;
					break;
				case Constants.Gameplay.PotionTypes.EndlessAttackFor1Minute:
					endlessAttackFromPotionIsActive = true;
					// RapidSlash stays blocked while either this potion is active or rage mode
					// runs with the Adrenaline artefact. && binds tighter than ||.
					powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.RapidSlash, endlessAttackFromPotionIsActive || rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0);
					break;
				case Constants.Gameplay.PotionTypes.BounceBackBossFor1Minute:
					bounceBackFromPotionIsActive = true;
					bounceBackHitCounterFromPotion = 0;
					break;
				case Constants.Gameplay.PotionTypes.DragonHelperUpgrade:
					foreach (KeyValuePair<Constants.Gameplay.DragonHelperTypes, DragonHelperController> pair in dragonHelpersDictionary)
					{
						pair.Value.SetFuryMode(true);
					}
					break;
				// Skull potions have no immediate effect here. They only get a timeout and a list
				// entry below.
				case Constants.Gameplay.PotionTypes.SkullForBoss1:
				case Constants.Gameplay.PotionTypes.SkullForBoss2:
				case Constants.Gameplay.PotionTypes.SkullForBoss3:
					break;
			}
			// This branch runs only when the key is absent, so Add cannot hit a duplicate key.
			potionTimeoutsDictionary.Add(craftedPotion.Type, (overrideTimeout != null ? overrideTimeout.Value : craftedPotion.Duration + Constants.Gameplay.GetPotionTimeBonus(craftedPotion.Type, artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.ExtendedPotionTime])));
			activePotionsList.Add(craftedPotion.Type);
			gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.PotionActivated, craftedPotion.NameData.GetName()));
			// usedPotionsList records each type once, however often it is used.
			if (!usedPotionsList.Contains(craftedPotion.Type))
			{
				usedPotionsList.Add(craftedPotion.Type);
			}
		}
	}

	private void HandleGUIPotionSectionOnNeedToUpdateIngredientButtons()
	{
		// Refreshes the button for every ingredient type, one at a time.
		for (int i = 0; i < Constants.Gameplay.INGREDIENT_TYPES.Length; i++)
		{
			UpdateGUIPotionSectionIngredient(Constants.Gameplay.INGREDIENT_TYPES[i]);
		}
	}

	/// <summary>
	/// A button is enabled only when the ingredient has an entry, the pot is not full, and the
	/// ingredient is not already in the pot. The shown count subtracts the unit in the pot, so
	/// owning 3 with one in the pot shows 2. An entry with amount 0 counts as owned.
	/// </summary>
	private void UpdateGUIPotionSectionIngredient(Constants.Gameplay.IngredientTypes ingredient)
	{
		IngredientButton targetButton = gui.PotionSection.IngredientButtonsDictionary[ingredient];
		bool ownedThisIngredient = ingredientAmountsDictionary.ContainsKey(ingredient);
		bool inRecipe = gui.PotionSection.GetIngredientIsAlreadyInPot(ingredient);
		if (ownedThisIngredient)
		{
			targetButton.SetData((!gui.PotionSection.PotIsFull() && !inRecipe), ingredientAmountsDictionary[ingredient] - (inRecipe ? 1 : 0));
		}
		else
		{
			targetButton.SetData(false, 0);
		}
	}

	private void HandleGUIPotionSectionCreateButtonOnClick()
	{
		// A pot that matches an ingredient group crafts one ingredient of the next tier for
		// diamonds. Otherwise the pot is checked against the potion blueprints.
		Constants.Gameplay.IngredientGroups? ingredientGroup = gui.PotionSection.GetIngredientGroupMatchingType();
		if (ingredientGroup != null)
		{
			Constants.Gameplay.IngredientTypes resultIngredient = Constants.Gameplay.IngredientTypes.Grass;
			BigInteger cost = null;
			// The tiers go Green to Red, Red to Yellow and Yellow to Black. Black sets neither
			// cost nor result, leaving the Grass default and a null cost.
			switch (ingredientGroup.Value)
			{
				case Constants.Gameplay.IngredientGroups.Green:
					resultIngredient = GetMostRareIngredientFromGroup(Constants.Gameplay.IngredientGroups.Red);
					cost = MainManager.Instance.DynamicBalanceData.IngredientCraftRedPrice;
					break;
				case Constants.Gameplay.IngredientGroups.Red:
					resultIngredient = GetMostRareIngredientFromGroup(Constants.Gameplay.IngredientGroups.Yellow);
					cost = MainManager.Instance.DynamicBalanceData.IngredientCraftYellowPrice;
					break;
				case Constants.Gameplay.IngredientGroups.Yellow:
					resultIngredient = GetMostRareIngredientFromGroup(Constants.Gameplay.IngredientGroups.Black);
					cost = MainManager.Instance.DynamicBalanceData.IngredientCraftBlackPrice;
					break;
				case Constants.Gameplay.IngredientGroups.Black:
					break;
			}
			// When diamonds are short, the popup is shown and no state changes, though the
			// tutorial below is still hidden.
			if (cost > diamonds)
			{
				ShowNotEnoughPopup("IngredientCraft", cost);
			}
			else
			{
				diamonds -= cost;
				// The tracked amount is the balance left after the subtraction, not the amount
				// spent.
				MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object>() { { "source", "IngredientCraft" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
				OnDiamondsChangedUpdateUI(DateTime.Now, null);
				// The pot returns a set, so each distinct ingredient loses exactly one unit and
				// the result gains one.
				HashSet<Constants.Gameplay.IngredientTypes> ingredientsInRecipeSet = gui.PotionSection.GetIngredientsInPot();
				foreach (Constants.Gameplay.IngredientTypes ingredient in ingredientsInRecipeSet)
				{
					ingredientAmountsDictionary[ingredient]--;
				}
				ingredientAmountsDictionary[resultIngredient]++;
				IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXIngredients, 1);
				gui.PotionSection.CraftIngredientAndResetRecipe(resultIngredient, cost);
				gui.PotionSection.ResetRecipeSelection();
				// Create and reset availability is recomputed from what is left in the pot after
				// crafting.
				gui.PotionSection.SetCreateAvailable(gui.PotionSection.GetIngredientGroupMatchingType(), gui.PotionSection.GetPotionBlueprintMatchingType(potionsUnlocked), false, (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.Alchemy] > 0));
				gui.PotionSection.SetResetAvailable(!gui.PotionSection.PotIsEmpty(), false);
				MainManager.Instance.Leanplum.Track("ingredientCrafted", new Dictionary<string, object>() { { "ingredientName", resultIngredient.ToString() }, { "ingredientColor", Constants.Gameplay.GetGroupForIngredient(resultIngredient).ToString() }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
				MainManager.Instance.Adjust.Track("vvola1");
				MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.SwordsRingsAndArmorBuy);
			}

			HideTutorial(Constants.Gameplay.TutorialGroups.Alchemy, Constants.Gameplay.TutorialTypes.AlchemyCraft);
		}
		else
		{
			Constants.Gameplay.PotionTypes? craftedPotionType = gui.PotionSection.GetPotionBlueprintMatchingType(potionsUnlocked);
			// At most 5 distinct potions may be active. A new type is refused when 5 are already
			// running, but an already-active type passes because it only extends its time.
			if (craftedPotionType != null && !potionTimeoutsDictionary.ContainsKey(craftedPotionType.Value) && potionTimeoutsDictionary.Count >= 5)
			{
				gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, delegate ()
				{
					gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MaxPotionsWarning, 5.ToString()), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null);
				}));
			}
			else
			{
				// With no matching blueprint, nothing happens. Create and reset are disabled while
				// the potion is made, and the flight starts from the pot-top position the callback
				// supplies.
				if (craftedPotionType != null)
				{
					gui.PotionSection.SetCreateAvailable(null, null, false, (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.Alchemy] > 0));
					gui.PotionSection.SetResetAvailable(false, false);
					gui.PotionSection.CraftPotionAndResetRecipe(craftedPotionType.Value, delegate (Vector3 potTopPosition)
					{
						StartCoroutine(CreatePotionAnimationCoroutine(craftedPotionType.Value, potTopPosition, false));
					});
					MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.PotionUse);

					HideTutorial(Constants.Gameplay.TutorialGroups.Potions, Constants.Gameplay.TutorialTypes.PotionCraft);
				}
			}
		}
	}

	/// <summary>
	/// Sets both busy flags, spins a pooled potion and flare for one second, then flies them to the
	/// top bar. Once they arrive, it returns the sprites to the pool, applies the potion, resets
	/// the recipe and clears the flags.
	/// </summary>
	private IEnumerator CreatePotionAnimationCoroutine(Constants.Gameplay.PotionTypes craftedPotionType, Vector3 sourcePosition, bool potionCreatedFromCoinGhost)
	{
		potionSectionIsBusy = true;
		newPotionIsBeingCreated = true;
		// The scroll is pre-sized only when no potion is active yet.
		if (potionTimeoutsDictionary.Count <= 0)
		{
			gui.TopBar.PreUpdateActivePotionScrollSizeForPotion(craftedPotionType);
		}
		tk2dSprite newPotionSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		newPotionSprite.transform.parent = transform;
		newPotionSprite.transform.position = sourcePosition;
		newPotionSprite.SetSprite(MainManager.Instance.UIAtlas, "potion_" + ((int)craftedPotionType).ToString("00"));
		tk2dSprite newFlareSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		newFlareSprite.transform.parent = newPotionSprite.transform;
		newFlareSprite.transform.localPosition = Vector3.forward * 0.05f;
		newFlareSprite.SetSprite(MainManager.Instance.UIAtlas, "flareNoRetina");
		Transform targetTransform = gui.TopBar.ActivePotionSprite.transform;

		float timer = 0f;
		bool deactivatedPotionSection = false;

		while (true)
		{
			timer += Time.smoothDeltaTime;
			if (!deactivatedPotionSection)
			{
				newFlareSprite.transform.Rotate(Vector3.forward * -160f * Time.smoothDeltaTime);
				if (timer >= 1f)
				{
					deactivatedPotionSection = true;
					// The potions section is closed after one second unless a potion,
					// roulette-potion or alchemy tutorial is active.
					if (gui.GetIfSectionIsShownNow(Constants.UI.SectionTypes.Potions))
					{
						if (activeTutorial == null || (activeTutorial.ObjectA != Constants.Gameplay.TutorialGroups.Potions && activeTutorial.ObjectA != Constants.Gameplay.TutorialGroups.PotionsRoulette && activeTutorial.ObjectA != Constants.Gameplay.TutorialGroups.Alchemy))
						{
							ChangeGUISection(null, false, null);
						}
					}
					// Matching the target's z means the later distance check depends only on x and
					// y.
					newPotionSprite.transform.position = new Vector3(newPotionSprite.transform.position.x, newPotionSprite.transform.position.y, targetTransform.position.z);
					gui.TopBar.SetActivePotionScrollActive(true, activePotionsList, potionTimeoutsDictionary, false);
				}
			}
			else
			{
				Vector3 newPosition = newPotionSprite.transform.position;
				// The progress is t = clamp(timer - 1, 0, 1). x eases with InQuad and y with
				// InQuint, so the path curves. At timer 2, t = 1 and the potion lands on the
				// target. The target position is read every frame.
				newPosition.x = DOVirtual.EasedValue(sourcePosition.x, targetTransform.position.x, Mathf.Clamp((timer - 1f) / 1f, 0f, 1f), Ease.InQuad);
				newPosition.y = DOVirtual.EasedValue(sourcePosition.y, targetTransform.position.y, Mathf.Clamp((timer - 1f) / 1f, 0f, 1f), Ease.InQuint);
				newPotionSprite.transform.position = newPosition;
				// The scale stays 1 until timer 1.5, then drops to 0.66 at timer 2 (1 - 0.34).
				// Over the same span the flare alpha falls from 1 to 0.5.
				newPotionSprite.transform.localScale = new Vector3(Mathf.Clamp(1f - ((timer - 1.5f) / 0.5f) * 0.34f, 0.66f, 1f), Mathf.Clamp(1f - ((timer - 1.5f) / 0.5f) * 0.34f, 0.66f, 1f), newPotionSprite.transform.localScale.z);
				newFlareSprite.transform.Rotate(Vector3.forward * -160f * Time.smoothDeltaTime);
				newFlareSprite.color = new Color(newFlareSprite.color.r, newFlareSprite.color.g, newFlareSprite.color.b, Mathf.Clamp(1f - ((timer - 1.5f) / 0.5f) * 0.5f, 0.5f, 1f));
			}

			// The loop ends once the potion is within 0.01 units of the target; until then it
			// waits one frame per pass.
			if (Vector3.Distance(newPotionSprite.transform.position, targetTransform.position) > 0.01f)
			{
				yield return null;
			}
			else
			{
				break;
			}
		}

		MainManager.Instance.Pool.FinishUsingSprite(newFlareSprite);
		MainManager.Instance.Pool.FinishUsingSprite(newPotionSprite);
		// Coin-ghost potions use CoinGhostMiniPotionLength plus the mini bonus and keep the
		// ingredients. Crafted potions use the default duration and consume their recipe. Both
		// count as original use.
		int? overridePotionDuration = null;
		if (potionCreatedFromCoinGhost)
		{
			overridePotionDuration = MainManager.Instance.DynamicBalanceData.CoinGhostMiniPotionLength + Constants.Gameplay.GetMiniPotionTimeBonus(craftedPotionType, artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.ExtendedPotionTime]);
		}
		ApplyPotion(MainManager.Instance.PotionsDataDictionary[craftedPotionType], true, !potionCreatedFromCoinGhost, overridePotionDuration);
		// The recipe is cleared only after the potion is applied. The busy flags are released
		// last, after the scroll update.
		gui.PotionSection.ResetRecipeSelection();
		gui.PotionSection.ResetRecipe(true);
		gui.TopBar.UpdateActivePotionScroll(activePotionsList, potionTimeoutsDictionary);
		potionSectionIsBusy = false;
		newPotionIsBeingCreated = false;
	}

	/// <summary>
	/// Returns the group's ingredient with the lowest owned count, treating a missing entry as 0.
	/// On a tie, each later candidate replaces the current pick about half the time, so with three
	/// tied the odds are roughly 1/4, 1/4 and 1/2.
	/// </summary>
	private Constants.Gameplay.IngredientTypes GetMostRareIngredientFromGroup(Constants.Gameplay.IngredientGroups group)
	{
		Constants.Gameplay.IngredientTypes[] ingredientArray = Constants.Gameplay.GetIngredientGroupArray(group);
		int ingredientAmount = int.MaxValue;
		Constants.Gameplay.IngredientTypes resultIngredient = ingredientArray[0];
		for (int i = 0; i < ingredientArray.Length; i++)
		{
			int ownedAmount = (!ingredientAmountsDictionary.ContainsKey(ingredientArray[i]) ? 0 : ingredientAmountsDictionary[ingredientArray[i]]);
			if (ownedAmount < ingredientAmount || (ownedAmount == ingredientAmount && UnityEngine.Random.value <= 0.5f))
			{
				ingredientAmount = ownedAmount;
				resultIngredient = ingredientArray[i];
			}
		}
		return resultIngredient;
	}

	/// <summary>
	/// Empties the pot and selection, then recomputes create and reset availability in the same way
	/// as after an ingredient craft.
	/// </summary>
	private void HandleGUIPotionSectionResetButtonOnClick()
	{
		gui.PotionSection.ResetRecipe(false);
		gui.PotionSection.ResetRecipeSelection();
		gui.PotionSection.SetCreateAvailable(gui.PotionSection.GetIngredientGroupMatchingType(), gui.PotionSection.GetPotionBlueprintMatchingType(potionsUnlocked), false, (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.Alchemy] > 0));
		gui.PotionSection.SetResetAvailable(!gui.PotionSection.PotIsEmpty(), false);
	}
}
