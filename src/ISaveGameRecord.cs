using System.Collections;

/// <summary>
/// A record of the save game: written to and read from its JSON table, and merged with the same
/// record (by Equals) of another save game.
/// </summary>
public interface ISaveGameRecord<T>
{
	Hashtable ToHashtable();
	void FromHashtable(Hashtable data);

	/// <summary>
	/// Takes in what other holds that this lacks, and returns the number of changes made.
	/// </summary>
	int Merge(T other);
}
