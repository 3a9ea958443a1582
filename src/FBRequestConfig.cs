/// <summary>
/// What SendFacebookRequestToUser sends: the Facebook user and the request's message.
/// </summary>
public class FBRequestConfig
{
	public long fbUserIdToSendTo;
	public string message = "Come and play with me!";
}
