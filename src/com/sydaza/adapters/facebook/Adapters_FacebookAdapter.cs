/*
 * Exposes one static IFacebookAdapter backed by FacebookAndroid calls. Each login builds a
 * LoginToFBAdapter, which subscribes to FacebookManager's session-opened and login-failed events
 * and requests email read permission. On either event it unsubscribes and reports success, or the
 * error string, to the caller. The composer and share methods return false without acting, and
 * showDialog does nothing.
 */
using System;
using System.Collections.Generic;


namespace com.sydaza.adapters.facebook
{
	public class FacebookAdapter
	{
		private static IFacebookAdapter _instance = new IOSAndroidFBAdapter();

		public static IFacebookAdapter instance 
		{
			get {return _instance;}
		}

	}

	public class IOSAndroidFBAdapter : IFacebookAdapter
	{
		public void init()
		{
			FacebookAndroid.init(true);
		}

		public void login(Action<bool, string> loginSuccessCallbackIn = null)
		{
			// Each login gets its own listener object, which stays reachable through the static
			// event subscriptions until one of the two events arrives.
			var b = new LoginToFBAdapter();
			b.loginResultCallback = loginSuccessCallbackIn;
			b.login();
		}

		public string getAccessToken()
		{
			return FacebookAndroid.getAccessToken();
		}

		public void showDialog(string dialogType, Dictionary<string, string> options)
		{
		}

		public bool showFacebookComposer(string message)
		{
			return false;
		}

		public bool showFacebookComposer(string message, string imagePath, string link)
		{
			return false;
		}


		public bool ShareOnFacebook(string message, string image, string url)
		{
			return false;
		}	
		
		
		public void DoViralButtonFromHomeController()
		{
			// The request dialog takes its access token from LoginToFacebookOrExtendToken, not
			// from getAccessToken.
			var options = new Dictionary<string, string>
			{
					{
						"message", "check out apoc wars, it's awesome!"
					},
					{
						"access_token", LoginToFacebookOrExtendToken.access_token
					},
			};
			
			FacebookAndroid.showDialog("apprequests", options);			
		}
		

		public void logout()
		{
			FacebookAndroid.logout();
		}

		//end IFacebookAdapterMethods
	}


	public class LoginToFBAdapter
	{
		public Action<bool, string> loginResultCallback{ get; set;}

		public void login()
		{
			// Listeners are attached before the login request so a result raised during the call
			// is not missed.
			setupListeners();
			FacebookAndroid.loginWithReadPermissions(new string[] { "email" });
		}

		private void setupListeners()
		{
			FacebookManager.sessionOpenedEvent += OnLoginSuccess;
			FacebookManager.loginFailedEvent += OnLoginFailure;
		}

		private void clearListeners()
		{
			FacebookManager.sessionOpenedEvent -= OnLoginSuccess;
			FacebookManager.loginFailedEvent -= OnLoginFailure;
		}

		private void OnLoginSuccess()
		{
			// Both outcomes detach both handlers, so one login reports once.
			clearListeners();
			if (loginResultCallback != null)
			{
				loginResultCallback(true, string.Empty);
			}
		}

		private void OnLoginFailure(string error)
		{
			clearListeners();
			if (loginResultCallback != null)
			{
				loginResultCallback(false, error);
			}
		}
	}

}
