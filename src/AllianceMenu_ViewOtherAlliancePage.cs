/*
 * Shows one alliance's name and member list and lets the player join it. The alliance comes from
 * the static allianceIdToShow, which must be set before the page is shown. OnShow reuses the
 * cached allianceInfo only when its id matches, and otherwise fetches it, with Setup as the
 * callback in both cases. Setup picks the join handler by member count, and joining first leaves
 * any current alliance. While the page is shown, the controller's close button acts as back to the
 * ally list, and OnHide undoes that.
 */
using System;
using UnityEngine;

public class AllianceMenu_ViewOtherAlliancePage : MenuPage
{
	public UILabel headlineLabel;
	public UIBasicButton joinButton;
	public UI_PlayerList playerList;
	public UIDraggablePanel dragPanel;
	[HideInInspector]
	public static long allianceIdToShow = -1L;
	[HideInInspector]
	public ServerAllianceVO allianceInfo;
	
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
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.AllianceJoin, null);
		if (controller == null)
		{
			controller = menuController as AllianceMenuController;
		}
		
		D.assert(allianceIdToShow > 0, "No alliance id set!");
		
		controller.pageToGoBackTo = controller.allyListPage;
		controller.closeButtonIsBackButton = true;
		
		// The cache only counts for the same id: cached info for alliance 12 with allianceIdToShow
		// 15 triggers a fetch.
		if (allianceInfo == null || allianceInfo.id != allianceIdToShow)
		{
			// -1 is the unset default, so the page logs a soft error and closes rather than
			// request it.
			if (allianceIdToShow == -1L)
			{
				D.Log("Alliance info is null, and we've got only default id(-1) for allianceIdToShow " + StackTraceUtility.ExtractStackTrace());
				FlurryEvent.LogSoftError("requesting_invalid_allianceinfo", null, null, null, null, null, null);
				controller.Close();
			}
			else
			{
				Services.GetAllianceInfo(Setup, allianceIdToShow, 0f);
			}
		}
		else
		{
			Setup(true, allianceInfo);
		}
	}
	
	private void OnHide()
	{
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.AllianceJoin, null);
		controller.pageToGoBackTo = null;
		controller.closeButtonIsBackButton = false;
	}
	
	private static Predicate<ServerUserListItem> rx;
	
	private void Setup(bool gotAllianceInfoSuccessfully, ServerAllianceVO allianceInfoIn)
	{
		if (!gotAllianceInfoSuccessfully)
		{
			ApocGUI.ErrorPopup("Oh Darn.", "We couldn't get the Alliance info, try again please.");
			return;
		}
		
		allianceInfo = allianceInfoIn;
		
		headlineLabel.text = allianceInfo.name != null ? allianceInfo.name.ToLower() : allianceInfo.id.ToString();
		playerList.Init(allianceInfo.memberData, false);

		// Once memberCount reaches the cap the button stays live but only shows a popup.
		if (allianceInfo.memberCount < EquipmentHelper.MAX_ALLIANCE_MEMBERS)
		{
			joinButton.Clicked = OnJoinButtonClicked;
		}
		else
		{
			joinButton.Clicked = OnJoinButtonIfFull;
		}
		
		dragPanel.ResetPosition();
	}
	
	private void OnJoinButtonIfFull(UIBasicButton button)
	{
		ApocGUI.ErrorPopup("full house", "This alliance is full. You're gonna have to wait for someone to keel over if you want in.");
	}
	
	private void OnJoinButtonClicked(UIBasicButton button)
	{
		if (Model.model.currentPlayer.IsInAlliance())
		{
			// The join is sent from inside the leave callback, so it goes out only after the leave
			// reply arrives; that reply's result is not inspected.
			Services.LeaveAlliance(obj => {
				Services.JoinAlliance(OnJoinCallFinished, allianceIdToShow);
			}
			);
		}
		else
		{
			Services.JoinAlliance(OnJoinCallFinished, allianceIdToShow);
		}
		
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.ALLIANCE_Join, (ItemStaticProperties)null);
		FlurryEvent.LogAllianceSelect(FlurryEvent.AllianceActionType.Join);
	}
	
	private void OnJoinCallFinished(bool wasSuccessful)
	{
		if (!wasSuccessful)
		{
			ApocGUI.ErrorPopup("Snap!", "We couldn't get you into this Alliance, please try again.");
			return;
		}
		
		Player player = Model.model.currentPlayer;
		FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.Join, player.allianceId.ToString(), 0, 0, player.allianceSpecialty, FlurryEvent.ResultType.Success);
		
		// After a join the specialization is set to the attack spec and sent to the server.
		Model.model.currentPlayer.allianceSpecialty = Model.hardcodedGUIDs.getAllianceSpecAttack().itemId;
		Services.SetSpecialization(null);
		
		// Pending invites from the alliance just joined are dropped.
		Model.model.currentPlayer.recentAllianceInvites.RemoveAll(suli => suli.allianceId == allianceIdToShow);
		controller.SwitchMenuPage(controller.homePage);
	}
}
