/*
 * Shows one item in a detail panel whose mode, chosen in Init, decides what appears: the cost
 * panel, stat lines, summary text, big art, and the main button's label and click handler. Init
 * must run before the panel is useful, because UpdateCost and every button handler read the item,
 * mode and builtBy fields it stores. A main-button click is forwarded to one of the public Action
 * fields, which the owner assigns. While enabled, the panel listens to the current player's
 * energy, oil and scrap changes so the cost panel stays current. On disable it stops listening and
 * saves data.
 */
using UnityEngine;

public class ItemDetailPanel : MonoBehaviour {
  public UIBasicButton mainButton;
	public GameObject nameIconParent; //HACK, since the art dimensions are all different & NGUI won't do pixel scale when set from enableWidget, squishing instead of scripts.
	public UISprite nameIcon;
  public UILabel nameLabel;
  public UI_RarityIcon rarityIcon;
  public GameObject itemDisplayParent;
  public System.Collections.Generic.List<GameObject> statLabelObjects;
  public GameObject summaryLabelParent;
  public ItemCostPanel itemCostPanel;

  public GameObject levelBadgeParent;
  public UILabel levelLabel;
  
  ItemStaticProperties itemProperties;
  public ItemStaticProperties ItemProperties { get { return itemProperties; } }
  
  PanelType panelType;
  ItemInstance itemInstance;

  /// <summary>
  /// Passed to the cost panel with the item, and used as the base item when BuildingUpgrade
  /// compares stats against the upgrade.
  /// </summary>
  ItemStaticProperties builtBy;
  
  /// <summary>
  /// The loaded big art, kept so the next Init can destroy it and only one copy stays under
  /// itemDisplayParent.
  /// </summary>
  GameObject art;

  /// <summary>
  /// Callbacks the owner assigns. If the matching one is null, a main-button click does nothing.
  /// </summary>
  public System.Action<ItemStaticProperties> BuyBuilding;
  public System.Action<ItemStaticProperties> UpgradeBuildingConfirm;
  public System.Action<ItemInstance> ScrapBuildingConfirm;
  public System.Action<ItemStaticProperties> UpgradeUnit;
  public System.Action<ItemStaticProperties> TrainUnit;
  public System.Action<ItemStaticProperties> Equip;
  public System.Action<ItemStaticProperties> Unequip;

  private System.Collections.Generic.List<UILabel> statLabels;

  /// <summary>
  /// NGUI color tags built on first use by GetStatColorTag and then reused, so changing the three
  /// stat colors after that has no effect on them.
  /// </summary>
  string colorTagUpgrade;
  string colorTagDowngrade;
  string colorTagNormal;

  public Color normalNameColor = Color.white;
  public Color statUpgradeColor = Color.green;
  public Color statDowngradeColor = Color.red;
  public Color statNormalColor = Color.white;

  /// <summary>
  /// Subscribes only if a model and current player exist at enable time; OnDisable removes the same
  /// three handlers.
  /// </summary>
  void OnEnable(){
    if (Model.model != null){
      Player player = Model.model.currentPlayer;
      if (player != null){
        player.OnEnergyChanged += UpdateCost;
        player.OnOilChanged +=  UpdateCost;
        player.OnScrapChanged +=  UpdateCost;
      }
    }
  }

  void OnDisable() {
    if (Model.model != null){
      Player player = Model.model.currentPlayer;
      if (player != null){
        player.OnEnergyChanged -= UpdateCost;
        player.OnOilChanged -=  UpdateCost;
        player.OnScrapChanged -=  UpdateCost;
        
        // Data is saved every time the panel is disabled while a current player exists, not only
        // after a purchase.
        Services.SaveMyData();

      }
    }
  }

  /// <summary>
  /// Called from Init and on every resource change. BuildingScrap passes true as the third argument
  /// to the cost panel; BuildingUpgrade, UnitTraining and BuildingDetailWithBuy pass false.
  /// BuildingDetail, UnitUpgrade, Equip and Unequip hide the cost panel.
  /// </summary>
  private void UpdateCost(){

    if (itemCostPanel != null){
      if (panelType == PanelType.BuildingScrap){
        itemCostPanel.gameObject.SetActive(true);
        itemCostPanel.Set(itemProperties, builtBy, true);
      }
      else if (panelType == PanelType.BuildingUpgrade || panelType == PanelType.UnitTraining || panelType == PanelType.BuildingDetailWithBuy ){
        itemCostPanel.gameObject.SetActive(true);
        itemCostPanel.Set(itemProperties, builtBy, false);
      }
      else {
        itemCostPanel.gameObject.SetActive(false);
      } 
    }
  }

