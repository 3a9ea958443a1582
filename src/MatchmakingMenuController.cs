/*
 * Runs the matchmaking menu: three tabbed pages (matches, hit list, history) share this
 * controller's player list and status label. It also carries a chosen opponent through to an
 * attack. Clicking a non-allied player disables further clicks, logs the choice, and one frame
 * later calls RequestAttack. RequestAttack asks Services to set up the attack and shows a loading
 * screen with a timeout. GotBackFromAttackRequest then either passes the returned user's game data
 * to LoadMapAndBeginAttack, which builds the remote Player, fills AttackState and moves to
 * staging, or calls failedToGetMatchmaking, which re-enables clicks and shows an error. A
 * newer-data error instead closes the menu and reloads home. attackWeAreSettingUp,
 * otherPlayerToGet and otherPlayerType carry the request between these steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchmakingMenuController : MenuController
{
    public enum Pages
    {
        Main,
        HitList,
        History
    }

    public MenuPage mainPage;
    public MenuPage hitListPage;
    public MenuPage historyPage;
    public GameObject tabParent;
    public GameObject background;
    public UI_PlayerList playerList;
    public UIBasicButton matchesTab;
    public UIBasicButton hitlistTab;
    public UIBasicButton historyTab;
    public UILabel dataStatusLabel;
    public UIBasicButton fbLoginButton;
    public List<GameObject> stuffToTurnOnWhenOpen;
    private bool initialized;

    /// <summary>
    /// Chooses the page that the next Show opens. Show falls back to mainPage only when no start
    /// page has been set.
    /// </summary>
    public void SetStartPage(Pages page)
    {
        switch (page)
        {
            case Pages.Main:
                startMenuPage = mainPage;
                break;
            case Pages.HitList:
                startMenuPage = hitListPage;
                break;
            case Pages.History:
                startMenuPage = historyPage;
                break;
        }
    }

    public override void Show(bool show)
    {
        // The default is set before base.Show runs, so a start page always exists when the menu
        // opens.
        if (startMenuPage == null)
        {
            startMenuPage = mainPage;
        }

        base.Show(show);

        // The tab labels are set once, on the first Show call, whether that call shows or hides
        // the menu.
        if(!initialized)
        {
            initialized = true;

            historyTab.Init("History", true, true);
            hitlistTab.Init("Hit List", true, true);
            matchesTab.Init("Matches", true, true);
        }

        if (show)
        {
            Model.model.save();

            foreach(GameObject stuffToEnable in stuffToTurnOnWhenOpen)
            {
                stuffToEnable.SetActive(true);   
            }

            // The list click handler is reassigned on every open, because a click on an opponent
            // clears it.
            playerList.ListItemClicked = OnMatchmakingButtonClicked;

            historyTab.Clicked = OnHistoryTab;
            hitlistTab.Clicked = OnHitListTab;
            matchesTab.Clicked = OnMatchesTab;

            // When the development setting is on, the login button stays hidden. Otherwise it is
            // shown only to players who have never logged in to Facebook.
            if (DevelopmentSettings.getConfigurationBooleanSetting("suppressFacebookLogin"))
            {
                fbLoginButton.Show(false);
            }
            else
            {
                fbLoginButton.Show(!Model.model.currentPlayer.userHasLoggedIntoFBEver);
                fbLoginButton.Clicked = OnFBLoginButton;
            }

        }
        else
        {
            // Closing stops any loading screen, then clears and drops an attack setup still in
            // progress.
            ApocGUI.StopLoading();
            if (attackWeAreSettingUp != null)
            {
                attackWeAreSettingUp.clear();
                attackWeAreSettingUp = null;
            }
        }
    }

    /// <summary>
    /// The button is hidden while login runs and comes back only if the server login reports
    /// failure.
    /// </summary>
    void OnFBLoginButton(UIBasicButton obj)
    {
        fbLoginButton.Show(false);
        Debug.Log("OnFBLoginButton");
        Services.serverFBLoginCallReturnAfterFBLogin((success) => {
            fbLoginButton.Show(!success);
        });
    }

    public override void Close ()
    {
        base.Close();
    }

    void OnMatchesTab(UIBasicButton obj)
    {
        FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MATCHMAKING_Main, null);
        SwitchMenuPage(mainPage);
    }
    void OnHitListTab(UIBasicButton obj)
    {
        FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MATCHMAKING_HitList, null);
        SwitchMenuPage(hitListPage);
    }
    void OnHistoryTab(UIBasicButton obj)
    {
        FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MATCHMAKING_History, null);
        SwitchMenuPage(historyPage);
    }

    /// <summary>
    /// Exactly one of the three tabs ends up highlighted: the one passed in.
    /// </summary>
    void SelectTab(UIBasicButton button)
    {
        HighlightTabButton(matchesTab, matchesTab == button);
        HighlightTabButton(hitlistTab, hitlistTab == button);
        HighlightTabButton(historyTab, historyTab == button);
    }

    /// <summary>
    /// The selected tab is made non-interactive. One frame later its sprite is set to
    /// pressedSprite, while the other tabs get normalSprite.
    /// </summary>
    void HighlightTabButton(UIBasicButton button, bool highlight)
    {
        button.EnableInteraction(!highlight);
        SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => {
            button.GetComponent<UIImageButton>().target.spriteName = highlight ? button.GetComponent<UIImageButton>().pressedSprite : button.GetComponent<UIImageButton>().normalSprite;
        });
    }

    /// <summary>
    /// The tabs are synced before the base switch. A page other than the three known ones leaves
    /// the tab highlights as they were.
    /// </summary>
    public override void SwitchMenuPage(MenuPage page)
    {
        if (page == mainPage)
        {
            SelectTab(matchesTab);
        }
        else if (page == hitListPage)
        {
            SelectTab(hitlistTab);
        }
        else if (page == historyPage)
        {
            SelectTab(historyTab);
        }

        base.SwitchMenuPage(page);
    }


    private AttackOtherUserServiceInstance attackWeAreSettingUp;
    private ServerUserObject otherPlayerToGet;
    private Player.Type otherPlayerType;
    /// <summary>
    /// Used both as the service call's wait time and as the loading screen's timeout.
    /// </summary>
    private float timeToWaitOnCall = 20.0f; // seconds

    private void OnMatchmakingButtonClicked(UI_PlayerListItem button)
    {
        InputManager.Instance.PopBackButtonAction(OnBackButton);

        // Allies get a popup and the list stays clickable.
        if (button.playerInfo.isAlly)
        {
            ApocGUI.ErrorPopup("friendly fire", "This player is friendly. For now, at least. Attack someone else!");
        }
        else
        {
            // List clicks stay off until failedToGetMatchmaking or the next Show restores them, so
            // a second opponent can't be requested meanwhile.
            playerList.ListItemClicked = null;
            FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MATCHMAKING_SelectOpponent, null);

            // This is nullable so that a player type outside the four cases logs a soft error
            // instead of a button event.
            FlurryEvent.ButtonEvent? attackType = null;
            otherPlayerType = button.playerInfo.playerType;
            switch (button.playerInfo.playerType)
            {
                case Player.Type.Human:
                    attackType = FlurryEvent.ButtonEvent.MATCHMAKING_SelectMMPlayer;
                    break;
                case Player.Type.FBFriend:
                    attackType = FlurryEvent.ButtonEvent.MATCHMAKING_SelectFBFriend;
                    break;
                case Player.Type.NPC:
                    attackType = FlurryEvent.ButtonEvent.MATCHMAKING_SelectNPC;
                    break;
                case Player.Type.Tutorial:
                    attackType = FlurryEvent.ButtonEvent.MATCHMAKING_SelectTutorial;
                    break;
            }

            if (attackType == null)
            {
                FlurryEvent.LogSoftError("attacked_unknown_player_type");
            }
            else
            {
                FlurryEvent.LogButtonPress(attackType.Value,button.playerInfo.userId.ToString(),true);
            }

            // The attack request runs one frame later; otherPlayerType is already stored for
            // LoadMapAndBeginAttack.
            SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(
                () => {
                    RequestAttack(button.playerInfo.userId);
                });
        }
    }

    /// <summary>
    /// When called directly rather than from a list click, otherPlayerType keeps the last clicked
    /// player's type unless forceHumanPlayerType is set.
    /// </summary>
    public void RequestAttack(long userID, bool forceHumanPlayerType = false)
    {
        if (forceHumanPlayerType)
        {
            otherPlayerType = Player.Type.Human;
        }
        enabled = true; // Hack to get around the menu controller destroying itself instead of just hiding.

        // The returned instance is kept so GotBackFromAttackRequest can read its returned user
        // object and error state.
        attackWeAreSettingUp = Services.setupAttack(GotBackFromAttackRequest, userID, timeToWaitOnCall);
        Warning.Log("user id we are trying to get: " + userID);
        // If no answer arrives within timeToWaitOnCall seconds, the timeout runs the same failure
        // path with a generic message.
        ApocGUI.StartLoading("Approaching Enemy Base...", new LoadingTimeout(timeToWaitOnCall, "Timed out", () =>
            {
                failedToGetMatchmaking("failed to get matchmaking");
            }));
    }

    void GotBackFromAttackRequest(bool success)
    {
        ApocGUI.StopLoading();
        if (success)
        {
            // On success the service's returned user object becomes the opponent whose game data
            // ReadyToAttack loads.
            otherPlayerToGet = attackWeAreSettingUp.userObjectToReturn;
            ReadyToAttack();
        }
        else
        {
            // With no setup instance there is nothing to inspect, so a fixed error text is shown.
            if (attackWeAreSettingUp == null)
            {
                failedToGetMatchmaking("Unknwon error ___3");
                return;
            }

            // When the server holds newer data, the menu closes and the game passes through
            // LoadGUIState to HomeState one frame later. An error code, if present, becomes the
            // popup text; otherwise "unknown error" is shown.
            if (attackWeAreSettingUp.wasServerHadNewerDataError)
            {
                playerList.ListItemClicked = null;
                Close();

                LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
                State.setState(LoadGUIState.instance, null, false, true);

                SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() =>
                {
                    State.setState(HomeState.instance, null, false, false);
                });
            }
            else if (attackWeAreSettingUp.errorCode != null)
            {
                //let the real services class handle this higher level error
                failedToGetMatchmaking(attackWeAreSettingUp.errorCode);
            }
            else failedToGetMatchmaking("unknown error");
        }
    }

	/// <summary>
	/// The text passed in becomes the popup body. The menu is closed only when BaseAttackedState is
	/// active.
	/// </summary>
	void failedToGetMatchmaking(string waitText)
	{
        ApocGUI.StopLoading();
        if (attackWeAreSettingUp != null)
        {
            attackWeAreSettingUp.clear();
        }
        playerList.ListItemClicked = OnMatchmakingButtonClicked;
		ApocGUI.ErrorPopup("Oh Snap!", waitText);
        if (State.stateIsActiveAsLeafOrBranch(BaseAttackedState.instance))
        {
            Close();
        }
    }

    void ReadyToAttack()
    {
        ApocGUI.StopLoading();
        // Without a returned user object there is no map to load, so the error is logged and the
        // game goes home.
        if (otherPlayerToGet != null)
		{
            LoadMapAndBeginAttack(otherPlayerToGet.game_data.data);
        }
		else
		{
			Error.Log("ReadyToAttack: Player data is null.");
			Close();
			State.setState(HomeState.instance, null, true, false);
		}
	}

    /// <summary>
    /// Public, so a caller can pass raw player JSON. If otherPlayerToGet is null, the name falls
    /// back to "Dirtbag Camp" with no picture.
    /// </summary>
    public void LoadMapAndBeginAttack(string playerJson)
    {
        Player remotePlayer = Player.newPlayerFromJson(playerJson);
        remotePlayer.playerType = otherPlayerType;

        if (otherPlayerToGet != null)
        {            
            // An empty server name falls back to the remote player's numeric ID, for example
            // "12345".
            AttackState.instance.userNameWeAreAttacking = string.IsNullOrEmpty(otherPlayerToGet.game_data.name) ? remotePlayer.playerID.ToString() : otherPlayerToGet.game_data.name;
            if (string.IsNullOrEmpty(otherPlayerToGet.game_data.pictureUrl))
            {
                AttackState.instance.pictureUrl = null;
            }
            else
            {
                AttackState.instance.pictureUrl = otherPlayerToGet.game_data.pictureUrl;

				PictureUrlManager.GetInstance().onPictureUrlEncountered(AttackState.instance.pictureUrl);
            }
        }
        else
        {
            AttackState.instance.userNameWeAreAttacking = "Dirtbag Camp";
            AttackState.instance.pictureUrl = null;
        }

        AttackState.instance.userWeAreAttacking = remotePlayer;

        // Alliance bonuses are computed only when the remote player has them enabled and the
        // server object supplying alliance_bonus exists.
        if (remotePlayer.allianceSpecialtyEnabled && otherPlayerToGet != null)
        {
            EquipmentHelper.CalculateAllianceSpec(ref remotePlayer.AllianceSpecCalculated, otherPlayerToGet.alliance_bonus);
        }

        // The attack map parameters are set before GoToStagingState, which moves on to the attack.
        LoadMapState.LoadMapStateParameters.SetAttackParameters(remotePlayer.itemInstances, remotePlayer.terrainParameters, remotePlayer.activeEquipment);
        HomeState.instance.GoToStagingState();
    }
}
