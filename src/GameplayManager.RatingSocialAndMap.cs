/*
 * Handles the gameplay manager's GUI events for the rating, map, armor, social and advanced
 * sections, plus developer cheat buttons. Most handlers switch views through ChangeGUISection and
 * queue popups on the top overlay; each popup's lambda fills in the window's texts when the
 * overlay shows it. Rating works on two stat dictionaries. actualStatsDictionary holds the live
 * values and displayedStatsDictionary catches up when a stat item is tapped. The gap between them,
 * scaled by balance coefficients, becomes rating points and star rewards. Friend rewards live in
 * facebookFriendRewardsDictionary, and availableFBFriendRewardsHashset caches which friends have a
 * nonzero reward so the map section can show its social flare.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ScottGarland;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
	#region GUI event handling
	
	/// <summary>
	/// Handles the GUI advanced section cheat treasures button on click.
	/// </summary>
	void HandleGUIAdvancedSectionCheatTreasuresButtonOnClick()
	{
		// Returns to the gameplay view first, as every cheat handler here does, so the granted
		// result is visible.
		ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
		
		// Nothing is granted until the treasure horse is unlocked; the view change above still
		// happens.
		if(horseUnlocked)
		{
			// Grants a quarter of capacity, capped by the free room. For example, with
			// maxTreasures 100 and treasures 90, 100 / 4 = 25 is clamped to 10; with treasures at
			// 100 the reward is 0.
			int treasuresReward = Mathf.Clamp(maxTreasures / 4, 0, maxTreasures - treasures);
			treasures += treasuresReward;
			lastTreasureIncomeDate = DateTime.UtcNow;
			OnTreasuresChangedUpdateUI(DateTime.Now, int.MinValue);
			// The achievement is credited with the amount actually added, not with the unclamped
			// quarter.
			treasureHorse.Reset();
			IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXTreasures, treasuresReward);
			
			ShowTutorialGroup(Constants.Gameplay.TutorialGroups.TreasureChest);
		}
	}
	
	/// <summary>
	/// Handles the GUI advanced section cheat go to ghost button on click.
	/// </summary>
	void HandleGUIAdvancedSectionCheatGoToGhostButtonOnClick()
	{
		ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
		StartCoroutine(CleanWayToGhostCoroutine());
	}
	
	/// <summary>
	/// Handles the GUI advanced section cheat beat monsters button on click.
	/// </summary>
	void HandleGUIAdvancedSectionCheatBeatMonstersButtonOnClick()
	{
		ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
		
		// The kill achievement gets 500 no matter what the active objective is.
		IncrementAchievement(Constants.Gameplay.AchievementTypes.KillXMonsters, 500);
		// Objective progress only moves for the two kill-count objective types.
		if(activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear ||
			activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear)
		{
			// A completed objective is not pushed further, so its boss is not launched again from
			// here.
			if(!activeObjective.IsCompleted())
			{
				activeObjective.CurrentValue += 500;
				gui.TopBar.SetObjectiveCooldownValue(activeObjective.GetProgressPercentage());
				
				// The kill counter text is only rewritten during the first boss of the first
				// megaboss while that boss has not been rushed. In every other case the top bar
				// string is left unchanged.
				if(actualMegabossLevel == 1 && bossLevel == 1 && !boss.AlreadyRushed)
				{
					gui.TopBar.SetObjectiveString(MainManager.Instance.GlobalLocalization.GetEntryWithParams(
						LocalizationManager.Entries.KillMonsters, new string[] {
							activeObjective.CurrentValue.ToString(),
							activeObjective.TargetValue.ToString() } ));
				}
				
				// Completion is checked again after the +500, so the matching boss launches at
				// once. For example, current 480 of target 500 becomes 980 and LaunchBoss runs.
				if(activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear &&
					activeObjective.IsCompleted())
				{
					LaunchBoss(false, false);
				}
				else if(activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear &&
					activeObjective.IsCompleted())
				{
					LaunchMegaBoss(false, false);
				}
			}
		}

		// The cheat also shortens the potion research countdown by 500 kills, floored at zero. For
		// example, 300 becomes -200, which is reset to 0.
		if(potionsAreAvailable && !potionResearchStarted && potionsResearchAvailableCounter > 0)
		{
			potionsResearchAvailableCounter -= 500;
			if(potionsResearchAvailableCounter < 0)
			{
				potionsResearchAvailableCounter = 0;
			}
			// The potion research item is only refreshed when the potion section is in the GUI
			// queue.
			if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
				gui.PotionSection.ResearchItem.SetData(potionsResearchAvailableCounter, potionResearchStarted, default(TimeSpan), 0, potionsUnlocked);
			gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);
		}

		// The same 500-kill shortcut applies to the next dragon unlock. The nullable type is
		// checked first so the cast below cannot fail.
		if(nextDragonUpgradeTypeToUnlock != null && !monstersLeftForNextDragonUnlock.IsZero)
		{
			monstersLeftForNextDragonUnlock -= 500;
			if(monstersLeftForNextDragonUnlock < 0)
			{
				monstersLeftForNextDragonUnlock = 0;
			}
			// Both the predictor entry and the gameplay bar get the clamped countdown so they stay
			// in agreement.
			dragonUpgradePredictorsDictionary[(Constants.Gameplay.UpgradeTypes)nextDragonUpgradeTypeToUnlock].SetMonstersLeftToUnlock(monstersLeftForNextDragonUnlock, true);
			gui.GameplayBar.SetDragonsUnlockProgress(monstersLeftForNextDragonUnlock, nextDragonUpgradeTypeToUnlock);
		}
	}
	
	/// <summary>
	/// Handles the GUI section back button on click.
	/// </summary>
	void HandleGUISectionsBackButtonOnClick()
	{
		ChangeGUISection(null, false, null);
	}
	
	/// <summary>
	/// Handles the GUI rating section close button on click.
	/// </summary>
	void HandleGUIRatingSectionCloseButtonOnClick()
	{
		// After closing the rating view, pending megaboss or ghost effects play unless the Stats
		// tutorial is active. In that case the pending value is kept for OpenMapSection to play
		// later.
		ChangeGUISection(null, false, null);
		if(newMegaBossOrGhostBeaten != null)
		{
			if(activeTutorial == null || activeTutorial.ObjectA !=
				Constants.Gameplay.TutorialGroups.Stats)
			{
				gui.MapSection.OnMegaBossKilledEffects(megaBossLevel,
					Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel),
					(int)newMegaBossOrGhostBeaten, false);
				newMegaBossOrGhostBeaten = null;
			}
		}
		if(!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.CloseMap))
		{
			// The prompt comes after 5 seconds of scaled time, because ignoreTimeScale is false.
			// The id lets other code kill the tween by name before it fires.
			DOVirtual.DelayedCall(5f, () =>
				{
					ShowTutorialGroup(Constants.Gameplay.TutorialGroups.CloseMap);
				}, false).SetId("closeMapTutor");
		}
	}
	
	/// <summary>
	/// Handles the GUI rating section on stat item touched.
	/// </summary>
	/// <param name="target">Target.</param>
	void HandleGUIRatingSectionOnStatItemTouched(StatItem target)
	{
		
		// BigInteger division truncates, so a star only appears once the gap reaches one full
		// coefficient. For example, gap 250 with coefficient 100 gives 2 and passes; gap 99 gives
		// 0 and nothing is collected.
		if((actualStatsDictionary[target.Type] - displayedStatsDictionary[target.Type]) / MainManager.Instance.DynamicBalanceData.RatingStarAppearCoefficients[target.Type] > 0)
		{
			// The whole gap is converted, including the part below a full coefficient, so in the
			// 250 example all 250 count.
			BigInteger totalDifference = actualStatsDictionary[target.Type] - displayedStatsDictionary[target.Type];
			// The displayed value catches up to the actual one, so this stat's gap becomes zero.
			displayedStatsDictionary[target.Type] =  actualStatsDictionary[target.Type] * 1; 

			// The rating before the increase is kept so star thresholds can be tested as crossings
			// and the counter can animate from it.
			BigInteger preIncrementRating = totalRating * 1;
			// Gain equals gap × rating coefficient × (artefact level + 1). For example, 250 × 2 ×
			// (1 + 1) = 1000.
			totalRating += totalDifference * MainManager.Instance.DynamicBalanceData.RatingCoefficients[target.Type] * (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleRatingFromStars] + 1);
			BigInteger postIncrementRating = totalRating * 1;
			
			// The old index marks where the newly earned stars start, for the visual loop in the
			// callback.
			int oldTotalRatingTargetIndex = totalRatingTargetIndex;
			// Searching for newly reached rating stars
			for(int i = totalRatingTargetIndex; i < MainManager.Instance.DynamicBalanceData.RatingScoresForStars.Count; i++)
			{
				// A star is earned only when this increase crosses its threshold. The loop stops
				// at the first threshold not crossed. For example, pre 900 and post 1900 with
				// thresholds 1000 and 2000: star 1 is earned, index becomes 1, and the loop breaks
				// at 2000.
				if(preIncrementRating < MainManager.Instance.DynamicBalanceData.RatingScoresForStars[i] &&
					postIncrementRating >= MainManager.Instance.DynamicBalanceData.RatingScoresForStars[i])
				{
					totalRatingTargetIndex = i + 1;
					diamonds += MainManager.Instance.DynamicBalanceData.DiamondsRewardForStars[i];
					// The reported amount is the diamond balance after the reward, sent with the
					// hero level.
					MainManager.Instance.Leanplum.Track("diamondsEarn", new Dictionary<string, object>(3) {
						{ "source", "Rating" },
						{ "amount", Utils.ConvertBigIntegerToUlong(diamonds) },
						{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } } );

					// Star numbers are reported one-based, so index i is star i + 1.
					MainManager.Instance.Leanplum.Track("ratingStarUnlocked", new Dictionary<string, object>(1) {
						{ "starsNumber", i + 1 } } );
					MainManager.Instance.Adjust.Track ("emefdb");
				}
				else break;
			}
			
			// Captured now because the callback runs after the star animation, by which time the
			// field may have changed.
			int totalRatingTargetIndexCopy = totalRatingTargetIndex;
			// Once the stars reach their target, the rating counter animation restarts and the
			// star icons for each newly crossed threshold are created.
			gui.RatingSection.StatItemsDictionary[target.Type].SendStarsToTarget(() =>
				{
					// Only one counting animation runs at a time. The previous one is stopped on
					// the same component that started it.
					if(setRatingSectionRatingCoroutine != null)
					{
						gui.RatingSection.StopCoroutine(setRatingSectionRatingCoroutine);
						setRatingSectionRatingCoroutine = null;
					}
					setRatingSectionRatingCoroutine = gui.RatingSection.StartCoroutine(
						SetRatingSectionRatingCoroutine(target.Type, preIncrementRating, postIncrementRating, totalDifference));
					if(oldTotalRatingTargetIndex != totalRatingTargetIndex)
					{
						for(int i = oldTotalRatingTargetIndex; i < totalRatingTargetIndexCopy; i++)
						{
							gui.RatingSection.CreateRatingStarWithEffects(i);
						}
					}
				});
			// Clears this item's badge, matching the zero gap set above.
			gui.RatingSection.StatItemsDictionary[target.Type].SetStatsDifference(0);

			bool targetValue = GetIfMajorStatsHasDifference();
			
			// The top bar star shows only once stats are unlocked, meaning a later world or enough
			// bosses killed, and every major stat again has a collectable gap. For example, with
			// StatsUnlockBossLevel 5 the boss count must exceed 4.
			gui.TopBar.SetStatsStarAvailable(
				  (worldLevel > 1 || bossesKilledSinceLastReborn > MainManager.Instance.DynamicBalanceData.StatsUnlockBossLevel - 1) &&
					GetIfMajorStatsHasDifference());
			
			// The map's rating marker is only updated when the map section is in the GUI queue.
			if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Map))
				gui.MapSection.SetRatingAvailable(targetValue);
		}
			
		// The collect step is hidden even when no stars were collected on this tap.
		HideTutorial(Constants.Gameplay.TutorialGroups.Stats, Constants.Gameplay.TutorialTypes.StatsStarsCollect);
		if(!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.Stats))
		{
			// Setting the group's index to its step count marks the whole Stats tutorial as
			// finished.
			tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.Stats] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.Stats].Count;
		}
	}
	
	/// <summary>
	/// Animates the rating text from the old to the new value in up to ten steps. The final call
	/// snaps to the exact total, so integer remainders never leave it short.
	/// </summary>
	IEnumerator SetRatingSectionRatingCoroutine(Constants.Gameplay.StatTypes targetType, BigInteger preIncrementRating, BigInteger postIncrementRating, BigInteger totalDifference)
	{
		// Uses the lesser of 10 and the gap as the step count. For example, a gap of 4 gives 4
		// steps of 1, and a gap of 25 gives 10 steps of 2.
		int steps = 10;
		if(totalDifference < steps)
		{
			steps = BigInteger.ToInt32(totalDifference);
		}
		// Division truncates, so in the 25 example the last 5 appear only through the final snap.
		BigInteger stepReward = totalDifference / steps;
		for(int i = 0; i < steps; i++)
		{
			// Each step applies the same multiplier as the real increase in the tap handler, so
			// the shown values follow the real gain.
			preIncrementRating += stepReward * MainManager.Instance.DynamicBalanceData.RatingCoefficients[targetType] * (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleRatingFromStars] + 1);
			gui.RatingSection.UpdateRatingTextAndStars(preIncrementRating,
			                                           totalRatingTargetIndex, false);
			// WaitForSeconds runs on scaled time, so the animation pauses while the time scale is
			// zero.
			yield return new WaitForSeconds(0.025f);
		}
		gui.RatingSection.UpdateRatingTextAndStars(postIncrementRating,
			totalRatingTargetIndex, false);
	}
	
	/// <summary>
	/// Handles the GUI advanced section change language button on click.
	/// </summary>
	void HandleGUIAdvancedSectionChangeLanguageButtonOnClick()
	{
		// The confirmation is queued with the critical method; its texts are set only when the
		// overlay shows it.
		gui.TopGUIOverlay.EnqueueParamsCritical( new TopGuiOverlayQueueParamsWindow(
			gui.TopGUIOverlay.MiniMessageWindow, () =>
				{
					gui.TopGUIOverlay.MiniMessageWindow.
						SetData(UIMiniMessageWindow.Types.ChangeLanguage, 
					    MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ChangeLanguageConfirm),
					    MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YesSure),
					    MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks));
				}) );
	}
	
	/// <summary>
	/// Handles the GUI rating section facebook share button on click.
	/// </summary>
	void HandleGUIRatingSectionFacebookShareButtonOnClick()
	{
		// The wait window is queued first, and sharing starts from its callback, so it runs while
		// that window is up.
		gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(
			gui.TopGUIOverlay.WaitWindow, () =>
				{
					StartCoroutine(ShareRatingCoroutine());
				}));
	}
	
	/// <summary>
	/// Reports login or logout with the hero level, then refreshes the social section only if it is
	/// queued.
	/// </summary>
	void FacebookLoginStatusChanged()
	{
		if(MainManager.Instance.Facebook.IsLoggedIn)
			MainManager.Instance.Leanplum.Track("facebookLogIn",
				new Dictionary<string, object>(1) {
					{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } } );
		else
			MainManager.Instance.Leanplum.Track("facebookLogOut",
				new Dictionary<string, object>(1) {
					{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } } );
		if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Social))
		{
			gui.SocialSection.SetLoginData(facebookLoginRewardCollected);
			gui.SocialSection.SetPlayerData();
		}
	}
	
	void FacebookPlayerChanged()
	{
		if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Social))
		{
			gui.SocialSection.SetPlayerData();
		}
	}
	
	void FacebookFriendsChanged()
	{
		// The reward dictionary is synced before the social section reads it, so new friends
		// appear with an entry.
		SyncFacebookFriendRewards(false);
		if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Social))
		{
			gui.SocialSection.SetFriendsData(facebookFriendRewardsDictionary);
		}
	}
	
	/// <summary>
	/// Rebuilds the set of friends with pending rewards from the current friend list. Friends who
	/// dropped off the list keep their dictionary entries but leave the set. During the initial
	/// sync the map is not touched.
	/// </summary>
	void SyncFacebookFriendRewards(bool initialSync)
	{
		Dictionary<string, FBUser> facebookFriendsDictionary = MainManager.Instance.Facebook.FriendsDictionary;
		// Created on first use and cleared on later calls, so the set never keeps stale friends.
		if(availableFBFriendRewardsHashset == null)
		{
			availableFBFriendRewardsHashset = new HashSet<string>();
		}
		else
		{
			availableFBFriendRewardsHashset.Clear();
		}
		
		foreach (KeyValuePair<string, FBUser> pair in facebookFriendsDictionary)
		{
			if(!facebookFriendRewardsDictionary.ContainsKey(pair.Key))
			{
				// A newly seen friend starts with a zero reward stamped with the current UTC time.
				facebookFriendRewardsDictionary.Add(pair.Key, new FBFriendRewardData(pair.Key, 0, DateTime.UtcNow));
			}
			if(!facebookFriendRewardsDictionary[pair.Key].AccumulatedReward.IsZero)
			{
				availableFBFriendRewardsHashset.Add(pair.Key);
			}
		}
		if(!initialSync && gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Map))
			gui.MapSection.SetSocialFlare(availableFBFriendRewardsHashset.Count > 0);
	}
	
	/// <summary>
	/// Applies one friend's change without a full rebuild. An id is added when its reward is
	/// nonzero and it is still a friend, and removed when the reward is zero or it is no longer a
	/// friend.
	/// </summary>
	void HandleFacebookFriendRewardUpdated(FBFriendRewardData target)
	{
		if(!availableFBFriendRewardsHashset.Contains(target.ID) &&
			!target.AccumulatedReward.IsZero &&
			MainManager.Instance.Facebook.FriendsDictionary.ContainsKey(target.ID))
		{
			availableFBFriendRewardsHashset.Add(target.ID);
		}
		else if(availableFBFriendRewardsHashset.Contains(target.ID))
		{
			if(target.AccumulatedReward.IsZero || !MainManager.Instance.Facebook.FriendsDictionary.ContainsKey(target.ID))
			{
				availableFBFriendRewardsHashset.Remove(target.ID);
			}
		}
		
		if(gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Map))
			gui.MapSection.SetSocialFlare(availableFBFriendRewardsHashset.Count > 0);
	}
	
	void FacebookTakeFriendReward(string targetID, Vector3 initialPosition)
	{
		// Flies the friend's accumulated diamonds in 10 parts, 0.05 apart, to the social section's
		// diamond pad. The target is shifted 5 units along negative z.
		StartCoroutine(
			CollectCurrencyByParts(initialPosition, false, null,
			                       Constants.Gameplay.CurrencyTypes.Diamonds, facebookFriendRewardsDictionary[targetID].AccumulatedReward,
			                       "FacebookFriend", null, null, 10, 0.05f, 0f,
			                       gui.SocialSection.DiamondsPadPosition - Vector3.forward * 5f,
			                       "fbFrRewFX",
			                       gui.SocialSection, true, null, true ));
		// The friend's pending reward is taken once the collection coroutine has been started.
		facebookFriendRewardsDictionary[targetID].TakeReward();
		MainManager.Instance.Gow.Acquire("diamonds", Utils.ConvertBigIntegerToLong( facebookFriendRewardsDictionary[targetID].AccumulatedReward ), "friend", 1L, "nodata");
	}
	
	IEnumerator FBLoginCoroutine()
	{
		// The wait text is set before login is awaited; the coroutine is started from that wait
		// window's callback.
		gui.TopGUIOverlay.WaitWindow.SetData(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBLoggingIn));
		yield return StartCoroutine(MainManager.Instance.Facebook.FullLoginCoroutine());
		// The reward window is shown only on the first successful login, granting 25 diamonds;
		// later logins get a plain confirmation.
		if(MainManager.Instance.Facebook.IsLoggedIn && !facebookLoginRewardCollected)
		{
			gui.TopGUIOverlay.EnqueueParamsNormal(
				new TopGuiOverlayQueueParamsWindow(
					gui.TopGUIOverlay.RewardGetWindow, () =>
						{
							ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
							gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
							gui.TopGUIOverlay.RewardGetWindow.SetData(RewardWindow.Types.FacebookLoginBonus,
							                                          MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBConnected) + "\n" + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.HeresYourReward),
							                                          MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetReward),
							                                          Constants.Gameplay.CurrencyTypes.Diamonds, 25);
						}));
		}
		else if(MainManager.Instance.Facebook.IsLoggedIn)
		{
			gui.TopGUIOverlay.EnqueueParamsNormal(
				new TopGuiOverlayQueueParamsWindow(
					gui.TopGUIOverlay.MiniMessageWindow, () =>
						{
							gui.TopGUIOverlay.MiniMessageWindow.
								SetData(UIMiniMessageWindow.Types.VariousWarnings, 
								        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBConnected),
										MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK),
										null);
						}));
		}
		else if(!MainManager.Instance.Facebook.IsLoggedIn)
		{
			gui.TopGUIOverlay.EnqueueParamsNormal(
				new TopGuiOverlayQueueParamsWindow(
					gui.TopGUIOverlay.MiniMessageWindow, () =>
						{
							gui.TopGUIOverlay.MiniMessageWindow.
								SetData(UIMiniMessageWindow.Types.VariousWarnings, 
								        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBError),
										MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK),
										null);
						}));
		}
		// Removes the wait window that stayed active through the login, letting the queued
		// follow-up window appear.
		gui.TopGUIOverlay.RemoveActiveParams();
	}
	
	IEnumerator ShareRatingCoroutine()
	{
		// Polls a flag rather than blocking, because the share result comes back through a
		// callback.
		gui.TopGUIOverlay.WaitWindow.SetData(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Sharing));
		bool waitingForShareResult = true;
		// The handler shows the result window and then releases the wait loop.
		System.Action<bool> resultHandler = (bool result) => { HandleOnFacebookShareComplete(result); waitingForShareResult = false; };
		MainManager.Instance.Facebook.Share(resultHandler, totalRating);
		while(waitingForShareResult)
		{
			// Real time is used, so the wait keeps going even while the time scale is zero.
			yield return new WaitForSecondsRealtime(0.05f);
		}
		gui.TopGUIOverlay.RemoveActiveParams();
	}
	
	/// <summary>
	/// Handles the GUI social section login button on click.
	/// </summary>
	void HandleGUISocialSectionLoginButtonOnClick()
	{
		// The same button logs in or out depending on the current state; logout happens at once,
		// before its message is queued.
		if(!MainManager.Instance.Facebook.IsLoggedIn)
		{
			gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(
				gui.TopGUIOverlay.WaitWindow, () =>
					{
						StartCoroutine(FBLoginCoroutine());
					}));
		}
		else
		{
			MainManager.Instance.Facebook.Logout();
			gui.TopGUIOverlay.EnqueueParamsNormal(
				new TopGuiOverlayQueueParamsWindow(
					gui.TopGUIOverlay.MiniMessageWindow, () =>
						{
							gui.TopGUIOverlay.MiniMessageWindow.
									SetData(UIMiniMessageWindow.Types.VariousWarnings, 
							        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.FBDisconnected),
									MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK),
									null);
						}));
		}
	}
	
	void HandleOnFacebookShareComplete(bool result)
	{
		if(result)
		{
			// The share count stops at one billion, which stays well inside int range.
			if(totalSharesMade < 1000000000)
			{
				totalSharesMade ++;
			}
			MainManager.Instance.Leanplum.Track("ratingShared",
				new Dictionary<string, object>(1) {
					{ "status", "Shared to FB" } } );

			MainManager.Instance.Adjust.Track ("t15iex");
			gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(
				gui.TopGUIOverlay.MiniMessageWindow, () =>
					{
						gui.TopGUIOverlay.MiniMessageWindow.
							SetData(UIMiniMessageWindow.Types.VariousWarnings, 
							        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.SharingOK),
									MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null);
					}));
		}
		else
		{
			gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(
				gui.TopGUIOverlay.MiniMessageWindow, () =>
					{
						// The error sound plays when the window is shown, not when the failure is
						// queued.
						MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);
						gui.TopGUIOverlay.MiniMessageWindow.
							SetData(UIMiniMessageWindow.Types.VariousWarnings, 
							        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.SharingNotAvailable),
									MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null);
					}));
		}
	}
	
	/// <summary>
	/// Handles the GUI rating section leaderboard button on click.
	/// </summary>
	void HandleGUIRatingSectionLeaderboardButtonOnClick()
	{
		MainManager.Instance.Leaderboards.ShowLeaderboard();
		MainManager.Instance.Leanplum.Track("showLeaderboard",
			new Dictionary<string, object>(1) {
				{ "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } } );
		MainManager.Instance.Adjust.Track ("tenan7");
	}
	
	/// <summary>
	/// Returns true when at least one positive stat exists and every positive stat outside the
	/// exempt types has a gap of a full coefficient. FairiesSaved is skipped entirely.
	/// ActiveArtefacts, PotionsCrafted and MegabossesKilled can make the result true but never
	/// false. With all stats at zero the result is false. For example, kills 300, displayed 100,
	/// coefficient 100 passes, but any other stat whose gap is below its coefficient returns false.
	/// </summary>
	bool GetIfMajorStatsHasDifference()
	{
		bool targetValue = false;
		foreach(var pair in actualStatsDictionary)
		{
			if(pair.Key == Constants.Gameplay.StatTypes.FairiesSaved)
			{
				continue;
			}
			if(pair.Value > 0)
			{
				if(pair.Key != Constants.Gameplay.StatTypes.ActiveArtefacts
				   && pair.Key != Constants.Gameplay.StatTypes.PotionsCrafted
				   && pair.Key != Constants.Gameplay.StatTypes.MegabossesKilled
				   && (pair.Value - displayedStatsDictionary[pair.Key]) / MainManager.Instance.DynamicBalanceData.RatingStarAppearCoefficients[pair.Key] <= 0)
				{
					return false;
				}
				targetValue = true;
			}
		}
		return targetValue;
	}
	
	/// <summary>
	/// Handles the GUI top bar map button on click.
	/// </summary>
	void HandleGUITopBarMapButtonOnClick()
	{
		OpenMapSection(false, false);
	}
	
	/// <summary>
	/// Fills every map widget before switching to the map. When kingdom lands are being cleared,
	/// the megaboss is shown with zero lives.
	/// </summary>
	void OpenMapSection(bool forceCompleteAnimations, bool clearingKingdomLandsNow)
	{
		gui.MapSection.SetPlayerEquipment(player.EquippedArmorData, player.EquippedSwordData);
		gui.MapSection.SetPlayerProgress(bossLevel, megaBossLevel,
		                                       Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel),
		                                       clearingKingdomLandsNow ? 0 : megaBoss.Lives,
		                                       kingdomLandsCleared,
		                                       clearingKingdomLandsNow,
		                                       worldLevel, Constants.Gameplay.GetMegabossSkullsBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]));
		gui.MapSection.SetRatingAvailable(GetIfMajorStatsHasDifference());
		gui.MapSection.SetArmorAvailable(worldLevel, megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
		gui.MapSection.SetSocialFlare(availableFBFriendRewardsHashset.Count > 0);
		ChangeGUISection(Constants.UI.SectionTypes.Map, false, null);
		
		// Pending megaboss or ghost effects play here, as in the rating close handler, and are
		// cleared once shown. During the Stats tutorial they wait.
		if(newMegaBossOrGhostBeaten != null)
		{
			if(activeTutorial == null || activeTutorial.ObjectA !=
					Constants.Gameplay.TutorialGroups.Stats)
			{
				gui.MapSection.OnMegaBossKilledEffects(megaBossLevel,
					Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel),
					(int)newMegaBossOrGhostBeaten, forceCompleteAnimations);
				newMegaBossOrGhostBeaten = null;
			}
		}
		
		HideTutorial(Constants.Gameplay.TutorialGroups.Stats, Constants.Gameplay.TutorialTypes.MapButton);
	}
	
	void HandleGUIMapSectionBackButtonOnClick()
	{
		ChangeGUISection(null, false, null);
		HideTutorial(Constants.Gameplay.TutorialGroups.CloseMap, Constants.Gameplay.TutorialTypes.CloseMap);
	}
	
	/// <summary>
	/// Handles the GUI map section advanced button on click.
	/// </summary>
	void HandleGUIMapSectionAdvancedButtonOnClick()
	{
		gui.AdvancedSection.SetData();
		ChangeGUISection(Constants.UI.SectionTypes.Advanced, false, null);
	}
	
	/// <summary>
	/// Handles the GUI map section armor button on click.
	/// </summary>
	void HandleGUIMapSectionArmorButtonOnClick()
	{
		// Armor opens on the armor to unlock once enough megabosses are beaten: past the reset
		// threshold, or at it with the current megaboss dead, and an unlock index exists.
		// Otherwise a later world opens it on the equipped armor, and anything else shows the
		// locked message.
		if ((megaBossLevel > MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses
			|| (megaBossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && megaBoss.Lives <= 0))
			&& armorIndexToUnlock != -1)
		{
			gui.ArmorSection.EnableExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
			ChangeGUISection(Constants.UI.SectionTypes.Armor, false, null);
			gui.ArmorSection.SetEquippedArmorIndex(armorIndexToUnlock, false);
		}
		else if(worldLevel > 1)
		{
			gui.ArmorSection.EnableExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
			ChangeGUISection(Constants.UI.SectionTypes.Armor, false, null);
			gui.ArmorSection.SetEquippedArmorIndex(equippedArmorIndex, false);
		}
		else
		{
			gui.TopGUIOverlay.EnqueueParamsNormal(
				new TopGuiOverlayQueueParamsWindow(
					gui.TopGUIOverlay.MiniMessageWindow, () =>
						{
							gui.TopGUIOverlay.MiniMessageWindow.
							SetData(UIMiniMessageWindow.Types.VariousWarnings, 
							MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ArmorLocked),
									MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK),
									null);
						}));
		}
	}
	
	/// <summary>
	/// Handles the GUI map section rating button on click.
	/// </summary>
	void HandleGUIMapSectionRatingButtonOnClick()
	{
		// Every rating widget is filled before the section is shown.
		gui.RatingSection.SetDiamondsData(diamonds);
		gui.RatingSection.SetStatsMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.DoubleRatingFromStars] + 1);
		gui.RatingSection.UpdateRatingTextAndStars(totalRating,
			totalRatingTargetIndex, true);
		foreach(var pair in actualStatsDictionary)
		{
			gui.RatingSection.StatItemsDictionary[pair.Key].SetData(pair.Value);
			// The badge shows full coefficients of pending gap. For example, actual 250, displayed
			// 0, coefficient 100 shows 2.
			gui.RatingSection.StatItemsDictionary[pair.Key].SetStatsDifference((pair.Value - displayedStatsDictionary[pair.Key]) / MainManager.Instance.DynamicBalanceData.RatingStarAppearCoefficients[pair.Key]);
		}
		
		ChangeGUISection(Constants.UI.SectionTypes.Rating, false, null);
		HideTutorial(Constants.Gameplay.TutorialGroups.Stats, Constants.Gameplay.TutorialTypes.RatingButton);
	}
	
	void HandleGUIMapRessurrectionCrossButtonOnClick()
	{
		gui.TopGUIOverlay.EnqueueParamsNormal(
			new TopGuiOverlayQueueParamsWindow(
				gui.TopGUIOverlay.MiniMessageWindow, () =>
					{
						gui.TopGUIOverlay.MiniMessageWindow.
							SetData(UIMiniMessageWindow.Types.VariousWarnings, 
				MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ResurrectionCrossInfo, 
										new string[] { MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses.ToString() } ),
										MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK),
										null);
					}));
	}
	
	/// <summary>
	/// Handles the GUI map section social button on click.
	/// </summary>
	void HandleGUIMapSectionSocialButtonOnClick()
	{
		// The social section is filled with diamonds, login state, player and friends before it is
		// shown.
		gui.SocialSection.SetDiamondsData(MainManager.Instance.WrapBigInteger(diamonds));
		gui.SocialSection.SetLoginData(facebookLoginRewardCollected);
		gui.SocialSection.SetPlayerData();
		gui.SocialSection.SetFriendsData(facebookFriendRewardsDictionary);
		ChangeGUISection(Constants.UI.SectionTypes.Social, false, null);
	}
	#endregion
}
