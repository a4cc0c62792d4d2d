/*
 * Drives the remove-ads purchase panel. Init fills in the localized title and description and
 * forwards buy-button clicks to OnRemoveAdsBuy. SetRemoveAdsData switches the button between a
 * priced, clickable state and a disabled "purchased" state, based on
 * MainManager.Instance.RemoveAdsPurchased. GetLowerPoint exposes a marker height for layout.
 */
using UnityEngine;
using System;

public class InAppPurchaseNotSoBestItems : MonoBehaviour
{
   [SerializeField] private ScrollWithText _removeAdsTitleScroll;
   [SerializeField] private tk2dSprite _removeAdsWindowBackground;
   [SerializeField] private tk2dTextMesh _removeAdsDescriptionText;
   [SerializeField] private tk2dUIItem _removeAdsBuyButton;
   [SerializeField] private tk2dSprite _removeAdsBuyButtonSprite;
   [SerializeField] private tk2dTextMesh _removeAdsBuyButtonText;
   [SerializeField] private Transform _lowerPoint;

   public event Action OnRemoveAdsBuy;

   private void DispatchOnRemoveAdsBuy()
   {
      // An event with no subscribers is null, so it is only invoked when something is listening.
      if(OnRemoveAdsBuy != null)
      {
         OnRemoveAdsBuy();
      }
   }

   public void Init()
   {
      _removeAdsTitleScroll.SetText(MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RemoveAdsName));
      _removeAdsDescriptionText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.RemoveAdsDescription);
      // Each Init call adds one more subscription, so the event fires once per call made.
      _removeAdsBuyButton.OnClick += DispatchOnRemoveAdsBuy;
   }

   public void SetRemoveAdsData()
   {
      // This branch is re-evaluated on every call, so calling again after a purchase moves the
      // button into the purchased state.
      if(!MainManager.Instance.RemoveAdsPurchased)
      {
         _removeAdsBuyButton.enabled = true;
         _removeAdsBuyButtonSprite.SetSprite("btnGreen");
         // The price text comes from the in-app entry for the remove-ads product ID.
         _removeAdsBuyButtonText.text = MainManager.Instance.InAppsDictionary["com.branelio.tapknight.removeads"].PriceString;
      }
      else
      {
         // The component is turned off and given the unavailable sprite, so the button stops
         // looking and acting like a purchase option.
         _removeAdsBuyButton.enabled = false;
         _removeAdsBuyButtonSprite.SetSprite("btnUnavailable");
         _removeAdsBuyButtonText.text = MainManager.Instance.GlobalLocalization.GetEntry(LocalizationManager.Entries.Purchased);
      }
   }

   public float GetLowerPoint()
   {
      // This is the marker's y relative to its parent, not a world position.
      return _lowerPoint.transform.localPosition.y;
   }
}
