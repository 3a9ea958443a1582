using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

/// <summary>
/// One recorded item's event track. While recording, events are compacted and serialized into a
/// rolling buffer. On playback they are deserialized lazily from replayEventsSerialized as the
/// playback head advances.
/// </summary>
[System.Serializable]
public class ReplayTapeItem_v6 : ReplayTapeItem
{
	//Used to resume serialization when loading a tape into memory, Don't Serialize.
	JsonReader deserializeReader;
	/// <summary>
	/// Index of the earliest event that can still matter to playback. Events before it have ended
	/// before the last queried time and are skipped.
	/// </summary>
	int lineInTheSandIndex;

	//This value has to stay as 'int' so that its suitable for JsonSerialization.
	[JsonName("g")] public int _itemReplayID =-1;
	//The events that will be play-backed when the tape plays
	[JsonIgnore] public List<ReplayEvent_v6> replayEvents = new List<ReplayEvent_v6>();
	//The events that have already been serialized in this run.
	[JsonName("k")] public string replayEventsSerialized;
	//The number of events serialized so far. This is needed for rolling serialize/deserialize.
	[JsonName("l")] public int serializedEventCount;

	/// <summary>
	/// Holds the rolling serialization until FinishSerialization copies it into
	/// replayEventsSerialized and empties it.
	/// </summary>
	private StringBuilder _replayEventsSerializedSB = new StringBuilder();

	public ReplayTapeItem_v6() : base ()
	{
	}

	public ReplayTapeItem_v6(int itemReplayID) : base()
	{
		this.itemReplayID = itemReplayID;
	}


	[JsonIgnore]
	public int itemReplayID
	{
		get { return _itemReplayID; }
		set { _itemReplayID = value; }
	}

	[JsonIgnore]
	public int replayEventsCount
	{
		get { return replayEvents.Count; }
	}

	public ReplayEvent ReplayEventAtIndex( int index )
	{
		return replayEvents[index];
	}

