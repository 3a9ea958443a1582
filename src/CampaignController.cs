/*
 * Lists the NPC opponents from the long mission curve as a campaign menu and starts an attack on
 * the one the player picks. Show(true) fills the list and wires the click handler. A valid click
 * detaches that handler, waits a frame and calls RequestAttack. Its server callback,
 * GotBackFromAttackRequest, either goes through ReadyToAttack into LoadMapAndBeginAttack or ends
 * in failedToGetMatchmaking, which puts the handler back. attackWeAreSettingUp, otherPlayerToGet
 * and otherPlayerType carry the pending request, the returned opponent and its chosen type between
 * these steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class CampaignController : GUIController {

  public string			titleText;
  public Texture		backgroundTexture;
  public UI_PlayerList playerList;
  public UIBasicButton	closeButton;
  public bool debugUnlockAllNPCs;
  private AttackOtherUserServiceInstance attackWeAreSettingUp;
  private ServerUserObject				otherPlayerToGet;
  private Player.Type otherPlayerType;

  public override void Show(bool show) {
    base.Show(show);
    
    MenuBackground.Show(show, backgroundTexture);

    // The resource HUD is hidden while this menu is up and shown again when it is hidden.
    var hudController = GUIControllers.GetController<ResourceHUDController>();
    if (hudController != null) {
      hudController.Show(!show);   
    }
    if(show){
      // The back button closes the menu; the same delegate is popped on hide so pushes and pops
      // stay paired.
      InputManager.Instance.PushBackButtonAction(this.Close);
      
      MenuBackground.SetTitleText(titleText);
      this.PopulateList();
      this.playerList.ListItemClicked = this.OnListItemClicked;
    }
    else {
      InputManager.Instance.PopBackButtonAction(this.Close);
      
      MenuBackground.HideTitleText();
      this.playerList.ListItemClicked = null;
    }

    if (closeButton != null) {
      closeButton.Show(show);
      if (show) {
        closeButton.Clicked = OnCloseButton;
      }
    }
  }
  
  public void Close()
  {
    // Only an active menu runs Show(false), so a repeated Close does not pop the back action or
    // toggle the HUD a second time.
    if(this.gameObject.activeInHierarchy)
      Show(false);
  }
  
  void OnCloseButton(UIBasicButton button) 
  {
    Close();
  }
  
  /// <summary>
  /// Orders list items by ascending level, and equal levels compare as equal.
  /// </summary>
  private static int CompareServerUserListItems(ServerUserListItem a, ServerUserListItem b) {
    if (a.level < b.level) {
      return -1;
    } else if (a.level > b.level) {
      return 1;
    }
    return 0;
  }

	private void PopulateList() {
    List<ServerUserListItem> matchList = new List<ServerUserListItem>();

    this.PopulateListWithMissionNPCs(ref matchList);

    if (this.playerList != null) {
      this.playerList.gameObject.SetActive(true);
      this.playerList.Init(matchList, false);
      this.playerList.GetComponent<UIDraggablePanel>().ResetPosition();
    }
  }

  private void PopulateListWithMissionNPCs(ref List<ServerUserListItem> matchList) {
    var npcs = MissionSystem.GetMissionCurve(MissionType.Long).linearMissions;
    // Once this is set, every later NPC battle is added as locked, while the first NPC battle in
    // the curve is always added unlocked.
    bool npcLocked = false;

    for (int i=0; i<npcs.Count; i++) {
      var mission = npcs[i];
      if (!mission.npcBattle) {
        continue;
      }

      var item = new ServerUserListItem() {
        userId        = mission.npcUserID,
        name          = mission.npcUserName,
        allianceName  = mission.npcAllianceName,
        level         = mission.npcLevel,
        playerType		= Player.Type.NPC,
        npcUnlocked		= !npcLocked
      };

      // In debug builds the inspector flag marks every entry unlocked, whatever the chain below
      // decides.
      if (Debug.isDebugBuild && this.debugUnlockAllNPCs) {
        item.npcUnlocked = true;
      }

      matchList.Add(item);

      // Each unlocked NPC below 50 percent completion locks all NPCs after it. Example: with A at
      // 80 and B at 30, A and B are unlocked and C onward are locked.
      if (!npcLocked) {
        var percentComplete = Model.model.currentPlayer.getPercentCompleteOfNPC(mission.npcUserID);
        if (percentComplete < 50) {
          npcLocked = true;
        }
      }
    }
  }

  void OnListItemClicked(UI_PlayerListItem button)
  {
    // Locked entries ignore clicks.
    if (!button.playerInfo.npcUnlocked) {
      return;
    }

    var tutorialMission = MissionSystem.GetActiveMission(MissionType.Tutorial);
    if (tutorialMission != null) {
      // don't launch missions that are disabled
      foreach (var exec in tutorialMission.executeIntro) {
        // An active tutorial mission can block one specific NPC through a DisableNPC intro
        // command.
        if (exec.command == MissionExecute.Command.DisableNPC && exec.npc_id == button.playerInfo.userId) {
          return;
        }
      }
    }


    // Detaching the handler keeps further clicks from starting a second request;
    // failedToGetMatchmaking reattaches it.
    this.playerList.ListItemClicked = null;
    this.otherPlayerType = button.playerInfo.playerType;
    FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MATCHMAKING_SelectNPC, button.playerInfo.userId.ToString(), true);
    
    // The request is sent one frame later rather than inside the click callback.
    SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => {
      RequestAttack(button.playerInfo.userId);
    });
  }
	
	public void RequestAttack(long userID, bool forceHumanPlayerType = false)
	{
		base.enabled = true;
		// The same 20 second value is both the service wait and the loading screen timeout, and
		// the timeout path reports failure the same way a failed callback does.
		attackWeAreSettingUp= Services.setupAttack(GotBackFromAttackRequest,userID,timeToWaitOnCall);
		Warning.Log("user id we are trying to get: "+userID);
		ApocGUI.StartLoading("Approaching Enemy Base...", 
			new LoadingTimeout(timeToWaitOnCall, "Timed out", () => {
				failedToGetMatchmaking("failed to get matchmaking");
			}));
		
	}

	private float timeToWaitOnCall = 20f;
	
	private void GotBackFromAttackRequest(bool success)
	{
		ApocGUI.StopLoading();
		
		if (success) {
			otherPlayerToGet = attackWeAreSettingUp.userObjectToReturn;
			ReadyToAttack();
		} else {
			if (attackWeAreSettingUp == null) {
				failedToGetMatchmaking("Unknwon error ___3");
			}
			else {
				// When the server holds newer data, the menu closes and the game goes to the
				// loading state, then to home on the next frame, instead of showing an error.
				if (attackWeAreSettingUp.wasServerHadNewerDataError) {
					this.playerList.ListItemClicked = null;

					Close();
					State.setState(LoadGUIState.instance, null, false, true);
					SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => {
						State.setState(HomeState.instance);
					});
					return;
				}
				// The service's error code becomes the popup text when there is one.
				if (attackWeAreSettingUp.errorCode != null) {
					failedToGetMatchmaking(attackWeAreSettingUp.errorCode);
				} else {
					failedToGetMatchmaking("unknown error");
				}
			}
		}
	
	}
	
	private void failedToGetMatchmaking(string waitText)
	{
		ApocGUI.StopLoading();
		// Clearing the request lets a later click start fresh.
		if (attackWeAreSettingUp != null) {
			attackWeAreSettingUp.clear();
		}
		this.playerList.ListItemClicked = this.OnListItemClicked;
		ApocGUI.ErrorPopup("Oh Snap!",waitText);
    // When the base-attacked state is active, the menu closes after the error instead of staying
    // open for another pick.
    if (State.stateIsActiveAsLeafOrBranch(BaseAttackedState.instance)) {
      this.Close();
    }
	}
	
	
	void ReadyToAttack()
	{
		ApocGUI.StopLoading();
		if (otherPlayerToGet != null) {
			LoadMapAndBeginAttack(otherPlayerToGet.game_data.data);
		} else {
			Error.Log("ReadyToAttack: Player data is null.");
      this.Close();
			State.setState(HomeState.instance, null, true, false);
		}
	}

	public void LoadMapAndBeginAttack(string playerJson) {

		// The type chosen from the list replaces whatever type the JSON holds.
		Player playerToLoad = Player.newPlayerFromJson(playerJson);
		playerToLoad.playerType = otherPlayerType;
		
		if (otherPlayerToGet != null) {
			// Falls back to the numeric player ID when the server sends no name.
			AttackState.instance.userNameWeAreAttacking = (string.IsNullOrEmpty(otherPlayerToGet.game_data.name) ? playerToLoad.playerID.ToString() : otherPlayerToGet.game_data.name);
			if (string.IsNullOrEmpty(otherPlayerToGet.game_data.pictureUrl)) {
				AttackState.instance.pictureUrl = null;
			} else {
				AttackState.instance.pictureUrl = this.otherPlayerToGet.game_data.pictureUrl;
				PictureUrlManager.GetInstance().onPictureUrlEncountered(AttackState.instance.pictureUrl);
			}
		} else {
			// Without a server user object, a fixed camp name is shown and no picture.
			AttackState.instance.userNameWeAreAttacking = "Dirtbag Camp";
			AttackState.instance.pictureUrl = null;
		}
		AttackState.instance.userWeAreAttacking = playerToLoad;

		if (playerToLoad.allianceSpecialtyEnabled && otherPlayerToGet != null) {
			// Alliance bonuses come from the server object, so they are computed only when that
			// object exists and the player has alliance specialty enabled.
			EquipmentHelper.CalculateAllianceSpec(ref playerToLoad.AllianceSpecCalculated, otherPlayerToGet.alliance_bonus);
		}

		// The opponent's items, terrain and equipment are handed to the map loader before moving
		// to staging.
		LoadMapState.LoadMapStateParameters.SetAttackParameters(playerToLoad.itemInstances, playerToLoad.terrainParameters, playerToLoad.activeEquipment);
		HomeState.instance.GoToStagingState();

		if (otherPlayerType == Player.Type.NPC && MissionSystem.isTutorialComplete) {
			var longMission = MissionSystem.GetActiveMission(MissionType.Long);
			// A shout-out appears only after the tutorial, only for an NPC attack that matches the
			// active long mission, and only if its first dialog entry has text.
			if (longMission != null && longMission.npcUserID == playerToLoad.playerID && longMission.dialogDetails != null && longMission.dialogDetails.Length > 0 && !string.IsNullOrEmpty(longMission.dialogDetails[0].dialogText)) {
			  ApocGUI.LargeShoutOut(longMission.dialogDetails[0].dialogText, 
									longMission.dialogDetails[0].titleText,
									longMission.dialogDetails[0].largeDisplay,
                    longMission.reward);
			}
		}
	}

}
