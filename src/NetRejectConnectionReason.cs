/// <summary>
/// Why a server turns a client away, sent as a byte; NetClient reports any value but PlayerIDTaken
/// as WrongVersion.
/// </summary>
public enum NetRejectConnectionReason : byte
{
	WrongVersion,
	PlayerIDTaken,
}
