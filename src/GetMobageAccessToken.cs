/*
 * Exchanges the stored Mobage request token and verifier for an access token as one step of the
 * dependency chain. startToGetToken posts both values to the auth/access_token endpoint and hands
 * the reply to OnSuccess or OnFailure, which report back through DependencyChains.
 * hasDependencyImpl then treats the step as held once mobageAccessToken is non-empty, or at once
 * when the server is not configured for Mobage. Failures that the logout tester recognises also
 * reset the earlier Mobage token steps.
 */
using com.sydaza.adapters.mobage;
using UnityEngine;

public class GetMobageAccessToken : ExternalDependency
{		
	public string mobageAccessToken;
	
	public ShouldLogOutOfMobageTester logoutTeseter = new ShouldLogOutOfMobageTester();
	
	public static GetMobageAccessToken instance = new GetMobageAccessToken();
	/// <summary>
	/// The lambda reads instance.mobageAccessToken each time it runs, so the replacement yields the
	/// latest stored token rather than the value at startup.
	/// </summary>
	public static StringReplacementStrategy2 mobageAccessTokenReplacement = new StringReplacementStrategy2(()=>instance.mobageAccessToken, RegularDependencyName.MOBAGE_ACCESS_TOKEN);
	
	public override bool hasDependencyImpl() //has get
	{
		if (!ServerURLs.isConfiguredForMobage()) { return true; }
		
		return (!string.IsNullOrEmpty(mobageAccessToken));
	}
	
	public void resetTokenImpl()
	{
		mobageAccessToken = string.Empty;
	}
	
	public override void startToGetToken() //starttogetdependency
	{
		if (!ServerURLs.isConfiguredForMobage() || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				DependencyChains.DependencyRetrieved(this, true);
				mobageAccessToken = "123fake";
				ApocGUI.ErrorPopup("Error", "Error getting access token from mobage__DEBUG_NON_PROD_PATH");
				SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback2(()=>{
					DependencyChains.DependencyFailed(this);
				});
					
				return;
			}

		DependencySpam.Log("GetMobageAccess token start");
		
		// Both values come from the request token and verifier steps, so those must have been
		// retrieved before this step starts.
		var getMyMobageAccessTokenClass = new ServerParameters(){requestType = ServerRequestType.POST_REQUEST, url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/auth/access_token", postParameters = new System.Collections.Generic.List<ServerPOSTParameter>(){new ServerPOSTParameter("token", GetMobageRequestToken.mobageRequestToken),new ServerPOSTParameter("verifier", GetMobageVerifierToken.mobageVerifier)}};
		var getMobageAccessTokenProtocol = new ServerProtocolHandler<MobageAccessTokenTopLevelServerResponseVO, MobageAccessTokenResponse>(getMyMobageAccessTokenClass);
		
		getMobageAccessTokenProtocol.send(OnSuccess,OnFailure);
	}
	
	void OnSuccess(object response)
	{
		// Appending string.Empty turns a null access_token into an empty string.
		mobageAccessToken = (response as MobageAccessTokenResponse).access_token+string.Empty;
		
		
		D.Log("mobage access token : "+(string.IsNullOrEmpty(mobageAccessToken) ? "<empty>" : "<redacted>"));
		
		TestFlightUnity.PassCheckpoint("Mobage Login");
		
		// The token is stored before the deferred report, so whatever runs on DependencyRetrieved
		// a frame later already sees hasDependencyImpl return true.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback2(()=>{
			DependencyChains.DependencyRetrieved(this, true);		
		});
			
	}
	
	void OnFailure(string errorMessage)
	{
		FlurryEvent.LogHardError("mobage_access_token_failure",errorMessage);
		ApocGUI.ErrorPopup("Error", "Error getting access token from mobage");
		// Errors not recognised as a logout case log, show a popup and mark the dependency
		// failed.
		if (logoutTeseter.ErrorStringMeansLogOutOfMobage(errorMessage))
		{
			// shouldTryToLogout picks between a full Mobage logout, which resets the token steps
			// only once the logout callback runs, and a fail-fast prompt.
			if (logoutTeseter.shouldTryToLogout())
			{
				FlurryEvent.LogHardError("mobage_access_token_failure_hard_reset",errorMessage);
				MobageAdapter.instance.executeLogout(()=>{
					DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
					DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_VERIFIER_TOKEN);
					DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
						
					MobageLogin.resetDependencyManually();
					DependencyChains.DependencyFailed(MobageInitialization.mobageInitialization);
					MobageLogin.resetDependencyManually();
					DependencyChains.DependencyFailed(MobageLogin.loginToMobage);
					Warning.Log("Figure out the right way to handle verieir failure");
					DependencyChains.DependencyFailed(this);
				});
			}
			else
			{
				FlurryEvent.LogHardError("mobage_access_token_failure_failfast",errorMessage);
				// The prompt's only action calls CrashClient.doCrash; the resets and failure below
				// run at once instead of waiting for that button.
				EtcWrapper.ShowOk(
					"Retry",
					"Something got caught in the bug zapper!  Please open the app again!",
					()=>{
					CrashClient.doCrash();
				});
				
				FlurryEvent.LogHardError("mobage_access_token_failure_soft",errorMessage);
				DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
				DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_VERIFIER_TOKEN);
				DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
				DependencyChains.DependencyFailed(this);
			}
		}
		else
		{
			DependencyChains.DependencyFailed(this);
		}
		
	}
}
