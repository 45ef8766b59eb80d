/// <summary>
/// A consumable second chance: bought with coins up to maxCount, used up when a run is revived.
/// </summary>
public class Item_Booster : Item
{
	public int maxCount = 3;

	public int CurrentCount
	{
		get { return Count; }
	}

	public bool CanUse
	{
		get { return IsAvailable; }
	}

	/// <summary>
	/// A booster is bought where it is used, so it is available once its rank and required item
	/// are reached, owned or not.
	/// </summary>
	public override bool IsAvailable
	{
		get { return Unlocked || RequirementsReached; }
	}

	public override bool Purchasable
	{
		get { return CurrentCount < maxCount && CurrentCost > 0; }
	}

	public void Use()
	{
		SaveGameManager.ConsumeItem(name, 1);
		MarkUsed();
	}
}
