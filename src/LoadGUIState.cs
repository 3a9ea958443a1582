/*
 * Sets up the game GUI as a state: setup clears leftover popups, creates the store controller,
 * sends main-thread log messages to Callback, shows the debug and resource HUD controllers, then
 * reports success. cleanup removes the log hooks and hides the HUD and effects again.
 */
using System;
using UnityEngine;

public class LoadGUIState : IState {
    private const int MAX_CHARACTERS_OF_ERROR_TO_SHOW = 200;
	
	private StateNode stateNode;
	
	private Action<bool> onStateSetupCallback = null;
	
    public static LoadGUIState instance = new LoadGUIState();
	
    public StateNode getStateNode() {
        if(stateNode == null) {
            // The node is built on first call and reused afterwards.
            stateNode = new StateNode(LoadModelState.instance);
        }
        return stateNode;
    }
	
    public bool canEnter() {
        return true;
    }
	
    void Callback(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Assert || type == LogType.Exception || type == LogType.Error)
        {
            string stackTraceCopy = stackTrace;
            // Only the popup text is cut to 200 characters; the soft-error log below gets the full
            // stack trace.
            if (stackTraceCopy != null && stackTraceCopy.Length > MAX_CHARACTERS_OF_ERROR_TO_SHOW)
            {
                stackTraceCopy = stackTrace.Substring(0, MAX_CHARACTERS_OF_ERROR_TO_SHOW);
            }

            // A popup appears in debug builds, or when neither the production nor the release tag
            // is active; otherwise the error is logged without interrupting the player.
            if (Debug.isDebugBuild || (!DevelopmentSettings.isTagActive("productionSettings") && !DevelopmentSettings.isTagActive("releaseSettings")))
            {
                ApocGUI.ErrorPopup(type.ToString(), logString + "\n" + stackTraceCopy);
            }
            else
            {
                FlurryEvent.LogSoftError(logString, stackTrace, null, null, null, null, null);
            }
		}
		// Every message, including errors already handled above, is also passed to this log, with
		// warnings prefixed.
		if(type == LogType.Warning) {
			TestFlightUnity.Log_DO_NOT_USE("WARNING: " + logString);
		} else {
			TestFlightUnity.Log_DO_NOT_USE(logString);
		}

    }
		
    public void setup(Action<bool> onCompleted) {
        FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.LoadGuiState);
		if(ApocGUI.Instance != null) {
			ApocGUI.Instance.Cleanup();
		}
        GUIControllers.GetController<StoreMenuController>();
			
		// The handler is registered for the main-thread log callback only; the threaded one is cleared.
		Application.RegisterLogCallback(Callback);
        Application.RegisterLogCallbackThreaded(null);
		if(Debug.isDebugBuild) {
	        GUIControllers.GetController<DebugUIController>().Show(true);
		}
		GUIControllers.GetController<ResourceHUDController>().player = Model.model.currentPlayer;
		GUIControllers.GetController<ResourceHUDController>().Show(true);
        // setup always reports true, and the page-view end is logged only after the callback
        // returns.
        if(onCompleted != null) {
            onCompleted(true);
        }
        FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.LoadGuiState);
    }
	
	public bool cleanup() {
		if(EffectsUIController.Instance != null) {
			EffectsUIController.Instance.Show(false);
		}
		if(ApocGUI.Instance != null) {
			ApocGUI.Instance.Cleanup();
		}
		// Clearing both callbacks stops Callback from running once this state is left.
		Application.RegisterLogCallback(null);
		Application.RegisterLogCallbackThreaded(null);
		GUIControllers.GetController<ResourceHUDController>().Show(false);
		return true;
	}
	
    /// <summary>
    /// This state consumes no input; each handler returns false.
    /// </summary>
    public bool handleClick(Vector2 cursorPos, Vector3 worldPos) {
        return false;
    }
	
	public bool handleLongPress(Vector2 cursorPos) {
		return false;
	}
	
    public bool handleDragBegin(Vector2 cursorPos, Vector2 startPos) {
        return false;
    }
	
    public bool handleDragMove(Vector2 cursorPos, Vector2 dragDelta) {
        return false;
    }
	
    public bool handleDragEnd(Vector2 cursorPos) {
        return false;
    }
}
