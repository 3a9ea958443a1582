/*
 * Asks the Mobage adapter for a verifier tied to the stored request token and reports the result
 * as a dependency step. startToGetToken passes GetMobageRequestToken's string to
 * MobageAdapter.getVerifier, and VerifierResponseRetrieved handles the reply. Success stores the
 * verifier and reports retrieval a frame later. Every failure that carries an error string resets
 * the request token step; errors the logout tester recognises also reset the access token and mark
 * initialisation and login failed. Failures without an error string use the static
 * hasFailedToRetrieveBeforeWhileOnline flag to choose between a plain failure and a full logout.
 */
using com.sydaza.adapters.mobage;
using UnityEngine;

public class GetMobageVerifierToken : ExternalDependency
{	
	public string mobageVerifierString;
	public static StringReplacementStrategy2 mobageVerifier = new StringReplacementStrategy2(()=>instance.mobageVerifierString, RegularDependencyName.MOBAGE_REQUEST_TOKEN);

	public static GetMobageVerifierToken instance = new GetMobageVerifierToken();
	static bool hasFailedToRetrieveBeforeWhileOnline = false;
	ShouldLogOutOfMobageTester tester = new ShouldLogOutOfMobageTester();
	
	public override bool hasDependencyImpl() //has get
	{
		
		if (!ServerURLs.isConfiguredForMobage()) { return true; }
		
		return (!string.IsNullOrEmpty(mobageVerifierString));
	}
	
	void resetTokenImpl()
	{
		mobageVerifierString = string.Empty;
	}
	
	public override void startToGetToken() //starttogetdependency
	{
		
		if (!ServerURLs.isConfiguredForMobage()) 
		{ 
			mobageVerifierString = "123fake";
			DependencyChains.DependencyRetrieved(this,true);
			return; 
		}
		
		if (hasDependencyImpl())
		{
			DependencyChains.DependencyRetrieved(this, true);
		}
		
		MobageAdapter.instance.getVerifier(GetMobageRequestToken.instance.mobageRequestTokenString,VerifierResponseRetrieved);
	}
	
	void VerifierResponseRetrieved(ResponseFromAuthTokenClass responseFromAuthTokenMember)
	{
		var error = responseFromAuthTokenMember.error;
		var verifier = responseFromAuthTokenMember.verifier;
		
		if (responseFromAuthTokenMember.wasSuccessful)
		{
			DependencySpam.Log("success logging into mobage --- verifier: " + (string.IsNullOrEmpty(verifier) ? "<empty>" : "<redacted>"));
			// Appending string.Empty stores a null verifier as an empty string.
			mobageVerifierString = verifier + string.Empty;
			DependencySpam.Log("verfiier before declaring this dependency retrieved");
			// Retrieval is reported a frame after the verifier is stored; the log line below runs
			// before that report.
			SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback2(()=>{
				DependencySpam.Log("frame after getting mobageVerifier -- before declaring it retrived");
				DependencyChains.DependencyRetrieved(this, true);
			});
			
			DependencySpam.Log("after declaring that we have verifier: ");
			
		}
		else
		{
			FlurryEvent.LogHardError("mobage_verifier_token");
			if (error != null)
			{
				FlurryEvent.LogHardError("mobage_verifier_token_code",error);
			}
			
			
			if (error != null)
			{
				if (tester.ErrorStringMeansLogOutOfMobage(error))
				{
					// shouldTryToLogout chooses between logging out, where the resets wait for the
					// logout callback, and failing fast behind a prompt.
					if (tester.shouldTryToLogout())
					{
						FlurryEvent.LogHardError("mobage_logoout_from_verifier_token_error");
						MobageAdapter.instance.executeLogout(()=>{
							DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
							DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
							
							MobageLogin.resetDependencyManually();
							DependencyChains.DependencyFailed(MobageInitialization.mobageInitialization);
							DependencyChains.DependencyFailed(MobageLogin.loginToMobage);
							Warning.Log("Figure out the right way to handle verieir failure");
							DependencyChains.DependencyFailed(this);
						});
					}
					else
					{
						FlurryEvent.LogHardError("mobage_verifier_token_failure_failfast",error);
						EtcWrapper.ShowOk(
							"Retry",
							"Something got caught in the bug zapper!  Please open the app again!",
							()=>{
							CrashClient.doCrash();//kind of a chance we have logged someone out, so it looks like they don't have data, but really they do.
							
						});
						
						// These resets and failures run at once, not after the prompt's button is
						// pressed.
						FlurryEvent.LogHardError("mobage_verifier_token2_first_try");
						DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
						DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
						MobageLogin.resetDependencyManually();
						DependencyChains.DependencyFailed(MobageInitialization.mobageInitialization);
						DependencyChains.DependencyFailed(MobageLogin.loginToMobage);
						Warning.Log("Figure out the right way to handle verieir failure");
						DependencyChains.DependencyFailed(this);
					}
				}
				else
				{
					// An error that is not a logout case only resets the request token step before
					// failing.
					DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
					DependencyChains.DependencyFailed(this);
				}
				return;
			}
			
			// Only a failure with a null error reaches this block; it can fail the step or start
			// a logout.
			if (!hasFailedToRetrieveBeforeWhileOnline)
			{
				if (Application.internetReachability != NetworkReachability.NotReachable)
				{
					hasFailedToRetrieveBeforeWhileOnline = true;
					
					if (string.IsNullOrEmpty(verifier))
					{
						FlurryEvent.LogSoftError("verifier_is_null_or_empty_on_error");
					}
					else
					{
						FlurryEvent.LogSoftError("Verifier is invalid",verifier);
					}
					DependencyChains.DependencyFailed(this);
					return;
				}
				DependencyChains.DependencyFailed(this);
				
				
			}
			else
			{
				// Unlike the tester-driven logout, this path sets MobageLogin.loggedIntoMobage to
				// false directly, and the flag below is cleared without waiting for the logout
				// callback.
				MobageAdapter.instance.executeLogout(()=>{
					DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
					DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
					MobageLogin.loggedIntoMobage = false;
					DependencyChains.DependencyFailed(MobageInitialization.mobageInitialization);
					DependencyChains.DependencyFailed(MobageLogin.loginToMobage);
					Warning.Log("Figure out the right way to handle verieir failure");
					DependencyChains.DependencyFailed(this);
				});
				hasFailedToRetrieveBeforeWhileOnline = false;
			}
			
			
		}
	}
	
}
