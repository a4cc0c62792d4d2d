/*
 * Connects the game's purchase flow to the native billing plugin. Init subscribes to the plugin's
 * product, purchase and restore events, and it has to run before UpdateProductsIfNeeded,
 * BuyProduct or RestorePurchases, or their results never reach the handlers. Fetched store prices
 * are written into MainManager's InAppsDictionary and set InAppsFetched, which gates buying and
 * restoring. A completed native purchase is checked by an HTTP verification request in
 * PostBuyCoroutine. Each outcome is then reported through OnProductBuyCompleted with a null error
 * on success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;
using VoxelBusters.NativePlugins;
using System.Text;

public class BillingCustomWrapper : MonoBehaviour, IBillingWrapper
{
	/// <summary>
	/// Each event starts with an empty delegate, so it can be raised without a null check when
	/// nothing is subscribed.
	/// </summary>
	public event Action OnProductsChanged = delegate{};
	public event Action<string, string> OnProductBuyCompleted = delegate{};
	public event Action<List<string>, string, bool> OnProductsRestoreCompleted = delegate{};

	#region IBillingWrapper implementation

	public bool InAppsFetched { get; private set; }

	/// <summary>
	/// Set from the catalog in BuyProduct through Copy(); TryToGetLastPurchasedProduct reads it
	/// back.
	/// </summary>
	private InAppBasePurchaseData _lastPurchasedProduct;

	/// <summary>
	/// Set by RestorePurchases and cleared when a restore result is reported, so listeners can tell
	/// a requested restore from one the plugin reports by itself.
	/// </summary>
	private bool _restorePurchasesCalledManually = false;

	public void Init()
	{
		InAppsFetched = false;
		_lastPurchasedProduct = null;
		_restorePurchasesCalledManually = false;
		
		// The handlers are added with +=, so each further Init call adds another subscription and
		// each event is then handled once more.
		Billing.DidFinishRequestForBillingProductsEvent += HandleNativePluginsOnProductsUpdated;
		Billing.DidFinishProductPurchaseEvent += HandleNativePluginsOnPurchaseCompleted;
		Billing.DidFinishRestoringPurchasesEvent += HandleNativePluginsOnPurchasesRestored;
	}

	public void UpdateProductsIfNeeded()
	{
		// A successful fetch leaves InAppsFetched true, so later calls send no request; a failed
		// fetch leaves it false, so the next call tries again.
		if (NPBinding.Billing.IsAvailable() && !InAppsFetched)
		{
			NPBinding.Billing.RequestForBillingProducts(NPSettings.Billing.Products);
		}
	}

	public void BuyProduct(string id)
	{
		// The id must be a key of InAppsDictionary, or the indexer throws before any store call is
		// made.
		_lastPurchasedProduct = MainManager.Instance.InAppsDictionary[id].Copy();
		
		BillingProduct toPurchase = null;
		// The store product is looked up only after prices were fetched; otherwise toPurchase
		// stays null and ERROR_GENERAL is reported.
		if (NPBinding.Billing.IsAvailable() && InAppsFetched)
		{
			toPurchase = NPBinding.Billing.GetStoreProduct(id);
		}

		if (toPurchase != null)
		{
			// A product the plugin already reports as owned is not bought again; listeners get
			// ERROR_RESTORE_OFFER with a null id.
			if (!NPBinding.Billing.IsProductPurchased(toPurchase))
			{
				NPBinding.Billing.BuyProduct(toPurchase);
			}
			else
			{
				StartCoroutine(PostBuyCoroutine(null, BillingConstants.ERROR_RESTORE_OFFER));
			}
			return;
		}
		else
		{
			StartCoroutine(PostBuyCoroutine(null, BillingConstants.ERROR_GENERAL));
		}	
	}

	public void RestorePurchases()
	{
		// The flag is set even when the restore fails at once, so that error report also counts as
		// manual.
		_restorePurchasesCalledManually = true;
		if (NPBinding.Billing.IsAvailable() && InAppsFetched)
		{
			NPBinding.Billing.RestorePurchases();
		}
		else
		{
			// Reuses the restore handler with null transactions, which reports an empty list
			// together with ERROR_GENERAL.
			HandleNativePluginsOnPurchasesRestored(null, BillingConstants.ERROR_GENERAL);
		}
	}

	public InAppBasePurchaseData TryToGetLastPurchasedProduct(string expectedID)
	{
		// The cached entry is returned only when its Type equals expectedID; otherwise the catalog
		// entry is used, and that lookup throws if expectedID is not a key.
		if (_lastPurchasedProduct != null && _lastPurchasedProduct.Type == expectedID)
		{
			return _lastPurchasedProduct;
		}

		return MainManager.Instance.InAppsDictionary[expectedID];
	}

	#endregion

	#region private and custom methods

	private void HandleNativePluginsOnProductsUpdated(BillingProduct[] products, string error)
	{
		// Only an error-free, non-empty response updates prices, and store ids missing from the
		// catalog are skipped. For example, if the store returns A and C and the catalog holds A
		// and B, only A is updated.
		if (error == null && products.Length > 0)
		{
			var dictionary = MainManager.Instance.InAppsDictionary;
			for (int i = 0; i < products.Length; i++)
			{
				if (dictionary.ContainsKey(products[i].ProductIdentifier))
				{
					dictionary[products[i].ProductIdentifier].Price = products[i].Price;
					dictionary[products[i].ProductIdentifier].Currency = products[i].CurrencyCode;
					dictionary[products[i].ProductIdentifier].PriceString = products[i].LocalizedPrice;
				}
			}
			InAppsFetched = true;
			OnProductsChanged();
		}
		else
		{
			// A failed or empty response marks prices as not fetched, which blocks buying and
			// restoring until a later fetch succeeds.
			InAppsFetched = false;
		}
	}

	private void HandleNativePluginsOnPurchasesRestored(BillingTransaction[] transactions, string error)
	{
		var list = new List<string>();
		if (transactions != null)
		{
			for (int i = 0; i < transactions.Length; i++)
			{
				list.Add(transactions[i].ProductIdentifier);
			}
		}
		else if (string.IsNullOrEmpty(error))
		{
			// A null transaction array is always reported with a non-empty error.
			error = "transactions empty on restore";
		}

		// The flag is read and then cleared before the event fires, so a handler that starts a new
		// restore sets it again.
		bool wasManual = _restorePurchasesCalledManually;
		_restorePurchasesCalledManually = false;

		OnProductsRestoreCompleted(list, error, wasManual);
	}

	private void HandleNativePluginsOnPurchaseCompleted(BillingTransaction transaction)
	{
		StartCoroutine(PostBuyCoroutine(transaction));
	}

	private IEnumerator PostBuyCoroutine(BillingTransaction transaction, string optionalError = null)
	{
		// Errors passed in from BuyProduct skip every check and are reported at once.
		if (optionalError != null)
		{
			if (transaction == null)
			{
				OnProductBuyCompleted(null, optionalError);
			}
			else
			{
				OnProductBuyCompleted(transaction.ProductIdentifier, optionalError);
			}
			yield break;
		}
		// Holds the first failed check; the request callback below captures this variable and may
		// also set it.
		string error = null;
		if (transaction == null)
		{
			error = "iaper: transaction is null";
			OnProductBuyCompleted(null, error);
		}
		else if (transaction.TransactionState != eBillingTransactionState.PURCHASED)
		{
			error = "iaper: transaction state is not purchased, instead - "+transaction.TransactionState;
			OnProductBuyCompleted(transaction.ProductIdentifier, error);
		}
		else if (transaction.VerificationState != eBillingTransactionVerificationState.SUCCESS)
		{
			error = "iaper: ver state is not success, instead - "+transaction.VerificationState;
			OnProductBuyCompleted(transaction.ProductIdentifier, error);
		}
		else
		{
			// Reached only for a transaction that is PURCHASED and has verification state SUCCESS.
			string url = null;
			var headers = new Dictionary<string, string>();
			headers.Add("cache-control", "no-cache");
			headers.Add("content-type", "application/json");
			var contentJSON = new JSONObject();

			url = "https://iap-verify.example/api/iap/google_verify";
			try
			{
				// The request body takes the package name and purchase token from the raw purchase
				// JSON, and the product id from the transaction.
				var raw = JSONObject.Parse(transaction.RawPurchaseData);
				contentJSON.Add("packageName", raw["packageName"].Str);
				contentJSON.Add("productId", transaction.ProductIdentifier);
				contentJSON.Add("token", raw["purchaseToken"].Str);
			}
			catch
			{
				
			}
			
			byte[] contentData = Encoding.UTF8.GetBytes(contentJSON.ToString());
			WWW request = new WWW(url, contentData, headers);

			// Waits for the request to finish; the callback gets an empty requestError when the
			// request succeeded.
			yield return StartCoroutine(MainManager.Instance.WWWRequest(request, requestError => {
				if (string.IsNullOrEmpty(requestError))
				{
					bool success = false;
					bool verified = false;
					try
					{
						JSONObject responseJSON = JSONObject.Parse(request.text);
						success = responseJSON["success"].Boolean;
						verified = responseJSON["verified"].Boolean;
					}
					catch
					{
						success = false;
						verified = false;
					}

					// A purchase is confirmed only when both flags are true, and an unreadable
					// response counts as both false. For example,
					// {"success":true,"verified":false} sets error to "iaper: result - s:True,
					// v:False".
					if (!success || !verified)
					{
						error = "iaper: result - s:"+ success+", v:"+verified;
					}
				}
				else
				{
					error = "iaper: response error - " + requestError;
				}

				if (string.IsNullOrEmpty(error))
				{
					MainManager.Instance.Leanplum.Track("iap_check_ok", transaction.ProductIdentifier + " verified ok");
					// Price and currency for tracking come from the cached purchase entry when its
					// Type matches, and from the catalog otherwise.
					var product = TryToGetLastPurchasedProduct(transaction.ProductIdentifier);
					MainManager.Instance.Adjust.Track("YOUR_ADJUST_EVENT_TOKEN", product.Price, product.Currency, transaction.TransactionIdentifier);
					MainManager.Instance.Gow.LogInAppPurchase(transaction.ProductIdentifier, transaction.TransactionIdentifier, transaction.TransactionReceipt, transaction.RawPurchaseData, product.Price, product.Currency);
				}
				else
				{
					MainManager.Instance.Leanplum.Track("iap_check_error", transaction.ProductIdentifier + " " + error);
				}

				// Reached on both the success and the error path, so each verified attempt is
				// reported exactly once.
				OnProductBuyCompleted(transaction.ProductIdentifier, error);
			}));
		}
	}

	#endregion
}
