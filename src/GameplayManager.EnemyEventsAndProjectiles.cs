/*
 * Handles what happens when enemies finish a rush, die, take damage over time, or touch the
 * treasure horse, and spawns the snowball, cannonball, arrow and poison projectiles. The event
 * handlers update the shared partial-class state (the linked list of active monsters, tutorial
 * progress, coin counters, boost state) and then refresh the GUI. Every projectile comes from
 * miniPool, gets a type and a start position, subscribes HandleProjectileOnEnemyContacted and
 * HandleProjectileOnDestroy, is added to allProjectilesList and is then initialised. Falling
 * projectiles are aimed ahead of a moving target by GetFallingProjectileXOffset, which estimates
 * how far the target travels while the projectile drops.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using ScottGarland;
using DG.Tweening;
using Facebook.Unity;
using System.Linq;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {

    #region Event handlers

    /// <summary>
    /// Runs after the regular boss ends a rush. It reschedules the coin ghost, shows a one-time
    /// speech bubble, hides the boss, brings back mini monsters, closes the boss tutorials,
    /// advances the boost state and saves.
    /// </summary>
    private void HandleBossOnRushFinished (BossController target, bool thisWasFirstRush) {
        // The next ghost date is only rerolled once the previous one has passed, so repeated
        // rushes cannot keep pushing it later. The interval is a random roll scaled down by the
        // artefact bonus: a roll of 100 with a 0.2 bonus gives 80 seconds.
        if (coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0) {
            coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds((UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f - Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency]))));
        }

        // The bubble appears only once, because the flag is set before it is built. It is anchored
        // to the left camera edge with about two thirds of its half-width showing.
        if (!bossIllbebackShown) {
            bossIllbebackShown = true;

            var speechBubbleSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
            speechBubbleSprite.transform.parent = transform;
            speechBubbleSprite.SetSprite(MainManager.Instance.UIAtlas2, "textBubble");
            speechBubbleSprite.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + speechBubbleSprite.GetBounds().extents.x * 0.66f, -1.56f, -6f);

            var speechBubbleText = MainManager.Instance.Pool.GetNextDynamicText();
            // The text is parented to the bubble sprite, so it follows the sprite's scale-in and
            // upward drift without tweens of its own.
            speechBubbleText.transform.parent = speechBubbleSprite.transform;
            speechBubbleText.transform.localPosition = new Vector3(0.55f, 1, -0.01f);
            speechBubbleText.SetShadow(false);
            speechBubbleText.TextMeshComponent.anchor = TextAnchor.MiddleCenter;
            speechBubbleText.TextMeshComponent.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.IllBeBack);
            speechBubbleText.TextMeshComponent.color = Color.black;

            // Starts at zero scale and pops to full size in 0.1 seconds.
            speechBubbleSprite.transform.localScale = new Vector3(0f, 0f, 1f);
            speechBubbleSprite.transform.DOScale(new Vector3(1f, 1f, 1f), 0.1f);

            //Fade out dialog

            DOTween.ToAlpha(() => { return speechBubbleSprite.color; }, (param) => { speechBubbleSprite.color = param; }, 0f, 0.5f).SetDelay(3f);
            
            // After the 3 second delay, the sprite fades over 0.5 seconds and drifts up over 1
            // second. It is returned to the pool only when the longer move tween completes.
            speechBubbleSprite.transform.DOBlendableMoveBy(Vector3.up, 1f).SetDelay(3f).OnComplete(delegate() {
                MainManager.Instance.Pool.FinishUsingSprite(speechBubbleSprite);
            });

            // The text fades on its own tween because the sprite's alpha tween does not touch the
            // TextMesh colour. Its shadow is switched back on before the text goes back to the
            // pool, which undoes the SetShadow(false) used for this bubble.
            DOTween.ToAlpha(() => { return speechBubbleText.TextMeshComponent.color; }, (param) => { speechBubbleText.TextMeshComponent.color = param; }, 0f, 0.5f).SetDelay(3f).OnComplete(delegate() {
                speechBubbleText.SetShadow(true);
                MainManager.Instance.Pool.FinishUsingText(speechBubbleText);
            });
        }

        // Health is refilled only when the balance data asks for it. Otherwise the boss keeps the
        // damage it took for its next appearance.
        if (MainManager.Instance.DynamicBalanceData.RestoreBossHealthAfterRush) {
            target.RestoreHealth();
        }

        // The boss leaves and mini monsters take over, using the objective that counts kills
        // toward the boss's return.
        target.Hide();

        //Show minimonsters

        LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeBossAppear, 0);

        // Upgrades and dragons become visible from the first rush the player survives onward, and
        // stay visible.
        if (!showUpgrades) {
            showUpgrades = true;
        }

        if (!showDragons) {
            showDragons = true;
        }

        //Show tutorials if they are not exhausted yet

        ShowTutorialGroup(Constants.Gameplay.TutorialGroups.BossGone);

        if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.BossStartRushHit)) {
            tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.BossStartRushHit] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.BossStartRushHit].Count; //finish group as it's a safety measure
        }

        // Like the rush-hit group, the boss-dead tutorial is force-completed by setting its index
        // to the group length, so it will not show later.
        if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.BossDead)) {
            tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.BossDead] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.BossDead].Count;
        }

        // State 1 moves to 2 here, and the top bar is told to show boost mode only for state 2.
        if (shortMegaRewardBoostState == 1) {
            shortMegaRewardBoostState = 2;

            gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
        }

        //Finish tutorial if it's not finished yet

        if (!tapTutorialIsShown) {
            // The tap tutorial is closed for good once any boss rush has finished.
            tapTutorialIsShown = true;

            gui.GameplayBar.SetTapTutorialEnabled(false, false);
        }

        // Saves so that the flags, tutorial indexes and ghost date set above survive a restart.
        MainManager.Instance.Save();
    }

    /// <summary>
    /// Works like the regular boss handler but without the speech bubble, the flags or the tutorial
    /// changes. It relaunches the minions that count toward the mega boss.
    /// </summary>
    private void HandleMegaBossOnRushFinished(BossController target, bool thisWasFirstRush) {
        if (coinGhostNextAppearanceDate.CompareTo(DateTime.UtcNow) <= 0) {
            coinGhostNextAppearanceDate = DateTime.UtcNow.AddSeconds((UnityEngine.Random.Range(MainManager.Instance.DynamicBalanceData.CoinGhostMinAppearInterval, MainManager.Instance.DynamicBalanceData.CoinGhostMaxAppearInterval) * (1f - Constants.Gameplay.GetGoldenDragonBonusFrequencyPercentage(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.GoldenDragonFrequency]))));
        }

        if (MainManager.Instance.DynamicBalanceData.RestoreBossHealthAfterRush) {
            target.RestoreHealth();
        }
        target.Hide();

        //Show minimonsters

        LaunchMonsters(ObjectiveData.Types.KillMonstersToMakeMegaBossAppear, 0, false);
        
        if (shortMegaRewardBoostState == 1) {
            shortMegaRewardBoostState = 2;
            
            gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);
        }

        MainManager.Instance.Save();
    }

    /// <summary>
    /// Damage-over-time ticks from poison and fire go through the same HitEnemy path as direct hits
    /// and differ only in damage type.
    /// </summary>
    private void HandleHittableOnPoisonTick(IHittable target, BigInteger damage) {
        HitEnemy(target.GetGameObject(), damage, Constants.Gameplay.DamageTypes.Poison, false, 1, true, false, 0);
    }

    private void HandleHittableOnFireTick(IHittable target, BigInteger damage) {
        HitEnemy(target.GetGameObject(), damage, Constants.Gameplay.DamageTypes.Fire, false, 1, true, false, 0);
    }

    /// <summary>
    /// Unlinks the dead monster from the doubly linked list of active monsters. Left neighbours are
    /// nearer the player and right neighbours farther, so the nearest pointer moves right and the
    /// farthest pointer moves left. For a list A–B–C where B dies, A and C become neighbours.
    /// </summary>
    private void HandleMonsterOnDied(MonsterController target) {
        if (target.ActiveMonsterToTheLeft != null) {
            target.ActiveMonsterToTheLeft.ActiveMonsterToTheRight = target.ActiveMonsterToTheRight;
        }

        if (target.ActiveMonsterToTheRight != null) {
            target.ActiveMonsterToTheRight.ActiveMonsterToTheLeft = target.ActiveMonsterToTheLeft;
        }
        
        // The player's NearestMonster reference is kept in step with the manager's nearest
        // monster. If the list becomes empty, both are set to null.
        if (target == activeMonsterNearestToPlayer) {
            activeMonsterNearestToPlayer = target.ActiveMonsterToTheRight;
            player.NearestMonster = activeMonsterNearestToPlayer;
        }

        if (target == activeMonsterFarthestFromPlayer) {
            activeMonsterFarthestFromPlayer = target.ActiveMonsterToTheLeft;
        }
        
        // When auto-attack was targeting the dead monster, the target moves right. Monsters whose
        // distance is below minus half their collider width are skipped, because they have already
        // passed the player. The loop stops at the first monster that has not passed, or at null.
        if (player.AutoAttackHelper.IsActive && target == player.AutoAttackHelper.NearestMonster) {
            player.AutoAttackHelper.NearestMonster = target.ActiveMonsterToTheRight;

            while (player.AutoAttackHelper.NearestMonster != null) {
                if (player.AutoAttackHelper.GetDistanceToMonster(player.AutoAttackHelper.NearestMonster) < -player.AutoAttackHelper.NearestMonster.GetCollider().size.x * 0.5f) {
                    player.AutoAttackHelper.NearestMonster = player.AutoAttackHelper.NearestMonster.ActiveMonsterToTheRight;
                }
                else {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A hypnotized monster that touches another monster deals damage equal to the Dragon20 upgrade
    /// at its current level. Player damage multipliers are applied to that value, and a critical
    /// flare is drawn at the victim's centre.
    /// </summary>
    private void HandleMonsterOnHypnotizedEncounteredAnotherMonster(MonsterController target, MonsterController anotherMonster) {
        var clonedDamage = dragonUpgradePredictorsDictionary[Constants.Gameplay.UpgradeTypes.Dragon20].GetDamageForCurrentLevel();
        clonedDamage = player.MultiplyDamageByAllDamageMultipliers(clonedDamage);

        HitEnemy(anotherMonster.gameObject, clonedDamage, Constants.Gameplay.DamageTypes.OtherDamage, false, 1f, true);

        CreateCriticalFlare(new Vector3(anotherMonster.GetCenterPosition().x, anotherMonster.GetCenterPosition().y, -7));        
    }

    /// <summary>
    /// Dead monsters can bounce off the treasure horse only while the horse allows it. Each bounce
    /// plays the bounce animation, notifies the horse and counts toward the bounce achievement.
    /// </summary>
    private void HandleMonsterOnHorseContactedWhenDead(MonsterController target) {
        if (treasureHorse.CanEnemyBounceOff()) {
            switch (target.Type) {
                case Constants.Enemy.MonsterTypes.Normal:
                    // Normal monsters add one mini coin. The reward is paid when the count goes
                    // above 10; for example 10 becomes 11, the reward is granted, and 11 % 10
                    // leaves 1, so the next icon index is 0.
                    miniCoins++;

       
                    if (miniCoins > 10) {
                        // The reward is miniCoinsReward times totalRewardMultiplier. It is added
                        // to coins, tracked as an analytics event with the new coin total, and
                        // counted toward the coin achievement.
                        var actualMiniCoinsRewardNormal = miniCoinsReward * totalRewardMultiplier;
                        coins += actualMiniCoinsRewardNormal;

                        MainManager.Instance.Leanplum.Track("coinsEarn", new System.Collections.Generic.Dictionary<string, object>() {
                            { "source", "HorseBounce" },
                            { "amount", Utils.ConvertBigIntegerToUlong(coins) },
                            { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
                        });

                        gui.TopBar.CollectMiniCoinsReward(coins, DateTime.Now);
                        IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, actualMiniCoinsRewardNormal);

                        miniCoins %= 10;
                    }

                    // Uses a zero-based icon slot, so counts 1 to 10 fill slots 0 to 9.
                    gui.TopBar.CollectMiniCoin(miniCoins - 1, target.GetSpriteCenterPosition());
                break;
                // Strong monsters skip the mini coin counter and pay the full reward at once, as
                // animated coin pieces flying from the sprite centre.
                case Constants.Enemy.MonsterTypes.Strong:
                    var actualMiniCoinsRewardStrong = miniCoinsReward * totalRewardMultiplier;
                    StartCoroutine(CollectCurrencyByParts(target.GetSpriteCenterPosition(), false, null, Constants.Gameplay.CurrencyTypes.Coins, actualMiniCoinsRewardStrong, "HorseBounce", null, null, 1));
                break;
            }
            
            target.StartCoroutine(target.BounceOffTheHorseCoroutine());
            treasureHorse.BounceEnemyOff();
            IncrementAchievement(Constants.Gameplay.AchievementTypes.BounceEnemyOffHorseXTimes, 1);
        }
    }

    /// <summary>
    /// A bouncing dead boss pays miniCoinsReward scaled by the boss currency coefficient and the
    /// reward multiplier. The payout is never less than one coin.
    /// </summary>
    private void HandleBossOnHorseContactedWhenDead(BossController target) {
        if (treasureHorse.CanEnemyBounceOff()) {
            var actualMiniCoinsRewardBoss = Utils.MultiplyBigIntegerByFloat(miniCoinsReward, MainManager.Instance.DynamicBalanceData.BossCurrencyCoefficient) * totalRewardMultiplier;

            if (actualMiniCoinsRewardBoss == 0) {
                actualMiniCoinsRewardBoss = 1;
            }

            // On the first mega boss level, the configured bonus boss pays at least the configured
            // bonus amount. This raises low rewards but leaves higher ones as they are.
            if (actualMegabossLevel == 1 && bossLevel == MainManager.Instance.DynamicBalanceData.CoinsBonusBossNumber && actualMiniCoinsRewardBoss < MainManager.Instance.DynamicBalanceData.CoinsBonusBossAmount) {
                actualMiniCoinsRewardBoss = MainManager.Instance.DynamicBalanceData.CoinsBonusBossAmount;
            }

            StartCoroutine(CollectCurrencyByParts(target.GetSpriteCenterPosition(), false, null, Constants.Gameplay.CurrencyTypes.Coins, actualMiniCoinsRewardBoss, "HorseBounce", null, null, 1));

            target.StartCoroutine(target.BounceOffTheHorseCoroutine());
            treasureHorse.BounceEnemyOff();
        }
    }

    /// <summary>
    /// A mega boss with more than one life left uses the ghost coefficient, and on its last life it
    /// uses the regular mega boss coefficient. Like the boss handler, it raises a zero result to
    /// one coin. It does not count toward the bounce achievement.
    /// </summary>
    private void HandleMegaBossOnHorseContactedWhenDead(BossController target) {
        if (treasureHorse.CanEnemyBounceOff()) {
            var actualMiniCoinsRewardBoss = Utils.MultiplyBigIntegerByFloat(miniCoinsReward, target.Lives > 1 ? MainManager.Instance.DynamicBalanceData.MegaBossGhostCurrencyCoefficient : MainManager.Instance.DynamicBalanceData.MegaBossCurrencyCoefficient) * totalRewardMultiplier;

            if (actualMiniCoinsRewardBoss == 0) {
                actualMiniCoinsRewardBoss = 1;
            }

            StartCoroutine(CollectCurrencyByParts(target.GetSpriteCenterPosition(), false, null, Constants.Gameplay.CurrencyTypes.Coins, actualMiniCoinsRewardBoss, "HorseBounce", null, null, 1));

            target.StartCoroutine(target.BounceOffTheHorseCoroutine());
            treasureHorse.BounceEnemyOff();
        }
    }

    #endregion

    /// <summary>
    /// Applies the effects of a finished unlock. It first refreshes the "next powerup" preview,
    /// then enables the GUI section or object for the unlocked item, then starts the matching
    /// tutorial.
    /// </summary>
    private void CompleteUnlockingUnlockableUniversal(Constants.Gameplay.UnlockableTypes unlockable) {
        //Change display if any powerups left

        Constants.Gameplay.PowerupTypes? nextPowerupCanBeUnlocked = null;
        // Stays null and 0 when the lookup below is skipped, which happens on the very first boss
        // of the first mega boss level while that boss is alive. Those values are what the
        // gameplay bar receives in that case.
        int nextPowerupLevelCanBeUnlocked = 0;

        if (actualMegabossLevel > 1 || bossLevel + 1 > 1 || !boss.IsStillAlive) {
            // The boss level is passed as bossLevel + 1. The flag is true while the boss is alive
            // or the objective is to kill it.
            MainManager.Instance.DynamicBalanceData.GetNextPowerupData(actualMegabossLevel, megaBossLevel, bossLevel + 1, boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillBoss, powerupManager.GetIfPowerupIsUnlocked, ref nextPowerupCanBeUnlocked, ref nextPowerupLevelCanBeUnlocked);
        }

        gui.GameplayBar.SetNextPowerupData(nextPowerupCanBeUnlocked, nextPowerupLevelCanBeUnlocked, false);

        //Unlock available powerup

        switch (unlockable) {
            // These powerups only need the upgrade bar rebuilt so their upgrade items show up.
            case Constants.Gameplay.UnlockableTypes.Lightning:
            case Constants.Gameplay.UnlockableTypes.Snowball:
            case Constants.Gameplay.UnlockableTypes.Poison:
            case Constants.Gameplay.UnlockableTypes.Fire:
                gui.UpgradesBar.SetUpgradeItemsEnabledAndReposition(upgradeLevelsDictionary);
            break;
            // The cannon also has to be enabled in the scene, and it starts the second-powerup
            // tutorial.
            case Constants.Gameplay.UnlockableTypes.Cannon:
                gui.UpgradesBar.SetUpgradeItemsEnabledAndReposition(upgradeLevelsDictionary);
                cannon.SetEnabled(true);

                ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UseSecondPowerup);
            break;
            // Marks the equipment section as available and new, and not yet opened, so the
            // gameplay bar can highlight it.
            case Constants.Gameplay.UnlockableTypes.EquipmentSection:
                equipmentIsAvailable = true;
                newEquipmentArrivedAndUnchecked = true;
                openedEquipmentSectionAfterUnlock = false;

                gui.GameplayBar.SetEquipmentEnabled(equipmentIsAvailable, newEquipmentArrivedAndUnchecked, !openedEquipmentSectionAfterUnlock);

                // If the hero has already reached the ring level in some kingdom, rings unlock
                // together with swords. The ring tutorial is then marked complete so it does not
                // run on top of the sword tutorial.
                if (maxHeroLevelInAllKingdoms >= MainManager.Instance.DynamicBalanceData.EquipmentRingsLevelToOpen && !equipmentRingsAvailable) {
                 equipmentRingsAvailable = true;
                 gui.EquipmentSection.SetCurrentSection(gui.EquipmentSection.CurrentEquipmentSection, equipmentRingsAvailable);

                 if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.EquipmentRings)) {
                    tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.EquipmentRings] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.EquipmentRings].Count;
                 }
                }

                ShowTutorialGroup(Constants.Gameplay.TutorialGroups.EquipmentSwords);
            break;
            // The potions button is also highlighted when a potion is ready for research, not only
            // when new potions arrived.
            case Constants.Gameplay.UnlockableTypes.PotionsSection:
                potionsAreAvailable = true;
                newPotionsArrivedAndUnchecked = true;
                openedPotionSectionAfterUnlock = false;

                gui.GameplayBar.SetPotionsEnabled(potionsAreAvailable, GetIfNewPotionIsReadyForResearch() || newPotionsArrivedAndUnchecked, !openedPotionSectionAfterUnlock);

                ShowTutorialGroup(Constants.Gameplay.TutorialGroups.Potions);
            break;
            case Constants.Gameplay.UnlockableTypes.Horse:
                // Treasure income starts counting from the moment of unlock, so no treasure builds
                // up for the time before.
                lastTreasureIncomeDate = DateTime.UtcNow;

                horseUnlocked = true;

                treasureHorse.SetUnlocked(horseUnlocked);
                gui.TopBar.SetTreasuresMode(horseUnlocked, treasures >= maxTreasures, treasures >= GetMinimumTreasuresToConvert());

                ShowTutorialGroup(Constants.Gameplay.TutorialGroups.TreasureHorseUnlock);
            break;
        }

        var convertedPowerup = Constants.Gameplay.ConvertUnlockableToPowerup(unlockable);

        // The first-powerup tutorial runs only for the powerup that balance data lists as first
        // for the current mega boss level. Non-powerup unlockables convert to null and are
        // skipped.
        if (convertedPowerup != null && convertedPowerup.Value == MainManager.Instance.DynamicBalanceData.GetFirstUnlockablePowerup(actualMegabossLevel)) {
            ShowTutorialGroup(Constants.Gameplay.TutorialGroups.UseFirstPowerup);
        }
    }

    /// <summary>
    /// Drops a snowball from just above the top camera edge, aimed ahead of the boss. It uses
    /// gravity 15 and a boss speed conversion of Speed.x / 100 * 60.
    /// </summary>
    public void LaunchSnowball(BossController target) {
        var snowball = miniPool.GetProjectileFromPool();
        snowball.SetType(Constants.OtherObjects.ProjectileTypes.Snowball);

        snowball.transform.parent = transform;

        float xOffset = GetFallingProjectileXOffset(target.GetCollider().size.y, (target.Speed.x / 100f * 60f), snowball.GetBounds().extents.y, 15f);
        // The aimed x is clamped so that the whole snowball stays inside the camera horizontally.
        float xOffsetLimited = Mathf.Clamp(target.transform.position.x + xOffset, MainManager.Instance.GlobalCameraRect.xMin + snowball.GetBounds().extents.x, MainManager.Instance.GlobalCameraRect.xMax - snowball.GetBounds().extents.x);

        // Each new projectile sits slightly closer in z than the ones already in the list; with 3
        // in the list, z is -6.0003. This keeps the draw order stable.
        snowball.transform.position = new Vector3(xOffsetLimited, MainManager.Instance.GlobalCameraRect.yMax + snowball.GetBounds().extents.y, -6f - 0.0001f * allProjectilesList.Count);
        snowball.OnEnemyContacted += HandleProjectileOnEnemyContacted;
        snowball.OnDestroy += HandleProjectileOnDestroy;

        allProjectilesList.Add(snowball);

        snowball.Init(this, player, 0);

        // The camera shake and the explosion at the top edge of the screen start at the same
        // moment the snowball is launched.
        MainManager.Instance.ShakeCamera(0.75f, 1.0f);
        
        StartCoroutine(CreateSnowballExplosionCoroutine(new Vector3(snowball.transform.position.x, MainManager.Instance.GlobalCameraRect.yMax, snowball.transform.position.z), true));
    }

    /// <summary>
    /// Fires one cannonball plus one per CannonMultiShot artefact level. Each cannonball is added
    /// both to the shared list and to the cannon-only list.
    /// </summary>
    public IEnumerator ShootCannonCoroutine() {
        var cannonBallsToShoot = 1 + artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonMultiShot];

        for (var i = 0; i < cannonBallsToShoot; i++) {
            var cannonball = miniPool.GetProjectileFromPool();
            cannonball.SetType(Constants.OtherObjects.ProjectileTypes.Cannonball);

            cannonball.transform.parent = transform;
            cannonball.transform.position = new Vector3(cannon.transform.position.x + cannon.GetBounds().extents.x * 0.65f, cannon.transform.position.y + cannon.GetBounds().size.y, -6f - 0.0001f * allProjectilesList.Count);
            cannonball.OnEnemyContacted += HandleProjectileOnEnemyContacted;
            cannonball.OnDestroy += HandleProjectileOnDestroy;

            allProjectilesList.Add(cannonball);
            cannonProjectilesOnlyList.Add(cannonball);

            // The loop index goes into Init, so each ball in a volley can behave differently.
            cannonball.Init(this, player, i);

            // Waits 0.01 seconds between balls but not after the last one. For example, 3 balls
            // wait twice. The shot sound plays once per volley, after the loop.
            if (cannonBallsToShoot > 1 && i < cannonBallsToShoot - 1) {
                yield return new WaitForSeconds(0.01f);
            }
        }

        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CannonShoot, 1, 0, UnityEngine.Random.Range(0.8f, 1.2f));
    }

    #region Projectiles

    /// <summary>
    /// Bow shots are limited to one every 0.10 seconds. Shots not from the bow ignore the cooldown,
    /// but they still reset it.
    /// </summary>
    private void ShootArrow(bool fromBow) {
        if (!fromBow || DateTime.UtcNow >= nextArrowAvailableDate) {
            nextArrowAvailableDate = DateTime.UtcNow.AddSeconds(0.10f);

            var arrow = miniPool.GetProjectileFromPool();
            arrow.SetType(Constants.OtherObjects.ProjectileTypes.Arrow);

            arrow.transform.parent = transform;

            if (fromBow) {
                // Bow arrows start at the top-right corner of the bow sprite. Other arrows start
                // just off the left camera edge, at the same height.
                arrow.transform.position = new Vector3(bowSprite.transform.position.x + bowSprite.GetBounds().extents.x + arrow.GetBounds().extents.x * 0.5f * Mathf.Cos(45f), bowSprite.transform.position.y + bowSprite.GetBounds().extents.y + arrow.GetBounds().extents.x * 0.5f * Mathf.Sin(45f), -6f - 0.0001f * allProjectilesList.Count);
            }
            else {
                arrow.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin - arrow.GetBounds().extents.x * 0.5f * Mathf.Cos(45f), bowSprite.transform.position.y + bowSprite.GetBounds().extents.y + arrow.GetBounds().extents.x * 0.5f * Mathf.Sin(45f), -6f - 0.0001f * allProjectilesList.Count);
            }
            
            arrow.OnEnemyContacted += HandleProjectileOnEnemyContacted;
            arrow.OnDestroy += HandleProjectileOnDestroy;

            allProjectilesList.Add(arrow);

            // Init receives 0 for bow arrows and 1 for the other arrows.
            arrow.Init(this, player, fromBow ? 0 : 1);
            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ArrowShoot, 1, 0, UnityEngine.Random.Range(0.8f, 1.2f));
        }
    }

    /// <summary>
    /// Drops a poison vial at a random x to the right of the player. It retargets onto a visible
    /// monster when one exists, and sometimes onto a rushing boss. A normal drop plays the drop
    /// sound; a support drop is silent and uses its own projectile type.
    /// </summary>
    public void DropPoison(bool normalDrop) {
        var poison = miniPool.GetProjectileFromPool();
        poison.SetType(normalDrop ? Constants.OtherObjects.ProjectileTypes.PoisonDrop : Constants.OtherObjects.ProjectileTypes.PoisonSupportDrop);

        poison.transform.parent = transform;

        // Default range runs from 0.7 units past the player's collision edge to 98% of the
        // camera's right edge. Every aimed x below is clamped to the same range.
        float randomX = UnityEngine.Random.Range(playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);

        //Try to find a monster and aim it

        var monstersInCameraBounds = new List<MonsterController>();

        var firstMonster = activeMonsterNearestToPlayer;

        // Walks right from the nearest monster and collects monsters until one is at or beyond the
        // right camera edge.
        while (firstMonster != null && firstMonster.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax) {
            monstersInCameraBounds.Add(firstMonster);
            firstMonster = firstMonster.ActiveMonsterToTheRight;
        }

        if (monstersInCameraBounds.Count > 0) {
            int randomIndex = UnityEngine.Random.Range(0, monstersInCameraBounds.Count);

            // Uses the monster's speed relative to the player, so a monster moving at the player's
            // speed gets no lead. Poison falls with gravity 30.
            float xOffset = GetFallingProjectileXOffset(monstersInCameraBounds[randomIndex].GetCollider().size.y, ((monstersInCameraBounds[randomIndex].Speed.x - player.Speed.x) / 100f * 60f), poison.GetBounds().extents.y, 30f);
            randomX = Mathf.Clamp(monstersInCameraBounds[randomIndex].transform.position.x + xOffset, playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);
        }

        //If it's boss time, let us launch the poison close to the boss

        if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive) {
            // While the boss is rushing and on screen, there is a 10% chance per drop to aim at
            // the boss instead. Because this check runs later, it overrides the monster target.
            if (boss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && boss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax && UnityEngine.Random.value <= 0.1f) {
                float xOffset = GetFallingProjectileXOffset(boss.GetCollider().size.y, (boss.Speed.x / 100f * 60f), poison.GetBounds().extents.y, 30f);
                randomX = Mathf.Clamp(boss.transform.position.x + xOffset, playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);
            }
        }

        // The mega boss gets the same 10% override. It only applies during the mega boss
        // objective, so it never competes with the boss check.
        if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive) {
            if (megaBoss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && megaBoss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax && UnityEngine.Random.value <= 0.1f) {
                float xOffset = GetFallingProjectileXOffset(megaBoss.GetCollider().size.y, (megaBoss.Speed.x / 100f * 60f), poison.GetBounds().extents.y, 30f);
                randomX = Mathf.Clamp(megaBoss.transform.position.x + xOffset, playerDefaultX + player.GetCollisionBounds().extents.x + 0.7f, MainManager.Instance.GlobalCameraRect.xMax * 0.98f);
            }
        }

        poison.transform.position = new Vector3(randomX, MainManager.Instance.GlobalCameraRect.yMax + poison.GetBounds().extents.y, -6f - 0.0001f * allProjectilesList.Count);
        poison.OnEnemyContacted += HandleProjectileOnEnemyContacted;
        poison.OnDestroy += HandleProjectileOnDestroy;
        poison.Init(this, player, 0);

        allProjectilesList.Add(poison);

        if (normalDrop) {
            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.PoisonDrop, 1, 0, 1, 0.1f);
        }
    }

    /// <summary>
    /// Returns how far a target moving at targetSpeed travels while a projectile falls from the top
    /// edge to the target's height. The drop height is measured from the top edge to a point above
    /// this object's y by the fixed offset, target height and projectile half-height.
    /// </summary>
    private float GetFallingProjectileXOffset(float targetHeight, float targetSpeed, float projectileHalfHeight, float gravity) {
        //Target speed equals to player speed for no offset
        
        var myHeight = Mathf.Abs(MainManager.Instance.GlobalCameraRect.yMax - (transform.position.y + (-3.56f) + targetHeight + projectileHalfHeight));
        var myInitialVelocity = 0f;
        // Starting from rest with constant gravity, the speed at impact is sqrt(2·g·h). With an
        // average speed of v/2, the fall time is 2h/v. For example, h = 7.5 and g = 15 give v = 15
        // and a time of 1 second, so the offset equals targetSpeed.
        var myCurrentVelocity = Mathf.Sqrt(2 * myHeight * gravity);
        var myTotalFallTime = myHeight / ((myInitialVelocity + myCurrentVelocity) / 2f);
        
        return targetSpeed * myTotalFallTime;
    }

    #endregion
}
