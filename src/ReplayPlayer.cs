/*
 * Plays back a recorded ReplayTape through a singleton component that is created the first time it
 * is asked for. A caller loads a tape and calls PrepDefenders, which hands the tape's defender
 * layout to LoadMapState. StartPlayback then spawns the recorded invaders and caches the replay
 * IDs of live defenders and invaders. Each Update advances the tape by the elapsed Time.time,
 * looks up each returned item ID in that cache and runs the events' callbacks on the item's
 * GameObject. Progress goes out through OnUpdateTime. Pause and the thirty-second skip both change
 * the global time scale through TimeScaleChanger and restore it afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ReplayPlayer : MonoBehaviour
{
    private static ReplayPlayer _instance;
    static GameObject playerObject = null;

    private ReplayTape currentTape;
    private bool autoPlay;
    public bool isPlaying = false;
    private float startTime = 0;
    public bool isPaused = false;

    // vars for 30 second skip
    private bool isInThirtySecondSkip = false;
    /// <summary>
    /// Tape playback head when the skip began; the skip ends once the head passes this value plus
    /// 30.
    /// </summary>
    private float thirtySecondSkipStartTime;
    /// <summary>
    /// Time scale saved when the skip starts, restored at the end unless the tape has finished by
    /// then.
    /// </summary>
    private float thirtySecondSkipPreviousTimeScale;
    /// <summary>
    /// Pause state saved when the skip starts. The skip clears isPaused so that Update keeps
    /// dispatching events, and restores it when the skip ends.
    /// </summary>
    private bool thirtySecondSkipWasPaused;

    /// <summary>
    /// Raised on each unpaused playback frame with the tape's playbackHead and tapeLength.
    /// </summary>
    public event Action<float, float> OnUpdateTime;
    /// <summary>
    /// Raised when the tape finishes; Update only checks for completion while this has a
    /// subscriber.
    /// </summary>
    public event Action OnPlaybackDone;

    public static ReplayPlayer instance
    {
        get
        {
            if (_instance != null)
                return _instance;

            // If the GameObject exists but the component reference is gone, the getter logs an
            // error and still builds a second object.
            if (playerObject != null)
            {
                Error.Log("ReplayPlayer Error: Game object exists, but instance does not!");
            }

            // The first access to the getter creates an unnamed GameObject and attaches the
            // component.
            playerObject = new GameObject();
            _instance = playerObject.AddComponent<ReplayPlayer>();

            return _instance;
        }
    }

    // These functions are for the production of 'cinematics', as well as keeping the camera with the action
    private Vector3 lastCenterPoint = Vector3.zero;
    /// <summary>
    /// Mean spawn position from the last SpawnInvaders that had units; it stays zero until then.
    /// </summary>
    private Vector3 spawnPoint = Vector3.zero;

    /// <summary>
    /// Maps replay IDs to live items. CacheItemIDs rebuilds it at playback start, and
    /// GetItemByReplayID reads it for every event group.
    /// </summary>
    private Dictionary<int, ItemInstance> cachedItems = new Dictionary<int, ItemInstance>();

    public bool TapeIsLoading()
    {
        return Replay.TapeIsLoading ();
    }

    /// <summary>
    /// Only stores the tape. Rewinding playbackHead to 0 lets a tape that was already played start
    /// again from the beginning. A null tape is accepted and makes IsDonePlaying return true.
    /// </summary>
    public void LoadTape(ReplayTape newTape, bool auto = false)
    {
        autoPlay = auto;
        currentTape = newTape;
        if (currentTape != null)
        {
            currentTape.playbackHead = 0;
        }
    }

    /// <summary>
    /// Detaches the tape before stopping, then empties the three combat item lists. The tape is
    /// returned so the caller keeps it.
    /// </summary>
    public ReplayTape EjectTape()
    {
        var temp = currentTape;
        currentTape = null;
        StopPlayback();
        Combat.BaseExpansions.Items.Clear();
        Combat.Defenders.Items.Clear();
        Combat.Invaders.Items.Clear();
        return temp;
    }

    /// <summary>
    /// Loading is only logged, not blocked. startTime anchors the elapsed time that Update passes
    /// to the tape. CacheItemIDs reads Combat.Invaders.Items, so it runs after SpawnInvaders.
    /// </summary>
    public void StartPlayback()
    {
        if( TapeIsLoading() )
        {
            Error.Log("ReplayPlayer.StartPlayback() called while tape is still loading.");
        }

        isPlaying = true;
        isPaused = false;
        startTime = Time.time;
        instance.SpawnInvaders();
        CacheItemIDs();
    }

    /// <summary>
    /// Leaves isPaused and the time scale as they are; only StartPlayback clears isPaused.
    /// </summary>
    public void StopPlayback()
    {
        if( TapeIsLoading() )
        {
            Error.Log("ReplayPlayer.StopPlayback() called while tape is still loading.");
        }

        isPlaying = false;
        startTime = 0;
    }

    /// <summary>
    /// The flag is set even when not playing, so a later ResumePlayback sees it. While playing, the
    /// time scale drops to a thousandth rather than to zero. Update dispatches no events while
    /// isPaused is set.
    /// </summary>
    public void PausePlayback()
    {        
        isPaused = true;

        if (!isPlaying)
            return;

        TimeScaleChanger.SetNewTimeScale(0.001f);
    }

    /// <summary>
    /// A finished tape stays paused. The time scale returns to 1, not to a value saved at pause
    /// time, and only while playing.
    /// </summary>
    public void ResumePlayback()
    {
        if (IsDonePlaying())
            return;

        if (!isPaused)
            return;

        isPaused = false;

        if (!isPlaying)
            return;

        TimeScaleChanger.SetNewTimeScale(1);
    }

    public bool IsDonePlaying()
    {
        if( TapeIsLoading() )
        {
            Error.Log("ReplayPlayer.IsDonePlaying() called while tape is still loading.");
        }
        if (currentTape == null)
            return true;
        return currentTape.IsDonePlaying();
    }

    public bool IsInThirtySecondSkip()
    {
        return isInThirtySecondSkip;
    }

    /// <summary>
    /// Ignored while a skip is already running or when not playing. Time runs at 19.99x, so 30
    /// units of Time.time pass in about 1.5 real seconds (30 / 19.99).
    /// </summary>
    public void DoThirtySecondSkip()
    {
        if (isInThirtySecondSkip)
            return;

        if (!isPlaying)
            return;

        isInThirtySecondSkip = true;
        thirtySecondSkipPreviousTimeScale = Time.timeScale;
        TimeScaleChanger.SetNewTimeScale(19.99f);
        thirtySecondSkipStartTime = currentTape.playbackHead;
        thirtySecondSkipWasPaused = isPaused;
        isPaused = false;
    }

    /// <summary>
    /// Runs each frame before events are dispatched, so its end check sees the head from the
    /// previous frame. Example: a skip started at head 12.5 ends on the first frame where the head
    /// exceeds 42.5, or earlier if the tape finishes.
    /// </summary>
    private void UpdateThirtySecondSkip()
    {
        if (!isInThirtySecondSkip)
            return;

        Vector3 centerPoint;
        if (CalculateInvadersCenterPoint(out centerPoint))
            lastCenterPoint = centerPoint;

        if (IsDonePlaying() || (currentTape.playbackHead > thirtySecondSkipStartTime + 30))
        {
            isInThirtySecondSkip = false;

            // A finished tape is left at the slowed pause rate instead of the saved scale.
            if (IsDonePlaying())
                TimeScaleChanger.SetNewTimeScale(0.001f);
            else
                TimeScaleChanger.SetNewTimeScale(thirtySecondSkipPreviousTimeScale);

            thirtySecondSkipPreviousTimeScale = 0;
            thirtySecondSkipStartTime = 0;
            isPaused = thirtySecondSkipWasPaused;
            thirtySecondSkipWasPaused = false;

            // Aims at the current invader center, or at the last center seen during the skip if no
            // invader is visible now.
            if (!FollowUnitCenterPoint())
                CameraLookAtPosition(lastCenterPoint);
        }
    }

    public void Update()
    {
        // Load errors are reported before the loading check, so they show up even while another
        // tape loads. The error is then reset so each one is reported once.
        if( Replay.LastLoadHadError() )
        {
            var lastErrorMessage = Replay.LastErrorMessage();
            Debug.Log("Last replay tape load had an error:" + lastErrorMessage);
            FlurryEvent.LogHardError("ReplayTape not deserialized due to exception", lastErrorMessage);
            Replay.ResetLastLoadError();
        }

        if( TapeIsLoading() )
        {
            // wait until the tape has uhm... loaded!
            return;
        }

        UpdateThirtySecondSkip();
        
        if (isPlaying && !isPaused)
        {
            // Elapsed Time.time since StartPlayback. Time.time follows the time scale, so pausing
            // and skipping slow or speed up the tape.
            var t = Time.time - startTime;

            if (currentTape != null)
            {
                // Events come back grouped by item replay ID.
                var replayEvents = currentTape.AdvancePlaybackHead(t);

                foreach (KeyValuePair<int, List<ReplayEvent>> kvp in replayEvents)
                {
                    // IDs that are negative or not in the cache give null.
                    ItemInstance item = GetItemByReplayID(kvp.Key);
                    if( item != null )
                    {
                        var that = item.gameObject;

                        foreach (ReplayEvent replayEvent in kvp.Value)
                        {
                            if (replayEvent.replayEventCallback != null)
                            {
                                // Callbacks run in list order on the item's GameObject; events
                                // without a callback are passed over.
                                replayEvent.replayEventCallback.Execute(that);
                            }
                        }
                    }
                    else
                    {
                        if( kvp.Value.Count > 0 )
                        {
                            // found a replay event on an item that doesn't exist
                            D.Log("Trying to call a replay event on an item that doesn't exist.  ReplayID:" + kvp.Key);
                        }
                        // The events of an unknown item are dropped, and each one's function ID is
                        // logged.
                        foreach (ReplayEvent replayEvent in kvp.Value)
                        {
                            D.Log("  ReplayEventFunctionID:" + replayEvent.replayEventCallback.componentFunctionID);
                        }

                    }
                }
                if (OnUpdateTime != null)
                    OnUpdateTime.Invoke(currentTape.playbackHead, currentTape.tapeLength);
            }

            // camera stuff
            if (TimeScaleChanger.GetPendingTimeScale() >= 4 || autoPlay)
                FollowUnitCenterPoint();

            // On completion, playback pauses and isPlaying goes false, so this block stops running
            // and the event fires once.
            if (OnPlaybackDone != null && IsDonePlaying())
            {
                PausePlayback();
                isPlaying = false;
                OnPlaybackDone();
            }
        }
    }

    /// <summary>
    /// Returns false and leaves the camera alone when no visible invader exists.
    /// </summary>
    private bool FollowUnitCenterPoint()
    {
        Vector3 centerPoint;
        if (CalculateInvadersCenterPoint(out centerPoint))
        {
            CameraLookAtPosition(centerPoint);
            return true;
        }
        return false;
    }

    private void CameraLookAtPosition(Vector3 point)
    {
    }

    public Vector3 GetSpawnPoint()
    {
        return spawnPoint;
    }

    /// <summary>
    /// Passes the tape's defender items, terrain generation and defender equipment to LoadMapState.
    /// Without a tape it only logs an error.
    /// </summary>
    public void PrepDefenders()
    {
        if( TapeIsLoading() )
        {
            Error.Log("ReplayPlayer.PrepDefenders() called while tape is still loading.");
        }
        if (currentTape == null)
        {
            Error.Log("ReplayPlayer.PrepDefenders() - no tape loaded!");
        }
        else
        {
            LoadMapState.LoadMapStateParameters.SetReplayParameters(currentTape.defenderItemInstances, currentTape.terrainGeneration, currentTape.defenderEquipment);
        }
    }

    private void SpawnUnit(SerializedItemInstance itemType, List<EquipmentStaticProperties> ownersEquipment, Vector3 unitPosition, Quaternion unitRotation)
    {
        // The item is created for the invader army; a null result skips placement.
        ItemInstance it = ItemInstanceManager.Instance.CreateInstanceFromSerializedItem(itemType, ownersEquipment, ArmyName.Invaders);
        if (it != null)
        {
            it.transform.position = unitPosition;
            it.transform.rotation = unitRotation;

            // Only items with a Mobile component get GiveVision.
            var mobile = it.gameObject.GetComponent<Mobile>();
            if (mobile != null)
                mobile.GiveVision();
        }
    }

    /// <summary>
    /// Averages the positions of invaders that are non-null, have a Mobile and are not
    /// replayHidden. Example: visible invaders at (0,0,0) and (4,0,2) sum to (4,0,2), and scaling
    /// by 1/2 gives (2,0,1). When none qualify it returns false with a zero vector.
    /// </summary>
    public bool CalculateInvadersCenterPoint(out Vector3 centerPoint)
    {
        centerPoint = Vector3.zero;
        int n = 0;
        List<ItemInstance> invaders = Combat.Invaders.Items;
        foreach (var item in invaders) {
            if( item != null && item.GetComponent<Mobile>() && !item.GetComponent<Mobile>().replayHidden )
            {
                centerPoint += item.transform.position;
                n++;
            }
        }

        if (n > 0)
            centerPoint *= (1f / n);


        return n > 0;
    }

    public void SpawnInvaders()
    {
        if( TapeIsLoading() )
        {
            Error.Log("ReplayPlayer.SpawnInvaders() called while tape is still loading.");
        }

        if (currentTape == null)
            Error.Log("ReplayPlayer.SpawnInvaders() - no tape loaded!");
        else
        {
            // A missing or empty unit list logs an error, switches to HomeState and returns,
            // keeping the previous spawnPoint.
            if (currentTape.unitsToSpawn == null || currentTape.unitsToSpawn.Count == 0)
            {
                Error.Log("No units queued!");
                State.setState(HomeState.instance);
                return;
            }

            spawnPoint = Vector3.zero;

            int count = 0;
            // All invaders share one equipment list, built from the tape's invader equipment IDs.
            List<EquipmentStaticProperties> ownersEquipment = EquipmentHelper.getEquipmentListFromEquipmentIdList(currentTape.invaderEquipment);
            foreach (var unit in currentTape.unitsToSpawn)
            {
                SpawnUnit(unit.itemInstanceProperties, ownersEquipment, unit.itemInstancePosition, unit.itemInstanceRotation);
                spawnPoint += unit.itemInstancePosition;
                count++;
            }

            // spawnPoint becomes the mean spawn position. count is positive here because the empty
            // case returned above.
            if (count > 0)
                spawnPoint *= (1f / count);
        }
    }

    /// <summary>
    /// Null items and items without a Mobile are skipped.
    /// </summary>
    public void TellAllInvadersToStop()
    {
        List<ItemInstance> invaders = Combat.Invaders.Items;
        foreach (var item in invaders)
        {
            if( item != null )
            {
                var mobile = item.GetComponent<Mobile>();
                if( mobile != null )
                {
                    mobile.StopMoving();
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the cache from defenders first, then invaders; -1 means the item has no replay ID,
    /// and such items are only logged. A repeated ID keeps the first item and logs an error, so the
    /// later item gets no events.
    /// </summary>
    private void CacheItemIDs()
    {
        D.Log("Caching Replay IDs");
        cachedItems.Clear();

        List<ItemInstance> defenders = Combat.Defenders.Items;
        foreach (ItemInstance item in defenders)
        {
            // Null defenders are skipped without a log.
            if (item == null)
            {
            }
            else if (item.itemReplayID != -1)
            {
                if (cachedItems.ContainsKey(item.itemReplayID))
                {
                    Error.Log("Trying to insert mulitple units with the same unit id : " + item.itemReplayID);
                }
                else
                {
                    cachedItems.Add(item.itemReplayID, item);
                }
            }
            else
            {
                string name = "UNKNOWN";
                if (item != null && item.name != null)
                {
                    name = item.name;
                }
                // this will happen anytime replay loads environment props, like trees 
                D.Log("Replay is trying cache an item without an ID.  item:" + name);
            }
        }

        D.Log("After caching defender ids");
        List<ItemInstance> invaders = Combat.Invaders.Items;
        foreach (ItemInstance item in invaders)
        {
            // Unlike the defender loop, null invaders fall to the else branch and are logged as
            // UNKNOWN.
            if (item != null && item.itemReplayID != -1)
            {
                if (cachedItems.ContainsKey(item.itemReplayID))
                {
                    Error.Log("Trying to insert mulitple units with the same unit id : " + item.itemReplayID);
                }
                else
                {
                    cachedItems.Add(item.itemReplayID, item);
                }
            }
            else
            {
                string name = "UNKNOWN";
                if (item != null && item.name != null)
                {
                    name = item.name;
                }
                // this will happen anytime replay loads environment props, like trees 
                D.Log("Replay is trying cache an item without an ID.  item:" + name);
            }
        }

        D.Log("After caching all ids");
    }

    /// <summary>
    /// Adds one item after caching. CacheItemIDs clears the cache at StartPlayback, so an item
    /// added before playback is gone once playback starts. Dictionary.Add throws ArgumentException
    /// when the ID is already cached.
    /// </summary>
    public void AddItemToReplayIDCache( ItemInstance itemToAdd )
    {
        if( !isPlaying )
        {
            Debug.Log("ERROR: ReplayPlayer.AddItemToReplayIDCache() called outside of playback.  This item will be lost when playback starts.  item:" + itemToAdd + " itemReplayID:" + itemToAdd.itemReplayID );
        }
        Debug.Log("ReplayPlayer.AddItemToReplayIDCache() - item:" + itemToAdd + " itemReplayID:" + itemToAdd.itemReplayID );
        cachedItems.Add(itemToAdd.itemReplayID, itemToAdd);
    }

    public ItemInstance GetItemByReplayID(int replayID)
    {
        if( TapeIsLoading() )
        {
            Error.Log("ReplayPlayer.GetItemByReplayID() called while tape is still loading.");
        }
        // Negative IDs, including the -1 no-ID marker, return null without a lookup.
        if( replayID < 0 )
        {
            return null;
        }
        if (!cachedItems.ContainsKey(replayID))
            return null;
        return cachedItems[replayID];
    }
}
