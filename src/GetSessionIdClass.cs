/*
 * Logs the player in to get a session id and confirms the local save is not behind the server
 * before reporting the session step done. startToGetToken posts device info, any recent save CRCs
 * and the data version to the login endpoint; onDependencyRetrieved holds the reply in tempState
 * and runs a sync call. After the sync succeeds, dataOnServerIsNewerThanMyData decides whether
 * another session saved more recently. If so, the player's data is fetched and the base reloaded;
 * otherwise tempState becomes the static state and the step is reported retrieved. Failures clear
 * tempState and report after a throttled delay.
 */
using System;
using UnityEngine;

public class GetSessionIdClass : ExternalDependency
{
	[System.Serializable]
	public class SessionIdReturn
	{
		public string sessionId {get;set;}
		public long lastSaveToServer {get;set;}
		public string sessionIdUsedToSaveLastGameData {get;set;}
		public long lastIDSynced {get;set;}
	}
	
	public MonoBehaviour ScriptToAttachTo;
	
	/// <summary>
	/// Holds the login reply until the sync and staleness check finish; the static state receives
	/// the new session id only in reportAsFinished, so SessionIdString keeps returning the previous
	/// id until then.
	/// </summary>
	private SessionIdReturn tempState;
	private ManuallyMockedSyncCall syncCall;
	
	public const int NUM_SESSION_IDS_TO_SAVE = 10;
	
	static GracefulDegredationCounter loginDependencyChainFailureDegredation = new GracefulDegredationCounter();
	
	
	/// <summary>
	/// The lambda reads state.sessionId on every call, so once state is replaced the replacement
	/// yields the new id; the limiter check also runs on every read.
	/// </summary>
	public static StringReplacementStrategy2 SessionIdString = new StringReplacementStrategy2(
		()=>{LimitPerFrameUsage.nameToLimiterMap["GETSESSIONID_RETURNDEPENDENCY"].inifiteRecursionCheck(900);return state.sessionId;},
		RegularDependencyName.SESSION_ID_TOKEN);
	public static ServerGETParameter sessionIDGET = new ServerGETParameter("session_id", SessionIdString);
	
	public static GetSessionIdClass instance = new GetSessionIdClass();
	
	/// <summary>
	/// sessionId starts null, so hasDependencyImpl reports false until a login completes;
	/// clearDependencyImpl and OnGetMyGameDataSuccess restore the same 0 and -1 values.
	/// </summary>
	public static SessionIdReturn state = new SessionIdReturn{lastSaveToServer = 0,lastIDSynced = -1};
	
	/// <summary>
	/// Judges whether a session this device does not know about saved last; with no argument it
	/// checks the static state.
	/// </summary>
	public static bool dataOnServerIsNewerThanMyData(SessionIdReturn localState = null)
	{
		if (localState == null)
		{
			localState = state;
		}
		D.assert(Model.modelIsAvailable);
		
		if (string.IsNullOrEmpty(localState.sessionIdUsedToSaveLastGameData))
		{
			Debug.Log("Session id used to save last was empty!");
			return false;
		}
		
		
		var model = Model.model;
		var player = model.currentPlayer;
		
		Debug.Log(" current session id :" + localState.sessionId + " last session id used to save: " + localState.sessionIdUsedToSaveLastGameData + " all known session ids" + player.previousSessionIds.JsonSerialize());
		
		// Taken together, the checks below return false whenever sessionId equals
		// previousSessionIds[0] or the list contains the saving session id. Example: ids [a, b],
		// current c, saved by b gives false; saved by x gives true and logs the overwrite warning.
		if (player.previousSessionIds.Count > 0)
		{
			
			bool dataOnServerIsNewer = true;
			if (player.previousSessionIds[0] == localState.sessionIdUsedToSaveLastGameData || localState.sessionIdUsedToSaveLastGameData == null )
			{
				Debug.Log("Previous id is the alst one to save data");
				dataOnServerIsNewer = false; 
			}
			
			if (player.previousSessionIds.Count > 1)
			{
				if (localState.sessionId == null || player.previousSessionIds[0] == localState.sessionId)
				{
					if (localState.sessionIdUsedToSaveLastGameData == null || player.previousSessionIds[1] == localState.sessionIdUsedToSaveLastGameData)
					{
						Debug.Log("previous previous id is the last one to save data, so we're ok");
						dataOnServerIsNewer = false;	
					}
				}
			}
			
			if (localState.sessionId == player.previousSessionIds[0] || player.previousSessionIds.Contains(localState.sessionIdUsedToSaveLastGameData))
			{
				Debug.Log("Local hack for same session overwriting");
				dataOnServerIsNewer = false;
			}
			
			if (dataOnServerIsNewer)
			{
				Debug.Log("We are definitely out of date state: " + localState.JsonSerialize() + " and session ids: " + localState.sessionIdUsedToSaveLastGameData.JsonSerialize());
				Debug.Log("Player session ids: " + player.previousSessionIds.JsonSerialize());
				Debug.Log("Current session id: " + localState.sessionId + " previous session id: " + localState.sessionIdUsedToSaveLastGameData);
				FlurryEvent.UserdataOverwritingWarning("session_id_used_is_not_same",""+player.playerID);
			}
			return dataOnServerIsNewer;
		}
		
		// With no known ids, the server is ahead only if a different session saved: current s2
		// with saving id s1 returns true, and s1 with s1 returns false.
		if (player.previousSessionIds.Count == 0)
		{
			if (!string.IsNullOrEmpty(localState.sessionIdUsedToSaveLastGameData) && !localState.sessionId.Equals(localState.sessionIdUsedToSaveLastGameData))
			{
				return true;
			}
		}
		
		return false;
	}
	
