/*
 * Tracks the player's missions, organised into mission curves: tutorial, quick, normal, long,
 * persistent, achievements and hints. Load reads the saved progress for each curve through the
 * current player's mission key/value store, puts the current mission of each curve into
 * activeMissions, and then subscribes OnMissionEvent to FlurryEvent.OnFlurryEvent. Each incoming
 * event is matched against every active mission's objective, and the counter of each matching
 * mission is raised and saved. A mission that reaches its required count raises the complete event
 * and may be collected. Collecting pays the reward and activates the next mission in the curve, or
 * marks the curve COMPLETE when no mission follows. The skip and prompt helpers drive that same
 * collect path to fast-forward through the tutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MissionSystem
{
	/// <summary>
	/// Store keys for the four single-mission curves; each curve's value is either
	/// "missionID,eventCount" or COMPLETE.
	/// </summary>
	private const string PREFSKEY_TUTORIAL_MISSION = "MISSION_TUTORIAL";
	private const string PREFSKEY_QUICK_MISSION = "MISSION_QUICK";
	private const string PREFSKEY_NORMAL_MISSION = "MISSION_NORMAL";
	private const string PREFSKEY_LONG_MISSION = "MISSION_LONG";
	/// <summary>
	/// Persistent curve keys get "_" and the curve's first mission ID appended, so each persistent
	/// curve has its own entry.
	/// </summary>
	private const string PREFSKEY_PERSISTENT_MISSION = "MISSION_PERS";  // persistent curves
	/// <summary>
	/// Achievement and hint keys get the mission ID appended; their stored value is the bare event
	/// count or COMPLETE.
	/// </summary>
	private const string PREFSKEY_ACHIEVEMENT = "ACHIEVE_";  // achievements
	private const string PREFSKEY_HINT = "HINT_";
	/// <summary>
	/// Sentinel value stored in place of progress once a curve, achievement or hint is finished;
	/// every loader checks for it before parsing.
	/// </summary>
	private const string MISSION_CURVE_COMPLETE = "COMPLETE";

	/// <summary>
	/// Keyed by the curve's store key for the curve types, and by the per-mission key for
	/// achievements and hints. A curve therefore holds at most one active mission, while every
	/// unfinished achievement and hint is active at once.
	/// </summary>
	public static Dictionary<string, MissionObject> activeMissions = new Dictionary<string, MissionObject>();

	/// <summary>
	/// Null while no model exists. The helpers that read and write the store go through this
	/// property.
	/// </summary>
	private static Player player { get { return Model.model != null ? Model.model.currentPlayer : null; } }

	/// <summary>
	/// True only while the tutorial is unfinished and the active tutorial mission carries the one
	/// fixed mission ID compared below.
	/// </summary>
	public static bool isRepairMissionActive()
	{
		return activeMissions != null && !isTutorialComplete && activeMissions.ContainsKey(PREFSKEY_TUTORIAL_MISSION)
			? activeMissions[PREFSKEY_TUTORIAL_MISSION].missionID == "2f9b18791ea3c4e61bcf338ead96e8a6"
			: false;
	}

	/// <summary>
	/// Reading this property has a side effect: when the stored tutorial value is COMPLETE, it also
	/// flags the current player as having finished the tutorial.
	/// </summary>
	public static bool isTutorialComplete
	{
		get
		{
			if (!HasMissionKey(PREFSKEY_TUTORIAL_MISSION)) return false;
			if (GetMissionValue(PREFSKEY_TUTORIAL_MISSION) != MISSION_CURVE_COMPLETE) return false;
			if (player != null) player.hasCompletedTutorial = true;

			return true;
		}
	}

	/// <summary>
	/// True when any active mission, of any curve, is marked as a tutorial battle.
	/// </summary>
	public static bool isTutorialBattle
	{
		get
		{
			foreach (KeyValuePair<string, MissionObject> itr in activeMissions)
				if (itr.Value.tutorialBattle) return true;

			return false;
		}
	}

	/// <summary>
	/// Cleared by SkipTutorial so that missions activated while skipping do not raise
	/// OnMissionStartEvent.
	/// </summary>
	private static bool broadcastMissionStart = true;

	public delegate void MissionStartEvent(MissionObject mission);
	/// <summary>
	/// Raised from ActivateMission only for missions that start from a count of zero, are not
	/// achievements or hints, and are not activated with skip.
	/// </summary>
	public static event MissionStartEvent OnMissionStartEvent;

	public delegate void MissionUpdateEvent(MissionObject mission);
	/// <summary>
	/// Raised after a matching event leaves the mission's count still below its required count.
	/// </summary>
	public static event MissionUpdateEvent OnMissionUpdateEvent;

	public delegate void MissionCompleteEvent(MissionObject mission);
	/// <summary>
	/// Raised when the count becomes exactly equal to the required count, and by
	/// DebugFinishMissionImmediately.
	/// </summary>
	public static event MissionCompleteEvent OnMissionCompleteEvent;

	/// <summary>
	/// Guards against subscribing twice. Removing a newly constructed delegate still detaches the
	/// handler, because delegates with the same target and method compare equal.
	/// </summary>
	private static bool isListening = false;
	public static void ListenForEvents(bool listen)
	{
		if (listen && !isListening)
		{
			isListening = true;
			FlurryEvent.OnFlurryEvent += new FlurryEvent.FlurryEventDelegate(OnMissionEvent);
		}
		else if (!listen && isListening)
		{
			isListening = false;
			FlurryEvent.OnFlurryEvent -= new FlurryEvent.FlurryEventDelegate(OnMissionEvent);
		}
	}

	public static bool IsListeningForEvents
	{
		get { return isListening; }
	}

	/// <summary>
	/// Writes every active mission back to the player's store.
	/// </summary>
	public static void Save()
	{
		foreach (KeyValuePair<string, MissionObject> itr in activeMissions)
			SaveMissionData(itr.Value);
	}

	/// <summary>
	/// Achievements and hints store only their count under their own key. Other missions store
	/// "id,count" under their curve's key; for example, mission m1 at count 3 is saved as "m1,3".
	/// </summary>
	private static void SaveMissionData(MissionObject missionObj)
	{
		if (missionObj != null)
		{
			if (missionObj.missionType == MissionType.Achievement || missionObj.missionType == MissionType.Hint)
			{
				string key = missionObj.missionType == MissionType.Achievement ? GetAchievementKey(missionObj) : GetHintKey(missionObj);
				string val = missionObj.objective.currentEventCount.ToString();
				SetMissionValue(key, val);
			}
			else
			{
				string key = GetPrefsKey(missionObj.missionType, missionObj.missionCurve);
				string val = GetPrefsValue(missionObj);
				SetMissionValue(key, val);
			}
		}
		else
		{
			Warning.Log("Tried to save null mission data.");
		}
	}

	/// <summary>
	/// Rebuilds activeMissions from scratch. Curves load before the tutorial check, which reads
	/// isTutorialComplete and player.level. A player above level 2 with an unfinished tutorial gets
	/// the tutorial curve loaded and then skipped in full. For other players, the tutorial is
	/// loaded through InitTutorial.
	/// </summary>
	public static void Load()
	{
		activeMissions.Clear();

		LoadMissionData(MissionType.Quick, Model.missionCurves.quickCurve);
		LoadMissionData(MissionType.Normal, Model.missionCurves.normalCurve);
		LoadMissionData(MissionType.Long, Model.missionCurves.longCurve);
		foreach (MissionCurve itr in Model.missionCurves.persistentCurves)
			LoadMissionData(MissionType.Persistent, itr);
		LoadAchievementData(Model.missionCurves.achievements);
		LoadHintData(Model.missionCurves.hints);

		if (!isTutorialComplete && player.level > 2)
		{
			LoadMissionData(MissionType.Tutorial, Model.missionCurves.tutorialCurve);
			player.hasCompletedTutorial = true;
			SkipEntireTutorial();
		}

		// The UI is initialised and events are subscribed only after activeMissions is complete,
		// so the first event already sees every curve.
		MissionUIHandler.Init();

		ListenForEvents(true);
	}

	/// <summary>
	/// Makes InitTutorial run its choice at most once.
	/// </summary>
	private static bool tutorialInitialized = false;

	/// <summary>
	/// Picks one path, depending on the tutorial bucket. Bucket None loads the tutorial and skips
	/// it. A skippable bucket on the player's first session (numSessions of 1 or less) asks the
	/// player first. Any other case starts the tutorial.
	/// </summary>
	public static void InitTutorial()
	{
		if (!tutorialInitialized && player != null)
		{
			tutorialInitialized = true;
			TutorialBucket bucket = Model.bucketDefinition.tutorial;

			if (bucket == TutorialBucket.None)
			{
				MissionSystem.LoadMissionData(MissionType.Tutorial, Model.missionCurves.tutorialCurve);
				SkipEntireTutorial();
			}
			else if (Model.bucketDefinition.canSkipTutorial && Model.model.currentPlayer.numSessions <= 1)
			{
				ConfirmSkipTutorial();
			}
			else
			{
				StartTutorial();
			}
		}
	}

	static void StartTutorial()
	{
		MissionSystem.LoadMissionData(MissionType.Tutorial, Model.missionCurves.tutorialCurve);
		FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.LAUNCH_NewUser, null);
	}

	/// <summary>
	/// Sets the mission's type, curve and count, and registers it in activeMissions under the key
	/// for its type, replacing whatever that key held. With skip set, it returns before the intro
	/// commands and before the start event, so skipped missions produce no camera moves, selections
	/// or start broadcasts.
	/// </summary>
	private static void ActivateMission(ref MissionObject missionObj, MissionType missionType, MissionCurve missionCurve, int progressCount, bool skip = false)
	{
		missionObj.missionType = missionType;
		missionObj.missionCurve = missionCurve;
		missionObj.objective.currentEventCount = progressCount;

		string missionKey;
		switch (missionType)
		{
			case MissionType.Achievement: missionKey = GetAchievementKey(missionObj); break;
			case MissionType.Hint: missionKey = GetHintKey(missionObj); break;
			default: missionKey = GetPrefsKey(missionType, missionCurve); break;
		}
		activeMissions[missionKey] = missionObj;

		missionObj.startTime = Time.time;

		if (skip) return;

		for (int i = 0; i < missionObj.executeIntro.Length; ++i)
			ExecuteMissionCommand(missionObj.executeIntro[i]);

		// Resumed missions, whose progress is above zero, do not broadcast a start again.
		if (broadcastMissionStart && (progressCount == 0)
			&& (missionType != MissionType.Achievement)
			&& (missionType != MissionType.Hint)
			&& (OnMissionStartEvent != null)) OnMissionStartEvent(missionObj);
	}

	/// <summary>
	/// Focus and select commands run through a callback after execute.delay, so the scene can
	/// update first. DestroyBuilding, the refill, scrap and arrow commands act at once.
	/// </summary>
	private static void ExecuteMissionCommand(MissionExecute execute)
	{
		switch (execute.command)
		{
			case MissionExecute.Command.FocusOnBuilding:
				SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(
					delegate()
					{
						Placeable placeable = FindBuildingInScene(execute.item);
						if (placeable != null)
							CameraControl.Instance.LookAtPosition(placeable.me.GetCenterPosition(), 2.0f);
					}, execute.delay);
				break;
			case MissionExecute.Command.FocusOnPosition:
				SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(
					delegate()
					{
						CameraControl.Instance.LookAtPosition(execute.spawnPos, 2.0f);
					}, execute.delay);
				break;
			case MissionExecute.Command.DestroyBuilding:
				Placeable ptest = FindBuildingInScene(execute.item);
				if (ptest != null) ptest.me.NeedsRepair = true;
				break;
			case MissionExecute.Command.SelectBuilding:
				SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(
					delegate()
					{
						Placeable placeable = FindBuildingInScene(execute.item);
						if (placeable != null)
						{
							HomeState.instance.DeselectBuilding(true);
							HomeState.instance.SelectBuilding(placeable, true);
							GUIControllers.GetController<BuildingPopupController>().selectedBuilding = placeable.me;
						}
					}, execute.delay);
				break;
			case MissionExecute.Command.RefillResourceGenerators:
				Util.RefillAllResourceGenerators();
				break;
			// Scrap is raised to at least scrapGoal and then scrapBonus is added. For example,
			// scrap 30 with a goal of 100 and a bonus of 20 ends at 120, and scrap 150 ends at
			// 170.
			case MissionExecute.Command.GiveScrap:
				if (Model.model.currentPlayer.scrap < execute.scrapGoal)
					Model.model.currentPlayer.scrap = execute.scrapGoal;
				Model.model.currentPlayer.scrap += execute.scrapBonus;
				break;
			case MissionExecute.Command.HideArrow:
				EffectsUIController.Instance.ShowFinder(false);
				break;
			case MissionExecute.Command.ShowArrow:
				EffectsUIController.Instance.ShowFinder(true);
				break;

		}
	}

	/// <summary>
	/// Returns the first grid object whose properties equal props or are an upgrade of it. Returns
	/// null when none matches.
	/// </summary>
	private static Placeable FindBuildingInScene(ItemStaticProperties props)
	{
		int count = GridSpace.Instance.GridObjects.Count;
		for (var i = 0; i < count; ++i)
		{
			var placeable = GridSpace.Instance.GridObjects[i];
			if (placeable.me.Properties == props || Util.IsUpgradeOf(placeable.me.Properties, props))
				return placeable;
		}

		return null;
	}

	/// <summary>
	/// Reports no key when there is no player, which makes the loaders treat the curve as new.
	/// </summary>
	private static bool HasMissionKey(string key)
	{
		if (player != null) return player.HasMissionKey(key);
		return false;
	}

	private static string GetMissionValue(string key)
	{
		return player.GetMissionValue(key);
	}

	private static void SetMissionValue(string key, string val)
	{
		player.SetMissionValue(key, val);
	}

	private static void RemoveMissionKey(string key)
	{
		player.RemoveMissionKey(key);
	}

	/// <summary>
	/// Three cases. With no saved key, the curve starts at its first linear mission, or its first
	/// recycled one, at count 0 and is saved right away; a curve with no missions stays inactive. A
	/// COMPLETE value leaves the curve inactive. Any other value is parsed as
	/// "missionID,eventCount" and resumed.
	/// </summary>
	private static void LoadMissionData(MissionType missionType, MissionCurve missionCurve)
	{
		MissionObject activeMission = null;

		string missionPrefsKey = GetPrefsKey(missionType, missionCurve);
		if (!HasMissionKey(missionPrefsKey))
		{
			// load first mission
			if (missionCurve.linearMissions.Count > 0) activeMission = missionCurve.linearMissions[0];
			else if (missionCurve.recycledMissions.Count > 0) activeMission = missionCurve.recycledMissions[0];
			else
			{
				return;
			}

			ActivateMission(ref activeMission, missionType, missionCurve, 0, false);
			// A fresh curve records its start time. A resumed curve gets -1 below.
			missionCurve.startTime = Time.time;

			SaveMissionData(activeMission);
		}
		else
		{
			string missionData = GetMissionValue(missionPrefsKey);

			if (missionData == MISSION_CURVE_COMPLETE) return;

			// Any value that does not split into exactly two parts is treated as corrupted: the
			// curve restarts at its first mission, and that default is saved over the bad value.
			string[] missionParams = missionData.Split(','); // format = missionID,eventCount
			if (missionParams.Length != 2)
			{
				Error.Log(missionPrefsKey + " mission data is corrupted: " + missionData);
				if (missionCurve.linearMissions.Count > 0) activeMission = missionCurve.linearMissions[0];
				else activeMission = missionCurve.recycledMissions[0];
				ActivateMission(ref activeMission, missionType, missionCurve, 0, false);

				SaveMissionData(activeMission);  // resave default data
				return;
			}
			else
			{
				// Achievements and hints look up the exact mission. Other curves resume at a
				// checkpoint, which can be an earlier mission than the one saved.
				if (missionType == MissionType.Achievement || missionType == MissionType.Hint)
					activeMission = FindMission(missionCurve, missionParams[0]);
				else
					activeMission = FindCheckpointMission(missionCurve, missionParams[0]);

				if (activeMission != null)
				{
					int eventCount = 0;
					// The saved count is kept only when the lookup returned the saved mission
					// itself. After a fallback to a checkpoint, and for persistent curves, the
					// count is 0 because the parse is never reached.
					if (missionType != MissionType.Persistent && activeMission.missionID == missionParams[0] && !int.TryParse(missionParams[1], out eventCount))
					{
						Error.Log(missionPrefsKey + " mission count is corrupted, resetting to 0");
						eventCount = 0;
					}
					ActivateMission(ref activeMission, missionType, missionCurve, eventCount, false);
				}
			}

			missionCurve.startTime = -1;
		}

		// Reached when the saved ID matches no mission. The tutorial is then skipped in full; any
		// other curve restarts at its first linear mission without saving.
		if (activeMission == null)
		{
			if (missionCurve.curveType == MissionType.Tutorial) SkipEntireTutorial();
			else
			{
				activeMission = missionCurve.linearMissions[0];
				ActivateMission(ref activeMission, missionType, missionCurve, 0, false);
			}
			return;
		}
	}

	/// <summary>
	/// Linear achievements are one-shot and recycled ones repeat. The repeat flag decides, at
	/// collect time, whether an achievement starts again from zero.
	/// </summary>
	private static void LoadAchievementData(MissionCurve missionCurve)
	{
		foreach (MissionObject missionObj in missionCurve.linearMissions)
		{
			LoadAchievementMission(missionCurve, missionObj);
			missionObj.repeat = false;
		}

		foreach (MissionObject missionObj in missionCurve.recycledMissions)
		{
			LoadAchievementMission(missionCurve, missionObj);
			missionObj.repeat = true;
		}
	}

	private static void LoadHintData(MissionCurve missionCurve)
	{
		foreach (MissionObject missionObj in missionCurve.linearMissions)
		{
			LoadHintMission(missionCurve, missionObj);
			missionObj.repeat = false;
		}
	}

	private static void LoadAchievementMission(MissionCurve missionCurve, MissionObject missionObj)
	{
		string achievementKey = GetAchievementKey(missionObj);
		int eventCount = 0;
		if (HasMissionKey(achievementKey))
		{
			string eventCountStr = GetMissionValue(achievementKey);
			if (eventCountStr == MISSION_CURVE_COMPLETE) return;
			if (!int.TryParse(eventCountStr, out eventCount))
			{
				Warning.Log(achievementKey + " (" + missionObj.name + ") achievement data is corrupted: " + eventCountStr);
				eventCount = 0;
			}
		}
		ActivateMission(ref missionObj, MissionType.Achievement, missionCurve, eventCount, false);
	}

	/// <summary>
	/// Only the COMPLETE marker is read back. An unfinished hint always restarts at a count of 0,
	/// whatever count was stored.
	/// </summary>
	private static void LoadHintMission(MissionCurve missionCurve, MissionObject missionObj)
	{
		string achievementKey = GetHintKey(missionObj);
		int eventCount = 0;
		if (HasMissionKey(achievementKey))
		{
			string eventCountStr = GetMissionValue(achievementKey);
			if (eventCountStr == MISSION_CURVE_COMPLETE) return;
		}
		ActivateMission(ref missionObj, MissionType.Hint, missionCurve, eventCount, false);
	}

	/// <summary>
	/// Finds the mission that follows missionID. The last linear mission leads to the first
	/// recycled one, and recycled missions wrap from the last back to the first. Returns null when
	/// the ID is missing or nothing follows, which callers read as the end of the curve.
	/// </summary>
	private static MissionObject FindNextMission(MissionCurve missionCurve, string missionID)
	{
		return FindMission(missionCurve, missionID, true, false);
	}

	/// <summary>
	/// Finds the mission to resume at: the saved mission itself, or the latest checkpoint before it
	/// when the saved mission is not a checkpoint.
	/// </summary>
	private static MissionObject FindCheckpointMission(MissionCurve missionCurve, string missionID)
	{
		return FindMission(missionCurve, missionID, false, true);
	}

	/// <summary>
	/// stepNumber is written onto the shared mission objects from the curve, not onto copies.
	/// Example with checkpoint set and linear missions [A (checkpoint), B, C] where the saved ID is
	/// C: A is recorded as the checkpoint at step 0, and C matches at step 2. Because C is not a
	/// checkpoint, A is returned with its count reset to 0.
	/// </summary>
	private static MissionObject FindMission(MissionCurve missionCurve, string missionID, bool next = false, bool checkpoint = false)
	{
		MissionObject nextMission = null;
		MissionObject checkpointMission = null;

		int count = missionCurve.linearMissions.Count;
		for (int i = 0; i < count; ++i)
		{
			MissionObject linearMission = missionCurve.linearMissions[i];

			if (linearMission == null) continue;

			if (missionID == linearMission.missionID)
			{
				if (next)
				{
					if (i < count - 1)
					{
						nextMission = missionCurve.linearMissions[i + 1];
						nextMission.stepNumber = i + 1;
					}
					else if (missionCurve.recycledMissions != null && missionCurve.recycledMissions.Count > 0)    // recycled missions
						nextMission = missionCurve.recycledMissions[0];
				}
				else
				{
					nextMission = linearMission;
					nextMission.stepNumber = i;
				}
				break;
			}
			else if (checkpoint && linearMission.checkpoint)
			{
				checkpointMission = linearMission;
				checkpointMission.stepNumber = i;
			}
		}

		if (nextMission == null)
		{
			// The search falls through to recycled missions only when no linear mission matched. A
			// checkpoint seen in the linear list is dropped at that point, so only a recycled
			// checkpoint can replace a recycled mission.
			checkpointMission = null;

			int recycleCount = missionCurve.recycledMissions.Count;
			for (int j = 0; j < recycleCount; ++j)
			{
				MissionObject recycledMission = missionCurve.recycledMissions[j];

				if (missionID == recycledMission.missionID)
				{
					if (next)
					{
						if (j < recycleCount - 1)
						{
							nextMission = missionCurve.recycledMissions[j + 1];
						}
						else
						{
							nextMission = missionCurve.recycledMissions[0];
						}
					}
					else
					{
						nextMission = recycledMission;
					}
					break;
				}
				else if (checkpoint && recycledMission.checkpoint)
				{
					checkpointMission = recycledMission;
				}
			}
		}

		if (nextMission != null && checkpointMission != null && !nextMission.checkpoint)
		{
			nextMission = checkpointMission;
			nextMission.objective.currentEventCount = 0;
		}
		return nextMission;
	}

	/// <summary>
	/// Takes a snapshot of the active missions before updating. Collecting a mission removes or
	/// replaces entries in activeMissions, and changing a Dictionary while enumerating it would
	/// throw.
	/// </summary>
	private static void OnMissionEvent(FlurryEventKey flurryEventKey, Dictionary<string, string> eventParameters)
	{
		List<MissionObject> missionObjects = new List<MissionObject>();
		foreach (KeyValuePair<string, MissionObject> itr in activeMissions) missionObjects.Add(itr.Value);

		for (int i = 0; i < missionObjects.Count; ++i)
		{
			UpdateEvent(missionObjects[i], flurryEventKey, eventParameters);
		}
	}

	/// <summary>
	/// Each matching event adds one to the count and saves it. For an achievement, progress is
	/// reported as a percentage; for example, 3 of 4 events gives 75. The complete branch runs only
	/// when the count equals the required count exactly. A mission left uncollected keeps counting
	/// past that value and raises neither event afterwards.
	/// </summary>
	private static void UpdateEvent(MissionObject missionObj, FlurryEventKey flurryEventKey, Dictionary<string, string> eventParameters)
	{
		if (IsMissionListeningForEvent(missionObj, flurryEventKey, eventParameters))
		{
			++missionObj.objective.currentEventCount;

			SaveMissionData(missionObj);

			if (missionObj.missionType == MissionType.Achievement)
			{
				float percentage = (100f * missionObj.objective.currentEventCount / missionObj.objective.requiredEventCount);
				com.sydaza.adapters.GameCenterAdapter.instance.ReportAchievementProgressIfAuthenticated(missionObj.name, percentage);
				SessionM.GetInstance().LogAction(missionObj.name);
			}

			if (missionObj.objective.currentEventCount < missionObj.objective.requiredEventCount)
			{
				if (OnMissionUpdateEvent != null) OnMissionUpdateEvent(missionObj);  // broadcast message
			}
			else if (missionObj.objective.currentEventCount == missionObj.objective.requiredEventCount)
			{
				if (OnMissionCompleteEvent != null) OnMissionCompleteEvent(missionObj);

				if (missionObj.missionCurve.tutorialCategory != FlurryEvent.TutorialCategory.Undefined)
				{
					if ((missionObj.stepNumber == 0) && (missionObj.missionCurve != null)) missionObj.missionCurve.startTime = Time.time;
					FlurryEvent.LogTutorialStep(missionObj, false);
				}
				else if ((missionObj.missionType == MissionType.Quick)
						 || (missionObj.missionType == MissionType.Normal)
						 || (missionObj.missionType == MissionType.Long))
				{
					FlurryEvent.LogMissionComplete(missionObj);
				}

				if (missionObj.missionType == MissionType.Achievement) FlurryEvent.LogAchievementComplete(missionObj);

				// Auto-complete missions, achievements and hints are collected at once. Other
				// missions wait for the player, and only flag the badge.
				if (missionObj.autoComplete || missionObj.missionType == MissionType.Achievement || missionObj.missionType == MissionType.Hint)
				{
					CollectMissionAndMoveOn(missionObj);
				}
				else
				{
					BadgeManager.hasCompletedMission = true;
					HomeController homeController = GUIControllers.GetController<HomeController>();
					if (homeController != null) homeController.CheckForNewBadges(true);
				}
			}
		}
	}

	/// <summary>
	/// Until the tutorial is complete, quick and normal missions ignore every event; long missions
	/// do not. An objective with no parameters matches on the event key alone. Otherwise each
	/// parameter that passes its comparison counts as a hit, and the result needs all hits, or at
	/// least one for AtLeastOne.
	/// </summary>
	private static bool IsMissionListeningForEvent(MissionObject missionObj, FlurryEventKey flurryEventKey, Dictionary<string, string> eventParameters)
	{
		if (missionObj == null) return false;

		if (!isTutorialComplete)
		{
			if (missionObj.missionType == MissionType.Quick || missionObj.missionType == MissionType.Normal) return false;
		}

		if (missionObj.objective.eventKey == flurryEventKey)
		{
			int paramCount = missionObj.objective.parameters.Length;
			if (paramCount <= 0) return true;

			int paramHits = 0;

			foreach (MissionObject.EventParameter itr in missionObj.objective.parameters)
			{
				string evtVal;
				// A parameter key missing from the event, or carrying a null value, adds no hit.
				// Under the All rule that alone stops the mission from matching.
				if (!eventParameters.TryGetValue(itr.key, out evtVal))
				{
					Error.Log("Found invalid parameter key '" + itr.key + "' in mission " + missionObj.name);
					continue;
				}

				if (evtVal == null)
				{
					continue;
				}

				string missionVal = itr.val;
				MissionObject.EvalType equality = itr.eval;

				// Text comparisons ignore case. For example, a StartsWith value of "Tank" matches
				// an event value of "tank_heavy".
				if (equality == MissionObject.EvalType.Equals)
				{
					if (missionVal.ToLower() == evtVal.ToLower())
					{
						++paramHits;
					}
				}
				else if (equality == MissionObject.EvalType.NotEquals)
				{
					if (missionVal.ToLower() != evtVal.ToLower())
					{
						++paramHits;
					}
				}
				else if (equality == MissionObject.EvalType.StartsWith)
				{
					if (evtVal.ToLower().StartsWith(missionVal.ToLower()))
					{
						++paramHits;
					}
				}
				else if (equality == MissionObject.EvalType.Contains)
				{
					if (evtVal.ToLower().Contains(missionVal.ToLower()))
					{
						++paramHits;
					}
				}
				else
				{
					// Numeric comparisons need both values to parse as integers. When either
					// fails, a warning is logged and the parameter still counts as a hit.
					int evtInt;
					if (int.TryParse(evtVal, out evtInt))
					{
						int missionInt;
						if (int.TryParse(missionVal, out missionInt))
						{
							switch (equality)
							{
								case MissionObject.EvalType.LessThan:
									if (evtInt < missionInt) ++paramHits;
									break;
								case MissionObject.EvalType.LessThanOrEqualTo:
									if (evtInt <= missionInt) ++paramHits;
									break;
								case MissionObject.EvalType.GreaterThan:
									if (evtInt > missionInt) ++paramHits;
									break;
								case MissionObject.EvalType.GreaterThanOrEqualTo:
									if (evtInt >= missionInt) ++paramHits;
									break;
							}
						}
						else
						{
							Warning.Log("Mission value '" + missionVal + "' is not an integer, can't be evaluated.");
							paramHits++;
						}
					}
					else
					{
						Warning.Log("Event value '" + evtVal + "' is not an integer, can't be evaluated with " + equality);
						paramHits++;
					}
				}
			}

			if (missionObj.objective.eventRequirements == MissionObject.EventRequirements.AtLeastOne) return paramHits > 0;
			return paramHits == paramCount; // .. default is All
		}

		return false;
	}

	/// <summary>
	/// Persistent returns null, since there can be several persistent curves; achievements and
	/// hints also return null.
	/// </summary>
	public static MissionCurve GetMissionCurve(MissionType missionType)
	{
		MissionCurve missionCurve = null;

		switch (missionType)
		{
			case MissionType.Tutorial: missionCurve = Model.missionCurves.tutorialCurve; break;
			case MissionType.Quick: missionCurve = Model.missionCurves.quickCurve; break;
			case MissionType.Normal: missionCurve = Model.missionCurves.normalCurve; break;
			case MissionType.Long: missionCurve = Model.missionCurves.longCurve; break;
			case MissionType.Persistent: break;  // need to pass in mission curve since there can be multiple daily curves
		}

		return missionCurve;
	}

	/// <summary>
	/// Active means a saved entry exists and is not COMPLETE. A curve that has never been loaded
	/// counts as inactive.
	/// </summary>
	public static bool IsMissionCurveActive(MissionCurve missionCurve)
	{
		string missionPrefsKey = GetPrefsKey(missionCurve.curveType, missionCurve);

		if (HasMissionKey(missionPrefsKey) && (GetMissionValue(missionPrefsKey) != MISSION_CURVE_COMPLETE))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Persistent missions cannot be fetched by type alone and return null.
	/// </summary>
	public static MissionObject GetActiveMission(MissionType missionType)
	{
		if (missionType == MissionType.Persistent) return null; // have to get persistent mission for specific character

		MissionObject activeMission;
		if (activeMissions.TryGetValue(GetPrefsKey(missionType, GetMissionCurve(missionType)), out activeMission)) return activeMission;
		return null;
	}

	/// <summary>
	/// Achievement and hint types log an error here, and yield no usable key; callers must use
	/// GetAchievementKey or GetHintKey. For example, a persistent curve whose first linear mission
	/// has ID x gets the key MISSION_PERS_x.
	/// </summary>
	private static string GetPrefsKey(MissionType missionType, MissionCurve missionCurve = null)
	{
		string prefsKey = string.Empty;
		switch (missionType)
		{
			case MissionType.Tutorial: prefsKey = PREFSKEY_TUTORIAL_MISSION; break;
			case MissionType.Quick: prefsKey = PREFSKEY_QUICK_MISSION; break;
			case MissionType.Normal: prefsKey = PREFSKEY_NORMAL_MISSION; break;
			case MissionType.Long: prefsKey = PREFSKEY_LONG_MISSION; break;
			case MissionType.Persistent:
				if (missionCurve != null)
				{
					prefsKey = PREFSKEY_PERSISTENT_MISSION + "_" + (missionCurve.linearMissions.Count > 0 ? missionCurve.linearMissions[0].missionID : (missionCurve.recycledMissions.Count > 0 ? missionCurve.recycledMissions[0].missionID : string.Empty));
				}
				break;
			case MissionType.Achievement: case MissionType.Hint:
				Error.Log("Don't get achievement prefs key this way, use GetAchievementKey instead!");
				break;
		}
		return prefsKey;
	}

	private static string GetAchievementKey(MissionObject missionObj)
	{
		return PREFSKEY_ACHIEVEMENT + missionObj.missionID;
	}

	private static string GetHintKey(MissionObject missionObj)
	{
		return PREFSKEY_HINT + missionObj.missionID;
	}

	private static string GetPrefsValue(MissionObject missionObj)
	{
		return missionObj.missionID + "," + missionObj.objective.currentEventCount.ToString();
	}

	/// <summary>
	/// Collects the currently active mission of the given curve type.
	/// </summary>
	public static void CollectMissionAndMoveOn(MissionType missionType)
	{
		CollectMissionAndMoveOn(GetActiveMission(missionType));
	}

	/// <summary>
	/// Requires the count to have reached the required count, unless skip is set. A repeating
	/// achievement restarts at 0 under the same key. A one-shot achievement or a hint is marked
	/// COMPLETE and removed. Any other mission pays its reward and then advances its curve. The
	/// return value is the newly activated mission, or null, which lets SkipTutorial chain calls
	/// until a curve ends.
	/// </summary>
	private static MissionObject CollectMissionAndMoveOn(MissionObject missionObj, bool skip = false)
	{
		MissionObject nextMissionObj = null;

		if (missionObj.objective.currentEventCount >= missionObj.objective.requiredEventCount || skip)
		{
			if (missionObj.missionType == MissionType.Achievement)
			{
				if (missionObj.repeat)
				{
					ActivateMission(ref missionObj, MissionType.Achievement, missionObj.missionCurve, 0);
				}
				else
				{
					string achievementKey = GetAchievementKey(missionObj);
					SetMissionValue(achievementKey, MISSION_CURVE_COMPLETE);
					activeMissions.Remove(achievementKey);
				}
			}
			else if (missionObj.missionType == MissionType.Hint)
			{
				string hintKey = GetHintKey(missionObj);
				SetMissionValue(hintKey, MISSION_CURVE_COMPLETE);
				activeMissions.Remove(hintKey);
			}
			else
			{
				if (!missionObj.autoComplete && ((missionObj.missionType == MissionType.Quick)
					|| (missionObj.missionType == MissionType.Normal)
					|| (missionObj.missionType == MissionType.Long)))
				{
					FlurryEvent.LogMissionCollect(missionObj);
				}

				player.GiveContractReward(null, missionObj.reward, 1);

				// find next mission
				nextMissionObj = FindNextMission(missionObj.missionCurve, missionObj.missionID);

				// if nextMissionObj is null, need to handle mission curve complete
				if (nextMissionObj == null)
				{
					// Nothing follows this mission, so the curve's stored value becomes COMPLETE
					// and its entry leaves activeMissions.
					CompleteMissionCurve(missionObj.missionType, missionObj.missionCurve);
				}
				else
				{
					// The next mission inherits skip, so its intro commands and start event are
					// suppressed as well.
					ActivateMission(ref nextMissionObj, missionObj.missionType, missionObj.missionCurve, 0, skip);
					SaveMissionData(nextMissionObj);
				}
			}
		}
		else
		{
			Warning.Log("Tried to collect reward for an incomplete " + missionObj.missionType + " mission.");
		}

		return nextMissionObj;
	}

	private static void CompleteMissionCurve(MissionType missionType, MissionCurve missionCurve)
	{
		string missionPrefsKey = GetPrefsKey(missionType, missionCurve);
		SetMissionValue(missionPrefsKey, MISSION_CURVE_COMPLETE);
		activeMissions.Remove(missionPrefsKey);
	}

	public static bool IsMissionComplete(MissionType missionType)
	{
		MissionObject activeMission = GetActiveMission(missionType);

		if (activeMission != null)
		{
			return IsMissionComplete(activeMission);
		}

		return false;
	}

	private static bool IsMissionComplete(MissionObject missionObj)
	{
		if (missionObj.objective.currentEventCount >= missionObj.objective.requiredEventCount)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Removes every stored key for every curve, achievement and hint. Load then recreates the
	/// first missions, saving each fresh curve, and Save writes all active missions once more.
	/// </summary>
	public static void ResetAllMissionProgress()
	{
		Warning.Log("Resetting all mission progress!");

		RemoveMissionKey(GetPrefsKey(MissionType.Tutorial));
		RemoveMissionKey(GetPrefsKey(MissionType.Quick));
		RemoveMissionKey(GetPrefsKey(MissionType.Normal));
		RemoveMissionKey(GetPrefsKey(MissionType.Long));
		foreach (MissionCurve itr in Model.missionCurves.persistentCurves)
			RemoveMissionKey(GetPrefsKey(MissionType.Persistent, itr));
		foreach (MissionObject itr in Model.missionCurves.achievements.linearMissions)
			RemoveMissionKey(GetAchievementKey(itr));
		foreach (MissionObject itr in Model.missionCurves.achievements.recycledMissions)
			RemoveMissionKey(GetAchievementKey(itr));
		foreach (MissionObject itr in Model.missionCurves.hints.linearMissions)
			RemoveMissionKey(GetHintKey(itr));

		activeMissions.Clear();

		Load();
		Save();
	}

	/// <summary>
	/// Start broadcasts are turned off for the whole skip. Selected tutorial missions are queued
	/// first, because collecting them changes activeMissions. Each queued mission is then collected
	/// with skip, again and again, until its curve reports no next mission. Only the entries that
	/// are tutorial missions are queued, and the two flags pick battle or build missions.
	/// </summary>
	private static void SkipTutorial(bool skipCombat, bool skipBuild)
	{
		broadcastMissionStart = false;

		if (skipCombat && skipBuild)
		{
			FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MISSIONS_SkipTutorial);
		}
		else if (skipCombat)
		{
			FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MISSIONS_SkipCombatTutorial);
		}
		else if (skipBuild)
		{
			FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.MISSIONS_SkipBuildTutorial);
		}

		Queue<MissionObject> tutorialMissions = new Queue<MissionObject>();
		foreach (KeyValuePair<string, MissionObject> itr in activeMissions)
		{
			if (itr.Value.tutorialType != FlurryEvent.TutorialType.Undefined)
			{
				if ((skipCombat && itr.Value.tutorialBattle) || (skipBuild && !itr.Value.tutorialBattle))
				{
					tutorialMissions.Enqueue(itr.Value);
				}
			}
		}

		while (tutorialMissions.Count > 0)
		{
			MissionObject missionObj = tutorialMissions.Dequeue();
			if (missionObj != null)
			{
				for (MissionObject skipMissionObj = CollectMissionAndMoveOn(missionObj, true); skipMissionObj != null; skipMissionObj = CollectMissionAndMoveOn(skipMissionObj, true)) ;
			}
		}

		// Effects and any open mission display are closed, since the missions they belong to may
		// no longer be active.
		EffectsWidget[] efWidgets = Object.FindObjectsOfType(typeof(EffectsWidget)) as EffectsWidget[];
		foreach (EffectsWidget itr in efWidgets) itr.Deactivate();  // hard deactivate all effects
		MissionUIHandler.ForceCloseCurrentDisplay();  // hide existing mission pop-ups (e.g. HintController)

		if (skipCombat)
		{
			SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(() =>
				{
					HomeController homeController = GUIControllers.GetController<HomeController>();
					if (homeController != null) homeController.CheckForNewBadges(true);
				}, 1);
		}

		if (skipCombat && skipBuild && player != null) player.hasCompletedTutorial = true;

		broadcastMissionStart = true;
	}

	/// <summary>
	/// Also marks the tutorial curve COMPLETE and removes it, whether or not the collect chain
	/// reached its end.
	/// </summary>
	public static void SkipEntireTutorial()
	{
		SkipTutorial(true, true);
		CompleteMissionCurve(MissionType.Tutorial, Model.missionCurves.tutorialCurve);
	}

	public static void SkipBuildTutorial()
	{
		SkipTutorial(false, true);
		// Do not complete the mission curve yet; do it when we are certain no wars have begun, to avoid ending up in a weird state where two skipped tutorials exist
	}

	public static void SkipCombatTutorial()
	{
		SkipTutorial(true, false);
	}

	static string confirmSkipTitle = "Want Some Help?";
	static string confirmSkipText = "\nApoc Wars is about constructing a base, looting resources, and multiplayer battles.\nWould you like a tutorial before you begin?";

	/// <summary>
	/// Yes starts the tutorial. No loads the tutorial curve and skips all of it, so the curve still
	/// ends up stored as COMPLETE.
	/// </summary>
	private static void ConfirmSkipTutorial()
	{
		PromptUserForAction(confirmSkipTitle, confirmSkipText,
			delegate(bool confirm)
			{
				if (confirm)
				{
					StartTutorial();
				}
				else
				{
					LoadMissionData(MissionType.Tutorial, Model.missionCurves.tutorialCurve);
					SkipEntireTutorial();
				}
			});

	}

	/// <summary>
	/// The home screen is hidden while the dialog is open. Button 1 answers true and button 2
	/// answers false.
	/// </summary>
	private static void PromptUserForAction(string title, string text, System.Action<bool> callback)
	{
		HomeController homeController = GUIControllers.GetController<HomeController>();
		if (homeController != null) homeController.Show(false);

		DialogBoxConfig dialogBoxConfig = new DialogBoxConfig();
		dialogBoxConfig.titleText = title;
		dialogBoxConfig.bodyText = text;
		dialogBoxConfig.onReadyCallback =
			delegate(DialogBox box)
			{
				box.Button1Clicked = delegate(DialogBox box1)
				{
					HandlePromptResponse(box1, callback, true);
				};

				box.Button2Clicked = delegate(DialogBox box1)
				{
					HandlePromptResponse(box1, callback, false);
				};
			};

		dialogBoxConfig.button1Text = "Yes";
		dialogBoxConfig.button2Text = "No";

		ApocGUI.DialogBox(dialogBoxConfig);
	}

	/// <summary>
	/// Both button handlers are cleared before closing, so neither button can run the callback
	/// again. The home screen is shown again after the callback has run.
	/// </summary>
	private static void HandlePromptResponse(DialogBox box, System.Action<bool> callback, bool response)
	{
		box.Button1Clicked = null;
		box.Button2Clicked = null;
		box.Close();

		if (callback != null) callback(response);

		HomeController homeController = GUIControllers.GetController<HomeController>();
		if (homeController != null) homeController.Show(true);
	}

	/// <summary>
	/// Sets the count straight to the required count and runs the completion steps for a curve
	/// mission. Unlike UpdateEvent, it does not save the count, report achievement progress or log
	/// a tutorial step.
	/// </summary>
	public static void DebugFinishMissionImmediately(MissionType missionType)
	{
		MissionObject missionObj = GetActiveMission(missionType);
		if (missionObj != null)
		{
			missionObj.objective.currentEventCount = missionObj.objective.requiredEventCount;

			if (OnMissionCompleteEvent != null) OnMissionCompleteEvent(missionObj);

			if (missionObj.missionType == MissionType.Quick
				|| missionObj.missionType == MissionType.Normal
				|| missionObj.missionType == MissionType.Long)
			{
				FlurryEvent.LogMissionComplete(missionObj);
			}

			if (missionObj.autoComplete)
			{
				CollectMissionAndMoveOn(missionObj);
			}
			else
			{
				BadgeManager.hasCompletedMission = true;
				HomeController homeController = GUIControllers.GetController<HomeController>();
				if (homeController != null) homeController.CheckForNewBadges(true);
			}
		}
	}
}
