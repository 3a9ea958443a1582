/*
 * Settings menu that, each time it is shown, loads the notification and taunt toggles from their
 * stored values, fills the player ID and build labels, and wires the support, forum and tutorial
 * buttons; the tutorial buttons appear only while the tutorial is incomplete. Showing or hiding
 * also toggles a companion button controller and logs the page view.
 */
using UnityEngine;
using Debug = Studios.StrategyZ.Assertions.Debug;
/// <summary>
/// Contains the UI events for the settings/preferences menu page.
/// </summary>
public class SettingsMenuController : MenuController
{
	public UICheckbox buildingNotificationToggle;
	public UICheckbox tauntToggle;
	public UIBasicButton supportButton;
	public UIBasicButton forumButton;
	public UILabel playerID;
	public UILabel buildNumber;
	public UIBasicButton tutorialOkayButton; // Used to allow the player to go back to the tutorial menu.
    public UIBasicButton tutorialSkipButton; // Allows the player to opt-out of the tutorial permanently.
	public override void Show(bool show)
	{
		base.Show(show);
		// Button handlers are assigned, not added, so repeated shows do not stack them.
		if (show) {
			buildingNotificationToggle.isChecked = SimpleContractInstanceHandler.notifyOnBuildComplete;
			tauntToggle.isChecked = Model.model.currentPlayer.enableTaunts;
			playerID.text = "User ID: " + Model.model.currentPlayer.playerID;
			buildNumber.text = "Build: " + DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.BUNDLE_VERSION);
			supportButton.Clicked = HandleSupportButtonClicked;
			forumButton.Clicked = HandleForumButtonClicked;
			tutorialOkayButton.gameObject.SetActive(!MissionSystem.isTutorialComplete);
			tutorialOkayButton.Clicked = HandleTutorialOkayButton;
			tutorialSkipButton.gameObject.SetActive(!MissionSystem.isTutorialComplete);
			tutorialSkipButton.Clicked = HandleTutorialSkipButton;
		}
		if (show)
		{
			FlurryEvent.LogPageViewBegin( FlurryEvent.PageType.Settings );
		}
		else
		{
			FlurryEvent.LogPageViewEnd( FlurryEvent.PageType.Settings );
		}
        // The companion button controller follows this menu's visibility both when showing and
        // when hiding.
        GUIControllers.GetController<MobageButtonController>().Show(show);
	}

	private void HandleTutorialSkipButton(UIBasicButton obj)
	{
		ApocGUI.Notification("You opted-out of the tutorial!");
		// The skip button hides itself at once so the skip is not offered again in this view.
		tutorialSkipButton.gameObject.SetActive(false);
		MissionSystem.SkipEntireTutorial();
	}

	private void HandleTutorialOkayButton(UIBasicButton obj)
	{
		Close();
	}

	private void HandleForumButtonClicked(UIBasicButton obj)
	{
		// Opens the forum page in the external browser.
		Application.OpenURL("http://forums.game-studio.example/forumdisplay.php?8-APOC-WARS");
	}

	private void HandleSupportButtonClicked(UIBasicButton obj)
	{
		Application.OpenURL("http://help.game-studio.example/");
	}

	private void ToggleNotification(bool notify)
	{
		Debug.Log("Building Notifications " + (notify ? "enabled" : "disabled"));
		// Writes the state back to the same static setting that Show reads into the toggle.
		SimpleContractInstanceHandler.notifyOnBuildComplete = notify;
	}

	private void ToggleTaunts(bool enable)
	{
		Debug.Log("Taunts " + (enable ? "enabled" : "disabled"));
		// Changes the current player's taunt flag that Show mirrors into the toggle.
		Model.model.currentPlayer.enableTaunts = enable;
	}
}
