using System;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;
using UnityEngine;

//Finite State Machine

public class State {

	/// <summary>
	/// Raised by nothing in this class; only subscribers elsewhere could rely on it firing.
	/// </summary>
	public static event Action<IState> OnStateSwitched;

	/// <summary>
	/// Starts at NullState so stack walks and comparisons never see null before the first switch.
	/// </summary>
	public static IState currentState = NullState.instance;

	private static StateLoader loader = null;
	
	/// <summary>
	/// Cleans up the deactivated states here as a side effect, unless cleanUp is false, which only
	/// computes the lists.
	/// </summary>
	private static void getTargetAndToRemoveLists(IState targetState, List<IState> statesToDeactivate, List<IState> statesToActivate, bool cleanUp = true) {
		statesToDeactivate.Clear();
		statesToActivate.Clear();

		List<IState> currentStateStack = getStateStack(currentState);
		List<IState> targetStateStack = getStateStack(targetState);

		// we want to deactivate the states that are unique to the ones we're currently using
		statesToDeactivate.AddRange(currentStateStack);
		// Keeps only states absent from the target stack, so a shared ancestor stays alive across
		// the switch.
		statesToDeactivate.RemoveAll(delegate(IState toRemove) {
			return targetStateStack.Contains(toRemove);
		});

		// we want to activate states that we need, but we're not currently using
		statesToActivate.AddRange(targetStateStack);
		statesToActivate.RemoveAll(delegate(IState toRemove) {
			return currentStateStack.Contains(toRemove);
		});

		//we want to make sure we just restart our current state if it was the same
		if (statesToDeactivate.Count == 0 && statesToActivate.Count == 0 && currentStateStack.Count > 1 && targetStateStack.Count > 1 && currentStateStack[currentStateStack.Count - 1] == targetStateStack[targetStateStack.Count - 1]) {
			statesToDeactivate.Add(currentStateStack[currentStateStack.Count - 1]);
			statesToActivate.Add(targetStateStack[targetStateStack.Count - 1]);
		}
		if (!cleanUp) {
			return;
		}
		// we want to deactivate them from the end up
		for (int i = statesToDeactivate.Count - 1; i >= 0; i--) {
			bool cleanupSucceeded = statesToDeactivate[i].cleanup();
			if (!cleanupSucceeded) {
				Error.Log("Wasn't able to clean up a state: " + statesToDeactivate[i].GetType() + " .  Make sure to look at fallback behaviour, especially if we, as programmers can expect this");
				// Stops midway on failure, leaving currentState at the last state that did clean
				// up and the remaining ones still active.
				statesToActivate.Clear();
				return;
			}
			if (DevelopmentSettings.isTagActive("StateSpam")) {
				Spam.Log(("deactivated state : " + statesToDeactivate[i].GetType()));
            }
			currentState = statesToDeactivate[i].getStateNode().parentState;
		}

		//debugging states
		if (DevelopmentSettings.isTagActive("StateSpam")) {
			D.Log("states to activate : " + stateStackString(statesToActivate) + " states to deactivate: " + stateStackString(statesToDeactivate)
			               + " from state : " + currentState.GetType().Name + " to state: " + targetState.GetType().Name);
		}
	}

