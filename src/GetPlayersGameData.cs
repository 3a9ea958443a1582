/*
 * Fetches another user's game data from the server using the caller's session and auth values, and
 * hands the result to caller-supplied success or failure actions.
 */
using UnityEngine;
using System;

internal class GetPlayersGameData
{
	public class RequiredParams
	    { public string ApiString { get; set; }
		    public string SessionID { get; set; }
		    public string AuthToken { get; set; }
		    public string OtherUserID { get; set; }
		    public Action<ServerUserObject> onSuccess { get; set; }
		    public Action<string> onFailure { get; set; }
	    
	}
	/// <summary>
	/// Must be set before Execute, because its fields build the request and its actions receive the
	/// outcome.
	/// </summary>
	public  RequiredParams neededForSetup {get;set;}

	public  void  Execute()
	{
		// With ApiString "3" and OtherUserID "42", the url becomes v3/users/42/game_data.
		ServerParameters serverParams = new ServerParameters()
			{
				url = "v"+ neededForSetup.ApiString + "/users/" + neededForSetup.OtherUserID + "/game_data",
				getParameters = ServerURLs.manualStandardParametersSetup(neededForSetup.SessionID,
				                                                         neededForSetup.OtherUserID,
				                                                         neededForSetup.AuthToken)
			};
		
		ServerProtocolHandler<ServerUserResponseVO, ServerUserObject> serverProtocolHandler = new ServerProtocolHandler<ServerUserResponseVO, ServerUserObject>( serverParams );                                                                                                                                          
		serverProtocolHandler.send( this.onSuccess, this.onFailure );
	}
	
	void onSuccess( object returnedobject )
	{
		if(  neededForSetup.onSuccess != null )
		{
			// The as cast yields null when the handler returns any other type, so onSuccess can
			// receive null.
			neededForSetup.onSuccess( returnedobject as ServerUserObject);
		}
	}
	
	void onFailure( string errordata )
	{
		if(  neededForSetup.onFailure != null )
		{
			neededForSetup.onFailure( errordata );
		}
	}
}
