using UnityEngine;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
 
public class Model
{
	public const string APPLICATION_VERSION = "0.0.1";
	

	#region typedreferences

	public static HardcodedGUIDs	hardcodedGUIDs		= new HardcodedGUIDs();
	static TutorialBattle tutorialBattle;
	static StaticDataLoader _staticDataLoader;
	
	public static Model		model;
	
	// a quick instruction to be available suer logged in allows us to avoid errors
	public static bool		modelIsAvailable { get { return model != null && model.isInitialized; } }
	
	// This event is called once the Model Is Initialized
	private static event Action _OnModelInitialized;
	/// <summary>
	/// A handler added after initialization runs at once instead of being queued, so late
	/// subscribers still get the call.
	/// </summary>
	public  static event Action OnModelInitialized
	{
		add
		{
			LimitPerFrameUsage.nameToLimiterMap["OnModelInitialized"].inifiteRecursionCheck(900);
			if (modelIsAvailable)
			{
				if (value != null) value();
			}
			else
			{
				_OnModelInitialized += value;
			}
		}
		remove
		{
			_OnModelInitialized -= value;
		}
	}
	
	static bool firstFrameUserCaresAboutHasRun = false;
	private static event Action _OnFirstFrameUserCaresAbout;
	/// <summary>
	/// Same late-subscriber rule, applied once the first important frame has run.
	/// </summary>
	public  static event Action OnFirstFrameUserCaresAbout
	{
		add
		{
			if (firstFrameUserCaresAboutHasRun)
			{
				if (value != null) value();
			}
			else
			{
				_OnFirstFrameUserCaresAbout += value;
			}	
		}
		remove
		{
			_OnFirstFrameUserCaresAbout -= value;	
		}
	}
	
	// even after the model is initialized, player can have events 
	// until the player is initialized
	private     event Action    _OnPlayerInitialized;
	/// <summary>
	/// This checks the instance's own isInitialized; a handler added then runs only while the
	/// static model is available.
	/// </summary>
	public      event Action    OnPlayerInitialized
	{
		add
		{
			if (isInitialized)
			{
				if (modelIsAvailable) { value(); }
			}
			else
			{
				_OnPlayerInitialized += value;
			}
		}
		remove
		{
			_OnPlayerInitialized -= value;
		}
	}
	#endregion
	
	public static bool debugTutorialBaseIsLoaded;

	#region staticProperties
	public static List<ItemStaticProperties> 				listOfStaticProperties; // this is filled from server data or a json file
	public static Dictionary<string, ItemStaticProperties>	dictionaryOfStaticProperties;
	public static Dictionary<string, ShopPlacementConfiguration>	dictionaryOfShopConfigurations;
	public static LevelCurve 				levelCurve;						// get from json in resources
	public static MissionCurveManager		missionCurves;
	public static BaseDefinition			baseDefinition;
	
	public static StaticDataLoader.DataNeededToFinishLoading allStaticDataLoaded;
    public static BucketDefinition bucketDefinition;
	
	public static DailyLoginBonusDefinition dailyLoginBonus;	
	
	public static CurrencyTuningDefinition currencyTuningDefinition;
    #endregion
	
	/// <summary>
	/// This is the tutorial being run. This is primarily used to get a hold of the 
	/// tutorialBattles's matchmaking entry.
	/// </summary>
	public static TutorialBattle getTutorialBattle
	{
		get
		{
			if (tutorialBattle == null)
			{
				tutorialBattle = ResourceLoader.getItem<TutorialBattle>("Missions/Tutorial", "TutorialBattleData");
				if (tutorialBattle == null)
				{
					Error.Log.Invoke("Failed to load tutorial battle data: file not found");
				}
				else
				{
					tutorialBattle.matchmakingEntry.playerType = Player.Type.Tutorial;
				}
			}
			return tutorialBattle;
		}
	}
	
	
	/// <summary>
	/// Runs the OnFirstFrameUserCaresAbout listeners once.
	/// </summary>
	public static void firstImportantFrameIsRunning()
	{
		// The flag is set only when a listener exists, so with no listeners a later call can still
		// fire; the list is cleared so listeners run only once.
		if (!firstFrameUserCaresAboutHasRun && _OnFirstFrameUserCaresAbout != null) 
		{
			firstFrameUserCaresAboutHasRun = true;
			_OnFirstFrameUserCaresAbout();
			_OnFirstFrameUserCaresAbout = null;
		}
	}
	
	public static void InitializeInstance()
	{
        if (model == null)
        {
            model = new Model();
        }
	}
	
