using System.Collections.Generic;

/// <summary>
/// Uploads the player's JSON blob. Only "bdata" is posted (the "game_data" key suppresses the
/// "data" field), and nothing is sent while the server is known to hold newer data.
/// </summary>
public class SaveMyGameDataCall : ExternalDependency
{
	public static SaveMyGameDataCall instance = new SaveMyGameDataCall();

	public override bool hasDependencyImpl()
	{
		return false;
	}

	public override void startToGetToken()
	{
		if (GetSessionIdClass.dataOnServerIsNewerThanMyData() || SyncUserCall.shouldResetLocalData)
		{
			Warning.Log("not saving: the server holds newer data than this device");
			DependencyChains.DependencyFailed(this);
			return;
		}

		ServerParameters parameters = new ServerParameters()
		{
			url = "v" + ApiVersionClass.ApiVersionStringReplacement + "/users/" + SydazaID.SydazaIDStringReplacement + "/game_data",
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
			binaryPostParameters = new List<ServerPOSTParameter>()
			{
				new ServerPOSTParameter("game_data", ModelIsAvailableExternalProcess.GetGameData),
				new ServerPOSTParameter("data_version", "4"),
			},
		};

		ServerProtocolHandler<ServerSaveGameDataResponseVO, ServerSaveGameDataObject> handler = new ServerProtocolHandler<ServerSaveGameDataResponseVO, ServerSaveGameDataObject>(parameters);
		// Sent at the next frame, so the save holds what the caller's frame still changes after asking for it.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => handler.send(onDependencyRetrieved, onFailure));
	}

	public void onDependencyRetrieved(object response)
	{
		// This session is now the one that saved last, so the next login finds the server copy
		// is ours.
		GetSessionIdClass.state.lastSaveToServer = (long)(response as ServerSaveGameDataObject).last_update;
		GetSessionIdClass.state.sessionIdUsedToSaveLastGameData = GetSessionIdClass.state.sessionId;
		DependencyChains.DependencyRetrieved(this, false);
	}

	public void onFailure(string message)
	{
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
