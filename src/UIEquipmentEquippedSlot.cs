/*
 * Shows one equipped-gear slot in one of three looks: ACTIVE with the item sprite, close button
 * and optional permanent icon; EMPTY with no item; or INACTIVE for a locked slot.
 * setBackgroundState turns on the background for the state and records it, and the three public
 * setters build on it. Clicks on the slot are forwarded with the slot itself through
 * SetCallbackHandler, and context-menu entries run the same setters from the editor.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class UIEquipmentEquippedSlot : MonoBehaviour
{
    public enum UIEquipmentState
    {
        ACTIVE,
        INACTIVE,
        EMPTY
    }

    [SerializeField] private GameObject backgroundActive;

    [SerializeField] private GameObject backgroundEmpty;

    [SerializeField] private GameObject backgroundInactive;

    [SerializeField] private UIBasicButton closeButton;

    [SerializeField] private GameObject isPermanentIcon;

    [SerializeField] private UIBasicButton mainButton;

    [SerializeField] private UISprite itemDisplay;

    /// <summary>
    /// Defaults to ACTIVE, the enum's zero value, until one of the setters runs.
    /// </summary>
    private UIEquipmentState _enabledState;

    [SerializeField] private ItemStaticProperties _itemEquipped;

    /// <summary>
    /// All three backgrounds are hidden first so that exactly one stays on for a known state.
    /// </summary>
    private void setBackgroundState(UIEquipmentState state)
    {
        this._enabledState = state;
        this.backgroundActive.SetActive(false);
        this.backgroundEmpty.SetActive(false);
        this.backgroundInactive.SetActive(false);
        switch(state)
        {
        case UIEquipmentState.ACTIVE:
            this.backgroundActive.SetActive(true);
            break;
        case UIEquipmentState.EMPTY:
            this.backgroundEmpty.SetActive(true);
            break;
        case UIEquipmentState.INACTIVE:
            this.backgroundInactive.SetActive(true);
            break;
        default:
            Error.Log("Set background to unhandled state");
            break;
        }
    }

    public UIEquipmentState getSlotState()
    {
        return this._enabledState;
    }

    /// <summary>
    /// Both ACTIVE and EMPTY count as unlocked; only INACTIVE does not.
    /// </summary>
    public bool isUnlocked()
    {
        return !(this._enabledState == UIEquipmentState.INACTIVE);
    }

    /// <summary>
    /// The equipped item reference is kept, so itemEquipped still returns it afterwards.
    /// </summary>
    public void SetToInactive()
    {
        this.isPermanentIcon.gameObject.SetActive(false);
        this.closeButton.gameObject.SetActive(false);
        this.setBackgroundState(UIEquipmentState.INACTIVE);
        this.itemDisplay.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each call replaces the main button's handler; clickHandler is null-checked at click time and
    /// receives this slot.
    /// </summary>
    public void SetCallbackHandler(Action<UIEquipmentEquippedSlot> clickHandler)
    {
        this.mainButton.Clicked = delegate
        {
            if(clickHandler != null)
            {
                clickHandler(this);
            }
        }
            ;
    }

    /// <summary>
    /// equipment must not be null, since its Equipment and Shoppable data decide the permanent icon
    /// and the sprite name. MakePixelPerfect resizes the sprite to its native size.
    /// </summary>
    public void SetEquipmentEqiupped(ItemStaticProperties equipment)
    {
        this._itemEquipped = equipment;
        UILog.Log("Item equipped: " + ToString());
        this.isPermanentIcon.gameObject.SetActive(this._itemEquipped.Equipment.isPermanent(this._itemEquipped));
        this.closeButton.gameObject.SetActive(true);
        this.setBackgroundState(UIEquipmentState.ACTIVE);
        this.itemDisplay.gameObject.SetActive(true);
        var displayName = this._itemEquipped.Shoppable.display.spriteName;
        this.itemDisplay.spriteName = displayName;
        this.itemDisplay.MakePixelPerfect();
        UILog.Log("name of item equipped: " + this._itemEquipped.itemId.Name + " sprite name : " + displayName);
        this.itemDisplay.spriteName = displayName;
        this.itemDisplay.MakePixelPerfect();
    }

    /// <summary>
    /// Clears the item reference after hiding its visuals, leaving the EMPTY background.
    /// </summary>
    public void UnsetEquipmentToBeEquipped()
    {
        this.closeButton.gameObject.SetActive(false);
        this.isPermanentIcon.gameObject.SetActive(false);
        this.closeButton.gameObject.SetActive(false);
        this.setBackgroundState(UIEquipmentState.EMPTY);
        this.itemDisplay.gameObject.SetActive(false);
        this._itemEquipped = null;
    }

    public ItemStaticProperties itemEquipped()
    {
        return this._itemEquipped;
    }

    [ContextMenu("Set Equipment")]
    private void debugSetEquipment()
    {
        if(this._itemEquipped != null)
        {
            UILog.Log("Setting equipment to " + this._itemEquipped.name);
            this.SetEquipmentEqiupped(this._itemEquipped);
        }
        else
        {
            UILog.Log("unequipping");
            this.UnsetEquipmentToBeEquipped();
        }
    }

    [ContextMenu("Unset Equipment")]
    private void debugUnsetEquipment()
    {
        UILog.Log("unequipping");
        this.UnsetEquipmentToBeEquipped();
    }

    [ContextMenu("Set Inactive")]
    private void debugSetInactive()
    {
        this.SetToInactive();
    }

    /// <summary>
    /// An empty slot gives State: EMPTY item: null, with a leading space.
    /// </summary>
    public override string ToString()
    {
        string label = "null";
        if(this._itemEquipped != null)
        {
            label = this._itemEquipped.itemId.Name;
        }
        return " State: " + this._enabledState + " item: " + label;
    }
}
