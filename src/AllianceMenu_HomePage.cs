/*
 * Shows the current player's alliance. On show it wires the leave, invite, change-specialty and
 * forum buttons and hides the Facebook and Twitter share buttons. It then requests alliance info
 * from the server behind a 20 second loading screen that closes the whole menu on timeout, and
 * Setup fills the name label and member list from the reply. The forum button checks connectivity,
 * builds a forum URL from the player, alliance and session ids, and probes it with a WWW request
 * in a coroutine, opening it in a web view only if that request succeeds.
 */
using UnityEngine;
using System.Collections;
using System;
using com.sydaza.adapters.facebook;
using System.Collections.Generic;

public class AllianceMenu_HomePage : MenuPage {
	AllianceMenuController controller;
	
	public UILabel bodyText;
	
	public UIBasicButton hitListButton;
	public UIBasicButton leaveAllianceButton;
	public UIBasicButton inviteButton;
	public UIBasicButton changeSpecialtyButton;

	public UIBasicButton facebookButton;
	public UIBasicButton twitterButton;
	public UIBasicButton forumButton;

	public GameObject FBTwitterBackSplat;
	
	public UI_PlayerList playerList;
	public UIDraggablePanel dragPanel;

	public override void Show(bool show){
		base.Show(show);

		if(show){
			OnShow();
		}
		else{
			OnHide();
		}
	}

	void OnShow(){
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.AllianceHome);

		if(controller == null){
			controller = menuController as AllianceMenuController;
		}
		
		leaveAllianceButton.Clicked = OnLeaveAllianceButton;
		inviteButton.Clicked = OnInviteButton;
		changeSpecialtyButton.Clicked = OnChangeSpecialtyButton;

		// Hide FB and Twitter Buttons Currently
		twitterButton.Show(false);
		facebookButton.Show(false);
		FBTwitterBackSplat.SetActive(false);

		forumButton.Clicked = OnForumButton;

		ApocGUI.StartLoading("Getting alliance info...", new LoadingTimeout(20, "Getting Alliance Timed Out", ()=>{ controller.Close(); }));
		
