/// <summary>
/// Buys the star of a challenge of the current run's list; the shop sets the challenge.
/// </summary>
public class Item_ChallengeStar : Item
{
	public Challenge Challenge { get; set; }

	public override bool Unlocked
	{
		get { return Challenge && Challenge.IsComplete; }
	}

	public override bool Purchasable
	{
		get { return Challenge && !Challenge.IsComplete; }
	}
}
