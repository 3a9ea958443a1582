/// <summary>
/// One recorded call of a component function, at a time on the tape (or over a range of time).
/// </summary>
public interface ReplayEvent
{
    SerializableFloat eventTime { get; }
    SerializableFloat rangedEventEndTime { get; set; }
    BaseComponentCallback replayEventCallback { get; }
}
