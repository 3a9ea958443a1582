/*
 * Wraps Etcetera Android alerts, web views and review prompts behind callback-style static
 * methods. Each alert and review method subscribes a one-shot handler to static
 * EtceteraAndroidManager events before showing its dialog. When that handler fires, it removes
 * itself and then calls the caller's callback if one was given.
 */
using System;

public class EtcWrapper
{
	public static void OpenWebView(string url, bool showControls)
	{
		EtceteraAndroid.showCustomWebView(url);
	}
	
	public static void ShowYesNo(string title, string message, Action<bool> OnButtonClicked)
	{
		// Declared as null first so the lambda can refer to its own variable and unsubscribe
		// itself.
		Action<string> clickedButton = null;
		clickedButton = (string buttonNameClicked) =>
		{
			var result = false;
			
			// Button names are compared against the exact labels passed to showAlert; any other
			// name logs an error and reports false.
			if(buttonNameClicked == "Yes")
				result = true;
			else if(buttonNameClicked == "No")
				result = false;
			else
				Error.Log("Clicked unrecognized button");

			// The alert event is shared by every alert, so the handler is removed before the
			// callback runs to stop it firing again on a later alert.
			EtceteraAndroidManager.alertButtonClickedEvent -= clickedButton;
			
			if(OnButtonClicked != null)
				OnButtonClicked(result);
		};
		EtceteraAndroidManager.alertButtonClickedEvent += clickedButton;
		EtceteraAndroid.showAlert(title, message, "Yes", "No");
	}

	public static void ShowOk(string title, string message, Action OnButtonClicked)
	{
		Action<string> clickedButton = null;
		clickedButton = (string ignored) =>
		{
			EtceteraAndroidManager.alertButtonClickedEvent -= clickedButton;
			
			if(OnButtonClicked != null)
				OnButtonClicked();
		};
		EtceteraAndroidManager.alertButtonClickedEvent += clickedButton;
		EtceteraAndroid.showAlert(title, message, "Ok");
	}
	
	public static void ShowNoCool(string title, string message, Action<bool> OnButtonClicked)
	{
		Action<string> clickedButton = null;
		clickedButton = (string buttonNameClicked) =>
		{
			var result = false;
			
			// This alert shows only a "Cool" button, and a click on it yields true.
			if(buttonNameClicked == "Cool")
				result = true;
			else if(buttonNameClicked == "No")
				result = false;
			else
				Error.Log("Clicked unrecognized button");
			
			EtceteraAndroidManager.alertButtonClickedEvent -= clickedButton;
			
			if(OnButtonClicked != null)
				OnButtonClicked(result);
		};
		EtceteraAndroidManager.alertButtonClickedEvent += clickedButton;
		EtceteraAndroid.showAlert(title, message, "Cool");
	}
	
	public static void ShowReviewApp(string title, string message, string itunesLink, Action<bool> OnButtonClicked = null)
	{
		Action clickedButton = null;
		// One handler serves all three review outcomes and detaches from all three, so whichever
		// comes first ends it and the callback always gets true.
		clickedButton = () =>
		{
			EtceteraAndroidManager.askForReviewWillOpenMarketEvent -= clickedButton;
			EtceteraAndroidManager.askForReviewRemindMeLaterEvent -= clickedButton;
			EtceteraAndroidManager.askForReviewDontAskAgainEvent -= clickedButton;
			
			if(OnButtonClicked != null)
				OnButtonClicked(true);
		};
		
		EtceteraAndroidManager.askForReviewWillOpenMarketEvent += clickedButton;
		EtceteraAndroidManager.askForReviewRemindMeLaterEvent += clickedButton;
		EtceteraAndroidManager.askForReviewDontAskAgainEvent += clickedButton;
		
		EtceteraAndroid.askForReviewNow(title, message, false);
	}

	public static void ShowReviewApp(int launchCount, float hoursBetweenPrompts, string title, string message, string itunesLink, Action<bool> OnButtonClicked = null)
	{
		Action clickedButton = null;
		clickedButton = () =>
		{
			EtceteraAndroidManager.askForReviewWillOpenMarketEvent -= clickedButton;
			EtceteraAndroidManager.askForReviewRemindMeLaterEvent -= clickedButton;
			EtceteraAndroidManager.askForReviewDontAskAgainEvent -= clickedButton;
			
			if(OnButtonClicked != null)
				OnButtonClicked(true);
		};
		
		EtceteraAndroidManager.askForReviewWillOpenMarketEvent += clickedButton;
		EtceteraAndroidManager.askForReviewRemindMeLaterEvent += clickedButton;
		EtceteraAndroidManager.askForReviewDontAskAgainEvent += clickedButton;
		
		// The float hours value is truncated to int, so 2.9 becomes 2, and is passed in both of
		// the next two argument positions.
		EtceteraAndroid.askForReview(launchCount, (int)hoursBetweenPrompts, (int)hoursBetweenPrompts, title, message, false);
	}
}
