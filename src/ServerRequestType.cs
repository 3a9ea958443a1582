/// <summary>
/// The default (get, also written GET_REQUEST) sends a GET; any other value sends a POST.
/// </summary>
public enum ServerRequestType
{
	get = 0,
	GET_REQUEST = get,
	POST_REQUEST,
}
