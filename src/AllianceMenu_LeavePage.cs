/*
 * Confirmation page for leaving an alliance. Yes logs an analytics event and asks Services to
 * leave. A failed reply while the device is online is not taken at face value: the user is
 * resynced, and the result depends on whether the player still has a positive alliance id. On
 * success the cached alliance on the view-other page is cleared and the controller switches to the
 * ally list.
 */
using UnityEngine;

public class AllianceMenu_LeavePage : MenuPage
{
	public UIBasicButton yesButton;
	public UIBasicButton noButton;
	
	private AllianceMenuController controller;
	
	public override void Show(bool show)
	{
		base.Show(show);
		if (show)
		{
			OnShow();
		}
		else
		{
			OnHide();
		}
	}
	
	private void OnShow()
	{
		if (controller == null)
		{
			controller = menuController as AllianceMenuController;
		}
		
		yesButton.Clicked = OnLeaveAllianceButton;
		noButton.Clicked = OnCancelButton;
	}
	
	private void OnHide()
	{
		
	}

	private void OnCancelButton(UIBasicButton obj)
	{
		controller.SwitchMenuPage(controller.homePage);
	}

	private void OnLeaveAllianceButton(UIBasicButton obj)
	{
		FlurryEvent.LogAllianceSelect(FlurryEvent.AllianceActionType.Leave);
		Services.LeaveAlliance(OnLeaveAlliance);
	}
	
	private void OnLeaveAlliance(bool wasSuccessful)
	{
		if (!wasSuccessful)
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				ApocGUI.ErrorPopup("Connection", "Must be connected to the internet if you want to leave an alliance");
			}
			else
			{
				Services.SyncUser(synced => {
					if (synced)
					{
						if (Model.model.currentPlayer.allianceId > 0L)
						{
							ApocGUI.ErrorPopup("Error", " Problem leaving alliance");
						}
						else
						{
							leftAllianceSuccessfully();
						}
					}
					else
					{
						ApocGUI.ErrorPopup("Error", " Server didn't accept your resignation letter");
					}
				}, 0f);
			}
			
			return;
		}
		
		leftAllianceSuccessfully();
	}
	
	private void leftAllianceSuccessfully()
	{
		FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.Leave, "0", 0, 0, "none", FlurryEvent.ResultType.Success);
		
		// Nulling the cached info makes the view-other page fetch fresh data on its next show
		// instead of reusing the alliance just left.
		controller.viewOtherAlliancePage.GetComponent<AllianceMenu_ViewOtherAlliancePage>().allianceInfo = null;
		controller.SwitchMenuPage(controller.allyListPage);
	}
}
