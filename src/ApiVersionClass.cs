/*
 * Fetches the server API version and config bundle details from the "api2" endpoint as an external
 * dependency. startToGetToken sends the app version, data hash, a stored user id and the device
 * id. Both callbacks clear the in-flight flag and report to DependencyChains. A success fills the
 * public config fields and the static serverAPIVersion, and the dependency counts as present
 * whenever that string is non-empty. ApiVersionStringReplacement wraps serverAPIVersion under the
 * same dependency name, so other requests can embed it in their URLs.
 */
using System.Collections.Generic;
using UnityEngine;

public class ApiVersionClass : ExternalDependency
{


	public static ApiVersionClass instance = new ApiVersionClass();

	private ApiVersionClass(): base( RegularDependencyName.API_VERSION_IS_AVAILABLE ) {
		// Stores resetDependencyImpl in the base class hook, so whatever invokes that hook sets
		// serverAPIVersion to null and hasDependencyImpl turns false.
		_clearDependencyOptional = resetDependencyImpl;
	}
	
	
	//MARK: server config
	
	private bool isFetching = false;

	/// <summary>
	/// Set by onDependencyRetrieved. dataUrl and dataHash are overwritten on every success, while
	/// bucketId and the version field below keep their previous value when the response leaves them
	/// null.
	/// </summary>
	public string dataUrl = string.Empty;
	public string dataHash = string.Empty;
	public string bucketId = string.Empty;
	public string versionOfTheDataInTheBucketThatIAmIn = string.Empty;

	public void resetDependencyImpl() {
		serverAPIVersion=null;
	}

	
	/// <summary>
	/// Null (after a reset) and string.Empty (the initial value) both count as missing.
	/// </summary>
	public override bool hasDependencyImpl() { return !string.IsNullOrEmpty(serverAPIVersion); }
	
	public override void startToGetToken () {
		// A second call while a request is in flight starts nothing new. It reports failure for
		// this dependency and lets the first request finish.
		if(isFetching) { 
			Warning.Log("this is a flaw"); 
			DependencyChains.DependencyFailed(this);
			return;
		} else {
			DependencySpam.Log("STarted to fetch api version");
		}
		
		// Cleared again by both onDependencyRetrieved and onFailure, so a completed request,
		// successful or not, allows the next fetch.
		isFetching = true;
		
		// getHackyUserId sends an empty string as userid when nothing has been stored under its
		// PlayerPrefs key.
		var sp = new ServerParameters()
		{
			url = "api2",
			getParameters = new List<ServerGETParameter>() { 
				new ServerGETParameter("app_version", ServerURLs.AppversionContainer),
				new ServerGETParameter("hash", ServerURLs.DataVersionContainer),
                new ServerGETParameter("userid", getHackyUserId()),
                new ServerGETParameter("uuid", SystemInfo.deviceUniqueIdentifier)
			},
		};
		
		var serverProtocolHandler = new ServerProtocolHandler<ServerAPIVersionResponseVO,ServerGetAPIKeyVO>(sp);
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}

	/// <summary>
	/// Writes the same PlayerPrefs key that getHackyUserId reads. The overload below stores a
	/// caller-supplied value instead.
	/// </summary>
	public static void setHackyUserId() {
		PlayerPrefs.SetString ("PLAYER_HACKY_ID_WORKAROUND", SydazaID.SydazaIDStringReplacement);
	}
	
	public static void setHackyUserId(string toset) {
		PlayerPrefs.SetString("PLAYER_HACKY_ID_WORKAROUND", toset);
	}
	
	/// <summary>
	/// Returns string.Empty when the key has never been set, rather than whatever GetString would
	/// default to.
	/// </summary>
	public static string getHackyUserId() {
		var toReturn = string.Empty;
		if (PlayerPrefs.HasKey("PLAYER_HACKY_ID_WORKAROUND")) {
			toReturn = PlayerPrefs.GetString("PLAYER_HACKY_ID_WORKAROUND");
		}
		return toReturn;
	}
	
	public void onDependencyRetrieved(object response)
	{
		isFetching = false;

		var responseCast = response as ServerGetAPIKeyVO;
		
		dataUrl = responseCast.config_bundle_url;
		dataHash = responseCast.md5;
		
		// Null bucket or version values leave the fields from an earlier fetch untouched.
		if(responseCast.config_bucket != null) { bucketId = responseCast.config_bucket; }
		if(responseCast.config_version != null) { versionOfTheDataInTheBucketThatIAmIn = responseCast.config_version; }
		
		Spam.Log("Setting api version string to : " + response.JsonSerialize());
		// Setting this is what makes hasDependencyImpl return true from here on.
		serverAPIVersion = responseCast.api_version.ToString();
		
		DependencyChains.DependencyRetrieved(this,true);
	}
	
	
	public void onFailure(string message)
	{
		isFetching = false;
		DependencyChains.DependencyFailed(this);
	}


	/// <summary>
	/// Created once on first access. The lambda reads serverAPIVersion each time it is invoked, so
	/// the cached instance reflects every later fetch or reset.
	/// </summary>
	public static StringReplacementStrategy2 ApiVersionStringReplacement{ get {
			if (_ApiVersionStringReplacement == null) {
				_ApiVersionStringReplacement = new StringReplacementStrategy2(() => serverAPIVersion, RegularDependencyName.API_VERSION_IS_AVAILABLE);
			}
			return _ApiVersionStringReplacement;
	} }

	private static StringReplacementStrategy2 _ApiVersionStringReplacement; 
	public static string serverAPIVersion = string.Empty;


}
