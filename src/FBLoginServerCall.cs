using System.Collections.Generic;

/// <summary>
/// After a Facebook login, hands the Facebook token to the game server so it can link the
/// account. Without Facebook there is nothing to link and the step succeeds at once.
/// </summary>
public class FBLoginServerCall : ExternalDependency
{
	public static FBLoginServerCall instance = new FBLoginServerCall();

	public override bool hasDependencyImpl()
	{
		return false;
	}

	public override void startToGetToken()
	{
		if (!ServerURLs.isConfiguredForFacebook())
		{
			DependencyChains.DependencyRetrieved(this, false);
			return;
		}

		ServerParameters parameters = new ServerParameters()
		{
			url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/users/" + SydazaID.SydazaIDStringReplacement + "/fb_login",
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
			postParameters = new List<ServerPOSTParameter>() { new ServerPOSTParameter("access_token", LoginToFacebookOrExtendToken.access_token) },
		};
		ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> handler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(parameters);
		handler.send(onDependencyRetrieved, onFailure);
	}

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
