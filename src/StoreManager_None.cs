using System.Collections.Generic;

/// <summary>
/// The store where no platform store is: it lists no products and every purchase fails, unpaid.
/// Restoring finishes with nothing restored.
/// </summary>
public class StoreManager_None : StoreManager
{
	public StoreManager_None()
	{
	}

	public override void LoadProducts(List<Item_Product> products)
	{
	}

	public override void PurchaseProduct(Item_Product product)
	{
		HandlePurchaseProductFailed("STORE_PURCHASE_FAILED");
	}

	public override bool IsRestoreTransactionsSupported
	{
		get { return true; }
	}

	public override void RestoreTransactions()
	{
		HandleRestoreTransactionsSucceeded();
	}
}
