/*
 * Checks an item's prerequisites against the current player's holdings and the placed grid
 * objects. Its list methods return the offending items rather than a flag, and the bool helpers
 * only test those lists' counts. Both the incompatible and the missing checks end in
 * getListOfItemsMissingOrExtraItems. That method groups requirement entries by itemId through
 * getCountOfItemsRequired and compares each count with what the player owns. Items are looked up
 * again in Model.dictionaryOfStaticProperties, so every requirement itemId must be a key there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class PlayerItemHelper {

    /// <summary>
    /// True when the player owns at least as many copies of some itemsCanNotExist entry as that
    /// list names.
    /// </summary>
    public static bool HasIncompatibleItems(ItemStaticProperties item) {
        return (GetIncompatibleItems(item).Count > 0);
    }
    public static List<ItemStaticProperties> GetIncompatibleItems(ItemStaticProperties item) {
        // No prerequisites, or no exclusion list, means nothing is incompatible.
        if (item.Prerequisites == null || item.Prerequisites.itemsCanNotExist == null) {
            return new List<ItemStaticProperties>();
        }
        return getListOfItemsMissingOrExtraItems(item.Prerequisites.itemsCanNotExist, true, Model.model.currentPlayer);
    }

    public static bool HasRequiredItems(ItemStaticProperties item, ItemStaticProperties builtBy) {
        return GetMissingItems(item, builtBy).Count == 0;
    }
    /// <summary>
    /// Units and other items use different rules. A unit needs builtBy somewhere in the first
    /// required building's upgrade chain. Any other item needs a matching placed grid object,
    /// either finished or an upgrade of the required item. Contract costs are appended in both
    /// cases.
    /// </summary>
    public static List<ItemStaticProperties> GetMissingItems(ItemStaticProperties item, ItemStaticProperties builtBy) {
        var missing = new List<ItemStaticProperties>();
        if (item.itemTags.HasTag(ItemTags.Unit)) {
            // The early return yields an empty list, so HasRequiredItems reports true here.
            if (builtBy == null) {
                Warning.Log("Tried to build a unit without a building.");
                return missing;
            }
            if (item.Prerequisites.itemsMustExist != null && item.Prerequisites.itemsMustExist.Count > 0) {
                // Only index 0 is checked; other itemsMustExist entries are ignored for units.
                var levelBuilding = item.Prerequisites.itemsMustExist[0];
                var foundBuilding = false;
                // Walks up from the base building through upgradesTo. If Barracks1 upgrades to
                // Barracks2 and builtBy is Barracks2, the match is found on the second step; a
                // null link ends the walk unmatched.
                do {
                    if (levelBuilding == null) {
                        break;
                    }
                    if (builtBy.itemId == levelBuilding.itemId) {
                        foundBuilding = true;
                        break;
                    }
                    levelBuilding = levelBuilding.upgradesTo;
                } while(!foundBuilding);
                if (!foundBuilding) {
                    // The base building of the chain is reported, not the upgrade that would also
                    // have worked.
                    missing.Add(item.Prerequisites.itemsMustExist[0]);
                }
            }
        } else {
            // This only logs; the check below skips the null entry, so nothing is added as
            // missing.
            if (item.Prerequisites.itemsMustExist != null && item.Prerequisites.itemsMustExist.Count > 0 && item.Prerequisites.itemsMustExist[0] == null) {
                Error.Log("null item (" + item.itemId.Name + ")prerequisites -- you likely deleted or moved an item outside of unity ");
            }

            if (item.Prerequisites.itemsMustExist != null && item.Prerequisites.itemsMustExist.Count > 0 && item.Prerequisites.itemsMustExist[0] != null) {
                var requiredParentItem = item.Prerequisites.itemsMustExist[0];
                var contains = false;
                foreach (var placeable in GridSpace.Instance.GridObjects) {
                    var itemInGrid = placeable.me.Properties;
                    // if itemInGrid is an upgrade of what you need, it is good
                    if (itemInGrid.itemId == requiredParentItem.itemId) {
                        // An exact match counts if it has no Buildable component or is not under
                        // construction.
                        var buildable = placeable.gameObject.GetComponent<Buildable>();
                        if (buildable == null || !buildable.IsUnderConstruction()) {
                            contains = true;
                            break;
                        }
                    }
                        // walk up the parent item's upgrade chain; look for a match
                    else if (requiredParentItem.upgradesTo != null) {
                        // An upgrade match counts without any construction check.
                        var parent = requiredParentItem.upgradesTo;
                        do {
                            if (itemInGrid.itemId == parent.itemId) {
                                contains = true;
                                break;
                            }
                            parent = parent.upgradesTo;
                            if (parent == null) {
                                break;
                            }
                        } while(!contains);
                        if (contains) {
                            break;
                        }
                    }
                }
                if (!contains) {
                    missing.Add(requiredParentItem);
                }
            }
        }

        // Adds one entry for each copy of a contract item the player is short.
        missing.AddRange(getListOfItemsMissingOrExtraItems(item.Cost.involvedInContract, false, Model.model.currentPlayer));
        return missing;
    }

    /// <summary>
    /// Returns one entry per unit of shortfall, or with findExtraItems one entry per owned copy
    /// beyond one fewer than required. Negative deltas add nothing.
    /// </summary>
    public static List<ItemStaticProperties> getListOfItemsMissingOrExtraItems(List<ItemStaticProperties> requirements, bool findExtraItems, Player player) {

        if (requirements == null) {
            return new List<ItemStaticProperties>();
        }

        var requirementsDictionary = getCountOfItemsRequired(requirements);
        var returnThese = new List<ItemStaticProperties>();

        foreach (var kvp in requirementsDictionary) {
            var numberOfItemsNeeded = kvp.Value;
            var itemID = kvp.Key;
            var rawItem = Model.dictionaryOfStaticProperties[itemID];

            var numberOfItemsPlayerHas = player.GetCountOfItemPlayerOwns(rawItem);
            var itemDelta = 0;

            if (findExtraItems) {
                // Requirement lists X once: owning 0 gives 0-1+1=0 entries, owning 1 gives 1, and
                // owning 2 gives 2.
                itemDelta = numberOfItemsPlayerHas - numberOfItemsNeeded + 1;
            } else {
                // Needing 3 while owning 1 gives 2 entries; owning 4 gives -1, so the loop adds
                // none.
                itemDelta = numberOfItemsNeeded - numberOfItemsPlayerHas;
            }
            for (var i = 0; i < itemDelta; i++) {
                returnThese.Add(Model.dictionaryOfStaticProperties[itemID]);
            }
        }
        return returnThese;
    }

    /// <summary>
    /// Null entries are logged and skipped, so they never count toward a requirement.
    /// </summary>
    private static Dictionary<string, int> getCountOfItemsRequired(List<ItemStaticProperties> requirements) {

        if (requirements == null) {
            return new Dictionary<string, int>();
        }
        var requirementsDictionary = new Dictionary<string, int>();
        foreach (var cost in requirements) {
            if (cost == null) {
                Spam.Log("have an empty requirement");
                continue;
            }
            if (!requirementsDictionary.ContainsKey(cost.itemId)) {
                requirementsDictionary.Add(cost.itemId, 0);
            }
            requirementsDictionary[cost.itemId]++;
        }
        return requirementsDictionary;
    }

}
