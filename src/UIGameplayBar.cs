/*
 * Lays out and drives the bottom gameplay HUD: the row of section buttons (upgrades, in-apps,
 * equipment, potions, artefacts, dragons), two rows of powerup cooldown buttons, a RapidSlash
 * button above them and an auto-tap helper button under the cave sprite. Init must run first: it
 * builds the powerup lookup, places every fixed button from the camera rectangle and computes the
 * row heights that later layout calls reuse. InitPowerupButtons then fills the top and bottom row
 * lists, and SetNextPowerupData appends the locked next-powerup button to its row so spacing
 * always counts it. The other public setters are called repeatedly by game logic to toggle lock
 * sprites, exclamation markers, progress bars and one-shot tween effects, most of them pooled
 * sprites returned to the pool when their tween ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using ScottGarland;
using UnityEngine;

public class UIGameplayBar : MonoBehaviour
{
    /// <summary>
    /// Inspector-assigned powerup buttons; each one's AssociatedType becomes its key in the lookup,
    /// so two buttons with the same type make Dictionary.Add throw.
    /// </summary>
    [SerializeField] private List<CooldownButton> powerupButtonValues;
    /// <summary>
    /// Lookup built once, either here lazily or in Init; either path also calls Init on every
    /// button exactly once, because the build only happens while this field is null.
    /// </summary>
    private Dictionary<Constants.Gameplay.PowerupTypes, CooldownButton> powerupButtonsDictionary;
    /// <summary>
    /// Lazy accessor used where the lookup may be needed before Init has run; builds the dictionary
    /// on first access and initialises each button.
    /// </summary>
    public Dictionary<Constants.Gameplay.PowerupTypes, CooldownButton> PowerupButtonsDictionary
    {
        get
        {
            if (this.powerupButtonsDictionary == null)
            {
                this.powerupButtonsDictionary = new Dictionary<Constants.Gameplay.PowerupTypes, CooldownButton>();
                for (int i = 0; i < this.powerupButtonValues.Count; i++)
                {
                    this.powerupButtonsDictionary.Add(this.powerupButtonValues[i].AssociatedType, this.powerupButtonValues[i]);
                    this.powerupButtonValues[i].Init();
                }
            }
            return this.powerupButtonsDictionary;
        }
    }
    [SerializeField] private Transform nextPowerupButtonSkullsContainer;
    /// <summary>
    /// Gives the skulls container only while a next powerup is being shown; when
    /// nextPowerupDisplayed is null it returns null, so callers must handle null.
    /// </summary>
    public Transform NextPowerupButtonSkullsContainer
    {
        get
        {
            if (this.nextPowerupDisplayed != null)
            {
                return this.nextPowerupButtonSkullsContainer;
            }
            else
            {
                return null;
            }
        }
    }
    [SerializeField] private tk2dSprite nextPowerupButtonRipSprite;
    [SerializeField] private tk2dTextMesh nextPowerupButtonRipText;
    [SerializeField] private tk2dSprite unlockingFlareSprite;
    /// <summary>
    /// Flare tween started by UnlockUnlockable; non-null only between that call and
    /// UnlockUnlockableCompleted, which CleanUpAndGetIfSequencesWereRunning relies on.
    /// </summary>
    private Sequence unlockingFlareSequence;
    [SerializeField] private tk2dSprite bottomButtonsUnderlaySprite;
    [SerializeField] private tk2dUIItem upgradesButton;
    public tk2dUIItem UpgradesButton
    {
        get
        {
            return this.upgradesButton;
        }
    }
    [SerializeField] private tk2dSprite upgradesButtonSprite;
    [SerializeField] private RandomlyMovingRotatingObject upgradesButtonFXController;
    [SerializeField] private AuraController upgradesButtonAura;
    [SerializeField] private tk2dSprite upgradesExclamation;

    [SerializeField] private tk2dUIItem dragonsButton;
    public tk2dUIItem DragonsButton
    {
        get
        {
            return this.dragonsButton;
        }
    }
    [SerializeField] private tk2dSprite dragonsButtonSprite;
    /// <summary>
    /// -1 marks "not captured yet"; SetDragonsIcon stores the sprite id present on its first call
    /// so the default icon can be restored later.
    /// </summary>
    private int dragonsButtonDefaultSpriteId = -1;
    [SerializeField] private tk2dSprite dragonsExclamation;
    [SerializeField] private CooldownBar dragonUnlockBar;
    
    [SerializeField] private tk2dUIItem equipmentButton;
    public tk2dUIItem EquipmentButton
    {
        get
        {
            return this.equipmentButton;
        }
    }
    [SerializeField] private tk2dSprite equipmentButtonSprite;
    [SerializeField] private tk2dSprite newEquipmentSprite;
    [SerializeField] private tk2dSprite equipmentFlareSprite;
    [SerializeField] private CooldownBar newEquipmentBar;
    [SerializeField] private tk2dUIItem potionButton;
    public tk2dUIItem PotionButton
    {
        get
        {
            return this.potionButton;
        }
    }
    [SerializeField] private tk2dSprite potionButtonSprite;
    [SerializeField] private tk2dSprite potionsFlareSprite;
    [SerializeField] private tk2dSprite newPotionSprite;
    [SerializeField] private CooldownBar potionsResearchBar;
    [SerializeField] private GameObject potionsResearchParticles;
    [SerializeField] private tk2dUIItem inAppsButton;
    public tk2dUIItem InAppsButton
    {
        get
        {
            return this.inAppsButton;
        }
    }
    [SerializeField] private tk2dSprite inAppsExclamationSprite;
    [SerializeField] private tk2dUIItem _artefactsButton;
    public tk2dUIItem ArtefactsButton
    {
        get
        {
            return this._artefactsButton;
        }
    }
    [SerializeField] private tk2dSprite _newArtefactsSprite;
    [SerializeField] private tk2dSprite _artefactsFlareSprite;
    [SerializeField] private tk2dUIItem autoTapHelperButton;
    public tk2dUIItem AutoTapHelperButton
    {
        get
        {
            return this.autoTapHelperButton;
        }
    }
    [SerializeField] private tk2dSprite autoTapHelperButtonSprite;
    [SerializeField] private tk2dTextMesh autoTapHelperButtonText;
    [SerializeField] private ScrollWithText autoTapHelperButtonScroll;
    [SerializeField] private tk2dSprite upgradesButtonLockedSprite;
    [SerializeField] private tk2dSprite inAppsButtonLockedSprite;
    [SerializeField] private tk2dSprite potionsButtonLockedSprite;
    [SerializeField] private tk2dSprite equipmentButtonLockedSprite;
    [SerializeField] private tk2dSprite dragonsButtonLockedSprite;
    [SerializeField] private tk2dSprite artefactsButtonLockedSprite;
    [SerializeField] private DemoTutorialWithText _tapTutorial;
    /// <summary>
    /// Buttons laid out in the top row, in the order they were added; includes the locked
    /// next-powerup button when it belongs to this row.
    /// </summary>
    private List<CooldownButton> unlockedTopRowPowerupButtons;
    /// <summary>
    /// Horizontal step between neighbouring top-row buttons, recomputed whenever the row's count
    /// changes.
    /// </summary>
    private float powerupButtonsTopRowXInterval;
    /// <summary>
    /// Shared y of the top row, fixed in Init; the bottom row and the RapidSlash button are placed
    /// relative to it.
    /// </summary>
    private float powerupButtonsTopRowY;
    private List<CooldownButton> unlockedBottomRowPowerupButtons;
    private float powerupButtonsBottomRowXInterval;
    private float powerupButtonsBottomRowY;
    /// <summary>
    /// Powerup currently shown as "next to unlock"; null means none is shown and the skulls
    /// container is hidden.
    /// </summary>
    private Constants.Gameplay.PowerupTypes? nextPowerupDisplayed;
    /// <summary>
    /// Remaining count until the shown powerup unlocks; decremented per boss kill and shown plus
    /// one by SetRipText.
    /// </summary>
    private int nextPowerupIsUnlockedIn;
    /// <summary>
    /// Last value passed to SetCannonToBossDamageMultiplier; reused whenever the Cannon description
    /// is rebuilt.
    /// </summary>
    private float cannonToBossDamageMultiplierDisplayed;

    /// <summary>
    /// Positions every fixed HUD element from MainManager's camera rectangle and the cave sprite;
    /// must precede InitPowerupButtons, which needs the row lists created here.
    /// </summary>
    public void Init(tk2dTiledSprite treasureHorseCave, bool demoMode)
    {
        // Same build as the PowerupButtonsDictionary getter; skipped if the getter already ran, so
        // buttons are never initialised twice.
        if (this.powerupButtonsDictionary == null)
        {
            this.powerupButtonsDictionary = new Dictionary<Constants.Gameplay.PowerupTypes, CooldownButton>();
            for (int i = 0; i < this.powerupButtonValues.Count; i++)
            {
                this.powerupButtonsDictionary.Add(this.powerupButtonValues[i].AssociatedType, this.powerupButtonValues[i]);
                this.powerupButtonValues[i].Init();
            }
        }

        this.unlockedTopRowPowerupButtons = new List<CooldownButton>();
        this.unlockedBottomRowPowerupButtons = new List<CooldownButton>();
        this.unlockingFlareSprite.gameObject.SetActive(false);
        // Set static absolute positions according to the Camera Rectangle
        this.upgradesButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + this.upgradesButtonSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMin + this.upgradesButtonSprite.GetBounds().extents.y + Constants.UI.UIScreenOffset, this.upgradesButton.transform.position.z);
        // Dragons button mirrors the upgrades button at the right edge and shares its y, so the
        // two outer buttons frame the row.
        this.dragonsButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - this.dragonsButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset, this.upgradesButton.transform.position.y, this.dragonsButton.transform.position.z);
        // Equal gap so the four middle buttons (all sized like the potion sprite) plus five gaps
        // fill the space between the outer buttons. Example: upgrades at x=-4 and dragons at x=4,
        // both half-width 1, potion width 1: (8-1-1-4)/5 = 0.4.
        float buttonsInterval = (Mathf.Abs(this.dragonsButton.transform.position.x - this.upgradesButton.transform.position.x) - this.dragonsButtonSprite.GetBounds().extents.x - this.upgradesButtonSprite.GetBounds().extents.x - 4f * this.potionButtonSprite.GetBounds().size.x) / 5f;
        // First middle button sits one gap right of the upgrades edge; with the numbers above:
        // -4+1+0.4+0.5 = -2.1, giving equipment -0.7, potions 0.7 and artefacts 2.1, leaving a 0.4
        // gap before dragons.
        this.InAppsButton.transform.position = new Vector3(this.upgradesButton.transform.position.x + this.upgradesButtonSprite.GetBounds().extents.x + buttonsInterval + this.potionButtonSprite.GetBounds().extents.x, MainManager.Instance.GlobalCameraRect.yMin + this.potionButtonSprite.GetBounds().extents.y + Constants.UI.UIScreenOffset, this.InAppsButton.transform.position.z);
        this.equipmentButton.transform.position = new Vector3(this.InAppsButton.transform.position.x + buttonsInterval + potionButtonSprite.GetBounds().size.x, this.InAppsButton.transform.position.y, this.equipmentButton.transform.position.z);
        this.PotionButton.transform.position = new Vector3(this.equipmentButton.transform.position.x + buttonsInterval + potionButtonSprite.GetBounds().size.x, this.InAppsButton.transform.position.y, this.PotionButton.transform.position.z);
        this.ArtefactsButton.transform.position = new Vector3(this.potionButton.transform.position.x + buttonsInterval + potionButtonSprite.GetBounds().size.x, this.InAppsButton.transform.position.y, this.ArtefactsButton.transform.position.z);
        // Text must be set before the next line, because GetTotalWidth depends on it when centring
        // the scroll against the left screen edge.
        this.autoTapHelperButtonScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.AutoTapHelperName));
        // Hangs the auto-tap button just under the cave sprite; dimensions.y is divided by 100 to
        // convert the tiled sprite's dimensions into world units here.
        this.autoTapHelperButton.transform.position = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + this.autoTapHelperButtonScroll.GetTotalWidth() * 0.5f, treasureHorseCave.transform.position.y - treasureHorseCave.dimensions.y / 100f - this.autoTapHelperButtonSprite.GetBounds().extents.y, this.autoTapHelperButton.transform.position.z);
        this.bottomButtonsUnderlaySprite.transform.position = new Vector3(0f, this.upgradesButton.transform.position.y - this.bottomButtonsUnderlaySprite.GetBounds().extents.y * 0.1f, this.bottomButtonsUnderlaySprite.transform.position.z);
        // Stretches the underlay to the screen width but keeps the factor between 1 and 3, so it
        // never shrinks below its art size or grows past triple.
        float underlayScale = Mathf.Clamp(MainManager.Instance.GlobalCameraRect.size.x / this.bottomButtonsUnderlaySprite.GetBounds().size.x, 1f, 3f);
        this.bottomButtonsUnderlaySprite.scale = new Vector3(underlayScale, underlayScale, 1f);
        // Top powerup row sits midway between the underlay's top edge and the cave's lower edge
        // (cave y minus its height).
        this.powerupButtonsTopRowY = (this.bottomButtonsUnderlaySprite.transform.position.y + this.bottomButtonsUnderlaySprite.GetBounds().extents.y + treasureHorseCave.transform.position.y - treasureHorseCave.GetBounds().size.y) / 2f;
        // Bottom row goes one Cannon button height plus two screen offsets below the top row;
        // requires a Cannon button in powerupButtonValues or the lookup throws.
        this.powerupButtonsBottomRowY = this.powerupButtonsTopRowY - this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.y - Constants.UI.UIScreenOffset * 2f;
        
        // Locked placeholders copy the final positions so toggling between a button and its locked
        // sprite shows no shift.
        this.upgradesButtonLockedSprite.transform.position = this.UpgradesButton.transform.position;
        this.inAppsButtonLockedSprite.transform.position = this.InAppsButton.transform.position;
        this.potionsButtonLockedSprite.transform.position = this.PotionButton.transform.position;
        this.equipmentButtonLockedSprite.transform.position = this.EquipmentButton.transform.position;
        this.dragonsButtonLockedSprite.transform.position = this.DragonsButton.transform.position;
        this.artefactsButtonLockedSprite.transform.position = this.ArtefactsButton.transform.position;
        
        // Demo mode moves the underlay and every section button and locked sprite one full screen
        // height below the camera's bottom, out of view, after layout has been computed.
        if (demoMode == true)
        {
            this.bottomButtonsUnderlaySprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, this.bottomButtonsUnderlaySprite.transform.position.z);

            this.upgradesButton.transform.position = this.upgradesButtonLockedSprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, this.upgradesButtonLockedSprite.transform.position.z);
            this.inAppsButton.transform.position = this.inAppsButtonLockedSprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, this.inAppsButtonLockedSprite.transform.position.z);
            this.potionButton.transform.position = this.potionsButtonLockedSprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, this.potionsButtonLockedSprite.transform.position.z);
            this.equipmentButton.transform.position = this.equipmentButtonLockedSprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, this.equipmentButtonLockedSprite.transform.position.z);
            this.dragonsButton.transform.position = this.dragonsButtonLockedSprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, this.dragonsButtonLockedSprite.transform.position.z);
            this._artefactsButton.transform.position = this.artefactsButtonLockedSprite.transform.position = new Vector3(0f, MainManager.Instance.GlobalCameraRect.yMin - MainManager.Instance.GlobalCameraRect.size.y, this.artefactsButtonLockedSprite.transform.position.z);
        }
    }

    /// <summary>
    /// Defers, by one frame and under a key unique to this instance's hash, the forced completion
    /// of this bar's tagged tweens so effects interrupted by disabling end in their final state.
    /// </summary>
    private void OnDisable()
    {
        if (MainManager.Instance != null)
        {
            MainManager.Instance.FrameDelayedCall("gpbar" + this.GetHashCode().ToString(), () =>
            {
                DOTween.Complete("gameplayBarIngredientCollect", true);
                DOTween.Complete("gameplayBarCooldownsRefill", true);
                DOTween.Complete("gameplayBarMissionAssign", true);
                // Skull tweens are completed with the callbacks flag false, unlike the three ids
                // above which pass true.
                DOTween.Complete("gameplayBarSkullsCollect", false);
            }, MainManager.DelayedCallStopMode.Kill);
        }
    }

    /// <summary>
    /// Rebuilds both powerup rows from scratch: walks the unlock order list so buttons appear in
    /// unlock order, activates and labels unlocked ones, hides the rest, then spaces each row
    /// around x=0. Requires Init to have run.
    /// </summary>
    public void InitPowerupButtons(List<Constants.Gameplay.PowerupTypes> unlockedPowerupsList, int actualMegabossLevel)
    {
        this.unlockedTopRowPowerupButtons.Clear();
        this.unlockedBottomRowPowerupButtons.Clear();
        // Unlockables that are sections or the horse have no powerup button and are skipped; any
        // type not listed in the switch throws with its name as the message.
        foreach (var item in MainManager.Instance.DynamicBalanceData.AllPowerupsUnlockOrderList)
        {
            Constants.Gameplay.PowerupTypes associatePowerup;
            switch (item)
            {
                case Constants.Gameplay.UnlockableTypes.Spear:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Spear;
                    break;
                case Constants.Gameplay.UnlockableTypes.Lightning:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Lightning;
                    break;
                case Constants.Gameplay.UnlockableTypes.Cannon:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Cannon;
                    break;
                case Constants.Gameplay.UnlockableTypes.Snowball:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Snowball;
                    break;
                case Constants.Gameplay.UnlockableTypes.EquipmentSection:
                case Constants.Gameplay.UnlockableTypes.PotionsSection:
                case Constants.Gameplay.UnlockableTypes.Horse:
                    continue;
                case Constants.Gameplay.UnlockableTypes.RapidSlash:
                    associatePowerup = Constants.Gameplay.PowerupTypes.RapidSlash;
                    break;
                case Constants.Gameplay.UnlockableTypes.Poison:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Poison;
                    break;
                case Constants.Gameplay.UnlockableTypes.Bow:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Bow;
                    break;
                case Constants.Gameplay.UnlockableTypes.Fire:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Fire;
                    break;
                case Constants.Gameplay.UnlockableTypes.Freeze:
                    associatePowerup = Constants.Gameplay.PowerupTypes.Freeze;
                    break;
                default:
                    throw new Exception(item.ToString());
            }
            // Throws if the unlock order names a powerup with no button assigned in
            // powerupButtonValues.
            var targetButton = this.powerupButtonsDictionary[associatePowerup];
            if (unlockedPowerupsList.Contains(associatePowerup))
            {
                targetButton.gameObject.SetActive(true);
                targetButton.IsUnlocked = true;
                // Only four kinds get a description: Spear fixed at 2x tap damage, Cannon from the
                // stored multiplier, Bow from the balance arrow multiplier, Snowball and Freeze a
                // boss-only note; the others keep whatever text they already have.
                switch (associatePowerup)
                {
                    case Constants.Gameplay.PowerupTypes.Spear:
                        targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XTapDamage, 2.ToString()));
                        break;

                    case Constants.Gameplay.PowerupTypes.Cannon:
                        // "#.#" keeps at most one decimal, e.g. a multiplier of 2.5 is shown as
                        // "2.5".
                        targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XToBoss, this.cannonToBossDamageMultiplierDisplayed.ToString("#.#")));
                        break;

                    case Constants.Gameplay.PowerupTypes.Bow:
                        targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XTapDamage, MainManager.Instance.DynamicBalanceData.ArrowDamageMultiplier.ToString()));
                        break;

                    case Constants.Gameplay.PowerupTypes.Snowball:
                    case Constants.Gameplay.PowerupTypes.Freeze:
                        targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BossOnly));
                        break;
                }
                // Spear, Lightning, Poison, Fire and Bow form the bottom row; Snowball, Cannon and
                // Freeze the top row; RapidSlash stands alone centred above the top row.
                if (associatePowerup == Constants.Gameplay.PowerupTypes.Spear || associatePowerup == Constants.Gameplay.PowerupTypes.Lightning || associatePowerup == Constants.Gameplay.PowerupTypes.Poison || associatePowerup == Constants.Gameplay.PowerupTypes.Fire || associatePowerup == Constants.Gameplay.PowerupTypes.Bow)
                {
                    this.unlockedBottomRowPowerupButtons.Add(targetButton);
                }
                else if (associatePowerup == Constants.Gameplay.PowerupTypes.Snowball || associatePowerup == Constants.Gameplay.PowerupTypes.Cannon || associatePowerup == Constants.Gameplay.PowerupTypes.Freeze)
                {
                    this.unlockedTopRowPowerupButtons.Add(targetButton);
                }
                else if (associatePowerup == Constants.Gameplay.PowerupTypes.RapidSlash)
                {
                    targetButton.transform.position = new Vector3(0f, powerupButtonsTopRowY + this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.y + Constants.UI.UIScreenOffset * 2f, targetButton.transform.position.z);
                }
            }
            else
            {
                targetButton.gameObject.SetActive(false);
            }
        }
        // Intervals must be recomputed before positioning because they depend on the row counts
        // just filled.
        this.RecalculatePowerupButtonsTopRowInterval();
        this.RecalculatePowerupButtonsBottomRowInterval();
        // Example: three top-row buttons with interval 1.5 land at x = -1.5, 0 and 1.5, centred on
        // x=0.
        for (int i = 0; i < this.unlockedTopRowPowerupButtons.Count; i++)
        {
            this.unlockedTopRowPowerupButtons[i].transform.position = new Vector3(this.GetPowerupButtonsTopRowX(i), this.powerupButtonsTopRowY, this.unlockedTopRowPowerupButtons[i].transform.position.z);
        }
        for (int i = 0; i < this.unlockedBottomRowPowerupButtons.Count; i++)
        {
            this.unlockedBottomRowPowerupButtons[i].transform.position = new Vector3(this.GetPowerupButtonsBottomRowX(i), this.powerupButtonsBottomRowY, this.unlockedBottomRowPowerupButtons[i].transform.position.z);
        }
        // Places RapidSlash above the top row by one Cannon height plus two offsets, whether or
        // not it is unlocked.
        this.PowerupButtonsDictionary[Constants.Gameplay.PowerupTypes.RapidSlash].transform.position = new Vector3(0f, powerupButtonsTopRowY + this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.y + Constants.UI.UIScreenOffset * 2f, this.PowerupButtonsDictionary[Constants.Gameplay.PowerupTypes.RapidSlash].transform.position.z);
    }

    /// <summary>
    /// Shows the locked "next powerup" button with a skull counter. On the initial call it is
    /// placed instantly; on later calls nothing happens unless the powerup changed, and then the
    /// new button scales in while its row-mates slide to their new spacing.
    /// </summary>
    public void SetNextPowerupData(Constants.Gameplay.PowerupTypes? nextPowerup, int nextPowerupUnlocksIn, bool initialCall)
    {
        if (initialCall == true)
        {
            this.nextPowerupDisplayed = nextPowerup;
            this.nextPowerupIsUnlockedIn = nextPowerupUnlocksIn;
            // Skull container is visible only when there is a next powerup; completing its tween
            // id finishes any skull flight still running from SetNextPowerupDataAfterBossKilled.
            this.nextPowerupButtonSkullsContainer.gameObject.SetActive(this.nextPowerupDisplayed != null);
            DOTween.Complete("nextpoweruptargetskullfx", true);
            if (this.nextPowerupDisplayed != null)
            {
                CooldownButton targetButton = this.powerupButtonsDictionary[this.nextPowerupDisplayed.Value];
                targetButton.gameObject.SetActive(true);
                // Activated but kept locked, so it shows in the row ahead of its unlock.
                targetButton.IsUnlocked = false;
                // The locked button joins its row list, so the row's spacing and later
                // InitPowerupButtons-free updates count it as a member.
                if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Spear || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Lightning || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Poison || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Fire || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Bow)
                {
                    this.unlockedBottomRowPowerupButtons.Add(targetButton);
                }
                else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Snowball || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Cannon || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Freeze)
                {
                    this.unlockedTopRowPowerupButtons.Add(targetButton);
                }
                else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.RapidSlash)
                {
                    targetButton.transform.position = new Vector3(0f, this.powerupButtonsTopRowY + this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.y + Constants.UI.UIScreenOffset * 2f, targetButton.transform.position.z);
                }
                this.RecalculatePowerupButtonsTopRowInterval();
                this.RecalculatePowerupButtonsBottomRowInterval();
                if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Spear || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Lightning || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Poison || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Fire || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Bow)
                {
                    for (int i = 0; i < this.unlockedBottomRowPowerupButtons.Count; i++)
                    {
                        this.unlockedBottomRowPowerupButtons[i].transform.localPosition = new Vector3(this.GetPowerupButtonsBottomRowX(i), this.powerupButtonsBottomRowY, this.unlockedBottomRowPowerupButtons[i].transform.localPosition.z);
                    }
                }
                else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Snowball || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Cannon || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Freeze)
                {
                    for (int i = 0; i < this.unlockedTopRowPowerupButtons.Count; i++)
                    {
                        this.unlockedTopRowPowerupButtons[i].transform.localPosition = new Vector3(this.GetPowerupButtonsTopRowX(i), this.powerupButtonsTopRowY, this.unlockedTopRowPowerupButtons[i].transform.localPosition.z);
                    }
                }
                else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.RapidSlash)
                {
                    targetButton.transform.position = new Vector3(0f, this.powerupButtonsTopRowY + this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.y + Constants.UI.UIScreenOffset * 2f, targetButton.transform.position.z);
                }
                // Reparents the skulls under the target button so they move and scale with it;
                // -0.5 z keeps them in front of the button.
                this.nextPowerupButtonSkullsContainer.parent = targetButton.transform;
                this.nextPowerupButtonSkullsContainer.localPosition = new Vector3(0f, 0f, -0.5f);
                this.SetRipText();
            }
        }
        else
        {
            // Non-initial calls with an unchanged powerup do nothing, so neither the stored count
            // nor the rip text is refreshed by them.
            if (this.nextPowerupDisplayed != nextPowerup)
            {
                this.nextPowerupDisplayed = nextPowerup;
                this.nextPowerupIsUnlockedIn = nextPowerupUnlocksIn;
                this.nextPowerupButtonSkullsContainer.gameObject.SetActive(this.nextPowerupDisplayed != null);
                DOTween.Complete("nextpoweruptargetskullfx", true);
                if (this.nextPowerupDisplayed != null)
                {
                    CooldownButton targetButton = this.powerupButtonsDictionary[this.nextPowerupDisplayed.Value];
                    targetButton.gameObject.SetActive(true);
                    targetButton.IsUnlocked = false;
                    // Starts from zero scale so the DOScale below grows the new button into view
                    // over one second.
                    targetButton.transform.localScale = new Vector3(0f, 0f, targetButton.transform.localScale.z);
                    if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Spear || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Lightning || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Poison || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Fire || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Bow)
                    {
                        this.unlockedBottomRowPowerupButtons.Add(targetButton);
                    }
                    else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Snowball || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Cannon || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Freeze)
                    {
                        this.unlockedTopRowPowerupButtons.Add(targetButton);
                    }
                    else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.RapidSlash)
                    {
                        targetButton.transform.position = new Vector3(0f, this.powerupButtonsTopRowY + this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.y + Constants.UI.UIScreenOffset * 2f, targetButton.transform.position.z);
                    }
                    this.RecalculatePowerupButtonsTopRowInterval();
                    this.RecalculatePowerupButtonsBottomRowInterval();
                    if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Spear || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Lightning || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Poison || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Fire || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Bow)
                    {
                        for (int i = 0; i < this.unlockedBottomRowPowerupButtons.Count; i++)
                        {
                            // The last entry is the button just appended: it is placed at its slot
                            // and scaled in, while the earlier ones tween only their x to the
                            // narrower or wider spacing.
                            if (i == unlockedBottomRowPowerupButtons.Count - 1)
                            {
                                this.unlockedBottomRowPowerupButtons[i].transform.localPosition = new Vector3(this.GetPowerupButtonsBottomRowX(i), this.powerupButtonsBottomRowY, this.unlockedBottomRowPowerupButtons[i].transform.localPosition.z);
                                this.unlockedBottomRowPowerupButtons[i].transform.DOScale(new Vector3(1f, 1f, this.unlockedBottomRowPowerupButtons[i].transform.localScale.z), 1f);
                            }
                            else
                            {
                                this.unlockedBottomRowPowerupButtons[i].transform.DOLocalMoveX(this.GetPowerupButtonsBottomRowX(i), 1f);
                            }
                        }
                    }
                    else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Snowball || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Cannon || this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.Freeze)
                    {
                        for (int i = 0; i < this.unlockedTopRowPowerupButtons.Count; i++)
                        {
                            if (i == unlockedTopRowPowerupButtons.Count - 1)
                            {
                                this.unlockedTopRowPowerupButtons[i].transform.localPosition = new Vector3(this.GetPowerupButtonsTopRowX(i), this.powerupButtonsTopRowY, this.unlockedTopRowPowerupButtons[i].transform.localPosition.z);
                                this.unlockedTopRowPowerupButtons[i].transform.DOScale(new Vector3(1f, 1f, this.unlockedTopRowPowerupButtons[i].transform.localScale.z), 1f);
                            }
                            else
                            {
                                this.unlockedTopRowPowerupButtons[i].transform.DOLocalMoveX(this.GetPowerupButtonsTopRowX(i), 1f);
                            }
                        }
                    }
                    else if (this.nextPowerupDisplayed.Value == Constants.Gameplay.PowerupTypes.RapidSlash)
                    {
                        targetButton.transform.position = new Vector3(0f, this.powerupButtonsTopRowY + this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.y + Constants.UI.UIScreenOffset * 2f, targetButton.transform.position.z);
                        targetButton.transform.DOScale(new Vector3(1f, 1f, targetButton.transform.localScale.z), 1f);
                    }
                    this.nextPowerupButtonSkullsContainer.parent = targetButton.transform;
                    this.nextPowerupButtonSkullsContainer.localPosition = new Vector3(0f, 0f, -0.5f);
                    this.SetRipText();
                }
            }
        }
    }

    /// <summary>
    /// Called per boss kill while a next powerup is shown: lowers the remaining count, refreshes
    /// the number, and unless forced to skip animation, flies a pooled copy of the skull upward.
    /// onComplete runs in every branch, after the flight when animated and at once otherwise.
    /// </summary>
    public void SetNextPowerupDataAfterBossKilled(bool forceCompleteAnimations, Action onComplete = null)
    {
        if (this.nextPowerupDisplayed != null)
        {
            // Finishing any previous skull flight first, with callbacks, returns its pooled sprite
            // and fires that call's onComplete before a new one starts.
            DOTween.Complete("nextpoweruptargetskullfx", true);
            this.nextPowerupIsUnlockedIn--;
            this.SetRipText();
            if (forceCompleteAnimations == false)
            {
                // Pooled copy cloned from the rip sprite's parent, position, scale, sprite and
                // colour so it starts exactly on top of the original.
                var skullCopy = MainManager.Instance.Pool.GetNextDynamicSprite();
                skullCopy.transform.parent = this.nextPowerupButtonRipSprite.transform.parent;
                skullCopy.transform.localPosition = this.nextPowerupButtonRipSprite.transform.localPosition;
                skullCopy.transform.localScale = this.nextPowerupButtonRipSprite.transform.localScale;
                skullCopy.SetSprite(this.nextPowerupButtonRipSprite.Collection, this.nextPowerupButtonRipSprite.spriteId);
                skullCopy.color = this.nextPowerupButtonRipSprite.color;
                skullCopy.scale = this.nextPowerupButtonRipSprite.scale;
                Sequence skullSeq = DOTween.Sequence();
                skullSeq.SetId("nextpoweruptargetskullfx");
                // Over one second the copy rises 2 units easing out, fades to zero alpha easing in
                // and grows to 1.5x, then goes back to the pool.
                skullSeq.Insert(0f, skullCopy.transform.DOBlendableLocalMoveBy(Vector3.up * 2f, 1f).SetEase(Ease.OutQuad));
                skullSeq.Insert(0f, DOTween.ToAlpha(() => skullCopy.color, newcolor => skullCopy.color = newcolor, 0f, 1f).SetEase(Ease.InQuad));
                skullSeq.Insert(0f, skullCopy.transform.DOScale(new Vector3(1.5f, 1.5f, 1f), 1f));
                skullSeq.OnComplete(() =>
                {
                    MainManager.Instance.Pool.FinishUsingSprite(skullCopy);
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }
        else
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    /// <summary>
    /// Shows the count plus one, e.g. nextPowerupIsUnlockedIn 2 shows "3". The text is anchored at
    /// the rip sprite's half-width, then the sprite is placed left of the text's estimated width,
    /// so it stays beside numbers of any digit count.
    /// </summary>
    private void SetRipText()
    {
        this.nextPowerupButtonRipText.text = (this.nextPowerupIsUnlockedIn + 1).ToString();
        this.nextPowerupButtonRipText.transform.localPosition = new Vector3(this.nextPowerupButtonRipSprite.GetBounds().extents.x, this.nextPowerupButtonRipText.transform.localPosition.y, this.nextPowerupButtonRipText.transform.localPosition.z);
        this.nextPowerupButtonRipSprite.transform.localPosition = new Vector3(this.nextPowerupButtonRipText.transform.localPosition.x - this.nextPowerupButtonRipText.GetEstimatedMeshBoundsForString(this.nextPowerupButtonRipText.text).extents.x - this.nextPowerupButtonRipSprite.GetBounds().extents.x, this.nextPowerupButtonRipSprite.transform.localPosition.y, this.nextPowerupButtonRipSprite.transform.localPosition.z);
    }

    /// <summary>
    /// Stores the multiplier for later description rebuilds; description scrolling is set from an
    /// approximate comparison of the multiplier against 1 with a 0.001 tolerance, and the text is
    /// rewritten now only if Cannon is already unlocked.
    /// </summary>
    public void SetCannonToBossDamageMultiplier(float cannonToBossDamageMultiplier)
    {
        this.cannonToBossDamageMultiplierDisplayed = cannonToBossDamageMultiplier;
        this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].EnableDescriptionScroll = (Utils.CompareFloatApprox(this.cannonToBossDamageMultiplierDisplayed, 1f, 0.001f) > 0);
        if (this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].IsUnlocked)
        {
            this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XToBoss, this.cannonToBossDamageMultiplierDisplayed.ToString("#.#")));
        }
    }

    /// <summary>
    /// The hand points at the centre of the top powerup row with its caption 1 unit above; force is
    /// handed through to the tutorial's Show or Hide.
    /// </summary>
    public void SetTapTutorialEnabled(bool enableTutorial, bool force = false)
    {
        if (enableTutorial == true)
        {
            this._tapTutorial.Show(new Vector3(0, this.powerupButtonsTopRowY, 0), 45f, MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.TutorialTapOnScreen), new Vector3(0, this.powerupButtonsTopRowY + 1f, 0), force);
        }
        else
        {
            this._tapTutorial.Hide(force);
        }
    }

    /// <summary>
    /// Flies the unlocking flare from startPosition to the unlocked item's button over two seconds,
    /// then UnlockUnlockableCompleted activates the button and calls onCompleteCallback.
    /// </summary>
    public void UnlockUnlockable(Constants.Gameplay.UnlockableTypes type, Vector3 startPosition, Action onCompleteCallback, Vector3? horsePosition = null)
    {
        Vector3 targetButtonPosition = Vector3.zero;
        // Powerup unlockables target their cooldown button; sections target their section button;
        // Horse requires horsePosition, as .Value on null throws. Any other type leaves the target
        // at zero.
        Constants.Gameplay.PowerupTypes? unlockedPowerup = Constants.Gameplay.ConvertUnlockableToPowerup(type);
        if (unlockedPowerup != null)
        {
            // Subtracting 5 along forward lowers z, placing the flare's target in front of the
            // button.
            targetButtonPosition = this.powerupButtonsDictionary[unlockedPowerup.Value].transform.localPosition - Vector3.forward * 5f;
        }
        else if (type == Constants.Gameplay.UnlockableTypes.EquipmentSection)
        {
            targetButtonPosition = this.EquipmentButton.transform.localPosition - Vector3.forward * 5f;
        }
        else if (type == Constants.Gameplay.UnlockableTypes.PotionsSection)
        {
            targetButtonPosition = this.PotionButton.transform.localPosition - Vector3.forward * 5f;
        }
        else if (type == Constants.Gameplay.UnlockableTypes.Horse)
        {
            targetButtonPosition = horsePosition.Value - Vector3.forward * 5f;
        }
        this.unlockingFlareSprite.transform.position = startPosition;
        this.unlockingFlareSprite.scale = new Vector3(1f, 1f, 1f);
        this.unlockingFlareSprite.gameObject.SetActive(true);
        this.unlockingFlareSequence = DOTween.Sequence();
        // Updates independently of Time.timeScale, so the flight also plays while gameplay is
        // paused.
        this.unlockingFlareSequence.SetUpdate(true);
        this.unlockingFlareSequence.Insert(0f, this.unlockingFlareSprite.transform.DOLocalPath(new Vector3[2] { new Vector3(0f, 0f, startPosition.z), new Vector3(targetButtonPosition.x, targetButtonPosition.y, startPosition.z) }, 2f, PathType.CatmullRom, PathMode.Ignore, 5, Color.red).SetEase(Ease.InOutSine));
        // Random.Range with ints excludes the maximum, so the flare adds between 179 and 539
        // degrees of clockwise world rotation.
        this.unlockingFlareSequence.Insert(0f, this.unlockingFlareSprite.transform.DORotate(new Vector3(0f, 0f, (float)UnityEngine.Random.Range(-539, -179)), 2f, RotateMode.WorldAxisAdd).SetEase(Ease.Linear));
        // Scale rises from 1 to 2 in the first second and the insert at 1f brings it back to 1 in
        // the second, matching the 2-second path.
        this.unlockingFlareSequence.Insert(0f, DOTween.To(() => this.unlockingFlareSprite.scale, param => this.unlockingFlareSprite.scale = param, new Vector3(2f, 2f, 1f), 1f));
        this.unlockingFlareSequence.Insert(1f, DOTween.To(() => this.unlockingFlareSprite.scale, param => this.unlockingFlareSprite.scale = param, new Vector3(1f, 1f, 1f), 1f));
        this.unlockingFlareSequence.OnComplete(() => { this.UnlockUnlockableCompleted(type, onCompleteCallback); });
    }

    /// <summary>
    /// Finishes an unlock: activates and unlocks the powerup button with the same descriptions
    /// InitPowerupButtons uses, hides the flare, invokes the callback (which must not be null) and
    /// clears the sequence field.
    /// </summary>
    private void UnlockUnlockableCompleted(Constants.Gameplay.UnlockableTypes type, Action onCompleteCallback)
    {
        Constants.Gameplay.PowerupTypes? unlockedPowerup = Constants.Gameplay.ConvertUnlockableToPowerup(type);
        if (unlockedPowerup != null)
        {
            // Uses the lazy property so the lookup exists even if this runs before Init has built
            // it.
            CooldownButton targetButton = this.PowerupButtonsDictionary[unlockedPowerup.Value];
            targetButton.gameObject.SetActive(true);
            targetButton.IsUnlocked = true;

            switch (unlockedPowerup)
            {
                case Constants.Gameplay.PowerupTypes.Spear:
                    targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XTapDamage, 2.ToString()));
                    break;

                case Constants.Gameplay.PowerupTypes.Cannon:
                    targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XToBoss, this.cannonToBossDamageMultiplierDisplayed.ToString("#.#")));
                    break;

                case Constants.Gameplay.PowerupTypes.Bow:
                    targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XTapDamage,MainManager.Instance.DynamicBalanceData.ArrowDamageMultiplier.ToString()));
                    break;

                case Constants.Gameplay.PowerupTypes.Snowball:
                case Constants.Gameplay.PowerupTypes.Freeze:
                    targetButton.SetDescriptionText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.BossOnly));
                    break;
            }
        }
        this.unlockingFlareSprite.gameObject.SetActive(false);
        onCompleteCallback();
        this.unlockingFlareSequence = null;
    }

    /// <summary>
    /// Reports whether the flare flight was still playing, read before forcing the sequence to its
    /// end; returns false when no flight has been started or the last one already finished.
    /// </summary>
    public bool CleanUpAndGetIfSequencesWereRunning()
    {
        if (this.unlockingFlareSequence != null)
        {
            var answer = this.unlockingFlareSequence.IsPlaying();

            this.unlockingFlareSequence.Complete();

            return answer;
        }
        return false;
    }

    /// <summary>
    /// Centres the row on x=0: index 0 sits (count-1)/2 steps left. Example: count 4, interval 2
    /// gives -3, -1, 1, 3.
    /// </summary>
    private float GetPowerupButtonsTopRowX(int index)
    {
        return (-(this.unlockedTopRowPowerupButtons.Count - 1) / 2f + index) * this.powerupButtonsTopRowXInterval;
    }

    private float GetPowerupButtonsBottomRowX(int index)
    {
        return (-(this.unlockedBottomRowPowerupButtons.Count - 1) / 2f + index) * this.powerupButtonsBottomRowXInterval;
    }

    private void RecalculatePowerupButtonsTopRowInterval()
    {
        // Space available across the screen, minus both screen offsets and one Spear button width,
        // split into count-1 steps (divisor 1 for one or zero buttons), clamped between one and
        // one and a half Spear widths. Example: width 10, offset 0.5, half-width 0.5 gives 8; five
        // buttons give 8/4=2, clamped to 1.5.
        this.powerupButtonsTopRowXInterval = Mathf.Clamp((MainManager.Instance.GlobalCameraRect.size.x - Constants.UI.UIScreenOffset * 2f - this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Spear].GetBounds().extents.x * 2f) / ((this.unlockedTopRowPowerupButtons.Count - 1) == 0 ? 1 : (this.unlockedTopRowPowerupButtons.Count - 1)), this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Spear].GetBounds().size.x, this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Spear].GetBounds().size.x * 1.5f);
    }

    private void RecalculatePowerupButtonsBottomRowInterval()
    {
        // Same rule as the top row, measured with the Cannon button's bounds and the bottom row's
        // count.
        this.powerupButtonsBottomRowXInterval = Mathf.Clamp((MainManager.Instance.GlobalCameraRect.size.x - Constants.UI.UIScreenOffset * 2f - this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().extents.x * 2f) / ((this.unlockedBottomRowPowerupButtons.Count - 1) == 0 ? 1 : (this.unlockedBottomRowPowerupButtons.Count - 1)), this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.x, this.powerupButtonsDictionary[Constants.Gameplay.PowerupTypes.Cannon].GetBounds().size.x * 1.5f);
    }

    public void SetUpgradesIcon(bool atLeastOneUpgradeAvailable)
    {
        // Swaps between two named sprites in the button's collection depending on whether any
        // upgrade is available.
        this.upgradesButtonSprite.SetSprite(atLeastOneUpgradeAvailable ? "upgradeBtnNew" : "upgradeBtn"); 
    }
    
    /// <summary>
    /// Captures the default sprite on the first call only, so later calls can restore it after
    /// showing the "new" sprite.
    /// </summary>
    public void SetDragonsIcon(bool atLeastOneUpgradeAvailable)
    {
        if (this.dragonsButtonDefaultSpriteId < 0)
        {
            this.dragonsButtonDefaultSpriteId = this.dragonsButtonSprite.spriteId;
        }
        if (atLeastOneUpgradeAvailable)
        {
            this.dragonsButtonSprite.SetSprite("dragonsBtnNew");
        }
        else
        {
            this.dragonsButtonSprite.SetSprite(this.dragonsButtonDefaultSpriteId);
        }
    }

    /// <summary>
    /// Toggles the aura object and the movement controller only when their state differs, avoiding
    /// redundant activation calls each time this is called.
    /// </summary>
    public void SetUpgradesIconEffects(bool monstersAreStronger)
    {
        if (monstersAreStronger != this.upgradesButtonAura.gameObject.activeSelf)
        {
            this.upgradesButtonAura.gameObject.SetActive(monstersAreStronger);
        }
        if (monstersAreStronger != this.upgradesButtonFXController.enabled)
        {
            this.upgradesButtonFXController.enabled = monstersAreStronger;
        }
    }

    public Bounds GetUpgradesIconBounds()
    {
        return this.upgradesButtonSprite.GetBounds();
    }

    public Bounds GetPotionIconBounds()
    {
        return this.potionButtonSprite.GetBounds();
    }

    public Bounds GetEquipmentIconBounds()
    {
        return this.equipmentButtonSprite.GetBounds();
    }

    /// <summary>
    /// Unlocked state shows the real button and hides the lock sprite; the reverse aura and sound
    /// play only when the new-equipment marker goes from hidden to shown, not while it stays shown.
    /// </summary>
    public void SetEquipmentEnabled(bool equipmentEnabled, bool newUncheckedEquipmentIsAvailable, bool highlightWithFlare)
    {
        if (equipmentEnabled)
        {
            this.EquipmentButton.gameObject.SetActive(true);
            this.equipmentButtonLockedSprite.gameObject.SetActive(false);
            if (newUncheckedEquipmentIsAvailable && this.newEquipmentSprite.gameObject.activeSelf != newUncheckedEquipmentIsAvailable)
            {
                this.CreateReverseAura(this.newEquipmentSprite.transform.position);
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.NewEquipment);
            }
            this.newEquipmentSprite.gameObject.SetActive(newUncheckedEquipmentIsAvailable);
            this.equipmentFlareSprite.gameObject.SetActive(highlightWithFlare);
        }
        else
        {
            this.EquipmentButton.gameObject.SetActive(false);
            this.equipmentButtonLockedSprite.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Same pattern as SetEquipmentEnabled for the potions button: the aura and sound fire only on
    /// the marker's hidden-to-shown transition.
    /// </summary>
    public void SetPotionsEnabled(bool potionsEnabled, bool showExclamationIcon, bool highlightWithFlare)
    {
        if (potionsEnabled)
        {
            this.PotionButton.gameObject.SetActive(true);
            this.potionsButtonLockedSprite.gameObject.SetActive(false);
            this.potionsFlareSprite.gameObject.SetActive(highlightWithFlare);
            if (showExclamationIcon && this.newPotionSprite.gameObject.activeSelf != showExclamationIcon)
            {
                this.CreateReverseAura(this.newPotionSprite.transform.position);
                MainManager.Instance.GlobalSound.PlaySound(SoundManager.Sounds.NewPotion);
            }
            this.newPotionSprite.gameObject.SetActive(showExclamationIcon);
        }
        else
        {
            this.PotionButton.gameObject.SetActive(false);
            this.potionsButtonLockedSprite.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Draws attention to a point with a pooled cyan aura that starts at transform scale 100, fades
    /// in to 0.75 alpha in 0.25 s and shrinks to zero in 0.75 s, then returns to the pool.
    /// </summary>
    private void CreateReverseAura(Vector3 position)
    {
        var aura = MainManager.Instance.Pool.GetNextDynamicSprite();
        aura.SetSprite(MainManager.Instance.UIAtlas, "auraBW");
        aura.transform.parent = this.transform;
        // One unit back along forward puts the aura in front of the marker it surrounds.
        aura.transform.position = position - Vector3.forward;
        aura.transform.localScale = new Vector3(100f, 100f, 1f);
        aura.color = new Color(0f, 0.69f, 1f, 0f);
        aura.scale = new Vector3(4f, 4f, 1f);
        DOTween.ToAlpha(() => aura.color, newColor => aura.color = newColor, 0.75f, 0.25f).SetEase(Ease.OutCubic);
        aura.transform.DOScale(new Vector3(0f, 0f, aura.transform.localScale.z), 0.75f).SetEase(Ease.OutCubic).OnComplete(() => { MainManager.Instance.Pool.FinishUsingSprite(aura); });
    }

    public void SetUpgradesEnabled(bool upgradesEnabled)
    {
        if (upgradesEnabled)
        {
            this.UpgradesButton.gameObject.SetActive(true);
            this.upgradesButtonLockedSprite.gameObject.SetActive(false);
        }
        else
        {
            this.UpgradesButton.gameObject.SetActive(false);
            this.upgradesButtonLockedSprite.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the marker only while there is armor to unlock (index not -1) and the megaboss level
    /// is past the reset threshold, or at it with no lives left. Example with threshold 3: level 4
    /// shows; level 3 with 0 lives shows; level 3 with 1 life does not.
    /// </summary>
    public void SetUpgradesExclamation(int megabossLevel, int megabossLives, int armorIndexToUnlock)
    {
        this.upgradesExclamation.gameObject.SetActive(
            (megabossLevel > MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses ||
            (megabossLevel == MainManager.Instance.DynamicBalanceData.ResetAvailableAfterMegabosses && megabossLives <= 0))
           && armorIndexToUnlock != -1);
    }
    
    public void SetDragonsEnabled(bool dragonsEnabled)
    {
        if (dragonsEnabled)
        {
            this.DragonsButton.gameObject.SetActive(true);
            this.dragonsButtonLockedSprite.gameObject.SetActive(false);
        }
        else
        {
            this.DragonsButton.gameObject.SetActive(false);
            this.dragonsButtonLockedSprite.gameObject.SetActive(true);
        }
    }

    public void SetDragonsExclamation(bool dragonUnlockIsAvailable)
    {
        this.dragonsExclamation.gameObject.SetActive(dragonUnlockIsAvailable);
    }

    public void SetInAppsEnabled(bool inAppsEnabled)
    {
        if (inAppsEnabled)
        {
            this.InAppsButton.gameObject.SetActive(true);
            this.inAppsButtonLockedSprite.gameObject.SetActive(false);
        }
        else
        {
            this.InAppsButton.gameObject.SetActive(false);
            this.inAppsButtonLockedSprite.gameObject.SetActive(true);
        }
    }

    public void SetInAppsExclamation(bool specialOfferIsActive)
    {
        this.inAppsExclamationSprite.gameObject.SetActive(specialOfferIsActive);
    }

    /// <summary>
    /// While research runs, shows the bar and particles and sets progress as 1 minus minutes left
    /// over the research interval; the interval depends on how many potions are already unlocked
    /// relative to the starting count.
    /// </summary>
    public void SetPotionsResearchProgress(bool researchStarted, DateTime researchCompleteDate, int potionsUnlocked)
    {
        if (researchStarted)
        {
            if (!this.potionsResearchBar.gameObject.activeSelf)
            {
                this.potionsResearchBar.gameObject.SetActive(true);
            }
            if (!this.potionsResearchParticles.gameObject.activeSelf)
            {
                this.potionsResearchParticles.gameObject.SetActive(true);
            }
            float tmpCooldown = 1f;
            if (researchStarted)
            {
                // First, second and third research after the starting count each use their own
                // interval; every later one uses the general PotionResearchInterval. Example: 30
                // of 120 minutes left gives 0.75.
                if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked)
                {
                    tmpCooldown = 1f - (float)researchCompleteDate.Subtract(DateTime.UtcNow).TotalMinutes / MainManager.Instance.DynamicBalanceData.FirstPotionResearchInterval;
                }
                else if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 1)
                {
                    tmpCooldown = 1f - (float)researchCompleteDate.Subtract(DateTime.UtcNow).TotalMinutes / MainManager.Instance.DynamicBalanceData.SecondPotionResearchInterval;
                }
                else if (potionsUnlocked == MainManager.Instance.DynamicBalanceData.StartPotionsUnlocked + 2)
                {
                    tmpCooldown = 1f - (float)researchCompleteDate.Subtract(DateTime.UtcNow).TotalMinutes / MainManager.Instance.DynamicBalanceData.ThirdPotionResearchInterval;
                }
                else
                {
                    tmpCooldown = 1f - (float)researchCompleteDate.Subtract(DateTime.UtcNow).TotalMinutes / MainManager.Instance.DynamicBalanceData.PotionResearchInterval;
                }
            }
            this.potionsResearchBar.CooldownValue = tmpCooldown;
        }
        else
        {
            if (this.potionsResearchBar.gameObject.activeSelf)
            {
                this.potionsResearchBar.gameObject.SetActive(false);
            }
            if (this.potionsResearchParticles.gameObject.activeSelf)
            {
                this.potionsResearchParticles.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Progress toward the next equipment generation; the interval is in minutes, so it is
    /// multiplied by 60 to match TotalSeconds. Example: interval 60, 900 s left gives 1 - 900/3600
    /// = 0.75. Zero or negative time hides the bar.
    /// </summary>
    public void SetNewEquipmentProgress(TimeSpan timeLeftBeforeNewGeneration)
    {
        if (timeLeftBeforeNewGeneration.TotalSeconds > 0)
        {
            if (!this.newEquipmentBar.gameObject.activeSelf)
            {
                this.newEquipmentBar.gameObject.SetActive(true);
            }
            this.newEquipmentBar.CooldownValue = 1f - (float)timeLeftBeforeNewGeneration.TotalSeconds / (MainManager.Instance.DynamicBalanceData.EquipmentGenerationInterval * 60);
        }
        else
        {
            if (this.newEquipmentBar.gameObject.activeSelf)
            {
                this.newEquipmentBar.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Bar shows dragon unlock progress as 1 minus the helper percentage of total monsters for the
    /// next dragon against those left; with no next dragon the bar is hidden.
    /// </summary>
    public void SetDragonsUnlockProgress(BigInteger monstersLeftForNextDragonUnlock, Constants.Gameplay.UpgradeTypes? nextDragonUpgradeTypeToUnlock)
    {
        if (nextDragonUpgradeTypeToUnlock != null)
        {
            if (!this.dragonUnlockBar.gameObject.activeSelf)
            {
                this.dragonUnlockBar.gameObject.SetActive(true);
            }
            BigInteger totalMonstersForDragonUnlock = MainManager.Instance.DynamicBalanceData.HelpersUnlockMonsters[nextDragonUpgradeTypeToUnlock.Value];
            this.dragonUnlockBar.CooldownValue = 1f - Utils.GetBigIntegerPercentage(totalMonstersForDragonUnlock, monstersLeftForNextDragonUnlock);
        }
        else
        {
            if (this.dragonUnlockBar.gameObject.activeSelf)
            {
                this.dragonUnlockBar.gameObject.SetActive(false);
            }
        }
    }
    

    /// <summary>
    /// Pops a refilled powerup button: brings it forward to z=-3, kills its running transform
    /// tweens so repeated calls restart cleanly, grows to 2x in 0.2 s, shrinks back in 0.2 s, then
    /// returns to z=-2.
    /// </summary>
    public void ScaleUpPowerupButtonAfterRefilling(Constants.Gameplay.PowerupTypes type)
    {
        var targetButton = this.powerupButtonsDictionary[type];
        targetButton.transform.localPosition = new Vector3(targetButton.transform.localPosition.x, targetButton.transform.localPosition.y, -3f);
        targetButton.transform.DOKill();
        targetButton.transform.DOScale(new Vector3(2f, 2f, targetButton.transform.localScale.z), 0.2f).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            targetButton.transform.DOScale(new Vector3(1f, 1f, targetButton.transform.localScale.z), 0.2f).SetEase(Ease.InQuad).OnComplete(() =>
            {
                targetButton.transform.localPosition = new Vector3(targetButton.transform.localPosition.x, targetButton.transform.localPosition.y, -2f);
            });
        });
    }

    /// <summary>
    /// Three states: ready (artefact owned, helper expired, video ads available) shows the
    /// clickable scroll; running (artefact owned, helper not expired) shows a dimmed, disabled
    /// button with a countdown; otherwise the button is hidden.
    /// </summary>
    public void SetAutoTapButtonData(int artefactLevel, DateTime autoTapHelperExpireDate, bool videoAdsAvailable)
    {
        if (artefactLevel > 0 && DateTime.UtcNow >= autoTapHelperExpireDate && videoAdsAvailable)
        {
            if (!this.autoTapHelperButton.gameObject.activeSelf)
            {
                this.autoTapHelperButton.gameObject.SetActive(true);
            }
            // Re-centres against the left edge only when the scroll is first shown, because its
            // width changes the button's x.
            if (!autoTapHelperButtonScroll.gameObject.activeSelf)
            {
                this.autoTapHelperButtonScroll.gameObject.SetActive(true);
                this.autoTapHelperButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + this.autoTapHelperButtonScroll.GetTotalWidth() * 0.5f, this.autoTapHelperButton.transform.localPosition.y, this.autoTapHelperButton.transform.localPosition.z);
            }
            this.autoTapHelperButton.enabled = true;
            this.autoTapHelperButtonSprite.color = new Color(1f, 1f, 1f, 1f);
            this.autoTapHelperButtonText.gameObject.SetActive(false);
        }
        else  if (artefactLevel > 0 && DateTime.UtcNow < autoTapHelperExpireDate)
        {
            if (!this.autoTapHelperButton.gameObject.activeSelf)
            {
                this.autoTapHelperButton.gameObject.SetActive(true);
            }
            if (autoTapHelperButtonScroll.gameObject.activeSelf)
            {
                this.autoTapHelperButtonScroll.gameObject.SetActive(false);
                // Without the scroll, the button alone is aligned one screen offset in from the
                // left edge.
                this.autoTapHelperButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMin + autoTapHelperButtonSprite.GetBounds().extents.x + Constants.UI.UIScreenOffset, this.autoTapHelperButton.transform.localPosition.y, this.autoTapHelperButton.transform.localPosition.z);
            }
            this.autoTapHelperButton.enabled = false;
            this.autoTapHelperButtonSprite.color = new Color(1f, 1f, 1f, 0.5f);
            this.autoTapHelperButtonText.gameObject.SetActive(true);
            var timeLeft = autoTapHelperExpireDate.Subtract(DateTime.UtcNow);
            // Countdown uses the Minutes and Seconds components, e.g. 4 min 7 s left shows
            // "04:07".
            this.autoTapHelperButtonText.text = timeLeft.Minutes.ToString("00") + ":" + timeLeft.Seconds.ToString("00");
        }
        else
        {
            if (this.autoTapHelperButton.gameObject.activeSelf)
            {
                this.autoTapHelperButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Artefacts unlock after the first megaboss or once the boss level passes the
    /// MegaBossRushInterval balance value.
    /// </summary>
    public void SetArtefactsEnabled(int actualMegabossLevel, int bossLevel)
    {
        if ((actualMegabossLevel > 1 || bossLevel > MainManager.Instance.DynamicBalanceData.MegaBossRushInterval))
        {
            this.ArtefactsButton.gameObject.SetActive(true);
            this.artefactsButtonLockedSprite.gameObject.SetActive(false);
        }
        else
        {
            this.ArtefactsButton.gameObject.SetActive(false);
            this.artefactsButtonLockedSprite.gameObject.SetActive(true);
        }
    }

    public void SetArtefactsFlareAndExclamation(bool available)
    {
        this._artefactsFlareSprite.gameObject.SetActive(available);
        this._newArtefactsSprite.gameObject.SetActive(available);
    }

    /// <summary>
    /// In tutorial mode the button ignores input and is pulled 2.5 units in front of
    /// overrideParent, which must then be non-null; leaving restores local z -2.5.
    /// </summary>
    public void SetPotionsButtonTutorialMode(bool tutorialMode, Transform overrideParent = null)
    {
        this.PotionButton.enabled = !tutorialMode;
        if (tutorialMode == true)
        {
            this.PotionButton.transform.position = new Vector3(this.PotionButton.transform.position.x, this.PotionButton.transform.position.y, overrideParent.position.z - 2.5f);
        }
        else
        {
            this.PotionButton.transform.localPosition = new Vector3(this.PotionButton.transform.localPosition.x, this.PotionButton.transform.localPosition.y, -2.5f);
        }
    }

    /// <summary>
    /// Same as the potions tutorial mode for the artefacts button, using a 2-unit offset and local
    /// z -2.
    /// </summary>
    public void SetArtefactsButtonTutorialMode(bool tutorialMode, Transform overrideParent = null)
    {
        this._artefactsButton.enabled = !tutorialMode;
        if (tutorialMode == true)
        {
            this._artefactsButton.transform.position = new Vector3(this._artefactsButton.transform.position.x, this._artefactsButton.transform.position.y, overrideParent.position.z - 2f);
        }
        else
        {
            this._artefactsButton.transform.localPosition = new Vector3(this._artefactsButton.transform.localPosition.x, this._artefactsButton.transform.localPosition.y, -2f);
        }
    }

    /// <summary>
    /// Spins each visible flare 30 degrees per second clockwise using unscaled time, so the flares
    /// keep turning while the game is paused.
    /// </summary>
    private void Update()
    {
        if (this.potionsFlareSprite.isActiveAndEnabled)
        {
            this.potionsFlareSprite.transform.Rotate(Vector3.forward, -30f * Time.unscaledDeltaTime);
        }

        if (this.equipmentFlareSprite.isActiveAndEnabled)
        {
            this.equipmentFlareSprite.transform.Rotate(Vector3.forward, -30f * Time.unscaledDeltaTime);
        }

        if (this._artefactsFlareSprite.isActiveAndEnabled)
        {
            this._artefactsFlareSprite.transform.Rotate(Vector3.forward, -30f * Time.unscaledDeltaTime);
        }
    }
}
