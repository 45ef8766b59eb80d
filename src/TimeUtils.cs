/*
 * Gives the current UTC time as whole seconds counted from the Unix epoch.
 */
using System;

public static class TimeUtils
{
	private static readonly DateTime s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Whole seconds since 1970-01-01 UTC.
	/// </summary>
	public static int GetCurrentUnixTimestamp()
	{
		// The cast drops any fraction, so 12.9 seconds past the epoch gives 12.
		return (int)(DateTime.UtcNow - s_unixEpoch).TotalSeconds;
	}
}
