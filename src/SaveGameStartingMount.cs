/*
 * Records a starting mount for a mission by id plus a finalised flag, stored under "id" and
 * "is_finalised". Copies with the same id are equal and hash alike, whatever their flag.
 */
using System.Collections;

public class SaveGameStartingMount : ISaveGameRecord<SaveGameStartingMount>
{
	public SaveGameStartingMount()
	{
		Id = string.Empty;
	}

	public SaveGameStartingMount(string id)
	{
		Id = id;
	}

	public string Id { get; private set; }
	public bool IsFinalised { get; set; }

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["id"] = Id;
		data["is_finalised"] = IsFinalised;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		Id = HashtableUtils.GetString(data, "id", string.Empty);
		IsFinalised = HashtableUtils.GetBool(data, "is_finalised", false);
	}

	public int Merge(SaveGameStartingMount other)
	{
		// Finalised is one-way in a merge: if either copy is finalised, this one ends finalised,
		// and 1 reports that it changed.
		if (!IsFinalised && other.IsFinalised)
		{
			IsFinalised = true;
			return 1;
		}
		return 0;
	}

	public override bool Equals(object obj)
	{
		SaveGameStartingMount other = obj as SaveGameStartingMount;
		return other != null && other.Id == Id;
	}

	public override int GetHashCode()
	{
		return (Id != null) ? Id.GetHashCode() : 0;
	}
}