	//We want to this method to be inlined, but supposedly the unity c# compiler doesn't have that yet...
	//There are Mono tips about working around not having inlining, but it's a little hacky.
	bool EventCanStillBeRepeated( ReplayEvent replayEvent, float lastFrameTime, float currentFrameTime )
	{
		// Exact float equality is intended here. Frame times are copied from the recorder, so an
		// event recorded this frame or last frame carries one of those same values.
		if( replayEvent.eventTime == lastFrameTime || replayEvent.eventTime == currentFrameTime)
		{
			if( replayEvent.replayEventCallback.repeatableEvent == true )
			{
				return true;
			}
		}
		return false;
	}
	//We want to this method to be inlined, but supposedly the unity c# compiler doesn't have that yet...
	//There are Mono tips about working around not having inlining, but it's a little hacky.
	bool EventCanStillExtendRange( ReplayEvent replayEvent, float lastFrameTime, float currentFrameTime )
	{
		//only check for rangedEventEndTime if its possible that the value is valid.
		if( replayEvent.eventTime == lastFrameTime || replayEvent.eventTime == currentFrameTime ||
		    (replayEvent.rangedEventEndTime == lastFrameTime || replayEvent.rangedEventEndTime == currentFrameTime))
		{
			if( replayEvent.replayEventCallback.rangedEvent == true )
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Appends with no separator. DeserializeUpTo relies on JsonReader reading consecutive objects
	/// from the concatenated text.
	/// </summary>
	void AddToSerializedEvents( ReplayEvent replayEvent )
	{
		_replayEventsSerializedSB.Append(replayEvent.JsonSerialize());//StringBuilder appending helps with memory
		serializedEventCount += 1;
	}

	void UpdateSerializedEvents()
	{
		//This method is used for rolling serialization. When we see a new event we serialize old events where possible.

		//The newest serialized events can always be skipped, they're being updated in this run
		//Starting with the first event not serialized
		//See if it's an event that could be changed by a second event. If so don't serialize and exit the method.
		//If not then check if the previous event was of the same type and is identical to this event (end time doesn't count)
		//in that case continue because this event can be ignored. Otherwise serialize this event.
		float lastFrameTime = ReplayRecorder.instance.lastFrameTime;
		float currentFrameTime = ReplayRecorder.instance.currentFrameTime;

		// Events before serializedEventCount are already in the builder. Only the unserialized
		// tail is examined.
		if( serializedEventCount < replayEventsCount )
		{
			for( int i = serializedEventCount; i < replayEventsCount; i++ )
			{
				ReplayEvent newestEvent = replayEvents[ i ];
				//Most of the time the newest event can't be serialized because it could still be changed.
				if( EventCanStillExtendRange(newestEvent, lastFrameTime, currentFrameTime) )
				{
					// Stops at the first event that might still be extended, so serialized output
					// keeps list order. Events after it wait for a later call.
					break;
				}
				ReplayEvent olderEvent;
				// GetLastEvent searches from the end of the list, so this can return newestEvent
				// itself. That passes the identity test and stops serialization of anything that
				// has a same-type event at the same times.
				if( GetLastEvent( out olderEvent, newestEvent.replayEventCallback.GetType()) )
				{
					if( olderEvent.eventTime == newestEvent.eventTime && 
					    olderEvent.rangedEventEndTime == newestEvent.rangedEventEndTime && 
					    olderEvent.replayEventCallback.IsIdentical( newestEvent.replayEventCallback ) )
					{
						break;
					}
				}
				AddToSerializedEvents( newestEvent );
			}
		}
	}

	/// <summary>
	/// Deserializes lazily until one event past time is read, or the reader runs out. The first
	/// call discards any in-memory events and restarts from the serialized string.
	/// </summary>
	void DeserializeUpTo(float time)
	{
		if(deserializeReader == null)
		{
			replayEvents = new List<ReplayEvent_v6>();
			deserializeReader = new JsonReader( replayEventsSerialized );
		}

		float temp = 0;
		if(replayEvents.Count > 0)
			temp = replayEvents[replayEvents.Count-1].eventTime;

		// An event beyond the requested time is already loaded, so everything up to time is
		// available.
		if(temp > time)
			return;

		ReplayEvent_v6 et = deserializeReader.Deserialize<ReplayEvent_v6>();
		while(et != null)
		{
			replayEvents.Add( et );
			// Events come back in recording order, so the first one later than time marks where
			// reading can stop. The overshooting event is kept for the next window.
			temp = replayEvents[replayEvents.Count-1].eventTime;

			if(temp > time)
				break;

			et = deserializeReader.Deserialize<ReplayEvent_v6>();
		}
	}

	//Serialize all the remaining events. Should only be called when the tape is done being recorded on.
	public void FinishSerialization()
	{
		for( int i = serializedEventCount; i < replayEventsCount; i++ )
		{
			ReplayEvent newestEvent = replayEvents[ i ];
			AddToSerializedEvents( newestEvent );
		}
		replayEventsSerialized = _replayEventsSerializedSB.ToString();
		// Clears the builder so later appends do not duplicate events already copied into
		// replayEventsSerialized.
		_replayEventsSerializedSB.Remove( 0, _replayEventsSerializedSB.Length );//empty the stringbuilder
	}

	public void AddEvent( ReplayEvent replayEvent )
	{
		// Only ReplayEvent_v6 instances may be stored, because the list and the serializer are
		// typed for it. Other versions are logged and dropped.
		if( replayEvent.GetType() != Type.GetType("ReplayEvent_v6"))
		{
			D.Log( "ReplayTapeItem.AddEvent() - invalid ReplayEvent type" );
			FlurryEvent.LogHardError( "ReplayTape", "ReplayTapeItem.AddEvent() - invalid ReplayEvent type");
			return;
		}

		//If the last event was of this type and has a duration that hasn't passed yet
		//then we don't want to make a new event, extend the length of the last event.
		ReplayEvent previousEvent;

		//The goal is 1. don't record callbacks that don't affect the game.
		//For example, after a unit dies, don't record collisions between it and the walls it was hitting last frame.
		//2. Convert things like rangedAttack events going off with 100% accuracy into a single event instead of 100 events.

		if( replayEvent.replayEventCallback.repeatableEvent == false && replayEvents.Count > 0 && 
		    GetLastEvent( out previousEvent, replayEvent.replayEventCallback.GetType()) )
		{
			float lastFrameTime = ReplayRecorder.instance.lastFrameTime;
			float currentFrameTime = ReplayRecorder.instance.currentFrameTime;
			//If the last event happened during this frame or the last frame
			//and the features of the new event don't add any new information to the old event
			//just ignore the new event.
			if( ( previousEvent.eventTime == lastFrameTime || previousEvent.eventTime == currentFrameTime ) &&
			    previousEvent.replayEventCallback.IsIdentical( replayEvent.replayEventCallback ) )
			{
				return;
			}
		}

		if( replayEvent.replayEventCallback.rangedEvent && replayEvents.Count > 0 && 
		    GetLastEvent( out previousEvent, replayEvent.replayEventCallback.GetType()) )
		{
			float lastFrameTime = ReplayRecorder.instance.lastFrameTime;
			float currentFrameTime = ReplayRecorder.instance.currentFrameTime;
			//If the last event happened during this frame or the last frame
			//and the features of the new event don't add any new information to the old event
			//just ignore the new event.
			if( EventCanStillExtendRange( previousEvent, lastFrameTime, currentFrameTime ) &&
			    previousEvent.replayEventCallback.IsIdentical( replayEvent.replayEventCallback ) )
			{
				previousEvent.rangedEventEndTime = replayEvent.eventTime;//Ie Collision we can extend it to last longer
				return;
			}
		}

		replayEvents.Add( (ReplayEvent_v6)replayEvent );
		// Serialization rolls forward on each add, so FinishSerialization only has to flush the
		// tail.
		UpdateSerializedEvents();
	}

	/// <summary>
	/// With ofType null this returns the newest event of any type. Otherwise it returns the newest
	/// event whose callback type matches. It returns false with a null result on an empty list or
	/// when nothing matches.
	/// </summary>
	public bool GetLastEvent( out ReplayEvent replayEvent, Type ofType = null )
	{
		replayEvent = null;
		if( replayEvents.Count > 0 )
		{
			if ( ofType == null )
			{
				replayEvent = replayEvents[replayEvents.Count-1];
				return true;
			}
			for( int i = replayEvents.Count-1; i >= 0; i--)
			{
				if( replayEvents[i].replayEventCallback.GetType() == ofType)
				{
					replayEvent = replayEvents[i];
					return true;
				}
			}
			return false;
		}
		return false;
	}

	//Returns true if there no events that end between startTime and endTime, or if every event
	//that starts or ends during startTime-endTime is a method call continuing an already started RangedEvent.
	//As all method calls that have no finite end time are listed as rangedEvents with an endTime of endOfTape.
	//The is a subtle corner case such that a rangedEvent that ended on the endTime is still considered to be valid.
	bool LineInTheSandIsValid( float currentTime )
	{
		// An out-of-range index, for example after events were reloaded, is treated as invalid,
		// and the caller resets it to 0.
		if( lineInTheSandIndex < 0 || lineInTheSandIndex >= replayEvents.Count )
		{
			return false;
		}
		if( lineInTheSandIndex == 0)
		{
			return true;
		}
		//We're only interested in the start events as end events never change the start time.
		ReplayEvent replayEvent = replayEvents[ lineInTheSandIndex ];
		// The line is kept only while its event started at or before currentTime. Seeking
		// backwards past it forces a rescan from 0.
		if( replayEvent.eventTime <= currentTime )
		{
			return true;
		}

		return false;
	}

	//This determines if an event would be a part of the previous method call
	//and therefore require advancing the lineInTheSandIndex
	bool EventEndsBeforeTime( ReplayEvent replayEvent, float currentTime )
	{
		//We're only interested in start events as end events that haven't occured yet don't
		//invalidate previous method calls as they have not happened yet.
		if( replayEvent.eventTime < currentTime )
		{
			//If the event is a rangedEvent then as long as rangedEventEndTime hasn't passed
			//we don't care about the starting event any more, if it is not a ranged event then
			//we don't care that it happened before the currentTime.
			if( !replayEvent.replayEventCallback.rangedEvent
			   || replayEvent.rangedEventEndTime < currentTime )
			{
				return true;
			}
		}

		return false;
	}

	//LineInTheSand is a method for keeping track of. When setting lineInTheSandIndex = index;
	//We are saying that all events with an eventTime or rangedEventEndTime < lines[index].eventTime
	//are disregardable. (where lines is the list of lineInTheSands for this item)
	void AdvanceLineInTheSand( float currentTime )
	{
		if( ! LineInTheSandIsValid( currentTime ) )
		{
			//This is a little ambiguous as to correct or not.
			lineInTheSandIndex = 0;
		}

		if( replayEvents.Count <= 0 ){
			return;
		}
		ReplayEvent replayEvent = replayEvents[lineInTheSandIndex];
		if( ! EventEndsBeforeTime( replayEvent, currentTime ))
		{
			//The current line in the sand is still valid
			return;
		}

		// Moves the line forward over consecutive finished events and stops at the first one that
		// is still relevant. Finished events after that point are filtered in
		// GetEventsBetweenTimes.
		while( lineInTheSandIndex < replayEvents.Count-1)
		{
			replayEvent = replayEvents[lineInTheSandIndex + 1];
			if( ! EventEndsBeforeTime( replayEvent, currentTime ))
			{
				break;
			}
			++ lineInTheSandIndex;
		}
	}

	public List<ReplayEvent> GetEventsBetweenTimes(float startTime, float endTime)
	{
		DeserializeUpTo(endTime);

		List<ReplayEvent> eventList = new List<ReplayEvent>();
		// Empty or negative windows return an empty list, but deserialization has already advanced
		// to endTime.
		if( startTime < endTime && startTime >= 0 && endTime >= 0)
		{
			AdvanceLineInTheSand( startTime );
			// The window is half-open, [startTime, endTime), so an instant event exactly at
			// endTime is returned by the next call.
			for( int i = lineInTheSandIndex; i < replayEvents.Count; i++ )
			{
				ReplayEvent replayEvent = replayEvents[i];
				if( !replayEvent.replayEventCallback.rangedEvent )
				{
					if( replayEvent.eventTime >= startTime && replayEvent.eventTime < endTime )
					{
						eventList.Add( replayEvent );
					}
				}
				else
				{ //Ranged Events are always CalleeOwned callbacks so always have a valid callee
					if( startTime > replayEvent.rangedEventEndTime )
					{ //Ignore events that have already ended
						continue;
					}
					// Events are in start-time order, so once one starts at or after endTime no
					// later event can fall in the window.
					if( replayEvent.eventTime >= endTime )
					{ //All events after this event are guaranteed to start after endTime.
						break;
					}
					//The only other option is that this event lies within our window
					//(or rather overlapps it) either way its relevant to the info needed.
					eventList.Add( replayEvent );
				}
			}
			// Advancing to endTime now means the next call, which starts at this endTime, begins
			// scanning from later in the list.
			AdvanceLineInTheSand( endTime );
		}
		return eventList;
	}
}
