/// <summary>
/// A reward waiting to be claimed, with the transaction id that keeps it from being granted twice.
/// </summary>
public class PendingReward
{
	public Reward reward;
	public string transactionId;
	public string reason;
}
