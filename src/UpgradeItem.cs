/*
 * One row of the upgrade list, driven by its serialized upgrade type. Init picks the icon and
 * description, lays out the icon, texts and buy button against the camera width, and subscribes to
 * the buy button. SetData then fills the name, level, damage, upgrade gain and cost from an
 * UpgradePredictor, and shows sword, spear and potion marker icons in a row whose x positions are
 * chained through a running rightX. Pressing the buy button raises OnBuyButtonClicked with the
 * row's type. PlayBuyFX attaches pooled stroke, flare and particle effects to the button, and
 * OnDisable later completes those tweens and returns the particles to the pool.
 */
using UnityEngine;
using ScottGarland;
using DG.Tweening;


public class UpgradeItem : MonoBehaviour
{
  [SerializeField]
  private tk2dSprite backgroundSprite;

  [SerializeField]
  private tk2dSprite iconSprite;

  [SerializeField]
  private tk2dTextMesh nameAndLevelText;

  [SerializeField]
  private tk2dTextMesh propertyText;

  [SerializeField]
  private tk2dTextMesh descriptionText;

  [SerializeField] //Buy
  private tk2dUIItem buyButton;
  [SerializeField]
  private tk2dSprite buyButtonSprite;
  [SerializeField]
  private tk2dSprite coinSprite;
  [SerializeField]
  private tk2dTextMesh costText;

  [SerializeField]
  private tk2dTextMesh propertyImprovedByText;

  [SerializeField]
  private tk2dSprite swordIcon;

  [SerializeField]
  private tk2dSprite spearIcon;

  [SerializeField]
  private tk2dSprite potionIcon;

  [SerializeField]
  private Constants.Gameplay.UpgradeTypes associatedType;

  /// <summary>
  /// Particles from the most recent purchase, or null. RemoveBuyParticles clears it, so at most one
  /// set is tracked and attached to the button at a time.
  /// </summary>
  private ParticlesExtension buyParticlesFX;

  public event OnBuyButtonClickedHandler OnBuyButtonClicked;
  public delegate void OnBuyButtonClickedHandler(Constants.Gameplay.UpgradeTypes upgradeType);

  private void DispatchOnBuyButtonClicked(Constants.Gameplay.UpgradeTypes upgradeType)
  {
    // Copying the event to a local first means a subscriber removed between the null check and the
    // call cannot cause a null invocation.
    OnBuyButtonClickedHandler handler = OnBuyButtonClicked;
    if(handler != null)
    {
      handler(upgradeType);
    }
  }

  public Constants.Gameplay.UpgradeTypes AssociatedType
  {
    get { return associatedType; }
  }

  /// <summary>
  /// Call once per item before SetData: each call adds another OnDown handler, and SetData measures
  /// text from the positions set here.
  /// </summary>
  public void Init()
  {
    switch(associatedType)
    {
      case Constants.Gameplay.UpgradeTypes.Hero:
        {
          iconSprite.SetSprite("sword_01");
          descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescTap);
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Lightning:
        {
          iconSprite.SetSprite("sp_02");
          descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescLightning);
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Snowball:
        {
          iconSprite.SetSprite("sp_03");
          descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescSnow);
          break;
        }
      // Cannon sets no description here because SetData rewrites descriptionText for Cannon on
      // every call.
      case Constants.Gameplay.UpgradeTypes.Cannon:
        {
          iconSprite.SetSprite("sp_04");
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Poison:
        {
          iconSprite.SetSprite("sp_06");
          descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescPoison);
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Fire:
        {
          iconSprite.SetSprite("sp_07");
          descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescFire);
          break;
        }
    }

