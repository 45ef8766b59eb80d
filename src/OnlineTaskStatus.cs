/// <summary>
/// Where an OnlineTask is: queued (or put back by Restart), sending, or done with its LastResult.
/// </summary>
public enum OnlineTaskStatus
{
	Waiting,
	Running,
	Finished,
}
