/// <summary>
/// The sync on request (the login runs its own): ManuallyMockedSyncCall applies the result to the
/// model.
/// </summary>
public class SyncUserCall : ExternalDependency
{
	/// <summary>
	/// Set by the last sync when the local save must not be used any more; saving then stops.
	/// </summary>
	public static bool shouldResetLocalData;

	public static SyncUserCall instance = new SyncUserCall();

	ManuallyMockedSyncCall syncCall;

	public override bool hasDependencyImpl()
	{
		return false;
	}

	public override void startToGetToken()
	{
		syncCall = new ManuallyMockedSyncCall()
		{
			neededForSetup = new ManuallyMockedSyncCall.RequiredParams()
			{
				ApiString = ApiVersionClass.ApiVersionStringReplacement,
				AuthToken = GetMobageAccessToken.instance.mobageAccessToken,
				MyUserID = Model.model.currentPlayer.playerID.ToString(),
				model = Model.model,
				onFailure = onFailure,
				onSuccess = onDependencyRetrieved,
				SessionID = GetSessionIdClass.SessionIdString
			}
		};
		syncCall.callSync();
	}

	void onDependencyRetrieved(object response)
	{
		shouldResetLocalData = syncCall.Results.shouldResetLocalData;
		if (shouldResetLocalData)
		{
			SyncError.Log("sync says the local data must be reset");
			DependencyChains.DependencyFailed(this);
			return;
		}
		DependencyChains.DependencyRetrieved(this, false);
	}

	void onFailure(string message)
	{
		SyncInfo.Log("Sync failed:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
