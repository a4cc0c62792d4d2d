/*
 * Init must run first. It forwards each button's click to that button's event, hides both flares
 * and lays out the rows. Nothing here buys anything; the owner listens to the events and pushes
 * data back through the Set methods. When the permanent or starter row changes visibility, the
 * rows are laid out again and OnSizeChanged is raised, so the owner can move whatever sits below
 * GetLowerPoint. The refill button follows two flags. While a bought multiplier is active, both
 * multiplier prices are replaced by a countdown rewritten every frame.
 */
using System;
using System.Collections.Generic;
using ScottGarland;
using UnityEngine;

// The shop's top block: the free offers (diamonds for a video, golden rain, cooldowns refill) and the
// featured in-apps (permanent 3x, starter pack, mega pack, two damage multipliers). Bought one-off
// packs are removed and the rest close up, so the block's height changes.
public class InAppPurchaseBestItems : MonoBehaviour
{
	[SerializeField] private tk2dUIItem freeDiamondsButton;
	[SerializeField] private tk2dSprite freeDiamondsButtonSprite;
	[SerializeField] private tk2dUIItem goldenRainButton;
	[SerializeField] private tk2dTextMesh goldenRainRewardText;
	[SerializeField] private tk2dSprite goldenRainFlare;
	[SerializeField] private tk2dUIItem refillCooldownsButton;
	[SerializeField] private tk2dSprite refillCooldownsButtonSprite;
	[SerializeField] private tk2dTextMesh refillCooldownsPriceText;
	/// <summary>
	/// Its starting y is the top slot; LayoutItems reads it as the first position every time.
	/// </summary>
	[SerializeField] private Transform permanent3xItem;
	[SerializeField] private tk2dUIItem permanent3xButton;
	[SerializeField] private tk2dTextMesh permanent3xPriceText;
	[SerializeField] private Transform starterPackItem;
	[SerializeField] private tk2dUIItem starterPackButton;
	[SerializeField] private tk2dTextMesh starterPackPriceText;
	[SerializeField] private tk2dTextMesh starterPackContentText;
	[SerializeField] private Transform megaPackItem;
	[SerializeField] private tk2dUIItem megaPackButton;
	[SerializeField] private tk2dTextMesh megaPackPriceText;
	[SerializeField] private tk2dTextMesh megaPackContentText;
	[SerializeField] private tk2dSprite megaPackFlare;
	[SerializeField] private Transform megaPackDiscountContainer;
	[SerializeField] private tk2dTextMesh megaPackDiscountText;
	[SerializeField] private tk2dUIItem smallDamageMultiplierButton;
	[SerializeField] private tk2dSprite smallDamageMultiplierButtonSprite;
	[SerializeField] private tk2dTextMesh smallDamageMultiplierPriceText;
	[SerializeField] private tk2dTextMesh smallDamageMultiplierDescriptionText;
	[SerializeField] private Transform smallDamageMultiplierDiscountContainer;
	[SerializeField] private tk2dTextMesh smallDamageMultiplierDiscountText;
	[SerializeField] private tk2dUIItem largeDamageMultiplierButton;
	[SerializeField] private tk2dSprite largeDamageMultiplierButtonSprite;
	[SerializeField] private tk2dTextMesh largeDamageMultiplierPriceText;
	[SerializeField] private tk2dTextMesh largeDamageMultiplierDescriptionText;
	[SerializeField] private Transform largeDamageMultiplierDiscountContainer;
	[SerializeField] private tk2dTextMesh largeDamageMultiplierDiscountText;
	/// <summary>
	/// LayoutItems places it one spacing under the large multiplier row; GetLowerPoint reports its
	/// local y.
	/// </summary>
	[SerializeField] private Transform lowerPoint;
	/// <summary>
	/// Vertical step between rows in local units; a positive value stacks the rows downward.
	/// </summary>
	[SerializeField] private float itemsSpacing;

	/// <summary>
	/// The refill is clickable only while refillActive is true and refillBlocked is false.
	/// </summary>
	private bool refillActive;
	private bool refillBlocked;
	/// <summary>
	/// Set only by SetIapDamageMultiplierMode; while active, Update rewrites both price texts from
	/// the expiry date, which is read as UTC.
	/// </summary>
	private bool iapDamageMultiplierActive;
	private DateTime iapDamageMultiplierExpireDate;

