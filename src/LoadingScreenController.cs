using UnityEngine;

/// <summary>
/// The loading screen: a message while something loads, or a message with an OK button when it failed.
/// </summary>
public class LoadingScreenController : GUIController {
	public static LoadingScreenController ms_instance;

	public UILabel messageLabel;
	public GameObject spinner;
	public UIBasicButton okButton;

	private void Awake() {
		ms_instance = this;
	}

	private static LoadingScreenController Current {
		get { return ms_instance ?? (ms_instance = GUIControllers.GetController<LoadingScreenController>()); }
	}

	public static void StartLoading(string text) {
		LoadingScreenController screen = Current;
		screen.Show(true);
		screen.messageLabel.text = text ?? "Loading...";
		screen.spinner.SetActive(true);
		screen.okButton.Show(false);
	}

	/// <summary>
	/// Hides the screen, or with showMessage keeps it up with the message until OK is pressed; OK hides it
	/// and then runs whatever its Clicked is given.
	/// </summary>
	public static void DoneLoading(bool showMessage = false, string message = "") {
		LoadingScreenController screen = Current;
		if (!showMessage) {
			screen.Show(false);
			return;
		}
		screen.Show(true);
		screen.messageLabel.text = message;
		screen.spinner.SetActive(false);
		screen.okButton.Show(true);
		screen.okButton.Clicked = null;
		UIEventListener.Get(screen.okButton.gameObject).onClick = delegate { screen.Show(false); };
	}
}
