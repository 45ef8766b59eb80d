/*
 * Shared network constants and helpers. Instance is set in Awake and is used by
 * GetNetPopupStrings. The class also supplies a lazily chosen local player UID, disconnect popup
 * text chosen from serialized data, and conversions of player UIDs to and from strings.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;

public class NetManager : MonoBehaviour
{
	public const int TCP_PORT = 5129;
	public const int UDP_SEARCH_PORT = 5130;
	/// <summary>
	/// Compared against a client's version in NetServer.Msg_NegotiateConnection; any mismatch is
	/// rejected.
	/// </summary>
	public const byte PROTOCOL_VERSION = 9;

	public static NetManager Instance;

	[Serializable]
	public class DisconnectedPopupData
	{
		public string title;
		public NetDisconnectReason disconnectReason;
		public string[] messages;
	}

	public DisconnectedPopupData[] popupStringsOnDisconnect;

	public delegate void SimpleNotificationDelegate();
	public delegate void SimpleStringNotificationDelegate(string data);

	private int m_localPlayerUID;

	public NetManager()
	{
	}

	/// <summary>
	/// Zero means not yet chosen. The integer Random.Range excludes its maximum, so the value lies
	/// in [1000000, int.MaxValue - 1], is never 0, and stays fixed after the first read.
	/// </summary>
	public int LocalPlayerUID
	{
		get
		{
			if (m_localPlayerUID == 0)
			{
				m_localPlayerUID = UnityEngine.Random.Range(1000000, int.MaxValue);
			}
			return m_localPlayerUID;
		}
	}

	public Item LocalPlayerAvatar
	{
		get { return ItemManager.Instance.GetItemSet("avatar").EquippedItem; }
	}

	public static NetWiFiStatus GetWiFiStatus()
	{
		// Returns a constant, so callers always see Connected.
		return NetWiFiStatus.Connected;
	}

	public static string GetWiFiSSID()
	{
		string ssid = WiFiUtils.GetSSID();

		// Removes surrounding double quotes, so a value of "Home" in quotes becomes Home.
		ssid = ssid.Trim('"');

		return ssid;
	}

	/// <summary>
	/// Outputs empty strings when Instance is missing or no entry matches disconnectReason.
	/// Otherwise the first matching entry supplies the title and one random message. Example: with
	/// three messages, Range(0, 3) picks index 0, 1 or 2. With no messages the content is empty.
	/// </summary>
	public static void GetNetPopupStrings(NetDisconnectReason disconnectReason, out string title, out string content)
	{
		if (!Instance)
		{
			title = string.Empty;
			content = string.Empty;
			return;
		}

		DisconnectedPopupData popupData = ListUtils.Find(Instance.popupStringsOnDisconnect, (d => d.disconnectReason == disconnectReason));
		if (popupData != null)
		{
			title = popupData.title;
			content = popupData.messages.Length > 0 ? popupData.messages[UnityEngine.Random.Range(0, popupData.messages.Length)] : string.Empty;
		}
		else
		{
			title = string.Empty;
			content = string.Empty;
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	public static NetBluetoothStatus GetBluetoothStatus()
	{
		return NetBluetoothStatus.Unsupported;
	}

	public static int ParsePlayerUID(string playerUID)
	{
		int uid;
		// Unparsable text gives 0, which LocalPlayerUID never produces.
		return int.TryParse(playerUID, out uid) ? uid : 0;
	}

	public static string WritePlayerUID(int playerUID)
	{
		return playerUID.ToString();
	}
}
