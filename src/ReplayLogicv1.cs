using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// This is the interface for all replays.
/// The rest of the app should only call the methods on replay.
/// Under the hood we should have a 'ReplayLogic' namespace with 
/// a version that corresponds to our ReplayTapeVersions.
/// Additionally, the UI layout for each mode (attack/defend) could be
/// subsequenteley versioned and loaded in here as well.
/// </summary>
public class ReplayLogicv1
{	
	private static int currentVersion = ReplayTape_v6.CURRENT_VERSION;
	/// <summary>
	/// Tapes from minimumVersion up to currentVersion, inclusive, are accepted; anything outside
	/// that range is rejected before download.
	/// </summary>
	private static int minimumVersion = ReplayTape_v2.CURRENT_VERSION;
	
	/// <summary>
	/// Sending replay data to server can be turned off for filling the DB with data locally.
	/// </summary>
	public static bool SendReplayToServer = !DevelopmentSettings.getConfigurationBooleanSetting("dontSendReplaysToServer");
	
	/// <summary>
	/// It is impoortant to be able to unit test with 1 machine, but run production on many.
	/// This flag makes the game fake out server calls for attacks/defends where if we saved (sendReplaysToOurServer == false)
	/// </summary>
	public static bool FakeServerCallsLocally = DevelopmentSettings.isTagActive("replaysFakeServerCallsLocally");

	/// Useful for testing what happens to the client if we get corrupt data from our
	/// server, like a download that gets cut off.
	public static bool RandomlyCorruptDownloadedReplayData = DevelopmentSettings.isTagActive("replaysCorruptDownloadData");

	/// Usefule for testing that, if our upload gets corrupted, we're smart about it
	/// server side (we will reject the upload and move on)
	public static bool RandomlyCorruptUploadedReplayData = DevelopmentSettings.isTagActive("replaysCorruptUploadData");

	public static bool BloatUploadedReplayData = DevelopmentSettings.isTagActive("replaysBloatUploadedData");

	/// Useful for testing what happens to the client if we get corrupt data from our
	/// server, like the replay URL being corrupted
	public static bool CorruptReplayDataURL = DevelopmentSettings.isTagActive("replaysCorruptReplayDataURL");

	// Useful for testing what happens when a normal replay gets a random corruption of its events
	public static bool CorruptReplayEvents = DevelopmentSettings.isTagActive("replaysCorruptReplayEvents");
	
	private static string lastLocalReplayTapeJson = null;
	
	/// <summary>
	/// These flags are volatile because worker threads clear them while the main thread polls them.
	/// </summary>
	private static volatile bool tapeIsSerializing = false;
	private static string lastSerializedReplayTape = null;

	private static volatile bool lastLoadHadError = false;
	private static string lastLoadErrorMessage = string.Empty;
	
	private static volatile bool tapeIsLoading = false;
	private static ReplayTape lastLoadedReplayTape = null;


	#region Interface Methods

	/// <summary>
	/// Get current version of ReplayTape that we upload.
	/// </summary>
	public static int GetCurrentReplayDataVersion() { return currentVersion; }

	/// <summary>
	/// Checks to see if the replay version is supported locally, we dont want to try to load newer versions of replays.
	/// </summary>
	public static bool VersionIsValid(int replayDataVersion)
	{
		return ((replayDataVersion >= minimumVersion) && (replayDataVersion <= currentVersion));
	}
	
	/// <summary>
	/// Factory method for creating new ReplayTapes (used to determin which ReplayTapeVersion to create).
	/// </summary>
	public static ReplayTape CreateNewReplayTape()
	{
		D.assert(currentVersion >= minimumVersion, "ReplayTape currentVersion is less than minimumVersion!");
		
		// Only two tape classes exist, so any current version below v6 records with the v2 format.
		if(currentVersion >= ReplayTape_v6.CURRENT_VERSION)
		{
			return new ReplayTape_v6();
		}
		else
		{
			return new ReplayTape_v2();
		}
	}
	
