/*
 * Shows one row of the equipment screen for a sword or ring, including its icon, its name, a
 * preview of its effect and a single action button. Init must run first. It stretches the
 * background to the camera width, pins the button to the right edge and subscribes the click.
 * SetData then fills the row for one item. A sword row whose slot number exceeds the unlocked
 * sword slots shows a buy-slot offer priced by slot. Any other row shows the item with its perks
 * and an Equipped, Equip or Unlock action that depends on whether it is equipped, bought or
 * affordable. Clicks come back through OnMainButtonClicked with the row, and the getters expose
 * the row's layout so a container can position rows.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using ScottGarland;
public class EquipmentItem : MonoBehaviour
{

    #region Events

    public delegate void OnMainButtonClickedHandler(EquipmentItem target);

    /// <summary>
    /// Carries the row, so a handler can read SectionType, SlotNumber and AssociatedItemData to
    /// decide what the click means.
    /// </summary>
    public event OnMainButtonClickedHandler OnMainButtonClicked;

    #endregion

    #region Fields

    [SerializeField] private tk2dSlicedSprite background;

    [SerializeField] private tk2dSprite iconSprite;

    [SerializeField] private tk2dTextMesh nameText;

    [SerializeField] private tk2dUIItem mainButton;

    [SerializeField] private tk2dSprite mainButtonSprite;

    [SerializeField] private tk2dSprite costSprite;

    [SerializeField] private tk2dTextMesh costText;

    [SerializeField] private tk2dTextMesh actionText;

    /// <summary>
    /// The perks shown must fit into these slots: SetData indexes them by the count of affected
    /// properties, so an item with more properties than slots overruns the array.
    /// </summary>
    [SerializeField] private EquipmentPerkItem[] perkItems;

    [SerializeField] private tk2dTextMesh perksDescriptionText;

    #endregion

    #region Properties

    public Constants.Gameplay.EquipmentTypes SectionType
    {
        get;
        set;
    }

    public int SlotNumber
    {
        get;
        set;
    }

    public EquipmentData AssociatedItemData
    {
        get;
        private set;
    }

    #endregion

    #region Methods

    public void Init()
    {
        // Camera width times 100, rounded up, becomes the sliced sprite's width. For example, a
        // 6.4-unit camera gives 640 while the height is kept.
        background.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100f), background.dimensions.y);
        // Aligns the button's right edge with the camera's right edge, less a margin of 2.5% of
        // the camera width.
        mainButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - mainButtonSprite.GetBounds().extents.x - MainManager.Instance.GlobalCameraRect.size.x * 0.025f, mainButton.transform.localPosition.y, mainButton.transform.localPosition.z);
        costText.transform.localPosition = new Vector3(costSprite.GetBounds().extents.x, costText.transform.localPosition.y, costText.transform.localPosition.z);
        // Places the currency icon left of the cost text using the current text. SetData repeats
        // this whenever the text changes, because the width depends on the string.
        costSprite.transform.localPosition = new Vector3(costText.transform.localPosition.x - costText.GetEstimatedMeshBoundsForString(costText.text).extents.x - costSprite.GetBounds().extents.x, costSprite.transform.localPosition.y, costSprite.transform.localPosition.z);
        // Calling Init more than once would subscribe the click again and raise the event several
        // times per tap.
        mainButton.OnClick += DispatchOnMainButtonClicked;
    }

    public void SetData(EquipmentData newData, EquipmentData currentData, bool bought, BigInteger coins, BigInteger diamonds, BigInteger skulls, int unlockedSwordSlots, Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradeLevelsDictionary)
    {
        AssociatedItemData = newData;
        // Equipped status is decided by an ID comparison between the new and current items.
        bool isEquipped = (newData.ID.CompareTo(currentData.ID) == 0);

        // Only sword rows can be locked. With 2 unlocked slots, slot 3 shows the buy-slot offer
        // instead of the item.
        if (AssociatedItemData.Type == Constants.Gameplay.EquipmentTypes.Swords && SlotNumber > unlockedSwordSlots)
        {
            iconSprite.SetSprite(MainManager.Instance.UIAtlas2, "wearRoomLocked");
            iconSprite.scale = new Vector3(1f, 1f, 1f);
            // Moves the icon's untrimmed centre to 0.64 plus a 2.5% camera margin right of the
            // left edge, vertically centred at 0. Subtracting the bounds centre keeps off-centre
            // sprite pivots from shifting it.
            iconSprite.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + (64f / 100f) + MainManager.Instance.GlobalCameraRect.size.x * 0.025f - iconSprite.GetUntrimmedBounds().center.x, -iconSprite.GetUntrimmedBounds().center.y, iconSprite.transform.localPosition.z);
            perksDescriptionText.gameObject.SetActive(false);
            // Starts the name at the icon position plus the same 0.64 and margin, so icon and text
            // keep a fixed gap.
            nameText.transform.localPosition = new Vector3(iconSprite.transform.localPosition.x + (64f / 100f) + MainManager.Instance.GlobalCameraRect.size.x * 0.025f + iconSprite.GetUntrimmedBounds().center.x, nameText.transform.localPosition.y, nameText.transform.localPosition.z);
            nameText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BuyASlot);

            // The buy-slot line has no perks beside it, so it gets at least 800 wrap width. Commit
            // rebuilds the mesh with the new width. The item branch below caps the width at 320
            // again when a reused row switches back.
            if (nameText.wordWrapWidth < 800)
            {
                nameText.wordWrapWidth = 800;
                nameText.Commit();
            }
            for (int i = 0; i < perkItems.Length; i++)
            {
                perkItems[i].gameObject.SetActive(false);
            }

            background.SetSprite("itemWearBgr");
            actionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Buy);
            actionText.transform.localPosition = new Vector3(actionText.transform.localPosition.x, -0.3f, actionText.transform.localPosition.z);
            costSprite.SetSprite("diamonds");
            costText.color = new Color(1f, 1f, 1f);

            mainButton.enabled = true;
            mainButtonSprite.SetSprite("itemWearBtn");

            costText.gameObject.SetActive(true);
            // The slot price comes from the balance data keyed by slot number, and is always shown
            // as diamonds with white text.
            costText.text = MainManager.Instance.WrapBigInteger(MainManager.Instance.DynamicBalanceData.GetEquipmentPackSlotPrice(SlotNumber));
            costText.transform.localPosition = new Vector3(costSprite.GetBounds().extents.x, costText.transform.localPosition.y, costText.transform.localPosition.z);
            costSprite.gameObject.SetActive(true);
            costSprite.transform.localPosition = new Vector3(costText.transform.localPosition.x - costText.GetEstimatedMeshBoundsForString(costText.text).extents.x - costSprite.GetBounds().extents.x, costSprite.transform.localPosition.y, costSprite.transform.localPosition.z);
            
        }
        else
        {
            switch (AssociatedItemData.Type)
            {
                case Constants.Gameplay.EquipmentTypes.Swords:
                    iconSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sword_" + AssociatedItemData.SpriteType);
                    iconSprite.scale = new Vector3(1.25f, 1.25f, 1f);
                    perksDescriptionText.gameObject.SetActive(false);
                    break;
                    case Constants.Gameplay.EquipmentTypes.Rings:
                        iconSprite.SetSprite(MainManager.Instance.UIAtlas2, "ring_" + AssociatedItemData.SpriteType);
                        iconSprite.scale = new Vector3(0.75f, 0.75f, 1f);
                        perksDescriptionText.gameObject.SetActive(true);
                        perksDescriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.ToCritical);
                        break;
            }

            iconSprite.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + (64f / 100f) + MainManager.Instance.GlobalCameraRect.size.x * 0.025f - iconSprite.GetUntrimmedBounds().center.x, -iconSprite.GetUntrimmedBounds().center.y, iconSprite.transform.localPosition.z);
            // Clears any rotation first, because RotateAround below is relative. Reusing the row
            // for another sword would otherwise add a further -45 degrees each time.
            iconSprite.transform.localRotation = Quaternion.AngleAxis(0f, Vector3.forward);
            nameText.transform.localPosition = new Vector3(iconSprite.transform.localPosition.x + (64f / 100f) + MainManager.Instance.GlobalCameraRect.size.x * 0.025f + iconSprite.GetUntrimmedBounds().center.x, nameText.transform.localPosition.y, nameText.transform.localPosition.z);

            if (AssociatedItemData.Type == Constants.Gameplay.EquipmentTypes.Swords)
            {
                // Tilts swords by 45 degrees clockwise around their visual centre, so the position
                // set above stays where it is.
                iconSprite.transform.RotateAround(iconSprite.transform.position + iconSprite.GetUntrimmedBounds().center, Vector3.forward, -45f);
            }

            nameText.text = AssociatedItemData.NameData.GetName();

            // Caps the name so it does not run into the perk column, and commits only when the
            // width actually changes.
            if (nameText.wordWrapWidth > 320)
            {
                nameText.wordWrapWidth = 320;
                nameText.Commit();
            }

            int perkCounter = 0;
            // Each affected property fills the next perk slot, in dictionary order, with its
            // current level value and the item's value.
            foreach (KeyValuePair<Constants.Gameplay.EquipmentAffectedPropertyTypes, BigInteger> pair in AssociatedItemData.AffectedPropertiesDictionary)
            {
                BigInteger currentValue = (BigInteger)0;
                switch (pair.Key)
                {
                    case Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage:
                        // Upgrade levels count from 1, so level 1 reads index 0. A Hero entry must
                        // be present in upgradeLevelsDictionary, because this lookup has no
                        // presence check.
                        currentValue = MainManager.Instance.DynamicBalanceData.KnightDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Hero] - 1];
                        break;
                    case Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage:
                        // Cannon, snowball and lightning may not be unlocked yet. With no entry,
                        // the current value stays 0 for the preview.
                        if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Cannon))
                        {
                            currentValue = MainManager.Instance.DynamicBalanceData.CannonDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Cannon] - 1];
                        }
                        break;
                    case Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage:
                        if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Snowball))
                        {
                            currentValue = MainManager.Instance.DynamicBalanceData.SnowballDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Snowball] - 1];
                        }
                        break;
                    case Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage:
                        if (upgradeLevelsDictionary.ContainsKey(Constants.Gameplay.UpgradeTypes.Lightning))
                        {
                            currentValue = MainManager.Instance.DynamicBalanceData.LightningDamageList[upgradeLevelsDictionary[Constants.Gameplay.UpgradeTypes.Lightning] - 1];
                        }
                        break;
                }
                perkItems[perkCounter].SetPreviewData(pair.Key, currentValue, pair.Value);
                perkCounter++;
            }
            for (int i = 0; i < perkItems.Length; i++)
            {
                if (i < perkCounter)
                {
                    perkItems[i].gameObject.SetActive(true);
                    // Stacks the used slots 0.6 apart around y 0. With 3 perks, slots 0, 1 and 2
                    // go to 0.6, 0 and -0.6. With 2 perks they go to 0.3 and -0.3.
                    perkItems[i].transform.localPosition = new Vector3(perkItems[i].transform.localPosition.x, -((float)i - (float)(perkCounter - 1) / 2f) * 0.6f, perkItems[i].transform.localPosition.z);
                }
                else
                {
                    perkItems[i].gameObject.SetActive(false);
                }
            }

            if (isEquipped)
            {
                background.SetSprite("itemWearBgrSelected");
                actionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Equipped);
                actionText.transform.localPosition = new Vector3(actionText.transform.localPosition.x, -0.05f, actionText.transform.localPosition.z);
                // An equipped item cannot be clicked again, and the cost display is hidden.
                mainButton.enabled = false;
                mainButtonSprite.SetSprite("itemWearBtnOnYou");
                costText.gameObject.SetActive(false);
                costSprite.gameObject.SetActive(false);
            }
            else
            {
                // An owned item can be equipped for free, so the cost is hidden and the label is
                // centred at -0.05 instead of the -0.3 used when a cost line sits below it.
                if (bought)
                {
                    background.SetSprite("itemWearBgr");
                    actionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Equip);
                    actionText.transform.localPosition = new Vector3(actionText.transform.localPosition.x, -0.05f, actionText.transform.localPosition.z);
                    mainButton.enabled = true;
                    mainButtonSprite.SetSprite("itemWearBtn");
                    costText.gameObject.SetActive(false);
                    costSprite.gameObject.SetActive(false);
                }
                else
                {
                    background.SetSprite("itemWearBgr");
                    actionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Unlock);
                    actionText.transform.localPosition = new Vector3(actionText.transform.localPosition.x, -0.3f, actionText.transform.localPosition.z);
                    bool isAffordAble = false;
                    switch (AssociatedItemData.PriceType)
                    {
                        case Constants.Gameplay.CurrencyTypes.Coins:
                            // Coin and skull prices enable the button only when the matching
                            // balance reaches the price.
                            isAffordAble = coins >= AssociatedItemData.Price;
                            costSprite.SetSprite("coin");
                            costText.color = new Color(0.9725f, 0.8862f, 0.2666f);
                            break;
                        case Constants.Gameplay.CurrencyTypes.Diamonds:
                            // A diamond price is marked affordable without looking at a balance.
                            isAffordAble = true;
                            costSprite.SetSprite("diamonds");
                            costText.color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
                            break;
                        case Constants.Gameplay.CurrencyTypes.Skulls:
                            isAffordAble = skulls >= AssociatedItemData.Price;
                            costSprite.SetSprite("skulls");
                            costText.color = new Color(255f / 255f, 255f / 255f, 255f / 255f);
                            break;
                    }
                    if (isAffordAble)
                    {
                        mainButton.enabled = true;
                        mainButtonSprite.SetSprite("itemWearBtn");
                    }
                    else
                    {
                        mainButton.enabled = false;
                        mainButtonSprite.SetSprite("itemWearBtnNotAvailable");
                    }

                    costText.gameObject.SetActive(true);
                    // Text is set before the layout below runs, because the icon's position
                    // depends on the new string width.
                    costText.text = MainManager.Instance.WrapBigInteger(AssociatedItemData.Price);
                    costText.transform.localPosition = new Vector3(costSprite.GetBounds().extents.x, costText.transform.localPosition.y, costText.transform.localPosition.z);
                    costSprite.gameObject.SetActive(true);
                    costSprite.transform.localPosition = new Vector3(costText.transform.localPosition.x - costText.GetEstimatedMeshBoundsForString(costText.text).extents.x - costSprite.GetBounds().extents.x, costSprite.transform.localPosition.y, costSprite.transform.localPosition.z);
                }
            }
        }
    }

    private void DispatchOnMainButtonClicked()
    {
        if (OnMainButtonClicked != null)
        {
            OnMainButtonClicked(this);
        }
    }

    /// <summary>
    /// Row size follows the background, which Init widened to the camera, so a list can stack rows
    /// by these bounds.
    /// </summary>
    public Bounds GetBounds()
    {
        return background.GetBounds();
    }

    public float GetBuyButtonHorizontalOffset()
    {
        // The local x that Init gave the button, exposed so other UI can line up with it.
        return mainButton.transform.localPosition.x;
    }

    public float GetBuyButtonVerticalExtents()
    {
        return mainButtonSprite.GetBounds().extents.y;
    }

    public void SetBuyButtonVisible(bool visible)
    {
        // Hides the whole button object, which is separate from the enabled flag that SetData
        // sets.
        mainButton.gameObject.SetActive(visible);
    }

    #endregion
}
