using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Lists possible allies from the server, plus up to 10 Facebook friends when the player is already
/// in an alliance, and routes a click to invite, view or create.
/// </summary>
public class AllianceMenu_AllyListPage : MenuPage {
	// Controls
	public UI_PlayerList playerList;
	public UIBasicButton inviteButton;
    public UIBasicButton fbLoginButton;
	public UILabel statusLabel;
	
	// Data
	public const int ALLIANCE_ID_OF_FACEBOOK_USERS = -2;
    List<ServerUserListItem> playerDataToDisplay;
    /// <summary>
    /// Stays null until friends arrive, so SetUpPlayerList can tell "not loaded yet" apart from
    /// "none left".
    /// </summary>
    List<ServerUserListItem> fbFriends = null;
	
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
		
		// Reassigned on every show rather than added to, so repeated shows never stack handlers.
		inviteButton.Clicked = (obj)=>{
				controller.SwitchMenuPage(controller.invitePage);
			};
		
		// When already allied, the close button acts as back and returns to the home page; OnHide
		// clears the flag again.
		if(Model.model.currentPlayer.IsInAlliance()){
			controller.pageToGoBackTo = controller.homePage;
			controller.closeButtonIsBackButton = true;		
		}
		
		playerList.gameObject.SetActive(false);
		statusLabel.gameObject.SetActive(true);
		statusLabel.text = "Getting ally list...";
        
        // Fetched a frame later so the status label and hidden list are drawn before the request
        // starts.
        SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback (GetServerAllyList);

