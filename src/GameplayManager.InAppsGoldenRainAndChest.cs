/*
 * Gameplay handlers for the shop, golden rain and treasure chest screens. Purchases and restores
 * run as coroutines: each opens the shared wait window, subscribes to a billing event, polls until
 * it fires, then unsubscribes and closes the window. Golden rain and chest exchange change the
 * coin balance at once. A coroutine then counts the displayed amount up in small timestamped
 * steps, so the UI catches up gradually. Most actions also send analytics events tagged with the
 * hero upgrade level.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using ScottGarland;

public partial class GameplayManager
{
    /// <summary>
    /// Runs after the wait window is shown, because the buy-button handler starts it from the
    /// window's show callback. It reports a press event, starts the store purchase, and keeps the
    /// wait window up until billing reports completion.
    /// </summary>
    private IEnumerator BuyInAppCoroutine(string type)
    {
        // The product id is the dictionary key. Its Index selects which press event is sent.
        var iapToBuy = MainManager.Instance.InAppsDictionary[type];

        switch (iapToBuy.Index)
        {
            // Indexes 1 to 6 share one event name built from the index padded to two digits, so
            // index 3 gives "purchase_03_pressed". An index outside 1 to 12 sends no event and
            // still goes on to the purchase.
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                MainManager.Instance.Leanplum.Track($"purchase_{iapToBuy.Index.ToString("00")}_pressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                break;
            case 7:
                MainManager.Instance.Leanplum.Track("purchasePermanentMultiplierPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                break;
            case 8:
                MainManager.Instance.Leanplum.Track("purchaseStarterPackPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                break;
            case 9:
                MainManager.Instance.Leanplum.Track("purchaseMegaPackPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                break;
            case 10:
                MainManager.Instance.Leanplum.Track("purchasex25for1hPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                break;
            case 11:
                MainManager.Instance.Leanplum.Track("purchasex25for1wPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                break;
            case 12:
                MainManager.Instance.Leanplum.Track("purchaseRemoveAdsPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
                break;
        }

        gui.TopGUIOverlay.WaitWindow.SetData(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PreparingPurchase));

        var waitingForInAppResult = true;
        // The callback ignores the product id and error. It only ends the polling loop below, so
        // any completion reported by billing releases the wait.
        Action<string, string> onProductBuyCompleted = delegate (string productID, string error)
        {
            waitingForInAppResult = false;
        };
        // The handler is attached before BuyProduct is called, so a completion raised during that
        // call is not missed.
        MainManager.Instance.Billing.OnProductBuyCompleted += onProductBuyCompleted;
        MainManager.Instance.Billing.BuyProduct(type);

        while (waitingForInAppResult)
        {
            // Realtime waits keep polling at 0.05 s even if the game's time scale is paused or
            // slowed.
            yield return new WaitForSecondsRealtime(0.05f);
        }

        // The handler is detached once the wait is over, so later billing events do not reach a
        // finished coroutine. RemoveActiveParams then closes the wait window opened for this
        // purchase.
        MainManager.Instance.Billing.OnProductBuyCompleted -= onProductBuyCompleted;
        gui.TopGUIOverlay.RemoveActiveParams();
    }
    /// <summary>
    /// Does the same as BuyInAppCoroutine, but for restoring purchases. Its callback ignores the
    /// restored ids, the error and the manual flag, and only ends the wait.
    /// </summary>
    private IEnumerator RestoreInAppsCoroutine()
    {
        gui.TopGUIOverlay.WaitWindow.SetData(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RestoringPurchases));

        var waitingForInAppResult = true;

        Action<List<string>, string, bool> onInAppResult = delegate (List<string> productIDs, string error, bool restorePurchasesCalledManually)
        {
            waitingForInAppResult = false;
        };
        MainManager.Instance.Billing.OnProductsRestoreCompleted += onInAppResult;
        MainManager.Instance.Billing.RestorePurchases();

        while (waitingForInAppResult)
        {
            yield return new WaitForSecondsRealtime(0.05f);
        }

        MainManager.Instance.Billing.OnProductsRestoreCompleted -= onInAppResult;
        gui.TopGUIOverlay.RemoveActiveParams();
    }

    /// <summary>
    /// Each of these button handlers passes one fixed product id to the shared buy flow.
    /// </summary>
    private void HandleInAppPurchasesSectionOnPermanent3xBuy()
    {
        HandleInAppPurchasesSectionItemOnBuyButtonClicked("com.branelio.tapknight.3xpermanent");
    }
    private void HandleInAppPurchasesSectionOnRemoveAdsBuy()
    {
        HandleInAppPurchasesSectionItemOnBuyButtonClicked("com.branelio.tapknight.removeads");
    }
    private void HandleInAppPurchasesSectionOnStarterPackBuy()
    {
        HandleInAppPurchasesSectionItemOnBuyButtonClicked("com.branelio.tapknight.starterpack");
    }
    private void HandleInAppPurchasesSectionOnMegaPackBuy()
    {
        HandleInAppPurchasesSectionItemOnBuyButtonClicked("com.branelio.tapknight.megapack");
    }
    private void HandleInAppPurchasesSectionOnSmallDamageMultiplierBuy()
    {
        HandleInAppPurchasesSectionItemOnBuyButtonClicked("com.branelio.tapknight.25x1h");
    }
    private void HandleInAppPurchasesSectionOnLargeDamageMultiplierBuy()
    {
        HandleInAppPurchasesSectionItemOnBuyButtonClicked("com.branelio.tapknight.25x1w");
    }
    /// <summary>
    /// Queues the wait window and starts the purchase coroutine only when that window's callback
    /// runs. This ensures the window is up before billing begins; the coroutine closes it when it
    /// finishes.
    /// </summary>
    private void HandleInAppPurchasesSectionItemOnBuyButtonClicked(string type)
    {
        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.WaitWindow, delegate ()
        {
            StartCoroutine(BuyInAppCoroutine(type));
        }, null, true));
    }
    private void HandleInAppPurchasesSectionItemOnRestorePurchasesButtonClicked()
    {
        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.WaitWindow, delegate ()
        {
            StartCoroutine(RestoreInAppsCoroutine());
        }, null, true));
    }
    /// <summary>
    /// The free shop item is granted through a rewarded video under the "FreeInApp" key.
    /// </summary>
    private void HandleInAppPurchasesSectionFreeItemOnGetButtonClicked()
    {
        WatchRewardedVideoAd("FreeInApp");
    }
    /// <summary>
    /// Refreshes the shop with the current balances, the refill state and price, video availability
    /// and the damage booster timer, then opens it. The refill is shown as active only while some
    /// powerup is not yet reloaded. This entry point turns off both highlights.
    /// </summary>
    private void HandleGUIGameplayBarInAppsButtonOnClick()
    {
        gui.InAppPurchasesSection.SetCoinsData(MainManager.Instance.WrapBigInteger(coins));
        gui.InAppPurchasesSection.SetDiamondData(MainManager.Instance.WrapBigInteger(diamonds));
        gui.InAppPurchasesSection.SetInAppsData();
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetDataOnOpen(miniCoinsReward);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetRefillActive(powerupManager.GetIfAllPowerupsAreReloaded() == false);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetRefillPrice(cooldownsRefillCost);

        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.HighlightGoldenRain(false);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.HighlightMegaPack(false);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetVideoAdsAvailable(videoAdsAvailable);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetIapDamageMultiplierMode(iapDamageBoosterIsActive, iapDamageBoosterExpireDate);
        ChangeGUISection(Constants.UI.SectionTypes.InAppPurchases, false);
    }
    /// <summary>
    /// Same setup as the gameplay-bar entry, except that it highlights golden rain and also sends a
    /// "buyCoinsPressed" event.
    /// </summary>
    private void HandleGUIUpgradesBarInAppsButtonOnClick()
    {
        gui.InAppPurchasesSection.SetCoinsData(MainManager.Instance.WrapBigInteger(coins));
        gui.InAppPurchasesSection.SetDiamondData(MainManager.Instance.WrapBigInteger(diamonds));
        gui.InAppPurchasesSection.SetInAppsData();
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetDataOnOpen(miniCoinsReward);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetRefillActive(powerupManager.GetIfAllPowerupsAreReloaded() == false);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetRefillPrice(cooldownsRefillCost);

        gui.InAppPurchasesSection.PrepareToHighlightGoldenRain();

        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.HighlightGoldenRain(true);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.HighlightMegaPack(false);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetVideoAdsAvailable(videoAdsAvailable);
        gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetIapDamageMultiplierMode(iapDamageBoosterIsActive, iapDamageBoosterExpireDate);
        ChangeGUISection(Constants.UI.SectionTypes.InAppPurchases, false);

        MainManager.Instance.Leanplum.Track("buyCoinsPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
    }
    private void HandleGUIPotionSectionInAppsButtonOnClick()
    {
        // While the roulette tutorial points at this button, it opens the ingredient roulette: the
        // tutorial pays exactly one spin, and in tutorial mode the window has no close button.
        if (activeTutorial != null && activeTutorial.ObjectA == Constants.Gameplay.TutorialGroups.PotionsRoulette)
        {
            HideTutorial(Constants.Gameplay.TutorialGroups.PotionsRoulette, Constants.Gameplay.TutorialTypes.PotionRouletteButton);
            gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.RouletteSpinWindow, () => gui.TopGUIOverlay.RouletteSpinWindow.Prepare(true)));
            return;
        }
        // Outside the tutorial, the button asks for confirmation to watch a video for ingredients.
        // The press event is sent when the window is shown, not when the button is clicked.
        gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, delegate ()
        {
            gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.IngredientsWatchVideo, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetIngredientsVideoConfirm), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetIngredients), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas4, "getIngredientsIcon") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.YesSure), MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NoThanks));

            MainManager.Instance.Leanplum.Track("getIngredientsPressed", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
        }, null, true));
    }
    /// <summary>
    /// Spends diamonds to refill every powerup cooldown. On failure it shows a "not enough
    /// diamonds" popup and reports the shortfall. On success it returns to gameplay and plays the
    /// refill effect; the charge happens only when the effect finishes.
    /// </summary>
    private void HandleInAppPurchasesRefillCooldownsButtonOnClick()
    {
        // The check uses the current price, which grows after each paid refill.
        if (diamonds < cooldownsRefillCost)
        {
            gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, delegate ()
            {
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);

                gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.NotEnoughDiamonds, MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NotEnoughDiamondsWndMessageB), MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NotEnoughDiamondsWndTitle), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas2, "iap_06") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK));
            }, null, true));

            MainManager.Instance.Leanplum.Track("showNotEnoughPopup", new Dictionary<string, object>
            {
                { "source", "RefreshAbilities" },
                { "currencyType", Constants.Gameplay.CurrencyTypes.Diamonds.ToString() },
                { "price", Utils.ConvertBigIntegerToUlong(cooldownsRefillCost) },
                { "daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays },
                { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] },
            });

            MainManager.Instance.Adjust.Track("hwwezv");
        }
        else
        {
            // Leaves the shop before the effect so the refill animation plays over the gameplay
            // view.
            ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);

            RefillCooldownsWithFX(player.transform.position, delegate ()
            {
                // Diamonds are deducted in the effect's completion callback. Until the effect
                // ends, the balance and UI still show the old amount.
                diamonds -= cooldownsRefillCost;

                MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object> { { "source", "RefreshAbilities" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

                OnDiamondsChangedUpdateUI(DateTime.Now, null);

                // Each refill multiplies the next price by the balance coefficient. For example, a
                // price of 10 with a coefficient of 2 becomes 20. The top bar always shows the new
                // price, and the shop label is updated only if the shop section is still queued.
                cooldownsRefillCost *= MainManager.Instance.DynamicBalanceData.CooldownRefillCostCoefficient;
                gui.TopBar.SetCooldownsRefillCost(cooldownsRefillCost);
                if (gui.GetIfSectionIsInQueue(Constants.UI.SectionTypes.InAppPurchases))
                {
                    gui.InAppPurchasesSection.InAppPurchaseBestItemsContainer.SetRefillPrice(cooldownsRefillCost);
                }

                MainManager.Instance.Leanplum.Track("refreshAbilitiesFromInApps", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

                MainManager.Instance.Gow.Consume("diamonds", Utils.ConvertBigIntegerToLong(cooldownsRefillCost), "shop", 1, "nodata");
            });

            // This tutorial step is hidden as soon as the refill starts, without waiting for the
            // effect callback.
            HideTutorial(Constants.Gameplay.TutorialGroups.ResetCooldowns, Constants.Gameplay.TutorialTypes.ResetCooldownsFinal);
        }
    }
    /// <summary>
    /// Summons golden rain for a fixed diamond cost. Coins and diamonds are settled straight away,
    /// and GoldenRainCoroutine then animates the displayed coin count from the old total to the new
    /// one.
    /// </summary>
    private void HandleInAppPurchasesGoldenRainSummonButtonOnClick()
    {
        var cost = MainManager.Instance.DynamicBalanceData.GoldenDragonSummonCost;
        if (cost <= diamonds)
        {
            ChangeGUISection(null, true, Constants.UI.GameplayBarTypes.Gameplay);

            // The boss hardening counter is reset to zero by every summon.
            hardenOverTimeBossCounter = 0;

            // The reward is the mini coin reward times the golden dragon multiplier, raised to at
            // least 1. That minimum keeps the coroutine's step count, and the division by it,
            // above zero.
            BigInteger reward = miniCoinsReward * MainManager.Instance.DynamicBalanceData.GoldenDragonRewardMultiplier;
            if (reward == 0) reward = 1;
            // These totals are taken before and after coins is raised. The coroutine counts the
            // display from the first and ends on the second.
            BigInteger preIncrementCurrencyAmount = coins * 1;
            coins += reward;
            MainManager.Instance.Leanplum.Track("coinsEarn", new Dictionary<string, object> { { "source", "GoldenRain" }, { "amount", Utils.ConvertBigIntegerToUlong(coins) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

            IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, reward);
            BigInteger postIncrementCurrencyAmount = coins * 1;
            diamonds -= cost;
            MainManager.Instance.Leanplum.Track("diamondsSpent", new Dictionary<string, object> { { "source", "GoldenRain" }, { "amount", Utils.ConvertBigIntegerToUlong(diamonds) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
            OnDiamondsChangedUpdateUI(DateTime.Now, null);
            IncrementAchievement(Constants.Gameplay.AchievementTypes.LaunchXGoldenDragons, 1);
            MainManager.Instance.Leanplum.Track("goldenRainSummoned", new Dictionary<string, object> { { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
            MainManager.Instance.Adjust.Track("c7b7pd");
            MainManager.Instance.Gow.Consume("diamonds", Utils.ConvertBigIntegerToLong(cost), "coinRain", 1, "nodata");

            // The coin ghost is hidden before the rain starts.
            coinGhost.Hide();

            StartCoroutine(GoldenRainCoroutine(reward, preIncrementCurrencyAmount, postIncrementCurrencyAmount));
        }
        else
        {
            gui.TopGUIOverlay.EnqueueParamsNormal(new TopGuiOverlayQueueParamsWindow(gui.TopGUIOverlay.MessageWindow, delegate ()
            {
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.Error);

                gui.TopGUIOverlay.MessageWindow.SetData(UIMessageWindow.Types.NotEnoughDiamonds, MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NotEnoughDiamondsWndMessageB), MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.NotEnoughDiamondsWndTitle), new List<Container2<tk2dSpriteCollectionData, string>>() { new Container2<tk2dSpriteCollectionData, string>(MainManager.Instance.UIAtlas2, "iap_06") }, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.OK));
            }, null, true));

            MainManager.Instance.Leanplum.Track("showNotEnoughPopup", new Dictionary<string, object>
            {
                { "source", "GoldenRain" },
                { "currencyType", Constants.Gameplay.CurrencyTypes.Diamonds.ToString() },
                { "price", Utils.ConvertBigIntegerToUlong(cost) },
                { "daysLoggedIn", DateTime.UtcNow.Subtract(MainManager.Instance.FirstLaunchDate).TotalDays },
                { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] },
            });

            MainManager.Instance.Adjust.Track("hwwezv");
        }
    }
    /// <summary>
    /// Spawns up to 50 falling coins, one every 0.05 s. Each coin drops to a fixed height and then
    /// arcs to the top bar's coin icon. When a coin lands, the displayed total advances by one
    /// step. goldenRainIsSummoned stays true from the start until the final total is shown.
    /// </summary>
    private IEnumerator GoldenRainCoroutine(BigInteger reward, BigInteger preIncrementCurrencyAmount, BigInteger postIncrementCurrencyAmount)
    {
        goldenRainIsSummoned = true;

        DateTime currencyUpdateDate = DateTime.Now;
        // The arc target sits 5 units toward the camera from the coin icon.
        var targetPosition2 = gui.TopBar.CoinsSprite.transform.position - Vector3.forward * 5f;

        // A reward of at least 50 uses 50 coins. A smaller reward uses one coin per unit, so 7
        // gives 7 steps of 1.
        var steps = 50;
        if (reward < steps)
        {
            steps = BigInteger.ToInt32(reward);
        }
        // Integer division leaves a remainder outside the steps. For example, 123 over 50 steps
        // gives 2 per coin, or 100 in total. The final update after the loop shows the exact
        // post-reward total, which includes the remaining 23.
        var stepIncrement = reward / steps;
        bool waitForCompletion = true;
        for (int i = 0; i < steps; i++)
        {
            // If the top bar is hidden mid-rain, no more coins spawn and the completion wait is
            // skipped. Coins already falling still finish and update the display.
            if (gui.TopBar.isActiveAndEnabled == false)
            {
                waitForCompletion = false;

                break;
            }

            var dynamicParticles = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.Currency);
            var dynamicSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
            var dynamicText = MainManager.Instance.Pool.GetNextDynamicText();

            dynamicSprite.SetSprite(MainManager.Instance.UIAtlas, "coin");

            // The start x is random within 75% of the camera's horizontal extent. The start y is
            // just above the top edge by half the sprite's height, so the coin enters from off
            // screen.
            var startPosition = new Vector3(UnityEngine.Random.Range(MainManager.Instance.GlobalCameraRect.xMin * 0.75f, MainManager.Instance.GlobalCameraRect.xMax * 0.75f), MainManager.Instance.GlobalCameraRect.yMax + dynamicSprite.GetBounds().extents.y, -15f);

            var targetPosition1 = new Vector3(startPosition.x, transform.position.y + -3.56f, startPosition.z);

            // Coins fall at 12.5 units per second, so a 10-unit drop takes 0.8 s.
            float fallTime = Mathf.Abs(targetPosition1.y - startPosition.y) / 12.5f;

            dynamicText.TextMeshComponent.color = new Color(0.9725f, 0.8862f, 0.2666f);

            // The sprite and amount text are parented to the particle object, so moving the
            // particles carries all three. The text sits at the sprite's right edge.
            dynamicParticles.transform.parent = transform;
            dynamicParticles.transform.position = new Vector3(startPosition.x, startPosition.y, targetPosition1.z);
            dynamicSprite.transform.parent = dynamicParticles.transform;
            dynamicSprite.transform.localPosition = Vector3.forward * 0.1f;
            dynamicText.transform.parent = dynamicParticles.transform;
            dynamicText.transform.localPosition = new Vector3(dynamicSprite.GetBounds().extents.x, -0.05f, 0.1f);
            dynamicText.TextMeshComponent.anchor = TextAnchor.MiddleLeft;
            dynamicText.TextMeshComponent.text = MainManager.Instance.WrapBigInteger(stepIncrement);

            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CoinCollect, 1f, 0f, 1f, 0.1f);

            // The fall runs first with an accelerating ease, and the arc to the coin icon is
            // inserted at fallTime, right after the fall ends.
            Sequence targetSequence = DOTween.Sequence();
            targetSequence.Insert(0f, dynamicParticles.transform.DOMoveY(targetPosition1.y, fallTime).SetEase(Ease.InQuad));
            targetSequence.Insert(fallTime, MainManager.Instance.Pool.GetArcSequence(dynamicParticles, targetPosition2, false, false));
            // Tags every rain sequence with one shared id, so DOTween operations by id can reach
            // them all.
            targetSequence.SetId("topBarCoinsCollect");

            // The running display total is advanced before the closure captures it, so each coin
            // shows the total reached once it lands.
            preIncrementCurrencyAmount += stepIncrement;
            BigInteger currentCurrencyAmount = preIncrementCurrencyAmount * 1;
            // i is copied into a local so each closure keeps its own step index rather than the
            // loop variable.
            int stepIndex = i;
            if (i < steps - 1)
            {
                targetSequence.OnComplete(delegate ()
                {
                    // The particle, sprite and text are returned to the pool only after the tween
                    // ends, because they stay visible until then.
                    MainManager.Instance.Pool.FinishUsingParticles(dynamicParticles);
                    MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
                    MainManager.Instance.Pool.FinishUsingText(dynamicText);
                    // Each step's timestamp is one tick later than the last. This gives each UI
                    // update a distinct, increasing date for the same batch.
                    OnCoinsChangedUpdateUI(currencyUpdateDate.AddTicks(stepIndex), currentCurrencyAmount);
                });
                yield return new WaitForSeconds(0.05f);
            }
            else
            {
                // The last coin's completion clears waitForCompletion. This releases the wait loop
                // below only after the final coin has landed, and it does not wait the extra 0.05
                // s.
                targetSequence.OnComplete(delegate ()
                {
                    MainManager.Instance.Pool.FinishUsingParticles(dynamicParticles);
                    MainManager.Instance.Pool.FinishUsingSprite(dynamicSprite);
                    MainManager.Instance.Pool.FinishUsingText(dynamicText);
                    OnCoinsChangedUpdateUI(currencyUpdateDate.AddTicks(stepIndex), currentCurrencyAmount);
                    waitForCompletion = false;
                });
            }
        }

        while (waitForCompletion)
        {
            yield return new WaitForSeconds(0.05f);
        }

        // The final update uses tick offset steps, which is later than any coin's offset of at
        // most steps − 1. It always shows the full post-reward total.
        OnCoinsChangedUpdateUI(currencyUpdateDate.AddTicks(steps), postIncrementCurrencyAmount);

        goldenRainIsSummoned = false;
    }
    /// <summary>
    /// The configured minimum grows with the MirrorHorse artefact level. For example, a base of 5
    /// at level 2 gives 5 × 3 = 15 treasures.
    /// </summary>
    private int GetMinimumTreasuresToConvert()
    {
        return MainManager.Instance.DynamicBalanceData.TreasuresMinimumCanBeConverted * (1 + artefactLevelsDictionary[Constants.Gameplay.ArtefactTypes.MirrorHorse]);
    }
    private void HandleGUITopBarChestButtonOnClick()
    {
        // Conversion is held back while the chest tutorial is running or not yet complete.
        var waitBeforeConvert = (activeTutorial != null && activeTutorial.ObjectA == Constants.Gameplay.TutorialGroups.TreasureChest) || !GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.TreasureChest);
        gui.ChestSection.SetVideoAdsAvailable(videoAdsAvailable);
        gui.ChestSection.SetCoinsData(MainManager.Instance.WrapBigInteger(coins));
        gui.ChestSection.SetData(treasures, maxTreasures, CalculateTreasureExchangeReward(), GetMinimumTreasuresToConvert(), waitBeforeConvert, chestsDoubleState);
        gui.ChestSection.SetSpeedUpData(horseSpeedUpIsActive, horseSpeedUpExpireDate, horseSpeedUpIndex, treasures, maxTreasures);
        ChangeGUISection(Constants.UI.SectionTypes.Chest, false);

        HideTutorial(Constants.Gameplay.TutorialGroups.TreasureChest, Constants.Gameplay.TutorialTypes.TreasureChestTap);
    }
    /// <summary>
    /// Exchanges all treasures for coins and resets the chest, booster and tutorial state that
    /// depend on them.
    /// </summary>
    private void HandleChestSectionExchangeButtonOnClick()
    {
        // The boss hardening counter shrinks in proportion to the treasures against the default
        // maximum, clamped between zero and the counter. For example, with a counter of 10 and 30
        // of 60 treasures, it loses round(5) = 5. A ratio above 1 clamps to the full counter,
        // which leaves 0.
        hardenOverTimeBossCounter -= Mathf.Clamp(Mathf.RoundToInt((float)hardenOverTimeBossCounter * ((float)treasures / (float)MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax)), 0, hardenOverTimeBossCounter);
        // The coroutine runs to its first yield before StartCoroutine returns. Its reward is
        // therefore computed from the treasure count and first-exchange flag before the next lines
        // reset them.
        StartCoroutine(CollectChestRewardCoroutine());
        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.ChestExchange);
        treasures = 0;
        chestsDoubleState = 0;
        chestExchangeAlreadyMade = true;
        lastTreasureIncomeDate = DateTime.UtcNow;
        OnTreasuresChangedUpdateUI(DateTime.Now, int.MinValue);
        // The first exchange marks rage mode as exchanged and refreshes the top bar once. Later
        // exchanges skip this step.
        if (rageModeTreasuresAlreadyExchanged == false)
        {
            rageModeTreasuresAlreadyExchanged = true;
            gui.TopBar.SetRageMode(rageModeTreasuresAlreadyExchanged, videoAdsAvailable, rageModeIsActive, rageModeTimeLeft);
        }
        gui.TopBar.UnhideBoostersContainer();
        // State 0 clears the short mega reward boost; the top bar is told it is active only when
        // the state is 2.
        shortMegaRewardBoostState = 0;
        gui.TopBar.SetShortMegaRewardBoostMode(shortMegaRewardBoostState == 2, videoAdsAvailable, shortMegaRewardBoostEnemyRewardMultiplier, shortMegaRewardBoostExpireDate);

        MainManager.Instance.Leanplum.Track("chestsSpent", new Dictionary<string, object> { { "source", "ChestExchange" }, { "amount", treasures }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });
        MainManager.Instance.Adjust.Track("jxihv7");

        HideTutorial(Constants.Gameplay.TutorialGroups.TreasureChest, Constants.Gameplay.TutorialTypes.TreasureChestExchange);
        if (!GetIfTutorialGroupIsComplete(Constants.Gameplay.TutorialGroups.TreasureHorseHighlight))
        {
            // Sets the horse highlight group's index to its tutorial count, which is past its last
            // entry, so that group is treated as finished once a chest has been exchanged.
            tutorialIndexesDictionary[Constants.Gameplay.TutorialGroups.TreasureHorseHighlight] = Constants.Gameplay.TUTORIALS_BY_GROUP[Constants.Gameplay.TutorialGroups.TreasureHorseHighlight].Count;
        }
    }
    private void HandleChestSectionDoubleButtonOnClick()
    {
        WatchRewardedVideoAd("ChestDoubleUp");
    }
    private void HandleChestSectionHorseSpeedUpWatchButtonOnClick()
    {
        WatchRewardedVideoAd("HorseSpeedUp");
    }
    /// <summary>
    /// Adds the exchange reward to coins at once and reports it. It then sends the chest section up
    /// to 10 step updates, 0.05 s apart, each carrying its step amount, the running total and a
    /// timestamp one tick later than the previous one.
    /// </summary>
    private IEnumerator CollectChestRewardCoroutine()
    {
        var reward = CalculateTreasureExchangeReward();
        BigInteger preIncrementCurrencyAmount = coins * 1;
        coins += reward;
        MainManager.Instance.Leanplum.Track("coinsEarn", new Dictionary<string, object> { { "source", "ChestExchange" }, { "amount", Utils.ConvertBigIntegerToUlong(coins) }, { "playerLevel", upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] } });

        IncrementAchievement(Constants.Gameplay.AchievementTypes.CollectXCoins, reward);

        // A reward below 10 uses one step per coin. The reward is always at least 1, so the
        // division below never divides by zero. For example, 25 over 10 steps gives 2 per step.
        var steps = 10;
        if (reward < steps)
        {
            steps = BigInteger.ToInt32(reward);
        }

        var updateTime = DateTime.Now;
        var stepReward = reward / steps;
        for (int i = 0; i < steps; i++)
        {
            preIncrementCurrencyAmount += stepReward;

            // The last step is sent without a trailing wait, so the coroutine ends right after it.
            if (i < steps - 1)
            {
                gui.ChestSection.CollectChestReward(stepReward, preIncrementCurrencyAmount, updateTime.AddTicks(i));
                yield return new WaitForSeconds(0.05f);
            }
            else
            {
                gui.ChestSection.CollectChestReward(stepReward, preIncrementCurrencyAmount, updateTime.AddTicks(i));
            }
        }
    }
    /// <summary>
    /// Scales mini coin reward × exchange coefficient by treasures ÷ default maximum, then by the
    /// permanent purchase multiplier and by 5 until the first exchange. For example, 100 × 10 at 30
    /// of 60 treasures gives 500, times 1 and then 5 gives 2500.
    /// </summary>
    private BigInteger CalculateTreasureExchangeReward()
    {
        var result = Utils.MultiplyBigIntegerByFloat(miniCoinsReward * MainManager.Instance.DynamicBalanceData.ChestExchangeCoefficient, (float)treasures / (float)MainManager.Instance.DynamicBalanceData.TreasuresDefaultMax) * permanentInAppRewardMultiplier * (chestExchangeAlreadyMade ? 1 : 5);

        // Results of zero or below are raised to 1, so an empty chest still pays one coin and the
        // step counts stay above zero.
        if (result <= 0)
        {
            result = 1;
        }

        return result;
    }
}
