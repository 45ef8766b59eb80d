using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads the news feed (cached until OnlineManager.LoadNews clears it); items filtered out for
/// this version or store are dropped.
/// </summary>
public class OnlineTask_LoadNews : OnlineTask
{
	private const string Url = "/news/combined";

	public List<OnlineNewsItem> NewsItems { get; private set; }

	public OnlineTask_LoadNews()
	{
		NewsItems = new List<OnlineNewsItem>();
	}

	protected override void DoStart()
	{
		SendRequest(Url, null, true);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		NewsItems.Clear();
		foreach (Hashtable itemData in HashtableUtils.GetArrayList(data, "news"))
		{
			OnlineNewsItem item = new OnlineNewsItem(itemData);
			if (item.IsValid)
			{
				NewsItems.Add(item);
			}
		}
		return OnlineClient.Result.OK;
	}
}
