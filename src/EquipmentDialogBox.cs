/*
 * Shows one item's name, description, use type and cash cost in a dialog and passes the player's
 * choice on to callbacks. setItem fills the labels and wires the OK button, the Cancel button and
 * a back-button action. OK hands the item to StoreUpsellFlow, whose result hides the dialog and
 * calls either the OK or the cancel callback. Cancel and back both hide the dialog and call the
 * cancel callback.
 */
using System;
using UnityEngine;

public class EquipmentDialogBox : MonoBehaviour
{
	[SerializeField]
	private UIBasicButton CancelButton;
	
	[SerializeField]
	private UIBasicButton OKButton;

	[SerializeField]
	private UILabel costAmount;
	
	[SerializeField]
	private UILabel description;
	
	[SerializeField]
	private UIEquipmentListElement equipmentItem;
	
	[SerializeField]
	private UILabel isSingleUseOrIsPermanent;
	
	[SerializeField]
	private ItemStaticProperties itemToDisplay;

	[SerializeField]
	private UILabel title;

	private static Vector3 localPosition = new Vector3(0f, 0f, -250f);

	private static Vector3 localScale = Vector3.one;

	public EquipmentDialogBox()
	{
	}

	public void Awake()
	{
		this.setNullClickHandler();
	}

	[ContextMenu("test this item without running")]
	private void setNullClickHandler()
	{
		// Fills the dialog from the inspector-set item, with a count of 0 or 1 chosen at random
		// and no callbacks; does nothing when no item is set.
		if (this.itemToDisplay != null)
		{
			this.setItem(this.itemToDisplay, (UnityEngine.Random.value < 0.5f ? 0 : 1), null, null);
		}
	}

	public ItemStaticProperties getItemThatWasDisplayed()
	{
		return this.itemToDisplay;
	}

	public void Init(Transform parentGO)
	{
		// Reparents the dialog under parentGO, places it at the shared local position (z of -250)
		// and sets unit scale.
		base.gameObject.transform.parent = parentGO;
		base.gameObject.transform.localPosition = EquipmentDialogBox.localPosition;
		base.gameObject.transform.localScale = EquipmentDialogBox.localScale;
	}

	public void setItem(ItemStaticProperties displayMeIn, int countOfItemDisplaying, Action OnOK = null, Action OnCancel = null)
	{
		base.gameObject.SetActive(true);
		this.itemToDisplay = displayMeIn;
		this.equipmentItem.setEquipment(this.itemToDisplay, countOfItemDisplaying);
		this.title.text = this.itemToDisplay.itemId.Name;
		this.description.text = this.itemToDisplay.itemId.Description;
		if (displayMeIn.Equipment.isPermanent(displayMeIn))
		{
			this.isSingleUseOrIsPermanent.text = "Infinite Use";
		}
		else
		{
			this.isSingleUseOrIsPermanent.text = "Single Use";
		}
		this.costAmount.text = this.itemToDisplay.Cost.cashMoney.ToString();
		// Clicked is assigned rather than added to, so each setItem call replaces the earlier
		// handlers and only the latest callbacks fire.
		this.OKButton.Clicked = (UIBasicButton button) => {
			this.OnOKButtonClicked(displayMeIn, OnOK, OnCancel);
            
		};
		this.CancelButton.Clicked = (UIBasicButton button) => {
			
			base.gameObject.SetActive(false);
			if (OnCancel != null)
			{
				OnCancel();
			}
            
		};
		// The lambda reads its own variable, so it can pop itself from the input manager when it
		// runs.
		Action action = null;
		action = () => {
			InputManager.Instance.PopBackButtonAction(action);
			base.gameObject.SetActive(false);
			if (OnCancel != null)
			{
				OnCancel();
			}
		};
		InputManager.Instance.PushBackButtonAction(action);
	}

	private void OnOKButtonClicked(ItemStaticProperties props, Action OnOKSuccess, Action OnCancelledPurchase)
	{
		
		// The dialog stays visible until the upsell flow reports its result.
		StoreUpsellFlow.Start(props, (bool upsellSuccess) => {
			base.gameObject.SetActive(false);
			if (upsellSuccess)
			{
				if (OnOKSuccess != null)
				{
					OnOKSuccess();
				}
			}
			else if (OnCancelledPurchase != null)
			{
				OnCancelledPurchase();
			}
            
		});
       
	}

	public void Show(bool show)
	{
		base.gameObject.SetActive(show);
	}
}
