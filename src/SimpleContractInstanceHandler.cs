using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using com.sydaza.adapters;

/// <summary>
/// Tracks one running contract per MonoBehaviour and advances its millisecondsAcitve from
/// wall-clock time, so progress survives scene changes and pauses; modifiedAtGMT marks the moment
/// up to which millisecondsAcitve has been counted.
/// </summary>
public class SimpleContractInstanceHandler : MonoBehaviour {
	public static SimpleContractInstanceHandler instance;

	private static float ms_timeScale = 1.0f;
    private static bool ms_notifyOnBuildComplete = true;
    public static bool ms_resync = false;
	/// <summary>
	/// Keyed by the MonoBehaviour running the update coroutine, so one object can drive only one
	/// contract at a time; an entry exists only while its loop is meant to run.
	/// </summary>
	private Dictionary<MonoBehaviour, ContractUpdateConfig> monobehavourToContracConfig = new Dictionary<MonoBehaviour, ContractUpdateConfig>(); 
	private static Dictionary<string,int> nw;

	public class ContractUpdateConfig{
		public MonoBehaviour relatedMonobehaviour;
		public ContractInstance contractInstance;
		public Action<DateTime?, int> OnContractComplete;
		public Action<ContractInstance> UpdatePercentageProgressHandler; 
		public bool canOnlyCompleteOneContractAtATime;
		public bool callContractUpdate = true; 
	}	
	public static float timeScale {
		get {
			return ms_timeScale;
		}
		set {
			ms_timeScale = value;
		}
	}
    public static bool notifyOnBuildComplete {
        get {
            return ms_notifyOnBuildComplete;
        }
        set {
            ms_notifyOnBuildComplete = value;
        }
    }
	
	public static float MAX_RANDOM_PORTION = 0.1f;	// can be increased for debug purposes
	
	public void Awake() {
		// Only one handler may exist, since the static instance is overwritten here.
		D.assert(instance == null);
		instance = this;
		// The setting is stored as 1 or 0 and defaults to on when never saved.
		ms_notifyOnBuildComplete = (PlayerPrefs.GetInt("SETTINGS_notify_build_complete", 1) == 1 ? true : false);
	}

    public static void HandlePushData(Hashtable table)
    {
        // Push payloads without a "type" key are ignored after a warning.
        if (!table.Contains("type"))
        {
            Warning.Log("Remote notification does not contain type data");
            return;
        }
        string notificationType = (string)table["type"];

        switch (notificationType)
        {
            case "attack":
                if (!table.Contains("target"))
                {
                    Warning.Log("Attack notification does not have a target");
                    break;
                }
                if ((table["target"] as string) == "me")
                {
                    // Only an attack on this player sets the resync flag; other targets just log.
                    ms_resync = true;
                    D.Log("We were attacked, sync with server");
                    break;
                }
                if ((table["target"] as string) == "alliance")
                {
                    D.Log("Alliance was attacked, go to hit list");
                    break;
                }
                break;
            case "invite":
                D.Log("We were invited to an alliance, go to alliance menu");
                break;
        }
    }

