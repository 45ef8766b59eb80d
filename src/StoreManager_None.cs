/// <summary>
/// The store where no platform store is: it lists no products and every purchase fails, unpaid (only a
/// test can make it answer paid).
/// Restoring finishes with nothing restored.
/// </summary>
public class StoreManager_None : StoreManager
{
	/// <summary>
	/// Set only by a test's own call: purchases then succeed at once, as a paying store's would.
	/// </summary>
	public bool AnswersPaid { get; set; }

	public override void PurchaseProduct(Item_Product product)
	{
		if (AnswersPaid)
		{
			HandlePurchaseProductSucceeded(product.productId, SaveGameManager.GenerateUniqueTransactionId("test_"));
			return;
		}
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
