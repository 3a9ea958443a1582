using System;
using UnityEngine;

/// <summary>
/// One kind of item (building, unit, equipment, pack ...): its identity and tags, what it costs and
/// needs, and the blocks that switch on and tune each component of its ItemInstances.
/// </summary>
public class ItemStaticProperties : ScriptableObject
{
	/// <summary>
	/// Debug: every purchase check passes (embargoes excepted) and nothing is charged.
	/// </summary>
	public static bool overrideRequirements = false;
	public static bool accelerateGenerators = false;

	public ConfigurationDefinition itemId = new ConfigurationDefinition();
	public ItemTags itemTags;

	public ItemStaticProperties upgradesTo;
	public int upgradeVersionNumber = 1;

	public bool isMobile;
	public bool isPlaceable;

	public PurchaseRequirementsProperties Prerequisites = new PurchaseRequirementsProperties();
	public ContractStaticProperties Cost = new ContractStaticProperties();
	public ContractStaticProperties Reward = new ContractStaticProperties();
	public ContractStaticProperties EquipmentSale = new ContractStaticProperties();

	public AttackerStaticProperties Attacker = new AttackerStaticProperties();
	public MortalStaticProperties Mortal = new MortalStaticProperties();
	public MobileStaticProperties Mobile = new MobileStaticProperties();
	public PlaceableStaticProperties Placeable = new PlaceableStaticProperties();
	public BuildableStaticProperties Buildable = new BuildableStaticProperties();
	public AutonomousStaticProperties Autonomous = new AutonomousStaticProperties();
	public GeneratorStaticProperties Generator = new GeneratorStaticProperties();
	public ScrappableStaticProperties Scrappable = new ScrappableStaticProperties();
	public ShoppableStaticProperties Shoppable = new ShoppableStaticProperties();
	public InspectableStaticProperties Inspectable = new InspectableStaticProperties();
	public MapDisplayableStaticProperties MapDisplayable = new MapDisplayableStaticProperties();
	public EffectsStaticProperties Effects = new EffectsStaticProperties();
	public EquipmentStaticProperties Equipment = new EquipmentStaticProperties();

	/// <summary>
	/// Everything the current player lacks to buy item. builtBy is the building that trains the unit,
	/// or the building being upgraded into item; an upgrade needs only the extra power.
	/// </summary>
	public static PurchaseStatus checkPurchaseRequirements(ItemStaticProperties item, ItemStaticProperties builtBy)
	{
		PurchaseStatus status = PurchaseStatus.Ok;
		EmbargoDate embargo = item.Prerequisites.embargoDate;
		if (embargo != null && embargo.Month > 0 && embargo.Day > 0 &&
			DateTime.UtcNow < new DateTime(2012 + embargo.YearOffsetFrom2012, embargo.Month, embargo.Day, embargo.Hour, 0, 0, DateTimeKind.Utc))
		{
			status |= PurchaseStatus.Embargoed;
		}
		if (overrideRequirements)
		{
			return status;
		}

		Player player = Model.model.currentPlayer;
		if (item.Prerequisites.levelRequirement > player.level)
		{
			status |= PurchaseStatus.NotEnoughLevel;
		}
		if (!PlayerItemHelper.HasRequiredItems(item, builtBy) || PlayerItemHelper.HasIncompatibleItems(item) ||
			(item.Prerequisites.maxCanExist > 0 && player.GetCountOfItemPlayerOwns(item) >= item.Prerequisites.maxCanExist))
		{
			status |= PurchaseStatus.MissingItem;
		}
		if (player.scrap < item.Cost.scrap)
		{
			status |= PurchaseStatus.NotEnoughScrap;
		}
		if (player.oil < item.Cost.oil)
		{
			status |= PurchaseStatus.NotEnoughOil;
		}
		if (player.cashMoney < item.Cost.cashMoney)
		{
			status |= PurchaseStatus.NotEnoughCashMoney;
		}
		int energy = item.Cost.energy - (builtBy != null && builtBy.upgradesTo == item ? builtBy.Cost.energy : 0);
		if (energy > 0 && player.availableEnergy < energy)
		{
			status |= PurchaseStatus.NotEnoughEnergy;
		}
		return status;
	}

	/// <summary>
	/// Takes the scrap, oil and blood money cost from the current player when the purchase is allowed.
	/// Giving what was bought is up to the caller; power in use follows the player's items.
	/// </summary>
	public static PurchaseStatus buyItem(ItemStaticProperties item, ItemStaticProperties builtBy = null)
	{
		PurchaseStatus status = checkPurchaseRequirements(item, builtBy);
		if (status == PurchaseStatus.Ok && !overrideRequirements)
		{
			Player player = Model.model.currentPlayer;
			player.scrap -= item.Cost.scrap;
			player.oil -= item.Cost.oil;
			player.cashMoney -= item.Cost.cashMoney;
		}
		return status;
	}
}
