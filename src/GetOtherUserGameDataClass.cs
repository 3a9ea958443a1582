/*
 * Fetches game data for whichever user id the caller set in userIdToRequest, using the same
 * endpoint and query parameters as the current player's fetch; each start sends a new request.
 */
using UnityEngine;


public class GetOtherUserGameDataClass : ExternalDependency
{
	public long userIdToRequest;
	
	public ServerUserObject lastRequestedPlayerGameData;
	
	public static GetOtherUserGameDataClass instance = new GetOtherUserGameDataClass();
	
	public override bool hasDependencyImpl() //has get
	{
		return false;
	}
	
	public override void startToGetToken() //starttogetdependency
	{
		// Clearing the old result first means readers see null rather than another user's data
		// while the request is in flight.
		lastRequestedPlayerGameData = null;
		
		var getOtherUserDataClass = new ServerParameters(){
			url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/users/" + userIdToRequest.ToString() + "/game_data",
			getParameters = ServerURLs.authTokenAndSessionId
		};
		
		var serverProtocolHandler = new ServerProtocolHandler<ServerUserResponseVO, ServerUserObject>(getOtherUserDataClass);
				
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}
		
	public void onDependencyRetrieved(object response)
	{
		lastRequestedPlayerGameData = response as ServerUserObject;
		DependencyChains.DependencyRetrieved(this, false);
	}
	
	public void onFailure(string message)
	{
		Warning.Log ("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this); 
	}
}
