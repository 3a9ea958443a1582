using System;

/// <summary>
/// One friend in Facebook's "me/friends" reply.
/// </summary>
[Serializable]
public class FBFriend
{
	public string id;
	public string name;
}
