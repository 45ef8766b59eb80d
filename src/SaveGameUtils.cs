using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Moves lists and dictionaries of save game records to and from their JSON form, and merges
/// them with another save game's.
/// </summary>
public static class SaveGameUtils
{
	public static ArrayList ListToArrayList<T>(List<T> list) where T : ISaveGameRecord<T>
	{
		ArrayList data = new ArrayList(list.Count);
		foreach (T record in list)
		{
			data.Add(record.ToHashtable());
		}
		return data;
	}

	public static Hashtable DictionaryToHashtable<T>(Dictionary<string, T> dictionary) where T : ISaveGameRecord<T>
	{
		Hashtable data = new Hashtable();
		foreach (KeyValuePair<string, T> entry in dictionary)
		{
			data[entry.Key] = entry.Value.ToHashtable();
		}
		return data;
	}

	/// <summary>
	/// Adds a record for each table in data; anything else in it is skipped.
	/// </summary>
	public static void ListFromArrayList<T>(List<T> list, ArrayList data) where T : ISaveGameRecord<T>, new()
	{
		foreach (object entry in data)
		{
			Hashtable recordData = entry as Hashtable;
			if (recordData != null)
			{
				T record = new T();
				record.FromHashtable(recordData);
				list.Add(record);
			}
		}
	}

	public static void DictionaryFromHashtable<T>(Dictionary<string, T> dictionary, Hashtable data) where T : ISaveGameRecord<T>, new()
	{
		foreach (DictionaryEntry entry in data)
		{
			Hashtable recordData = entry.Value as Hashtable;
			if (recordData != null)
			{
				T record = new T();
				record.FromHashtable(recordData);
				dictionary[(string)entry.Key] = record;
			}
		}
	}

	/// <summary>
	/// A record of otherList missing from list is added as a copy; one present in both is merged.
	/// Returns the number of changes made to list.
	/// </summary>
	public static int MergeList<T>(List<T> list, List<T> otherList) where T : ISaveGameRecord<T>, new()
	{
		int changes = 0;
		foreach (T other in otherList)
		{
			int index = list.IndexOf(other);
			if (index < 0)
			{
				list.Add(Copy(other));
				changes ++;
			}
			else
			{
				changes += list[index].Merge(other);
			}
		}
		return changes;
	}

	public static int MergeDictionary<T>(Dictionary<string, T> dictionary, Dictionary<string, T> otherDictionary) where T : ISaveGameRecord<T>, new()
	{
		int changes = 0;
		foreach (KeyValuePair<string, T> other in otherDictionary)
		{
			T record;
			if (!dictionary.TryGetValue(other.Key, out record))
			{
				dictionary[other.Key] = Copy(other.Value);
				changes ++;
			}
			else
			{
				changes += record.Merge(other.Value);
			}
		}
		return changes;
	}

	/// <summary>
	/// A new record holding what the record's JSON form holds.
	/// </summary>
	public static T Copy<T>(T record) where T : ISaveGameRecord<T>, new()
	{
		T copy = new T();
		copy.FromHashtable(record.ToHashtable());
		return copy;
	}
}
