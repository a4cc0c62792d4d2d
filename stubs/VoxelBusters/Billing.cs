// VoxelBusters.NativePlugins billing (Billing, BillingProduct, BillingTransaction, their states): plain stand-in; the store offers the products asked for, every purchase fails unpaid, a restore returns only what a test marked bought.
using System;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
	/// <summary>
	/// Billing keeps the last product list requested and a static list of marked IDs shared by all
	/// instances; each request, purchase and restore raises its finished event inside the call with
	/// a null error, and an ID marked twice restores twice.
	/// </summary>
	public enum eBillingTransactionState
	{
		PURCHASED,
		FAILED,
		RESTORED
	}

	public enum eBillingTransactionVerificationState
	{
		NOT_CHECKED,
		SUCCESS
	}

	public class BillingProduct
	{
		public string ProductIdentifier { get; set; }
		public float Price { get; set; }
		public string CurrencyCode { get; set; }
		public string LocalizedPrice { get; set; }
	}

	public class BillingTransaction
	{
		public string ProductIdentifier { get; set; }
		public eBillingTransactionState TransactionState { get; set; }
		public eBillingTransactionVerificationState VerificationState { get; set; }
		public string TransactionIdentifier { get; set; }
		public string TransactionReceipt { get; set; }
		public string RawPurchaseData { get; set; }
	}

	public class Billing
	{
		public static event Action<BillingProduct[], string> DidFinishRequestForBillingProductsEvent;
		public static event Action<BillingTransaction> DidFinishProductPurchaseEvent;
		public static event Action<BillingTransaction[], string> DidFinishRestoringPurchasesEvent;

		internal static readonly List<string> _purchasedIDs = new List<string>();
		private BillingProduct[] _storeProducts = new BillingProduct[0];

		// Not a VoxelBusters member: the one way a product becomes bought, for tests only; nothing in the game calls it.
		public static void MarkPurchased(string productIdentifier)
		{
			_purchasedIDs.Add(productIdentifier);
		}

		public bool IsAvailable()
		{
			return true;
		}

		public void RequestForBillingProducts(BillingProduct[] products)
		{
			_storeProducts = products;
			DidFinishRequestForBillingProductsEvent?.Invoke(products, null);
		}

		public BillingProduct GetStoreProduct(string productIdentifier)
		{
			return Array.Find(_storeProducts, p => p.ProductIdentifier == productIdentifier);
		}

		public bool IsProductPurchased(BillingProduct product)
		{
			return _purchasedIDs.Contains(product.ProductIdentifier);
		}

		public void BuyProduct(BillingProduct product)
		{
			DidFinishProductPurchaseEvent?.Invoke(new BillingTransaction { ProductIdentifier = product.ProductIdentifier, TransactionState = eBillingTransactionState.FAILED });
		}

		public void RestorePurchases()
		{
			var transactions = _purchasedIDs.ConvertAll(id => new BillingTransaction { ProductIdentifier = id, TransactionState = eBillingTransactionState.RESTORED });
			DidFinishRestoringPurchasesEvent?.Invoke(transactions.ToArray(), null);
		}
	}
}
