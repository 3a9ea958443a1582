/*
 * Manages three equipment slots on a gear screen: it fills them, reports unequips and offers to
 * unlock the third slot. Init resets each slot, loads already-equipped items in order, wires the
 * shared click handler and locks the third slot when it is not owned. addItemToBeEquipped rejects
 * the item when no enabled slot is empty or the item is a duplicate. Otherwise it shows the item's
 * description and use type and puts the item in the first empty slot. Clicks on slots are routed
 * to OnEquippedGearClicked, which acts according to the slot's state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
class UIGearSlotManager {
	private const int MAX_EQUIPMENT_SLOTS = 3;
	[SerializeField] private List<UIEquipmentEquippedSlot> itemEquipSlots;
	[SerializeField] private UILabel shortDescriptionOfCurrentItem;
	[SerializeField] private UILabel isPermanentOrTemporaryLabel;
	private Action<ItemStaticProperties> _OnItemUnequipped;
	private ItemStaticProperties _extraSlotProp;
	private Action _OnThirdSlotPurchased;
	private string isPermanentText = "Infinite Use";
	private string isTemporaryText = "Single Use";

	public enum AddItemReturnStatus {
		FAILED,
		ALREADY_EQUIPPED,
		ALL_SLOTS_FILLED,
		EQUIPPED
	};

	public void Init(List<ItemStaticProperties> alreadyEquippedItems, bool hasThirdSlot, Action<ItemStaticProperties> itemUnequippedCallback,
		ItemStaticProperties extraSlotProperty, Action OnThirdSlotPurchased) {
		D.assert(itemEquipSlots.Count == MAX_EQUIPMENT_SLOTS);
		_OnItemUnequipped = itemUnequippedCallback;
		_extraSlotProp = extraSlotProperty;
		_OnThirdSlotPurchased = OnThirdSlotPurchased;
		ClearShortDescription();

		for (int i = 0; i < MAX_EQUIPMENT_SLOTS; i++) {
			UIEquipmentEquippedSlot thisSlot = itemEquipSlots[i];
			thisSlot.UnsetEquipmentToBeEquipped();

			// Items beyond the number of slots are ignored. Slots past the end of the list are
			// left unset.
			if (alreadyEquippedItems != null && alreadyEquippedItems.Count > i) {
				ItemStaticProperties itemEquipped = alreadyEquippedItems[i];
				thisSlot.SetEquipmentEqiupped(itemEquipped);
			}

			thisSlot.SetCallbackHandler(OnEquippedGearClicked);

			// Index 2 is the third slot. It is made inactive when the player has not purchased it,
			// and OnEquippedGearClicked offers it for sale when clicked.
			if (i == 2 && !hasThirdSlot) {
				thisSlot.SetToInactive();
			}
		}
	}

	#region public methods

	private void ClearShortDescription() {
		shortDescriptionOfCurrentItem.text = String.Empty;
		isPermanentOrTemporaryLabel.text = String.Empty;
	}

	public AddItemReturnStatus addItemToBeEquipped(ItemStaticProperties propToEquip) {
		// This check runs first, so getFirstOpenEquipmentSlot below is only reached when at least
		// one slot is EMPTY.
		if (allEnabledEquipmentSlotsAreFilled()) {
			UILog.Log("All equipment slots full");

			return AddItemReturnStatus.ALL_SLOTS_FILLED;
		}

		if (alreadyHaveItemEquipped(propToEquip)) {
			UILog.Log("already have thing equipped");

			return AddItemReturnStatus.ALREADY_EQUIPPED;
		}

		shortDescriptionOfCurrentItem.text = propToEquip.Equipment.shortDescription;

		if (propToEquip.Equipment.isPermanent(propToEquip)) {
			isPermanentOrTemporaryLabel.text = isPermanentText;
		} else {
			isPermanentOrTemporaryLabel.text = isTemporaryText;
		}

        UIEquipmentEquippedSlot openSlot = getFirstOpenEquipmentSlot();
        openSlot.SetEquipmentEqiupped(propToEquip);
        openSlot.SetCallbackHandler(OnEquippedGearClicked);
		
        return AddItemReturnStatus.EQUIPPED;
		
	}
	
	private bool alreadyHaveItemEquipped(ItemStaticProperties prop) {
		itemEquipSlots.ForEach((UIEquipmentEquippedSlot slot) => {
			Spam.Log("Item equipped slot: " + slot);
		});
		
		foreach (var slot in itemEquipSlots) {
			var slotItemEquipped = slot.itemEquipped();

			if (slotItemEquipped == null) {
				continue; //slot empty, doesn't matter what is in it
			}
			
			// Items are compared by itemId, so a second copy of the same item counts as already
			// equipped.
			if (slot.itemEquipped().itemId.Equals(prop.itemId)) {
				return true;
			}
		}
		
		return false;
	}
	
	private UIEquipmentEquippedSlot getFirstOpenEquipmentSlot() {
		for (int i = 0; i < MAX_EQUIPMENT_SLOTS; i++) {
			UIEquipmentEquippedSlot thisSlot = itemEquipSlots[i];
			
			if (thisSlot.getSlotState() == UIEquipmentEquippedSlot.UIEquipmentState.EMPTY) {
				return thisSlot;
			}
		}

		return null;
	}
	
	public List<ItemStaticProperties> getAllItemsEquipped() {
		List<ItemStaticProperties> listOfItemsEquipped = new List<ItemStaticProperties>();

		foreach (var slot in itemEquipSlots) {
			if (slot.itemEquipped() != null) {
				listOfItemsEquipped.Add(slot.itemEquipped());
			}
		}
		
		return listOfItemsEquipped;
	}
	#endregion

	public bool allEquipmentSlotsAreFilled() {
		// Counts equipped items, so a locked third slot makes this false even when the two open
		// slots are full.
		return (getAllItemsEquipped().Count == MAX_EQUIPMENT_SLOTS);
	}

	//all enabled slots are full, i.e., the third slot is not an option
	public bool allEnabledEquipmentSlotsAreFilled() {
		// Only an EMPTY slot counts as open. An INACTIVE (locked) slot is treated as filled, so
		// two full open slots plus a locked third slot return true.
		foreach (var slot in itemEquipSlots) {
			if (slot.getSlotState() == UIEquipmentEquippedSlot.UIEquipmentState.EMPTY) {
				return false;
			}
		}

		return true;

	}

	private bool hasMaxNumberOfSlots() {
		foreach (var slot in itemEquipSlots) {
			if (!slot.isUnlocked()) {
				return false;
			}

			if (slot.itemEquipped() == null) {
				return false;
			}
		}

		return true;
	}

	private void OnEquippedGearClicked(UIEquipmentEquippedSlot eleementClicked) {
		switch (eleementClicked.getSlotState()) {
			// An equipped slot is emptied when clicked. The unequip callback receives the item
			// before the slot is cleared.
			case UIEquipmentEquippedSlot.UIEquipmentState.ACTIVE:
				if (_OnItemUnequipped != null) {
					_OnItemUnequipped(eleementClicked.itemEquipped());
				}
				eleementClicked.UnsetEquipmentToBeEquipped();

				ClearShortDescription();
				break;
			case UIEquipmentEquippedSlot.UIEquipmentState.EMPTY:
				break;
			case UIEquipmentEquippedSlot.UIEquipmentState.INACTIVE:
				// A locked slot opens a purchase offer for _extraSlotProp. A non-null result from
				// the offer marks the slot as unset, which opens it, and then notifies
				// _OnThirdSlotPurchased.
				ApocGUI.Instance.UpsellDialog(_extraSlotProp,
					(ItemStaticProperties prop) => { //if buy is clicked, then unlock this slot
						if (prop != null) {
							UILog.Log("Element clicked");
							eleementClicked.UnsetEquipmentToBeEquipped();
							
							if (_OnThirdSlotPurchased != null) {
								_OnThirdSlotPurchased();
							}
						}
					});
				break;
		}
		UILog.Log("Slot clicked with: " + eleementClicked.itemEquipped() + " and state: " + eleementClicked.getSlotState());
	}
	
} //end UIGearSlotManager
