/*
 * Connects the game to the Mobage SDK. init chooses the sandbox or production server and matching
 * credentials from DevelopmentSettings tags; the other calls show UI, enable notifications, log in
 * or out, or authorize a token. Login, logout and token authorization each build a helper object
 * that starts a coroutine on SimpleWaitAFrameThenCallback.instance and fires the SDK request. The
 * coroutine polls each frame for a flag or field set by the SDK callback, then calls the caller's
 * callback. The adapter's loggedIntoMobage flag is set on login success and cleared when logout
 * starts, and it gates notification setup and token authorization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.sydaza.adapters.mobage
{
	public class MobageAdapter
	{
		public static MobageAdapter instance = new MobageAdapter();

		/// <summary>
		/// Does nothing on the macOS editor or player; SDK initialization itself runs only on
		/// iPhone and Android.
		/// </summary>
		public void init()
		{
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				return;
			}

			// Sandbox is the default. Either the productionSettings or the releaseSettings tag
			// switches to production, and the same test picks the credential keys below.
			var serverEnv = Mobage.ServerEnvironment.Sandbox;

			if (DevelopmentSettings.isTagActive("productionSettings") ||
				DevelopmentSettings.isTagActive("releaseSettings"))
			{
				serverEnv = Mobage.ServerEnvironment.Production;
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				var consumerKey = string.Empty;
				var consumerSecret = string.Empty;
				
				if (DevelopmentSettings.isTagActive("productionSettings") ||
					DevelopmentSettings.isTagActive("releaseSettings"))
				{
					consumerKey = DevelopmentSettings.getConfigurationSetting("mobage_production_consumer_key");
					consumerSecret = DevelopmentSettings.getConfigurationSetting("mobage_production_consumer_secret");
				}
				else
				{
					consumerKey = DevelopmentSettings.getConfigurationSetting("mobage_sandbox_consumer_key");
					consumerSecret = DevelopmentSettings.getConfigurationSetting("mobage_sandbox_consumer_secret");
				}

				var displayName = "BOGUS_THIS_WILL_NOT_WORK";
				displayName = "ApocWars-Android";

				// The second assignment to displayName is the one passed, with the version fixed
				// at "1.0".
				Mobage.Mobage.initializeMobageWithStandardParameters(serverEnv, displayName, "1.0", consumerKey, consumerSecret);
			}
		}

		public void showBalanceButton(bool show = true)
		{
			// Both showing and hiding are skipped unless the server URLs are set up for Mobage.
			if (!ServerURLs.isConfiguredForMobage())
			{
				return;
			}

			if (show)
			{
				// place it at the bottom right of the screen
				int adHeight = Screen.height / 10;
				// Banner height is a tenth of the screen, at least 50, and width is three times
				// that. On 1280x720 this gives 72 by 216 at (1064, 648); on a 400-pixel-high
				// screen the height clamps to 50 and the width to 150.
				if (adHeight < 50)
				{
					adHeight = 50;
				}
				int adWidth = adHeight * 3; // this is the standard mobage banner width:height ratio
				int bannerX = Screen.width - adWidth;
				int bannerY = Screen.height - adHeight;
				
				Mobage.SocialService.showBalanceButton(bannerX, bannerY, adWidth, adHeight, (Mobage.SimpleAPIStatus status, Mobage.Error error) => {
					var debugStr = "Mobage show balance button result => " +
						"status:" + status + " " +
						"error:" + error;
					D.Log(debugStr);               
				});
			}
			else
			{ 
				Mobage.SocialService.hideBalanceButton();
			}
		}


		
		/// <summary>
		/// hasReturnedBefore limits the Android notification request to the first call per adapter;
		/// loggedIntoMobage records a successful login through executeLogin.
		/// </summary>
		bool hasReturnedBefore = false;
		bool loggedIntoMobage = false;

		public void setNotificationsEnabled()
		{
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
				return;

			if (!loggedIntoMobage)
				return;
			
			
			// On Android the request is sent once for the adapter's life; on other platforms every
			// call sends it.
			if (Application.platform == RuntimePlatform.Android)
			{
				if (!hasReturnedBefore && loggedIntoMobage)
				{
					hasReturnedBefore = true;
					Mobage.RemoteNotification.setRemoteNotificationsEnabled(true, (Mobage.SimpleAPIStatus status, Mobage.Error error) => {
						Debug.Log("2Returned form setRemoteNotificationsEnabled:" + status + " and error:" + error);
					});
				}
			}
			else
			{
				Mobage.RemoteNotification.setRemoteNotificationsEnabled(true, (Mobage.SimpleAPIStatus status, Mobage.Error error) => {
					Debug.Log("2Returned form setRemoteNotificationsEnabled:" + status + " and error:" + error);
				});
			}
		}

		public void showCommunityUI()
		{
			Mobage.SocialService.showCommunityUI();
		}

		public void executeLogin(Action<string> onSuccessReturnUserNameIn, Action<string, string> onFailureReportStatusAndErrorCodeIn)
		{
			// Logging in again only warns and still starts a new login.
			if (loggedIntoMobage)
				Warning.Log("Trying to log in while logged in");

			var instance = new LoginClass();
			// Success is wrapped so the logged-in flag is set before the caller hears of it;
			// failure is passed straight through and leaves the flag unchanged.
			instance.onSuccessReturnUserName = (string str) =>  
			{
				loggedIntoMobage = true;

				if (onSuccessReturnUserNameIn != null)
					onSuccessReturnUserNameIn(str);
			};

			instance.onFailureReportStatusAndErrorCode = onFailureReportStatusAndErrorCodeIn;
			instance.scriptToRunCoroutineOn = SimpleWaitAFrameThenCallback.instance;
			instance.login();
		}
		
		
		public void executeLogout(Action onSuccessIn, Action<string,string> onFailureReportStatusAndErrorCodeIn)
		{
			// The flag is cleared at once, before the SDK reports whether logout worked.
			loggedIntoMobage = false;

			var instance = new LogoutClass();
			instance.onSuccess = onSuccessIn;
			instance.onFailureReportStatusAndErrorCode = onFailureReportStatusAndErrorCodeIn;
			instance.scriptToRunCoroutineOn = SimpleWaitAFrameThenCallback.instance;
			
			instance.logout();
		}
		
		public void executeLogout(Action onReturnedAtAllRegardlessOfStatus)
		{
			// The same callback serves success and failure, and the failure's status and error are
			// dropped.
			executeLogout(
			onReturnedAtAllRegardlessOfStatus,
			(str, str2) =>
			{
				if(onReturnedAtAllRegardlessOfStatus != null)
				{ 
					onReturnedAtAllRegardlessOfStatus();
				}
			});
		}

		public void getVerifier(string requestToken, Action<ResponseFromAuthTokenClass> OnGotVerifierResponse)
		{
			// When not logged in the callback gets null and the platform check and token request
			// are skipped.
			if (!loggedIntoMobage && OnGotVerifierResponse != null)
			{
				OnGotVerifierResponse(null);
				return;
			}

			// If not logged in but the callback is null, execution continues here. Off Android and
			// iPhone, a NotImplementedException is thrown.
			if( Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer )
				throw new NotImplementedException("can't get a new verifeir in the editor");

			var newInstance = new GetVerifierClass();
			newInstance.OnComplete = OnGotVerifierResponse;
			newInstance.scriptToRunCoroutineOn = SimpleWaitAFrameThenCallback.instance;
			
			newInstance.getVerifier(requestToken);
		}
	}

	/// <summary>
	/// Holds login state shared between the SDK callbacks and the waiting coroutine.
	/// commandReturned is cleared before each SDK request and set by its callback, which releases
	/// the coroutine's polling loop.
	/// </summary>
	class LoginClass
	{
		private bool commandReturned = false;
		private bool loggedInSuccess = false;
		private string userName = null;
		
		private string ErrorMessage = string.Empty;
		private string StatusCode = string.Empty;

		public Action<string> onSuccessReturnUserName{ get; set;}
		public Action<string,string> onFailureReportStatusAndErrorCode { get; set;}
		public MonoBehaviour scriptToRunCoroutineOn {get; set;}
		
		/// <summary>
		/// StartCoroutine runs the coroutine only up to its first yield, so the SDK request is made
		/// later from the coroutine, not here.
		/// </summary>
		public void login()
		{
			scriptToRunCoroutineOn.StartCoroutine(waitForMobageLogin());	
			Debug.Log("MobageAdapter -- login()");
		}

		IEnumerator waitForMobageLogin()
		{
			Debug.Log("before wait for mobage login");
			// Waits for any level load to finish, then one frame and three seconds, before asking
			// the SDK to log in.
			while(Application.isLoadingLevel)
			{
				yield return null;
			}	

			yield return null;

			yield return new WaitForSeconds(3.0f); 

			Debug.Log("about to call executeLogin");
			commandReturned = false;
			Mobage.SocialService.executeLogin(onExecutedLoginStepOne);

			Debug.Log("in mobage spin coroutine waitForMobageLogin");
			while(commandReturned == false)
			{
				yield return null;
			}

			Debug.Log("after command returned");

			// After the login answer, another three seconds and two frames pass before the result
			// is examined.
			yield return new WaitForSeconds(3.0f);

			yield return null;
			yield return null;

			Debug.Log("After mobage login returned");

			// An error message overrides success: the assert checks the two don't conflict, and
			// the flag is forced false.
			if(string.IsNullOrEmpty(ErrorMessage) == false)
			{
				D.assert(loggedInSuccess == false, "error message is not nul or empty and it says we logged in");
				loggedInSuccess = false;
				Debug.Log("Error logging in: " + ErrorMessage);
			}

			// get the username - a problem that seemed to only appear on output -- can't reproduce easily
			if(loggedInSuccess == true)
			{
				Debug.Log("Initial login success -- waiting for username");
				// The user lookup can still turn the login into a failure, since its callback
				// resets loggedInSuccess first and sets it back only on Success.
				commandReturned = false;
				Mobage.People.getCurrentUser(onGotMobageUserRunsInADifferentThread);
				while(commandReturned == false)
				{
					yield return null;
				}
			}

			yield return null;

			// Success needs both the flag and an empty error message. StatusCode keeps its empty
			// initial value, since nothing in this class assigns it.
			if(loggedInSuccess && string.IsNullOrEmpty(ErrorMessage))
			{
				onSuccessReturnUserName("player"); // a fixed name is reported regardless of the user's nickname
			}
			else
			{
				onFailureReportStatusAndErrorCode(StatusCode, ErrorMessage);
			}
		}


		/// <summary>
		/// Runs when getCurrentUser answers; any status other than Success records an error that
		/// includes the SDK error's description.
		/// </summary>
		void onGotMobageUserRunsInADifferentThread (Mobage.SimpleAPIStatus getUserStatus, Mobage.Error getUserError, Mobage.User currentUser) 
		{
			loggedInSuccess = false;

			switch(getUserStatus)
			{
				case Mobage.SimpleAPIStatus.Success: 
					userName = currentUser.nickname;
					loggedInSuccess = true;
				break;

				case Mobage.SimpleAPIStatus.Failure:
					ErrorMessage = "get current user failed " + getUserError.localizedDescription;
				break;

				default:
					ErrorMessage = "unknown status when trying to get user: " + getUserError.localizedDescription;
				break;
			}

			commandReturned = true;
		}
		
		// This is called to report on the results of login
		void onExecutedLoginStepOne(Mobage.CancelableAPIStatus loginStatus, Mobage.Error loginError)
		{
			// Every branch sets commandReturned, so the waiting loop always ends; only Success
			// marks the login good and clears the error.
			switch(loginStatus)
			{
				case Mobage.CancelableAPIStatus.Cancelled:
					ErrorMessage = "mobage_login_cancelled";
					commandReturned = true;
					break;
				
				case Mobage.CancelableAPIStatus.Failure:
					ErrorMessage = "mobage_login_failed" + loginError.localizedDescription;
					commandReturned = true;
					break;
				
				case Mobage.CancelableAPIStatus.Success:
					ErrorMessage = string.Empty;
					commandReturned = true;
					loggedInSuccess = true;
					break;
				default:
					ErrorMessage = "unknown_mobage_error" + loginStatus.ToString();
					commandReturned = true;
					break;
			}
		}
	}

	/// <summary>
	/// Starts a polling coroutine, then asks the SDK to log out. The SDK callback records the
	/// outcome and sets commandReturned, and the coroutine then runs the success or failure
	/// callback.
	/// </summary>
	class LogoutClass
	{
		string ErrorMessage;
		string StatusCode;
		bool commandReturned = false;
		bool loggedOutSuccess = false;
		public Action onSuccess{ get; set;}
		public Action<string,string> onFailureReportStatusAndErrorCode { get; set;}
		
		public MonoBehaviour scriptToRunCoroutineOn {get; set;}
		
		public void logout()
		{
			scriptToRunCoroutineOn.StartCoroutine(waitForMobageLogout());
			Mobage.SocialService.executeLogout(OnLoggedOutRunsInDifferentThread);
		}

		void OnLoggedOutRunsInDifferentThread(Mobage.SimpleAPIStatus status, Mobage.Error error)
		{
			if(status == Mobage.SimpleAPIStatus.Success)
			{
				loggedOutSuccess = true;
			}
			else
			{
				// On failure the status name and error text are kept for the report.
				StatusCode = status.ToString();
				ErrorMessage = error.ToString();
			}

			commandReturned = true;
		}

		System.Collections.IEnumerator waitForMobageLogout()
		{
			while(commandReturned == false)
				yield return null;

			
			if(loggedOutSuccess)
			{
				if(onSuccess != null)
					onSuccess();
			}
			else
			{
				var errorMessageCopy = ErrorMessage;
				// A failed logout is logged as a soft error with the status and a copy of the
				// error text before the caller's failure callback runs.
				FlurryEvent.LogSoftError("mobage_logout_error", StatusCode, null, null, null, null, errorMessageCopy);
				if(onFailureReportStatusAndErrorCode != null)
					onFailureReportStatusAndErrorCode(StatusCode, ErrorMessage);
			}

		}
	}
	
	
	/// <summary>
	/// Carries a token authorization result: status is the SDK status name, verifier is the
	/// returned value, and error is the SDK error code as text, or empty when there is no error.
	/// </summary>
	public class ResponseFromAuthTokenClass
	{
		public bool wasSuccessful;
		public string error;
		public string status;
		public string verifier; 
	}
	
	class GetVerifierClass
	{
		/// <summary>
		/// Null means no answer yet; the coroutine polls it each frame, and the SDK callback
		/// replaces it once.
		/// </summary>
		private ResponseFromAuthTokenClass responseFromAuthTokenMember = null;

		public MonoBehaviour scriptToRunCoroutineOn {get; set;}
		
		public Action<ResponseFromAuthTokenClass> OnComplete { get; set;}
		
		public void getVerifier(string tokenToAuthorize)
		{
			// The coroutine is started before the request, so it is already polling when the
			// answer arrives.
			scriptToRunCoroutineOn.StartCoroutine(waitForVerifierResponse());
			Mobage.Auth.authorizeToken(tokenToAuthorize, OnGotResponseFromGetVerifier);
		}

		void OnGotResponseFromGetVerifier(Mobage.SimpleAPIStatus status1, Mobage.Error error1, string verifier)
		{
			// this is occurring in a different thread, we'll need a mutex if we have more than one member
			var newResponse = new ResponseFromAuthTokenClass()
			{
				wasSuccessful = status1 == Mobage.SimpleAPIStatus.Success,
				status = status1.ToString(),
				verifier = verifier,
			};
			
			if( error1 != null )
			{
				newResponse.error = error1.code.ToString();
			}
			else
			{
				newResponse.error = string.Empty;
			}
			
			// The response is filled in completely before being stored in the field, so the
			// polling coroutine never sees a half-built object.
			responseFromAuthTokenMember = newResponse;
		}

		IEnumerator waitForVerifierResponse()
		{
			while(responseFromAuthTokenMember == null)
				yield return null;

			// The caller's callback runs from the coroutine rather than inside the SDK callback.
			if(OnComplete != null)
				OnComplete(responseFromAuthTokenMember);
		}
	}
}
