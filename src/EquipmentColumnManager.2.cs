using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]

public class UIEquipmentListElement : MonoBehaviour {
	#region instance variables
	[SerializeField]
	private UISprite imageOfEquipment;
	
	[SerializeField] private GameObject payforWithCashMoneyTurnOffAndOn;
	[SerializeField] private UILabel textOfHowManyIHave;
	
	[SerializeField] private GameObject reccommendedIconToTurnOffAndOn;

	[SerializeField] private GameObject playerHasThisItemParentToTurnOffAndOn;

	[SerializeField] private GameObject isPermanentIcon;
	
	public ItemStaticProperties itemBeingDisplayed;

	private Action<UIEquipmentListElement> _onClicked;
	#endregion
	
	#region public methods
 	public bool isReccommended {
		set {
			reccommendedIconToTurnOffAndOn.SetActive(value);
		}
	}

	public void setEquipment(EquipmentColumnManager.GearColumnInfo info) {
		setEquipment(info.prop, info.count);
	}
	
	public void setEquipment(ItemStaticProperties equipment, int howManyIHave) {
		UILog.Log("Equipment :" + equipment.itemId.Name + " how many I have" + howManyIHave);
		
		// Negative counts are clamped to zero so they show as "not owned" rather than as a
		// negative number.
		if (howManyIHave < 0) {
			howManyIHave = 0;
		}
				
		bool hasPermanence = equipment.Equipment.isPermanent(equipment);

		isPermanentIcon.SetActive(hasPermanence);
		
		imageOfEquipment.spriteName = equipment.Shoppable.display.spriteName;
		imageOfEquipment.MakePixelPerfect();
		
		bool playerOwnsOne = howManyIHave > 0;

		// The owned and pay toggles are only touched when the owned parent is assigned; without
		// it, the count label is never updated either.
		if (playerHasThisItemParentToTurnOffAndOn != null) {
			playerHasThisItemParentToTurnOffAndOn.SetActive(playerOwnsOne);
			payforWithCashMoneyTurnOffAndOn.SetActive(!playerOwnsOne);
			
			// The count text is only set when owned, so a row switched back to zero keeps its old
			// text, hidden under the inactive parent.
			if (playerOwnsOne) {
				textOfHowManyIHave.text = howManyIHave.ToString();
			}
		}

		// This is set last, so if a lookup above throws, the row keeps pointing at its previous
		// item.
		itemBeingDisplayed = equipment;
	}

	public void setOnclick(Action<UIEquipmentListElement> onclick) {	
		_onClicked = onclick;
	}

	private void OnClick() {
		Spam.Log ("Equipment element clicked");

		if (_onClicked != null) {
			_onClicked(this);
		}
	}
	#endregion

