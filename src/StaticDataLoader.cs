/*
 * Loads the game's static data at startup and then applies remote balance overrides.
 * DoLoadResources starts a timer, asks for the API version, and runs a coroutine that first loads
 * the bundled data into DataLoaded. If the API version or its data URL is not ready, the coroutine
 * requests it again and waits until five seconds after the timer started. A CSV loader then
 * modifies DataLoaded in place from the data URL when one is present; otherwise a stub loader is
 * used. Listeners of onStaticDataReady receive the final data, and ImportAllBalanceData reuses the
 * same loader later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using com.sydaza.resourceLoading;

public class StaticDataLoader : MonoBehaviour {
	public int CurrentStaticDataVersion = 0;
	/// <summary>
	/// This field is null until the loading coroutine reaches its loader step, which
	/// ImportAllBalanceData has to handle.
	/// </summary>
	private IStaticDataModificationLoader csvLoader;
    public StaticDataLoader() {}
    
    // Use this for initialization
    private Stopwatch timer;
    public void DoLoadResources() {
		// The stopwatch starts here so the coroutine can measure its five-second wait from the
		// moment loading began.
		timer = new Stopwatch();
		timer.Start();
	    ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.API_VERSION_IS_AVAILABLE);
		StartCoroutine(loadFromResources());
	}

	/// <summary>
	/// This event is raised once, at the end of loadFromResources, with the same object that
	/// DataLoaded holds.
	/// </summary>
	public event Action<DataNeededToFinishLoading> onStaticDataReady;
	public DataNeededToFinishLoading DataLoaded { get; set; }

	/// <summary>
	/// Holds the bundled data loaded from resources, which the CSV loader then modifies in place.
	/// </summary>
	public class DataNeededToFinishLoading {
		public DataNeededToFinishLoading() {}

		public List<ItemStaticProperties> items { get; set; }
		public LevelCurve levelCurve { get; set; }
		public MissionCurveManager missionCurves { get; set; }
		public BaseDefinition baseDef { get; set; }
		public ShopPlacementConfiguration[] shops { get; set; }
		public LoadingTips tips { get; set; }
		public SocialMessages socials { get; set; }
		public GiftTableConfiguration[] giftTables { get; set; }
		public CurrencyTuningDefinition currencyTuningDefinition { get; set; }
		public BucketDefinition bucketDef { get; set; }
		public DailyLoginBonusDefinition dailyLoginBonus {get; set; }
		public List<ItemTranslationTable> TranslationTables { get; set; }

		/// <summary>
		/// Keyed by DefinitionID. A duplicate is logged and skipped; the first item with that key is kept.
		/// </summary>
		public Dictionary<string, ItemStaticProperties> getDictionaryOfStaticProperties() {
			Dictionary<string, ItemStaticProperties> static_definitions = new Dictionary<string, ItemStaticProperties>();
			foreach (ItemStaticProperties prop in items) {
				if (static_definitions.ContainsKey(prop.itemId.DefinitionID)) {
					Error.Log("duplicate id :( -- " + (string)prop.itemId + " name " + prop.itemId.Name);
					continue;
				}
				static_definitions.Add(prop.itemId.DefinitionID, prop);
			}
			return static_definitions;
		}

    }
    
	private IEnumerator loadFromResources() {

		var loader = new LoadStaticDataFromResources();
		// The coroutine waits here until the bundled data is fully loaded before anything reads
		// dataToLoad.
		yield return StartCoroutine(loader.loadFromResources());

		DataLoaded = loader.dataToLoad;

		// When the API version dependency is in place and a data URL exists, loading goes straight
		// on to the CSV step.
		if (DependencyChains.HasDependency(RegularDependencyName.API_VERSION_IS_AVAILABLE) && !string.IsNullOrEmpty(ApiVersionClass.instance.dataUrl)) {
            
		} else {
			ServerDelegateWrapper.ArbitraryRequest(RegularDependencyName.API_VERSION_IS_AVAILABLE);
			if (timer.Elapsed.TotalSeconds < 5) {
            UnityEngine.Debug.Log("Waiting for api version");
            // The wait only tops the elapsed time up to five seconds: if 1.5 seconds have passed,
            // it waits 3.5. Past five seconds, it does not wait at all.
            yield return new WaitForSeconds((float)(5 - timer.Elapsed.TotalSeconds));
			}
		}

		// This is true on every platform except iPhone and Android, so the skip tag works in
		// standalone builds too.
		var isEditor = Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android;
		bool enableCSVLoader = !String.IsNullOrEmpty(ApiVersionClass.instance.dataUrl);
		if (isEditor && DevelopmentSettings.isTagActive("skipCSVinEditor")) {
			enableCSVLoader = false;
		}

		UnityEngine.Debug.Log(" Enable csv loader: " + enableCSVLoader +" timer time: "+timer.Elapsed + " timer: " + timer.Elapsed + " Data url " +
		                      ApiVersionClass.instance.dataUrl + " data hash " + ApiVersionClass.instance.dataHash);

		if (enableCSVLoader) {
			csvLoader = new CSVLoader {
				dataUrl = ApiVersionClass.instance.dataUrl,
				dataHash = ApiVersionClass.instance.dataHash,
				dataToModify = DataLoaded
			};
			csvLoader.setup();
			// The coroutine blocks here until the CSV loader has finished changing DataLoaded, so
			// listeners never see partly modified data.
			yield return StartCoroutine(csvLoader.blockForModifiedData());
		} else {
			csvLoader = new StubDataModificationLoader();
			Warning.Log("csv not enabled");
		}

		// Every item must have a real definition ID by this point, whichever loader ran.
		D.assert(DataLoaded.items.TrueForAll(obj => obj.itemId.DefinitionID != "DEFAULT_ID"));

        if (this.onStaticDataReady != null) {
            this.onStaticDataReady(DataLoaded);
        }
    }

	public bool ImportAllBalanceData(bool test = false, string fpath = null) {
		if (csvLoader == null) {
			Error.Log("csvLoader is null when importing balance data");
			// This fallback is built from whatever API version values and data are present now,
			// which may be null if loading never ran.
			csvLoader = new CSVLoader {
				dataUrl = ApiVersionClass.instance.dataUrl,
				dataHash = ApiVersionClass.instance.dataHash,
				dataToModify = DataLoaded
			};
		}
		// When CSV loading was disabled, the stub loader answers here and always returns false.
		return csvLoader.ImportAllBalanceData(fpath, test);
	}

	public void setup() {
        DoLoadResources();
    }
    
    public void cleanup() {
		// This only drops the reference; the loader and any subscribers to onStaticDataReady are
		// left as they are.
		DataLoaded = null;
    }
}
