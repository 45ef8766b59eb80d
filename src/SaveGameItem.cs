using System.Collections;

/// <summary>
/// An item's count in the save game. It is written for reference only: on load it is worked out
/// again from the transactions, and so it is not merged either.
/// </summary>
public class SaveGameItem : ISaveGameRecord<SaveGameItem>
{
	public int Count { get; set; }

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["count"] = Count;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		Count = HashtableUtils.GetInt(data, "count", 0);
	}

	public int Merge(SaveGameItem other)
	{
		return 0;
	}
}
