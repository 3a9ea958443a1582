// Stands in for the Prime31 Facebook plugin for Android (FacebookAndroid, FacebookManager). No network and no
// session: the token is empty, the session never valid, and a login attempt reports loginFailedEvent.
// Dialogs shown are kept in FacebookAndroid.dialogs.
using System;
using System.Collections.Generic;

public static class FacebookAndroid
{
	public static readonly List<KeyValuePair<string, Dictionary<string, string>>> dialogs = new List<KeyValuePair<string, Dictionary<string, string>>>();

	public static void init(bool printDebug) { }

	public static string getAccessToken() { return ""; }

	public static bool isSessionValid() { return false; }

	public static void logout() { }

	public static void loginWithReadPermissions(string[] permissions)
	{
		FacebookManager.OnLoginFailed("Facebook cannot be reached.");
	}

	public static void showDialog(string dialogType, Dictionary<string, string> options)
	{
		dialogs.Add(new KeyValuePair<string, Dictionary<string, string>>(dialogType, options));
	}
}

public static class FacebookManager
{
	public static event Action sessionOpenedEvent;
	public static event Action<string> loginFailedEvent;

	internal static void OnLoginFailed(string error)
	{
		loginFailedEvent?.Invoke(error);
	}
}
