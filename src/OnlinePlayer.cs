using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A player as the game server knows it: id, name, avatar, progress and the accounts linked to it.
/// </summary>
public class OnlinePlayer
{
	public class AccountInfo
	{
		public string name;
		public OnlineAccount account;
	}

	public string id = string.Empty;
	public string name = string.Empty;
	public string avatar = string.Empty;
	public int rank;
	public int stars;
	public int coins;
	public List<AccountInfo> accounts = new List<AccountInfo>();

	public OnlinePlayer()
	{
	}

	/// <summary>
	/// Accounts of a type no local OnlineAccount has are left out.
	/// </summary>
	public OnlinePlayer(Hashtable data)
	{
		id = HashtableUtils.GetString(data, "id", string.Empty);
		name = HashtableUtils.GetString(data, "name", string.Empty);
		avatar = HashtableUtils.GetString(data, "avatar", string.Empty);
		rank = HashtableUtils.GetInt(data, "rank", 0);
		stars = HashtableUtils.GetInt(data, "stars", 0);
		coins = HashtableUtils.GetInt(data, "coins", 0);
		foreach (Hashtable accountData in HashtableUtils.GetArrayList(data, "accounts"))
		{
			string accountType = HashtableUtils.GetString(accountData, "type", string.Empty);
			OnlineAccount account = OnlineAccount.Instances.Find(a => a.accountType == accountType);
			if (account)
			{
				AccountInfo info = new AccountInfo();
				info.name = HashtableUtils.GetString(accountData, "name", string.Empty);
				info.account = account;
				accounts.Add(info);
			}
		}
	}

	public static List<OnlinePlayer> ListFromArray(ArrayList dataList)
	{
		List<OnlinePlayer> players = new List<OnlinePlayer>();
		foreach (Hashtable data in dataList)
		{
			players.Add(new OnlinePlayer(data));
		}
		return players;
	}
}