	/// <summary>
	/// Loads the saved player, counts the session, marks the model initialized and fires both
	/// initialization events, then saves on every level up.
	/// </summary>
	public void setupPlayer()
	{
		FlurryEvent.LogPageViewBegin( FlurryEvent.PageType.LoadPlayerState );
		currentPlayer = Player.loadFromPrefs( false ); // false means dont bother returning a player which requires a lot of deserialization
		// how many sessions have been run.
		currentPlayer.numSessions++;
		
		if (DevelopmentSettings.isTagActive( "testSerialization" ) )
		{
			Player.saveToPrefs(); // test!?
			currentPlayer = Player.loadFromPrefs( false ); // test!
		}
		
		currentPlayer.LoadMissions();
		
        // this last part can't be moved to first frame or model initalized, because the player isn't initialized by then
        isInitialized = true;
        // These events fire only after isInitialized is true, so handlers may rely on
        // modelIsAvailable.
        if (_OnModelInitialized != null) _OnModelInitialized();  // horrible holdover from when I had two concepts, a model and a player....
        if (_OnPlayerInitialized != null) _OnPlayerInitialized();// same
		
		currentPlayer.OnLevelUp += ()=>
		{
			Services.SaveMyData();
		};
		FlurryEvent.LogUserInfo( currentPlayer.playerID.ToString() );
		FlurryEvent.LogPageViewEnd( FlurryEvent.PageType.LoadPlayerState );
	}
	
	// convienence method which returns all itemStaticProperties that have the desired tag
	public static List<ItemStaticProperties> PropertiesWithTags(ItemTags tags)
	{
		// A property matches only if it has every requested flag, not just any one of them.
		return listOfStaticProperties.FindAll(delegate (ItemStaticProperties prop)
		{
			return (prop.itemTags & tags) == tags;
		});
	}
	
	public ItemInstance buildingToBuild;
	public ServerAllyListContainerVO      cachedAllyList;
	public ServerHitListContainer       cachedHitList;
	public ServerMatchmakingContainerVO cachedMatchmakingList;

    public List<ServerAttackObject> attacksSinceLastSession = new List<ServerAttackObject>();
    public List<ServerSystemMessageObject> cachedSystemMessages = new List<ServerSystemMessageObject>();
	public List<ServerDailyBonusObject> cachedDailyBonus = new List<ServerDailyBonusObject>();
	
	public Player currentPlayer;
	public bool isInitialized = false;
	
	/// <summary>
	/// Saves before clearing the flag, because save refuses once isInitialized is false.
	/// </summary>
	public void cleanup()
	{
		D.assert(model != null);
		save();
		isInitialized = false;
        model =  null;
	}

	/// <summary>
	/// This is the actual loader of data, it should be added to a game object which is not destroyed ever
	/// </summary>
	public static StaticDataLoader staticDataLaoder
	{
		// Creates the loader object lazily on first access.
		get
		{
			if (_staticDataLoader == null)
			{
				GameObject go = new GameObject("LOADER_GO");
				_staticDataLoader= go.AddComponent<StaticDataLoader>();
			}
			return _staticDataLoader;
		}
	}

	public void save()
	{
		if (isInitialized)
		{
			if (modelIsAvailable && model.currentPlayer != null)
			{
				Player.saveToPrefs();
			}
		}
		else
		{
			Error.Log.Invoke("Tried to save uninitialized player");
		}
	}
}

// this is a deprecated serilization class. don't use!
// use Player instead!
[Serializable]
public class PlayerVO
{
    /// <summary>
    /// This is the format of the serialized user information sent back and forth between
    /// the client and the server.
    /// </summary>
    public SerializableInt PLAYER_DATAFORMAT_VERSION = PLAYER_DATAFORMAT_VERSION_PUBLIC;
    /// <summary>
    /// Value of the serialized player data format.
    /// </summary>
    public const int PLAYER_DATAFORMAT_VERSION_PUBLIC = 4;

