/*
 * Turns the end of a boss fight and the closing of reward windows into queued overlay steps,
 * rewards and UI refreshes on the shared gameplay state. BossHitFinishedCallback branches on the
 * hit result: a defeated normal boss may show an unlock reward, a mega boss with lives left
 * becomes a weaker ghost and pays coins and skulls, and a mega boss on its last life is cleared
 * through CheckAndPerformAutoClearLandsIfNeeded. Most steps are enqueued on the top overlay, so
 * they run in the order they are queued rather than at once. The reward handlers start one collect
 * animation per currency or ingredient, count them down as they finish, and only then refresh
 * artefact hints and close the active overlay entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ScottGarland;
using UnityEngine;
using DG.Tweening;
using Constants;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {

	/// <summary>
	/// Runs once a hit on a boss has finished animating; only Defeated changes any state, the other
	/// two results fall through untouched. When forceCompleteAnimations is set, the mega boss path
	/// uses a 0.05 s block instead of 0.8 s, so queued steps run almost at once.
	/// </summary>
	private void BossHitFinishedCallback(BossController bossTarget, Constants.Enemy.HitResults hitResult, bool forceCompleteAnimations) {
		switch (hitResult) {
			case Constants.Enemy.HitResults.NoResult: {
				//Nothing to do here
				break;
			}
			case Constants.Enemy.HitResults.Injured: {
				//Nothing to do here
				break;
			}
			case Constants.Enemy.HitResults.Defeated: {
				// Marks the boss as encountered; bosses without a tag are not recorded.
				if (bossTarget.EnemyTag != null) {
					enemiesEncounteredDictionary[bossTarget.EnemyTag] = true;
				}
				if(!bossTarget.IsMega) {
					#pragma warning disable 414
					Constants.Gameplay.UnlockableTypes? unlockable = null;
					Constants.Gameplay.PowerupTypes? powerup = null;
					#pragma warning restore 414
					// A reward is offered only if the balance table maps this boss level to an
					// unlockable for the current mega boss level.
					if(MainManager.Instance.DynamicBalanceData.GetBossUnlocksDictionary(actualMegabossLevel).ContainsKey(bossLevel)) {
						unlockable = MainManager.Instance.DynamicBalanceData.GetBossUnlocksDictionary(actualMegabossLevel)[bossLevel];
						powerup = unlockable.Value.ConvertUnlockableToPowerup();
						// The reward is dropped when the player already has it: an open equipment
						// or potions section, an unlocked horse, or a powerup that is already
						// unlocked. An unlockable that converts to no powerup is only checked
						// against the three sections.
						if (unlockable.Value == Constants.Gameplay.UnlockableTypes.EquipmentSection && unlockable != null && equipmentIsAvailable
							|| unlockable.Value == Constants.Gameplay.UnlockableTypes.PotionsSection && unlockable != null && potionsAreAvailable
							|| unlockable.Value == Constants.Gameplay.UnlockableTypes.Horse && unlockable != null && horseUnlocked
							|| powerup != null && powerupManager.GetIfPowerupIsUnlocked(powerup.Value)) {

							unlockable = null;
						}
					}
					// With a reward left, the powerup bar is advanced first, then a short block
					// switches to the gameplay section and fills the reward window, and the window
					// itself is queued next, so the data is set before it opens.
					if(unlockable.HasValue) {
						gui.GameplayBar.SetNextPowerupDataAfterBossKilled(forceCompleteAnimations);
						gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(0.05f, null,
							() => {
								ChangeGUISection(null, true, gameplayBarType : Constants.UI.GameplayBarTypes.Gameplay);
								gui.TopGUIOverlay.BossRewardGetWindow.SetData(unlockable);
							}));
						gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.BossRewardGetWindow));
					}
					else {
						// With no reward, the after-boss coroutine starts only once the powerup
						// bar has finished updating, through its callback.
						gui.GameplayBar.SetNextPowerupDataAfterBossKilled(forceCompleteAnimations, ()=> StartCoroutine(AfterBossCoroutine(null)));
					}
				}
				else {
					// Keeps the number of lives the mega boss had at the moment of this defeat.
					newMegaBossOrGhostBeaten = megaBoss.Lives;
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(forceCompleteAnimations ? 0.05f : 0.8f, null,
						() => {
							ChangeGUISection(null, true, gameplayBarType : Constants.UI.GameplayBarTypes.Gameplay);
							// On the final life the map opens right away, ahead of the clearing
							// sequence queued further down.
							if (megaBoss.Lives <= 1) {
								OpenMapSection(forceCompleteAnimations, true);
							}
						},
						() => {
							// The interstitial is skipped once ads are removed and while lives are
							// still at or one below the starting count. With 5 starting lives it
							// shows only at 3 lives or fewer.
							if (!MainManager.Instance.RemoveAdsPurchased && megaBoss.Lives < Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - 1) {
								MainManager.Instance.Ads.ShowInterstitial();
							}
						}));
					if (megaBoss.Lives > 1) {
						// Inside this branch lives are above 1, so the ghost currency coefficient
						// is the one applied to the mini boss coin reward before the total
						// multiplier. A result that rounds to 0 is raised to 1 so a ghost always
						// pays something.
						BigInteger megaBossReward = (miniCoinsReward.MultiplyBigIntegerByFloat(megaBoss.Lives > 1 ? MainManager.Instance.DynamicBalanceData.MegaBossGhostCurrencyCoefficient : MainManager.Instance.DynamicBalanceData.MegaBossCurrencyCoefficient)) * totalRewardMultiplier;
						if(megaBossReward == 0) {
							megaBossReward = 1;
						}
						// Skulls are the base illusion amount plus one increment per world after
						// the first, plus the artefact bonus. In world 3 that is base + 2 ×
						// increment + bonus.
						BigInteger skullsReward = MainManager.Instance.DynamicBalanceData.SkullsForIllusion + (worldLevel - 1) * MainManager.Instance.DynamicBalanceData.SkullsRebornIncrement + Constants.Gameplay.GetMegabossSkullsBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]);
						// Ghost number is starting lives minus current lives plus one, so with 5
						// starting lives a boss at 5 lives is ghost 1 and one at 4 lives is ghost
						// 2.
						string megaBossGhostSkeletonNameEntry = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MegaBossGhost, MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel), (Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - megaBoss.Lives + 1).ToString());
						// The amounts are computed now and captured, so the reward window shows
						// the same numbers that the later step adds to the balances.
						gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(0.05f, null,
							() => {
								gui.TopGUIOverlay.BossRewardGetWindow.SetData(megaBossReward, skullsReward);
							}));
						gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.BossRewardGetWindow));
						// Runs after the reward window has closed: it respawns the boss with one
						// life fewer and the same initial health, pays out and refreshes every
						// indicator that depends on lives or currency.
						gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(0.05f, null,
							() => {
							MainManager.Instance.Leanplum.Track("ghostKilled", new Dictionary<string, object>(){ 
									{ "ghostName" , MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MegaBossGhost, MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel), (Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - megaBoss.Lives + 1).ToString())},
									{ "ghostNumber" , Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - megaBoss.Lives + 1 },
									{ "playerLevel" , upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
								});
							MainManager.Instance.Adjust.Track("a72t78");
								megaBoss.Hide();
								megaBoss.InitMegaBoss(megaBossLevel, megaBoss.Lives - 1, megaBoss.InitialHealth, false);
								coins += megaBossReward;
								MainManager.Instance.Leanplum.Track("coinsEarn", new Dictionary<string, object>(){
									{"source" , "MegaBoss"},
									{"amount" , coins.ConvertBigIntegerToUlong()},
									{ "playerLevel" , upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
								});
								IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, megaBossReward);
								OnCoinsChangedUpdateUI(DateTime.Now);
								skulls += skullsReward;
								OnSkullsChangedUpdateUI(DateTime.Now);
								LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 1, true);
								// A new golden dragon time is picked only if the stored one is
								// already due. The random interval is cut by the artefact
								// percentage, so 600 s with a 0.2 bonus becomes 480 s.
								if (coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0) {
									coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f - Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency])));
								}
								UpdateAtLeastOneArtefactIsAvailable();
								// The flag is cleared before UpdateArtefactsExclamation, so the
								// exclamation is recomputed against the new skull balance.
								recheckedArtefactsAfterSkullsChanged = false;
								UpdateArtefactsExclamation();
								gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
							gui.GameplayBar.SetArtefactsEnabled(actualMegabossLevel, bossLevel);
								// Achievement and artefact banners appear once the player is past
								// world 1, past the first mega boss, or has taken at least one of
								// its lives.
								gui.AchievementsSection.SetBannerEnabled(worldLevel > 1 || megaBossLevel > 1 || megaBoss.Lives < Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel));
						gui.ArtefactsSection.SetBannerEnabled(worldLevel > 1 || megaBossLevel > 1 || megaBoss.Lives < Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel));
							gui.TopBar.SetMapExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
							gui.GameplayBar.SetUpgradesExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
							gui.UpgradesBar.NextWorldItem.SetData(worldLevel, megaBossLevel, megaBoss.Lives);
							ShowTutorialGroup(Constants.Gameplay.TutorialGroups.FirstArtefactBuy);
							}));
					}
					else {
						#pragma warning disable 429
					// Last life: analytics are sent, then the boss is hidden and its lives set to
					// 0. That assignment must come before the clearing check, which acts only when
					// lives are 0 or fewer.
					gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(0.05f, null,
						() => {
							MainManager.Instance.SendBetaTestStats(worldLevel, megaBossLevel, upgradeLevelsDictionary, upgradeOffsetsDictionary, minutesPlayed);
							MainManager.Instance.Leanplum.Track("megaBossKilled", new Dictionary<string, object>() { 
									{ "bossName", MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel) },
									{ "bossNumber", actualMegabossLevel },
									{ "bossType", "Mega" },
									{ "playerLevel" , upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
								});

							if (actualMegabossLevel == 1) {
								MainManager.Instance.Leanplum.Track("killedFirstMegaboss", new Dictionary<string, object>(){
									{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
								});
							}
							else if (actualMegabossLevel == 5) {
								MainManager.Instance.Leanplum.Track("killedFifthMegaboss", new Dictionary<string, object>(){
									{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
								});
							}
							else if (actualMegabossLevel == 10) {
								MainManager.Instance.Leanplum.Track("killedTenthMegaboss", new Dictionary<string, object>(){
									{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
								});
							}

							MainManager.Instance.Adjust.Track("e8843y");
							
								megaBoss.Hide();
								megaBoss.Lives = 0;
								CheckAndPerformAutoClearLandsIfNeeded();
						}));
					#pragma warning restore 429
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Does nothing unless the mega boss is out of lives and the kingdom's lands are not yet marked
	/// cleared. It queues a 0.75 s block that opens the map, then a block as long as the flash
	/// sequence plus 0.05 s, so input stays blocked until the sequence ends.
	/// </summary>
	private void CheckAndPerformAutoClearLandsIfNeeded() {
		if (megaBoss.Lives <= 0 && !kingdomLandsCleared) {
			gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(0.75f, null,
					() => {
						if (!gui.GetIfSectionIsShownNow(Constants.UI.SectionTypes.Map)) {
							OpenMapSection(true, true);
						}
					}));
			// The sequence lasts 4 s while the mega boss level is below the reset threshold,
			// leaving a pause before moving to the next kingdom; from the threshold on it lasts 3
			// s, exactly when the flash has faded.
			float length = megaBossLevel < MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses ? 4 : 3;
				gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsBlockScreen(length + 0.05f, null,
						() => {
							tk2dSprite fullScreenFlashSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
							fullScreenFlashSprite.gameObject.SetActive(true);
							fullScreenFlashSprite.transform.parent = gui.MapSection.transform;
							fullScreenFlashSprite.transform.localPosition = new Vector3(0, 0, -20);
							fullScreenFlashSprite.SetSprite(MainManager.Instance.UIAtlas, "whiteSquare");
							// Scales the white square so its bounds match the camera rectangle,
							// covering the whole screen; it starts fully transparent.
							fullScreenFlashSprite.scale = new Vector2(MainManager.Instance.GlobalCameraRect.size.x / fullScreenFlashSprite.GetBounds().size.x, MainManager.Instance.GlobalCameraRect.size.y / fullScreenFlashSprite.GetBounds().size.y);
							fullScreenFlashSprite.color = new Color(1, 1, 1, 0);

							tk2dSprite flareSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
							flareSprite.transform.parent = gui.MapSection.transform;
							// The flare sits just behind the current mega boss item on the map and
							// starts at zero scale.
							flareSprite.transform.position = gui.MapSection.GetCurrentMegabossItem(megaBossLevel).transform.position + Vector3.forward * 0.01f;
							flareSprite.transform.localScale = new Vector3(0, 0, 1);
							flareSprite.SetSprite(MainManager.Instance.UIAtlas2, "flareYellow");

							Sequence s = DOTween.Sequence();
							// From 0 to 1 s the flash fades in while the flare grows to 10×. At 1
							// s the flare goes back to the pool and the map shows the new progress
							// under full white, then from 1 to 3 s the flash fades out.
							s.Insert(0, DOTween.ToAlpha(()=> fullScreenFlashSprite.color, newColor=> fullScreenFlashSprite.color = newColor, 1, 1).SetEase(Ease.InQuad));
							s.Insert(0, flareSprite.transform.DOScale(new Vector3(10, 10, 1), 1).SetEase(Ease.Linear));
							s.InsertCallback(1, () => {
								MainManager.Instance.Pool.FinishUsingSprite(flareSprite);
								// Progress is shown with the mega boss at full starting lives and
								// the bonus skulls from the artefact level.
								gui.MapSection.SetPlayerProgress(bossLevel, megaBossLevel, Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel), 0, true, true, worldLevel, Constants.Gameplay.GetMegabossSkullsBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]));
							});
							s.Insert(1, DOTween.ToAlpha(() => fullScreenFlashSprite.color, newColor => fullScreenFlashSprite.color = newColor, 0, 2).SetEase(Ease.InQuad));
							// Runs at the end of the sequence, 3 or 4 s, and returns the flash
							// sprite before deciding what comes next.
							s.InsertCallback(length, () => {
								MainManager.Instance.Pool.FinishUsingSprite(fullScreenFlashSprite);
								#pragma warning disable 429
								MainManager.Instance.Leanplum.Track("kingdomFreed", new Dictionary<string, object>(){ 
									{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
								});
								MainManager.Instance.Adjust.Track("eyw1a7");
								#pragma warning restore 429
								// Below the reset threshold the player moves straight on to the
								// next kingdom. Otherwise the lands stay cleared here, which also
								// stops this method from running again.
								if (megaBossLevel < MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses) {
									TravelToNextKingdom(false);
								}
								else {
									kingdomLandsCleared = true;
									// Only in world 1 does an aura pulse over the armor button: it
									// fades up to 0.75 alpha in 0.25 s while shrinking to zero
									// over 0.75 s, then goes back to the pool.
									if (worldLevel == 1) {
										tk2dSprite aura = MainManager.Instance.Pool.GetNextDynamicSprite();
										aura.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
										aura.transform.parent = gui.MapSection.transform;
										aura.transform.position = gui.MapSection.ArmorButton.transform.position - Vector3.forward * 5;
										aura.transform.localScale = new Vector3(100, 100, 1);
										aura.color = new Color(0, 0.69f, 1, 0);
										aura.scale = new Vector3(4, 4, 1);
										DOTween.ToAlpha(() => aura.color, newColor => aura.color = newColor, 0.75f, 0.25f).SetEase(Ease.OutCubic);
										aura.transform.DOScale(new Vector3(0, 0, aura.transform.localScale.z), 0.75f).SetEase(Ease.OutCubic).OnComplete(() => {
											MainManager.Instance.Pool.FinishUsingSprite(aura);
										});
									}
									gui.MapSection.SetArmorAvailable(worldLevel, megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
									gui.TopBar.SetMapExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
									gui.GameplayBar.SetUpgradesExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
									gui.UpgradesBar.NextWorldItem.SetData(worldLevel, megaBossLevel, megaBoss.Lives);
									if (coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0) {
										coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f - Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency])));
									}
									LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 1, true);
								}
							});
						}));
		}
	}

	/// <summary>
	/// Handles the collect press on the advanced reward window. The OK button is hidden first so a
	/// second press can't start another payout while the animations run.
	/// </summary>
	private void HandleGUIAdvancedRewardGetWindowOnGetReward(AdvancedRewardWindow.Types type, bool accepted, Vector3 diamondsPosition, Vector3 coinsPosition, Vector3 skullsPosition, Vector3 ingredientPosition) {
		gui.TopGUIOverlay.AdvancedRewardGetWindow.HideOKButton();
		switch (type) {
			case AdvancedRewardWindow.Types.NewKingdomReward: {
				// The coroutine gets the skull amount as its own parameter, so clearing the field
				// right after does not change what it pays out.
				StartCoroutine(HandleGUINewKingdomRewardGetWindowOnGetRewardCoroutine(coinsPosition, diamondsPosition, skullsPosition, ingredientPosition, newKingdomSkullsReward));
				newKingdomSkullsReward = default(BigInteger);
				break;
			}
			case AdvancedRewardWindow.Types.StarterPackCollect: {
				// The pack contents come from the last purchase recorded under the starter pack
				// product id; the mega pack case below does the same with its own id.
				StartCoroutine(HandleGUIInAppPackRewardGetWindowOnGetRewardCoroutine(coinsPosition, diamondsPosition, skullsPosition, ingredientPosition, (InAppPackPurchaseData)MainManager.Instance.Billing.TryToGetLastPurchasedProduct("com.branelio.tapknight.starterpack")));
				break;
			}
			case AdvancedRewardWindow.Types.MegaPackCollect: {
				StartCoroutine(HandleGUIInAppPackRewardGetWindowOnGetRewardCoroutine(coinsPosition, diamondsPosition, skullsPosition, ingredientPosition, (InAppPackPurchaseData)MainManager.Instance.Billing.TryToGetLastPurchasedProduct("com.branelio.tapknight.megapack")));
				break;
			}
		}
	}

	/// <summary>
	/// Waits for 11 animations, three currencies and eight ingredients. Each completion callback
	/// counts one down.
	/// </summary>
	private IEnumerator HandleGUIInAppPackRewardGetWindowOnGetRewardCoroutine(Vector3 coinsPosition, Vector3 diamondsPosition, Vector3 skullsPosition, Vector3 ingredientPosition, InAppPackPurchaseData inAppStarterPack) {
		int operationsLeft = 11;
		StartCoroutine(CollectCurrencyByParts(coinsPosition, true,
			() => {
				operationsLeft--;
			}, Constants.Gameplay.CurrencyTypes.Coins, inAppStarterPack.Coins, "InAppPurchase", null, null, 10, 0.05f, null, null, null, null, false, coins - inAppStarterPack.Coins, true));
		StartCoroutine(CollectCurrencyByParts(diamondsPosition, true,
			() => {
				operationsLeft--;
			}, Constants.Gameplay.CurrencyTypes.Diamonds, inAppStarterPack.Diamonds, "InAppPurchase", null, null, 10, 0.05f, null, null, null, null, false, diamonds - inAppStarterPack.Diamonds, true));
		StartCoroutine(CollectCurrencyByParts(skullsPosition, true,
			() => {
				operationsLeft--;
			}, Constants.Gameplay.CurrencyTypes.Skulls, inAppStarterPack.Skulls, "InAppPurchase", null, null, 10, 0.05f, null, null, null, null, false, skulls - inAppStarterPack.Skulls, true));
		// Eight ingredients start 0.05 s apart, cycling through the ingredient groups by index and
		// picking a random ingredient from each.
		for (int i = 0; i < 8; i++) {
			Constants.Gameplay.IngredientGroups group = Constants.Gameplay.INGREDIENT_GROUPS[i % Constants.Gameplay.INGREDIENT_GROUPS.Length];
			CollectIngredientWithDynamicUI(ingredientPosition, true,
				() => {
					operationsLeft--;
				}, group.GetRandomIngredientFromGroup(), 8 - i, false);
			yield return new WaitForSecondsRealtime(0.05f);
		}
		#pragma warning disable 162
		// Polls in real time, so a changed time scale doesn't stall it. The do-while always waits
		// at least once, even if every animation has already finished.
		do {
			yield return new WaitForSecondsRealtime(0.05f);
		} while (operationsLeft > 0);
		#pragma warning restore 162
		
		// Only after every animation has finished are the tutorial highlights switched off, the
		// artefact hints recomputed and the overlay entry removed.
		gui.TopBar.SetInAppsButtonTutorialMode(false);
		gui.GameplayBar.SetArtefactsButtonTutorialMode(false);
		gui.GameplayBar.SetPotionsButtonTutorialMode(false);
		UpdateAtLeastOneArtefactIsAvailable();
		recheckedArtefactsAfterSkullsChanged = false;
		UpdateArtefactsExclamation();
		gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
		gui.TopGUIOverlay.RemoveActiveParams();
	}

	/// <summary>
	/// In the first kingdom, mega boss level 1, no coins are given, so three animations are counted
	/// instead of four.
	/// </summary>
	private IEnumerator HandleGUINewKingdomRewardGetWindowOnGetRewardCoroutine(Vector3 coinsPosition, Vector3 diamondsPosition, Vector3 skullsPosition, Vector3 ingredientPosition, BigInteger newKingdomSkullsRewardCopy) {
		int operationsLeft = megaBossLevel == 1 ? 3 : 4;
		BigInteger diamondsCopy = null;
		if (megaBossLevel != 1) {
			StartCoroutine(CollectCurrencyByParts(coinsPosition, true,
				() => {
					operationsLeft--;
				}, Constants.Gameplay.CurrencyTypes.Coins, miniCoinsReward * MainManager.Instance.DynamicBalanceData.NextKingdomRewardCoinsMultiplier, "KingdomComplete", null, null, 10, 0.05f));
			// Past the first kingdom, diamonds are the skull reward times a multiplier, so 20
			// skulls with a multiplier of 3 give 60 diamonds. In the first kingdom diamonds equal
			// the skull reward.
			diamondsCopy = newKingdomSkullsRewardCopy * MainManager.Instance.DynamicBalanceData.NextKingdomRewardDiamondsMultiplier;
		}
		else {
			diamondsCopy = newKingdomSkullsRewardCopy;
		}
		StartCoroutine(CollectCurrencyByParts(diamondsPosition, true,
			() => {
				operationsLeft--;
			}, Constants.Gameplay.CurrencyTypes.Diamonds, diamondsCopy, "KingdomComplete", null, null, 10, 0.05f));
		StartCoroutine(CollectCurrencyByParts(skullsPosition, true,
			() => {
				operationsLeft--;
			}, Constants.Gameplay.CurrencyTypes.Skulls, newKingdomSkullsRewardCopy, "KingdomComplete", null, null, 10, 0.05f));
		// The kingdom ingredient reward adds one more counted animation.
		CollectIngredientWithDynamicUI(ingredientPosition, true,
			() => {
				operationsLeft--;
			}, newKingdomIngredientReward, 0, true);

		#pragma warning disable 162
		do {
			yield return new WaitForSecondsRealtime(0.05f);
		} while (operationsLeft > 0);
		#pragma warning restore 162
		
		gui.TopBar.SetInAppsButtonTutorialMode(false);
		gui.GameplayBar.SetArtefactsButtonTutorialMode(false);
		gui.GameplayBar.SetPotionsButtonTutorialMode(false);
		UpdateAtLeastOneArtefactIsAvailable();
		recheckedArtefactsAfterSkullsChanged = false;
		UpdateArtefactsExclamation();
		gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
		// Analytics get the diamond and skull amounts as long values, once the animations are
		// done.
		MainManager.Instance.Gow.Acquire("diamonds", diamondsCopy.ConvertBigIntegerToLong(), "newKingdom", 1, "nodata");
		MainManager.Instance.Gow.Acquire("skulls", newKingdomSkullsRewardCopy.ConvertBigIntegerToLong(), "newKingdom", 1, "nodata");
		gui.TopGUIOverlay.RemoveActiveParams();
	}

}
