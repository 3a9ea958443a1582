using System;
using UnityEngine;

[Serializable]
public class ExtendedAccessTokenTopLevelResponse:TopLevelServerResponseVO			//Server VO for extended token
{
	public ExtendedAccessTokenServerVO data;
	
	public ExtendedAccessTokenTopLevelResponse () {}
	
	/// <summary>
	/// Lets the protocol handler pull the inner data container out of the top-level response.
	/// </summary>
	public override System.Object getDataField () { return data; }
}

[Serializable]
public class ExtendedAccessTokenServerVO									//Data Container in Server VO for extended token
{
	public string extended_token;
	public SerializableLong expiresTime;
	
	public ExtendedAccessTokenServerVO () {}
}
