/*
 * Records timed events onto a ReplayTape through a singleton component created on first access,
 * which stops handing out instances once the application quits. A caller loads a new tape, fills
 * in the attacker, equipment, invaders and defender layout, and then starts recording. Each
 * RecordNewEvent stamps a callback with the time since start and files it under an item's replay
 * ID. On resume, startTime shifts forward so paused time is left out of event times.
 * currentFrameTime and lastFrameTime hold the two latest distinct event times for the tape items'
 * duplicate checks, and EndTape writes the total length before the tape is ejected.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ReplayRecorder : MonoBehaviour
{
    private static GameObject playerObject;
    private static ReplayRecorder _instance;
    /// <summary>
    /// Set by OnApplicationQuit; after that the getter returns null instead of creating a new
    /// object.
    /// </summary>
    private static bool isShuttingDown = false;

    private ReplayTape currentTape;
    /// <summary>
    /// Latest event time seen; lastFrameTime holds the one before it. ReplayTapeItem_v2.AddEvent
    /// compares event times against both.
    /// </summary>
    public float currentFrameTime = 0;
    private bool isPaused = false;
    private bool isRecording = false;
    public float lastFrameTime = 0;
    /// <summary>
    /// Time.time when the pause began, used to shift startTime on resume.
    /// </summary>
    private float pausedTime = 0;
    private float startTime = 0;

    /// <summary>
    ///   Gets the instance.
    /// </summary>
    /// <value>
    ///   The instance.
    /// </value>
    public static ReplayRecorder instance
    {
        get
        {
            if (_instance != null)
                return _instance;

            // Callers can receive null from here after quit.
            if (isShuttingDown)
            {
                Error.Log("is shutting down, don't access replay");
                return null;
            }

            if (playerObject != null)
            {
                Error.Log("ReplayRecorder Error: Game object exists, but instance does not!");
            }

            playerObject = new GameObject();
            _instance = playerObject.AddComponent<ReplayRecorder>();

            return _instance;
        }
    }

    public void OnApplicationQuit()
    {
        isShuttingDown = true;
    }

    /*
     * Do we have a tape to record on
     */

    public bool TapeIsLoaded()
    {
        return !(currentTape == null);
    }

    /*
     * Create a new ReplayTape through the Replay manager then store it as the current tape
     */

    public void LoadNewTape()
    {
        currentTape = Replay.CreateNewReplayTape();
    }

    /*
     * return the current tape, which can then be stored.
     */

    public ReplayTape EjectTape()
    {
        if (currentTape != null)
        {
            currentTape.OnEjectTape();
        }
        var temp = currentTape;
        currentTape = null;
        return temp;
    }

    /// <summary>
    /// If already paused, pausedTime is set to the new start, so a later resume drops the whole
    /// pause from event times. clearExistingEvents empties the tape before it is reused.
    /// </summary>
    public void StartRecording(bool clearExistingEvents = false)
    {
        isRecording = true;
        startTime = Time.time;
        lastFrameTime = 0;
        currentFrameTime = 0;
        if (isPaused)
            pausedTime = startTime;
        if (clearExistingEvents && currentTape != null)
        {
            currentTape.ClearAllEvents();
        }
    }

    public void StopRecording()
    {
        isRecording = false;
        startTime = 0;
        lastFrameTime = 0;
        currentFrameTime = 0;
    }

    public void PauseRecording()
    {
        isPaused = true;

        if (!isRecording)
            return;

        pausedTime = Time.time;
    }

    public void ResumeRecording()
    {
        if (!isPaused)
            return;

        isPaused = false;

        if (!isRecording)
            return;

        // Example: start at 10, pause at 15, resume at 18 moves startTime to 13, so an event at
        // Time.time 20 is stamped 7.
        startTime += Time.time - pausedTime;
        pausedTime = 0;
    }

    /// <summary>
    /// Recording an event ends any pause. Frame times only move forward: a t equal to
    /// currentFrameTime leaves both unchanged, so several events in one frame share them.
    /// </summary>
    public void RecordNewEvent(BaseComponentCallback callback, int itemReplayID)
    {
        if (currentTape == null)
            return;

        if (!isRecording)
            return;

        ResumeRecording();

        var t = BaseComponentCallback.ConvertFloat(Time.time - startTime);

        if (t > currentFrameTime)
        {
            lastFrameTime = currentFrameTime;
            currentFrameTime = t;
        }

        // Events for items without a replay ID (-1) are not stored, although they have already
        // advanced the frame times above.
        if( itemReplayID != -1 )
        {
            currentTape.RecordEvent(currentTape.NewReplayEvent(t, callback), itemReplayID);
        }
    }

    public bool GetLastEvent(out ReplayEvent replayEvent, int itemReplayID, System.Type ofType = null)
    {
        replayEvent = null;

        if (currentTape == null)
            return false;

        return currentTape.GetLastEvent(out replayEvent, itemReplayID, ofType);
    }

    /// <summary>
    /// Example: start at 10, paused at 25, EndTape at 30 gives 20 - 5 = 15. Frame times are
    /// cleared, but isRecording stays as it is.
    /// </summary>
    public void EndTape()
    {
        if (currentTape == null)
            return;

        var t = Time.time - startTime;

        if (isPaused)
            t -= (Time.time - pausedTime);

        lastFrameTime = 0;
        currentFrameTime = 0;

        currentTape.tapeLength = t;
    }

    public void SetAttackingPlayer(long attackerID)
    {
        if (currentTape == null)
        {
            Error.Log("ReplayRecorder.SetAttackingPlayer() - no tape loaded!");
        }
        else
        {
            currentTape.attackerID = attackerID;
        }
    }

    public void SetDefenderEquipment(List<string> defenderEquipment)
    {
        if (currentTape == null)
        {
            Error.Log("ReplayRecorder.SetDefenderEquipment() - no tape loaded!");
        }
        else
        {
            currentTape.defenderEquipment = defenderEquipment;
        }
    }

    public void SetInvaderEquipment(List<string> invaderEquipment)
    {
        if (currentTape == null)
        {
            Error.Log("ReplayRecorder.SetInvaderEquipment() - no tape loaded!");
        }
        else
        {
            currentTape.invaderEquipment = invaderEquipment;
        }
    }

    /// <summary>
    /// Queues a spawn record that ReplayPlayer.SpawnInvaders reads back.
    /// </summary>
    public void AddInvader(SerializedItemInstance itemType, Vector3 unitPosition, Quaternion unitRotation)
    {
        if (currentTape == null)
            Error.Log("ReplayRecorder.AddInvader() - no tape loaded!");
        else
            currentTape.unitsToSpawn.Add(new ReplayItemInstance(itemType, unitPosition, unitRotation));
    }

    /// <summary>
    /// Replaces the tape's defender list with a serialized copy of each non-null item.
    /// updateSerializedVersion runs before getSerializedVersion for every item.
    /// </summary>
    public void SetDefenders( List<ItemInstance> defenderItemInstances, TileTerrain.GenerationParameters terrainGeneration)
    {
        if (currentTape == null)
        {
            Error.Log("ReplayRecorder.SetDefenders() - no tape loaded!");
        }
        else
        {
            currentTape.defenderItemInstances.Clear();
            foreach( ItemInstance item in defenderItemInstances )
            {
                if( item != null )
                {
                    item.updateSerializedVersion();
                    currentTape.defenderItemInstances.Add(item.getSerializedVersion());
                }
            }
            currentTape.terrainGeneration = terrainGeneration;
        }
    }
}
