using System;
using UnityEngine;

/// <summary>
/// One way for NetServer to reach its remote clients. It passes on each packet received
/// (DataReceived) and each accepted player whose connection goes (PlayerDisconnected).
/// </summary>
public abstract class NetServerImpl : MonoBehaviour
{
	public Action<NetServerImpl, byte[]> DataReceived;
	public Action<int> PlayerDisconnected;

	protected string m_gameCode = string.Empty;
	protected string m_errorMessage = string.Empty;

	protected NetServerImpl()
	{
	}

	public abstract NetCommType CommType { get; }

	public string GameCode { get { return m_gameCode; } }

	public string ErrorMessage { get { return m_errorMessage; } }

	public virtual bool IsInitComplete { get { return true; } }

	public virtual bool IsShutdownComplete { get { return true; } }

	public abstract bool Init();
	public abstract void Shutdown();
	public abstract void Send(NetMessageType messageType, NetMessageRecipient recipients, object[] args);

	/// <summary>
	/// The server has accepted the player on the connection that protocolUserData names.
	/// </summary>
	public abstract void OnConnectionAccepted(string protocolUserData, int playerUID);
} // NetServerImpl