	public override bool hasDependencyImpl() //has get 
	{
		LimitPerFrameUsage.nameToLimiterMap["GETSESSIONID_HAS_DEPENDENCY"].inifiteRecursionCheck(900);
		var hasIt = false;
		if (state != null)
		{
			hasIt = !string.IsNullOrEmpty(state.sessionId);
			
		}
		return hasIt;
	}
	
	public void clearDependencyImpl()
	{
		state.sessionId = string.Empty;
		state.lastIDSynced = -1;
		state.lastSaveToServer = 0;
		state.sessionIdUsedToSaveLastGameData = null;
	}
	
	public override void startToGetToken() //starttogetdependency
	{
		LimitPerFrameUsage.nameToLimiterMap["GETSESSIONID_START_TO_GET_DEPENDENCY"].inifiteRecursionCheck(900);
		
		var urlStringRep = "";
		
		if (ServerURLs.authTokenGET != null)
		{
			urlStringRep = "<redacted>";
		}
		
		D.Log("getting session id token and my accelastIDSyncedss token is : " + (string.IsNullOrEmpty(LoginToFacebookOrExtendToken.access_token) ? "<empty>" : "<redacted>") + " vs authtokenGTET" + urlStringRep);
		
		var POSTparameters = new System.Collections.Generic.List<ServerPOSTParameter>();
		POSTparameters.AddRange(ServerURLs.deviceInfoForServer());
		var player = Model.model.currentPlayer;
		// The save_data parameter is omitted when there are no CRCs.
		if ((player.mostRecentCRCs != null) && (player.mostRecentCRCs.Count > 0))
		{
			POSTparameters.Add(new ServerPOSTParameter("save_data", player.mostRecentCRCs.JsonSerialize()));
		}
		POSTparameters.Add(new ServerPOSTParameter("data_version", "4"));
		
		ApiVersionClass.setHackyUserId();
		
		tempState = null;//just to be extra safe, in case we somehow miss resetting stuff at the end
		var getSessionIdClass = new ServerParameters()
		{
			url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/users/" + SydazaID.SydazaIDStringReplacement + "/login",
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = new System.Collections.Generic.List<ServerGETParameter>(){ServerURLs.authTokenGET, new ServerGETParameter("app_version", ServerURLs.AppversionContainer),new ServerGETParameter("config_version", ServerURLs.ConfigVersionContainer), new ServerGETParameter("uuid", UnityEngine.SystemInfo.deviceUniqueIdentifier)},
			postParameters = POSTparameters
		};
		
		var serverProtocolHandler = new ServerProtocolHandler<ServerLoginServerResponseVO, ServerLoginTokenVO>(getSessionIdClass);
				
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}
		
	public void onDependencyRetrieved(object response)
	{
		var newReturnInfo = response as ServerLoginTokenVO;
		// last_update becomes lastSaveToServer, which reportAsFinished reads as DateTime ticks,
		// and lastIDSynced records the player id this login was made for.
		tempState = new SessionIdReturn()
		{
			sessionId = newReturnInfo.session_id,
			lastSaveToServer = (long)newReturnInfo.last_update,
			lastIDSynced = Model.model.currentPlayer.playerID,
			sessionIdUsedToSaveLastGameData = newReturnInfo.last_update_session_id
		};
		
		// The sync is given the new session id directly because the static state still holds the
		// previous session at this point.
		syncCall = new ManuallyMockedSyncCall()
		{
			neededForSetup = new ManuallyMockedSyncCall.RequiredParams()
			{
				ApiString = ApiVersionClass.ApiVersionStringReplacement,
				AuthToken = GetMobageAccessToken.instance.mobageAccessToken,
				MyUserID = Model.model.currentPlayer.playerID.ToString(),
				model = Model.model,
				onFailure = OnSyncFailure,
				onSuccess = OnSyncSuccess,
				SessionID = newReturnInfo.session_id
			}
		};
		
		syncCall.callSync();
		
	}
	