	/// <summary>
	/// When offline (editor) we create an attack object for display.
	/// </summary>
	public static ServerAttackObject GetFakeLocalAttackObject()
	{
		// Only available after a local serialize stored its JSON, which happens only when
		// FakeServerCallsLocally is set.
		if(lastLocalReplayTapeJson == null) return null;
		
		ServerAttackObject sao = new ServerAttackObject();
		
		sao.attacker = 0L;;
		sao.target = 0L;
		
		sao.attackerPlayer = new ServerUserListItem();
		sao.attackerPlayer.userId = 0L;
		sao.attackerPlayer.name = "Last Local Replay";
		sao.attackerPlayer.level = 1;
		sao.attackerPlayer.spec = string.Empty;
		sao.attackerPlayer.pictureUrl = string.Empty;
		
		sao.targetPlayer = new ServerUserListItem();
		sao.targetPlayer.userId = 0L;
		sao.targetPlayer.name = "Last Local Replay";
		sao.targetPlayer.level = 1;
		sao.targetPlayer.spec = string.Empty;
		sao.targetPlayer.pictureUrl = string.Empty;
		
		sao.timestamp = 1365543176593L;
		
		sao.win = true;
		
		// This is our new structure for replay tapes
		sao.metadataVersion = 1;
		sao.metadata = "{\"s\":\"\",\"d\":[],\"u\":[]}";
		
		sao.replayDataVersion = GetCurrentReplayDataVersion();
		// This marker makes LoadTapeFromURL use the locally stored JSON instead of downloading.
		sao.replayDataUrl = "UseLastLocalReplayData";
		
		
		return sao;
	}

	/// Handy method for corrupting a string in a few ways (useful for testing what happens
	/// if we see corrupted data in our server).
	private static string CorruptString(string stringToCorrupt)
	{
		string corruptedString = stringToCorrupt;
		
		// Randomly decide on a way to corrupt the string
		var random = new System.Random();
		// Case 0 cuts 1 to Length-1 characters from the end. For example, a 10 character string
		// keeps between 1 and 9 characters.
		int corruptionAlgorithm = random.Next(3);
		switch (corruptionAlgorithm)
		{
		case 0:
		{
			// Drop characters randomly from the end of the string
			var howManyCharsToLop = random.Next(corruptedString.Length - 1) + 1;
			UnityEngine.Debug.Log("TRUNCATING THE STRING BY " +
			                      howManyCharsToLop + " CHARACTERS");
			
			corruptedString =
				corruptedString.Substring(0, corruptedString.Length -
				                          howManyCharsToLop);
			break;
		}
		case 1:
		{
			// Drop characters randomly from the beginning of the string
			var leftSideCharsToLop = random.Next(corruptedString.Length) + 1;
			UnityEngine.Debug.Log("CUTTING " + leftSideCharsToLop +
			                      " CHARACTERS FROM THE FRONT OF THE STRING");
			
			corruptedString =
				corruptedString.Substring(leftSideCharsToLop);
			break;
		}
		case 2:
		{
			// Corrupt characters randomly, of course
			var randomCorruptions = random.Next(corruptedString.Length) + 1;
			UnityEngine.Debug.Log("CORRUPTING " + randomCorruptions +
			                      " CHARACTERS OF THE STRING");
			char[] chars = corruptedString.ToCharArray();
			for(int i = 0; i < randomCorruptions; ++i)
			{
				// Random spot in the string, random char value
				int randomIndex = random.Next(corruptedString.Length);
				// The replacement characters are drawn from the range 0 to 255, so they can be any
				// byte-range character.
				char corruptedChar = (char)random.Next(256);
				chars[randomIndex] = corruptedChar;
			}
			corruptedString = new string(chars);
			break;
		}
		}
		
		return corruptedString;
	}
	
