/*
 * Player details a client sends while connecting, converted to and from a Hashtable with the keys
 * player_name and avatar_name. NetServer fills one with FromHashtable from the JSON a client sends
 * during negotiation.
 */
using System.Collections;
using UnityEngine;

public class NetNegotiationData
{
	public NetNegotiationData()
	{
	}

	public string PlayerName { get; set; }
	public string AvatarName { get; set; }
	public void Reset()
	{
		PlayerName = string.Empty;
		AvatarName = string.Empty;
	}

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["player_name"] = PlayerName;
		data["avatar_name"] = AvatarName;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		// Resetting first means a missing key leaves an empty string instead of a stale value.
		Reset();
		PlayerName = HashtableUtils.GetString(data, "player_name", string.Empty);
		AvatarName = HashtableUtils.GetString(data, "avatar_name", string.Empty);
	}
} // NetNegotiationData
