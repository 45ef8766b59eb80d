/// <summary>
/// The game's Wi-Fi bridge to Android: the multicast lock discovery holds and the network's name.
/// A plain stand-in: the game holds no lock and knows no network name.
/// </summary>
public static class WiFiUtils
{
	public static void AcquireMulticastLock()
	{
	}

	public static void ReleaseMulticastLock()
	{
	}

	public static string GetSSID()
	{
		return string.Empty;
	}
} // WiFiUtils
