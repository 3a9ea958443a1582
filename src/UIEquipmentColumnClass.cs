/*
 * Shows one category column of three equipment entries. setEquipmentList stores the category name
 * and its GearColumnInfo list, and updateItemCount then pushes the first three entries into the
 * list elements, so it must run after setEquipmentList. setOnClicked wires every element to one
 * handler, and BounceGearItem highlights the elements that show a given item.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UIEquipmentColumnClass : MonoBehaviour
{
    public const int EQUIPMENT_IN_EACH_COLUMN = 3;
    [SerializeField] private UILabel columnNameField;

    [SerializeField] private List<UIEquipmentListElement> equipmentElements;

    public string CategoryName;

    public List<EquipmentColumnManager.GearColumnInfo> ColumnInfo;

    public string columnLabel { get { return columnNameField.text; } }

    public bool isRecommended
    {
        set
        {
            // Only the first element is marked.
            this.equipmentElements[0].isReccommended = value;
        }
    }

    public void setEquipmentList(string categoryName, List<EquipmentColumnManager.GearColumnInfo> elements)
    {
        D.assert(this.columnNameField != null);
        D.assert(categoryName != null, " wtf");
        this.columnNameField.text    = categoryName;
        this.CategoryName = categoryName;
        this.ColumnInfo = elements;
    }

    public void updateItemCount()
    {
        // Needs at least three entries in both ColumnInfo and equipmentElements; fewer throws an
        // out-of-range exception.
        for(int i = 0; i < EQUIPMENT_IN_EACH_COLUMN; i++)
        {
            EquipmentColumnManager.GearColumnInfo equipInfo = ColumnInfo[i];
            this.equipmentElements[i].setEquipment(equipInfo);
        }
    }

    /// <summary>
    /// Refreshes only the elements currently showing propToUpdate; if none do, nothing changes.
    /// </summary>
    public void updateItemCount(ItemStaticProperties propToUpdate, int count)
    {
        for(int i = 0; i < EQUIPMENT_IN_EACH_COLUMN; i++)
        {
            if(this.equipmentElements[i].itemBeingDisplayed != propToUpdate)
            {
                continue;
            }
            this.equipmentElements[i].setEquipment(propToUpdate, count);
        }
    }

    public void setOnClicked(System.Action<UIEquipmentListElement> clicked)
    {
        foreach(var element in equipmentElements)
        {
            element.setOnclick(clicked);
        }
    }

    /// <summary>
    /// Null elements are skipped; the highlight widget is reused or added, told to keep its object
    /// active when it deactivates, and started. Returns true if at least one element matched.
    /// </summary>
    public bool BounceGearItem(ItemStaticProperties gearItem)
    {
        bool handled = false;
        foreach(var element in equipmentElements)
        {
            if(element != null && element.itemBeingDisplayed == gearItem)
            {
                EffectsWidget effectsWidget = element.gameObject.GetComponent<EffectsWidget>();
                if(effectsWidget == null)
                {
                    effectsWidget = element.gameObject.AddComponent<EffectsWidget>();
                }
                effectsWidget.KeepGOActiveOnEffectsWidgetDeactivate = true;
                effectsWidget.Activate();
                handled = true;
            }
        }
        return handled;
    }
}
