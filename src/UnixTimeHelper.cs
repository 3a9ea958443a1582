using System;

/// <summary>
/// Converts between UTC DateTime and Unix time in seconds, the server's time format.
/// </summary>
public static class UnixTimeHelper
{
	static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static DateTime ConvertFromUnixTimestamp(double timestamp)
	{
		return epoch.AddSeconds(timestamp);
	}

	public static double ConvertToUnixTimestamp(DateTime date)
	{
		return (date.ToUniversalTime() - epoch).TotalSeconds;
	}
}
