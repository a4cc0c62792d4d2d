/*
 * Lays out and fills the fixed side panel of an equipment screen. It places three currency pads
 * along the top edge, shows a player preview whose sprites follow the equipped sword, ring and
 * armor, and lists perk rows with damage values. Init must run first: it stores the damage
 * callback that SetStaticData calls, positions the pads and panel against the camera rect and a
 * toggle button, and subscribes to the preview animator's finish event. PreActivate resets the
 * preview to Idle and applies all the equipment. SetStaticData refreshes the name and perks and,
 * on a new purchase, plays "NewSword" with a shrinking aura before the preview returns to Idle.
 */
using DG.Tweening;
using static Constants.Gameplay;
using ScottGarland;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EquipmentSectionPanels : MonoBehaviour
{
    
    [SerializeField]
    private GameObject staticPanelContainer;
    
    [SerializeField]
    private tk2dSprite staticPanelBackground;
    
    [SerializeField]
    private UICurrencyPad coinsPad;
    
    [SerializeField]
    private UICurrencyPad diamondsPad;
    
    [SerializeField]
    private UICurrencyPad skullsPad;
    
    [SerializeField]
    private GameObject staticPanelPlayerAnimatorContainer;
    
    [SerializeField]
    private Animator staticPanelPlayerAnimator;
    
    [SerializeField]
    private AnimatorExtension staticPanelPlayerAnimatorExtension;
    
    [SerializeField]
    private tk2dTextMesh staticPanelEquipmentNameText;
    
    [SerializeField]
    private EquipmentPerkItem[] staticPanelPerkItems;
    
    [SerializeField]
    private tk2dSprite staticPanelPlayerBodySprite;
    
    [SerializeField]
    private tk2dSprite staticPanelPlayerHelmetSprite;
    
    [SerializeField]
    private tk2dSprite staticPanelPlayerLeftHandSprite;
    
    [SerializeField]
    private tk2dSprite staticPanelPlayerRightHandSprite;

    [SerializeField]
    private tk2dSprite staticPanelPlayerWeaponSprite;

    [SerializeField]
    private tk2dSprite staticPanelPlayerAura;

    [SerializeField]
    private tk2dSprite staticPanelRingSprite;

    /// <summary>
    /// Set in Init and called once for each matching upgrade key in SetStaticData, so SetStaticData
    /// before Init would invoke a null delegate.
    /// </summary>
    private Func<EquipmentAffectedPropertyTypes, ScottGarland.BigInteger> getActualDamageCallback;

    public void Init(Func<EquipmentAffectedPropertyTypes, ScottGarland.BigInteger> getActualDamageMethod, ToggleButton swordSectionToggleButton)
    {
        getActualDamageCallback = getActualDamageMethod;

        // Coins pad goes at the top-left: its center sits half its width plus UIScreenOffset in
        // from the left edge. Its y is the top edge less the diamonds pad's half-height,
        // IPhoneXVerticalOffset and UIScreenOffset, and the other two pads copy this y.
        coinsPad.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + coinsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - diamondsPad.GetBounds().extents.y - MainManager.Instance.IPhoneXVerticalOffset - Constants.UI.UIScreenOffset, coinsPad.transform.position.z);
        // Each later pad's center is the previous center plus both half-widths plus
        // UIScreenOffset, leaving a gap of exactly UIScreenOffset between pad edges.
        diamondsPad.transform.position = new Vector3(coinsPad.transform.position.x + coinsPad.GetBounds().extents.x + diamondsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset, coinsPad.transform.position.y, diamondsPad.transform.position.z);
        skullsPad.transform.position = new Vector3(diamondsPad.transform.position.x + diamondsPad.GetBounds().extents.x + skullsPad.GetBounds().extents.x + Constants.UI.UIScreenOffset, coinsPad.transform.position.y, skullsPad.transform.position.z);

        // x is the camera's left edge plus 0.66 of the background's half-width. y is the midpoint
        // between the toggle button's top edge and the skulls pad's bottom edge, so the pads must
        // already be placed.
        staticPanelContainer.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + staticPanelBackground.GetBounds().extents.x * 0.66f, (swordSectionToggleButton.transform.position.y + swordSectionToggleButton.GetBounds().extents.y + skullsPad.transform.position.y - skullsPad.GetBounds().extents.y) / 2, staticPanelContainer.transform.position.z);

        // Preview and name text share the base x of 0.165 of the background's half-width minus
        // 0.1, and the ring starts 2 units right of the preview. SetRingEnabled recomputes these
        // positions.
        staticPanelPlayerAnimatorContainer.transform.localPosition = new Vector3(staticPanelBackground.GetBounds().extents.x * 0.165f - 0.1f, 2.0f, staticPanelPlayerAnimatorContainer.transform.localPosition.z);
        staticPanelRingSprite.transform.localPosition = new Vector3(staticPanelPlayerAnimatorContainer.transform.localPosition.x + 2f, 2.5f, staticPanelPlayerAnimatorContainer.transform.localPosition.z);
        staticPanelEquipmentNameText.transform.localPosition = new Vector3(staticPanelBackground.GetBounds().extents.x * 0.165f - 0.1f, 1.1f, staticPanelEquipmentNameText.transform.localPosition.z);

        // Kept hidden until a new purchase shows it in SetStaticData.
        staticPanelPlayerAura.gameObject.SetActive(false);

        // Without this subscription the preview would stay on the last frame of "NewSword" instead
        // of returning to Idle.
        staticPanelPlayerAnimatorExtension.OnAnimationFinished += HandlePlayerAnimationOnAnimationFinished;
    }

    private void HandlePlayerAnimationOnAnimationFinished(Animator target, string animationName)
    {
        // Only the one-shot "NewSword" clip hands back to Idle, restarted at time 0 on layer 0.
        // Other finished clips are left alone.
        if (animationName == "NewSword")
        {
            target.Play("Idle", 0, 0.0f);
        }
    }

    /// <summary>
    /// Only the dictionary's keys are read, in its enumeration order, and only Hero, Lightning,
    /// Snowball and Cannon add a row. staticPanelPerkItems needs at least as many entries as such
    /// keys, or the indexing below goes out of range.
    /// </summary>
    public void SetStaticData(EquipmentData equippedData, bool newPurchase, Dictionary<UpgradeTypes, int> upgradeLevelsDictionary)
    {
        staticPanelEquipmentNameText.text = equippedData.NameData.GetName();

        var perkItemsCount = 0;
        foreach (var pair in upgradeLevelsDictionary)
        {
            switch (pair.Key)
            {
                case UpgradeTypes.Hero:
                {
                    if (upgradeLevelsDictionary.ContainsKey(UpgradeTypes.Hero))
                    {
                        // Each upgrade type maps to its damage property, and the shown value comes
                        // from the callback given to Init.
                        staticPanelPerkItems[perkItemsCount].SetStaticData(EquipmentAffectedPropertyTypes.HeroDamage, getActualDamageCallback(EquipmentAffectedPropertyTypes.HeroDamage));
                        perkItemsCount++;
                    }
                    break;    
                }
                
                case UpgradeTypes.Lightning:
                {
                    if (upgradeLevelsDictionary.ContainsKey(UpgradeTypes.Lightning))
                    {
                        staticPanelPerkItems[perkItemsCount].SetStaticData(EquipmentAffectedPropertyTypes.LightningDamage, getActualDamageCallback(EquipmentAffectedPropertyTypes.LightningDamage));
                        perkItemsCount++;
                    }
                    break;
                }

                case UpgradeTypes.Snowball:
                {
                    if (upgradeLevelsDictionary.ContainsKey(UpgradeTypes.Snowball))
                    {
                        staticPanelPerkItems[perkItemsCount].SetStaticData(EquipmentAffectedPropertyTypes.SnowDamage, getActualDamageCallback(EquipmentAffectedPropertyTypes.SnowDamage));
                        perkItemsCount++;
                    }
                    break;
                }

                case UpgradeTypes.Cannon:
                {
                    if (upgradeLevelsDictionary.ContainsKey(UpgradeTypes.Cannon))
                    {
                        staticPanelPerkItems[perkItemsCount].SetStaticData(EquipmentAffectedPropertyTypes.CannonDamage, getActualDamageCallback(EquipmentAffectedPropertyTypes.CannonDamage));
                        perkItemsCount++;
                    }
                    break;
                }
            }
        }

        // The first perkItemsCount rows are shown and repositioned. Rows left over from an earlier
        // call with more perks are hidden.
        for (int i = 0; i < staticPanelPerkItems.Length; i++)
        {
            if (i < perkItemsCount)
            {
                staticPanelPerkItems[i].gameObject.SetActive(true);
                // The icon's left edge sits UIScreenOffset plus 0.2 right of -0.66 of the
                // background's half-width. Rows are 1 unit apart and centered on -1.5: with 3
                // perks, (3-1)*0.5 = 1, so the y values are -0.5, -1.5 and -2.5; a single perk
                // sits at -1.5.
                staticPanelPerkItems[i].transform.localPosition = new Vector3(-staticPanelBackground.GetBounds().extents.x * 0.66f + staticPanelPerkItems[i].GetIconBounds().extents.x + Constants.UI.UIScreenOffset + 0.2f,
                                                                              -1.5f - (i - (perkItemsCount - 1) * 0.5f),
                                                                              staticPanelPerkItems[i].transform.localPosition.z);
            }
            else
            {
                staticPanelPerkItems[i].gameObject.SetActive(false);
            }
        }
        
        if (newPurchase)
        {
            staticPanelPlayerAnimator.Play("NewSword", 0, 0f);
            // Stops an aura tween still running from an earlier purchase without completing it, so
            // its OnComplete cannot hide the aura shown next.
            staticPanelPlayerAura.transform.DOKill();
            staticPanelPlayerAura.gameObject.SetActive(true);
            staticPanelPlayerAura.transform.localScale = new Vector3(50f, 50f, staticPanelPlayerAura.transform.localScale.z);
            // The aura shrinks from 50 to 0 in x and y over 0.5 s with OutCubic, keeping z, and
            // hides itself when done.
            staticPanelPlayerAura.transform.DOScale(new Vector3(0f, 0f, staticPanelPlayerAura.transform.localScale.z), 0.5f).SetEase(Ease.OutCubic).OnComplete(() => staticPanelPlayerAura.gameObject.SetActive (false));

        }

        // Only the sword or ring sprite changes here, depending on the data's type. Armor sprites
        // stay as PreActivate set them.
        SetPlayerAppearanceWithEquipment(equippedData);
    }

    public void SetCoinsDiamondsSkulls(string coinsString, string diamondsString, string skullsString)
    {
        coinsPad.SetText(coinsString);
        diamondsPad.SetText(diamondsString);
        skullsPad.SetText(skullsString);
    }

    public void PreActivate(EquipmentData equippedSwordData, EquipmentData equippedRingData, ArmorData equippedArmorData)
    {
        // DOKill(true) below completes any running aura tween, which fires its OnComplete and
        // hides the aura.
        staticPanelPlayerAnimator.Play("Idle", 0, 0f);
        SetPlayerAppearanceWithEquipment(equippedSwordData);
        SetPlayerAppearanceWithEquipment(equippedRingData);
        SetPlayerAppearanceWithArmor(equippedArmorData);
        staticPanelPlayerAura.transform.DOKill(true);

    }

    /// <summary>
    /// Sprite names are the prefix plus SpriteType: swords come from GameplayAtlas and rings from
    /// UIAtlas2. Other equipment types change nothing.
    /// </summary>
    private void SetPlayerAppearanceWithEquipment(EquipmentData data)
    {
        switch (data.Type)
        {
            case EquipmentTypes.Swords:
                staticPanelPlayerWeaponSprite.SetSprite(MainManager.Instance.GameplayAtlas, "sword_" + data.SpriteType);
                break;
            case EquipmentTypes.Rings:
                staticPanelRingSprite.SetSprite(MainManager.Instance.UIAtlas2, "ring_" + data.SpriteType);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// All four body parts come from PlayerBodyAtlas, named SpriteType plus a part suffix.
    /// </summary>
    private void SetPlayerAppearanceWithArmor(ArmorData data)
    {
        staticPanelPlayerBodySprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, data.SpriteType + "_body");
        staticPanelPlayerHelmetSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, data.SpriteType + "_head");
        staticPanelPlayerLeftHandSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, data.SpriteType + "_left_hand");
        staticPanelPlayerRightHandSprite.SetSprite(MainManager.Instance.PlayerBodyAtlas, data.SpriteType + "_right_hand");
    }

    /// <summary>
    /// With the ring shown, the preview moves 1 unit left of the base x and the ring 1 unit right
    /// of it, keeping the 2-unit gap Init uses. Without the ring, only the preview returns to the
    /// base x.
    /// </summary>
    public void SetRingEnabled(bool isEnabled)
    {
        staticPanelRingSprite.gameObject.SetActive(isEnabled);
        if (isEnabled)
        {
            staticPanelPlayerAnimatorContainer.transform.localPosition = new Vector3(staticPanelBackground.GetBounds().extents.x * 0.165f - 0.1f - 1f, 2.0f, staticPanelPlayerAnimatorContainer.transform.localPosition.z);
            staticPanelRingSprite.transform.localPosition = new Vector3(staticPanelBackground.GetBounds().extents.x * 0.165f - 0.1f + 1f, 2.5f, staticPanelPlayerAnimatorContainer.transform.localPosition.z);
        }
        else
        {
            staticPanelPlayerAnimatorContainer.transform.localPosition = new Vector3(staticPanelBackground.GetBounds().extents.x * 0.165f - 0.1f, 2.0f, staticPanelPlayerAnimatorContainer.transform.localPosition.z);
        }
    }

}
