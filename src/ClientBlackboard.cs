/// <summary>
/// The client's copy of the server's blackboard, replaced by each update the server sends. Its
/// setters don't change the copy: they ask the server, and the change comes back in an update.
/// </summary>
public class ClientBlackboard : Blackboard
{
	private int LocalPlayerUID
	{
		get { return NetManager.Instance.LocalPlayerUID; }
	}

	public BlackboardPlayer GetLocalPlayer()
	{
		return GetPlayer(LocalPlayerUID);
	}

	public void ApplyUpdate(byte[] data)
	{
		Read(data);
	}

	//-------------------------------------------------------------------------
	// Requests to the server
	//-------------------------------------------------------------------------
	public void SetPlayerOnlinePlayerId(string onlinePlayerId)
	{
		Send(NetMessageType.SetPlayerOnlinePlayerId, LocalPlayerUID, onlinePlayerId);
	}

	public void SetPlayerState(BlackboardPlayer.State state)
	{
		Send(NetMessageType.SetPlayerState, LocalPlayerUID, state);
	}

	public void SetMission(string missionName)
	{
		Send(NetMessageType.SetMission, LocalPlayerUID, missionName);
	}

	public void SetMissionUnlocked(string missionName)
	{
		Send(NetMessageType.SetMissionUnlocked, LocalPlayerUID, missionName);
	}

	public void RequestStartGame()
	{
		Send(NetMessageType.RequestStartGame, LocalPlayerUID);
	}

	public void CancelStartGame()
	{
		Send(NetMessageType.CancelStartGame, LocalPlayerUID);
	}

	public void SetChallengeComplete(string challengeName)
	{
		Send(NetMessageType.ChallengeComplete, LocalPlayerUID, challengeName);
	}

	public void PickUpPowerup(string powerupName)
	{
		Send(NetMessageType.PowerupPickedUp, LocalPlayerUID, powerupName);
	}

	public void UsePowerup(int targetPlayerUID)
	{
		Send(NetMessageType.PowerupUsed, LocalPlayerUID, targetPlayerUID);
	}

	public void SetPlayerDead()
	{
		Send(NetMessageType.PlayerDead, LocalPlayerUID);
	}

	/// <summary>
	/// A speech line to one player or, with toPlayerUID 0, to everyone.
	/// </summary>
	public void SendSpeech(int toPlayerUID, string speechText, string speechParameter)
	{
		Send(NetMessageType.SendSpeech, LocalPlayerUID, toPlayerUID, speechText, speechParameter);
	}

	public void MarkMessageRead(int messageId)
	{
		Send(NetMessageType.MessageRead, LocalPlayerUID, messageId);
	}

	public void SetIsPaused(bool isPaused, NetPauseReason pauseReason)
	{
		Send(NetMessageType.IsPaused, isPaused, LocalPlayerUID, pauseReason);
	}

	private void Send(NetMessageType messageType, params object[] args)
	{
		Singleton<NetClient>.Instance.Send(messageType, args);
	}
} // ClientBlackboard