    public static void GetNotifications()
    {
        ArrayList notifications = NotificationServiceAdapter.instance.GetAllNotifications();
        foreach (object not in notifications)
        {
            Hashtable notification = not as Hashtable;
            if (notification != null)
            {
                HandlePushData(notification);
                // Only the first Hashtable entry is handled; later notifications and non-Hashtable
                // entries are skipped.
                break;
            }
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Saved on every pause and resume so the setting persists even if the app is killed while
        // in the background.
        PlayerPrefs.SetInt("SETTINGS_notify_build_complete", ms_notifyOnBuildComplete ? 1 : 0);
        // Cleared first on both pause and resume, so alerts exist only while paused and are never
        // scheduled twice.
        NotificationServiceAdapter.instance.CancelAllLocalNotifications();
        if (pause && ms_notifyOnBuildComplete)
        {
            foreach (ContractUpdateConfig config in monobehavourToContracConfig.Values)
            {
                String name = config.contractInstance.name;
                // Remaining time is total minus active, e.g. 60000 total and 45000 active
                // schedules the alert 15 seconds from now.
                DateTime completedAt = DateTime.UtcNow.AddMilliseconds(config.contractInstance.millisecondsTotalToFinishContract - config.contractInstance.millisecondsAcitve);
                if (config.contractInstance.type == ContractInstance.Type.CONSTRUCTION)
                {
                    NotificationServiceAdapter.instance.ScheduleLocalNotification(completedAt, 
                                                                                  "Finished constructing " + name,
                                                                                  "complete.aif",
                                                                                  "Construction Complete");
                    D.Log("Will alert at " + completedAt + ": "+ name);
                }
                if (config.contractInstance.type == ContractInstance.Type.UPGRADING)
                {
                    NotificationServiceAdapter.instance.ScheduleLocalNotification(completedAt,
                                                                      "Finished upgrading the " + name,
                                                                      "complete.aif",
                                                                      "Upgrade Complete");
                    D.Log("Will alert at " + completedAt + ": " + name);
                }
            }
        }
    }
	
	/// <summary>
	/// If the simulation is still running, return 0
	/// else if the contract isn't running, return 0
	/// else it is needed, return the number of times run
	/// 
	/// If canOnlyCompleteOneContractAtATime, returns a 0 if the time hasn't finished it or a 1 if it is copmlete.  Doesn't increment the modifiedAt
	/// </summary>
	/// <param name="howToUpdateContract">How to update contract.</param>
	/// <param name="endTime">End time.</param>
	public static int SimulateContract(ContractUpdateConfig howToUpdateContract, DateTime endTime){
		ContractInstance contract = howToUpdateContract.contractInstance;

		if(!contract.modifiedAtGMT.HasValue){
			Warning.Log("Modified at time is null.");
			contract.modifiedAtGMT = DateTime.UtcNow;
		} 
		// Elapsed time since the last counted moment; zero or negative yields 0 completions.
		TimeSpan timeSpan = endTime.Subtract(contract.modifiedAtGMT.Value);

		if(timeSpan.TotalMilliseconds > 0){
            long newActive = contract.millisecondsAcitve + (long)timeSpan.TotalMilliseconds;
			long millisecondsTotalToFinishContract = contract.millisecondsTotalToFinishContract;
			
			if(newActive >= contract.millisecondsTotalToFinishContract){
				if(howToUpdateContract.canOnlyCompleteOneContractAtATime){
					// Such contracts report at most one completion however much time has passed.
					return 1;
				}else if (millisecondsTotalToFinishContract == 0)
                {
                    throw new System.Exception("not supported");
				}
				// Whole completions only, e.g. 25000 active with 10000 per run gives 2; nothing on
				// the contract is changed here.
				return Mathf.FloorToInt(newActive / millisecondsTotalToFinishContract);
			}else{
				return 0;
			}
		}else{
			return 0;
		}
	}
	
	/// <summary>
	/// Call this method to update the progress of a contract.  If a monobehaviour is passed, it will call the Update() method
	/// at the appropriate times.  If the code needs to be finished.
	/// </summary>
	/// <param name="howToUpdateContract">How to update the contract.</param>
	/// <param name="timeBuildingDisabled">If the building was disabled.</param>

	public void startToUpdateProgress(ContractUpdateConfig howToUpdateContract, System.DateTime? timeBuildingDisabled = null){

		ContractInstance contract = howToUpdateContract.contractInstance;
		// Starting an already finished contract is treated as a caller error.
		D.assert(!howToUpdateContract.contractInstance.isFinished());


		// Bails when the model or player is gone, which happens after the app wakes from sleep.
		if(thingsWentAwayAfterSleeping()){
			Warning.Log("Trying to restart before model is available. this could be bad, so bailing");
			return;
		}
		if(monobehavourToContracConfig.ContainsKey(howToUpdateContract.relatedMonobehaviour)){
			Warning.Log("Tried to start the same contract twice.  likely a bug - didn't clean something up or multiple calls when creating, or we have two update loops");
		}
		if(DevelopmentSettings.isTagActive("SerializationSpam") && contract.isFinished()){
		
		}
		DateTime newlyUpdatedTime = DateTime.UtcNow;
		if(contract.modifiedAtGMT.HasValue){
			
			DateTime endTime;
			// A disabled building counts time only up to when it was disabled, not up to now.
			if(timeBuildingDisabled != null){
				endTime = (DateTime) timeBuildingDisabled;
			}else{
				endTime = newlyUpdatedTime;
			}
			TimeSpan diffBetweenNowAndWhenPevLastCompleted = endTime.Subtract(contract.modifiedAtGMT.Value);
			
			
			if(diffBetweenNowAndWhenPevLastCompleted.TotalMilliseconds > 0){
				// Folds the time since the last checkpoint into the active total before deciding
				// whether it finished.
				contract.millisecondsAcitve += (long) diffBetweenNowAndWhenPevLastCompleted.TotalMilliseconds;
			}else{
				Spam.Log("FIXME: find timing issue where contracts last run is before the time where it is evaluated");
			}
		}

		if(contract.millisecondsAcitve >= contract.millisecondsTotalToFinishContract){
			
			D.assert(contract.modifiedAtGMT != null);


			contract.status = ContractInstance.ContractUpdateStatus.FINISHED;
			

			long millisecondsTotalToFinishContract = contract.millisecondsTotalToFinishContract;
			int numTimesCompleted = 0;

			// A zero-length contract also counts as one completion, which avoids dividing by zero
			// below.
			if(howToUpdateContract.canOnlyCompleteOneContractAtATime){
				numTimesCompleted = 1;
			}else if(contract.millisecondsTotalToFinishContract == 0){
				numTimesCompleted = 1;
			}else{
				numTimesCompleted = Mathf.FloorToInt(  (contract.millisecondsAcitve) /  millisecondsTotalToFinishContract);
			}

			// The int cast limits a single run to about 24.8 days of milliseconds.
			TimeSpan timeToSubtract = new TimeSpan(0,0,0,0, (int)contract.millisecondsTotalToFinishContract);

			// Moves modifiedAtGMT forward one full duration per completion, so it lands on the
			// last completion time and the leftover stays in millisecondsAcitve.
			for(int i = 0; i < numTimesCompleted; i++)
				contract.modifiedAtGMT = contract.modifiedAtGMT.Value.Add(timeToSubtract);
			
			contract.millisecondsAcitve = contract.millisecondsAcitve - (numTimesCompleted*millisecondsTotalToFinishContract);

			ContractSpam.Log("contract: " +contract + " number of times completed: "+numTimesCompleted);
			if(howToUpdateContract.OnContractComplete != null){
				howToUpdateContract.OnContractComplete((DateTime) contract.modifiedAtGMT, numTimesCompleted);
			}
			
		}else{
			// The checkpoint is reset to now because the elapsed time was just added to
			// millisecondsAcitve.
			howToUpdateContract.contractInstance.modifiedAtGMT = newlyUpdatedTime;
			howToUpdateContract.contractInstance.status = ContractInstance.ContractUpdateStatus.RUNNING;
		
		
			// A disabled building is brought up to date but gets no update loop.
			if (  timeBuildingDisabled != null ){
			}
			else
			{
				if (monobehavourToContracConfig.ContainsKey(howToUpdateContract.relatedMonobehaviour))
				{
					Warning.Log("trying to start updating progress of a contract's monobehaviour twice");
				}
				else
				{
					monobehavourToContracConfig.Add(howToUpdateContract.relatedMonobehaviour, howToUpdateContract);

					// The coroutine runs on the related MonoBehaviour, so destroying or disabling
					// that object stops it too.
					howToUpdateContract.relatedMonobehaviour.StartCoroutine( doPercentageUpdateLoop(howToUpdateContract));
				}
			}
		
		}
	}

	//called when going to a different level in the game
	public bool stopContractFromMonobehaviour(MonoBehaviour toStop, bool tryToReupdate = true){
		// Returns whether a running contract was found and stopped; the tryToReupdate argument is
		// not passed on, so a stop from here always allows the completion callback.
		if(monobehavourToContracConfig.ContainsKey(toStop)){
			stopUpdatingProgress(monobehavourToContracConfig[toStop], true);
			return true;
		}else{
            ContractSpam.Log("Trying to remove a monobehaviour that isn't being run.  This is probably ok. name of monobehavour:" +
                (toStop != null ? toStop.name : "null"));
            return false;
		}
	}
	/// <summary>
	/// Stops the progress of the Monobehaviour that was running the coroutine.  It takes it from the current time and stores it
	/// </summary>
	/// <param name="config">Config of the monobehaviour that was running the simulation currently</param>
	/// <param name="tryToReupdate">If set to <c>true</c> then this will call the OnContractComplete method. this is actually terrible API design. should be a function</param>
	public void stopUpdatingProgress(ContractUpdateConfig config, bool tryToReupdate = true){
		ContractSpam.Log("stopping  contract on : "+config.relatedMonobehaviour.name);
		//so that the Contract checker doesn't break if it is ran twice
		ContractInstance contract = config.contractInstance;

		D.assert(!config.contractInstance.isFinished());

		
		DateTime now = DateTime.UtcNow;

		// Only a running contract gets the time since its checkpoint added, so stopping does not
		// lose progress.
		if((contract.modifiedAtGMT != now || contract.modifiedAtGMT == null)
		   && contract.status == ContractInstance.ContractUpdateStatus.RUNNING){
			TimeSpan timeSinceStartedContract = now.Subtract(contract.modifiedAtGMT.Value); 

			contract.millisecondsAcitve += (long)timeSinceStartedContract.TotalMilliseconds;
			contract.modifiedAtGMT = now;
			//edge case: model completed as we stopped it.
			if(tryToReupdate && contract.millisecondsAcitve >= contract.millisecondsTotalToFinishContract
			   && !thingsWentAwayAfterSleeping()
		   ){
				//I really don't know what to do for this case, as making it 0 would mean it started at 100% complete and 0 seconds
				Warning.Log("Edge case: contract completed exactly when external process stopped it.  result is a little fuzzy, but will work most times");
				// Counts exactly one completion and keeps any overshoot as progress on the next
				// run.
				contract.millisecondsAcitve -= contract.millisecondsTotalToFinishContract;
				if(config.OnContractComplete != null){
					config.OnContractComplete(contract.modifiedAtGMT, 1);
				}
			}
		}
		
		// The loop was started from an IEnumerator, so stopping it by name does nothing; removing
		// the entry makes the running loop bail at its next check.
		config.relatedMonobehaviour.StopCoroutine("doPercentageUpdateLoop");
		monobehavourToContracConfig.Remove(config.relatedMonobehaviour);
	}

	/// <summary>
	/// Fires up a coroutine for a Monobehaviour to update a timer, so that if the user moves away from the scene and comes back,
	/// the timer actually reflects time passed.
	/// </summary>
	/// <returns>IEnumerator - who cares</returns>
	/// <param name="howToUpdateContract">Monobehaviour, contract instance and handlers to call while the contract is worked on</param>
	public IEnumerator doPercentageUpdateLoop(ContractUpdateConfig howToUpdateContract){
		ContractInstance contract = howToUpdateContract.contractInstance;
		if(!contract.modifiedAtGMT.HasValue){
			Error.Log("invalid thing");
		}
		// Elapsed time is measured from here, not from when the coroutine first runs after the
		// frame wait below.
		DateTime loopStartedAt = contract.modifiedAtGMT.Value; 
		yield return null;
		
		// Bails if the contract was stopped or the model vanished during the one-frame wait.
		if(thingsWentAwayAfterSleeping(howToUpdateContract)) yield break; 
		if(howToUpdateContract.callContractUpdate){
			while(contract.millisecondsAcitve < contract.millisecondsTotalToFinishContract){
				if(howToUpdateContract.UpdatePercentageProgressHandler!= null){
					howToUpdateContract.UpdatePercentageProgressHandler(contract);
				}
				
				
				float timeToWaitInSeconds = 0;
				float timeToNextSecondMark = (contract.millisecondsTotalToFinishContract - contract.millisecondsAcitve) % 1000f; 
				float randomPortion = UnityEngine.Random.value * MAX_RANDOM_PORTION;  // launch a random portion of the request between next TICK_STEP time step
				
				timeToWaitInSeconds = (timeToNextSecondMark + randomPortion) /1000;
				// The computed wait is overridden, so the loop updates every frame.
				timeToWaitInSeconds = 0;
				
				yield return new WaitForSeconds(timeToWaitInSeconds);
				
				if(thingsWentAwayAfterSleeping(howToUpdateContract)) yield break;
				
				// Elapsed real time is multiplied by timeScale, so a scale of 2 advances contracts
				// twice as fast.
				long millisecondsElapsed = (long) (DateTime.UtcNow.Subtract(loopStartedAt).TotalMilliseconds * timeScale);
				// Clamped so a long stall cannot add more than one full contract duration in a
				// single step.
				millisecondsElapsed = (long) Mathf.Clamp(millisecondsElapsed, 0, contract.millisecondsTotalToFinishContract); 
				contract.millisecondsAcitve+= millisecondsElapsed;
				contract.modifiedAtGMT = contract.modifiedAtGMT.Value.AddMilliseconds(millisecondsElapsed);
				
				// Reset each step so the same real time is never counted twice.
				loopStartedAt = DateTime.UtcNow;
			}
		}else{		//if we don't need to update in real time, we can have it run very slowly
			while(contract.millisecondsAcitve < contract.millisecondsTotalToFinishContract){
				// Waits once for the whole remainder in real seconds, e.g. 30000 ms left at
				// timeScale 2 waits 15 seconds.
				long millisecondsLeft = (long) ((contract.millisecondsTotalToFinishContract - contract.millisecondsAcitve) / timeScale);
				yield return new WaitForSeconds(millisecondsLeft / 1000f);

				if(thingsWentAwayAfterSleeping(howToUpdateContract)) yield break;

				long millisecondsElapsed = (long)(DateTime.UtcNow.Subtract(loopStartedAt).TotalMilliseconds * timeScale);
				// Clamped to the remainder so the loop ends with active equal to total rather than
				// beyond it.
				millisecondsElapsed = (long) Mathf.Clamp(millisecondsElapsed, 0, contract.millisecondsTotalToFinishContract - contract.millisecondsAcitve); 
				contract.millisecondsAcitve += millisecondsElapsed;
				contract.modifiedAtGMT = contract.modifiedAtGMT.Value.AddMilliseconds(millisecondsElapsed);
			}
			// this only makes sense if we're on setting the time scale back to 1.0
			if ( Mathf.Approximately(timeScale, 1.0f) && contract.millisecondsTotalToFinishContract > 300) {
				D.assert(contract.millisecondsAcitve >= contract.millisecondsTotalToFinishContract);
			}
		}

		if(thingsWentAwayAfterSleeping(howToUpdateContract)){
			Warning.Log("This could be bad, bailing");
			yield break;
		} 


		contract.status = ContractInstance.ContractUpdateStatus.FINISHED;
		
		//we are just going to have to trust the virtual server to be 100% accurate. sorry.
        if (Mathf.Approximately(timeScale, 1.0f))
        {
            if (!thingsWentAwayAfterSleeping(howToUpdateContract))
            {
                D.assert(
                    contract.millisecondsAcitve >= contract.millisecondsTotalToFinishContract,
                    "contract wasn't running for the full time wtf: "
                );
            }
        }
        else
        {
            // With a non-default time scale the contract is forced to full so it still completes
            // cleanly.
            if ( contract.millisecondsAcitve <= contract.millisecondsTotalToFinishContract) {
				contract.millisecondsAcitve = contract.millisecondsTotalToFinishContract;
			}
		}
		
		// Leaves only the overshoot as progress for a following run.
		contract.millisecondsAcitve -= contract.millisecondsTotalToFinishContract; 
		// Removed before the callback so that callback can start a new contract on the same
		// MonoBehaviour.
		monobehavourToContracConfig.Remove(howToUpdateContract.relatedMonobehaviour);
		if(howToUpdateContract.OnContractComplete != null){
			howToUpdateContract.OnContractComplete(contract.modifiedAtGMT, 1);
		}
		
	}


	/// <summary>
	/// True when this config is no longer registered or the model or current player is unavailable;
	/// every loop and restart checks it before touching contract data.
	/// </summary>
	private bool thingsWentAwayAfterSleeping(ContractUpdateConfig configChecking =null){ //very bad workaround for this code actually running in the 
        if (configChecking != null
        && !monobehavourToContracConfig.ContainsValue(configChecking))
        {
			return true;
		}
		if(!Model.modelIsAvailable){// everything changes after you sleep.	bad workaround but works for now
			return true;
		}
		if(Model.model.currentPlayer == null) {
			return true;
		}
		return false;
	}
}
