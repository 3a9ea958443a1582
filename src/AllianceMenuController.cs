/// <summary>
/// The alliance menu and its pages. While a page sets closeButtonIsBackButton, the close and back
/// buttons return to pageToGoBackTo instead of closing the menu.
/// </summary>
public class AllianceMenuController : MenuController {
	public MenuPage homePage;
	public MenuPage allyListPage;
	public MenuPage viewOtherAlliancePage;
	public MenuPage invitePage;
	public MenuPage createPage;
	public MenuPage changeSpecialtyPage;
	public MenuPage leaveAlliancePage;

	[System.NonSerialized]
	public bool closeButtonIsBackButton;
	[System.NonSerialized]
	public MenuPage pageToGoBackTo;

	/// <summary>
	/// Opens on the player's own alliance, or on the list of possible allies when they have none.
	/// </summary>
	public override void Show(bool show) {
		startMenuPage = Model.model.currentPlayer.IsInAlliance() ? homePage : allyListPage;
		base.Show(show);
	}

	public override void OnCloseButton(UIBasicButton button) {
		if (closeButtonIsBackButton && pageToGoBackTo != null) {
			SwitchMenuPage(pageToGoBackTo);
		} else {
			Close();
		}
	}

	protected override void OnBackButton() {
		if (closeButtonIsBackButton && pageToGoBackTo != null) {
			SwitchMenuPage(pageToGoBackTo);
		} else {
			base.OnBackButton();
		}
	}
}
