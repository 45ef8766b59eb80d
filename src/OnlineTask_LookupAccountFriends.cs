using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Looks up the players behind the friends of each linked account (e.g. the account's own friend
/// list), by account type and account id.
/// </summary>
public class OnlineTask_LookupAccountFriends : OnlineTask
{
	public OnlineTask_LookupAccountFriends()
	{
		FriendPlayers = new List<OnlinePlayer>();
	}

	public List<OnlinePlayer> FriendPlayers { get; private set; }

	public static bool DoesAnyAccountHaveFriends()
	{
		return OnlineAccount.Instances.Find(a => a.IsLinked && a.FriendAccountIds.Count > 0) != null;
	}

	protected override void DoStart()
	{
		ArrayList accounts = new ArrayList();
		foreach (OnlineAccount account in OnlineAccount.Instances)
		{
			if (account.IsLinked && account.FriendAccountIds.Count > 0)
			{
				Hashtable accountData = new Hashtable();
				accountData["type"] = account.accountType;
				accountData["friend_ids"] = new ArrayList(account.FriendAccountIds);
				accounts.Add(accountData);
			}
		}
		Hashtable body = new Hashtable();
		body["accounts"] = accounts;
		SendRequest("/friends/accounts", body);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		FriendPlayers = OnlinePlayer.ListFromArray(HashtableUtils.GetArrayList(data, "players"));
		return OnlineClient.Result.OK;
	}
}
