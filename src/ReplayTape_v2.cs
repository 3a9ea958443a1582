/*
 * Stores a recorded battle as one event track per item, keyed by the item's replay id written as a
 * decimal string. It also holds the setup data (defender items, terrain generation, units,
 * equipment, attacker id) under short JSON names a to i. Recording goes through RecordEvent, which
 * creates a track on an item's first event and stretches the tape length to the latest event time.
 * Playback goes through AdvancePlaybackHead, which moves the head forward and returns each track's
 * events for the window it passed, keyed by replay id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

[System.Serializable]
public class ReplayTape_v2 : ReplayTape
{
	/// <summary>
	/// Version number of this tape format.
	/// </summary>
	public const int CURRENT_VERSION = 2;
	/// <summary>
	/// The public underscore fields are what gets serialized; the wrapping properties below carry
	/// JsonIgnore, so each value is written only once.
	/// </summary>
	[JsonName("a")] public float _tapeLength;
	[JsonName("b")] public float _playbackHead;
	[JsonName("c")] public Dictionary<string, ReplayTapeItem_v2> replayTapeItems = new Dictionary<string, ReplayTapeItem_v2>();
	[JsonName("d")] public List<SerializedItemInstance> _defenderItemInstances = new List<SerializedItemInstance>();
	[JsonName("e")] public TileTerrain.GenerationParameters _terrainGeneration;
	[JsonName("f")] public List<ReplayItemInstance> _unitsToSpawn = new List<ReplayItemInstance>();
	[JsonName("g")] public List<string> _defenderEquipment = new List<string>();
	[JsonName("h")] public List<string> _invaderEquipment = new List<string>();
	[JsonName("i")] public long _attackerID;

	public ReplayTape_v2() : base()
	{
	}

	[JsonIgnore]
	public float tapeLength
	{
		get { return _tapeLength; }
		set { _tapeLength = value; }
	}
	[JsonIgnore]
	public float playbackHead
	{
		get { return _playbackHead; }
		set { _playbackHead = value; }
	}

	public int replayTapeItemsCount
	{
		get { return replayTapeItems.Count; }
	}

	public ReplayTapeItem GetReplayTapeItemAtIndex( int index )
	{
		// Copies every track into a new list on each call, so a loop over indices pays for a full
		// copy each time; the index follows the dictionary's enumeration order.
		List<ReplayTapeItem_v2> tapeItems= new List<ReplayTapeItem_v2>(replayTapeItems.Values);
		return tapeItems[index];
	}

	[JsonIgnore]
	public List<SerializedItemInstance> defenderItemInstances
	{
		get { return _defenderItemInstances; }
		set { _defenderItemInstances = value; }
	}

	[JsonIgnore]
	public TileTerrain.GenerationParameters terrainGeneration
	{
		get { return _terrainGeneration; }
		set { _terrainGeneration = value; }
	}

	[JsonIgnore]
	public List<ReplayItemInstance> unitsToSpawn
	{
		get { return _unitsToSpawn; }
		set { _unitsToSpawn = value; }
	}

	[JsonIgnore]
	public List<string> defenderEquipment
	{
		get { return _defenderEquipment; }
		set { _defenderEquipment = value; }
	}

	[JsonIgnore]
	public List<string> invaderEquipment
	{
		get { return _invaderEquipment; }
		set { _invaderEquipment = value; }
	}

	[JsonIgnore]
	public long attackerID
	{
		get { return _attackerID; }
		set { _attackerID = value; }
	}

	public ReplayEvent NewReplayEvent(float eventTime, BaseComponentCallback replayEventCallback)
	{
		return new ReplayEvent_v2(eventTime, replayEventCallback);
	}

	string toKey(int ID)
	{
		return ID.ToString();
	}

	int fromKey(string ID)
	{
		return int.Parse(ID);
	}

	public void ClearAllEvents()
	{
		// Drops every track but keeps tape length, playback head and setup data.
		replayTapeItems = new Dictionary<string, ReplayTapeItem_v2>();
	}

	public void RecordEvent(ReplayEvent replayEvent, int itemReplayID)
	{
		string itemIDKey = toKey( itemReplayID );
		if ( ! replayTapeItems.ContainsKey(itemIDKey) )
		{
			replayTapeItems.Add(itemIDKey, new ReplayTapeItem_v2( itemReplayID ) );
		}

		// Currently we prevent REcording after the tape is played back
		// so whether we record last frames events toward this tape is irrelevant

		replayTapeItems[itemIDKey].AddEvent( replayEvent );
		// The length only grows; events at 3.0 and then 2.5 leave it at 3.0.
		tapeLength = Mathf.Max( tapeLength, replayEvent.eventTime );
	}

	public bool GetLastEvent( out ReplayEvent replayEvent, int itemReplayID, Type ofType=null )
	{
		replayEvent = null;
		string key = toKey( itemReplayID );
		// An item without a track reports that it has no event.
		if( ! replayTapeItems.ContainsKey(key) )
		{
			return false;
		}
		return replayTapeItems[key].GetLastEvent( out replayEvent, ofType);
	}

	public Dictionary<int, List<ReplayEvent>> AdvancePlaybackHead( float newTime )
	{
		Dictionary<int, List<ReplayEvent>> returnList = new Dictionary<int, List<ReplayEvent>>();
		//Clamping the newTime is extremely important if we are playing back a tape that
		//ended up being longer than unity can handle.
		if(newTime < 0)
			newTime = 0;
		// With tapeLength 10, a request for 12 stops the head at 10.
		if(newTime > tapeLength)
			newTime = tapeLength;

		// Moving backwards or staying put only sets the head and returns an empty map, so a rewind
		// replays no events.
		if( playbackHead >= newTime)
		{
			playbackHead = newTime;
			return returnList;
		}

		foreach( KeyValuePair<string, ReplayTapeItem_v2> kvp in replayTapeItems)
		{
			ReplayTapeItem_v2 eti = kvp.Value;
			// Every track gets an entry, possibly an empty list, for the window from the old head
			// to the new time.
			returnList.Add( eti.itemReplayID, eti.GetEventsBetweenTimes(playbackHead, newTime) );
		}

		playbackHead = newTime;

		return returnList;
	}

	public bool IsDonePlaying()
	{
	  // True once the head reaches the end; because of clamping, any advance to 10 or more on a
	  // tape of length 10 ends it.
	  return playbackHead >= tapeLength;
	}

	public void OnEjectTape()
	{
		//We don't need to do anything here.
	}

	public void printStats()
	{
		#pragma warning disable 162
		// Counts recorded events per callback type, then logs the total followed by each type's
		// count.
		Dictionary<Type, int> dict = new Dictionary<Type, int>();
		int total = 0;
		foreach( KeyValuePair<string, ReplayTapeItem_v2> kvp in replayTapeItems)
		{
			foreach(ReplayEvent re in kvp.Value.replayEvents)
			{
				Type t = re.replayEventCallback.GetType();
				if( ! dict.ContainsKey(t) )
					dict.Add(t, 0);
				++dict[t];
				++total;
			}
		}
		UnityEngine.Debug.Log( "ReplayTape stats - Count:" + total );
		foreach( KeyValuePair<Type,int> kvp in dict)
		{
			Debug.Log( "eventType:" + kvp.Key + " Count:" + kvp.Value );
		}
		#pragma warning restore 162
	}
}
