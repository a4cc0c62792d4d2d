/*
 * Runs the player's magic effects (lightning, fire, freezing), the coin-bought upgrade list and
 * the mana-based dragon helpers for the gameplay manager. Lightning and burning pick targets the
 * same way: the current objective's rushing boss or megaboss comes first, and otherwise the code
 * walks the active monster chain from the monster nearest the player toward the right. Each
 * upgrade type and each dragon upgrade type gets one predictor. The predictors' state-change
 * events keep shared sets of available upgrades, a bit mask of summonable dragons and the gameplay
 * bar badges up to date, and they refresh bar items only while that bar is shown. Dragon helpers
 * unlock one at a time in the balance data's list order, and mana refills over real time from a
 * stored income date.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using DG.Tweening;
using Facebook.Unity;
using ScottGarland;

public partial class GameplayManager : MonoBehaviour, IGameplayManager {
    #region Events handlers
    /// <summary>
    /// Only RapidSlash reacts when its button is released. Releasing any other powerup button does
    /// nothing here.
    /// </summary>
    private void HandleGUIGameplayBarOnPowerupButtonRelease(CooldownButton target) {
        if (target.AssociatedType == Constants.Gameplay.PowerupTypes.RapidSlash) {
            powerupManager.ReleaseRapidSlash();
        }
    }

    /// <summary>
    /// Tells the player what must be done before a locked powerup opens, and always plays the error
    /// sound.
    /// </summary>
    private void HandleGUIGameplayBarOnLockedPowerupButtonDown(CooldownButton target) {
        Constants.Gameplay.PowerupTypes? nextLockedPowerupType = null;
        int bossesLeftToKill = 0;
        // The balance data is queried only once the player is past the first boss or the first
        // boss is dead. Before that, bossesLeftToKill stays 0, so the message asks the player to
        // slay the current boss.
        if (actualMegabossLevel > 1 || bossLevel > 1 || !boss.IsStillAlive) {
            MainManager.Instance.DynamicBalanceData.GetNextPowerupData(actualMegabossLevel, megaBossLevel, bossLevel, boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillBoss, powerupManager.GetIfPowerupIsUnlocked, ref nextLockedPowerupType, ref bossesLeftToKill);
        }
        if (bossesLeftToKill > 0) {
            // The count shown is one more than bossesLeftToKill. For example, a value of 2 from
            // the balance data displays as 3.
            gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.SlayXBosses, (bossesLeftToKill + 1).ToString()));
        } else {
            gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.SlayCurrentBoss, MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel))));
        }
        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);
    }
    #endregion

    #region Public methods

    #region Magic extention methods
    /// <summary>
    /// The upgrades bar is refreshed only while it is open, because each item's SetData receives
    /// player.SpearModeIsActive.
    /// </summary>
    public void SetSpearMode(bool active) {
        player.SetSpearModeActive(active);
        if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades) {
            UpdateGUIUpgradesBar();
        }
    }

    /// <summary>
    /// A rushing, living boss or megaboss of the current objective takes priority, but only if its
    /// x lies strictly inside the camera's horizontal bounds. Otherwise every active monster from
    /// the nearest one up to the camera's right edge is collected. Outside a powerup, the list is
    /// cut down to one random entry. The result can be empty, for example when no monster is
    /// active.
    /// </summary>
    public List<IHittable> GetLightningTargets(bool fromPowerup) {
        var targets = new List<IHittable>();
        if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive && boss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && boss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax) {
            targets.Add(boss);
        } else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive && megaBoss.transform.position.x > MainManager.Instance.GlobalCameraRect.xMin && megaBoss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax) {
            targets.Add(megaBoss);
        } else if (activeMonsterNearestToPlayer != null) {
            MonsterController monsterTemp = activeMonsterNearestToPlayer;
            // Follows the ActiveMonsterToTheRight links and stops at the first monster at or
            // beyond xMax, or at the end of the chain.
            for (; monsterTemp != null && monsterTemp.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax; monsterTemp = monsterTemp.ActiveMonsterToTheRight) {
                targets.Add(monsterTemp);
            }
        }
        if (!fromPowerup && targets.Count > 0) {
            // Random.Range with ints excludes the upper bound, so any index from 0 to Count-1 can
            // be chosen.
            var tempTarget = targets[UnityEngine.Random.Range(0, targets.Count)];
            targets.Clear();
            targets.Add(tempTarget);
        }
        return targets;
    }

    /// <summary>
    /// Applies damage to every target at once when the bolts appear. It then animates the bolt and
    /// hit sprites for about 0.3 s and returns them to the pool. When not fromPowerup, the damage
    /// comes from the first target only, which suits the single target from GetLightningTargets.
    /// </summary>
    public IEnumerator LightningCoroutine(bool fromPowerup, List<IHittable> lightningTargets) {
        BigInteger damage = null;
        if (fromPowerup) {
            damage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage);
        } else {
            // Outside a powerup, damage depends on the enemy type. An ordinary monster takes its
            // whole current health. A strong monster takes half its initial health, and a boss 6%.
            // A megaboss takes 2%, or 1% once it is down to its last life. For example, a boss
            // with 1000 initial health takes 60.
            switch (lightningTargets[0].GetEnemyType()) {
                case Constants.Enemy.EnemyTypes.Monster:
                    damage = (lightningTargets[0] as MonsterController).Health;
                    break;
                case Constants.Enemy.EnemyTypes.StrongMonster:
                    damage = Utils.MultiplyBigIntegerByFloat((lightningTargets[0] as MonsterController).InitialHealth, 0.5f);
                    break;
                case Constants.Enemy.EnemyTypes.Boss:
                    damage = Utils.MultiplyBigIntegerByFloat((lightningTargets[0] as BossController).InitialHealth, 0.06f);
                    break;
                case Constants.Enemy.EnemyTypes.MegaBoss:
                    var bossTemp = lightningTargets[0] as BossController;
                    if (bossTemp.Lives > 1) {
                        damage = Utils.MultiplyBigIntegerByFloat(bossTemp.InitialHealth, 0.02f);
                    } else {
                        damage = Utils.MultiplyBigIntegerByFloat(bossTemp.InitialHealth, 0.01f);
                    }
                    break;
            }
            // Rounding a small health value can give 0, so damage is raised to at least 1.
            if (damage <= 0L) {
                damage = 1;
            }
        }
        MainManager.Instance.ShakeCamera(0.4f, fromPowerup ? 1f : 0.75f);
        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.LightningUse);
        var lightningTiledSpritesList = new List<tk2dTiledSprite>();
        var lightningHitSpritesList = new List<tk2dSprite>();
        for (int i = 0; i < lightningTargets.Count; i++) {
            var lightningTiledTemp = MainManager.Instance.Pool.GetNextDynamicTiledSprite();
            lightningTiledTemp.transform.parent = transform;
            // The bolt hangs from the top of the camera, above the target's center, and is set
            // slightly in front of it in z.
            lightningTiledTemp.transform.position = new Vector3(lightningTargets[i].GetCenterPosition().x, MainManager.Instance.GlobalCameraRect.yMax, lightningTargets[i].GetCenterPosition().z - 2.1f);
            lightningTiledTemp.SetSprite(MainManager.Instance.GameplayAtlas, "sp_02_b");
            lightningTiledTemp.scale = new Vector2(1f, 2f);
            lightningTiledTemp.anchor = tk2dBaseSprite.Anchor.UpperCenter;
            // The height is measured in sprite pixels: the world distance times 100, divided by
            // scale.y, minus a random 0–31 for jitter. For example, a distance of 4 units with
            // scale.y 2 gives 200, minus up to 31.
            lightningTiledTemp.dimensions = new Vector2(32, (lightningTiledTemp.transform.position.y - lightningTargets[i].GetCenterPosition().y) * 100 / lightningTiledTemp.scale.y - UnityEngine.Random.Range(0, 32));
            // Randomly mirrors the bolt horizontally so consecutive bolts look different.
            lightningTiledTemp.transform.localScale = new Vector3(lightningTiledTemp.transform.localScale.x * (UnityEngine.Random.value >= 0.5f ? -1 : 1), lightningTiledTemp.transform.localScale.y, lightningTiledTemp.transform.localScale.z);
            lightningTiledSpritesList.Add(lightningTiledTemp);
            var lightningHitTemp = MainManager.Instance.Pool.GetNextDynamicSprite();
            lightningHitTemp.transform.parent = transform;
            lightningHitTemp.transform.position = new Vector3(lightningTargets[i].GetCenterPosition().x, lightningTargets[i].GetCenterPosition().y, lightningTargets[i].GetCenterPosition().z - 2f);
            lightningHitTemp.SetSprite(MainManager.Instance.GameplayAtlas, UnityEngine.Random.value >= 0.5f ? "sp_02_c" : "sp_02_d");
            lightningHitTemp.transform.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-20, 20), Vector3.forward);
            // The hit flash is scaled by enemy size: 1.5 for strong monsters, 2.5 for bosses, 3.5
            // for megabosses, and 1 otherwise.
            if (lightningTargets[i].GetEnemyType() == Constants.Enemy.EnemyTypes.StrongMonster) {
                lightningHitTemp.scale = new Vector3(1.5f, 1.5f, 1f);
            } else if (lightningTargets[i].GetEnemyType() == Constants.Enemy.EnemyTypes.Boss) {
                lightningHitTemp.scale = new Vector3(2.5f, 2.5f, 1f);
            } else if (lightningTargets[i].GetEnemyType() == Constants.Enemy.EnemyTypes.MegaBoss) {
                lightningHitTemp.scale = new Vector3(3.5f, 3.5f, 1f);
            } else {
                lightningHitTemp.scale = new Vector3(1f, 1f, 1f);
            }
            lightningHitSpritesList.Add(lightningHitTemp);
            HitEnemy(lightningTargets[i].GetGameObject(), damage, Constants.Gameplay.DamageTypes.Lightning);
        }
        // Each pass moves the bolts and flashes to follow moving targets, rerolls their length and
        // flip, and swaps the hit sprite between its two frames. Passes run roughly every 0.05 s
        // until the 0.3 s budget runs out.
        float useTimeLeft = 0.3f;
        while (useTimeLeft > 0f) {
            for (int i = 0; i < lightningTiledSpritesList.Count; i++) {
                lightningTiledSpritesList[i].transform.position = new Vector3(lightningTargets[i].GetCenterPosition().x, lightningTiledSpritesList[i].transform.position.y, lightningTiledSpritesList[i].transform.position.z);
                lightningTiledSpritesList[i].dimensions = new Vector2(32, (lightningTiledSpritesList[i].transform.position.y - lightningTargets[i].GetCenterPosition().y) * 100 / lightningTiledSpritesList[i].scale.y - UnityEngine.Random.Range(0, 32));
                lightningTiledSpritesList[i].transform.localScale = new Vector3(lightningTiledSpritesList[i].transform.localScale.x * (UnityEngine.Random.value >= 0.5f ? -1 : 1), lightningTiledSpritesList[i].transform.localScale.y, lightningTiledSpritesList[i].transform.localScale.z);
                lightningHitSpritesList[i].SetSprite(lightningHitSpritesList[i].CurrentSprite.name == "sp_02_c" ? "sp_02_d" : "sp_02_c");
                lightningHitSpritesList[i].transform.position = new Vector3(lightningTargets[i].GetCenterPosition().x, lightningTargets[i].GetCenterPosition().y, lightningHitSpritesList[i].transform.position.z);
            }
            useTimeLeft -= 0.05f;
            // No wait follows the last pass, so cleanup happens straight after it.
            if (useTimeLeft > 0f) {
                yield return new WaitForSeconds(0.05f);
            }
        }
        // Every pooled sprite taken above is handed back. Both lists have one entry per target, so
        // the loop covers them all.
        for (int i = 0; i < lightningTiledSpritesList.Count && i < lightningHitSpritesList.Count; i++) {
            MainManager.Instance.Pool.FinishUsingTiledSprite(lightningTiledSpritesList[i]);
            MainManager.Instance.Pool.FinishUsingSprite(lightningHitSpritesList[i]);
        }
        lightningTiledSpritesList.Clear();
        lightningHitSpritesList.Clear();
        yield break;
    }

    /// <summary>
    /// Like GetLightningTargets, but without the on-screen check. Returns null when no boss or
    /// megaboss of the current objective is rushing and alive.
    /// </summary>
    public BossController GetSnowballOrFreezeTarget() {
        if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive) {
            return boss;
        } else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive) {
            return megaBoss;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Sets fire to every active monster from the nearest one up to 98% of the camera's xMax. It
    /// also burns the objective's rushing boss or megaboss when that boss is ahead of the player's
    /// right edge and within the same limit.
    /// </summary>
    public void BurnMonstersByAbilityOrPotion(bool byAbility) {
        BigInteger damage = null;
        if (byAbility) {
            damage = GetActualPlayerDamage(Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage);
        } else {
            var monstersHealthList = MainManager.Instance.DynamicBalanceData.MonstersHealthList;
            // Potion damage matches the current monster health. The base health for monstersLevel
            // is scaled by the kingdom multiplier, then by 1 plus the boss position within the
            // megaboss interval times the increment, then by 1 plus the hardening counter times
            // its increment. For example, bossLevel 7 with an interval of 5 and an increment of
            // 0.1 gives (6 % 5) × 0.1 = 0.1, so the factor is 1.1.
            damage = Utils.MultiplyBigIntegerByFloat(monstersHealthList[monstersLevel - 1], monstersHealthKingdomMultiplier * (1f + (bossLevel - 1) % MainManager.Instance.DynamicBalanceData.MegaBossRushInterval * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplier) * (1f + hardenOverTimeBossCounter * MainManager.Instance.DynamicBalanceData.MonstersHealthIncrementMultiplierOverTime));
        }
        MonsterController monsterTemp = activeMonsterNearestToPlayer;
        for (; monsterTemp != null && monsterTemp.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax * 0.98f; monsterTemp = monsterTemp.ActiveMonsterToTheRight) {
            monsterTemp.FireComponent.SetOnFireExclusive(damage);
        }
        if (activeObjective.Type == ObjectiveData.Types.KillBoss && boss.State == Constants.Enemy.BossStates.RushingNow && boss.IsStillAlive) {
            // A boss still behind or overlapping the player's collision bounds is not set on fire.
            if (boss.transform.position.x > playerDefaultX + player.GetCollisionBounds().extents.x && boss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax * 0.98f) {
                boss.FireComponent.SetOnFireExclusive(damage);
            }
        } else if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.State == Constants.Enemy.BossStates.RushingNow && megaBoss.IsStillAlive && megaBoss.transform.position.x > playerDefaultX + player.GetCollisionBounds().extents.x && megaBoss.transform.position.x < MainManager.Instance.GlobalCameraRect.xMax * 0.98f) {
            megaBoss.FireComponent.SetOnFireExclusive(damage);
        }
    }

    public void FreezeTarget(BossController target) {
        target.Freeze(true);
    }

    /// <summary>
    /// Clears the freeze on both the boss and the megaboss, whichever one was frozen.
    /// </summary>
    public void UnfreezeAllTargets() {
        boss.Freeze(false);
        megaBoss.Freeze(false);
    }
    #endregion

    /// <summary>
    /// Dictionary.Add throws if the type already has a predictor, so this must run once per upgrade
    /// type. The handler is attached before the setters, so any state change they raise reaches
    /// HandleUpgradePredictorStateChanged. Only the last setter is passed true.
    /// </summary>
    private void CreateUpgradePredictor(Constants.Gameplay.UpgradeTypes type) {
        var predictorTemp = new UpgradePredictor(type);
        upgradePredictorsDictionary.Add(type, predictorTemp);
        predictorTemp.OnStateChanged += HandleUpgradePredictorStateChanged;
        predictorTemp.SetCoins(coins, false);
        predictorTemp.SetTargetBuys(upgradesMultiplier, false);
        predictorTemp.SetCurrentLevelAndOffset(upgradeLevelsDictionary[type], upgradeOffsetsDictionary[type], true);
    }

    /// <summary>
    /// Dragon counterpart of CreateUpgradePredictor. It requires a state entry for the helper and a
    /// level and offset entry for the type. As there, only the final setter is passed true.
    /// </summary>
    private void CreateDragonUpgradePredictor(Constants.Gameplay.UpgradeTypes type) {
        var predictorTemp = new DragonUpgradePredictor(type, Constants.Gameplay.GetHelperTypeForUpgrade(type));
        dragonUpgradePredictorsDictionary.Add(type, predictorTemp);
        predictorTemp.OnStateChanged += HandleDragonUpgradePredictorStateChanged;
        predictorTemp.SetSummons(dragonHelperStatesDictionary[predictorTemp.HelperType].Summons, false);
        predictorTemp.SetCurrentLevelAndOffset(upgradeLevelsDictionary[type], upgradeOffsetsDictionary[type], false);
        predictorTemp.SetMana(mana, false);
        predictorTemp.SetLastState(dragonHelperStatesDictionary[predictorTemp.HelperType].State, false);
        predictorTemp.SetBaseDamage(player.GetActualDamage(1, false), true);
    }

    /// <summary>
    /// Keeps availableUpgradesHashset and heroUpgradeIsAvailable in step with whether the
    /// predictor's target number of buys is affordable, then refreshes the badges that depend on
    /// them.
    /// </summary>
    private void HandleUpgradePredictorStateChanged(UpgradePredictor predictor) {
        if (predictor.GetIfTargetBuysAreAvailable()) {
            if (!availableUpgradesHashset.Contains(predictor.Type)) {
                availableUpgradesHashset.Add(predictor.Type);
            }
            if (predictor.Type == Constants.Gameplay.UpgradeTypes.Hero) {
                heroUpgradeIsAvailable = true;
            }
        } else {
            if (availableUpgradesHashset.Contains(predictor.Type)) {
                availableUpgradesHashset.Remove(predictor.Type);
            }
            if (predictor.Type == Constants.Gameplay.UpgradeTypes.Hero) {
                heroUpgradeIsAvailable = false;
            }
        }
        if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades) {
            gui.UpgradesBar.UpgradeItemsDictionary[predictor.Type].SetData(predictor, GetPlayerDamageBonus(predictor.Type), player.EquippedSwordData, player.SpearModeIsActive, player.Damage10XPotionApplied, 1f + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss]));
        }
        gui.GameplayBar.SetUpgradesIcon(availableUpgradesHashset.Count > 0);
        // The glow appears only in the first megaboss cycle, while the hero upgrade is affordable
        // and the scaled monster health is more than twice the player's damage. For example,
        // health 300 against damage 100 turns it on, and damage 150 turns it off.
        gui.GameplayBar.SetUpgradesIconEffects(actualMegabossLevel == 1 && bossLevel <= MainManager.Instance.DynamicBalanceData.MegaBossRushInterval && heroUpgradeIsAvailable && Utils.MultiplyBigIntegerByFloat(MainManager.Instance.DynamicBalanceData.MonstersHealthList[monstersLevel - 1], monstersHealthKingdomMultiplier) > player.GetActualDamage(1, false) * 2L);
    }

    /// <summary>
    /// Tracks two things: dragons that can be unlocked, kept in a set, and unlocked dragons that
    /// can be summoned, kept as bits in a mask. Either one lights the dragons exclamation.
    /// </summary>
    private void HandleDragonUpgradePredictorStateChanged(DragonUpgradePredictor predictor) {
        if (predictor.GetIfNotUnlocked() && predictor.GetIfTargetBuysAreAvailable()) {
            if (!availableDragonUnlocksHashset.Contains(predictor.Type)) {
                availableDragonUnlocksHashset.Add(predictor.Type);
                // The buy tutorial opens only when the first helper in the unlock list first
                // becomes affordable while the gameplay bar is showing.
                if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Gameplay && predictor.Type == Constants.Gameplay.GetUpgradeTypeForHelper(MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList[0])) {
                    ShowTutorialGroup(Constants.Gameplay.TutorialGroups.DragonHelperBuy);
                }
            }
        } else {
            if (availableDragonUnlocksHashset.Contains(predictor.Type)) {
                availableDragonUnlocksHashset.Remove(predictor.Type);
            }
        }
        if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Dragons) {
            gui.DragonsBar.DragonItemsDictionary[predictor.Type].SetData(predictor, dragonHelperStatesDictionary[predictor.HelperType], player.Damage10XPotionApplied);
        }
        if (!predictor.GetIfNotUnlocked() && !predictor.GetIfReadyToUpgrade() && predictor.GetIfTargetBuysAreAvailable()) {
            // Each HelperType value is used directly as a bit. Its bit is set when the dragon is
            // unlocked, not ready to upgrade, and its target buys are available, and it is cleared
            // otherwise.
            availableDragonSummonMask |= (int)predictor.HelperType;
        } else {
            availableDragonSummonMask &= ~(int)predictor.HelperType;
        }
        gui.GameplayBar.SetDragonsExclamation(availableDragonUnlocksHashset.Count > 0 || availableDragonSummonMask > 0);
    }

    private void UpdateGUIUpgradesBar() {
        // Shows the fraction of the aura interval that has passed. For example, 15 against a
        // configured 60 gives 0.75, and 0 gives a full bar.
        gui.UpgradesBar.SetAuraCooldownValue(1f - auraExplosionInterval / MainManager.Instance.DynamicBalanceData.AuraExplosionInterval);
        foreach (var kvp in upgradePredictorsDictionary) {
            gui.UpgradesBar.UpgradeItemsDictionary[kvp.Key].SetData(kvp.Value, GetPlayerDamageBonus(kvp.Key), player.EquippedSwordData, player.SpearModeIsActive, player.Damage10XPotionApplied, 1f + Constants.Gameplay.GetCannonBossDamageBonusMultiplier(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.CannonDealsMoreDamageToBoss]));
        }
        // Repositioning is a one-shot request: the flag is cleared before the bar lays out its
        // items from the current upgrade levels.
        if (repositionUpgrades) {
            repositionUpgrades = false;
            gui.UpgradesBar.SetUpgradeItemsEnabledAndReposition(upgradeLevelsDictionary);
        }
    }

    /// <summary>
    /// The bar data is refreshed before switching, so the bar opens with current values. Opening it
    /// also dismisses the four tutorial prompts that point at the upgrades button.
    /// </summary>
    private void HandleGUIGameplayBarUpgradesButtonOnClick() {
        UpdateGUIUpgradesBar();
        gui.UpgradesBar.SetRouletteRewardMultiplier(timeRouletteUnlocked, timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
        gui.ChangeGameplayBarType(Constants.UI.GameplayBarTypes.Upgrades);
        HideTutorial(Constants.Gameplay.TutorialGroups.BossGone, Constants.Gameplay.TutorialTypes.UpgradesButton);
        HideTutorial(Constants.Gameplay.TutorialGroups.BossDead, Constants.Gameplay.TutorialTypes.UpgradesButton);
        HideTutorial(Constants.Gameplay.TutorialGroups.UpgradesReminder, Constants.Gameplay.TutorialTypes.UpgradesReminder);
        HideTutorial(Constants.Gameplay.TutorialGroups.UseTimeRoulette, Constants.Gameplay.TutorialTypes.UpgradesButtonForRoulette);
    }

    /// <summary>
    /// Applies the new buy count to every upgrade predictor, passing true each time.
    /// </summary>
    private void HandleGUIUpgradesBarOnMultiplierChanged(int newMultiplier) {
        upgradesMultiplier = newMultiplier;
        foreach (var kvp in upgradePredictorsDictionary) {
            kvp.Value.SetTargetBuys(upgradesMultiplier, true);
        }
    }

    /// <summary>
    /// Cycles the buy multiplier from 1 to 10, and then to 50 once actualMegabossLevel is above 2,
    /// before returning to 1. Any value outside the cycle goes back to 1. upgradesMultiplier itself
    /// is updated in HandleGUIUpgradesBarOnMultiplierChanged, not here.
    /// </summary>
    private void HandleGUIUpgradesBarOnMultiplierChange() {
        switch (upgradesMultiplier) {
            case 1:
                gui.UpgradesBar.SetMultiplier(10);
                break;
            case 10:
                if (actualMegabossLevel > 2) {
                    gui.UpgradesBar.SetMultiplier(50);
                } else {
                    gui.UpgradesBar.SetMultiplier(1);
                }
                break;
            default:
                gui.UpgradesBar.SetMultiplier(1);
                break;
        }
    }

    /// <summary>
    /// Past the reset threshold (or exactly at it with the megaboss out of lives) and with an armor
    /// left to unlock, the armor section opens on that armor. In a later world it opens on the
    /// equipped armor. Otherwise a message window explains how many megabosses must be defeated
    /// first.
    /// </summary>
    private void HandleGUIUpgradesBarOnNextWorldClicked() {
        if ((megaBossLevel > MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses || (megaBossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && megaBoss.Lives <= 0)) && armorIndexToUnlock != -1) {
            gui.ArmorSection.EnableExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
            ChangeGUISection(Constants.UI.SectionTypes.Armor);
            gui.ArmorSection.SetEquippedArmorIndex(armorIndexToUnlock, false);
        } else if (worldLevel > 1) {
            gui.ArmorSection.EnableExclamation(megaBossLevel, megaBoss.Lives, armorIndexToUnlock);
            ChangeGUISection(Constants.UI.SectionTypes.Armor);
            gui.ArmorSection.SetEquippedArmorIndex(equippedArmorIndex, false);
        } else {
            gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () => {
                gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.PrestigeInfo, MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses.ToString()), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Prestige), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "prestigeWindowIcon") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK));
            }, null, true));
        }
    }

    private void HandleGUIUpgradesBarOnCloseButtonClicked() {
        gui.ChangeGameplayBarType(Constants.UI.GameplayBarTypes.Gameplay);
    }

    /// <summary>
    /// Finds the first helper in the unlock list whose upgrade type has no level yet. That helper
    /// is unlocked when it is first in the list, or when the helper before it has reached the
    /// required level. Unlocking gives it level 1 and offset 0, a predictor and a monster
    /// countdown. Nothing happens when every helper is already unlocked.
    /// </summary>
    private void TryToUnlockNextDragonHelper() {
        var previousUpgradeType = Constants.Gameplay.UpgradeTypes.Hero;
        var nextUpgradeType = Constants.Gameplay.UpgradeTypes.Dragon1;
        var shouldBreak = false;
        for (int i = 0; i < MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList.Count; i++) {
            // shouldBreak is checked at the top of the next iteration, so nextUpgradeType keeps
            // the first missing type.
            if (shouldBreak) {
                break;
            }
            var upgradeType = Constants.Gameplay.GetUpgradeTypeForHelper(MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList[i]);
            nextUpgradeType = upgradeType;
            if (upgradeLevelsDictionary.ContainsKey(upgradeType)) {
                previousUpgradeType = upgradeType;
            } else {
                shouldBreak = true;
            }
        }
        if (shouldBreak) {
            if (previousUpgradeType == Constants.Gameplay.UpgradeTypes.Hero || upgradeLevelsDictionary[previousUpgradeType] >= MainManager.Instance.DynamicBalanceData.UpgradeKnightLevelToEnableFirstDragon) {
                upgradeLevelsDictionary.Add(nextUpgradeType, 1);
                upgradeOffsetsDictionary.Add(nextUpgradeType, 0);
                CreateDragonUpgradePredictor(nextUpgradeType);
                nextDragonUpgradeTypeToUnlock = nextUpgradeType;
                monstersLeftForNextDragonUnlock = MainManager.Instance.DynamicBalanceData.HelpersUnlockMonsters[nextUpgradeType];
                dragonUpgradePredictorsDictionary[nextUpgradeType].SetMonstersLeftToUnlock(monstersLeftForNextDragonUnlock, true);
                gui.GameplayBar.SetDragonsUnlockProgress(monstersLeftForNextDragonUnlock, nextDragonUpgradeTypeToUnlock);
            }
        }
    }

    /// <summary>
    /// Refreshes the dragon's bar item on timer ticks, but only while the dragons bar is shown.
    /// </summary>
    private void HandleDragonHelperStateOnTimerStateStayed(DragonHelperStateData state) {
        if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Dragons) {
            var upgradeType = Constants.Gameplay.GetUpgradeTypeForHelper(state.DragonType);
            gui.DragonsBar.DragonItemsDictionary[upgradeType].SetData(dragonUpgradePredictorsDictionary[upgradeType], dragonHelperStatesDictionary[state.DragonType], player.Damage10XPotionApplied);
        }
    }

    /// <summary>
    /// When a dragon is summoned, a screen slot is reserved and the dragon is activated there.
    /// Otherwise the slot is freed and the dragon is deactivated. The purple dragon flies in from
    /// its icon on the dragons bar, 5 units nearer the camera, and leaves just past the camera's
    /// right edge by its own width.
    /// </summary>
    private void HandleDragonHelperStateOnStateChanged(DragonHelperStateData state) {
        var dragonTemp = dragonHelpersDictionary[state.DragonType];
        var upgradeType = Constants.Gameplay.GetUpgradeTypeForHelper(state.DragonType);
        if (dragonTemp is PurpleDragonHelperController) {
            var purpleDragonTemp = dragonTemp as PurpleDragonHelperController;
            if (state.State == DragonHelperStateData.States.Summoned) {
                purpleDragonTemp.Activate(gui.DragonsBar.DragonItemsDictionary[upgradeType].transform.position + gui.DragonsBar.DragonItemsDictionary[upgradeType].GetIconInitialCenterLocalPosition() - Vector3.forward * 5f, dragonPositioner.ReservePosition(dragonTemp.DragonType));
            } else {
                dragonPositioner.FreePosition(dragonTemp.DragonType);
                purpleDragonTemp.Deactivate(new Vector3(MainManager.Instance.GlobalCameraRect.xMax + purpleDragonTemp.GetBounds().size.x, purpleDragonTemp.transform.localPosition.y, purpleDragonTemp.transform.localPosition.z));
            }
        } else {
            if (state.State == DragonHelperStateData.States.Summoned) {
                dragonTemp.Activate(dragonPositioner.ReservePosition(dragonTemp.DragonType));
            } else {
                dragonPositioner.FreePosition(dragonTemp.DragonType);
                dragonTemp.Deactivate();
            }
        }
        // A helper that is not yet unlocked has no predictor, so the lookup is guarded.
        if (dragonUpgradePredictorsDictionary.ContainsKey(upgradeType)) {
            dragonUpgradePredictorsDictionary[upgradeType].SetLastState(state.State, true);
        }
    }

    private void UpdateDragonStates() {
        foreach (var kvp in dragonHelperStatesDictionary) {
            kvp.Value.UpdateTimers();
        }
    }

    /// <summary>
    /// Adds one mana per whole ManaIncomeInterval since lastManaIncomeDate, capped at MaxMana. For
    /// example, with an interval of 60, 150 s elapsed and mana 8 of 20, two points are added and
    /// the date moves forward 120 s, keeping 30 s of progress. At the cap, the date resets to now.
    /// </summary>
    private void UpdateMana() {
        if (manaIsRestoringNow) {
            var totalSeconds = DateTime.UtcNow.Subtract(lastManaIncomeDate).TotalSeconds;
            var incomeValue = (int)Utils.Clamp(Math.Floor(totalSeconds / MainManager.Instance.DynamicBalanceData.ManaIncomeInterval), 0d, (double)(MainManager.Instance.DynamicBalanceData.MaxMana - mana));
            if (incomeValue > 0) {
                mana += incomeValue;
                manaIsRestoringNow = mana < MainManager.Instance.DynamicBalanceData.MaxMana;
                if (!manaIsRestoringNow) {
                    lastManaIncomeDate = DateTime.UtcNow;
                } else {
                    lastManaIncomeDate = lastManaIncomeDate.AddSeconds((double)incomeValue * MainManager.Instance.DynamicBalanceData.ManaIncomeInterval);
                }
                OnManaChanged(DateTime.Now, int.MinValue);
            } else {
                // When no whole interval has passed, only the restoring indicator and its timer
                // are updated.
                gui.DragonsBar.SetManaRestoring(manaIsRestoringNow, lastManaIncomeDate);
            }
        }
    }

    /// <summary>
    /// The diamonds are deducted only after the cost check passes. Otherwise the not-enough popup
    /// is shown with the cost.
    /// </summary>
    private void HandleGUIDragonsBarRefreshManaButtonOnClick() {
        var costTemp = MainManager.Instance.DynamicBalanceData.ManaRefreshCost;
        if (costTemp <= diamonds) {
            StartCoroutine(CollectGetManaCoroutine());
            diamonds -= costTemp;
            MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object>{ { "source", "ManaRefresh" }, { "amount", diamonds.ConvertBigIntegerToUlong() }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
            OnDiamondsChangedUpdateUI(DateTime.Now, null);
            MainManager.Instance.Leanplum.Track("manaRefreshed", new Dictionary<string, object>{ { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
            MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN");
            MainManager.Instance.Gow.Consume("diamonds", costTemp.ConvertBigIntegerToLong(), "manaRefresh", 1L, "nodata");
        } else {
            ShowNotEnoughPopup("ManaRefresh", costTemp);
        }
    }
    #endregion
}
