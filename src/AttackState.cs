/*
 * Runs one attack on another base as a state under StagingState. setup collects the standing
 * non-wall defenders as targets, shows the attack HUD, starts a replay tape, spawns every queued
 * unit and subscribes to kill events. Clicks retarget all live invaders, and each death updates
 * the score. EndBattle runs once, reached by razing every target, losing every counted invader, or
 * the victory or confirm buttons. It finalizes the tape, records the result, sends it after the
 * tape serializes and offers a dialog home. cleanup unhooks events and discards the tape if the
 * battle never ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle: the troops queued in staging land at the spawn point and fight the defenders while the
/// replay recorder tapes it; the result and the tape go to the server when the battle ends.
/// </summary>
public class AttackState : StateBase {
	/// <summary>
	/// This one instance is reused for every attack, which is why setup clears the lists and
	/// metadata first.
	/// </summary>
	public static AttackState instance = new AttackState();

	public Player userWeAreAttacking;
	public string userNameWeAreAttacking;
	public string pictureUrl;

	/// <summary>
	/// buildingsToDestroy is fixed at setup, and buildingsDestroyed only grows from it; the two
	/// lists drive both the percent and the stars.
	/// </summary>
	private readonly List<ItemInstance> buildingsToDestroy = new List<ItemInstance>();
	private readonly List<ItemInstance> buildingsDestroyed = new List<ItemInstance>();
	private readonly AttackResultsCall.AttackResultsMetadataVO metadata = new AttackResultsCall.AttackResultsMetadataVO();
	private int invadersAlive;
	private bool battleOver;

	protected override IState parent { get { return StagingState.instance; } }

	private static AttackController attackController { get { return GUIControllers.GetController<AttackController>(); } }

	public int PercentDestroyed {
		// Integer division rounds down, e.g. 7 of 9 gives 700 / 9 = 77. An empty target list
		// counts as 100.
		get { return buildingsToDestroy.Count == 0 ? 100 : 100 * buildingsDestroyed.Count / buildingsToDestroy.Count; }
	}

	/// <summary>
	/// One star for half the base, one for the command center, one for all of it.
	/// </summary>
	public int Stars {
		get {
			int percent = PercentDestroyed;
			// For example, 60% without the command center gives 1 star, and full destruction
			// including it gives 3. An empty base gives 2, since nothing counted was a command
			// center.
			return (percent >= 50 ? 1 : 0) + (percent >= 100 ? 1 : 0) + (buildingsDestroyed.Exists(b => Model.hardcodedGUIDs.IsCommandCenter(b.Properties)) ? 1 : 0);
		}
	}

	public override void setup(Action<bool> onCompleted) {
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.AttackCombat);
		Player player = Model.model.currentPlayer;
		battleOver = false;
		buildingsToDestroy.Clear();
		buildingsDestroyed.Clear();
		metadata.buildingsDestroyed.Clear();
		metadata.unitsKilledByDefenderBuildings.Clear();
		metadata.smackTalk = null;
		foreach (ItemInstance defender in Combat.Defenders.Items) {
			// Null, unplaced, dead and wall items are left out, so they neither count toward the
			// percent nor become click targets.
			if (defender != null && defender.placeable != null && !defender.IsDead && !Util.HasTag(defender.Properties.itemTags, ItemTags.Wall)) {
				buildingsToDestroy.Add(defender);
			}
		}

		GUIControllers.GetController<StagingController2>().Show(false);
		AttackController controller = attackController;
		controller.Show(true);
		controller.SetPlayerName(userNameWeAreAttacking);
		controller.SetPictureUrl(pictureUrl);
		controller.SetVictoryStats(0, 0);
		controller.ShowVictoryRetreatButtons(true, false);
		// Retreat only opens the pause popup. Ending from there goes through OnConfirmEndCombat.
		controller.retreatButton.Clicked = delegate { controller.ShowPausePopup(); };
		controller.victoryButton.Clicked = delegate { EndBattle(); };
		controller.OnConfirmEndCombat = EndBattle;
		controller.ShowFinder(true);

		ReplayRecorder recorder = ReplayRecorder.instance;
		// A new tape is loaded and given both sides before recording starts. Invaders are added to
		// it as they spawn.
		recorder.LoadNewTape();
		recorder.SetAttackingPlayer(player.playerID);
		recorder.SetDefenderEquipment(LoadMapState.LoadMapStateParameters.equipment);
		recorder.SetInvaderEquipment(player.activeEquipment);
		recorder.SetDefenders(Combat.Defenders.Items, LoadMapState.LoadMapStateParameters.terrainParameters);
		recorder.StartRecording(true);

		List<EquipmentStaticProperties> equipment = EquipmentHelper.getActiveEquipment(player);
		invadersAlive = 0;
		// Iterates a snapshot of the queued units.
		foreach (KeyValuePair<ItemStaticProperties, int> queued in new Dictionary<ItemStaticProperties, int>(UnitDeployManager.instance.QueuedUnits)) {
			for (int i = 0; i < queued.Value; i++) {
				ItemInstance invader = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(queued.Key, equipment, ArmyName.Invaders);
				// A failed spawn is not counted alive, yet the full queued amount is still removed
				// from the player below.
				if (invader == null) {
					continue;
				}
				invader.transform.position = UnitDeployManager.RandomSpawnPosition();
				recorder.AddInvader(invader.getSerializedVersion(), invader.transform.position, invader.transform.rotation);
				Mobile mobile = invader.GetComponent<Mobile>();
				if (mobile != null) {
					mobile.GiveVision(true);
				}
				invadersAlive++;
			}
			// E.g. 5 queued of a type spawns up to 5 instances and lowers the player's available
			// count by 5.
			player.AddAvailableUnits(queued.Key, -queued.Value);
		}
		UnitDeployManager.instance.DespawnAllQueuedTroops();
		GridSpace.Instance.ShowSpawnPoint(false);
		Combat.Defenders.ItemKilled += OnDefenderKilled;
		Combat.Invaders.ItemKilled += OnInvaderKilled;
		Model.model.save();
		CameraControl.AllowDrag = true;
		// The state completes its entry before a battle with no spawned invaders is ended at once.
		Complete(onCompleted);
		if (invadersAlive == 0) {
			EndBattle();
		}
	}

	public override bool cleanup() {
		Combat.Defenders.ItemKilled -= OnDefenderKilled;
		Combat.Invaders.ItemKilled -= OnInvaderKilled;
		// When EndBattle has run, the tape was already stopped and ended, so it is kept. Otherwise
		// it is stopped and ejected.
		if (!battleOver) {
			ReplayRecorder.instance.StopRecording();
			ReplayRecorder.instance.EjectTape();
		}
		GridSpace.Instance.SetAttackTarget(null);
		attackController.OnConfirmEndCombat = null;
		attackController.Show(false);
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.AttackCombat);
		return true;
	}

	public override bool handleClick(Vector2 cursorPos, Vector3 worldPos) {
		// After the battle, clicks are not handled.
		if (battleOver) {
			return false;
		}
		Placeable placeable = GridSpace.Instance.GetGridObject(worldPos);
		ItemInstance target;
		// A live target building becomes the attack target. Any other click moves the shared
		// ground click target to the point, and every live invader is sent there.
		if (placeable != null && buildingsToDestroy.Contains(placeable.me) && !placeable.me.IsDead) {
			target = placeable.me;
			GridSpace.Instance.SetAttackTarget(target);
		} else {
			target = GridSpace.Instance.ClickTarget;
			target.transform.position = worldPos;
			GridSpace.Instance.SetGroundTarget(worldPos);
		}
		foreach (ItemInstance invader in Combat.Invaders.Items) {
			if (invader != null && !invader.IsDead) {
				invader.SetTarget(target, true);
			}
		}
		return true;
	}

	private void OnDefenderKilled(ItemInstance defender) {
		// Ignores deaths after the end, deaths of non-target items such as walls, and repeat
		// events for a building already counted.
		if (battleOver || !buildingsToDestroy.Contains(defender) || buildingsDestroyed.Contains(defender)) {
			return;
		}
		buildingsDestroyed.Add(defender);
		metadata.buildingsDestroyed.Add(new AttackResultsCall.AttackResultsMetadataVO.AttackResultsGridIndex(defender.placeable.gridIndex));
		attackController.SetVictoryStats(PercentDestroyed, Stars);
		// The victory button becomes available once at least one star is earned.
		attackController.ShowVictoryRetreatButtons(true, Stars > 0);
		if (buildingsDestroyed.Count >= buildingsToDestroy.Count) {
			EndBattle();
		}
	}

	private void OnInvaderKilled(ItemInstance invader) {
		// Spy deaths neither credit a defender nor lower invadersAlive.
		if (battleOver || invader.Properties.itemId.type == ItemType.Spy) {
			return;
		}
		CountKillForNearestDefender(invader);
		// Pre-decrement: the battle ends on the death that brings the count to zero.
		if (--invadersAlive <= 0) {
			EndBattle();
		}
	}

	/// <summary>
	/// Credits the kill to the nearest armed defender building, which is what the defender is rewarded for.
	/// </summary>
	private void CountKillForNearestDefender(ItemInstance invader) {
		ItemInstance killer = null;
		float nearest = float.MaxValue;
		foreach (ItemInstance building in buildingsToDestroy) {
			if (building != null && building.attacker != null) {
				// Squared distance orders buildings the same as distance without taking a square
				// root. Buildings without an attacker are never credited.
				float distance = (building.transform.position - invader.transform.position).sqrMagnitude;
				if (distance < nearest) {
					nearest = distance;
					killer = building;
				}
			}
		}
		if (killer == null) {
			return;
		}
		var killerIndex = new AttackResultsCall.AttackResultsMetadataVO.AttackResultsGridIndex(killer.placeable.gridIndex);
		// Kill records are grouped per building by grid row and column, so a second kill near the
		// same building updates the existing entry.
		var kills = metadata.unitsKilledByDefenderBuildings.Find(k => k.defenderBuilding.gridRowOfDamagedBuilding == killerIndex.gridRowOfDamagedBuilding && k.defenderBuilding.gridColumnOfDamagedBuilding == killerIndex.gridColumnOfDamagedBuilding);
		if (kills == null) {
			kills = new AttackResultsCall.AttackResultsMetadataVO.AttackResutsUnitsKilledByBuilding(killer.placeable.gridIndex, null);
			metadata.unitsKilledByDefenderBuildings.Add(kills);
		}
		string unitId = invader.Properties.itemId.DefinitionID;
		int count;
		// TryGetValue leaves count at 0 for a new unit id, so the first kill stores 1.
		kills.howManyOfTypesKilled.TryGetValue(unitId, out count);
		kills.howManyOfTypesKilled[unitId] = count + 1;
	}

	private void EndBattle() {
		// The battleOver guard makes every ending path run this once.
		if (battleOver) {
			return;
		}
		battleOver = true;
		Combat.Defenders.ItemKilled -= OnDefenderKilled;
		Combat.Invaders.ItemKilled -= OnInvaderKilled;
		ReplayPlayer.instance.TellAllInvadersToStop();
		ReplayRecorder.instance.StopRecording();
		// The tape is stopped and ended before serialization starts, which SendResults then waits
		// on.
		ReplayRecorder.instance.EndTape();
		Replay.SerializeCurrentTape();
		attackController.ShowVictoryRetreatButtons(false, false);

		int percent = PercentDestroyed;
		int stars = Stars;
		// A win needs at least one star, i.e. 50% destroyed or the command center.
		bool win = stars > 0;
		Player player = Model.model.currentPlayer;
		if (win) {
			player.wins++;
		} else {
			player.losses++;
		}
		if (userWeAreAttacking.playerType == Player.Type.NPC) {
			player.setPercentCompleteOfNPC((int)userWeAreAttacking.playerID, percent);
		}
		FlurryEvent.LogCombatResults(Guid.NewGuid().ToString("N"), win ? FlurryEvent.BattleResultType.Win : FlurryEvent.BattleResultType.Lose, userWeAreAttacking);
		var results = new AttackResultsCall.AttackResultData {
			target_id = userWeAreAttacking != null ? userWeAreAttacking.playerID : 0L,
			win = win,
			metadata = metadata
		};
		// Results go out from a coroutine started on SimpleWaitAFrameThenCallback's instance.
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(SendResults(results));
		Model.model.save();

		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.AttackResults);
		ApocGUI.DialogBox(new DialogBoxConfig {
			titleText = win ? "Victory!" : "Defeat",
			bodyText = "You destroyed " + percent + "% of " + userNameWeAreAttacking + "'s base and earned " + stars + (stars == 1 ? " star." : " stars."),
			button1Text = "Home",
			button2Enabled = false,
			onReadyCallback = delegate(DialogBox box) {
				box.Button1Clicked = delegate(DialogBox box1) {
					box1.Button1Clicked = null;
					box1.Close();
					FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.AttackResults);
					LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
					State.setState(HomeState.instance, null, true);
				};
			}
		});
	}

	private IEnumerator SendResults(AttackResultsCall.AttackResultData results) {
		// Waits one frame at a time until the tape has finished serializing.
		while (Replay.TapeIsSerializing()) {
			yield return null;
		}
		// The tape is attached only when SendReplayToServer is set. The cached tape is cleared
		// either way.
		string tape = Replay.SendReplayToServer ? Replay.GetLastSerializedReplayTape() : null;
		Replay.ClearLastSerializedReplayTape();
		// Results of tutorial battles are not sent.
		if (userWeAreAttacking == null || userWeAreAttacking.playerType != Player.Type.Tutorial) {
			Services.SendAttackResults(null, results, tape);
		}
	}
}
