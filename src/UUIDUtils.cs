/*
 * Supplies a new random GUID string or Unity's identifier for this device.
 */
using UnityEngine;

public static class UUIDUtils
{
	public static string GenerateUUID()
	{
		return System.Guid.NewGuid().ToString();
	}

	public static string GetUniqueDeviceId()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
}
