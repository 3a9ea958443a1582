using System.Collections.Generic;

/// <summary>
/// Create alliance call.
/// </summary>
public class CreateAllianceCall : ExternalDependency {
	public static CreateAllianceCall instance = new CreateAllianceCall();

	/// <summary>
	/// Determines whether this instance has all the needed dependencies for updating attributes.
	/// </summary>
	/// <returns><c>true</c> if this instance has dependency impl; otherwise, <c>false</c>.</returns>
	public override bool hasDependencyImpl () {
		// Counts as already satisfied only when the alliance id is above 1.
		return Model.model.currentPlayer.allianceId > 1;
	}

	/// <summary>
	/// Creates the alliance for the user.
	/// </summary>
	public override void startToGetToken () {
		// In non-auth builds the user id is sent explicitly.
		List<ServerGETParameter> startingParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor;
		if (!ServerURLs.isAuthBuild()) {
			startingParameters.Add(new ServerGETParameter("user_id", Model.model.currentPlayer.playerID.ToString()));
		}
		
		ServerParameters serverParams = new ServerParameters {
			url = "v" + (string)ApiVersionClass.ApiVersionStringReplacement + "/alliance",
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = startingParameters,
		};
		
		ServerProtocolHandler<CreatedAllianceResponseVO, ServerCreatedAllianceContainerVO> serverProtocolHandler = new ServerProtocolHandler<CreatedAllianceResponseVO, ServerCreatedAllianceContainerVO>(serverParams);
		serverProtocolHandler.send(onDependencyRetrieved, onFailure);
	}

	public void onDependencyRetrieved (object response) {
		ServerCreatedAllianceContainerVO result = response as ServerCreatedAllianceContainerVO;
		// Stores the new alliance id, which makes hasDependencyImpl true afterwards.
		Model.model.currentPlayer.allianceId = result.alliance.id;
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
