/*
 * Serializable shape of a Graph friends response: an error string, the friend list and untyped
 * paging data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FBFriendsTopLevel
{
	public string error;
	public List<FBFriend> data;
	public System.Object paging;
}
