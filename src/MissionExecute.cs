/// <summary>
/// Mission execute.
/// </summary>
[System.Serializable]
public class MissionExecute
{
    /// <summary>
    /// Unity saves enum fields as their integer value, so inserting or reordering commands changes
    /// what every stored step does; new commands belong at the end.
    /// </summary>
    public enum Command
    {
        FocusOnBuilding,
		DestroyBuilding,
        RefillResourceGenerators,
        GoToPage,
        HideFog,
        DeployAllUnits,
        SelectBuilding,
        SetSpawnPoint,
        DisableNPC,
        GiveScrap,
        BounceStoreItem,
        DisableStoreItem,
        HideArrow,
        ShowArrow,
        DisableStagingButtons,
        EnableStagingButtons,
        EnableGearButton,
        EnableSpyButton,
        BounceGearItem,
        ScrollGearToPos,
        FocusOnPosition
    }
	
    /// <summary>
    /// Picks the action; the fields below are inputs that only some commands read, and the rest
    /// keep their defaults.
    /// </summary>
    public Command command;
    public float delay = 0;
    public ItemStaticProperties item;
    public FlurryEvent.PageType page;
    public UnityEngine.Vector3 spawnPos;
    public int npc_id;
    public int scrapGoal;
	public int scrapBonus;
}
