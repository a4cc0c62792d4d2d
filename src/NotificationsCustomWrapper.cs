/*
 * Turns the saved game state into a set of timed local notifications and schedules them through
 * the NativePlugins notification service. ScheduleLocalNotifications gathers (text, fire date)
 * pairs from several independent checks (potion research, treasure fill, speedup end, roulette,
 * reminders, armor, missions, mana). It converts each date to local time, sorts the pairs by date
 * and schedules them with badge counts that rise in firing order. RemoveLocalNotifications cancels
 * what is scheduled and clears what has been shown. The constructor forwards the service's
 * remote-push registration result through OnRegisteredForRemotePushes.
 */
using System;
using System.Collections.Generic;
using ScottGarland;
using UnityEngine;
using VoxelBusters.NativePlugins;

public class NotificationsCustomWrapper : INotificationsWrapper
{
    public NotificationsCustomWrapper()
    {
        // Each instance adds its own handler to the service event, so every constructed instance
        // forwards the registration result.
        NotificationService.DidFinishRegisterForRemoteNotificationEvent += HandleNPOnRegisteredForRemotePushes;
    }

    public void SetNotificationsEnabled(bool setEnabled)
    {
        // Passing false does nothing; it does not unregister any notification types.
        if (setEnabled)
        {
            NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);
        }
    }

    public event Action<String, String> OnRegisteredForRemotePushes = (a, b) => { };

    public void ScheduleLocalNotifications(SaveContainer saveFile)
    {
        // ObjectA holds the message text and ObjectB the local fire date used for sorting.
        List<Container2<String, DateTime>> localNots = new List<Container2<String, DateTime>>();

        // potion

        if (saveFile.potionsAreAvailable && saveFile.potionResearchStarted)
        {
            String textForPotion = null;
            // Random.Range with int bounds excludes the upper bound, so the result is 1, 2 or 3
            // and the default branch handles 3.
            switch (UnityEngine.Random.Range(1, 4))
            {
                case 1:
                    textForPotion = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PotionReadyLocalNotification1);
                    break;
                case 2:
                    textForPotion = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PotionReadyLocalNotification2);
                    break;
                default:
                    textForPotion = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PotionReadyLocalNotification3);
                    break;
            }
            // Every fire date is converted to local time, matching the DateTime.Now based dates
            // below, so the final sort compares like with like.
            localNots.Add(new Container2<String, DateTime>(textForPotion, saveFile.potionResearchCompleteDate.ToLocalTime()));
        }

        //chests are ready

        Int32 additionalMaxTreasures = (Int32)Utils.Clamp(DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays, 0, 365) * MainManager.Instance.DynamicBalanceData.MaxChestsDailyIncrement;
        Int32 actualMaxTreasuresCount = MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax + additionalMaxTreasures + Constants.Gameplay.GetMaxTreasuresBonus(saveFile.artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.IncreaseMaxTreasures]);
        // The base minimum is multiplied by one plus the mirror artefact level; a base of 5 at
        // level 2 gives 15.
        Int32 actualMinimumTreasuresCanBeConverted = MainManager.Instance.DynamicBalanceData.TreasuresMinimumCanBeConverted * (1 + saveFile.artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse]);

        if (saveFile.horseUnlocked && saveFile.treasures < actualMaxTreasuresCount)
        {
            // Owning the mirror artefact halves the income interval in all the timing formulas
            // below.
            Boolean mirrorHorseAlreadyBought = saveFile.artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0;
            Int32 neededTreasuresButInSeconds = actualMaxTreasuresCount - saveFile.treasures;
            Int32 alreadyReadyTreasuresCountForSpeedup = 0;

            if (saveFile.horseSpeedUpIsActive)
            {
                Double secondsLeftBeforeSpeedupEnds = saveFile.horseSpeedUpExpireDate.Subtract(DateTime.UtcNow).TotalSeconds;
                // During a speedup the interval is halved again. This counts how many treasures
                // arrive before the speedup ends, clamped to 0..missing. Example: interval 60 s,
                // no mirror, 300 s of speedup left gives 300 / 30 = 10. A speedup that has already
                // expired gives a negative value, which clamps to 0.
                alreadyReadyTreasuresCountForSpeedup = (Int32)Utils.Clamp(Math.Floor(secondsLeftBeforeSpeedupEnds / (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / 2f / (mirrorHorseAlreadyBought ? 2f : 1f))), 0, (Int32)(actualMaxTreasuresCount - saveFile.treasures));
                // The rest arrive at the normal rate; with 25 missing and 10 sped up, 15 remain.
                neededTreasuresButInSeconds = Mathf.Clamp(neededTreasuresButInSeconds - alreadyReadyTreasuresCountForSpeedup, 0, actualMaxTreasuresCount - saveFile.treasures);
            }

            // Normal-rate treasures cost a full interval and sped-up ones half; continuing the
            // example, 15 × 60 + 10 × 30 = 1200 seconds.
            Double secondsTillChestsAreReady = neededTreasuresButInSeconds * (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / (mirrorHorseAlreadyBought ? 2f : 1f)) + alreadyReadyTreasuresCountForSpeedup * (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / 2f / (mirrorHorseAlreadyBought ? 2f : 1f));
            // The delay is counted from the last income time stored in the save, not from now.
            DateTime chestsFilledDate = saveFile.lastTreasureIncomeDate.AddSeconds(secondsTillChestsAreReady).ToLocalTime();
            BigInteger currentExchangeCost = MainManager.Instance.DynamicBalanceData.CurrencyList[saveFile.monstersLevel];
            // A zero or negative cost is raised to 1 so the reward shown is never zero.
            if (currentExchangeCost <= 0) currentExchangeCost = 1;
            // Cost times the exchange coefficient is scaled by the ratio of the current cap to the
            // default cap (for example 200 scaled by 30/20 = 1.5), then tripled after the
            // permanent purchase and multiplied by 5 while no exchange has been made yet.
            BigInteger chestExchangeFullValue = Utils.MultiplyBigIntegerByFloat(currentExchangeCost * MainManager.Instance.DynamicBalanceData.ChestExchangeCoefficient, (float)actualMaxTreasuresCount / MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax) * (MainManager.Instance.PermanentInAppPurchased ? 3 : 1) * (saveFile.chestExchangeAlreadyMade ? 1 : 5);
            if (chestExchangeFullValue <= 0) chestExchangeFullValue = 1;

            String textForChestMax = null;
            switch (UnityEngine.Random.Range(1, 4))
            {
                case 1:
                    textForChestMax = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChestsReadyLocalNotification1, MainManager.Instance.WrapBigInteger(chestExchangeFullValue));
                    break;
                case 2:
                    textForChestMax = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChestsReadyLocalNotification2, MainManager.Instance.WrapBigInteger(chestExchangeFullValue));
                    break;
                default:
                    textForChestMax = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChestsReadyLocalNotification3, MainManager.Instance.WrapBigInteger(chestExchangeFullValue));
                    break;
            }
            localNots.Add(new Container2<String, DateTime>(textForChestMax, chestsFilledDate));
        }

        // This mirrors the block above but targets the minimum convertible count, so both
        // notifications are added when treasures are below both thresholds.
        if (saveFile.horseUnlocked && saveFile.treasures < actualMinimumTreasuresCanBeConverted)
        {
            Boolean mirrorHorseAlreadyBought = saveFile.artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse] > 0;
            Int32 neededTreasuresButInSeconds = actualMinimumTreasuresCanBeConverted - saveFile.treasures;
            Int32 alreadyReadyTreasuresCountForSpeedup = 0;

            if (saveFile.horseSpeedUpIsActive)
            {
                Double secondsLeftBeforeSpeedupEnds = saveFile.horseSpeedUpExpireDate.Subtract(DateTime.UtcNow).TotalSeconds;
                alreadyReadyTreasuresCountForSpeedup = (Int32)Utils.Clamp(Math.Floor(secondsLeftBeforeSpeedupEnds / (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / 2f / (mirrorHorseAlreadyBought ? 2f : 1f))), 0, (Int32)(actualMinimumTreasuresCanBeConverted - saveFile.treasures));
                neededTreasuresButInSeconds = Mathf.Clamp(neededTreasuresButInSeconds - alreadyReadyTreasuresCountForSpeedup, 0, actualMinimumTreasuresCanBeConverted - saveFile.treasures);
            }

            Double secondsTillChestsAreReady = neededTreasuresButInSeconds * (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / (mirrorHorseAlreadyBought ? 2f : 1f)) + alreadyReadyTreasuresCountForSpeedup * (MainManager.Instance.DynamicBalanceData.TreasureIncomeInterval / 2f / (mirrorHorseAlreadyBought ? 2f : 1f));
            DateTime chestsFilledDate = saveFile.lastTreasureIncomeDate.AddSeconds(secondsTillChestsAreReady).ToLocalTime();
            BigInteger currentExchangeCost = MainManager.Instance.DynamicBalanceData.CurrencyList[saveFile.monstersLevel];
            if (currentExchangeCost <= 0) currentExchangeCost = 1;
            BigInteger chestExchangeFullValue = Utils.MultiplyBigIntegerByFloat(currentExchangeCost * MainManager.Instance.DynamicBalanceData.ChestExchangeCoefficient, (float)actualMinimumTreasuresCanBeConverted / MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax) * (MainManager.Instance.PermanentInAppPurchased ? 3 : 1) * (saveFile.chestExchangeAlreadyMade ? 1 : 5);
            if (chestExchangeFullValue <= 0) chestExchangeFullValue = 1;

            // The message receives the minimum count and the reward value as its two parameters.
            localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ChestsMinimumReadyLocalNotification, actualMinimumTreasuresCanBeConverted.ToString(), MainManager.Instance.WrapBigInteger(chestExchangeFullValue)), chestsFilledDate));
        }

        // speedup is over

        if (saveFile.horseUnlocked && saveFile.horseSpeedUpIsActive)
        {
            localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.HorseSpeedDownIsOverLocalNotification), saveFile.horseSpeedUpExpireDate.ToLocalTime()));
        }

        // wheel multiplier

        if (saveFile.timeRouletteUnlocked && saveFile.timeRouletteRewardType > 0 && MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[saveFile.timeRouletteRewardType - 1].Type == Constants.Gameplay.RouletteRewardTypes.Multiplier)
        {
            localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.MultiplierIsOverLocalNotification), saveFile.timeRouletteEnemyRewardMultiplierExpireDate.ToLocalTime()));
        }

        // tutorial not completed

        if (!saveFile.horseUnlocked)
        {
            // This fires a fixed 30 minutes from now for players who have not unlocked the horse.
            localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.TutorialNotCompletedLocalNotification), DateTime.Now.AddMinutes(30)));
        }

        // back in game

        localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.AwayFor3DaysLocalNotification), DateTime.Now.AddDays(3)));
        // Together with the 3-day entry above, these away reminders are always added, at 3, 7 and
        // 14 days from now.
        localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.AwayFor7DaysLocalNotification), DateTime.Now.AddDays(7)));
        localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.AwayFor14DaysLocalNotification), DateTime.Now.AddDays(14)));

        // wheel spin counter extra spin

        if (saveFile.timeRouletteUnlocked)
        {
            // The multiplier expiry, minus the average multiplier duration in hours, plus one day;
            // an expiry at 18:00 with a 2-hour average gives 16:00 the next day. It is scheduled
            // only if still in the future.
            DateTime timerCounterExpirationDate = saveFile.timeRouletteEnemyRewardMultiplierExpireDate.Subtract(TimeSpan.FromHours(MainManager.Instance.DynamicBalanceData.AverageReturnRouletteMultiplierDuration)).Add(TimeSpan.FromDays(1)).ToLocalTime();
            if (timerCounterExpirationDate > DateTime.Now)
            {
                localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.WheelStoppedFor24HoursLocalNotification), timerCounterExpirationDate));
            }
        }


        // armor expired

        DateTime armorExpirationDate = saveFile.lastArmorBoughtDate.Add(TimeSpan.FromDays(3)).ToLocalTime();
        // The reminder fires 3 days after the last armor purchase and is skipped once that moment
        // has passed.
        if (armorExpirationDate > DateTime.Now)
        {
            localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BoughtArmorAndGoneLocalNotification), armorExpirationDate));
        }

        // walkie mission expiration date

        if (saveFile.activeMissionTargetType != MissionData.TargetTypes.NoType)
        {
            DateTime nextMissionTime = saveFile.lastMissionAssignDate.Add(TimeSpan.FromDays(2)).ToLocalTime();
            // The check is against midnight today, not the current time, so a time already passed
            // earlier today is still added.
            if (nextMissionTime > DateTime.Today)
            {
                localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.DailyBonusMissedLocalNotification), nextMissionTime));
            }
        }

        // mana is ready

        Int32 actualMaxMana = MainManager.Instance.DynamicBalanceData.MaxMana;
        // Mana has no speedup, so the fill time is just the missing amount times the income
        // interval; 4 missing at 600 s gives 2400 s after the last mana income.
        if (saveFile.showDragons && saveFile.mana < actualMaxMana)
        {
            Int32 manaToFillWithoutSpeedup = actualMaxMana - saveFile.mana;
            Double totalSecondsNeeded = manaToFillWithoutSpeedup * MainManager.Instance.DynamicBalanceData.ManaIncomeInterval;

            DateTime fillDate = saveFile.lastManaIncomeDate.AddSeconds(totalSecondsNeeded).ToLocalTime();
            localNots.Add(new Container2<String, DateTime>(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ManaReadyLocalNotification), fillDate));
        }

        // Sorting by fire date makes the list index, and so the badge count, grow in firing order.
        localNots.Sort((a, b) => a.ObjectB.CompareTo(b.ObjectB));

        for (int i = 0; i < localNots.Count; ++i)
        {
            NPBinding.NotificationService.ScheduleLocalNotification(CreateLocalNotification(i, localNots[i].ObjectA, localNots[i].ObjectB));
        }
    }

    public void RemoveLocalNotifications()
    {
        // Cancels pending scheduled notifications and then clears those already delivered.
        NPBinding.NotificationService.CancelAllLocalNotification();
        NPBinding.NotificationService.ClearNotifications();
    }


    // private

    private CrossPlatformNotification CreateLocalNotification(Int32 index, String contentText, DateTime fireDate)
    {
        /* local notification content for iOS */
        CrossPlatformNotification.iOSSpecificProperties _iosProperties = new CrossPlatformNotification.iOSSpecificProperties();
        _iosProperties.HasAction = true;
        _iosProperties.AlertAction = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.CheckItOut);
        // The badge is the notification's position in the sorted list plus one; the Android badge
        // below matches it.
        _iosProperties.BadgeCount = index + 1;

        /* local notification content for Android */
        CrossPlatformNotification.AndroidSpecificProperties _androidProperties = new CrossPlatformNotification.AndroidSpecificProperties();
        _androidProperties.ContentTitle = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GameName);
        _androidProperties.TickerText = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GameName);
        _androidProperties.LargeIcon = "NotIcon.png";
        _androidProperties.BadgeCount = index + 1;

        /* local notification fired once at 'fireDate' */
        CrossPlatformNotification _notification = new CrossPlatformNotification()
        {
            AlertBody = contentText,
            FireDate = fireDate,
            RepeatInterval = eNotificationRepeatInterval.NONE,
            iOSProperties = _iosProperties,
            AndroidProperties = _androidProperties
        };

        return (_notification);
    }


    // event handlers

    private void HandleNPOnRegisteredForRemotePushes(String deviceToken, String error)
    {
        // Forwards the device token and error unchanged to subscribers.
        OnRegisteredForRemotePushes(deviceToken, error);
    }
}
