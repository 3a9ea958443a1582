/*
 * Turns mission start and complete events into a sequence of dialogs. A start shows the mission's
 * intro dialogs; a completion force-closes the current dialog and shows the outro dialogs with the
 * mission reward. The single instance keeps the current array and index, shows each dialog one
 * frame after it is requested, and moves to the next when its controller fires Closed. After the
 * last dialog it logs a hint acknowledge button press. The static methods forward to that
 * instance, so Awake must have run before they are called.
 */
using UnityEngine;

public class MissionUIHandler : MonoBehaviour {
	
	public enum MissionDisplayType {
		Notification,
		Hint,
		LargeShoutOut,
		SmallShoutOut,
		None
	}
	
	public static void Init() {
		instance._init();
	}
	
	public static void AcknowledgeCurrentDisplay() { 
		instance._closeCurrentDisplay(false);
	}
	
	public static void ForceCloseCurrentDisplay() {
		instance._closeCurrentDisplay(true);
	}
	
	public static bool InterceptUserInput() {
		return instance._interceptUserInput;
	}
	
	/// <summary>
	/// Set by the first Awake; a later MissionUIHandler destroys its own object and leaves this
	/// unchanged.
	/// </summary>
	static MissionUIHandler instance;
	
	MissionDialog[] currentMissionDialogArray;
	int currentMissionDialogIndex;

	ContractStaticProperties currentRewardContract;

	
	MissionDisplayController currentMissionDisplayController;
	
	bool initialized;
	bool _interceptUserInput;
	
	void Awake() {
		
		if(instance != null) {
			Destroy(gameObject);
			Error.Log("There should only be one MissionUIHandler");
			return;
		}
		
		instance = this;
	}
	
	void _init() {
		// Guards against subscribing the mission handlers twice.
		if(initialized) return;
		initialized = true;
		
		MissionSystem.OnMissionStartEvent += OnMissionStart;
		MissionSystem.OnMissionUpdateEvent += OnMissionUpdate;
		MissionSystem.OnMissionCompleteEvent += OnMissionComplete;		
	}
	
	void _closeCurrentDisplay(bool force) {
		if(currentMissionDisplayController != null) {
			// A forced close unsubscribes first so it does not advance the dialog sequence. An
			// unforced close may only finish the text animation, so the controller is kept and its
			// Closed event still advances the sequence.
			if(force) currentMissionDisplayController.Closed -= OnMissionDisplayClosed;
			currentMissionDisplayController.Close(force);
			if(force) {
				currentMissionDisplayController = null;
				_interceptUserInput = false;
			}
		}
	}
	
	void OnMissionStart(MissionObject missionObj) {
		
		if(missionObj.dialogIntro != null && missionObj.dialogIntro.Length > 0) {
			currentRewardContract = null;
			SetCurrentMissionDialog(missionObj.dialogIntro); 
		}
	}
	
	void OnMissionUpdate(MissionObject missionObj) {
		
	}
	
	void OnMissionComplete(MissionObject missionObj) {
		
		Warning.Log("Completed Mission: " + missionObj.name);
		
		_closeCurrentDisplay(true);
		
		if(missionObj.dialogOutro != null && missionObj.dialogOutro.Length > 0) {
			// The intro path clears the reward, so only outro dialogs carry it.
			currentRewardContract = missionObj.reward;
			SetCurrentMissionDialog(missionObj.dialogOutro); 
		}
	}
	
	void SetCurrentMissionDialog(MissionDialog[] missionDialogArray) {
		
		currentMissionDialogArray = missionDialogArray;
		currentMissionDialogIndex = 0;
		
		// Both callers pass only non-empty arrays, so index 0 exists.
		DisplayDialog(currentMissionDialogArray[0]);
	}
	
	void OnMissionDisplayClosed() {
		currentMissionDisplayController.Closed -= OnMissionDisplayClosed;
		currentMissionDisplayController = null;
		_interceptUserInput = false;
		AdvanceMissionDialog();
	}
	
	void AdvanceMissionDialog() {
		if(currentMissionDialogArray == null) return;
		
		currentMissionDialogIndex++;
		
		if(currentMissionDialogIndex < currentMissionDialogArray.Length) {
			DisplayDialog(currentMissionDialogArray[currentMissionDialogIndex]);
		}
		else {
			FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HINT_Acknowledge);
		}
	}
	
	void DisplayDialog(MissionDialog dialog) {
		
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(delegate () {
			DisplayDialogInternal(dialog);
		});
	}
	
	void DisplayDialogInternal(MissionDialog dialog) {
		
		// A new dialog replaces any open one without advancing the sequence.
		_closeCurrentDisplay(true);
		_interceptUserInput = false;
		
		switch(dialog.missionDisplayType) {
			
			case MissionDisplayType.Hint:
				// Input is intercepted only for hints the user may dismiss; every other case
				// leaves it false.
				_interceptUserInput = dialog.allowUserDismiss;
				currentMissionDisplayController = ApocGUI.Hint(	dialog.smallDisplay, 
																dialog.dialogText, 
																dialog.hintSide, 
																dialog.autoCloseAfterSeconds, 
																dialog.allowUserDismiss);
				break;
			case MissionDisplayType.LargeShoutOut:
				currentMissionDisplayController = ApocGUI.LargeShoutOut(dialog.dialogText, 
																		dialog.titleText, 
																		dialog.largeDisplay, 
																		currentRewardContract);
				break;
			case MissionDisplayType.SmallShoutOut:
				currentMissionDisplayController = ApocGUI.SmallShoutOut(dialog.dialogText, 
																		dialog.titleText,
																		dialog.smallDisplay,
																		dialog.allowUserDismiss,
																		dialog.autoCloseAfterSeconds,
																		currentRewardContract);
				break;
			// Notification and None set no controller, so no Closed event follows and the sequence
			// does not advance past them.
			case MissionDisplayType.Notification:
				ApocGUI.Notification(dialog.dialogText);
				break;
			default:
				break;
		}
		
		if(currentMissionDisplayController != null ) {
			currentMissionDisplayController.Closed += OnMissionDisplayClosed;
		}
	}	
}
