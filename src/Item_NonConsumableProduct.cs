/// <summary>
/// A product bought once and kept.
/// </summary>
public class Item_NonConsumableProduct : Item_Product
{
	public override bool Unlocked
	{
		get { return Count > 0; }
	}

	public override bool Purchasable
	{
		get { return !Unlocked && CanBePurchased; }
	}
}
