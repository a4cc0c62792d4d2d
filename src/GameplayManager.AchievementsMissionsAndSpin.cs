/*
 * Runs the achievements, daily-mission and time-roulette parts of the gameplay manager, plus the
 * buttons of the advanced (cheat/reset) section. Achievement increments flow through
 * IncrementAchievement into SetAchievementProgressBasedStatAndUpdateUI and SetStatAndUpdateUI,
 * which keep actualStatsDictionary in step with achievement counters and raise the rating star
 * when a stat gains a whole new star. The daily mission is chosen in
 * HandleMissionWindowMissionButtonOnClick, advanced per kill by IncrementMission and paid out by
 * HandleMissionWindowActionButtonOnClick through CollectMissionRewardsCoroutine. The roulette
 * stores a 1-based reward index in timeRouletteRewardType when a spin starts and finishes, and
 * GetActiveRouletteMultiplierReward reads it back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Constants;
using ScottGarland;
using DG.Tweening;
using System.Security.Cryptography;
using System.Text;
using transform_ = UnityEngine.Transform;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    /// <summary>
    /// Opens the achievements screen with fresh data. Diamonds, every achievement item and the
    /// mission item are filled in before the section is shown, so it never displays stale values
    /// for a frame.
    /// </summary>
    private void HandleGUIGameplayBarAchievementsButtonOnClick()
    {
        gui.AchievementsSection.SetDiamondData(MainManager.Instance.WrapBigInteger(diamonds));
        
        foreach (KeyValuePair<Constants.Gameplay.AchievementTypes, AchievementItem> item in gui.AchievementsSection.AchievementItemsDictionary)
        {
            item.Value.SetData(achievementsDictionary[item.Key]);
        }

        // The mission row is shown only for a valid mission that is not both completed and already
        // paid; a completed but unclaimed mission stays visible so its reward can be taken.
        gui.AchievementsSection.SetMissionItemEnabled(activeMission.IsValid() && !(activeMission.IsCompleted() && activeMission.RewardTaken));
        gui.AchievementsSection.MissionItem.SetData(activeMission);
        
        // Sorting and the scroll reset come after the section switch, so they act on the section
        // as it is shown.
        ChangeGUISection(Constants.UI.SectionTypes.Achievements, false, null);
        gui.AchievementsSection.SortAchievementItems(achievementsDictionary);
        gui.AchievementsSection.ResetAchievementsScrollBarPosition();
    }

    /// <summary>
    /// Adds to an achievement counter and refreshes everything that depends on it: the top-bar
    /// badge, the matching rating stat and the first-time unlock of the achievements and in-app
    /// buttons. The completion state is read before the increment so the unlock analytics fire only
    /// on the call that moves the achievement from not completed to completed, not on every later
    /// increment while it waits to be claimed.
    /// </summary>
    private void IncrementAchievement(Constants.Gameplay.AchievementTypes type, BigInteger increment)
    {
        bool levelCompletedBeforeIncrement = achievementsDictionary[type].LevelCompleted;
        achievementsDictionary[type].IncrementValue(increment);
        gui.TopBar.SetNewAchievementsIcon(achievementsDictionary, activeMission);
        SetAchievementProgressBasedStatAndUpdateUI(type);

        // showAchievements starts hidden and becomes true the first time any achievement completes
        // a level; it is never set back to false here, so the buttons stay enabled afterwards.
        if (!showAchievements && achievementsDictionary[type].LevelCompleted)
        {
            showAchievements = true;
            gui.TopBar.SetAchievementsEnabled(showAchievements);
            gui.GameplayBar.SetInAppsEnabled(showAchievements);
        }

        if (!levelCompletedBeforeIncrement && achievementsDictionary[type].LevelCompleted)
        {
            // Analytics for the level just reached; the total sent is the number of target values
            // configured for this achievement type.
            MainManager.Instance.Leanplum.Track("achievementUnlocked", new Dictionary<string, object>()
            {
                {"achievementName", achievementsDictionary[type].Type.ToString()},
                {"achievementLevel", achievementsDictionary[type].CurrentLevel},
                {"totalAchievementUnlocked", MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary[type].TargetValuesList.Count},
                {"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
            });
            MainManager.Instance.Adjust.Track("lo32k5");
        }
    }

    /// <summary>
    /// Pays out a completed achievement level and advances it. The reward is read before
    /// TakeRewardAndGoToNextLevel, so the diamonds collected and reported are those of the level
    /// just finished rather than the next one.
    /// </summary>
    private void HandleGUIAchievementSectionAchievementItemOnGetRewardButtonClicked(Vector2 buttonPosition, Constants.Gameplay.AchievementTypes associatedType)
    {
        var rewardDiamonds = achievementsDictionary[associatedType].TargetReward;

        // Sends the diamonds in 10 parts 0.05 s apart toward the section's diamond pad, pulled 5
        // units toward the camera on z so the flying icons draw in front of the section.
        StartCoroutine(
            CollectCurrencyByParts(
                buttonPosition,
                false,
                null,
                Constants.Gameplay.CurrencyTypes.Diamonds,
                rewardDiamonds,
                "Achievements",
                null,
                null,
                10,
                0.05f,
                0.5f,
                gui.AchievementsSection.DiamondsPad.GetSpritePosition() - Vector3.forward * 5f,
                "achRewFX",
                gui.AchievementsSection,
                true,
                null));

        gui.AchievementsSection.AchievementItemsDictionary[associatedType].GetRewardWithEffects();

        achievementsDictionary[associatedType].TakeRewardAndGoToNextLevel();
        gui.TopBar.SetNewAchievementsIcon(achievementsDictionary, activeMission);

        // Refreshes the item after the level change so it shows the next target and reward.
        gui.AchievementsSection.AchievementItemsDictionary[associatedType].SetData(achievementsDictionary[associatedType]);

        // Each claimed level adds one star to the achievements-stars total, so that stat is
        // recomputed here.
        SetStatAndUpdateUI(Constants.Gameplay.StatTypes.AchievementsStars);

        // The level reported is the one after advancing, because TakeRewardAndGoToNextLevel has
        // already run.
        MainManager.Instance.Leanplum.Track("achievementCollected", new Dictionary<string, object>()
        {
            {"achievementName", achievementsDictionary[associatedType].Type.ToString()},
            {"achievementLevel", achievementsDictionary[associatedType].CurrentLevel},
            {"rewardAmount", Utils.ConvertBigIntegerToUlong(rewardDiamonds)},
            {"rewardType", Constants.Gameplay.CurrencyTypes.Diamonds.ToString()},
            {"totalAchievementCollected", MainManager.Instance.DynamicBalanceData.StaticAchievementsDataDictionary[associatedType].RewardsList.Count},
            {"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
        });
    }

    /// <summary>
    /// Closes the current section and, only for a valid, completed and unclaimed mission, queues
    /// the mission window on the top overlay. The window is filled inside the callback, when the
    /// overlay actually shows it, rather than at enqueue time.
    /// </summary>
    private void HandleGUIAchievementSectionMissionItemOnGetRewardButtonClicked()
    {
        ChangeGUISection(null, false, null);

        if (activeMission.IsValid() && activeMission.IsCompleted() && !activeMission.RewardTaken)
        {
            gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MissionWindow, () =>
            {
                // These buttons are raised above the overlay in tutorial mode while the mission
                // window is open; CollectMissionRewardsCoroutine switches them back off once the
                // payout animations finish.
                gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                gui.TopBar.SetAchievementsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                gui.GameplayBar.SetPotionsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                gui.GameplayBar.SetArtefactsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                gui.TopGUIOverlay.MissionWindow.SetData(currentMissionDay, activeMission);
            }));
        }
    }

    /// <summary>
    /// Recomputes one rating stat from its source (mostly an achievement counter) and updates the
    /// rating UI. A stat shows a pending star when (actual - displayed) / coefficient is above
    /// zero, with integer division: with actual 250, displayed 100 and coefficient 100 the result
    /// is 1, while actual 150 gives 0 and no star yet.
    /// </summary>
    private void SetStatAndUpdateUI(Constants.Gameplay.StatTypes type)
    {
        // Captured before the update so the star indicator is touched only when this stat crosses
        // from no pending star to at least one.
        bool wasZero = (actualStatsDictionary[type] - displayedStatsDictionary[type]) / MainManager.Instance.DynamicBalanceData.RatingStarAppearCoefficients[type] <= 0;

        switch (type)
        {
            case Constants.Gameplay.StatTypes.HeroUpgrades:
                actualStatsDictionary[Constants.Gameplay.StatTypes.HeroUpgrades] = achievementsDictionary[Constants.Gameplay.AchievementTypes.UpgradePlayerLevelXTimes].CurrentValue;
                break;
            case Constants.Gameplay.StatTypes.MonstersKilled:
                actualStatsDictionary[Constants.Gameplay.StatTypes.MonstersKilled] = achievementsDictionary[Constants.Gameplay.AchievementTypes.KillXMonsters].CurrentValue;
                break;
            case Constants.Gameplay.StatTypes.StrongMonstersKilled:
                actualStatsDictionary[Constants.Gameplay.StatTypes.StrongMonstersKilled] = achievementsDictionary[Constants.Gameplay.AchievementTypes.KillXStrongMonsters].CurrentValue;
                break;
            case Constants.Gameplay.StatTypes.BossesKilled:
                actualStatsDictionary[Constants.Gameplay.StatTypes.BossesKilled] = achievementsDictionary[Constants.Gameplay.AchievementTypes.KillXBosses].CurrentValue;
                break;
            case Constants.Gameplay.StatTypes.MegabossesKilled:
                actualStatsDictionary[Constants.Gameplay.StatTypes.MegabossesKilled] = achievementsDictionary[Constants.Gameplay.AchievementTypes.CompleteXKingdoms].CurrentValue;
                break;
            // FairiesSaved has no source here and keeps its stored value.
            case Constants.Gameplay.StatTypes.FairiesSaved:
                break;
            case Constants.Gameplay.StatTypes.IngredientsCollected:
                actualStatsDictionary[Constants.Gameplay.StatTypes.IngredientsCollected] = achievementsDictionary[Constants.Gameplay.AchievementTypes.CollectXIngredients].CurrentValue;
                break;
            case Constants.Gameplay.StatTypes.PotionsCrafted:
                actualStatsDictionary[Constants.Gameplay.StatTypes.PotionsCrafted] = achievementsDictionary[Constants.Gameplay.AchievementTypes.CreateXPotions].CurrentValue;
                break;
            // Each achievement contributes its current level plus one, so levels 0, 2 and 1 across
            // three achievements give 1 + 3 + 2 = 6 stars.
            case Constants.Gameplay.StatTypes.AchievementsStars:
                BigInteger achievementsStars = 0;
                foreach (var pair in achievementsDictionary)
                {
                    achievementsStars += (pair.Value.CurrentLevel + 1);
                }
                actualStatsDictionary[Constants.Gameplay.StatTypes.AchievementsStars] = achievementsStars;
                break;
            case Constants.Gameplay.StatTypes.ActiveArtefacts:
                actualStatsDictionary[Constants.Gameplay.StatTypes.ActiveArtefacts] = activeArtefacts;
                break;
            case Constants.Gameplay.StatTypes.DistanceWalked:
                actualStatsDictionary[Constants.Gameplay.StatTypes.DistanceWalked] = achievementsDictionary[Constants.Gameplay.AchievementTypes.WalkXKMs].CurrentValue;
                break;
            case Constants.Gameplay.StatTypes.MinutesPlayed:
                actualStatsDictionary[Constants.Gameplay.StatTypes.MinutesPlayed] = minutesPlayed;
                break;
            // Every stat type must be listed above; an unlisted one throws.
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Runs only on the transition from zero to positive pending stars for this stat. The
        // top-bar star additionally needs the player past world level 1 or to have killed at least
        // StatsUnlockBossLevel bosses since the last reborn, and a difference in the major stats.
        if (wasZero && (actualStatsDictionary[type] - displayedStatsDictionary[type]) / MainManager.Instance.DynamicBalanceData.RatingStarAppearCoefficients[type] > 0)
        {
            bool hasDifference = GetIfMajorStatsHasDifference();
            gui.TopBar.SetStatsStarAvailable((worldLevel > 1 || bossesKilledSinceLastReborn > MainManager.Instance.DynamicBalanceData.StatsUnlockBossLevel - 1) && GetIfMajorStatsHasDifference());

            // The map's rating indicator is updated only if the map section is currently queued.
            if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Map))
                gui.MapSection.SetRatingAvailable(hasDifference);
        }

        // Minutes played change continuously, so when the rating section is open its value and
        // pending-star difference are refreshed live; other stats are not pushed to that section
        // here.
        if (type == Constants.Gameplay.StatTypes.MinutesPlayed && gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Rating))
        {
            gui.RatingSection.StatItemsDictionary[type].SetData(actualStatsDictionary[type]);
            gui.RatingSection.StatItemsDictionary[type].SetStatsDifference((actualStatsDictionary[type] - displayedStatsDictionary[type]) / MainManager.Instance.DynamicBalanceData.RatingStarAppearCoefficients[type]);
        }
    }

    /// <summary>
    /// Maps an achievement type to the rating stat it feeds and recomputes that stat. SaveXFairies
    /// and any type not listed change no stat.
    /// </summary>
    private void SetAchievementProgressBasedStatAndUpdateUI(Constants.Gameplay.AchievementTypes type)
    {
        switch (type)
        {
            case Constants.Gameplay.AchievementTypes.KillXMonsters:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.MonstersKilled);
                break;
            case Constants.Gameplay.AchievementTypes.KillXBosses:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.BossesKilled);
                break;
            case Constants.Gameplay.AchievementTypes.CollectXIngredients:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.IngredientsCollected);
                break;
            case Constants.Gameplay.AchievementTypes.UpgradePlayerLevelXTimes:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.HeroUpgrades);
                break;
            case Constants.Gameplay.AchievementTypes.SaveXFairies:
                break;
            case Constants.Gameplay.AchievementTypes.CreateXPotions:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.PotionsCrafted);
                break;
            case Constants.Gameplay.AchievementTypes.KillXStrongMonsters:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.StrongMonstersKilled);
                break;
            case Constants.Gameplay.AchievementTypes.CompleteXKingdoms:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.MegabossesKilled);
                break;
            case Constants.Gameplay.AchievementTypes.WalkXKMs:
                SetStatAndUpdateUI(Constants.Gameplay.StatTypes.DistanceWalked);
                break;
        }
    }

    /// <summary>
    /// Counts one kill toward the active mission when the enemy category and the killing weapon
    /// match the mission. Monsters and strong monsters count for monster missions, bosses and
    /// megabosses for boss missions. Progress moves by exactly one per qualifying kill.
    /// </summary>
    private void IncrementMission(
        Constants.Enemy.EnemyTypes enemyType,
        Constants.Gameplay.DamageTypes damageType,
        bool enemyIsPoisoned,
        bool enemyIsFrozen,
        bool enemyIsOnFire)
    {
        bool increment = false;

        switch (enemyType)
        {
            case Constants.Enemy.EnemyTypes.Monster:
            case Constants.Enemy.EnemyTypes.StrongMonster:
                increment = activeMission.TargetType == MissionData.TargetTypes.Monsters;
                break;
            case Constants.Enemy.EnemyTypes.Boss:
            case Constants.Enemy.EnemyTypes.MegaBoss:
                increment = activeMission.TargetType == MissionData.TargetTypes.Bosses;
                break;
        }

        if (increment)
        {
            // AnyWeapon keeps the match. The status-effect weapons also accept a kill by any
            // damage type while the enemy carries their effect, so a poisoned enemy finished by
            // the spear still counts for a Poison mission; Lightning accepts both lightning damage
            // types.
            switch (activeMission.TargetWeaponType)
            {
                case MissionData.TargetWeaponTypes.AnyWeapon:
                    break;
                case MissionData.TargetWeaponTypes.Spear:
                    increment = damageType == Constants.Gameplay.DamageTypes.Spear;
                    break;
                case MissionData.TargetWeaponTypes.Lightning:
                    increment = damageType == Constants.Gameplay.DamageTypes.Lightning ||
                                damageType == Constants.Gameplay.DamageTypes.DinoLightning;
                    break;
                case MissionData.TargetWeaponTypes.Cannon:
                    increment = damageType == Constants.Gameplay.DamageTypes.Cannon;
                    break;
                case MissionData.TargetWeaponTypes.Poison:
                    increment = damageType == Constants.Gameplay.DamageTypes.Poison || enemyIsPoisoned;
                    break;
                case MissionData.TargetWeaponTypes.Bow:
                    increment = damageType == Constants.Gameplay.DamageTypes.Bow;
                    break;
                case MissionData.TargetWeaponTypes.Fire:
                    increment = damageType == Constants.Gameplay.DamageTypes.Fire || enemyIsOnFire;
                    break;
                case MissionData.TargetWeaponTypes.Snowball:
                    increment = damageType == Constants.Gameplay.DamageTypes.Snowball;
                    break;
                case MissionData.TargetWeaponTypes.Freeze:
                    increment = damageType == Constants.Gameplay.DamageTypes.Freeze || enemyIsFrozen;
                    break;
            }
        }

        if (increment)
        {
            activeMission.CurrentValue++;
            // The progress bar shows CurrentValue as a percentage of TargetValue, computed with
            // BigInteger arithmetic.
            gui.TopBar.MissionProgressBar.CooldownValue = Utils.GetBigIntegerPercentage(activeMission.TargetValue, activeMission.CurrentValue);
            gui.TopBar.SetNewAchievementsIcon(achievementsDictionary, activeMission);
        }
    }

    /// <summary>
    /// Assigns today's mission when the player picks a day in the mission window. Objectives whose
    /// weapon powerup is not yet unlocked are filtered out, one of the rest is drawn at random, and
    /// it is paired with the reward entry for the current mission day.
    /// </summary>
    private void HandleMissionWindowMissionButtonOnClick(DailyMissionButton target)
    {
        JSONArray allMissionsRewardsArray = MainManager.Instance.DynamicBalanceData.MissionJSON.GetArray("rewards");
        JSONArray allMissionsObjectivesArray = MainManager.Instance.DynamicBalanceData.MissionJSON.GetArray("objectives");

        JSONArray objectivesToChooseFrom = new JSONArray();

        foreach (var item in allMissionsObjectivesArray)
        {
            // Enum.Parse throws if an objective's targetWeaponType string is not a
            // TargetWeaponTypes name.
            var targetWeaponType = (MissionData.TargetWeaponTypes)Enum.Parse(typeof(MissionData.TargetWeaponTypes),
                item.Obj.GetString("targetWeaponType"));

            bool insert = true;
            switch (targetWeaponType)
            {
                case MissionData.TargetWeaponTypes.AnyWeapon:
                    break;
                case MissionData.TargetWeaponTypes.Spear:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Spear);
                    break;
                case MissionData.TargetWeaponTypes.Lightning:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Lightning);
                    break;
                case MissionData.TargetWeaponTypes.Cannon:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Cannon);
                    break;
                case MissionData.TargetWeaponTypes.Poison:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Poison);
                    break;
                case MissionData.TargetWeaponTypes.Bow:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Bow);
                    break;
                case MissionData.TargetWeaponTypes.Fire:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Fire);
                    break;
                case MissionData.TargetWeaponTypes.Snowball:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Snowball);
                    break;
                case MissionData.TargetWeaponTypes.Freeze:
                    insert = powerupManager.GetIfPowerupIsUnlocked(Constants.Gameplay.PowerupTypes.Freeze);
                    break;
            }
            
            if (insert)
                objectivesToChooseFrom.Add(item);
        }
        
        // Rewards are indexed by day, 1-based: day 1 uses rewards[0]. Random.Range with ints
        // excludes the upper bound, so with 3 candidates it returns 0, 1 or 2; at least one
        // objective must survive the filter for the index to exist.
        activeMission = new MissionData(allMissionsRewardsArray[currentMissionDay - 1].Obj, objectivesToChooseFrom[UnityEngine.Random.Range(0, objectivesToChooseFrom.Length)].Obj);
        // Stores today's date as the assignment day.
        lastMissionAssignDate = DateTime.Today;

        // The daily mission button is hidden once a mission is taken for the day.
        timeAffectedPanelShowDailyMission = false;
        gui.TopBar.DailyMissionButton.gameObject.SetActive(timeAffectedPanelShowDailyMission);
        gui.TopGUIOverlay.MissionWindow.SetData(target, activeMission);
    }

    /// <summary>
    /// Handles the mission window's action button, which pays one of two things. A mission still in
    /// progress (valid, not completed, unclaimed) means the player just assigned it, so the day's
    /// assignment reward is paid; otherwise the completed mission's reward is claimed and marked
    /// taken. The reward values and the case are read before RewardTaken changes.
    /// </summary>
    private void HandleMissionWindowActionButtonOnClick()
    {
        gui.TopGUIOverlay.MissionWindow.HideActionButton();

        var rewardDiamonds = activeMission.RewardDiamonds;
        var rewardIngredients = activeMission.RewardIngredients;
        var rewardSkulls = activeMission.RewardSkulls;
        var assigningMissionNow = activeMission.IsValid() && !activeMission.IsCompleted() && !activeMission.RewardTaken;

        // The coroutine receives copies of the reward values and the case flag taken above, so
        // marking the reward taken below cannot alter what it pays.
        StartCoroutine(CollectMissionRewardsCoroutine(rewardDiamonds, rewardIngredients, rewardSkulls, assigningMissionNow));

        if (assigningMissionNow)
        {
            MainManager.Instance.Leanplum.Track("dailyBonusCollected", new Dictionary<string, object>()
            {
                {"dayNumber", sequentialMissionDays},
            });
            MainManager.Instance.Adjust.Track("fqj0f7");
        }
        else
        {
            activeMission.RewardTaken = true;
        }

        // Top-bar progress follows the same visibility rule as the achievements mission row.
        gui.TopBar.MissionProgressBar.gameObject.SetActive(activeMission.IsValid() && !(activeMission.IsCompleted() && activeMission.RewardTaken));
        gui.TopBar.MissionProgressBar.CooldownValue = Utils.GetBigIntegerPercentage(activeMission.TargetValue, activeMission.CurrentValue);
        gui.TopBar.SetNewAchievementsIcon(achievementsDictionary, activeMission);
    }

    /// <summary>
    /// Plays every reward animation at once and waits for all of them before closing the mission
    /// window. operationsLeft starts at the number of completion callbacks expected: 1 for
    /// diamonds, 4 for ingredients, 1 for skulls and 1 for the assignment icon, so ingredients plus
    /// skulls without assignment gives 1 + 4 + 1 = 6. Each callback subtracts one, and the end step
    /// runs once the count reaches zero.
    /// </summary>
    private IEnumerator CollectMissionRewardsCoroutine(BigInteger rewardDiamonds, bool rewardIngredients, BigInteger rewardSkulls, bool assigningMissionNow)
    {
        int operationsLeft = 1;
        if (rewardIngredients)
            operationsLeft += 4;
        if (rewardSkulls > 0)
            operationsLeft += 1;
        if (assigningMissionNow)
            operationsLeft += 1;

        //diamonds
        StartCoroutine(CollectCurrencyByParts(gui.TopGUIOverlay.MissionWindow.transform.position, true, () =>
        {
            operationsLeft--;
        }, Constants.Gameplay.CurrencyTypes.Diamonds, rewardDiamonds, "DailyMission", null, null, 10,
            0.05f, null, null, null, null, true, null));
        //skulls
        if (rewardSkulls > 0)
        {
            StartCoroutine(CollectCurrencyByParts(gui.TopGUIOverlay.MissionWindow.transform.position, true, () =>
            {
                operationsLeft--;
            }, Constants.Gameplay.CurrencyTypes.Skulls, rewardSkulls, "DailyMission", null, null, 10,
                0.05f, null, null, null, null, true, null));
        }
        //assigned day coins
        if (assigningMissionNow)
        {
            // Flies a mission icon from the window to the achievements button, with no currency
            // attached, and counts as one operation.
            CollectSomethingWithDynamicUI(
                "gameplayBarMissionAssign",
                gui.TopGUIOverlay.MissionWindow.transform.position,
                gui.TopBar.AchievementsButton.transform.position - Vector3.forward * 5f,
                true, () => { operationsLeft--; },
                true, 1f, MainManager.Instance.UIAtlas, "missionBtn");
        }
        //ingredients
        if (rewardIngredients)
        {
            // One flying icon per black-group ingredient, spaced by 0.05 real-time seconds; the
            // third argument counts down from the group length to 1.
            var blackIngredients = Constants.Gameplay.GetIngredientGroupArray(Constants.Gameplay.IngredientGroups.Black);
            for (int i = 0; i < blackIngredients.Length; i++)
            {
                CollectIngredientWithDynamicUI(gui.TopGUIOverlay.MissionWindow.transform.position, true, () =>
                {
                    operationsLeft--;
                }, blackIngredients[i], blackIngredients.Length - i,
                true, null, null);
                yield return new WaitForSecondsRealtime(0.05f);
            }
        }



        // Polls with real-time waits, so a paused or scaled Time.timeScale does not stall it; the
        // do-while waits at least once even if all callbacks already fired.
        do
        {
            yield return new WaitForSecondsRealtime(0.05f);
        } while (operationsLeft > 0);

        // Undoes the tutorial mode set when the mission window was queued.
        gui.TopBar.SetInAppsButtonTutorialMode(false, null);
        gui.TopBar.SetAchievementsButtonTutorialMode(false, null);
        gui.GameplayBar.SetPotionsButtonTutorialMode(false, null);
        gui.GameplayBar.SetArtefactsButtonTutorialMode(false, null);

        // New skulls can make an artefact affordable, so availability and the exclamation are
        // recomputed after they land.
        if (rewardSkulls > 0)
        {
            UpdateAtLeastOneArtefactIsAvailable();
            recheckedArtefactsAfterSkullsChanged = false;
            UpdateArtefactsExclamation();
            gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
        }

        // Closes the mission window by removing the overlay's active entry.
        gui.TopGUIOverlay.RemoveActiveParams();
    }

    private void HandleDailySpinWindowOnWatchVideo()
    {
        gui.RouletteSection.PrepareToWatchVideo();
        WatchRewardedVideoAd("MultiplierWheel");
    }
    /// <summary>
    /// Starts a roulette spin. Random.Range(1, Count + 1) picks a 1-based reward index from 1 to
    /// Count inclusive. The very first spin always lands on index 2 and marks the roulette tutorial
    /// group finished by moving its index to the group's tutorial count.
    /// </summary>
    private void HandleDailySpinWindowOnSpinStarted()
    {
        // Clearing the stored reward before UpdateTotalRewardMultiplier drops any previous
        // multiplier from the total while the wheel spins.
        timeRouletteRewardType = 0;
        int targetReward = UnityEngine.Random.Range(1, MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards.Count + 1);
        
        if (!timeRouletteFirstRewardTaken)
        {
            targetReward = 2;
            timeRouletteFirstRewardTaken = true;
            if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.UseTimeRoulette))
            {
                tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.UseTimeRoulette] =
                    Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.UseTimeRoulette].Count;
            }
        }

        UpdateTotalRewardMultiplier(true);
        UpgradeRouletteButtonInUpgradesAndDragons();
        gui.RouletteSection.SetCurrentReward(timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
        gui.RouletteSection.Spin(targetReward);
    }
    /// <summary>
    /// Applies the reward the wheel stopped on; newRewardType is the same 1-based index, so the
    /// data sits at newRewardType - 1. A multiplier stores the index and an expiry Duration minutes
    /// from now in UTC, and a currency reward queues a reward window. The windows are filled in
    /// their callbacks when the overlay shows them.
    /// </summary>
    private void HandleDailySpinWindowOnSpinFinished(int newRewardType)
    {
        IRouletteRewardData reward = MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[newRewardType-1];
        switch (reward.Type)
        {
            case Constants.Gameplay.RouletteRewardTypes.Multiplier:
                RouletteRewardMultiplierData mulData = (RouletteRewardMultiplierData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[newRewardType - 1];
                timeRouletteRewardType = newRewardType;
                // UTC is used so the expiry does not move with local clock or time-zone changes.
                timeRouletteEnemyRewardMultiplierExpireDate = DateTime.UtcNow.AddMinutes(mulData.Duration);

                gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
                {
                    // The localized text gets the multiplier and the duration in minutes as
                    // parameters, and the icon carries an "x" plus the multiplier label.
                    gui.TopGUIOverlay.MessageWindow.SetData(
                        UIMessageWindow.Types.RouletteRewardDaily,
                        MainManager.Instance.GlobalLocalization.GetEntryWithParams(
                            LocalizationManager.Entries.DailyRouletteRewardXDescription, 
                            new[] { "" + mulData.Multiplier, mulData.Duration.ToString() }),
                        MainManager.Instance.GlobalLocalization.GetEntryWithParams(
                            LocalizationManager.Entries.DailyRouletteRewardXName, 
                            new[] { "" + mulData.Multiplier }),
                        new List<Container2<tk2dSpriteCollectionData, string>>()
                        {
                            new Container2<tk2dSpriteCollectionData, string>(
                                MainManager.Instance.UIAtlas2,
                                mulData.SpriteID)
                        },
                        MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetReward),
                        null,
                        new TextData("x" + mulData.Multiplier, new Vector3(0.21f, -0.65f, -0.1f), Color.white));
                }));
                break;
            case Constants.Gameplay.RouletteRewardTypes.Currency:
                RouletteRewardCurrencyData curData = (RouletteRewardCurrencyData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[newRewardType - 1];
                timeRouletteRewardType = newRewardType;
                switch (curData.CurrencyType)
                {
                    case Constants.Gameplay.CurrencyTypes.Coins:

                        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.RewardGetWindow, () =>
                        {
                            gui.RouletteSection.SetCoinsTutorialMode(true, gui.TopGUIOverlay.transform);
                            // The coin amount is scaled by miniCoinsReward, so CurrencyAmount 3
                            // with miniCoinsReward 500 shows 1500 coins, while diamonds below use
                            // CurrencyAmount unchanged.
                            gui.TopGUIOverlay.RewardGetWindow.SetData(
                                RewardWindow.Types.RouletteCurrencyReward,
                                MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.HeresYourReward),
                                MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetReward),
                                curData.CurrencyType,
                                miniCoinsReward * curData.CurrencyAmount);
                        }));
                        break;
                    case Constants.Gameplay.CurrencyTypes.Diamonds:
                        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.RewardGetWindow, () =>
                        {
                            gui.RouletteSection.SetDiamondsTutorialMode(true, gui.TopGUIOverlay.transform);
                            gui.TopGUIOverlay.RewardGetWindow.SetData(
                                RewardWindow.Types.RouletteCurrencyReward,
                                MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.HeresYourReward),
                                MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetReward),
                                curData.CurrencyType,
                                curData.CurrencyAmount);
                        }));
                        break;
                    default:
                        // Only coins and diamonds are handled; any other currency on a roulette
                        // entry throws.
                        throw new Exception("no other currencies are implemented here");
                }
                break;
        }

        // The spin is tracked for every reward type, including types the switch above leaves
        // unhandled.
        MainManager.Instance.Leanplum.Track("wheelSpinned", new Dictionary<string, object>()
        {
            {"wheelReward", MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[newRewardType - 1].ToString()},
            {"playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero]},
        });
        MainManager.Instance.Adjust.Track("1bkn9q");
    }

    /// <summary>
    /// Returns the multiplier reward data for the stored roulette index, or null when no reward is
    /// stored (index 0) or the stored entry is a currency reward. Only the stored index is read.
    /// </summary>
    private RouletteRewardMultiplierData GetActiveRouletteMultiplierReward()
    {
        RouletteRewardMultiplierData data = null;

        if (timeRouletteRewardType > 0)
            if (MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[timeRouletteRewardType - 1].Type == Constants.Gameplay.RouletteRewardTypes.Multiplier)
                data = (RouletteRewardMultiplierData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[timeRouletteRewardType - 1];

        return data;
    }

    /// <summary>
    /// Both reset buttons reset the game and pass a callback that clears saves; the flag passed to
    /// SpecialCallbackNukeSaves is the only difference, false here and true for the cloud variant
    /// below.
    /// </summary>
    private void HandleGUIAdvancedSectionResetAllButtonOnClick()
    {
        MainManager.Instance.ResetGame(false, false, () => MainManager.Instance.SpecialCallbackNukeSaves(false));
    }
    private void HandleGUIAdvancedSectionResetAllWithCloudButtonOnClick()
    {
        MainManager.Instance.ResetGame(false, false, () => MainManager.Instance.SpecialCallbackNukeSaves(true));
    }

    /// <summary>
    /// Debug button: returns to the gameplay bar and grants a very large coin amount. Squaring 10^8
    /// five times gives 10^16, 10^32, 10^64, 10^128 and finally 10^256, which needs BigInteger.
    /// </summary>
    private void HandleGUIAdvancedSectionCheatCoinsButtonOnClick()
    {
        ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);

        BigInteger clickReward = 100000000;
        for (int i = 0; i < 5; i++)
        {
            clickReward *= clickReward;
        }

        StartCoroutine(
            CollectCurrencyByParts(
                transform.position,
                true,
                null,
                Constants.Gameplay.CurrencyTypes.Coins,
                clickReward,
                "Cheat",
                null,
                null,
                10,
                0.05f,
                null,
                null,
                null,
                null,
                true,
                null));
    }

    /// <summary>
    /// Debug button granting 1000 diamonds through the normal collect animation.
    /// </summary>
    private void HandleGUIAdvancedSectionCheatDiamondsButtonOnClick()
    {
        ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);

        StartCoroutine(
            CollectCurrencyByParts(
                transform.position,
                true,
                null,
                Constants.Gameplay.CurrencyTypes.Diamonds,
                1000,
                "Cheat",
                null,
                null,
                10,
                0.05f,
                null,
                null,
                null,
                null,
                true,
                null));
    }

    /// <summary>
    /// Debug button that spawns the current stage's boss and kills it. The megaboss is used when
    /// the objective is killing it or killing monsters to make it appear, otherwise the normal
    /// boss, and damage equal to its full health is dealt through HitEnemy.
    /// </summary>
    private void HandleGUIAdvancedSectionCheatBeatBossButtonOnClick()
    {
        ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);
        
        if (activeObjective.Type == ObjectiveData.Types.KillMegaBoss || activeObjective.Type == ObjectiveData.Types.KillMonstersToMakeMegaBossAppear)
        {
            LaunchMegaBoss(false, true);
            HitEnemy(megaBoss.gameObject, megaBoss.Health, Constants.Gameplay.DamageTypes.OtherDamage, false, 1, true, false, 0, 0);
        }
        else
        {
            LaunchBoss(false, true);
            HitEnemy(boss.gameObject, boss.Health, Constants.Gameplay.DamageTypes.OtherDamage, false, 1, true, false, 0, 0);
        }
    }

    /// <summary>
    /// Debug button granting 1000 skulls; its completion callback reruns the artefact availability
    /// and exclamation checks, as the mission payout does after skulls.
    /// </summary>
    private void HandleGUIAdvancedSectionCheatSkullsButtonOnClick()
    {
        ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);

        StartCoroutine(
            CollectCurrencyByParts(
                transform.position,
                true,
                () =>
                {
                    UpdateAtLeastOneArtefactIsAvailable();
                    recheckedArtefactsAfterSkullsChanged = false;
                    UpdateArtefactsExclamation();
                    gui.GameplayBar.SetArtefactsFlareAndExclamation(showArtefactsExclamation);
                },
                Constants.Gameplay.CurrencyTypes.Skulls,
                1000,
                "Cheat",
                null,
                null,
                10,
                0.05f,
                null,
                null,
                null,
                null,
                true,
                null));
    }
}
