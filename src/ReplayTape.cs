using System;
using System.Collections.Generic;

/// <summary>
/// A recorded battle: the defender's base, the units to spawn and each item's events over time.
/// ReplayTape_v2 and ReplayTape_v6 are its stored formats.
/// </summary>
public interface ReplayTape
{
    float tapeLength { get; set; }
    float playbackHead { get; set; }
    int replayTapeItemsCount { get; }
    ReplayTapeItem GetReplayTapeItemAtIndex(int index);
    List<SerializedItemInstance> defenderItemInstances { get; }
    TileTerrain.GenerationParameters terrainGeneration { get; set; }
    List<ReplayItemInstance> unitsToSpawn { get; }
    List<string> defenderEquipment { get; set; }
    List<string> invaderEquipment { get; set; }
    long attackerID { get; set; }
    ReplayEvent NewReplayEvent(float eventTime, BaseComponentCallback replayEventCallback);
    void ClearAllEvents();
    void RecordEvent(ReplayEvent replayEvent, int itemReplayID);
    bool GetLastEvent(out ReplayEvent replayEvent, int itemReplayID, Type ofType = null);
    Dictionary<int, List<ReplayEvent>> AdvancePlaybackHead(float newTime);
    bool IsDonePlaying();
    void OnEjectTape();
    void printStats();
}
