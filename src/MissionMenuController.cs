/*
 * Drives the missions screen: three slots (quick, normal, long) each show the active mission's
 * summary, progress, art and reward, with a details or a collect button chosen from progress. Show
 * wires slot clicks and MissionSystem update and complete events the first time it runs, then
 * swaps the home screen for the resource HUD. Tapping a finished mission collects it, rotates the
 * slot out, refreshes it while hidden, rotates it back in and then opens the details of that
 * slot's mission. Before the tutorial is complete only the tutorial mission is shown, in the
 * normal slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;

using Debug = Studios.StrategyZ.Assertions.Debug;

public class MissionMenuController : MenuController
{
	public GameObject background;
	public GameObject missionViewParent;
	public GameObject closeButtonParent;

	/// <summary>
	/// Inspector-wired widgets for one mission slot; displayArt holds the art currently loaded
	/// under the anchor and is not serialized.
	/// </summary>
	[Serializable]
	public class MissionGroup
	{ 
		public GameObject missionParent;
		public GameObject background;
		public GameObject detailsButton;
		public GameObject collectButton;
		public GameObject characterDisplayAnchor;
		public UILabel summaryLabel;
		public UILabel progressLabel;
		public UI_RewardPanel rewardPanel;
		
		[NonSerialized]
		public GameObject displayArt;
	}

	public MissionGroup quickMissionGroup;
	public MissionGroup normalMissionGroup;
	public MissionGroup longMissionGroup;

	private HomeController        homeController;
	private ResourceHUDController resourceController;

	/// <summary>
	/// Guards the one-time listener and event subscription in Show.
	/// </summary>
	private bool isInitialized;
	/// <summary>
	/// Set only by Show; the MissionSystem event handlers ignore events while this is false.
	/// </summary>
	private bool isVisible;

	/// <summary>
	/// Mission type remembered by OnCollectMission so the rotate-out callback, which receives only
	/// the GameObject, knows which slot to refresh.
	/// </summary>
	private MissionType updateMissionType;
	private Vector3 updateMissionPos;

	public override void Show(bool show)
	{
		// Listeners and event handlers are added only once, since each += on a later Show would
		// add another copy and fire the handler repeatedly.
		if(!isInitialized)
		{
			UIEventListener.Get(quickMissionGroup.missionParent).onClick += OnDetailsQuickMissionButton;
			UIEventListener.Get(normalMissionGroup.missionParent).onClick += OnDetailsNormalMissionButton;
			UIEventListener.Get(longMissionGroup.missionParent).onClick   += OnDetailsLongMissionButton;

			MissionSystem.OnMissionUpdateEvent += OnMissionUpdate;
			MissionSystem.OnMissionCompleteEvent += OnMissionComplete;
			isInitialized = true;
		}

		background.SetActive(show);

		if(closeButton != null && show)
		{
			closeButton.Clicked = OnCloseButton;
		}

		// The home screen is hidden while missions are shown and restored on hide; the resource
		// HUD does the opposite.
		homeController = GUIControllers.GetController<HomeController>();
		homeController.Show(!show);

		resourceController = GUIControllers.GetController<ResourceHUDController>();
		resourceController.Show(show);

		// This override does not call base.Show, so it drives the menu background, title and its
		// own activation itself.
		if(show)
		{
			isVisible = true;
			MenuBackground.SetTitleText(titleText);
			MenuBackground.Show( true, null );
			gameObject.SetActive(true);
			missionViewParent.SetActive(true);
			closeButtonParent.SetActive(true);
			if (MissionSystem.isTutorialComplete) {
				UpdateMissionGroup (MissionType.Quick);
				UpdateMissionGroup (MissionType.Normal);
				UpdateMissionGroup (MissionType.Long);
			} else {
				// During the tutorial the tutorial mission fills the normal slot and the other two
				// slots are hidden.
				UpdateMissionGroup (MissionType.Tutorial);
				GetMissionGroup (MissionType.Quick).missionParent.SetActive (false);
				GetMissionGroup (MissionType.Long).missionParent.SetActive (false);
			}
			FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.Missions);
		}
		else
		{
			isVisible = false;
			MenuBackground.HideTitleText();
			MenuBackground.Show( false, null );
			gameObject.SetActive(false);
			// Leaving the screen clears the completed-mission badge flag.
			BadgeManager.hasCompletedMission = false;
			FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.Missions);
		}
	}

	private void OnTransitionOut(GameObject obj)
	{   
		gameObject.SetActive(false);
	}

	private void UpdateMissionGroup (MissionType missionType)
	{
		MissionGroup missionGroup = GetMissionGroup(missionType);
		if(missionGroup == null)
		{
			return;
		}

		MissionObject mission = MissionSystem.GetActiveMission(missionType);
		if(mission == null)
		{
			Debug.LogError("Tried to display info for a null mission: " + missionType);
			return;
		}

		// Progress is clamped to the requirement: with 7 of 5 events done the label reads [ 5 / 5
		// ] and the collect button shows instead of details.
		int eventCount = Mathf.Min(mission.objective.currentEventCount, mission.objective.requiredEventCount);

		// While the menu is inactive the slot is left as it is; the next Show refreshes it.
		if(gameObject.activeInHierarchy)
		{
			missionGroup.missionParent.SetActive(true);

			string summary = mission.summaryText;

			summary += "\n" 
	                + "[000000]"
	                + "[ " + eventCount 
                    + " / " + mission.objective.requiredEventCount + " ]";

			missionGroup.summaryLabel.text = summary;

			// The previous art is destroyed before new art loads so repeated refreshes do not
			// stack copies under the anchor.
			if(missionGroup.displayArt != null)
			{
				GameObject.Destroy(missionGroup.displayArt);
			}

			// Only the first dialog entry's small display art is used.
			missionGroup.displayArt = Util.LoadArt(mission.dialogDetails[0].smallDisplay, missionGroup.characterDisplayAnchor);
			missionGroup.rewardPanel.Set(mission.reward);

			bool isReadyToComplete = (eventCount >= mission.objective.requiredEventCount);
			missionGroup.detailsButton.SetActive(!isReadyToComplete);
			missionGroup.collectButton.SetActive(isReadyToComplete);
		}
	}

	private MissionGroup GetMissionGroup (MissionType missionType)
	{
		MissionGroup missionGroup = null;

		// Tutorial and Normal share the normal slot; any other type yields null, which
		// UpdateMissionGroup treats as nothing to show.
		switch(missionType)
		{
			case MissionType.Tutorial:
				missionGroup = normalMissionGroup;
				break;
			case MissionType.Quick:
				missionGroup = quickMissionGroup;
				break;
			case MissionType.Normal:
				missionGroup = normalMissionGroup;
				break;
			case MissionType.Long:
				missionGroup = longMissionGroup;
				break;
		}

		return missionGroup;
	}

	private void OnDetailsQuickMissionButton(GameObject button)
	{
		if(MissionSystem.IsMissionComplete(MissionType.Quick))
		{
			FlurryEvent.LogButtonPress (FlurryEvent.ButtonEvent.MISSIONS_Quick);
			OnCollectMission(MissionType.Quick, true);
		}
		else
		{
			OnShowMissionDetails(MissionType.Quick);
		}
	}

	private void OnDetailsNormalMissionButton(GameObject button)
	{
		// Before the tutorial completes, the normal slot only opens the tutorial mission's
		// details.
		if(MissionSystem.isTutorialComplete)
		{
			if(MissionSystem.IsMissionComplete(MissionType.Normal))
			{
				FlurryEvent.LogButtonPress (FlurryEvent.ButtonEvent.MISSIONS_Normal);
				OnCollectMission(MissionType.Normal, true);
			}
			else
			{
				OnShowMissionDetails(MissionType.Normal);
			}
		}
		else
		{
			OnShowMissionDetails( MissionType.Tutorial );
		}
	}

	private void OnDetailsLongMissionButton(GameObject button)
	{
		if(MissionSystem.IsMissionComplete(MissionType.Long))
		{
			FlurryEvent.LogButtonPress (FlurryEvent.ButtonEvent.MISSIONS_Long);
			OnCollectMission(MissionType.Long, true);
		}
		else
		{
			OnShowMissionDetails(MissionType.Long);
		}
	}

	private void OnShowMissionDetails(MissionType missionType)
	{
		var mission = MissionSystem.GetActiveMission(missionType);
		MissionDialog dialog = mission.dialogDetails[0];
		if(dialog == null)
		{
			return;
		}

		// The back button is disabled while the shout-out is open and re-enabled when it closes,
		// so back presses don't close this menu underneath it.
		EnableBackButton(false);
		var shoutout = ApocGUI.LargeShoutOut(dialog.dialogText, dialog.titleText, dialog.largeDisplay, mission.reward);
		shoutout.Closed = ()=>
		{
			// The handler clears itself first so it runs once per shout-out.
			shoutout.Closed = null;
			OnCloseMissionDetails();
			EnableBackButton(true);
		};
	}

	private void OnCloseMissionDetails()
	{
		if(MissionSystem.isTutorialComplete)
		{
			UpdateMissionGroup(MissionType.Quick);
			UpdateMissionGroup (MissionType.Normal);
			UpdateMissionGroup (MissionType.Long);
		}
		else
		{
			UpdateMissionGroup (MissionType.Tutorial);
		}
	}

	private void OnCollectMission(MissionType missionType, bool collectReward)
	{
		updateMissionType = missionType;

		// Note: We rotate out and collect the reward and rotate back in
		// only if the user tapped the mission prior to completion; otherwise
		// OnMissionComplete() will handle this behavior.
		if(collectReward)
		{
			// Runs before the rotate-out starts, so the slot refresh in OnOldMissionTransitionOut
			// sees the mission state after collection.
			MissionSystem.CollectMissionAndMoveOn(missionType);
		}
		
		MissionGroup missionGroup = GetMissionGroup(missionType);
		if(missionGroup != null)
		{
			// Rotates out over 0.2 s; the details shout-out opens at 0.4 s, after the slot has
			// been refreshed and has started rotating back in.
			EffectsUIController.RotateOut(missionGroup.missionParent, 0.2f, new Vector3(0, 90, 0), OnOldMissionTransitionOut);
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(delegate() {
				OnShowMissionDetails(missionType);
			}, 0.4f);
		}
	}

	private void OnOldMissionTransitionOut(GameObject obj)
	{
		// The slot is refreshed while turned edge-on, so the content swap is not seen.
		UpdateMissionGroup(updateMissionType);
		StartCoroutine(StupidHackToWorkAroundUITweener(obj));

	}

	private IEnumerator StupidHackToWorkAroundUITweener(GameObject obj)
	{
		// Rotation back in waits for the end of the frame instead of starting inside the
		// rotate-out's completion callback.
		yield return new WaitForEndOfFrame();
		EffectsUIController.RotateIn(obj, 0.2f, new Vector3(0, 90, 0));
	}
	
	// [Events]
	private void OnMissionUpdate(MissionObject missionObj)
	{
		if(isVisible)
		{
			UpdateMissionGroup(missionObj.missionType);
		}
	}
	
	private void OnMissionComplete(MissionObject missionObj)
	{
		if(isVisible)
		{
			// If the mission is set to auto complete ( i.e. we didn't trigger it ),
			// we should claim the mission right away.
			if(missionObj.autoComplete)
			{
				// false: the reward is not collected here; the slot only animates out, refreshes
				// and rotates back in.
				OnCollectMission(missionObj.missionType, false);
			}
			else
			{
				UpdateMissionGroup(missionObj.missionType);
			}
		}
	}
}
