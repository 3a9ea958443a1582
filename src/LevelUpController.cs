using UnityEngine;

/// <summary>
/// The level-up popup: the player's new level and its text, closed with its button.
/// </summary>
public class LevelUpController : GUIController {
	public UILabel levelLabel;
	public UILabel levelUpTextLabel;
	public UIBasicButton closeButton;

	public override void Show(bool show) {
		base.Show(show);
		BlurAndPause.Show(show);
		if (show) {
			Level level = Model.model.currentPlayer.levelObject;
			levelLabel.text = Model.model.currentPlayer.level.ToString();
			levelUpTextLabel.text = level != null ? level.levelUpText : string.Empty;
			closeButton.Clicked = delegate { Show(false); };
			InputManager.Instance.PushBackButtonAction(Close);
		} else {
			InputManager.Instance.PopBackButtonAction(Close);
		}
	}

	private void Close() {
		Show(false);
	}
}