	public static bool TriggerReplayStateWithCurrentTape(bool auto = false)
	{
		ApocGUI.StartLoading("Triggering Replay...");
		
		if(TapeIsLoading())
		{
			Error.Log("ReplayPlayer.TriggerReplayStateWithCurrentTape() called while tape is still loading.");
			ApocGUI.StopLoading();
			return false;
		}
		
		ReplayTape tape = null;
		// The out value is not used; the shared field is read directly, which is valid because the
		// call returned true.
		if(GetLastLoadedReplayTape(out tape))
		{
			ReplayPlayer.instance.LoadTape(lastLoadedReplayTape, auto);
			// Clears the shared slot once ReplayPlayer holds the tape, so the same tape cannot be
			// triggered twice.
			ClearLastLoadedReplayTape();
		}
		else
		{
			Debug.Log("Replay.TriggerReplayStateWithCurrentTape() called, but no tape was loaded.");
			ApocGUI.ErrorPopup("Sorry", "We can't play this replay.  There's something wrong with it.");
			ApocGUI.StopLoading();
			return false;
		}
		
		// The defenders are prepared and the state switched one frame later, after the tape has
		// been loaded.
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(()=>
	       {
				ReplayPlayer.instance.PrepDefenders();
				State.setState(ReplayState.instance, null, true);
	       } );
		
		return true;
	}
	
	/// <summary>
	/// This is used to start the last replay again (used for the debug button)
	/// </summary>
	public static void RestartCurrentReplay(ServerAttackObject attackSummaryInfo)
	{
		ApocGUI.StartLoading("Restarting Replay...");
		
		// we just use recreated the new objects for defenders because the replayer should be a new instance w/ new behavior graphs and dont have to go out to disk to get the equipment data
		ReplayTape currentTape = ReplayPlayer.instance.EjectTape();
		
		if(currentTape == null)
		{
			Error.Log("Replay.RestartCurrentReplay() called, but no tape was playing.");
			ApocGUI.StopLoading();
			return;
		}
		
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(()=>
	       {
				ReplayPlayer.instance.LoadTape(currentTape, false);
				ReplayPlayer.instance.PrepDefenders();
				State.setState(ReplayState.instance, null, true);
				ReplayState.instance.SetResultsInfo(attackSummaryInfo);
	       } );
	}
	
	/// <summary>
	/// Are we still in the process of serializing the replay tape.
	/// </summary>
	public static bool TapeIsSerializing() { return tapeIsSerializing; }
	
	/// <summary>
	/// Get a serialize replay tape string.
	/// </summary>
	public static string GetLastSerializedReplayTape()
	{
		// Returns null while the worker thread is still writing lastSerializedReplayTape, so a
		// partial result is never handed out.
		if(TapeIsSerializing())
		{
			Error.Log("Replay.Serializer.GetLastSerializedReplayTape() called, but tape is not done serializing.");
			return null;
		}
		return lastSerializedReplayTape;
	}
	
	/// <summary>
	/// Remove the last serialized replay tape (to free up memory).
	/// </summary>
	public static void ClearLastSerializedReplayTape()
	{
		lastSerializedReplayTape = null;
	}
	
	/// <summary>
	/// Did the last load of a replay tape have and error?
	/// Note:  Client should check TapeIsLoading() _before_checking LastLoadHadError{_ or it isnt valid yet).
	/// </summary>
	public static bool LastLoadHadError()
	{
		return lastLoadHadError;
	}

	/// <summary>
	/// What was the error message for the last load?
	/// </summary>
	public static string LastErrorMessage()
	{
		// The message is reported only while the error flag is set.
		if(lastLoadHadError) return lastLoadErrorMessage;
		return string.Empty;
	}
		
	/// <summary>
	/// Clear the last load error.
	/// </summary>
	public static void ResetLastLoadError()
	{
		lastLoadErrorMessage = string.Empty;
		lastLoadHadError = false;
	}
	
	/// <summary>
	/// Are we currently waiting for the last replay tape to download/deserialize?
	/// </summary>
	/// <returns>The loading.</returns>
	public static bool TapeIsLoading() { return tapeIsLoading; }
	
	/// <summary>
	/// Retruns the last loaded replay tape if it doesnt have errors.
	/// </summary>
	public static bool GetLastLoadedReplayTape(out ReplayTape replayTape)
	{
		replayTape = null;
		
		// Reports no tape while a load is in progress, even if an older tape is still stored.
		if(tapeIsLoading) return false;
		
		replayTape = lastLoadedReplayTape;
		return (replayTape != null);
	}
	
	/// <summary>
	/// Clears the replayTape from memory to free up memory.
	/// </summary>
	public static void ClearLastLoadedReplayTape()
	{
		lastLoadedReplayTape = null;
	}

