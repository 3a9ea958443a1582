/*
 * Requests the user's hit list with the standard auth parameters. The response is cached on
 * Model.model.cachedHitList only when it holds at least one attacker. An empty or missing list
 * leaves the previous cache in place and is still reported as retrieved. Only a transport failure
 * reports failure.
 */
using System;
using UnityEngine;

public class GetHitList : ExternalDependency
{

	public static GetHitList instance = new GetHitList();
	
	public override bool hasDependencyImpl()
	{
		return false;
	}
	
	public override void startToGetToken ()
	{
		var sp = new ServerParameters()
		{
			url = "v"+ApiVersionClass.ApiVersionStringReplacement+"/users/" + SydazaID.SydazaIDStringReplacement + "/hit_list",
			getParameters=ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
		};
		
		var serverProtocolHandler = new ServerProtocolHandler<ServerHitListResponseVO,ServerHitListContainer>(sp);
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}
	
	public void onDependencyRetrieved(object response)
	{		
		var responseCast = response as ServerHitListContainer;
		
		// The null check on responseCast comes first, so a failed cast also falls to the warning
		// branch.
		if(responseCast!=null && responseCast.attackers != null && responseCast.attackers.Count > 0 ) {
			ServerSpam.Log("Found hit list entries: "+responseCast.attackers.Count);
			Model.model.cachedHitList = responseCast;
		} else {
			Warning.Log("Didn't get any hit list entries");
		}
		
		DependencyChains.DependencyRetrieved(this,false);
	}
	
	
	public void onFailure(string message)
	{
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