	void OnSyncSuccess(object obj)
	{
		
		
		// This path overwrites local data and shows a prompt whose button calls
		// CrashClient.doCrash; it reports neither retrieval nor failure to the chain.
		if (syncCall.Results.shouldResetLocalData)
		{
			FlurryEvent.LogSoftError("Unknown error e21");
			SyncError.Log("unkown error e21");
			PlayerSerializationHelper.manuallyOverwritePlayerData();
			EtcWrapper.ShowOk("Error", "Please fix your local time and start the app again",()=>{
				CrashClient.doCrash();
			});
			
			return;
			
		}
		
		// tempState is passed because state is not updated until reportAsFinished.
		if (dataOnServerIsNewerThanMyData(tempState))
		{
			Warning.Log("DATA ON SERVER IS NEWER");
			ResetMyPlayerData();
		}
		else
		{
			Warning.Log("reporting as finished");
			reportAsFinished();
		}
		
	}
	
	void OnSyncFailure(string errorMessage)
	{
		SyncInfo.Log("Post-login sync failed:"+errorMessage);
		onFailure(errorMessage);
	}
	
	void ResetMyPlayerData()
	{
		var getPlayersGameDataServerCall = new GetPlayersGameData()
		{
			neededForSetup = new GetPlayersGameData.RequiredParams()
			{
				ApiString = ApiVersionClass.ApiVersionStringReplacement,
				AuthToken = GetMobageAccessToken.instance.mobageAccessToken,
				onFailure = OnGetMyGameDataFailure,
				onSuccess = OnGetMyGameDataSuccess,
				SessionID = tempState.sessionId,
				OtherUserID = Model.model.currentPlayer.playerID.ToString()
			}
		};
		
		getPlayersGameDataServerCall.Execute();
	}
	
	void OnGetMyGameDataSuccess(ServerUserObject suo)
	{
		FlurryEvent.LogInfo("post_login_get_game_data_success");

		var tempState2 = tempState;

		Assets.Scripts.States.BaseReloader.ReloadBase(
			suo,
			() => {
				DependencyChains.DependencyFailed (this);
			},
			tempState2);
		// After starting the reload, both states are cleared so hasDependencyImpl reports false;
		// the only report to the chain from this method is the failure sent by ReloadBase's
		// callback.
		tempState = null;
		state = new SessionIdReturn{lastSaveToServer = 0,lastIDSynced = -1};

	}
	
	void OnGetMyGameDataFailure(string errorMessage)
	{
		SyncInfo.Log("Post-login get data failed:"+errorMessage);
		FlurryEvent.LogSoftError("post_login_get_game_data_failure");
		onFailure(errorMessage);
	}
	
	void reportAsFinished()
	{
		// Without a player or a pending tempState there is nothing to promote, so the login is
		// treated as failed.
		if (Model.model == null || Model.model.currentPlayer == null  || tempState == null)
		{
			onFailure("Null player when we finished");
			return;
		}
		var player = Model.model.currentPlayer;
		// The CRCs are dropped only after a successful login, so a failed attempt sends them again
		// next time.
		player.mostRecentCRCs = null;
		
		state = tempState;
		tempState = null;
		player.addPreviousAndPastSessionIDs(state.sessionId,state.sessionIdUsedToSaveLastGameData);
		
		D.assert(!dataOnServerIsNewerThanMyData());
		DependencyChains.DependencyRetrieved(this, true);
		
		// Example: a last_update of 0 makes the save time year 1, far more than four hours ago, so
		// a save is requested right after the step is reported.
		var allowedTimeBeforeSave = new TimeSpan(4,0,0);
		var timeSinceLastServerSave = new DateTime(state.lastSaveToServer);
		if (DateTime.UtcNow.Subtract(timeSinceLastServerSave) > allowedTimeBeforeSave)
		{
			FlurryEvent.LogInfo("new_session_havent_saved_in_4_hours");
			
			Services.SaveMyData();
		}
		

	}

	/// <summary>
	/// Login, sync and game-data failures all end here; the report waits for millisecondsToThrottle
	/// converted to seconds, so 2000 ms becomes a 2 second delay.
	/// </summary>
	public void onFailure(string message)
	{
		tempState = null;
		Warning.Log ("figure out the right way to handle this:" + message);
		SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(()=>
		{
			DependencyChains.DependencyFailed(this);
		}, loginDependencyChainFailureDegredation.millisecondsToThrottle()/1000f); 

	}
}
