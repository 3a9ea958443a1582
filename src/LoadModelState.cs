/*
 * Singleton state that builds the model and its player, then prepares services before reporting
 * success. setup creates the model, sets up the player, logs page-view and app-start events,
 * registers for notifications, applies each loaded translation table to the player's items,
 * records the offline start time and loads missions. cleanup saves when a player exists, clears
 * pending server requests, resets the model-available dependency and cleans up the model. The
 * state can be entered only while no model is available, and it handles no input.
 */
using System;
using UnityEngine;

public class LoadModelState : IState {
    private static LoadModelState _instance;
    public static LoadModelState instance {
        get {
            if (_instance == null) {
                _instance = new LoadModelState();
            }
            return _instance;
        }
    }

    private StateNode stateNode;
    
    public StateNode getStateNode() {
        // Built on the first call and reused after that; the node is given
        // LoadStaticPropertiesState's instance.
        return stateNode ?? (stateNode = new StateNode(LoadStaticPropertiesState.instance));
    }

    public bool canEnter() {
        // Once a model is available, entry is refused, so the load does not run a second time.
        return !Model.modelIsAvailable;
    }

    Player player {
        get {
            // Yields null instead of reading Model.model when no model is available.
            return Model.modelIsAvailable ? Model.model.currentPlayer : null;
        }
    }

    public void setup(Action<bool> onCompleted) {
        FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.LoadModelState, null);
        // The model must exist before setupPlayer runs and before the translation loop reads
        // currentPlayer.
        Model.InitializeInstance ();
        Model.model.setupPlayer();
        
        FlurryEvent.LogAppStart();
        
        // Each call to setup adds another handler; it waits one frame after the event and then
        // requests the remote-notification dependency.
        Model.OnFirstFrameUserCaresAbout += () => {
            SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => { DependencyChains.GetDependencyByName(RegularDependencyName.MOBAGE_ENABLE_REMOTE_NOTIFICATIONS); });
        };

		com.sydaza.adapters.NotificationServiceAdapter.instance.RegisterForNotifications();

        // A new helper translates the current player's items for each table.
        foreach(var entry in Model.allStaticDataLoaded.TranslationTables) {
            new ItemTranslationTableHelper().translateItems(Model.model.currentPlayer, Model.dictionaryOfStaticProperties, entry);
        }

        TimeCheckForServices.addOfflineStartTime();
        MissionSystem.Load();
        
		// onCompleted may be null; success is reported before the page-view end is logged.
		if(onCompleted != null) {
			onCompleted(true);
		}

        FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.LoadModelState, null);
    }
    
    public bool cleanup() {
		// Saving needs both a model and a player, while app-stop logging and request clearing run
		// either way.
		if(Model.model != null && Model.model.currentPlayer != null) {
			FlurryEvent.LogSessionStop();
			Model.model.save();
		}

		FlurryEvent.LogAppStop();

		ServerDelegateWrapper.clearAllRequests();
		DependencyChains.ResetDependency(RegularDependencyName.MODEL_IS_AVAILABLE);
        if (Model.model != null) {
            Model.model.cleanup();
        }
		// Cleanup always reports success.
		return true;
    }
    
    public bool handleClick(Vector2 cursorPos, Vector3 worldPos) {
        // Every gesture handler returns false during loading.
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
