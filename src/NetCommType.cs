/// <summary>
/// Transport a network session uses: none, Wi-Fi or Multipeer.
/// </summary>
public enum NetCommType
{
	None,
	WiFi,
	Multipeer,
}
