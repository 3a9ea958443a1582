/*
 * Manages a foldable menu: one menu button shows or hides a set of option buttons that slide in
 * from and out to customRootPos. Option buttons come from a prefab or from supplied objects and
 * are kept in menuOptionButtons in the order they were added. Call InitMenuButton first to wire
 * the toggle. Each click runs the stored callback, then Fold or Unfold, then OnMenuButtonEvent.
 * isFolding and isUnfolding block new toggles while a slide runs, and a placeholder back-button
 * action stays pushed on InputManager until the slide callbacks pop it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuOptionsGroup : MonoBehaviour
{
	public UIBasicButton menuButton;
	public GameObject menuOptionPrefab;
	
	public Vector3 customRootPos = Vector3.zero;
	
	public event System.Action OnMenuButtonEvent;
	
	/// <summary>
	/// Set for the length of a slide-out and cleared by OnFoldedOut; Fold and Unfold both return
	/// early while either flag is set.
	/// </summary>
	bool isFolding;
	bool isUnfolding;
	
	/// <summary>
	/// Whether the options are shown; isUnfolded and isVisible both return it, and it flips as soon
	/// as Fold or Unfold starts, before the slide finishes.
	/// </summary>
	bool showMenuOptions;

	List<UIBasicButton> menuOptionButtons = new List<UIBasicButton>();
	
	bool _initialized;
	
	public UIBasicButton GetButtonWithIndex(int index) {
		// Indices follow the order of the AddButton calls; an index out of range, including a
		// negative one, gives null.
		if(index >= 0 && index < menuOptionButtons.Count) return menuOptionButtons[index];
		else return null;
	}
	
	public bool isUnfolded {
		get { return showMenuOptions; }
	}
	
	public bool isVisible {
		get { return showMenuOptions; }
	}
	
	public void Init() {
		if (!_initialized) {
			showMenuOptions = false;
			gameObject.SetActive(false);		
			_initialized = true;
		}
		// Once the tutorial is complete the flag is cleared, so the next Init call hides the group
		// again.
		if(MissionSystem.isTutorialComplete) _initialized = false;
	}
	
	public void Show(bool show) {
		
		menuButton.Show(show);
		isFolding = false;
		isUnfolding = false;
				
		// The object is switched on only while Reposition runs, then left inactive so the options
		// stay hidden until Unfold.
		UIGrid grid = gameObject.GetComponent<UIGrid>();
		
		if(grid != null) {
			gameObject.SetActive(true);
			grid.Reposition();
			gameObject.SetActive(false);		
		}
	}
	
	System.Action<UIBasicButton> originalButtonCallback;
	
	public void InitMenuButton(string groupName, System.Action<UIBasicButton> callback) {
		menuButton.Init(groupName, true, true);
		menuButton.Clicked = OnMenuButton;
		// A null callback keeps whatever callback an earlier call stored.
		if(callback != null) originalButtonCallback = callback;
	}
	
	public UIBasicButton AddButton(string buttonText, System.Action<UIBasicButton> callback, FlurryEvent.ButtonEvent buttonEvent) {
		
		GameObject buttonObj = Instantiate(menuOptionPrefab) as GameObject;
		
		buttonObj.transform.parent = transform;
		buttonObj.transform.localPosition = Vector3.zero;
		buttonObj.transform.localRotation = Quaternion.identity;
		buttonObj.transform.localScale = menuOptionPrefab.transform.localScale;
		
		// The effects widget and the mission listener highlight and enable this button only while
		// a matching tutorial mission wants buttonEvent. Unfold skips enabling interaction on
		// buttons that carry a listener.
		buttonObj.AddComponent<EffectsWidget>();
		
		MissionListenerWidget listener = buttonObj.AddComponent<MissionListenerWidget>();
		listener.ListenForEvent(buttonEvent);	
		listener.enableOnListen = new GameObject[] {buttonObj};
		
		return AddButton(buttonObj, buttonText, callback);
	}
	
	public UIBasicButton AddButton(GameObject buttonObj, System.Action<UIBasicButton> callback) {
		return AddButton(buttonObj, string.Empty, callback);
	}
	
	public UIBasicButton AddButton(GameObject buttonObj, string buttonText, System.Action<UIBasicButton> callback) {
		if(buttonObj == null) {
			Error.Log("Tried to add a null button to the " + name + " button group");
			return null;
		}
		UIBasicButton button = buttonObj.GetComponent<UIBasicButton>();
		// Option buttons get false as the second Init argument, unlike the menu button in
		// InitMenuButton. The click callback replaces any earlier one.
		button.Init(buttonText, false, true);
		button.Clicked = callback;
		menuOptionButtons.Add(button);
		return button;
	}
	
	void OnMenuButton(UIBasicButton button) {
		if(originalButtonCallback != null) originalButtonCallback(button);

		// A click while the options are shown folds them, otherwise it unfolds them; either call
		// is ignored while a slide is running.
		if(showMenuOptions) Fold(false);
		else Unfold(false);
		
		if(OnMenuButtonEvent != null) OnMenuButtonEvent();
	}
	
	/// <summary>
	/// Empty body; it is pushed as the back-button action at the start of each fold or unfold and
	/// popped in OnFoldedOut and OnUnfolded.
	/// </summary>
	void ignoreBackBUttonWhileFolding() {
	}
	
	public void Unfold(bool instant = false) {
		if(isUnfolded || isFolding || isUnfolding) return;
		
		InputManager.Instance.PushBackButtonAction(ignoreBackBUttonWhileFolding);
		showMenuOptions = true;
		gameObject.SetActive(true);	
		
		Vector3 customFrom = customRootPos;
		
		if(instant) {
			// The instant path still pops the placeholder back action through OnUnfolded, and it
			// resets each button's effects before showing it.
			OnUnfolded(gameObject);
			foreach(UIBasicButton button in menuOptionButtons) {
				EffectsUIController.ResetObject(button.gameObject);
				button.gameObject.SetActive(true);
				button.EnableInteraction(true);
			}
		}
		else {
			isUnfolding = true;
						
			foreach(UIBasicButton button in menuOptionButtons) {
				// OnUnfolded runs as each slide completes and clears isUnfolding.
				EffectsUIController.SlideInFrom(button.gameObject, 0.3f, customFrom, OnUnfolded);
			}

			// Interaction is enabled only after the 0.3 second slide length, so options cannot be
			// clicked mid-slide.
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate {
				foreach(UIBasicButton button in menuOptionButtons) 
				{
					if(button.gameObject.GetComponent<MissionListenerWidget>() == null)
						button.EnableInteraction(true);
				}
			}, 0.3f);
		}
	}
	
	public void Fold(bool instant = false) {
		if(!isUnfolded || isFolding || isUnfolding) return;
		
		InputManager.Instance.PushBackButtonAction(ignoreBackBUttonWhileFolding);
		showMenuOptions = false;
		
		if(instant) { 
			isFolding = false;
			foreach(UIBasicButton button in menuOptionButtons) {
				OnFoldedOut(button.gameObject);
				button.EnableInteraction(false);
			}
		}
		else {
			isFolding = true;
			
			Vector3 customTo = customRootPos;
			
			foreach(UIBasicButton button in menuOptionButtons) {
				EffectsUIController.SlideOutTo(button.gameObject, 0.3f, customTo, OnFoldedOut);
				button.EnableInteraction(false);
			}
		}
		
	}
	
	void OnFoldedOut(GameObject obj) {
		// Only the option button is deactivated; the group object stays active after a fold.
		obj.SetActive(false);
		isFolding = false;
		InputManager.Instance.PopBackButtonAction(ignoreBackBUttonWhileFolding);
	}
	
	void OnUnfolded(GameObject obj) {
		isUnfolding = false;
		InputManager.Instance.PopBackButtonAction(ignoreBackBUttonWhileFolding);
	}
}
