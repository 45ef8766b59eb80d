/// <summary>
/// A pack of coins sold for real money.
/// </summary>
public class Item_CoinPack : Item_ConsumableProduct
{
	public int coinCount;

	public int CoinCount
	{
		get { return coinCount; }
	}

	public override void GivePurchase(string transactionId)
	{
		SaveGameManager.AddCoins(coinCount, transactionId);
	}
}
