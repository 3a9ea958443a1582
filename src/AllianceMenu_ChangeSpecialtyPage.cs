/*
 * Shows two buttons that set the current player's alliance specialty to the attack or defense item
 * id, then saves it with Services.SetSpecialization and returns to the home page whether or not
 * the save worked. While the page is shown, the controller's close button acts as a back button to
 * the home page, and hiding the page clears both settings.
 */
using UnityEngine;

public class AllianceMenu_ChangeSpecialtyPage : MenuPage {
	public UIBasicButton attackButton;
	public UIBasicButton defenseButton;
	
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
		if(controller == null){
			controller = menuController as AllianceMenuController;
		}
		
		attackButton.Clicked = OnAttackButton;
		defenseButton.Clicked = OnDefenseButton;
		
		controller.pageToGoBackTo = controller.homePage;
		controller.closeButtonIsBackButton = true;
	}
	
	void OnHide(){
		controller.pageToGoBackTo = null;
		controller.closeButtonIsBackButton = false;
	}
	
	void OnDefenseButton(UIBasicButton obj){
		Model.model.currentPlayer.allianceSpecialty = Model.hardcodedGUIDs.getAllianceSpecDefense().itemId;
		DoneChangingSpecialty();
	}
	
	void OnAttackButton(UIBasicButton obj){
		Model.model.currentPlayer.allianceSpecialty = Model.hardcodedGUIDs.getAllianceSpecAttack().itemId;
		DoneChangingSpecialty();
	}
	
	void DoneChangingSpecialty(){
		FlurryEvent.LogAllianceSelect(FlurryEvent.AllianceActionType.ChangeSpecialty);
		
		// The specialty is written to the model before this call, so if the save fails the local
		// value still holds the new choice while the popup asks the player to try again.
		Services.SetSpecialization(OnSaveFinished);
	}

	void OnSaveFinished(bool wasSuccessful){
		var resultValue = FlurryEvent.ResultType.Success;

		if(!wasSuccessful){
			resultValue = FlurryEvent.ResultType.Fail;

			ApocGUI.ErrorPopup("Arg!", "We tried to set your speciality, but something went wrong, can you try again?");
		}

		var player = Model.model.currentPlayer;

		FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.ChangeSpecialty, player.allianceId.ToString(), 0, 0, player.allianceSpecialty, resultValue);

		controller.SwitchMenuPage(controller.homePage);
	}
}
