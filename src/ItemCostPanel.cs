/*
 * Fills a cost bar for one item: build time, then either a cash price, a store price, or scrap and
 * oil, plus energy and a prerequisite line. Callers pass the item and the item that builds or
 * upgrades into it; that overload works out the purchase status and upgrade mode, and the second
 * Set then hides every display and re-shows the ones that apply. In scrapping mode the figures
 * become refunds scaled by the item's return percentage, and the prerequisite line stays hidden.
 * Lock only recolors what is already shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemCostPanel : MonoBehaviour
{
	/// <summary>
	/// One icon-and-number pair; Show and Set do nothing when their object is unassigned, and
	/// Exists requires both objects so callers can skip costs a panel was built without.
	/// </summary>
	[System.Serializable]
	public class CostDisplay
	{
		public GameObject parent;

		public UILabel amount;
		
		public void Show(bool show)
		{
			if(parent)
			{
				parent.SetActive(show);
			}
		}
		
		public void Set(float amt, Color c)
		{
			if(amount)
			{
				amount.text = amt.ToString();
				amount.color = c;
			}
		}

		public void Set(string amt, Color c)
		{
			if(amount)
			{
				amount.text = amt;
				amount.color = c;
			}
		}
		
		public bool Exists()
		{
			return parent != null && amount != null;
		}
	}

	public CostDisplay scrapCost;
	public CostDisplay oilCost;

	public CostDisplay energyCost;
	public CostDisplay cashMoneyCost;

	public CostDisplay realMoneyCost;
	
	public CostDisplay timeCost;
	
	public GameObject prereqParent;
	public GameObject prereqLevelBadgeParent;
	public UILabel prereqLevelBadgeLabel;
	public UILabel prereqLabel;
	public UILabel requiresLabel;

	public Color lockedColor = Color.grey;
	public Color availableColor = Color.white;
	public Color unavailableColor = Color.red;
	public Color addingColor = Color.green;

	/// <summary>
	/// When true, scrap and oil are shown independently, each only if positive; when false, they
	/// appear together whenever either is positive.
	/// </summary>
	public bool hideEmptyCosts = false;

	public bool showZeroEnergy = false;
	
	/// <summary>
	/// Only the three-argument Set updates isUpgrade; the four-argument Set reads whatever the last
	/// such call left.
	/// </summary>
	private bool isUpgrade = false;
	private ItemStaticProperties props = null;
	private ItemStaticProperties builtBy = null;
	
	public void Set(ItemStaticProperties props, ItemStaticProperties builtBy, bool scrapping = false)
	{
		this.builtBy = builtBy;
		PurchaseStatus status = ItemStaticProperties.checkPurchaseRequirements(props, builtBy);
		// An upgrade is detected when builtBy upgrades into props; otherwise builtBy is kept only
		// for the prerequisite check and is not passed on as upgradingFrom.
		isUpgrade = builtBy != null && builtBy.upgradesTo != null && builtBy.upgradesTo == props;
		if(isUpgrade) {
			Set (props, status, builtBy, scrapping);
		} else {
			Set (props, status, null, scrapping);
		}
	}
	
	/// <summary>
	/// Populates the cost bar respectively given the necessary data.  Enough flexibility
	/// to use this for Upgrading costs or full item costs.
	///
	/// If you pass in the upgradingFrom parameter, it will display what it will cost to upgrade
	/// to target
	/// </summary>
	public void Set(ItemStaticProperties props, PurchaseStatus status, ItemStaticProperties upgradingFrom = null, bool scrapping = false)
	{
		this.props = props;
		if(upgradingFrom != null) {
			builtBy = upgradingFrom;
		}
		
		HideEverything();
		
		if(timeCost.Exists()) {
			timeCost.Show(true);
			// secondsToComplete is scaled to milliseconds for the formatter, so 90 seconds is
			// passed as 90000.
			timeCost.Set(Util.MsToHumanReadable(props.Cost.secondsToComplete * 1000,true), Color.black);
		}
		
		
		int scrapAmt = props.Cost.scrap;
		int oilAmt = props.Cost.oil;
		int cashAmt = props.Cost.cashMoney;
		// Decided before the cash, store and scrap branches, so energy can appear alongside any of
		// them.
		bool energyHasCost = energyCost.Exists() && (showZeroEnergy || props.Cost.energy > 0);
		
		// A cash price takes priority over a store price, and either one leaves scrap and oil
		// hidden.
		if(cashMoneyCost.Exists() && cashAmt > 0)
		{
			cashMoneyCost.Show(true);
			if(scrapping) {
				// The refund is truncated to an int: cash of 250 with a 0.5 return shows 125 in
				// addingColor.
				int cashRefund = (int)(cashAmt * (props.Scrappable.percentageResourcesReturned));
				cashMoneyCost.Set(cashRefund, cashRefund > 0 ? addingColor : availableColor);
			} else {
				cashMoneyCost.Set(cashAmt, Util.CheckPurchaseStatus(status, PurchaseStatus.NotEnoughCashMoney) ? unavailableColor : availableColor);
			}
		}
		else if(realMoneyCost.Exists() && props.Prerequisites.IAP.Length > 0)
		{
			realMoneyCost.Show(true);
			if(props.Prerequisites.IAPprice.Length > 0)
			{	
				realMoneyCost.Set(props.Prerequisites.IAPprice, availableColor);
			}
			else
			{
				realMoneyCost.Set("...", availableColor);
			}
		}
		else
		{
			bool showScrap = false;
			bool showOil = false;

			if(hideEmptyCosts)
			{
				showScrap = scrapCost.Exists() && scrapAmt > 0;
				showOil = oilCost.Exists() && oilAmt > 0;
			}
			else
			{
				if(oilCost.Exists() && scrapCost.Exists())
				{
					// For example, scrap 100 and oil 0 shows both displays, with oil reading 0.
					if(scrapAmt > 0 || oilAmt > 0)
					{
						showScrap = true;
						showOil = true;
					}
				}
			}
			
			if(showScrap) {
				scrapCost.Show(true);
				if(scrapping) {
					scrapCost.Set((int)((float)scrapAmt*props.Scrappable.percentageResourcesReturned), ((float)scrapAmt*props.Scrappable.percentageResourcesReturned) > 0 ? addingColor : availableColor);
				} else {
					scrapCost.Set(scrapAmt, Util.CheckPurchaseStatus(status, PurchaseStatus.NotEnoughScrap) ? unavailableColor : availableColor);
				}
			}
			if(showOil) {
				oilCost.Show(true);
				if(scrapping) {
					oilCost.Set((int)((float)oilAmt*props.Scrappable.percentageResourcesReturned), ((float)oilAmt*props.Scrappable.percentageResourcesReturned) > 0 ? addingColor : availableColor);
				} else {
					oilCost.Set(oilAmt, Util.CheckPurchaseStatus(status, PurchaseStatus.NotEnoughOil) ? unavailableColor : availableColor);
				}
			}
		}
		
		if(energyHasCost)
		{
			energyCost.Show(true);
			Color c = Util.CheckPurchaseStatus(status, PurchaseStatus.NotEnoughEnergy) ? unavailableColor : availableColor;
			if(scrapping) {
				c = addingColor;
			}
			// An upgrade shows only the extra energy: a target of 300 over a current 200 shows
			// 100.
			if(isUpgrade && upgradingFrom != null) {   
				energyCost.Set(props.Cost.energy - upgradingFrom.Cost.energy, c);
			} else {
				energyCost.Set(props.Cost.energy, c);
			}
		}
		if(!scrapping)
			SetPrereqText(props);
	}
	
	/// <summary>
	/// The time display is not hidden here; Set shows it again whenever it exists.
	/// </summary>
	private void HideEverything()
	{
		cashMoneyCost.Show(false);
		realMoneyCost.Show(false);
		oilCost.Show(false);
		scrapCost.Show(false);
		energyCost.Show(false);
		if (prereqParent != null) {
			prereqParent.SetActive(false);
		}
	}
	
	/// <summary>
	/// Recolors only, keeping amounts and visibility from the last Set, so it must be called after
	/// Set, which resets the colors.
	/// </summary>
	public void Lock()
	{
		if(cashMoneyCost.Exists())
		{
			cashMoneyCost.amount.color = lockedColor;
		}

		if(realMoneyCost.Exists())
		{
			realMoneyCost.amount.color = lockedColor;
		}
		
		if(oilCost.Exists())
		{
			oilCost.amount.color = lockedColor;
		}
		
		if(scrapCost.Exists())
		{
			scrapCost.amount.color = lockedColor;
		}
		
		if(energyCost.Exists())
		{
			energyCost.amount.color = lockedColor;
		}
	}
	
	/// <summary>
	/// Checks in order and shows only the first case that applies: a missing required item (only
	/// the first listed one is named), a level above the player's, then an owned count already at
	/// maxCanExist; otherwise the line is cleared and hidden. The item check uses the props and
	/// builtBy fields set by Set, not the argument.
	/// </summary>
	private void SetPrereqText(ItemStaticProperties props)
	{
		if(prereqLabel != null)
		{
			List<ItemStaticProperties> required = props.Prerequisites.itemsMustExist;
			if(required != null && required.Count > 0 && !PlayerItemHelper.HasRequiredItems(this.props, builtBy))
			{
				prereqLabel.text = required[0].itemId.Name;
				
				if(prereqParent)
				{
					prereqParent.SetActive(true);
				}

				if(prereqLevelBadgeParent)
				{
					// Writes a badge such as V2 without reactivating the badge parent; when the
					// required item has neither an upgrade nor a version above 1, the badge parent
					// is hidden.
					if((prereqLevelBadgeLabel && (required[0].upgradesTo != null || required[0].upgradeVersionNumber > 1)))
					{
						prereqLevelBadgeLabel.text = "V"+required[0].upgradeVersionNumber;
					}
					else
					{
						prereqLevelBadgeParent.SetActive(false);
					}
				}
			}
			else if (props.Prerequisites.levelRequirement > Model.model.currentPlayer.level) {
				if (requiresLabel != null) {
					requiresLabel.text = "Requires:";
				}
				prereqLabel.text = "Level "+props.Prerequisites.levelRequirement;
				
				if(prereqParent)
				{
					prereqParent.SetActive(true);
				}

				if(prereqLevelBadgeParent)
				{
					prereqLevelBadgeParent.SetActive(false);
				}
			}
			else if (props.Prerequisites.maxCanExist > 0 && Model.model.currentPlayer.GetCountOfItemPlayerOwns(props) >= props.Prerequisites.maxCanExist) {
				if (requiresLabel != null) {
					requiresLabel.text = "   Limit:";
				}
				prereqLabel.text = "Max "+props.Prerequisites.maxCanExist;
				
				if(prereqParent)
				{
					prereqParent.SetActive(true);
				}

				if(prereqLevelBadgeParent)
				{
					prereqLevelBadgeParent.SetActive(false);
				}
			}
			else
			{
				prereqLabel.text = string.Empty;

				if(prereqParent)
				{
					prereqParent.SetActive(false);
				}
			}
		}
	}
}