        if (DevelopmentSettings.getConfigurationBooleanSetting ("suppressFacebookLogin")) {
            fbLoginButton.Show(false);
        } else {

            fbLoginButton.Show (!Model.model.currentPlayer.userHasLoggedIntoFBEver);
            fbLoginButton.Clicked = OnFBLoginButton;
            // The upsell is also deferred a frame; accepting it refetches the ally list and hides
            // the login button.
            SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback (delegate () {
                FBUpsell.doFBUpsell ("Please log in to facebook to team up with your friends!", delegate(bool accepted) {
                    if (accepted) {
                        GetServerAllyList ();
                        fbLoginButton.Show (false);
                    }
                });
            });
        }
		
	}

    void OnFBLoginButton (UIBasicButton obj) {
        fbLoginButton.Show(false);
        Debug.Log ("OnFBLoginButton");
        // The button is hidden while the login is in flight and only reappears if the login fails.
        Services.serverFBLoginCallReturnAfterFBLogin (delegate(bool success) {

            fbLoginButton.Show(!success);
        });
    }
	
	void OnHide(){
		controller.closeButtonIsBackButton = false;
	}

	/// <summary>
	/// Called after a fetch error, so the player is never left on an empty list page.
	/// </summary>
	void OnAcknowledgedFailure(){
		// If we're in an alliance go back to the alliance home page,
		// otherwise close this menu :)
		if(Model.model.currentPlayer.IsInAlliance()){
			controller.SwitchMenuPage(controller.homePage);
		}
		else{
			controller.Close();
		}
	}
	
	void GetServerAllyList(){
		Services.GetAllyList(OnGotAllyListFromServer);
	}

	/// <summary>
	/// On failure the cached list stays as it was and the page is left; a null list on success
	/// keeps the old cache.
	/// </summary>
	void OnGotAllyListFromServer(bool wasSuccessful, ServerAllyListContainerVO returnedAllyList){
		if(!wasSuccessful){
			ApocGUI.ErrorPopup("Oh Dear", "We couldn't get allies at this time.");
			OnAcknowledgedFailure();
			return;
		}

        if (returnedAllyList != null) {
            Model.model.cachedAllyList = returnedAllyList;
        }

        TestFlightUnity.PassCheckpoint("Ally List");
        SetUpPlayerList();
	}

    /// <summary>
    /// Failures are only logged, so the server ally list still shows without friends.
    /// </summary>
    public void FBFriendsCallFinished (bool success, List<FBFriend> friends) {
        if (!success) {
            D.Log("Did not successfully get fb friends for alliance list");
            return;
        }
        
        D.Log("Got successfully fb friends for alliance list");
        
        TestFlightUnity.PassCheckpoint("Facebook Friends");
        
        if (friends != null) {
            List<ServerUserListItem> friendSUIList = FBFriendListToSUIList(friends);
            
            // Any exception while merging friends is reported as a soft error instead of breaking
            // the callback.
            try {
                GotFBFriends (friendSUIList);
            } catch (Exception e) {
                FlurryEvent.LogSoftError("fb_friends_error", e.Message);
            }
        }
    }

    /// fills the target list with new ServerUserListItems for the passed fbFriendsToCreate list
    List<ServerUserListItem> FBFriendListToSUIList(List<FBFriend> fbFriendsToCreate) {
        // Null entries are skipped, so the result can be shorter than the input.
        List<ServerUserListItem> targetSuiList = new List<ServerUserListItem>();

        //this should be done in the current players alliance creation flow, so there maybe many players in these lists with out allainces which shouldn't be the case but lalez
        //lets initialise the fb friend thingys to display on the alliance list
        foreach (FBFriend fb in fbFriendsToCreate) {
            if (fb == null) {
                continue;
            }

            ServerUserListItem suli = new ServerUserListItem();

            suli.userId = 0;
            // An id that does not parse as a long is logged and the row is still added with userId
            // 0.
            if ( ! long.TryParse(fb.id, out suli.userId.Current)) {
                Error.Log("Failed to convert fb's data format to a long id fb returned id: "+fb.id);
                FlurryEvent.LogSoftError("fb_data_error", "Failed to convert fb's data format to a long id fb returned id: " + fb.id);
            } else {
                suli.userId = long.Parse(fb.id);
            }
            
            if (!string.IsNullOrEmpty(fb.name)) {
                suli.name = fb.name;
            } else {
                suli.name = "Facebook friend"; //you should have a name and if you do this could crash
                FlurryEvent.LogSoftError("fb_friend_has_null_name");
            }
            
            // Friend rows get placeholder values: attack spec, inactive, level 1, no alliance
            // name.
            suli.spec = Model.hardcodedGUIDs.getAllianceSpecAttack().itemId;
            suli.specActive = false;
            suli.level = 1;
            
            suli.allianceName = string.Empty;
            suli.allianceId = (long)AllianceMenu_AllyListPage.ALLIANCE_ID_OF_FACEBOOK_USERS;
            
            targetSuiList.Add(suli);
        }

        return targetSuiList;
    }

    /// Checks if the passed idem is fb, in as far as you can. its not, however, able to check if the user is in the apocstars list above
    bool serverUserListItemIsFromFB(ServerUserListItem suli) {
        // Only the sentinel alliance id marks a Facebook row; a server player can never be matched
        // here.
        return suli.allianceId == (long)AllianceMenu_AllyListPage.ALLIANCE_ID_OF_FACEBOOK_USERS;
    }

    void GotFBFriends (List<ServerUserListItem> retrievedFriends) {
        //final step of getting fb friends, just need to remove ones already listed at the top and conversion to ServerUserListItem
        if (retrievedFriends == null) {
            return;
        }

        D.Log("GotFBFriends count: " + retrievedFriends.Count);
        Debug.Log("GotFBFriends count: " + retrievedFriends.Count);

        PictureUrlManager pictureUrlManager = PictureUrlManager.GetInstance();
        fbFriends = new List<ServerUserListItem>();
        foreach (ServerUserListItem suli in retrievedFriends) {
            D.Log("adding a facebook friend sui: "+suli.name);
            bool isDuplicate = false;
            // Duplicates are detected by display name only, so two different friends with the same
            // name collapse into one row.
            foreach (ServerUserListItem existingFBFriendSUI in fbFriends) {
                if (existingFBFriendSUI == null || existingFBFriendSUI.name == null) {
                    continue;
                }
                if (existingFBFriendSUI.name == suli.name) {
                    isDuplicate = true;
                    break;
                }
            }
            
            if (isDuplicate) {
                continue; // this duplicate check is probably not good enough but w/e a good start
            }
            fbFriends.Add(suli);
            
            pictureUrlManager.onPictureUrlEncountered(suli.pictureUrl);
        }

        //after we have trimmed the friends we want to cap it to some amount
        int capAmount = 10;
        // Keeps only the first 10 after de-duplication; for example 25 unique friends become rows
        // 0 to 9.
        if (fbFriends.Count > capAmount) {
            int countBefore = fbFriends.Count;
            fbFriends.RemoveRange(capAmount, fbFriends.Count - capAmount);
            D.Log ("trimmed fb friends to show to : "+fbFriends.Count+" from: "+countBefore);
        }
        
        if (Debug.isDebugBuild) {
            Debug.Log ("Raw input : "+retrievedFriends.JsonSerialize());
            Debug.Log ("FB FRIENDS list raw: "+fbFriends.JsonSerialize());
        }

        //if we already populated the list with players from our server, then refresh it, otherwise the fb friends data will be added when the player list is set up
        if (playerDataToDisplay != null) {
            SetUpPlayerList();
        }
        
        //the ui list will sort it self out but we need to add the items from above to the data on the list
    }

	/// <summary>
	/// Rebuilds the whole list each call; order is friends, then unallied, then allied, then
	/// Facebook rows.
	/// </summary>
	void SetUpPlayerList(){
		Spam.Log("SetUpPlayerList");
		playerList.gameObject.SetActive(true);
		
        playerDataToDisplay = new List<ServerUserListItem>();
        playerDataToDisplay.AddRange(Model.model.cachedAllyList.friendPlayers);
        playerDataToDisplay.AddRange(Model.model.cachedAllyList.unalliedPlayers);
        playerDataToDisplay.AddRange(Model.model.cachedAllyList.alliedPlayers);
        
        // Facebook rows are only added for players already in an alliance, since only they can
        // send alliance invites.
        if (Model.model.currentPlayer.IsInAlliance()) {
            if (fbFriends != null) {
                playerDataToDisplay.AddRange(fbFriends);
            } else {
                fbFriends = new List<ServerUserListItem>(); //if we don't have any friends left just make sure that the facebook list is not null
            }
        }
		
        Util.FilterPlayerList(ref playerDataToDisplay);

        // An empty result leaves the status label visible with the message and the list stays
        // active but uninitialised.
        if(playerDataToDisplay.Count == 0){
			statusLabel.text = "We couldn't find you any potential allies. Maybe they all ran away?";
			return;
		}
        
		statusLabel.gameObject.SetActive(false);
		
		
		playerList.Init(playerDataToDisplay, true);
		playerList.ListItemClicked = OnAllyListItemClicked;
		
		playerList.GetComponent<UIDraggablePanel>().ResetPosition();
	}
	
	void OnAllyListItemClicked(UI_PlayerListItem item){
		Spam.Log("OnAllyListItemClicked");
		Spam.Log("Clicked item for userId: " + item.playerInfo.userId + " who is in alliance: " + item.playerInfo.allianceId);
		
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.ALLIANCE_Select);
		
        //you should also check if the player is int he list for apoc stars who is not in the current players alliance
        //but there is know way i can see how to do that
        //if fb player
        if (serverUserListItemIsFromFB (item.playerInfo)) {
            
            //its facebook
            //if logged in show fb invite, if not upsell then show
            
            Debug.LogError(item.playerInfo.JsonSerialize());
            
            Services.SendFBRequestToUser((long)item.playerInfo.userId, "Join my alliance in Apoc Wars!");
            
            ApocGUI.DialogBox(new DialogBoxConfig() {
                bodyText = "Sent an Invite!",
                titleText = "Sent",
                
                button1Enabled = true,
                button1Text = "Ok",
                
                onReadyCallback = (box)=>{
                    box.Button1Clicked = b=>{ box.Close(); };
                },
            });
            
            return;
        }
		
		// Order matters: being in an alliance wins over the clicked player's alliance; allianceId
		// 0 means the clicked player is unallied.
		if(Model.model.currentPlayer.IsInAlliance()){
			// Invite this user to the player's alliance
			InvitePlayerToYourAlliance(item.playerInfo);
		}
		else if(item.playerInfo.allianceId != 0){
			// Let the player view this player's alliance
			ViewAlliedPlayerAlliance(item.playerInfo.allianceId);
		}
		else{
			// This player doesn't have an alliance, so ask to make one!
			AskToCreateAlliance(item.playerInfo);
		}
	}
	
	void InvitePlayerToYourAlliance(ServerUserListItem playerInfo){
		FlurryEvent.LogAllianceSelect(FlurryEvent.AllianceActionType.Invite);
		
		// Seconds before the loading screen gives up with the timeout message.
		const float Timeout = 10.0f;
		
		// Falls back to the user id when the player has no name.
		var loadingMessage = string.Format("Inviting {0} to your alliance...", string.IsNullOrEmpty(playerInfo.name) ? playerInfo.userId.ToString() : playerInfo.name);
		var timeoutMessage = "Timed out sending invitation.";
		
		ApocGUI.StartLoading(loadingMessage, new LoadingTimeout(Timeout, timeoutMessage));
		Services.InviteUserToAlliance(OnInvitePlayer, playerInfo.userId);
	}

	void OnInvitePlayer(bool success){
		ApocGUI.StopLoading();

		var player = Model.model.currentPlayer;

		if(!success){
			FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.Invite, player.allianceId.ToString(), 0, 0, player.allianceSpecialty, FlurryEvent.ResultType.Fail);
			
			ApocGUI.ErrorPopup("Hrmmmm...", "Sorry, we can't invite that player right now.");
		}
		else{
			ApocGUI.ErrorPopup("Invite Sent", "We sent them an invite!");

			FlurryEvent.LogAllianceResult(FlurryEvent.AllianceActionType.Invite, player.allianceId.ToString(), 0, 0, player.allianceSpecialty, FlurryEvent.ResultType.Success);
		}
	}
	
	/// <summary>
	/// Passes the id through a static field that the target page reads when shown.
	/// </summary>
	void ViewAlliedPlayerAlliance(long allianceIdToView){
		AllianceMenu_ViewOtherAlliancePage.allianceIdToShow = allianceIdToView;
		controller.SwitchMenuPage(controller.viewOtherAlliancePage);
	}
	
	/// <summary>
	/// Hands the chosen player to the create page through its static field before switching.
	/// </summary>
	void AskToCreateAlliance(ServerUserListItem playerToAllyWith){
		AllianceMenu_CreatePage.playerToAllyWith = playerToAllyWith;
		controller.SwitchMenuPage(controller.createPage);
	}
}
