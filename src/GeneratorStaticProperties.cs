using UnityEngine;

[System.Serializable]
public class GeneratorStaticProperties {
    [BalancedCondition]
    public bool isGenerator;

    [Balanced("Contract")]
    public ContractStaticProperties toGenerate; // right now there is 1 or 0 resource types, but there could be more in the future.

    [Balanced("CapScrap")]
    public int scrapCapacity = 0;

    [Balanced("CapOil")]
    public int oilCapacity = 0;

    [Balanced("CapEnergy")]
    public int energyCapacity = 0;

    [Balanced("CapStage")]
    public int stagingCapactiy;
}
