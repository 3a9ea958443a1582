/*
 * Serialized UI state for choosing soldiers to deploy: a grid of per-unit deploy buttons managed
 * by UnitsToDeployController, a capacity bar, menu options and a cancel button. A button is
 * matched to a unit by its ItemStaticProperties; adding a unit that already has a button only
 * refreshes that button's deployed count, otherwise a new button is created and the grid
 * repositioned. The ContextMenu methods give inspector-menu shortcuts for adding and removing
 * buttons.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0414

[System.Serializable]
public class SelectSoldiersController : GUIController
{
    public UnitsToDeployController unitsToDeploy;

    [Serializable]
    public class UnitsToDeployController
    {
        [SerializeField] private UIGrid parentToAddUnitsTo;
        [SerializeField] private UnitToDeployButtonData UnitToDeployButtonPrefab;

        private static Action<UnitToDeployButtonData> st;
        [SerializeField]
        public List<UnitToDeployButtonData> buttonsToDisplay = new List<UnitToDeployButtonData>();

        /// <summary>
        /// Assigns props to existing buttons by index; it neither creates nor removes buttons, so
        /// the two counts must match, which D.assert checks.
        /// </summary>
        public void setListFromProps(List<ItemStaticProperties> props)
        {
            D.assert(props.Count == buttonsToDisplay.Count);
            for(int i = 0; i < props.Count; i++)
            {
                buttonsToDisplay[i].propsToDisplay = props[i];
            }
        }

        public void showOrHideButtons(bool show)
        {
            buttonsToDisplay.ForEach((button) => button.gameObject.SetActive(show));
        }

        public void updateAllUnitCounts()
        {
            buttonsToDisplay.ForEach((button) => button.updateNumberOfUnitsDeployed());
        }

        /// <summary>
        /// Only buttons present at call time get the handler; a button created later by addUnit
        /// needs this to be called again.
        /// </summary>
        public void setCallbackForWhenUserHitsDeploySoldier(Action<UnitToDeployButtonData> onClickedItem)
        {
            foreach(var button in buttonsToDisplay)
            {
                button.SetOnClicked(onClickedItem);
            }
        }

        /// <summary>
        /// Props are compared with ==, and when several buttons match, the last one in the list is
        /// used.
        /// </summary>
        public void addUnit(ItemStaticProperties prop)
        {
            UnitToDeployButtonData buttonWithData = null;
            buttonsToDisplay.ForEach((button) =>
            {
                if(button.propsToDisplay == prop)
                {
                    buttonWithData = button;
                }
            });
            if(buttonWithData != null) //they have the unit
            {
                buttonWithData.updateNumberOfUnitsDeployed();
            }
            else //doesnt have the unit
            {
                // A new button is parented and given the prefab's local scale; its
                // position is left as it is, before the grid repositions.
                UnitToDeployButtonData newSoldierButton = UnityEngine.Object.Instantiate(UnitToDeployButtonPrefab) as UnitToDeployButtonData;
                newSoldierButton.propsToDisplay = prop;
                newSoldierButton.gameObject.transform.parent = parentToAddUnitsTo.gameObject.transform;
                newSoldierButton.gameObject.transform.localScale = UnitToDeployButtonPrefab.transform.localScale;
                buttonsToDisplay.Add(newSoldierButton);
                parentToAddUnitsTo.Reposition();
            }
        }

        /// <summary>
        /// Removes the most recently added button and destroys its GameObject; the list must not be
        /// empty, since Last throws on an empty sequence.
        /// </summary>
        public void killLastUnit()
        {
            var buttonToKill = buttonsToDisplay.Last();
            buttonsToDisplay.Remove(buttonToKill);
            UnityEngine.Object.Destroy(buttonToKill.gameObject);
            parentToAddUnitsTo.Reposition();
        }
    }

    /// <summary>
    /// Returns the nested controller's own list, so changes made through either are shared.
    /// </summary>
    public List<UnitToDeployButtonData> buttonsToDisplay
    {
        get
        {
            return unitsToDeploy.buttonsToDisplay;
        }
    }

    [ContextMenu("remove random soldier")]
    public void removeRandomSoldier()
    {
        unitsToDeploy.killLastUnit();
    }

    [ContextMenu("add soldier")]
    public void addSoldier()
    {
        // Picks a random entry among all UnitStaticProperties items loaded; with 5 entries and a
        // random value of 0.5 the index is 2.
        var soldiers = new List<ItemStaticProperties>(ResourceLoader.getAllItems<ItemStaticProperties>("UnitStaticProperties"));
        var randomindex = Mathf.FloorToInt(soldiers.Count*UnityEngine.Random.value);
        addSoldier(soldiers[randomindex]);
    }

    public void addSoldier(ItemStaticProperties propToAdd)
    {
        unitsToDeploy.addUnit(propToAdd);
    }

    [Serializable]
    public class CapacityDisplay
    {
        [SerializeField] public UIBasicButton ClearButton; //reset the units you chose
        [SerializeField] UISlider CapacityFilledSlider;
        [SerializeField] UILabel capacityToDisplayAsText;
        [SerializeField] GameObject CapacityGroupToEnableOrDisable;

        /// <summary>
        /// Write-only: shows or hides the whole capacity group.
        /// </summary>
        public bool Enabled
        {
            set
            {
                CapacityGroupToEnableOrDisable.SetActive(value);
            }
        }

        public void ClearCapacity()
        {
            CapacityFilledSlider.sliderValue = 0;
            capacityToDisplayAsText.text = "0/0";
        }

        /// <summary>
        /// currentCapacity is clamped to the table's last index, 12, and the slider takes the table
        /// value at that index; the label shows the clamped number, so 15 becomes 12 and the slider
        /// is set to 1. totalCapacity defaults to 0, giving a label ending in "/0".
        /// </summary>
        public void SetCapacity(int currentCapacity, int totalCapacity = 0)
        {
            var intervals = new float[] {0f, 0.13f, 0.2f, 0.29f, 0.37f, 0.44f, 0.5f, 0.58f, 0.65f, 0.74f, 0.8f, 0.89f, 1f}; 
		
            currentCapacity = Mathf.Min(currentCapacity, intervals.Length - 1);
            var totalPercentFilled = intervals[currentCapacity];
            CapacityFilledSlider.sliderValue = totalPercentFilled;
            capacityToDisplayAsText.text = currentCapacity + "/" + totalCapacity;
        }
    }

    public CapacityDisplay Capacity;

    public MenuOptionsGroup soldierSelectOptions;

    [SerializeField]
    UIBasicButton CancelButton;
}
