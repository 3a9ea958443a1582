using System;
using System.Collections.Generic;

[Serializable]
public class ContractStaticProperties
{
	[Balanced("Scrap")]
	public int scrap;
	
	[Balanced("Oil")]
	public int oil;
	
	[Balanced("Cash")]
	public int cashMoney;
	
	[Balanced("Power")]
	public int energy;
	
	[Balanced("XP")]
	public int xp;
	
	[Balanced("Staging")]
	public int stagingSlots;
	
	
	
	/// <summary>
	/// Rarities of items that the contract may hand out at random.
	/// </summary>
	public List<ItemRarity> randomItemsOfGivenRarity; //possible contracts, e.g random enemy spawn but no other resources, spawn only epic and rare items
	
	public List<ItemStaticProperties> involvedInContract; //a list of all static properties for all item involved in the contract, bt creation or destruction.
	//e.g buildings when building (1 place to deduct charges)
	
	public LootTable lootTable;  //e.g contract 0 is woodbox, contract 1 key and so on
	
	/// <summary>
	/// Drop chance for loot, defaulting to 100.
	/// </summary>
	public int itemDropProbability = 100;
	
	[Balanced("Seconds")]
	public int secondsToComplete;
	
	public enum ResourceUsageType
	{
		AT_BEGINNING,
		AT_END,
	}
	
	/// <summary>
	/// Decides whether the contract's resources are taken when it starts or when it ends.
	/// </summary>
	public ResourceUsageType howResourcesAreConsumed;
	
	public static bool canStartGenerationContract(ContractStaticProperties contractDefinition)
	{
		return true;
	}
}
