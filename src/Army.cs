using System;
using System.Collections.Generic;

/// <summary>
/// One side of a battle: the items fighting for it, looked up by what kind of target they are.
/// </summary>
public class Army
{
    public enum ItemType
    {
        None,
        Building,
        Wall,
        Turret,
        GroundTroop,
        Vehicle,
        Aircraft,
        GuardGroundTroop,
        GuardVehicle,
        GuardAircraft
    }

    public ArmyName Name { get; private set; }
    public List<ItemInstance> Items = new List<ItemInstance>();

    public event Action<ItemInstance> ItemKilled;
    public event Action<ItemInstance> TargetChanged;

    public Army(ArmyName name)
    {
        Name = name;
    }

    /// <summary>
    /// Units defending a base are guards; everything else is told apart by its tags.
    /// </summary>
    public static ItemType GetItemType(ItemInstance item)
    {
        ItemTags tags = item.Properties.itemTags;
        if (tags.HasTag(ItemTags.Turret))
            return ItemType.Turret;
        if (tags.HasTag(ItemTags.Wall))
            return ItemType.Wall;
        if (!tags.HasTag(ItemTags.Unit))
            return ItemType.Building;

        bool guard = item.Army != null && item.Army.Name == ArmyName.Defenders;
        if (tags.HasTag(ItemTags.Aircraft))
            return guard ? ItemType.GuardAircraft : ItemType.Aircraft;
        if (tags.HasTag(ItemTags.Vehicle))
            return guard ? ItemType.GuardVehicle : ItemType.Vehicle;
        return guard ? ItemType.GuardGroundTroop : ItemType.GroundTroop;
    }

    public List<ItemInstance> GetItemsOfType(ItemType type)
    {
        return Items.FindAll(item => item != null && GetItemType(item) == type);
    }

    public void KillItem(ItemInstance item)
    {
        if (Items.Remove(item) && ItemKilled != null)
        {
            ItemKilled(item);
        }
    }
}
