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

	private Dictionary<string, string> m_productPrices = new Dictionary<string, string>();
	private Dictionary<string, string> m_productCurrencies = new Dictionary<string, string>();

	//-------------------------------------------------------------------------
	// Products
	//-------------------------------------------------------------------------
	public bool HasProduct(string productId)
	{
		return !string.IsNullOrEmpty(productId) && m_productPrices.ContainsKey(productId);
	}

	public string GetProductPrice(string productId)
	{
		string price;
		return productId != null && m_productPrices.TryGetValue(productId, out price) ? price : string.Empty;
	}

	public string GetProductCurrency(string productId)
	{
		string currency;
		return productId != null && m_productCurrencies.TryGetValue(productId, out currency) ? currency : string.Empty;
	}

	protected void AddProduct(string productId, string price, string currency)
	{
		m_productPrices[productId] = price;
		m_productCurrencies[productId] = currency;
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
