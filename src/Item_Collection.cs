/// <summary>
/// A bundle of items (locations among them) sold together; owning it unlocks every item that
/// lists it among its collections.
/// </summary>
public class Item_Collection : Item_NonConsumableProduct
{
	public Item[] items;

	public override bool Unlocked
	{
		get { return base.Unlocked || CountUnlockedItems() >= items.Length; }
	}

	public int CountUnlockedItems()
	{
		int count = 0;
		foreach (Item item in items)
		{
			if (item.Unlocked)
			{
				count++;
			}
		}
		return count;
	}
}
