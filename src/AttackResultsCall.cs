using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Attack requests call.
/// Attack requests and returns a positive response (attack allowed) or false (for the original attacker, essentially a "try again").
/// </summary>
public class AttackResultsCall : ExternalDependency {
	public AttackResultData attackResultData;
	public static AttackResultsCall instance = new AttackResultsCall();
	public string replayTapeJsonString;

	/// <summary>
	/// Determines whether this instance has all the needed dependencies for updating attributes.
	/// </summary>
	/// <returns><c>true</c> if this instance has dependency impl; otherwise, <c>false</c>.</returns>
	public override bool hasDependencyImpl () {
		return false;
	}

	/// <summary>
	/// Sets up and sends the AttackResults call
	/// </summary>
	public override void startToGetToken() {
		// An empty taunt is sent when there is no result data or no smack talk.
		string tauntData = string.Empty;
		if (attackResultData != null && attackResultData.metadata != null && !string.IsNullOrEmpty(attackResultData.metadata.smackTalk))
			tauntData = attackResultData.metadata.smackTalk;
		ServerParameters serverParams = new ServerParameters {
			requestType = ServerRequestType.POST_REQUEST,
			getParameters = ServerURLs.authTokenAndSessionId,
			postParameters = new List<ServerPOSTParameter> {
		        new ServerPOSTParameter("target_id", new StringReplacementStrategy2(() => attackResultData.target_id.ToString(), RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY)),
		        new ServerPOSTParameter("win", new StringReplacementStrategy2(() => attackResultData.win.ToString(), RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY)),
		        new ServerPOSTParameter("metadata_version", new StringReplacementStrategy2(() => attackResultData.metadata_version.ToString(), RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY)),
		        new ServerPOSTParameter("metadata", new StringReplacementStrategy2(() => SerializationObjectExtension.JsonSerialize(attackResultData.metadata), RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY)),
		        new ServerPOSTParameter("taunt", tauntData),
			},
			binaryPostParameters = new List<ServerPOSTParameter>
			{
		        new ServerPOSTParameter("replay_data", replayTapeJsonString),	// tape we recorded,
		        new ServerPOSTParameter("replay_data_version", new StringReplacementStrategy2(() => Replay.GetCurrentReplayDataVersion().ToString(), RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY)),
			},
			url = "v" + (string)ApiVersionClass.ApiVersionStringReplacement + "/users/" + (string)SydazaID.SydazaIDStringReplacement + "/attack_result",
		};
		// The tape string was already copied into the parameters above, so clearing the field does
		// not change what is sent.
		replayTapeJsonString = null; // throw away the tape after we sent it
		ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object> serverProtocolHandler = new ServerProtocolHandler<IgnoreServerTopLevelServerResponseVO, object>(serverParams);
	    serverProtocolHandler.send(onDependencyRetrieved, onFailure);
	}

	public void onDependencyRetrieved (object response) {
		DependencyChains.DependencyRetrieved(this);
	}

	/// <summary>
	/// Called when something went wrong with retrieving the token
	/// </summary>
	/// <param name='message'>
	/// Message.
	/// </param>
	public void onFailure (string message) {
		// On failure the result data is kept on the player so it can be sent again.
		Model.model.currentPlayer.pendingAttackResultsData = attackResultData;
		Warning.Log("figure out the right way to handle this:" + message);
		DependencyChains.DependencyFailed(this);
	}
	
	// note: thiis is deserialized from our saved JSONString (in two objects: JsonIgnoreAttributesToObjectMapper and object), we don't want
	// need this serialized over to users, since each user's from a defender can have different buildings at each grid location (e.g. user A keeps the same
	// set of defence buildings always, but user B chooses a different set of buildings (including wallsmashers) each cycle.
	[System.Serializable]
	public class AttackResultsMetadataVO {
		/// <summary>
		/// Raise this whenever the serialized shape changes; saved data with a different version is
		/// thrown away.
		/// </summary>
		public const int METADATA_VERSION_NUMBER = 1;	// what version of the data do I send to the server?

		/// <summary>
		/// Short JSON names keep the payload small; renaming them breaks saved and sent data.
		/// </summary>
		[JsonName("d")]
		public List<AttackResultsGridIndex> buildingsDestroyed = new List<AttackResultsGridIndex>();	// note: rows/cols can be negative

		[JsonName("u")]
		public List<AttackResutsUnitsKilledByBuilding> unitsKilledByDefenderBuildings = new List<AttackResutsUnitsKilledByBuilding>();

		[JsonName("s")]
		public string smackTalk;

