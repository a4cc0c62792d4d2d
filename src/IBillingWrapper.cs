/*
 * Contract for in-app billing: initialize, refresh products, buy by ID and restore purchases,
 * reporting results through events and telling whether products were fetched.
 */
using System;
using System.Collections.Generic;

public interface IBillingWrapper
{
  event Action OnProductsChanged;
  event Action<string, string> OnProductBuyCompleted;
  event Action<List<string>, string, bool> OnProductsRestoreCompleted;

  bool InAppsFetched { get; }

  void Init();

  void UpdateProductsIfNeeded();

  void BuyProduct(string id);

  void RestorePurchases();

  InAppBasePurchaseData TryToGetLastPurchasedProduct(string expectedID);
}
