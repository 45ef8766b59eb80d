/// <summary>
/// The device's Wi-Fi bridge. The multicast lock and the network name are Android's; off the
/// device there is no lock to hold and no name to read.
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