		Services.GetAllianceInfo(Setup, Model.model.currentPlayer.allianceId);
	}
	
	void OnHide(){
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.AllianceHome);
	}
	
	void Setup(bool gotAllianceInfo, ServerAllianceVO allianceInfo){
		ApocGUI.StopLoading();
		
		// On failure the popup is shown but the page stays open, with the label and list holding
		// whatever they showed before.
		if(!gotAllianceInfo){
			ApocGUI.ErrorPopup("Error", "Trouble getting your alliance info");
			return;
		}
		
		// The name is lowercased for display, and a null name falls back to the numeric alliance
		// id.
		bodyText.text = allianceInfo.name != null ? allianceInfo.name.ToLower() : allianceInfo.id.ToString();
		
		
		playerList.Init(allianceInfo.memberData);
		
		dragPanel.ResetPosition();
	}
	
	void OnChangeSpecialtyButton(UIBasicButton button){
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.ALLIANCE_ChangeSpecialty);

		controller.SwitchMenuPage(controller.changeSpecialtyPage);
	}
	
	void OnLeaveAllianceButton(UIBasicButton button){
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.ALLIANCE_Leave);

		controller.SwitchMenuPage(controller.leaveAlliancePage);
	}
	
	void OnInviteButton(UIBasicButton button){
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.ALLIANCE_Invite);

		controller.SwitchMenuPage(controller.allyListPage);
	}

	/// <summary>
	/// Shares a random FacebookAlliance message, image and URL from static social data, filling the
	/// myAlliance variable with the cached alliance name. It falls back to No Alliance when any
	/// link in the model chain is null, and shows a popup when the share call returns false.
	/// </summary>
	void OnFacebookButton(UIBasicButton button) {
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.SOCIAL_Facebook);
		FlurryEvent.LogSocialNetworkSelect(FlurryEvent.SocialNetworkType.Facebook);
		
		var socials = Model.allStaticDataLoaded.socials;
		
		var type = "FacebookAlliance";
		
		var variables = new Dictionary<string, string>();
		variables["myAlliance"] = (Model.model != null && Model.model.currentPlayer != null && Model.model.currentPlayer.CachedAllianceInfo != null) ? Model.model.currentPlayer.CachedAllianceInfo.name : "No Alliance";

		if (FacebookAdapter.instance.ShareOnFacebook(socials.RandomMessageOfType(type, variables), socials.RandomImageOfType(type), socials.URLForType(type))) {
			FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Facebook, FlurryEvent.ResultType.Success);
		} else {
			FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Facebook, FlurryEvent.ResultType.Fail);
			
			ApocGUI.ErrorPopup("FACEBOOK", "You must log into Facebook through iOS settings to use the share feature.");
		}
	}

	/// <summary>
	/// Same flow as the Facebook share, using TwitterAlliance content and the Twitter adapter.
	/// </summary>
	void OnTwitterButton(UIBasicButton button) {
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.SOCIAL_Twitter);
		FlurryEvent.LogSocialNetworkSelect(FlurryEvent.SocialNetworkType.Twitter);
		
		var socials = Model.allStaticDataLoaded.socials;
		
		var type = "TwitterAlliance";
		
		var variables = new Dictionary<string, string>();
		variables["myAlliance"] = (Model.model != null && Model.model.currentPlayer != null && Model.model.currentPlayer.CachedAllianceInfo != null) ? Model.model.currentPlayer.CachedAllianceInfo.name : "No Alliance";

		if(TwitterAdapter.instance.postTwitterMessage(socials.RandomMessageOfType(type, variables), socials.RandomImageOfType(type), socials.URLForType(type))){
			FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Twitter, FlurryEvent.ResultType.Success);
		} else {
			FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Twitter, FlurryEvent.ResultType.Fail);
			
			ApocGUI.ErrorPopup("Twitter", "You must log into Twitter through iOS settings to use the share feature.");
		}
	}
	
	void OnForumButton(UIBasicButton obj){
        // Sets the static UIBasicButton.LockButtons flag so repeated taps don't start several
        // forum requests. The unlock is scheduled after a wait of 1 before any checks run, so it
        // happens on both the online and offline paths.
        UIBasicButton.LockButtons = true;

        SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate {

            UIBasicButton.LockButtons = false;

        }, 1);

		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.SOCIAL_Forum);
		FlurryEvent.LogSocialNetworkSelect(FlurryEvent.SocialNetworkType.Forum);
		
		if(Application.internetReachability != NetworkReachability.NotReachable){
			// The base URL comes from the FORUM_BASE_URL configuration setting, and the query
			// carries the player id, alliance id and session id, plus relogin=1.
			var forumUrl = string.Format(DevelopmentSettings.getConfigurationSetting("FORUM_BASE_URL")+"?user_id={0}&alliance_id={1}&session_id={2}&relogin=1", Model.model.currentPlayer.playerID, Model.model.currentPlayer.allianceId, GetSessionIdClass.SessionIdString);
			
			StartCoroutine(makeSureWeCanHitChat(forumUrl));
		}
		else{
			ApocGUI.ErrorPopup("Error", "Please connect to the internet to use chat");
			FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Forum, FlurryEvent.ResultType.Fail);
		}
	}

	/// <summary>
	/// Guards makeSureWeCanHitChat, so a second call while a request is in flight exits at once
	/// instead of starting another request.
	/// </summary>
	bool tryingToHitForumUrl = false;
	System.Collections.IEnumerator makeSureWeCanHitChat(string forumUrl){
		// Do we already have a hit attempt out there?
		if(tryingToHitForumUrl){
			yield break;
		}

		tryingToHitForumUrl = true;
		// This request only checks that the URL answers. Its body is not used, the web view loads
		// the URL itself, and a null error counts as reachable.
		var www = new WWW(forumUrl);
		yield return www;
		tryingToHitForumUrl = false;

		if(www.error == null){
			FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Forum, FlurryEvent.ResultType.Success);
			
			EtcWrapper.OpenWebView(forumUrl, false);
		}
		else{
			FlurryEvent.LogSocialNetworkResult(FlurryEvent.SocialNetworkType.Forum, FlurryEvent.ResultType.Fail);
			
			ApocGUI.ErrorPopup("Error", "Failed to connect to chat: " + www.error);
		}
	}
}
