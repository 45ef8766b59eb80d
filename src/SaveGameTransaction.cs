using System.Collections;

/// <summary>
/// One change of coins, tokens or an item's count; the same id is never applied twice.
/// </summary>
public class SaveGameTransaction : ISaveGameRecord<SaveGameTransaction>
{
	public string id = string.Empty;
	public int coins;
	public int tokens;
	public string itemName = string.Empty;
	public int itemCount;

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["id"] = id;
		data["coins"] = coins;
		data["tokens"] = tokens;
		data["item_name"] = itemName;
		data["item_count"] = itemCount;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		id = HashtableUtils.GetString(data, "id", string.Empty);
		coins = HashtableUtils.GetInt(data, "coins", 0);
		tokens = HashtableUtils.GetInt(data, "tokens", 0);
		itemName = HashtableUtils.GetString(data, "item_name", string.Empty);
		itemCount = HashtableUtils.GetInt(data, "item_count", 0);
	}

	// Transactions are merged by SaveGame itself, which applies each new one
	public int Merge(SaveGameTransaction other)
	{
		return 0;
	}

	public override bool Equals(object obj)
	{
		SaveGameTransaction other = obj as SaveGameTransaction;
		return other != null && other.id == id;
	}

	public override int GetHashCode()
	{
		return (id != null) ? id.GetHashCode() : 0;
	}
}
