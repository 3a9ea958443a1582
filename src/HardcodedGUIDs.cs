/// <summary>
/// Maps fixed definition IDs and shop names to entries in the Model's static item-property and
/// shop-configuration dictionaries. Each getter indexes a dictionary directly, so a key that isn't
/// loaded throws instead of returning null. checkThatAllGUIDsAreInList can be run first to confirm
/// that the spy, base expansion, command center and alliance-spec IDs and both shop names are
/// present.
/// </summary>
public class HardcodedGUIDs {
	public const string WALL_BUDDY_GUID = "c5a7c54bd9dc8431786707c3e05b999e";
	/// <summary>
	/// Legacy expansion ID, used both by getDefaultBaseExpansionProperty and as the value
	/// IsDeprecatedExpansion compares against.
	/// </summary>
	private const string BASEEXPANSION_GUID_DEPRECATED = "59eb3e69f805347559c9526d3854438e";
	private const string BASEEXPANSION_GUID = "5d6a166606ffe4ee3bed12875ab43ed9";
	
	private const string COMMANDCENTER_GUID = "adb163f9e1820472aae9d71e8de61677";
	private const string STORAGEYARD_GUID = "06d9ab59878a048e4af8a52ada06c8da";
	private const string SCRAPFACTORY_GUID = "d56a43754f2674c31a06de82f7ab90c3";
	private const string BARRACKS_GUID = "82ed55f69d8c14d9d988a5c9018396ea";
	public const string EXTRA_GEAR_SLOT_GUID = "a0da640851bcc46e597fe02ef88a1ea9";
	

	private const string SPY_ROVER_GUID = "1659e248c923b45d1bef1ac410740c2b";
	private const string SPY_DRONE_GUID = "bdb10b353027143f596302c4df90d76a";
	private const string SPY_SATELLITE_GUID = "685e13a0c4ad944fc80354759c114a14";
	
	private const string ALLIANCESPEC_ATTACK = "9b0d9f55656cb4defa783df832981a96";
	private const string ALLIANCESPEC_DEFENSE = "ac6037bff68704a01911f3db8ec36fc8";
	
	private const string MAIN_SHOP_NAME = "mainShop";
	private const string IAP_SHOP_NAME = "IAPShop";

	public HardcodedGUIDs ()
	{
	}
	
	public ItemStaticProperties getDefaultBaseExpansionProperty () {
		// Throws KeyNotFoundException if the static properties don't contain this ID.
		return Model.dictionaryOfStaticProperties[BASEEXPANSION_GUID_DEPRECATED];
	}
	
	public ItemStaticProperties getBaseExpansionProperty () {
		return Model.dictionaryOfStaticProperties[BASEEXPANSION_GUID];
	}
	
	/// <summary>
	/// Compares only the definition ID, so any item built from the deprecated expansion definition
	/// matches; a null props throws.
	/// </summary>
	public bool IsDeprecatedExpansion (ItemStaticProperties props) {
		return props.itemId.DefinitionID.Equals (BASEEXPANSION_GUID_DEPRECATED);
	}
	
	public ItemStaticProperties getCommandCenterProperty () {
		return Model.dictionaryOfStaticProperties[COMMANDCENTER_GUID];
	}
	/// <summary>
	/// Goes by the CommandCenter tag rather than COMMANDCENTER_GUID, so every item carrying that
	/// tag counts, not just the one definition.
	/// </summary>
	public bool IsCommandCenter (ItemStaticProperties props) {
		return Util.HasTag (props.itemTags, ItemTags.CommandCenter);
	}

	public ItemStaticProperties getStorageYardProperty () {
		return Model.dictionaryOfStaticProperties[STORAGEYARD_GUID];
	}
	
	public ItemStaticProperties getScrapFactoryProperty () {
		return Model.dictionaryOfStaticProperties[SCRAPFACTORY_GUID];
	}
	
	public ItemStaticProperties getBarracksProperty () {
		return Model.dictionaryOfStaticProperties[BARRACKS_GUID];
	}
	
	public ItemStaticProperties getExtraGearSlotProperty () {
		return Model.dictionaryOfStaticProperties[EXTRA_GEAR_SLOT_GUID];
	}
	
	public ItemStaticProperties getSpyRoverProperty () {
		return Model.dictionaryOfStaticProperties[SPY_ROVER_GUID];
	}
	
	public ItemStaticProperties getSpyDroneProperty () {
		return Model.dictionaryOfStaticProperties[SPY_DRONE_GUID];
	}
	
	public ItemStaticProperties getSpySatelliteProperty () {
		return Model.dictionaryOfStaticProperties[SPY_SATELLITE_GUID];
	}
	
	public ItemStaticProperties getAllianceSpecAttack () {
		return Model.dictionaryOfStaticProperties[ALLIANCESPEC_ATTACK];
	}
	
	public ItemStaticProperties getAllianceSpecDefense () {
		return Model.dictionaryOfStaticProperties[ALLIANCESPEC_DEFENSE];
	}

	/// <summary>
	/// Only the IAP shop has a getter here; MAIN_SHOP_NAME is used solely by the presence check.
	/// </summary>
	public ShopPlacementConfiguration getIAPShopConfiguration () {
		return Model.dictionaryOfShopConfigurations[IAP_SHOP_NAME];
	}
	
	/// <summary>
	/// The &amp;&amp; chain short-circuits, so checking stops at the first missing GUID and only
	/// that one is reported.
	/// </summary>
	public bool checkThatAllGUIDsAreInList () {
		if ( checkForGUID(SPY_ROVER_GUID, "SPY_ROVER_GUID")
		 && checkForGUID(SPY_DRONE_GUID, "SPY_DRONE_GUID")
		 && checkForGUID(SPY_SATELLITE_GUID, "SPY_SATELLITE_GUID")
		 && checkForGUID(BASEEXPANSION_GUID, "BASEEXPANSION_GUID")
		 && checkForGUID(COMMANDCENTER_GUID, "COMMANDCENTER_GUID")
		 && checkForGUID(ALLIANCESPEC_ATTACK, "ALLIANCESPEC_ATTACK")
		 && checkForGUID(ALLIANCESPEC_DEFENSE, "ALLIANCESPEC_DEFENSE") )
			{
		} else {
			return false;
		}
		
		// Shop configurations are checked only after every listed GUID was found.
		if ( !Model.dictionaryOfShopConfigurations.ContainsKey(MAIN_SHOP_NAME) ) {
			D.assert(false, "Failed to find main shop config.");	
			
			return false;
		}
		
		if ( !Model.dictionaryOfShopConfigurations.ContainsKey(IAP_SHOP_NAME) ) {
			D.assert(false, "Failed to find IAP shop config.");	
			
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// itemName is used only in the assert message, so a missing key can be told apart from the raw
	/// ID.
	/// </summary>
	private bool checkForGUID ( string guid, string itemName ) {
		if ( !Model.dictionaryOfStaticProperties.ContainsKey(guid) ) {
			D.assert(false, "Failed to find hardcoded GUID: "+itemName+" / '"+guid+"'");	
			return false;
		}
		return true;
	}
}
