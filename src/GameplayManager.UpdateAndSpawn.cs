/*
 * Runs the active game session for the partial GameplayManager. A start coroutine applies saved
 * progress and the time spent away. Then a per-frame Update and a loop that ticks every 0.05
 * seconds advance the player, enemies, projectiles and helpers. A spawn loop feeds monsters in at
 * the right edge. Active monsters form a doubly linked chain that starts at
 * activeMonsterNearestToPlayer and follows ActiveMonsterToTheRight; SpawnMonster appends to its
 * far end, and the update and translate methods walk it from nearest to farthest.
 * PostStartCoroutine starts EverySecondCoroutine and InfrequentUpdate only as its last step. Most
 * per-tick work is skipped while gui.GUILocksGameplay is true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScottGarland;
using UnityEngine;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    #region Coroutines

    /// <summary>
    /// Runs once after startup with a copy of the saved potion timeouts, in a fixed order. It sends
    /// the start event, restores tutorials and plays the optional intro. It sets up the GUI and
    /// in-app packs, adds offline treasure income and expires timed boosts. Then it reapplies
    /// potions, launches enemies, queues kingdom reward windows and shows tutorials. The repeating
    /// coroutines start only at the very end.
    /// </summary>
    private IEnumerator PostStartCoroutine(Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsCopy)
    {
        // The flag keeps the start event and the user attribute calls to one run. It is set before
        // those calls are made.
        if (!gameStartedEventSent)
        {
            gameStartedEventSent = true;

            // BigInteger balances are converted to ulong for the event payload, and the hero
            // upgrade level is reported as the player level.
            MainManager.Instance.Leanplum.Track("_gameStarted",
                new Dictionary<string, object>
                {
                    {"coinsAmount", Utils.ConvertBigIntegerToUlong(coins)},
                    {"diamondsAmount", Utils.ConvertBigIntegerToUlong(diamonds)},
                    {"currencyRate", Utils.ConvertBigIntegerToUlong(miniCoinsReward)},
                    {"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
                });

            MainManager.Instance.Leanplum.SetUserAttributes(MainManager.Instance.PlayerID,
                upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero],
                GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.TreasureHorseUnlock),
                totalDollarsSpent, totalSharesMade,
                achievementsDictionary[Constants.Gameplay.AchievementTypes.TapXTimes].CurrentValue);

            MainManager.Instance.Gow.SetUserAttributes(diamonds, skulls, bossesKilledSinceLastReborn, worldLevel,
                upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]);

            MainManager.Instance.Adjust.Track("ecykvh");
        }


        // Tutorial states are restored before any tutorial group can be shown further down.
        RestoreTutorialStates();

        // Becomes true only on the run that marks the intro as shown. Near the end it triggers the
        // Intro tutorial group.
        bool tryToShowIntroTutorial = false;

        if (!introShown)
        {
            // The map intro plays only when DemoMode is positive. Otherwise it is skipped, but
            // introShown is still set.
            if (MainManager.Instance.DynamicBalanceData.DemoMode > 0)
            {
                gui.MapSection.SetPlayerEquipment(player.EquippedArmorData, player.EquippedSwordData);
                gui.MapSection.SetPlayerProgress(bossLevel, megaBossLevel,
                    Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel),
                    Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel), false, false, worldLevel,
                    Constants.Gameplay.GetMegabossSkullsBonus(
                        artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MoreSkullsForMegabosses]));
                ChangeGUISection(Constants.UI.SectionTypes.Map);

                var introResult = new List<int>();
                // Waits for the intro coroutine to finish before continuing. The result list is
                // not read afterwards here.
                yield return StartCoroutine(gui.MapSection.ShowIntroCoroutine(introResult));
            }


            introShown = true;
            tryToShowIntroTutorial = true;
        }


        // Switches back to the gameplay bar whether or not the intro ran, and CleanUpIntro is
        // called in both cases.
        ChangeGUISection(null, true,
            Constants.UI.GameplayBarTypes.Gameplay);

        gui.MapSection.CleanUpIntro();

        // Both packs are looked up by fixed product keys and receive the current mega boss level.
        // The explicit cast throws InvalidCastException if an entry is of another type.
        InAppPackPurchaseData megaPackInApp =
            (InAppPackPurchaseData) MainManager.Instance.InAppsDictionary["com.branelio.tapknight.megapack"];
        megaPackInApp.SetActualMegaBossLevel(actualMegabossLevel);

        InAppPackPurchaseData starterPackInApp =
            (InAppPackPurchaseData) MainManager.Instance.InAppsDictionary["com.branelio.tapknight.starterpack"];
        starterPackInApp.SetActualMegaBossLevel(actualMegabossLevel);

        MiniCoinsRewardChanged();
        OnMegaStarterPackBoughtChanged();

        if (horseUnlocked)
        {
            // Offline treasure income is the seconds since the last income divided by the income
            // interval, floored and bounded by the free slots maxTreasures - treasures. The
            // interval is halved when the MirrorHorse artefact is owned. Example: an interval of
            // 600 s and 1900 s elapsed with no artefact give 3 treasures; with the artefact the
            // interval is 300 s, which gives 6.
            var secondsSinceLastTreasureIncome = System.DateTime.UtcNow.Subtract(lastTreasureIncomeDate).TotalSeconds;
            int treasuresAmount = (int) Utils.Clamp(
                System.Math.Floor(secondsSinceLastTreasureIncome / (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval /
                                       (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0
                                           ? 2f
                                           : 1f))), 0, (maxTreasures - treasures));
            if (horseSpeedUpIsActive)
            {
                // The speed-up start is rebuilt as the expiry date minus the duration at
                // horseSpeedUpIndex - 1, so the index is 1-based while a speed-up is active.
                var horseSpeedUpStartDate = horseSpeedUpExpireDate.Subtract(
                    System.TimeSpan.FromMinutes(
                        MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1]));
                // These are the seconds of speed-up already used before the last income, kept
                // within 0 and the full duration. Example: a 30-minute speed-up that began 600 s
                // before the last income has used 600 s and has 1800 - 600 = 1200 s left, which
                // the next step caps by the elapsed time.
                var secondsWithHorseBeingSpeededUp = Utils.Clamp(lastTreasureIncomeDate.Subtract(horseSpeedUpStartDate).TotalSeconds, 0,
                    MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1] * 60);
                // Remaining speed-up seconds that overlap the offline span, never more than the
                // elapsed time.
                var remainingSecondsWithHorseBeingSpeededUp = Utils.Clamp(
                    MainManager.Instance.DynamicBalanceData.HorseAccelerationDurations[horseSpeedUpIndex - 1] * 60 - secondsWithHorseBeingSpeededUp,
                    0, secondsSinceLastTreasureIncome);
                // Extra treasures are counted at the same rate over the covered seconds, so that
                // part of the offline span counts twice. Continuing the example: 1200 / 600 gives
                // 2 extra treasures, for 5 in total before the final cap.
                int treasuresAmountInRemainingSpeedUp = (int) Utils.Clamp(
                    System.Math.Floor(remainingSecondsWithHorseBeingSpeededUp / (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval /
                                           (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0
                                               ? 2f
                                               : 1f))), 0, (maxTreasures - treasures));
                // The sum is capped again because each part was capped on its own. With 4 free
                // slots, the 5 above becomes 4.
                treasuresAmount = Mathf.Clamp(treasuresAmount + treasuresAmountInRemainingSpeedUp, 0, maxTreasures - treasures);
            }

            if (treasuresAmount > 0)
            {
                treasures += treasuresAmount;
                // The event's amount field carries the new treasure total, not the number just
                // added.
                MainManager.Instance.Leanplum.Track("chestEarn",
                    new Dictionary<string, object>
                    {
                        {"source", "ResumeApp"}, {"amount", treasures},
                        {"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}
                    });
                // The income date moves to now only when something was added. With zero treasures
                // the old date is kept, so the partial interval keeps counting toward the next
                // resume.
                lastTreasureIncomeDate = System.DateTime.UtcNow;

                OnTreasuresChangedUpdateUI(System.DateTime.Now);
                treasureHorse.Reset();
                IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXTreasures, treasuresAmount);
            }

            // An expired speed-up is cleared only after the income above has counted it. An index
            // of 0 marks it as inactive.
            if (horseSpeedUpIsActive && System.DateTime.UtcNow > horseSpeedUpExpireDate)
            {
                horseSpeedUpIsActive = false;
                horseSpeedUpIndex = 0;
                treasureHorse.SetAdSpeedUpMode(horseSpeedUpIsActive);
            }
        }

        // When the saved appearance date has passed, a new one is drawn as a random interval
        // between the configured minimum and maximum, shortened by the GoldenDragonFrequency
        // percentage. Example: a draw of 300 with a bonus of 0.2 sets the next appearance 240 s
        // from now.
        if (coinGhostNextAppearanceDate.CompareTo(System.DateTime.UtcNow) <= 0)
        {
            coinGhostNextAppearanceDate = System.DateTime.UtcNow.AddSeconds(Random.Range(
                MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval,
                MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f -
                Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(
                    artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency])));
        }

        UpdateMana();
        UpdateRageMode();
        UpdateTimeAffectedPanel();

        // A short boost that expired while away resets its multiplier to 1 and its state to 0. The
        // top bar is then passed false, because state 2 is the value it is given as active.
        if (shortMegaRewardBoostEnemyRewardMultiplier > 1 && System.DateTime.UtcNow > shortMegaRewardBoostExpireDate)
        {
            shortMegaRewardBoostEnemyRewardMultiplier = 1;
            shortMegaRewardBoostState = 0;
            UpdateTotalRewardMultiplier(true);
            gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable,
                shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
        }

        // UpdateIAPDamageMultipliers runs after this reset, so it sees the booster already
        // switched off.
        if (iapDamageBoosterIsActive && System.DateTime.UtcNow > iapDamageBoosterExpireDate)
        {
            iapDamageBoosterIsActive = false;
            iapDamageBoosterMultiplier = 1;
        }

        UpdateIAPDamageMultipliers();

        if (timeRouletteUnlocked)
        {
            // The roulette reward is cleared only when a multiplier reward exists and its expiry
            // has passed. Setting timeRouletteRewardType to 0 is followed by a refresh of the
            // total multiplier.
            RouletteRewardMultiplierData rouletteMultiplierReward = GetActiveRouletteMultiplierReward();
            if (rouletteMultiplierReward != null && System.DateTime.UtcNow > timeRouletteEnemyRewardMultiplierExpireDate)
            {
                timeRouletteRewardType = 0;
                UpdateTotalRewardMultiplier(true);
            }
        }

        // Potions are reapplied from the copy passed in, after the other timed boosts have been
        // settled.
        ReapplyPotionsFromStartup(potionTimeoutsCopy);

        // The saved objective decides which enemies come back. The boss path passes 1 and the mega
        // boss path passes 2. Any other objective type launches nothing here.
        switch (activeObjective.Type)
        {
            case ObjectiveData.Types.KillMonstersToMakeBossAppear:
                LaunchMonsters(null, 1, true);
                break;
            case ObjectiveData.Types.KillBoss:
                LaunchBoss(true, true);
                break;
            case ObjectiveData.Types.KillMonstersToMakeMegaBossAppear:
                LaunchMonsters(null, 2, true);
                break;
            case ObjectiveData.Types.KillMegaBoss:
                LaunchMegaBoss(true, true);
                break;
        }

        // A non-null skulls reward triggers the kingdom reward window. Its data is set inside the
        // callback, so the reward fields are read when the queue shows the window, not when it is
        // queued.
        if (newKingdomSkullsReward != null)
        {
            gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(
                gui.TopGUIOverlay.AdvancedRewardGetWindow,
                () =>
                {
                    gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                    gui.GameplayBar.SetArtefactsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                    gui.GameplayBar.SetPotionsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                    // In kingdom 1, diamonds equal the skulls reward and no coins are given. Later
                    // kingdoms scale diamonds and coins by the balance multipliers. Example:
                    // skulls 10 with a diamond multiplier of 3 give 30 diamonds.
                    if (megaBossLevel == 1)
                    {
                        gui.TopGUIOverlay.AdvancedRewardGetWindow.SetData(
                            new Dictionary<Constants.Gameplay.CurrencyTypes, BigInteger>
                            {
                                {Constants.Gameplay.CurrencyTypes.Diamonds, newKingdomSkullsReward},
                                {Constants.Gameplay.CurrencyTypes.Skulls, newKingdomSkullsReward}
                            }, newKingdomIngredientReward);
                    }
                    else
                    {
                        gui.TopGUIOverlay.AdvancedRewardGetWindow.SetData(
                            new Dictionary<Constants.Gameplay.CurrencyTypes, BigInteger>
                            {
                                {
                                    Constants.Gameplay.CurrencyTypes.Diamonds,
                                    newKingdomSkullsReward * MainManager.Instance.DynamicBalanceData
                                        .NextKingdomRewardDiamondsMultiplier
                                },
                                {
                                    Constants.Gameplay.CurrencyTypes.Coins,
                                    miniCoinsReward * MainManager.Instance.DynamicBalanceData
                                        .NextKingdomRewardCoinsMultiplier
                                },
                                {Constants.Gameplay.CurrencyTypes.Skulls, newKingdomSkullsReward}
                            }, newKingdomIngredientReward);
                    }
                }));

            // The rating window is queued after the reward window, only at mega boss level 3 and
            // only if the offer has not been accepted.
            if (!MainManager.Instance.RateOfferAccepted && (megaBossLevel == 3))
            {
                gui.TopGUIOverlay.EnqueueParamsNormal(
                    new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.RatingWindow, () =>
                    {
                        gui.TopGUIOverlay.RatingWindow.SetData();
                    }));
            }

            MainManager.Instance.Leanplum.Track("kingdomChanged",
                new Dictionary<string, object>
                    {{"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]}});
            MainManager.Instance.Adjust.Track("q0m1ax");
        }

        // Auto clear runs while enableTutorials is still false. Tutorials are switched on only
        // after every restore step.
        CheckAndPerformAutoClearLandsIfNeeded();

        enableTutorials = true;

        #region Tutorials

        if (tryToShowIntroTutorial)
        {
            ShowTutorialGroup(Constants.Gameplay.TutorialGroups.Intro);
        }

        // Groups collected in earlyTutorialsHashset are shown in TUTORIALS_BY_GROUP order, not in
        // the order they were added. The set is then emptied so they are not shown again.
        if (earlyTutorialsHashset.Count > 0)
        {
            foreach (var tg in Constants.Gameplay.TUTORIALS_BY_GROUP)
            {
                if (earlyTutorialsHashset.Contains(tg.Key))
                {
                    ShowTutorialGroup(tg.Key);
                }
            }

            earlyTutorialsHashset.Clear();
        }

        TryToShowAnyTutorial();

        TryToShowStarterPackAd(false);

        #endregion

        // The repeating loops start last, so their per-second and 0.05-second work begins only
        // after all restore steps are done.
        StartCoroutine(EverySecondCoroutine());
        StartCoroutine(InfrequentUpdate());
    }

    #endregion


    #region Updates

    /// <summary>
    /// The per-frame driver. While the GUI locks gameplay, only the Escape check runs. Otherwise it
    /// updates the monster chain, only the boss that matches the objective, and the player
    /// position. It then advances powerups, projectiles, the ghost, the horse, distance, tap rate
    /// and the auto attack.
    /// </summary>
    private void Update()
    {
        if (!gui.GUILocksGameplay)
        {
            player.CustomUpdate(rageModeIsActive);

            // Walks from the nearest monster to the farthest through ActiveMonsterToTheRight and
            // stops at null.
            for (MonsterController nextMonster = activeMonsterNearestToPlayer;
                nextMonster != null;
                nextMonster = nextMonster.ActiveMonsterToTheRight)
            {
                nextMonster.CustomUpdate();
            }

            if (activeObjective.Type == ObjectiveData.Types.KillBoss)
            {
                boss.CustomUpdate();
            }
            else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss)
            {
                megaBoss.CustomUpdate();
            }

            // During a boss rush the player is pulled toward the boss. The target x is the boss x
            // minus half its collider width, minus the player's collision extent, minus
            // MONSTER_APPROACH_DISTANCE. This applies only while that gap is still right of
            // playerDefaultX. Example: boss x 10, half width 1, player extent 0.5 and default 2
            // give 8.5 > 2, so the pull applies. The lerp is bounded by playerDefaultX and by the
            // camera's right edge minus the player's visual extent.
            if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow &&
                boss.IsStillAlive
                && ((boss.transform.localPosition.x - boss.GetCollider().size.x * 0.5f) - player.GetCollisionBounds().extents.x) >
                playerDefaultX)
            {
                player.LerpLocalPositionTo((boss.transform.localPosition.x - player.GetCollisionBounds().extents.x -
                                            boss.GetCollider().size.x * 0.5f) - PlayerController.MONSTER_APPROACH_DISTANCE, playerDefaultX,
                    MainManager.Instance.GlobalCameraRect.xMax - player.GetVisualBounds().extents.x,
                    boss.IsStillAlive, playerDefaultX);
            }
            else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss &&
                     megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive &&
                     ((megaBoss.transform.localPosition.x - megaBoss.GetCollider().size.x * 0.5f) -
                      player.GetCollisionBounds().extents.x) > playerDefaultX)
            {
                player.LerpLocalPositionTo((megaBoss.transform.localPosition.x - player.GetCollisionBounds().extents.x -
                                            megaBoss.GetCollider().size.x * 0.5f) - PlayerController.MONSTER_APPROACH_DISTANCE, playerDefaultX,
                    MainManager.Instance.GlobalCameraRect.xMax - player.GetVisualBounds().extents.x,
                    megaBoss.IsStillAlive, playerDefaultX);
            }
            else
            {
                // With no rushing boss, the player eases back to playerDefaultX.
                player.LerpLocalPositionTo(playerDefaultX, playerDefaultX,
                    MainManager.Instance.GlobalCameraRect.xMax - player.GetVisualBounds().extents.x, false, playerDefaultX);
            }

            if (rageModeIsActive)
            {
                // The rage background scrolls at a fixed 64, independent of player speed.
                backgroundRage.PlayerTranslate(64f);
            }

            powerupManager.CustomUpdate();

            foreach (ProjectileController projectile in allProjectilesList)
            {
                projectile.CustomUpdate();
            }

            coinGhost.CustomUpdate();

            if (horseUnlocked)
            {
                treasureHorse.CustomUpdate(treasures < maxTreasures);
            }

            // Distance adds speed times the smoothed frame time. At 1000 or more, whole thousands
            // go to the achievement. Example: 1500.4 gives d = 1500, the achievement gains 1, and
            // 1500.4 % 1500 leaves 0.4 in the counter.
            distanceCounter += player.Speed.x * Time.smoothDeltaTime;
            if (distanceCounter >= 1000f)
            {
                var d = (int) distanceCounter;
                distanceCounter = distanceCounter % d;
                IncrementAchievement(Constants.Gameplay.AchievementTypes.WalkXKMs, d / 1000);
            }


            if (MainManager.Instance.DynamicBalanceData.FastTapEnabled)
            {
                // The tap rate is sampled every 10 frames. The average moves halfway toward the
                // current count, and the count decays by 10/60. Example: count 12 and average 8
                // become average 10 and count 10. The floored average picks 1x, 2x or 3x damage
                // against TapsFor2xDamage and TapsFor3xDamage, and stays at 1x while showUpgrades
                // is false.
                ++tapsPerSecondSkippedFrames;
                if (tapsPerSecondSkippedFrames >= 10)
                {
                    tapsPerSecondAverage = (tapsPerLastSecond + tapsPerSecondAverage) * 0.5f;
                    tapsPerLastSecond *= (1f - tapsPerSecondSkippedFrames / 60f);
                    tapsPerSecondSkippedFrames = 0;

                    var newRate = Mathf.FloorToInt(tapsPerSecondAverage);

                    if (!showUpgrades || newRate < MainManager.Instance.DynamicBalanceData.TapsFor2xDamage)
                    {
                        tapsPerSecondDamageMultiplier = 1;
                    }
                    else if (newRate < MainManager.Instance.DynamicBalanceData.TapsFor3xDamage)
                    {
                        tapsPerSecondDamageMultiplier = 2;
                    }
                    else
                    {
                        tapsPerSecondDamageMultiplier = 3;
                    }

                    gui.TopBar.SetTapsPerSecond(newRate, tapsPerSecondDamageMultiplier);
                }
            }

            if (player.AutoAttackHelper.IsActive)
            {
                // The timer counts down by frame time. When it runs out, the helper's target moves
                // right past every monster that is behind it by more than half its collider width.
                // It stops at the first monster in range, or at null.
                autoAttackHelperAttackInterval -= Time.smoothDeltaTime;
                if (autoAttackHelperAttackInterval <= 0f)
                {
                    while (player.AutoAttackHelper.NearestMonster != null)
                    {
                        if (player.AutoAttackHelper.GetDistanceToMonster(player.AutoAttackHelper.NearestMonster) <
                            (-player.AutoAttackHelper.NearestMonster.GetCollider().size.x * 0.5f))
                        {
                            player.AutoAttackHelper.NearestMonster =
                                player.AutoAttackHelper.NearestMonster.ActiveMonsterToTheRight;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Rapid modes cap the interval at 0.05 s: the RapidSlash powerup, the endless
                    // attack potion, or rage with RageModeAdrenaline. Otherwise the artefact-based
                    // interval is used. The timer is reset rather than added to, so negative
                    // leftover time is dropped.
                    if (powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.RapidSlash) ||
                        endlessAttackFromPotionIsActive ||
                        (rageModeIsActive && artefactLevelsDictionary[
                            Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0))
                    {
                        autoAttackHelperAttackInterval = Mathf.Min(
                            Constants.Gameplay.GetGhostSwordAttackInterval(
                                artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]),
                            0.05f);
                    }
                    else
                    {
                        autoAttackHelperAttackInterval = Constants.Gameplay.GetGhostSwordAttackInterval(
                            artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.AutoAttackHelperMultiplier]);
                    }

                    player.AutoAttackHelper.Attack(player, boss, megaBoss, false);
                }
            }
        }

        // Escape queues the quit prompt only while quitConfirmIsShown is false, so repeated
        // presses do not queue it twice. This check runs even when the GUI locks gameplay.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!quitConfirmIsShown)
            {
                quitConfirmIsShown = true;
               

                gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(
                    gui.TopGUIOverlay.MiniMessageWindow, () =>
                    {
                        gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.Quit, 
                            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.SureQuit),
                            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PlayOn),
                            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Quit));
                    }));
            }
        }
    }

    #endregion

    #region Coroutines to make easier to reach Mega Boss

    /// <summary>
    /// Beats bosses one by one up to the next MegaBossRushInterval boundary. This happens only when
    /// the mega boss has more than one life and no mega boss objective is active. Example:
    /// bossLevel 7 with an interval of 5 gives a target of ceil(1.4) * 5 = 10, so bosses 7 to 10
    /// are beaten and the loop ends at level 11.
    /// </summary>
    private IEnumerator CleanWayToGhostCoroutine()
    {
        if (megaBoss.Lives > 1)
        {
            if (activeObjective.Type != ObjectiveData.Types.KillMonstersToMakeMegaBossAppear &&
                activeObjective.Type != ObjectiveData.Types.KillMegaBoss)
            {
                int targetBoss = (int) Mathf.Ceil((float) bossLevel /
                                                       MainManager.Instance.DynamicBalanceData
                                                           .MegaBossRushInterval) *
                                      MainManager.Instance.DynamicBalanceData.MegaBossRushInterval;

                while (bossLevel <= targetBoss)
                {
                    int level = bossLevel;
                    HandleGUIAdvancedSectionCheatBeatBossButtonOnClick();
                    // After each handler call, polls every 0.05 s until bossLevel differs from the
                    // level the call started with.
                    while (level == bossLevel)
                    {
                        yield return new WaitForSeconds(0.05f);
                    }
                }
            }
        }
    }

    #endregion


    /// <summary>
    /// Only positive timeouts are reapplied, each with its remaining value. The potion scroll is
    /// set active or inactive on every call, and its contents are refreshed only if a potion was
    /// applied.
    /// </summary>
    private void ReapplyPotionsFromStartup(Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsCopy)
    {
        bool anyPotionApplied = false;
        foreach (var kvp in potionTimeoutsCopy)
        {
            if (kvp.Value > 0)
            {
                ApplyPotion(MainManager.Instance.PotionsDataDictionary[kvp.Key], false, false, kvp.Value);
                anyPotionApplied = true;
            }
        }

        gui.TopBar.SetActivePotionScrollActive(anyPotionApplied, activePotionsList, potionTimeoutsDictionary, true);
        if (anyPotionApplied)
        {
            gui.TopBar.UpdateActivePotionScroll(activePotionsList, potionTimeoutsDictionary);
        }
    }

    /// <summary>
    /// Loops forever with 0.05 s waits in scaled game time, about 20 ticks per second. While the
    /// GUI locks gameplay it only waits.
    /// </summary>
    private IEnumerator InfrequentUpdate()
    {
        while (true)
        {
            if (!gui.GUILocksGameplay)
            {
                for (MonsterController nextMonster = activeMonsterNearestToPlayer;
                    nextMonster != null;
                    nextMonster = nextMonster.ActiveMonsterToTheRight)
                {
                    nextMonster.InfrequentUpdate();
                }

                if (activeObjective.Type == ObjectiveData.Types.KillBoss)
                {
                    boss.InfrequentUpdate();
                }
                else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss)
                {
                    megaBoss.InfrequentUpdate();
                }

                // True while any monster is in monstersList, or while the boss or mega boss of the
                // active objective is rushing and alive. Every dragon helper receives this flag.
                bool bossIsRushing = (monstersList.Count > 0)
                                     || (activeObjective.Type == ObjectiveData.Types.KillBoss &&
                                         boss.State == Constants.Enemy.BossStates.RushingNow &&
                                         boss.IsStillAlive)
                                     || (activeObjective.Type == ObjectiveData.Types.KillMegaBoss &&
                                         megaBoss.State == Constants.Enemy.BossStates.RushingNow &&
                                         megaBoss.IsStillAlive);
                foreach (var dragonHelper in dragonHelpersDictionary)
                {
                    dragonHelper.Value.InfrequentUpdate(bossIsRushing);
                }

                foreach (ProjectileController projectile in allProjectilesList)
                {
                    projectile.InfrequentUpdate();
                }

                // Queued projectiles are removed after the foreach over allProjectilesList,
                // because removing items from a List while enumerating it throws. Cannonballs are
                // also taken out of cannonProjectilesOnlyList before each projectile goes back to
                // the pool.
                foreach (var projectile in projectilesToDestroyList)
                {
                    allProjectilesList.Remove(projectile);
                    if (projectile.Type == Constants.OtherObjects.ProjectileTypes.Cannonball)
                    {
                        cannonProjectilesOnlyList.Remove(projectile);
                    }

                    miniPool.ReturnProjectileToPool(projectile);
                }

                projectilesToDestroyList.Clear();

                powerupManager.InfrequentUpdate();

                cannon.InfrequentUpdate(player.State);

                // This is the same rapid-mode condition as the auto attack timer in Update. Here
                // it triggers a player attack on every tick.
                if (powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.RapidSlash) ||
                    endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[
                        Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0))
                {
                    PlayerAttack(true, false);
                }

                if (powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.Fire) || firePotionIsActive)
                {
                    BurnMonstersByAbilityOrPotion(
                        powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.Fire));
                }

                //Arrow shooting
                if (periodicArrowsToShoot > 0)
                {
                    // One queued arrow is shot per tick, so N arrows take N ticks.
                    --periodicArrowsToShoot;
                    ShootArrow(false);
                }

                // While the coin ghost rushes, one of two tutorial groups is requested on every
                // tick. The choice depends on whether the balance data allows a video offer at the
                // current bossesKilledSinceLastReborn.
                if (coinGhost.RushingNow)
                {
                    if (MainManager.Instance.DynamicBalanceData.CoinGhostCanOfferVideo(bossesKilledSinceLastReborn))
                    {
                        ShowTutorialGroup(Constants.Gameplay.TutorialGroups.GoldenDragon2);
                    }
                    else
                    {
                        ShowTutorialGroup(Constants.Gameplay.TutorialGroups.GoldenDragon);
                    }
                }
            }

            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Moves the three backgrounds and every monster in the chain by the same player speed.
    /// </summary>
    private void HandlePlayerOnWorldTranslate()
    {
        background1.PlayerTranslate(player.Speed.x);
        background2.PlayerTranslate(player.Speed.x);
        background3.PlayerTranslate(player.Speed.x);

        for (MonsterController nextMonster = activeMonsterNearestToPlayer;
            nextMonster != null;
            nextMonster = nextMonster.ActiveMonsterToTheRight)
        {
            nextMonster.PlayerTranslate(player.Speed.x);
        }
    }

    #region Monsters

    /// <summary>
    /// An endless spawn loop. It waits out GUI locks, picks a row size, and spawns each monster at
    /// XBorderNear only once the farthest monster is left of XBorderNear minus the fill gap. Rage
    /// mode uses MonstersSpawnFillXFrequent as that gap. Between rows it waits
    /// FramesBetweenMonsterSpawn / 60 seconds, so 120 frames give 2 s, except in rage mode, where
    /// rows follow at once.
    /// </summary>
    private IEnumerator SpawnMonsterCoroutine()
    {
        while (true)
        {
            while (gui.GUILocksGameplay)
            {
                yield return new WaitForSeconds(0.05f);
            }

            // The int Random.Range excludes its upper bound, so the +1 makes the row size
            // MonsterSpawnRowMin to MonsterSpawnRowMax inclusive. Example: min 2 and max 4 with 3
            // monsters present give 2 to 4, times 4, so 8 to 16 monsters.
            int monstersToSpawn = Random.Range(MainManager.Instance.DynamicBalanceData.MonsterSpawnRowMin,
                MainManager.Instance.DynamicBalanceData.MonsterSpawnRowMax + 1);

            if (monstersList.Count < 5)
            {
                monstersToSpawn *= 4; //To fill the empty land faster.
            }

            while (monstersToSpawn > 0)
            {
                while (activeMonsterFarthestFromPlayer != null &&
                       activeMonsterFarthestFromPlayer.transform.position.x >
                       (Constants.Gameplay.XBorderNear -
                        (rageModeIsActive
                            ? MainManager.Instance.DynamicBalanceData.MonstersSpawnFillXFrequent
                            : MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX)))
                {
                    yield return new WaitForSeconds(0.05f);
                }

                SpawnMonster(Constants.Gameplay.XBorderNear);

                --monstersToSpawn;
            }

            float timeTillNextSpawn = MainManager.Instance.DynamicBalanceData.FramesBetweenMonsterSpawn / 60f;
            if (!rageModeIsActive)
            {
                yield return new WaitForSeconds(timeTillNextSpawn);
            }
        }
    }

    /// <summary>
    /// Takes one monster from the pool and appends it to the far end of the chain. Strong monsters
    /// follow two countdowns. Normal spawns count down monstersLeftToSpawnBeforeStrongMonsterSpawn;
    /// once it reaches 0, every spawn is strong until
    /// strongMonstersLeftToSpawnDuringCurrentInterval runs out. The spawn that empties it reloads
    /// both counts from the next list entries. Example: countdown 3 and strong count 2 make spawns
    /// 1 and 2 normal and spawns 3 and 4 strong.
    /// </summary>
    private void SpawnMonster(float xPosition)
    {
        Constants.Enemy.MonsterTypes monsterType = Constants.Enemy.MonsterTypes.Normal;
        int monsterHealthMultiplier = MainManager.Instance.DynamicBalanceData.StrongMonstersHealthMultiplier;
        if (monstersLeftToSpawnBeforeStrongMonsterSpawn > 0)
        {
            --monstersLeftToSpawnBeforeStrongMonsterSpawn;
        }

        if (monstersLeftToSpawnBeforeStrongMonsterSpawn <= 0)
        {
            monsterType = Constants.Enemy.MonsterTypes.Strong;
            if (strongMonstersLeftToSpawnDuringCurrentInterval > 0)
            {
                --strongMonstersLeftToSpawnDuringCurrentInterval;
            }

            if (strongMonstersLeftToSpawnDuringCurrentInterval <= 0)
            {
                ++strongMonstersSpawnIntervalIndex;
                // Each index wraps to 0 at the end of its list, and a negative index also restarts
                // at 0.
                if (strongMonstersSpawnIntervalIndex >=
                    MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnIntervalsList.Count ||
                    strongMonstersSpawnIntervalIndex < 0)
                {
                    strongMonstersSpawnIntervalIndex = 0;
                }

                monstersLeftToSpawnBeforeStrongMonsterSpawn =
                    MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnIntervalsList[
                        strongMonstersSpawnIntervalIndex];

                ++strongMonstersSpawnCountIndex;
                if (strongMonstersSpawnCountIndex >=
                    MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnCountList.Count ||
                    strongMonstersSpawnCountIndex < 0)
                {
                    strongMonstersSpawnCountIndex = 0;
                }

                strongMonstersLeftToSpawnDuringCurrentInterval =
                    MainManager.Instance.DynamicBalanceData.StrongMonstersSpawnCountList[strongMonstersSpawnCountIndex];
            }

            // The first StrongMonstersAmountWithSpecialHealthMultiplierDuringFirstLaunch strong
            // monsters use the special health multiplier instead of the regular strong one.
            if (firstStrongMonstersSpawned < MainManager.Instance.DynamicBalanceData
                .StrongMonstersAmountWithSpecialHealthMultiplierDuringFirstLaunch)
            {
                ++firstStrongMonstersSpawned;
                monsterHealthMultiplier = MainManager.Instance.DynamicBalanceData.StrongMonstersSpecialHealthMultiplier;
            }
        }

        int environmentType = 0;

        if (activeObjective.Type == ObjectiveData.Types.KillBoss ||
            activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear)
        {
            if (actualMegabossLevel <= 1)
            {
                // Environment index cycles 1..5 in the first kingdom and 1..6 after; e.g.
                // environmentLevel 7 gives 2 and 6 respectively. It stays 0 outside the boss
                // objectives.
                environmentType = ((environmentLevel - 1) % 5) + 1;
            }
            else
            {
                // This equals ((environmentLevel + 4) % 6) + 1. environmentLevel 1 gives 6, 2
                // gives 1 and 6 gives 5, so the cycle is shifted back by one.
                environmentType = (((environmentLevel - 1) + 6 - 1) % 6) + 1;
            }
        }

        var monster = miniPool.GetMonsterFromPool();

        // The monster is parented under this manager. Init then receives its level, environment,
        // kingdom health multiplier, and whether a timeout entry exists for the spawn-damaged
        // potion.
        monster.transform.parent = transform;
        monster.Init(xPosition, monsterZCounter, player, monsterType, monstersLevel, environmentType,
            potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.EnemiesSpawnDamagedFor5Minutes),
            monsterHealthMultiplier, monstersHealthKingdomMultiplier, bossLevel, hardenOverTimeBossCounter);

        // Each spawn attaches these five handlers to the pooled instance.
        monster.OnPoisonTick += HandleHittableOnPoisonTick;
        monster.OnFireTick += HandleHittableOnFireTick;

        monster.OnHorseContactedWhenDead += HandleMonsterOnHorseContactedWhenDead;
        monster.OnMonsterDied += HandleMonsterOnDied;
        monster.OnHypnotizedEncounteredAnotherMonster += HandleMonsterOnHypnotizedEncounteredAnotherMonster;

        monstersList.Add(monster);

        // An empty chain takes the new monster as its head, and the player's nearest monster
        // points to it.
        if (activeMonsterNearestToPlayer == null)
        {
            activeMonsterNearestToPlayer = monster;
            player.NearestMonster = activeMonsterNearestToPlayer;
        }

        // The new monster goes at the tail. The old farthest monster links right to it, or it
        // becomes a one-element chain when there is no tail.
        if (activeMonsterFarthestFromPlayer != null)
        {
            activeMonsterFarthestFromPlayer.ActiveMonsterToTheRight = monster;
            monster.ActiveMonsterToTheLeft = activeMonsterFarthestFromPlayer;
            monster.ActiveMonsterToTheRight = null;
        }
        else
        {
            monster.ActiveMonsterToTheLeft = null;
            monster.ActiveMonsterToTheRight = null;
        }


        activeMonsterFarthestFromPlayer = monster;

        // The auto attack helper takes the new monster only when it has no target yet.
        if (player.AutoAttackHelper.IsActive && player.AutoAttackHelper.NearestMonster == null)
        {
            player.AutoAttackHelper.NearestMonster = monster;
        }

        // The depth offset steps by 0.01 and wraps from above 0.2 back to -0.2, so about 41 spawns
        // in a row get distinct depths. Example: 0.2 becomes 0.21, which wraps to -0.2.
        monsterZCounter += 0.01f;
        if (monsterZCounter > 0.2f)
        {
            monsterZCounter = -0.2f;
        }
    }

    #endregion
}
