/*
 * Fills a reusable list of player rows from either user entries or attack records. Each Init
 * unhooks all existing rows through ResetList and refills rows in order, creating new ones from
 * the prefab only when the list has grown. It then rehooks clicks for the rows in use and hides
 * the rest. Row clicks are forwarded through ListItemClicked, and the grid is repositioned one
 * frame later.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UI_PlayerList : MonoBehaviour
{
    public GameObject playerListItemPrefab;
    public UIGrid listItemParent;
    
    public Action<UI_PlayerListItem> ListItemClicked;
    
    List<UI_PlayerListItem> listItems;
    
    public void Init(List<ServerUserListItem> playerList, bool isFriendly = false)
    {
        if (listItems == null)
        {
            listItems = new List<UI_PlayerListItem>();
        }
        // Unsubscribing first keeps each reused row from calling OnListItemClicked twice once it
        // is subscribed again below.
        ResetList();
        
        int numListItems = listItems.Count;
        
        PictureUrlManager pm = PictureUrlManager.GetInstance();
        for (int i = 0; i < playerList.Count; i++)
        {
            pm.onPictureUrlEncountered(playerList[i].pictureUrl);
            // Example: with 3 existing rows and 5 players, rows 0-2 are reinitialized and rows 3
            // and 4 are created. Each new row is appended at index i, so listItems[i] below is the
            // row just made.
            if (i < numListItems)
            {
                listItems[i].Init(playerList[i], isFriendly);
            }
            else
            {
                CreateListItem(playerList[i], isFriendly);
            }
            listItems[i].Clicked += OnListItemClicked;
        }
        
        // Entries left over from a longer earlier list are hidden, so after filling 3 where
        // 5 existed, entries 4 and 5 are not shown.
        for (int i = 0; i < listItems.Count; i++)
        {
            listItems[i].Show(i < playerList.Count);
        }

        // Reposition runs on the next frame through SimpleWaitAFrameThenCallback, after this
        // call's rows have been created and shown.
        SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback( listItemParent.Reposition );
    }

    /// <summary>
    /// Uses the same reuse, rehook and hide steps as the user-list Init, but fills rows from attack
    /// records and reports no picture URLs.
    /// </summary>
    public void Init(List<ServerAttackObject> attackList)
    {
        if (listItems == null)
        {
            listItems = new List<UI_PlayerListItem>();
        }
        ResetList();

        int numListItems = listItems.Count;
            
        for (int i = 0; i < attackList.Count; i++)
        {
            if (i < numListItems)
            {
                listItems[i].Init(attackList[i]);
            }
            else
            {
                CreateListItem(attackList[i]);
            }
            listItems[i].Clicked += OnListItemClicked;
        }
        
        for (int i = 0; i < listItems.Count; i++)
        {
            listItems[i].Show(i < attackList.Count);
        }

        SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback( listItemParent.Reposition );
    }      
    
    public void ResetList()
    {
        if (listItems == null)
        {
            return;
        }
        foreach(UI_PlayerListItem _item in listItems)
        {
            _item.Clicked -= OnListItemClicked;
            _item.ResetList();
        }
    }
    
    private void CreateListItem(ServerUserListItem playerInfo, bool isFriendly = false)
    {
        GameObject itemGO = Instantiate(playerListItemPrefab) as GameObject;
        D.assert(itemGO != null);
        D.assert(listItemParent != null);
        // Setting parent keeps the world transform, so the local position, scale and rotation are
        // reset afterwards. This places the row at the grid origin with the prefab's own scale and
        // rotation.
        itemGO.transform.parent = listItemParent.transform;
        itemGO.transform.localPosition = Vector3.zero;
		itemGO.transform.localScale = playerListItemPrefab.transform.localScale;
		itemGO.transform.localRotation = playerListItemPrefab.transform.localRotation;
        
        // set fields from playerInfo
        UI_PlayerListItem item = itemGO.GetComponent<UI_PlayerListItem>();
        item.Init(playerInfo, isFriendly);
        listItems.Add(item);
    }

    private void CreateListItem(ServerAttackObject attackInfo)
    {
        GameObject itemGO = Instantiate(playerListItemPrefab) as GameObject;
        D.assert(itemGO != null);
        D.assert(listItemParent != null);
        itemGO.transform.parent = listItemParent.transform;
        itemGO.transform.localPosition = Vector3.zero;
        itemGO.transform.localScale = playerListItemPrefab.transform.localScale;
        itemGO.transform.localRotation = playerListItemPrefab.transform.localRotation;
        
        // set fields from attackInfo
        UI_PlayerListItem item = itemGO.GetComponent<UI_PlayerListItem>();
        item.Init(attackInfo);
        listItems.Add(item);
    }
    
    private void OnListItemClicked(UI_PlayerListItem item)
    {
        if (ListItemClicked != null)
        {
            ListItemClicked(item);
        }
    }

    public void BadgeFirstListItem()
    {
        // Requires an earlier Init that left at least one row; otherwise listItems is null or
        // empty and this throws.
        listItems[0].EnableBadge(true);
    }
}
