/// <summary>
/// Lists the kinds of mission.
/// </summary>
public enum MissionType
{
    Undefined,
    Tutorial,
    Quick,
    Normal,
    Long,
    Persistent,
    Achievement,
    Hint
}
