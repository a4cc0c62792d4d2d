using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

// Item of the classic upgrades list for a dragon helper, shown either in normal mode or in locked mode.
public class UpgradeDragonItem : MonoBehaviour
{
	#region Constants
	private const string SAT_KEY = "_Sat";
	#endregion

	#region Serialized Fields
	// Sprite used for the item background
	[SerializeField] private tk2dSlicedSprite backgroundSprite;
	// Container of the icon and FX sprite
	[SerializeField] private Transform iconContainer;
	// Sprite of the upgrade/helper icon
	[SerializeField] private tk2dSprite iconSprite;
	// So we can play with saturation on our dragon icons
	[SerializeField] private MeshRenderer iconMeshRenderer;
	// Object to use as a base for the FX shown around the dragon egg icon when locked
	[SerializeField] private RandomlyMovingRotatingObject iconFXController;
	// Label with the name of the upgrade + current level
	[SerializeField] private tk2dTextMesh nameAndLevelText;
	// Text showing the current damage the helper does to the boss, alternatively the helper description when it's summoned
	[SerializeField] private tk2dTextMesh dpmText;
	// Description of what the upgrade does, visible only on the queen item when unlocked but when summoned is hidden to show the DPM text
	[SerializeField] private tk2dTextMesh descriptionText;
	// Clickable object in charge of buying the upgrade/summoning the helper
	[SerializeField] private tk2dUIItem buyButton;
	// Sprite to use for the button background
	[SerializeField] private tk2dSprite buyButtonSprite;
	// Currency for the buy button, mana or gold
	[SerializeField] private tk2dSprite buyButtonCurrencySprite;
	// Text with the cost of the upgrade
	[SerializeField] private tk2dTextMesh buyButtonCurrencyText;
	// Text with the buy/unlock/summon action of the button
	[SerializeField] private tk2dTextMesh buyButtonActionText;
	// Text with the steps to unlock the helper represented by this item
	[SerializeField] private tk2dTextMesh unlockInstructionsText;
	// Parent with all the summon markers to show the 3 required summons
	[SerializeField] private Transform summonContainer;
	// Markers to show the number of available summons
	[SerializeField] private tk2dSprite[] summonSprites;
	// Sprite with the persistent icon shown when a helper can be upgraded
	[SerializeField] private tk2dSprite upgradeAvailableSprite;
	// Sprite with the flare FX for the upgrade icon
	[SerializeField] private tk2dSprite upgradeAvailableFlareSprite;
	// Label for showing information on the progress bar below
	[SerializeField] private tk2dTextMesh statusText;
	// Progress bar to show info based on the current helper state
	[SerializeField] private CustomProgressBar progressBar;
	// Potion icon used for helpers that can be potion boosted
	[SerializeField] private tk2dSprite potionIcon;
	// Upgrade enum association
	[SerializeField] private Constants.Gameplay.UpgradeTypes associatedType;
	// Is this item in locked mode already or when should it transition to that state
	[SerializeField] private bool lockedMode;
	#endregion

	#region Private
	// FX for the buy button press
	private ParticlesExtension buyParticlesFX;
	// New label sprite, just to switch on/off in locked mode
	private tk2dSprite newSprite;
	// FX for the buy button
	private RandomlyMovingRotatingObject buyButtonFXController;
	// Comparison vars
	private float lastIconSaturation;
	private bool lockedModeAlreadySet;
	private int lastSummons;
	#endregion

	/// <summary>
	/// This is fired when the buy buttons is clicked.
	/// </summary>
	public event Action<Constants.Gameplay.UpgradeTypes, Constants.Gameplay.DragonHelperTypes> OnBuyButtonClicked;

	/// <summary>
	/// This is fired when the buy buttons is clicked.
	/// </summary>
	private void DispatchOnBuyButtonClicked()
	{
		if (OnBuyButtonClicked != null)
		{
			// The helper type computed in Init is passed along. If Init has not run, that argument
			// is the default value.
			OnBuyButtonClicked.Invoke(AssociatedType, AssociatedDragonHelperType);
		}
	}

	public Constants.Gameplay.UpgradeTypes AssociatedType => associatedType;

	public Constants.Gameplay.DragonHelperTypes AssociatedDragonHelperType { get; private set; }

