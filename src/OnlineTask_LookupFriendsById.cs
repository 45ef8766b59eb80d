using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Looks up the save game's friends by player id; players the server doesn't know are left out.
/// </summary>
public class OnlineTask_LookupFriendsById : OnlineTask
{
	private List<string> m_playerIds;

	public OnlineTask_LookupFriendsById(List<string> playerIds)
	{
		m_playerIds = playerIds;
		FriendPlayers = new List<OnlinePlayer>();
	}

	public List<OnlinePlayer> FriendPlayers { get; private set; }

	protected override void DoStart()
	{
		Hashtable body = new Hashtable();
		body["player_ids"] = new ArrayList(m_playerIds);
		SendRequest("/friends/by_id", body);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		FriendPlayers = OnlinePlayer.ListFromArray(HashtableUtils.GetArrayList(data, "players"));
		return OnlineClient.Result.OK;
	}
}
