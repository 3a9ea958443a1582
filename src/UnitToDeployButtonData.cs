/*
 * A deploy button for one unit type. Setting propsToDisplay fills its name and sprite and
 * refreshes the available count, and a click passes the button to the callback stored by
 * SetOnClicked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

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
		
		// Without a model or current player, the count is randomly 0 or 1 instead of coming from
		// UnitDeployManager.
		if (Model.model != null) {
			player = Model.model.currentPlayer;
		}
				
		if (player != null) {
			numUnits = UnitDeployManager.instance.AvailableUnitsOfType(_propsToDisplay);
		}
		else {
			numUnits = (UnityEngine.Random.value > 0.5f ? 0 : 1);
		}
				
		// A count of zero hides the number badge and leaves the old label text in place.
		if (numUnits > 0 ) {
			NumberOfUnitsBackgroundToTurnOffAndOn.SetActive(true);

			NumberOfUnitsLabel.text = numUnits.ToString();					
		} else {			
			NumberOfUnitsBackgroundToTurnOffAndOn.SetActive(false);
		}

		// Any badge of an ItemDisplayButton on the same object is hidden on every refresh.
		ItemDisplayButton displayButton = gameObject.GetComponent<ItemDisplayButton>();
		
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
		
		// The value must not be null, because its name and sprite are read before the count is
		// refreshed.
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
