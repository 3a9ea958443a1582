/*
 * Do-nothing state kept as a lazily created singleton. It can always be entered, finishes setup at
 * once and returns true from cleanup and every input handler.
 */
using System;
using UnityEngine;

// a bare minimum state that does nothing
public class NullState : IState {
    private static NullState _instance;
    public static NullState instance {
        get {
            if (_instance == null) {
                _instance = new NullState();
            }
            return _instance;
        }
    }
    private StateNode stateNode;
    public StateNode getStateNode() {
        // The node is built once with a null argument and then reused.
        if (stateNode == null) {
            stateNode = new StateNode(null);
        }
        return stateNode;
    }
    public bool canEnter() {
        return true;
    }
    
    public void setup(Action<bool> onCompleted) {
        // onCompleted is called without a null check, so callers must pass a callback.
        onCompleted(true);
    }

     public bool cleanup() {
        return true;
    }

    /// <summary>
    /// Returns true for every gesture, where LoadModelState returns false.
    /// </summary>
    public bool handleClick(Vector2 cursorPos, Vector3 worldPos) {
        return true;
    } 

    public bool handleLongPress(Vector2 cursorPos) {
        return true;
    }

    public bool handleDragBegin(Vector2 cursorPos, Vector2 startPos) {
        return true;
    }

    public bool handleDragMove(Vector2 cursorPos, Vector2 dragDelta) {
        return true;
    }

    public bool handleDragEnd(Vector2 cursorPos) {
        return true;
    }
}
