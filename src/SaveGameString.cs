/*
 * Keeps a keyed text value with an integer timestamp, stored under "key", "value" and "timestamp".
 * Equality, hashing and ordering all use the key alone, and merging keeps the newer value.
 */
using System;
using System.Collections;

/// <summary>
/// A named text value; in a merge the later written one wins.
/// </summary>
public class SaveGameString : ISaveGameRecord<SaveGameString>, IComparable<SaveGameString>
{
	public string key = string.Empty;
	public string value = string.Empty;
	public int timestamp;

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["key"] = key;
		data["value"] = value;
		data["timestamp"] = timestamp;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		key = HashtableUtils.GetString(data, "key", string.Empty);
		value = HashtableUtils.GetString(data, "value", string.Empty);
		timestamp = HashtableUtils.GetInt(data, "timestamp", 0);
	}

	public int Merge(SaveGameString other)
	{
		// Only a strictly newer timestamp wins; on a tie such as 10 against 10, this value stays
		// and 0 is returned.
		if (other.timestamp > timestamp)
		{
			value = other.value;
			timestamp = other.timestamp;
			return 1;
		}
		return 0;
	}

	public int CompareTo(SaveGameString other)
	{
		// Ordinal comparison ignores culture, so "B" sorts before "a".
		return string.CompareOrdinal(key, other.key);
	}

	public override bool Equals(object obj)
	{
		SaveGameString other = obj as SaveGameString;
		return other != null && other.key == key;
	}

	public override int GetHashCode()
	{
		return (key != null) ? key.GetHashCode() : 0;
	}
}
