using JsonFx.Json;

/// <summary>
/// Represents a single event in a Replay tape (think - Tape record).
/// We maintain versioning so that more replay tapes can coexist and 
/// ratious ReplayVersions can be supported.
/// </summary>
public class ReplayEvent_v6 : ReplayEvent
{ 
	/// <summary>
	/// The names match ReplayEvent_v2, so both versions share the same JSON layout for events.
	/// </summary>
	[JsonName("c")]
	public BaseComponentCallback _replayEventCallback;
	[JsonName("a")]
	public SerializableFloat _eventTime = 0f;
	[JsonName("b")]
	public SerializableFloat _rangedEventEndTime = 0f;
	
	public ReplayEvent_v6() {}
	
	public ReplayEvent_v6(float eventTime, BaseComponentCallback replayEventCallback)
	{
		this.eventTime = eventTime;
		rangedEventEndTime = 0f;
		this.replayEventCallback = replayEventCallback;
	}
	
	// Because we need control over how JSON handles serialization of our
	// SerializableFloats, we don't use correct automatic properties, so 
	// we must ignore these created to use the underlying fields
	[JsonIgnore]
	public SerializableFloat eventTime
	{
		get { return _eventTime; }
		set { _eventTime = value; }
	}

	[JsonIgnore]
	public SerializableFloat rangedEventEndTime
	{
		get { return _rangedEventEndTime; }
		set { _rangedEventEndTime = value; }
	}

	[JsonIgnore]
	public BaseComponentCallback replayEventCallback
	{
		get { return _replayEventCallback; }
		set { _replayEventCallback = value; }
	}
}
