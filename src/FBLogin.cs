/*
 * Wraps the Facebook adapter login in one shared instance. It rejects overlapping attempts and
 * spaces attempts at least MIN_TIME_BETWEEN_LOGIN_ATTEMPTS apart. doLogin stores the caller's
 * callback and starts the adapter login, and FBLoginResult routes the outcome to a success or
 * failure handler. Each handler clears the in-progress flag, records lastLoginTime and calls the
 * stored callback. A success that yields an empty access token is reported as false.
 */
using System;
using UnityEngine;

public class FBLogin
{
    public static FBLogin instance = new FBLogin();

    bool isLoggingInNow;
	/// <summary>
	/// Five seconds.
	/// </summary>
	public static TimeSpan MIN_TIME_BETWEEN_LOGIN_ATTEMPTS = new TimeSpan(0,0,5);

	/// <summary>
	/// MinValue makes the elapsed time huge, so the first attempt is never delayed.
	/// </summary>
	private DateTime lastLoginTime = DateTime.MinValue;

	private Action<bool> OnCompleted;
	
	public void reset() {
		isLoggingInNow = false;
		OnCompleted = null;
	}

	public  void doLogin(Action<bool> onComplete)
	{
		if(isLoggingInNow) { throw new Exception("Tried to login twice at once"); }

		// CompareTo returns -1 when less than five seconds have passed since the last result. For
		// example, a failure at t followed by a call at t+2s is rescheduled a full five seconds
		// later, not three. The retry goes back through doLogin, so all checks run again.
		if((DateTime.UtcNow.Subtract(lastLoginTime). CompareTo(MIN_TIME_BETWEEN_LOGIN_ATTEMPTS) == -1)) {
			D.Log("Tried to log in twice in one session, waiting another minute to log into fb");
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(()=> { doLogin(onComplete); }, ((float)(MIN_TIME_BETWEEN_LOGIN_ATTEMPTS.TotalSeconds)));
			return;
		}

		SimpleWaitAFrameThenCallback.instance.StopCoroutine("doLogin");

		// Only one callback is kept, so reset or a later login replaces it.
		OnCompleted = onComplete;
		isLoggingInNow = true;

		D.Log("about to start logging into facebook");
		Debug.Log("Calling facebook login ");
		com.sydaza.adapters.facebook.FacebookAdapter.instance.login(FBLoginResult);
	}

	private void FBLoginResult(bool success, string errorCodeIfFailure) {
		if (success) {
			HandleFacebookManagerloginSucceededEvent();
		} else {
			HandleFacebookManagerloginFailedEvent(errorCodeIfFailure);
		}
	}

	void HandleFacebookManagerloginFailedEvent (string error)
	{
		Debug.Log("HandleFacebookManagerloginFailedEvent");
		D.Log( "Failed to log in: " + error);
		isLoggingInNow = false;
		lastLoginTime = DateTime.UtcNow;
		// Failure is delivered through waitAFrameThenCallback2, while the success path below calls
		// OnCompleted directly.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback2(() => {
			if (OnCompleted != null) {
				OnCompleted(false);
			} 
		});
	}

	void HandleFacebookManagerloginSucceededEvent ()
	{


		isLoggingInNow = false;

		var aToken = com.sydaza.adapters.facebook.FacebookAdapter.instance.getAccessToken();
		D.Log("Facebook login sucess");
		Debug.Log("facebook login success");
		lastLoginTime = DateTime.UtcNow;	

		// A null or empty token counts as a failed login even though the adapter reported success.
		if(aToken == null || aToken.Length == 0) {
			Error.Log("This is bad, null access token after logging in");
			D.Log("empty access token after logging in, bailing");
			if(OnCompleted!=null) {
				OnCompleted(false);
			}
			return;
		}

		if (OnCompleted != null) {
			OnCompleted(true);
		}
	}
}