	public void Init()
	{
		AssociatedDragonHelperType = Constants.Gameplay.GetHelperTypeForUpgrade(associatedType);

		switch (associatedType)
		{
			case Constants.Gameplay.UpgradeTypes.Dragon1:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon1);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon2:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon2);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon3:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon3);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon4:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon4);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon5:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon5);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon6:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon6);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon7:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon7);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon8:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon8);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon9:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon9);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon10:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon10);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon11:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon11);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon12:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon12);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon13:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon13);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon14:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon14);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon15:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon15);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon16:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon16);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon17:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon17);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon18:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon18);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon19:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon19);
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon20:
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgDescDragon20);
				break;
		}


		// The width is converted from world units to sprite pixel units at a factor of 100, the
		// same factor GetHeight divides by.
		backgroundSprite.dimensions = new Vector2(MainManager.Instance.GlobalCameraRect.size.x * 100f, backgroundSprite.dimensions.y);
		// The unlock text wraps at the screen width minus a UIScreenOffset margin on each side,
		// converted to pixel units.
		unlockInstructionsText.wordWrapWidth = Mathf.CeilToInt((MainManager.Instance.GlobalCameraRect.size.x - Constants.UI.UIScreenOffset * 2f) * 100f);
		newSprite = transform.Find("BuyButton/Sprite/NewSprite").GetComponent<tk2dSprite>();
		buyButtonFXController = buyButtonSprite.GetComponent<RandomlyMovingRotatingObject>();

		lastIconSaturation = -1f;
		lastSummons = -1;

		// This subscribes to OnDown, so the event fires on press rather than on release. Init must
		// run only once, or the handler is added more than once and fires repeatedly.
		buyButton.OnDown += HandleBuyButtonOnClick;
	}

	/// <summary>
	/// Fires when the buy button is clicked/touched.
	/// </summary>
	private void HandleBuyButtonOnClick()
    {
        DispatchOnBuyButtonClicked();
    }

	/// <summary>
	/// Sets the data, meaning the predictor for the upgrade and state of the helper this item is associated with.
	/// </summary>
	public void SetData(DragonUpgradePredictor predictor, DragonHelperStateData state, bool damagePotionIsActive)
	{
		bool maxedOut = predictor.GetIfWillReachMaxLevelOnBuy();
		bool notUnlocked = predictor.GetIfNotUnlocked();
		bool available = predictor.GetIfTargetBuysAreAvailable();
		bool readyForUpgrade = predictor.GetIfReadyToUpgrade();

		// Set descriptions
		if (!notUnlocked)
		{
			dpmText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.DragonDamage,
				predictor.GetDamageMultiplierForCurrentLevel().ToString("0.00"), // {0}
				MainManager.Instance.WrapBigInteger(predictor.GetDamageForCurrentLevel())); // {1}
		}

		// Set lock mode and elements depending on the mode
		SetUnlocked(notUnlocked, !lockedModeAlreadySet);

		// Set label
		switch (associatedType)
		{
			case Constants.Gameplay.UpgradeTypes.Dragon1:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon1) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon2:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon2) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon3:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon3) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon4:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon4) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon5:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon5) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon6:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon6) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon7:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon7) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon8:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon8) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon9:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon9) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon10:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon10) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon11:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon11) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon12:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon12) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon13:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon13) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon14:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon14) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon15:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon15) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon16:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon16) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon17:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon17) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon18:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon18) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon19:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon19) + predictor.GetVisualLevel();
				break;
			case Constants.Gameplay.UpgradeTypes.Dragon20:
				nameAndLevelText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgNameDragon20) + predictor.GetVisualLevel();
				break;
		}

		// Check for useful visual changes if unlocked
		if (!notUnlocked)
		{
			// A refilling helper is shown desaturated to 0.25; every other unlocked state is shown
			// at full saturation.
			float targetIconSaturation = state.State == DragonHelperStateData.States.Refilling ? 0.25f : 1f;
			// Writing to the material only when the target value changes avoids redundant SetFloat
			// calls on every refresh. The -1 set in Init never matches 0.25 or 1, so the first
			// call always writes.
			if (Utils.CompareFloatApprox(lastIconSaturation, targetIconSaturation, 0.001f) != 0)
			{
				// Accessing .material gives this renderer its own material instance, so changing
				// saturation here does not affect other items.
				iconMeshRenderer.material.SetFloat(SAT_KEY, targetIconSaturation); // Saturated (or not)
				lastIconSaturation = targetIconSaturation;
			}

			// The upgrade can be summoned/buyed
			switch (state.State)
			{
				case DragonHelperStateData.States.Null:
					if (statusText.gameObject.activeSelf) statusText.gameObject.SetActive(false);
					progressBar.SetMode(CustomProgressBar.Modes.Default);
					progressBar.SetValue(0f);
					break;
				case DragonHelperStateData.States.Summoned:
					// Status text
					if (!statusText.gameObject.activeSelf) statusText.gameObject.SetActive(true);
					statusText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.SummonedTimeLeft,
						MainManager.Instance.GetCompactTimerString(state.TargetDate - System.DateTime.UtcNow)); // {0}
					// Progress bar
					progressBar.SetMode(CustomProgressBar.Modes.Default);
					// This shows the fraction of the summon time that has passed, as computed by
					// the state.
					progressBar.SetValue(state.CalculateTimeoutPercentage());
					break;
				case DragonHelperStateData.States.Refilling:
					// Status text
					if (!statusText.gameObject.activeSelf) statusText.gameObject.SetActive(true);
					statusText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.RefillingTimeLeft,
						MainManager.Instance.GetCompactTimerString(state.TargetDate - System.DateTime.UtcNow)); // {0}
					// Progress bar
					progressBar.SetMode(CustomProgressBar.Modes.Reverse);
					// In Reverse mode the bar is filled with the inverse of the timeout
					// percentage. For example, 30% of the timeout elapsed shows as 0.7.
					progressBar.SetValue(1f - state.CalculateTimeoutPercentage());
					break;
			}
		}

		// Determine which message to show
		if (notUnlocked)
		{
			if (available)
			{
				// The upgrade is not bought and the kills have been reached, it can be bought
				unlockInstructionsText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.ReadyToSummon);
			}
			else
			{
				// The upgrade has not been bought, show the instructions to unlock it
				unlockInstructionsText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.AchKillXMonsters,
					predictor.GetMonstersLeftToUnlock().ToString()); // {0}
			}
		}

		// Define buy buttonn func
		bool useRegularBuyPosition = false;
		bool showCurrencySprite = true;

		if (notUnlocked)
		{
			// 1 - The upgrade has not been bought yet: UNLOCK (green when available)
			useRegularBuyPosition = false;
			buyButtonActionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Unlock);
			if (available)
			{
				buyButtonSprite.SetSprite("btnGreen");
			}
			else
			{
				buyButtonSprite.SetSprite("btnUnavailable");
			}
		}
		else if (readyForUpgrade)
		{
			// 2 - The upgrade (from a regular helper) is ready to be upgraded: UPGRADE
			if (maxedOut)
			{
				useRegularBuyPosition = false;
				buyButtonActionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.UpgMAXLVL);
				buyButtonSprite.SetSprite("btnUnavailable");
			}
			else
			{
				useRegularBuyPosition = true;
				// The upgrade label shows the damage boost gained, with no currency icon. For
				// example, going from 1.50 to 1.75 shows 0.25.
				showCurrencySprite = false;
				buyButtonActionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Upgrade);
				buyButtonSprite.SetSprite("btnHelper");
				buyButtonCurrencyText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.DragonDamageBoost,
					(predictor.GetDamageMultiplierForTargetLevel() - predictor.GetDamageMultiplierForCurrentLevel()).ToString("0.00")); // {0}
			}
		}
		else
		{
			// The upgrade can't be upgraded yet
			switch (state.State)
			{
				case DragonHelperStateData.States.Null:
					// 3 - The helper is in Null State and everything for a summon is ok, just define the summon cost (depends on the helper) and show SUMMON action
					useRegularBuyPosition = MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[predictor.HelperType].ManaForSummon > 0;
					buyButtonActionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Summon);
					if (available)
					{
						buyButtonSprite.SetSprite("btnRed");
					}
					else
					{
						buyButtonSprite.SetSprite("btnUnavailable");
					}

					if (useRegularBuyPosition)
					{
						buyButtonCurrencyText.text = MainManager.Instance.DynamicBalanceData.DragonHelpersDictionary[predictor.HelperType].ManaForSummon.ToString();
						if (available)
						{
							buyButtonCurrencySprite.SetSprite("mana");
						}
						else
						{
							buyButtonCurrencySprite.SetSprite("manaUnavailable");
						}
					}
					break;
				case DragonHelperStateData.States.Summoned:
					// 4 - The helper is summoned right now, show it as unavailable
					useRegularBuyPosition = false;
					buyButtonActionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Unavailable);
					buyButtonSprite.SetSprite("btnUnavailable");
					break;
				// While refilling, the button keeps whatever content the previous state left on
				// it.
				case DragonHelperStateData.States.Refilling:
					// REFILLING mode, the button content is left as it is
					break;
				default:
					// Any state outside the three known ones stops the refresh here.
					throw new ArgumentOutOfRangeException();
			}
		}

		// Set currency sprite and label and button content
		if (useRegularBuyPosition)
		{
			// Show currency icons and label (the currency sprite may be hidden)
			if (buyButtonCurrencySprite.gameObject.activeSelf != showCurrencySprite)
				buyButtonCurrencySprite.gameObject.SetActive(showCurrencySprite);
			if (!buyButtonCurrencyText.gameObject.activeSelf)
				buyButtonCurrencyText.gameObject.SetActive(true);
			// When the icon is shown, the cost text is pushed right by half the icon width. The
			// icon is then placed immediately to the left of the text, so the pair stays centred.
			buyButtonCurrencyText.transform.localPosition = new Vector3(
				showCurrencySprite ? buyButtonCurrencySprite.GetBounds().extents.x : 0f,
				buyButtonCurrencyText.transform.localPosition.y,
				buyButtonCurrencyText.transform.localPosition.z);
			buyButtonCurrencySprite.transform.localPosition = new Vector3(
				buyButtonCurrencyText.transform.localPosition.x - buyButtonCurrencyText.GetEstimatedMeshBoundsForString(buyButtonCurrencyText.text).extents.x - buyButtonCurrencySprite.GetBounds().extents.x,
				buyButtonCurrencySprite.transform.localPosition.y,
				buyButtonCurrencySprite.transform.localPosition.z);
			// The action text moves down when a cost line is shown and back up when it is hidden.
			buyButtonActionText.transform.localPosition = new Vector3(
				buyButtonActionText.transform.localPosition.x,
				-0.3f,
				buyButtonActionText.transform.localPosition.z);
		}
		else
		{
			// Hide currency icons and label
			if (buyButtonCurrencySprite.gameObject.activeSelf)
				buyButtonCurrencySprite.gameObject.SetActive(false);
			if (buyButtonCurrencyText.gameObject.activeSelf)
				buyButtonCurrencyText.gameObject.SetActive(false);
			buyButtonActionText.transform.localPosition = new Vector3(
				buyButtonActionText.transform.localPosition.x,
				-0.05f,
				buyButtonActionText.transform.localPosition.z);
		}

		// Maybe set enable/disable events
		if (buyButton.enabled != available) buyButton.enabled = available;
		// The "new" badge appears only on a locked item that can be unlocked now.
		if (newSprite.gameObject.activeSelf != (notUnlocked && available)) newSprite.gameObject.SetActive(notUnlocked && available);
		if (buyButtonFXController.enabled != available) buyButtonFXController.enabled = available;

		// Activate only if the potion is active for damage
		if (potionIcon != null)
		{
			if (damagePotionIsActive)
			{
				potionIcon.gameObject.SetActive(true);
				// The potion icon is shifted so its left edge sits on the local origin.
				potionIcon.transform.localPosition = new Vector3(potionIcon.GetBounds().extents.x, // only x
					potionIcon.transform.localPosition.y, potionIcon.transform.localPosition.z);
			}
			else
			{
				potionIcon.gameObject.SetActive(false);
			}
		}

		// Initial summons setup (later changes are animated to not break the tweens)
		if (lastSummons < 0)
		{
			lastSummons = state.Summons;
			// Three summons is the threshold for the upgrade icon. At that point the individual
			// marks are hidden and the icon is shown instead.
			upgradeAvailableSprite.gameObject.SetActive(state.Summons >= 3);
			upgradeAvailableSprite.transform.localScale = new Vector3(1f, 1f, 1f);
			upgradeAvailableSprite.color = new Color(upgradeAvailableSprite.color.r, upgradeAvailableSprite.color.g, upgradeAvailableSprite.color.b, 1f);
			upgradeAvailableFlareSprite.gameObject.SetActive(state.Summons >= 3);
			upgradeAvailableFlareSprite.color = new Color(upgradeAvailableFlareSprite.color.r, upgradeAvailableFlareSprite.color.g, upgradeAvailableFlareSprite.color.b, 1f);
			// The flare starts at a random angle so items that appear together don't rotate in
			// sync.
			upgradeAvailableFlareSprite.transform.localRotation = Quaternion.AngleAxis(Random.Range(-180f, 180f), Vector3.forward);
			for (int i = 0; i < summonSprites.Length; i++)
			{
				summonSprites[i].gameObject.SetActive(i < state.Summons && state.Summons < 3);
				// The slots are spaced 0.33 apart and centred for three marks: x is -0.33, 0 and
				// 0.33. Each slot's z is 0.01 higher than the previous one, which keeps the depth
				// order fixed.
				summonSprites[i].transform.localPosition = new Vector3(-0.33f + i * 0.33f, -0.56f, 0.01f + i * 0.01f);
			}
		}
	}

	/// <summary>
	/// Plays the FX needed when the user buys an upgrade.
	/// </summary>
	public void PlayBuyFX()
	{
		// Upgrade button stroke
		tk2dSprite strokeSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		strokeSprite.SetSprite(MainManager.Instance.UIAtlas2, "upgradeBtnStroke");
		strokeSprite.scale = new Vector3(2f, 2f, 1f);
		strokeSprite.transform.parent = buyButton.transform;
		strokeSprite.transform.localPosition = -Vector3.forward;
		Sequence fxSequence = DOTween.Sequence();
		// SetUpdate(true) runs the FX on unscaled time, so it still plays while the game is
		// paused.
		fxSequence.Insert(0f, DOTween.ToAlpha(() => strokeSprite.color, newColor => strokeSprite.color = newColor, 0f, 0.3f));
		fxSequence.Insert(0f, strokeSprite.transform.DOScale(new Vector3(1.5f, 2f, 1f), 0.3f));
		fxSequence.OnComplete(() =>
		{
			MainManager.Instance.Pool.FinishUsingSprite(strokeSprite);
		});
		fxSequence.SetUpdate(true);
		// The shared id lets OnDisable complete every buy FX at once, which returns the pooled
		// sprites.
		fxSequence.SetId("upgrBuyFX");

		// Flare
		tk2dSprite flareSprite = MainManager.Instance.Pool.GetNextDynamicSprite();
		flareSprite.SetSprite(MainManager.Instance.UIAtlas, "flareNoRetina");
		flareSprite.scale = new Vector3(3f, 3f, 1f);
		flareSprite.transform.parent = buyButton.transform;
		flareSprite.transform.localPosition = Vector3.forward * 0.01f;
		flareSprite.color = new Color(1f, 1f, 1f, 0f);
		fxSequence = DOTween.Sequence();
		fxSequence.Insert(0f, flareSprite.transform.DORotate(-Vector3.forward * 30f, 0.3f, RotateMode.WorldAxisAdd).SetSpeedBased());
		fxSequence.Insert(0f, DOTween.ToAlpha(() => flareSprite.color, newColor => flareSprite.color = newColor, 1f, 0.15f));
		fxSequence.Insert(0.15f, DOTween.ToAlpha(() => flareSprite.color, newColor => flareSprite.color = newColor, 0f, 0.15f));
		fxSequence.OnComplete(() =>
		{
			MainManager.Instance.Pool.FinishUsingSprite(flareSprite);
		});
		fxSequence.SetUpdate(true);
		fxSequence.SetId("upgrBuyFX");

		// Particles?
		if (buyParticlesFX != null)
		{
			// The previous particles are returned to the pool before new ones are taken, so rapid
			// purchases don't leak pooled emitters.
			RemoveBuyParticles(buyParticlesFX);
		}

		buyParticlesFX = MainManager.Instance.Pool.GetNextDynamicParticles(DynamicPool.ParticlesTypes.UpgradeButton).GetComponent<ParticlesExtension>();
		buyParticlesFX.transform.parent = buyButton.transform;
		buyParticlesFX.transform.localPosition = -Vector3.forward;
		buyParticlesFX.transform.localRotation = Quaternion.AngleAxis(90f, Vector3.forward);
		// The pooled emitter removes itself when it finishes emitting, through RemoveBuyParticles.
		buyParticlesFX.SetOnEmitCompletedCallback(RemoveBuyParticles);
	}

	/// <summary>
	/// Switches the item between normal and locked mode, updating its layout and resources.
	/// </summary>
	private void SetUnlocked(bool notUnlocked, bool forceSet)
	{
		// After the first call, the layout is rebuilt only when the locked state actually flips.
		// This keeps the relatively costly position and Commit work out of regular refreshes.
		if (forceSet || notUnlocked != lockedMode)
		{
			lockedMode = notUnlocked; // Should change either if not visible and is visible or is visible and should not
			lockedModeAlreadySet = true;
			float w = MainManager.Instance.GlobalCameraRect.size.x;
			// The height is in pixel units: 480 when locked, 320 when unlocked. GetHeight divides
			// by 100, giving 4.8 or 3.2 world units for list spacing.
			backgroundSprite.dimensions = new Vector2(backgroundSprite.dimensions.x, lockedMode ? 480 : 320); // 4.8 : 3.2
			if (backgroundSprite.gameObject.activeSelf != !lockedMode)
				backgroundSprite.gameObject.SetActive(!lockedMode);
			if (unlockInstructionsText.gameObject.activeSelf != lockedMode)
				unlockInstructionsText.gameObject.SetActive(lockedMode);

			// Set the sprite
			if (!lockedMode)
			{
				// Dragon1's icon uses "dragon" rather than its enum name. Every other sprite name
				// is built from the lowercased enum name.
				iconSprite.SetSprite("helper_" +
				                     (associatedType == Constants.Gameplay.UpgradeTypes.Dragon1
					                     ? "dragon"
					                     : associatedType.ToString().ToLower()) + "_icon");
				// The icon sits at the left edge, inset by 0.64 (its half width) plus 2.5% of the
				// screen width. The buy button mirrors this on the right edge.
				iconContainer.transform.localPosition = new Vector3(-w * 0.5f + 0.64f + w * 0.025f, 0.5f, iconContainer.transform.localPosition.z);
				buyButton.transform.localPosition = new Vector3(w * 0.5f - buyButtonSprite.GetBounds().extents.x - w * 0.025f, 0.5f, buyButton.transform.localPosition.z);
			}
			else
			{
				iconSprite.SetSprite("helper_" + associatedType.ToString().ToLower() + "_egg");
				// In locked mode the egg, button and instructions are stacked in a centred column
				// instead of a row.
				iconContainer.transform.localPosition = new Vector3(0f, 0.85f, iconContainer.transform.localPosition.z);
				buyButton.transform.localPosition = new Vector3(0f, -1.3f, buyButton.transform.localPosition.z);
				unlockInstructionsText.transform.localPosition = new Vector3(0f, -2.25f, unlockInstructionsText.transform.localPosition.z);
			}

			// FX Controller
			if (iconFXController.enabled != lockedMode) iconFXController.enabled = lockedMode;

			// Labels
			if (nameAndLevelText.gameObject.activeSelf != !lockedMode)
			{
				nameAndLevelText.gameObject.SetActive(!lockedMode);
				dpmText.gameObject.SetActive(!lockedMode);
				descriptionText.gameObject.SetActive(!lockedMode);
			}
			if (!lockedMode)
			{
				nameAndLevelText.transform.localPosition = new Vector3(iconContainer.transform.localPosition.x + 0.64f + w * 0.025f, 0.85f + (lockedMode ? 0f : 0.5f), nameAndLevelText.transform.localPosition.z);
				// The text wraps in the space between the name's left x and the left edge of the
				// buy button, in pixel units.
				dpmText.wordWrapWidth = Mathf.CeilToInt((buyButton.transform.localPosition.x - buyButtonSprite.GetBounds().extents.x - nameAndLevelText.transform.localPosition.x) * 100f);
				// Commit is called so the new wrap width applies before the mesh bounds are
				// measured below.
				dpmText.Commit();
				descriptionText.wordWrapWidth = dpmText.wordWrapWidth;
				descriptionText.Commit();
				// Both texts are shifted by the same half-height difference so the two overlap in
				// a single slot. Only the one that should be visible is shown in that slot.
				dpmText.transform.localPosition =
					new Vector3(nameAndLevelText.transform.localPosition.x, -0.35f + (lockedMode ? 0f : 0.5f) -
					                                                        (dpmText.GetEstimatedMeshBoundsForString(dpmText.text).extents.y -
					                                                         descriptionText.GetEstimatedMeshBoundsForString(descriptionText.text).extents.y),
						dpmText.transform.localPosition.z);
				descriptionText.transform.localPosition =
					new Vector3(nameAndLevelText.transform.localPosition.x, -0.35f + (lockedMode ? 0f : 0.5f) -
					                                                        (dpmText.GetEstimatedMeshBoundsForString(dpmText.text).extents.y -
					                                                         descriptionText.GetEstimatedMeshBoundsForString(descriptionText.text).extents.y),
						descriptionText.transform.localPosition.z);
			}

			// Progress bar
			if (progressBar.gameObject.activeSelf != !lockedMode) progressBar.gameObject.SetActive(!lockedMode);
			if (!lockedMode)
			{
				// The bar is centred between the icon's left edge and the buy button's right edge,
				// and its width covers that same span.
				progressBar.transform.localPosition = new Vector3(
					(iconContainer.transform.localPosition.x - 0.64f + buyButton.transform.localPosition.x + buyButtonSprite.GetBounds().extents.x) * 0.5f, -0.85f,
					progressBar.transform.localPosition.z);
				progressBar.SetDimensions(new Vector2((buyButton.transform.localPosition.x + buyButtonSprite.GetBounds().extents.x - (iconContainer.transform.localPosition.x - 0.64f)) * 100f, 70f));
				// The status text wraps to the bar width minus one screen offset, in pixel units.
				statusText.wordWrapWidth = Mathf.CeilToInt((progressBar.GetWidth() - Constants.UI.UIScreenOffset) * 100f);
			}

			// Summon container
			summonContainer.gameObject.SetActive(!lockedMode);
		}
	}

	/// <summary>
	/// Adds a summon mark to the FX on screen.
	/// </summary>
	/// <param name="summons">The quantity of summons that will remain in the upgrade after the mark is set.</param>
	public void UpgradeSummons(int summons)
	{
		lastSummons = summons;

		// Stop FX
		DOTween.Complete("upgrSumFX", false);

		// The summons count is used as a one-based slot, so it must be between 1 and
		// summonSprites.Length. For example, summons = 2 targets slot index 1 at x = -0.33 + 0.33
		// = 0 and z = 0.02, the same layout SetData uses.
		Vector3 targetlocalPosition = new Vector3(-0.33f + (summons - 1) * 0.33f, -0.56f, 0.01f + (summons - 1) * 0.01f);
		// Zero or a count above the array length throws here.
		tk2dSprite summonSprite = summonSprites[summons - 1];
		summonSprite.gameObject.SetActive(true);
		// The mark starts at the buy button's position, expressed relative to the icon container,
		// and then flies to its slot. This assumes summonContainer sits at the icon container's
		// origin.
		summonSprite.transform.localPosition = new Vector3(-iconContainer.transform.localPosition.x + buyButton.transform.localPosition.x,
		-iconContainer.transform.localPosition.y + buyButton.transform.localPosition.y, targetlocalPosition.z);
		// This randomly swaps which axis gets the sharper ease, so the flight path curves
		// differently on each summon.
		bool xy = Random.value <= 0.5f;
		Sequence fxSequence = DOTween.Sequence();
		fxSequence.SetId("upgrSumFX");
		fxSequence.Insert(0f, summonSprite.transform.DOLocalMoveX(targetlocalPosition.x, 0.5f).SetEase(xy ? Ease.InQuad : Ease.InQuart));
		fxSequence.Insert(0f, summonSprite.transform.DOLocalMoveY(targetlocalPosition.y, 0.5f).SetEase(xy ? Ease.InQuart : Ease.InQuad));
		fxSequence.Insert(0.5f, summonSprite.transform.DOShakePosition(0.5f, new Vector3(0.1f, 0.1f, 0f), 30, 45f).SetEase(Ease.OutCirc));

		// Last summon, show next animation
		if (summons >= 3)
		{
			upgradeAvailableSprite.gameObject.SetActive(true);
			upgradeAvailableSprite.transform.localScale = new Vector3(0f, 0f, 1f);
			upgradeAvailableSprite.color = new Color(upgradeAvailableSprite.color.r, upgradeAvailableSprite.color.g, upgradeAvailableSprite.color.b, 1f);
			upgradeAvailableFlareSprite.gameObject.SetActive(true);
			upgradeAvailableFlareSprite.color = new Color(upgradeAvailableFlareSprite.color.r, upgradeAvailableFlareSprite.color.g, upgradeAvailableFlareSprite.color.b, 0f);
			fxSequence.Insert(1f, DOTween.ToAlpha(() => upgradeAvailableFlareSprite.color, newColor => upgradeAvailableFlareSprite.color = newColor, 1f, 0.25f).SetEase(Ease.InQuad));
			for (int i = 0; i < summonSprites.Length; i++)
			{
				tk2dSprite sumIcon = summonSprites[i];
				// Each mark starts 0.05 s after the previous one and flies into the upgrade icon.
				fxSequence.Insert(1f + i * 0.05f, sumIcon.transform.DOLocalMove(upgradeAvailableSprite.transform.localPosition, 0.1f).SetEase(Ease.InQuad));
				// This runs once per mark and adds 0.3333 to the scale each time, starting from 0.
				// Three marks bring the scale to about 1. OnComplete then sets it to exactly 1 to
				// absorb the rounding and any extra marks.
				fxSequence.Insert(1f + i * 0.05f, upgradeAvailableSprite.transform.DOBlendableScaleBy(new Vector3(0.3333f, 0.3333f, 0f), 0.15f).SetEase(Ease.InQuad));
			}

			// OnComplete
			fxSequence.OnComplete(() =>
			{
				// When the sequence finishes, the marks are hidden. From then on the persistent
				// upgrade icon represents the three collected summons.
				upgradeAvailableSprite.transform.localScale = new Vector3(1f, 1f, 1f);
				for (int i = 0; i < summonSprites.Length; i++)
				{
					tk2dSprite sumIcon = summonSprites[i];
					sumIcon.gameObject.SetActive(false);
				}
			});
		}
	}

	/// <summary>
	/// Resets all summon marks to the FX on screen.
	/// </summary>
	public void ResetSummons(int summons)
	{
		lastSummons = summons;

		// Stop FX
		DOTween.Complete("upgrSumFX", false);

		// Hide background effect
		Sequence fxSequence = DOTween.Sequence();
		fxSequence.SetId("upgrSumFX");
		fxSequence.Insert(0f, upgradeAvailableSprite.transform.DOScale(new Vector3(5f, 5f, 1f), 0.2f).SetEase(Ease.InQuad));
		fxSequence.Insert(0f, DOTween.ToAlpha(() => upgradeAvailableSprite.color, newColor => upgradeAvailableSprite.color = newColor, 0f, 0.2f).SetEase(Ease.InQuad));
		fxSequence.Insert(0f, DOTween.ToAlpha(() => upgradeAvailableFlareSprite.color, newColor => upgradeAvailableFlareSprite.color = newColor, 0f, 0.2f).SetEase(Ease.InQuad));
		fxSequence.OnComplete(() =>
		{
			// The icons are hidden only after the fade finishes.
			upgradeAvailableSprite.gameObject.SetActive(false);
			upgradeAvailableFlareSprite.gameObject.SetActive(false);
		});
	}

	/// <summary>
	/// Fired by the particles OnEmitCompleted callback, this will finish the buy button FX.
	/// </summary>
	/// <param name="target">Target.</param>
	private void RemoveBuyParticles(ParticlesExtension target)
	{
		// The callback is cleared before the particles go back to the pool so that a later user of
		// the pooled object does not call back into this item.
		target.SetOnEmitCompletedCallback(null);
		MainManager.Instance.Pool.FinishUsingParticles(target.Particles, true);
		buyParticlesFX = null;
	}

	/// <summary>
	/// Animates the upgrade available icon and its flare while they're visible.
	/// </summary>
	private void Update()
	{
		if (upgradeAvailableFlareSprite.isActiveAndEnabled)
		{
			// The flare spins at 30 degrees per second, clockwise.
			upgradeAvailableFlareSprite.transform.Rotate(Vector3.forward, -30f * Time.deltaTime);
		}
		if (upgradeAvailableSprite.isActiveAndEnabled)
		{
			// The icon bobs around y = -0.425 by ±0.1, completing a cycle about every 1.26 s (2π /
			// 5).
			upgradeAvailableSprite.transform.localPosition = new Vector3(upgradeAvailableSprite.transform.localPosition.x, -0.425f + Mathf.Sin(Time.timeSinceLevelLoad * 5f) * 0.1f, upgradeAvailableSprite.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Fired when this component is disabled (when an item is destroyed).
	/// </summary>
	private void OnDisable()
	{
		// Stop all tweens, unless this gets disabled when the MainManager is already destroyed
		if (MainManager.Instance != null)
		{
			// The cleanup is deferred by one frame and keyed by this instance's hash code.
			// Completing the tweens runs their OnComplete callbacks, which return pooled sprites
			// and toggle objects.
			MainManager.Instance.FrameDelayedCall("upgIt" + GetHashCode(), () =>
			{
				DOTween.Complete("upgrBuyFX", false);
				DOTween.Complete("upgrSumFX", false);
				if (buyParticlesFX != null)
				{
					RemoveBuyParticles(buyParticlesFX);
				}
			}, MainManager.DelayedCallStopMode.Kill);
		}
	}

	/// <summary>
	/// Returns the position relative to the item for the buy button
	/// </summary>
	public Vector3 GetBuyButtonTutorialLocalPosition()
	{
		// This points at the bottom edge of the button, not its centre.
		return buyButton.transform.localPosition - Vector3.up * buyButtonSprite.GetBounds().extents.y;
	}

	/// <summary>
	/// Returns the position to place the tutorial icon, centered on the buy button.
	/// </summary>
	public Vector3 GetIconInitialCenterLocalPosition()
	{
		return buyButton.transform.localPosition;
	}

	/// <summary>
	/// Returns the item height.
	/// </summary>
	public float GetHeight()
	{
		return backgroundSprite.dimensions.y / 100f;
	}
}
