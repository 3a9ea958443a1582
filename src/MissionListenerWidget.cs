/*
 * Highlights and enables a UI object while a tutorial mission asks for a chosen button event,
 * optionally narrowed by item and by mission type. While enabled it subscribes to mission start
 * and complete events. Each start runs SyncEffectWithMissionState, which resets to effects off and
 * widgets on, waits for the model, then either turns effects on for a match or disables the
 * widgets when a listed mission curve is active and no override mission applies. Completing a
 * mission turns effects off and widgets back on. Listeners added with AddChild extend the match to
 * their own filters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionListenerWidget : MonoBehaviour {
	
	public FlurryEvent.ButtonEvent buttonEventToListenFor;
	public ItemStaticProperties itemPropertiesToListenFor;
	public MissionType missionTypeToListenFor;
	
	/// <summary>
	/// Objects whose EffectsWidget is switched by ToggleEffects.
	/// </summary>
	public GameObject[] enableOnListen;
	public MissionCurve[] disableOnCurve;
	public MissionObject[] missionOverrides; 
	public bool hideOnDisable;
	/// <summary>
	/// AddChild ignores widgets unless this is set.
	/// </summary>
	public bool listenToChildren;
	
	bool isListening;
	bool isDestroyed;
	List<MissionListenerWidget> childListeners;
	
	public void ListenForEvent(FlurryEvent.ButtonEvent buttonEvent, ItemStaticProperties props = null, MissionType missionType = MissionType.Undefined) {
		
		buttonEventToListenFor = buttonEvent;
		itemPropertiesToListenFor = props;
		missionTypeToListenFor = missionType;
		
		gameObject.SetActive(true);
		
		// The coroutine runs on the shared helper object, not on this widget, so deactivating or
		// destroying this object does not stop it; that is why it checks isDestroyed and
		// activeSelf after waiting.
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(SyncEffectWithMissionState());
		
	}
	
	void OnEnable() {
		
		// The flag keeps a re-enable from subscribing the handlers twice.
		if(!isListening) {
			MissionSystem.OnMissionStartEvent += OnMissionStart;
			MissionSystem.OnMissionCompleteEvent += OnMissionComplete;
			isListening = true;
		}
		
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(SyncEffectWithMissionState());
	}
		
	void OnDisable() {
		
		if(isListening) {
			MissionSystem.OnMissionStartEvent -= OnMissionStart;
			MissionSystem.OnMissionCompleteEvent -= OnMissionComplete;
			isListening = false;
		}
		
		ToggleEffects(false);
	}
	
	void OnDestroy() {
		isDestroyed = true;
	}
	
	void OnMissionStart(MissionObject mission) {
		
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(SyncEffectWithMissionState(mission));
	}
	
	void OnMissionComplete(MissionObject mission) {
		
		// A completed mission resets this widget whether or not it was one this widget listens
		// for.
		ToggleEffects(false);
		ToggleWidgets(true);
	}
	
	IEnumerator SyncEffectWithMissionState(MissionObject mission = null) {
		
		ToggleEffects(false);
		ToggleWidgets(true);
		
		yield return new WaitForEndOfFrame();	
		
		// Waits frame by frame until the model is available; mission state is read only after
		// that.
		while(!Model.modelIsAvailable) 
			yield return new WaitForEndOfFrame();	

		if(isDestroyed) yield break;
		
		if(!gameObject.activeSelf) yield break;
				
		bool found = false;
		
		// Every active mission is scanned, as well as the one just started. Only button-press
		// objectives count among the active ones.
		foreach(KeyValuePair<string, MissionObject> kvp in MissionSystem.activeMissions) {
			if(kvp.Value.objective.eventKey == FlurryEventKey.ButtonPress && IsListeningForMission(kvp.Value)) {
				found = true;
				break;
			}
		}
		if(!found && mission != null && IsListeningForMission(mission)) found = true;
		
		if(found) {
			ToggleEffects(true);
		}
		else {
			
			ToggleEffects(false);
			
			if(disableOnCurve != null && disableOnCurve.Length > 0) {				
				for(int i=0; i<disableOnCurve.Length; ++i) {
					if(disableOnCurve[i] != null && MissionSystem.IsMissionCurveActive(disableOnCurve[i])) {
						bool foundOverride = false;
						
						if(missionOverrides != null && missionOverrides.Length > 0) {
							// A mission counts as an override when it is the one just started
							// (matched by ID) or when it is active (matched by reference); either
							// keeps the widgets enabled despite the active curve.
							if(mission != null) {
								foreach(MissionObject overrideMission in missionOverrides) {
									if(overrideMission != null) if(overrideMission.missionID == mission.missionID) foundOverride = true;
								}
							}
							if(!foundOverride) {
								foreach(KeyValuePair<string, MissionObject> kvp in MissionSystem.activeMissions) {
									foreach(MissionObject overrideMission in missionOverrides) {
										if(kvp.Value == overrideMission) foundOverride = true;
									}
									if(foundOverride) break;
								}								
							}
						}
						
						if(!foundOverride) ToggleWidgets(false);
					}
				}
			}
		}
	}
	
	public void AddChild(MissionListenerWidget widget) {
		if(!listenToChildren) return;
		
		if(childListeners == null) childListeners = new List<MissionListenerWidget>();
		if(widget != null) childListeners.Add(widget);
	}
	
	public bool IsListeningForMission(MissionObject mission) {
		
		// Only missions on a tutorial curve can match; any other curve returns false without
		// checking the children.
		if(mission.missionCurve.curveType != MissionType.Tutorial) {
			return false;
		}
		
		bool isMatch = false;
		
		bool buttonMatch = false;
		bool itemMatch = false;
		bool missionMatch = false;
		
		//confirm BUTTON PRESS was specified
		foreach(MissionObject.EventParameter param in mission.objective.parameters) {
			
			if(!buttonMatch && param.val == buttonEventToListenFor.ToString()) { 
				
				buttonMatch = true;
				
				// With no item filter and the mission type settled, the button match is enough, so the scan stops early.
				if(itemPropertiesToListenFor == null && (missionMatch || missionTypeToListenFor == MissionType.Undefined)) break;			
			}
			else if(!itemMatch && itemPropertiesToListenFor != null && param.val == itemPropertiesToListenFor.name) { 
				
				itemMatch = true;
			}
			// Runs once per parameter, so a mission with no parameters never matches, even on
			// mission type.
			if(!missionMatch && missionTypeToListenFor != MissionType.Undefined && mission.missionCurve.curveType == missionTypeToListenFor) {
				
				missionMatch = true;
			}			
		}
		
		// Every filter that is set must match; a null item filter or an Undefined mission type
		// counts as satisfied.
		if(buttonMatch && (itemMatch || itemPropertiesToListenFor == null) && (missionMatch || missionTypeToListenFor == MissionType.Undefined)) {
			isMatch = true;
		}
		
		if(listenToChildren && childListeners != null) {
			
			foreach(MissionListenerWidget child in childListeners) {
			
				if(child.IsListeningForMission(mission)) {
					isMatch = true;				
					break;
				}
			}
		}
		
		return isMatch;
	}
	
	public void ToggleEffects(bool enable) {
		
		if(enableOnListen == null) return;
		
		for(int i=0; i<enableOnListen.Length; ++i) {
			GameObject obj = enableOnListen[i];
			
			if(obj != null) {
				
				EffectsWidget fx = obj.GetComponent<EffectsWidget>();
				
				if(fx != null) {
						
					if(enable) {						
						fx.Activate();						
						// Interaction is enabled on this widget's own button, once for each listed
						// object that has effects.
						UIBasicButton button = gameObject.GetComponent<UIBasicButton>();
						if(button != null) button.EnableInteraction(true);
					}
					else {
						fx.Deactivate();
					}
				}
			}
		}
	}
	
	void ToggleWidgets(bool enable) {
		
		// With hideOnDisable the whole object is hidden; otherwise only the first button in it or
		// its children has interaction switched. Enabling never reactivates a hidden object.
		if(!enable && hideOnDisable)
			gameObject.SetActive(false);
		else {
			UIBasicButton button = gameObject.GetComponentInChildren<UIBasicButton>();
			if(button != null)
				button.EnableInteraction(enable);
		}
	}
}