	/// <summary>
	/// The flag is not used here. This only compares state stacks and runs no cleanup.
	/// </summary>
	public static bool canEnterState(IState targetState, bool resetupCommonAncestor = false) {
		List<IState> statesToDeactivate = new List<IState>();
		List<IState> statesToActivate = new List<IState>();
		getTargetAndToRemoveLists(targetState, statesToDeactivate, statesToActivate, false);

		foreach (IState state in statesToActivate) {
			if(!state.canEnter()) {
				return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// A null target becomes NullState. Non-immediate switches run a frame later behind the loading
	/// indicator, which is stopped in the wrapped callback.
	/// </summary>
	public static void setState(IState targetState, Action<IState> onReturn = null, bool resetupCommonAncestor = false, bool immediate = false) {
		if (targetState == null) {
			targetState = NullState.instance;
		}

		//early out if we're already in this state and we don't want to do anything about it
		if (targetState == currentState && !resetupCommonAncestor) {
			return;
		}

		// Switching to NullState, or with no model loaded, skips the loading indicator and the
		// frame delay.
		if (immediate || targetState == NullState.instance || Model.model == null) {

			Spam.Log("calling set state to : " + targetState.GetType().Name);

			List<IState> statesToDeactivate = new List<IState>();
			List<IState> statesToActivate = new List<IState>();
			getTargetAndToRemoveLists(targetState, statesToDeactivate, statesToActivate);

			internalSetState(targetState, statesToActivate, resetupCommonAncestor, onReturn);
			Spam.Log("after internalSetState : " + targetState.GetType().Name);
			return;
		}
		// Started before the one-frame wait, presumably so the indicator is shown before the work
		// runs.
		ApocGUI.StartLoading(null, null);

		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(delegate () {
			Spam.Log("calling set state to : " + targetState.GetType().Name);

			List<IState> statesToDeactivate = new List<IState>();
			List<IState> statesToActivate = new List<IState>();
			getTargetAndToRemoveLists(targetState, statesToDeactivate, statesToActivate);

			internalSetState(targetState, statesToActivate, resetupCommonAncestor, delegate (IState state) {
				ApocGUI.StopLoading();
				if (onReturn != null) {
					onReturn(state);
				}
			});
			Spam.Log("after internalSetState : " + targetState.GetType().Name);
		});
	}


	private static void internalSetState(IState targetState, List<IState> statesToActivate, bool resetupCommonAncestor, Action<IState> onReturn) {
		if (statesToActivate.Count == 0 && currentState != targetState) {
			if (onReturn != null) {
				onReturn(currentState);
			}
			return;
		}
		//we might need to restore the common ancestor if something went wrong with our data loading (ex: we're not able to store any data remaining in inventory).
		if (resetupCommonAncestor && currentState != NullState.instance) {
			IState commonAncestor = currentState;
			commonAncestor.cleanup();
			IState newCurrentState = commonAncestor.getStateNode().parentState;
			statesToActivate.Insert(0, commonAncestor);
			
			Spam.Log("setting up common anscestor " + commonAncestor.GetType().Name + " current state is : " + currentState.GetType().Name);

			if( DevelopmentSettings.isTagActive("DebuggingStates")) {
				string restate = string.Empty;
				foreach (IState state in statesToActivate) {
					restate += state.GetType().Name + " ";
				}
				Spam.Log("states that we will set up : " + restate);
			}

			// Set after logging so the log still shows the state that was current before the
			// cleanup.
			currentState = newCurrentState;
		}

		// An empty list means the target is an ancestor already reached by deactivation, so it
		// becomes current with no setup.
		if (statesToActivate.Count > 0) {
			// Kept in a static field, so a newer switch replaces it.
			loader = new StateLoader(onReturn, statesToActivate, targetState);
			loader.doLoad();
		} else {
			currentState = targetState;
			if (onReturn != null) {
				onReturn(targetState);
			}
		}
	}

	public static bool isAnAncestorOf(IState potentialParent, IState potentialChild) {
		List<IState> stateStack = getStateStack(potentialParent);
		return stateStack.Contains(potentialChild);
   }

	/// <summary>
	/// Returns the chain root first and the given state last, for example [Root, Map, Shop] for
	/// Shop.
	/// </summary>
	private static List<IState> getStateStack(IState state) {
		List<IState> stateStack = new List<IState>();
		IState traversingState = state;
		while (traversingState != null) {
			StateNode traversingData = traversingState.getStateNode();
			stateStack.Add(traversingState);

			traversingState = traversingData.parentState;
		}

		//reverse the stack to get the right order
		stateStack.Reverse();

		//Current reportstate stuff
		if (DevelopmentSettings.isTagActive("StateSpam")) {
			D.Log("Statestatck: " + stateStackString(stateStack));
		}

		return stateStack;
	}

	private static string stateStackString(List<IState> stateStack) {
		string returnVal = string.Empty;
		foreach (IState state in stateStack) {
			returnVal += state.GetType().Name + ",";
		}
		return returnVal;
	}


	public static bool stateIsActiveAsLeafOrBranch(IState isItActive) {
		List<IState> activeStates = getStateStack(currentState);
		return activeStates.Contains(isItActive);
	}

	/// <summary>
	/// Drops the leaf, so true only for ancestors of the current state.
	/// </summary>
	public static bool stateIsActiveAsBranch(IState isItActive) {
		List<IState> activeStates = getStateStack(currentState);
		if (activeStates.Count < 2) {
			return false;
		}
		activeStates.RemoveAt(activeStates.Count - 1);
		return activeStates.Contains(isItActive);
	}
}

public class StateNode {
	public IState parentState;

	public StateNode(IState parentStateIn) {
		parentState = parentStateIn;
	}
}

public class StateLoader {
	public IState targetState;
	private Action<IState> onGotToTargetState;
	private List<IState> statesToLoad;

	public DateTime timeStartedSwitching;
	public StateLoader(Action<IState> gotToTargetState_in, List<IState> statesToLoad_in, IState targetState_in) {
		onGotToTargetState = gotToTargetState_in;
		statesToLoad = statesToLoad_in;
		targetState = targetState_in;
	}
	/// <summary>
	/// Passed to each setup as its completion callback, so it runs again once per state until the
	/// target is reached or a setup fails.
	/// </summary>
	public void doLoad(bool lastCallSucceeded = true) {
		IState stateToLoad = null;
		if (statesToLoad.Count > 0) {
			stateToLoad = statesToLoad[0];
		}
		
		//debug spam!!
		if ( statesToLoad.Count > 0 && DevelopmentSettings.isTagActive("StateSpam"))
			Spam.Log("working towards target state: "+targetState.GetType().Name+" by loading state: "+stateToLoad.GetType().Name);
      
		if (!lastCallSucceeded) {
			Error.Log("state setup failed(returned false to the return function), unhandled condition currently");
			if (onGotToTargetState != null) {
				onGotToTargetState(State.currentState);
			}
			return;
		}
		
		//notice we check the target state all the way in here in case we skipped to a "closer" state when it came to reloading the correct data somewhere in history

		if (State.currentState == targetState) {
			if (onGotToTargetState != null) {
				onGotToTargetState(targetState);
			}
			return;
		} else if (statesToLoad.Count == 0) {
			Error.Log("Not at target states, but no states to load.  not good. current state: " + State.currentState +" vs target state:" + targetState.GetType().Name);
			if (onGotToTargetState != null) {
				onGotToTargetState(State.currentState);
			}
			return;
		}
		D.assert(statesToLoad.Count != 0);

		//Catch any state loading errors (should be bad data errors and network errors) and call the return function the player data was last successfully loaded from (map)
		try {
			// Removed before setup so a reentrant doLoad moves on to the next state.
			statesToLoad.RemoveAt(0);


			// Marked current before setup, so a state that is setting up already counts as active.
			State.currentState = stateToLoad;
			stateToLoad.setup(doLoad);
		}
		catch (System.Exception ex) {
			string stateName = "noStateToLoad";
			if (stateToLoad != null) {
				stateName = stateToLoad.GetType().Name;
			}
			//if the game crashed in editor we want to know who actually threw the exception so we can fix it
			if (Debug.isDebugBuild)
				throw new StateException(ex);

			// Falls back to the map state's parent, then moves to HomeState a frame later, so the
			// home setup finishes first.
			LoadMapState.LoadMapStateParameters.SetGoHomeParameters();

			State.setState(LoadMapState.instance.getStateNode().parentState, delegate {

				//The home state has been loaded, so we now want to put it back into map which goes home effortlessly - it's cached. - May not strictly be nessesary anymore
				//otherwise, the exception might be from something in the map state, so load home, which will then hit map.

				SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(delegate () {
					State.setState(HomeState.instance);
				});
            }, false);

			//Then log the error.
			 Error.Log("Failed while trying to set up state: " + stateName + " on the way to targetState: " + targetState.GetType().Name);
		}
	}
}

/// <summary>
/// Wraps the exception but reports the inner trace and message, so logs point at the failing setup.
/// </summary>
public class StateException : Exception {
	public StateException(Exception OGException) : base("State exception", OGException) {
	}

	public override string StackTrace {
		get {
			return InnerException.StackTrace;
		}
	}
	public override string Message {
		get {
			return InnerException.Message;
		}
	}
}