  public enum PanelType {
    BuildingDetail,
    BuildingDetailWithBuy,
    UnitTraining,
    UnitUpgrade,
    BuildingUpgrade,
    BuildingScrap,
    Equip,
    Unequip,
  }

  /// <summary>
  /// Keeps the instance so BuildingDetail can summarise what is equipped on it and BuildingScrap
  /// can pass it to ScrapBuildingConfirm.
  /// </summary>
  public void Init(ItemInstance instance, PanelType pt, ItemStaticProperties builtBy){
    this.itemInstance = instance;
    Init(instance.Properties, pt, builtBy);
  }

  /// <summary>
  /// This overload does not reset itemInstance, so it keeps whatever an earlier instance-based call
  /// stored. Callers can run Init again on the same panel: the stat labels, summary, art and button
  /// are reset each time before the new mode is applied.
  /// </summary>
  public void Init(ItemStaticProperties props, PanelType pt, ItemStaticProperties builtBy){
    this.builtBy = builtBy;
    this.panelType = pt;
    this.itemProperties = props;
    
    if (nameLabel != null) {
      // The name stays empty, and an error is logged, when the properties, their id or the name
      // are missing.
      string tempName = string.Empty;
      if (itemProperties != null && itemProperties.itemId != null){
        if (itemProperties.itemId.Name != null){
          tempName = itemProperties.itemId.Name.ToLower();
        }
        else {
          Error.Log("Name on equipment is null" + itemProperties.itemId);
        }
      } else {
        Error.Log("Itemprops are nul");
      }

      nameLabel.text = tempName;
    }
    
    if (levelBadgeParent != null){
      // The badge shows for any item with a next upgrade or a version above 1, for example "V2". A
      // first version with no upgrade hides it.
      if (levelLabel && (props.upgradesTo != null
            || props.upgradeVersionNumber > 1 )){
         levelBadgeParent.SetActive(true);
         levelLabel.text = "V" + props.upgradeVersionNumber;
      }
      else {
         levelBadgeParent.SetActive(false);
      }
    }
    
    // Hide icons or show icons based on whether they get used.
    if (panelType == PanelType.UnitTraining && itemProperties.Shoppable.icon.displayType == ItemDisplayProperties.DisplayType.SpriteFromAtlas && itemProperties.Shoppable.icon.HasSomethingToDisplay()){      
        
      #region icons & sprites & stuff
      if (nameIcon != null){
        nameIcon.atlas = itemProperties.Shoppable.icon.atlas;
        nameIcon.spriteName = itemProperties.Shoppable.icon.spriteName;
        nameIcon.MakePixelPerfect();
      }
      
      if (nameIconParent != null){
        nameIconParent.SetActive(true);
      }
      else if (nameIcon != null){
        nameIcon.gameObject.SetActive(true);
      }
      #endregion icons & stuff
      
    }
    else {
      #region icons part 2

      if (nameIconParent != null){
        nameIconParent.SetActive(false);
      }
      else if (nameIcon != null){
        nameIcon.gameObject.SetActive(false);
      } 
      #endregion icons part 2
    }

    // The rarity color and icon are used only in the Equip and Unequip modes; every other mode
    // resets the name to normalNameColor.
    if ((panelType == PanelType.Equip || panelType == PanelType.Unequip) && rarityIcon != null) {
      nameLabel.color = ApocGUI.GetRarityColor(itemProperties.itemId.rarity);
      rarityIcon.SetRarity(itemProperties.itemId.rarity);
      rarityIcon.gameObject.SetActive(true);
    }
    else {
      if (rarityIcon != null) {
        rarityIcon.gameObject.SetActive(false);
      }
      nameLabel.color = normalNameColor;
    }

    UpdateCost();
    
    if (this.summaryLabelParent != null) {
      this.summaryLabelParent.SetActive(false);
    }

    // All stat rows are hidden first, so rows filled by an earlier Init do not remain when the new
    // list is shorter.
    if (statLabelObjects != null) {
      if (statLabels == null) {
        statLabels = new System.Collections.Generic.List<UILabel>();
        for (int i = 0; i < statLabelObjects.Count; i++) {
          statLabels.Add(statLabelObjects[i].GetComponentInChildren<UILabel>());
        }
      }

      foreach (GameObject l in statLabelObjects) {
        l.SetActive(false);
      }
    }

    // Equip and Unequip show a summary headed by the rarity name in its color, closed by NGUI's
    // "[-]" tag, with the effect description on the next line.
    if (pt == PanelType.Equip || pt == PanelType.Unequip) {
      if (this.summaryLabelParent != null) {
        this.summaryLabelParent.SetActive(true);
        
        UILabel label = summaryLabelParent.GetComponentInChildren<UILabel>();
        string effectDescription;
        Util.GetItemSummary(props, out effectDescription);
        label.text = "[" + NGUITools.EncodeColor(ApocGUI.GetRarityColor(itemProperties.itemId.rarity)) + "]";
        label.text += itemProperties.itemId.rarity.ToString() + "[-]\n";
        label.text += effectDescription;
      }
    }
    else {
      System.Collections.Generic.List<string> strings;
      if (pt == PanelType.BuildingUpgrade) {
        strings = GetUpgradeStatList(builtBy, props);
      }
      else if (pt == PanelType.BuildingDetailWithBuy) {
        strings = GetBuyStatList(props);
      }
      else if (pt == PanelType.BuildingDetail) {
        strings = Util.GetEquippedSummaryList(itemInstance);
      }
      else if (pt == PanelType.UnitTraining) {
        strings = Util.GetEquippedSummaryList(props);
        // The cost is given in seconds and multiplied by 1000 for the millisecond formatter. For
        // example, 90 seconds becomes 90000 ms, rounded to the minute.
        strings.Insert(0, string.Format("Train Time: {0}", Util.MsToHumanReadable(props.Cost.secondsToComplete * 1000, roundToMinute:true)));
      }
      else {
        strings = Util.GetSummaryList(props);
      }

      // Each string fills one row in order. Strings beyond the number of row objects are dropped;
      // for example, five strings and four rows lose the fifth.
      for (int i = 0; i < strings.Count; i++) {
        if (i < statLabelObjects.Count) {
          statLabelObjects[i].SetActive(true);
          UILabel l = statLabelObjects[i].GetComponentInChildren<UILabel>();
          if (l != null) {
            l.text = strings[i];
          }
        }
      }
    }
    
    // The building modes overwrite the summary with the item's plain description. UnitTraining and
    // UnitUpgrade leave it hidden.
    if (pt == PanelType.BuildingScrap || pt == PanelType.BuildingUpgrade || pt == PanelType.BuildingDetail || pt == PanelType.BuildingDetailWithBuy){
      if (this.summaryLabelParent != null) {
        this.summaryLabelParent.SetActive(true);
        
        UILabel label = summaryLabelParent.GetComponentInChildren<UILabel>();
        label.text = itemProperties.itemId.Description;
      }
    }
  

    if (art){
      Destroy(art);
    }
    art = itemProperties.Shoppable.LoadBigArt(itemDisplayParent);
    // The button is shown first so that BuildingDetail is the only mode that hides it. Each case
    // assigns Clicked with "=", replacing the handler from any earlier Init.
    mainButton.Show(true);

    switch (panelType) {
      case PanelType.BuildingDetail:
        mainButton.Show(false);
        break;
      case PanelType.BuildingDetailWithBuy:
        mainButton.Init("build", true, true);
        mainButton.Clicked = OnBuyBuildingButton;
        break;
      case PanelType.UnitTraining:
        mainButton.Init("ADD", true, true);
        mainButton.Clicked = OnTrainUnitButton;
        break;
      case PanelType.UnitUpgrade:
        mainButton.Init("UPGRADE", true, true);
        mainButton.Clicked = OnUpgradeUnitButton;
        break;
      case PanelType.BuildingUpgrade:
        mainButton.Init("UPGRADE", true, true);
        mainButton.Clicked = OnUpgradeBuildingConfirmButton;
        break;
      case PanelType.BuildingScrap:
        mainButton.Init("sell", true, true);
        mainButton.Clicked = OnScrapBuildingConfirmButton;
        break;
      case PanelType.Equip:
        mainButton.Init("EQUIP", true, true);
        mainButton.Clicked = OnEquipEquipmentButton;
        break;
      case PanelType.Unequip:
        mainButton.Init("UNEQUIP", true, true);
        mainButton.Clicked = OnUnequipButton;
        break;
      default:
        break;
    }

    // Hide the tutorial highlighter on the upgraded button
    EffectsWidget effectsButton = mainButton.gameObject.GetComponentInChildren<EffectsWidget>();
    if(effectsButton != null)
    {
      if(MissionSystem.isTutorialComplete == true)
      {
        effectsButton.Deactivate();
      }
      else
      {
        effectsButton.Activate();
      }
    }

    // Don't disable clicking on item buttons
    if(MissionSystem.isTutorialComplete == true)
    {
      mainButton.gameObject.collider.enabled = true;
    }
  }
  
