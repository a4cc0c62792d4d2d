/*
 * Applies one player hit to a monster or boss and turns the outcome into rewards, progress and UI
 * updates. HitEnemy picks a branch by the target's tag. It calls the enemy's Hit, rebounds the
 * player for Regular and Spear damage, shows damage text and blood, then acts on the returned
 * result. Injured and Defeated pay bonus coins. Defeated also advances coins, objectives, potion
 * research, dragon unlocks and missions; for bosses it adds boss rewards, skull drops, tutorial
 * state and a save. For monsters, MonsterHitFinishedCallback handles a defeat by calling
 * DestroyMonster, which unhooks the monster and pools it, and may then make a waiting boss rush.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Facebook.Unity;
using ScottGarland;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {

    #region Private methods

    /// <summary>
    /// Attacks enemy with player's hit.
    /// </summary>
    /// <param name="enemyToHit"></param>
    /// <param name="damage"></param>
    /// <param name="critical"></param>
    /// <param name="showHitDamage">If we need to show the appeared number.</param>
    /// <param name="attackPerformedByKnight">If player machine gun attack is performed by auto-following knight, not user.</param>
    /// <param name="additionalCurrencyMultiplierIfInjured">If it's higher than 0, additional bonus currency when enemy is injured is collected.</param>
    /// <param name="additionalCurrencyMultiplierIfDead">If it's higher than 0, additional bonus currency when enemy is defeated is collected.</param>
    private void HitEnemy(GameObject enemyToHit, BigInteger damage,
        Constants.Gameplay.DamageTypes damageType, bool critical = false, float damageCoefficient = 1.0f, bool showHitDamage = true, bool attackPerformedByKnight = false,
        int additionalCurrencyMultiplierIfInjured = 0, int additionalCurrencyMultiplierIfDead = 0) {
        // Status flags are captured before the hit is applied. wasFrozen is set only in the boss
        // branch, so it stays false for monsters when passed to IncrementMission.
        bool wasPoisoned = false;
        bool wasFrozen = false;

        if (enemyToHit.CompareTag("Monster")) {
            var monster = enemyToHit.GetComponent<MonsterController>();


            // Read before monster.Hit runs, so it reflects the poison state going into this hit.
            wasPoisoned = monster.PoisonDamageAbsorbed > 0;

            // The returned NoResult, Injured or Defeated drives the switch below.
            // MonsterHitFinishedCallback is handed over so the monster can report when its hit
            // finishes.
            var hitResult = monster.Hit(damage, damageCoefficient, damageType,
                critical, MonsterHitFinishedCallback);

            // make player bounce back if the enemy was hit with the regular attack or a spear
            if (damageType == Constants.Gameplay.DamageTypes.Regular
                || damageType == Constants.Gameplay.DamageTypes.Spear) {
                player.EnemyHitRebound(critical, attackPerformedByKnight);

                // The fast-tap effect needs all three: a knight attack, a taps multiplier above 1,
                // and the time gate reached. It is placed halfway between the player's first
                // colliding point and the monster centre; e.g. x 2 and x 6 give x 4.
                if (attackPerformedByKnight == true && tapsPerSecondDamageMultiplier > 1 && DateTime.UtcNow >= nextTapsPerSecondEffectsMinimumDateToCreate) {
                    CreateFastTapHitEffectCoroutine(new Vector3((player.GetFirstCollidingPoint().x + monster.GetCenterPosition().x) / 2.0f, monster.GetCenterPosition().y, -7.0f));
                }
            }

            if (showHitDamage == true) {
                // The damage text uses depth -15, while the blood below uses -7.
                gui.CreateHitText("-" + MainManager.Instance.WrapBigInteger(damage), critical, damageType, new Vector3(monster.GetCenterPosition().x, monster.GetCenterPosition().y, -15.0f));
            }

            miniPool.CreateGreenBlood(new Vector3(monster.GetCenterPosition().x, monster.GetCenterPosition().y, -7.0f));

            switch (hitResult) {
                case Constants.Enemy.HitResults.NoResult:
                    break;
                case Constants.Enemy.HitResults.Injured:
                    CollectBonusCoinsWhenEnemyHit(monster, false, damageType, additionalCurrencyMultiplierIfInjured, additionalCurrencyMultiplierIfDead);
                    break;
                case Constants.Enemy.HitResults.Defeated:
                    CollectBonusCoinsWhenEnemyHit(monster, true, damageType, additionalCurrencyMultiplierIfInjured, additionalCurrencyMultiplierIfDead);

                    switch (monster.Type) {
                        case Constants.Enemy.MonsterTypes.Normal:
                            // collect mini coins to get a regular coin
                            miniCoins++;

                            // The payout fires when the count passes 10. A kill that takes
                            // miniCoins from 10 to 11 pays the reward, and 11 % 10 leaves 1.
                            if (miniCoins > 10) {
                                // The reward added to coins is the base mini-coin reward times the
                                // global multiplier.
                                var totalReward = miniCoinsReward * totalRewardMultiplier;
                                coins += totalReward;

                                // Records a coinsEarn event tagged Monsters, with the hero upgrade
                                // level attached.
                                MainManager.Instance.Leanplum.Track("coinsEarn", new Dictionary<string, object> { { "source", "Monsters" }, { "amount", Utils.ConvertBigIntegerToUlong(coins) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

                                // Passes the new coin total together with the local time.
                                gui.TopBar.CollectMiniCoinsReward(coins, DateTime.Now);

                                // count achievement
                                IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, totalReward);

                                miniCoins %= 10;
                            }

                            // The GUI index is miniCoins - 1. After a payout, miniCoins is 1, so
                            // the index returns to 0; a count of 10 gives index 9.
                            gui.TopBar.CollectMiniCoin(miniCoins - 1, monster.GetCenterPosition());
                            IncrementAchievement(Constants.Gameplay.AchievementTypes.KillXMonsters, 1);
                            break;
                        case Constants.Enemy.MonsterTypes.Strong:
                            var totalRewardForStrongEnemy = miniCoinsReward * totalRewardMultiplier;
                            // Strong monsters skip the mini-coin counter. They pay the full base
                            // reward at once, collected in parts from their centre.
                            StartCoroutine(CollectCurrencyByParts(monster.GetCenterPosition(), false, null, Constants.Gameplay.CurrencyTypes.Coins, totalRewardForStrongEnemy, "Monsters", null, null, 1));
                            IncrementAchievement(Constants.Gameplay.AchievementTypes.KillXStrongMonsters, 1);
                            break;
                    }

                    // Kills count only toward objectives that summon a boss or mega boss.
                    if (activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear
                        || activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear) {
                        // count objective
                        if (activeObjective.IsCompleted() == false) {
                            // Progress is bumped and the bar refreshed only while the objective is
                            // still incomplete, so kills after completion change nothing.
                            activeObjective.CurrentValue++;
                            gui.TopBar.SetObjectiveCooldownValue(activeObjective.GetProgressPercentage());

                            // this is needed for a label to show progress only against those who respawn
                            if (actualMegabossLevel == 1 && bossLevel == 1 && boss.AlreadyRushed == false) {
                                // Shows current and target kill counts as localized text.
                                gui.TopBar.SetObjectiveString(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.KillMonsters, new[] { activeObjective.CurrentValue.ToString(), activeObjective.TargetValue.ToString() }));
                            }

                            // Because of the IsCompleted guard above, only the kill that completes
                            // the objective launches the matching boss; later kills cannot launch
                            // it again.
                            if (activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeBossAppear
                                && activeObjective.IsCompleted()) {
                                LaunchBoss(false, false);
                            } else if (activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear
                                && activeObjective.IsCompleted()) {
                                LaunchMegaBoss(false, false);
                            }
                        }
                    }

                    // Each monster defeat lowers the research counter by one. This happens only
                    // while potions are available, research has not started, and the counter is
                    // above zero, so it never goes negative.
                    if (potionsAreAvailable
                        && potionResearchStarted == false
                        && potionsResearchAvailableCounter > 0) {
                        potionsResearchAvailableCounter--;

                        // The potion research item is refreshed only if the Potions section is
                        // queued in the GUI.
                        if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions)) {
                            gui.PotionSection.ResearchItem.SetData(potionsResearchAvailableCounter, potionResearchStarted, default(TimeSpan), 0, potionsUnlocked);
                        }

                        // Updates the gameplay bar's potion button, flagging it when a new potion
                        // is ready or arrivals are unchecked.
                        gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);

                        // When a new potion becomes researchable, the flag is set and the research
                        // handler runs as if its button had been pressed.
                        if (GetIfNewPotionIsReadyForResearch()) {
                            newPotionsArrivedAndUnchecked = true;
                            HandlePotionSectionResearchButtonOnClick();
                        }
                    }

                    // dragons unlock
                    if (nextDragonUpgradeTypeToUnlock != null
                        && monstersLeftForNextDragonUnlock.IsZero == false) {
                        // The BigInteger countdown is guarded by IsZero, so it never drops below
                        // zero. Its predictor and the bar both get the new value.
                        monstersLeftForNextDragonUnlock--;
                        dragonUpgradePredictorsDictionary[nextDragonUpgradeTypeToUnlock.Value].SetMonstersLeftToUnlock(monstersLeftForNextDragonUnlock);
                        gui.GameplayBar.SetDragonsUnlockProgress(monstersLeftForNextDragonUnlock, nextDragonUpgradeTypeToUnlock);
                    }

                    // Missions receive the enemy type, damage type, the pre-hit poison and freeze
                    // flags, and whether the Fire powerup is active.
                    IncrementMission(monster.GetEnemyType(), damageType, wasPoisoned, wasFrozen, powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.Fire));
                    break;
            }
        } else if (enemyToHit.CompareTag("Boss")) {
            var bossHit = enemyToHit.GetComponent<BossController>();

            // Like the monster branch, the flags are read before bossHit.Hit changes the boss.
            wasPoisoned = bossHit.PoisonDamageAbsorbed > 0;
            wasFrozen = bossHit.Frozen;

            bool showArtefactBounceBackHitResultEffect = false;
            bool showPotionBounceBackHitResultEffect = false;
            // Only knight attacks advance the bounce-back and stun counters; other hits leave them
            // as they are.
            if (attackPerformedByKnight == true) {
                // Bounce-back counters move only when the boss is unfrozen and StunTimeout is at
                // or below zero, within a 0.001 tolerance.
                if (bossHit.Frozen == false && Utils.CompareFloatApprox(bossHit.StunTimeout, 0f, 0.001f) <= 0) {
                    // increase hit counter from artefact
                    if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.BossBounceBackFromHit] > 0) {
                        // The counter counts hits down. On the hit that finds it at 0, the effect
                        // fires and a new interval is drawn: the minimum for the artefact level
                        // (index level - 1) plus the rounded range times a 0..1 roll. E.g. a
                        // minimum of 4 and a range of 3 give 4 to 7.
                        if (bounceBackHitCounterFromArtefact > 0) {
                            bounceBackHitCounterFromArtefact--;
                        } else {
                            showArtefactBounceBackHitResultEffect = true;
                            bounceBackHitCounterFromArtefact = MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitArtefactMinIntervals[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.BossBounceBackFromHit] - 1] + Mathf.RoundToInt(MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitArtefactRange * UnityEngine.Random.Range(0, 1f));
                        }
                    }

                    // increase hit counter from potion
                    if (bounceBackFromPotionIsActive == true) {
                        if (bounceBackHitCounterFromPotion > 0) {
                            bounceBackHitCounterFromPotion--;
                        } else {
                            showPotionBounceBackHitResultEffect = true;
                            // Integer Random.Range excludes its maximum, so adding 1 makes
                            // BossBounceBackFromHitPotionMax reachable.
                            bounceBackHitCounterFromPotion = UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitPotionMin, MainManager.Instance.DynamicBalanceData.BossBounceBackFromHitPotionMax + 1);
                        }
                    } else {
                        // Resetting to 0 while the potion is inactive makes the first qualifying
                        // knight hit after activation fire the effect at once.
                        bounceBackHitCounterFromPotion = 0;
                    }
                }

                // check stun artefact
                if (artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.StunBoss] > 0) {
                    // The stun countdown runs on knight hits regardless of the frozen and stun
                    // check above.
                    if (bossStunCounter > 0) {
                        bossStunCounter--;
                    } else {
                        // The duration is added to the existing timeout, so a stun still running
                        // gets longer rather than replaced.
                        bossHit.StunTimeout += MainManager.Instance.DynamicBalanceData.BossStunDuration[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.StunBoss] - 1];
                        // The next interval is about 100 divided by the chance percentage,
                        // jittered by up to ±1 and rounded; a 20 chance gives 4 to 6 hits.
                        bossStunCounter = Mathf.RoundToInt((100.0f / MainManager.Instance.DynamicBalanceData.BossStunChances[artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.StunBoss] - 1]) + UnityEngine.Random.Range(-1.0f, 1.0f));
                    }
                }
            }

            // The bounce-back effect shows if either source fired this hit. Mega bosses get null
            // instead of the next-powerup skulls container.
            var hitResult = bossHit.Hit(damage, damageCoefficient, damageType,
                critical, showArtefactBounceBackHitResultEffect || showPotionBounceBackHitResultEffect, bossHit.IsMega ? null : gui.GameplayBar.NextPowerupButtonSkullsContainer, BossHitFinishedCallback);

            // make player bounce back if the enemy was hit with the regular attack or a spear
            if (damageType == Constants.Gameplay.DamageTypes.Regular
                || damageType == Constants.Gameplay.DamageTypes.Spear) {
                player.EnemyHitRebound(critical, attackPerformedByKnight);

                if (attackPerformedByKnight == true && tapsPerSecondDamageMultiplier > 1 && DateTime.UtcNow >= nextTapsPerSecondEffectsMinimumDateToCreate) {
                    CreateFastTapHitEffectCoroutine(new Vector3((player.GetFirstCollidingPoint().x + bossHit.GetCenterPosition().x) / 2.0f, bossHit.GetCenterPosition().y, -7.0f));
                }
            }

            // Boss damage text is always shown; showHitDamage is not consulted in this branch.
            var damageString = "-" + MainManager.Instance.WrapBigInteger(damage);
            if (damageType == Constants.Gameplay.DamageTypes.Cannon
                && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss] > 0) {
                // With the cannon artefact, a tagged line showing the multiplier goes above the
                // damage. "#.#" formats 1.0 plus a bonus of 0.5 as "1.5x".
                damageString = "^C00FE00FF" + (1.0f + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss])).ToString("#.#") + "x\n^CFFFFFFFF" + damageString;
            }

            gui.CreateHitText(damageString, critical, damageType, new Vector3(bossHit.GetCenterPosition().x, bossHit.GetCenterPosition().y, -15.0f));

            miniPool.CreateGreenBlood(new Vector3(bossHit.GetCenterPosition().x, bossHit.GetCenterPosition().y, -7.0f));

            switch (hitResult) {
                case Constants.Enemy.HitResults.NoResult:
                    break;
                case Constants.Enemy.HitResults.Injured:
                    CollectBonusCoinsWhenEnemyHit(bossHit, false, damageType, additionalCurrencyMultiplierIfInjured, additionalCurrencyMultiplierIfDead);
                    break;
                case Constants.Enemy.HitResults.Defeated:
                    CollectBonusCoinsWhenEnemyHit(bossHit, true, damageType, additionalCurrencyMultiplierIfInjured, additionalCurrencyMultiplierIfDead);

                    // Bosses are defeated directly here, whereas monsters are removed through
                    // MonsterHitFinishedCallback.
                    bossHit.Defeat();

                    // -1 marks that no boss has died yet; the first death sets the countdown to 2.
                    // After that it drops by one only on deaths where the tutorial was shown on
                    // that boss, and the per-boss flag is cleared each time.
                    if (bossesLeftToShowOptionalRefillTutorial == -1) {
                        // optional boost tutorial won't be shown until the prescribed amount of bosses are dead
                        bossesLeftToShowOptionalRefillTutorial = 2;
                    } else if (bossesLeftToShowOptionalRefillTutorial > 0 && optionalRefillTutorialWasShownOnCurrentBoss == true) {
                        optionalRefillTutorialWasShownOnCurrentBoss = false;
                        bossesLeftToShowOptionalRefillTutorial--;
                    }

                    // SHOW REFILL BUTTON IF NEEDED
                    // NOTE: if the the objective is to kill even more bosses (bosses respawn upon death), the progress won't be shown after the boss is defeated (just until he's rushing)
                    gui.TopBar.SetCooldownsRefillButtonActive(((activeObjective.Type == ObjectiveData.Types.KillBoss && boss.IsStillAlive) || (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.IsStillAlive)) && ((actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.GetSecondUnlockBossNumber(actualMegabossLevel))) && powerupManager.GetIfAllPowerupsAreReloaded() == false, bossesLeftToShowOptionalRefillTutorial > 0);

                    if (bossHit.IsMega == false) {
                        // the first (regular) boss was killed

                        // start gold coins chain collection
                        var coinsReward = (Utils.MultiplyBigIntegerByFloat(miniCoinsReward, MainManager.Instance.DynamicBalanceData.BossCurrencyCoefficient)) * totalRewardMultiplier;

                        // The floor of 1 keeps a boss from paying nothing when scaling rounds down
                        // to zero.
                        if (coinsReward == 0) {
                            coinsReward = 1;
                        }

                        // On the first mega-boss level, the designated bonus boss pays at least
                        // CoinsBonusBossAmount.
                        if (actualMegabossLevel == 1
                            && bossLevel == MainManager.Instance.DynamicBalanceData.CoinsBonusBossNumber
                            && coinsReward < MainManager.Instance.DynamicBalanceData.CoinsBonusBossAmount) {
                            coinsReward = MainManager.Instance.DynamicBalanceData.CoinsBonusBossAmount;
                        }

                        StartCoroutine(CollectCurrencyByParts(bossHit.transform.position, false, null, Constants.Gameplay.CurrencyTypes.Coins, coinsReward, "Boss", bossHit, null, 10));

                        // start ingredients collection
                        if (potionsAreAvailable) {
                            // Ingredient groups are handed out in list order. The read happens
                            // before the wrap check, so the index must already be valid on entry;
                            // afterwards it wraps to 0 at the end of the list or if negative.
                            var ingredientToTake = MainManager.Instance.DynamicBalanceData.BossIngredientGiveList[bossIngredientGiveIndex];
                            bossIngredientGiveIndex++;
                            if (bossIngredientGiveIndex >= MainManager.Instance.DynamicBalanceData.BossIngredientGiveList.Count || bossIngredientGiveIndex < 0) {
                                bossIngredientGiveIndex = 0;
                            }

                            // The most rare ingredient of the chosen group is collected with a UI
                            // flight from the boss centre.
                            CollectIngredientWithDynamicUI(bossHit.GetCenterPosition(), false, null, GetMostRareIngredientFromGroup(ingredientToTake));

                            // start skulls collect
                            var skullsToCollect = 0;
                            if (potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.SkullForBoss1)) {
                                // The state machine means: -1 or 1 gives a sure skull; 0 rolls
                                // 50%; 2 after a successful roll gives none. Tracing it, two
                                // bosses in a row never both miss, and three in a row never all
                                // drop.
                                switch (lastSkullForBossPotionReward) {
                                    case -1:
                                    case 1:
                                        lastSkullForBossPotionReward = 0;
                                        skullsToCollect += 1;
                                        break;
                                    case 0:
                                        var skullWillDrop = UnityEngine.Random.value <= 0.5f ? true : false;
                                        lastSkullForBossPotionReward = skullWillDrop ? 2 : 1;
                                        if (skullWillDrop == true) {
                                            skullsToCollect += 1;
                                        }
                                        break;
                                    default:
                                        lastSkullForBossPotionReward = 1;
                                        break;
                                }
                            }

                            // The second and third skull potions add a fixed 2 and 3 on top of the
                            // first potion's result.
                            if (potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.SkullForBoss2)) {
                                skullsToCollect += 2;
                            }

                            if (potionTimeoutsDictionary.ContainsKey(Constants.Gameplay.PotionTypes.SkullForBoss3)) {
                                skullsToCollect += 3;
                            }

                            if (skullsToCollect > 0) {
                                // Once skulls land, artefact availability and the exclamation
                                // state are recomputed, because skull count feeds them.
                                StartCoroutine(CollectCurrencyByParts(bossHit.transform.position, false, () => {
                                    UpdateAtLeastOneArtefactIsAvailable();

                                    recheckedArtefactsAfterSkullsChanged = false;

                                    UpdateArtefactsExclamation();
                                    gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
                                }, Constants.Gameplay.CurrencyTypes.Skulls, skullsToCollect, "Boss", bossHit, null, 10));
                            }
                        }

                        IncrementAchievement(Constants.Gameplay.AchievementTypes.KillXBosses, 1);

                        // check powerup progress
                        if (actualMegabossLevel == 1 && bossLevel == 1) {
                            Constants.Gameplay.PowerupTypes? powerupType = null;
                            int powerupUnlockBossLevel = 0;

                            if (actualMegabossLevel > 1 || bossLevel > 1 || boss.IsStillAlive == false) {
                                MainManager.Instance.DynamicBalanceData.GetNextPowerupData(actualMegabossLevel, megaBossLevel, bossLevel, (boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillBoss), powerupManager.GetIfPowerupIsUnlocked, ref powerupType, ref powerupUnlockBossLevel);
                            }

                            gui.GameplayBar.SetNextPowerupData(powerupType, powerupUnlockBossLevel, false);
                        }
                    }

                    // Boss missions use the freeze and poison flags captured before this hit.
                    IncrementMission(bossHit.GetEnemyType(), damageType, wasPoisoned, wasFrozen, powerupManager.GetIfPowerupIsInUse(Constants.Gameplay.PowerupTypes.Fire));

                    // The first boss defeat turns off the tap tutorial once; later defeats skip
                    // this.
                    if (tapTutorialIsShown == false) {
                        tapTutorialIsShown = true;
                        gui.GameplayBar.SetTapTutorialEnabled(false, false);
                    }

                    // Progress is saved after every boss defeat.
                    MainManager.Instance.Save(true);
                    break;
            }

            // Runs for every hit result, including NoResult, so the bar tracks each hit. A regular
            // boss reads bossHit.Health, while a mega boss reads the megaBoss field.
            if (bossHit.IsMega == false) {
                // update the first boss' health indicated in the top bar
                activeObjective.CurrentValue = bossHit.Health;
                gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
            } else if (bossHit.IsMega == true) {
                activeObjective.CurrentValue = megaBoss.Health;
                gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
            }
        } else {
            // Any object tagged neither Monster nor Boss aborts the hit with an exception.
            throw new Exception("wrong object on wrong layer");
        }
    }

    #endregion Private methods


    /// <summary>
    /// Runs when a monster's hit finishes. Only Defeated has an effect; NoResult and Injured fall
    /// through to nothing.
    /// </summary>
    private void MonsterHitFinishedCallback(MonsterController monsterTarget, Constants.Enemy.HitResults hitResult) {
        switch (hitResult) {
            case Constants.Enemy.HitResults.NoResult:
            case Constants.Enemy.HitResults.Injured:
                break;
            case Constants.Enemy.HitResults.Defeated:
                // keep track on encountered enemy
                if (monsterTarget.EnemyTag != null) {
                    // Untagged monsters are not recorded.
                    enemiesEncounteredDictionary[monsterTarget.EnemyTag] = true;
                }

                // The monster is removed before the count check below, so monstersList.Count
                // already excludes it.
                DestroyMonster(monsterTarget);

                // A boss waiting in ReadyToRush charges only once the last monster is gone. The
                // KillBoss and KillMegaBoss objectives each rush their own boss.
                if (activeObjective.Type == ObjectiveData.Types.KillBoss
                    && boss.State == Constants.Enemy.BossStates.ReadyToRush
                    && monstersList.Count == 0) {
                    boss.Rush();
                } else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss
                    && megaBoss.State == Constants.Enemy.BossStates.ReadyToRush
                    && monstersList.Count == 0) {
                    megaBoss.Rush();
                }
                break;
        }
    }

    /// <summary>
    /// Takes the monster out of play. It leaves monstersList, loses each event handler this class
    /// attached, and goes back to miniPool. Unhooking first means a monster taken from the pool
    /// again does not keep this class's old handlers.
    /// </summary>
    private void DestroyMonster(MonsterController monsterToDestroy) {
        // remove monster from the monsters' list
        monstersList.Remove(monsterToDestroy);

        // unsubscribe from events' subscription
        monsterToDestroy.OnPoisonTick -= HandleHittableOnPoisonTick;
        monsterToDestroy.OnFireTick -= HandleHittableOnFireTick;
        monsterToDestroy.OnHorseContactedWhenDead -= HandleMonsterOnHorseContactedWhenDead;
        monsterToDestroy.OnMonsterDied -= HandleMonsterOnDied;
        monsterToDestroy.OnHypnotizedEncounteredAnotherMonster -= HandleMonsterOnHypnotizedEncounteredAnotherMonster;

        // return monster to pool
        miniPool.ReturnMonsterToPool(monsterToDestroy);
    }
}
