/*
 * Loads the player's Facebook friend list through a manual Graph "me/friends" call and stores it
 * in fbFriendList. When the server URLs are not configured for Facebook, the dependency is
 * reported retrieved at once and no request is made. The response then passes emptiness, JSON
 * decoding, null result, Graph error and missing-data checks in turn, and any check that trips
 * reports failure. Otherwise null friends are dropped and success is reported.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GetFacebookFriends : ExternalDependency
{	

	public static GetFacebookFriends instance = new GetFacebookFriends();
	
	public List<FBFriend> fbFriendList;
	
	public override bool hasDependencyImpl()
	{
		return false;
	}
	
	public override void startToGetToken ()
	{
		if (!ServerURLs.isConfiguredForFacebook()) {
			DependencyChains.DependencyRetrieved(this,false);
			return;
		}
			
		//manual request:
		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			// Only the iPhone player issues the Graph call. The token comes from
			// LoginToFacebookOrExtendToken.access_token.
			ManualFBGraphCall.doManualFBCall(LoginToFacebookOrExtendToken.access_token, "me/friends", onGotResponseFromFB);	
		}
	}
	
	void onGotResponseFromFB(string response) {
		// ManualFBGraphCall passes null for a missing token or an HTTP error.
		if (string.IsNullOrEmpty(response)) {
			FlurryEvent.LogSoftError("got_null_friends_response_from_fb");
			
			DependencyChains.DependencyFailed(this);
			return;
		}
		
		FBFriendsTopLevel friendsTopLevel = null;
		try {
		    friendsTopLevel = SerializationObjectExtension.JsonDeserialize<FBFriendsTopLevel>(response);
		} catch(Exception e) {
			Warning.Log("MiniJSON.jsonEncode(rawDataFromMiniJson) error: " + response);
			FlurryEvent.LogSoftError("FB_FRIEND_LIST_DECODING_ERROR",  e.Message);
			
			DependencyChains.DependencyFailed(this);
			return;
		}
		
		if(friendsTopLevel == null) {
			Error.Log("did not decode facebook friends properly, bailing");
			FlurryEvent.LogSoftError("FB_FRIEND_LIST_DECODING_ERROR",  "did not decode facebook friends properly, bailing");
			DependencyChains.DependencyFailed(this);
			return;
		}
		
		// A non-null error field means Graph answered with an error object instead of friends.
		if(friendsTopLevel.error != null) {
			FlurryEvent.LogSoftError("FB_FRIEND_LIST_DECODING_ERROR_FROM_FB",  friendsTopLevel.error);
			DependencyChains.DependencyFailed(this);
			return;
		}
		
		if (friendsTopLevel.data != null) {
			
			// Null entries are stripped, so readers of fbFriendList can rely on every element
			// being non-null.
			friendsTopLevel.data.RemoveAll( (suli) => suli == null );

			Debug.Log("got new friend list");
			fbFriendList = friendsTopLevel.data; 
			DependencyChains.DependencyRetrieved(this,false);
		}
		else {
			Warning.Log("actual friends were null");
			FlurryEvent.LogSoftError("FB_FRIEND_LIST_DECODING_ERROR",  "actual friends were null");
			DependencyChains.DependencyFailed(this);
			return;
		}
	}
}