	public event Action OnFreeDiamondsBuy;
	public event Action OnGoldenRainBuy;
	public event Action OnRefillCooldowns;
	public event Action OnPermanent3xBuy;
	public event Action OnStarterPackBuy;
	public event Action OnMegaPackBuy;
	public event Action OnSmallDamageMultiplierBuy;
	public event Action OnLargeDamageMultiplierBuy;
	/// <summary>
	/// Raised only when a row's visibility actually flips, after the new layout has been applied.
	/// </summary>
	public event Action OnSizeChanged;

	/// <summary>
	/// Each Dispatch method checks for listeners first, since raising a null event would throw.
	/// </summary>
	private void DispatchOnFreeDiamondsBuy()
	{
		if (OnFreeDiamondsBuy != null)
		{
			OnFreeDiamondsBuy();
		}
	}

	private void DispatchOnGoldenRainBuy()
	{
		if (OnGoldenRainBuy != null)
		{
			OnGoldenRainBuy();
		}
	}

	private void DispatchOnRefillCooldowns()
	{
		if (OnRefillCooldowns != null)
		{
			OnRefillCooldowns();
		}
	}

	private void DispatchOnPermanent3xBuy()
	{
		if (OnPermanent3xBuy != null)
		{
			OnPermanent3xBuy();
		}
	}

	private void DispatchOnStarterPackBuy()
	{
		if (OnStarterPackBuy != null)
		{
			OnStarterPackBuy();
		}
	}

	private void DispatchOnMegaPackBuy()
	{
		if (OnMegaPackBuy != null)
		{
			OnMegaPackBuy();
		}
	}

	private void DispatchOnSmallDamageMultiplierBuy()
	{
		if (OnSmallDamageMultiplierBuy != null)
		{
			OnSmallDamageMultiplierBuy();
		}
	}

	private void DispatchOnLargeDamageMultiplierBuy()
	{
		if (OnLargeDamageMultiplierBuy != null)
		{
			OnLargeDamageMultiplierBuy();
		}
	}

	private void DispatchOnSizeChanged()
	{
		if (OnSizeChanged != null)
		{
			OnSizeChanged();
		}
	}

	/// <summary>
	/// Call once; a second call would subscribe again and raise each event twice per click.
	/// </summary>
	public void Init()
	{
		freeDiamondsButton.OnClick += DispatchOnFreeDiamondsBuy;
		goldenRainButton.OnClick += DispatchOnGoldenRainBuy;
		refillCooldownsButton.OnClick += DispatchOnRefillCooldowns;
		permanent3xButton.OnClick += DispatchOnPermanent3xBuy;
		starterPackButton.OnClick += DispatchOnStarterPackBuy;
		megaPackButton.OnClick += DispatchOnMegaPackBuy;
		smallDamageMultiplierButton.OnClick += DispatchOnSmallDamageMultiplierBuy;
		largeDamageMultiplierButton.OnClick += DispatchOnLargeDamageMultiplierBuy;
		HighlightGoldenRain(false);
		HighlightMegaPack(false);
		// This first layout uses the rows' active states from the scene, before any Set...Data
		// call has run.
		LayoutItems();
	}

	// The golden rain pays the mini coins reward times the golden dragon multiplier.
	public void SetDataOnOpen(BigInteger miniCoinsReward)
	{
		// For a reward of 50 and a multiplier of 3 it shows 150, formatted by WrapBigInteger.
		goldenRainRewardText.text = MainManager.Instance.WrapBigInteger(miniCoinsReward * MainManager.Instance.DynamicBalanceData.GoldenDragonRewardMultiplier);
	}

	public void SetVideoAdsAvailable(bool available)
	{
		// The item and its sprite both follow the flag, as on the refill and multiplier buttons.
		freeDiamondsButton.enabled = available;
		freeDiamondsButtonSprite.SetSprite(available ? "btnGreen" : "btnUnavailable");
	}

	public void HighlightGoldenRain(bool highlight)
	{
		goldenRainFlare.gameObject.SetActive(highlight);
	}

	public void HighlightMegaPack(bool highlight)
	{
		megaPackFlare.gameObject.SetActive(highlight);
	}

	// The refill is offered only while some powerup is reloading; during a refill's own reload
	// animation the button is blocked and keeps the last requested state for afterwards.
	public void SetRefillActive(bool active)
	{
		refillActive = active;
		UpdateRefillButton();
	}

	public void SetRefillPrice(BigInteger price)
	{
		refillCooldownsPriceText.text = MainManager.Instance.WrapBigInteger(price);
	}

