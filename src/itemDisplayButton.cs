/*
 * Shows one store item as a clickable tile with its name, art, rarity, description, unit count,
 * cost and lock state. Init binds the item and the handlers, then calls Refresh. Refresh also runs
 * on each player resource change while the tile is enabled and recomputes the count and purchase
 * status. A tile click raises Clicked only when the purchase is allowed, while the buy button
 * always raises BuyButtonClicked. Both clicks clear the item's badge. Until the tutorial is
 * complete, the tile's collider is turned off for items that cannot be bought or that the active
 * tutorial disables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDisplayButton : MonoBehaviour
{
  public UILabel nameLabel;
  public GameObject itemDisplayParent;
  public UISprite backgroundSprite;
  
  public GameObject countParent;
  public UILabel countLabel;
  
  public UIBasicButton buyButton;

  public List<GameObject> buyNowItems;

  public UILabel lockLabel;
  public List<GameObject> lockItems;
  
  public ItemCostPanel itemCostPanel;

  public UI_RarityIcon rarityIcon;
  
  public UILabel descriptionLabel;

  public GameObject badgeParent;
  
  public event Action<ItemDisplayButton> Clicked;
  public event Action<ItemDisplayButton> BuyButtonClicked;

  private ItemStaticProperties itemProperties;
  public ItemStaticProperties ItemProperties { get { return itemProperties; } }
  
  private ItemStaticProperties builtByProperties;
  public ItemStaticProperties BuiltBy { get { return builtByProperties; } }

  private GameObject art;
  
  private PurchaseStatus purchaseStatus;

  void SetName(string myName) {
    if (nameLabel != null) {
      nameLabel.text = myName.ToUpper();
    }
  }

  void SetCount(int count) {
    if (countLabel) {
      countLabel.text = count.ToString();
    }
  }

  /// <summary>
  /// Returns null when no model is available, so OnEnable and OnDisable skip the resource events.
  /// </summary>
  private Player player {
    get {
      return Model.modelIsAvailable ?  Model.model.currentPlayer : null;
    }
  }

  /// <summary>
  /// Every enable hides the badge. Only Init turns it back on, from the BadgeManager state.
  /// </summary>
  void OnEnable() {
    if (player != null) {
      player.OnEnergyChanged += Refresh;
      player.OnOilChanged +=  Refresh;
      player.OnScrapChanged +=  Refresh;
    }
    EnableBadge(false);
  }

  void OnDisable() {
    if (player != null) {
      player.OnEnergyChanged -= Refresh;
      player.OnOilChanged -=  Refresh;
      player.OnScrapChanged -=  Refresh;
    }
  }

  public void Init(ItemStaticProperties props, ItemStaticProperties builtBy = null) {
    this.itemProperties = props;
    this.builtByProperties = builtBy;

    // The old art is destroyed before the null check, so Init(null) clears the art and returns,
    // leaving the other visuals as they were.
    if (art){
      Destroy(art);
    }

    if (itemProperties == null) {
      return;
    }

    if (itemProperties.Equipment.isEquipment && rarityIcon != null) {
      rarityIcon.gameObject.SetActive(true);
      rarityIcon.SetRarity(itemProperties.itemId.rarity);
    }
    else if (rarityIcon != null) {
      rarityIcon.gameObject.SetActive(false);
    }

    SetName(itemProperties.itemId.Name);
    
    if (descriptionLabel != null) {
      descriptionLabel.text = props.itemId.Description;
      // For currency items the description is replaced with refill text. Scrap is checked first,
      // so oil text appears only when the scrap reward is not positive. The bonus line is added
      // only for a reward above 3; for example, a reward of 10 adds "+10% bonus!".
      if (Util.HasTag(props.itemTags, ItemTags.Currency)) {
        if(props.Reward.scrap > 0) {
          descriptionLabel.text = "Refill your Scrap Reserves by " + CurrencyTuningValues.CashMoneyToScrap(props.Cost.cashMoney, props.Reward.scrap) + ".";
          if(props.Reward.scrap > 3) {
            descriptionLabel.text += "\n+" + props.Reward.scrap + "% bonus!";
          }
        } else if (props.Reward.oil > 0) {
          descriptionLabel.text = "Refill your Oil Reserves by " + CurrencyTuningValues.CashMoneyToOil(props.Cost.cashMoney, props.Reward.oil) + ".";
          if(props.Reward.oil > 3) {
            descriptionLabel.text += "\n+" + props.Reward.oil + "% bonus!";
          }
        }
      }
    }
    
    art = itemProperties.Shoppable.LoadArt(itemDisplayParent);
    // The handler is removed before it is added, so calling Init more than once on the same tile
    // still leaves one click handler.
    UIEventListener.Get(this.gameObject).onClick -= this.OnButtonClicked;
    UIEventListener.Get(this.gameObject).onClick += this.OnButtonClicked;
    if (buyButton != null) {
      // Assigned with "=", so repeated Init calls keep a single buy handler.
      buyButton.Clicked = this.OnBuyButtonClicked;
    }
    
    Refresh();
    
    if (BadgeManager.IsItemBadged(props)){
      EnableBadge(true);
    }
  }
  
  public void Refresh() {    
    // Resource events that arrive before Init, or after Init(null), do nothing.
    if (itemProperties == null) {
      return;
    }
    UpdateCount();
    UpdatePurchaseStatus();
  }
  
  /// <summary>
  /// The event is raised whatever the purchase status is; the status is refreshed first so the cost
  /// and lock visuals are current.
  /// </summary>
  private void OnBuyButtonClicked(UIBasicButton obj) {
    UpdatePurchaseStatus();
    if (BuyButtonClicked != null) {
      BuyButtonClicked(this);
    }
    EnableBadge(false);
    BadgeManager.ToggleItemBadge(itemProperties, false);

  }

  private void OnButtonClicked(GameObject button) {  
    UpdatePurchaseStatus();
    if (Util.CheckPurchaseStatus(purchaseStatus, PurchaseStatus.Allowed) && Clicked != null) {
      Clicked(this);
    }
    EnableBadge(false);
    BadgeManager.ToggleItemBadge(itemProperties, false);
  }

  /// <summary>
  /// Only a NotEnoughLevel status locks the tile. It grays the buy button and disables its
  /// UIImageButton, and any other status restores them. Other failing statuses leave the tile
  /// unlocked but still block OnButtonClicked.
  /// </summary>
  private void UpdatePurchaseStatus() {
    purchaseStatus = ItemStaticProperties.checkPurchaseRequirements(itemProperties, builtByProperties);
    
    // visual updates
    if (itemCostPanel != null) {
      itemCostPanel.Set(itemProperties, builtByProperties, false);
    }

    bool bLock = Util.CheckPurchaseStatus(purchaseStatus, PurchaseStatus.NotEnoughLevel);
    Lock(bLock);
    if (bLock){ 
      if(buyButton){
        if(buyButton.label){
			buyButton.label.color = Color.gray;
		}
        if (buyButton.backgroundSprite){
          buyButton.backgroundSprite.spriteName = "btn_sec_grayed";
        }

        UIImageButton myButton = buyButton.GetComponent<UIImageButton>();
        if (myButton){
          myButton.enabled = false;
        }
      }
    }
    else {
	    if(buyButton){
	      if(buyButton.label){
	        buyButton.label.color = Color.white;
	      }
	      if(buyButton.backgroundSprite){
	        buyButton.backgroundSprite.spriteName = "btn_sec";
	      }
	      UIImageButton myButton = buyButton.GetComponent<UIImageButton>();
	      if (myButton){
	        myButton.enabled = true;
	      }
	    }
	  }

    // force the tutorial purchase states
    if(MissionSystem.isTutorialComplete == false && purchaseStatus != PurchaseStatus.Allowed)
    {
      EnableInteraction(false);
    }
    else
    {
      EnableInteraction(true);
    }
  }

  /// <summary>
  /// Reads the current player from the model directly, without the availability check. The count
  /// parent is toggled when it is assigned; otherwise the label itself is toggled.
  /// </summary>
  private void UpdateCount() {
    if (Util.HasTag(itemProperties.itemTags, ItemTags.Unit)) {
      SetCount(Model.model.currentPlayer.GetAvailableUnitCount(itemProperties));
      
      if (countParent != null && !countParent.activeInHierarchy){ 
        countParent.SetActive(true);
      }
      else if (countLabel != null && !countLabel.gameObject.activeInHierarchy){ 
        countLabel.gameObject.SetActive(true);
      }

    }
    else {
      
      if (countParent != null && countParent.activeInHierarchy){ 
        countParent.SetActive(false);
      }
      else if (countLabel != null && countLabel.gameObject.activeInHierarchy){ 
        countLabel.gameObject.SetActive(false);
      }
    }
  }

  private void Lock(bool bLock) {

    if (lockLabel != null) {
      lockLabel.gameObject.SetActive(bLock);
    }

    // lockItems and buyNowItems are shown opposite to each other, and both lists must be non-null.
    foreach (GameObject g in lockItems) {
      g.SetActive(bLock);
    }

    foreach (GameObject g in buyNowItems) {
      g.SetActive(!bLock);
    }
    
    // Remove cost if locked.
    if (bLock && itemCostPanel != null) {
      itemCostPanel.Lock();
    }
    
    if (bLock && lockLabel != null) {
      lockLabel.text = GetLockText();
    }
  }

  /// <summary>
  /// The lock text is just the required level as a number, for example "5"; it is empty when the
  /// item is not level-locked.
  /// </summary>
  private string GetLockText() {
    if (Util.CheckPurchaseStatus(purchaseStatus, PurchaseStatus.NotEnoughLevel)){
      return itemProperties.Prerequisites.levelRequirement.ToString();
    }
    return string.Empty;
  }

  public void EnableBadge(bool enableBadge){
    if (badgeParent != null){
      badgeParent.SetActive(enableBadge);
    }
  }  
  
  /// <summary>
  /// A request to enable is turned into disable while the tutorial runs if the active tutorial
  /// mission's intro has a DisableStoreItem command for this item. Requests to disable are never
  /// overridden.
  /// </summary>
  public void EnableInteraction(bool enable)
  {
    if(MissionSystem.isTutorialComplete == false && enable == true)
    {
      MissionObject activeMission = MissionSystem.GetActiveMission(MissionType.Tutorial);
      if(activeMission != null)
      {
        foreach(MissionExecute execute in activeMission.executeIntro)
        {
          if(execute.command == MissionExecute.Command.DisableStoreItem && execute.item == itemProperties)
          {
            enable = false;
            break;
          }
        }
      }
    }

    if(gameObject.collider != null)
    {
      gameObject.collider.enabled = enable;
    }
  }
  
}
