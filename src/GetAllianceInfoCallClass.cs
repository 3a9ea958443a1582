/*
 * Fetches one alliance, whose id must be set in AllianceIdToRequestString beforehand, with the API
 * version embedded in the URL. A valid response has every member stamped with the alliance id and
 * name and its picture URL passed to PictureUrlManager. The current player is then updated from
 * the alliance, and the alliance is kept in lastAllianceRequest before success is reported.
 * hasDependencyImpl always returns false.
 */
using UnityEngine;
using System.Collections.Generic;

public class GetAllianceInfoCallClass : ExternalDependency
{

	public static GetAllianceInfoCallClass instance = new GetAllianceInfoCallClass();
	
	public ServerAllianceVO lastAllianceRequest;
	public string AllianceIdToRequestString;

	public override bool hasDependencyImpl()
	{
		return false;
	}

	public override void startToGetToken ()
	{
		// Precondition: the caller sets the alliance id before the dependency chain starts this
		// request.
		D.assert(!string.IsNullOrEmpty(AllianceIdToRequestString));
		var sp = new ServerParameters()
		{
			url = "v"+ApiVersionClass.ApiVersionStringReplacement+"/alliance/"+ AllianceIdToRequestString,
			getParameters=ServerURLs.standardAuthTokenAndSessionIDOrUserIdInEditor,
		};
		
		var serverProtocolHandler = new ServerProtocolHandler<ServerAllianceResponseVO,ServerAllianceContainerVO>(sp);
		serverProtocolHandler.send(onDependencyRetrieved,onFailure);
	}

	public void onDependencyRetrieved(object response)
	{	
		var responseCast = response as ServerAllianceContainerVO;

		// The checks short-circuit left to right, so a null alliance never reaches the id or name
		// checks. Any of the three missing reports failure, and lastAllianceRequest keeps its
		// earlier value.
		if(responseCast.alliance==null || responseCast.alliance.id==null || responseCast.alliance.name==null) {
			FlurryEvent.LogSoftError("get_alliance_info_failed", response.JsonSerialize(), AllianceIdToRequestString);
			D.Log("Get alliance info returned null " + AllianceIdToRequestString + "  --- return json: " + response.JsonSerialize()); 
			DependencyChains.DependencyFailed(this);
			return;
		}

		// A missing member list becomes empty, so the loop and later consumers can rely on a
		// non-null list.
		if( responseCast.alliance.memberData == null ) 
		{
			responseCast.alliance.memberData = new List<ServerUserListItem>();    
		}

		//Make sure the allianceId and allianceName are filled in for each member
		var pum = PictureUrlManager.GetInstance();
		for(int i=0; i<responseCast.alliance.memberData.Count; i++) {
			var serverUserListItem = responseCast.alliance.memberData[i];
			
			// Each member is stamped with the alliance id and name here.
			serverUserListItem.allianceId = responseCast.alliance.id;
			serverUserListItem.allianceName = responseCast.alliance.name;
			
			pum.onPictureUrlEncountered(serverUserListItem.pictureUrl);
		}
		
		// Runs after the members are stamped, so the update sees alliance id and name on every
		// member.
		ManuallyMockedSyncCall.handleUpdatedAllianceInfo(responseCast.alliance, Model.model.currentPlayer);


		this.lastAllianceRequest = responseCast.alliance;
		DependencyChains.DependencyRetrieved(this,false);
	}
	
	
	public void onFailure(string message)
	{
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
}
