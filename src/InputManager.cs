/*
 * Turns FingerGestures events into calls on the current game State and handles the Escape/back
 * key. Awake keeps a single instance, Start subscribes to gesture and finger events, and OnDestroy
 * unsubscribes them. A touch that starts over the GUI sets ignoreNextTap so the following tap is
 * not forwarded. Drag moves and ends are reported only for drags that began off the GUI. Once the
 * tutorial is done, a back press in Update calls the most recently pushed back action. During the
 * tutorial it opens or closes a skip dialog whose Skip button runs skippingTutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InputManager : MonoBehaviour 
{
	/// <summary>
	/// True only between a drag that began off the GUI and its end. It gates drag move and end
	/// forwarding.
	/// </summary>
	bool isDragging = false;
    bool backButtonIsDown = false;
    bool waitingForDialogBoxToFinishShowing = false;
	/// <summary>
	/// Set when a finger goes down on the GUI, and used up by the next tap.
	/// </summary>
	bool ignoreNextTap = false;

	/// <summary>
	/// Holds the skip-tutorial dialog once it is ready, so a second back press can close it. It is
	/// cleared when either button is clicked.
	/// </summary>
	private DialogBox                   _hackyRefrenceToActiveSKipTutorialDialogBox;				

	#region Singleton
	private static InputManager instance = null;
	public static InputManager Instance
	{
		get { return instance; }
	}
	
	void Awake() 
	{
		if(instance != null)
		{
			Error.Log("Tried to instantiate more than one of singleton InputManager. Destroying duplicates.");
			// Destroy(this) removes only this component; the game object it sits on stays.
			Destroy(this);
		}
		else
		{
			instance = this;
		} 
	}
	#endregion

	void Start() 
	{
		FingerGestures.OnGestureEvent += new Gesture.EventHandler(FingerGestures_OnGestureEvent);
		FingerGestures.OnFingerEvent += new FingerEventDetector<FingerEvent>.FingerEventHandler(FingerGestures_OnFingerEvent);
	}

    /// <summary>
    /// Used as a stack: Update calls only the last action pushed.
    /// </summary>
    public List<System.Action> OnBackButton = new List<System.Action>();
    public void PushBackButtonAction(System.Action backButtonAction)
    {
        OnBackButton.Add(backButtonAction);
    }
    public void PopBackButtonAction(System.Action backButtonAction)
    {
        // List.Remove drops the first matching entry. A pop with no match only logs a warning.
        if (OnBackButton.Contains(backButtonAction))
        {
            OnBackButton.Remove(backButtonAction);
        }
        else
        {
            Warning.Log("Backk button management out of sync");

        }
    }

	void Update()
	{
        // Value from the previous frame, kept so that only a change of state is acted on below.
        bool backButton = backButtonIsDown;

        // backButtonIsDown turns true on the frame Escape is pressed and false on the next frame.
        // Example: on the press frame it goes from false to true and fires; on the next frame it
        // goes back to false, which is a change but does not fire.
        if (backButtonIsDown && !Input.GetKeyDown(KeyCode.Escape))
        {
            backButtonIsDown = false;
        }
        else if (!backButtonIsDown && Input.GetKeyDown(KeyCode.Escape))
        {
            backButtonIsDown = true;
        }

        if(backButton == backButtonIsDown)
        {
            //Don't fire on continuous press. Work like GetKeyDown, isKeyDown
            return;
        }

        if(backButtonIsDown)
        {
            D.Log("InputManager.Update() calling OnBackButton()");

            if (Model.model == null || Model.model.currentPlayer == null)
            {
                Debug.Log("Model not available on back button");
                return;
            }

            if (Model.model.currentPlayer.hasCompletedTutorial)
            {
                if (OnBackButton.Count > 0 && OnBackButton != null)
                {
                    //Call on top of stack. 
                    OnBackButton[OnBackButton.Count - 1]();
                }
            }
            else
            {
                // The first press during the tutorial opens the dialog. The flag stays true until
                // Cancel is clicked or the skip coroutine finishes.
                if(!waitingForDialogBoxToFinishShowing)
                {
                    waitingForDialogBoxToFinishShowing = true;
                    DialogBoxConfig config = new DialogBoxConfig();
                    config.bodyText = "Skip the tutorial?";
                    config.titleText = "Skip Tutorial?";
					config.button1Enabled = true;
					config.button1Text = "Skip";
					config.button2Enabled = true;
					config.button2Text = "Cancel";
                    config.onReadyCallback = (DialogBox box) =>
                    {
                        _hackyRefrenceToActiveSKipTutorialDialogBox = box;
                        box.Button1Clicked = (DialogBox dialogBox) =>
                        {
                            _hackyRefrenceToActiveSKipTutorialDialogBox = null;
                            // Runs on the shared coroutine host so the sequence can span several
                            // frames.
                            SimpleWaitAFrameThenCallback.instance.StartCoroutine(skippingTutorial());
                            
                            box.Close();
                        };
                        box.Button2Clicked = (DialogBox dialogBox) =>
                        {
							box.Close();
							waitingForDialogBoxToFinishShowing = false;
                            _hackyRefrenceToActiveSKipTutorialDialogBox = null;
                        };
                    };

                    ApocGUI.DialogBox(config);
                }
                else
                {
                    // A second press closes the dialog only if it has reached onReadyCallback;
                    // before that the reference is null and the press does nothing.
                    if(!(_hackyRefrenceToActiveSKipTutorialDialogBox == null))
                    {
                        _hackyRefrenceToActiveSKipTutorialDialogBox.Close();
                        waitingForDialogBoxToFinishShowing = false;
                    }
                }

            }
        }
	}

    IEnumerator skippingTutorial()
    {
        // Restores close buttons and tutorial-locked controls before the tutorial state is
        // dropped.
        GUIControllers.GetController<BuildingDetailMenuController>().closeButton.gameObject.SetActive(true);

        GUIControllers.GetController<StagingController2>().reenableTutorialButtons();

        GUIControllers.GetController<BuildingPopupController>().closeButton.EnableInteraction(true);

		GUIControllers.GetController<BuildingPopupController>().Show(false);
		
		AudioController.Stop("slot_machine_loop");
		AudioController.Stop("slot_machine_start");
		
        GUIControllers.ClearController<StagingController2>();
        GUIControllers.ClearController<AttackResultsController>();

        for(int i = 0; i < 10; i++)
        {
            BlurAndPause.Show(false);
        }

		MissionSystem.SkipEntireTutorial();

        // Throws away every registered back action, including those pushed during the tutorial.
        OnBackButton = new List<Action>();
        // Each yield delays the following steps by one frame, so the tutorial flag, the dialog
        // flag and the state changes land on separate frames.
        yield return null;

        Model.model.currentPlayer.hasCompletedTutorial = true;

        yield return null;
        
        waitingForDialogBoxToFinishShowing = false;

        yield return null;
        
        LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
        // Switches to the parent state of LoadModelState's node, then one frame later to
        // HomeState, after SetGoHomeParameters has prepared the map load.
        State.setState(LoadModelState.instance.getStateNode().parentState, null, false, false);
        yield return null;
        State.setState(HomeState.instance, null, false, false);
    }

	void OnDestroy()
	{
		if (FingerGestures.Instance != null)
		{
			// Removal with new delegate instances works because delegates compare equal when they
			// share target and method. It is skipped when FingerGestures.Instance is gone.
			FingerGestures.OnGestureEvent -= new Gesture.EventHandler(FingerGestures_OnGestureEvent);	
			FingerGestures.OnFingerEvent -= new FingerEventDetector<FingerEvent>.FingerEventHandler(FingerGestures_OnFingerEvent);
		}
	}

	void OnEnable() 
	{

	}

	void OnDisable() 
	{

	}

	/// Handle gestures and map to input manager functions
	void FingerGestures_OnGestureEvent(Gesture gesture)
	{
		// These checks are not exclusive; each gesture type is tested separately.
		if (gesture is TapGesture) 
		{
			if(ignoreNextTap)
			{
				ignoreNextTap = false;
			}
			else
			{
				FingerGestures_OnTap(gesture.Position);
			}
		}

		if (gesture is DragGesture)
		{
			switch (((DragGesture)gesture).Phase)
			{
				case ContinuousGesturePhase.Started:
					FingerGestures_OnDragBegin(gesture.Position, gesture.StartPosition);
					break;

				case ContinuousGesturePhase.Updated:
					FingerGestures_OnDragMove(gesture.Position, ((DragGesture)gesture).DeltaMove);
					break;

				case ContinuousGesturePhase.Ended:
					FingerGestures_OnDragEnd(gesture.Position);
					break;
			}

		}

		if (gesture is LongPressGesture)
		{
			FingerGestures_OnLongPress(gesture.Position);
		}
		
	}

	void FingerGestures_OnFingerEvent (FingerEvent fingerEvent)
	{
		if (fingerEvent is FingerDownEvent)
		{
			FingerGestures_OnDown(fingerEvent.Finger);
		}
	}

	void FingerGestures_OnDown(FingerGestures.Finger finger)
	{
		// The position is taken from finger-down because the tap event arrives afterwards.
		if (Util.IsClickOnGUI(finger.StartPosition))
		{
			ignoreNextTap = true;
		}
	}

	void FingerGestures_OnTap(Vector2 fingerPos)
	{
		Vector3 worldPos;
		// A tap reaches the state only when it is off the GUI and its ray hits the "Grid" layer;
		// the hit point is passed on as the world position.
		if (!Util.IsClickOnGUI(fingerPos) && ProjectScreenPosOnLayer(fingerPos, "Grid", out worldPos))
		{
			State.currentState.handleClick(fingerPos, worldPos);
		}
	}
	
	void FingerGestures_OnLongPress(Vector2 fingerPos)
	{
		if (!Util.IsClickOnGUI(fingerPos))
		{
			State.currentState.handleLongPress(fingerPos);
		}
	}

	void FingerGestures_OnDragBegin(Vector2 fingerPos, Vector2 startPos)
	{
		// Tests the start position, so a drag that begins on the GUI is ignored for its whole
		// length even after it moves off.
		if (!Util.IsClickOnGUI(startPos))
		{
			isDragging = true;
			State.currentState.handleDragBegin(fingerPos, startPos);
		}
	}

	void FingerGestures_OnDragMove(Vector2 fingerPos, Vector2 delta)
	{
		if (isDragging)
		{
			State.currentState.handleDragMove(fingerPos, delta);
		}
	}

	void FingerGestures_OnDragEnd(Vector2 fingerPos)
	{
		if (isDragging)
		{
			State.currentState.handleDragEnd(fingerPos);
		}
		// Always cleared, so an ignored drag cannot leak into the next one.
		isDragging = false;
	}

	bool ProjectViewportPosOnLayer(Vector3 viewportPos, string layerName, out Vector3 worldPos)
	{
		// Converts viewport coordinates to pixels; for example, (0.5, 0.5) becomes the screen
		// centre before projection.
		Vector3 screenPos = Camera.main.ViewportToScreenPoint(viewportPos);
		Vector2 screenPos2d = new Vector2(screenPos.x, screenPos.y);
		return ProjectScreenPosOnLayer(screenPos2d, layerName, out worldPos);
	}

	bool ProjectScreenPosOnLayer(Vector2 screenPos, string layerName, out Vector3 worldPos)
	{
		worldPos = new Vector3();
		
		if (Camera.main == null)
		{
			return false;
		}
		
		// Positions outside the camera's pixel rectangle return false with worldPos left at zero.
		if (screenPos.x < 0 || screenPos.x > Camera.main.pixelWidth)
		{
			return false;
		}
		if (screenPos.y < 0 || screenPos.y > Camera.main.pixelHeight)
		{
			return false;
		}
		
		screenPos.x = Mathf.Clamp(screenPos.x, 0, Camera.main.pixelWidth);
		screenPos.y = Mathf.Clamp(screenPos.y, 0, Camera.main.pixelHeight);
		Ray ray = Camera.main.ScreenPointToRay(screenPos);
		RaycastHit hit;
		// Casts an unbounded ray against only the named layer, using a mask with just that layer's
		// bit set.
		if (Physics.Raycast(ray, out hit, float.MaxValue, 1 << LayerMask.NameToLayer(layerName)))
		{
			worldPos = hit.point;
			return true;
		}
		
		return false;
	}
}
