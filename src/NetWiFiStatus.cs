/// <summary>
/// Names a Wi-Fi state; Connected is the only value it defines.
/// </summary>
public enum NetWiFiStatus
{
	Connected,
}
