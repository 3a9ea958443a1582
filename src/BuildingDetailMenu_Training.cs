/*
 * Runs the training page of a building detail menu. On show it fills the unit list from the
 * building's shop configuration, selects the first unit, and points the detail panel's train
 * action and the building's Inspectable completion callbacks at this page. Training goes through a
 * purchase check; on success the unit joins the Inspectable's queue, and the queue view and
 * fast-track button are refreshed. The same refresh runs when one unit or the whole queue
 * finishes. Every handler relies on OnShow having set the controller and Inspectable. Hiding logs
 * the page-view end, saves the model and resets the list.
 */
using UnityEngine;

public class BuildingDetailMenu_Training : MenuPage
{
    /// <summary>
    /// OnTrainItem checks this cap before any purchase, so with 10 units queued an eleventh tap
    /// only shows the "Queue full" notice.
    /// </summary>
    private const int MAX_UNIT_QUEUE_SIZE = 10;

    public ItemDetailPanel itemDetailPanel;
    public GameObject dragArea;
    public UI_UnitList unitList;
    public UI_UnitQueue unitQueue;
    public UIBasicButton finishNowButton;
    public UILabel buildingLevelLabel;
    public UILabel buildingNameLabel;

    /// <summary>
    /// Set on the first show by casting menuController. Later handlers use it without a null check,
    /// so they assume the page was shown once and the cast succeeded.
    /// </summary>
    private BuildingDetailMenuController controller;
    private Inspectable inspectable;
    /// <summary>
    /// Cached so that later shows reuse the listener on the detail panel's main button instead of
    /// adding another component.
    /// </summary>
    private MissionListenerWidget trainingMissionListener;

    public override void Show(bool show)
    {
        base.Show(show);

        if (show)
        {
            OnShow();
        }
        else
        {
            OnHide();
        }
    }

    void OnShow()
    {
        if (controller == null)
        {
         controller = menuController as BuildingDetailMenuController; 
        }
        
        controller.backgroundFullscreen.SetActive(true);

        buildingNameLabel.text = controller.buildingInstance.Properties.itemId.Name;
        // Shows "v" followed by the building's upgrade version number, for example "v3".
        buildingLevelLabel.text = "v" + controller.buildingInstance.Properties.upgradeVersionNumber;

        // This component's unitQueue drives the queue view, the queue-size cap and whether the
        // fast-track button is enabled.
        inspectable = controller.buildingInstance.GetComponent<Inspectable>();
        dragArea.SetActive(true);
        
        // Each list button is then initialised with its unit info and the building's own
        // properties.
        unitList.Init(Util.GetShopList(controller.buildingInstance.Properties.Inspectable.shopPlacementConfig));
        unitList.ListItemClicked = SelectUnitButton;

        foreach (UI_UnitListItem item in unitList.listItems)
        {
            var itemButton = item.gameObject.GetComponent<ItemDisplayButton>();
            itemButton.Init(item.unitInfo, inspectable.me.Properties);
        }

        // Selecting the first entry fills the detail panel on open. If that unit is locked,
        // SelectUnitButton only shows the locked notice, and an empty list selects nothing.
        if (unitList.listItems.Count > 0)
        {
            SelectUnitButton(unitList.listItems[0]);
        }

        unitQueue.gameObject.SetActive(true);
        unitQueue.Refresh(inspectable);

        UpdateFinishQueueButton();
        // These are plain assignments, so showing the page again replaces the earlier handlers
        // rather than stacking them.
        finishNowButton.Clicked = OnFinishQueueButton;

        itemDetailPanel.TrainUnit = OnTrainItem;
        inspectable.MyUnitFinishedTraining = OnUnitFinishedTraining;
        inspectable.WholeQueueFinished = OnWholeQueueFinished;

        FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.BuildingTraining, controller.buildingInstance.Properties);

        // The listener and an EffectsWidget are added to the main button only if missing. The
        // listener enables the button itself when the train-accept event is heard, and it is
        // re-armed on every show.
        trainingMissionListener = itemDetailPanel.mainButton.gameObject.GetComponent<MissionListenerWidget>();
        if (trainingMissionListener == null)
        {
            trainingMissionListener = itemDetailPanel.mainButton.gameObject.AddComponent<MissionListenerWidget>();
            EffectsWidget effectsWidget = itemDetailPanel.mainButton.gameObject.GetComponent<EffectsWidget>();
            if (effectsWidget == null)
            {
                itemDetailPanel.mainButton.gameObject.AddComponent<EffectsWidget>();
            }
            trainingMissionListener.enableOnListen = new GameObject[] { itemDetailPanel.mainButton.gameObject };
        }
        trainingMissionListener.ListenForEvent(FlurryEvent.ButtonEvent.TRAIN_Accept,null,MissionType.Undefined);

