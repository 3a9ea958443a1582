#define UNITY_EDITOR
using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

// Call this when appropriate to do the "sync" call
// When data is retrieved from the server, it updates the User Model accordingly
public class ManuallyMockedSyncCall {
	/// <summary>
	///   The current player.
	/// </summary>
	private Player player;

	/// <summary>
	/// Contains data about the result of a sync call
	/// </summary>
	public SyncResults Results = new SyncResults();

	/// <summary>
	/// Parameters used by the sync call.
	/// </summary>
	public class RequiredParams {
		/// <summary>
		/// All the standard information.
		/// </summary>
		public Model model {
			get;
			set;
		}

		/// <summary>
		/// Api Version.
		/// </summary>
		public string ApiString {
			get;
			set;
		}

		/// <summary>
		/// The session ID.
		/// </summary>
		public string SessionID {
			get;
			set;
		}

		/// <summary>
		/// My user ID.
		/// </summary>
		public string MyUserID {
			get;
			set;
		}

		/// <summary>
		/// The auth token for the round.
		/// </summary>
		public string AuthToken {
			get;
			set;
		}

		/// <summary>
		/// What to do when this call succeeds.
		/// </summary>
		public Action<object> onSuccess {
			get;
			set;
		}

		/// <summary>
		/// What to do when this class fails.
		/// </summary>
		public Action<string> onFailure {
			get;
			set;
		}
	}

	/// <summary>
	///   This contains the data used to setup this call.
	/// </summary>
	public RequiredParams neededForSetup {
		get;
		set;
	}

	/// <summary>
	///  Call this to do the sync server retrieval
	/// </summary>
	public void callSync() {
		// The player is captured here, once per call, so the response handler updates the player
		// who was current when the request was sent.
		player = neededForSetup.model.currentPlayer;
		// Send the message
		ServerParameters serverParams = new ServerParameters{
			url = "v" + neededForSetup.ApiString + "/users/" + neededForSetup.MyUserID + "/sync",
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = ServerURLs.manualStandardParametersSetup(neededForSetup.SessionID, neededForSetup.MyUserID, neededForSetup.AuthToken)
		};

		ServerProtocolHandler<ServerSyncResponseVO, ServerSyncObject> serverProtocolHandler = new ServerProtocolHandler<ServerSyncResponseVO, ServerSyncObject>(serverParams);
		serverProtocolHandler.send(onDependencyRetrieved, onFailure);
	}
	
	// Flag all attacks to prevent overlapping GS destroing attack data
	private void setFlagToNotDestroyAttackMetadataUntilProcessedOrGameRestarted(List<ServerAttackObject> attacks) {
		foreach (ServerAttackObject attack in attacks) {
			attack.IsUnProcessedClientSideFlag = true;
		}
	}

