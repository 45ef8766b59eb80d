using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Payments: the platform store's product list, purchases and restores. A subclass talks to the
/// platform; a finished purchase comes back through HandlePurchaseProductSucceeded, which gives
/// the product and tells the listeners.
/// </summary>
public class StoreManager : Singleton<StoreManager>
{
	public string storeUrl;

	public Action<string, string> OnPurchaseProductSucceeded;
	public Action<string> OnPurchaseProductFailed;
	public Action OnRestoreTransactionsSucceeded;
	public Action<string> OnRestoreTransactionsFailed;

	//-------------------------------------------------------------------------
	// Products
	//-------------------------------------------------------------------------
	public bool HasProduct(string productId)
	{
		return false;
	}

	public string GetProductPrice(string productId)
	{
		return string.Empty;
	}

	public string GetProductCurrency(string productId)
	{
		return string.Empty;
	}

	public virtual void LoadProducts(List<Item_Product> products)
	{
	}

	//-------------------------------------------------------------------------
	// Purchases
	//-------------------------------------------------------------------------
	public virtual void PurchaseProduct(Item_Product product)
	{
	}

	public virtual bool IsRestoreTransactionsSupported
	{
		get { return false; }
	}

	public virtual void RestoreTransactions()
	{
	}

	/// <summary>
	/// Gives the product once per transaction id, saves, and tells the listeners.
	/// </summary>
	public void HandlePurchaseProductSucceeded(string productId, string transactionId)
	{
		Item_Product product = ItemManager.Instance.FindProduct(productId);
		if (product)
		{
			product.GivePurchase(transactionId);
			SaveGameManager.Save();
			AnalyticsManager.SendEvent("buy_product", "product", productId);
		}

		if (OnPurchaseProductSucceeded != null)
		{
			OnPurchaseProductSucceeded(productId, transactionId);
		}
	}

	protected void HandlePurchaseProductFailed(string reason)
	{
		if (OnPurchaseProductFailed != null)
		{
			OnPurchaseProductFailed(reason);
		}
	}

	protected void HandleRestoreTransactionsSucceeded()
	{
		if (OnRestoreTransactionsSucceeded != null)
		{
			OnRestoreTransactionsSucceeded();
		}
	}

	//-------------------------------------------------------------------------
	// Store page
	//-------------------------------------------------------------------------
	public virtual bool CanOpenStore
	{
		get { return !string.IsNullOrEmpty(storeUrl); }
	}

	public virtual void OpenStore()
	{
		Application.OpenURL(storeUrl);
	}
}
