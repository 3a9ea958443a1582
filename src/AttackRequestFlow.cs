/*
 * Starts a request for another player's base and waits for it with a timeout, showing a loading
 * message while it runs. The service reports back through GotBackFromAttackRequest, while the
 * WaitForMatchmaking coroutine runs alongside it and reports a timeout if nothing has finished.
 * The shared doneWaiting flag tells the coroutine that a result already arrived. On success the
 * base is built into AttackState and the game moves to staging. Failures clear the request, show a
 * popup and raise AttackRequestFailed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System;

public class AttackRequestFlow
{	
	/// <summary>
	/// Latest request only; a newer RequestAttack call replaces it, which the timeout coroutine
	/// checks against.
	/// </summary>
	private AttackOtherUserServiceInstance attackWeAreSettingUp;
	private ServerUserObject otherPlayerToGet;
	private Player.Type otherPlayerType;

	public System.Action AttackRequestFailed;
	
	/// <summary>
	/// Set by every result path so a late timeout does nothing.
	/// </summary>
	private bool doneWaiting = false;
	/// <summary>
	/// Seconds; passed to the service and also used as the coroutine's own wait.
	/// </summary>
	private float timeToWaitOnCall = 20;
	
	public void RequestAttack(long userID, Player.Type playerType)
	{
		otherPlayerType = playerType;
		doneWaiting = false;

		Warning.Log("user id we are trying to get: " + userID);
		attackWeAreSettingUp = Services.setupAttack(GotBackFromAttackRequest, userID, timeToWaitOnCall);
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(WaitForMatchmaking());
		
		ApocGUI.StopLoading();
		ApocGUI.StartLoading("Approaching Enemy Base...", null);
	}
	
	private IEnumerator WaitForMatchmaking()
	{		
		// Captured now so that, after the wait, a request started later can be told apart from
		// this one.
		AttackOtherUserServiceInstance attackWeWereSettingUpWhenWeStarted = attackWeAreSettingUp;
		yield return new WaitForSeconds(timeToWaitOnCall);
		if (doneWaiting) yield break;
		
		if(attackWeWereSettingUpWhenWeStarted != attackWeAreSettingUp)
		{
			Debug.Log("was setting up a second attack by the time the first timed out");
			yield break;
		}

		if (attackWeWereSettingUpWhenWeStarted.isFinished())
		{
			Debug.Log("We yielded, but then realized that we are finished laoding attacker's base");
			yield break;
		}
		
		string otherInfo = attackWeWereSettingUpWhenWeStarted.getStringOfActiveCallsAndStatus();
		FlurryEvent.LogSoftError("matchmaking_timeout", otherInfo);
		failedToGetMatchmaking("Error getting enemy base ");
	}
	
	void GotBackFromAttackRequest(bool success)
	{
		if (success) {
			otherPlayerToGet = attackWeAreSettingUp.userObjectToReturn;
			ReadyToAttack();
		}
		else {
			// Guards the field reads below, which would otherwise throw.
			if(attackWeAreSettingUp == null)
			{
				failedToGetMatchmaking("Unknwon error ___3");
				return;
			}
			doneWaiting = true;
			
			// A newer-server-data error reloads through LoadGUIState and then HomeState instead of
			// showing an error popup.
			if (attackWeAreSettingUp.wasServerHadNewerDataError) {
				ApocGUI.StopLoading();
				State.setState(LoadGUIState.instance, null, false, true);
				State.setState(HomeState.instance, null, false, false);
			}
			else if (attackWeAreSettingUp.errorCode != null) {
				failedToGetMatchmaking(attackWeAreSettingUp.errorCode);
			}
			else {
				failedToGetMatchmaking("unknown error");
			}
		}
	}
	
	void failedToGetMatchmaking(string waitText)
	{
		// Can be null if a failure comes before any request was stored.
		if (attackWeAreSettingUp != null)
		{
			attackWeAreSettingUp.clear();
		}
		ApocGUI.StopLoading();
		doneWaiting = true;

		ApocGUI.ErrorPopup("Oh Snap!", waitText);

		// Raised after the popup, so listeners run with the error already showing.
		if (AttackRequestFailed != null)
		{
			AttackRequestFailed();
		}
	}
	
	void ReadyToAttack()
	{
		doneWaiting = true;
		ApocGUI.StopLoading();
		
		if(otherPlayerToGet != null)
		{
			LoadMapAndBeginAttack(otherPlayerToGet.game_data.data);
		}
		else
		{
			Error.Log("ReadyToAttack: Player data is null.");
			State.setState(HomeState.instance, null, true, false);
		}
	}

	private void LoadMapAndBeginAttack(string playerJson)
	{
		ApocGUI.StopLoading();

		Player userAttackedInst = Player.newPlayerFromJson(playerJson);
		userAttackedInst.playerType = otherPlayerType;

		if(otherPlayerToGet != null)
		{
			// If the name is empty, the attacked player's ID is shown instead, for example 42
			// becomes "42".
			AttackState.instance.userNameWeAreAttacking = string.IsNullOrEmpty(otherPlayerToGet.game_data.name) ? userAttackedInst.playerID.ToString() : otherPlayerToGet.game_data.name;
			if(string.IsNullOrEmpty(otherPlayerToGet.game_data.pictureUrl))
			{
				AttackState.instance.pictureUrl = null;
			}
			else
			{
				AttackState.instance.pictureUrl = otherPlayerToGet.game_data.pictureUrl;

				PictureUrlManager.GetInstance().onPictureUrlEncountered(AttackState.instance.pictureUrl);
			}
		}
		else
		{
			AttackState.instance.userNameWeAreAttacking = "Dirtbag Camp";
			AttackState.instance.pictureUrl = null;
		}

		AttackState.instance.userWeAreAttacking = userAttackedInst;

		// The alliance bonus needs both the flag and the server object that carries
		// alliance_bonus.
		if (userAttackedInst.allianceSpecialtyEnabled && otherPlayerToGet != null)
		{
			EquipmentHelper.CalculateAllianceSpec(ref userAttackedInst.AllianceSpecCalculated, otherPlayerToGet.alliance_bonus);
		}

		// Map contents are stored for the map load before the switch to StagingState.
		LoadMapState.LoadMapStateParameters.SetAttackParameters(userAttackedInst.itemInstances, userAttackedInst.terrainParameters, userAttackedInst.activeEquipment);

		State.setState(StagingState.instance, null, true, false);
	}
}
