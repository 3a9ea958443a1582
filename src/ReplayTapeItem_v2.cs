/*
 * Holds the events of one replayed item in the order they were added, serialized under short JSON
 * names. While recording, AddEvent drops a non-repeatable event that matches the latest event of
 * its type from the recorder's current or previous frame. It also folds identical ranged events
 * into one by extending the end time. During playback, GetEventsBetweenTimes returns the events
 * that overlap a time window. The scan starts from a cursor index that skips past finished events
 * and resets to 0 when time moves backward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

[Serializable]
public class ReplayTapeItem_v2 : ReplayTapeItem
{
    /// <summary>
    /// -1 marks an item with no replay ID.
    /// </summary>
    [JsonName("g")] public int _itemReplayID = -1;

    [JsonName("h")] public List<ReplayEvent_v2> replayEvents = new List<ReplayEvent_v2>();

    /// <summary>
    /// Playback cursor: the index of the first event not yet finished at the last queried time.
    /// </summary>
    private int lineInTheSandIndex = 0;

    public ReplayTapeItem_v2()
    {
    }

    public ReplayTapeItem_v2(int itemReplayID)
    {
        this.itemReplayID = itemReplayID;
    }

    [JsonIgnore]
    public int itemReplayID
    {
        get { return _itemReplayID; }
        set { _itemReplayID = value; }
    }

    public int replayEventsCount
    {
        get { return replayEvents.Count; }
    }

    public ReplayEvent ReplayEventAtIndex(int index)
    {
        return replayEvents[index];
    }

    /// <summary>
    /// Only the exact ReplayEvent_v2 type is accepted; anything else is logged and dropped.
    /// </summary>
    public void AddEvent(ReplayEvent replayEvent)
    {
        // ReSharper disable once PossibleUnintendedReferenceComparison
        if (replayEvent.GetType() != Type.GetType("ReplayEvent_v2"))
        {
            D.Log("ReplayTapeItem.AddEvent() - invalid ReplayEvent type");
            FlurryEvent.LogHardError("ReplayTape", "ReplayTapeItem.AddEvent() - invalid ReplayEvent type");
            return;
        }
        // An event is a duplicate if a non-repeatable event has occurred recently and that last-new event is identical
        // Recently means either the last new event added (potentially from multiple frames ago),
        // or the most-recent frame if no new events was added 
        ReplayEvent lastNewEvent;
        if (
        // ReSharper disable once PossibleUnintendedReferenceComparison
        replayEvent.replayEventCallback.repeatableEvent == false
            && replayEvents.Count > 0
            && GetLastEvent(out lastNewEvent, replayEvent.replayEventCallback.GetType()))
        {
            var lastFrameTime = ReplayRecorder.instance.lastFrameTime;
            var currentFrameTime = ReplayRecorder.instance.currentFrameTime;
            // Times are compared with exact equality, so a match needs eventTime to equal one of
            // the recorder's frame times exactly.
            if ((float)lastNewEvent.eventTime == lastFrameTime || (float)lastNewEvent.eventTime == currentFrameTime)
                if (lastNewEvent.replayEventCallback.IsIdentical(replayEvent.replayEventCallback))
                {
                    return;
                }
        }


        ReplayEvent lastRangedEvent;
        // Extend the range of ranged-events if there's a new ranged-event that matches the preceding ranged-event
        if (
        // ReSharper disable once PossibleUnintendedReferenceComparison
        replayEvent.replayEventCallback.rangedEvent
            && replayEvents.Count > 0
            && GetLastEvent(out lastRangedEvent, replayEvent.replayEventCallback.GetType()))
        {
            var lastFrameTime = ReplayRecorder.instance.lastFrameTime;
            var currentFrameTime = ReplayRecorder.instance.currentFrameTime;
            // Example: a ranged event at 1.0 ends at 1.0. An identical one at 1.1, with frame
            // times 1.0 and 1.1, sets the end to 1.1. Then one at 1.2 matches the 1.1 end through
            // lastFrameTime and extends it to 1.2.
            if ((float)lastRangedEvent.eventTime == lastFrameTime || (float)lastRangedEvent.eventTime == currentFrameTime
                || (float)lastRangedEvent.rangedEventEndTime == lastFrameTime ||
                (float)lastRangedEvent.rangedEventEndTime == currentFrameTime)
                if (lastRangedEvent.replayEventCallback.IsIdentical(replayEvent.replayEventCallback))
                {
                    // The new event is not stored; the earlier one now spans both.
                    lastRangedEvent.rangedEventEndTime = replayEvent.eventTime;
                    return;
                }
        }

        // cast is needed here because how else do we have a disparate type?
        replayEvents.Add((ReplayEvent_v2)replayEvent);
    }

    /// <summary>
    /// With no type given, returns the newest event. Otherwise it scans backward for the newest
    /// event whose callback type matches exactly; subclasses do not count.
    /// </summary>
    public bool GetLastEvent(out ReplayEvent replayEvent, Type ofType = null)
    {
        replayEvent = null;

        if (replayEvents.Count > 0)
        {
            if (ofType == null)
            {
                replayEvent = replayEvents[replayEvents.Count - 1];
                return true;
            }

            for (int i = replayEvents.Count - 1; i >= 0; i--)
            {
                // ReSharper disable once PossibleUnintendedReferenceComparison
                if (replayEvents[i].replayEventCallback.GetType() == ofType)
                {
                    replayEvent = replayEvents[i];
                    return true;
                }
            }
            return false;
        }

        return false;
    }


    //
    // This fucntion is in lieu of having an index structure.
    // Optimizations can happen here.
    //
    private bool LineInTheSandIsValid(float currentTime)
    {
        // The cursor is usable if it is in range and either 0 or pointing at an event that starts
        // at or before currentTime. An event starting later means time moved backward, and the
        // caller then rescans from 0.
        if ((lineInTheSandIndex < 0) || (lineInTheSandIndex >= replayEvents.Count))
        {
            return false;
        }
        if (lineInTheSandIndex == 0)
        {
            return true;
        }

        var e = replayEvents[this.lineInTheSandIndex];

        if (e.eventTime <= currentTime)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The comparison is strict: an instant event at exactly currentTime, or a ranged one ending
    /// there, still counts as live.
    /// </summary>
    private bool EventEndsBeforeTime(ReplayEvent replayEvent, float currentTime)
    {
        if (replayEvent.eventTime < currentTime)
        {
            if (!replayEvent.replayEventCallback.rangedEvent || replayEvent.rangedEventEndTime < currentTime)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Moves the cursor forward over consecutive finished events and stops at the first live one,
    /// even if later events are finished. It never moves past the last index.
    /// </summary>
    private void AdvanceLineInTheSand(float currentTime)
    {
        if (!LineInTheSandIsValid(currentTime))
        {
            lineInTheSandIndex = 0;
        }

        if (replayEvents.Count <= 0)
        {
            return;
        }

        ReplayEvent replayEvent = replayEvents[lineInTheSandIndex];

        if (!EventEndsBeforeTime(replayEvent, currentTime))
        {
            return;
        }

        while (lineInTheSandIndex < (replayEvents.Count - 1))
        {
            replayEvent = replayEvents[lineInTheSandIndex + 1];

            if (!EventEndsBeforeTime(replayEvent, currentTime))
            {
                break;
            }

            lineInTheSandIndex++;
        }
    }

    /// <summary>
    /// Returns an empty list for an empty, reversed or negative window. Instant events are taken
    /// within [startTime, endTime); ranged events are taken when they end at or after startTime and
    /// start before endTime. Example: window [2,3) takes an instant event at 2.5 and a ranged one
    /// spanning 1.0–2.4, but skips a ranged one ending at 1.9.
    /// </summary>
    public List<ReplayEvent> GetEventsBetweenTimes(float startTime, float endTime)
    {
        var ret = new List<ReplayEvent>();

        if ((startTime < endTime) && (startTime >= 0) && (endTime >= 0))
        {
            this.AdvanceLineInTheSand(startTime);

            for (int i = this.lineInTheSandIndex; i < replayEvents.Count; i++)
            {
                var replayEvent = replayEvents[i];
                if (!replayEvent.replayEventCallback.rangedEvent)
                {
                    if ((replayEvent.eventTime >= startTime) && (replayEvent.eventTime < endTime))
                    {
                        ret.Add(replayEvent);
                    }
                }
                else
                {
                    if (startTime > replayEvent.rangedEventEndTime)
                    {
                        continue;
                    }
                    // Only a ranged event starting at or after endTime stops the scan; later
                    // instant events are checked and passed over one by one.
                    if (replayEvent.eventTime >= endTime)
                    {
                        break;
                    }
                    ret.Add(replayEvent);
                }
            }

            // Moving the cursor up to endTime lets the next adjoining window start its scan there.
            this.AdvanceLineInTheSand(endTime);
        }

        return ret;
    }
}
