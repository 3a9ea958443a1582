/*
 * Static building blocks shared by service requests: string replacement strategies for version,
 * bucket and alliance values, GET parameter sets that identify the user, dependency objects that
 * check and resolve required state, and helpers that read build configuration flags. Most values
 * are computed inside delegates, so they reflect configuration and player state when evaluated.
 * authTokenGET and the authTokenAndSessionId list are instead fixed once, during static
 * initialization.
 */
using System;
using System.Collections.Generic;

public class ServerURLs 
{
	/// <summary>
	/// Falls back to "1" when the setting is empty.
	/// </summary>
	public static StringReplacementStrategy2 ConfigVersionContainer = new StringReplacementStrategy2((() => { 
		String versionToCheck = DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.CONFIGDATA_VERSION);
		if(String.IsNullOrEmpty(versionToCheck))
		{
			versionToCheck = "1";
		}
		return versionToCheck;
	}),RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY);

	/// <summary>
	/// Always the same constant, whatever the configuration.
	/// </summary>
	public static StringReplacementStrategy2 BucketContainer = new StringReplacementStrategy2((() => {
			return "a";
	}),RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY);
	
	public static StringReplacementStrategy2 DataVersionContainer =new StringReplacementStrategy2((() => { 
		String dataVersionToCheck = DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.DATA_VERSION);
		if(String.IsNullOrEmpty(dataVersionToCheck))
		{
			dataVersionToCheck = "unknown";
		}
		// Development, QA and pre-QA tags force "1", overriding the configured value and the
		// "unknown" fallback.
		if(DevelopmentSettings.isTagActive("developmentSettings") || DevelopmentSettings.isTagActive("QASettings") ||DevelopmentSettings.isTagActive("preQASettings"))
		{
			return "1";		
		}
		return dataVersionToCheck;
	}),RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY);

	public static StringReplacementStrategy2 AppversionContainer =new StringReplacementStrategy2((() => { 
		// Only production or release builds use the bundle version.
		if(DevelopmentSettings.isTagActive("productionSettings") || DevelopmentSettings.isTagActive("releaseSettings"))
		{
			return DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.BUNDLE_VERSION);	
		}
		return "1";	//is a pretty absolute value for development
	}),RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY);
		
	//wasn't sure where to put this
	public static ServerGETParameter authTokenGET = isConfiguredForMobage() ? new ServerGETParameter("auth_token", GetMobageAccessToken.mobageAccessTokenReplacement) : null;
	
	//wasn't sure that I wanted this here.... but not sure where else to put it
	public static RegularDependency isTutorialComplete 
						= new RegularDependency(RegularDependencyName.TUTORIAL_FIGHT_COMPLETE
												,delegate(){
													return true;
												}
												,delegate(){
													// The check above always returns true; this delegate
													// reports the dependency as retrieved with value
													// true.
													DependencyChains.DependencyRetrieved(isTutorialComplete, true);
												});
	
	
	public static ServerGETParameter userIDGET = new ServerGETParameter("user_id", SydazaID.SydazaIDStringReplacement);
	/// <summary>
	/// Built once at static initialization and always uses the token parameter, unlike
	/// standardAuthTokenAndSessionIDOrUserIdInEditor, which chooses per build.
	/// </summary>
	public static List<ServerGETParameter> authTokenAndSessionId = new List<ServerGETParameter>(){authTokenGET, GetSessionIdClass.sessionIDGET};
	
	//wasn't sure that I wanted this here.... but not sure where else to put it
	public static RegularDependency AllianceSpecializationIsValid = new RegularDependency(RegularDependencyName.SPEICALIZATION_IS_VALID
			,delegate(){
				// Valid only when the player's specialty matches the defense or attack item id.
				if(player.allianceSpecialty==(string)Model.hardcodedGUIDs.getAllianceSpecDefense().itemId ||
						player.allianceSpecialty== (string)Model.hardcodedGUIDs.getAllianceSpecAttack().itemId)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			,delegate(){
				// Resolves an invalid specialty by assigning the attack specialty; a valid one is
				// left unchanged.
				if(player.allianceSpecialty!=(string)Model.hardcodedGUIDs.getAllianceSpecDefense().itemId &&
						player.allianceSpecialty!= (string)Model.hardcodedGUIDs.getAllianceSpecAttack().itemId)
				{
					player.allianceSpecialty = (string)Model.hardcodedGUIDs.getAllianceSpecAttack().itemId;
				}
			});
	
	public static StringReplacementStrategy2 MyCurrentAllianceString = new StringReplacementStrategy2((() => { 
				// Evaluated when the string is needed, so it reads the current player's alliance
				// at that moment.
				return player.allianceId.ToString();
			}),RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY);

	/// <summary>
	/// Becomes true once the resolve delegate below has run, so the check passes on every later
	/// evaluation.
	/// </summary>
	static bool hasSetRemoteNotifications = false;
	public static RegularDependency EnableRemoteNotificationsDependency =
			new RegularDependency( 
				RegularDependencyName.MOBAGE_ENABLE_REMOTE_NOTIFICATIONS, 
				delegate(){
					
					return hasSetRemoteNotifications ;
						
				},
				delegate(){
					hasSetRemoteNotifications = true;
					ServerSpam.Log("calling setRemoteNotificationsEnabled");
					com.sydaza.adapters.mobage.MobageAdapter.instance.setNotificationsEnabled();
				},
				new List<RegularDependencyName>(){
				RegularDependencyName.MOBAGE_ACCESS_TOKEN});


	static Player player{
		get{
			// Returns null when the model is not available, so callers must not assume a player.
			if(Model.modelIsAvailable) 
			{
				return Model.model.currentPlayer; 
			}
			return null;
		}
	}

	/// <summary>
	/// Auth builds send the token and other builds send the user id; the session id is always the
	/// second entry.
	/// </summary>
	public static List<ServerGETParameter> manualStandardParametersSetup(String sessionID, String userID, String authToken)
	{
		if(isAuthBuild())
		{	
			return new List<ServerGETParameter>(){new ServerGETParameter("auth_token", authToken),new ServerGETParameter("session_id", sessionID)};
		}
		else
		{
			return new List<ServerGETParameter>(){new ServerGETParameter("user_id", userID), new ServerGETParameter("session_id", sessionID)};
		}
	}
	
	
	/// <summary>
	/// Makes the same choice as manualStandardParametersSetup but returns the shared parameter
	/// objects, in a new list on each read.
	/// </summary>
	public static List<ServerGETParameter> standardAuthTokenAndSessionIDOrUserIdInEditor
	{		
		get
		{
			
			if(isAuthBuild())
			{
				return new List<ServerGETParameter>(){authTokenGET, GetSessionIdClass.sessionIDGET};	
			}
			else
			{
				return new List<ServerGETParameter>(){userIDGET, GetSessionIdClass.sessionIDGET};
			}
		}
		
	}
	
	public static bool isConfiguredForMobage()
	{
		return !DevelopmentSettings.getConfigurationBooleanSetting("mobageDisabled");
	}
	
	
	public static bool isConfiguredForFacebook()
	{
		return !DevelopmentSettings.getConfigurationBooleanSetting("facebookDisabled");

	}
	
	public static bool isAuthBuild()
	{
		// An auth build is exactly a build configured for that login.
		return isConfiguredForMobage();
	}
	
	public static List<ServerPOSTParameter> deviceInfoForServer()
	{
		// Returns four fields in a fixed order, read from DeviceInfoDependencies on each call.
		List<ServerPOSTParameter> toReturn = new List<ServerPOSTParameter>();
		toReturn.Add(new ServerPOSTParameter("device_type", DeviceInfoDependencies.deviceType));
		toReturn.Add(new ServerPOSTParameter("device_version", DeviceInfoDependencies.deviceVersion));
		toReturn.Add(new ServerPOSTParameter("device_model", DeviceInfoDependencies.deviceModel));
		toReturn.Add(new ServerPOSTParameter("notification_id", DeviceInfoDependencies.notificationId));
		return toReturn;
	}
}
