/*
 * Fills a single perk slot with an icon and a value, either as a preview of an item's effect or as
 * a plain stat. SetPreviewData picks the icon and tint by property type. Percentage-style types
 * show the new value with a percent sign. Damage types show the new value followed by a coloured
 * change relative to the current value. SetStaticData shows a localized name and the raw current
 * value. The bounds getters let a parent lay out slots.
 */
using UnityEngine;
using ScottGarland;
public class EquipmentPerkItem : MonoBehaviour
{

    #region Fields

    [SerializeField] private tk2dSprite iconSprite;

    [SerializeField] private tk2dTextMesh nameText;

    [SerializeField] private tk2dTextMesh valueText;

    #endregion

    #region Methods

    public void SetPreviewData(Constants.Gameplay.EquipmentAffectedPropertyTypes type, BigInteger currentValue, BigInteger newValue)
    {
        // Critical chance and all-damage reuse the first icon, and the tint set below tells them
        // apart.
        switch (type)
        {
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage:
                iconSprite.SetSprite("perkIcon_01");
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage:
                iconSprite.SetSprite("perkIcon_04");
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage:
                iconSprite.SetSprite("perkIcon_02");
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage:
                iconSprite.SetSprite("perkIcon_03");
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance:
                iconSprite.SetSprite("perkIcon_01");
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage:
                iconSprite.SetSprite("perkIcon_01");
                break;
        }

        // The tint is set on every call, so a reused slot loses a tint left over from an earlier
        // type.
        if (type == Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance)
        {
            iconSprite.color = new Color(1f, 0.75f, 0.75f);
        }
        else if (type == Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage)
        {
            iconSprite.color = new Color(0.75f, 0.75f, 1f);
        }
        else
        {
            iconSprite.color = Color.white;
        }

        if (type == Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage || type == Constants.Gameplay.EquipmentAffectedPropertyTypes.CriticalChance)
        {
            // These two types are shown as the item's own value with a percent sign, with no
            // comparison to currentValue.
            valueText.text = "+" + MainManager.Instance.WrapBigInteger(newValue) + "%";
        }
        else
        {
            // The difference, new minus current, is passed with currentValue to the helper and
            // scaled by 100. The result is rounded to a whole number for display.
            float percentageDecrease = Utils.GetBigIntegerPercentage(currentValue, newValue - currentValue) * 100f;
            if (percentageDecrease > 0f)
            {
                // A positive change is appended with a leading plus inside a tk2d inline colour
                // tag, and a negative one in a different colour tag. A zero change shows only the
                // value.
                valueText.text = "+" + MainManager.Instance.WrapBigInteger(newValue) + " ^C00FE00FF(+" + percentageDecrease.ToString("0") + "%)";
            }
            else if (percentageDecrease < 0f)
            {
                valueText.text = "+" + MainManager.Instance.WrapBigInteger(newValue) + " ^CFE0000FF(" + percentageDecrease.ToString("0") + "%)";
            }
            else
            {
                valueText.text = "+" + MainManager.Instance.WrapBigInteger(newValue);
            }
        }
    }

    public void SetStaticData(Constants.Gameplay.EquipmentAffectedPropertyTypes type, BigInteger currentValue)
    {
        // Only the four damage types set an icon and name here. Other types leave the previous
        // icon and name text as they were, while the value below is always replaced.
        switch (type)
        {
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage:
                iconSprite.SetSprite("perkIcon_01");
                nameText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.EqTapDamage);
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage:
                iconSprite.SetSprite("perkIcon_04");
                nameText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.EqSnowDamage);
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage:
                iconSprite.SetSprite("perkIcon_02");
                nameText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.EqLightningDamage);
                break;
            case Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage:
                iconSprite.SetSprite("perkIcon_03");
                nameText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.EqCannonDamage);
                break;
        }
        valueText.text = MainManager.Instance.WrapBigInteger(currentValue);
    }

    public Bounds GetIconBounds()
    {
        return iconSprite.GetBounds();
    }

    /// <summary>
    /// Starts from the icon bounds and grows them to cover the name text's estimated mesh bounds.
    /// The value text is not included.
    /// </summary>
    public Bounds GetTotalBounds()
    {
        Bounds tot = iconSprite.GetBounds();
        tot.Encapsulate(nameText.GetEstimatedMeshBoundsForString(nameText.text));
        return tot;
    }

    #endregion
}