	public static void Launch(string url, int version, bool auto = false, Action done = null)
	{
		Downloader.LoadTapeFromURL(url, version);
		
		SimpleWaitAFrameThenCallback.instance.StartCoroutine(LaunchReplay(auto, done));
	}

	private static IEnumerator LaunchReplay(bool auto, Action done)
	{
		// Relies on LoadTapeFromURL having already set the loading flag, so the wait below cannot
		// finish before the download starts.
		if(ReplayPlayer.instance.TapeIsLoading())
		{
			ApocGUI.StartLoading("Waiting for replay data...");
		}
		
		while(ReplayPlayer.instance.TapeIsLoading())
		{
			yield return null;
		}
		ApocGUI.StopLoading();
		
		if(Replay.TriggerReplayStateWithCurrentTape(auto) == false)
		{
			Debug.Log("fail");
		}
		
		// The five second delay gives playback time to start before isPlaying is polled.
		yield return new WaitForSeconds(5);
		
		while(ReplayPlayer.instance.isPlaying)
		{
			yield return null;
		}
		
		if(done != null) done.Invoke();
	}
	#endregion
	
	/// <summary>
	/// Used for tracking purposes to see if the person who created the replay tape watched it.
	/// </summary>
	public static long attackerID = 0L;

	/// <summary>
	/// Gets the attacker ID from the replay tape.
	/// </summary>
	/// <returns>The current attacker ID.</returns>
	public static long GetCurrentAttackerID ()
	{
		return attackerID;
	}

	public class Serializer
	{
		private static ReplayTape replayTapeToSerialize = null;
		
		#region Interface Methods

		/// <summary>
		/// Serialize the given replay tape.
		/// </summary>
		public static void SerializeCurrentTape()
		{
			// Set before the eject so callers polling TapeIsSerializing see work pending; every
			// exit path must clear it.
			tapeIsSerializing = true;
			
			ReplayTape ejectedTape = ReplayRecorder.instance.EjectTape();
			
			if(ejectedTape == null)
			{
				Error.Log("Replay.Serializer.SerializeCurrentTape() called, but no tape was recorded.");
				tapeIsSerializing = false;
				return;
			}
			
			SpawnSerializeTape(ejectedTape);
		}
		#endregion
		
		/// <summary>
		/// This could potentially be a long process, so we throw it off into its own thread.
		/// </summary>
		private static void SpawnSerializeTape(ReplayTape replayTape)
		{
			// The tape is handed to the worker through a static field, so two overlapping calls
			// would share that field.
			replayTapeToSerialize = replayTape;
			var workerThread = new Thread(SerializeTapeWorker);
			workerThread.Start();
		}
		
		/// <summary>
		/// The worker method for serializing the tape.
		/// </summary>
		private static void SerializeTapeWorker()
		{
			Debug.Log ("Starting to serialize replay tape.");
			
			lastSerializedReplayTape = SerializationObjectExtension.JsonSerialize(replayTapeToSerialize);
			Debug.Log ("ReplayTape serialized.  Json string size:" + lastSerializedReplayTape.Length);
			replayTapeToSerialize.printStats();
			
			if (ReplayLogicv1.RandomlyCorruptUploadedReplayData)
			{
				UnityEngine.Debug.Log("CORRUPTING REPLAY UPLOAD DATA TURNED ON!!");
				lastSerializedReplayTape = ReplayLogicv1.CorruptString(lastSerializedReplayTape);
			}

			if (ReplayLogicv1.BloatUploadedReplayData)
			{
				var stringBuilder = new StringBuilder(lastSerializedReplayTape);
				for(int i = 0; i < 10; ++i)
				{
					stringBuilder.Append(lastSerializedReplayTape);
				}
				lastSerializedReplayTape = stringBuilder.ToString();
			}

			if (ReplayLogicv1.FakeServerCallsLocally)
			{
				lastLocalReplayTapeJson = lastSerializedReplayTape;
			}

			replayTapeToSerialize = null;
			// Cleared last, only after every write to lastSerializedReplayTape is finished.
			tapeIsSerializing = false;
		}
	}
	
	public class Downloader
	{
		#region Interface Methods

