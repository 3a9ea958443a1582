/*
 * Routes each kind of purchase to its own upsell flow and passes on a completion callback that
 * receives true or false. For upgrades and units, a true result from the flow then triggers
 * buyItem here, and the caller hears true only if that returns Ok. Spy purchases charge a fixed
 * blood money price and add one unit after their flow succeeds. The remaining methods forward
 * their arguments unchanged.
 */
using UnityEngine;
using System;

/// <summary>
/// Facilitates purchasing and upsells based on game mechanics (ex. can't purchase building unless you've got enough resources, and storage).
/// </summary>

public static class Purchase
{
    /// <summary>
    /// Spy prices in blood money; TryPurchaseSpy subtracts them from the current player once its
    /// flow reports success.
    /// </summary>
    private const int PRICE_SPY_ROVER = 1;
    private const int PRICE_SPY_DRONE = 5;
    private const int PRICE_SPY_SATELLITE = 10;
    
    /// <summary>
    /// Attempts to buy a building, going through the blood money upsell flow if there are missing requirements.
    /// callback will be called with true if it's a success, or false if something is wrong.
    /// </summary>
    /// <param name="buildingProps"></param>
    /// <param name="callback"></param>
    public static void TryPurchaseBuilding(ItemStaticProperties buildingProps, Action<bool> callback)
    {
        // The callback goes straight to the flow, so true only means the requirements were already
        // met or were refilled; BuildingPurchaseUpsell never calls buyItem for the building
        // itself.
        BuildingPurchaseUpsell.Start(buildingProps, null, FlurryEvent.StoreType.UpsellBuilding, callback);
    }

    public static void TryUpgradeBuilding(ItemStaticProperties buildingProps, ItemStaticProperties builtBy, Action<bool> callback)
    {
        BuildingPurchaseUpsell.Start(buildingProps, builtBy, FlurryEvent.StoreType.UpsellUpgrade, (bool success) =>
        {
            if (success)
            {
                // The flow calls Done(true) after accepting a refill even when a refill purchase
                // failed, so buyItem can still return a non-Ok status here; that status is shown
                // as the most important missing requirement and reported as false.
                PurchaseStatus status = ItemStaticProperties.buyItem(buildingProps, builtBy);
                if (status == PurchaseStatus.Ok)
                    callback(true);
                else
                {
                    ApocGUI.Notification(Util.GetMostImportantPurchaseRequirement(status, buildingProps, builtBy));
                    callback(false);
                }
            }
            else
            {
                callback(false);
            }
        });
    }

    public static void TryPurchaseUnit(ItemStaticProperties unitProps, ItemStaticProperties builtBy, Action<bool> callback)
    {
        UnitPurchaseUpsell.Start(unitProps, builtBy, FlurryEvent.StoreType.UpsellTraining, (bool success) =>
        {
            if (success)
            {
                // Same pattern as upgrades: the unit is bought only after the upsell flow reports
                // true, and any failing status is shown to the player.
                PurchaseStatus status = ItemStaticProperties.buyItem(unitProps, builtBy);
                if (status == PurchaseStatus.Ok)
                    callback(true);
                else
                {
                    ApocGUI.Notification(Util.GetMostImportantPurchaseRequirement(status, unitProps, builtBy));
                    callback(false);
                }
            }
            else
            {
                callback(false);
            }
        });
    }

    public static void TryPurchaseStoreItem(ItemStaticProperties unitProps, Action<bool> callback)
    {
        StoreUpsellFlow.Start(unitProps, callback);
    }

    private static int GetSpyCost(StagingState.SpyType spyType)
    {
        switch (spyType)
        {
            case StagingState.SpyType.Rover:
                return PRICE_SPY_ROVER;
            case StagingState.SpyType.Drone:
                return PRICE_SPY_DRONE;
            case StagingState.SpyType.Satellite:
                return PRICE_SPY_SATELLITE;
            // Any spy type not listed costs 0 blood money.
            default:
                return 0;
        }
    }

    public static void TryPurchaseSpy(StagingState.SpyType spyType, Action<bool> callback)
    {
        var spyProps = StagingState.GetSpyProperties(spyType);
        int spyCost = GetSpyCost(spyType);

        SpyUpsellFlow.Start(spyProps, spyCost, (bool success) =>
        {
            if (success)
            {
                FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_SpyBuyItNowAccept, (ItemStaticProperties)null);
                FlurryEvent.LogBuildStart(spyProps);
                // Build seconds are converted to milliseconds for logging, so a 30-second build
                // logs 30000.
                FlurryEvent.LogFinishNow(spyProps, (long)(spyProps.Cost.secondsToComplete * 1000), spyCost);
                FlurryEvent.LogBuildComplete(spyProps);

                // Cash is subtracted without checking the balance first; the callback is the only
                // place this runs.
                Model.model.currentPlayer.cashMoney -= spyCost;
                Model.model.currentPlayer.AddAvailableUnits(spyProps, 1);
                callback(true);
            }
            else
            {
                callback(false);
            }
        });
    }
    
    public static void PromptBuildingFastTrack(Buildable buildableComponent, Action<bool> callback)
    {
        FinishBuildingUpsellFlow.Start(buildableComponent, callback);
    }

    public static void PromptUnitFastTrack(Inspectable buildingWithUnitQueue, bool upsellFromUpgradeMenu, Action<bool> callback)
    {
        TrainingQueueUpsellFlow.Start(buildingWithUnitQueue, upsellFromUpgradeMenu, callback);
    }

    public static void PromptResourceRefill(int scrapAmount, int oilAmount, FlurryEvent.StoreType storeType, Action<bool> callback = null)
    {
        // This method takes scrap then oil, but Start takes oil then scrap, so the arguments are
        // swapped on purpose here.
        ResourceRefillUpsell.Start(oilAmount, scrapAmount, storeType, callback);
    }

    public static void TryPurchaseLootReroll(int costToReroll, Action<bool> callback)
    {
        GachaUpsellFlow.Start(costToReroll, callback);
    }
}
