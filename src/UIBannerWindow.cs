/*
 * Shows a starter-pack offer screen and reports whether the player chose to buy it. Init anchors
 * the background to the bottom of the camera rect, the close button to its top-right corner and
 * the offer panel under the close button. It maps the buy button to OnClose(true) and the close
 * button to OnClose(false). SetData fills the title, the discount and the pack's price and
 * contents from the in-app catalogue held by MainManager.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class UIBannerWindow : UIWindowBase
{
	#region Members
	[SerializeField]
	tk2dSprite _backgroundSprite;
	[SerializeField]
	tk2dUIItem _closeButton;
	[SerializeField]
	tk2dSprite _closeButtonSprite;
	[SerializeField]
	tk2dSprite _starterPackWindowBackgroundSprite;
	[SerializeField]
	ScrollWithText _starterPackTitleScroll;
	[SerializeField]
	tk2dUIItem _starterPackBuyButton;
	[SerializeField]
	tk2dTextMesh _starterPackBuyButtonText;
	[SerializeField]
	tk2dTextMesh _starterPackCoinsText;
	[SerializeField]
	tk2dTextMesh _starterPackDiamondsText;
	[SerializeField]
	tk2dTextMesh _starterPackSkullsText;
	[SerializeField]
	tk2dTextMesh _starterPackGreenIngredientsText;
	[SerializeField]
	tk2dTextMesh _starterPackRedIngredientsText;
	[SerializeField]
	tk2dTextMesh _starterPackYellowIngredientsText;
	[SerializeField]
	tk2dTextMesh _starterPackBlackIngredientsText;
	[SerializeField]
	tk2dTextMesh _starterPackDiscountText;
	#endregion

	#region Events & handlers
	public event Action<bool> OnClose;
	void DispatchOnClose(bool accepted)
	{
		if(OnClose != null)
		{
			OnClose.Invoke(accepted);
		}
	}
	#endregion

	#region Public methods
	public void Init()
	{
		base.Init(0);

		// The background's bottom edge sits on the camera rect's bottom: y is yMin plus half the
		// sprite's height.
		this._backgroundSprite.transform.localPosition = new Vector3(this._backgroundSprite.transform.localPosition.x, MainManager.Instance.GlobalCameraRect.yMin + this._backgroundSprite.GetBounds().extents.y, this._backgroundSprite.transform.localPosition.z);
		// The close button is inset from the top-right corner by half its size plus
		// UIScreenOffset.
		this._closeButton.transform.localPosition = new Vector3(MainManager.Instance.GlobalCameraRect.xMax - this._closeButtonSprite.GetBounds().extents.x - Constants.UI.UIScreenOffset, MainManager.Instance.GlobalCameraRect.yMax - this._closeButtonSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset, this._closeButton.transform.localPosition.z);
		// The offer panel is centred horizontally, with its top edge UIScreenOffset below the
		// close button's bottom edge.
		this._starterPackWindowBackgroundSprite.transform.localPosition = new Vector3(0, this._closeButton.transform.localPosition.y - this._closeButtonSprite.GetBounds().extents.y - this._starterPackWindowBackgroundSprite.GetBounds().extents.y - Constants.UI.UIScreenOffset, this._starterPackWindowBackgroundSprite.transform.localPosition.z);

		// The buy button starts no purchase here; it only reports true to OnClose listeners.
		this._starterPackBuyButton.OnClick += () => 
		{
			DispatchOnClose(true);	
		};

		this._closeButton.OnClick += () => 
		{
			DispatchOnClose(false);
		};
	}

	public void SetData()
	{
		this._starterPackTitleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.StarterPackName));

		// The percentage shown is the fixed value 50, passed as the localization parameter.
		this._starterPackDiscountText.text = MainManager.Instance.GlobalLocalization.GetEntryWithParams(LocalizationManager.Entries.XPercentOff, new string[]{50.ToString()});

		// The cast needs the pack entry to be an InAppPackPurchaseData, since the pack's amounts
		// come from it.
		var targetInApp = (InAppPackPurchaseData)MainManager.Instance.InAppsDictionary["com.branelio.tapknight.starterpack"];
		// The button shows the pack price on the first line and a second catalogue item's price on
		// the next.
		this._starterPackBuyButtonText.text = targetInApp.PriceString + "\n" + MainManager.Instance.InAppsDictionary["com.branelio.tapknight.diamonds03"].PriceString;
		this._starterPackCoinsText.text = MainManager.Instance.WrapBigInteger(targetInApp.Coins);
		this._starterPackDiamondsText.text = MainManager.Instance.WrapBigInteger(targetInApp.Diamonds);
		this._starterPackSkullsText.text = MainManager.Instance.WrapBigInteger(targetInApp.Skulls);

		// Ingredient counts are looked up by colour group, so the pack needs an entry for each of
		// the four groups.
		this._starterPackGreenIngredientsText.text = targetInApp.Ingredients[Constants.Gameplay.IngredientGroups.Green].ToString();
		this._starterPackRedIngredientsText.text = targetInApp.Ingredients[Constants.Gameplay.IngredientGroups.Red].ToString();
		this._starterPackYellowIngredientsText.text = targetInApp.Ingredients[Constants.Gameplay.IngredientGroups.Yellow].ToString();
		this._starterPackBlackIngredientsText.text = targetInApp.Ingredients[Constants.Gameplay.IngredientGroups.Black].ToString();
	}
	#endregion
}
