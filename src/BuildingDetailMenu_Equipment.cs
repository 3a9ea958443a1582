/*
 * Equipment page for a building: unequipped gear is listed in a scrolling unit list and equipped
 * gear in slots, and the player can equip, unequip and sell. OnShow copies the player's active and
 * inactive equipment into two private lists that act as the working state. Each change edits these
 * lists, redraws both views and writes them back to the player through
 * syncPlayerWithOurInternalEquippedUnequippedList. The selection is an index plus a flag telling
 * which list it indexes. OnHide syncs once more and drops the working lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingDetailMenu_Equipment : MenuPage
{

    public ItemDetailPanel itemDetailPanel;
    public UnityEngine.GameObject dragArea;
    public UI_UnitList unitList;
    public UI_EquipmentSlots equipmentSlots;
    public UIBasicButton sellButton;

    public UILabel buildingLevelLabel;
    public UILabel buildingNameLabel;

    private BuildingDetailMenuController controller;
    /// <summary>
    /// True when the selection is an equipped slot, false when it is a unit-list row; it decides
    /// which working list currentlySelectedEquipmentIndex indexes.
    /// </summary>
    private bool activeEquipmentSelected = false;

    private int currentlySelectedEquipmentIndex = -1;

    /// <summary>
    /// Working lists filled in OnShow and nulled in OnHide; null means nothing is loaded and
    /// nothing gets synced.
    /// </summary>
    private List<ItemStaticProperties> _unequippedBaseEqupment;
    private List<ItemStaticProperties> _equippedBaseEquipment;

    private int numUnlockedSlots
    {
        get
        {
            return (player.levelObject.maxEquipment);
        }
    }

    private int numAvailableSlots
    {
        get
        {
            return (numUnlockedSlots - player.activeEquipment.Count);
        }
    }

    private Player player
    {
        get
        {
            // Returns null when the model is not available; the callers here use it without a
            // check, so the page needs a loaded model.
            if (Model.modelIsAvailable)
            {
                   return Model.model.currentPlayer;
            }
                return null;
        }
    }

	public override void Show(bool show)
	{
		base.Show(show);
		if (show)
		{
			OnShow();
		}
		else
		{
			OnHide();
		}
	}

    private void OnShow()
	{
		if (controller == null)
		{
			controller = menuController as BuildingDetailMenuController;
		}
		
        controller.backgroundFullscreen.SetActive(true);
		// This reset runs only if the drag area is already active; RefreshInactiveEquipment resets
		// it again after activating it.
		if (dragArea.activeInHierarchy)
		{
        	dragArea.GetComponentInChildren<UIDraggablePanel>().ResetPosition();
		}
		
        buildingNameLabel.text = controller.buildingInstance.Properties.itemId.Name;
        buildingLevelLabel.text = "v" + controller.buildingInstance.Properties.upgradeVersionNumber;

        itemDetailPanel.Equip = OnEquip;
        itemDetailPanel.Unequip = OnUnequip;

        sellButton.Clicked = OnSellButtonClicked;
		
		_unequippedBaseEqupment = null;
		_equippedBaseEquipment = null;
		// The working lists hold static properties, while the player stores ids.
		_unequippedBaseEqupment = Util.baseEquipmentFromPropList(player.inactiveEquipment);
		_equippedBaseEquipment = Util.baseEquipmentFromPropList(player.activeEquipment);
		
		
        SetUpActiveEquipment();
        SetUpInactiveEquipment();
        // Prefer the first unequipped row; if the list is empty or that row holds no data, fall
        // back to slot 0, which selects nothing when the slot is empty and only shows a
        // notification when it is locked.
        if (( unitList.listItems.Count>0 )&&( unitList.listItems[0].HasData() ))
		{
            SelectUnitButton(unitList.listItems[0]);
        }
		else
		{
            this.OnEquipmentSlotClicked(equipmentSlots.Slots[0]);
		}
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.BuildingEquipment, controller.buildingInstance.Properties);
        
    }

	private void OnHide()
	{
		sellButton.Clicked = null;
		if (controller != null)
		{
			if (controller.buildingInstance != null)
			{
				FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.BuildingEquipment, controller.buildingInstance.Properties);
			}
			CleanUpInactiveEquipment();
		}
		// Sync only when OnShow filled the lists, so hiding a page that never loaded leaves the
		// player untouched.
		if((_unequippedBaseEqupment != null) && (_equippedBaseEquipment != null))
		{
			syncPlayerWithOurInternalEquippedUnequippedList();
		}
		_unequippedBaseEqupment = null;
		_equippedBaseEquipment = null;
	}
	
	/// <summary>
	/// Rewrites the player's id lists from the working lists: every id found for either player list
	/// is removed from both lists, then the working lists' ids are appended. Ids that
	/// baseEquipmentFromPropList does not return are left where they are.
	/// </summary>
	private void syncPlayerWithOurInternalEquippedUnequippedList()
	{
		List<string> newInactiveEquipmentListOfIds = Util.StaticPropsToListOfIds(_unequippedBaseEqupment);
		List<string> newActiveEquipmentListOfIds = Util.StaticPropsToListOfIds(_equippedBaseEquipment);
		
		List<ItemStaticProperties> oldActiveEquipment = Util.baseEquipmentFromPropList(player.activeEquipment);
		List<ItemStaticProperties> oldInactiveEquipment = Util.baseEquipmentFromPropList(player.inactiveEquipment);
		
		// Each old id is removed from both lists, so an item that moved between lists is cleared
		// wherever it sits now.
		foreach(ItemStaticProperties isp in oldActiveEquipment)
		{
			player.activeEquipment.Remove(isp.itemId);
			player.inactiveEquipment.Remove(isp.itemId);
		}
		foreach(ItemStaticProperties isp in oldInactiveEquipment)
		{
			player.activeEquipment.Remove(isp.itemId);
			player.inactiveEquipment.Remove(isp.itemId);
		}
		
		foreach(string spid in newActiveEquipmentListOfIds)
		{
			player.activeEquipment.Add(spid);
		}
		
		foreach(string spid in newInactiveEquipmentListOfIds)
		{
			player.inactiveEquipment.Add(spid);
		}
	}
		
    private void OnSellButtonClicked(UIBasicButton obj)
    {
        // The stored index is the selected item's own list index, for this read and the sale below.
        ItemStaticProperties thisGear = activeEquipmentSelected
                ? _equippedBaseEquipment[currentlySelectedEquipmentIndex]
                : _unequippedBaseEqupment[currentlySelectedEquipmentIndex];
        // This contract supplies both the scrap and oil shown in the dialog and the reward paid on
        // yes.
        ContractStaticProperties sellContract = thisGear.EquipmentSale;
        var scrap = sellContract.scrap;
        var oil = sellContract.oil;
		
        string cost = string.Format("{0} scrap and {1} oil", scrap, oil);

        ApocGUI.DialogBox(new DialogBoxConfig
        {
            button1Text = "yes",
            button1Enabled = true,
            button2Text = "no",
            button2Enabled = true,
            titleText = "Sell",
            bodyText = string.Format("Are you sure you want to sell this equipment for {0}?", cost),
            onReadyCallback = (DialogBox box) =>
            {
                box.Button1Clicked = (DialogBox btn) =>
                {
                    box.Button1Clicked = null;
                    //sell it
                    ItemStaticProperties equipmentToSell = null;
                    // The selection is read again when yes is pressed, and the item is removed
                    // from the working list at that index.
                    if (activeEquipmentSelected)
                    {
                        equipmentToSell = _equippedBaseEquipment[currentlySelectedEquipmentIndex];
                        _equippedBaseEquipment.RemoveAt(currentlySelectedEquipmentIndex);
                    }
                    else
                    {
                        equipmentToSell = _unequippedBaseEqupment[currentlySelectedEquipmentIndex];
                        _unequippedBaseEqupment.RemoveAt(currentlySelectedEquipmentIndex);
                    }

                    player.GiveContractReward(null, sellContract, 1, false);

                    string equipmentToSellID = equipmentToSell.itemId;
                    // The id is taken out of whichever player list holds it; the sync below then
                    // rebuilds both lists from the working copies.
                    if (player.activeEquipment.Contains(equipmentToSellID))
                    {
                        player.activeEquipment.Remove(equipmentToSellID);
                    }
                    else if (player.inactiveEquipment.Contains(equipmentToSellID))
                    {
                        player.inactiveEquipment.Remove(equipmentToSellID);
                    }
                    else
                    {
                        Error.Log("Sold something that the player doesn't have" + equipmentToSellID);
                    }
					
					syncPlayerWithOurInternalEquippedUnequippedList();
					
                    box.Close();
					
                    // With gear left, the views are redrawn and a new selection is made as in
                    // OnShow; with none left, the whole menu closes.
                    if (_equippedBaseEquipment.Count > 0 || _unequippedBaseEqupment.Count > 0)
                    {
                    	RefreshActiveEquipment();
                        RefreshInactiveEquipment();
                        if ((unitList.listItems.Count > 0) && (unitList.listItems[0].HasData()))
                        {
                            SelectUnitButton(unitList.listItems[0]);
                        }
                        else
                        {
                            OnEquipmentSlotClicked(equipmentSlots.Slots[0]);
                        }
                    }
                    else
                    {
                        controller.Close();
                    }
                           


                };
                box.Button2Clicked = (DialogBox btn) =>
                {
                    box.Button2Clicked = null;
                    box.Close();
                };
            }
        });


    }

    private void SetUpActiveEquipment()
    {
		RefreshActiveEquipment();
        

        equipmentSlots.SlotClicked = OnEquipmentSlotClicked;

    }
	
	private void RefreshActiveEquipment()
	{
		List<ItemStaticProperties> ispList = _equippedBaseEquipment;
        // The working list itself is passed, so any removal the helper makes changes
        // _equippedBaseEquipment.
        Player.RemoveGearOrExtraSlotPropertyFromItemList(ispList);
        // numUnlockedSlots comes from the player's level object and sets how many slots are open.
        equipmentSlots.Refresh(ispList, numUnlockedSlots);
	}

    private void SetUpInactiveEquipment()
    {
		dragArea.SetActive(true);
        RefreshInactiveEquipment();
        unitList.ListItemClicked = SelectUnitButton;
    }
	
	private void RefreshInactiveEquipment()
	{
		List<ItemStaticProperties> ispList = _unequippedBaseEqupment;
		
		// Same in-place filtering as for the equipped list.
		Player.RemoveGearOrExtraSlotPropertyFromItemList(ispList); 
		unitList.Init(ispList);

        {
            // Each row's button is set up from the unitInfo that unitList.Init gave the row.
            foreach (var uliListItem in unitList.listItems)
            {
                var button = uliListItem.gameObject.GetComponent<ItemDisplayButton>();
                button.Init(uliListItem.unitInfo, null);
            }	
        }

        dragArea.GetComponentInChildren<UIDraggablePanel>().ResetPosition();
	}
	
	
    private void CleanUpInactiveEquipment()
    {
        unitList.ListItemClicked = null;
		unitList.Reset();
    }

    private void OnEquipmentSlotClicked(UI_EquipmentSlot slot)
    {
        if (slot.Locked)
        {
            // A locked slot only reports the level that opens it and leaves the selection alone.
            int level = Util.GetLevelWithEquipmentSlotEnabled(slot.Slot);
            ApocGUI.Notification(string.Format("Reach level {0} to unlock.", level), Color.red);
            return;
        }
        // An empty unlocked slot is ignored and keeps the old selection.
        if (slot.Properties == null)
        {
            return;
        }
		
        // The slot number is used as the index into _equippedBaseEquipment, matching OnEquip
        // choosing slot Count-1 for the item it just appended.
        currentlySelectedEquipmentIndex = slot.Slot;
        activeEquipmentSelected = true;
        if (!itemDetailPanel.gameObject.activeInHierarchy)
        {
            itemDetailPanel.gameObject.SetActive(true);
        }
        itemDetailPanel.Init(slot.Properties, ItemDetailPanel.PanelType.Unequip, controller.buildingInstance.Properties);


        // Clearing the row highlights shows that the selection moved to a slot.
        foreach (var ulistItem in unitList.listItems)
        {
            ulistItem.Highlight(false);
        }
		syncPlayerWithOurInternalEquippedUnequippedList();
    }

    private void OnUnequip(ItemStaticProperties props)
    {
		// The item moves to the end of the unequipped list, and after the redraw the first row is
		// selected rather than the moved item.
		_equippedBaseEquipment.Remove(props);
		_unequippedBaseEqupment.Add(props);
		syncPlayerWithOurInternalEquippedUnequippedList();
        
        RefreshActiveEquipment();
        RefreshInactiveEquipment();
        SelectUnitButton(unitList.listItems[0]);
    }

    private void SelectUnitButton(UI_UnitListItem button)
    {
        // highlight just this one and not the others
        foreach (UI_UnitListItem i in unitList.listItems)
        {
            i.Highlight(false);
        }
        button.Highlight(true);
        // List index i shows _unequippedBaseEqupment[i] (UI_UnitList.Init), so the index is used as is.
        currentlySelectedEquipmentIndex = button.listIndex;
        activeEquipmentSelected = false;
        if (!itemDetailPanel.gameObject.activeInHierarchy)
		{
		    itemDetailPanel.gameObject.SetActive(true);
		}
        itemDetailPanel.Init(button.unitInfo, ItemDetailPanel.PanelType.Equip, controller.buildingInstance.Properties);
    }

    private void OnEquip(ItemStaticProperties props)
    {
		// The player's EquipEquipment decides whether the equip goes ahead; on false the working
		// lists are left unchanged and the dialog below explains.
		if(player.EquipEquipment(props))
		{
			FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.EQUIP_Accept, (ItemStaticProperties)null);
			UnityEngine.Debug.LogWarning("slot count" + equipmentSlots.Slots.Count);
			
			_equippedBaseEquipment.Add(props);
			_unequippedBaseEqupment.Remove(props);
			RefreshActiveEquipment();
			RefreshInactiveEquipment();
			syncPlayerWithOurInternalEquippedUnequippedList();
			
			// The new item was appended, so its slot is Count - 1: with two items equipped before,
			// it becomes the third and slot 2 is selected.
			OnEquipmentSlotClicked(equipmentSlots.Slots[_equippedBaseEquipment.Count -1]);
			
			foreach (var ulistItem in unitList.listItems)
			{
				ulistItem.Highlight(false);
			}
		}
		else
		{
			DoNoSlotsAvailable();
		}

    }
	
	private void DoNoSlotsAvailable()
	{
		// One-button dialog; its handler is attached in onReadyCallback once the box exists.
		DialogBoxConfig config = new DialogBoxConfig();
		config.titleText = "Too Much Equipment";
		config.bodyText = "You have no open equipment slots. Unequip something by tapping a slot and then tapping \"Unequip\".";
		config.button1Enabled = true;
		config.button1Text = "Okay";
		config.button2Enabled = false;
		config.altTextEnabled = false;
	        	
		config.onReadyCallback = OnNoSlotsAvailableDialog;
		ApocGUI.DialogBox(config);

	}
	
	private void OnNoSlotsAvailableDialog(DialogBox box)
	{
		// Attached with += and detached with -= when pressed, so each dialog's handler runs once.
		box.Button1Clicked += OnExitNoSlotsAvailableDialog;
	}
	
	private void OnExitNoSlotsAvailableDialog(DialogBox box)
	{
		box.Button1Clicked -= OnExitNoSlotsAvailableDialog;
		box.Close();
	}
	
}
