/*
 * Holds one item's saved properties with its position and rotation as a replay record, serialized
 * by JsonFx under one-letter keys.
 */
using JsonFx.Json;

/// <summary>
/// Replay item instance.
/// </summary>
public class ReplayItemInstance
{
    /// <summary>
    /// The key letters are the stored names, so changing one stops existing replay JSON from
    /// filling that field.
    /// </summary>
    [JsonName("b")]
    public SerializableVector3 itemInstancePosition;

    [JsonName("a")]
    public SerializedItemInstance itemInstanceProperties; // we use a reference stored in the Model

    [JsonName("c")]
    public SerializableQuaternion itemInstanceRotation;

    public ReplayItemInstance()
    {
    }

    public ReplayItemInstance(SerializedItemInstance itemInstanceProperties, SerializableVector3 itemInstancePosition, SerializableQuaternion itemInstanceRotation)
    {
        this.itemInstanceProperties = itemInstanceProperties;
        this.itemInstancePosition = itemInstancePosition;
        this.itemInstanceRotation = itemInstanceRotation;
    }
}
