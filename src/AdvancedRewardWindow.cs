/*
 * Fills and lays out a reward popup that shows up to three currency amounts plus either one
 * ingredient or a set of ingredient-group counts, then reports when the player accepts. Init must
 * run first so that an OK click reaches DispatchOnGetReward. That method raises OnGetReward with
 * the current type and the world positions of the three currency underlays and the ingredient
 * underlay, so listeners can start effects from where each reward is drawn. Either SetData
 * overload resets the button and the layout before each showing, and HideOKButton shrinks the
 * button away and hides the underlays.
 */
using UnityEngine;
using Constants;
using System.Collections.Generic;
using ScottGarland;
using DG.Tweening;
using CurrencyTypes = Constants.Gameplay.CurrencyTypes;
using IngredientTypes = Constants.Gameplay.IngredientTypes;
using IngredientGroups = Constants.Gameplay.IngredientGroups;

public class AdvancedRewardWindow : UIWindowBase
{
	#region Public Types & Constants

	/// <summary>
	/// Says which reward is shown. The currency-dictionary SetData sets NewKingdomReward, and the
	/// two pack values are passed to the pack SetData to choose its texts.
	/// </summary>
	public enum Types
	{
		NewKingdomReward = 0,
		StarterPackCollect,
		MegaPackCollect
	}

	#endregion

	#region Public Events

	/// <summary>
	/// The positions are read at dispatch time in slot order: diamonds (slot 0), coins (slot 1),
	/// skulls (slot 2), then the ingredient underlay.
	/// </summary>
	public delegate void OnGetRewardDelegate(AdvancedRewardWindow.Types newType, bool accepted, Vector3 diamondsPosition, Vector3 coinsPosition, Vector3 skullsPosition, Vector3 ingredientsPosition);
	public event OnGetRewardDelegate OnGetReward;

	#endregion

	#region Exposed Attributes

	[SerializeField] private tk2dSprite backgroundSprite;
	/// <summary>
	/// In all three currency arrays, index 0 is diamonds, 1 is coins and 2 is skulls, and slots are
	/// addressed directly, so each array needs at least three entries.
	/// </summary>
	[SerializeField] private tk2dSprite[] currencyUnderlays;
	[SerializeField] private tk2dSprite[] currencySprites;
	[SerializeField] private tk2dTextMesh[] currencyTexts;
	[SerializeField] private tk2dSprite ingredientUnderlay;
	[SerializeField] private tk2dSprite ingredientSprite;
	[SerializeField] private Transform multipleIngredientsContainer;
	/// <summary>
	/// Indexed by the integer value of IngredientGroups, with one text per group.
	/// </summary>
	[SerializeField] private tk2dTextMesh[] multiplerIngredientsTexts;
	[SerializeField] private tk2dUIItem okButton;
	[SerializeField] private tk2dTextMesh titleText;
	[SerializeField] private tk2dTextMesh descriptionText;
	[SerializeField] private tk2dTextMesh okButtonText;

	#endregion

	#region Internal Members

	/// <summary>
	/// The type last set by a SetData call, sent along with OnGetReward.
	/// </summary>
	private Types type;

	#endregion

	#region Private & Protected Methods

	private void DispatchOnGetReward(bool accepted)
	{
		if (OnGetReward != null)
		{
			// Positions are taken at click time, so any later movement of the underlays shows up
			// in what listeners receive.
			OnGetReward(type, accepted, currencyUnderlays[0].transform.position, currencyUnderlays[1].transform.position, currencyUnderlays[2].transform.position, ingredientUnderlay.transform.position);
		}
	}

	#endregion

	#region Public & Override Methods

	public void Init()
	{
		base.Init();
		// Each Init call adds another handler, so Init should run once per window or each click
		// would dispatch once per handler.
		okButton.OnClick += HandleOkButtonOnClick;
	}

	private void HandleOkButtonOnClick()
	{
		DispatchOnGetReward(true);
	}
	
