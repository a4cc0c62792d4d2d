/*
 * Lays out and drives the upgrades panel below the gameplay area: a vertically scrolling list of
 * upgrade items plus a row of tab buttons (close, multiplier, in-apps, roulette) sitting on a
 * border line. Init must run first, because it indexes the serialized items by type, measures the
 * row height from the first item and derives the panel's top edge from the cave sprite, and the
 * layout method reuses all three values. SetUpgradeItemsEnabledAndReposition then shows only the
 * upgrades passed in, stacks them, resizes the scroll area and colliders, and moves the tab row to
 * follow the list. The other setters update the aura cooldown, the multiplier label and the
 * roulette button, and two events report multiplier changes.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;

public class UIUpgradesBar : MonoBehaviour
{
	[SerializeField]	private tk2dUIScrollableArea		scrollBar;
	[SerializeField]	private BoxCollider					scrollBarBoxCollider;
	[SerializeField]	private List<UpgradeItem>			upgradeItemsList;
	/// <summary>
	/// Built by Init from upgradeItemsList and null before it. Its keys are each item's
	/// AssociatedType, and the layout code requires a Hero entry.
	/// </summary>
	private Dictionary<Constants.Gameplay.UpgradeTypes, UpgradeItem> upgradeItemsDictionary;
	[SerializeField]	private UpgradeNextKingdomItem		nextWorldItem;

	[SerializeField]	private tk2dUIItem					closeButton;
	[SerializeField]	private tk2dSprite					tabButtonSprite;
	[SerializeField]	private BoxCollider					upgradesBarTapBlocker;
	[SerializeField]	private CooldownBar					auraBar;
	[SerializeField]	private EllipsoidParticleEmitter	auraReadyParticles;

	[SerializeField]	private tk2dUIItem					inAppsTabButton;
	[SerializeField]	private tk2dSlicedSprite			inAppsTabButtonSprite;
	[SerializeField]	private tk2dUIItem					multiplierTabButton;
	[SerializeField]	private tk2dTextMesh				multiplierTabText;
	[SerializeField]	private tk2dTiledSprite				tabsBorderSprite;

	[SerializeField]	private tk2dUIItem					rouletteButton;
	[SerializeField]	private tk2dSprite					rouletteButtonUnderlaySprite;
	[SerializeField]	private tk2dSprite					rouletteButtonSprite;
	[SerializeField]	private CooldownBar 				rouletteRewardMultiplierProgressBar;
	[SerializeField]	private ScrollWithText 				rouletteRewardMultiplierScroll;

	[SerializeField]	private tk2dUIItem					maskButton;

	/// <summary>
	/// Raised by SetMultiplier with the new value, unless the caller passes dispatchEvent false.
	/// </summary>
	public event Action<int> OnMultiplierChanged;
	private void DispatchOnMultiplierChanged(int multiplier)
	{
		if (OnMultiplierChanged != null)
		{
			OnMultiplierChanged(multiplier);
		}
	}

	/// <summary>
	/// Raised with no argument when the multiplier tab is clicked, so listeners choose the next
	/// multiplier themselves and may report it back through SetMultiplier.
	/// </summary>
	public event Action OnMultiplierChange;
	private void DispatchOnMultiplierChange()
	{
		if (OnMultiplierChange != null)
		{
			OnMultiplierChange();
		}
	}

	/// <summary>
	/// Height of one list row, taken from the first item's bounds. Every item slot and the scroll
	/// content length are measured in these steps.
	/// </summary>
	private float elementInterval;
	/// <summary>
	/// World y of the line between the gameplay area and this panel. The list fills the space from
	/// here down to the camera's bottom.
	/// </summary>
	private float gameplayBottomBorderY;

	private bool enable10Multiplier;

	public Dictionary<Constants.Gameplay.UpgradeTypes, UpgradeItem> UpgradeItemsDictionary { get { return upgradeItemsDictionary; } }
	public UpgradeNextKingdomItem NextWorldItem{ get { return nextWorldItem; } }

	public tk2dUIItem CloseButton { get { return closeButton; } }
	public tk2dUIItem InAppsTabButton { get { return inAppsTabButton; } }
	public tk2dUIItem RouletteButton { get { return rouletteButton; } }
	public tk2dSprite RouletteButtonUnderlaySprite { get { return rouletteButtonUnderlaySprite; } }
	public tk2dUIItem MaskButton { get { return maskButton; } }

	public void Init(tk2dTiledSprite horseCaveSprite)
	{
		upgradeItemsDictionary = new Dictionary<Constants.Gameplay.UpgradeTypes, UpgradeItem>();

		foreach (UpgradeItem upgradeItem in upgradeItemsList)
		{
			upgradeItem.Init();
			// Add throws if two serialized items share an AssociatedType.
			upgradeItemsDictionary.Add(upgradeItem.AssociatedType, upgradeItem);

			if (upgradeItem.AssociatedType == Constants.Gameplay.UpgradeTypes.Hero)
			{
				// The aura cooldown bar is centred on the Hero item's icon, keeping its own z.
				Vector3 iconCenter = upgradeItem.GetIconInitialCenterLocalPosition();
				auraBar.transform.localPosition = new Vector3(iconCenter.x, iconCenter.y, auraBar.transform.localPosition.z);
			}
		}

		nextWorldItem.Init();

		// Indexing element 0 requires upgradeItemsList to be non-empty.
		elementInterval = upgradeItemsList[0].GetBounds().size.y;

		// The sprite's dimensions are divided by 100 here, the same factor used below when the
		// camera width is multiplied by 100 to set the border sprite's width.
		gameplayBottomBorderY = horseCaveSprite.transform.position.y - horseCaveSprite.dimensions.y / 100;

		tabsBorderSprite.dimensions = new Vector2(Mathf.CeilToInt(MainManager.Instance.GlobalCameraRect.size.x * 100), tabsBorderSprite.dimensions.y);
		tabsBorderSprite.transform.localPosition = new Vector3(0, gameplayBottomBorderY, tabsBorderSprite.transform.localPosition.z);

		// The tab row is placed right to left: close at the camera's right edge, then the
		// multiplier tab, the in-apps tab and the roulette button, each offset from the one before
		// it. All of them rest on the border line.
		CloseButton.transform.localPosition = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - tabButtonSprite.GetBounds().extents.x,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			CloseButton.transform.localPosition.z);

		multiplierTabButton.transform.localPosition = new Vector3(
			CloseButton.transform.localPosition.x - tabButtonSprite.GetBounds().size.x + .4f,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			multiplierTabButton.transform.localPosition.z);

		inAppsTabButton.transform.localPosition = new Vector3(multiplierTabButton.transform.localPosition.x -
			tabButtonSprite.GetBounds().extents.x - inAppsTabButtonSprite.dimensions.x * .5f / 100 + .75f,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			inAppsTabButton.transform.localPosition.z);

		rouletteButton.transform.localPosition = new Vector3(inAppsTabButton.transform.localPosition.x -
			inAppsTabButtonSprite.dimensions.x * .5f / 100 - inAppsTabButtonSprite.GetBounds().extents.x + .75f,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			rouletteButton.transform.localPosition.z);

		tk2dUIMask uiMask = maskButton.GetComponent<tk2dUIMask>();
		uiMask.transform.localPosition = new Vector3(
			uiMask.transform.localPosition.x,
			gameplayBottomBorderY,
			uiMask.transform.localPosition.z);
			
		// The mask starts at the border and extends upward over the rest of the camera. Example:
		// camera yMin -5 and height 10 with the border at -1 gives 10 - 4 = 6 units.
		uiMask.size = new Vector2(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Abs(MainManager.Instance.GlobalCameraRect.size.y - (gameplayBottomBorderY - MainManager.Instance.GlobalCameraRect.yMin)));
		uiMask.Build();

		BoxCollider boxCollider = maskButton.GetComponent<BoxCollider>();
		boxCollider.size = new Vector3(uiMask.size.x, uiMask.size.y, boxCollider.size.z);
		// The collider is centred half its height above the mask origin, so it covers the same
		// area above the border.
		boxCollider.center = new Vector3(0, uiMask.size.y * .5f, boxCollider.center.z);

		auraReadyParticles.emit = false;

		// This subscribes once per Init call.
		multiplierTabButton.OnClick += DispatchOnMultiplierChange;
	}

	public void SetUpgradeItemsEnabledAndReposition(Dictionary<Constants.Gameplay.UpgradeTypes, int> upgradesDictionary)
	{
		// The layout runs with the scroll value at 0. The saved value is restored only after the
		// new content length is set.
		float scrollBarValueSaved = scrollBar.Value;
		scrollBar.Value = 0;

		List<Constants.Gameplay.UpgradeTypes> upgradesInStore = new List<Constants.Gameplay.UpgradeTypes>();
		// The order in which upgradesInStore is filled decides each item's slot, from top to
		// bottom.
		foreach (KeyValuePair<Constants.Gameplay.UpgradeTypes, UpgradeItem> kvp in upgradeItemsDictionary)
		{
			//If upgrade is in the given dictionary -> Active item
			if (upgradesDictionary.ContainsKey(kvp.Key))
			{
				// This records whether the item was already visible, so only items that are newly
				// enabled slide in.
				bool checkPopInTween = kvp.Value.gameObject.activeSelf;

				kvp.Value.gameObject.SetActive(true);

				//Pop in tween
				if(!checkPopInTween && kvp.Value.gameObject.activeSelf)
				{
					kvp.Value.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, kvp.Value.transform.localPosition.y, kvp.Value.transform.localPosition.z);
					// The item slides from the camera's width back to x 0 in 0.2 s. The true flag
					// makes DOTween ignore Time.timeScale, so the slide also plays while the game
					// is paused.
					kvp.Value.transform.DOLocalMoveX(0, .2f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);
				}
				else
				{
					kvp.Value.transform.localPosition = new Vector3(0, kvp.Value.transform.localPosition.y, kvp.Value.transform.localPosition.z);
				}

				upgradesInStore.Add(kvp.Key);
				continue;
			}

			//If upgrade is not in the given dictionary -> De-Active item
			kvp.Value.gameObject.SetActive(false);
		}

		float firstMoveAmount = 0;
		for (int i = 0; i < upgradesInStore.Count; i++)
		{
			upgradeItemsDictionary[upgradesInStore[i]].transform.localPosition = new Vector3(
				upgradeItemsDictionary[upgradesInStore[i]].transform.localPosition.x,
				((gameplayBottomBorderY + MainManager.Instance.GlobalCameraRect.min.y) / 2 ) - ((i - upgradesInStore.Count / 2f) * elementInterval),
				upgradeItemsDictionary[upgradesInStore[i]].transform.localPosition.z);

			if (i == 0)
			{
				// This is how far the first item's top sits above the border. Example: with 8
				// items the first item sits at y 3 with extents 1, so every item moves down 4 and
				// the first one touches the border. A negative value is clamped to 0, so items are
				// never pushed up.
				firstMoveAmount = upgradeItemsDictionary[upgradesInStore[i]].transform.localPosition.y - (gameplayBottomBorderY - upgradeItemsDictionary[upgradesInStore[i]].GetBounds().extents.y);
				if (firstMoveAmount < 0)
				{
					firstMoveAmount = 0;
				}
			}

			upgradeItemsDictionary[upgradesInStore[i]].transform.Translate(0, -firstMoveAmount, 0);
		}

		// The next-world item takes the slot after the last upgrade and gets the same downward
		// shift.
		nextWorldItem.transform.localPosition = new Vector3(
			nextWorldItem.transform.localPosition.x,
			((gameplayBottomBorderY + MainManager.Instance.GlobalCameraRect.min.y) / 2) - ((upgradesInStore.Count - upgradesInStore.Count / 2f) * elementInterval),
			nextWorldItem.transform.localPosition.z);

		nextWorldItem.transform.Translate(0, -firstMoveAmount, 0);

		scrollBar.VisibleAreaLength = Mathf.Abs(gameplayBottomBorderY - MainManager.Instance.GlobalCameraRect.min.y);
		// Content height is the Hero item's height plus one row per visible upgrade.
		scrollBar.ContentLength = upgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].GetBounds().size.y + (upgradesInStore.Count * elementInterval);
		scrollBar.Value = scrollBarValueSaved;

		upgradesBarTapBlocker.center = new Vector3(0, (MainManager.Instance.GlobalCameraRect.yMin + gameplayBottomBorderY) / 2, upgradesBarTapBlocker.center.z);
		// The blocker's height is the list height plus padding on both sides, capped at the space
		// between the border and the camera's bottom.
		upgradesBarTapBlocker.size = new Vector3(MainManager.Instance.GlobalCameraRect.size.x, Mathf.Min((upgradesInStore.Count + 1) * elementInterval + Constants.UI.UIScreenOffset * 2, gameplayBottomBorderY - MainManager.Instance.GlobalCameraRect.yMin), upgradesBarTapBlocker.size.z);

		scrollBarBoxCollider.size = new Vector3(upgradesBarTapBlocker.size.x, upgradesBarTapBlocker.size.y, scrollBarBoxCollider.size.z);
		scrollBarBoxCollider.center = new Vector3(upgradesBarTapBlocker.center.x, upgradesBarTapBlocker.center.y, scrollBarBoxCollider.center.z);

		// The tab border follows the Hero item's current y, so after the shift the tab row sits on
		// top of the list rather than at the fixed border.
		tabsBorderSprite.transform.localPosition = new Vector3(0, upgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].transform.localPosition.y + elementInterval - upgradeItemsDictionary[Constants.Gameplay.UpgradeTypes.Hero].GetBounds().extents.y, tabsBorderSprite.transform.localPosition.z);

		CloseButton.transform.localPosition = new Vector3(
			MainManager.Instance.GlobalCameraRect.xMax - tabButtonSprite.GetBounds().extents.x,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			CloseButton.transform.localPosition.z);

		multiplierTabButton.transform.localPosition = new Vector3(
			CloseButton.transform.localPosition.x - tabButtonSprite.GetBounds().size.x * .75f,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			multiplierTabButton.transform.localPosition.z);

		inAppsTabButton.transform.localPosition = new Vector3(multiplierTabButton.transform.localPosition.x -
			tabButtonSprite.GetBounds().extents.x - inAppsTabButtonSprite.dimensions.x * .5f / 100 + .75f,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			inAppsTabButton.transform.localPosition.z);

		rouletteButton.transform.localPosition = new Vector3(inAppsTabButton.transform.localPosition.x -
			inAppsTabButtonSprite.dimensions.x * .5f / 100 - inAppsTabButtonSprite.GetBounds().extents.x + .75f,
			tabsBorderSprite.transform.localPosition.y + tabButtonSprite.GetBounds().extents.y,
			rouletteButton.transform.localPosition.z);
	}

	public void SetAuraCooldownValue(float auraExplosionInterval)
	{
		auraBar.CooldownValue = auraExplosionInterval;
		// Particles run only while the value read back from the bar is at least 1, that is, while
		// the aura is ready.
		auraReadyParticles.emit = auraBar.CooldownValue >= 1.0f;
	}

	/// <summary>
	/// Pass dispatchEvent false to update the label without notifying OnMultiplierChanged
	/// listeners.
	/// </summary>
	public void SetMultiplier(int newMultiplier, bool dispatchEvent = true)
	{
		multiplierTabText.text = newMultiplier + "x";

		if (dispatchEvent)
		{
			DispatchOnMultiplierChanged(newMultiplier);
		}
	}

	public void SetMultiplierActive(bool enable10)
	{
		enable10Multiplier = enable10;

		// The multiplier tab and the in-apps tab are always shown or hidden together.
		multiplierTabButton.gameObject.SetActive(enable10Multiplier);
		inAppsTabButton.gameObject.SetActive(enable10Multiplier);
	}

	public void SetRouletteRewardMultiplier(bool showRoulette, int rewardType, DateTime expireDate)
	{
		if (showRoulette)
		{
			RouletteRewardMultiplierData activeRouletteRewardMultiplier = null;
			// rewardType is a 1-based index into ReturnRouletteRewards. A value of 0 or less means
			// no reward, and only a Multiplier-type entry counts as active.
			if (rewardType > 0 && MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[rewardType-1].Type == Constants.Gameplay.RouletteRewardTypes.Multiplier)
			{
				activeRouletteRewardMultiplier = (RouletteRewardMultiplierData)MainManager.Instance.DynamicBalanceData.ReturnRouletteRewards[rewardType-1];
			}

			// Each activeSelf check calls SetActive only when the state actually changes.
			if (rouletteButton.gameObject.activeSelf != showRoulette)
			{
				rouletteButton.gameObject.SetActive(showRoulette);
			}

			// With an active multiplier, the scroll label and progress bar replace the plain
			// roulette sprite. Without one, the reverse happens.
			if (rouletteRewardMultiplierScroll.gameObject.activeSelf != (activeRouletteRewardMultiplier == null ? false : true))
			{
				rouletteRewardMultiplierScroll.gameObject.SetActive(activeRouletteRewardMultiplier == null ? false : true);
			}

			if (rouletteButtonSprite.gameObject.activeSelf != (activeRouletteRewardMultiplier == null ? true : false))
			{
				rouletteButtonSprite.gameObject.SetActive(activeRouletteRewardMultiplier == null ? true : false);
			}

			if (rouletteRewardMultiplierProgressBar.gameObject.activeSelf != (activeRouletteRewardMultiplier == null ? false : true))
			{
				rouletteRewardMultiplierProgressBar.gameObject.SetActive(activeRouletteRewardMultiplier == null ? false : true);
			}

			if (activeRouletteRewardMultiplier != null)
			{
				rouletteRewardMultiplierScroll.SetText(activeRouletteRewardMultiplier.Multiplier + "x");
				// The bar fills as time runs out, with Duration taken as minutes. Example: a
				// Duration of 60 with 15 minutes left gives 1 - 0.25 = 0.75. Once expireDate has
				// passed, the ratio clamps to 0 and the bar is full.
				rouletteRewardMultiplierProgressBar.CooldownValue = (1 - (float)Utils.Clamp(expireDate.Subtract(DateTime.UtcNow).TotalMinutes / activeRouletteRewardMultiplier.Duration, 0, 1));
			}
		}
		else
		{
			// Hiding only switches the button off. The states of its child sprite, scroll and bar
			// stay as they were.
			if (rouletteButton.gameObject.activeSelf != showRoulette)
			{
				rouletteButton.gameObject.SetActive(showRoulette);
			}
		}
	}
}
