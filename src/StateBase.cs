using System;
using UnityEngine;

/// <summary>
/// Shared shape of the game's states: a node under a fixed parent and input handlers that let input through.
/// </summary>
public abstract class StateBase : IState {
	private StateNode stateNode;

	protected abstract IState parent { get; }

	public StateNode getStateNode() {
		return stateNode ?? (stateNode = new StateNode(parent));
	}

	public virtual bool canEnter() {
		return Model.modelIsAvailable;
	}

	public abstract void setup(Action<bool> onCompleted);

	public abstract bool cleanup();

	public virtual bool handleClick(Vector2 cursorPos, Vector3 worldPos) { return false; }
	public virtual bool handleLongPress(Vector2 cursorPos) { return false; }
	public virtual bool handleDragBegin(Vector2 cursorPos, Vector2 startPos) { return false; }
	public virtual bool handleDragMove(Vector2 cursorPos, Vector2 dragDelta) { return false; }
	public virtual bool handleDragEnd(Vector2 cursorPos) { return false; }

	protected static void Complete(Action<bool> onCompleted, bool success = true) {
		if (onCompleted != null) {
			onCompleted(success);
		}
	}
}
