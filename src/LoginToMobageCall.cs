/// <summary>
/// Asked for to log into Mobage on request: its prerequisites are the Mobage login and the token
/// steps, so once they are retrieved there is nothing left to do. Without Mobage it has none.
/// </summary>
public class LoginToMobageCall : ExternalDependency
{
	public static LoginToMobageCall instance = new LoginToMobageCall();

	public override bool hasDependencyImpl()
	{
		return false;
	}

	public override void startToGetToken()
	{
		DependencyChains.DependencyRetrieved(this, false);
	}
}
