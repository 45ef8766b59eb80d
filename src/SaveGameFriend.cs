/*
 * Keeps a friend as a save-game record holding only a player id, written to and read from a table
 * under "id". Two records with the same id are equal and hash alike.
 */
using System.Collections;

/// <summary>
/// An online player kept as a friend, by player id.
/// </summary>
public class SaveGameFriend : ISaveGameRecord<SaveGameFriend>
{
	public string id = string.Empty;

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["id"] = id;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		id = HashtableUtils.GetString(data, "id", string.Empty);
	}

	public int Merge(SaveGameFriend other)
	{
		// With only an id, which already matches, there is nothing to combine, so a merge always
		// reports zero changes.
		return 0;
	}

	public override bool Equals(object obj)
	{
		SaveGameFriend other = obj as SaveGameFriend;
		return other != null && other.id == id;
	}

	public override int GetHashCode()
	{
		return (id != null) ? id.GetHashCode() : 0;
	}
}
