using System.ComponentModel;
using JsonFx.Json;
using System;

//WARNING DO NOT CHANGE VARIABLES USING ANY ATTRIBUTE NOTATION AFTER ANY GAME HAS BEEN RELEASED
//IF YOU WANT TO ADD A NEW VARIABLE PUBLIC VARIABLE TO THIS CLASS, MAKE SURE IT HAS A DEFAULT VALUE SETUP, AND USE A DEFAULTVALUE ATTRIBUTE FOR THAT VARIABLE
//OTHERWISE IF THE ABOVE IS NOT FOLLOWED THIS CLASS WILL NOT DESERIALIZE PROPERLY!


[System.Serializable]
public class SerializedItemInstance
{
    /// <summary>
    /// Only this field has no DefaultValue attribute, so it is always written out.
    /// </summary>
    public string itemTypeIDString;

    [DefaultValue(false)]
    public bool mirrored;

    [DefaultValue((string)null)]
    public ContractInstance generatorContract;

    [DefaultValue((string)null)]
    public ContractInstance buildingContract;

    /// <summary>
    /// Short JSON names keep save data small. Renaming "q" or "i" would stop older saves from
    /// loading these values.
    /// </summary>
    [DefaultValue(false)]
    [JsonName("q")]
    public bool hasBeenBuilt;

    public GridIndex gridIndex = new GridIndex();

    [DefaultValue((string)null)]
    public string[] unitQueue;

    [DefaultValue((string)null)]
    public ContractInstance currentUnitQueueContract;

    [DefaultValue(false)]
    public bool needsRepair;

    [DefaultValue((string)null)]
    public SerializableLong timeDisabled;

    /// <summary>
    /// The field itself is not written to JSON. It is saved through itemReplayID2 under the name
    /// "i".
    /// </summary>
    [JsonIgnore]
    public int itemReplayID = -1;

    /// <summary>
    /// A wrapper property so the replay id is serialized under a short name with a default of -1. A
    /// value of -1 means no id.
    /// </summary>
    [JsonName("i")]
    [DefaultValue(-1)]
    public int itemReplayID2
    {
        get { return itemReplayID; }
        set { itemReplayID = value; }
    }
}
