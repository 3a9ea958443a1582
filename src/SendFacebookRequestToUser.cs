using System.Collections.Generic;
using com.sydaza.adapters.facebook;

/// <summary>
/// Opens Facebook's app-request dialog for configForSendingRequest, which must be set before the
/// step runs. Without Facebook nothing is shown and the step succeeds.
/// </summary>
public class SendFacebookRequestToUser : ExternalDependency
{
	public static SendFacebookRequestToUser instance = new SendFacebookRequestToUser();

	public FBRequestConfig configForSendingRequest;

	public override bool hasDependencyImpl()
	{
		return false;
	}

	public override void startToGetToken()
	{
		if (ServerURLs.isConfiguredForFacebook())
		{
			FacebookAdapter.instance.showDialog("apprequests", new Dictionary<string, string>
			{
				{ "message", configForSendingRequest.message },
				{ "to", configForSendingRequest.fbUserIdToSendTo.ToString() },
				{ "access_token", LoginToFacebookOrExtendToken.access_token },
			});
		}
		DependencyChains.DependencyRetrieved(this, false);
	}
}
