/*
 * Rewrites a player's saved items using the table's source-to-target item pairs. It first builds a
 * lookup from source to target. It then moves unit counts and active and inactive equipment to
 * their targets, and then translates placed item instances. Removals and additions are queued, so
 * the instance list isn't changed while it is enumerated. Queued additions are applied last, and
 * only for names found in props.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System;


public class ItemTranslationTableHelper
{
    public void translateItems(Player player, Dictionary<string, ItemStaticProperties> props, ItemTranslationTable table)
    {
        if (player == null || (props == null) || (table == null)) return;

			//create a converter
		Dictionary<string,string> m_sourceToTarget = new Dictionary<string, string>();
		foreach( var item in table.list)
		{
			if(string.IsNullOrEmpty(item.sourceItemType))
				continue;
			// A repeated source keeps its first target in this lookup, but the unit and equipment
			// pass below still visits every table row.
			if( m_sourceToTarget.ContainsKey(item.sourceItemType))
			{
				Error.Log("Double added a source item type to translate");
			}
			else
			{
				m_sourceToTarget.Add(item.sourceItemType,item.targetItemType);
			}

		}

		List<SerializedItemInstance> removeAfterEval = new List<SerializedItemInstance>();
		List<string> addAfterEval = new List<string>();

			//translate units and equipment
		foreach( var item in table.list)
		{
			if(item == null || string.IsNullOrEmpty(item.sourceItemType))
				continue;

			string source = item.sourceItemType;
			string target = item.targetItemType;
			// An empty or unknown target leaves targetProps null, so the source is removed and
			// nothing replaces it.
			ItemStaticProperties targetProps = (!string.IsNullOrEmpty(target) && props.ContainsKey(target)) ? props[target] : null;

			// A unit count moves to the target, added to any the player already has, only when the
			// target is tagged Unit. Any other valid target is added as an item instead, and the
			// count is lost.
			if(player.availableUnits.ContainsKey(source))
			{
				SerializableInt value = player.availableUnits[source];
				player.availableUnits.Remove(source);
				if(targetProps != null)
				{
					if(Util.HasTag(targetProps.itemTags,ItemTags.Unit)){
						player.AddAvailableUnits( targetProps, value);
					}
					else
					{
						addAfterEval.Add( target );
					}
				}
			}
			while(player.activeEquipment.Contains(source))
			{
				// Each pass removes one copy of the source, so a list holding three copies loops
				// three times.
				LimitPerFrameUsage.nameToLimiterMap["activeEquipmentTranslation"].inifiteRecursionCheck(900);
				player.activeEquipment.Remove(source);
				if(targetProps != null)
				{
					if(targetProps.Equipment.isEquipment){
						player.activeEquipment.Add( target );
					}
					else
					{
						// A target that isn't equipment is granted as a contract reward instead,
						// once for each removed copy.
						player.GiveContractReward( targetProps, targetProps.Reward, 1, false);
					}
				}
			}
			while(player.inactiveEquipment.Contains(source))
			{
				LimitPerFrameUsage.nameToLimiterMap["inactiveEquipmentTranslation"].inifiteRecursionCheck(900);
				player.inactiveEquipment.Remove(source);
				if(targetProps != null)
				{
					if(targetProps.Equipment.isEquipment){
						player.inactiveEquipment.Add( target );
					}
					else
					{
						player.GiveContractReward( targetProps, targetProps.Reward, 1, false);
					}
				}
			}
		}

			//translate buildings in place where possible, otherwise remove them and add the targets
		foreach(SerializedItemInstance item in player.itemInstances)
		{
			if(m_sourceToTarget.ContainsKey(item.itemTypeIDString))
			{
				string target = m_sourceToTarget[item.itemTypeIDString];
				ItemStaticProperties sourceProps = (!string.IsNullOrEmpty(item.itemTypeIDString) && props.ContainsKey(item.itemTypeIDString)) ? props[item.itemTypeIDString] : null;
				// An empty target deletes the instance. A buildable source keeps its placement and
				// only changes type. In every other case the instance is deleted and the target is
				// queued to be added as a new item.
				if(string.IsNullOrEmpty(target))
				{
					removeAfterEval.Add(item);
					Warning.Log("Only removing building :  " + item.itemTypeIDString);
				}
				else if(sourceProps != null && sourceProps.Buildable.IsBuildable)
				{
					item.itemTypeIDString = target;
					Warning.Log("Translating building : " + item.itemTypeIDString + " to item type:" + target);
				}
				else
				{
					removeAfterEval.Add(item);
					addAfterEval.Add( target );
				}
			}
		}
		// Removal waits until here because changing itemInstances inside the foreach above would
		// throw.
		foreach(SerializedItemInstance item in removeAfterEval)
		{
			player.itemInstances.Remove(item);
		}
		foreach( string itemName in addAfterEval)
		{
			if(props.ContainsKey(itemName))
			{
				player.AddItem(props[itemName]);
			}
			else
			{
				Error.Log("Tried to add an invalid item to a player " + itemName);
			}
		}
    }
}