		/// <summary>
		/// checks the serialized data to see if it's "new" enough
		/// if not, it recreates the data?
		/// </summary>
		public static AttackResultsMetadataVO createAttackResultsMetadata(string serializedVersion, int dataFormatVersion) {
			// if we we have a serialized version in the database,
			if (dataFormatVersion != METADATA_VERSION_NUMBER || string.IsNullOrEmpty(serializedVersion)) {
				// we should re-generate the data
				Debug.Log("have null serialized version? : "+serializedVersion);
				Debug.Log("Same metadata version?: "+(dataFormatVersion == METADATA_VERSION_NUMBER));
				return null;
			}

			AttackResultsMetadataVO attackResultsData = null;
			try{
				attackResultsData = SerializationObjectExtension.JsonDeserialize<AttackResultsMetadataVO>(serializedVersion);
			}catch {
				FlurryEvent.LogSoftError("could not deserialize attack results metadata");
				return null;
			}
			if (attackResultsData != null) {
				return attackResultsData;
			}

			// Apparently, we had a serialized version, that wasn't null, but also not up to date with the metadata version number (have to verify this hasn't happened since last release
			// Else, if the metadata is null (due to bugs), treat deserialize for metadata as null, and return null, which will write over metadata with a null value.
			Error.Log("Had a data mismatch, and didn't increment metadata version");
			return null;
		}

		public static void testSerialization() {
			AttackResultsMetadataVO testObj = new AttackResultsMetadataVO();
			testObj.buildingsDestroyed.Add(new AttackResultsGridIndex(123, 456));
			testObj.unitsKilledByDefenderBuildings.Add(new AttackResutsUnitsKilledByBuilding(new GridIndex(789, 123), new Dictionary<string, int>{{""+"hello", 122}}));
			testObj.smackTalk = "butts butts2";
			string testStr = SerializationObjectExtension.JsonSerialize(testObj);
			Debug.Log(testStr);

			AttackResultsMetadataVO deserializedTestObj = SerializationObjectExtension.JsonDeserialize<AttackResultsMetadataVO>(testStr);
			string deserializedTestObjStr = SerializationObjectExtension.JsonSerialize(deserializedTestObj);
			Debug.Log(deserializedTestObj);
			Debug.Log("are they the same? : "+(testStr == deserializedTestObjStr));
			// A round trip through JSON must reproduce exactly the same string.
			D.assert(testStr == deserializedTestObjStr);
			Debug.Log("smacktalk: "+deserializedTestObj.smackTalk);
			D.assert(deserializedTestObj.smackTalk.Equals("butts butts2"));
		}

		[System.Serializable]
		public class AttackResultsGridIndex {
			[JsonName("r")]
			public int gridRowOfDamagedBuilding;

			[JsonName("c")]
			public int gridColumnOfDamagedBuilding;

            public AttackResultsGridIndex()
            {
            }

			public AttackResultsGridIndex (int gridRowOfDamagedBuildingIn, int gridColumnOfDamagedBuildingIn) {
				gridRowOfDamagedBuilding = gridRowOfDamagedBuildingIn;
				gridColumnOfDamagedBuilding = gridColumnOfDamagedBuildingIn;
			}
			
			public AttackResultsGridIndex (GridIndex gridIndexOfBuildingDamaged) : this(gridIndexOfBuildingDamaged.row,gridIndexOfBuildingDamaged.col) {}
		}
		
		[System.Serializable]
		public class AttackResutsUnitsKilledByBuilding {
			[JsonName("b")]
			public AttackResultsGridIndex defenderBuilding; // should never be negative
			
			[JsonName("t")]
			public Dictionary<string, int> howManyOfTypesKilled;	// looks like {"name_of_unit_killed" : how_many_killed}
			
			public AttackResutsUnitsKilledByBuilding () {}
			
			public AttackResutsUnitsKilledByBuilding (GridIndex defenderBuildingGridIndex, Dictionary<string, int> howManyOfTypesKilledIn) {
				// Converts the grid index to its serializable form; a null kill map becomes empty
				// so it serializes as an object.
				defenderBuilding = new AttackResultsGridIndex(defenderBuildingGridIndex);
				howManyOfTypesKilled = howManyOfTypesKilledIn;
				if (howManyOfTypesKilled == null) {
					howManyOfTypesKilled = new Dictionary<string, int>();
				}
			}
		}

	};
	
	public class AttackResultData {
		public long target_id;
		public bool win;
		public AttackResultsMetadataVO metadata = new AttackResultsMetadataVO();
		/// <summary>
		/// Sent with the metadata so both sides can tell which format is in use.
		/// </summary>
		public int metadata_version = AttackResultsMetadataVO.METADATA_VERSION_NUMBER; // this must match AttackResultsMetadataVO.METADATA_VERSION_NUMBER, else we reset metadata to empty
	};
}