  /// <summary>
  /// Returns the upgrade tag for a positive difference, the downgrade tag for a negative one and
  /// the normal tag for zero. Each tag has the form "[rrggbb]" that NGUI labels read as a color.
  /// </summary>
  string GetStatColorTag(float statDiff) {
    if (string.IsNullOrEmpty(colorTagUpgrade)) {
      colorTagUpgrade = "[" + NGUITools.EncodeColor(statUpgradeColor) + "]";
    }
    if (string.IsNullOrEmpty(colorTagDowngrade)) {
      colorTagDowngrade = "[" + NGUITools.EncodeColor(statDowngradeColor) + "]";
    }              

    if (string.IsNullOrEmpty(colorTagNormal)) {
      colorTagNormal = "[" + NGUITools.EncodeColor(statNormalColor) + "]";
    }
    return statDiff > 0 ? colorTagUpgrade : statDiff < 0 ? colorTagDowngrade : colorTagNormal;
  }

  /// <summary>
  /// The build-time line is always first, ahead of the general summary lines.
  /// </summary>
  public static System.Collections.Generic.List<string> GetBuyStatList(ItemStaticProperties props) {
    var statList = Util.GetSummaryList(props);
    statList.Insert(0, string.Format("Build Time: {0}", Util.MsToHumanReadable(props.Cost.secondsToComplete * 1000, roundToMinute: true)));
    return statList;
  }