	/// <summary>
	/// Lays out the new-kingdom reward from the dictionary's diamonds, skulls and optional coins,
	/// plus one ingredient sprite.
	/// </summary>
	public void SetData(Dictionary<CurrencyTypes, BigInteger> currencyDictionary, IngredientTypes ingredient)
	{
		type = Types.NewKingdomReward;
		// Kills any scale tween left by HideOKButton and restores full scale and input, so a
		// reused window shows a clickable button again.
		okButton.transform.DOKill();
		okButton.enabled = true;
		okButton.transform.localScale = new Vector3(1f, 1f, 1f);
		// Without coins, the diamond and skull slots sit side by side at y 2 (x -1.125 and 1.125)
		// and the coin slot is hidden. With coins, they drop to y 0.8 and spread to x -2.25 and
		// 2.25 around the coin slot, whose position this method leaves as it was.
		if (!currencyDictionary.ContainsKey(CurrencyTypes.Coins))
		{
			currencyUnderlays[0].gameObject.SetActive(true);
			currencyUnderlays[0].transform.localPosition = new Vector3(-1.125f, 2f, currencyUnderlays[0].transform.localPosition.z);
			currencyUnderlays[1].gameObject.SetActive(false);
			currencyUnderlays[2].gameObject.SetActive(true);
			currencyUnderlays[2].transform.localPosition = new Vector3(1.125f, 2f, currencyUnderlays[2].transform.localPosition.z);
		}
		else
		{
			currencyUnderlays[0].gameObject.SetActive(true);
			currencyUnderlays[0].transform.localPosition = new Vector3(-2.25f, 0.8f, currencyUnderlays[0].transform.localPosition.z);
			currencyUnderlays[1].gameObject.SetActive(true);
			currencyUnderlays[2].gameObject.SetActive(true);
			currencyUnderlays[2].transform.localPosition = new Vector3(2.25f, 0.8f, currencyUnderlays[2].transform.localPosition.z);
		}
		// Only keys present in the dictionary are written. A diamond or skull slot that is shown
		// but missing from the dictionary keeps its previous sprite and text.
		foreach(KeyValuePair<CurrencyTypes, BigInteger> p in currencyDictionary)
		{
			int index = -1;
			switch (p.Key)
			{
				case CurrencyTypes.Coins:
				index = 1;
				currencySprites[index].SetSprite(MainManager.Instance.UIAtlas, "coin");
				currencyTexts[index].color = new Color(0.9725f, 0.8862f, 0.2666f);
				break;

				case CurrencyTypes.Diamonds:
				index = 0;
				currencySprites[index].SetSprite(MainManager.Instance.UIAtlas, "diamonds");
				currencyTexts[index].color = new Color(1f, 1f, 1f);
				break;

				case CurrencyTypes.Skulls:
				index = 2;
				currencySprites[index].SetSprite(MainManager.Instance.UIAtlas, "skulls");
				currencyTexts[index].color = new Color(1f, 1f, 1f);
				break;
			}
			currencyTexts[index].text = MainManager.Instance.WrapBigInteger(p.Value);
			// Centres the icon and amount as a pair: the text moves right by the icon's half width
			// and the icon moves left by the text's estimated half width. With an icon half width
			// of 0.3 and a text half width of 0.5, the text lands at x 0.3 and the icon at x -0.5.
			currencyTexts[index].transform.localPosition = new Vector3(currencySprites[index].GetBounds().extents.x, -0.05f, 0f);
			currencySprites[index].transform.localPosition = new Vector3(-currencyTexts[index].GetEstimatedMeshBoundsForString(currencyTexts[index].text).extents.x, currencySprites[index].transform.localPosition.y, currencySprites[index].transform.localPosition.z);
		}
		// A single ingredient is shown and the per-group container is hidden, the reverse of the
		// pack layout.
		ingredientUnderlay.gameObject.SetActive(true);
		ingredientSprite.gameObject.SetActive(true);
		ingredientSprite.SetSprite(Gameplay.GetIngredientSpriteName(ingredient));
		multipleIngredientsContainer.gameObject.SetActive(false);
		titleText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NextKingdomStartRewardTitle);
		descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.NextKingdomStartReward);
		okButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.GetReward);
	}

	/// <summary>
	/// Shows a bought pack with all three currency slots at fixed spots (diamonds low left, coins
	/// high centre, skulls low right) and per-group ingredient counts in place of a single
	/// ingredient.
	/// </summary>
	public void SetData(Types newType, InAppPackPurchaseData inAppPack)
	{
		type = newType;
		okButton.transform.DOKill();
		okButton.enabled = true;
		okButton.transform.localScale = new Vector3(1f, 1f, 1f);
		currencyUnderlays[0].gameObject.SetActive(true);
		currencyUnderlays[0].transform.localPosition = new Vector3(-2.25f, 0.8f, currencyUnderlays[0].transform.localPosition.z);
		currencyUnderlays[1].gameObject.SetActive(true);
		currencyUnderlays[1].transform.localPosition = new Vector3(0f, 2f, currencyUnderlays[1].transform.localPosition.z);
		currencyUnderlays[2].gameObject.SetActive(true);
		currencyUnderlays[2].transform.localPosition = new Vector3(2.25f, 0.8f, currencyUnderlays[2].transform.localPosition.z);
		currencySprites[0].SetSprite(MainManager.Instance.UIAtlas, "diamonds");
		currencyTexts[0].color = new Color(1f, 1f, 1f);
		currencyTexts[0].text = MainManager.Instance.WrapBigInteger(inAppPack.Diamonds);
		currencySprites[1].SetSprite(MainManager.Instance.UIAtlas, "coin");
		currencyTexts[1].color = new Color(0.9725f, 0.8862f, 0.2666f);
		currencyTexts[1].text = MainManager.Instance.WrapBigInteger(inAppPack.Coins);
		currencySprites[2].SetSprite(MainManager.Instance.UIAtlas, "skulls");
		currencyTexts[2].color = new Color(1f, 1f, 1f);
		currencyTexts[2].text = MainManager.Instance.WrapBigInteger(inAppPack.Skulls);
		// The loop runs to currencyTexts.Length and indexes currencySprites with the same i, so
		// the sprite array must be at least as long.
		for (int i=0; i<currencyTexts.Length; i++)
		{
			currencyTexts[i].transform.localPosition = new Vector3(currencySprites[i].GetBounds().extents.x, -0.05f, 0f);
			currencySprites[i].transform.localPosition = new Vector3(-currencyTexts[i].GetEstimatedMeshBoundsForString(currencyTexts[i].text).extents.x, currencySprites[i].transform.localPosition.y, currencySprites[i].transform.localPosition.z);
		}
		ingredientUnderlay.gameObject.SetActive(true);
		ingredientSprite.gameObject.SetActive(false);
		multipleIngredientsContainer.gameObject.SetActive(true);
		// Only groups listed in the pack get new text, and a count of 3 shows as "x3". Texts for
		// other groups keep whatever they last showed.
		foreach(KeyValuePair<IngredientGroups, int> p in inAppPack.Ingredients)
		{
			int index = (int)p.Key;
			multiplerIngredientsTexts[index].text = "x" + p.Value.ToString();
		}
		// A NewKingdomReward type matches no case here, so the title, description and button texts
		// stay as they were.
		switch (type)
		{
			case Types.StarterPackCollect:
				titleText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseOK);
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.StarterPackName);
				okButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great);
				break;

			case Types.MegaPackCollect:
				titleText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.PurchaseOK);
				descriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.MegaPackName);
				okButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Great);
				break;
		}
	}

	/// <summary>
	/// Disables clicks at once, then scales the button to zero over 0.1 s on an update that ignores
	/// time scale, so the tween finishes even while the game is paused. All underlays are hidden
	/// immediately.
	/// </summary>
	public void HideOKButton()
	{
		okButton.transform.DOKill();
		okButton.enabled = false;
		okButton.transform.DOScale(new Vector3(0f, 0f, 1f), 0.1f).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Normal, true);
		foreach(var underlay in currencyUnderlays)
		{
			underlay.gameObject.SetActive(false);
		}
		ingredientUnderlay.gameObject.SetActive(false);
	}

	#endregion
}
