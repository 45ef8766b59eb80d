/// <summary>
/// An item sold for real money through the StoreManager; its price comes from the store's product
/// list.
/// </summary>
public class Item_Product : Item
{
	public string productId;

	public bool CanBePurchased
	{
		get { return StoreManager.Instance && StoreManager.Instance.HasProduct(productId); }
	}

	public string CurrentCostString
	{
		get { return StoreManager.Instance ? StoreManager.Instance.GetProductPrice(productId) : string.Empty; }
	}

	public string CurrentCurrencyString
	{
		get { return StoreManager.Instance ? StoreManager.Instance.GetProductCurrency(productId) : string.Empty; }
	}

	public override bool Purchasable
	{
		get { return CanBePurchased; }
	}

	/// <summary>
	/// Gives what the purchase bought; the store's transaction id keeps it from being given twice.
	/// </summary>
	public virtual void GivePurchase(string transactionId)
	{
		SaveGameManager.BuyItem(0, name, 1, transactionId);
	}
}
