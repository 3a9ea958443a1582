/*
 * Requests the user's ally list with a count parameter of 5, the auth token and the session id.
 * Each of the three player lists in the response is then normalised, and the result is cached on
 * Model.model.cachedAllyList. A present list has null entries removed and its picture URLs passed
 * to PictureUrlManager. A missing list is replaced by an empty one, so consumers of the cache
 * never see a null list. An empty total is logged but still reported as retrieved.
 */
using UnityEngine;
using System.Collections.Generic;

public class GetAllyList : ExternalDependency
{

	public static GetAllyList instance = new GetAllyList();
	
	public override bool hasDependencyImpl()
	{
		return false;
	}
	
	public override void startToGetToken ()
	{
		var sp = new ServerParameters()
		{
			url = "v"+ApiVersionClass.ApiVersionStringReplacement+"/users/" + SydazaID.SydazaIDStringReplacement + "/ally_list",
			getParameters = new List<ServerGETParameter>() { 
				new ServerGETParameter("count","5"),
				ServerURLs.authTokenGET,				
				GetSessionIdClass.sessionIDGET,
			},
		};
		
		var serverProtocolHandler = new ServerProtocolHandler<ServerAllyListResponseVO,ServerAllyListContainerVO>(sp);
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}
	
	public void onDependencyRetrieved(object response)
	{		
		var responseCast = response as ServerAllyListContainerVO;
		
		var pum = PictureUrlManager.GetInstance();
		
		if(responseCast.unalliedPlayers != null) {
			
			// Nulls are removed first, so the loop below can read pictureUrl on every entry.
			responseCast.unalliedPlayers.RemoveAll( (suli) => suli == null );
			
			foreach(var potentialUnAlliee in responseCast.unalliedPlayers) {
				pum.onPictureUrlEncountered(potentialUnAlliee.pictureUrl);
			}
		} else {
			responseCast.unalliedPlayers = new List<ServerUserListItem>();
		}
		
		if(responseCast.alliedPlayers!=null) {
			
			responseCast.alliedPlayers.RemoveAll( (suli) => suli == null );
			
			foreach(var alliee in responseCast.alliedPlayers) { 
				pum.onPictureUrlEncountered(alliee.pictureUrl); 
			}
		} else {
			responseCast.alliedPlayers = new List<ServerUserListItem>();
		}
		
		if(responseCast.friendPlayers != null) {
			
			responseCast.friendPlayers.RemoveAll( (suli) => suli == null );
			
			foreach(var friend in responseCast.friendPlayers) { 
				pum.onPictureUrlEncountered(friend.pictureUrl); 
			}
		} else {
			responseCast.friendPlayers = new List<ServerUserListItem>();
		}
		
		// Sums the three list sizes. For example, 2 unallied, 0 allied and 3 friends gives 5.
		var allyListCount = (responseCast.unalliedPlayers != null ? responseCast.unalliedPlayers.Count : 0) + (responseCast.alliedPlayers != null ? responseCast.alliedPlayers.Count : 0) + (responseCast.friendPlayers != null ? responseCast.friendPlayers.Count : 0);
			
		// Zero entries is only logged. The cache is still replaced and the dependency still
		// succeeds.
		if (allyListCount == 0) 
		{
			D.Log("No ally list from the server. Might want to retry");
			ServerSpam.Log("No ally list from the server. Might want to retry");
		} 
		else 
		{
			ServerSpam.Log("We got allies. " + allyListCount + " of them!");
		}
		
		
		Model.model.cachedAllyList = responseCast;
		
		DependencyChains.DependencyRetrieved(this,false);
	}
	
	
	public void onFailure(string message)
	{
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
