using UnityEngine;
using System.Collections;

/// <summary>
/// Logs this device in: the server answers with its player (one per device), a session token and
/// the config. The request waits until TimeToLogin.
/// </summary>
public class OnlineTask_Login : OnlineTask
{
	public float TimeToLogin { get; set; }

	public OnlinePlayer Player { get; private set; }

	public OnlineConfig Config { get; private set; }

	public override int Priority { get { return 1; } }

	protected override void DoStart()
	{
		OnlineClient.Instance.SessionToken = null;
		OnlineClient.Instance.StartCoroutine(Login());
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		OnlineClient.Instance.SessionToken = HashtableUtils.GetString(data, "session", string.Empty);
		Player = new OnlinePlayer(HashtableUtils.GetHashtable(data, "player"));
		Config = new OnlineConfig(HashtableUtils.GetHashtable(data, "config"));
		return OnlineClient.Result.OK;
	}

	private IEnumerator Login()
	{
		while (Time.realtimeSinceStartup < TimeToLogin)
		{
			yield return null;
		}

		// Aborted while waiting
		if (Status != OnlineTaskStatus.Running)
		{
			yield break;
		}

		Hashtable body = new Hashtable();
		body["device_id"] = UUIDUtils.GetUniqueDeviceId();
		body["version"] = AppInfo.Version;
		body["store"] = AppInfo.StoreName;
		body["name"] = OnlineManager.Instance.PlayerName;
		body["avatar"] = OnlineManager.Instance.PlayerAvatar;
		SendRequest("/login", body);
	}
}
