/*
 * Picks one loot entry by weighted random draw and returns its item.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LootTable {
    public List<LootTableItem> items = new List<LootTableItem>();
    public int numberOfItemsToReward = 1;

    /// <summary>
    /// Get an item from the loottable randomly weighted by each items weight.
    /// </summary>
    public ItemStaticProperties GetItem() {
        int totalWeight = 0;
        foreach (LootTableItem item in items) {
            totalWeight += item.weight;
        }
        
        // Unity's integer Range excludes the upper bound: with weights 1 and 3, a draw of 0 picks
        // the first entry and a draw of 1 to 3 picks the second.
        var randomWeight = UnityEngine.Random.Range(0, totalWeight);

        int currentWeight = 0;
        for (int i = 0; i < items.Count; i++) {
            currentWeight += items[i].weight;
            if (randomWeight < currentWeight) {
                return items[i].Get();
            }
        }
        
        // Reached when there are no items or every weight is zero.
        return null;
    }
}
