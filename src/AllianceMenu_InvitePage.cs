/*
 * Lists players who have invited the current player to an alliance, read from
 * currentPlayer.recentAllianceInvites. On show it displays a status label and, one frame later,
 * refreshes the invites with Services.SyncUser unless the cached list is empty. The result is
 * filtered and fed to the player list, and tapping an entry opens that inviter's alliance on the
 * view-other-alliance page. A failed sync shows an error and moves to the home page or the ally
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllianceMenu_InvitePage : MenuPage {
	
	AllianceMenuController controller;
	
	public UI_PlayerList playerList;
	public UIBasicButton allyListButton;
	public UILabel statusLabel;
	
	List<ServerUserListItem> playerDataToDisplay;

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
		if(controller == null){
			controller = menuController as AllianceMenuController;
		}
		
		allyListButton.Clicked = (obj)=>{
			controller.SwitchMenuPage(controller.allyListPage);
		};
		
		statusLabel.text = "Digging through your mail...";
		statusLabel.gameObject.SetActive(true);
		playerList.gameObject.SetActive(false);
		
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback (GetInviteList);
	}
	
	void OnHide(){
		// Only the close-button flag is reset here, because this page never sets it or
		// pageToGoBackTo when shown.
		controller.closeButtonIsBackButton = false;
	}
	
	void OnAcknowledgedFailure(){
		// If we're in an alliance go back to the alliance home page,
		// otherwise go to the ally list
		if(Model.model.currentPlayer.IsInAlliance()){
			controller.SwitchMenuPage(controller.homePage);
		}
		else{
			controller.SwitchMenuPage(controller.allyListPage);
		}
	}
	
	void GetInviteList(){
		if(Model.model.currentPlayer.recentAllianceInvites.Count == 0){
			// no need to make a server call if we have no invites
			OnGotInviteList(true);
		}else{
			Services.SyncUser(OnGotInviteList);
		}
	}

	/// <summary>
	/// SyncUser reports only success or failure, and SetUpPlayerList reads the refreshed invites
	/// back from the model.
	/// </summary>
	void OnGotInviteList(bool wasSuccessful){
		if(!wasSuccessful){
			ApocGUI.ErrorPopup("Error", "Trouble getting your alliance invite list");
			OnAcknowledgedFailure();
			return;
		}
		
		SetUpPlayerList();
	}
	
	void SetUpPlayerList(){
		Debug.Log("SetUpPlayerList");
		
		playerDataToDisplay = new List<ServerUserListItem>();
		
		playerDataToDisplay.AddRange(Model.model.currentPlayer.recentAllianceInvites);
		
		if(playerDataToDisplay.Count == 0){
			statusLabel.text = "No one has invited you to their alliance. Try making eye contact and smiling more.";
			return;
		}
		
		statusLabel.gameObject.SetActive(false);
		
		Util.FilterPlayerList(ref playerDataToDisplay);

		playerList.gameObject.SetActive(true);
		
		playerList.Init(playerDataToDisplay, true);
		playerList.ListItemClicked = OnAllyListItemClicked;
	}
	
	void OnAllyListItemClicked(UI_PlayerListItem item){
		Spam.Log("OnAllyListItemClicked");
		Spam.Log("Clicked item for userId: " + item.playerInfo.userId + " who is in alliance: " + item.playerInfo.allianceId);
		
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.ALLIANCE_Select);

		ViewAlliedPlayerAlliance(item.playerInfo.allianceId);
	}
	
	void ViewAlliedPlayerAlliance(long allianceIdToView){
		// The target page reads the alliance id from this static field, so it must be set before
		// switching pages.
		AllianceMenu_ViewOtherAlliancePage.allianceIdToShow = allianceIdToView;
		controller.SwitchMenuPage(controller.viewOtherAlliancePage);
	}
}
