using System.Collections;

/// <summary>
/// Loads the online events; ResultObj is the server's ArrayList of event Hashtables.
/// </summary>
public class OnlineTask_LoadEvents : OnlineTask
{
	protected override void DoStart()
	{
		SendRequest("/events", null);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		ResultObj = HashtableUtils.GetArrayList(data, "events");
		return OnlineClient.Result.OK;
	}
}
