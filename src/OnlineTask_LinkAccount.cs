using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Links a signed-in account to the online player. When the account already belongs to another
/// player the server answers ResolveLinkConflict with both players; the task then waits, as the
/// current task, until ResolveLinkConflict picks one.
/// </summary>
public class OnlineTask_LinkAccount : OnlineTask
{
	private string m_resolve = string.Empty;

	public OnlineTask_LinkAccount(OnlineAccount account)
	{
		Account = account;
	}

	public OnlineAccount Account { get; private set; }

	public OnlinePlayer ResultPlayer { get; private set; }

	public bool HasLinkConflict { get; private set; }

	// The player this device is, and the player the account already belongs to
	public OnlinePlayer CurrentPlayer { get; private set; }
	public OnlinePlayer ConflictPlayer { get; private set; }

	/// <summary>
	/// Either this device moves to the account's player, or the account moves to this device's
	/// player. Only the first call counts.
	/// </summary>
	public void ResolveLinkConflict(bool useConflictPlayer)
	{
		if (HasLinkConflict)
		{
			HasLinkConflict = false;
			m_resolve = useConflictPlayer ? "conflict" : "current";
			SendLinkRequest();
		}
	}

	protected override void DoStart()
	{
		HasLinkConflict = false;
		ResultPlayer = null;
		m_resolve = string.Empty;
		SendLinkRequest();
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		ResultPlayer = new OnlinePlayer(HashtableUtils.GetHashtable(data, "player"));
		return OnlineClient.Result.OK;
	}

	protected override OnlineClient.Result HandleError(OnlineClient.Result result, Hashtable data)
	{
		if (result == OnlineClient.Result.ResolveLinkConflict && data != null)
		{
			CurrentPlayer = new OnlinePlayer(HashtableUtils.GetHashtable(data, "player"));
			ConflictPlayer = new OnlinePlayer(HashtableUtils.GetHashtable(data, "conflict_player"));
			HasLinkConflict = true;
			return OnlineClient.Result.InProgress;
		}
		return result;
	}

	private void SendLinkRequest()
	{
		Hashtable extra = new Hashtable();
		foreach (KeyValuePair<string, string> pair in Account.ExtraUserData)
		{
			extra[pair.Key] = pair.Value;
		}

		Hashtable body = new Hashtable();
		body["type"] = Account.accountType;
		body["account_id"] = Account.AccountId;
		body["account_name"] = Account.AccountName;
		body["token"] = Account.VerifyIdentityToken;
		body["extra"] = extra;
		body["resolve"] = m_resolve;
		SendRequest("/account/link", body);
	}
}
