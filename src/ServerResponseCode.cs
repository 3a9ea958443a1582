/// <summary>
/// The status codes ServerProtocolErrorHandler.handleErrorCode handles; any other code that is
/// not 200 is an unsupported server error.
/// </summary>
public enum ServerResponseCode : int
{
	OAUTH_ERROR = 101,
	FACEBOOK_TOKEN_INVALID = 105,
	INVALID_SESSION = 300,
	SESSION_EXPIRED = 301,
	DATA_MISMATCH = 302,
	UPDATE_AVAILABLE = 306,
	API_VERSION_CHANGED = 308,
	MISSING_AUTH_TOKEN = 400,
}
