using System.Collections;

/// <summary>
/// A challenge's progress value and flags.
/// </summary>
public class SaveGameChallenge : ISaveGameRecord<SaveGameChallenge>
{
	public int value;
	public bool isNew = true;
	public bool isFinalised;

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["value"] = value;
		data["is_new"] = isNew;
		data["is_finalised"] = isFinalised;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		value = HashtableUtils.GetInt(data, "value", 0);
		isNew = HashtableUtils.GetBool(data, "is_new", true);
		isFinalised = HashtableUtils.GetBool(data, "is_finalised", false);
	}

	/// <summary>
	/// The further progress wins; seen and finalised on either device holds for both.
	/// </summary>
	public int Merge(SaveGameChallenge other)
	{
		int changes = 0;
		if (other.value > value)
		{
			value = other.value;
			changes ++;
		}
		if (isNew && !other.isNew)
		{
			isNew = false;
			changes ++;
		}
		if (!isFinalised && other.isFinalised)
		{
			isFinalised = true;
			changes ++;
		}
		return changes;
	}
}