		/// <summary>
		/// Load the replay tape given a replayDataURL.
		/// </summary>	
		public static void LoadTapeFromURL(string replayDataUrl, int replayDataVersion)
		{			
			Debug.Log ("LoadTapeFromURL() - replayDataUrl:" + replayDataUrl + " replayDataVersion:" + replayDataVersion);
			
			// Error state is reset and loading is marked true before validation, so early failures
			// leave a consistent state.
			lastLoadHadError = false;
	    	lastLoadErrorMessage = string.Empty;
			tapeIsLoading = true;
			
			// fail silently
			if(!VersionIsValid(replayDataVersion))
			{
				lastLoadErrorMessage = "Trying to load replay tape with invalid version => replayDataVersion:" + replayDataVersion + " replayDataUrl:" + replayDataUrl;
				lastLoadHadError = true;
				tapeIsLoading = false;
				return;
			}
			
			// fail silently
			if(replayDataUrl == null)
			{
				lastLoadErrorMessage = "Trying to load replay tape without URL => replayDataVersion:" + replayDataVersion + " replayDataUrl:" + replayDataUrl;
				lastLoadHadError = true;
				tapeIsLoading = false;
				return;
			}
			
			if (ReplayLogicv1.FakeServerCallsLocally &&
			    replayDataUrl.CompareTo("UseLastLocalReplayData") == 0)
			{
				// Wait for it to finish, or things might break
				while(ReplayLogicv1.TapeIsSerializing())
				{}
				
				ReplayLogicv1.Deserializer.SpawnLoadTape(ReplayLogicv1.lastLocalReplayTapeJson, replayDataVersion);
				// The local JSON is used once; a second load with the marker finds it null.
				ReplayLogicv1.lastLocalReplayTapeJson = null;
			}
			else
			{
				if (ReplayLogicv1.CorruptReplayDataURL)
				{
					UnityEngine.Debug.Log("CORRUPTING REPLAY DATA URL TURNED ON!!");
					replayDataUrl = ReplayLogicv1.CorruptString(replayDataUrl);
				}
				
				SimpleWaitAFrameThenCallback.instance.StartCoroutine(LoadTapeFromURLWorker(replayDataUrl, replayDataVersion));
			}
		}
		#endregion
		
		/// <summary>
		/// The worker method for loading replay tape from a URL (this could again be off in a seperate thread).
		/// </summary>
		private static IEnumerator LoadTapeFromURLWorker(string replayDataUrl, int replayDataVersion = ReplayTape_v2.CURRENT_VERSION)
		{		
			WWW jsonLoader = null;
			
			try
			{
				 jsonLoader = new WWW(replayDataUrl);
			}
			catch (Exception e)
			{
				Debug.Log ("Error loading replay from URL:'" + replayDataUrl +"' error:'" + e.ToString() + "'");
				lastLoadErrorMessage = e.ToString();
				lastLoadHadError = true;
				tapeIsLoading = false;
				yield break;
			}
			
			yield return jsonLoader;
			
			// Keeps polling in case the yield on the WWW returned before the download was done.
			while(!jsonLoader.isDone)
			{
			  yield return null;
			}
			
			if(!string.IsNullOrEmpty(jsonLoader.error))
			{
				Debug.Log ("Error downloading replay data from URL:'" + replayDataUrl +"' error:'" + jsonLoader.error + "'");
				ReplayLogicv1.lastLoadErrorMessage = jsonLoader.error;
				ReplayLogicv1.lastLoadHadError = true;
				ReplayLogicv1.tapeIsLoading = false;
				yield break;
			}
			
			try
			{
			// On success tapeIsLoading stays true; only the deserialize worker clears it.
			Deserializer.SpawnLoadTape(
				jsonLoader.text, replayDataVersion);
			}
			catch (Exception e)
			{
				Debug.Log ("Error spawning loading replay data downloaded from URL:'" + replayDataUrl +"' error:'" + e.ToString() + "'");
				ReplayLogicv1.lastLoadErrorMessage = e.ToString();
				ReplayLogicv1.lastLoadHadError = true;
				ReplayLogicv1.tapeIsLoading = false;
			}
		}
	}
	
