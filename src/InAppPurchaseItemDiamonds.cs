/*
 * Lays out one row of the diamonds in-app purchase list and fills it from the purchase entry
 * stored under its serialized type key. Init is called first: it subscribes to the buy button and
 * places the icon, texts, button and discount parts from left to right across the camera width.
 * SetData then reads the entry from MainManager.Instance.InAppsDictionary and writes the bonus,
 * icon, price and amount text. When the entry has a special offer, SetData also shows the discount
 * container and a countdown. A click on the buy button raises OnBuyButtonClicked with the row's
 * type key so that a listener can start the purchase.
 */
using UnityEngine;
using System;

/// <summary>
/// Class that represents a item of the inapp purchase of diamonds.
/// </summary>
public class InAppPurchaseItemDiamonds : MonoBehaviour
{
  [SerializeField]
  tk2dSprite iconSprite;
  [SerializeField]
  tk2dTextMesh nameAndDescriptionText;
  [SerializeField]
  tk2dTextMesh bonusText;
  [SerializeField]
  tk2dUIItem buyButton;
  [SerializeField]
  tk2dSprite buyButtonSprite;
  [SerializeField]
  tk2dTextMesh priceText;
  [SerializeField]
  Transform _discountContainer;
  [SerializeField]
  Transform _discountUnderlayContainer;
  [SerializeField]
  tk2dTextMesh _discountText;
  [SerializeField]
  tk2dSprite _discountCrossSprite;

  /// <summary>
  /// Gets the associated type.
  /// </summary>
  public string AssociatedType
  {
    get
    {
      return associatedType;
    }
  }

  [SerializeField]
  string associatedType;
  /// <summary>
  /// Set only in Init: x is the width of the global camera rect and y is a fixed 2, giving the
  /// horizontal span the children are placed in.
  /// </summary>
  Vector2 dimensions;

  /// <summary>
  /// Handler of OnBuyButtonClickedHandler event.
  /// </summary>
  public delegate void OnBuyButtonClickedHandler(string type);
  /// <summary>
  /// Occurs when on buy button clicked.
  /// </summary>
  public event OnBuyButtonClickedHandler OnBuyButtonClicked;

  /// <summary>
  /// Fires the OnBuyButtonClicked event.
  /// </summary>
  void DispatchOnBuyButtonClicked()
  {
    // Copies the delegate to a local so that the null check and the call use the same snapshot,
    // even if a subscriber leaves in between.
    OnBuyButtonClickedHandler handler = OnBuyButtonClicked;
    if (handler != null)
    {
      handler(associatedType);
    }
  }