  /// <summary>
  /// Builds one colored line per stat the base item has, comparing the base item with its upgrade.
  /// Each percent is the change over the base value. For example, health going from 200 to 250
  /// gives a difference of 50 and "+25%". Any difference that is not positive prints "No Change"; a
  /// drop is still colored with the downgrade tag.
  /// </summary>
  System.Collections.Generic.List<string> GetUpgradeStatList(ItemStaticProperties baseProps, ItemStaticProperties upgradeProps) {
    var statList = new System.Collections.Generic.List<string>();

    // Passing -1 always gives the downgrade color, since the building is offline while it
    // upgrades.
    statList.Add(string.Format("Time Offline: {0}{1}", GetStatColorTag(-1), Util.MsToHumanReadable(upgradeProps.Cost.secondsToComplete * 1000, roundToMinute:true)));
    
    if (baseProps.Mortal.IsMortal) {
      var health = baseProps.Mortal.MaxHealth;
      var healthDiff = upgradeProps.Mortal.MaxHealth - health;
      var healthPercent = Mathf.RoundToInt(100.0f * healthDiff / health);
      statList.Add(string.Format("Health: {0}{1}[-]", GetStatColorTag(healthDiff), healthDiff > 0 ? "+" + healthPercent + "%" : "No Change"));
    }
    
    if (baseProps.Mobile.Speed > 0.0f) {
      var speed = baseProps.Mobile.Speed;
      var speedDiff = upgradeProps.Mobile.Speed - speed;
      var speedPercent = Mathf.RoundToInt(100.0f * speedDiff / speed);
      statList.Add(string.Format("Speed: {0}{1}[-]", GetStatColorTag(speedDiff), speedDiff > 0 ? "+" + speedPercent + "%" : "No Change"));
    }
    
    // Damage uses the average DPS of both items. Range is a separate check on the same condition,
    // so attackers always get both lines.
    if (baseProps.Attacker.IsAttacker) {
      var dps = Util.GetAverageDPS(baseProps);
      var dpsDiff = Util.GetAverageDPS(upgradeProps) - dps;
      var dpsPercent = Mathf.RoundToInt(100.0f * dpsDiff / dps);
      statList.Add(string.Format("Damage: {0}{1}[-]", GetStatColorTag(dpsDiff), dpsDiff > 0 ? "+" + dpsPercent + "%" : "No Change"));
    }
    if (baseProps.Attacker.IsAttacker) {
      var range = baseProps.Attacker.AttackRange;
      var rangeDiff = upgradeProps.Attacker.AttackRange - range;
      var rangePercent = Mathf.RoundToInt(100.0f * rangeDiff / range);
      statList.Add(string.Format("Range: {0}{1}[-]", GetStatColorTag(rangeDiff), rangeDiff > 0 ? "+" + rangePercent + "%" : "No Change"));
    }
    
    // The command center skips the scrap and oil rows, but the power capacity row below is outside
    // this check and can still appear.
    bool bShowScrap = !Model.hardcodedGUIDs.IsCommandCenter(baseProps);
    if (bShowScrap) {
      if (baseProps.Generator.isGenerator) {
        if (baseProps.Generator.toGenerate.scrap > 0 && baseProps.Generator.toGenerate.secondsToComplete > 0) {
          // Rate per hour is 3600 divided by the cycle length, times the amount per cycle. For
          // example, a 600-second cycle making 10 scrap gives 6 * 10 = 60/hr.
          var scrapPerHour = 3600 / baseProps.Generator.toGenerate.secondsToComplete * baseProps.Generator.toGenerate.scrap;
          var scrapPerHourUpgrade = 3600 / upgradeProps.Generator.toGenerate.secondsToComplete * upgradeProps.Generator.toGenerate.scrap;
          var scrapPerHourDiff = scrapPerHourUpgrade - scrapPerHour;
          statList.Add(string.Format("Scrap: {0}{1}[-]", GetStatColorTag(scrapPerHourDiff), scrapPerHourDiff > 0 ? "+" + scrapPerHourDiff + "/hr" : "No Change"));
        }
        if (baseProps.Generator.toGenerate.oil > 0) {
          var oil = 3600 / baseProps.Generator.toGenerate.secondsToComplete * baseProps.Generator.toGenerate.oil;
          var oilUpgrade = 3600 / upgradeProps.Generator.toGenerate.secondsToComplete * upgradeProps.Generator.toGenerate.oil;
          var oilDiff = oilUpgrade - oil;
          statList.Add(string.Format("Oil: {0}{1}[-]", GetStatColorTag(oilDiff), oilDiff > 0 ? "+" + oilDiff + "/hr" : "No Change"));
        }
      }

      // Capacity rows show the plain difference, not a percent. For example, 1000 to 1500 prints
      // "+500".
      if (baseProps.Generator.scrapCapacity > 0) {
        var scrapCapacityDiff = upgradeProps.Generator.scrapCapacity - baseProps.Generator.scrapCapacity;
        statList.Add(string.Format("Max Scrap: {0}{1}[-]", GetStatColorTag(scrapCapacityDiff), scrapCapacityDiff > 0 ? "+" + scrapCapacityDiff : "No Change"));
      }
      if (baseProps.Generator.oilCapacity > 0) {
        var oilCapacityDiff = upgradeProps.Generator.oilCapacity - baseProps.Generator.oilCapacity;
        statList.Add(string.Format("Max Oil: {0}{1}[-]", GetStatColorTag(oilCapacityDiff), oilCapacityDiff > 0 ? "+" + oilCapacityDiff : "No Change"));
      }

    }
    if (baseProps.Generator.energyCapacity > 0) {
      var energyCapacityDiff = upgradeProps.Generator.energyCapacity - baseProps.Generator.energyCapacity;
      statList.Add(string.Format("Max Power: {0}{1}[-]", GetStatColorTag(energyCapacityDiff), energyCapacityDiff > 0 ? "+" + energyCapacityDiff : "No Change"));
    }

    return statList;
  }

