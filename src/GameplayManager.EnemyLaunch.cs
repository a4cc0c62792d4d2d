/*
 * Works out how much equipment adds to each weapon's damage, and sets up the three gameplay
 * phases: monster waves with a kill-count objective, normal boss fights and mega boss fights. Each
 * launch method replaces activeObjective and refreshes the top bar to match. It can flash the
 * screen, switch the three background layers and recolor monsters by walking the chain that starts
 * at the monster nearest the player, and it then starts or stops the shared spawn coroutine. Boss
 * types come from bossTypesOrderList, which RandomizeBossTypesOrderList fills and
 * GetBossTypeByLevel reads, so it must be filled before any launch. Coin rewards for hits are
 * computed separately from a per-hit flag and multipliers passed in by the caller.
 */
using Facebook.Unity;
using ScottGarland;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is the manager of the Core scene.
/// </summary>
public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    #region Public methods

    /// <summary>
    /// Gets the damage the player is adding to a specific weapon.
    /// </summary>
    /// <returns>The player damage bonus.</returns>
    /// <param name="type">Type.</param>
    public BigInteger GetPlayerDamageBonus(Constants.Gameplay.UpgradeTypes type)
    {
        //Setting default value.
        BigInteger output = 0;

        // Each weapon case gets a base damage, runs it through ApplyEquipmentEffect and subtracts
        // the base, so only the equipment's share is returned; for example a base of 100 raised to
        // 130 gives 30. Weapon bases come from the balance list at upgrade level minus one, so
        // level 1 reads index 0. A weapon that was never upgraded keeps a base of 0, so its bonus
        // is whatever the effect yields on zero. Any type not listed returns 0.
        switch (type)
        {
            //HERO.
            case Constants.Gameplay.UpgradeTypes.Hero:
                {
                    //Getting the actual and no applied damage.
                    output = player.GetActualDamage(1);

                    //Calculating the bonus.
                    output = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage, output) - output;

                    break;
                }

            //SNOWBALL.
            case Constants.Gameplay.UpgradeTypes.Snowball:
                {
                    //If snowball was upgraded once at least.
                    if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Snowball))
                    {
                        //Getting the actual damage.
                        output = MainManager.Instance.DynamicBalanceData.SnowballDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Snowball] - 1];
                    }

                    //Calculating bonus.
                    output = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage, output) - output;

                    break;
                }

            //FIRE.
            case Constants.Gameplay.UpgradeTypes.Fire:
                {
                    //If fire was upgraded once at least.
                    if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Fire))
                    {
                        //Getting the actual damage.
                        output = MainManager.Instance.DynamicBalanceData.FireDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Fire] - 1];
                    }

                    //Calculating bonus.
                    output = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.FireDamage, output) - output;

                    break;
                }

            //POISON.
            case Constants.Gameplay.UpgradeTypes.Poison:
                {
                    //If poison was upgraded once at least.
                    if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Poison))
                    {
                        //Getting the actual damage.
                        output = MainManager.Instance.DynamicBalanceData.PoisonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Poison] - 1];
                    }

                    //Calculating bonus.
                    output = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.PoisonDamage, output) - output;

                    break;
                }

            //LIGHTNING.
            case Constants.Gameplay.UpgradeTypes.Lightning:
                {
                    //If lightning was upgraded once at least.
                    if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Lightning))
                    {
                        //Getting the actual damage.
                        output = MainManager.Instance.DynamicBalanceData.LightningDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Lightning] - 1];
                    }

                    //Calculating bonus.
                    output = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage, output) - output;

                    break;
                }

            //CANNON.
            case Constants.Gameplay.UpgradeTypes.Cannon:
                {
                    //If cannon was upgraded once at least.
                    if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Cannon))
                    {
                        //Getting the actual damage.
                        output = MainManager.Instance.DynamicBalanceData.CannonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Cannon] - 1];
                    }

                    //Calculating bonus.
                    output = player.ApplyEquipmentEffect(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage, output) - output;

                    break;
                }

            //DRAGONS!
            case Constants.Gameplay.UpgradeTypes.Dragon1:
            case Constants.Gameplay.UpgradeTypes.Dragon2:
            case Constants.Gameplay.UpgradeTypes.Dragon3:
            case Constants.Gameplay.UpgradeTypes.Dragon4:
            case Constants.Gameplay.UpgradeTypes.Dragon5:
            case Constants.Gameplay.UpgradeTypes.Dragon6:
            case Constants.Gameplay.UpgradeTypes.Dragon7:
            case Constants.Gameplay.UpgradeTypes.Dragon8:
            case Constants.Gameplay.UpgradeTypes.Dragon9:
            case Constants.Gameplay.UpgradeTypes.Dragon10:
            case Constants.Gameplay.UpgradeTypes.Dragon11:
            case Constants.Gameplay.UpgradeTypes.Dragon12:
            case Constants.Gameplay.UpgradeTypes.Dragon13:
            case Constants.Gameplay.UpgradeTypes.Dragon14:
            case Constants.Gameplay.UpgradeTypes.Dragon15:
            case Constants.Gameplay.UpgradeTypes.Dragon16:
            case Constants.Gameplay.UpgradeTypes.Dragon17:
            case Constants.Gameplay.UpgradeTypes.Dragon18:
            case Constants.Gameplay.UpgradeTypes.Dragon19:
            case Constants.Gameplay.UpgradeTypes.Dragon20:
                {
                    // Dragon types do no calculation and fall through to the default bonus of 0.
                    break;
                }
        }

        return output;
    }
    #endregion

    #region Private methods
    /// <summary>
    /// A null newObjective keeps the current activeObjective and only refreshes the interface.
    /// environmentChangeMode 1 applies the chapter environment, 2 applies the mega boss environment
    /// (background 0), and any other value leaves the backgrounds alone. spawnMonstersInstantly
    /// fills an empty field with an initial wave.
    /// </summary>
    private void LaunchMonsters(ObjectiveData.Types? newObjective, int environmentChangeMode, bool spawnMonstersInstantly = true)
    {
        //If an objective is being set.
        if (newObjective.HasValue)
        {
            switch (newObjective.Value)
            {
                // The kill target is read at index bossesKilledSinceLastReborn, clamped into the
                // list; with a 5-entry list and 7 bosses killed, index 4 is used.
                case ObjectiveData.Types.KillMonstersToMakeBossAppear:
                    {
                        //Setting objective values.
                        activeObjective = new ObjectiveData(newObjective.Value, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[Mathf.Clamp(bossesKilledSinceLastReborn, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)], 0);
                        break;
                    }
                // The mega boss variant reads one entry earlier (kills minus one), and the clamp
                // keeps 0 kills at index 0 rather than -1.
                case ObjectiveData.Types.KillMonstersToMakeMegaBossAppear:
                    {
                        //Setting objective values.
                        activeObjective = new ObjectiveData(newObjective.Value, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList[Mathf.Clamp(bossesKilledSinceLastReborn - 1, 0, MainManager.Instance.DynamicBalanceData.MonstersToKillToMakeBossAppearList.Count - 1)], 0);
                        break;
                    }
            }
        }

        //Updating objective interface.
        switch (activeObjective.Type)
        {
            case ObjectiveData.Types.KillMonstersToMakeBossAppear:
                {
                    // Once the player is past the first boss (mega boss level above 1, boss level
                    // above 1, or the boss already rushed), the layout shows the upcoming boss's
                    // name. Otherwise it shows the "current / target" kill counter; the same
                    // condition is repeated in each argument and in the string choice.
                    gui.TopBar.SwitchObjectiveElementsLayout((actualMegabossLevel > 1 || bossLevel > 1 || boss.AlreadyRushed), (actualMegabossLevel > 1 || bossLevel > 1 || boss.AlreadyRushed), (actualMegabossLevel > 1 || bossLevel > 1 || boss.AlreadyRushed ? 1 : 0));
                    gui.TopBar.SetObjectiveCooldownValue(activeObjective.GetProgressPercentage());
                    gui.TopBar.SetObjectiveString((actualMegabossLevel > 1 || bossLevel > 1 || boss.AlreadyRushed ? MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel)) : MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.KillMonsters, new string[] { activeObjective.CurrentValue.ToString(), activeObjective.TargetValue.ToString() })));
                    gui.TopBar.SetBossHealthBarValue(Utils.GetBigIntegerPercentage(boss.InitialHealth, boss.Health), MainManager.Instance.WrapBigInteger(boss.Health) + " / " + MainManager.Instance.WrapBigInteger(boss.InitialHealth));
                    // The carousel is told to animate only when a new objective was set and
                    // monsters spawn instantly.
                    gui.TopBar.SetBossCarousel(bossLevel, bossesKilledSinceLastReborn + 1, GetBossTypeByLevel, newObjective.HasValue && spawnMonstersInstantly);
                    break;
                }
            case ObjectiveData.Types.KillMonstersToMakeMegaBossAppear:
                {
                    // The mega boss objective always uses this fixed layout, with no kill counter
                    // branch.
                    gui.TopBar.SwitchObjectiveElementsLayout(true, false, 1);
                    gui.TopBar.SetObjectiveCooldownValue(activeObjective.GetProgressPercentage());
                    gui.TopBar.SetObjectiveString(MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel));
                    gui.TopBar.SetBossHealthBarValue(Utils.GetBigIntegerPercentage(megaBoss.InitialHealth, megaBoss.Health), MainManager.Instance.WrapBigInteger(megaBoss.Health) + " / " + MainManager.Instance.WrapBigInteger(megaBoss.InitialHealth));
                    gui.TopBar.SetMegaBossCarousel(megaBossLevel, megaBoss.Lives);
                    break;
                }
        }

        //Setting environment sprites.
        if (environmentChangeMode > 0 || spawnMonstersInstantly)
        {
            // The flash plays for any environment change and also for an instant spawn, even when
            // mode is 0 and the backgrounds stay the same.
            miniPool.CreateFlashEffect();
        }

        //Normal monster.
        if (environmentChangeMode == 1)
        {
            //Setting backgrounds.
            int backgroundToSet;
            // Before the first mega boss, chapters cycle through backgrounds 1 to 5;
            // environmentLevel 7 gives ((7-1)%5)+1 = 2.
            if (actualMegabossLevel <= 1)
            {
                backgroundToSet = (((environmentLevel - 1) % 5) + 1);
            }
            else
            {
                // Afterwards six backgrounds cycle with an offset: environmentLevel 1 gives
                // (5%6)+1 = 6 and level 2 gives (6%6)+1 = 1. Background 0 stays reserved for the
                // mega boss.
                backgroundToSet = ((environmentLevel + 6 - 1 - 1) % 6) + 1;
            }
            // All three layers receive the same environment so they stay in step.
            background1.SetEnvironment(backgroundToSet);
            background2.SetEnvironment(backgroundToSet);
            background3.SetEnvironment(backgroundToSet);

            //Setting environment indicator.
            string finalString = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChapterX, new string[] { chapterLevel.ToString(), currentChapterName.GetName() });
            // The chapter banner shows the chapter number and the current chapter name, tagged
            // with environmentLevel.
            gui.TopBar.ShowChapterName(environmentLevel, finalString);

            //Changing the color of the monsters.
            MonsterController currentMonster = activeMonsterNearestToPlayer;
            // Monsters form a linked chain through ActiveMonsterToTheRight, so walking from the
            // one nearest the player retypes every monster already on the field to the new
            // environment.
            while (currentMonster != null)
            {
                currentMonster.SetEnvironmentType(backgroundToSet);
                currentMonster = currentMonster.ActiveMonsterToTheRight;
            }
        }
        //Mega boss.
        else if (environmentChangeMode == 2)
        {
            //Setting backgrounds.
            background1.SetEnvironment(0);
            background2.SetEnvironment(0);
            background3.SetEnvironment(0);

            //Setting environment indicator.
            string finalString = MainManager.Instance.GlobalLocalization.GetEntry(megaBoss.Lives > 1 ? LocalizationManager.Entries.Ghost : LocalizationManager.Entries.MegaBossFallback);
            // The label reads Ghost while the mega boss has more than one life left; on its last
            // life the fallback mega boss label is shown.
            gui.TopBar.ShowChapterName(0, finalString);

            //Changing the color of the monsters.
            MonsterController currentMonster = activeMonsterNearestToPlayer;
            while (currentMonster != null)
            {
                // Monsters get environment type 0 here, to match the mega boss backgrounds.
                currentMonster.SetEnvironmentType(0);
                currentMonster = currentMonster.ActiveMonsterToTheRight;
            }
        }

        //Instant monster spawn.
        if (spawnMonstersInstantly && monstersList.Count == 0)
        {
            //Spawning initial monsters.
            int monstersToSpawn = MainManager.Instance.DynamicBalanceData.MonstersToSpawnDuringEnvironmentChange;
            // The first monster spawns three fill steps past the player's first colliding point,
            // and later ones are spaced by the frequent fill step while rage mode is on. With 3 to
            // spawn and a step of 2, they land at p+6, p+8 and p+10. The post-decrement loop runs
            // exactly the configured count, so zero or less spawns none. The wave is skipped when
            // monstersList already holds monsters.
            float xPosition = player.GetFirstCollidingPoint().x + MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX * 3;
            while (monstersToSpawn-- > 0)
            {
                SpawnMonster(xPosition);
                xPosition += (rageModeIsActive ? MainManager.Instance.DynamicBalanceData.MonstersSpawnFillXFrequent : MainManager.Instance.DynamicBalanceData.MonstersSpawnFillX);
            }
        }

        //Starting infinite monster spawn if it's not already running.
        if (spawnMonsterCoroutine == null)
        {
            // The null check keeps only one spawn loop running. The boss launch methods stop it
            // and set it back to null so that the next LaunchMonsters restarts it.
            spawnMonsterCoroutine = StartCoroutine(SpawnMonsterCoroutine());
        }

        //Setting cooldowns refill cost.
        cooldownsRefillCost = MainManager.Instance.DynamicBalanceData.CooldownRefillCostBase;
        // The refill cost resets to its base value every time monsters are launched.
        gui.TopBar.SetCooldownsRefillCost(cooldownsRefillCost);

        //Updating cooldown refill button.
        gui.TopBar.SetCooldownsRefillButtonActive((activeObjective.Type == ObjectiveData.Types.KillBoss && boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.IsStillAlive) && (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.GetSecondUnlockBossNumber(actualMegabossLevel)) && !powerupManager.GetIfAllPowerupsAreReloaded(), (bossesLeftToShowOptionalRefillTutorial > 0), !newObjective.HasValue);
    }

    /// <summary>
    /// startGameCall is passed to PrepareToRush and the refill button, and it decides whether an
    /// already-dead boss is resolved at once. setEnvironmentAndRushInstantly applies the chapter
    /// environment and triggers Rush straight away.
    /// </summary>
    private void LaunchBoss(bool startGameCall, bool setEnvironmentAndRushInstantly)
    {
        //Setting objective.
        activeObjective = new ObjectiveData(ObjectiveData.Types.KillBoss, boss.InitialHealth, 0, boss.Health);
        gui.TopBar.SwitchObjectiveElementsLayout(true, true, 1);
        // Unlike the kill-count phase, the objective cooldown bar is set full (1) for a boss.
        gui.TopBar.SetObjectiveCooldownValue(1);
        gui.TopBar.SetObjectiveString(MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel)));
        // The health bar takes its values from the objective just built, which was created from
        // the boss's initial and current health.
        gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
        gui.TopBar.SetBossCarousel(bossLevel, bossesKilledSinceLastReborn + 1, GetBossTypeByLevel, false);

        //Setting environments instantly if that's the option.
        if (setEnvironmentAndRushInstantly)
        {
            // The environment is changed only in instant mode; otherwise the backgrounds and
            // monster types are left as they are.
            miniPool.CreateFlashEffect();

            //Setting backgrounds.
            int backgroundToSet;
            if (actualMegabossLevel <= 1)
            {
                backgroundToSet = (((environmentLevel - 1) % 5) + 1);
            }
            else
            {
                backgroundToSet = ((environmentLevel + 6 - 1 - 1) % 6) + 1;
            }
            background1.SetEnvironment(backgroundToSet);
            background2.SetEnvironment(backgroundToSet);
            background3.SetEnvironment(backgroundToSet);

            //Setting environment indicator.
            string finalString = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChapterX, new string[] { chapterLevel.ToString(), currentChapterName.GetName() });
            gui.TopBar.ShowChapterName(environmentLevel, finalString);

            //Changing the color of the monsters.
            MonsterController currentMonster = activeMonsterNearestToPlayer;
            while (currentMonster != null)
            {
                currentMonster.SetEnvironmentType(backgroundToSet);
                currentMonster = currentMonster.ActiveMonsterToTheRight;
            }
        }

        //Stopping monster spawn coroutine.
        if (spawnMonsterCoroutine != null)
        {
            // Monster spawning stops for the boss fight; clearing the handle lets LaunchMonsters
            // start a new loop afterwards.
            StopCoroutine(spawnMonsterCoroutine);
            spawnMonsterCoroutine = null;
        }

        //Updating cooldown refill button.
        gui.TopBar.SetCooldownsRefillButtonActive((activeObjective.Type == ObjectiveData.Types.KillBoss && boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.IsStillAlive) && (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.GetSecondUnlockBossNumber(actualMegabossLevel)) && !powerupManager.GetIfAllPowerupsAreReloaded(), (bossesLeftToShowOptionalRefillTutorial > 0), startGameCall);

        //Starting rush.
        if (boss.IsStillAlive)
        {
            // PrepareToRush always runs for a living boss, but Rush is called here only in instant
            // mode.
            boss.PrepareToRush(startGameCall);
            if (setEnvironmentAndRushInstantly)
            {
                boss.Rush();
            }

            //Spawning flare for boss.
            CollectSomethingWithDynamicUI("topBarBossEnterFlare", gui.TopBar.ObjectiveBar.transform.position, new Vector3(boss.GetCenterPosition().x, boss.GetCenterPosition().y, gui.TopBar.ObjectiveBar.transform.position.z) - Vector3.forward * 5, false, null, false, 10, MainManager.Instance.UIAtlas, "flareNoRetina");

            //Showing notification.
            gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BossIsComing));

            //Sending Leanplum message.
            MainManager.Instance.Leanplum.Track("bossAttack", new Dictionary<string, object>() {
                { "bossName", MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.BossXXXname, GetBossTypeByLevel(bossLevel)) },
                { "bossNumber", bossLevel },
                { "bossType", "Normal" },
                { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
            });
            // The analytics payload reads upgradeLevelsDictionary with its indexer, so the Hero
            // key must be present or a KeyNotFoundException is thrown.
            MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_BOSS_ATTACK");
        }
        //Restarting.
        else if (startGameCall)
        {
            // A boss that is already dead when the game starts is handed straight to
            // BossHitFinishedCallback as defeated, so progression continues without a fight.
            BossHitFinishedCallback(boss, Constants.Enemy.HitResults.Defeated, true);
        }

        //Showing tutorial.
        ShowTutorialGroup(Constants.Gameplay.TutorialGroups.BossStartRushHit);
    }

    /// <summary>
    /// This follows the same steps as LaunchBoss, using the mega boss, background 0, a cooldown bar
    /// set to 0 and separate analytics for ghost and final lives. It shows no tutorial group.
    /// </summary>
    private void LaunchMegaBoss(bool startGameCall, bool setEnvironmentAndRushInstantly)
    {
        //Setting objective.
        activeObjective = new ObjectiveData(ObjectiveData.Types.KillMegaBoss, megaBoss.InitialHealth, 0, megaBoss.Health);
        gui.TopBar.SwitchObjectiveElementsLayout(true, false, 1);
        // The objective cooldown bar starts empty for the mega boss, whereas a normal boss sets it
        // to 1.
        gui.TopBar.SetObjectiveCooldownValue(0);
        gui.TopBar.SetObjectiveString(MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel));
        gui.TopBar.SetBossHealthBarValue(activeObjective.GetProgressPercentage(), MainManager.Instance.WrapBigInteger(activeObjective.CurrentValue) + " / " + MainManager.Instance.WrapBigInteger(activeObjective.StartValue));
        // The carousel is given the mega boss's remaining lives.
        gui.TopBar.SetMegaBossCarousel(megaBossLevel, megaBoss.Lives);

        //Setting environments instantly if that's the option.
        if (setEnvironmentAndRushInstantly)
        {
            miniPool.CreateFlashEffect();

            //Setting backgrounds.
            background1.SetEnvironment(0);
            background2.SetEnvironment(0);
            background3.SetEnvironment(0);

            //Setting environment indicator.
            string finalString = MainManager.Instance.GlobalLocalization.GetEntry(megaBoss.Lives > 1 ? LocalizationManager.Entries.Ghost : LocalizationManager.Entries.MegaBossFallback);
            // The same Ghost or fallback label rule applies here as in LaunchMonsters mode 2.
            gui.TopBar.ShowChapterName(0, finalString);

            //Changing the color of the monsters.
            MonsterController currentMonster = activeMonsterNearestToPlayer;
            while (currentMonster != null)
            {
                // Every monster in the chain is switched to environment type 0, matching the mega
                // boss backgrounds.
                currentMonster.SetEnvironmentType(0);
                currentMonster = currentMonster.ActiveMonsterToTheRight;
            }
        }

        //Stopping monster spawn coroutine.
        if (spawnMonsterCoroutine != null)
        {
            // Spawning stops for the mega boss fight and the handle is cleared, so LaunchMonsters
            // can start spawning again later.
            StopCoroutine(spawnMonsterCoroutine);
            spawnMonsterCoroutine = null;
        }

        //Updating cooldown refill button.
        gui.TopBar.SetCooldownsRefillButtonActive((activeObjective.Type == ObjectiveData.Types.KillBoss && boss.IsStillAlive || activeObjective.Type == ObjectiveData.Types.KillMegaBoss && megaBoss.IsStillAlive) && (actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.GetSecondUnlockBossNumber(actualMegabossLevel)) && !powerupManager.GetIfAllPowerupsAreReloaded(), (bossesLeftToShowOptionalRefillTutorial > 0), startGameCall);

        //Starting rush.
        if (megaBoss.IsStillAlive)
        {
            // As with the normal boss, preparation always runs and the rush is immediate only in
            // instant mode.
            megaBoss.PrepareToRush(startGameCall);
            if (setEnvironmentAndRushInstantly)
            {
                megaBoss.Rush();
            }

            //Spawning flare for boss.
            CollectSomethingWithDynamicUI("topBarBossEnterFlare", gui.TopBar.ObjectiveBar.transform.position, new Vector3(megaBoss.GetCenterPosition().x, megaBoss.GetCenterPosition().y, gui.TopBar.ObjectiveBar.transform.position.z) - Vector3.forward * 5, false, null, false, 10, MainManager.Instance.UIAtlas, "flareNoRetina");

            //Showing notification.
            gui.ShowNotification(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BossIsComing));

            //Sending Leanplum message.
            if (megaBoss.Lives > 1)
            {
                // While more than one life remains, the attack is reported as a ghost. Its number
                // is the initial lives minus the remaining lives plus one: with 3 initial lives, 3
                // left gives ghost 1 and 2 left gives ghost 2. The final life is reported as the
                // mega boss attack.
                MainManager.Instance.Leanplum.Track("ghostAttack", new Dictionary<string, object>() {
                    { "ghostName", MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.MegaBossGhost, new string[] { MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel), (Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - megaBoss.Lives + 1).ToString() }) },
                    { "ghostNumber", (Constants.Gameplay.GetInitialMegaBossLives(megaBossLevel) - megaBoss.Lives + 1) },
                    { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
                });
                MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_GHOST_ATTACK");
            }
            else
            {
                // The mega boss event reports actualMegabossLevel as its number, while the name is
                // looked up by megaBossLevel.
                MainManager.Instance.Leanplum.Track("megaBossAttack", new Dictionary<string, object>() {
                    { "bossName", MainManager.Instance.GlobalLocalization.GetIndexedEntry(LocalizationManager.IndexedEntries.MegaBossXXXname, megaBossLevel) },
                    { "bossNumber", actualMegabossLevel },
                    { "bossType", "Mega" },
                    { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }
                });
                MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN_MEGA_BOSS_ATTACK");
            }
        }
        //Restarting
        else if (startGameCall)
        {
            // A mega boss with no life left at game start is resolved at once as defeated.
            BossHitFinishedCallback(megaBoss, Constants.Enemy.HitResults.Defeated, true);
        }
    }

    /// <summary>
    /// Builds a 60-entry order: the numbers 1 to 30 shuffled, followed by 31 to 60 shuffled. Levels
    /// 1 to 30 therefore draw only from the first set, and levels 31 to 60 only from the second.
    /// </summary>
    private void RandomizeBossTypesOrderList()
    {
        //Two ordered lists, from 1 to 30 and from 31 to 60.
        List<int> firstList = new List<int>();
        List<int> secondList = new List<int>();
        for (int n = 0; n < 60; n++)
        {
            if (n < 30)
            {
                firstList.Add(n + 1);
            }
            else
            {
                secondList.Add(n + 1);
            }
        }

        //Shuffling lists.
        Utils.ShuffleList(firstList);
        Utils.ShuffleList(secondList);

        //Swapping the first of the second list with a random one when it matches the last of the first list.
        if (firstList[firstList.Count - 1] % 30 == secondList[0])
        {
            int randomIndex = UnityEngine.Random.Range(0, secondList.Count);
            int swapIndex = secondList[randomIndex];
            secondList[randomIndex] = secondList[0];
            secondList[0] = swapIndex;
        }

        //Filling the full list.
        bossTypesOrderList.Clear();
        // The list is cleared first, so calling this again replaces the order instead of appending
        // to it.
        bossTypesOrderList.AddRange(firstList);
        bossTypesOrderList.AddRange(secondList);
    }

    /// <summary>
    /// Levels below 1 are treated as 1, and higher levels wrap with the modulo; with 60 entries,
    /// level 61 maps back to index 0. The list must not be empty, or the modulo divides by zero.
    /// </summary>
    private int GetBossTypeByLevel(int level)
    {
        if (level < 1)
        {
            level = 1;
        }
        return bossTypesOrderList[(level - 1) % (bossTypesOrderList.Count)];
    }

    /// <summary>
    /// Collects bonus coins when an enemy is hit.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="isDead">If set to <c>true</c> is dead.</param>
    /// <param name="damageType">Damage type.</param>
    /// <param name="additionalCurrencyMultiplierIfInjured">Additional currency multiplier if injured.</param>
    /// <param name="additionalCurrencyMultiplierIfDead">Additional currency multiplier if dead.</param>
    private void CollectBonusCoinsWhenEnemyHit(IHittable target, bool isDead, Constants.Gameplay.DamageTypes damageType, int additionalCurrencyMultiplierIfInjured, int additionalCurrencyMultiplierIfDead)
    {
        // The multiplier adds one for Normal or Spear hits while the per-hit reward is active,
        // plus the dead or injured extra. For example, an active per-hit reward, a Normal hit and
        // a dead extra of 2 give 3.
        int multiplierToApply = 0;

        //Immediate weapons, normal rewards.
        if (damageType == Constants.Gameplay.DamageTypes.Normal || damageType == Constants.Gameplay.DamageTypes.Spear)
        {
            //Rewarding on hit.
            if (currencyRewardForEveryHitIsActive)
            {
                multiplierToApply++;
            }
        }

        //Additional rewards.
        if (isDead)
        {
            multiplierToApply += additionalCurrencyMultiplierIfDead;
        }
        else
        {
            multiplierToApply += additionalCurrencyMultiplierIfInjured;
        }

        // No coins are paid when the summed multiplier is zero or negative.
        if (multiplierToApply > 0)
        {
            //Awarding coins.
            BigInteger rewardAmount = miniCoinsReward * (BigInteger)(totalRewardMultiplier * multiplierToApply);
            // The amount is miniCoinsReward times totalRewardMultiplier times the multiplier.
            // Monster and StrongMonster targets are tagged "Monsters", and every other enemy type
            // is tagged "Bosses".
            StartCoroutine(CollectCurrencyByParts(target.GetCenterPosition(), false, null, Constants.Gameplay.CurrencyTypes.Coins, rewardAmount, (target.GetEnemyType() == Constants.Enemy.EnemyTypes.Monster || target.GetEnemyType() == Constants.Enemy.EnemyTypes.StrongMonster ? "Monsters" : "Bosses"), null, null, multiplierToApply, 0.05f));
        }
    }
    #endregion
}
