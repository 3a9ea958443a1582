/*
 * Builds and maintains one UI column per gear category, each listing that category's items with
 * how many of each the player holds unequipped. On the first Init it groups every known item by
 * category, sorts each group by rarity, counts the player's guids into those groups, orders the
 * categories by a fixed name list and instantiates a column prefab for each. Later Init calls and
 * the public setCategoryCount only recount. Counts are stored in the GearColumnInfo lists handed
 * to the columns when they were created, and each recount ends by calling updateItemCount on every
 * column, while item clicks in a column go through OnItemClicked to the callback given to Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class EquipmentColumnManager
{
    /// <summary>
    /// Every known item's static properties keyed by guid; Init replaces it on each call, and both
    /// the category grouping and the counting read it.
    /// </summary>
    private Dictionary<string, ItemStaticProperties> allpossibleGear;

    /// <summary>
    /// Gets one new column per category on the first Init, in the comparer's category order; click
    /// handlers, count refreshes and bounces go to every entry.
    /// </summary>
    [SerializeField] List<UIEquipmentColumnClass> equipmentColumns;
    /// <summary>
    /// Instantiated once per category; each copy is parented under equipmentColumnParent and given
    /// equipmentColumnRotation as its local rotation.
    /// </summary>
    [SerializeField] UIEquipmentColumnClass equipmentColumnPrefab;
    [SerializeField] Vector3 equipmentColumnRotation;
    [SerializeField] UIGrid equipmentColumnParent;

    /// <summary>
    /// Set on every Init; receives the clicked item and a callback through which the caller reports
    /// the outcome as an AttemptedEquipOrPurchaseStatus.
    /// </summary>
    private Action<ItemStaticProperties, Action<AttemptedEquipOrPurchaseStatus>> _externalItemClickedCallback;

    /// <summary>
    /// Category name to that category's item entries; null until the first Init, which is how Init
    /// tells a first load from a later refresh.
    /// </summary>
    private Dictionary<string, List<GearColumnInfo>> gearColumns = null; 
    /// <summary>
    /// Columns are only built while gearColumns is null, so items added to allPossibleGearItems
    /// after the first call get no entry or column; later calls only recount.
    /// allPlayerInactiveEquipment holds guids, and each occurrence counts once.
    /// </summary>
    public void Init(List<string> allPlayerInactiveEquipment, Dictionary<string, ItemStaticProperties> allPossibleGearItems, Action<ItemStaticProperties, Action<AttemptedEquipOrPurchaseStatus>> clickedCallback)
    {
        _externalItemClickedCallback = clickedCallback;
        allpossibleGear = allPossibleGearItems;
	
        //on first load, we need to create the columns.
        if(gearColumns == null)
        {
            gearColumns = getGearColumns2(allPlayerInactiveEquipment);
        	
            // SortedList orders the category names with GearColumnComparer; Add throws if two keys
            // compare equal, which happens only when two names lower-case to the same listed
            // category.
            var orderedColumns = new SortedList(new GearColumnComparer());
            foreach(var kvp in gearColumns)
            {
                orderedColumns.Add(kvp.Key, kvp.Value);
            }
        	
            // Iteration follows the sorted order, so columns are created and added under the grid
            // in that order.
            foreach(DictionaryEntry de in orderedColumns)
            {
                List<GearColumnInfo> first3EquipmentColumnItemsOfCategory = de.Value as List<GearColumnInfo>;
                UILog.Log(de.Key + " is the category and value: " + de.Value + " and first item has this many " + (first3EquipmentColumnItemsOfCategory  != null && first3EquipmentColumnItemsOfCategory .Count > 0 && first3EquipmentColumnItemsOfCategory [0] != null ? first3EquipmentColumnItemsOfCategory [0].count + "" : "none"));
                var newColumn = createEquipmentColumn(first3EquipmentColumnItemsOfCategory);
                equipmentColumns.Add(newColumn);
            }
        	
            foreach(UIEquipmentColumnClass column in equipmentColumns)
            {
                column.setOnClicked(OnItemClicked);
            }

            // Needed because the count done inside getGearColumns2 ran before these columns
            // existed.
            UpdateUnequippedCountBasedOnColumnValues();
        }
        //set their count amounts
        else
        {
            setCategoryCount(allPlayerInactiveEquipment, gearColumns);
        }
	
        // Repositioning is deferred one frame through SimpleWaitAFrameThenCallback, after both the
        // build path and the recount path.
        SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() =>
        {
            equipmentColumnParent.Reposition();
        });
    }

    /// <summary>
    /// Asks every column to refresh its shown counts; a null column list is skipped.
    /// </summary>
    private void UpdateUnequippedCountBasedOnColumnValues()
    {
        if (equipmentColumns != null)
        {
            foreach(var equipmentColumn in equipmentColumns)
            {
                equipmentColumn.updateItemCount();
            }
        }
    }

    private void updateItemCount(ItemStaticProperties prop, int count)
    {
        string columnToFind = prop.Equipment.gearCategoryName;

        var correspondingColumn = equipmentColumns.Find(column => column.columnLabel.Equals(columnToFind));
        correspondingColumn.updateItemCount(prop, count);
    }

    /// <summary>
    /// Passes the clicked element's item and its OnFinishedTryingToEquip method to the external
    /// callback, which reports the result back to that same element; with no callback set it only
    /// logs an error.
    /// </summary>
    private void OnItemClicked(UIEquipmentListElement itemClicked)
    {
        UILog.Log("OnItemClicked in equipmentColumnManager " + itemClicked);
        // this will equip the item as well as update the list.
        if (_externalItemClickedCallback != null)
        {
            _externalItemClickedCallback(itemClicked.itemBeingDisplayed, itemClicked.OnFinishedTryingToEquip);
        }
        else
        {
            Error.Log("No external item clicked callback");
        }
    }

    /// <summary>
    /// Outcome reported after a click: whether the item ended up equipped, and, for the two
    /// PURCHASE_SUCCESS values, that a purchase also succeeded.
    /// </summary>
    public enum AttemptedEquipOrPurchaseStatus
    {
        EQUIPPED,
        NOT_EQUIPPED,
        NOT_EQUIPPED_PURCHASE_SUCCESS,
        EQUIPPED_PURCHASE_SUCCESS
    }

    /// <summary>
    /// Expects one category's sorted list; label and list are only set when the list has a non-null
    /// first item, whose category names the column, so an empty list still yields a blank column.
    /// </summary>
    private UIEquipmentColumnClass createEquipmentColumn(List<GearColumnInfo> nextThreeEquipmentItems)
    {
        //create in the center
        var newColumn = UnityEngine.Object.Instantiate(equipmentColumnPrefab) as UIEquipmentColumnClass;

        newColumn.gameObject.transform.parent = equipmentColumnParent.transform;
        if (nextThreeEquipmentItems != null && nextThreeEquipmentItems.Count > 0 && nextThreeEquipmentItems[0] != null)
            newColumn.setEquipmentList(nextThreeEquipmentItems[0].category, nextThreeEquipmentItems);

        // Assigning parent keeps the world transform, so scale, position and rotation are reset in
        // local space afterwards to sit the column at the grid's origin with the configured
        // rotation.
        newColumn.transform.localScale = Vector3.one;
        newColumn.transform.localPosition = Vector3.zero;
        newColumn.transform.localEulerAngles = equipmentColumnRotation;
	
        return newColumn;
    }

    /// <summary>
    /// Groups every entry of allpossibleGear, gear or not, by gearCategoryName into GearColumnInfo
    /// records starting at count 0, sorts each group, then fills the counts from the player's
    /// guids. Needs allpossibleGear set first, as Init does.
    /// </summary>
    private Dictionary<string, List<GearColumnInfo>> getGearColumns2(List<string> userGearListStrings)
    {
        var categoryToGearListMap = new Dictionary<string, List<GearColumnInfo>>();

        //All the stats of the items
        //first we build the gear columns with guids and props.
        foreach(var kvp in allpossibleGear)
        {
            var gearGuid = kvp.Key;
            var gearProp = kvp.Value;
            //get the gear item because we want to know what category it's in
            string category = gearProp.Equipment.gearCategoryName;
            if (!categoryToGearListMap.ContainsKey(category))
            {
                categoryToGearListMap.Add(category, new List<GearColumnInfo>());
            }
		
            var gci = new GearColumnInfo()
            {
                category = category,
                count = 0,
                guid = gearGuid,
                prop = gearProp, 
                rarity = gearProp.itemId.rarity
            };
            categoryToGearListMap[category].Add(gci); //should be assigned
        }
	
        //we sort the columns so that common is at the top
        foreach(var pair in categoryToGearListMap)
        {
            // List.Sort orders each group through GearColumnInfo.CompareTo.
            pair.Value.Sort();
        }

        //then we count the totals of each gear item.
        setCategoryCount(userGearListStrings, categoryToGearListMap);
        return categoryToGearListMap;
    }

    /// <summary>
    /// One item within a category column, with how often its guid appears in the player's list;
    /// rarity is copied from the item's properties when built.
    /// </summary>
    public class GearColumnInfo : IComparable
    {
        public ItemRarity rarity;

        public string guid { get; set; }

        public string category { get; set; }

        public ItemStaticProperties prop { get; set; }

        public int count { get; set; } //count for this particular guid

        /// <summary>
        /// Returns -1 to place this item before the other in List.Sort and 1 to place it after,
        /// never 0. A rare always gives -1, an uncommon gives -1 only against a common, and a
        /// common or any other rarity gives 1; for example an uncommon against a common gives -1,
        /// so the uncommon sorts ahead. A non-GearColumnInfo argument logs an error and gives -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if(obj is GearColumnInfo)
            {
                GearColumnInfo otherGearInfo = obj as GearColumnInfo;
                //this being common, rank lower, greater rank means put ahead in list
                bool shouldPutThisFurther = false;

                var rarityOfOther = otherGearInfo.rarity;
                switch(rarity)
                {
                case ItemRarity.COMMON:  
                    // Two commons in one category are logged as an error but still ordered.
                    if(rarityOfOther == ItemRarity.COMMON) Error.Log("Two commons in the same category : " + guid + " and " + otherGearInfo.guid);
                    break;
                case ItemRarity.UNCOMMON://uncommon is ahead of common
                    if(rarityOfOther == ItemRarity.COMMON)
                    {
                        shouldPutThisFurther = true;
                    }
                    break;
                case ItemRarity.RARE:
                    shouldPutThisFurther = true;
                    break;
                default:
                    break;
                }

                return shouldPutThisFurther ? -1 : 1;
            }
            Error.Log("Gear column is doing something funky");
            return -1;
        }
    }

    /// <summary>
    /// Orders category names by their position in targetOrder, ignoring case.
    /// </summary>
    private class GearColumnComparer : IComparer
    {
        private static List<string> targetOrder;

        static GearColumnComparer()
        {
            targetOrder = new List<string>
            {
                "damage",
                "range",
                "bullet",
                "flame",
                "rocket",
                "laser",
                "blast",
                "scrap",
                "oil",
                "health",
                "splash",
                "cooldown",
                "speed",
                "sight",
            };
        }

        /// <summary>
        /// Names missing from targetOrder go first: an unlisted x gives -1 even against another
        /// unlisted name, and an unlisted y gives 1. Listed names follow their indices, so "range"
        /// (index 1) against "damage" (index 0) gives 1 and damage comes first. Non-string
        /// arguments give 1.
        /// </summary>
        public int Compare(object x, object y)
        {
            if(x is string && y is string)
            {
                var xCategory = (x as string).ToLower();
                var yCategory = (y as string).ToLower();
                var xOrderIndex = targetOrder.IndexOf(xCategory);
                var yOrderIndex = targetOrder.IndexOf(yCategory);
                if(xOrderIndex == -1)
                    return -1;
                if(yOrderIndex == -1)
                    return 1;
                if(xOrderIndex == yOrderIndex)
                    return 0;

                if(xOrderIndex > yOrderIndex)
                    return 1;
                else
                    return -1;
            }
            return 1;
        }

        private int randomOffset()
        {
            return Mathf.RoundToInt(UnityEngine.Random.value *100000);
        }
    }
	
    /// <summary>
    /// Recounts against the groups built by the first Init; before that gearColumns is still null.
    /// </summary>
    public void setCategoryCount(List<string> userGearListStrings)
    {
        setCategoryCount(userGearListStrings, gearColumns);
    }
	
    /// <summary>
    /// Zeroes every count first, so each call recomputes totals rather than adding to earlier ones.
    /// A guid is skipped when unknown, not gear, without a category, or in a category with no
    /// group; otherwise its entry gains 1 per occurrence, so a guid listed three times counts 3.
    /// Ends by refreshing every column.
    /// </summary>
    private void setCategoryCount(List<string> userGearListStrings, Dictionary<string, List<GearColumnInfo>> categoryToGearListMap)
    {
        //clear categories
        foreach (var kvp in categoryToGearListMap)
        {
            foreach (var gearPropInList in kvp.Value)
            {
                gearPropInList.count = 0; //clear it
            }
        }
	
        //count the gear based on guid
        foreach(string guid in userGearListStrings)
        {
            //gets the gear item to get the category
            ItemStaticProperties gearItem;
            if(!allpossibleGear.TryGetValue(guid, out gearItem))
            {
                continue;
            }
            if(!gearItem.Equipment.isGear)
            {
                continue;
            }
            string category = gearItem.Equipment.gearCategoryName;
            if(string.IsNullOrEmpty(category))
                continue;
            if(!categoryToGearListMap.ContainsKey(category))
                continue;
            //for that category, find the gearinfo that contains a propertry with the same guid. count it.
            List<GearColumnInfo> gearColumnList = categoryToGearListMap[category];
            var foundColumnInfo = gearColumnList.Find(info => info.guid.Equals(guid));

            foundColumnInfo.count += 1;
            UILog.Log("gear with name: " + gearItem.itemId.Name + " has this many unequipped: " + foundColumnInfo.count);
        }

        UpdateUnequippedCountBasedOnColumnValues();
    }
	
    private ItemRarity rarityOfProp(ItemStaticProperties prop)
    {
        return prop.itemId.rarity;
		
    }

    /// <summary>
    /// Forwards the item to every column; each column decides how it reacts.
    /// </summary>
    public void BounceGearItem(ItemStaticProperties gearItem)
    {
        foreach(var column in equipmentColumns)
        {
            column.BounceGearItem(gearItem);
        }
    }
}