    public SerializableLong userID;
	[DefaultValue("")]
	public string fbID;
	/// <summary>
	/// The short JsonName attributes set the keys in the saved JSON; renaming one stops older saves
	/// from loading into that field.
	/// </summary>
	[JsonFx.Json.JsonName("fb")]
	public bool userHasLoggedIntoFBEver; // only fb can see if this is true or not
	[JsonFx.Json.JsonName("ps")]
	public List<string> previousSessionIds; // previous session ids are available, to see why users are being wierd.
	[JsonFx.Json.JsonName("lm")]
	public bool hasEverTriedToLogIntoMobage;
	[DefaultValue("9b0d9f55656cb4defa783df832981a96")] public string allianceSpecialty;
	[DefaultValue(0)] public SerializableInt playerType;
	[DefaultValue(true)] public bool allianceSpecialtyEnabled = true;

	
	// don't save level, calculate it based on xp
	// otherwise it requires checking every time we calc (unless we save the level first) and it would be easy to change player level in hex without changing xp
    public SerializableInt xp;
    public SerializableInt level = new SerializableInt();
	[JsonFx.Json.JsonName("tl")]
	public SerializableLong timeLevelledUp = new SerializableLong();

	public SerializableLong scrap;
	public SerializableLong oil;
	public SerializableLong cashMoney;
	public SerializableLong cashMoneyFree;
	public SerializableLong cashMoneyPaid;
	public SerializableLong lifetimeFree;
	public SerializableLong lifetimePaid;
	public SerializableLong lifetimeSpent;
	
	public SerializableLong numSessions;

	// in ticks
	public SerializableLong lastLoginTicks;
	public SerializableLong createDateTicks;
	public SerializableLong lastSaveToServer;

	[JsonFx.Json.JsonName("ew")]
	public SerializableLong timeCreated;
	[JsonFx.Json.JsonName("te")]
	public SerializableLong ticksElapsed;
	[JsonFx.Json.JsonName("tb")]
	public SerializableLong ticksBackward;
	[JsonFx.Json.JsonName("ta")]
	public SerializableLong lastCPUTime;
	[JsonFx.Json.JsonName("fo")]
	public Dictionary<string, string> fishyTimeGaps;
	[JsonFx.Json.JsonName("oo")]
	public List<double> offlineStartTimes;
	[JsonFx.Json.JsonName("lilo")]
	public SortedDictionary<string, string> loginLogoutTimes;
	[JsonFx.Json.JsonName("sslt")]
	public SortedDictionary<string, string> serverSyncLocalTime;		

	// audio settings
	[DefaultValue(1f)]
	public float musicVolume = 1f;
	[DefaultValue(1f)]
	public float sfxVolume = 1f;
	[DefaultValue(1f)]
	public float uiVolume = 1f;
	[DefaultValue(true)]
	public bool enableTaunts = true;
	
	// pvp
	public SerializableLong wins;
	public SerializableLong lastAskedForReviewAtWins;
	public SerializableLong losses;
  
	public SerializableLong purchaseCount;
	[DefaultValue((string)null)]
	public List<ServerAttackObject> recentAttacks;
	[DefaultValue((string)null)]
	public List<ServerUserListItem> recentAllianceInvites;
	
	[DefaultValue(1)] public SerializableInt matchmakingStrength= 1;
	
	public bool hasCompletedTutorial;
	
	[JsonFx.Json.JsonName("nmp")]
	public Dictionary<string, int> npcIDToDestructionPercentAsWholeNumber;


	
	// all mission details
	public Dictionary< string, string > missions;

	// all serialized ItemInstances
	public List<SerializedItemInstance> itemInstances;
	
	public List<string>					activeEquipment;
	public List<string>                 inactiveEquipmentIds;

	public Dictionary<string, SerializableInt> availableUnits;
	
	public List<string> mostRecentCRCs;
	
	public TileTerrain.GenerationParameters m_terrainGeneration = new TileTerrain.GenerationParameters();
	
	public string dlb;
}



// I was getting json errors for some reason, so I made a serilaizable equivalent
[Serializable]
[TypeConverter(typeof(SerializableFloat))]
public class SerializableFloat : TypeConverter, JsonFx.Json.IJsonSerializable, IConvertible
{
	#region IConvertable implementation
	TypeCode IConvertible.GetTypeCode ()
	{
		return Type.GetTypeCode(typeof(SerializableFloat));
	}
	
	bool IConvertible.ToBoolean (IFormatProvider provider)
	{		
		throw new System.NotImplementedException();
	}
	