        // activeInHierarchy also needs every parent to be active, so the scroll position is reset
        // only when the drag area is really visible.
        if (dragArea.activeInHierarchy)
        {
            dragArea.GetComponentInChildren<UIDraggablePanel>().ResetPosition();
        }                
    }

    void OnHide()
    {
        // OnHide dereferences controller without a check, so it assumes OnShow ran first.
        if (controller.buildingInstance != null)
        {
            FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.BuildingTraining, controller.buildingInstance.Properties);
        }

        Model.model.save();
        unitList.Reset();
    }

    void UpdateFinishQueueButton()
    {
        // The fast-track button is interactive only while at least one unit is queued.
        bool interactable = inspectable.unitQueue.Count > 0;
        finishNowButton.EnableInteraction(interactable);
    }

    void OnTrainItem(ItemStaticProperties props)
    {
        if (inspectable.unitQueue.Count >= MAX_UNIT_QUEUE_SIZE)
        {
            ApocGUI.Notification("Queue full. Tap Fast Track to finish training.", Color.red);
            return;
        }

        // The purchase result arrives through the callback. Logging, queuing and refreshing happen
        // only on success, and a failed purchase changes nothing here.
        Purchase.TryPurchaseUnit(props, controller.buildingInstance.Properties, success => 
        {
            if (success)
            {
                FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.TRAIN_Accept,props);
                inspectable.TrainUnit(props);
                unitQueue.Refresh(inspectable);
                UpdateFinishQueueButton();
                FlurryEvent.LogBuildStart(props);
            }
        });
    }

    void OnUnitFinishedTraining(ItemStaticProperties unitProps)
    {
        // Every list button is refreshed, then the queue view and the fast-track button, which may
        // now be disabled.
        foreach (UI_UnitListItem item in unitList.listItems)
        {
            var itemButton = item.gameObject.GetComponent<ItemDisplayButton>();
            itemButton.Refresh();
        }
        
        unitQueue.Refresh(inspectable);
        UpdateFinishQueueButton();
    }

    void OnWholeQueueFinished()
    {
        // Does the same refresh as OnUnitFinishedTraining. OnFinishQueueButton also calls it
        // directly after the fast-track prompt.
        foreach (UI_UnitListItem item in unitList.listItems)
        {
            var itemButton = item.gameObject.GetComponent<ItemDisplayButton>();
            itemButton.Refresh();
        }
        unitQueue.Refresh(inspectable);
        UpdateFinishQueueButton();
    }

    void SelectUnitButton(UI_UnitListItem button)
    {
        // If the status matches the MissingItem or NotEnoughLevel flags, selection is refused with
        // a locked notice, and the highlight and panel stay unchanged.
        PurchaseStatus purchaseStatus = ItemStaticProperties.checkPurchaseRequirements(button.unitInfo, controller.buildingInstance.Properties);
        if (Util.CheckPurchaseStatus(purchaseStatus, PurchaseStatus.MissingItem | PurchaseStatus.NotEnoughLevel))
        {
            ApocGUI.Notification(button.unitInfo.itemId.Name + " is locked!", Color.white);
            return;
        }

        // All highlights are cleared first so that only the chosen item ends up highlighted.
        foreach(UI_UnitListItem item in unitList.listItems)
        {
            item.Highlight(false);
        }
        button.Highlight(true);

        if (!itemDetailPanel.gameObject.activeInHierarchy)
        {
            itemDetailPanel.gameObject.SetActive(true);
        }

        itemDetailPanel.Init(button.unitInfo, ItemDetailPanel.PanelType.UnitTraining, controller.buildingInstance.Properties);
    }

    void OnFinishQueueButton(UIBasicButton button)
    {
        // The callback ignores didFastTrack. Whatever the choice, it refreshes the queue, updates
        // the building's serialized version and reruns the whole-queue refresh.
        Purchase.PromptUnitFastTrack(inspectable, false, didFastTrack =>
        {
            unitQueue.Refresh(inspectable);
            inspectable.me.updateSerializedVersion();
            OnWholeQueueFinished();
        });
    }
}
