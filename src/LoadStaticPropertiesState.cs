/*
 * Starts the static data loader and waits for its ready event. It then copies the loaded data into
 * Model's static fields, checks that every hardcoded GUID is present, and reports that check to
 * the setup callback.
 */
using System;

public class LoadStaticPropertiesState : StateBase {
	public static LoadStaticPropertiesState instance = new LoadStaticPropertiesState();

	private Action<bool> onStateSetupCallback;

	protected override IState parent { get { return SetupManagersState.instance; } }

	public override bool canEnter() {
		return true;
	}

	public override void setup(Action<bool> onCompleted) {
		FlurryEvent.LogPageViewBegin(FlurryEvent.PageType.LoadStaticPropertiesState);
		onStateSetupCallback = onCompleted;
		// Removing the handler before adding it keeps a repeated setup from subscribing twice.
		Model.staticDataLaoder.onStaticDataReady -= OnStaticDataReady;
		Model.staticDataLaoder.onStaticDataReady += OnStaticDataReady;
		Model.staticDataLaoder.setup();
	}

	private void OnStaticDataReady(StaticDataLoader.DataNeededToFinishLoading data) {
		// The handler unsubscribes itself, so it handles only one ready event.
		Model.staticDataLaoder.onStaticDataReady -= OnStaticDataReady;
		Model.allStaticDataLoaded = data;
		Model.listOfStaticProperties = data.items;
		Model.dictionaryOfStaticProperties = data.getDictionaryOfStaticProperties();
		// Rebuilt from scratch on each load; a null shop list leaves it empty, and a repeated shop
		// name keeps the last entry.
		Model.dictionaryOfShopConfigurations = new System.Collections.Generic.Dictionary<string, ShopPlacementConfiguration>();
		if (data.shops != null) {
			foreach (ShopPlacementConfiguration shop in data.shops) {
				Model.dictionaryOfShopConfigurations[shop.shopName] = shop;
			}
		}
		Model.levelCurve = data.levelCurve;
		Model.missionCurves = data.missionCurves;
		Model.baseDefinition = data.baseDef;
		Model.bucketDefinition = data.bucketDef;
		Model.dailyLoginBonus = data.dailyLoginBonus;
		Model.currencyTuningDefinition = data.currencyTuningDefinition;
		// Setup's success flag is whether all hardcoded GUIDs were found in the loaded data.
		bool allThere = Model.hardcodedGUIDs.checkThatAllGUIDsAreInList();
		FlurryEvent.LogPageViewEnd(FlurryEvent.PageType.LoadStaticPropertiesState);
		// The stored callback is cleared before it is invoked, so it fires at most once per setup.
		Action<bool> callback = onStateSetupCallback;
		onStateSetupCallback = null;
		if (callback != null) {
			callback(allThere);
		}
	}

	/// <summary>
	/// Dropping the handler and callback first means a ready event arriving after cleanup reports
	/// nothing.
	/// </summary>
	public override bool cleanup() {
		Model.staticDataLaoder.onStaticDataReady -= OnStaticDataReady;
		onStateSetupCallback = null;
		Model.staticDataLaoder.cleanup();
		return true;
	}
}