  /// <summary>
  /// Inits this instance.
  /// </summary>
  public void Init()
  {
    // Each call adds another subscription, so Init is meant to run once per row; otherwise one
    // click would raise OnBuyButtonClicked several times.
    buyButton.OnClick += HandleBuyButtonOnClick;

    dimensions =
      new Vector2(MainManager.Instance.GlobalCameraRect.size.x, 2f);

    // Puts the icon's left edge a margin of 2.5% of the width in from the left side; with width 10
    // and icon half-width 0.5, x = -5 + 0.5 + 0.25 = -4.25.
    iconSprite.transform.localPosition = 
      new Vector3(
        -dimensions.x * 0.5f + iconSprite.GetUntrimmedBounds().extents.x + dimensions.x * 0.025f,
        iconSprite.transform.localPosition.y,
        iconSprite.transform.localPosition.z
      );

    // Starts the text one margin past the icon's right edge; continuing the example, x = -4.25 +
    // 0.5 + 0.25 = -3.5. The bonus text and the discount cross below are aligned from this value,
    // so the icon must be placed first.
    nameAndDescriptionText.transform.localPosition = 
      new Vector3(
        iconSprite.transform.localPosition.x + iconSprite.GetUntrimmedBounds().extents.x + dimensions.x * 0.025f,
        nameAndDescriptionText.transform.localPosition.y,
        nameAndDescriptionText.transform.localPosition.z
      );

    bonusText.transform.localPosition = 
      new Vector3(
        nameAndDescriptionText.transform.localPosition.x,
        bonusText.transform.localPosition.y,
        bonusText.transform.localPosition.z
      );

    // Mirrors the icon margin on the right side; with width 10 and button half-width 1, x = 5 - 1
    // - 0.25 = 3.75.
    buyButton.transform.localPosition = 
      new Vector3(
        dimensions.x * 0.5f - buyButtonSprite.GetBounds().extents.x - dimensions.x * 0.025f,
        buyButton.transform.localPosition.y,
        buyButton.transform.localPosition.z
      );

    _discountUnderlayContainer.transform.localPosition = 
      new Vector3(
        iconSprite.transform.localPosition.x,
        _discountUnderlayContainer.transform.localPosition.y,
        _discountUnderlayContainer.transform.localPosition.z
      );

    // Shifts the cross by its own half-width, so its left edge lines up with the left edge of the
    // name text.
    _discountCrossSprite.transform.localPosition =
      new Vector3(
        nameAndDescriptionText.transform.localPosition.x + _discountCrossSprite.GetBounds().extents.x,
        _discountCrossSprite.transform.localPosition.y,
        _discountCrossSprite.transform.localPosition.z
      );
  }

  /// <summary>
  /// Sets the data.
  /// </summary>
  public void SetData()
  {
    // An explicit cast, so an entry under this key that is not InAppDiamondsPurchaseData throws
    // rather than returning null.
    InAppDiamondsPurchaseData diamondsData = 
      (InAppDiamondsPurchaseData)(MainManager.Instance.InAppsDictionary[associatedType]);

    bonusText.text =
      MainManager.Instance.GlobalLocalization.GetEntryWithParams(
        LocalizationManager.Entries.XMoreDiamonds,
        new string[]{diamondsData.BonusPercentage.ToString()}
      );

    iconSprite.SetSprite(diamondsData.Name);
    priceText.text = diamondsData.PriceString;

    // With an offer, the name text holds two lines: the offered amount, then a fixed inline code
    // string and the amount without the offer.
    if (diamondsData.SpecialOffer != null)
    {
      // The active state is only toggled when it differs from the wanted state; the else branch
      // does the same.
      if (!_discountContainer.gameObject.activeSelf)
      {
        _discountContainer.gameObject.SetActive(true);
      }

      nameAndDescriptionText.text =
        MainManager.Instance.GlobalLocalization.GetEntryWithParams(
          LocalizationManager.Entries.BuyXDiamonds,
          new string[]{MainManager.Instance.WrapBigInteger(diamondsData.Diamonds)}
        ) + "\n^CB9B2AAFF" +
        MainManager.Instance.GlobalLocalization.GetEntryWithParams(
          LocalizationManager.Entries.BuyXDiamonds,
          new string[]{MainManager.Instance.WrapBigInteger(diamondsData.DiamondsWithoutOffer)}
        );

      // Time left is FinishedAt minus the current UTC time; once the offer has ended, this
      // TimeSpan is negative when it reaches GetTimerString.
      _discountText.text = 
        MainManager.Instance.GetTimerString(diamondsData.SpecialOffer.FinishedAt.Subtract(DateTime.UtcNow));
    }
    else
    {
      nameAndDescriptionText.text =
        MainManager.Instance.GlobalLocalization.GetEntryWithParams(
          LocalizationManager.Entries.BuyXDiamonds,
          new string[]{MainManager.Instance.WrapBigInteger(diamondsData.Diamonds)}
        );
      
      if (_discountContainer.gameObject.activeSelf)
      {
        _discountContainer.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Handles the buy button on click.
  /// </summary>
  void HandleBuyButtonOnClick()
  {
    DispatchOnBuyButtonClicked();
  }
}
