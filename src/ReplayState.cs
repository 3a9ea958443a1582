/*
 * Runs replay playback as a state under LoadMapState. Setup wires the ReplayController buttons and
 * events to ReplayPlayer and starts playback at 1x. Cleanup removes those event handlers, stops
 * playback and puts the time scale back to 1x. Pause and fast-forward both act through
 * TimeScaleChanger, and playbackSpeedIndex keeps the chosen speed across pauses. resultsInfo, set
 * by SetResultsInfo, supplies the attacker shown on screen and the attack that restart replays.
 * The controller's OnConfirmEndCombat event sends the player home.
 */
using System;

/// <summary>
/// Plays the loaded replay tape on the replay map (LoadMapState built from the tape's defenders).
/// </summary>
public class ReplayState : StateBase {
	public static ReplayState instance = new ReplayState();

	/// <summary>
	/// The time scales the fast-forward button steps through; index 0 is normal speed.
	/// </summary>
	private static readonly float[] playbackSpeeds = { 1f, 2f, 4f };
	private int playbackSpeedIndex;
	private ServerAttackObject resultsInfo;

	protected override IState parent { get { return LoadMapState.instance; } }

	private static ReplayController replayController { get { return GUIControllers.GetController<ReplayController>(); } }

	public override void setup(Action<bool> onCompleted) {
		ReplayController controller = replayController;
		controller.Show(true);
		ShowAttackerInfo();
		controller.ShowCancelButton(true);
		controller.ShowPlaybackButtons(true);
		controller.EnableButtons(true);
		controller.ShowFastForwardButtonLabel(false);
		controller.UpdatePlayPauseButton(false);
		controller.cancelButton.Clicked = delegate { controller.ShowPausePopup(); };
		controller.playPauseButton.Clicked = delegate { TogglePause(); };
		controller.fastForwardButton.Clicked = delegate { NextPlaybackSpeed(); };
		controller.plus30Button.Clicked = delegate { ReplayPlayer.instance.DoThirtySecondSkip(); };
		controller.restartButton.Clicked = delegate { Replay.RestartCurrentReplay(resultsInfo); };
		// Each += here is undone in cleanup. Without that, every new entry would add another
		// handler to the same controller and ReplayPlayer.instance, so handlers would run twice.
		controller.OnConfirmEndCombat += GoHome;
		ReplayPlayer.instance.OnUpdateTime += controller.SetReplayTime;
		ReplayPlayer.instance.OnPlaybackDone += OnPlaybackDone;
		// Entry always starts at 1x, which matches the fast-forward label hidden above.
		playbackSpeedIndex = 0;
		TimeScaleChanger.SetNewTimeScale(1f);
		CameraControl.AllowDrag = true;
		ReplayPlayer.instance.StartPlayback();
		Complete(onCompleted);
	}

	public override bool cleanup() {
		ReplayController controller = replayController;
		controller.OnConfirmEndCombat -= GoHome;
		ReplayPlayer.instance.OnUpdateTime -= controller.SetReplayTime;
		ReplayPlayer.instance.OnPlaybackDone -= OnPlaybackDone;
		ReplayPlayer.instance.StopPlayback();
		TimeScaleChanger.SetNewTimeScale(1f);
		controller.Show(false);
		return true;
	}

	public void GoHome() {
		LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
		State.setState(HomeState.instance, null, true);
	}

	/// <summary>
	/// This may be called before setup or while the replay runs. The value is kept for the next
	/// setup, and the screen is refreshed at once only when this is the current state.
	/// </summary>
	public void SetResultsInfo(ServerAttackObject attackSummaryInfo) {
		resultsInfo = attackSummaryInfo;
		if (State.currentState == this) {
			ShowAttackerInfo();
		}
	}

	private void ShowAttackerInfo() {
		// A null resultsInfo or attacker gives an empty name and a null picture URL.
		ServerUserListItem attacker = resultsInfo != null ? resultsInfo.attackerPlayer : null;
		replayController.SetPlayerName(attacker != null ? attacker.name : string.Empty);
		replayController.SetPictureUrl(attacker != null ? attacker.pictureUrl : null);
	}

	private void TogglePause() {
		if (ReplayPlayer.instance.isPaused) {
			ReplayPlayer.instance.ResumePlayback();
			// Only resuming sets the time scale, so the chosen speed survives a pause.
			TimeScaleChanger.SetNewTimeScale(playbackSpeeds[playbackSpeedIndex]);
		} else {
			ReplayPlayer.instance.PausePlayback();
		}
		replayController.UpdatePlayPauseButton(ReplayPlayer.instance.isPaused);
	}

	private void NextPlaybackSpeed() {
		// For example, index 2 (4x) becomes (2 + 1) % 3 = 0, which is 1x and hides the label.
		playbackSpeedIndex = (playbackSpeedIndex + 1) % playbackSpeeds.Length;
		replayController.ShowFastForwardButtonLabel(playbackSpeedIndex > 0);
		replayController.SetFastForwardButtonLabel(playbackSpeeds[playbackSpeedIndex] + "x");
		// While paused, only the index and label change; TogglePause applies the speed on resume.
		if (!ReplayPlayer.instance.isPaused) {
			TimeScaleChanger.SetNewTimeScale(playbackSpeeds[playbackSpeedIndex]);
		}
	}

	private void OnPlaybackDone() {
		replayController.ShowPlaybackButtons(false);
		replayController.ShowPausePopup();
	}
}
