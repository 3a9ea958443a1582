/*
 * Asset that configures one shop's item list, with tag filtering, a sort order and a store type.
 * Alphabetical is the only sort order defined.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ShopPlacementConfiguration : ScriptableObject
{
    public string shopName = string.Empty;
    public List<ItemStaticProperties> itemsToPlace = new List<ItemStaticProperties>();
    public ItemTags itemTagsSupported;
    public enum SortOrder
    {
        BY_ALPHA_ORDER,

    };

    public bool onlyShowSupportedItems = true;

    public SortOrder wayToSortItems;

    public FlurryEvent.StoreType storeType;

}
