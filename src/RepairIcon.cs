/*
 * Floating repair-cost badge for an item instance. While enabled, it follows the current player's
 * scrap and equip changes, shows the item's repair cost, and turns the label red when scrap is
 * below that cost.
 */
using UnityEngine;


public class RepairIcon : MonoBehaviour 
{
	public ItemInstance item = null;
	
	public UILabel scrapCostLabel;
	
	private int scrapCost = 0;
	
	void OnEnable()
	{
		if( Model.model != null && Model.model.currentPlayer != null )
		{
			// Handlers are added here and removed in OnDisable; if no player exists at enable
			// time, none are attached.
			Model.model.currentPlayer.OnScrapChanged += CheckAffordability;
			Model.model.currentPlayer.OnEquipChanged += SetScrapCost;
		}
	}

	void OnDisable()
	{
		if( Model.model != null && Model.model.currentPlayer != null )
		{
			Model.model.currentPlayer.OnScrapChanged -= CheckAffordability;
			Model.model.currentPlayer.OnEquipChanged -= SetScrapCost;
		}
	}
	
	void LateUpdate()
	{
		UpdatePosition();
	}
	
	void UpdatePosition()
	{
		transform.localPosition = item.Properties.MapDisplayable.displayDestroyed.offset;
		transform.rotation = Util.billboardRotation;
		// After the billboard rotation, it moves 5 units back along its facing and 1.8 up, so the
		// offset follows that orientation.
		transform.localPosition += transform.forward * -5 + transform.up * 1.8f;
	}
	
	public void AttachTo( Transform parent )
	{
		transform.parent = parent;
		UpdatePosition();
		gameObject.SetActive( true );
		SetScrapCost();
	}
	
	public void SetScrapCost()
	{
		if( Model.model == null || Model.model.currentPlayer == null )
			return;

		scrapCost = item.EquippedProperties.RepairCost;
		
		scrapCostLabel.text = scrapCost.ToString();
		
		CheckAffordability();
	}
	
	private void CheckAffordability()
	{
		if( Model.model != null && Model.model.currentPlayer != null )
		{
			bool canAfford = Model.model.currentPlayer.scrap >= scrapCost;
			
			scrapCostLabel.color = ( canAfford ? Color.white : Color.red );
		}
	}
}
