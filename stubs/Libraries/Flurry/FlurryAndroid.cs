// Stands in for the Flurry analytics plugin for Android. Nothing is sent anywhere: sessions and events are kept
// in FlurryAndroid.events ("start <key>", "end", the event name, "endTimed <name>"), with their parameters.
using System.Collections.Generic;

public static class FlurryAndroid
{
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> events = new List<KeyValuePair<string, Dictionary<string, string>>>();

	static void Keep(string what, Dictionary<string, string> parameters = null)
	{
		events.Add(new KeyValuePair<string, Dictionary<string, string>>(what, parameters));
	}

	public static void onStartSession(string apiKey, bool enableTestAds, bool enableCrashReporting) { Keep("start " + apiKey); }

	public static void onEndSession() { Keep("end"); }

	public static void logEvent(string eventName, bool isTimed) { Keep(eventName); }

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) { Keep(eventName, new Dictionary<string, string>(parameters)); }

	public static void endTimedEvent(string eventName) { Keep("endTimed " + eventName); }
}