	/// <summary>
	/// Every status currently falls through to a no-op; only a value outside the enum logs an
	/// error.
	/// </summary>
	public void OnFinishedTryingToEquip(EquipmentColumnManager.AttemptedEquipOrPurchaseStatus status) {

		switch (status) {
				case EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.EQUIPPED:
				case EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.EQUIPPED_PURCHASE_SUCCESS:
					break;
				case EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.NOT_EQUIPPED_PURCHASE_SUCCESS:
					break;
				case EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.NOT_EQUIPPED:
					break;
				default:
					Error.Log("Unknown purchase status");
					break;
		}
	}
}//end class UIEquipmentListElement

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
		// The loops below index slots 0 to 2 directly, so the inspector list must hold exactly
		// three.
		D.assert(itemEquipSlots.Count == MAX_EQUIPMENT_SLOTS);
		_OnItemUnequipped = itemUnequippedCallback;
		_extraSlotProp = extraSlotProperty;
		_OnThirdSlotPurchased = OnThirdSlotPurchased;
		ClearShortDescription();

		for (int i = 0; i < MAX_EQUIPMENT_SLOTS; i++) {
			UIEquipmentEquippedSlot thisSlot = itemEquipSlots[i];
			// Each slot is cleared before refilling, so items from a previous Init do not linger
			// when the new list is shorter.
			thisSlot.UnsetEquipmentToBeEquipped();

			// Items beyond the third are ignored; a null or short list leaves the remaining slots
			// empty.
			if (alreadyEquippedItems != null && alreadyEquippedItems.Count > i) {
				ItemStaticProperties itemEquipped = alreadyEquippedItems[i];
				thisSlot.SetEquipmentEqiupped(itemEquipped);
			}

			thisSlot.SetCallbackHandler(OnEquippedGearClicked);

			// SetToInactive runs after the item and callback are set, so a locked third slot can
			// still hold an item passed in.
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
		// An inactive slot is not EMPTY, so with the third slot locked this reports full once two
		// items are equipped.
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

        // The checks above guarantee an EMPTY slot, so this is not null here.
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
			
			// Duplicates are matched by itemId, not by reference, so two property objects for the
			// same item count as equipped.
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
		// This counts every slot holding an item, including an inactive one, against the fixed
		// maximum of three.
		return (getAllItemsEquipped().Count == MAX_EQUIPMENT_SLOTS);
	}

	//all enabled slots are full, i.e., the third slot is not an option
	public bool allEnabledEquipmentSlotsAreFilled() {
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
			// Clicking a filled slot unequips it; the callback runs first so it can still read the
			// item before the slot is cleared.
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
				// Clicking the locked slot opens the upsell for the extra slot; a null prop means
				// the purchase did not happen and nothing changes.
				ApocGUI.Instance.UpsellDialog(_extraSlotProp,
					(ItemStaticProperties prop) => { //if buy is clicked, then unlock this slot
						if (prop != null) {
							UILog.Log("Element clicked");
							// Unsetting the slot returns it from inactive to empty, which is what
							// makes it usable after purchase.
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

[System.Serializable]
public class UnitToDeployButtonData : MonoBehaviour {
	[SerializeField] private UILabel UnitNameLabel;
	[SerializeField] private UISprite ImageOfUnit;
	[SerializeField] private UILabel NumberOfUnitsLabel;
	[SerializeField] private GameObject NumberOfUnitsBackgroundToTurnOffAndOn;
	
	public void SetOnClicked(Action<UnitToDeployButtonData> clickMeIn){
		clickMe = clickMeIn;
	}
	
	void OnClick(){
		if (clickMe != null){
			clickMe(this);
		}
	}


	private Action<UnitToDeployButtonData> clickMe;
	
	private ItemStaticProperties _propsToDisplay;
	
	public void updateNumberOfUnitsDeployed() {
		int numUnits = 0;
		Player player = null; 
		
		if (Model.model != null) {
			player = Model.model.currentPlayer;
		}
				
		if (player != null) {
			numUnits = UnitDeployManager.instance.AvailableUnitsOfType(_propsToDisplay);
		}
		else {
			// Without a model or current player there is no real count, so this shows 0 or 1 at
			// random.
			numUnits = (UnityEngine.Random.value > 0.5f ? 0 : 1);
		}
				
		if (numUnits > 0 ) {
			NumberOfUnitsBackgroundToTurnOffAndOn.SetActive(true);

			NumberOfUnitsLabel.text = numUnits.ToString();					
		} else {			
			NumberOfUnitsBackgroundToTurnOffAndOn.SetActive(false);
		}

		ItemDisplayButton displayButton = gameObject.GetComponent<ItemDisplayButton>();
		
		// The display button's badge is always hidden here, whatever the count.
		if (displayButton && displayButton.badgeParent != null) {
			displayButton.badgeParent.SetActive(false);
		}
	}
	
	public ItemStaticProperties propsToDisplay	
	{
		get
		{
			return _propsToDisplay;
		}
		
		// Setting the item refreshes the name, sprite and count, so props must be non-null before
		// assignment.
		set
		{
			this._propsToDisplay = value;
			UnitNameLabel.text = _propsToDisplay.itemId.Name;
			
			ImageOfUnit.spriteName = this._propsToDisplay.Shoppable.display.spriteName;

			ImageOfUnit.MakePixelPerfect();						
			updateNumberOfUnitsDeployed();
		}
	}
}