  void OnBuyBuildingButton(UIBasicButton obj) {
    if (BuyBuilding != null) {
      BuyBuilding(this.itemProperties);
    }
  }

  void OnUpgradeBuildingConfirmButton(UIBasicButton obj) {
    if (UpgradeBuildingConfirm != null) {
      UpgradeBuildingConfirm(this.itemProperties);
    }
  }

  /// <summary>
  /// Unlike the other handlers, this one passes the instance rather than the static properties, so
  /// it depends on Init having been called with an instance.
  /// </summary>
  void OnScrapBuildingConfirmButton(UIBasicButton obj) {
    if (ScrapBuildingConfirm != null) {
      ScrapBuildingConfirm(this.itemInstance);
    }
  }

  void OnTrainUnitButton(UIBasicButton btn) {
    if (TrainUnit != null) {
      TrainUnit(this.itemProperties);
    }
  }

  void OnUpgradeUnitButton(UIBasicButton btn) {
    if (UpgradeUnit != null) {
      UpgradeUnit(this.itemProperties);
    }
  }

  void OnEquipEquipmentButton(UIBasicButton button) {
    if (Equip != null) {
      Equip(this.itemProperties);
    }
  }

  void OnUnequipButton(UIBasicButton obj) {
    if (Unequip != null) {
      Unequip(this.itemProperties);
    }
  }
}
