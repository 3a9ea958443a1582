/*
 * Shows one equipment item in a list row: its sprite, a permanent badge, a recommended badge, and
 * either the owned count or the cash price. setEquipment fills the row and records
 * itemBeingDisplayed. setOnclick stores a callback that OnClick, the click message of the UI
 * system, invokes with this row, so the listener can read the item back from it.
 */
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
 	/// <summary>
 	/// Write-only: it toggles the recommended badge and keeps no value.
 	/// </summary>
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
		
		// A negative count is treated as zero, so the row then shows the cash price instead of a
		// count.
		if (howManyIHave < 0) {
			howManyIHave = 0;
		}
				
		bool hasPermanence = equipment.Equipment.isPermanent(equipment);

		isPermanentIcon.SetActive(hasPermanence);
		
		imageOfEquipment.spriteName = equipment.Shoppable.display.spriteName;
		imageOfEquipment.MakePixelPerfect();
		
		bool playerOwnsOne = howManyIHave > 0;

		// The owned and price toggles are skipped when the owned parent is unassigned. With it
		// set, a count of 3 shows the owned parent with the text "3" and hides the price.
		if (playerHasThisItemParentToTurnOffAndOn != null) {
			playerHasThisItemParentToTurnOffAndOn.SetActive(playerOwnsOne);
			payforWithCashMoneyTurnOffAndOn.SetActive(!playerOwnsOne);
			
			if (playerOwnsOne) {
				textOfHowManyIHave.text = howManyIHave.ToString();
			}
		}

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
	/// Every known status falls through without changing the row; only an unrecognised value is
	/// logged.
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