	private class Deserializer
	{
		private static string replayTapeJsonToLoad;
		private static int replayTapeVersionToLoad = ReplayTape_v2.CURRENT_VERSION;
		
		/// <summary>
		/// This could potentially be a long process, so we throw it off into its own thread.
		/// </summary>
		public static void SpawnLoadTape(string replayTapeJson, int replayTapeVersion = ReplayTape_v2.CURRENT_VERSION)
		{
			replayTapeJsonToLoad = replayTapeJson;
			replayTapeVersionToLoad = replayTapeVersion;

			if (ReplayLogicv1.RandomlyCorruptDownloadedReplayData)
			{
				UnityEngine.Debug.Log("CORRUPTING DOWNLOADED REPLAY DATA TURNED ON!!");
				replayTapeJsonToLoad = ReplayLogicv1.CorruptString(replayTapeJsonToLoad);
			}
			var workerThread = new Thread(LoadTapeWorker);
			workerThread.Start();
		}
		
		/// <summary>
		/// The worker method for deserializing the tape.
		/// </summary>
		private static void LoadTapeWorker()
		{
			Debug.Log ("Starting to deserialize replay tape.");
			
			try
			{
				// The tape class is chosen by version: v6 or newer uses ReplayTape_v6, v2 up to v6
				// uses ReplayTape_v2.
				if(replayTapeVersionToLoad >= ReplayTape_v6.CURRENT_VERSION)
				{
					lastLoadedReplayTape = replayTapeJsonToLoad.JsonDeserialize<ReplayTape_v6>();
				}
				else if(replayTapeVersionToLoad >= ReplayTape_v2.CURRENT_VERSION)
				{
					lastLoadedReplayTape = replayTapeJsonToLoad.JsonDeserialize<ReplayTape_v2>();
				}
				else
				{
					throw new Exception("Trying to load a replay tape with unsupported version:" + replayTapeVersionToLoad);
				}

				if (ReplayLogicv1.CorruptReplayEvents)
				{
					UnityEngine.Debug.Log("CORRUPTING RANDOM REPLAY EVENTS TURNED ON!!");

					var random = new System.Random();
					// Make between 0 and 100 corruptions to the replay
					int howManyCorruptions = random.Next(100);
					for(int i = 0; i < howManyCorruptions; ++i)
					{
						int tapeItemIndex = random.Next(lastLoadedReplayTape.replayTapeItemsCount);
						ReplayTapeItem replayTapeItem = lastLoadedReplayTape.GetReplayTapeItemAtIndex(tapeItemIndex);
						int replayEventIndex = random.Next(replayTapeItem.replayEventsCount);
						BaseComponentCallback replayEventCallback = replayTapeItem.ReplayEventAtIndex(replayEventIndex).replayEventCallback;
						
						// Randomly corrupt the event callback.
						int corruptionAlgorithm = random.Next(2);
						switch (corruptionAlgorithm)
						{
						case 0:
							// Corrupt the selector by replacing with a random callback ID
							replayEventCallback.componentFunctionID = random.Next();
							break;
						case 1:
							// Corrupt the params by setting one to null
							if (replayEventCallback.parameters != null &&
							    replayEventCallback.parameters.Length > 0)
							{
								// Find a non-null param and set it to null
								int replaceIndex = random.Next(replayEventCallback.parameters.Length);
								replayEventCallback.parameters[replaceIndex] = null;
							}
							break;
						}
					}
				}
				
				Debug.Log ("ReplayTape deserialized.  Json string size:" + replayTapeJsonToLoad.Length + " replayDataVersion:" + replayTapeVersionToLoad);
				lastLoadedReplayTape.printStats();
				
				// Set only after a successful deserialize; on failure the previous attacker ID is
				// kept.
				attackerID = lastLoadedReplayTape.attackerID;
				
			}
			catch (Exception e)
			{
				Debug.Log("ReplayTape not deserialized due to exception: " + e.Message);
				lastLoadErrorMessage = e.Message;
				lastLoadHadError = true;
				lastLoadedReplayTape = null;
			}
			
			replayTapeJsonToLoad = null;
			// Cleared after the tape or the error is stored, so pollers see a complete result.
			tapeIsLoading = false;
		}
	}
}
