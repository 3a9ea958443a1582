/*
 * Checks an access token by requesting the Graph "me" path. A non-empty response body reports
 * true, and an empty or null one reports false. The callback lives in a static field, so only the
 * most recent test's callback is kept.
 */
using System;
using UnityEngine;

public class FBTokenIsValid {
	
	
	static Action<bool> onReturn;
	
	public FBTokenIsValid () {}
	
	
	public static void reset() {
		onReturn = null;
	}
	
	public static void testToken(string access_token, Action<bool> onComplete) {

		if (string.IsNullOrEmpty(access_token) && onComplete != null) {
			onComplete(false);
			return;
		}

		onReturn = onComplete;
			
		ManualFBGraphCall.doManualFBCall(access_token, "me", gotBackFromMe);
	}
	
	private static void gotBackFromMe(string meResult) {
		// ManualFBGraphCall passes null on an HTTP error or a missing token, so both cases land
		// here as false.
		if (string.IsNullOrEmpty(meResult)) {
			if(onReturn!=null) {
        		onReturn(false);
			}
			return;
		}
		
		
       	if(onReturn!=null) {
      		onReturn(true);
		}
		return; 
	}
}
