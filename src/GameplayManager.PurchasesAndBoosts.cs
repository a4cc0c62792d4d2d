/*
 * Applies the results of store purchases and restores to the player's currencies, ingredients,
 * boosters and unlock flags, and handles several top-bar and gameplay-bar button clicks. The
 * billing callbacks pick the reward by the product's Index, then call the shared helpers
 * PurchaseStarterInApp, PurchasePermanentInApp and PurchaseRemoveAdsInApp, which do nothing if the
 * item's flag on MainManager is already set. Most outcomes are shown by queuing a window on the
 * top overlay with a setup callback, not by opening it directly. Purchase handling also sends
 * analytics events, updates the running dollar total and ends with a save.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using System.Linq;
using System;
using ScottGarland;
using DG.Tweening;

public partial class GameplayManager : MonoBehaviour, IGameplayManager
{
    //Billing
    private void HandleBillingOnProductBuyCompleted(string productID, string error)
    {
        // A null or empty error means the store reported success; any other value is treated as a
        // failure code and only shows a message, granting nothing.
        if (string.IsNullOrEmpty(error))
        {
            // The product's Index, not its ID string, selects the reward below; an Index not
            // listed in the switch grants nothing but still counts toward spending, analytics and
            // the save that follow.
            InAppBasePurchaseData purchasedData = MainManager.Instance.Billing.TryToGetLastPurchasedProduct(productID);

            // Indices 1 to 6 are diamond packs, 7 permanent multiplier, 8 starter pack, 9 mega
            // pack, 10 and 11 timed damage boosters, and 12 ad removal, going by the casts and
            // helpers each case uses.
            switch (purchasedData.Index)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                    // The cast relies on every product with Index 1 to 6 being an
                    // InAppDiamondsPurchaseData; any other type here would throw
                    // InvalidCastException.
                    InAppDiamondsPurchaseData diamondsInApp = (InAppDiamondsPurchaseData)purchasedData;
                    diamonds += diamondsInApp.Diamonds;
                    // The amount sent is the new diamond balance after the addition, not the
                    // number of diamonds just bought.
                    MainManager.Instance.Leanplum.Track("diamondsEarn", new Dictionary<string, object>() { { "source", "InAppPurchase" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                    // The "00" format pads the index to two digits, so Index 3 produces the event
                    // name "purchase_03_bought".
                    MainManager.Instance.Leanplum.Track("purchase_" + purchasedData.Index.ToString("00") + "_bought", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

                    MainManager.Instance.Gow.Acquire("diamonds", Utils.ConvertBigIntegerToLong(diamondsInApp.Diamonds), "shop", 1, "nodata");

                    // The callback puts the diamonds section into tutorial mode over the overlay
                    // and fills the reward window with the purchased diamond amount.
                    gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.RewardGetWindow, () =>
                    {
                        gui.InAppPurchasesSection.SetDiamondsTutorialMode(true, gui.TopGUIOverlay.transform);
                        gui.TopGUIOverlay.RewardGetWindow.SetData(RewardWindow.Types.ConsumableInApp, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseOK), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great), Constants.Gameplay.CurrencyTypes.Diamonds, diamondsInApp.Diamonds);
                    }));
                    break;

                case 7:
                    // Passing true makes the helper queue its confirmation window; if the
                    // permanent item was already owned the helper does nothing, but the analytics
                    // event below is still sent.
                    PurchasePermanentInApp(true);
                    MainManager.Instance.Leanplum.Track("purchasePermanentMultiplierBought", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                    break;

                case 8:
                    // showWindow and buy are both true, so the reward window is queued and the
                    // acquisition is tagged as a buy rather than a restore.
                    PurchaseStarterInApp((InAppPackPurchaseData)purchasedData, true, true);
                    MainManager.Instance.Leanplum.Track("purchaseStarterPackBought", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                    break;

                case 9:
                    // Unlike the starter pack, the mega pack has no owned-flag check, so it grants
                    // its contents every time it is bought.
                    InAppPackPurchaseData megaPackInApp = (InAppPackPurchaseData)purchasedData;
                    coins += megaPackInApp.Coins;
                    MainManager.Instance.Leanplum.Track("coinsEarn", new Dictionary<string, object>() { { "source", "InAppPurchase" }, { "amount", Utils.ConvertBigIntegerToUlong(coins) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                    IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, megaPackInApp.Coins);
                    diamonds += megaPackInApp.Diamonds;
                    MainManager.Instance.Leanplum.Track("diamondsEarn", new Dictionary<string, object>() { { "source", "InAppPurchase" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                    skulls += megaPackInApp.Skulls;
                    // Each pack entry names an ingredient group; the amount is added to every
                    // ingredient in that group. With a three-ingredient group and value 5, each
                    // ingredient gains 5 and the achievement is incremented three times by 5, 15
                    // in total.
                    foreach (KeyValuePair<Constants.Gameplay.IngredientGroups, int> ingredientGroupPair in megaPackInApp.Ingredients)
                    {
                        Constants.Gameplay.IngredientTypes[] ingredientArray = Constants.Gameplay.GetIngredientGroupArray(ingredientGroupPair.Key);
                        foreach (Constants.Gameplay.IngredientTypes ingredientType in ingredientArray)
                        {
                            ingredientAmountsDictionary[ingredientType] += ingredientGroupPair.Value;
                            IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXIngredients, ingredientGroupPair.Value);
                        }
                    }
                    // The same counter is also incremented by the starter pack helper, so it
                    // counts both pack types together.
                    megaStarterPackBoughtTimes++;
                    OnMegaStarterPackBoughtChanged();

                    MainManager.Instance.Leanplum.Track("purchaseMegaPackBought", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

                    // The callback closes the current GUI section, switches the top-bar and
                    // gameplay-bar buttons into tutorial mode over the overlay, then fills the
                    // advanced reward window with the pack contents.
                    gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.AdvancedRewardGetWindow, () =>
                    {
                        ChangeGUISection(null, true);
                        gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                        gui.GameplayBar.SetArtefactsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                        gui.GameplayBar.SetPotionsButtonTutorialMode(true, gui.TopGUIOverlay.transform);

                        gui.TopGUIOverlay.AdvancedRewardGetWindow.SetData(AdvancedRewardWindow.Types.MegaPackCollect, megaPackInApp);
                    }));
                    break;

                case 10:
                    InAppDamageMultiplierPurchaseData damageMultiplierInApp = (InAppDamageMultiplierPurchaseData)purchasedData;
                    // Buying while a booster is still running extends it: with 20 minutes left and
                    // a one-hour Duration, the booster runs for 1 hour 20 minutes from now. Once
                    // expired or inactive, the timer restarts at now plus Duration.
                    if (iapDamageBoosterIsActive && iapDamageBoosterExpireDate > DateTime.UtcNow)
                    {
                        iapDamageBoosterExpireDate = iapDamageBoosterExpireDate.Add(damageMultiplierInApp.Duration);
                    }
                    else
                    {
                        iapDamageBoosterExpireDate = DateTime.UtcNow.Add(damageMultiplierInApp.Duration);
                    }
                    iapDamageBoosterIsActive = true;
                    // The multiplier is replaced, not stacked, so the last booster bought sets the
                    // value for the whole remaining time.
                    iapDamageBoosterMultiplier = damageMultiplierInApp.Multiplier;
                    // Must run after the fields above are set, because it copies the multiplier to
                    // the player and the state and expiry date to the shop section.
                    UpdateIAPDamageMultipliers();
                    MainManager.Instance.Leanplum.Track("purchasex25for1hBought", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

                    gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
                    {
                        gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.InAppPurchased, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.MagicSteel), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseOK), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "25xAllDMGForTimeIcon") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great), null, null);
                    }));
                    break;

                case 11:
                    InAppDamageMultiplierPurchaseData weeklyDamageMultiplierInApp = (InAppDamageMultiplierPurchaseData)purchasedData;
                    // Same extend-or-restart logic as case 10; only the product data and analytics
                    // event name differ.
                    if (iapDamageBoosterIsActive && iapDamageBoosterExpireDate > DateTime.UtcNow)
                    {
                        iapDamageBoosterExpireDate = iapDamageBoosterExpireDate.Add(weeklyDamageMultiplierInApp.Duration);
                    }
                    else
                    {
                        iapDamageBoosterExpireDate = DateTime.UtcNow.Add(weeklyDamageMultiplierInApp.Duration);
                    }
                    iapDamageBoosterIsActive = true;
                    iapDamageBoosterMultiplier = weeklyDamageMultiplierInApp.Multiplier;
                    UpdateIAPDamageMultipliers();
                    MainManager.Instance.Leanplum.Track("purchasex25for1wBought", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

                    gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
                    {
                        gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.InAppPurchased, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.MagicSteel), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseOK), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "25xAllDMGForTimeIcon") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great), null, null);
                    }));
                    break;

                case 12:
                    // Passing true makes the helper queue its thank-you window; a repeat purchase
                    // after ads are already removed changes nothing but still sends the event.
                    PurchaseRemoveAdsInApp(true);
                    MainManager.Instance.Leanplum.Track("purchaseRemoveAdsBought", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                    break;
            }

            // This check has to come before totalDollarsSpent is increased below, otherwise no
            // purchase would ever see a zero total. The tolerance lets a total that is only
            // approximately zero count as zero.
            if (Utils.CompareDoubleApprox(totalDollarsSpent, 0d, 0.001f) == 0)
            {
                MainManager.Instance.Leanplum.Track("firstPurchase", new Dictionary<string, object>() { { "currencyType", Constants.Gameplay.CurrencyTypes.Diamonds.ToString() }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "iapPackId", purchasedData.Name }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }, { "playerId", SystemInfo.deviceUniqueIdentifier } });
                MainManager.Instance.Adjust.Track("ADJUST_EVENT_TOKEN");
            }
            // USDPriceHardcoded is a fixed per-product value, so the total does not depend on the
            // price or currency the store actually charged.
            totalDollarsSpent += purchasedData.USDPriceHardcoded;
            MainManager.Instance.Leanplum.Track("purchaseIAP", new Dictionary<string, object>() { { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "currencyType", Constants.Gameplay.CurrencyTypes.Diamonds.ToString() }, { "iapPackId", purchasedData.Name }, { "daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] }, { "playerId", SystemInfo.deviceUniqueIdentifier }, { "previousLocation", "InAppsMenu" } });

            // Saves after every successful purchase so granted items and the spending total
            // persist.
            MainManager.Instance.Save(true);
        }
        else
        {
            switch (error)
            {
                // This error code selects the restore-purchases offer; the mini window shows the
                // restore action with a decline button.
                case "@ER#reo":
                    gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
                    {
                        gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.RestorePurchases, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RestorePurchasesOffer), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RestorePurchases), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RateAppNo));
                    }));
                    break;

                // The explicit code and any unknown error share the generic "purchase not
                // available" message. The error sound plays inside the callback, so it is heard
                // when the window is set up, not when the error arrives.
                case "@ER#gen":
                default:
                    gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
                    {
                        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);
                        gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseNotAvailable), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null);
                    }));
                    break;
            }
        }
    }

    /// <summary>
    /// Re-applies owned non-consumable items reported by the store. restorePurchasesCalledManually
    /// decides whether each helper queues its own reward window.
    /// </summary>
    private void HandleBillingOnProductsRestoreCompleted(List<string> productIDs, string error, bool restorePurchasesCalledManually)
    {
        if (string.IsNullOrEmpty(error))
        {
            // Only indices 7, 8 and 12 are restored; any other product ID in the list is looked up
            // and then ignored. Each helper skips items whose flag is already set, so restoring
            // twice does not grant twice.
            foreach (string productID in productIDs)
            {
                InAppBasePurchaseData purchasedData = MainManager.Instance.InAppsDictionary[productID];
                if (purchasedData.Index == 7)
                {
                    PurchasePermanentInApp(restorePurchasesCalledManually);
                }
                else if (purchasedData.Index == 8)
                {
                    // buy is false, so the acquisition is tagged "restore" instead of "buy".
                    PurchaseStarterInApp((InAppPackPurchaseData)purchasedData, restorePurchasesCalledManually, false);
                }
                else if (purchasedData.Index == 12)
                {
                    PurchaseRemoveAdsInApp(restorePurchasesCalledManually);
                }
            }
            // The success message is queued after the loop even when the list is empty or nothing
            // new was granted.
            gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
            {
                gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RestoreOK), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null);
            }));
        }
        else
        {
            gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MiniMessageWindow, () =>
            {
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);
                gui.TopGUIOverlay.MiniMessageWindow.SetData(UIMiniMessageWindow.Types.VariousWarnings, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RestoreNotAvailable), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK), null);
            }));
        }
    }

    /// <summary>
    /// Grants the starter pack contents at most once, guarded by MainManager's
    /// StarterInAppPurchased flag. showWindow chooses between queuing the reward window and
    /// refreshing the UI directly; buy only sets the "buy" or "restore" tag sent with the
    /// acquisition calls.
    /// </summary>
    private void PurchaseStarterInApp(InAppPackPurchaseData starterPackInApp, bool showWindow, bool buy)
    {
        if (!MainManager.Instance.StarterInAppPurchased)
        {
            // Called before the rewards are added; the flag check above is what stops a second
            // purchase or restore from adding them again.
            MainManager.Instance.PurchaseStarterInApp();

            coins += starterPackInApp.Coins;
            MainManager.Instance.Leanplum.Track("coinsEarn", new Dictionary<string, object>() { { "source", "InAppPurchase" }, { "amount", Utils.ConvertBigIntegerToUlong(coins) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
            IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, starterPackInApp.Coins);
            diamonds += starterPackInApp.Diamonds;
            MainManager.Instance.Leanplum.Track("diamondsEarn", new Dictionary<string, object>() { { "source", "InAppPurchase" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
            skulls += starterPackInApp.Skulls;
            // Same group expansion as the mega pack: the group's amount goes to every ingredient
            // type in the group, with one achievement increment per ingredient.
            foreach (KeyValuePair<Constants.Gameplay.IngredientGroups, int> ingredientGroupPair in starterPackInApp.Ingredients)
            {
                Constants.Gameplay.IngredientTypes[] ingredientArray = Constants.Gameplay.GetIngredientGroupArray(ingredientGroupPair.Key);
                foreach (Constants.Gameplay.IngredientTypes ingredientType in ingredientArray)
                {
                    ingredientAmountsDictionary[ingredientType] += ingredientGroupPair.Value;
                    IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXIngredients, ingredientGroupPair.Value);
                }
            }
            megaStarterPackBoughtTimes++;
            OnMegaStarterPackBoughtChanged();

            // The skulls acquisition is sent here but not in the mega pack case.
            MainManager.Instance.Gow.Acquire("diamonds", Utils.ConvertBigIntegerToLong(starterPackInApp.Diamonds), "shop", 1, buy ? "buy" : "restore");
            MainManager.Instance.Gow.Acquire("skulls", Utils.ConvertBigIntegerToLong(starterPackInApp.Skulls), "shop", 1, buy ? "buy" : "restore");

            if (showWindow)
            {
                gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.AdvancedRewardGetWindow, () =>
                {
                    ChangeGUISection(null, true);
                    gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                    gui.GameplayBar.SetArtefactsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
                    gui.GameplayBar.SetPotionsButtonTutorialMode(true, gui.TopGUIOverlay.transform);

                    gui.TopGUIOverlay.AdvancedRewardGetWindow.SetData(AdvancedRewardWindow.Types.StarterPackCollect, starterPackInApp);
                }));
            }
            else
            {
                // Without the reward window, the counters are refreshed directly so the new totals
                // show at once.
                OnCoinsChangedUpdateUI(DateTime.Now);
                OnDiamondsChangedUpdateUI(DateTime.Now);
                OnSkullsChangedUpdateUI(DateTime.Now);
                // Ingredient buttons are refreshed only when the potions section is queued in the
                // GUI.
                if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.Potions))
                {
                    gui.PotionSection.DispatchOnNeedToUpdateIngredientButtons();
                }
            }
        }
    }

    /// <summary>
    /// Sets the permanent item through MainManager only if it is not yet owned; with showWindow the
    /// confirmation message is queued, otherwise the change is silent.
    /// </summary>
    private void PurchasePermanentInApp(bool showWindow)
    {
        if (!MainManager.Instance.PermanentInAppPurchased)
        {
            MainManager.Instance.PurchasePermanentInApp();

            if (showWindow)
            {
                gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
                {
                    gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.InAppPurchased, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Permanent3xName), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseOK), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas2, "chestFull") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great));
                }));
            }
        }
    }

    /// <summary>
    /// Same guard-then-apply pattern as the permanent item, using the ad-removal flag and its own
    /// window icon.
    /// </summary>
    private void PurchaseRemoveAdsInApp(bool showWindow)
    {
        if (!MainManager.Instance.RemoveAdsPurchased)
        {
            MainManager.Instance.PurchaseRemoveAds();

            if (showWindow)
            {
                gui.TopGUIOverlay.EnqueueParamsCritical(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
                {
                    gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.InAppPurchased, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ThanksForPurchase), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseOK), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "removeAdsIcon") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great));
                }));
            }
        }
    }

    // UTILITY
    public Bounds GetActionAreaBounds()
    {
        // The box is centred at the world origin, as wide as the camera rectangle, with a fixed
        // height of 8.96 and a depth taken from this object's local z scale.
        return new Bounds(Vector3.zero, new Vector3(MainManager.Instance.GlobalCameraRect.size.x, 8.96f, transform.localScale.z));
    }

    // INAPP DAMAGE MANAGEMENT
    private void UpdateIAPDamageMultipliers()
    {
        // The multiplier is pushed to the player even when the booster is inactive, so the field
        // must hold the value that should currently apply.
        player.DamageMultiplierFromIAP = iapDamageBoosterMultiplier;
        // The shop widget is updated only when the in-app purchases section is queued in the GUI.
        if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.InAppPurchases))
        {
            gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetIapDamageMultiplierMode(iapDamageBoosterIsActive, iapDamageBoosterExpireDate);
        }
    }

    // TIME-AFFECTED PANEL MANAGEMENT
    private void UpdateTimeAffectedPanel()
    {
        // Turns the flag on once at least one day has passed since the last mission was assigned,
        // and only while achievements are shown. This method never turns it off, so once set it
        // stays set until other code clears it.
        if (!timeAffectedPanelShowDailyMission && showAchievements && DateTime.Today >= lastMissionAssignDate.AddDays(1))
        {
            timeAffectedPanelShowDailyMission = true;
        }

        gui.TopBar.DailyMissionButton.gameObject.SetActive(timeAffectedPanelShowDailyMission);
    }

    // RAGE MODE MANAGEMENT
    void UpdateRageMode()
    {
        // Copies the rage flag to the player, background and power-up manager so they all agree;
        // the upgrades bar is refreshed only when it is the bar on screen.
        player.RageModeApplied = rageModeIsActive;
        if (gui.CurrentGameplayBarType == Constants.UI.GameplayBarTypes.Upgrades)
        {
            UpdateGUIUpgradesBar();
        }
        backgroundRage.SetRageMode(rageModeIsActive);
        // Rapid Slash is blocked while the endless-attack potion is active, or during rage mode
        // once the adrenaline artefact is at level 1 or more.
        powerupManager.SetPowerupBlocked(Constants.Gameplay.PowerupTypes.RapidSlash, endlessAttackFromPotionIsActive || (rageModeIsActive && artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeAdrenaline] > 0));
    }

    private void HandleGUITopBarDailyMissionButtonOnClick()
    {
        // The streak continues only if the button is pressed exactly one day after the last
        // assignment and the current mission is valid. With the last mission assigned yesterday,
        // today matches and the day count goes up; two days later it resets to 1.
        DateTime nextDateToAssignMission = lastMissionAssignDate.AddDays(1);
        if (activeMission.IsValid() && DateTime.Today == nextDateToAssignMission)
        {
            currentMissionDay++;
            // The mission day stops at 7, so every later day in a streak reuses day 7.
            if (currentMissionDay > 7)
            {
                currentMissionDay = 7;
            }
            // The sequential day count stops rising at 1,000,000,000, which keeps it bounded
            // however long a streak runs.
            if (sequentialMissionDays < 1000000000)
            {
                sequentialMissionDays += 1;
            }
        }
        else
        {
            currentMissionDay = 1;
            sequentialMissionDays = 1;
        }

        // Uses the normal queue rather than the critical one used for purchase results; the
        // callback sets the tutorial modes and passes the computed mission day to the window.
        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MissionWindow, () =>
        {
            gui.TopBar.SetInAppsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
            gui.TopBar.SetAchievementsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
            gui.GameplayBar.SetPotionsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
            gui.GameplayBar.SetArtefactsButtonTutorialMode(true, gui.TopGUIOverlay.transform);
            gui.TopGUIOverlay.MissionWindow.SetData(currentMissionDay);
        }));
    }

    private void HandleGUIUpgradesBarRouletteButtonOnClick()
    {
        // The roulette section is filled with coin, diamond and reward state before it is shown.
        gui.RouletteSection.SetDataOnEnable(miniCoinsReward);
        gui.RouletteSection.SetCurrentReward(timeRouletteRewardType, timeRouletteEnemyRewardMultiplierExpireDate);
        gui.RouletteSection.SetCoinsData(MainManager.Instance.WrapBigInteger(coins));
        gui.RouletteSection.SetDiamondsData(MainManager.Instance.WrapBigInteger(diamonds));
        gui.RouletteSection.SetVideoAdsAvailable(videoAdsAvailable);

        ChangeGUISection(Constants.UI.SectionTypes.Roulette, false);
        // The first roulette reward is granted at once by running the prepare and video-success
        // steps without showing a video.
        if (!timeRouletteFirstRewardTaken)
        {
            gui.RouletteSection.PrepareToWatchVideo();
            gui.RouletteSection.VideoWatchedSuccessfully();
        }
        else
        {
            // Only the first entry of the roulette rewards is read, and it is assumed to be a
            // RouletteRewardMultiplierData; its Duration is in minutes.
            RouletteRewardMultiplierData rouletteRewardsMultData = (RouletteRewardMultiplierData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[0];
            // The start time is derived by subtracting the duration from the expiry. With a
            // 30-minute duration and expiry at 10:30 yesterday, the start is 10:00 yesterday, and
            // from 10:00 today the free reward is granted again.
            DateTime rouletteRewardMultiplierStartDate = timeRouletteEnemyRewardMultiplierExpireDate.Subtract(TimeSpan.FromMinutes(rouletteRewardsMultData.Duration));
            if (DateTime.UtcNow.Subtract(rouletteRewardMultiplierStartDate).TotalDays >= 1)
            {
                gui.RouletteSection.PrepareToWatchVideo();
                gui.RouletteSection.VideoWatchedSuccessfully();
            }
        }

        // Opening the roulette hides the roulette tutorial.
        HideTutorial(Constants.Gameplay.TutorialGroups.UseTimeRoulette, Constants.Gameplay.TutorialTypes.UseTimeRoulette);
    }

    private void HandleGUIGameplayBarAutoTapHelperButtonOnClick()
    {
        // Only queues the confirmation window; choosing the summon option is handled elsewhere
        // through the window's type.
        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
        {
            gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.AutoTapWatchVideo, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.AutoTapVideoConfirm), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.AutoTapHelperName), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "ghostDwordWindowImg") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Summon), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks), null);
        }));
    }

    private void HandleGUITopBarShortMegaRewardBoostButtonOnClick()
    {
        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
        {
            // The boosters container is unhidden inside the callback, when the window is set up.
            gui.TopBar.UnhideBoostersContainer();

            // The confirmation text receives the X80RewardMultiplier value and the number 2, and
            // the title shows the multiplier alone.
            gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.ShortMegaRewardBoost,
            MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ShortMegaRewardBoostVideoConfirm, new string[]{MainManager.Instance.DynamicBalanceData.X80RewardMultiplier.ToString(), 2.ToString()}),
            MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XMultiplier, new string[] { MainManager.Instance.DynamicBalanceData.X80RewardMultiplier.ToString() }),
            new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas2, "chestFull") },
            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YesSure), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks), null);

            // The analytics event is sent from inside the callback, when the window is set up
            // rather than when the button is pressed.
            MainManager.Instance.Leanplum.Track("80xPressed", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
        }));
    }

    private void HandleGUITopBarRageModeButtonOnClick()
    {

        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, () =>
        {
            gui.TopBar.UnhideBoostersContainer();

            // The duration shown is 60 plus a bonus from the duration artefact's level; if the
            // bonus function returns 15, the text shows 75.
            gui.TopGUIOverlay.MessageWindow.SetData(
            UIMessageWindow.Types.RageMode,
            MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.RageModeVideoConfirm,
            new string[] { (60 + Constants.Gameplay.GetRageModeDurationBonus(artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.RageModeDurationBonus])).ToString() }),
            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RageMode),
            new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "RageModeWindowIcon") },
            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YesSure),
            MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks), null);

            // As with the boost button, this event is sent from the window's setup callback.
            MainManager.Instance.Leanplum.Track("rageModePressed", new Dictionary<string, object>() { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
        }));
    }
}
