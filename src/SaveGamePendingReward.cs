using System.Collections;

/// <summary>
/// A reward earned away from the gift screen, kept until it is handed over there. Its
/// transaction id is the one the grant uses, so it is never granted twice.
/// </summary>
public class SaveGamePendingReward : ISaveGameRecord<SaveGamePendingReward>
{
	public string transactionId = string.Empty;
	public string itemName = string.Empty;
	public int itemCount;
	public string reason = string.Empty;

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["transaction_id"] = transactionId;
		data["item_name"] = itemName;
		data["item_count"] = itemCount;
		data["reason"] = reason;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		transactionId = HashtableUtils.GetString(data, "transaction_id", string.Empty);
		itemName = HashtableUtils.GetString(data, "item_name", string.Empty);
		itemCount = HashtableUtils.GetInt(data, "item_count", 0);
		reason = HashtableUtils.GetString(data, "reason", string.Empty);
	}

	public int Merge(SaveGamePendingReward other)
	{
		return 0;
	}

	public override bool Equals(object obj)
	{
		SaveGamePendingReward other = obj as SaveGamePendingReward;
		return other != null && other.transactionId == transactionId;
	}

	public override int GetHashCode()
	{
		return (transactionId != null) ? transactionId.GetHashCode() : 0;
	}
}
