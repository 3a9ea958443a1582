// Stands in for the Prime31 Etcetera plugin for Android (native alerts, web view, review prompts, local
// notifications). Nothing is shown: what was sent is kept in EtceteraAndroid.shown and .notifications; a test presses
// an alert button through EtceteraAndroidManager.alertButtonClicked.
using System;
using System.Collections.Generic;

public static class EtceteraAndroid
{
	public static readonly List<string[]> shown = new List<string[]>();
	public static readonly List<string[]> notifications = new List<string[]>();

	public static void showAlert(string title, string message, string positiveButton)
	{
		shown.Add(new[] { "alert", title, message, positiveButton });
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		shown.Add(new[] { "alert", title, message, positiveButton, negativeButton });
	}

	public static void showCustomWebView(string url)
	{
		shown.Add(new[] { "webview", url });
	}

	public static void askForReviewNow(string title, string message, bool isAmazonAppStore)
	{
		shown.Add(new[] { "review", title, message });
	}

	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		shown.Add(new[] { "review", title, message, launchesUntilPrompt.ToString(), hoursUntilFirstPrompt.ToString(), hoursBetweenPrompts.ToString() });
	}

	public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText)
	{
		notifications.Add(new[] { secondsFromNow.ToString(), title, subtitle, tickerText });
		return notifications.Count;
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;
	public static event Action askForReviewWillOpenMarketEvent;
	public static event Action askForReviewRemindMeLaterEvent;
	public static event Action askForReviewDontAskAgainEvent;

	/// <summary>What the native alert reports when the player presses one of its buttons.</summary>
	public static void alertButtonClicked(string button)
	{
		if (alertButtonClickedEvent != null) alertButtonClickedEvent(button);
	}
}
