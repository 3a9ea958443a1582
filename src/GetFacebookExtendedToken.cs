/*
 * Asks the game server to exchange a Facebook access token for an extended one. The URL uses the
 * raw ApiVersionClass.serverAPIVersion string. A non-empty extended_token is saved to PlayerPrefs
 * under FACEBOOK_ACCESS_TOKEN and passed to the callback, and a missing one yields false with an
 * empty string. Those two outcomes reach the callback only through waitSomeTimeThenCallback with
 * 35. A transport failure calls the callback at once with the error message.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class GetFacebookExtendedToken
{
	public static GetFacebookExtendedToken instance = new GetFacebookExtendedToken();
	
	/// <summary>
	/// One stored callback, so a second getFBExtendedToken call replaces the first caller's
	/// handler.
	/// </summary>
	private Action<bool, string> onComplete;

	public GetFacebookExtendedToken ()
	{
	}
	
	public void getFBExtendedToken(string tokenToExtend, Action<bool, string> onCompleteHandlerIn) {

		onComplete = onCompleteHandlerIn;

		// The version string is read directly, not through the replacement strategy. If it has not
		// been fetched yet, the path becomes "v/auth/extend_access_token".
		var sp = new ServerParameters()
		{
			url = "v" + ApiVersionClass.serverAPIVersion +"/auth/extend_access_token",
			getParameters = new List<ServerGETParameter>() 
			{ 
				new ServerGETParameter("access_token",tokenToExtend),
			},
		};

		var serverProtocolHandler = new ServerProtocolHandler<ExtendedAccessTokenTopLevelResponse,ExtendedAccessTokenServerVO>(sp);
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}

	public void onDependencyRetrieved(object response) {
		ExtendedAccessTokenServerVO extendedTokenContainer = response as ExtendedAccessTokenServerVO;

		if (extendedTokenContainer != null && !string.IsNullOrEmpty(extendedTokenContainer.extended_token)) {
			
			if (onComplete != null) {
				SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(()=> { onComplete(true, extendedTokenContainer.extended_token); }, 35);
			}
			// Saved immediately, so PlayerPrefs already holds the new token when the delayed
			// callback runs.
			PlayerPrefs.SetString("FACEBOOK_ACCESS_TOKEN",extendedTokenContainer.extended_token);
			
		}
		else {
			Warning.Log("problem in parsing extended token");
			
			D.Log("problme parsing extended token");
			FlurryEvent.LogSoftError("fb_extended_token_parsing_error");
			
			if(onComplete!=null) {
				SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(()=> { onComplete(false, string.Empty); }, 35);
			}
		}
	}

	public void onFailure(string message) {
		FlurryEvent.LogSoftError("fb_failed_to_extend_token");
		
		D.Log("Problem with getting extended token from our server" + message);
		Warning.Log("figure out the right way to handle this:" + message);
		
		if(onComplete!=null) {
			onComplete(false, message);
		}
	}
}
