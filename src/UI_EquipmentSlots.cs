/*
 * Shows a row of equipment slots: the first Refresh gives each slot its index and click callback,
 * then every Refresh sets each slot's lock state and equipped item. Slot clicks are forwarded
 * through SlotClicked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UI_EquipmentSlots : MonoBehaviour
{
    public List<UI_EquipmentSlot> Slots;
    public Action<UI_EquipmentSlot> SlotClicked;
    bool initialized = false;
    
    private void Init()
    {
        // The guard makes setup run once, so repeated Refresh calls don't reassign indices or
        // callbacks.
        if (!initialized)
        {
            initialized = true;
            for (int i = 0; i < Slots.Count; i++)
            {
                Slots[i].Init(i);
                Slots[i].Clicked = OnSlotClicked;
            }
        }
    }
    
    public void Refresh(List<ItemStaticProperties> equipmentList, int numUnlockedSlots)
    {
        Init();
        
        D.assert(equipmentList.Count <= numUnlockedSlots, "There's more equipment active than slots allowed at this level");
        
        // For example, with 4 slots, 2 unlocked and 1 item, slot 0 shows the item and slot 1 is
        // open and empty. Slots 2 and 3 are locked with a level label and empty.
        for(int i = 0; i < Slots.Count; i++)
        {
            if (i < numUnlockedSlots)
            {
                Slots[i].Lock(false, string.Empty);
            }
            else
            {
                string msg = "Lv. " + Util.GetLevelWithEquipmentSlotEnabled(i);
                Slots[i].Lock(true, msg);
            }
            
            if (i < equipmentList.Count)
            {
                Slots[i].Equip(equipmentList[i]);
            }
            else
            {
                Slots[i].Equip(null);
            }
        }
    }

    void OnSlotClicked(UI_EquipmentSlot slot)
    {
        if(SlotClicked != null)
        {
            SlotClicked(slot);
        }
    }
}
