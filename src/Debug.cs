namespace Studios.StrategyZ.Assertions
{
	/// <summary>
	/// Debug-style logging that goes through the game's own log channels.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			D.Log(message);
		}

		public static void LogWarning(object message)
		{
			Warning.Log(message);
		}

		public static void LogError(object message)
		{
			Error.Log(message);
		}
	}
}
