using System;
using System.Collections.Generic;
using UnityEngine;

// /test for a particular cycle of calls taking too long and destroying performance
// We check at the top of a method if we have gone through the number of runs on a particular call from
// a list of methods we can track. In the top-level method you should track the run for the method with that name.
// This can be combined with the Profiler method could be combined with autoprofiling
public class LimitPerFrameUsage {
	/// <summary>
	/// Highest count of runs in any single frame, kept across frames for reporting.
	/// </summary>
	private int currentMaxRunsOnAFrame;
	const int MAX_TRIES_PER_FRAME = 900; // kill things?
	private int frameNumber;
	public int runsOnThisFrame;

	/// <summary>
	/// These names are created up front; any other name gets its own limiter on first lookup.
	/// </summary>
	public static LazyNamedPerFrameLimiterMap nameToLimiterMap = new LazyNamedPerFrameLimiterMap(new []{"hasDependency", "getDependency",
		"IsCompletelyFinishedCheck", "isCompletelyFinished", "IAmDoneNow", "DependencyLoaded", "DependencyLoadedAdd", "AllExternalPrerequisitesLoadedAdd"
		, "ExternalPrerequisitesAreLoaded", "AllExternalPrerequisitesLoaded", "StartContract", "onReturn"});
	
	// Call this to report the max usages every so often
	public static void printAllMaxFrameUsed() {
		Spam.Log("Max per frame usage for various calls:");
		if (nameToLimiterMap == null)
			return;
		foreach (var crankyDudesKey in nameToLimiterMap.getActiveKeys()) {
			Spam.Log(crankyDudesKey+" max runs: "+nameToLimiterMap[crankyDudesKey]+" current frame runs: "+nameToLimiterMap[crankyDudesKey].runsOnThisFrame);
		}
	}
	
	// This is called up top of a method to check for things that are running wild;
	public bool inifiteRecursionCheck(int maxTriesForThisCall = MAX_TRIES_PER_FRAME) {
		// The counter resets only when a call is made on a new frame.
		if (frameNumber != Time.frameCount) {
			// new frame
			frameNumber = Time.frameCount;
			runsOnThisFrame = 0;
		}
		
		
		runsOnThisFrame++;
		// capture the max number 
		if (runsOnThisFrame > currentMaxRunsOnAFrame) {
			currentMaxRunsOnAFrame = runsOnThisFrame;
		}
		// Going past the limit throws, so the return value below is always false when the method
		// returns normally.
		if (runsOnThisFrame > maxTriesForThisCall) {
			Debug.Log("MAX RUNS PER FRAME");
			throw new Exception("max_tries_per_frame");
		}
		return runsOnThisFrame>maxTriesForThisCall;
	}
}

// This is a map of names to limiter maps
public class LazyNamedPerFrameLimiterMap {
	private Dictionary<string, LimitPerFrameUsage> nameToLimiterMap = new Dictionary<string, LimitPerFrameUsage>();

	/// <summary>
	/// Initializes a new instance of the <see cref="LazyNamedPerFrameLimiterMap"/> class.
	/// </summary>
	/// <param name="initialKeys">Initial keys.</param>
	public LazyNamedPerFrameLimiterMap(string[] initialKeys) {
		foreach (var s in initialKeys) {
			nameToLimiterMap.Add(s, new LimitPerFrameUsage());
		}
	}

	/// <summary>
	/// Gets or sets the value of the index into the nameToLimiterMap based on name.
	/// </summary>
	public LimitPerFrameUsage this[string name] {
		// Looking up an unknown name adds a new limiter instead of throwing.
		get {
			if (!nameToLimiterMap.ContainsKey(name))
				nameToLimiterMap.Add(name, new LimitPerFrameUsage());
			return nameToLimiterMap[name];
		}
	}
	
	/// <summary>
	/// Gets the active key names.
	/// </summary>
	/// <returns>The active keys.</returns>
	public List<string> getActiveKeys() {
		// Returns a copy, so callers can enumerate while lookups add new keys.
		List<string> toReturn = new List<string>();
		toReturn.AddRange(nameToLimiterMap.Keys);
		return toReturn;
	}
}
