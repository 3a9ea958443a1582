/*
 * Posts the current player's allianceSpecialty to the set_spec call, as POST field "spec", and
 * reports the outcome to DependencyChains. It sends the value unchecked. The response body is
 * ignored: success only marks this dependency retrieved, and failure logs the message and marks it
 * failed.
 */
using System.Collections.Generic;

/// <summary>
/// Sends the player's chosen alliance specialty; SPEICALIZATION_IS_VALID makes sure it is one of
/// the two specialties first.
/// </summary>
public class SetSpecializationCall : ExternalDependency
{
	public static SetSpecializationCall instance = new SetSpecializationCall();

	public override bool hasDependencyImpl()
	{
		return false;
	}

	public override void startToGetToken()
	{
		ServerParameters parameters = new ServerParameters()
		{
			url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/users/" + SydazaID.SydazaIDStringReplacement + "/set_spec",
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
			postParameters = new List<ServerPOSTParameter>() { new ServerPOSTParameter("spec", Model.model.currentPlayer.allianceSpecialty) },
		};
		ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> handler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(parameters);
		handler.send(onDependencyRetrieved, onFailure);
	}

	/// <summary>
	/// The response object is not read; reaching this callback is the whole signal of success.
	/// </summary>
	public void onDependencyRetrieved(object response)
	{
		DependencyChains.DependencyRetrieved(this, false);
	}

	public void onFailure(string message)
	{
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
