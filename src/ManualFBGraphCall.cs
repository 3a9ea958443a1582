/*
 * Makes raw GET requests to the Facebook Graph API as a coroutine run on
 * SimpleWaitAFrameThenCallback.instance. The response text, or null on failure, goes to a
 * callback. doManualFBCall reports an empty token synchronously with null. startFBGraphCall
 * appends the path and the token query to the base URL.
 */
using System;
using UnityEngine;
using System.Collections;

public class ManualFBGraphCall {
	
	public ManualFBGraphCall () {}
	
	public static string fbGraphCallBaseUrl = "https://graph.facebook.com/";
	public static string fbSuffix = "?access_token=";
	
	
	public static void doManualFBCall(string accessToken,string graphPath, Action<string> returnedFromFB) {
		if(string.IsNullOrEmpty( accessToken )) { 
			Error.Log("Tried to verify fb call with no access token"); 
			if(returnedFromFB!=null) {
				returnedFromFB(null);
			}
			
			return;
		}
		
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(startFBGraphCall(accessToken, graphPath, returnedFromFB));
	}
	
	public static IEnumerator startFBGraphCall(string accessToken,string graphPath, Action<string> returnedFromFB) {
		// For path "me" and token T this builds the base URL, then "me", then "?access_token=T".
		var url = fbGraphCallBaseUrl+graphPath+fbSuffix+accessToken;

		// The logged URL leaves out the token suffix.
		D.Log("hitting fb url: " + fbGraphCallBaseUrl + graphPath);
		
		WWW www = new WWW(url);
		
		// The coroutine resumes here once the request has completed.
		yield return www;

		// On an HTTP error the callback gets null instead of the body.
		if (www.error != null) {
			D.Log("manual fb call got an http error:" + www.error);
			if(returnedFromFB != null) {
				returnedFromFB(null);
				yield break;
			}
		}
	    D.Log("returned valid stuff from fb call: " + www.text);
        if(returnedFromFB!=null) {
		  returnedFromFB(www.text);
	  } 
		yield break;
	}
}