	// Data returned from the server is parsed and passed into the current Model
	private void onDependencyRetrieved (object response) {
		// A response can arrive after the scene that owns the model is gone; bail out before
		// touching any model state.
		if (!Model.modelIsAvailable) {
			FlurryEvent.LogSoftError("dropped_sync_messages");
			onFailure("model is not available while getting manually mocked object");
			return; // Guard from errors in which user leaves scene before this is called back
		}
		
		// Every list below is replaced with an empty one when missing, so later code can iterate
		// and count without null checks.
		ServerSyncObject syncData = response as ServerSyncObject;
		
		if (syncData.attacks == null)
			syncData.attacks = new List<ServerAttackObject>();
		if (syncData.mailbox == null)
			syncData.mailbox = new List<ServerMailMessageObject>();
		if (syncData.system_messages == null)
			syncData.system_messages = new List<ServerSystemMessageObject>();
		if (syncData.gifts == null)
			syncData.gifts = new List<ServerGiftInstance>();
		// Initialize to an empty list, so we can safely handle the assumption daily bonusses are always present
		// From now on, the server will always send daily bonus for new and existing users
		if (syncData.serverDailyBonusObject == null)
			syncData.serverDailyBonusObject = new List<ServerDailyBonusObject>();

		// Attacks are handed to the player before the local-time bookkeeping, so they are kept
		// even when the save data is flagged for reset.
		player.AddAttacks(syncData.attacks);
		
		// The server sends Unix time; it is converted to .NET ticks so it can sit beside
		// DateTime.UtcNow.Ticks in the history map.
		DateTime convertedDateTimeFromServer=UnixTimeHelper.ConvertFromUnixTimestamp((long)syncData.currentServerTicks);
		long ticks = convertedDateTimeFromServer.Ticks;
		string serverTicksString = ticks.ToString();
		string utcNowString = DateTime.UtcNow.Ticks.ToString();

		SyncInfo.Log("CurrentServerTicks: "+ serverTicksString+" utcnow: "+ utcNowString+" difference: "+(ticks- DateTime.UtcNow.Ticks));
		string serverTicks = new DateTime(ticks).ToString();
		long utcTimeMilliseconds = (long)new TimeSpan(DateTime.UtcNow.Ticks).TotalMilliseconds;
		string utcMillisceonds = new DateTime(utcTimeMilliseconds).ToString();
		SyncInfo.Log("Ticks: "+ serverTicks+" utc: "+ utcMillisceonds +" vs utcnow milliseconds: "+utcMillisceonds+ " serverdate: "+convertedDateTimeFromServer+" serverTickes:"+syncData.currentServerTicks+" serverdate:"+convertedDateTimeFromServer);
		// When this check rejects the save for the current player, no server/local time pair is
		// recorded for this sync.
		if (TimeCheckForServices.doNotAllowThisGameDataToSave(Model.model.currentPlayer, (long)syncData.currentServerTicks))  {// SYNC
			Results.shouldResetLocalData = true;
		} else {
			Results.shouldResetLocalData = false;
			
			// Once the history holds 10 or more entries, up to six are dropped, always skipping
			// the first one met in enumeration. With 10 entries, entries 2 to 7 go, leaving 4
			// before the new pair is added.
			if (player.serverSyncLocalTime.Count > 9) {
				List<string> stringsToRemove = new List<string>();
				int totalremoves = 0;
				foreach (KeyValuePair<string, string> kvp in player.serverSyncLocalTime) {
					if (totalremoves > 6) {
						break;
					}
					totalremoves++;
					if (totalremoves == 1) {
						// didnt remove this one.
						continue;
					} else {
						stringsToRemove.Add(kvp.Key);
					}
				}
				foreach (string s in stringsToRemove) {
					player.serverSyncLocalTime.Remove(s);	// wipeout oldest entries of what we think our time is.
				}
			}
			
			// Keyed by server ticks; if two syncs report the same server time, the later local
			// time replaces the earlier one.
			player.serverSyncLocalTime[serverTicksString] = utcNowString;
		}

		// Handle Mailbox messages
		if (syncData.mailbox != null) {	// SYNC
			foreach (ServerMailMessageObject messageItem in syncData.mailbox) {
				if (messageItem == null)
					continue;

				// Type matching ignores case, so "INVITE" and "invite" are both handled; any other
				// type is skipped.
				switch (messageItem.type.ToLower()) {
				case "invite":
					ServerMailMetadataObject inviteData = SerializationObjectExtension.JsonDeserialize<ServerMailMetadataObject>(messageItem.metadata);
				
					// Only invites whose metadata deserializes set the new-invites flag.
					if (inviteData != null) {
						player.gotNewInvitesThisSync = true;
						player.AddAllianceInvite(inviteData.player);
					}
					break;
				}
			}
		}
		
		// Handle Attacks
		neededForSetup.model.attacksSinceLastSession.AddRange(syncData.attacks);
		// Handle Messages
		neededForSetup.model.cachedSystemMessages.AddRange(syncData.system_messages);
		// handle daily bonus
		DailyLoginBonusDefinition.CheckDailyLoginBonus((long)syncData.currentServerTicks); // SYNC
		ServerSpam.Log(" User sync successful: " + syncData.attacks.Count + " attacks, " + syncData.system_messages.Count + " messages, " + Model.model.cachedDailyBonus.Count + " daily bonus, " + syncData.mailbox.Count + " invites/mail since last logincached system messages: "+SerializationObjectExtension.JsonSerialize(neededForSetup.model.cachedSystemMessages));
		// Handle Alliance
		SyncAllianceInfo(syncData.alliance);
		// Handle Gifts
		GrantGifts(syncData.gifts);
		// Success is reported a frame later, after all model updates above have been applied.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => {
			if (neededForSetup.onSuccess != null)
				neededForSetup.onSuccess(response);
			});
	}			
	
	// This method is separated from SYNC so it can be called from X options? (ala user request alliance update)
	private void SyncAllianceInfo(ServerAllianceVO alliance) {
		// A null alliance means the player is no longer in one, so the id and cached info are
		// cleared.
		if (alliance == null) {
			if (player.allianceId > 0) {
				player.allianceId = 0; // Reset alliance info (player has left, or was kicked)
			}
			player.CachedAllianceInfo = null;
				
			// If alliance is null, reset alliance spec bonuses
			// This can happen when kicked
			if (player.allianceSpecialtyEnabled)
				EquipmentHelper.CalculateAllianceSpec(ref player.AllianceSpecCalculated, alliance);
			return;
		}
			
		// Set alliance info
		player.allianceId = alliance.id;
		// memberData is made non-null so the cached alliance can be iterated later.
		if (alliance.memberData == null)
			alliance.memberData = new List<ServerUserListItem>();
			
		player.CachedAllianceInfo = alliance;
		handleUpdatedAllianceInfo(alliance, player);
	}
	
	/// <summary>
	/// Copies the current player's own specActive flag from the member list, then recomputes
	/// bonuses. An empty or null member list resets the bonuses as if there were no alliance.
	/// </summary>
	public static void handleUpdatedAllianceInfo(ServerAllianceVO alliance, Player targetPlayer){
		if (alliance != null && alliance.memberData != null && alliance.memberData.Count>0){
			// Get current player's specialty enabled setting
			foreach(var user in alliance.memberData) {
				if (user.userId == Model.model.currentPlayer.playerID) {
					targetPlayer.allianceSpecialtyEnabled = user.specActive;
				}
			}
			// This reads the current player's flag, not targetPlayer's; they match only when
			// targetPlayer is the current player.
			if (Model.model.currentPlayer.allianceSpecialtyEnabled) {
				EquipmentHelper.CalculateAllianceSpec(ref targetPlayer.AllianceSpecCalculated, alliance);
			}
		}else{
			// If alliance is null, reset alliance spec bonuses
			// This can happen when kicked
			EquipmentHelper.CalculateAllianceSpec(ref targetPlayer.AllianceSpecCalculated, alliance);
		}
	}
	
	/// <summary>
	/// Each incoming gift is matched by definition id against the gift tables, and only the first
	/// matching entry is granted, once per gift. Gifts with no match are skipped.
	/// </summary>
	private void GrantGifts (List<ServerGiftInstance> gifts) {
		List<string> itemsBeingGifted = new List<string>();
		
		// Convert objects to names
		foreach (ServerGiftInstance instance in gifts) {
			itemsBeingGifted.Add(instance.gift.item);
		}
		
		// Get table
		GiftTableConfiguration[] gifttables = Model.allStaticDataLoaded.giftTables;
		
		// Grant gifts
		if (gifttables[0] != null && gifttables[0].itemsThatCanBeGifts[0] != null) {
			foreach (string instance in itemsBeingGifted) {
				// Select the one in the tuning panel that matches the incoming gift
				bool granted = false;
				for (int tableIterator = 0; tableIterator < gifttables.Length && !granted; tableIterator++) {
					for (int iterator = 0; iterator < gifttables[tableIterator].itemsThatCanBeGifts.Count && !granted; iterator++) {
						ItemStaticProperties item = gifttables[tableIterator].itemsThatCanBeGifts[iterator];
						if(instance.Equals(item.itemId.DefinitionID)) {
							Debug.Log("Granting a gift of '" + item.itemId.Name + "'");
							ApocGUI.Notification("Granting a gift of '" + item.itemId.Name + "'");
							// Granted one at a time, so the same item gifted twice is granted
							// twice.
							Model.model.currentPlayer.GiveContractReward(item, item.Reward, 1, false);
							granted = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	///   If there is a failure then we just move on.
	/// </summary>
	/// <param name='message'>
	///   Message.
	/// </param>
	public void onFailure(string message) {
		Warning.Log("figure out the right way to handle this:" + message);
		if (neededForSetup.onFailure != null)
			neededForSetup.onFailure(message);
	}

	/// <summary>
	///   Contains information for what happens after the sync handling.
	/// </summary>
	public class SyncResults {
		/// <summary>
		/// Whether the save-state of the game should be deleted. This will
		/// be true if the save data is for another account. Avoid reset cheats.
		/// </summary>
		public bool shouldResetLocalData;
	}

	// Cache some serialized dummy results for testing purposes.
	static long fakeTimestamp = 10001;

	/// <summary>
	///   Dummy attack for testing.
	/// </summary>
	/// <param name='sync'>
	///   Sync.
	/// </param>
	private void SetFakeAttackResults(ServerSyncObject sync)
	{
		// Builds a fake attack that marks every building the player owns as destroyed.
		AttackResultsCall.AttackResultsMetadataVO mdObj = new AttackResultsCall.AttackResultsMetadataVO{
			smackTalk = UnityEngine.Random.value < 0.5f ? "you suck" + UnityEngine.Random.value : string.Empty,
			unitsKilledByDefenderBuildings = new List<AttackResultsCall.AttackResultsMetadataVO.AttackResutsUnitsKilledByBuilding>(),
			buildingsDestroyed = new List<AttackResultsCall.AttackResultsMetadataVO.AttackResultsGridIndex>() };

		foreach (SerializedItemInstance gridInfo in Model.model.currentPlayer.itemInstances) {
			mdObj.buildingsDestroyed.Add(new AttackResultsCall.AttackResultsMetadataVO.AttackResultsGridIndex(gridInfo.gridIndex));
		}

		sync.attacks.AddRange(new List<ServerAttackObject>{
			new ServerAttackObject{
				attacker = 100,
				attackerPlayer = new ServerUserListItem{
					allianceId = 0,
					allianceName = "funky chickens",
					level = 2,
					name = "electric boogaloo",
					pictureUrl = string.Empty,
					userId = 1337
				},
				metadata = SerializationObjectExtension.JsonSerialize(mdObj),
				timestamp = fakeTimestamp++,
				target = player.playerID
			}
		});
	}

	/// <summary>
	///   fake system messages for testing.
	/// </summary>
	/// <param name='sync'>
	///   Sync.
	/// </param>
	private void SetFakeSyncMessages(ServerSyncObject sync)
	{
		ServerSystemMessageMetadata metadata1 = new ServerSystemMessageMetadata();
		metadata1.id = "fake1";
		metadata1.img = "HedgeHogCharacter";
		metadata1.title = "System Alert";
		metadata1.text = "I am a message from the admin: You have no chance to survive make your time.";
		ServerSystemMessageObject message1 = new ServerSystemMessageObject();
		message1.message = SerializationObjectExtension.JsonSerialize(metadata1);
		sync.system_messages.Add(message1);

		ServerSystemMessageMetadata metadata2 = new ServerSystemMessageMetadata();
		metadata2.id = "fake2";
		metadata2.exturl = "http://www.games.example";
		metadata2.imgurl = "http://www.games.example/wp-content/uploads/2013/02/corp-logo-2013.jpg";
		metadata2.button = "sydaza";
		ServerSystemMessageObject message2 = new ServerSystemMessageObject();
		message2.message = SerializationObjectExtension.JsonSerialize(metadata2);
		sync.system_messages.Add(message2);

		ServerSystemMessageMetadata metadata3 = new ServerSystemMessageMetadata();
		metadata3.id = "fake3";
		metadata3.exturl = "http://www.games.example";
		metadata3.imgurl = "http://www.games.example/wp-content/uploads/2013/02/corp-logo-2013.jg";
		metadata3.button = "sydaza";
		ServerSystemMessageObject message3 = new ServerSystemMessageObject();
		message3.message = SerializationObjectExtension.JsonSerialize(metadata3);
		sync.system_messages.Add(message3);

		ServerMailMetadataObject metadata4 = new ServerMailMetadataObject();
		metadata4.player = new ServerUserListItem();
		metadata4.player.name = "Some Dude";
		metadata4.player.allianceName = "Snafu Giblets";
		metadata4.player.userId = 0;
		metadata4.player.allianceId = 0;
		ServerMailMessageObject message4 = new ServerMailMessageObject();
		message4.type = "INVITE";
		message4.metadata = SerializationObjectExtension.JsonSerialize(metadata4);
		sync.mailbox.Add(message4);

		ServerSystemMessageMetadata metadata5 = new ServerSystemMessageMetadata();
		metadata5.id = "fake4";
		metadata5.img = "FlygirlCharacter";
		metadata5.title = "Kung-Fu Lazers";
		metadata5.text = "...and starvation.";
		metadata5.exturl = "http://www.studio.example";
		metadata5.button = "oh joy";
		ServerSystemMessageObject message5 = new ServerSystemMessageObject();
		message5.message = SerializationObjectExtension.JsonSerialize(metadata5);
		sync.system_messages.Add(message5);
	}
}
