/*
 * Contract for game states: an entry check, setup that reports completion through a callback,
 * cleanup, and handlers for clicks, long presses and the three drag stages.
 */
using System;
using UnityEngine;

public interface IState {
	StateNode getStateNode();
	bool canEnter();
	void setup(Action<bool> onCompleted);
	bool cleanup();
	bool handleClick(Vector2 cursorPos, Vector3 worldPos);
	bool handleLongPress(Vector2 cursorPos);
	bool handleDragBegin(Vector2 cursorPos, Vector2 startPos);
	bool handleDragMove(Vector2 cursorPos, Vector2 dragDelta);
	bool handleDragEnd(Vector2 cursorPos);
}
