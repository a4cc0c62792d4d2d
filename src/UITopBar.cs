/*
 * Lays out and drives the heads-up bar at the top of the game screen: currency counters, mini
 * coins, treasures, the objective and boss health bars, a three-slot boss carousel, chapter-name
 * banners, the active potion banner, a cooldowns refill button and the booster buttons. Init must
 * run first. It places every element relative to MainManager.Instance.GlobalCameraRect, reparents
 * the currency icons under their buttons, builds the carousel and prepares two reusable DOTween
 * sequences. After that, callers push state through the Set, Show and Collect methods, which
 * mostly toggle objects and start tweens, while Update runs the looping bob, pulse and rotation
 * effects. The class reports back through C# events, such as the currency update raised as mini
 * coins reach the coin counter.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;
using ScottGarland;

public class UITopBar : MonoBehaviour
{
    /// <summary>
    /// Обновлены данные валюты.
    /// </summary>
    public delegate void OnNeedToUpdateCurrencyHandler(Constants.Gameplay.CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currencyUpdateDate);
    public event OnNeedToUpdateCurrencyHandler OnNeedToUpdateCurrency;
    /// <summary>
    /// Raises OnNeedToUpdateCurrency only when something has subscribed. CollectMiniCoinsReward
    /// calls it from each mini coin's arrival callback, so it runs inside a tween completion rather
    /// than at the moment of the call.
    /// </summary>
    private void DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes type, BigInteger currentCurrencyAmount, DateTime currencyUpdateDate)
    {
        if (OnNeedToUpdateCurrency != null)
        {
            OnNeedToUpdateCurrency(type, currentCurrencyAmount, currencyUpdateDate);
        }
    }

    /// <summary>
    /// Обновлены данные сокровищ.
    /// </summary>
    public delegate void OnNeedToUpdateTreasuresHandler(DateTime treasuresUpdateDate, int currentTreasuresAmount);
    public event OnNeedToUpdateTreasuresHandler OnNeedToUpdateTreasures;
    /// <summary>
    /// Null-guarded raise for OnNeedToUpdateTreasures. The date comes first and the amount second,
    /// matching the handler's parameter order rather than the currency handler's order.
    /// </summary>
    private void DispatchOnNeedToUpdateTreasures(DateTime treasuresUpdateDate, int currentTreasuresAmount)
    {
        if (OnNeedToUpdateTreasures != null)
        {
            OnNeedToUpdateTreasures(treasuresUpdateDate, currentTreasuresAmount);
        }
    }

    /// <summary>
    /// Both Action events start with an empty anonymous handler, so SetCooldownsRefillButtonActive
    /// can invoke them directly without a null check even when nothing else has subscribed.
    /// </summary>
    public event Action OnRefillCooldownsButtonBecameActive = () => { };
    public event Action OnRefillCooldownsOptionalTutorialBecameActive = () => { };

    [SerializeField]
    tk2dSlicedSprite topBarBackground;

    [SerializeField]
    tk2dSprite topOverlaySprite;

    [SerializeField]
    Transform miniCoinSlotSpritesContainer;
    /// <summary>
    /// miniCoinSlotSprites, miniCoinSprites and miniCoinParticles are parallel arrays indexed by
    /// mini coin. Init, SetMiniCoinsData and CollectMiniCoin read the same index from each, so the
    /// slot and particle arrays must be at least as long as the coin array.
    /// </summary>
    [SerializeField]
    tk2dSprite[] miniCoinSlotSprites;
    [SerializeField]
    Transform miniCoinSpritesContainer;
    [SerializeField]
    tk2dSprite[] miniCoinSprites;
    [SerializeField]
    EllipsoidParticleEmitter[] miniCoinParticles;
    [SerializeField]
    tk2dTextMesh miniCoinsRewardText;
    [SerializeField]
    tk2dSprite coinsSprite;
    [SerializeField]
    tk2dTextMesh coinsText;
    [SerializeField]
    tk2dSprite diamondsSprite;
    [SerializeField]
    tk2dTextMesh diamondsText;

    [SerializeField]
    CooldownBar objectiveBar;
    [SerializeField]
    ScrollWithTextWooden objectiveScroll;

    [SerializeField]
    tk2dUIProgressBar bossHealthBar;
    [SerializeField]
    tk2dTextMesh bossHealthBarText;

    [SerializeField]
    ScrollWithText chapterScroll;

    [SerializeField]
    Transform activePotionContainer;
    [SerializeField]
    Transform activePotionAdditionalContainer;
    [SerializeField]
    tk2dSprite activePotionBgA;
    [SerializeField]
    tk2dSprite activePotionBgC;
    [SerializeField]
    tk2dSlicedSprite activePotionBgB;
    [SerializeField]
    tk2dTextMesh activePotionText;
    [SerializeField]
    tk2dSprite activePotionSprite;
    [SerializeField]
    tk2dUIItem activePotionsButton;
    [SerializeField]
    BoxCollider activePotionsButtonCollider;

    [SerializeField]
    Transform bossCarousel;
    /// <summary>
    /// Holds the three carousel items from left to right, with index 1 as the center slot.
    /// SetBossCarousel advances the carousel by removing index 0 and appending a fresh item, so the
    /// count stays at three.
    /// </summary>
    List<BossCarouselItem> bossCarouselItemsList;

    [SerializeField]
    Transform objectiveContainer;

    [SerializeField]
    tk2dSprite treasuresSprite;
    [SerializeField]
    tk2dTextMesh treasuresText;

    [SerializeField]
    tk2dUIItem chestButton;
    [SerializeField]
    BoxCollider chestButtonCollider;
    [SerializeField]
    tk2dUIItem inAppsButton;
    [SerializeField]
    BoxCollider inAppsButtonCollider;

    [SerializeField]
    tk2dUIItem cooldownsRefillButton;
    [SerializeField]
    ScrollWithText cooldownsRefillCostScroll;
    [SerializeField]
    DemoTutorial cooldownsRefillOptionalTutorial;

    [SerializeField]
    tk2dUIItem mapButton;
    [SerializeField]
    tk2dSprite mapButtonSprite;
    [SerializeField]
    tk2dUIItem achievementsButton;
    [SerializeField]
    tk2dSprite achievementsButtonSprite;
    [SerializeField]
    tk2dSprite newAchievementSprite;

    [SerializeField]
    CooldownBar missionProgressBar;

    [SerializeField]
    tk2dSprite bossNumberUnderlay;
    [SerializeField]
    tk2dTextMesh bossNumberText;
    [SerializeField]
    tk2dSprite cooldownsRefillButtonSprite;
    [SerializeField]
    tk2dSprite treasuresFlare;
    [SerializeField]
    GameObject treasuresSparks;
    [SerializeField]
    tk2dSprite statStarSprite;
    [SerializeField]
    tk2dSprite mapExclamation;
    [SerializeField]
    tk2dSlicedSprite fullscreenFlash;
    [SerializeField]
    tk2dTextMesh tapsPerSecondText;

    [SerializeField]
    tk2dUIItem dailyMissionButton;
    [SerializeField]
    tk2dSprite dailyMissionButtonSprite;
    [SerializeField]
    tk2dSprite dailyMissionButtonFlare;

    [SerializeField]
    Transform boostersContainer;
    [SerializeField]
    tk2dUIItem shortMegaRewardBoostButton;
    [SerializeField]
    tk2dSprite shortMegaRewardBoostButtonSprite;
    [SerializeField]
    ScrollWithText shortMegaRewardBoostButtonMultiplierScroll;
    [SerializeField]
    ScrollWithText shortMegaRewardBoostTimerScroll;
    [SerializeField]
    tk2dUIItem rageModeButton;
    [SerializeField]
    tk2dSprite rageModeButtonSprite;
    [SerializeField]
    ScrollWithText rageModeTimerScroll;

    /// <summary>
    /// Both sequences are built once in Init with auto-kill turned off. They therefore survive
    /// completion and are replayed with Rewind and Play instead of being recreated.
    /// </summary>
    Sequence chapterNameHideSequence;
    Sequence chapterNameInYourFaceSequence;
    /// <summary>
    /// Arguments saved by ShowChapterNameInYourFace for the sequence callback that hands over to
    /// ShowChapterName part-way through the animation.
    /// </summary>
    int chapterNameInYourFaceAlmostCompleteEnvironmentLevel;
    string chapterNameInYourFaceAlmostCompleteName;

    /// <summary>
    /// While this is true, SetCooldownsRefillButtonActive still records the requested state but
    /// skips the slide and the tutorial. That lets UnblockCooldownsRefillButtonAfterReload reapply
    /// whatever was requested last.
    /// </summary>
    bool cooldownsRefillButtonIsBlocked;
    bool cooldownsRefillOptionalTutorialIsActive;

    /// <summary>
    /// showTreasures mirrors the horse-unlocked flag passed to SetTreasuresMode. Update pulses the
    /// treasures icon and spins its flare only while both showTreasures and pulsateTreasures are
    /// true.
    /// </summary>
    bool showTreasures;
    bool pulsateTreasures;

    bool activePotionScrollIsActive;
    /// <summary>
    /// Resting world y of the potion banner, just below the top bar. The hidden position sits above
    /// the camera instead, and the show and hide tweens move between the two.
    /// </summary>
    float activePotionScrollNormalY;
    /// <summary>
    /// Distance the additional potion container moves down while the chapter scroll is showing, so
    /// the banner clears the scroll. It equals half the scroll height plus two screen offsets plus
    /// half the height of the middle background piece.
    /// </summary>
    float activePotionScrollAdditionalContainerTranslation;
    /// <summary>
    /// Potion currently drawn on the banner. It starts as Unknown, so the first
    /// UpdateActivePotionScroll call with any entries counts as a change and loads the icon.
    /// </summary>
    Constants.Gameplay.PotionTypes activePotionScrollTargetPotionType;

    /// <summary>
    /// Stops HideBoostersContainer from restarting a slide that is already running. It also tells
    /// the booster setters not to hide their buttons while the container is sliding away.
    /// </summary>
    bool hidingBoostersContainer;

    public tk2dSprite CoinsSprite { get { return coinsSprite; } }
    public tk2dSprite DiamondsSprite { get { return diamondsSprite; } }
    public CooldownBar ObjectiveBar { get { return objectiveBar; } }

    public tk2dSprite ActivePotionSprite { get { return activePotionSprite; } }
    public tk2dUIItem ActivePotionsButton { get { return activePotionsButton; } }

    public Transform ObjectiveContainer { get { return objectiveContainer; } }
    public tk2dSprite TreasuresSprite { get { return treasuresSprite; } }
    public tk2dTextMesh TreasuresText { get { return treasuresText; } }

    public tk2dUIItem ChestButton { get { return chestButton; } }
    public BoxCollider ChestButtonCollider { get { return chestButtonCollider; } }
    public tk2dUIItem InAppsButton { get { return inAppsButton; } }
    public tk2dUIItem CooldownsRefillButton { get { return cooldownsRefillButton; } }

    public tk2dUIItem MapButton { get { return mapButton; } }
    public tk2dSprite MapButtonSprite { get { return mapButtonSprite; } }
    public tk2dUIItem AchievementsButton { get { return achievementsButton; } }

    public CooldownBar MissionProgressBar { get { return missionProgressBar; } }

    public tk2dSprite CooldownsRefillButtonSprite { get { return cooldownsRefillButtonSprite; } }

    public tk2dUIItem DailyMissionButton { get { return dailyMissionButton; } }

    public tk2dUIItem ShortMegaRewardBoostButton { get { return shortMegaRewardBoostButton; } }
    public tk2dUIItem RageModeButton { get { return rageModeButton; } }

    /// <summary>
    /// Home position of the refill button, computed in Init. The slide-in tween and the bob in
    /// Update both use it, while the off-screen spot is derived from the camera's right edge
    /// instead.
    /// </summary>
    public Vector3 CooldownsRefillButtonPosition { get; private set; }
    public bool CooldownsRefillButtonIsActive { get; private set; }
    /// <summary>
    /// True while a slide tween is running. This pauses the bob in Update so the bob and the slide
    /// don't both write the transform in the same frame.
    /// </summary>
    public bool CooldownsRefillButtonIsChangingState { get; private set; }

    /// <summary>
    /// Read by the dramatic chapter sequence: the camera shake and landing sound happen only when
    /// this is true.
    /// </summary>
    public bool IsVisibleNow { get; set; }
    public float ActivePotionScrollNormalY { get { return activePotionScrollNormalY; } }

    /// <summary>
    /// Positions every element relative to MainManager.Instance.GlobalCameraRect. It works top-down
    /// from the top-left corner, and each position depends on ones set before it, so reordering the
    /// blocks changes the layout. horseCaveSprite anchors the booster timers, and demoMode finally
    /// moves the interactive pieces one screen height below the view.
    /// </summary>
    public void Init(tk2dTiledSprite horseCaveSprite, bool demoMode)
    {
        //Initialize minicoins
        {
            for (int a = 0; a < miniCoinSprites.Length; a++)
            {
                tk2dSprite miniCoin = miniCoinSprites[a];

                // Lays the mini coins side by side using their own width, so a width of 0.4 gives
                // local x values of 0, 0.4 and 0.8. Each slot sprite then copies its coin's x, so
                // a collected coin lands exactly on its slot.
                miniCoin.transform.localPosition = new Vector3(a * miniCoinSprites[a].GetBounds().size.x, miniCoinSprites[a].transform.localPosition.y, miniCoinSprites[a].transform.localPosition.z);

                miniCoinSlotSprites[a].transform.localPosition = new Vector3(miniCoinSprites[a].transform.localPosition.x, miniCoinSlotSprites[a].transform.localPosition.y, miniCoinSlotSprites[a].transform.localPosition.z);
            }

            // Anchors the slot row at the top-left corner, inset by half a slot plus
            // UIScreenOffset and pushed below the IPhoneXVerticalOffset strip. The coin row then
            // takes the same x and y, so the two rows overlap.
            miniCoinSlotSpritesContainer.position = new Vector3(
                MainManager.Instance.GlobalCameraRect.xMin + miniCoinSlotSprites[0].GetBounds().extents.x + Constants.UI.UIScreenOffset,
                MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - miniCoinSlotSprites[0].GetBounds().extents.y - Constants.UI.UIScreenOffset,
                miniCoinSlotSpritesContainer.position.z);
            miniCoinSpritesContainer.position = new Vector3(
                miniCoinSlotSpritesContainer.position.x,
                miniCoinSlotSpritesContainer.position.y,
                miniCoinSpritesContainer.position.z);

            // The reward text starts at the right edge of the last slot and sits 0.05 units below
            // the row's center.
            miniCoinsRewardText.transform.position = new Vector3(
                miniCoinSlotSprites[miniCoinSlotSprites.Length - 1].transform.position.x + miniCoinSlotSprites[miniCoinSlotSprites.Length - 1].GetBounds().extents.x,
                miniCoinSlotSpritesContainer.position.y - 0.05f, 
                miniCoinsRewardText.transform.position.z);
        }

        // Coins, diamonds and treasures stack downward, each placed a half-height below the bottom
        // of the one above it, with UIScreenOffset gaps between the first few. Each text starts at
        // its own icon's right edge.
        coinsSprite.transform.position = new Vector3(
            MainManager.Instance.GlobalCameraRect.xMin + coinsSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset,
            miniCoinSlotSpritesContainer.position.y - miniCoinSlotSprites[0].GetBounds().extents.y - coinsSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset,
            coinsSprite.transform.position.z);

        coinsText.transform.position = new Vector3(
            coinsSprite.transform.position.x + coinsSprite.GetBounds().extents.x,
            coinsSprite.transform.position.y,
            coinsText.transform.position.z);

        diamondsSprite.transform.position = new Vector3(
            coinsSprite.transform.position.x,
            coinsSprite.transform.position.y - coinsSprite.GetBounds().extents.y - diamondsSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset,
            diamondsSprite.transform.position.z);

        diamondsText.transform.position = new Vector3(
            diamondsSprite.transform.position.x + diamondsSprite.GetBounds().extents.x, 
            diamondsSprite.transform.position.y - 0.05f,
            diamondsText.transform.position.z);

        TreasuresSprite.transform.position = new Vector3(
            MainManager.Instance.GlobalCameraRect.xMin + TreasuresSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset,
            diamondsSprite.transform.position.y - diamondsSprite.GetBounds().extents.y - TreasuresSprite.GetBounds().extents.y,
            TreasuresSprite.transform.position.z);
        treasuresText.transform.position = new Vector3(
            TreasuresSprite.transform.position.x + TreasuresSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset,
            TreasuresSprite.transform.position.y - 0.05f,
            treasuresText.transform.position.z);

        // The background is as wide as the camera. Its height runs from the camera top down to the
        // treasures icon's bottom plus one offset, converted at 100 dimension units per world unit
        // and rounded up. It is then centered so its top touches the camera top. For example, a
        // top at 5 and a bottom at 2.6 give 240 units of height and a center y of 3.8.
        topBarBackground.dimensions = new Vector2(
            Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f), 
            Mathf.CeilToInt((MainManager.Instance.GlobalCameraRect.yMax - (TreasuresSprite.transform.position.y - TreasuresSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset)) * 100f));
        topBarBackground.transform.position = new Vector3(
            topBarBackground.transform.position.x,
            MainManager.Instance.GlobalCameraRect.yMax - (topBarBackground.dimensions.y / 100f / 2f),
            topBarBackground.transform.position.z);

        // The overlay is scaled uniformly by the larger of two fit ratios, each clamped to at
        // least 1, so it covers the background width and its height plus 40 dimension units and
        // never shrinks. For example, an 11.36 wide, 3.4 tall background against an 8 by 2 sprite
        // gives ratios of 1.42 and 1.9, so the scale is 1.9. Negating the scale mirrors the sprite
        // on both axes.
        var xFittingScale = Mathf.Clamp(topBarBackground.dimensions.x / 100f / topOverlaySprite.GetBounds().size.x, 1f, 999f);
        var yFittingScale = Mathf.Clamp((topBarBackground.dimensions.y + 40f) / 100f / topOverlaySprite.GetBounds().size.y, 1f, 999f);
        var globalFittingScale = Mathf.Max(xFittingScale, yFittingScale);
        topOverlaySprite.scale = new Vector3(-globalFittingScale, -globalFittingScale, topOverlaySprite.scale.z);
        // Places the overlay so its bottom sits 0.2 units below the background's bottom edge.
        topOverlaySprite.transform.position = new Vector3(
            0f,
            topBarBackground.transform.position.y - (topBarBackground.dimensions.y / 100f / 2f) + topOverlaySprite.GetBounds().extents.y - 0.2f,
            topOverlaySprite.transform.position.z);

        // Centers the objective bar in the background with the IPhoneXVerticalOffset strip at the
        // top left out. Moving down by half that offset gives the middle of the remaining span.
        objectiveBar.transform.position = new Vector3(
            objectiveBar.transform.position.x,
            topBarBackground.transform.position.y - MainManager.Instance.IPhoneXVerticalOffset * 0.5f,
            objectiveBar.transform.position.z);

        // The boss health bar sits on the objective bar's lower edge, with its text 0.05 units
        // lower. The objective scroll starts on the bar's upper edge, matching the
        // positive-alignment case in SwitchObjectiveElementsLayout.
        bossHealthBar.transform.position = new Vector3(
            bossHealthBar.transform.position.x,
            objectiveBar.transform.position.y - objectiveBar.GetBounds().extents.y,
            bossHealthBar.transform.position.z);
        bossHealthBarText.transform.position = new Vector3(
            bossHealthBarText.transform.position.x,
            bossHealthBar.transform.position.y - 0.05f,
            bossHealthBarText.transform.position.z);

        objectiveScroll.transform.position = new Vector3(
            objectiveScroll.transform.position.x,
            objectiveBar.transform.position.y + objectiveBar.GetBounds().extents.y,
            objectiveScroll.transform.position.z);

        // The chapter scroll hangs below the background, with its top two screen offsets under the
        // bar's bottom edge.
        chapterScroll.transform.position = new Vector3(
            chapterScroll.transform.position.x,
            topBarBackground.transform.position.y - (topBarBackground.dimensions.y / 100f) / 2f - Constants.UI.UIScreenOffset * 2f - chapterScroll.GetMainScrollHeight() * 0.5f,
            chapterScroll.transform.position.z);

        activePotionScrollIsActive = false;
        // The banner's resting y uses the same two-offset gap below the bar, measured to the
        // middle background piece. Its hidden y sits above the camera top by half the first piece
        // plus the extra translation, so it stays out of view even when the additional container
        // is shifted down.
        activePotionScrollNormalY = topBarBackground.transform.position.y - (topBarBackground.dimensions.y / 100f) / 2f - Constants.UI.UIScreenOffset * 2f - activePotionBgB.GetBounds().extents.y;
        activePotionScrollAdditionalContainerTranslation = chapterScroll.GetMainScrollHeight() * 0.5f + Constants.UI.UIScreenOffset * 2f + activePotionBgB.GetBounds().extents.y;
        activePotionContainer.transform.position = new Vector3(
            activePotionContainer.transform.position.x,
            MainManager.Instance.GlobalCameraRect.yMax + activePotionBgA.GetBounds().extents.y + activePotionScrollAdditionalContainerTranslation,
            activePotionContainer.transform.position.z);
        activePotionScrollTargetPotionType = Constants.Gameplay.PotionTypes.Unknown;
        activePotionContainer.gameObject.SetActive(false);

        // Refill button home: its right edge is inset one offset from the camera edge, and its top
        // sits two offsets below the background.
        CooldownsRefillButtonPosition = new Vector3(
            MainManager.Instance.GlobalCameraRect.xMax - cooldownsRefillButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset,
            topBarBackground.transform.position.y - topBarBackground.dimensions.y / 100f / 2f - cooldownsRefillButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset * 2f,
            CooldownsRefillButton.transform.position.z);
        CooldownsRefillButton.transform.position = CooldownsRefillButtonPosition;

        // With fast tap on, the map button goes to the top-right corner and the taps-per-second
        // text sits just under the background's right end. Otherwise the map button is centered
        // vertically like the objective bar and the text is hidden. Either way, the achievements
        // button sits to the left of the map, overlapping it by 0.1.
        if (MainManager.Instance.DynamicBalanceData.FastTapEnabled)
        {
            MapButton.transform.position = new Vector3(
                MainManager.Instance.GlobalCameraRect.xMax - mapButtonSprite.GetBounds().extents.x + 0.1f,
                MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - mapButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset,
                MapButton.transform.position.z);

            tapsPerSecondText.transform.position = new Vector3(
                MainManager.Instance.GlobalCameraRect.xMax - Constants.UI.UIScreenOffset,
                topBarBackground.transform.position.y - topBarBackground.dimensions.y / 100f / 2f - 0.05f,
                tapsPerSecondText.transform.position.z);
        }
        else
        {
            MapButton.transform.position = new Vector3(
                MainManager.Instance.GlobalCameraRect.xMax - mapButtonSprite.GetBounds().extents.x + 0.1f,
                topBarBackground.transform.position.y - MainManager.Instance.IPhoneXVerticalOffset * 0.5f,
                MapButton.transform.position.z);

            tapsPerSecondText.gameObject.SetActive(false);
        }
        AchievementsButton.transform.position = new Vector3(
            MapButton.transform.position.x - mapButtonSprite.GetBounds().extents.x - achievementsButtonSprite.GetBounds().extents.x + 0.1f,
            MapButton.transform.position.y,
            AchievementsButton.transform.position.z);

        // The boss number badge overlaps the objective bar's right end by two thirds of its
        // half-width. It sits above the health bar's top by a third of its half-height, using the
        // clipped bar's bounds multiplied by the bar's local y scale.
        bossNumberUnderlay.transform.position = new Vector3(
            objectiveBar.transform.position.x + objectiveBar.GetBounds().extents.x - bossNumberUnderlay.GetBounds().extents.x * 0.66f,
            bossHealthBar.transform.position.y + bossHealthBar.clippedSpriteBar.GetBounds().extents.y * bossHealthBar.transform.localScale.y + bossNumberUnderlay.GetBounds().extents.y * 0.33f,
            bossNumberUnderlay.transform.position.z);

        // The daily mission button goes on the left under the background, and the boosters
        // container goes directly below it with a one-offset gap.
        dailyMissionButton.transform.position = new Vector3(
            MainManager.Instance.GlobalCameraRect.xMin + dailyMissionButtonSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset,
            topBarBackground.transform.position.y - (topBarBackground.dimensions.y / 100f) / 2f - dailyMissionButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset * 2f,
            dailyMissionButton.transform.position.z);
        boostersContainer.transform.position = new Vector3(  
            dailyMissionButton.transform.position.x,
            dailyMissionButton.transform.position.y - dailyMissionButtonSprite.GetBounds().extents.y - shortMegaRewardBoostButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset,
            boostersContainer.transform.position.z);
        // The booster timers are anchored to the left edge, with x set half their width in from
        // xMin. The rage timer sits one main-scroll height above horseCaveSprite, and the short
        // mega reward timer sits a full height below it. The setters re-anchor x later as the text
        // width changes.
        rageModeTimerScroll.transform.position = new Vector3(
            MainManager.Instance.GlobalCameraRect.xMin + rageModeTimerScroll.GetTotalWidth() * 0.5f, 
            horseCaveSprite.transform.position.y + rageModeTimerScroll.GetMainScrollHeight(), 
            rageModeTimerScroll.transform.position.z);
        shortMegaRewardBoostTimerScroll.transform.position = new Vector3(
            MainManager.Instance.GlobalCameraRect.xMin + shortMegaRewardBoostTimerScroll.GetTotalWidth() * 0.5f,
            rageModeTimerScroll.transform.position.y - rageModeTimerScroll.GetTotalHeight(),
            shortMegaRewardBoostTimerScroll.transform.position.z);

        //Button areas initialization
        {
            // Two tap areas split the left column, both spanning from the camera's left edge to
            // the last mini coin slot's right edge. The chest collider runs from the background's
            // bottom up to the diamonds icon's bottom, covering the treasures. The in-apps
            // collider runs from there up to the camera top, covering the mini coins, coins and
            // diamonds.
            Rect miniCoinsButtonArea = Rect.MinMaxRect(
                MainManager.Instance.GlobalCameraRect.xMin,
                topBarBackground.transform.position.y - ((topBarBackground.dimensions.y / 100f) / 2f),
                miniCoinSlotSprites[miniCoinSprites.Length - 1].transform.position.x + miniCoinSlotSprites[miniCoinSprites.Length - 1].GetBounds().extents.x,
                diamondsSprite.transform.position.y - diamondsSprite.GetBounds().extents.y);
            ChestButtonCollider.transform.position = new Vector3(
                miniCoinsButtonArea.center.x,
                miniCoinsButtonArea.center.y,
                ChestButtonCollider.transform.position.z);
            ChestButtonCollider.size = new Vector3(
                miniCoinsButtonArea.size.x,
                miniCoinsButtonArea.size.y,
                ChestButtonCollider.size.z);

            Rect coinsButtonArea = Rect.MinMaxRect(
                miniCoinsButtonArea.xMin,
                miniCoinsButtonArea.yMax,
                miniCoinsButtonArea.xMax,
                MainManager.Instance.GlobalCameraRect.yMax);
            inAppsButtonCollider.transform.position = new Vector3(
                coinsButtonArea.center.x,
                coinsButtonArea.center.y,
                inAppsButtonCollider.transform.position.z);
            inAppsButtonCollider.size = new Vector3(
                coinsButtonArea.size.x,
                coinsButtonArea.size.y,
                inAppsButtonCollider.size.z);
        }

        // Reparenting happens only after all positions are set and keeps world positions. The
        // icons therefore stay where they are but now follow their buttons, which the demo and
        // tutorial placements rely on when they move the buttons.
        coinsSprite.transform.SetParent(inAppsButton.transform);
        coinsText.transform.SetParent(coinsSprite.transform);
        diamondsSprite.transform.SetParent(inAppsButton.transform);
        diamondsText.transform.SetParent(diamondsSprite.transform);
        TreasuresSprite.transform.SetParent(chestButton.transform);
        treasuresText.transform.SetParent(TreasuresSprite.transform);

        //Boss carousel initialization
        bossCarouselItemsList = new List<BossCarouselItem>();
        // Builds three items around center index 1. The offsets of −1, 0 and 1 give x values of
        // −1.5, 0 and 1.5, with the side items 0.25 lower, 0.1 higher on z and scaled to 0.75.
        // Items start inactive until SetBossCarousel or SetMegaBossCarousel assigns bosses.
        int initialIndexBorder = 1;
        for (int a = 0; a < 3; a++)
        {
            GameObject newItemGo = (GameObject)GameObject.Instantiate(MainManager.Instance.BossCarouselItemPrefab);
            BossCarouselItem newItem = newItemGo.GetComponent<BossCarouselItem>();

            newItemGo.name = "BossCarouselItem";
            newItemGo.transform.parent = bossCarousel.transform;
            newItemGo.transform.position = new Vector3((a - initialIndexBorder) * 1.5f, objectiveBar.transform.position.y - Mathf.Abs(a - initialIndexBorder) * 0.25f, transform.position.z - 1f + Mathf.Abs(a - initialIndexBorder) * 0.1f);
            newItemGo.transform.localScale = new Vector3(1f - Mathf.Abs(a - initialIndexBorder) * 0.25f, 1f - Mathf.Abs(a - initialIndexBorder) * 0.25f, newItemGo.transform.localScale.z);
            newItemGo.SetActive(false);

            bossCarouselItemsList.Add(newItem);
        }

        // Normal chapter banner, 6 seconds in all. At the start the scroll shows at full alpha and
        // the additional potion container slides down out of its way over 0.1 s. After 5 s the
        // scroll fades over 1 s, then hides, and the container slides back. The sequence is built
        // paused, and only ShowChapterName plays it.
        chapterNameHideSequence = DOTween.Sequence().SetAutoKill(false);
        chapterNameHideSequence.InsertCallback(0f, 
            () =>
            {
                chapterScroll.gameObject.SetActive(true);
                chapterScroll.SetAlpha(1f);
                activePotionAdditionalContainer.transform.DOLocalMoveY(-activePotionScrollAdditionalContainerTranslation, 0.1f).SetEase(Ease.OutQuad);
            });
        chapterNameHideSequence.AppendInterval(5f);
        chapterNameHideSequence.Append(DOTween.To(chapterScroll.SetAlpha, 1f, 0f, 1f));
        chapterNameHideSequence.OnComplete(
            () =>
            {
                chapterScroll.gameObject.SetActive(false);
                activePotionAdditionalContainer.transform.DOLocalMoveY(0f, 0.1f).SetEase(Ease.OutQuad);
            });
        chapterNameHideSequence.Pause();

        // Dramatic chapter banner. At 0 s the scroll jumps to its local center at double scale,
        // just in front of a fully opaque fullscreen flash, and camera shaking is turned off.
        chapterNameInYourFaceSequence = DOTween.Sequence().SetAutoKill(false);
        chapterNameInYourFaceSequence.InsertCallback(0f, 
            () => 
            {
                chapterScroll.gameObject.SetActive(true);
                chapterScroll.SetAlpha(1f);
                chapterScroll.transform.localPosition = new Vector3(0f, 0f, fullscreenFlash.transform.localPosition.z - 0.1f);
                chapterScroll.transform.localScale = new Vector3(2f, 2f, chapterScroll.transform.localScale.z);
                fullscreenFlash.gameObject.SetActive(true);
                fullscreenFlash.color = new Color(fullscreenFlash.color.r, fullscreenFlash.color.g, fullscreenFlash.color.b, 1f);
                MainManager.Instance.DisableCameraShaking(true);
            });
        // These two tweens capture the scroll's scale and local x and y now, during Init, before
        // any callback has run. So from 0.5 s they shrink it from double size back to its laid-out
        // scale and return it to its laid-out spot over 0.75 s, keeping its z in front of the
        // flash.
        chapterNameInYourFaceSequence.Insert(0.5f, chapterScroll.transform.DOScale(chapterScroll.transform.localScale, 0.75f).SetEase(Ease.InCubic));
        chapterNameInYourFaceSequence.Insert(0.5f, chapterScroll.transform.DOLocalMove(new Vector3(chapterScroll.transform.localPosition.x, chapterScroll.transform.localPosition.y, fullscreenFlash.transform.localPosition.z - 0.1f), 0.75f).SetEase(Ease.InCubic));
        // At 1.25 s the scroll is back in place, and the normal banner takes over through
        // ShowChapterName with the override flag. The flag gets past that method's guard, because
        // this sequence still counts as playing. Shaking is turned back on, and if the bar is
        // visible the camera shakes with the landing sound.
        chapterNameInYourFaceSequence.InsertCallback(1.25f,
            () =>
            {
                ShowChapterName(chapterNameInYourFaceAlmostCompleteEnvironmentLevel, chapterNameInYourFaceAlmostCompleteName, true);
                MainManager.Instance.DisableCameraShaking(false);
                if (IsVisibleNow)
                {
                    MainManager.Instance.ShakeCamera(1f, 1f);
                    MainManager.Instance.GlobalSound.PlaySoundExclusively(SoundManager.Sounds.HardLandShake, 1f);
                }
            });
        // The flash fades from opaque to clear between 1.25 s and 2.25 s, which ends the sequence.
        // Completion pushes the scroll back to z −7 and hides the flash.
        chapterNameInYourFaceSequence.Insert(1.25f, DOTween.ToAlpha(() => { return fullscreenFlash.color; }, (newColor) => { fullscreenFlash.color = newColor; }, 0f, 1f).SetEase(Ease.InQuad));
        chapterNameInYourFaceSequence.OnComplete(
            () => 
            {
                chapterScroll.transform.localPosition = new Vector3(chapterScroll.transform.localPosition.x, chapterScroll.transform.localPosition.y, -7f);
                fullscreenFlash.gameObject.SetActive(false);
            });
        chapterNameInYourFaceSequence.Pause();

        chapterScroll.gameObject.SetActive(false);

        // The flash covers the whole camera rectangle, at 100 dimension units per world unit,
        // rounded up.
        fullscreenFlash.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f), Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100f));
        fullscreenFlash.gameObject.SetActive(false);

        // The mega reward button label is set once from balance data; for example, a multiplier of
        // 3 reads x3.
        shortMegaRewardBoostButtonMultiplierScroll.SetText("x" + MainManager.Instance.DynamicBalanceData.X80RewardMultiplier);

        // Demo mode parks the buttons, counters and timers one full screen height below the
        // camera's bottom edge, out of view. The refill button's home position moves too, so later
        // slides keep that button off screen.
        if (demoMode)
        {
            inAppsButton.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, inAppsButton.transform.position.z);
            chestButton.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, chestButton.transform.position.z);
            miniCoinSpritesContainer.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, miniCoinSpritesContainer.transform.position.z);
            miniCoinSlotSpritesContainer.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, miniCoinSlotSpritesContainer.transform.position.z);
            miniCoinsRewardText.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, miniCoinsRewardText.transform.position.z);
            achievementsButton.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, achievementsButton.transform.position.z);
            mapButton.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, mapButton.transform.position.z);
            tapsPerSecondText.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, tapsPerSecondText.transform.position.z);
            dailyMissionButton.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, dailyMissionButton.transform.position.z);
            boostersContainer.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, boostersContainer.transform.position.z);
            rageModeTimerScroll.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, rageModeTimerScroll.transform.position.z);
            shortMegaRewardBoostTimerScroll.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, shortMegaRewardBoostTimerScroll.transform.position.z);
            CooldownsRefillButtonPosition = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, CooldownsRefillButton.transform.position.z);
            CooldownsRefillButton.transform.position = CooldownsRefillButtonPosition;
        }
    }

    /// <summary>
    /// When the bar is disabled, MainManager runs a delayed call keyed by this instance's hash.
    /// That call completes any tweens with the coin and diamond collect ids without firing their
    /// callbacks. The whole step is skipped when MainManager.Instance is null.
    /// </summary>
    void OnDisable()
    {
        if (MainManager.Instance != null)
        {
            MainManager.Instance.FrameDelayedCall("topbar" + GetHashCode(), () => 
            {
                DOTween.Complete("topBarCoinsCollect", false);
                DOTween.Complete("topBarDiamondsCollect", false);
            }, MainManager.DelayedCallStopMode.Kill);
        }
    }

    void Update()
    {
        //Floating animations
        if (CooldownsRefillButtonIsActive && !CooldownsRefillButtonIsChangingState)
        {
            CooldownsRefillButton.transform.position = new Vector3
                (
                    CooldownsRefillButton.transform.position.x,
                    CooldownsRefillButtonPosition.y + Mathf.Sin(Time.timeSinceLevelLoad * 5f) * 0.03f,
                    CooldownsRefillButton.transform.position.z
                );
        }
        // The pulse is 1 + 0.2·sin(10t), clamped to between 0.8 and 1, so the icon only ever
        // shrinks. X and y dip out of phase, and each stays at 1 for half of every 0.63 s cycle.
        // The flare turns 30 degrees per second.
        if (showTreasures && pulsateTreasures)
        {
            TreasuresSprite.scale = new Vector3(Mathf.Clamp(1f + Mathf.Sin(Time.timeSinceLevelLoad * 10f) * 0.2f, 0.8f, 1f), Mathf.Clamp(1f + Mathf.Cos(Time.timeSinceLevelLoad * 10f) * 0.2f, 0.8f, 1f), TreasuresSprite.scale.z);
            treasuresFlare.transform.Rotate(Vector3.forward, -30f * Time.smoothDeltaTime);
        }
        // The daily mission flare spins at the same rate whenever its button is active and
        // enabled.
        if (dailyMissionButton.isActiveAndEnabled)
        {
            dailyMissionButtonFlare.transform.Rotate(Vector3.forward, -30f * Time.smoothDeltaTime);
        }
    }

    //Called internally
    public void SwitchObjectiveElementsLayout(bool enableBossCarousel, bool enableBossNumber, int objectiveTextYAlignment = 0)
    {
        // The carousel, the health bar and its text share one flag, while the boss number badge
        // has its own. The objective scroll sits on the bar's upper edge for a positive alignment
        // and on its center for zero or below. The bar's static sprite shows only when the
        // carousel is off.
        bossCarousel.gameObject.SetActive(enableBossCarousel);
        bossHealthBar.gameObject.SetActive(enableBossCarousel);
        bossHealthBarText.gameObject.SetActive(enableBossCarousel);
        bossNumberUnderlay.gameObject.SetActive(enableBossNumber);

        if (objectiveTextYAlignment > 0)
        {
            objectiveScroll.transform.position = new Vector3(objectiveScroll.transform.position.x, objectiveBar.transform.position.y + objectiveBar.GetBounds().extents.y, objectiveScroll.transform.position.z);
        }
        else
        {
            objectiveScroll.transform.position = new Vector3(objectiveScroll.transform.position.x, objectiveBar.transform.position.y, objectiveScroll.transform.position.z);
        }

        objectiveBar.SetStaticSpriteEnabled(!enableBossCarousel);
    }
    public void SetObjectiveCooldownValue(float objectivePercentage)
    {
        objectiveBar.CooldownValue = objectivePercentage;
    }
	public void SetObjectiveString(string objectiveString)
	{
        objectiveScroll.SetText(objectiveString);
	}
	public void SetBossHealthBarValue(float percentageValue, string objectiveProgressBarTextString)
    {
        bossHealthBar.Value = percentageValue;
        bossHealthBarText.text = objectiveProgressBarTextString;
    }
    /// <summary>
    /// Fills the three slots with the bosses for levels bossLevel−1, bossLevel and bossLevel+1,
    /// taken from the callback. A slot is hidden when its level or the returned type is below 1, so
    /// at bossLevel 1 the left slot is empty. With animation the carousel advances one step;
    /// without it, the carousel refreshes in place.
    /// </summary>
    public void SetBossCarousel(int bossLevel, int displayBossLevel, Func<int, int> getBossTypeByLevelCallback, bool useAnimation)
    {
        bossNumberText.text = displayBossLevel.ToString();

        if (useAnimation)
        {
            // In an animated step with three items, initialIndexBorder is 2 and the middle index
            // is 1. The leftmost item flies to x −3, 0.5 lower, and shrinks to zero over 1.25 s
            // before being destroyed. A new zero-scale item is appended at x 3, so the list stays
            // three long.
            int initialIndexBorder = bossCarouselItemsList.Count - 1;
            int initialMiddleIndexBorder = (bossCarouselItemsList.Count - 1) / 2;

            BossCarouselItem bossCarouselItemToRemove = bossCarouselItemsList[0];
            bossCarouselItemsList.RemoveAt(0);

            Sequence removedItemFlyAwaySequence = DOTween.Sequence();
            removedItemFlyAwaySequence.Join(bossCarouselItemToRemove.transform.DOLocalMove(new Vector3((-initialIndexBorder) * 1.5f, objectiveBar.transform.position.y - initialIndexBorder * 0.25f, -1 + initialIndexBorder * 0.1f), 0.25f * 5f));
            removedItemFlyAwaySequence.Join(bossCarouselItemToRemove.transform.DOScale(new Vector3(0f, 0f, bossCarouselItemToRemove.transform.localScale.z), 0.25f * 5f));
            removedItemFlyAwaySequence.OnComplete(() => 
            {
                Destroy(bossCarouselItemToRemove.gameObject);
            });

            GameObject newItemGo = (GameObject)GameObject.Instantiate(MainManager.Instance.BossCarouselItemPrefab);
            BossCarouselItem newItem = newItemGo.GetComponent<BossCarouselItem>();
            
            newItemGo.name = "BossCarouselItem";
            newItemGo.transform.parent = bossCarousel.transform;
            newItemGo.transform.position = new Vector3(initialIndexBorder * 1.5f, objectiveBar.transform.position.y - initialIndexBorder * 0.25f, transform.position.z - 1f + initialIndexBorder * 0.1f);
            newItemGo.transform.localScale = new Vector3(0f, 0f, newItemGo.transform.localScale.z);

            bossCarouselItemsList.Add(newItem);

            // Each item first has its running tweens killed. Every item except the new last one
            // then snaps back to where it stood before the shift, one slot to the right, and
            // tweens one slot left over 1.25 s. For example, the old center item, now at index 0,
            // resets to x 0 at scale 1 and moves to x −1.5 at scale 0.75. The new item grows from
            // zero into the right slot.
            for (int a = 0; a < bossCarouselItemsList.Count; a++)
            {
                DOTween.Kill(bossCarouselItemsList[a].transform, false);
                int bossType = getBossTypeByLevelCallback.Invoke(bossLevel + (a - initialMiddleIndexBorder));
                int bossScreenLevel = bossLevel + (a - initialMiddleIndexBorder);
                if ((bossType >= 1) && (bossScreenLevel >= 1))
                {
                    bossCarouselItemsList[a].gameObject.SetActive(true);
                    bossCarouselItemsList[a].SetBoss(bossType);
                    if (a < bossCarouselItemsList.Count - 1)
                    {
                        int finalIndex = a + 1;
                        bossCarouselItemsList[a].transform.position = new Vector3((finalIndex - initialMiddleIndexBorder) * 1.5f, objectiveBar.transform.position.y - Mathf.Abs(finalIndex - initialMiddleIndexBorder) * 0.25f, transform.position.z - 1f + Mathf.Abs(finalIndex - initialMiddleIndexBorder) * 0.1f);
                        bossCarouselItemsList[a].transform.localScale = new Vector3(1f - Mathf.Abs(finalIndex - initialMiddleIndexBorder) * 0.25f, 1f - Mathf.Abs(finalIndex - initialMiddleIndexBorder) * 0.25f, bossCarouselItemsList[a].transform.localScale.z);
                    }
                    Sequence movementSequence = DOTween.Sequence();
                    movementSequence.Join(bossCarouselItemsList[a].transform.DOLocalMove(new Vector3((a - initialMiddleIndexBorder) * 1.5f, objectiveBar.transform.position.y - Mathf.Abs(a - initialMiddleIndexBorder) * 0.25f, -1 + Mathf.Abs(a - initialMiddleIndexBorder) * 0.1f), 0.25f * 5f));
                    movementSequence.Join(bossCarouselItemsList[a].transform.DOScale(new Vector3(1f - Mathf.Abs(a - initialMiddleIndexBorder) * 0.25f, 1f - Mathf.Abs(a - initialMiddleIndexBorder) * 0.25f, bossCarouselItemToRemove.transform.localScale.z), 0.25f * 5f));
                }
                else
                {
                    bossCarouselItemsList[a].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // The non-animated path completes pending tweens first, so each item ends at its final
            // slot. It then only changes which boss each item shows and whether it is active.
            int initialMiddleIndexBorder = 1;

            for (int a = 0; a < bossCarouselItemsList.Count; a++)
            {
                DOTween.Complete(bossCarouselItemsList[a].transform, false);
                int bossType = getBossTypeByLevelCallback.Invoke(bossLevel + (a - initialMiddleIndexBorder));
                int bossScreenLevel = bossLevel + (a - initialMiddleIndexBorder);
                if ((bossType >= 1) && (bossScreenLevel >= 1))
                {
                    bossCarouselItemsList[a].gameObject.SetActive(true);
                    bossCarouselItemsList[a].SetBoss(bossType);
                }
                else
                {
                    bossCarouselItemsList[a].gameObject.SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Only the item at Count / 2, which is index 1 of 3, stays active and shows the mega boss
    /// level and lives. Every item's tweens are completed first, so the hidden side items rest at
    /// their final slots.
    /// </summary>
    public void SetMegaBossCarousel(int megaBossLevel, int megaBossLives)
    {
        bossNumberText.text = megaBossLevel.ToString();

        for (int a = 0; a < bossCarouselItemsList.Count; a++)
        {
            DOTween.Complete(bossCarouselItemsList[a].transform, false);
            //Hide items except center one
            if (a == bossCarouselItemsList.Count / 2)
            {
                bossCarouselItemsList[a].gameObject.SetActive(true);
                bossCarouselItemsList[a].SetMegaBoss(megaBossLevel, megaBossLives);
            }
            else
            {
                bossCarouselItemsList[a].gameObject.SetActive(false);
            }
        }
    }

    //Called internally
    public void SetMiniCoinsData(int miniCoinsInstantSet = -1)
    {
        // A non-negative argument shows exactly that many coins from the left and stops every
        // coin's particles; for example, 3 shows indices 0 to 2. Any value at or above the array
        // length shows them all, and the default of −1 changes nothing.
        if (miniCoinsInstantSet > -1)
        {
            for (int a = 0; a < miniCoinSprites.Length; a++)
            {
                miniCoinSprites[a].gameObject.SetActive(a < miniCoinsInstantSet);
                miniCoinParticles[a].emit = false;
            }
        }
    }
    public void SetMiniCoinsRewardData(string miniCoinsRewardString, int totalRewardMultiplier)
    {
        // With a multiplier above 1, the total multiplier follows in brackets behind an inline
        // color tag, so "5" with 3 gives x5 (x3); otherwise the text is just x5.
        if (totalRewardMultiplier > 1)
        {
            miniCoinsRewardText.text = "x" + miniCoinsRewardString + " ^C00FE00FF(x" + totalRewardMultiplier.ToString() + ")";
        }
        else
        {
            miniCoinsRewardText.text = "x" + miniCoinsRewardString;
        }
    }
    public void SetCoinsData(string coinsString)
    {
        coinsText.text = coinsString;
    }

    //Called internally
	public void CollectMiniCoin(int miniCoinIndex, Vector2 initialPosition)
    {
        // A coin's tweens use the sprite's hash code as their id. Completing that id first, with
        // callbacks, lands any earlier flight of the same coin and stops its particles before the
        // sprite is reused. The coin starts at the given 2D point but already at the slot's z
        // minus 5.
        DOTween.Complete(miniCoinSprites[miniCoinIndex].GetHashCode(), true);
        Vector3 destinationPosition = miniCoinSlotSprites[miniCoinIndex].transform.position - Vector3.forward * 5f;
        miniCoinSprites[miniCoinIndex].transform.position = new Vector3(initialPosition.x, initialPosition.y, destinationPosition.z);
        miniCoinSprites[miniCoinIndex].gameObject.SetActive(true);
        miniCoinParticles[miniCoinIndex].emit = true;

        // Flight time scales with distance at 12.5 units per second, so 5 units takes 0.4 s. X and
        // y ease separately with InQuad and InQuart, swapped at random, so the path bends one way
        // or the other.
        float travelDistance = Vector3.Distance(miniCoinSprites[miniCoinIndex].transform.position, destinationPosition);

        bool isFirst = UnityEngine.Random.value >= 0.5f;
        Sequence flySequence = DOTween.Sequence().SetId(miniCoinSprites[miniCoinIndex].GetHashCode());
        flySequence.Append(miniCoinSprites[miniCoinIndex].transform.DOMoveX(destinationPosition.x, (travelDistance / 12.5f)).SetEase(isFirst ? Ease.InQuad : Ease.InQuart));
        flySequence.Join(miniCoinSprites[miniCoinIndex].transform.DOMoveY(destinationPosition.y, (travelDistance / 12.5f)).SetEase(isFirst ? Ease.InQuart : Ease.InQuad));
        flySequence.OnComplete(() => 
        {
            miniCoinParticles[miniCoinIndex].emit = false;
        });

        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CoinCollect, 1f, 0f, 1f, 0.1f);
    }
    //Hide all minicoins
    //Called internally
	public void CollectMiniCoinsReward(BigInteger currentCoinsAmount, DateTime currencyUpdateDate)
    {
        // Every mini coin, whatever its state, finishes any pending flight without callbacks, is
        // shown, and flies to the coins icon in 0.25 s. Each arrival raises the currency update
        // with the same amount and date, so subscribers are called once per mini coin, and then
        // hides that coin.
        for (int a = 0; a < miniCoinSprites.Length; a++)
        {
            tk2dSprite miniCoinSprite = miniCoinSprites[a];

            DOTween.Complete(miniCoinSprite.GetHashCode(), false);
            miniCoinSprite.gameObject.SetActive(true);
            miniCoinSprite.transform.DOMove(coinsSprite.transform.position, 0.25f).SetEase(Ease.InCubic).OnComplete(
                () =>
                {
                    DispatchOnNeedToUpdateCurrency(Constants.Gameplay.CurrencyTypes.Coins, currentCoinsAmount, currencyUpdateDate);

                    miniCoinSprite.gameObject.SetActive(false);
                }).SetId(miniCoinSprite.GetHashCode());
        }

        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.CoinCollect, 1f, 0f, 1f, 0.1f);
    }

    //Called internally
	public void SetDiamondData(string diamondsString)
	{
		diamondsText.text = diamondsString;
	}
    //Called internally
	public void SetTreasuresData(string treasuresString, bool chestExchangeAlreadyMade, int minTreasuresToExchange)
	{
		// The count gets a color tag. Until an exchange has been made, a "/minimum" suffix with
		// its own color tag follows, so 12 and 50 read 12/50.
		treasuresText.text = "^CF0DB42FF" + treasuresString;
        if (!chestExchangeAlreadyMade)
        {
            treasuresText.text += "^CF0DB4277/" + minTreasuresToExchange;
        }
	}

	public void ShowChapterName(int environmentLevel, string chapterName, bool playFromInYourFaceTween = false)
	{
        // While the dramatic sequence plays, ordinary calls return early so its chapter name stays
        // on screen; only the sequence's own callback passes the flag that gets through.
        if (chapterNameInYourFaceSequence.IsPlaying() && !playFromInYourFaceTween)
        {
            return; // We want stay this name...
        }

        // Rewind(true) returns the sequence to its start, including any delay, and Play runs it
        // from 0. A call in the middle of a showing therefore restarts the full 6 seconds with the
        // new name. An environmentLevel below 1 selects the other scroll background.
        chapterNameHideSequence.Pause();
        chapterScroll.SetChapterBackground(environmentLevel < 1);
        chapterScroll.SetText(chapterName);
        chapterNameHideSequence.Rewind(true);
        chapterNameHideSequence.Play();
	}
    public void ShowChapterNameInYourFace(int environmentLevel, string chapterName, bool playDramaticSound = true)
    {
        // Pauses both sequences, updates the scroll, and stores the level and name so the 1.25 s
        // callback can replay them through ShowChapterName. It then restarts the dramatic sequence
        // from the beginning. The same environmentLevel below 1 check that picks the background
        // also adds the mega boss room sound.
        chapterNameHideSequence.Pause();
        chapterNameInYourFaceSequence.Pause();
        chapterScroll.SetChapterBackground(environmentLevel < 1);
        chapterScroll.SetText(chapterName);
        chapterNameInYourFaceAlmostCompleteEnvironmentLevel = environmentLevel;
        chapterNameInYourFaceAlmostCompleteName = chapterName;
        chapterNameInYourFaceSequence.Rewind(true);
        chapterNameInYourFaceSequence.Play();
        if (playDramaticSound)
        {
            MainManager.Instance.GlobalSound.PlaySoundExclusively(SoundManager.Sounds.NewChapter, 1f);
        }
        if (environmentLevel < 1)
        {
            MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.MegaBossRoomEnter, 1f, 2.75f, 1f, 0.1f);
        }
    }

    //Called internally
    public void SetActivePotionScrollActive(bool active, List<Constants.Gameplay.PotionTypes> activePotionsList, Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsDictionary, bool initialCall = false)
    {
        // Acts only when the state changes, so repeating the current flag does nothing. Every
        // tween and delayed call here shares one id, which is killed first, so a show that
        // interrupts a hide, or the reverse, starts from wherever the container currently is.
        if (active && !activePotionScrollIsActive)
        {
            DOTween.Kill("activepotionscrolltextandsprite", false);

            activePotionScrollIsActive = true;

            activePotionContainer.gameObject.SetActive(true);
            // An animated show drops the container to its resting y with an elastic ease over 1 s
            // and keeps the text and icon hidden until a 1 s delayed call. With initialCall, it is
            // placed at once, fully visible.
            if (!initialCall)
            {
                activePotionText.gameObject.SetActive(false);
                activePotionSprite.gameObject.SetActive(false);
                activePotionContainer.transform.DOMoveY(activePotionScrollNormalY, 1f).SetEase(Ease.OutElastic).SetId("activepotionscrolltextandsprite");
                DOVirtual.DelayedCall(1f, () => 
                    {
                        activePotionText.gameObject.SetActive(true);
                        activePotionSprite.gameObject.SetActive(true);
                    }, false).SetId("activepotionscrolltextandsprite");
            }
            else
            {
                activePotionText.gameObject.SetActive(true);
                activePotionSprite.gameObject.SetActive(true);
                activePotionContainer.transform.position = new Vector3(activePotionContainer.transform.position.x, activePotionScrollNormalY, activePotionContainer.transform.position.z);
            }
        }
        else if (!active && activePotionScrollIsActive)
        {
            DOTween.Kill("activepotionscrolltextandsprite", false);

            activePotionScrollIsActive = false;

            // Hiding raises the container back to the off-screen y above the camera and
            // deactivates it when the tween ends, or immediately when initialCall is set.
            if (!initialCall)
            {
                activePotionContainer.transform.DOMoveY(MainManager.Instance.GlobalCameraRect.yMax + activePotionBgA.GetBounds().extents.y + activePotionScrollAdditionalContainerTranslation, 1f).SetEase(Ease.InElastic).SetId("activepotionscrolltextandsprite").OnComplete(
                    () => 
                    {
                        activePotionContainer.gameObject.SetActive(false);
                    });
            }
            else
            {
                activePotionContainer.transform.position = new Vector3(activePotionContainer.transform.position.x, MainManager.Instance.GlobalCameraRect.yMax + activePotionBgA.GetBounds().extents.y + activePotionScrollAdditionalContainerTranslation, activePotionContainer.transform.position.z);
                activePotionContainer.gameObject.SetActive(false);
            }
        }
    }
    //Called internally
    public void UpdateActivePotionScroll(List<Constants.Gameplay.PotionTypes> activePotionsList, Dictionary<Constants.Gameplay.PotionTypes, int> potionTimeoutsDictionary)
    {
        // Shows the last entry of activePotionsList. The text is the potion's name, a line break,
        // and its remaining timeout in two digits, so 7 becomes 07. " (+2)" is appended when three
        // potions are active.
        if (activePotionsList.Count > 0)
        {
            bool potionWasChangedByTime = false;
            if (activePotionsList[activePotionsList.Count - 1] != activePotionScrollTargetPotionType)
            {
                potionWasChangedByTime = true;
                activePotionScrollTargetPotionType = activePotionsList[activePotionsList.Count - 1];
            }
            activePotionText.text = MainManager.Instance.PotionsDataDictionary[activePotionScrollTargetPotionType].NameData.GetName() + "\n" + potionTimeoutsDictionary[activePotionScrollTargetPotionType].ToString("00");

            if (activePotionsList.Count > 1)
            {
                activePotionText.text += " (+" + (activePotionsList.Count - 1) + ")";
            }

            // Only a change of potion reloads the icon, named potion_ plus the enum value in two
            // digits, such as potion_03. It also moves the icon to the left of the text's
            // estimated bounds with a 0.05 gap.
            if (potionWasChangedByTime)
            {
                activePotionSprite.SetSprite(MainManager.Instance.UIAtlas, "potion_" + ((int)activePotionScrollTargetPotionType).ToString("00"));
                activePotionSprite.transform.localPosition = new Vector3(activePotionText.transform.localPosition.x - activePotionText.GetEstimatedMeshBoundsForString(activePotionText.text).extents.x - activePotionSprite.GetBounds().extents.x - 0.05f, activePotionSprite.transform.localPosition.y, activePotionSprite.transform.localPosition.z);
            }

            // Fits the background to the text. Bounds.Expand widens the bounds by the icon width
            // plus one offset. The first and last pieces go to the left and right ends, and the
            // sliced middle piece gets the full width in dimension units. The collider matches
            // that width and is enabled only for two or more potions.
            Bounds extraTextBounds = activePotionText.GetEstimatedMeshBoundsForString(activePotionText.text);
            extraTextBounds.Expand(activePotionSprite.GetBounds().size.x + Constants.UI.UIScreenOffset);
            activePotionBgA.transform.localPosition = new Vector3(-extraTextBounds.extents.x, activePotionBgA.transform.localPosition.y, activePotionBgA.transform.localPosition.z);
            activePotionBgB.transform.localPosition = new Vector3(-extraTextBounds.extents.x, activePotionBgB.transform.localPosition.y, activePotionBgB.transform.localPosition.z);
            activePotionBgB.dimensions = new Vector2(Mathf.CeilToInt(extraTextBounds.size.x * 100f), activePotionBgB.dimensions.y);
            activePotionBgC.transform.localPosition = new Vector3(extraTextBounds.extents.x, activePotionBgC.transform.localPosition.y, activePotionBgC.transform.localPosition.z);

            activePotionsButtonCollider.enabled = activePotionsList.Count > 1;
            activePotionsButtonCollider.size = new Vector3(extraTextBounds.size.x, activePotionsButtonCollider.size.y, activePotionsButtonCollider.size.z);
        }
        else
        {
            // With no entries, the last shown potion's name stays, with its timer shown as 00.
            activePotionText.text = MainManager.Instance.PotionsDataDictionary[activePotionScrollTargetPotionType].NameData.GetName() + "\n00";
        }
    }
    //Called internally
    public void PreUpdateActivePotionScrollSizeForPotion(Constants.Gameplay.PotionTypes targetPotionType)
    {
        // Sizes the banner for a potion before it is shown, using its name with a 00 timer so the
        // width matches the first real update. It moves the icon but changes neither its image nor
        // activePotionScrollTargetPotionType, and it keeps the collider off.
        string potionScrollString = MainManager.Instance.PotionsDataDictionary[targetPotionType].NameData.GetName() + "\n00";
        activePotionSprite.transform.localPosition = new Vector3(activePotionText.transform.localPosition.x - activePotionText.GetEstimatedMeshBoundsForString(potionScrollString).extents.x - activePotionSprite.GetBounds().extents.x - 0.05f, activePotionSprite.transform.localPosition.y, activePotionSprite.transform.localPosition.z);

        Bounds extraTextBounds = activePotionText.GetEstimatedMeshBoundsForString(potionScrollString);
        extraTextBounds.Expand(activePotionSprite.GetBounds().size.x + Constants.UI.UIScreenOffset);
        activePotionBgA.transform.localPosition = new Vector3(-extraTextBounds.extents.x, activePotionBgA.transform.localPosition.y, activePotionBgA.transform.localPosition.z);
        activePotionBgB.transform.localPosition = new Vector3(-extraTextBounds.extents.x, activePotionBgB.transform.localPosition.y, activePotionBgB.transform.localPosition.z);
        activePotionBgB.dimensions = new Vector2(Mathf.CeilToInt(extraTextBounds.size.x * 100f), activePotionBgB.dimensions.y);
        activePotionBgC.transform.localPosition = new Vector3(extraTextBounds.extents.x, activePotionBgC.transform.localPosition.y, activePotionBgC.transform.localPosition.z);

        activePotionsButtonCollider.enabled = false;
        activePotionsButtonCollider.size = new Vector3(extraTextBounds.size.x, activePotionsButtonCollider.size.y, activePotionsButtonCollider.size.z);
    }

    private void CreateReverseAura(Vector3 position)
    {
        // Takes a pooled sprite and places it one unit lower on z than the given point, starting
        // transparent and large. It fades in to alpha 0.75 over 0.25 s while shrinking to nothing
        // over 0.75 s, and the scale tween's completion returns it to the pool.
        tk2dSprite aura = MainManager.Instance.Pool.GetNextDynamicSprite();
        aura.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
        aura.transform.parent = transform;
        aura.transform.position = position - Vector3.forward;
        aura.transform.localScale = new Vector3(100f, 100f, 1f);
        aura.color = new Color(0f, 0.69f, 1f, 0f);
        aura.scale = new Vector3(4f, 4f, 1f);
        DOTween.ToAlpha(() => { return aura.color; }, (newColor) => { aura.color = newColor; }, 0.75f, 0.25f).SetEase(Ease.OutCubic);
        aura.transform.DOScale(new Vector3(0f, 0f, aura.transform.localScale.z), 0.75f).SetEase(Ease.OutCubic).OnComplete(
            () =>
            {
                MainManager.Instance.Pool.FinishUsingSprite(aura);
            });
    }
    
    //Called internally
    public void SetAchievementsEnabled(bool achievementsEnabled)
    {
        AchievementsButton.gameObject.SetActive(achievementsEnabled);
    }
    public void SetNewAchievementsIcon(Dictionary<Constants.Gameplay.AchievementTypes, DynamicAchievementData> achievementsDictionary, MissionData activeMission)
    {
        // A completed, unclaimed active mission takes priority. Otherwise, the first achievement
        // found with a completed level and an untaken reward shows the icon. The aura and sound
        // play only when the icon goes from hidden to shown, so repeated calls stay quiet. When
        // neither condition holds, the icon is hidden.
        if (activeMission.IsValid() && activeMission.IsCompleted() && !activeMission.RewardTaken)
        {
            if (!newAchievementSprite.gameObject.activeSelf)
            {
                CreateReverseAura(newAchievementSprite.transform.position);
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.New, 1f, 0f, 1f, 0.1f);
                newAchievementSprite.gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (KeyValuePair<Constants.Gameplay.AchievementTypes, DynamicAchievementData> achievement in achievementsDictionary)
            {
                if (achievement.Value.LevelCompleted && !achievement.Value.RewardTaken)
                {
                    if (!newAchievementSprite.gameObject.activeSelf)
                    {
                        CreateReverseAura(newAchievementSprite.transform.position);
                        MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.New, 1f, 0f, 1f, 0.1f);
                        newAchievementSprite.gameObject.SetActive(true);
                    }
                    return;
                } 
            }
            newAchievementSprite.gameObject.SetActive(false);
        }
    }

    //Called internally
    public void SetCooldownsRefillButtonActive(bool active, bool enableOptionalTutorial, bool forceSet = false)
    {
        // forceSet applies the state at once with no tween, even while blocked. It kills any
        // running slide, places the button at its home x or just past the camera's right edge, and
        // shows or hides the tutorial.
        if (forceSet)
        {
            CooldownsRefillButtonIsActive = active;
            CooldownsRefillButtonIsChangingState = false;
            DOTween.Kill(CooldownsRefillButton.transform, false);
            CooldownsRefillButton.enabled = active;
            CooldownsRefillButton.gameObject.SetActive(active);
            CooldownsRefillButton.transform.position = new Vector3(active ? CooldownsRefillButtonPosition.x : MainManager.Instance.GlobalCameraRect.xMax + cooldownsRefillButtonSprite.GetBounds().extents.x, CooldownsRefillButton.transform.position.y, CooldownsRefillButton.transform.position.z);
            cooldownsRefillOptionalTutorialIsActive = active && enableOptionalTutorial;
            if (cooldownsRefillOptionalTutorialIsActive)
            {
                cooldownsRefillOptionalTutorial.Show(Vector3.zero, -45f);
                OnRefillCooldownsOptionalTutorialBecameActive();
            }
            else
            {
                cooldownsRefillOptionalTutorial.Hide();
            }
        }
        else if (CooldownsRefillButtonIsActive != active)
        {
            CooldownsRefillButtonIsActive = active;
            cooldownsRefillOptionalTutorialIsActive = active && enableOptionalTutorial;
            if (!cooldownsRefillButtonIsBlocked)
            {
                CooldownsRefillButtonIsChangingState = true;
                DOTween.Kill(CooldownsRefillButton.transform, false);
                if (active)
                {
                    CooldownsRefillButton.gameObject.SetActive(true);
                    CooldownsRefillButton.enabled = true;
                    // Slides take 0.25 s and run independently of the time scale (SetUpdate with
                    // true), so they still move when the game's time scale changes. The hide slide
                    // deactivates the button when it ends.
                    CooldownsRefillButton.transform.DOMoveX(CooldownsRefillButtonPosition.x, 0.25f).SetEase(Ease.InOutQuad).OnComplete(() =>
                    {
                        CooldownsRefillButtonIsChangingState = false;
                    }).SetUpdate(UpdateType.Normal, true);
                }
                else
                {
                    CooldownsRefillButton.enabled = false;
                    CooldownsRefillButton.transform.DOMoveX(MainManager.Instance.GlobalCameraRect.xMax + cooldownsRefillButtonSprite.GetBounds().extents.x, 0.25f).SetEase(Ease.InOutQuad).OnComplete(() =>
                    {
                        CooldownsRefillButtonIsChangingState = false;
                        CooldownsRefillButton.gameObject.SetActive(false);
                    }).SetUpdate(UpdateType.Normal, true);
                }
                if (cooldownsRefillOptionalTutorialIsActive)
                {
                    cooldownsRefillOptionalTutorial.Show(Vector3.zero, -45f);
                    OnRefillCooldownsOptionalTutorialBecameActive();
                }
                else
                {
                    cooldownsRefillOptionalTutorial.Hide();
                }
            }
            
            // The became-active event fires on every change to active, whether or not the button
            // is blocked.
            if (active)
            {
                OnRefillCooldownsButtonBecameActive();
            }
        }
    }
    //Called internally
    public void SetCooldownsRefillCost(BigInteger cooldownsRefillCost)
    {
        cooldownsRefillCostScroll.SetText(MainManager.Instance.WrapBigInteger(cooldownsRefillCost));
    }
    //Called internally
    public void BlockCooldownsRefillButtonDuringReload()
    {
        // The hide call comes before the flag is raised, so the button still slides out; while
        // blocked, later requests are only recorded.
        SetCooldownsRefillButtonActive(false, false);
        cooldownsRefillButtonIsBlocked = true;
    }
    //Called internally
    public void UnblockCooldownsRefillButtonAfterReload()
    {
        // Clears the flag and force-applies the last recorded state. For example, a request to
        // show made during the reload puts the button straight back at its home x, without a
        // slide.
        cooldownsRefillButtonIsBlocked = false;
        SetCooldownsRefillButtonActive(CooldownsRefillButtonIsActive, cooldownsRefillOptionalTutorialIsActive, true);
    }


    public void SetTreasuresMode(bool horseUnlocked, bool maxTreasures, bool enoughTreasuresToExchange)
    {
        // Objects are toggled only when their state differs, which limits the New sound to the
        // moment the exchange sparks turn on. Pulsing follows maxTreasures, and turning it off
        // resets the icon scale so Update doesn't leave it partly shrunk.
        showTreasures = horseUnlocked;

        chestButton.enabled = showTreasures;
        if (treasuresSprite.gameObject.activeSelf != horseUnlocked)
        {
            treasuresSprite.gameObject.SetActive(horseUnlocked);
        }
        if (showTreasures)
        {
            pulsateTreasures = maxTreasures;

            if (!pulsateTreasures)
            {
                TreasuresSprite.scale = new Vector3(1f, 1f, TreasuresSprite.transform.localScale.z);
            }
            if (treasuresFlare.gameObject.activeSelf != pulsateTreasures)
            {
                treasuresFlare.gameObject.SetActive(pulsateTreasures);
            }

            if (enoughTreasuresToExchange && treasuresSparks.gameObject.activeSelf != enoughTreasuresToExchange)
            {
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.New, 1f, 0f, 1f, 0.1f);
            }
            if (treasuresSparks.gameObject.activeSelf != enoughTreasuresToExchange)
            {
                treasuresSparks.gameObject.SetActive(enoughTreasuresToExchange);
            }
        }
        else
        {
            pulsateTreasures = false;
        }
    }

    public void SetStatsStarAvailable(bool available)
    {
        statStarSprite.gameObject.SetActive(available);
    }
    public void SetMapExclamation(int megabossLevel, int megabossLives, int armorIndexToUnlock)
    {
        // Shows when megabossLevel is past ResetAvailableAfterMegabosses, or equal to it with no
        // lives left, and there is an armor to unlock. With a threshold of 3, level 4 shows, level
        // 3 with 0 lives shows, and level 3 with 1 life doesn't. An index of −1 always hides it.
        mapExclamation.gameObject.SetActive(((megabossLevel > MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses) || ((megabossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses) && (megabossLives <= 0))) && armorIndexToUnlock != -1);
    }
    public void SetInAppsButtonTutorialMode(bool tutorialMode, Transform overrideParent = null)
    {
        // In tutorial mode the collider is off, and the button, carrying the reparented coin and
        // diamond icons, moves to 2 units lower z than overrideParent, which must then be given.
        // Leaving tutorial mode resets its local z to −2.
        inAppsButtonCollider.enabled = !tutorialMode;
        if (tutorialMode)
        {
            inAppsButton.transform.position = new Vector3(inAppsButton.transform.position.x, inAppsButton.transform.position.y, overrideParent.transform.position.z - 2f);
        }
        else
        {
            inAppsButton.transform.localPosition = new Vector3(inAppsButton.transform.localPosition.x, inAppsButton.transform.localPosition.y, -2f);
        }
    }
    public void SetAchievementsButtonTutorialMode(bool tutorialMode, Transform overrideParent = null)
    {
        // Same pattern for the achievements button, except that the tk2dUIItem itself is disabled
        // rather than a collider.
        achievementsButton.enabled = !tutorialMode;
        if (tutorialMode)
        {
            achievementsButton.transform.position = new Vector3(achievementsButton.transform.position.x, achievementsButton.transform.position.y, overrideParent.transform.position.z - 2f);
        }
        else
        {
            achievementsButton.transform.localPosition = new Vector3(achievementsButton.transform.localPosition.x, achievementsButton.transform.localPosition.y, -2f);
        }
    }

    public void SetTapsPerSecond(int tapsPerSecond, int multiplier)
    {
        // Only multipliers 1, 2 and 3 update the text, each passing its own color tag for the
        // multiplier to the localized template; any other value leaves the previous text.
        switch (multiplier)
        {
            case 1:
                tapsPerSecondText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TapsPerSecond, new string[] { "^CFFFFFFFF", tapsPerSecond.ToString(), "^C00FE00FF", multiplier.ToString() });
                break;
            case 2:
                tapsPerSecondText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TapsPerSecond, new string[] { "^CFFFFFFFF", tapsPerSecond.ToString(), "^CFCE754FF", multiplier.ToString() });
                break;
            case 3:
                tapsPerSecondText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.TapsPerSecond, new string[] { "^CFFFFFFFF", tapsPerSecond.ToString(), "^CFE0000FF", multiplier.ToString() });
                break;
        }
    }

    public void HideBoostersContainer()
    {
        // Starts a 7 s linear slide of the boosters container toward the left edge, ending half
        // the multiplier scroll's width past it. The flag blocks a second start and is cleared
        // when the slide ends.
        if (!hidingBoostersContainer)
        {
            hidingBoostersContainer = true;
            boostersContainer.transform.DOLocalMoveX(MainManager.Instance.GlobalCameraRect.xMin - shortMegaRewardBoostButtonMultiplierScroll.GetTotalWidth() * 0.5f, 7f).SetId("shortmegarewardhide").SetEase(Ease.Linear).OnComplete(
                () => 
                {
                    hidingBoostersContainer = false;
                });
        }
    }
    public void UnhideBoostersContainer()
    {
        // Kills the slide by its id and snaps the container back to its laid-out x. The flag is
        // cleared here because killing the tween skips its completion callback.
        DOTween.Kill("shortmegarewardhide");
        hidingBoostersContainer = false;
        boostersContainer.transform.localPosition = new Vector3(
            MainManager.Instance.GlobalCameraRect.xMin + dailyMissionButtonSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset, 
            boostersContainer.transform.localPosition.y, 
            boostersContainer.transform.localPosition.z);
    }
    public void SetShortMegaRewardBoostMode(bool readyToShowButton, bool videoAdsAvailable, int multiplier, DateTime expireDate)
    {
        // The button shows when it is ready and video ads are available, cancelling any running
        // hide first.
        if (readyToShowButton && videoAdsAvailable)
        {
            if (hidingBoostersContainer)
            {
                UnhideBoostersContainer();
            }
            if (!shortMegaRewardBoostButton.isActiveAndEnabled)
            {
                shortMegaRewardBoostButton.gameObject.SetActive(true);
            }
        }
        else
        {
            ///Preventing placing re-enabling shortMegaRewardBoostButton on top of hiding boostersContainer
            if (!hidingBoostersContainer)
            {
                if (shortMegaRewardBoostButton.isActiveAndEnabled)
                {
                    shortMegaRewardBoostButton.gameObject.SetActive(false);
                }
            }
        }
        
        // The timer shows for a multiplier above 1, reading the whole seconds left until
        // expireDate, so 42.6 s left shows 43. After new text is set, the timer is re-anchored so
        // its left edge stays on the screen edge.
        if (multiplier > 1)
        {
            if (!shortMegaRewardBoostTimerScroll.isActiveAndEnabled)
            {
                shortMegaRewardBoostTimerScroll.gameObject.SetActive(true);
            }
            shortMegaRewardBoostTimerScroll.SetText((expireDate - DateTime.UtcNow).TotalSeconds.ToString("0"));
            shortMegaRewardBoostTimerScroll.transform.position = new Vector3(
                MainManager.Instance.GlobalCameraRect.xMin + shortMegaRewardBoostTimerScroll.GetTotalWidth() * 0.5f,
                shortMegaRewardBoostTimerScroll.transform.position.y,
                shortMegaRewardBoostTimerScroll.transform.position.z);
        }
        else
        {
            if (shortMegaRewardBoostTimerScroll.isActiveAndEnabled)
            {
                shortMegaRewardBoostTimerScroll.gameObject.SetActive(false);
            }
        }
    }
    public void SetRageMode(bool readyToShowButton, bool videoAdsAvailable, bool isActive, int rageModeTimeLeft)
    {
        if (readyToShowButton && videoAdsAvailable)
        {
            if (hidingBoostersContainer)
            {
                UnhideBoostersContainer();
            }
            if (!rageModeButton.isActiveAndEnabled)
            {
                rageModeButton.gameObject.SetActive(true);
            }
        }
        else
        {
            ///Preventing placing re-enabling rageModeButton on top of hiding boostersContainer
            if (!hidingBoostersContainer)
            {
                if (rageModeButton.isActiveAndEnabled)
                {
                    rageModeButton.gameObject.SetActive(false);
                }
            }
        }

        // While rage mode is active, the timer shows the seconds left and is re-anchored to the
        // left edge after each text change, like the boost timer.
        if (isActive)
        {
            if (!rageModeTimerScroll.isActiveAndEnabled)
            {
                rageModeTimerScroll.gameObject.SetActive(true);
            }
            rageModeTimerScroll.SetText(rageModeTimeLeft.ToString());
            rageModeTimerScroll.transform.position = new Vector3(
                MainManager.Instance.GlobalCameraRect.xMin + rageModeTimerScroll.GetTotalWidth() * 0.5f, 
                rageModeTimerScroll.transform.position.y, 
                rageModeTimerScroll.transform.position.z);
        }
        else
        {
            if (rageModeTimerScroll.isActiveAndEnabled)
            {
                rageModeTimerScroll.gameObject.SetActive(false);
            }
        }
    }

    void PrepareForEnabling()
    {

    }
    void PrepareForDisabling()
    {

    }
}
