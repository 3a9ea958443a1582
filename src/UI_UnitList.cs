/*
 * Fills a grid with unit entries. It reuses item objects that already exist and instantiates more
 * from a prefab only when the list is longer. Every item is reset first, so entries left without
 * data stay hidden. Clicks on items are forwarded through ListItemClicked, and the grid is
 * repositioned one frame later.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_UnitList : MonoBehaviour
{
	[HideInInspector]
	public List<UI_UnitListItem> listItems;
	public GameObject listItemPrefab;
	public UIGrid listItemParent;
	public System.Action<UI_UnitListItem> ListItemClicked;
	
	public void Init(List<ItemStaticProperties> unitList)
	{
		if(listItems == null)
		{
			listItems = new List<UI_UnitListItem>();
		}
		
		// Reset clears the data on every existing item, so any surplus items from a longer earlier
		// list stay hidden after Show is called.
		Reset();
		
		int itemsToPage = listItems.Count;
		int unitsToShow = unitList.Count;
		
		if(!MissionSystem.isTutorialComplete)
		{
			// Until the tutorial is complete, at most 4 units are shown.
			unitsToShow = Mathf.Min(unitsToShow, 4);
		}
		
		for(int i = 0; i < unitsToShow; i++)
		{
			// For example, with 3 existing items and 5 units, items 0–2 are reused and items 3 and
			// 4 are created. Creation appends to listItems, so index i still lines up.
			if(i < itemsToPage)
			{
				listItems[i].Init(unitList[i], i);
			}
			else
			{
				CreateListItem(unitList[i], i);
			}
			
			listItems[i].Clicked = OnListItemClicked;
		}
		
		foreach(UI_UnitListItem item in listItems)
		{
			// Show(true) only activates items that received data, so cleared items remain
			// inactive.
			item.Show(true);
		}
		
		// This logs the full list count, which may be more than the number shown before the
		// tutorial is complete.
		Spam.Log("Showing " + unitList.Count + " items in unit list");
		
		// fix for unit lists in armory
		SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(listItemParent.Reposition);
	}
	
	public void Reset()
	{
		foreach(UI_UnitListItem item in listItems)
		{
			item.Clicked = null;
			item.Reset();
		}
	}
	
	private void CreateListItem(ItemStaticProperties unitProps, int listIndex)
	{
		GameObject itemGO = Object.Instantiate(listItemPrefab) as GameObject;
		D.assert(itemGO != null);
		D.assert(listItemParent != null);
		
		itemGO.transform.parent = listItemParent.transform;
		itemGO.transform.localPosition = Vector3.zero;
		// The prefab's scale and rotation are copied so that parenting under the grid keeps the
		// prefab's own local transform.
		itemGO.transform.localScale = listItemPrefab.transform.localScale;
		itemGO.transform.localRotation = listItemPrefab.transform.localRotation;
		
		UI_UnitListItem itemCMP = itemGO.GetComponent<UI_UnitListItem>();
		itemCMP.Init(unitProps, listIndex);
		listItems.Add(itemCMP);
	}
	
	private void OnListItemClicked(UI_UnitListItem item)
	{
		if(ListItemClicked != null)
		{
			ListItemClicked(item);
		}
	}
}
