using System.Collections.Generic;

/// <summary>
/// Attack request call.
/// Send an attack target request to the server and await a positive response.
/// </summary>
public class AttackRequestCall : ExternalDependency {
	/// <summary>
	/// User ID of potential player to attack
	/// The query is sent with this unique value. The target response should have the same value.
	/// </summary>
	public long userToTryToAttack;
	public static AttackRequestCall instance = new AttackRequestCall();

	/// <summary>
	/// Determines whether this instance has all the needed dependencies for updating attributes.
	/// </summary>
	/// <returns><c>true</c> if this instance has dependency impl; otherwise, <c>false</c>.</returns>
	public override bool hasDependencyImpl () {
		// Always false, so every attack request goes to the server.
		return false;
	}

	/// <summary>
	/// Sets up and sends the AttackRequest call
	/// </summary>
	public override void startToGetToken() {
		ServerParameters serverParams = new ServerParameters{
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = ServerURLs.authTokenAndSessionId,
			postParameters = new List<ServerPOSTParameter> {
		        new ServerPOSTParameter("target_id", userToTryToAttack.ToString())
		    },
			url = "v" + (string)ApiVersionClass.ApiVersionStringReplacement + "/users/" + (string)SydazaID.SydazaIDStringReplacement + "/attack_request"
		};
		
		ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> serverProtocolHandler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(serverParams);
	    serverProtocolHandler.send(onDependencyRetrieved, onFailure);
	}

	public void onDependencyRetrieved (object response) {
		// reset pending results on success rather than just firing off the call, in the case of failover and failure.
		if (Model.model != null && Model.model.currentPlayer != null)
		{
			// Pending results are cleared only after the server confirms, so a failed send keeps
			// them for a later retry.
			Model.model.currentPlayer.pendingAttackResultsData = null;
		}
		
		DependencyChains.DependencyRetrieved(this);
	}

	/// <summary>
	/// Called when something went wrong with retrieving the token
	/// </summary>
	/// <param name='message'>
	/// Message.
	/// </param>
	public void onFailure (string message) {
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
