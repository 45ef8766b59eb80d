/// <summary>
/// Why a client left a session, from quitting to version mismatch.
/// </summary>
public enum NetDisconnectReason
{
	UserInitiated,
	Requested,
	ConnectionFailed,
	ConnectionLost,
	ServerShutdown,
	WrongVersion,
	PlayerIDTaken,
}
