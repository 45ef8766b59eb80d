/*
 * Holds one device and game install that played this save game, with the coins and tokens it
 * added, under fixed keys in a hashtable. ToHashtable and FromHashtable move the fields to and
 * from that form. Merge changes nothing and returns zero. Equals and GetHashCode identify a device
 * by id and instanceId together, so a list's IndexOf finds a device by that pair.
 */
using System.Collections;

/// <summary>
/// A device (and install of the game on it) that has played this save game, with the coins and
/// tokens it has added.
/// </summary>
public class SaveGameDevice : ISaveGameRecord<SaveGameDevice>
{
	public string id = string.Empty;
	public int instanceId;
	public int coins;
	public int tokens;
	public string playerName = string.Empty;
	public string deviceModel = string.Empty;
	public string deviceName = string.Empty;
	public string deviceOS = string.Empty;
	public string deviceStore = string.Empty;

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["id"] = id;
		data["instance_id"] = instanceId;
		data["coins"] = coins;
		data["tokens"] = tokens;
		data["player_name"] = playerName;
		data["device_model"] = deviceModel;
		data["device_name"] = deviceName;
		data["device_os"] = deviceOS;
		data["device_store"] = deviceStore;
		return data;
	}

	/// <summary>
	/// A key missing from data reads back as an empty string or zero.
	/// </summary>
	public void FromHashtable(Hashtable data)
	{
		id = HashtableUtils.GetString(data, "id", string.Empty);
		instanceId = HashtableUtils.GetInt(data, "instance_id", 0);
		coins = HashtableUtils.GetInt(data, "coins", 0);
		tokens = HashtableUtils.GetInt(data, "tokens", 0);
		playerName = HashtableUtils.GetString(data, "player_name", string.Empty);
		deviceModel = HashtableUtils.GetString(data, "device_model", string.Empty);
		deviceName = HashtableUtils.GetString(data, "device_name", string.Empty);
		deviceOS = HashtableUtils.GetString(data, "device_os", string.Empty);
		deviceStore = HashtableUtils.GetString(data, "device_store", string.Empty);
	}

	// Devices are merged by SaveGame itself, which settles their coins
	public int Merge(SaveGameDevice other)
	{
		return 0;
	}

	public override bool Equals(object obj)
	{
		SaveGameDevice other = obj as SaveGameDevice;
		return other != null && other.id == id && other.instanceId == instanceId;
	}

	public override int GetHashCode()
	{
		// A null id hashes as 0, so with id null and instanceId 5 the hash is 5.
		return ((id != null) ? id.GetHashCode() : 0) ^ instanceId;
	}
}
