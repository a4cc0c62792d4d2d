/*
 * Builds and lays out a bottom panel of dragon upgrade items below the gameplay area, with a tab
 * border, a close button and a mana display sitting on top of it. Init must run first: it builds
 * the lookup from upgrade type to item, records the panel's top edge from the cave sprite, and
 * sizes the mask and the mana refresh labels. SetUpgradeItemsEnabledAndReposition then shows or
 * hides items by the unlock list and stacks them downward from that edge. It also resizes the
 * scroll area and colliders and moves the border, close button and mana container onto the first
 * item. SetMana and SetManaRestoring refresh the mana text, the refresh button state and the
 * cooldown fill.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using static Constants.Gameplay;

public class UIDragonsBar : MonoBehaviour
{
    [SerializeField]
    private tk2dUIScrollableArea scrollBar = null;

    [SerializeField]
    private BoxCollider scrollBarBoxCollider = null;

    [SerializeField]
    private List<UpgradeDragonItem> dragonItemsList = null;
    /// <summary>
    /// Null until Init fills it, keyed by each item's AssociatedType; Dictionary.Add throws on a
    /// repeated key, so every serialized item needs a distinct type.
    /// </summary>
    private Dictionary<UpgradeTypes, UpgradeDragonItem> dragonItemsDictionary;

    public Dictionary<UpgradeTypes, UpgradeDragonItem> DragonItemsDictionary
    {
        get
        {
            return dragonItemsDictionary;
        }
    }

    [SerializeField]
    private tk2dUIItem closeButton = null;

    public tk2dUIItem CloseButton
    {
        get
        {
            return closeButton;
        }
    }

    [SerializeField]
    private tk2dSprite tabButtonSprite = null;

    [SerializeField]
    private BoxCollider upgradesBarTapBlocker = null;

    [SerializeField]
    private tk2dTiledSprite tabsBorderSprite = null;

    [SerializeField]
    private Transform manaContainer = null;

    public Transform ManaContainer
    {
        get
        {
            return manaContainer;
        }
    }

    [SerializeField]
    private tk2dSlicedSprite manaContainerBackgroundSprite = null;

    [SerializeField]
    private tk2dSprite manaIcon = null;

    public tk2dSprite ManaIcon
    {
        get
        {
            return manaIcon;
        }
    }

    [SerializeField]
    private CooldownBar manaCooldownBar = null;

    [SerializeField]
    private ScrollWithText manaAmountScroll = null;

    [SerializeField]
    private tk2dUIItem refreshManaButton = null;

    public tk2dUIItem RefreshManaButton
    {
        get
        {
            return refreshManaButton;
        }
    }

    [SerializeField]
    private tk2dSprite refreshManaButtonSprite = null;

    [SerializeField]
    private tk2dSprite refreshManaCostSprite = null;

    [SerializeField]
    private tk2dTextMesh refreshManaCostText = null;

    [SerializeField]
    private tk2dSprite refreshManaProfitSprite = null;

    [SerializeField]
    private tk2dTextMesh refreshManaProfitText = null;

    [SerializeField]
    private tk2dUIItem maskButton = null;

    public tk2dUIItem MaskButton
    {
        get
        {
            return maskButton;
        }
    }

    private float elementInterval;
    /// <summary>
    /// World Y of the cave sprite's lower edge; the item stack grows downward from here, and
    /// everything below it down to the camera bottom is the panel's area.
    /// </summary>
    private float gameplayBottomBorderY;

    private bool enable10Multiplier;

    public void Init(tk2dTiledSprite horseCaveSprite)
    {
        dragonItemsDictionary = new Dictionary<UpgradeTypes, UpgradeDragonItem>();
        foreach (UpgradeDragonItem upgradeDragonItem in dragonItemsList)
        {
            upgradeDragonItem.Init();
            dragonItemsDictionary.Add(upgradeDragonItem.AssociatedType, upgradeDragonItem);
        }

        // Indexing element 0 means Init throws if the serialized item list is empty.
        elementInterval = dragonItemsList[0].GetHeight();

        // Sprite dimensions are in pixels and are divided by 100 to get world units. For example,
        // a position y of 1.0 with dimensions.y of 300 puts the border at -2.0.
        gameplayBottomBorderY = horseCaveSprite.transform.position.y - horseCaveSprite.dimensions.y / 100.0f;
        // The camera width is turned into pixels and rounded up, so a 10.8-unit camera gives a
        // 1080-pixel-wide border.
        tabsBorderSprite.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100.0f), tabsBorderSprite.dimensions.y);
        tabsBorderSprite.transform.localPosition = new Vector3(0.0f, gameplayBottomBorderY, tabsBorderSprite.transform.localPosition.z);

        // The close button sits flush against the right camera edge and rests on the border,
        // raised by half the tab sprite's height.
        CloseButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - tabButtonSprite.GetBounds().extents.x, tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y, CloseButton.transform.localPosition.z);
        // The mana container goes left of the close button: half the tab width and half the
        // background width in world units are subtracted, and a fixed 0.7 is added back.
        manaContainer.transform.localPosition = new Vector3(CloseButton.transform.localPosition.x - tabButtonSprite.GetBounds().extents.x - manaContainerBackgroundSprite.dimensions.x * 0.5f / 100.0f + 0.7f, tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y, manaContainer.transform.localPosition.z);

        tk2dUIMask maskUIElement = maskButton.GetComponent<tk2dUIMask>();
        maskUIElement.transform.localPosition = new Vector3(maskUIElement.transform.localPosition.x, gameplayBottomBorderY, maskUIElement.transform.localPosition.z);
        // The height is the camera height minus the panel height. With yMin -5, a height of 10 and
        // the border at -2, that is 10 - 3 = 7, so the mask covers from the border to the camera
        // top.
        maskUIElement.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Abs(MainManager.Instance.GlobalCameraRect.size.y - (gameplayBottomBorderY - MainManager.Instance.GlobalCameraRect.yMin)));
        // Build is called after the size change so the mask takes the new size.
        maskUIElement.Build();
        BoxCollider maskCollider = maskButton.GetComponent<BoxCollider>();
        maskCollider.size = new Vector3(maskUIElement.size.x, maskUIElement.size.y, maskCollider.size.z);
        // The collider is centered half its height above the mask origin, so it spans upward from
        // the border like the mask.
        maskCollider.center = new Vector3(0.0f, maskUIElement.size.y * 0.5f, maskCollider.center.z);

        refreshManaCostText.text = MainManager.Instance.WrapBigInteger(MainManager.Instance.DynamicBalanceData.ManaRefreshCost);
        refreshManaCostText.transform.localPosition = new Vector3(refreshManaCostSprite.GetBounds().extents.x, refreshManaCostText.transform.localPosition.y, refreshManaCostText.transform.localPosition.z);
        // The cost text is first pushed right by the coin sprite's half width, then the sprite is
        // set just left of the text's estimated half width, keeping the pair together whatever the
        // text length.
        refreshManaCostSprite.transform.localPosition = new Vector3(refreshManaCostText.transform.localPosition.x - refreshManaCostText.GetEstimatedMeshBoundsForString(refreshManaCostText.text).extents.x - refreshManaCostSprite.GetBounds().extents.x, refreshManaCostSprite.transform.localPosition.y, refreshManaCostSprite.transform.localPosition.z);

        refreshManaProfitText.text = "+" + MainManager.Instance.WrapBigInteger(MainManager.Instance.DynamicBalanceData.ManaRefreshAmount);
        refreshManaProfitText.transform.localPosition = new Vector3(-refreshManaProfitSprite.GetBounds().extents.x - 0.05f, refreshManaProfitText.transform.localPosition.y, refreshManaProfitText.transform.localPosition.z);
        // This mirrors the cost pair: the profit text is offset left, and its sprite sits right of
        // the text's estimated extent with a small 0.1 gap.
        refreshManaProfitSprite.transform.localPosition = new Vector3(refreshManaProfitText.transform.localPosition.x + refreshManaProfitText.GetEstimatedMeshBoundsForString(refreshManaProfitText.text).extents.x + refreshManaProfitSprite.GetBounds().extents.x + 0.1f, refreshManaProfitSprite.transform.localPosition.y, refreshManaProfitSprite.transform.localPosition.z);
    }

    void OnDisable()
    {
        if (MainManager.Instance != null)
        {
            // The hash code makes the delayed-call key unique per instance. Completing the
            // "getmanareward" tweens one frame later finishes any reward animation rather than
            // leaving it halfway.
            MainManager.Instance.FrameDelayedCall("dragons" + GetHashCode().ToString(), () =>
            {
                DOTween.Complete("getmanareward", true);
            }, MainManager.DelayedCallStopMode.Kill);
        }
    }

    public void SetUpgradeItemsEnabledAndReposition(Dictionary<UpgradeTypes, int> upgradesDictionary)
    {
        float scrollValue = scrollBar.Value;
        // The scroll value is zeroed so positions are computed in the unscrolled layout. It is
        // restored only after the new content and visible lengths are set.
        scrollBar.Value = 0.0f;

        List<UpgradeTypes> activeUpgradeTypesList = new List<UpgradeTypes>();
        List<DragonHelperTypes> availableHelpersList = MainManager.Instance.DynamicBalanceData.DragonHelpersUnlockList;
        foreach (DragonHelperTypes helperType in availableHelpersList)
        {
            UpgradeTypes upgradeType = GetUpgradeTypeForHelper(helperType);
            // The indexer throws if an unlocked helper maps to an upgrade type with no item.
            UpgradeDragonItem upgradeItem = DragonItemsDictionary[upgradeType];

            if (upgradesDictionary.ContainsKey(upgradeType))
            {
                bool initialActiveValue = upgradeItem.gameObject.activeSelf;
                upgradeItem.gameObject.SetActive(true);
                // Only an item that was hidden before this call slides in, from one camera width
                // to the right to x 0 over 0.2 s. The true argument makes the tween ignore
                // timescale.
                if (!initialActiveValue && upgradeItem.gameObject.activeSelf)
                {
                    upgradeItem.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, upgradeItem.transform.localPosition.y, upgradeItem.transform.localPosition.z);
                    upgradeItem.transform.DOLocalMoveX(0.0f, 0.2f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);
                }
                else
                {
                    upgradeItem.transform.localPosition = new Vector3(0.0f, upgradeItem.transform.localPosition.y, upgradeItem.transform.localPosition.z);
                }

                // Items are stacked in unlock-list order, not in the order of upgradesDictionary.
                activeUpgradeTypesList.Add(upgradeType);
            }
            else
            {
                upgradeItem.gameObject.SetActive(false);
            }
        }

        float currentItemWorldY = gameplayBottomBorderY;
        float totalContentHeight = 0.0f;
        float absHeightAvailable = Mathf.Abs(gameplayBottomBorderY - MainManager.Instance.GlobalCameraRect.min.y);
        for (int i=0;i<activeUpgradeTypesList.Count;i++)
        {
            // Each item's center goes half its height below the running Y. With the border at -2
            // and heights 1 and 1.5, the centers land at -2.5 and -3.75, for a total of 2.5.
            DragonItemsDictionary[activeUpgradeTypesList[i]].transform.localPosition = new Vector3(DragonItemsDictionary[activeUpgradeTypesList[i]].transform.localPosition.x, currentItemWorldY - DragonItemsDictionary[activeUpgradeTypesList[i]].GetHeight() * 0.5f, DragonItemsDictionary[activeUpgradeTypesList[i]].transform.localPosition.z);
            currentItemWorldY -= DragonItemsDictionary[activeUpgradeTypesList[i]].GetHeight();

            totalContentHeight += DragonItemsDictionary[activeUpgradeTypesList[i]].GetHeight();
        }

        // Content shorter than the panel is shifted down by half the gap so it sits vertically
        // centered. For example, an available height of 3 with 2.5 of content moves every item
        // down by 0.25.
        if (totalContentHeight < absHeightAvailable)
        {
            for (int i = 0; i < activeUpgradeTypesList.Count; i++)
            {
                DragonItemsDictionary[activeUpgradeTypesList[i]].transform.Translate(0.0f, -(absHeightAvailable - totalContentHeight) * 0.5f, 0.0f);
            }
        }

        scrollBar.VisibleAreaLength = absHeightAvailable;
        scrollBar.ContentLength = totalContentHeight;
        scrollBar.Value = scrollValue;

        upgradesBarTapBlocker.center = new Vector3(0.0f, (MainManager.Instance.GlobalCameraRect.yMin + gameplayBottomBorderY) / 2.0f, upgradesBarTapBlocker.center.z);
        // The blocker is centered midway between the camera bottom and the border. Its height is
        // capped at the available area, so long scrolling content never extends it past the panel.
        upgradesBarTapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Min(totalContentHeight, absHeightAvailable), upgradesBarTapBlocker.size.z);
        scrollBarBoxCollider.size = new Vector3(upgradesBarTapBlocker.size.x, upgradesBarTapBlocker.size.y, scrollBarBoxCollider.size.z);
        scrollBarBoxCollider.center = new Vector3(upgradesBarTapBlocker.center.x, upgradesBarTapBlocker.center.y, scrollBarBoxCollider.center.z);

        if (activeUpgradeTypesList.Count > 0)
        {
            // The border is placed on the top edge of the first item, so it follows the centering
            // shift; with no items it falls back to the panel's top edge.
            tabsBorderSprite.transform.localPosition = new Vector3(0.0f, DragonItemsDictionary[activeUpgradeTypesList[0]].transform.localPosition.y + DragonItemsDictionary[activeUpgradeTypesList[0]].GetHeight() * 0.5f, tabsBorderSprite.transform.localPosition.z);
        }
        else
        {
            tabsBorderSprite.transform.localPosition = new Vector3(0.0f, gameplayBottomBorderY, tabsBorderSprite.transform.localPosition.z);
        }

        // These are the same formulas as in Init, so the close button and mana container move with
        // the border.
        CloseButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - tabButtonSprite.GetBounds().extents.x, tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y, CloseButton.transform.localPosition.z);
        manaContainer.transform.localPosition = new Vector3(CloseButton.transform.localPosition.x - tabButtonSprite.GetBounds().extents.x - manaContainerBackgroundSprite.dimensions.x * 0.5f / 100.0f + 0.7f, tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y, manaContainer.transform.localPosition.z);
    }

    public void SetMana(int mana)
    {
        // The text is shown as current/maximum, for example "12/30".
        manaAmountScroll.SetText(mana + "/" + MainManager.Instance.DynamicBalanceData.MaxMana);
    }

    public void SetManaRestoring(bool restoringNow, System.DateTime lastManaIncomeDate)
    {
        // The sprite and button state are only touched when the restoring flag differs from the
        // button's current enabled state.
        if (refreshManaButton.enabled != restoringNow)
        {
            if (restoringNow)
            {
                refreshManaButtonSprite.SetSprite("btnRed");
                refreshManaButton.enabled = true;
            }
            else
            {
                refreshManaButtonSprite.SetSprite("btnUnavailable");
                refreshManaButton.enabled = false;
            }
        }

        if (!restoringNow)
        {
            // When not restoring, the cooldown bar is shown full.
            manaCooldownBar.CooldownValue = 1.0f;
        }
        else
        {
            // This is the fraction of the current income interval already elapsed, measured
            // against DateTime.UtcNow. With a 60 s interval and 150 s since lastManaIncomeDate,
            // 150 % 60 = 30 gives 0.5.
            manaCooldownBar.CooldownValue = (float)(((System.DateTime.UtcNow.Subtract(lastManaIncomeDate)).TotalSeconds) % MainManager.Instance.DynamicBalanceData.ManaIncomeInterval / MainManager.Instance.DynamicBalanceData.ManaIncomeInterval);
        }
    }
}
