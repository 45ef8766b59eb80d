public enum NetWiFiStatus
{
	Disconnected,
	Connected,
}
