/*
 * Fetches a Mobage request token from the auth/request_token endpoint, which the verifier and
 * access token steps then read. startToGetToken reports success at once if a token is already
 * held. Otherwise it sends at most one request until resetTokenImpl clears
 * weHaveEverTriedToGetThis. gotResponse stores the token and reports the step retrieved or failed
 * depending on whether the token is empty.
 */
using UnityEngine;

public class GetMobageRequestToken : ExternalDependency
{	
	public string mobageRequestTokenString;
	public static StringReplacementStrategy2 mobageRequestToken = new StringReplacementStrategy2(()=>instance.mobageRequestTokenString, RegularDependencyName.MOBAGE_REQUEST_TOKEN);
	
	public static GetMobageRequestToken instance = new GetMobageRequestToken();
	
	
	bool weHaveEverTriedToGetThis = false;
	public static bool gotItOnceBefore = false;
	
	public override bool hasDependencyImpl() //has get
	{
		if (!ServerURLs.isConfiguredForMobage()) { return true; }
		
		var hasIt = (!string.IsNullOrEmpty(mobageRequestTokenString));
		
		// gotItOnceBefore remembers that a token was seen, so a later empty token is logged as
		// wiped instead of silently counting as missing.
		if( gotItOnceBefore && !hasIt)
		{
			FlurryEvent.LogHardError("mobage request token got wiped :(");
		}
		
		if (hasIt && !gotItOnceBefore)
		{
			gotItOnceBefore = true;
		}
			
		return hasIt;
	}
	
	void resetTokenImpl()
	{
		// Clearing gotItOnceBefore together with the token keeps hasDependencyImpl from logging
		// this deliberate reset as a wiped token.
		gotItOnceBefore = false;
		mobageRequestTokenString = string.Empty;
		weHaveEverTriedToGetThis = false;
		
	}
	
	public override void startToGetToken() //starttogetdependency
	{	
		LimitPerFrameUsage.nameToLimiterMap["START_TO_GET_MOBAGE_REQUEST_TOKEN"].inifiteRecursionCheck(900);
		
		if (hasDependencyImpl()) 
		{ 
			DependencyChains.DependencyRetrieved(this, true);
			return; 
		}
		
		DependencySpam.Log("Trying to get mobage request token");
		
		// A repeat call while a request is pending, or after one failed, returns without reporting
		// anything to the chain.
		if (weHaveEverTriedToGetThis) 
		{
			DependencySpam.Log("Shouldn't try to get mobage request token mulitple times");
			return; 
		}
		
		if (!ServerURLs.isConfiguredForMobage()) 
		{ 
			mobageRequestToken = "123fake";
			DependencyChains.DependencyRetrieved(this,true);
			return; 
		}
		
		weHaveEverTriedToGetThis = true;
		initializeMoboage();
	}
	
	void initializeMoboage()
	{		
		sendRequestToMobage();
	}
	
	void sendRequestToMobage()
	{
		
		
		DependencySpam.Log("sending the server the request_token server url request");
		var mobageRequestTokenProtocol = new ServerProtocolHandler<MobageRequestTokenTopLevelServerResponseVO, MobageRequestTokenResponse>(new ServerParameters{
			url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/auth/request_token",
			requestType = ServerRequestType.POST_REQUEST
		});
		
		mobageRequestTokenProtocol.send(gotResponse, onFailure);
		
	}
	
	void gotResponse(object response)
	{
		DependencySpam.Log("Got response from request_token");
		
		
		// The flag is set even when the returned token is empty, so the next hasDependencyImpl
		// call logs it as wiped.
		gotItOnceBefore = true;
		mobageRequestTokenString = (response as MobageRequestTokenResponse).request_token;

		if (string.IsNullOrEmpty(mobageRequestTokenString))
		{
			DependencyChains.DependencyFailed(this);
		}
		else
		{
			DependencyChains.DependencyRetrieved(this, true);
		}
	}
	
	void onFailure(string errorMessage)
	{
		Warning.Log ("figure out the right way to handle this:" + errorMessage);
		DependencyChains.DependencyFailed(this); 
	}
}
