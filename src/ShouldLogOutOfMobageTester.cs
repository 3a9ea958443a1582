using System;

namespace com.sydaza.adapters.mobage
{
	/// <summary>
	/// Decides whether a Mobage token error means the Mobage session is no longer valid, and allows
	/// at most one logout to clear it per minTimeBetweenLogouts.
	/// </summary>
	public class ShouldLogOutOfMobageTester
	{
		static readonly string[] errorsMeaningLogOut = { "401", "(101)", "(400)", "unauthorized", "invalid" };
		static readonly TimeSpan minTimeBetweenLogouts = new TimeSpan(0, 5, 0);
		static DateTime? lastLogout;

		public bool ErrorStringMeansLogOutOfMobage(string error)
		{
			if (string.IsNullOrEmpty(error))
			{
				return false;
			}
			string lowerError = error.ToLower();
			return Array.Exists(errorsMeaningLogOut, marker => lowerError.Contains(marker));
		}

		public bool shouldTryToLogout()
		{
			if (lastLogout != null && DateTime.UtcNow.Subtract((DateTime)lastLogout) < minTimeBetweenLogouts)
			{
				return false;
			}
			lastLogout = DateTime.UtcNow;
			return true;
		}
	}
}
