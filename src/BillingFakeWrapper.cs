/*
 * Billing wrapper with no store behind it. It raises none of its events, never reports products as
 * fetched, ignores buy and restore requests, and returns null for every purchased-product lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BillingFakeWrapper : MonoBehaviour, IBillingWrapper
{
	public event Action OnProductsChanged = delegate{};
	public event Action<string, string> OnProductBuyCompleted = delegate{};
	public event Action<List<string>, string, bool> OnProductsRestoreCompleted = delegate{};

	#region IBillingWrapper implementation

	public bool InAppsFetched { get; private set; }

	public void Init()
	{
		InAppsFetched = false;
	}

	public void UpdateProductsIfNeeded()
	{
		
	}

	public void BuyProduct(string id)
	{
		
	}

	public void RestorePurchases()
	{
		
	}

	public InAppBasePurchaseData TryToGetLastPurchasedProduct(string expectedID)
	{
		return null;
	}

	#endregion
}
