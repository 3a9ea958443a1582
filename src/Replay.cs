using System;

/// <summary>
/// This is the interface for all replays.
/// The rest of the app should only call the methods on replay.
/// Under the hood we should have a 'ReplayLogic' namespace with 
/// a version that corresponds to our ReplayTapeVersions.
/// Additionally, the UI layout for each mode (attack/defend) could be
/// subsequenteley versioned and loaded in here as well.
/// </summary>
public class Replay
{
	public Replay()  {}

	/// <summary>
	/// Sending replay data to server can be turned off for filling the DB with data locally.
	/// </summary>
#if UNITY_EDITOR
	public static bool SendReplayToServer { get { return ReplayLogicv1.SendReplayToServer; } }
#else
	public static bool SendReplayToServer { get { return true; } }
#endif

	/// <summary>
	/// It is impoortant to be able to unit test with 1 machine, but run production on many.
	/// This flag makes the game fake out server calls for attacks/defends where if we saved (sendReplaysToOurServer == false)
	/// </summary>
#if UNITY_EDITOR
	public static bool FakeServerCallsLocally { get { return ReplayLogicv1.FakeServerCallsLocally; } }
#else
	public static bool FakeServerCallsLocally { get { return false; } }
#endif

	/// <summary>
	/// Get current version of ReplayTape that we upload.
	/// </summary>
	public static int GetCurrentReplayDataVersion() { return ReplayLogicv1.GetCurrentReplayDataVersion(); }

	/// <summary>
	/// Get the attacker user ID of the current/last replay. This is used for determining if a replay is
	/// being watched by the creator.
	/// </summary>
	/// <returns>The current attacker ID.</returns>
	public static long GetCurrentAttackerID() { return ReplayLogicv1.GetCurrentAttackerID(); }
	
	/// <summary>
	/// Checks to see if the replay version is supported locally, we dont want to try to load newer versions of replays.
	/// </summary>
	public static bool VersionIsValid(int replayDataVersion) {return ReplayLogicv1.VersionIsValid(replayDataVersion); }
	
	/// <summary>
	/// Factory method for creating new ReplayTapes (used to determin which ReplayTapeVersion to create).
	/// </summary>
	public static ReplayTape CreateNewReplayTape() { return ReplayLogicv1.CreateNewReplayTape(); }

	/// <summary>
	/// This is used to start the last replay again (used for the debug button)
	/// </summary>
	public static void RestartCurrentReplay(ServerAttackObject sao) { ReplayLogicv1.RestartCurrentReplay(sao); }
	
	// utility method to trigger a replay when the right audio has been loaded by the client
	public static bool TriggerReplayStateWithCurrentTape(bool auto = false) { return ReplayLogicv1.TriggerReplayStateWithCurrentTape(auto); }
	
	/// <summary>
	/// Are we still downloading/deserializing the replay data?
	/// </summary>
	/// <returns>The loading.</returns>
	public static bool TapeIsLoading() { return ReplayLogicv1.TapeIsLoading(); }

	/// <summary>
	/// Did an error occur loading the last replay tape?
	/// </summary>
	public static bool LastLoadHadError() { return ReplayLogicv1.LastLoadHadError(); }
	
	/// <summary>
	/// Get the error message from the last replay tape load.
	/// </summary>
	public static string LastErrorMessage() { return ReplayLogicv1.LastErrorMessage(); }
	
	/// <summary>
	/// Clear any load errors (call this before trying to load a new replay tape).
	/// </summary>
	public static void ResetLastLoadError(){ ReplayLogicv1.ResetLastLoadError(); }
	
	/// <summary>
	/// Are we still in the process of serializing the replay tape.
	/// </summary>
	/// <returns>The serializing.</returns>
	public static bool TapeIsSerializing() { return ReplayLogicv1.TapeIsSerializing(); }
	
	/// <summary>
	/// Call this to clear the last loaded replay tape, freeing memory.
	/// </summary>
	public static void ClearLastLoadedReplayTape() { ReplayLogicv1.ClearLastLoadedReplayTape(); }
	
	/// Serialize the replay tape that has just been recorded.
	public static void SerializeCurrentTape()
	{
		ReplayLogicv1.Serializer.SerializeCurrentTape();
	}
	
	/// <summary>
	/// Retrun the data (if any) for the last serialized replay tape.
	/// </summary>
	public static string GetLastSerializedReplayTape()
	{
		return ReplayLogicv1.GetLastSerializedReplayTape();
	}
	
	/// <summary>
	/// Clear the last serialized replay tape, freeing memory.
	/// </summary>
	public static void ClearLastSerializedReplayTape()
	{
		ReplayLogicv1.ClearLastSerializedReplayTape();
	}
		
	/// <summary>
	/// Load the replay tape given a replayDataURL.
	/// </summary>	
	public static void LoadTapeFromURL(string replayDataUrl, int replayDataVersion)
	{
		ReplayLogicv1.Downloader.LoadTapeFromURL(replayDataUrl, replayDataVersion);
	}

	public static ServerAttackObject GetFakeLocalAttackObject()
	{
		return ReplayLogicv1.GetFakeLocalAttackObject();
	}

	public static void Launch(string url, int version, bool auto, Action action)
	{
		ReplayLogicv1.Launch(url, version, auto, action);
	}
}