    // Stretches the background's x scale to 25 times the camera width, e.g. a camera rect 6.4 wide
    // gives an x scale of 160.
    backgroundSprite.scale = new Vector3(MainManager.Instance.GlobalCameraRect.size.x * 100.0f / 4, backgroundSprite.scale.y, backgroundSprite.scale.z);
    // Icon x is the camera's left edge plus 0.64 plus 2.5% of the background width, minus the
    // sprite's untrimmed bounds centre, so the sprite's visual centre lands on that point; the y
    // offset centres it on the row.
    iconSprite.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + 0.64f + backgroundSprite.GetBounds().size.x * 0.025f - iconSprite.GetUntrimmedBounds().center.x, -iconSprite.GetUntrimmedBounds().center.y, iconSprite.transform.localPosition.z);
    // Clearing the rotation first keeps a repeated Init from stacking the Hero tilt applied below.
    iconSprite.transform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
    // Name text x is taken from the icon position before the Hero tilt, so the tilt moves only the
    // icon, not the text column.
    nameAndLevelText.transform.localPosition = new Vector3(iconSprite.transform.localPosition.x + 0.64f + backgroundSprite.GetBounds().size.x * 0.025f, nameAndLevelText.transform.localPosition.y, nameAndLevelText.transform.localPosition.z);
    if(associatedType == Constants.Gameplay.UpgradeTypes.Hero)
    {
      // Turns the Hero sword 45 degrees clockwise about its own centre; RotateAround also shifts
      // the icon's position.
      iconSprite.transform.RotateAround(iconSprite.transform.position + iconSprite.GetUntrimmedBounds().center, Vector3.forward, -45.0f);
    }
    propertyText.transform.localPosition = new Vector3(nameAndLevelText.transform.localPosition.x, propertyText.transform.localPosition.y, propertyText.transform.localPosition.z);
    descriptionText.transform.localPosition = new Vector3(nameAndLevelText.transform.localPosition.x, descriptionText.transform.localPosition.y, descriptionText.transform.localPosition.z);

    // Right-aligns the buy button: background right edge minus the button's half width minus the
    // same 2.5% margin used on the left.
    buyButton.transform.localPosition = new Vector3(backgroundSprite.GetBounds().extents.x - buyButtonSprite.GetBounds().extents.x - backgroundSprite.GetBounds().size.x * 0.025f, buyButton.transform.localPosition.y, buyButton.transform.localPosition.z);
    // Cost text starts one coin half-width from the button centre; SetData then places the coin to
    // the left of the measured cost string.
    costText.transform.localPosition = new Vector3(coinSprite.GetBounds().extents.x, costText.transform.localPosition.y, costText.transform.localPosition.z);

    // OnDown fires when the button is pressed rather than on release.
    buyButton.OnDown += HandleBuyButtonOnClick;
  }

  private void HandleBuyButtonOnClick()
  {
    DispatchOnBuyButtonClicked(associatedType);
  }

  /// <summary>
  /// Two switches: the first writes the upgrade gain text (and current damage for Snowball, Cannon,
  /// Fire and Lightning); the second writes the name and level plus the Hero and Poison damage
  /// lines. Poison does nothing in the first switch, and Hero's propertyText is written only in the
  /// second.
  /// </summary>
  public void SetData(UpgradePredictor predictor, BigInteger equipmentBonusDamage, EquipmentData equippedSword, bool spearIsActive, bool damagePotionIsActive, float cannonToBossDamageMultiplier)
  {
    bool isMaxLevel = predictor.GetIfWillReachMaxLevelOnBuy();
    bool targetBuysAreAvailable = predictor.GetIfTargetBuysAreAvailable();
    switch(associatedType)
    {
      case Constants.Gameplay.UpgradeTypes.Hero:
        {
          if(isMaxLevel)
          {
            propertyImprovedByText.text =  MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgMAXLVL);
          }
          else
          {
            // Gain is target-level damage minus current-level damage, e.g. 150 − 100 shows 50
            // formatted by WrapBigInteger.
            propertyImprovedByText.text =  MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.UpgDMGBoost, new [] { MainManager.Instance.WrapBigInteger(predictor.GetDamageForTargetLevel() - predictor.GetDamageForCurrentLevel()) });
          }
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Snowball:
      case Constants.Gameplay.UpgradeTypes.Cannon:
      case Constants.Gameplay.UpgradeTypes.Fire:
      case Constants.Gameplay.UpgradeTypes.Lightning:
        {
          // The ^C prefixes in these strings are tk2d inline colour codes that tint the text that
          // follows.
          propertyText.text = "^C00FE00FF" + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDMGTitle) + MainManager.Instance.WrapBigInteger(predictor.GetDamageForCurrentLevel());
          if(isMaxLevel)
          {
            propertyImprovedByText.text =  MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgMAXLVL);
          }
          else
          {
            propertyImprovedByText.text =  MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.UpgDMGBoost, new [] { MainManager.Instance.WrapBigInteger(predictor.GetDamageForTargetLevel() - predictor.GetDamageForCurrentLevel()) });
          }
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Poison:
        {
          break;
        }
    }

    switch(associatedType)
    {
      case Constants.Gameplay.UpgradeTypes.Hero:
        {
          nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameTap) + predictor.GetVisualLevel();
          // Hero shows a damage range from half to full current damage, e.g. 100 current damage
          // gives "50 - 100".
          propertyText.text = "^C00FE00FF" + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDMGTitle) + MainManager.Instance.WrapBigInteger(predictor.GetDamageForCurrentLevel() / (ScottGarland.BigInteger)2) + " - " + MainManager.Instance.WrapBigInteger(predictor.GetDamageForCurrentLevel());
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Lightning:
        {
          nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameLightning) + predictor.GetVisualLevel();
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Snowball:
        {
          nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameSnow) + predictor.GetVisualLevel();
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Cannon:
        {
          nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameCannon) + predictor.GetVisualLevel();

          // When the multiplier compares as above 1.0 at tolerance 0.001, the description shows
          // the multiplier with one decimal (2.5 shows "2.5") plus the scaled damage; otherwise it
          // shows only the boss damage line.
          if(Utils.CompareFloatApprox(cannonToBossDamageMultiplier, 1.0f, 0.001f) > 0)
          {
            descriptionText.text = "^CB9B2AAFF" + MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XToBoss, new [] { cannonToBossDamageMultiplier.ToString("#.#") }) + " ^C778F6BFF" + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDMGTitle) + MainManager.Instance.WrapBigInteger(Utils.MultiplyBigIntegerByFloat(predictor.GetDamageForCurrentLevel(), cannonToBossDamageMultiplier));
          }
          else
          {
            descriptionText.text = "^C778F6BFF" + MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.DMGToBoss, new [] { MainManager.Instance.WrapBigInteger(Utils.MultiplyBigIntegerByFloat(predictor.GetDamageForCurrentLevel(), cannonToBossDamageMultiplier)) });
          }
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Poison:
        {
          nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNamePoison) + predictor.GetVisualLevel();

          // Poison shows 20% of the predictor's damage, e.g. 1000 shows 200; the gain below is 20%
          // of the level difference as well.
          propertyText.text = "^C00FE00FF" + MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDMGTitle) + MainManager.Instance.WrapBigInteger(Utils.MultiplyBigIntegerByFloat(predictor.GetDamageForCurrentLevel(), 0.2f));
          if(isMaxLevel)
          {
            propertyImprovedByText.text =  MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgMAXLVL);
          }
          else
          {
            propertyImprovedByText.text =  MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.UpgDMGBoost, new [] { MainManager.Instance.WrapBigInteger(Utils.MultiplyBigIntegerByFloat(predictor.GetDamageForTargetLevel() - predictor.GetDamageForCurrentLevel(), 0.2f)) });
          }
          break;
        }
      case Constants.Gameplay.UpgradeTypes.Fire:
        {
          nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameFire) + predictor.GetVisualLevel();
          break;
        }
    }

    //DMG
    float rightX = 0.0f;
    // rightX is where the next marker icon starts. With a bonus it becomes the end of the measured
    // propertyText plus UIScreenOffset; without one it stays 0.
    if(!equipmentBonusDamage.IsZero)
    {

      // Appends the equipment bonus in parentheses, e.g. a bonus of 25 adds "(+25)".
      propertyText.text = propertyText.text + " ^CFE0000FF(+" + MainManager.Instance.WrapBigInteger(equipmentBonusDamage) + ")";
      rightX = propertyText.transform.localPosition.x + propertyText.GetEstimatedMeshBoundsForString(propertyText.text).size.x + Constants.UI.UIScreenOffset;

      // The sword marker appears when the equipped sword affects this row's damage kind or all
      // damage; Poison and Fire rows can show it only through AllDamage.
      if((associatedType == Constants.Gameplay.UpgradeTypes.Hero && equippedSword.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.HeroDamage)) ||
      (associatedType == Constants.Gameplay.UpgradeTypes.Cannon && equippedSword.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.CannonDamage)) ||
      (associatedType == Constants.Gameplay.UpgradeTypes.Snowball && equippedSword.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.SnowDamage)) ||
      (associatedType == Constants.Gameplay.UpgradeTypes.Lightning && equippedSword.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.LightningDamage)) ||
      equippedSword.AffectedPropertiesDictionary.ContainsKey(Constants.Gameplay.EquipmentAffectedPropertyTypes.AllDamage))
      {
        swordIcon.gameObject.SetActive(true);
        swordIcon.SetSprite(MainManager.Instance.GameplayAtlas, "sword_" + equippedSword.SpriteType);
        swordIcon.transform.localPosition = new Vector3(rightX, swordIcon.transform.localPosition.y, swordIcon.transform.localPosition.z);
        // Moves rightX past 1.25 sword widths plus the screen offset, making room for the spear
        // marker.
        rightX = swordIcon.transform.localPosition.x + swordIcon.GetBounds().size.x * 1.25f + Constants.UI.UIScreenOffset;
      }
      else 
      {
        swordIcon.gameObject.SetActive(false);
      }
    }
    else 
    {
      // With no bonus, all three markers are hidden here; the spear and potion blocks below may
      // show them again.
      swordIcon.gameObject.SetActive(false);
      // The spear and potion markers are optional references, so rows without them skip these
      // steps.
      if(spearIcon != null)
      {
        spearIcon.gameObject.SetActive(false);
      }
      if(potionIcon != null)
      {
        potionIcon.gameObject.SetActive(false);
      }
    }

    //SPEAR ICON
    if(spearIcon != null)
    {
      // The spear marker belongs only to the Hero row. Adding its half width first puts its left
      // edge at rightX, since the sprite is placed by its centre.
      if(spearIsActive && associatedType == Constants.Gameplay.UpgradeTypes.Hero)
      {
        rightX += spearIcon.GetBounds().extents.x;
        spearIcon.gameObject.SetActive(true);
        spearIcon.transform.localPosition = new Vector3(rightX, spearIcon.transform.localPosition.y, spearIcon.transform.localPosition.z);
        rightX = spearIcon.transform.localPosition.x + spearIcon.GetBounds().size.x * 5.0f + Constants.UI.UIScreenOffset;
      }
      else 
      {
        spearIcon.gameObject.SetActive(false);
      }
    }

    //COST
    if(targetBuysAreAvailable)
    {
      buyButtonSprite.SetSprite("btn");
      if(!coinSprite.gameObject.activeSelf)
      {
        coinSprite.gameObject.SetActive(true);
      }
      coinSprite.SetSprite("coin");
      if(!costText.gameObject.activeSelf)
      {
        costText.gameObject.SetActive(true);
      }
      costText.text = "^CF8E244FF" + MainManager.Instance.WrapBigInteger(predictor.GetTargetCost());
      //positions considering two strings are displayed
      propertyImprovedByText.transform.localPosition = new Vector3(propertyImprovedByText.transform.localPosition.x, -0.3f, propertyImprovedByText.transform.localPosition.z);
    }
    else 
    {
      buyButtonSprite.SetSprite("btnUnavailable");
      if(isMaxLevel)
      {
        if(costText.gameObject.activeSelf)
        {
          costText.gameObject.SetActive(false);
        }
        if(coinSprite.gameObject.activeSelf)
        {
          coinSprite.gameObject.SetActive(false);
        }
        propertyImprovedByText.transform.localPosition = new Vector3(propertyImprovedByText.transform.localPosition.x, -0.05f, propertyImprovedByText.transform.localPosition.z);
      }
      else 
      {
        if(!coinSprite.gameObject.activeSelf)
        {
          coinSprite.gameObject.SetActive(true);
        }
        coinSprite.SetSprite("coinUnavailable");
        if(!costText.gameObject.activeSelf)
        {
          costText.gameObject.SetActive(true);
        }
        costText.text = "^CFFFFFFFF" + MainManager.Instance.WrapBigInteger(predictor.GetTargetCost());
        //positions considering two strings are displayed
        propertyImprovedByText.transform.localPosition = new Vector3(propertyImprovedByText.transform.localPosition.x, -0.3f, propertyImprovedByText.transform.localPosition.z);
      }
    }
    // Keeps the coin just left of the cost string: cost x minus half the measured text width minus
    // half the coin width, so a longer cost pushes the coin further left.
    coinSprite.transform.localPosition = new Vector3(costText.transform.localPosition.x - costText.GetEstimatedMeshBoundsForString(costText.text).extents.x - coinSprite.GetBounds().extents.x, coinSprite.transform.localPosition.y, coinSprite.transform.localPosition.z);

    //BUY BUTTON
    if(buyButton.enabled != targetBuysAreAvailable)
    {
      buyButton.enabled = targetBuysAreAvailable;
    }

    //POTIONS
    if(potionIcon != null)
    {
      // The potion marker is placed last in the chain, so rightX is not advanced after it.
      if(damagePotionIsActive)
      {
        rightX += potionIcon.GetBounds().extents.x;
        potionIcon.gameObject.SetActive(true);
        potionIcon.transform.localPosition = new Vector3(rightX, potionIcon.transform.localPosition.y, potionIcon.transform.localPosition.z);
      }
      else 
      {
        potionIcon.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Stroke and flare are pooled sprites parented to the buy button and returned to the pool in
  /// each sequence's OnComplete. SetUpdate(true) runs the tweens independently of Time.timeScale.
  /// The shared "upgrBuyFX" id lets OnDisable complete them all at once.
  /// </summary>
  public void PlayBuyFX()
  {
    tk2dSprite strokeSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
    strokeSprite.SetSprite(MainManager.Instance.UIAtlas2, "upgradeBtnStroke");
    strokeSprite.scale = new Vector3(2.0f, 2.0f, 1.0f);
    strokeSprite.transform.parent = buyButton.transform;
    strokeSprite.transform.localPosition = -Vector3.forward;
    Sequence strokeSeq = DOTween.Sequence();
    // Stroke fades to transparent over 0.3 s while its transform scale tweens to (1.5, 2, 1).
    strokeSeq.Insert(0.0f, DOTween.ToAlpha(() => strokeSprite.color, (Color newColor) => strokeSprite.color = newColor, 0.0f, 0.3f));
    strokeSeq.Insert(0.0f, strokeSprite.transform.DOScale(new Vector3(1.5f, 2.0f, 1.0f), 0.3f));
    strokeSeq.OnComplete(() => 
    {
      MainManager.Instance.Pool.FinishUsingSprite(strokeSprite);
    });
    strokeSeq.SetUpdate(true);
    strokeSeq.SetId("upgrBuyFX");

    tk2dSprite flareSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
    flareSprite.SetSprite(MainManager.Instance.UIAtlas, "flareNoRetina");
    flareSprite.scale = new Vector3(3.0f, 3.0f, 1.0f);
    flareSprite.transform.parent = buyButton.transform;
    flareSprite.transform.localPosition = Vector3.forward * 0.01f;
    flareSprite.color = new Color(1, 1, 1, 0);
    Sequence flareSeq = DOTween.Sequence();
    flareSeq.Insert(0.0f, flareSprite.transform.DORotate(-Vector3.forward * 30.0f, 0.3f, RotateMode.WorldAxisAdd).SetSpeedBased(true));
    // Flare fades in over the first 0.15 s and out over the next 0.15 s, so it is fully visible at
    // the midpoint.
    flareSeq.Insert(0.0f, DOTween.ToAlpha(() => flareSprite.color, (Color newColor) => flareSprite.color = newColor, 1.0f, 0.15f));
    flareSeq.Insert(0.15f, DOTween.ToAlpha(() => flareSprite.color, (Color newColor) => flareSprite.color = newColor, 0.0f, 0.15f));
    flareSeq.OnComplete(() => 
    {
      MainManager.Instance.Pool.FinishUsingSprite(flareSprite);
    });
    flareSeq.SetUpdate(true);
    flareSeq.SetId("upgrBuyFX");

    // Releases any particles still playing from an earlier purchase before taking new ones, so the
    // field never loses track of a live set.
    if(buyParticlesFX != null)
    {
      RemoveBuyParticles(buyParticlesFX);
    }
    buyParticlesFX = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.UpgradeButton).GetComponent<ParticlesExtension>();
    buyParticlesFX.transform.parent = buyButton.transform;
    buyParticlesFX.transform.localPosition = -Vector3.forward;
    buyParticlesFX.transform.localRotation = Quaternion.AngleAxis(90, Vector3.forward);
    // When emission ends, the particles call RemoveBuyParticles, which returns them to the pool.
    buyParticlesFX.SetOnEmitCompletedCallback(RemoveBuyParticles);
  }

  private void RemoveBuyParticles(ParticlesExtension target)
  {
    // Clears the callback first so a recycled particle object cannot call back into this item,
    // then returns the particles and clears the field.
    target.SetOnEmitCompletedCallback(null);
    MainManager.Instance.Pool.FinishUsingParticles(target.Particles, true);
    buyParticlesFX = null;
  }

  private void OnDisable()
  {
    // The MainManager check covers disables that happen after the manager is gone. The cleanup is
    // scheduled through FrameDelayedCall under a key unique to this instance.
    if(MainManager.Instance != null)
    {
      MainManager.Instance.FrameDelayedCall("upgIt" + GetHashCode(), () =>
      {
        // Completing by id runs each sequence's OnComplete, returning the stroke and flare sprites
        // to the pool. The id is shared, so this finishes every row's buy effects, not just this
        // row's.
        DOTween.Complete("upgrBuyFX");
        if(buyParticlesFX != null)
        {
          RemoveBuyParticles(buyParticlesFX);
        }
      }, MainManager.DelayedCallStopMode.Kill);
    }
  }

  public Vector3 GetBuyButtonTutorialLocalPosition()
  {
    // Bottom-centre of the buy button in row-local space: its position lowered by the sprite's
    // half height.
    return buyButton.transform.localPosition - Vector3.up * buyButtonSprite.GetBounds().extents.y;
  }

  public Vector3 GetIconInitialCenterLocalPosition()
  {
    // Same x that Init targets for the icon's visual centre, before subtracting the bounds offset,
    // and y 0.
    return new Vector3(MainManager.Instance.GlobalCameraRect.xMin + 0.64f + backgroundSprite.GetBounds().size.x * 0.025f, 0, iconSprite.transform.localPosition.z);
  }

  public Bounds GetBounds()
  {
    // The row's bounds are those of its stretched background.
    return backgroundSprite.GetBounds();
  }
}
