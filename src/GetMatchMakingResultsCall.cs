/*
 * Requests matchmaking candidates for the current user and caches the normalised response on
 * Model.model.cachedMatchmakingList. Missing lists are replaced by empty ones. Each entry is then
 * tagged with its Player.Type, NPC, Human or FBFriend by list, and the human and friend picture
 * URLs go to PictureUrlManager. Having neither matches nor NPCs counts as failure.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class GetMatchMakingResultsCall : ExternalDependency
{

	public static GetMatchMakingResultsCall instance = new GetMatchMakingResultsCall();


    /// <summary>
    /// Always yields an empty string but carries the GET_MATCHMAKING_RESULTS dependency name.
    /// </summary>
    public static StringReplacementStrategy2 fakeReplacementForMatchmaking = new StringReplacementStrategy2(() =>string.Empty , RegularDependencyName.GET_MATCHMAKING_RESULTS);

	public override bool hasDependencyImpl()
	{
		return false;
	}
	
	public override void startToGetToken ()
	{
		var sp = new ServerParameters()
		{
			url = "v"+ApiVersionClass.ApiVersionStringReplacement+"/users/" + SydazaID.SydazaIDStringReplacement + "/matches",
				getParameters = new List<ServerGETParameter>() { 
				new ServerGETParameter("count","5"),
				ServerURLs.authTokenGET, 				
				GetSessionIdClass.sessionIDGET,
			}
		};
		
		var serverProtocolHandler = new ServerProtocolHandler<ServerMatchmakingTopLevelResponseVO,ServerMatchmakingContainerVO>(sp);
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}
	
	public void onDependencyRetrieved(object response)
	{		
		var responseCast = response as ServerMatchmakingContainerVO;

		D.assert( responseCast != null );

		// Filling all three lists first lets the count check and the loops below run without null
		// checks.
		if(responseCast.npcs == null ) {
			responseCast.npcs = new List<ServerUserListItem>();
		}
		if(responseCast.matches == null ) {
			responseCast.matches = new List<ServerUserListItem>();
		}
		if(responseCast.friendPlayers == null ) {
			responseCast.friendPlayers = new List<ServerUserListItem>();
		}
		
		// Friends do not count. For example, 0 matches and 3 NPCs proceeds, while 0 matches, 0
		// NPCs and 4 friends fails.
		if (responseCast.matches.Count == 0 && responseCast.npcs.Count == 0)
		{
			Warning.Log("Got zero matches from the server. Might want to retry.");
			DependencyChains.DependencyFailed(this);
			return;
		}

		ServerSpam.Log("We got potential matchmaking results: "+responseCast.matches.Count);
		
		var pum = PictureUrlManager.GetInstance();
		
		// NPC entries are only tagged. Their picture URLs are not registered.
		foreach( var tmp in responseCast.npcs )
		{
			tmp.playerType = Player.Type.NPC;
		}
		
		foreach( var tmp in responseCast.matches )
		{
			tmp.playerType = Player.Type.Human;
			// Entries without a picture URL are still tagged Human before being skipped.
			if(tmp.pictureUrl == null) {
				continue;
			}
			pum.onPictureUrlEncountered(tmp.pictureUrl);		
		}
		
		foreach( var tmp in responseCast.friendPlayers )
		{
			tmp.playerType = Player.Type.FBFriend;
			if(tmp.pictureUrl == null) {
				continue;
			}
			pum.onPictureUrlEncountered(tmp.pictureUrl);
		}
				
		Model.model.cachedMatchmakingList = responseCast;
		
		DependencyChains.DependencyRetrieved(this,false);
	}
	
	
	public void onFailure(string message)
	{
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
