/*
 * Plays the defense-results sequence after the player's base was attacked. The caller fills the
 * public properties, then calls ShowAttackResults. That pays out rewards for killed units and
 * starts a camera cinematic over lost buildings. The cinematic offers a Yes/No replay dialog when
 * the attack has a replay URL with a valid version; otherwise, or on a declined or failed replay,
 * the results screen opens. That screen wires close and revenge callbacks into
 * attackResultsController, which cleanupGUI detaches and hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseAttackedResultsHandler
{
    /// <summary>
    /// Seconds used as the camera pan duration, the pause before the command center blows up, and
    /// the minimum total length of the cinematic.
    /// </summary>
    private const float MIN_CINEMATIC_TIME = 2;

	public Dictionary<ItemStaticProperties, int> unitsKilled {get;set;}
	public List<Placeable> buildingsLost {get;set;}
	public string smackTalk {get;set;}
	public Player player {get;set;}
	public ServerAttackObject lastAttackObjectForReplays {get;set;}
	public AttackResultsController attackResultsController {get;set;}
	public Action<string> OnCloseClicked {get;set;}

	public void ShowAttackResults ()
	{
		CashOutDefenseReward(unitsKilled);
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(PlayCinematic());
	}

	public void cleanupGUI ()
	{
		// Does nothing when no controller is set; otherwise detaches both callbacks before hiding
		// the results view.
		if (attackResultsController != null)
		{
			attackResultsController.OnSummaryPopupClosed = null;
			attackResultsController.OnSelectRevengeButton = null;
			attackResultsController.Show(false);
		}
	}
	
	private void CashOutDefenseReward (Dictionary<ItemStaticProperties, int> unitsKilled)
	{
		// Each unit type's Reward goes to GiveContractReward with its kill count; an empty
		// dictionary gives nothing.
		foreach (var kill in unitsKilled)
		{
			player.GiveContractReward(null, kill.Key.Reward, kill.Value);
		}	
	}

	private IEnumerator PlayCinematic ()
	{
		float startTime = Time.time;

		string attackMsg = lastAttackObjectForReplays.attackerPlayer != null && !string.IsNullOrEmpty(lastAttackObjectForReplays.attackerPlayer.name) ? lastAttackObjectForReplays.attackerPlayer.name + " attacked your base!" : "Your base was attacked!";
		ApocGUI.Notification(attackMsg, Color.white);
		CameraControl.Instance.SetZoom(0, 1f);
		
		CameraControl.Instance.LookAtPosition(Vector3.zero, MIN_CINEMATIC_TIME);

		ItemInstance commandCenter = null;
		int buildingsBlownUp = 0;
		// The command center is held back for a finale; if several match, the last one wins. Other
		// buildings after the third are skipped, since the counter lets only 0, 1 and 2 through.
		// Each shown building takes one second, so five non-center losses give three seconds.
		foreach (var building in buildingsLost)
		{
			if (Model.hardcodedGUIDs.IsCommandCenter(building.me.Properties))
			{
				commandCenter = building.me;
				continue;
			}
			if (buildingsBlownUp > 2)
			{
				continue;
			}
			buildingsBlownUp++;

			Effects fx = building.GetComponent<Effects>();
			if (fx != null)
			{
				fx.PlayDestruction();
			}
			Buildable buildable = building.GetComponent<Buildable>();
			// NeedsRepair is set unless the building reports it is under construction; the
			// destruction effect plays either way.
			if (buildable == null || !buildable.IsUnderConstruction()) // don't blow up buildings that haven't been built yet
				building.me.NeedsRepair = true;
			CameraControl.Instance.LookAtPosition(building.me.GetHitboxCenter(), MIN_CINEMATIC_TIME);
			yield return new WaitForSeconds(1f);
		}

		if (commandCenter != null)
		{
			CameraControl.Instance.LookAtPosition(commandCenter.GetHitboxCenter(), MIN_CINEMATIC_TIME);

			// Like the opening message, this checks attackerPlayer before reading the attacker's
			// name.
			if (lastAttackObjectForReplays.attackerPlayer != null && !string.IsNullOrEmpty(lastAttackObjectForReplays.attackerPlayer.name) && !string.IsNullOrEmpty(smackTalk))
			{
				ApocGUI.Notification(smackTalk, Color.white, 4f);
			}
			yield return new WaitForSeconds(MIN_CINEMATIC_TIME);

			// blow up the command center if any buildings were lost
			Effects fx = commandCenter.GetComponent<Effects>();
			if (fx != null)
			{
				fx.PlayDestruction();
			}
			Buildable buildable = commandCenter.GetComponent<Buildable>();
			if (buildable == null || !buildable.IsUnderConstruction()) // don't blow up buildings that haven't been built yet
				commandCenter.NeedsRepair = true;

			yield return new WaitForSeconds(3f);
		}

		// Example: a start of 10.0 and a current time of 11.5 give 0.5, so the wait tops the
		// cinematic up to 2 seconds. Two lost buildings or a command center already reach or pass
		// it.
		float requiredTime = startTime + MIN_CINEMATIC_TIME - (Time.time);
		if (requiredTime > 0)
		{
			//wait for total time of cinematic to be a minimum amount
			yield return new WaitForSeconds(MIN_CINEMATIC_TIME - (Time.time - startTime));
		}

		//zoom out to normal camera level
		CameraControl.Instance.SetZoom(0.3f, 1f);

		// The replay prompt needs a replay URL and a version that Replay.VersionIsValid accepts;
		// otherwise the summary appears directly.
		if (lastAttackObjectForReplays != null && lastAttackObjectForReplays.replayDataUrl != null && Replay.VersionIsValid(lastAttackObjectForReplays.replayDataVersion))
		{
			AskPlayerAboutReplay(unitsKilled, buildingsLost, smackTalk);
		} else
		{
			ShowResultsScreen(unitsKilled, buildingsLost, smackTalk);
		}
	}

	private void AskPlayerAboutReplay (Dictionary<ItemStaticProperties, int> unitsKilled, List<Placeable> buildingsLost, string smackTalk)
	{
		var dialogParams = new DialogBoxConfig
		{
				titleText = "Replay",
				bodyText = "There's a replay of the attack available. Do you want to see it?",
				onReadyCallback = (DialogBox box) =>
				{
						box.Button1Clicked = (DialogBox box1) =>
						{
							// Both handlers are detached before closing so neither fires again on
							// this box.
							box1.Button1Clicked = null;
							box1.Button2Clicked = null;
							box1.Close();
							
							//replay was requested (Watch it)
							ReplayState.instance.SetResultsInfo(lastAttackObjectForReplays);
							
							SimpleWaitAFrameThenCallback.instance.StartCoroutine(LaunchReplay(unitsKilled, buildingsLost, smackTalk));
						};
						box.Button2Clicked = (DialogBox box1) =>
						{
							box1.Button1Clicked = null;
							box1.Button2Clicked = null;
							box1.Close();
							
							ShowResultsScreen(unitsKilled, buildingsLost, smackTalk);
						};
				},
				button1Text = "Yes",
				button2Text = "No"
		};

		ApocGUI.DialogBox(dialogParams);
	}

	private IEnumerator LaunchReplay (Dictionary<ItemStaticProperties, int> unitsKilled, List<Placeable> buildingsLost, string smackTalk)
	{
		// Shows a loading message only while the tape is still loading and polls it each frame;
		// StopLoading is called either way.
		if (ReplayPlayer.instance.TapeIsLoading())
			ApocGUI.StartLoading("Waiting for replay data...");
		
		while (ReplayPlayer.instance.TapeIsLoading())
			yield return null;

		ApocGUI.StopLoading();

		// If the replay state can't be triggered with the loaded tape, the player still gets the
		// results screen.
		if (!Replay.TriggerReplayStateWithCurrentTape(false))
			ShowResultsScreen(unitsKilled, buildingsLost, smackTalk);
	}

	private void ShowResultsScreen (Dictionary<ItemStaticProperties, int> unitsKilled, List<Placeable> buildingsLost, string smackTalk)
	{
		if (player.enableTaunts && !string.IsNullOrEmpty(smackTalk))
			ApocGUI.Notification(smackTalk, Color.blue);

		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.DefenseResults);

		attackResultsController.OnSummaryPopupClosed = OnCloseClicked;
		attackResultsController.OnSelectRevengeButton = OnRevengeClicked;
		attackResultsController.Show(true);
		// Attacker name and alliance fall back to empty strings when attackerPlayer is null.
		attackResultsController.UpdateDefenseSummary(lastAttackObjectForReplays.win, unitsKilled, buildingsLost, lastAttackObjectForReplays.attackerPlayer != null ? lastAttackObjectForReplays.attackerPlayer.name : "", lastAttackObjectForReplays.attackerPlayer != null ? lastAttackObjectForReplays.attackerPlayer.allianceName : "", smackTalk);

        //We viewed the results screen. Clearing out the last attacks
        Model.model.attacksSinceLastSession.Clear();
    }

	private void OnRevengeClicked ()
	{
		// Detached first so a second click can't request a second attack. Without a matchmaking
		// controller or an attack object, the player gets an error popup and is sent home.
		attackResultsController.OnSelectRevengeButton = null;
		MatchmakingMenuController matchmakingMenu = GUIControllers.GetController<MatchmakingMenuController>();
		if (matchmakingMenu != null && lastAttackObjectForReplays != null)
		{
			matchmakingMenu.RequestAttack(lastAttackObjectForReplays.attacker, true);
		}
		else
		{
			ApocGUI.ErrorPopup("Error", "Problem attacking target");
			LoadMapState.LoadMapStateParameters.SetGoHomeParameters();
			State.setState(HomeState.instance);
		}
	}
}
