/*
 * Resolves one loot entry to an item: either a fixed item, or a random one among all static item
 * definitions matching its tags and rarity, with that matching list built once per instance and
 * then reused.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LootTableItem {
    [Serializable]
    public enum LootTableItemType {
        RandomItemByTag,
        SingleItem
    }
    public LootTableItemType itemType;
    public ItemTags tags = ItemTags.Equipment;
    public ItemRarity rarity;
    public ItemStaticProperties singleItem;
    public int weight = 1;

    /// <summary>
    /// Not serialized, so it starts null after loading and is rebuilt on the first Get call.
    /// </summary>
    [NonSerialized]
    private List<ItemStaticProperties> cachedItemsWithTagAndRarity;
    
    public ItemStaticProperties Get() {
        if (itemType == LootTableItemType.RandomItemByTag) {
            if (cachedItemsWithTagAndRarity == null) {
                cachedItemsWithTagAndRarity = new List<ItemStaticProperties>();
                foreach (ItemStaticProperties itemStaticProperties in Model.listOfStaticProperties) {
                    if (Util.HasTag(tags, itemStaticProperties.itemTags) && itemStaticProperties.itemId.rarity == rarity) {
                        cachedItemsWithTagAndRarity.Add(itemStaticProperties);
                    }
                }
            }

            // Once this cache exists, later changes to the tags, the rarity or the static list are
            // not seen.
            return Util.RandomObject(cachedItemsWithTagAndRarity);
        }
        else if (itemType == LootTableItemType.SingleItem) {
            return singleItem;
        }
        Error.Log("Tried to get a loot table item using an unsupported type");
        return null;
    }
}
