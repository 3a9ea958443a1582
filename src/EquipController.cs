/*
 * Drives the gear-equip screen. Init takes the player's equipped and unequipped item IDs and a
 * static-property table, then filters the table down to gear. It hands these to the equipped-slot
 * manager and the unequipped column manager. A click on an owned item in the column tries to equip
 * it; a click on an unowned item opens an upsell dialog and retries after a purchase. Unequipping
 * moves an ID back to the inactive list and rebuilds the column. The shared PlayerEquipmentState
 * lists are changed in place and passed to the next or back callback when either button hides the
 * screen, so Init must run before any handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EquipController : GUIController
{
	[SerializeField] private UIBasicButton backButton;
	[SerializeField] private UIGearSlotManager equippedManager;
	[SerializeField] private UIBasicButton nextButton;
	[SerializeField] private EquipmentColumnManager unequippedEquipmentManager;
	
	/// <summary>
	/// State shared with the caller; equip, unequip and purchase edit both ID lists in place, so
	/// the caller sees the changes through this same object in its callbacks.
	/// </summary>
	public class PlayerEquipmentState
	{
		public List<string> playerActiveEquipment {get; set;}
		public List<string> playerInactiveEquipment {get; set;}
        public Dictionary<string, ItemStaticProperties> dictionaryOfStaticProperties;
        public ItemStaticProperties thirdSlotItem;

        public override string ToString ()
        {
            return "Equipped: " + SerializationObjectExtension.JsonSerialize(playerActiveEquipment) + "Unequipped: " + SerializationObjectExtension.JsonSerialize(playerInactiveEquipment);
        }
	}
	
	/// <summary>
	/// You must set this
	/// </summary>
	public Action<PlayerEquipmentState> _onNextButtonExternalCallback = null;
	
	/// <summary>
	/// You must set this
	/// </summary>
	public Action<PlayerEquipmentState> _onBackButtonExternalCallback = null;
	
	
	/// <summary>
	/// Null until Init; every click and unequip handler dereferences it.
	/// </summary>
	PlayerEquipmentState playerEquipment = null;
	
	/// <summary>
	/// Entries of the static-property table with both isEquipment and isGear set, keyed as in the
	/// source table; rebuilt on each Init.
	/// </summary>
	private Dictionary<string, ItemStaticProperties> _allPossibleGear;


	/// <summary>
	/// An ID already in the inactive list counts as owned and goes straight to an equip attempt.
	/// Otherwise the upsell dialog runs; if it returns a property, its ID is added to the inactive
	/// list, its cash price is subtracted from the player, and this method runs again, now taking
	/// the owned branch.
	/// </summary>
	private void GearColumnItemClicked (ItemStaticProperties gear, 
	                                       Action<EquipmentColumnManager.AttemptedEquipOrPurchaseStatus> onEquipTryResolved)
	{	
		if (playerEquipment.playerInactiveEquipment.Contains((string) gear.itemId))
		{
			UILog.Log("trying to equip gear");
			this.TryToEquipExistingGearItem(gear, onEquipTryResolved);
		}
		else
		{
			UILog.Log("about to do upsell");
			ApocGUI.Instance.UpsellDialog(gear, (prop) =>
			{
				UILog.Log("After upsell dialog");
				// A null result means nothing was bought; the lists stay unchanged and
				// onEquipTryResolved is not called.
				if (prop == null)
				{
					UILog.Log("Did not buy thing");
					return;
				}
				UILog.Log("bought piece of equipment");				
				
				playerEquipment.playerInactiveEquipment.Add((string) prop.itemId);
				int countBefore = playerEquipment.playerInactiveEquipment.FindAll(propid => propid == (string) prop.itemId).Count;
						
				if  (Model.model != null && Model.model.currentPlayer != null)
				{
					Model.model.currentPlayer.cashMoney -= prop.Cost.cashMoney;
				}

				if (onEquipTryResolved != null)
				{
					// The ID is now in the inactive list, so this call attempts the equip and
					// reports its status through onEquipTryResolved.
					GearColumnItemClicked(gear, onEquipTryResolved);
				}
				else
				{
					Error.Log("GearItemClicked had no callback");
				}

				
                unequippedEquipmentManager.Init(playerEquipment.playerInactiveEquipment, this._allPossibleGear, this.GearColumnItemClicked);
				// countBefore is taken after the Add and countAfter after the retry, only for the
				// log below; e.g. 1 before and 0 after when the retry moved the ID to the active
				// list.
				int countAfter = playerEquipment.playerInactiveEquipment.FindAll(propid => propid == (string) prop.itemId).Count;
				
				UILog.Log("Count before: " + countBefore  + " Count after "  + countAfter);
				
			});
		}
	}
	
	private void updateInactiveEqiupment()
	{
		unequippedEquipmentManager.Init(playerEquipment.playerInactiveEquipment, this._allPossibleGear, this.GearColumnItemClicked);
	}
	
	/// <summary>
	/// The slot manager decides whether the item fits. Only the EQUIPPED result moves the ID from
	/// the inactive to the active list; every other status shows a popup or logs an error and
	/// reports a not-equipped status.
	/// </summary>
	void TryToEquipExistingGearItem(ItemStaticProperties gear, Action<EquipmentColumnManager.AttemptedEquipOrPurchaseStatus> onEquipTryResolved)
	{
		UIGearSlotManager.AddItemReturnStatus failureStatus = equippedManager.addItemToBeEquipped(gear);
		
		UILog.Log("tried to equip, status:" + failureStatus);
		
		EquipmentColumnManager.AttemptedEquipOrPurchaseStatus badEquipStatusType;
		if (failureStatus == UIGearSlotManager.AddItemReturnStatus.EQUIPPED)
		{
			playerEquipment.playerActiveEquipment.Add(gear.itemId.DefinitionID);
			// List.Remove drops only the first matching entry, so extra copies of the same ID stay
			// in the inactive list.
			playerEquipment.playerInactiveEquipment.Remove(gear.itemId.DefinitionID);
			FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_EquipGear);
			badEquipStatusType = EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.EQUIPPED;
			UILog.Log("Equipped thing");
		}
		else
		{
			switch(failureStatus)
			{
				case UIGearSlotManager.AddItemReturnStatus.ALREADY_EQUIPPED:
					ApocGUI.ErrorPopup("Equipped", "You have already equipped this item");
					badEquipStatusType = EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.NOT_EQUIPPED;
					break;
				// Full slots map to NOT_EQUIPPED_PURCHASE_SUCCESS, unlike the other failures,
				// which map to NOT_EQUIPPED.
				case UIGearSlotManager.AddItemReturnStatus.ALL_SLOTS_FILLED:
					ApocGUI.ErrorPopup("Full", "You filled up your slots already");			
					badEquipStatusType = EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.NOT_EQUIPPED_PURCHASE_SUCCESS;
					break;
				case UIGearSlotManager.AddItemReturnStatus.FAILED:
					Error.Log("Generic unknown failure ... this shouldn't happen.  something wasn't initialized");
					badEquipStatusType = EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.NOT_EQUIPPED;
					break;
				default:
					Error.Log("UNKNOWN PURCHASE STATUS");
					badEquipStatusType = EquipmentColumnManager.AttemptedEquipOrPurchaseStatus.NOT_EQUIPPED;
					break;
			}
		}
		if (onEquipTryResolved != null)
		{
			onEquipTryResolved(badEquipStatusType);
		}
		// The column is rebuilt after every attempt, successful or not, so it matches the lists as
		// changed above.
		updateInactiveEqiupment();
	}
	
	
	/// <summary>
	/// call at least once per show
	/// </summary>
	/// <param name='OnNextExternalCallback'>
	/// Must be supplied every time.
	/// </param>
	public void Init(PlayerEquipmentState playerEquipmentIn, Action<EquipController.PlayerEquipmentState> OnNextExternalCallback, Action<EquipController.PlayerEquipmentState> OnBackExternalCallback)
	{
		// Keeps a reference to the caller's state, not a copy, so later list edits reach the
		// caller.
		this.playerEquipment = playerEquipmentIn;

		this._onNextButtonExternalCallback = OnNextExternalCallback;
		
		this._onBackButtonExternalCallback = OnBackExternalCallback;
		
		base.gameObject.SetActive (true);
	
		// Both buttons share one handler, which tells them apart by the button passed in.
		this.backButton.Clicked =				this.OnNextOrBackButton;
		this.nextButton.Clicked =				this.OnNextOrBackButton;
		
		List <ItemStaticProperties> equippedGear = new List<ItemStaticProperties>();
		bool thirdSlotFull = false;
		// Active IDs missing from the property table are skipped. An ID matching the third-slot
		// item marks that slot as full, and only gear-flagged items go to the slot manager.
		foreach (var equippedItem in playerEquipment.playerActiveEquipment)
		{
			ItemStaticProperties propFoundForGearItem = null;
			if (playerEquipment.dictionaryOfStaticProperties.TryGetValue(equippedItem, out propFoundForGearItem))
			{
				if (propFoundForGearItem.itemId == this.playerEquipment.thirdSlotItem.itemId)
				{
					thirdSlotFull = true;
				}
				if (propFoundForGearItem.Equipment.isEquipment
				    &&
				    propFoundForGearItem.Equipment.isGear)
				{
					equippedGear.Add(propFoundForGearItem);
				}
			}
		}
		
		// Keys come from another dictionary, so Dictionary.Add cannot meet a duplicate here.
		this._allPossibleGear = new Dictionary<string, ItemStaticProperties>();
		foreach (var possibleItemKVP in playerEquipment.dictionaryOfStaticProperties)
		{
			if (possibleItemKVP.Value.Equipment.isEquipment 
				&& 
				possibleItemKVP.Value.Equipment.isGear)
			{
				this._allPossibleGear.Add(possibleItemKVP.Key, possibleItemKVP.Value);
			}
		}
		
		this.unequippedEquipmentManager.Init(playerEquipment.playerInactiveEquipment, this._allPossibleGear, this.GearColumnItemClicked);
		
		// The slot manager also receives the unequip and third-slot purchase callbacks, which
		// write back into playerEquipment.
		this.equippedManager.Init(equippedGear, thirdSlotFull, this.OnUnrquip, playerEquipment.thirdSlotItem, this.OnBoughtThirdSlot);
	}
	
	public void OnBoughtThirdSlot()
	{
		UILog.Log("Bought third slot");
		// Adding the third-slot item to the active list lets the next Init find it there and
		// report the slot as full.
		playerEquipment.playerActiveEquipment.Add((string) this.playerEquipment.thirdSlotItem.itemId);
	}
	
	private void OnUnrquip (ItemStaticProperties prop)
	{
		// Moves the ID from active to inactive, then rebuilds the column so the item reappears
		// there.
		playerEquipment.playerActiveEquipment.Remove((string)prop.itemId);
		playerEquipment.playerInactiveEquipment.Add((string)prop.itemId);
		UILog.Log("Add one more to itemCount");
		updateInactiveEqiupment();
	}
	
	public void OnNextOrBackButton(UIBasicButton whichButton)
	{
		// The screen is hidden and the final lists are logged before either callback runs.
		this.ExitController();
		if (whichButton == this.nextButton)
		{
			if (null != this._onNextButtonExternalCallback)
			{
				this._onNextButtonExternalCallback(this.playerEquipment);
			}
		}
		else if (whichButton == this.backButton)
		{
			if (null != this._onBackButtonExternalCallback)
			{
				this._onBackButtonExternalCallback(this.playerEquipment);
			}
		}
		else
		{
			Error.Log("Unhandled button click");
		}
	}
	
	void ExitController ()
	{
		UILog.Log("Next button hit.");
		UILog.Log("Equipped: " + SerializationObjectExtension.JsonSerialize(this.playerEquipment.playerActiveEquipment));
		UILog.Log("Unequipped: " + SerializationObjectExtension.JsonSerialize(this.playerEquipment.playerInactiveEquipment));
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Returns a JSON serialized stituation of the state.
	/// </summary>
	/// <returns>
	/// The string
	/// </returns>
	public override string ToString ()
	{
		return "Equipped: " + SerializationObjectExtension.JsonSerialize(this.playerEquipment.playerActiveEquipment) + "Unequipped: " + SerializationObjectExtension.JsonSerialize(this.playerEquipment.playerInactiveEquipment);
	}
	
	public void BounceGearItem(ItemStaticProperties gearItem)
	{
		this.unequippedEquipmentManager.BounceGearItem(gearItem);
	}
}
