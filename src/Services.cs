/*
 * Thin static wrappers start server requests through ServerDelegateWrapper.ArbitraryRequest, each
 * keyed by a RegularDependencyName. Inputs are not passed to the request; they are first stored on
 * a singleton call object or a static field, and the wrapping callbacks read the result back from
 * such an object and often clear it. Because those slots are shared, each request's inputs and
 * result live there only between the setup step and the callback. TimeCheckForServices compares
 * device time, server time and recorded offline start times, held in an OfflineStartTimeHelper,
 * and can block a save or close the app.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class Services
{
	/// <summary>
	/// On success the callback asserts that RandomReplayCall.instance.lastRequestedReplay was
	/// filled. It passes that value to the caller, which may be null on failure, and then clears it
	/// so the next request starts empty.
	/// </summary>
	public static ServerDelegateWrapper GetRandomReplay(Action<bool, ServerReplayObject> returnDelegateIn, float timeout = 0)
	{
		Spam.Log("GetRandomReplay");
		return ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.RANDOM_REPLAY,
													  	(bool success) =>
														{
															if(success)
															{
																D.assert(RandomReplayCall.instance.lastRequestedReplay != null);
															}
															
															if(returnDelegateIn != null)
															{
																returnDelegateIn(success, RandomReplayCall.instance.lastRequestedReplay);
															}
															RandomReplayCall.instance.lastRequestedReplay = null;
														}, timeout);
	}
	
	/// <summary>
	/// The target id is stored on GetOtherUserGameDataClass.instance before the request starts.
	/// </summary>
	public static ServerDelegateWrapper GetPlayerGameData(Action<bool, ServerUserObject> returnDelegateIn, long userIdToRequest, float timeout = 0f)
	{
		// Runs the per-frame limiter registered under this name before any shared state is
		// written.
		LimitPerFrameUsage.nameToLimiterMap["GetPlayerGameData"].inifiteRecursionCheck();
		Spam.Log("GetPlayerGameData");
		GetOtherUserGameDataClass.instance.userIdToRequest = userIdToRequest;

		return ServerDelegateWrapper.ArbitraryRequest(	RegularDependencyName.GET_OTHER_USER_DATA,
													  	(bool success) =>
														{
															if(success)
															{
																D.assert(GetOtherUserGameDataClass.instance.lastRequestedPlayerGameData != null);
															}
															
															if(returnDelegateIn != null)
															{
																returnDelegateIn(success, GetOtherUserGameDataClass.instance.lastRequestedPlayerGameData);
															}
															// After the caller's callback has run, the id is
															// reset to -1 and the fetched data is dropped.
															GetOtherUserGameDataClass.instance.userIdToRequest = -1;
															GetOtherUserGameDataClass.instance.lastRequestedPlayerGameData = null;
														}, timeout);
	}

	/// <summary>
	/// Unlike GetPlayerGameData, there is no assertion, so a successful call can still hand the
	/// caller null. The cached result is cleared after the caller's callback.
	/// </summary>
	public static ServerDelegateWrapper GetMyGameDataFromServer(Action<bool, ServerUserObject> returnDelegateIn, float timeout = 0f)
	{
		LimitPerFrameUsage.nameToLimiterMap["GetMyGameData"].inifiteRecursionCheck();
		return ServerDelegateWrapper.ArbitraryRequest(	RegularDependencyName.GET_MY_USER_DATA,
			(bool success) =>
			{
				if (returnDelegateIn != null)
				{
					returnDelegateIn(success, GetMyGameDataServerCall.instance.lastRequestedPlayerGameData);	
				}
				GetMyGameDataServerCall.instance.lastRequestedPlayerGameData = null;
			}, timeout);
	}


	/// <summary>
	/// The id is sent as a string. The callback invokes returnDelegateIn without a null check, so a
	/// delegate is required. lastAllianceRequest is not cleared afterwards.
	/// </summary>
	public static void GetAllianceInfo(Action<bool, ServerAllianceVO> returnDelegateIn, long allianceId, float timeout = 0)
	{
		GetAllianceInfoCallClass.instance.AllianceIdToRequestString = allianceId.ToString();
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.GET_ALLIANCE_INFO, delegate(bool success)
		                                       {
			returnDelegateIn(success, GetAllianceInfoCallClass.instance.lastAllianceRequest);
		}, timeout);
	}

	/// <summary>
	/// The result comes from Model.model.cachedAllyList, not from a call object. A null
	/// returnDelegateIn is not guarded.
	/// </summary>
	public static void GetAllyList(Action<bool, ServerAllyListContainerVO> returnDelegateIn)
	{
		
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.GET_ALLY_LIST, 
		                                       (success) =>
		                                       {returnDelegateIn(success, Model.model.cachedAllyList);},
		                                       0f);
	}

	/// <summary>
	/// Ids of zero or less are rejected locally. For example, allianceId 0 logs a soft error and a
	/// stack trace, reports false, and sends no request.
	/// </summary>
	public static void JoinAlliance(Action<bool> returnDelegateIn, long allianceId)
	{
		LimitPerFrameUsage.nameToLimiterMap["JoinAlliance"].inifiteRecursionCheck();
		Spam.Log("JoinAlliance");
		if(allianceId <= 0)
		{
			FlurryEvent.LogSoftError("join_invalid_alliance");
			D.Log("Joining alliance id less than or equal to 0 -- invalid flow --" + 
			          UnityEngine.StackTraceUtility.ExtractStackTrace());
			if(returnDelegateIn != null)
			{
				returnDelegateIn(false);
			}
			return;
		}
		JoinAllianceCall.instance.AllianceIDToJoin = allianceId.ToString();
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.JOIN_ALLIANCE, returnDelegateIn);
	}

	/// <summary>
	/// The target is stored before the limiter check runs, which is the reverse of the order in
	/// GetPlayerGameData.
	/// </summary>
	public static ServerDelegateWrapper RequestToAttackUser(Action<bool> returnDelegateIn, long targetID, float timeout = 0f)
	{
		AttackRequestCall.instance.userToTryToAttack = targetID;
		LimitPerFrameUsage.nameToLimiterMap["RequestToAttackUser"].inifiteRecursionCheck();
		return ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.ATTACK_REQUEST, returnDelegateIn, timeout);
	}
	
	/// <summary>
	/// Both fields are always overwritten. Leaving replayData null therefore also clears any tape
	/// left over from an earlier call.
	/// </summary>
	public static ServerDelegateWrapper SendAttackResults(	Action<bool> returnDelegateIn,
															AttackResultsCall.AttackResultData attackResultsData,
															string replayData = null)
	{
		AttackResultsCall.instance.attackResultData = attackResultsData;
		AttackResultsCall.instance.replayTapeJsonString = replayData;

		return ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.SEND_ATTACK_RESULTS, returnDelegateIn);
	}
	
	public static void InviteUserToAlliance(Action<bool> returnDelegateIn, long userToInviteID)
	{
		D.Log("inviting user to allinace : " + userToInviteID);
		D.Log("My alliance id:" + Model.model.currentPlayer.allianceId);
		// The invitee goes into a static field of InviteToMyAlliance rather than a singleton
		// instance.
		InviteToMyAlliance.UserToInviteToOurAlliance = userToInviteID.ToString();
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.INVITE_TO_MY_ALLIANCE, returnDelegateIn);
	}

	/// <summary>
	/// No callback is passed, so the caller cannot learn the outcome.
	/// </summary>
	public static void SendFBRequestToUser(	long fbUserIdToSendRequestTo,
											string message = null)
	{
		FBRequestConfig requestConfig = new FBRequestConfig(); 
		requestConfig.fbUserIdToSendTo = fbUserIdToSendRequestTo;
		// The message is assigned only when one is given, so otherwise FBRequestConfig keeps its
		// own default.
		if(message != null)
		{
			requestConfig.message = message;
		}
		SendFacebookRequestToUser.instance.configForSendingRequest = requestConfig;
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.SEND_FACEBOOK_REQUEST_TO_USER);
	}


	public static ServerDelegateWrapper SaveMyData(Action<bool> returnDelegateIn = null, float timeout = 0f)
	{
		return ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.SAVE_MY_GAME_DATA, returnDelegateIn, timeout);
	}



	public static void GetSessionIdToken(Action<bool> returnDelegateIn, float timeout)
	{
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.SESSION_ID_TOKEN, returnDelegateIn, timeout);
	}

	public static ServerDelegateWrapper SyncUser(Action<bool> returnDelegateIn, float timeout = 0f)
	{
		return  ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.SYNC_USER, returnDelegateIn, timeout);
	}


	/// <summary>
	/// Users who have never logged into Facebook get (false, null) at once, and no request is made.
	/// </summary>
	public static void GetFBFriends(Action<bool, List<FBFriend>> returnDelegateIn)
	{
		if(!Model.model.currentPlayer.userHasLoggedIntoFBEver)
		{
			if(returnDelegateIn != null)
			{
				returnDelegateIn(false, null);
			}
			return;
		}
		ServerDelegateWrapper.ArbitraryRequest(	RegularDependencyName.GET_FACEBOOK_FRIENDS,
												(success) =>
												{
													// On success the list is read from
													// GetFacebookFriends.instance. On failure the caller
													// gets null instead of whatever the list holds.
													if(success)
													{
														if(returnDelegateIn != null)
														{
															returnDelegateIn(success, GetFacebookFriends.instance.fbFriendList);
														}
													}
													else
													{
														if (returnDelegateIn != null)
														{
															returnDelegateIn(success, null);	
														}
													}
												});
	}

	public static void SetSpecialization(Action<bool> returnDelegateIn = null)
	{
		ServerDelegateWrapper.ArbitraryRequest(	RegularDependencyName.SET_SPECIALIZATION,
												returnDelegateIn);
	}

	public static void CreateAlliance(Action<bool> returnDelegateIn, 
	                                  float timeout)
	{
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.CREATE_ALLIANCE,
		                                       returnDelegateIn,
		                                       timeout); 
	}

	public static void LeaveAlliance(Action<bool> returnDelegateIn)
	{
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.LEAVE_ALLIANCE,
		                                       returnDelegateIn);
	}



	public static void GetHitList(Action<bool> returnDelegateIn,
	                              float timeout = 0)
	{
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.GET_HIT_LIST,
		                                       returnDelegateIn,
		                                       timeout);
	}

	
	public static void GetMatchmakingList(Action<bool, ServerMatchmakingContainerVO> returnDelegateIn,
	                              			float timeout = 0)
	{
		// The success flag is forwarded unchanged.
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.GET_MATCHMAKING_RESULTS,
		                                       (success) => 
		                                       {if(returnDelegateIn != null)
		                                       	{
		                                       		// When the model or its cached list is missing, an
		                                       		// empty container is supplied, so the caller never
		                                       		// receives null here.
		                                       		if(Model.model != null && Model.model.cachedMatchmakingList != null)
		                                       		{
		                                       			returnDelegateIn(success,Model.model.cachedMatchmakingList);	
		                                       		}
		                                       		else
		                                       		{
		                                       			returnDelegateIn(success, new ServerMatchmakingContainerVO());   
		                                       		}
		                                       	}},
		                                       timeout);
	}

	public static void LoginToMobage(Action<bool> returnDelegateIn)
	{
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.LOGIN_TO_MOBAGE,
		                                       returnDelegateIn);
	}


	public static void purchaseItem(Action<bool> returnDelegateIn, string transaction_id, string itemToPurchase, bool isCash = true)
	{
		// The purchase details are stored in static fields of MobagePurchaseServerCall before the
		// request.
		MobagePurchaseServerCall.transactionID = transaction_id;
		MobagePurchaseServerCall.itemToPurchase = itemToPurchase;
		MobagePurchaseServerCall.isCash = isCash;
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.MOBAGE_PURCHASE,
		                                       returnDelegateIn);
	}


	/// <summary>
	/// After the login or token-extension request finishes, successful or not, the caller's
	/// callback runs first. Then FB_LOGIN_SERVER_CALL is issued with no callback.
	/// </summary>
	public static void serverFBLoginCallReturnAfterFBLogin(Action<bool> returnDelegateIn = null)
	{
		ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.LOGIN_TO_FACEBOOK_OR_EXTEND_ACCESS_TOKEN,
		                                       (success) =>
		                                       {
			if(returnDelegateIn != null)
				{returnDelegateIn(success);}
				ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.FB_LOGIN_SERVER_CALL);                                      
		});
	}

	public static bool hasSessionID()
	{
		// True once the session token dependency has been recorded in DependencyChains.
		return (DependencyChains.HasDependency(RegularDependencyName.SESSION_ID_TOKEN));
	}

	public static bool hasUserID () {
		return (DependencyChains.HasDependency(RegularDependencyName.GET_SYDAZA_ID));
	}

	public static bool isANewUser() {
		return SydazaID.isANewUser;
	}

	/// <summary>
	/// Each call creates a new AttackOtherUserServiceInstance and starts its request. The instance
	/// is returned so the caller can keep a reference to it.
	/// </summary>
	public static AttackOtherUserServiceInstance setupAttack(Action<bool> returnDelegateIn, long userIdToRequest, float timeout = 0f)
	{
		AttackOtherUserServiceInstance attackOtherUserServiceInstance = new AttackOtherUserServiceInstance();
		attackOtherUserServiceInstance.RequestAttack(userIdToRequest, returnDelegateIn, timeout);
		return attackOtherUserServiceInstance;
	}
	
	/// <summary>
	/// This issues GET_MY_USER_DATA and reads GetMyGameDataServerCall, exactly as
	/// GetMyGameDataFromServer does, including the shared "GetMyGameData" limiter.
	/// </summary>
	public static ServerDelegateWrapper GetRandomReplayFromServer(Action<bool, ServerUserObject> returnDelegateIn, float timeout = 0f)
	{
		LimitPerFrameUsage.nameToLimiterMap["GetMyGameData"].inifiteRecursionCheck();
		
		return ServerDelegateWrapper.ArbitraryRequest(	RegularDependencyName.GET_MY_USER_DATA,
		                                              	(bool success) =>
		                                               {
			if (returnDelegateIn != null)
			{
				returnDelegateIn(success, GetMyGameDataServerCall.instance.lastRequestedPlayerGameData);	
			}
			GetMyGameDataServerCall.instance.lastRequestedPlayerGameData = null;
		}, timeout);
	}

	/// <summary>
	/// None of the methods above read this constant; their timeouts default to 0.
	/// </summary>
	public const float SERVER_CALL_TIMEOUT = 20;
}

internal static class TimeCheckForServices
{
	/// <summary>
	/// Read once when the class is first initialised. When false, doNotAllowThisGameDataToSave and
	/// weThinkPlayersTimeHasDriftedTooMuch return false immediately. addOfflineStartTime and
	/// offlineStartTimesAreFishy ignore this flag.
	/// </summary>
	public static bool enabled = DevelopmentSettings.getConfigurationBooleanSetting("detection");
	/// <summary>
	/// The forward and backward allowances of 10 minutes each add 20 minutes of tolerance in
	/// timeDriftBetweenServerClient. The backward allowance is also handed to the helper, where it
	/// is used as 600 seconds.
	/// </summary>
	static TimeSpan maxDriftForward = new TimeSpan(0,10,0);
	static TimeSpan maxDriftBackward = new TimeSpan(0,10,0);
	static OfflineStartTimeHelper offlineStartChecker = new OfflineStartTimeHelper();
	/// <summary>
	/// A one-shot flag: the next doNotAllowThisGameDataToSave call returns true and resets it.
	/// </summary>
	public static bool fakePositive = false;
	static TimeSpan maxOfflineBeforeForceSync = new TimeSpan(6,22,0,0);
	static TimeSpan maxTimeBackwards = new TimeSpan(-2, 0,0);
	/// <summary>
	/// Points the helper at the player's own list, so entries it adds land in the player data. With
	/// no model or player, the helper keeps whatever list it held before.
	/// </summary>
	private static void setupOfflineChecker()
	{
		if(Model.model != null && Model.model.currentPlayer != null)
		{
			offlineStartChecker.offlineStartTimes = Model.model.currentPlayer.offlineStartTimes;
		}

		offlineStartChecker.allowableBackwardDrift = maxDriftBackward;
	}

	public static void addOfflineStartTime()
	{
		setupOfflineChecker();
		offlineStartChecker.addOfflineStartupTime();
	}
	
	public static bool offlineStartTimesAreFishy ()
	{
		setupOfflineChecker();
		if(offlineStartChecker.startedUpBackwardInTime())
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The checks run in a fixed order, and the first one that trips returns true: the one-shot
	/// flag, then stored start times going backward, then the server time being older than the last
	/// offline start, then drift. The player argument is not read.
	/// </summary>
	public static bool doNotAllowThisGameDataToSave(Player player, long curentServerTicks)
	{
		if(!enabled)
		{
			return false;
		}
		
		setupOfflineChecker();
		
		if(fakePositive)
		{
			fakePositive = false;
			return true;
		}
		if(offlineStartChecker.startedUpBackwardInTime())
		{
			return true;
		}
		// curentServerTicks is a Unix timestamp, compared in seconds against the stored start
		// times.
		if(offlineStartChecker.currentTimeIsNewerThanOfflineStartTime(curentServerTicks))
		{
			return true;
		}
		List<long> differences = getDifferencesBetweenServerAndLocalTime();

		if(differences.Count > 0)
		{
			// A drift failure also shows a dialog whose OK button crashes the client and quits the
			// application.
			if(timeDriftBetweenServerClient(curentServerTicks, differences))
			{
				SyncError.Log("PlayerTimeDrifted");
				FlurryEvent.LogSoftError("error w10");
				EtcWrapper.ShowOk("Error","The clock is off the hook",
				                  () => {CrashClient.doCrash(); Application.Quit();});
				return true;
			}
		}
	
		return false;
	}

	public static bool weThinkPlayersTimeHasDriftedTooMuch(long currentServerTime)
	{
		if(!enabled)
		{
			return false;
		}

		return timeDriftBetweenServerClient(currentServerTime, getDifferencesBetweenServerAndLocalTime());
	}

	/// <summary>
	/// Each stored pair of server time and local time, both kept as strings, becomes one absolute
	/// difference. long.Parse throws if either string is not a number.
	/// </summary>
	private static List<long> getDifferencesBetweenServerAndLocalTime()
	{
		if(!Model.modelIsAvailable || Model.model.currentPlayer == null || Model.model.currentPlayer.serverSyncLocalTime.Count == 0)
		{
			return new List<long>();
		}
		Player player = Model.model.currentPlayer;
		List<long> differences = new List<long>();			

		foreach(var serverTimeAndLocalTimePairs in player.serverSyncLocalTime)
		{
			long serverTimeAtThatPointInTime = long.Parse(serverTimeAndLocalTimePairs.Key);
			long timeFromSystemWhenCallWentDown = long.Parse(serverTimeAndLocalTimePairs.Value);
			
			long differenceBetweenServerAndLocalTime = (long)Mathf.Abs(serverTimeAtThatPointInTime - timeFromSystemWhenCallWentDown);
			differences.Add(differenceBetweenServerAndLocalTime);	
		}
		return differences;
	}
	
	
	/// <summary>
	/// Only the first recorded difference is used as the baseline. Tolerance is that difference
	/// plus 20 minutes in ticks, which is 12,000,000,000 ticks. The current drift is the absolute
	/// gap between DateTime.UtcNow and the server time. For example, with a baseline of 0 and a
	/// 25-minute gap (15,000,000,000 ticks), the method returns true.
	/// </summary>
	private static bool timeDriftBetweenServerClient(long currentServerTime, List<long> differencesBetweenServerAndLocalTimes)
	{
		DateTime currentServerDateTime = UnixTimeHelper.ConvertFromUnixTimestamp(currentServerTime);
		TimeSpan timeDifferenceBetweenSystemAndServer = DateTime.UtcNow.Subtract(currentServerDateTime);
		
		// With no recorded pairs there is no baseline, so no drift is reported.
		if(differencesBetweenServerAndLocalTimes.Count < 1)
		{
			return false;
		}
		
		long maxDeviationServerAndLocalSystem = differencesBetweenServerAndLocalTimes[0] + maxDriftForward.Ticks +
			maxDriftBackward.Ticks;

		SyncInfo.Log("<size=20> Max devitaion in ticks: " + maxDeviationServerAndLocalSystem + " vs current drift " +
		             timeDifferenceBetweenSystemAndServer.TotalMilliseconds + 
		             " current time " + currentServerDateTime + " </size>");
		
		long timeServerAndSystemTimeDrift = (long)Mathf.Abs(timeDifferenceBetweenSystemAndServer.Ticks);
		
		if(timeServerAndSystemTimeDrift > maxDeviationServerAndLocalSystem)
		{
			FlurryEvent.LogSoftError("error w3");
			
			// The excess over the tolerance is computed only for the log entries below.
			float timeOverMax = timeServerAndSystemTimeDrift - maxDeviationServerAndLocalSystem;
			
			SyncError.Log("error w3" +
			              Mathf.Abs(timeDifferenceBetweenSystemAndServer.Ticks) + " vs max deviation: " + maxDeviationServerAndLocalSystem + 
			              " timeOverMax: " + timeOverMax);
			
			
			FlurryEvent.LogSoftError("unknown error 6", timeOverMax + "");
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Always returns false.
	/// </summary>
	public static bool lastLoginTimeWasFishy()
	{
		return false;
	}
	

}
/// <summary>
/// Holds Unix timestamps in seconds for each offline start. offlineStartTimes must be assigned
/// before any method is called.
/// </summary>
public class OfflineStartTimeHelper
{
	public List<double> offlineStartTimes{get;set;}
	public TimeSpan allowableBackwardDrift{get;set;}
	
	/// <summary>
	/// Each entry is checked in two ways. First, it must not be later than now plus the allowance:
	/// for example, with now at 1000, an allowance of 600 and an entry of 1700, the sum 1600 is
	/// less than 1700, so the method returns true. Second, it must not be smaller than the entry
	/// before it; that case overwrites the player data and crashes the client.
	/// </summary>
	public bool startedUpBackwardInTime()
	{
		double backwardDrift = allowableBackwardDrift.TotalSeconds;
		
		for (int i = 0; i < offlineStartTimes.Count; i++)
		{
			if(nowAsUnixTime + backwardDrift < offlineStartTimes[i])
			{
				Debug.Log("w1 " + (nowAsUnixTime + backwardDrift) + " vs " + offlineStartTimes[i]);
				FlurryEvent.LogSoftError("error w1");
				SyncError.Log("error w1");
				return true;
			}
			
			if(i >0)
			{
				if(offlineStartTimes[i] < offlineStartTimes[i-1])
				{
					FlurryEvent.LogSoftError("error w2");
					SyncError.Log("error w2 " + offlineStartTimes[i] + " vs last one: " + offlineStartTimes[i-1] + " all things " + SerializationObjectExtension.JsonSerialize(offlineStartTimes));
					PlayerSerializationHelper.manuallyOverwritePlayerData();
					CrashClient.doCrash();
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Re-read on every loop pass, so later entries are compared against a slightly later now.
	/// </summary>
	private static double nowAsUnixTime
	{
		get
		{
			return  UnixTimeHelper.ConvertToUnixTimestamp(DateTime.UtcNow);
		}
	}
	
	/// <summary>
	/// Only the newest start time is checked. For example, server time 5000 plus 600 seconds gives
	/// 5600, and a last entry of 6000 makes the method return true.
	/// </summary>
	public bool currentTimeIsNewerThanOfflineStartTime(long curentServerTicksInUnixTime)
	{
		if(offlineStartTimes.Count > 0)
		{
			if(curentServerTicksInUnixTime + allowableBackwardDrift.TotalSeconds < offlineStartTimes[offlineStartTimes.Count-1])
			{
				FlurryEvent.LogSoftError("error w5");
				SyncError.Log("error w5 " + curentServerTicksInUnixTime + " vs " + offlineStartTimes[offlineStartTimes.Count-1]);
				SyncError.Log("all offline start times " + SerializationObjectExtension.JsonSerialize(offlineStartTimes));
				return true;	
			}
		}
		return false;
	}

	/// <summary>
	/// Entries are appended in call order, which is the non-decreasing order that
	/// startedUpBackwardInTime expects.
	/// </summary>
	public void addOfflineStartupTime()
	{
		offlineStartTimes.Add(nowAsUnixTime);
	}
}
