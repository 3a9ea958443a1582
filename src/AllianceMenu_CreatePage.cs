/*
 * Asks a player with no alliance whether to create one with the player chosen on the ally list,
 * who is passed in through the static playerToAllyWith field set before switching here. Create
 * calls Services.CreateAlliance with a 5 second timeout behind a loading screen. On success it
 * logs create and join results, invites the chosen player, sets the attack specialty and goes to
 * the home page. On timeout it goes back to the ally list.
 */
using UnityEngine;

public class AllianceMenu_CreatePage : MenuPage {
	public UIBasicButton backButton;
	public UIBasicButton createButton;
	
	public UILabel bodyText;
	
	[HideInInspector]
	public static ServerUserListItem playerToAllyWith;
	
	AllianceMenuController controller;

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
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.AllianceCreate);

		if(controller == null){
			controller = menuController as AllianceMenuController;
		}
		
		// With no chosen player, the buttons are not wired and the body text keeps its previous
		// contents.
		if(playerToAllyWith == null){
			return;
		}
		
		createButton.Clicked = OnCreateButton;
		backButton.Clicked = OnBackButton;
		
		bodyText.text = string.IsNullOrEmpty(playerToAllyWith.name) ? playerToAllyWith.userId.ToString() : playerToAllyWith.name;
		bodyText.text += " is not in an alliance, and neither are you. Would you like to create one and invite them?";
	}
	
	void OnHide(){
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.AllianceCreate);

		ApocGUI.StopLoading();
	}
	
	void OnBackButton(UIBasicButton obj){
		controller.SwitchMenuPage(controller.allyListPage);
	}
	
	void OnCreateButton(UIBasicButton obj){
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.ALLIANCE_Create);
		FlurryEvent.LogAllianceSelect(FlurryEvent.AllianceActionType.Create);

		const float Timeout = 5.0f;

		Services.CreateAlliance(OnNewAllianceCreated, Timeout);
		ApocGUI.StartLoading("Creating Alliance...", new LoadingTimeout(Timeout, "Creating alliance timed out.", closeLoadingScreen));
	}
	
	void OnNewAllianceCreated(bool wasSuccessful){
		ApocGUI.StopLoading();
		
		if(!wasSuccessful){
			ApocGUI.ErrorPopup("Error", "Creating alliance failed");
			Warning.Log("Failed to create alliance");
			return;
		}

		var player = Model.model.currentPlayer;

		FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.Create, player.allianceId.ToString(), 0, 0, player.allianceSpecialty, FlurryEvent.ResultType.Success);
		FlurryEvent.LogAllianceSelect(FlurryEvent.AllianceActionType.Join);
		FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.Join, player.allianceId.ToString(), 0, 0, player.allianceSpecialty, FlurryEvent.ResultType.Success);
		
		D.assert(player.allianceId > 0);

		// The invite and specialty calls pass no callback, so their results are not checked before
		// switching pages.
		Services.InviteUserToAlliance(null, playerToAllyWith.userId);
		Model.model.currentPlayer.allianceSpecialty = Model.hardcodedGUIDs.getAllianceSpecAttack().itemId;
		Services.SetSpecialization(null);
		
		controller.SwitchMenuPage(controller.homePage);
	}

	/// <summary>
	/// Runs when the loading timeout expires. It logs a timeout with fixed alliance values because
	/// no alliance id is known yet.
	/// </summary>
	void closeLoadingScreen(){
		FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.Create, "0", 0, 0, "none", FlurryEvent.ResultType.Timeout);
		controller.SwitchMenuPage(controller.allyListPage);
	}
}
