/*
 * Runs the upgrade page of a building detail menu. It shows the small detail panel for the
 * building's upgrade target and previews any unit the upgrade would unlock. On confirmation it
 * replaces the building with a new instance of the upgraded type. Confirmation checks the player
 * level, makes a training building empty its unit queue through the fast-track prompt, then asks
 * Purchase to pay. On success the old instance's record, grid cells and GameObject are removed,
 * and a new instance takes the same grid index and mirroring. That instance enters the upgrading
 * build state and is added to the player's item list, keeping the instance count unchanged. While
 * the tutorial is incomplete, the upgrade is accepted as soon as the page opens.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingDetailMenu_Upgrade : MenuPage
{
    /// <summary>
    /// Shown only when GetUnitUnlockedInBuilding finds a unit for the upgrade target, and hidden
    /// otherwise.
    /// </summary>
    public UI_UnitPreview unitPreview;

    private BuildingDetailMenuController controller;
    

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

        controller.backgroundSmall.SetActive(true);

        ItemStaticProperties currentBuildingProps = controller.buildingInstance.Properties;
        controller.itemDetailPanelSmall.gameObject.SetActive(true);
        // The panel describes the upgrade target and takes the current building's properties as
        // context. Its confirm callback passes the target back into OnUpgradeAccept.
        controller.itemDetailPanelSmall.Init(currentBuildingProps.upgradesTo, ItemDetailPanel.PanelType.BuildingUpgrade, currentBuildingProps);
        controller.itemDetailPanelSmall.UpgradeBuildingConfirm = OnUpgradeAccept;

        ShowUnitPreview(currentBuildingProps);

        FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.BuildingUpgrade, controller.buildingInstance.Properties);

        // During the tutorial the player does not confirm: the upgrade is attempted at once with
        // the panel's item.
        if (!MissionSystem.isTutorialComplete)
        {
            OnUpgradeAccept(controller.itemDetailPanelSmall.ItemProperties);
        }
    }

    void OnHide()
    {
        if (controller.buildingInstance != null)
        {
            FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.BuildingUpgrade, controller.buildingInstance.Properties); 
        }
    }

    /// <summary>
    /// Returns the first unit in the building's shop list whose itemsMustExist contains the upgrade
    /// target's itemId. For example, if a building upgrades to version 2 and a unit requires
    /// version 2, that unit is returned. Non-training buildings and buildings with no match return
    /// null, and shop-list order decides between several matches.
    /// </summary>
    ItemStaticProperties GetUnitUnlockedInBuilding(ItemStaticProperties buildingProps)
    {
        if (buildingProps.Inspectable.buildingDetailType != BuildingDetailTypes.UnitTraining)
        {
            return null; // unlocked unit will be none
        }

        List<ItemStaticProperties> potentialTrainableUnits = Util.GetShopList(buildingProps.Inspectable.shopPlacementConfig);
        foreach (ItemStaticProperties unitProps in potentialTrainableUnits)
        {
            foreach (ItemStaticProperties prereqProps in unitProps.Prerequisites.itemsMustExist)
            {
                if (prereqProps.itemId == buildingProps.upgradesTo.itemId)
                {
                    return unitProps; // if the item we must have for the unit to be unlocked is the same as the building we are upgrading to, this unit will be unlocked by the upgrade
                }
            }
        }
        return null;
    }

    void ShowUnitPreview(ItemStaticProperties buildingProps)
    {
        ItemStaticProperties unlockedUnit = GetUnitUnlockedInBuilding(buildingProps);
        if (unlockedUnit != null)
        {
            unitPreview.Init(unlockedUnit);
            unitPreview.gameObject.SetActive(true);
        }
        else
        {
            unitPreview.gameObject.SetActive(false);
        }
    }

    void OnUpgradeAccept(ItemStaticProperties buildingToUpgradeTo)
    {
        // A player whose level is below the target's requirement is stopped with a notice; for
        // example, level 4 against a requirement of 5.
        if (Model.model.currentPlayer.level < buildingToUpgradeTo.Prerequisites.levelRequirement)
        {
            ApocGUI.Notification("Your base level is too low to upgrade.", Color.white);
            return;
        }

        // A training building with units still queued goes to the fast-track prompt first. The
        // callback reruns OnUpgradeAccept with the same target, which repeats every check, so the
        // upgrade goes ahead only once the queue is empty.
        if (controller.buildingInstance.Properties.Inspectable.buildingDetailType == BuildingDetailTypes.UnitTraining)
        {
            var buildingInspectable = controller.buildingInstance.GetComponent<Inspectable>();
            if (buildingInspectable != null && buildingInspectable.unitQueue.Count > 0)
            {
                Purchase.PromptUnitFastTrack(buildingInspectable, true, (didFastTrack => 
                {
                    OnUpgradeAccept(buildingToUpgradeTo);
                }));
                return;
            }
        }

        Purchase.TryUpgradeBuilding(buildingToUpgradeTo, controller.buildingInstance.Properties, success => {
            if (success)
            {
                FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.UPGRADE_Accept, controller.buildingInstance.Properties);
                FlurryEvent.LogUpgradeStart(controller.buildingInstance.Properties);
                // Captured so the assertion after the swap can confirm that one record was removed
                // and one added.
                int playerItemInstanceCount = Model.model.currentPlayer.itemInstances.Count;

                SerializedItemInstance currentInstance = controller.buildingInstance.getSerializedVersion();
                // The old building's record leaves the player's item list here. The new instance's
                // record is added back further down.
                Model.model.currentPlayer.itemInstances.Remove(currentInstance);

                // The old cells are freed through the placeable when there is one; otherwise
                // through the grid index stored in the serialized record.
                if (controller.buildingInstance.placeable != null)
                {
                    GridSpace.Instance.RemoveFromGrid(controller.buildingInstance.placeable);
                }
                else
                {
                    GridSpace.Instance.RemoveFromGrid(currentInstance.gridIndex);
                }

                // Destroyed within this call, before the replacement instance is created and
                // placed on the same cells.
                GameObject.DestroyImmediate(controller.buildingInstance.gameObject);
                ItemInstance newInstance = ItemInstanceManager.Instance.CreateInstanceFromStaticProperties(buildingToUpgradeTo, EquipmentHelper.getActiveEquipment(), ArmyName.Defenders, false);
                Placeable instancePlaceable = newInstance.GetComponent<Placeable>();
                instancePlaceable.mirrored = currentInstance.mirrored;
                // The new building takes the old record's position, cast to int, and its
                // mirroring, so it lands on the same spot.
                instancePlaceable.gridIndex = new GridIndex((int)currentInstance.gridIndex.col, (int)currentInstance.gridIndex.row);
                newInstance.updateSerializedVersion();

                // A grid index of (-1, -1) is treated as invalid here, so an upgraded building
                // must have had a real position.
                D.assert(!(currentInstance.gridIndex.col == -1 && currentInstance.gridIndex.row == -1), "upgraded building has invalid coordinates");
                GridSpace.Instance.PlaceOnGrid(instancePlaceable, instancePlaceable.gridIndex, instancePlaceable.mirrored, true, false);

                Model.model.currentPlayer.itemInstances.Add(newInstance.getSerializedVersion());

                // get the constructable player into the construction state...
                Buildable buildable = newInstance.GetComponent<Buildable>();
                if(buildable != null)
                {
                    // Buildings that have a Buildable component start an upgrading contract, so
                    // the new instance begins in its construction state.
                    buildable.StartBuilding(ContractInstance.Type.UPGRADING);
                }
                
                // Force instance to have modules
                newInstance.InitHomeModules();

                // Resource caps are recomputed because the upgraded building can change them.
                Model.model.currentPlayer.UpdateResourceCaps();
                D.assert(playerItemInstanceCount == Model.model.currentPlayer.itemInstances.Count, "have a different amount of buildings after upgrading a building");

                // After closing, the new building is selected and the camera moves to its centre,
                // but only when the home state is active.
                controller.Close();

                if (State.stateIsActiveAsLeafOrBranch(HomeState.instance))
                {
                    HomeState.instance.SelectBuilding(newInstance.placeable, true);
                    CameraControl.Instance.LookAtPosition(newInstance.GetCenterPosition(), 2f);
                }
            }
        });
    }


}