	byte IConvertible.ToByte (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	char IConvertible.ToChar (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	DateTime IConvertible.ToDateTime (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	decimal IConvertible.ToDecimal (IFormatProvider provider)
	{
		return ((decimal)Current);
	}
	
	double IConvertible.ToDouble (IFormatProvider provider)
	{
		return Current;
	}
	
	short IConvertible.ToInt16 (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	int IConvertible.ToInt32 (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	long IConvertible.ToInt64 (IFormatProvider provider)
	{
		return (long)Current;
	}
	
	
	sbyte IConvertible.ToSByte (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	float IConvertible.ToSingle (IFormatProvider provider)
	{
		return Current;
	}
	
	string IConvertible.ToString (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	object IConvertible.ToType (Type conversionType, IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	ushort IConvertible.ToUInt16 (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	uint IConvertible.ToUInt32 (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	
	ulong IConvertible.ToUInt64 (IFormatProvider provider)
	{
		throw new System.NotImplementedException();
	}
	#endregion
	
	#region JsonSerializable
	public void ReadJson (JsonFx.Json.JsonReader reader)
	{
		Current = reader.Deserialize<float>();
	}
	
	public void WriteJson (JsonFx.Json.JsonWriter writer)
	{
		writer.Write(Current);
	}
	#endregion
	
	#region Underlying Data
	
	[JsonFx.Json.JsonIgnore]
	public float Current;
	
	#endregion
	
	#region TypeConverter
	
	public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
	{
		if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
		{
			return true;
		}
		return base.CanConvertTo (context, destinationType);
	}
	
	public override bool IsValid (ITypeDescriptorContext context, object valueInput)
	{
		return true;
	}
	
	public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
	{
		if (sourceType == typeof(string))
		{
			return true;
		}
		if (sourceType == typeof(float))
		{
			return true;
		}
		if (sourceType == typeof(double))
		{
			return true;
		}
		if (sourceType == typeof(decimal))
		{
			return true;
		}
		return base.CanConvertFrom (context, sourceType);
	}
	
	/// <summary>
	/// A null input returns the int 0, not a SerializableFloat; float.Parse uses the current
	/// culture.
	/// </summary>
	public override object ConvertFrom (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object valuePassed)
	{
		SerializableFloat nsfToReturn = new SerializableFloat();
		if (valuePassed is string) 
		{
			nsfToReturn.Current = float.Parse((string)valuePassed);
			return nsfToReturn;
		}
		
		if (valuePassed is double) 
		{
			nsfToReturn.Current = (float)((double)valuePassed);
			return nsfToReturn;
		}
		
		if (valuePassed is float) 
		{
			nsfToReturn.Current = (float)valuePassed;
			return nsfToReturn;
		}
		
		if (valuePassed is decimal) 
		{
			nsfToReturn.Current = (float)((decimal)valuePassed);
			return nsfToReturn;
		}
		
		if (valuePassed == null) 
		{
			Error.Log.Invoke("trying to convert from null to a number");
			return 0;
		}
		
		D.Log.Invoke("unsupported convertFrom in serializableFloat" + valuePassed.GetType().Name);
		return base.ConvertFrom (context, culture, valuePassed);
	}
	
	public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object valuePassed, Type destinationType)
	{
		SerializableFloat temp = null;
		
		if (destinationType == typeof(string))
		{
			temp = (SerializableFloat)valuePassed;
			return temp.Current.ToString();
		}
		
		if (destinationType == typeof(float))
		{
			temp = (SerializableFloat)valuePassed;
			return temp.Current;
		}
		
		if (destinationType == typeof(decimal))
		{
			temp = (SerializableFloat)valuePassed;
			// This returns a float even when decimal is requested.
			return temp.Current;
		}
		
		return base.ConvertTo (context, culture, valuePassed, destinationType);
	}
	#endregion

	#region ToString Override
	public override string ToString ()
	{
		return Current.ToString();
	}
	#endregion
	
	#region Use Like a Non-Nullable
	// export to us like we float.
	public static implicit operator float(SerializableFloat toConvertToFloat) 
	{
		// A null converts to 0 instead of throwing.
		if (toConvertToFloat == null)
		{
			Spam.Log.Invoke("trying to convert a null to int...");
			return 0;
		}
		return toConvertToFloat.Current;
	}
	
	// export to us like we float.
	public static implicit operator SerializableFloat (float toConvertToSerializableFloat) 
	{
		return new SerializableFloat {Current = toConvertToSerializableFloat};
	}
	#endregion
	
	#region IncrementsDecrements
	/// <summary>
	/// Increments by one
	/// </summary>
	public static SerializableFloat operator ++ (SerializableFloat toIncrement)
	{
		// The operand is changed in place and a new instance is returned, so other references to
		// it also see the change.
		toIncrement.Current ++;
		return ((SerializableFloat)toIncrement.Current);
	}
	
	/// <summary>
	/// Decrements by one
	/// </summary>
	public static SerializableFloat operator -- (SerializableFloat toIncrement)
	{
		toIncrement.Current --;
		return ((SerializableFloat)toIncrement.Current);
	}
	#endregion
}
