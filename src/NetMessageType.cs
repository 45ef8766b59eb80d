/// <summary>
/// Message ids, each written as one byte at the head of a packet. Server-to-client ids come first,
/// then client-to-server ones. Ids follow declaration order, so inserting a value shifts every
/// later id.
/// </summary>
public enum NetMessageType : byte
{
	// server to client
	AcceptConnection,
	RejectConnection,
	ServerQuitting,
	PingRequest,
	BlackboardUpdate,

	// client to server
	NegotiateConnection,
	UserQuitting,
	PingResponse,
	SetPlayerDisplayName,
	SetPlayerOnlinePlayerId,
	SetPlayerAvatarName,
	SetPlayerState,
	SetMission,
	VoteForMission,
	RequestStartGame,
	CancelStartGame,
	SetMissionUnlocked,
	ChallengeComplete,
	AddPoints,
	PowerupPickedUp,
	PowerupUsed,
	PlayerDead,
	SendSpeech,
	MessageRead,
	IsPaused,
}
