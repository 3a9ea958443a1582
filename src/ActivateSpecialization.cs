
/// <summary>
/// Activate specialization call.
/// </summary>
public class ActivateSpecialization : ExternalDependency {
	public static ActivateSpecialization instance = new ActivateSpecialization();
	
	/// <summary>
	/// Determines whether this instance has all the needed dependencies for updating attributes.
	/// </summary>
	/// <returns><c>true</c> if this instance has dependency impl; otherwise, <c>false</c>.</returns>
	public override bool hasDependencyImpl () {
		// Always false, so the dependency chain always sends the activation request.
		return false;
	}

	/// <summary>
	/// Activates the specialization.
	/// </summary>
	public override void startToGetToken () {
		ServerParameters serverParams = new ServerParameters{
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
			url = "v" + (string)ApiVersionClass.ApiVersionStringReplacement + "/users/" + (string)SydazaID.SydazaIDStringReplacement + "/activate_spec",
		};
		
		ServerProtocolHandler<ServerNewUserResponseVO, ServerNewUserContainerVO> serverProtocolHandler = new ServerProtocolHandler<ServerNewUserResponseVO, ServerNewUserContainerVO>(serverParams);
		serverProtocolHandler.send(onDependencyRetrieved, onFailure);
	}

	public void onDependencyRetrieved (object response) {
		// The response body is ignored; success only moves the dependency chain forward.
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