	/// <summary>
	/// Pair with UnblockCooldownsRefillButtonAfterReload. SetRefillActive calls made while blocked
	/// are kept and take effect on unblock.
	/// </summary>
	public void BlockCooldownsRefillButtonDuringReload()
	{
		refillBlocked = true;
		UpdateRefillButton();
	}

	public void UnblockCooldownsRefillButtonAfterReload()
	{
		refillBlocked = false;
		UpdateRefillButton();
	}

	public void SetPermanent3xData()
	{
		permanent3xPriceText.text = MainManager.Instance.InAppsDictionary["com.branelio.tapknight.3xpermanent"].PriceString;
		// The row is hidden once MainManager reports the permanent purchase.
		SetItemShown(permanent3xItem, !MainManager.Instance.PermanentInAppPurchased);
	}

	public void SetStarterPackData()
	{
		// The cast requires this key's entry to be a pack; any other type throws
		// InvalidCastException.
		InAppPackPurchaseData pack = (InAppPackPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.starterpack"];
		starterPackPriceText.text = pack.PriceString;
		starterPackContentText.text = GetPackContentString(pack);
		SetItemShown(starterPackItem, !MainManager.Instance.StarterInAppPurchased);
	}

	public void SetMegaPackData()
	{
		InAppPackPurchaseData pack = (InAppPackPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.megapack"];
		megaPackPriceText.text = pack.PriceString;
		megaPackContentText.text = GetPackContentString(pack);
		// The mega pack row is never hidden here, so it does not go through SetItemShown.
		SetDiscount(pack.SpecialOffer, megaPackDiscountContainer, megaPackDiscountText);
	}

	public void SetDamageMultiplierSmallData()
	{
		SetDamageMultiplierData((InAppDamageMultiplierPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.25x1h"], smallDamageMultiplierPriceText, smallDamageMultiplierDescriptionText, smallDamageMultiplierDiscountContainer, smallDamageMultiplierDiscountText);
	}

	public void SetDamageMultiplierLargeData()
	{
		SetDamageMultiplierData((InAppDamageMultiplierPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.25x1w"], largeDamageMultiplierPriceText, largeDamageMultiplierDescriptionText, largeDamageMultiplierDiscountContainer, largeDamageMultiplierDiscountText);
	}

	// While a bought multiplier runs, both multiplier offers show its time left and cannot be bought.
	public void SetIapDamageMultiplierMode(bool active, DateTime expireDate)
	{
		iapDamageMultiplierActive = active;
		iapDamageMultiplierExpireDate = expireDate;
		smallDamageMultiplierButton.enabled = !active;
		largeDamageMultiplierButton.enabled = !active;
		smallDamageMultiplierButtonSprite.SetSprite(active ? "btnUnavailable" : "btnGreen");
		largeDamageMultiplierButtonSprite.SetSprite(active ? "btnUnavailable" : "btnGreen");
		// When switching back to inactive, both rows are rewritten so their prices replace the
		// countdown; the time-left call after this then returns at once.
		if (!active)
		{
			SetDamageMultiplierSmallData();
			SetDamageMultiplierLargeData();
		}
		UpdateDamageMultiplierTimeLeft();
	}

	public float GetLowerPoint()
	{
		return lowerPoint.localPosition.y;
	}

	private void Update()
	{
		if (iapDamageMultiplierActive)
		{
			UpdateDamageMultiplierTimeLeft();
		}
	}

	private void UpdateDamageMultiplierTimeLeft()
	{
		if (!iapDamageMultiplierActive)
		{
			return;
		}
		TimeSpan timeLeft = iapDamageMultiplierExpireDate.Subtract(DateTime.UtcNow);
		// After expiry the countdown stays at zero instead of showing a negative time.
		if (timeLeft.TotalSeconds < 0)
		{
			timeLeft = TimeSpan.Zero;
		}
		// Hours are the total, not the day part, so 30 h 5 min 9 s shows 30:05:09.
		string timeLeftString = ((int)timeLeft.TotalHours).ToString("00") + ":" + timeLeft.Minutes.ToString("00") + ":" + timeLeft.Seconds.ToString("00");
		smallDamageMultiplierPriceText.text = timeLeftString;
		largeDamageMultiplierPriceText.text = timeLeftString;
	}

	// A special offer shows as on the diamond rows: the offered value, then greyed the value without
	// the offer, and the offer's time left.
	private void SetDamageMultiplierData(InAppDamageMultiplierPurchaseData data, tk2dTextMesh priceText, tk2dTextMesh descriptionText, Transform discountContainer, tk2dTextMesh discountText)
	{
		descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XTapDamage, data.Multiplier.ToString());
		if (data.SpecialOffer != null)
		{
			// The second line repeats the entry with the multiplier that applies without the
			// offer.
			descriptionText.text += "\n^CB9B2AAFF" + MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XTapDamage, data.MultiplierWithoutOffer.ToString());
		}
		SetDiscount(data.SpecialOffer, discountContainer, discountText);
		// While a multiplier runs, the price text holds the countdown, so only the description and
		// discount change.
		if (!iapDamageMultiplierActive)
		{
			priceText.text = data.PriceString;
		}
	}

	// As the pack's reward window lists it: diamonds, coins, skulls, then each ingredient group's count;
	// under a special offer, greyed below, the amounts without the offer (as on the diamond rows).
	private string GetPackContentString(InAppPackPurchaseData pack)
	{
		// Each amount ends with a newline. Ingredient counts share one line, so two groups of 5
		// and 3 give "x5 x3 ".
		string content = MainManager.Instance.WrapBigInteger(pack.Diamonds) + "\n" + MainManager.Instance.WrapBigInteger(pack.Coins) + "\n" + MainManager.Instance.WrapBigInteger(pack.Skulls) + "\n";
		foreach (KeyValuePair<Constants.Gameplay.IngredientGroups, int> p in pack.Ingredients)
		{
			content += "x" + p.Value.ToString() + " ";
		}
		if (pack.SpecialOffer != null)
		{
			content += "\n^CB9B2AAFF" + MainManager.Instance.WrapBigInteger(pack.DiamondsWithoutOffer) + "\n" + MainManager.Instance.WrapBigInteger(pack.CoinsWithoutOffer) + "\n" + MainManager.Instance.WrapBigInteger(pack.SkullsWithoutOffer);
		}
		return content;
	}

	private void SetDiscount(IAPSpecialOffer offer, Transform discountContainer, tk2dTextMesh discountText)
	{
		// The time left is computed only here, so the discount timer keeps this value until the
		// data is set again.
		discountContainer.gameObject.SetActive(offer != null);
		if (offer != null)
		{
			discountText.text = MainManager.Instance.GetTimerString(offer.FinishedAt.Subtract(DateTime.UtcNow));
		}
	}

	private void UpdateRefillButton()
	{
		// Active but blocked during a reload shows unavailable; on unblock it becomes available
		// again if still active.
		bool available = refillActive && !refillBlocked;
		refillCooldownsButton.enabled = available;
		refillCooldownsButtonSprite.SetSprite(available ? "btnGreen" : "btnUnavailable");
	}

	private void SetItemShown(Transform item, bool shown)
	{
		// Only a real change triggers a new layout and OnSizeChanged, so repeated calls with the
		// same state do nothing.
		if (item.gameObject.activeSelf != shown)
		{
			item.gameObject.SetActive(shown);
			LayoutItems();
			DispatchOnSizeChanged();
		}
	}

	// The one-off packs stack from the top; the lower point follows the last shown one.
	private void LayoutItems()
	{
		// Starting from permanent3xItem's own y keeps the top fixed whether or not that row is
		// shown. With top 0 and spacing 2, hiding the starter pack puts the mega pack at -2
		// instead of -4.
		float y = permanent3xItem.localPosition.y;
		foreach (Transform item in new Transform[] { permanent3xItem, starterPackItem, megaPackItem })
		{
			if (item.gameObject.activeSelf)
			{
				item.localPosition = new Vector3(item.localPosition.x, y, item.localPosition.z);
				y -= itemsSpacing;
			}
		}
		float lowestY = y;
		// The multiplier rows are moved through their buttons' parents and are always placed,
		// below the last shown pack.
		foreach (Transform item in new Transform[] { smallDamageMultiplierButton.transform.parent, largeDamageMultiplierButton.transform.parent })
		{
			item.localPosition = new Vector3(item.localPosition.x, lowestY, item.localPosition.z);
			lowestY -= itemsSpacing;
		}
		// With all three packs shown, top 0 and spacing 2, the multiplier rows sit at -6 and -8
		// and the lower point at -10.
		lowerPoint.localPosition = new Vector3(lowerPoint.localPosition.x, lowestY, lowerPoint.localPosition.z);
	}
}
