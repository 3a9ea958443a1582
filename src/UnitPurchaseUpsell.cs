using System;

/// <summary>
/// Training a unit goes through the same upsell as building: missing resources are offered for blood money.
/// </summary>
public static class UnitPurchaseUpsell {
	public static void Start(ItemStaticProperties unit, ItemStaticProperties builtBy, FlurryEvent.StoreType storeType, Action<bool> callback) {
		BuildingPurchaseUpsell.Start(unit, builtBy, storeType, callback);
	}
}
