/*
 * Lays out the in-app purchase screen against the camera rectangle and fills its items with data.
 * Init must run first: it builds the diamond-item dictionary, stretches the tap blocker and
 * background to the camera, and pins the close button and currency pads to the top edge. It then
 * stacks the best-items block, the diamond row and the not-so-best block downward from the lowest
 * edge of that top strip, and sizes the scroll area and its top mask to match. SetInAppsData fills
 * each item afterwards, and a size change in the best-items block re-stacks the two blocks below
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIInAppPurchasesSection : MonoBehaviour
{
    [SerializeField] private tk2dUIItem closeButton;
    [SerializeField] private InAppPurchaseBestItems inAppPurchaseBestItemsContainer;
    [SerializeField] private InAppPurchaseNotSoBestItems inAppPurchaseNotSoBestItemsContainer;
    [SerializeField] private Transform inAppPurchaseDiamondItemsContainer;
    [SerializeField] private tk2dSlicedSprite diamondsBackground;
    [SerializeField] private List<InAppPurchaseItemDiamonds> inAppPurchaseDiamondItemsList;
    [SerializeField] private ScrollWithText inAppDiamondItemsScroll;
    [SerializeField] private Transform diamondsLowerPoint;
    [SerializeField] private BoxCollider tapBlocker;
    [SerializeField] private UICurrencyPad coinsPad;
    [SerializeField] private UICurrencyPad diamondsPad;
    [SerializeField] private tk2dTiledSprite background;
    [SerializeField] private tk2dUIScrollableArea inAppsScrollBar;
    [SerializeField] private Transform inAppsScrollBarContentContainer;
    [SerializeField] private tk2dUIItem restorePurchasesButton;
    [SerializeField] private tk2dSprite restorePurchasesButtonSprite;
    [SerializeField] private tk2dTextMesh popularScroll;
    [SerializeField] private tk2dTextMesh bestValueScroll;
    [SerializeField] private tk2dSprite topButtonsUnderlaySprite;

    public tk2dUIItem CloseButton { get { return this.closeButton; } }
    public InAppPurchaseBestItems InAppPurchaseBestItemsContainer { get { return this.inAppPurchaseBestItemsContainer; } }
    public InAppPurchaseNotSoBestItems InAppPurchaseNotSoBestItemsContainer { get { return this.inAppPurchaseNotSoBestItemsContainer; } }
    /// <summary>
    /// Keyed by each list item's AssociatedType; it stays null until Init runs, so SetInAppsData
    /// must come after Init.
    /// </summary>
    public Dictionary<string, InAppPurchaseItemDiamonds> InAppPurchaseDiamondItemsDictionary { get; private set; }
    public UICurrencyPad DiamondsPad { get { return this.diamondsPad; } }
    public tk2dUIItem RestorePurchasesButton { get { return this.restorePurchasesButton; } }

    public void Init()
    {
        this.InAppPurchaseDiamondItemsDictionary = new Dictionary<string, InAppPurchaseItemDiamonds>();
        foreach (InAppPurchaseItemDiamonds iapItem in this.inAppPurchaseDiamondItemsList)
        {
            // Dictionary.Add throws on a duplicate key, so two list entries sharing an
            // AssociatedType stop Init here.
            this.InAppPurchaseDiamondItemsDictionary.Add(iapItem.AssociatedType, iapItem);
        }

        this.transform.position = new Vector3(0, 0, this.transform.position.z);
        this.tapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, MainManager.Instance.GlobalCameraRect.size.y, this.tapBlocker.size.z);
        // Camera size is in world units and the background is in pixels at 100 per unit, so a
        // 11.25-wide camera gives 1125; CeilToInt rounds up so no strip is left uncovered.
        this.background.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100.0f), Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.y * 100.0f));

        // Puts the collider's right and top edges UIScreenOffset inside the camera's top-right
        // corner.
        this.CloseButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - this.CloseButton.GetComponent<Collider>().bounds.extents.x - Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - this.CloseButton.GetComponent<Collider>().bounds.extents.y - Constants.UI.UIScreenOffset, this.CloseButton.transform.position.z);

        // On iPhone X the coins pad drops by IPhoneXVerticalOffset below the top, centred by the
        // diamonds pad's half-height; otherwise it shares the close button's row.
        if (MainManager.Instance.isIPhoneX)
        {
            this.coinsPad.transform.position = new Vector3(-MainManager.Instance.GlobalCameraRect.width * 0.2f, MainManager.Instance.GlobalCameraRect.yMax - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset - this.diamondsPad.GetBounds().extents.y, this.coinsPad.transform.position.z);
        }
        else
        {
            this.coinsPad.transform.position = new Vector3(-MainManager.Instance.GlobalCameraRect.width * 0.2f, this.CloseButton.transform.position.y, this.coinsPad.transform.position.z);
        }
        // Coins sit 20% of the width left of centre and diamonds 15% right, on the same row.
        this.diamondsPad.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.width * 0.15f, this.coinsPad.transform.position.y, this.diamondsPad.transform.position.z);

        // Takes the lower of the two bottom edges (close button, diamonds pad), less one more
        // offset; scrolling content starts here and the top mask covers everything above it.
        float highestElement = Mathf.Min(this.CloseButton.transform.localPosition.y - this.CloseButton.GetComponent<BoxCollider>().bounds.extents.y - Constants.UI.UIScreenOffset, this.diamondsPad.transform.localPosition.y - this.diamondsPad.GetBounds().extents.y - Constants.UI.UIScreenOffset);

        // Init runs before GetLowerPoint is read on the next lines, so the block's size is known
        // when the rows below are placed.
        this.inAppPurchaseBestItemsContainer.Init();
        this.inAppPurchaseBestItemsContainer.transform.localPosition = new Vector3(0, highestElement, this.inAppPurchaseBestItemsContainer.transform.localPosition.z);

        // Places the diamond row 0.75 below the best block's lower point: best block at y 3 with
        // lower point -4 puts the row at -1.75.
        this.inAppPurchaseDiamondItemsContainer.transform.localPosition = new Vector3(0, this.inAppPurchaseBestItemsContainer.transform.localPosition.y + this.inAppPurchaseBestItemsContainer.GetLowerPoint() - 0.75f, this.inAppPurchaseDiamondItemsContainer.transform.localPosition.z);
        this.inAppDiamondItemsScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BuyDiamonds));
        // Width is at least 1000 pixels, otherwise two thirds of the camera width in pixels: an
        // 18-wide camera gives 1200.
        this.diamondsBackground.dimensions = new Vector2(Mathf.Max(1000.0f, MainManager.Instance.GlobalCameraRect.size.x * 100.0f / 1.5f), this.diamondsBackground.dimensions.y);

        foreach (KeyValuePair<string, InAppPurchaseItemDiamonds> keyValue in this.InAppPurchaseDiamondItemsDictionary)
        {
            keyValue.Value.Init();
        }

        this.inAppPurchaseNotSoBestItemsContainer.Init();
        // The local y of diamondsLowerPoint serves as the diamond row's extent, so the not-so-best
        // block starts 0.75 below it.
        this.inAppPurchaseNotSoBestItemsContainer.transform.localPosition = new Vector3(0, this.inAppPurchaseDiamondItemsContainer.transform.localPosition.y + this.diamondsLowerPoint.transform.localPosition.y - 0.75f, this.inAppPurchaseNotSoBestItemsContainer.transform.localPosition.z);

        // Found by child path, so renaming Masks or TopMask makes Find return null and this line
        // throw.
        tk2dUIMask topMask = this.inAppsScrollBar.transform.Find("Masks/TopMask").GetComponent<tk2dUIMask>();
        topMask.transform.localPosition = new Vector3(topMask.transform.localPosition.x, MainManager.Instance.GlobalCameraRect.yMax, topMask.transform.localPosition.z);
        // The mask spans from the camera top down to highestElement: yMax 5 and highestElement 3.8
        // give a height of 1.2.
        topMask.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Abs(topMask.transform.localPosition.y - highestElement));
        topMask.Build();
        // Visible length runs from highestElement down to the camera bottom.
        this.inAppsScrollBar.VisibleAreaLength = Mathf.Abs(highestElement - MainManager.Instance.GlobalCameraRect.yMin);
        // Content runs from the best block's position to the not-so-best block's bottom, plus
        // UIScreenOffset of margin.
        this.inAppsScrollBar.ContentLength = Mathf.Abs(this.inAppPurchaseBestItemsContainer.transform.position.y - (this.inAppPurchaseNotSoBestItemsContainer.transform.position.y + this.inAppPurchaseNotSoBestItemsContainer.GetLowerPoint() - Constants.UI.UIScreenOffset));

        BoxCollider barCollider = this.inAppsScrollBar.GetComponent<Collider>() as BoxCollider;
        barCollider.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, this.inAppsScrollBar.VisibleAreaLength);
        // Centring at yMin plus half the height makes the collider's bottom sit on the camera
        // bottom and cover exactly the visible area.
        barCollider.center = new Vector3(0.0f, MainManager.Instance.GlobalCameraRect.yMin + barCollider.size.y / 2.0f, 0.0f);

        this.popularScroll.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Popular);
        this.bestValueScroll.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BestValue);

        // Subscribed only after the first layout, so later size changes re-stack with the formulas
        // in HandleBestItemsOnSizeChanged.
        this.inAppPurchaseBestItemsContainer.OnSizeChanged += this.HandleBestItemsOnSizeChanged;

        // Each factor is the scale needed to span the camera width or to reach from the top down
        // past the mask bottom plus 0.3, clamped to 1–3; a 12-wide camera over a 6-wide sprite
        // gives 2, and the larger factor wins.
        float headerScaleWidth = Mathf.Clamp(MainManager.Instance.GlobalCameraRect.size.x / this.topButtonsUnderlaySprite.GetBounds().size.x, 1.0f, 3.0f);
        float headerScaleHeight = Mathf.Clamp((Mathf.Abs(MainManager.Instance.GlobalCameraRect.yMax - (topMask.transform.localPosition.y - topMask.size.y)) + 0.3f) / this.topButtonsUnderlaySprite.GetBounds().size.y, 1.0f, 3.0f);
        float headerScale = Mathf.Max(headerScaleWidth, headerScaleHeight);

        // The negative y scale flips the underlay vertically.
        this.topButtonsUnderlaySprite.scale = new Vector3(headerScale, -headerScale, 1.0f);
        // Centres the flipped sprite half its height above the mask's bottom edge, then lowers it
        // by 0.15.
        this.topButtonsUnderlaySprite.transform.localPosition = new Vector3(0.0f, topMask.transform.localPosition.y - topMask.size.y + this.topButtonsUnderlaySprite.GetBounds().extents.y - 0.15f, this.topButtonsUnderlaySprite.transform.localPosition.z);
    }

    public void SetCoinsData(string coinsString)
    {
        this.coinsPad.SetText(coinsString);
    }

    public void SetDiamondData(string diamondsString)
    {
        this.diamondsPad.SetText(diamondsString);
    }

    /// <summary>
    /// Walks the dictionary built in Init, so this requires Init to have run.
    /// </summary>
    public void SetInAppsData()
    {
        foreach (KeyValuePair<string, InAppPurchaseItemDiamonds> keyValue in this.InAppPurchaseDiamondItemsDictionary)
        {
            keyValue.Value.SetData();
        }

        this.inAppPurchaseBestItemsContainer.SetPermanent3xData();
        this.inAppPurchaseBestItemsContainer.SetStarterPackData();
        this.inAppPurchaseBestItemsContainer.SetMegaPackData();
        this.inAppPurchaseBestItemsContainer.SetDamageMultiplierSmallData();
        this.inAppPurchaseBestItemsContainer.SetDamageMultiplierLargeData();
        this.InAppPurchaseNotSoBestItemsContainer.SetRemoveAdsData();
    }

    public void PrepareToHighlightGoldenRain()
    {
        // A Value of 0 scrolls the area to the start of its content.
        this.inAppsScrollBar.Value = 0.0f;
    }

    public void PrepareToHighlightMegaPack()
    {
        // Before the starter pack is bought, the scroll moves further down (0.4) than after (0.1).
        if (!MainManager.Instance.StarterInAppPurchased)
        {
            this.inAppsScrollBar.Value = 0.4f;
        }
        else
        {
            this.inAppsScrollBar.Value = 0.1f;
        }
    }

    public void SetDiamondsTutorialMode(bool tutorialMode, Transform overrideParent = null)
    {
        if (tutorialMode)
        {
            // In tutorial mode the pad is moved 2 units below overrideParent's z, so
            // overrideParent must be non-null when tutorialMode is true.
            this.diamondsPad.transform.position = new Vector3(this.diamondsPad.transform.position.x, this.diamondsPad.transform.position.y, overrideParent.transform.position.z - 2);
        }
        else
        {
            // Leaving tutorial mode puts the pad back at local z -15.
            this.diamondsPad.transform.localPosition = new Vector3(this.diamondsPad.transform.localPosition.x, this.diamondsPad.transform.localPosition.y, -15);
        }
    }
    /// <summary>
    /// Repeats the formulas of Init for the diamond row, the not-so-best block and the content
    /// length, so the two must stay in step; the visible length and top mask are left as they were.
    /// </summary>
    private void HandleBestItemsOnSizeChanged()
    {
        this.inAppPurchaseDiamondItemsContainer.transform.localPosition = new Vector3(0, this.inAppPurchaseBestItemsContainer.transform.localPosition.y + this.inAppPurchaseBestItemsContainer.GetLowerPoint() - 0.75f, this.inAppPurchaseDiamondItemsContainer.transform.localPosition.z);
        this.inAppPurchaseNotSoBestItemsContainer.transform.localPosition = new Vector3(0, this.inAppPurchaseDiamondItemsContainer.transform.localPosition.y + this.diamondsLowerPoint.transform.localPosition.y - 0.75f, this.inAppPurchaseNotSoBestItemsContainer.transform.localPosition.z);
        this.inAppsScrollBar.ContentLength = Mathf.Abs(this.inAppPurchaseBestItemsContainer.transform.position.y - (this.inAppPurchaseNotSoBestItemsContainer.transform.position.y + this.inAppPurchaseNotSoBestItemsContainer.GetLowerPoint() - Constants.UI.UIScreenOffset));
    }
}
