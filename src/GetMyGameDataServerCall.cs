/// <summary>
/// Fetches the current player's game data from the users game_data endpoint with
/// ServerURLs.authTokenAndSessionId as query parameters. hasDependencyImpl always returns false, so
/// the step is never treated as already held. The reply is kept in lastRequestedPlayerGameData and
/// reported with false as the second argument, while a failure logs and marks the step failed.
/// </summary>
public class GetMyGameDataServerCall : ExternalDependency
{
	public ServerUserObject lastRequestedPlayerGameData;
	
	public static GetMyGameDataServerCall instance = new GetMyGameDataServerCall();
	
	public override bool hasDependencyImpl() //has get
	{
		return false;
	}
	
	public override void startToGetToken() //starttogetdependency
	{
			var myUserIdString = Model.model.currentPlayer.playerID.ToString();
			var getMyPlayerDataParameters = new ServerParameters(){url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/users/" + myUserIdString + "/game_data", getParameters = ServerURLs.authTokenAndSessionId};
			var serverProtocolHandler = new ServerProtocolHandler<ServerUserResponseVO, ServerUserObject>(getMyPlayerDataParameters);
			
			serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}
		
	public void onDependencyRetrieved(object response)
	{
		// A reply of another type leaves the field null while retrieval is still reported.
		lastRequestedPlayerGameData = response as ServerUserObject;
		DependencyChains.DependencyRetrieved(this, false);
	}
	
	public void onFailure(string message)
	{
		Warning.Log ("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this); 
	}
}
