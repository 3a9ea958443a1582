/*
 * Turns game activity into named analytics events for Flurry. A static table maps each
 * FlurryEventKey to an event name and an ordered list of parameter names. The public Log* methods
 * collect values from the current player, the model and the grid into positional string arrays and
 * pass them to LogEvent. LogEvent checks each array against the table, builds a name-to-value
 * dictionary, raises OnFlurryEvent, and forwards the dictionary to FlurryWrapper unless told not
 * to. Two pieces of static state link calls in pairs: timedPageViewTracker links page-view begin
 * and end, and the selected purchase ID and cost link LogMonetizeSelect with LogMonetizeResult.
 * The error and info methods at the end skip the table and send fixed event names straight to
 * FlurryWrapper.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class FlurryEvent
{
    /// <summary>
    /// Each entry pairs a key with a definition holding the Flurry event name and its parameter
    /// names. LogEvent only sends an event if the caller passes exactly as many values as the
    /// definition has parameters. Values are matched to names by position, so the order of names
    /// written here is a contract with every caller. For example, EngagementMobageLoginResult takes
    /// { mobageID, result } and sends "Mobage ID" = mobageID and "Login Result" = result name.
    /// EngagementGameBuildSpeedupItems has no entry here; LogFinishNowItems sends that event on its
    /// own.
    /// </summary>
    public static Dictionary<FlurryEventKey, FlurryEventDefinition> eventDefinitions = new Dictionary<FlurryEventKey, FlurryEventDefinition>() {
        { FlurryEventKey.DeviceInfo, new FlurryEventDefinition( "Device Info",            new Dictionary<string, Type>() { { "UDID", typeof( string )}, {"IDFA", typeof(string)}, { "Platform", typeof( PlatformType )}, {"Device", typeof(DeviceType)}, {"OS", typeof(string)} }) },
        { FlurryEventKey.UserInfo, new FlurryEventDefinition( "User Info",               new Dictionary<string, Type>() { { "Sydaza ID", typeof( string)}, { "Location Enabled", typeof( bool )}, { "Country", typeof( string )}, { "City", typeof( string )}, { "GPS", typeof( string )}, { "Bucket ID", typeof(string)}, { "Bucket Version", typeof(string)}, { "Bucket URL", typeof(string)} }) },
        { FlurryEventKey.SessionStart, new FlurryEventDefinition( "Session Start",        new Dictionary<string, Type>() { { "Level", typeof( int )}, { "Scrap Count", typeof( int )}, { "Oil Count", typeof( int )}, { "CashMoney Count", typeof( int )}, { "Equipment Count", typeof( int )}, { "Building Count", typeof( int )}, { "Wall Count", typeof( int )}, { "Turret Count", typeof( int )} }) },
        { FlurryEventKey.SessionStop, new FlurryEventDefinition( "Session Stop",          new Dictionary<string, Type>() { { "Level", typeof( int )}, { "Scrap Count", typeof( int )}, { "Oil Count", typeof( int )}, { "CashMoney Count", typeof( int )}, { "Equipment Count", typeof( int )}, { "Building Count", typeof( int )}, { "Wall Count", typeof( int )}, { "Turret Count", typeof( int )} }) },
        { FlurryEventKey.AppStart, new FlurryEventDefinition( "App Start",                new Dictionary<string, Type>() { { "Level", typeof( int )}, { "Scrap Count", typeof( int )}, { "Oil Count", typeof( int )}, { "CashMoney Count", typeof( int )}, { "Equipment Count", typeof( int )}, { "Building Count", typeof( int )}, { "Wall Count", typeof( int )}, { "Turret Count", typeof( int )} }) },
        { FlurryEventKey.AppStop, new FlurryEventDefinition( "App Stop",                  new Dictionary<string, Type>() { { "Level", typeof( int )}, { "Scrap Count", typeof( int )}, { "Oil Count", typeof( int )}, { "CashMoney Count", typeof( int )}, { "Equipment Count", typeof( int )}, { "Building Count", typeof( int )}, { "Wall Count", typeof( int )}, { "Turret Count", typeof( int )} }) },
        { FlurryEventKey.EngagementPlayerLevel, new FlurryEventDefinition( "Engagement Player Level",new Dictionary<string, Type>() { { "Level", typeof( int )}, { "Scrap Count", typeof( int )}, { "Oil Count", typeof( int )}, { "CashMoney Count", typeof( int )}, { "Equipment Count", typeof( int )}, { "Building Count", typeof( int )}, { "Wall Count", typeof( int )}, { "Turret Count", typeof( int )} }) },
        { FlurryEventKey.TutorialStep, new FlurryEventDefinition( "Tutorial Step", new Dictionary<string, Type>() { { "Category", typeof(TutorialCategory)}, { "Step Number", typeof( int )}, { "Type", typeof( TutorialType )}, { "Event Time", typeof( int )}, { "Mission Name", typeof( string )}, { "Skip", typeof( bool )} }) },
        { FlurryEventKey.TutorialEnd, new FlurryEventDefinition( "Tutorial End", new Dictionary<string, Type>() { { "Level", typeof( int )}, { "Scrap Currency", typeof( int )}, { "Oil Currency", typeof( int )}, { "CashMoney Currency", typeof( int )}, { "Category", typeof( TutorialCategory )}, { "Tutorial Name", typeof( string )}, { "Event Time", typeof( int )} }) },
        { FlurryEventKey.EngagementMobageLoginStart, new FlurryEventDefinition( "Engagement Mobage Login Start", new Dictionary<string, Type>() { { "Mobage ID", typeof( string )} }) },
        { FlurryEventKey.EngagementMobageLoginResult, new FlurryEventDefinition( "Engagement Mobage Login Result", new Dictionary<string, Type>() { { "Mobage ID", typeof( string )}, { "Login Result", typeof( ResultType )} }) },
        { FlurryEventKey.EngagementPageViewBegin, new FlurryEventDefinition( "Engagement Page View Begin", new Dictionary<string, Type>() { { "Page Name", typeof( PageType )}, { "Item Name", typeof( string )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementPageViewed, new FlurryEventDefinition( "Engagement Page Viewed", new Dictionary<string, Type>() { { "Page Name", typeof( PageType )}, { "Time on Page", typeof( int )}, { "Item Name", typeof( string )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBattleStart, new FlurryEventDefinition( "Engagement Game Battle Start", new Dictionary<string, Type>() { { "Battle ID", typeof(string)}, { "Current Player Level", typeof( int )}, { "Current Number of Units", typeof( int )}, { "Current Number of Buildings", typeof( int )}, { "Staging Capacity", typeof( int )}, { "Current Win", typeof( int )}, { "Current Loss", typeof( int )}, { "Equipped Item Count", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBattleResult, new FlurryEventDefinition( "Engagement Game Battle Result", new Dictionary<string, Type>() { { "Battle ID", typeof(string)}, { "Result", typeof( BattleResultType)}, { "Opponent ID", typeof( string )}, { "Opponent Player Level", typeof( int )}, { "Opponent Number of Buildings", typeof( int )}, { "Opponent Number of Turrets", typeof( int )}, { "Opponent Number of Walls", typeof( int )}, { "Opponent Type", typeof( Player.Type )} , {"Opponent Win", typeof(int)}, { "Opponent Loss", typeof(int)} }) },
        { FlurryEventKey.EngagementGameBattleSummary, new FlurryEventDefinition( "Engagement Game Battle Summary", new Dictionary<string, Type>() { { "Battle ID", typeof(string)}, { "Result", typeof( BattleResultType)}, { "Duration", typeof( int )}, { "Scrap Reward", typeof( int )}, { "Oil Reward", typeof( int )}, { "CashMoney Reward", typeof( int )}, { "XP Reward", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBattleSummary2, new FlurryEventDefinition( "Engagement Game Battle Summary2", new Dictionary<string, Type>() { { "Battle ID", typeof(string)}, { "Result", typeof( BattleResultType)}, { "Ground Troops Lost", typeof( int )}, { "Vehicles Lost", typeof( int )}, { "Aircraft Lost", typeof( int )}, { "Turrets Destroyed", typeof( int )}, { "Buildings Destroyed", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBattleUnit, new FlurryEventDefinition( "Engagement Game Battle Unit", new Dictionary<string, Type>() { { "Battle ID", typeof(string)}, { "Unit Type", typeof( ItemType)}, { "Unit Name", typeof( string )}, { "Unit Level", typeof( int )}, { "Total Number of Unit Type", typeof( int )}, { "Total Units Allowed for Battle", typeof( int )}, { "Total Units Used for Battle", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBattleSpy, new FlurryEventDefinition( "Engagement Game Battle Spy", new Dictionary<string, Type>() { {"Battle ID", typeof(string)}, { "Spy Type", typeof( ItemType)}, { "Spy Name", typeof( string )}, { "Spy Level", typeof( int )}, { "Total Number of Spy Type", typeof( int )}, { "Killer Name", typeof( string )}, { "Duration", typeof (int)}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBattleGacha, new FlurryEventDefinition( "Engagement Game Battle Gacha", new Dictionary<string, Type>() { { "Battle ID", typeof(string)}, { "Result", typeof( BattleResultType ) }, { "Item Reward", typeof( string )}, { "Num Spins", typeof( int )}, { "Command Center", typeof( string )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBattleBuilding, new FlurryEventDefinition( "Engagement Game Battle Building", new Dictionary<string, Type>() { { "Battle ID", typeof(string)}, { "Building Type", typeof( ItemType )}, { "Building Name", typeof( string )}, { "Building Level", typeof( int )}, { "Total Number of Building Type", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildStart, new FlurryEventDefinition( "Engagement Game Build Start", new Dictionary<string, Type>() { { "Item Category", typeof( ItemCategory )}, { "Item Type", typeof( ItemType )}, { "Item Name", typeof( string )}, { "Item Level", typeof( int )}, { "Total Number of Item Type", typeof( int )}, { "Scrap Cost", typeof( int )}, { "Oil Cost", typeof( int )}, { "CashMoney Cost", typeof( int )}, { "Time to Build", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildResult, new FlurryEventDefinition( "Engagement Game Build Result", new Dictionary<string, Type>() { { "Item Category", typeof( ItemCategory )}, { "Item Type", typeof( ItemType )}, { "Item Name", typeof( string )}, { "Item Level", typeof( int )}, { "Total Number of Item Type", typeof( int )}, { "Scrap Cost", typeof( int )}, { "Oil Cost", typeof( int )}, { "CashMoney Cost", typeof( int )}, { "Time to Build", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildUpgrade, new FlurryEventDefinition( "Engagement Game Build Upgrade", new Dictionary<string, Type>() { { "Item Category", typeof( ItemCategory )}, { "Item Type", typeof( ItemType )}, { "Item Name", typeof( string )}, { "Item Level", typeof( int )}, { "Total Number of Item Type", typeof( int )}, { "Scrap Cost", typeof( int )}, { "Oil Cost", typeof( int )}, { "CashMoney Cost", typeof( int )}, { "Time to Build", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildExpansion, new FlurryEventDefinition( "Engagement Game Build Expansion", new Dictionary<string, Type>() { { "Current Map Size", typeof( int )}, { "Scrap Cost", typeof( int )}, { "Oil Cost", typeof( int )}, { "CashMoney Cost", typeof( int )}, { "Location", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildSpeedup, new FlurryEventDefinition( "Engagement Game Build Speedup", new Dictionary<string, Type>() { { "Purchase ID", typeof(string)}, { "Item Category", typeof( ItemCategory )}, { "Item Type", typeof( ItemType )}, { "Item Name", typeof( string )}, { "Total Time", typeof( int )}, { "Time Remaining", typeof( int )}, { "CashMoney Cost", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildMove, new FlurryEventDefinition( "Engagement Game Build Move", new Dictionary<string, Type>() { { "Item Name", typeof( string )}, { "Location", typeof( int )}, { "Distance Moved", typeof( int )}, { "Flip", typeof( bool )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildScrap, new FlurryEventDefinition( "Engagement Game Build Scrap", new Dictionary<string, Type>() { { "Item Name", typeof( string )}, { "Scrap Refund", typeof( int )}, { "Oil Refund", typeof( int )}, { "Percent Energy Available", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameBuildRepair, new FlurryEventDefinition( "Engagement Game Build Repair", new Dictionary<string, Type>() { { "Item Name", typeof( string )}, { "Scrap Cost", typeof( int )}, { "Level", typeof( int )} }) },
        { FlurryEventKey.EngagementGameMissionComplete, new FlurryEventDefinition( "Engagement Game Mission Complete", new Dictionary<string, Type>() { { "Mission Name", typeof( string )}, { "Mission Type", typeof( MissionType )}, { "Auto Collect", typeof( bool )}, { "Scrap Pct", typeof( int )}, { "Oil Pct", typeof( int )}, { "Cash Money", typeof( int )}, { "Level", typeof( int )}, { "XP to Next Level", typeof( int )}} ) },
        { FlurryEventKey.EngagementGameMissionCollect, new FlurryEventDefinition( "Engagement Game Mission Collect", new Dictionary<string, Type>() { { "Mission Name", typeof( string )}, { "Mission Type", typeof( MissionType )}, { "Auto Collect", typeof( bool )}, { "Scrap Pct", typeof( int )}, { "Oil Pct", typeof( int )}, { "Cash Money", typeof( int )}, { "Level", typeof( int )}, { "XP to Next Level", typeof( int )}} ) },
        { FlurryEventKey.EngagementGameAchievement, new FlurryEventDefinition( "Engagement Game Achievement", new Dictionary<string, Type>() { { "Achievement Name", typeof( string )}, { "Level", typeof( int )}} ) },
        { FlurryEventKey.EngagementItemOwned, new FlurryEventDefinition( "Engagement Item Owned", new Dictionary<string, Type>() { { "Equipment ID", typeof( string )}, { "Equipment Name",typeof( string )}, { "Total Number of Equipment", typeof( int )}, { "Level", typeof( int )}} ) },
        { FlurryEventKey.EngagementTeamStart, new FlurryEventDefinition( "Engagement Team Start", new Dictionary<string, Type>() { { "Team Action Type", typeof( AllianceActionType )}, { "Level", typeof( int )}} ) },
        { FlurryEventKey.EngagementTeamResult, new FlurryEventDefinition( "Engagement Team Result", new Dictionary<string, Type>() { { "Team ID", typeof(string)}, { "Team Size", typeof( int )}, { "Team Experience", typeof( int )}, { "Team Stance", typeof( AllianceStanceType )}, { "Result", typeof( ResultType )}, { "Team Action Type", typeof( AllianceActionType )}, { "Level", typeof( int )}} ) },
        { FlurryEventKey.EngagementPlayerSocialStart, new FlurryEventDefinition( "Engagement Player Social Start", new Dictionary<string, Type>() { { "Social Network", typeof( SocialNetworkType )}, { "User ID", typeof( string )}, { "Level", typeof( int )}} ) },
        { FlurryEventKey.EngagementPlayerSocialResult, new FlurryEventDefinition( "Engagement Player Social Result", new Dictionary<string, Type>() { { "Social Network", typeof( SocialNetworkType )}, { "User ID", typeof( string )}, { "Login Results", typeof( ResultType )}, { "Level",typeof(int)}} ) },
        { FlurryEventKey.EngagementPlayerInviteCode, new FlurryEventDefinition( "Engagement Player Invite Code", new Dictionary<string, Type>() { { "Invite Code", typeof( string )}} ) },
        { FlurryEventKey.EngagementPlayerInviteResult, new FlurryEventDefinition( "Engagement Player Invite Result", new Dictionary<string, Type>() { { "Invite Code", typeof( string )}} ) },
        { FlurryEventKey.EngagementPlayerEvent, new FlurryEventDefinition( "Engagement Player Event", new Dictionary<string, Type>() { { "Event ID", typeof( string ) }} ) },
        { FlurryEventKey.MonetizationItemSelect, new FlurryEventDefinition( "Monetization Item Select", new Dictionary<string, Type>() { { "Purchase ID", typeof(string)}, { "Item Name", typeof( string )}, { "Purchase Type", typeof( PurchaseType )}, { "Purchase Category", typeof( ItemCategory )}, { "Price", typeof(int) }, { "Store Location", typeof(StoreType)}, {"Scrap Refill", typeof(int)}, { "Oil Refill", typeof(int)}, {"Cash Refill", typeof(int)},{ "Level", typeof( int )}} ) },
        { FlurryEventKey.MonetizationItemComplete, new FlurryEventDefinition( "Monetization Item Complete", new Dictionary<string, Type>() { { "Purchase ID", typeof(string)}, { "Item Name",typeof( string )}, { "Result",typeof( PurchaseResult )}, { "Level",typeof( int )}, { "Price",typeof(int) }, { "Scrap Pct", typeof( int )}, { "Oil Pct", typeof( int )}, { "CashMoney Count",typeof( int )}, { "CashMoney Free",typeof( int )}, {"CashMoney Paid",typeof(int)}} ) },
        { FlurryEventKey.ButtonPress, new FlurryEventDefinition( "Button Press", new Dictionary<string, Type>() { { "Button", typeof( ButtonEvent )}, { "Item Name", typeof( string )}, { "Level", typeof( int )}} ) },
    };

    /// <summary>
    /// Button events are grouped by screen in blocks of one hundred. Only the member name reaches
    /// Flurry, through ButtonEvent.ToString() in LogButtonPress, so renaming a member changes the
    /// logged value while changing its number does not.
    /// </summary>
    public enum ButtonEvent {
        /// <summary>
        /// Zero is the enum's default value, so an unset ButtonEvent field logs as "Undefined".
        /// </summary>
        Undefined = 0,

        // Main Home Screen
    LAUNCH_NewUser = 50,
    HOME_Menu = 100,
    HOME_MenuAlliance = 101,
    HOME_MenuMissions = 102,
    HOME_MenuStats = 103,
    HOME_MenuSettings = 104,
    HOME_MenuAchievements = 105,
    HOME_Repair = 106,
    HOME_CollectScrap = 107,
    HOME_CollectOil = 108,
    HOME_Build = 200,
    HOME_BuildBuildings = 201,
    HOME_BuildWalls = 202,
    HOME_BuildExpand = 203,
    HOME_BuildStore = 204,
    HOME_BuildTurrets = 205,
    HOME_BuildCombat = 206,
    HOME_BuildResources = 207,
    HOME_Attack = 300,
    HOME_AcceptLevelUp = 301,

        // Alliance
    ALLIANCE_Find = 400,
    ALLIANCE_Create = 401,
    ALLIANCE_ChangeSpecialty = 402,
    ALLIANCE_Leave = 403,
    ALLIANCE_Invite = 404,
    ALLIANCE_HitList = 405,
    ALLIANCE_Join = 406,
    ALLIANCE_Select = 407,

        // Missions
    MISSIONS_Tutorial = 500,
    MISSIONS_Quick = 501,
    MISSIONS_Normal = 502,
    MISSIONS_Long = 503,
    MISSIONS_SkipTutorial = 504,
    MISSIONS_SkipCombatTutorial = 505,
    MISSIONS_SkipBuildTutorial = 506,

        // Settings Panel
    SETTINGS_NotifyAttacks = 600,
    SETTINGS_NotifyBuildings = 601,
    SETTINGS_NotifyTroops = 602,

        // Building
    BUILD_Select = 700,
    BUILD_Accept = 701,

        // Wall
    WALLS_Buy = 800,
    WALLS_Draw = 801,
    WALLS_Demolish = 802,
    WALLS_Wall1 = 803,
    WALLS_Wall2 = 804,
    WALLS_Wall3 = 805,
    WALLS_Wall4 = 806,
    WALLS_Wall5 = 807,
    WALLS_AcceptLine = 808,
    WALLS_CancelLine = 809,
    WALLS_Cancel = 810,

        // Expand
    EXPAND_Accept = 900,
    EXPAND_Expand = 901,
    EXPAND_Select = 902,

        // Store
    STORE_Select = 1000,
    STORE_BoughtGear = 1001,

        // Matchmaking
    MATCHMAKING_SelectOpponent = 1100,
    MATCHMAKING_Main = 1101,
    MATCHMAKING_HitList = 1102,
    MATCHMAKING_History = 1103,
    MATCHMAKING_SelectFBFriend = 1104,
    MATCHMAKING_SelectNPC = 1105,
    MATCHMAKING_SelectMMPlayer = 1106,
    MATCHMAKING_SelectTutorial = 1107,

        // Preparation
    STAGING_Attack = 1200,
    STAGING_Spy = 1201,
    STAGING_SpySelect1 = 1202,
    STAGING_SpySelect2 = 1203,
    STAGING_SpySelect3 = 1204,
    STAGING_AddUnit = 1205,
    STAGING_AllUnitsSelected = 1206,
    STAGING_SpyBuyItNowAccept = 1207,
    STAGING_DeployAccept = 1208,
    STAGING_DeploySpyAccept = 1209,
    STAGING_SelectedTroops = 1210,
    STAGING_SelectedGear = 1211,
    STAGING_EquipGear = 1212,

        // Combat
    COMBAT_Retreat = 1300,
    COMBAT_Victory = 1301,
    COMBAT_MoveUnits = 1302,
    COMBAT_TargetBuilding = 1303,
    COMBAT_DestroyedBuilding = 1304,
    COMBAT_UnitKilled = 1305,
    COMBAT_SpyKilled = 1306,
    COMBAT_WallDamaged = 1307,
    COMBAT_BuildingDamaged = 1308,
    COMBAT_UnitDamaged = 1309,
    COMBAT_SpyDamaged = 1310,
    COMBAT_ResultsOkay = 1311,
    COMBAT_GachaOkay = 1312,
    COMBAT_Taunt = 1313,
    COMBAT_DestroyedWall = 1314,
    COMBAT_DestroyedDecoration = 1315,

        // Social
    SOCIAL_Facebook = 1400,
    SOCIAL_Twitter = 1401,
    SOCIAL_Forum = 1402,

        // Detail Panel
    BUILDING_Select = 1500,
    BUILDING_Upgrade = 1501,
    BUILDING_Scrap = 1502,
    BUILDING_Equip = 1503,
    BUILDING_Details = 1504,
    BUILDING_Train = 1505,
    BUILDING_Move = 1506,
    BUILDING_CloseDetailMenu = 1507,

        // Train
    TRAIN_Select = 1600,
    TRAIN_Accept = 1601,
    TRAIN_FinishNow = 1602,

        // Scrap
    SCRAP_Accept = 1700,

        // Upgrade
    UPGRADE_Accept = 1800,

        // Resource
    RESOURCE_MaxScrap = 1900,
    RESOURCE_MaxOil = 1901,
    RESOURCE_CollectScrap = 1902,
    RESOURCE_CollectOil = 1903,

        // Defend
    DEFEND_Win = 2000,
    DEFEND_Lose = 2001,
    DEFEND_Revenge = 2002,

        // Equipment
    EQUIP_Accept = 2100,

    CRASH_StaticDataFailedWithoutFallback = 2200,
    CRASH_StaticDataFailedWithFallback = 2201,
    LOAD_StreamingAssets = 2300,

    HUD_CashButton = 2400,
    HUD_ScrapButton = 2401,
    HUD_OilButton = 2402,
    HUD_PowerButton = 2403,
    HUD_LevelButton = 2404,

        // Gacha Mini Game
    GACHA_Start = 2500,
    GACHA_DidntWin = 2501,
    GACHA_WinAndCollect = 2502,
    GACHA_SpinAgain = 2503,
    GACHA_Done = 2504,

    // Wall Buddy's gifts from closing certain panels
    GIFT_WallBuddy = 2600,
    
    // Wall buddy hints
    HINT_Acknowledge = 2700
    }

    /// <summary>
    /// LogTutorialStep logs a step's type by name. A step of type End also triggers the Tutorial
    /// End event and the follow-up work after it.
    /// </summary>
    public enum TutorialType
    {
        /// <summary> This is not a valid value to log for anything that hits the server! </summary>
        Undefined = 0,
        
        Start = 1,
        
        Play = 2,
        
        Text = 3,
        
        /// <summary> Tutorial tooltip points at something and stops further progress until that item is clicked </summary>
        Select = 4,
        
        Purchase = 5,
        
        /// <summary> End Base Building </summary>
        End = 6,
        
        EndCombat = 7,
        
        Skip = 8,
    }

    /// <summary>
    /// Read from the mission's curve and logged by name in both Tutorial Step and Tutorial End.
    /// </summary>
    public enum TutorialCategory
    {
        /// <summary> This is not a valid value to log for anything that hits the server! </summary>
        Undefined = 0,
        
        Build = 1,
        
        Train = 2,
        
        Battle = 3,
        
        Purchase = 4,
        
        Walls = 5,
        
        ExpandBase = 6,
        
        Alliance = 7,
        
        Equipment = 8,

        BuildScrapFactory = 9,
        
        BuildTurret = 10,
        
        BuildBarracks = 11,
        
        TrainTroops  = 12
    }

    /// <summary>
    /// LogEvent raises this with the same key and parameter dictionary it forwards to Flurry. It is
    /// raised even when reportToServer is false, so listeners also see button presses that never
    /// reach Flurry. LogFinishNowItems raises it too. The error and info methods below never raise
    /// it.
    /// </summary>
    public static event FlurryEventDelegate OnFlurryEvent;
    /// <summary>
    /// In LogEvent the dictionary a handler receives is the same instance that is then passed to
    /// FlurryWrapper, so a handler that changes it changes what gets sent.
    /// </summary>
    public delegate void FlurryEventDelegate( FlurryEventKey flurryEventKey, Dictionary<string, string> parameters );

    /// <summary> Must match LogPageViewBegin or LogPageViewEnd usage </summary>
    public enum PageType
    {
        /// <summary>
        /// Page types also serve as keys in timedPageViewTracker, so only one start time can be
        /// pending per page type at any moment.
        /// </summary>
        AllianceFind = 0,
        AllianceJoin = 1,
        AllianceCreate = 2,
        AllianceHome = 3,

        AttackStaging = 4,
        AttackSpying = 5,
        AttackCombat = 6,
        AttackPause = 7,
        AttackResults = 8,
        
        DefenseResults = 9,

        BuildingPlacement = 10,
        BuildingMove = 11,
        BuildingDetails = 12,
        BuildingScrap = 13,
        BuildingUpgrade = 14,
        BuildingEquipment = 15,
        BuildingTraining = 16,
        
        Home = 17,

        Matchmaking = 18,
        MatchmakingHitList = 19,
        MatchmakingHistory = 20,

        Missions = 21,

        Settings = 22,

        Stats = 23,

        StoreBuildings = 24,
        StoreExpansion = 25,
        StorePremium = 26,
        StoreWalls = 27,

        Achievements = 28,

        LoadMapState = 29,
        LoadGuiState = 30,
        LoadStaticPropertiesState = 31,
        LoadModelState = 32,
        LoadPlayerState = 33,
        UnloadMapState = 34,

        AppStartup = 35,

        AttackResultsGacha = 36,

        StoreCombat = 37,
        StoreDefense = 38,
        StoreResources = 39,
        AttackEquipGear = 40,

        LaunchSpySatellite = 41,
    }

    /// <summary>
    /// Like the other enums in this class, these values are logged by name through ToString(),
    /// never as numbers.
    /// </summary>
    public enum AllianceActionType { Create, Join, Leave, Attack, Invite, ChangeSpecialty }
    public enum AllianceStanceType { Attack, Defense }
    public enum BattleResultType { Win, Lose, RanAway }
    public enum DeviceType { iPhone, iPad, iTouch, Other }
    public enum PlatformType { iOS, Android, Windows, Mobile, Other }
    /// <summary>
    /// LogMonetizeResult treats Success specially: a successful purchase of an item tagged
    /// EquipmentPack also logs the STORE_BoughtGear button event.
    /// </summary>
    public enum PurchaseResult { Success, Cancel, Upsell, FailedNotEnoughBloodMoney, FailedProductList, FailedIAP, FailedDisabledIAP, FailedRequirementsNotMet, FailedRefill, FailedProductNotFound, FailedPayment, Error }
    public enum PurchaseType { SoftCurrency, HardCurrency }
    public enum ResultType { Success, Fail, Cancel, Timeout }
    public enum SocialNetworkType { Facebook, Twitter, GameCenter, Forum, Mobage }
    /// <summary>
    /// Where the purchase process was triggered from.
    /// </summary>
    public enum StoreType
    {
        //cash
        PremiumStore = 0,
        BuildingSpeedup = 1,
        

        // scrap
        TrainingTroops = 2,
        TrainingVehicles = 3,
        TrainingAircraft = 4,
        SpyMode = 5, // used in multiple currencies with this enum, but primarily scrap

        // oil
        ResourceHud = 6,

        // bm
        GachaMiniGame = 7,

        // upsells
        UpsellRepair = 8,
        UpsellBuilding = 9,
        UpsellTraining = 10,
        UpsellUpgrade = 11,
        UpsellWalls = 12, // vanilla premium walls

        // buildings
        Equipment = 13,
        CombatBuildings = 14,
        TurretBuildings = 15,
        ResourceBuildings = 16,
        TrainingSpies = 17,
    }

    #region GenericLogging
    /// <summary> Send a user device info to Flurry.  Send once at launch. </summary>
    public static void LogStartup()
    {
        // Values follow the Device Info order: UDID, IDFA, Platform, Device, OS. The IDFA slot
        // always carries the literal "unknown". Platform gets the name of Unity's
        // Application.platform value, and the OS string comes from DeviceInfoDependencies.
        LogEvent( FlurryEventKey.DeviceInfo, new string[] { SystemInfo.deviceUniqueIdentifier, "unknown", Application.platform.ToString(), SystemInfo.deviceModel, DeviceInfoDependencies.deviceVersion } );
    }

    /// <summary>
    /// Needs GameFlowBehaviour.instance to exist, because that behaviour hosts the coroutine. Unity
    /// runs a coroutine up to its first yield inside StartCoroutine, so the event is logged before
    /// this call returns.
    /// </summary>
    public static void LogUserInfo( string sydazaID )
    {
        GameFlowBehaviour.instance.StartCoroutine( LogUserInfoCoroutine( sydazaID ) );
    }

    private static IEnumerator LogUserInfoCoroutine( string sydazaID )
    {
        // These fixed values fill the location-related parameters, and "Location Enabled" is
        // always sent as "false".
        string gps = "disabled";
        string city = "unknown";
        string country = "unknown";
        
        // Values are matched by position to the User Info names. The three bucket parameters come
        // from ApiVersionClass.instance, which must be set by the time this runs.
        LogEvent( FlurryEventKey.UserInfo, new string[] { sydazaID, "false", city, country, gps, ApiVersionClass.instance.bucketId, ApiVersionClass.instance.versionOfTheDataInTheBucketThatIAmIn, ApiVersionClass.instance.dataUrl } );

        // The single yield only ends the coroutine on the next frame; all the logging has already
        // happened before it.
        yield return null;
    }

    /// <summary>
    /// Returns null whenever the model is not loaded. LogPlayerState, the page-view methods, the
    /// social-network methods, LogMonetizeResult and LogButtonPress check for null. Most other
    /// methods dereference it directly and so assume a loaded player.
    /// </summary>
    private static Player player { get { return Model.modelIsAvailable ? Model.model.currentPlayer : null; } }

    /// <summary> Log the player's state (level+resources) at the start of the session.  This indicates where they were when they left. </summary>
    public static void LogSessionStart()
    {
        LogPlayerState( FlurryEventKey.SessionStart );
    }

    /// <summary> Log the player's state (level+resources) at the end of the session.  This indicates end-of-session resource balance. </summary>
    public static void LogSessionStop()
    {
        LogPlayerState( FlurryEventKey.SessionStop );
    }

    public static void LogAppStart()
    {
        LogPlayerState( FlurryEventKey.AppStart );
    }

    public static void LogAppStop()
    {
        LogPlayerState( FlurryEventKey.AppStop );
    }

    public static void LogPlayerLevelUp()
    {
        // Without a model there is no player state to report, so a level-up is simply not logged.
        if( !Model.modelIsAvailable )
            return;

        LogPlayerState( FlurryEventKey.EngagementPlayerLevel );
    }

    /// <summary>
    /// Shared by five keys whose definitions list the same eight parameters, so a single value
    /// array fits all of them. It returns silently when there is no current player.
    /// </summary>
    private static void LogPlayerState( FlurryEventKey eventKey )
    {
        if( player == null )
            return;

        int numWalls, numTurrets;
        // The wall and turret counts come back through out parameters. Decorations and base
        // expansions are counted in none of the three totals.
        int numBuildings = GetBuildingCount( player, out numWalls, out numTurrets );
        // The Equipment Count is inactive plus active equipment. For example, 3 inactive and 2
        // active items give "5".
        LogEvent( eventKey, new string[] {
            player.level.ToString(),
            player.scrap.ToString(),
            player.oil.ToString(),
            player.cashMoney.ToString(),
            (player.inactiveEquipment.Count + player.activeEquipment.Count).ToString(),
            numBuildings.ToString(),
            numWalls.ToString(),
            numTurrets.ToString()
        } );
    }

    public static void LogMobageLoginAttempt( string mobageID )
    {
        LogEvent( FlurryEventKey.EngagementMobageLoginStart, new string[] { mobageID } );
    }

    public static void LogMobageLoginResult( string mobageID, ResultType result )
    {
        LogEvent( FlurryEventKey.EngagementMobageLoginResult, new string[] { mobageID, result.ToString() } );
    }

    /// <summary>
    /// Event Time is the whole number of seconds since the mission started, rounded down. For
    /// example, Time.time 125.7 and a startTime of 100.2 give 25.5, which is sent as "25". The
    /// mission and its missionCurve must be non-null.
    /// </summary>
    public static void LogTutorialStep( MissionObject mission, bool skip = false )
    {
        LogEvent( FlurryEventKey.TutorialStep, new string[] {
            mission.missionCurve.tutorialCategory.ToString(),
            mission.stepNumber.ToString(),
            mission.tutorialType.ToString(),
            (Mathf.FloorToInt( Time.time - mission.startTime )).ToString(),
            mission.name,
            skip.ToString()
        } );

        // The extra end-of-tutorial work below runs only for steps whose tutorialType is End.
        if( mission.tutorialType == TutorialType.End )
        {
            // Marks a TestFlight checkpoint each time an End step is logged.
            TestFlightUnity.PassCheckpoint( "Tutorial Complete" );
            // Unlike Tutorial Step, this dereferences player without a check. Event Time is
            // measured from the whole curve's start time. When that start time is negative, Event
            // Time is sent as "-1" instead of a computed value.
            LogEvent( FlurryEventKey.TutorialEnd, new string[] {
                player.level.ToString(), player.scrap.ToString(), player.oil.ToString(), player.cashMoney.ToString(), mission.missionCurve.tutorialCategory.ToString(), mission.missionCurve.name, (mission.missionCurve.startTime >= 0) ? Mathf.FloorToInt( Time.time - mission.missionCurve.startTime ).ToString() : "-1"} );

            // Requests a save of the player's data right after the tutorial-complete events are
            // logged.
            Services.SaveMyData( null, 0 );

            // The badge refresh and camera move happen only if a HomeController is currently
            // registered; otherwise only the logging and save take place.
            HomeController homeController = GUIControllers.GetController<HomeController>();
            if( homeController != null ) {
                // The work is deferred by one frame through SimpleWaitAFrameThenCallback, so it
                // runs after the rest of the current frame's updates rather than inside this
                // logging call.
                SimpleWaitAFrameThenCallback.instance.waitAFrameThenCallback(() => {
                    BadgeManager.hasCompletedMission = true;
                    homeController.CheckForNewBadges(true);

                    // Zoom to barracks.
                    foreach(Placeable p in GridSpace.Instance.GridObjects) {
                        // Only the first grid object whose properties name equals "Barracks" gets
                        // the camera focus and the badge, because the loop breaks after it. If
                        // none is placed, only the badge check runs.
                        if (p.me.Properties.name == "Barracks") {
                            CameraControl.Instance.LookAtPosition(p.me.GetHitboxCenter(), 3f);
                            p.me.ToggleBadge(true);
                            break;
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Stores the current Time.time for this page type. A second Begin for the same type before its
    /// End overwrites the first start time. The item name falls back to "none", and the level falls
    /// back to "0" when there is no player.
    /// </summary>
    public static void LogPageViewBegin( PageType pageType, ItemStaticProperties itemProperties = null )
    {
        LogEvent( FlurryEventKey.EngagementPageViewBegin, new string[] { pageType.ToString(), itemProperties != null ? itemProperties.name : "none", player != null ? player.level.ToString() : "0" } );
        timedPageViewTracker[pageType] = Time.time;
    }

    /// <summary>
    /// Logs only if a Begin was recorded for this page type, so an End without a Begin sends
    /// nothing. For example, a Begin at 10.0 and an End at 42.9 give a duration of 32.9, sent as
    /// "32".
    /// </summary>
    public static void LogPageViewEnd( PageType pageType, ItemStaticProperties itemProperties = null )
    {
        float duration = 0;
        float startTime;
        if( timedPageViewTracker.TryGetValue( pageType, out startTime ) )
        {
            duration = Time.time - startTime;
            LogEvent( FlurryEventKey.EngagementPageViewed, new string[] { pageType.ToString(), Mathf.FloorToInt(duration).ToString(), itemProperties != null ? itemProperties.name : "none", player != null ? player.level.ToString() : "0" } );
            // Removing the entry means a repeated End for the same page logs nothing until another
            // Begin is recorded.
            timedPageViewTracker.Remove( pageType );
        }
    }

    /// <summary>
    /// Static, so pending page start times persist across screens and scenes for the life of the
    /// process.
    /// </summary>
    private static Dictionary<PageType, float> timedPageViewTracker = new Dictionary<PageType, float>();

    /// <summary>
    /// The duration in seconds is rounded down. "Total Number of Spy Type" is the number of this
    /// spy item the player owns plus one. The player and spyProps must be non-null.
    /// </summary>
    public static void LogSpyResults( string battleID, ItemStaticProperties spyProps, string spyKiller, float duration )
    {
        int durationInSeconds = Mathf.FloorToInt( duration );

        LogEvent( FlurryEventKey.EngagementGameBattleSpy, new string[] { battleID.ToString(), spyProps.itemId.type.ToString(), spyProps.name, spyProps.itemId.level.ToString(), (player.GetCountOfItemPlayerOwns( spyProps ) + 1).ToString(), spyKiller, durationInSeconds.ToString(), player.level.ToString() } );
    }

    /// <summary>
    /// Both fields are written in LogMonetizeSelect and read back in LogMonetizeResult. The cost
    /// string is sent as the Price of the completed purchase, and the ID is compared with the
    /// player's purchase count to catch results that don't match their selection.
    /// </summary>
    private static string ms_selectedCost = string.Empty;
    private static long ms_selectedPurchaseID = 0;
    #endregion

    #region BattleLogging
    /// <summary>
    /// Sends one Battle Start event, then one Battle Unit event per distinct invading item
    /// properties, then one Battle Building event per distinct defending item properties. All
    /// events carry the same battle ID. Player, invadingUnits and defendingUnits must be non-null.
    /// </summary>
    public static void LogCombatStart( string battleID, List<ItemInstance> invadingUnits, List<ItemInstance> defendingUnits )
    {
        int numWalls, numTurrets;
        int numBuildings = GetBuildingCount( player, out numWalls, out numTurrets );

        // The unit count totals all entries in the player's availableUnits. "Equipped Item Count"
        // counts only active equipment.
        LogEvent( FlurryEventKey.EngagementGameBattleStart, new string[] { battleID.ToString(), player.level.ToString(), GetPlayerTotalUnitCount( player ).ToString(), numBuildings.ToString(), player.maxStaging.ToString(), player.wins.ToString(), player.losses.ToString(), player.activeEquipment.Count.ToString() } );

        #region Deployed Units
        // Groups invading instances by their properties object. For example, three instances
        // sharing properties A and one with properties B produce A→3 and B→1, giving two Battle
        // Unit events.
        Dictionary<ItemStaticProperties, int> deployedUnits = new Dictionary<ItemStaticProperties, int>();
        foreach( ItemInstance invadingUnit in invadingUnits )
        {
            int countForUnitStaticProp;
            if( !deployedUnits.TryGetValue( invadingUnit.Properties, out countForUnitStaticProp ) )
                countForUnitStaticProp = 0;
            deployedUnits[invadingUnit.Properties] = countForUnitStaticProp + 1;
        }
        foreach( KeyValuePair<ItemStaticProperties, int> deployedUnit in deployedUnits  )
        {
            ItemStaticProperties unitProps = deployedUnit.Key;
            // Only properties tagged Unit produce a Battle Unit event; other deployed items are
            // counted above but not logged.
            if( Util.HasTag( unitProps.itemTags, ItemTags.Unit ) )
            {
                // "Total Number of Unit Type" is the player's available count for that unit.
                // "Total Units Allowed for Battle" is maxStaging divided by the unit's staging
                // slots, and "Total Units Used for Battle" is the grouped count.
                LogEvent( FlurryEventKey.EngagementGameBattleUnit, new string[] { battleID, unitProps.itemId.type.ToString(), unitProps.name, unitProps.itemId.level.ToString(), player.GetAvailableUnitCount( unitProps ).ToString(), GetPlayerUnitStagingCapacity( player, unitProps ).ToString(), deployedUnit.Value.ToString(), player.level.ToString() } );
            }
        }
        #endregion

        #region Defending Units
        // Defending instances are grouped the same way, so each distinct properties object is
        // logged once, with the number of instances in defendingUnits as its total.
        Dictionary<ItemStaticProperties, int> objectsInDefenseBase = new Dictionary<ItemStaticProperties, int>();
        foreach( ItemInstance defender in defendingUnits )
        {
            int countForDefenderStaticProp;
            if( !objectsInDefenseBase.TryGetValue( defender.Properties, out countForDefenderStaticProp ) )
                countForDefenderStaticProp = 0;
            objectsInDefenseBase[defender.Properties] = countForDefenderStaticProp + 1;
        }
        foreach( KeyValuePair<ItemStaticProperties, int> objectInDefenseBase in objectsInDefenseBase )
        {
            ItemStaticProperties defenderProps = objectInDefenseBase.Key;
            // Only defender properties that carry the Unit tag produce a Battle Building event.
            if( Util.HasTag( defenderProps.itemTags, ItemTags.Unit ) )
            {
                LogEvent( FlurryEventKey.EngagementGameBattleBuilding, new string[] { battleID, defenderProps.itemId.type.ToString(), defenderProps.name, defenderProps.itemId.level.ToString(), objectInDefenseBase.Value.ToString(), player.level.ToString() } );
            }
        }
        #endregion
    }

    // -------------
    // Combat Result
    // -------------

    /// <param name="result">The battle's result from the perspective of the "other = player".</param>
    public static void LogCombatResults( string battleID, BattleResultType result, Player opponent )
    {
        // The counts come from the opponent's own itemInstances, not from the current grid. The
        // opponent must be non-null, because the event line dereferences it.
        int numWalls, numTurrets;
        int numBuildings = GetBuildingCount( opponent, out numWalls, out numTurrets );

        // Turrets come before walls here, matching the order of the Battle Result definition.
        // Opponent Type is the name of the opponent's playerType.
        LogEvent( FlurryEventKey.EngagementGameBattleResult, new string[] { battleID, result.ToString(), opponent.playerID.ToString(), opponent.level.ToString(), numBuildings.ToString(), numTurrets.ToString(), numWalls.ToString(), opponent.playerType.ToString(), opponent.wins.ToString(), opponent.losses.ToString() } );
    }

    /// <summary>
    /// Produces two events that share Battle ID and Result: one with duration and rewards, one with
    /// losses and destruction counts. The duration is rounded down to whole seconds, so 93.8
    /// becomes "93".
    /// </summary>
    public static void LogCombatSummary( string battleID, int numTroopsLost, int numVehiclesLost, int numAircraftLost, int numTurretsDestroyed, int numBuildingsDestroyed, float duration, int scrapReward, int oilReward, int cashMoneyReward, int xpReward, BattleResultType result )
    {
        int durationInSeconds = Mathf.FloorToInt( duration );
        LogEvent( FlurryEventKey.EngagementGameBattleSummary, new string[] { battleID, result.ToString(), durationInSeconds.ToString(), scrapReward.ToString(), oilReward.ToString(), cashMoneyReward.ToString(), xpReward.ToString(), player.level.ToString() } );

        LogEvent( FlurryEventKey.EngagementGameBattleSummary2, new string[] { battleID, result.ToString(), numTroopsLost.ToString(), numVehiclesLost.ToString(), numAircraftLost.ToString(), numTurretsDestroyed.ToString(), numBuildingsDestroyed.ToString(), player.level.ToString() } );
    }

    public static void LogGachaResults( string battleID, BattleResultType battleResult, ItemStaticProperties itemReward, int numSpins, ItemStaticProperties commandCenter )
    {
        // Item Reward is the reward's name when there is one, otherwise "none" if the battle was
        // won and "NA" otherwise. A missing command center is sent as the text "null".
        LogEvent( FlurryEventKey.EngagementGameBattleGacha, new string[] { battleID, battleResult.ToString(), itemReward != null ? itemReward.name : battleResult == BattleResultType.Win ? "none" : "NA", numSpins.ToString(), commandCenter != null ? commandCenter.name : "null", player.level.ToString() } );
    }
    #endregion

    #region BuildLogging
    /// <summary>
    /// Shared by build start, upgrade and result. CashMoney Cost is always "0", and Time to Build
    /// is the item's Cost.secondsToComplete. The item count comes from GetItemCount, which counts
    /// units, equipment or placed grid objects depending on the item's tags.
    /// </summary>
    private static void LogBuildEvent( FlurryEventKey flurryEventKey, ItemStaticProperties itemProperties )
    {
        LogEvent( flurryEventKey, new string[] { itemProperties.itemId.category.ToString(), itemProperties.itemId.type.ToString(), itemProperties.name, itemProperties.itemId.level.ToString(), GetItemCount( player, itemProperties ).ToString(), itemProperties.Cost.scrap.ToString(), itemProperties.Cost.oil.ToString(), 0.ToString(), itemProperties.Cost.secondsToComplete.ToString(), player.level.ToString() } );
    }

    public static void LogBuildStart( ItemStaticProperties itemProperties )
    {
        LogBuildEvent( FlurryEventKey.EngagementGameBuildStart, itemProperties );
    }

    public static void LogUpgradeStart( ItemStaticProperties itemProperties )
    {
        LogBuildEvent( FlurryEventKey.EngagementGameBuildUpgrade, itemProperties );
    }

    public static void LogBuildComplete( ItemStaticProperties itemProperties )
    {
        LogBuildEvent( FlurryEventKey.EngagementGameBuildResult, itemProperties );
    }

    /// <summary>
    /// A cancelled expansion logs nothing. Otherwise three events go out in order: Build Start,
    /// Build Expansion, then Build Result. Current Map Size is owned plus new expansions, so 4
    /// owned and 1 new gives "5".
    /// </summary>
    public static void LogBuildExpansion( ItemStaticProperties itemProperties, int ownedExpansions, int newExpansions, int scrapCost, int oilCost, int cashMoneyCost, int location, bool didCancel )
    {
        if( didCancel )
            return;

        LogBuildStart( itemProperties );
        LogEvent( FlurryEventKey.EngagementGameBuildExpansion, new string[] { (ownedExpansions + newExpansions).ToString(), scrapCost.ToString(), oilCost.ToString(), cashMoneyCost.ToString(), location.ToString(), player.level.ToString() } );
        LogBuildComplete( itemProperties );
    }

    /// <summary>
    /// Nothing is logged for cancelled moves, or for the first placement of a new building. The
    /// distance is the grid (Manhattan) distance: moving from column 2, row 3 to column 5, row 1
    /// gives 3 + 2 = 5. Location is the linear index of the end cell.
    /// </summary>
    public static void LogBuildMove( ItemStaticProperties buildingProperties, GridIndex startPos, GridIndex endPos, bool didFlip, bool isNewBuilding, bool didCancel )
    {
        if( didCancel || isNewBuilding )
            return;

        int deltaCol = Mathf.Abs( endPos.col - startPos.col );
        int deltaRow = Mathf.Abs( endPos.row - startPos.row );

        int distance = deltaCol + deltaRow;

        LogEvent( FlurryEventKey.EngagementGameBuildMove, new string[] { buildingProperties.name, GridSpace.Instance.GetLinearIndex( endPos ).ToString(), distance.ToString(), didFlip.ToString(), player.level.ToString() } );
    }

    /// <summary>
    /// The parameters arrive as oil then scrap but are sent scrap first, matching the Build Scrap
    /// definition. The energy percentage is available divided by max times 100, rounded down: 37 of
    /// 50 gives "74". It is sent as "0" when max energy is zero or less, which avoids a division by
    /// zero.
    /// </summary>
    public static void LogBuildScrap( ItemStaticProperties buildingProperties, long refundOil, long refundScrap )
    {
        int playerMaxEnergy = player.maxEnergy;
        LogEvent( FlurryEventKey.EngagementGameBuildScrap, new string[] { buildingProperties.name, refundScrap.ToString(), refundOil.ToString(), playerMaxEnergy > 0 ? Mathf.FloorToInt( (float)player.availableEnergy / player.maxEnergy * 100 ).ToString() : "0", player.level.ToString() } );
    }

    public static void LogBuildRepair( ItemStaticProperties buildingProperties, long scrapCost )
    {
        LogEvent( FlurryEventKey.EngagementGameBuildRepair, new string[] { buildingProperties.name, scrapCost.ToString(), player.level.ToString() } );
    }
    #endregion

    #region FinishNowLogging
    /// <summary>
    /// msRemaining / 1000 is integer division on a long before the float cast, so 65999 ms becomes
    /// 65 seconds. Total time comes from the item's Cost.secondsToComplete.
    /// </summary>
    public static void LogFinishNow( ItemStaticProperties itemProperties, long msRemaining, int cashMoneyCost )
    {
        LogFinishNow( itemProperties.name, itemProperties.itemId.category, itemProperties.itemId.type, itemProperties.Cost.secondsToComplete, Mathf.FloorToInt((float)(msRemaining / 1000)), cashMoneyCost );
    }

    public static void LogFinishNow( string itemName, ItemCategory itemCategory, ItemType itemType, int secondsTotal, int secondsRemaining, int cashMoneyCost )
    {
        // Purchase ID is the player's current purchaseCount. Unlike LogMonetizeSelect, this does
        // not increment the count.
        LogEvent( FlurryEventKey.EngagementGameBuildSpeedup, new string[] { player.purchaseCount.ToString(), itemCategory.ToString(), itemType.ToString(), itemName, secondsTotal.ToString(), secondsRemaining.ToString(), cashMoneyCost.ToString(), player.level.ToString() } );
    }

    /// <summary>
    /// Builds a dictionary of "Purchase ID" plus one count per unit name in the queue. Queue IDs
    /// missing from Model.dictionaryOfStaticProperties are skipped. For example, two IDs that
    /// resolve to name X and one that resolves to Y give X = "2" and Y = "1". The event is sent
    /// under a literal name without going through LogEvent, so no count check applies.
    /// </summary>
    public static void LogFinishNowItems( Queue<string> unitQueue )
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["Purchase ID"] = player.purchaseCount.ToString();

        foreach( string unitId in unitQueue )
        {
            ItemStaticProperties unitProperties;
            if( Model.dictionaryOfStaticProperties.TryGetValue( unitId, out unitProperties ) )
            {
                int numVariations = 0;
                string num;
                // Counts are stored as strings, so the running count is parsed back before adding
                // one; the first occurrence of a name starts from 0.
                if( parameters.TryGetValue( unitProperties.name, out num ) )
                    int.TryParse( num, out numVariations );
                parameters[unitProperties.name] = (numVariations + 1).ToString();
            }
        }

        // Listeners get EngagementGameBuildSpeedupItems as the key, although that key has no entry
        // in eventDefinitions.
        if( OnFlurryEvent != null )
            OnFlurryEvent( FlurryEventKey.EngagementGameBuildSpeedupItems, parameters );

        FlurryWrapper.logEventWithParameters( "Engagement Game Build Speedup Items", parameters );
    }
    #endregion

    #region AllianceLogging
    /// <summary>
    /// Needs a current player, because its level is read without a check.
    /// </summary>
    public static void LogAllianceSelect( AllianceActionType action )
    {
        LogEvent( FlurryEventKey.EngagementTeamStart, new string[] { action.ToString(), player.level.ToString() } );
    }

    /// <summary>
    /// The specialty string is sent in the "Team Stance" slot, followed by the result and action
    /// names.
    /// </summary>
    public static void LogAllianceResult( AllianceActionType action, string teamID, int teamSize, int teamXP, string specialty, ResultType result )
    {
        LogEvent( FlurryEventKey.EngagementTeamResult, new string[] { teamID, teamSize.ToString(), teamXP.ToString(), specialty, result.ToString(), action.ToString(), player.level.ToString() } );
    }
    #endregion

    #region SocialNetworkLogging
    /// <summary>
    /// Player ID and level default to "0" when either the model or the current player is missing,
    /// so this can be logged before login.
    /// </summary>
    public static void LogSocialNetworkSelect( SocialNetworkType socialNetwork )
    {
        string playerLevel = "0";
        string playerID = "0";
        if( Model.model != null && player != null )
        {
            playerID = player.playerID.ToString();
            playerLevel = player.level.ToString();
        }

        LogEvent( FlurryEventKey.EngagementPlayerSocialStart, new string[] { socialNetwork.ToString(), playerID, playerLevel } );
    }

    /// <summary>
    /// Same "0" defaults as the select event, but only the player is checked here.
    /// </summary>
    public static void LogSocialNetworkResult( SocialNetworkType socialNetwork, ResultType result )
    {
        string playerLevel = "0";
        string playerID = "0";
        if( player != null )
        {
            playerID = player.playerID.ToString();
            playerLevel = player.level.ToString();
        }
        LogEvent( FlurryEventKey.EngagementPlayerSocialResult, new string[] { socialNetwork.ToString(), playerID, result.ToString(), playerLevel } );
    }
    #endregion

    #region StoreLogging
    /// <summary>
    /// Pulls the name and category from the item's static properties and defers to the string
    /// overload.
    /// </summary>
    public static void LogMonetizeSelect( ItemStaticProperties itemProperties, PurchaseType purchaseType, string cost, StoreType storeType, int scrapRefill = 0, int oilRefill = 0, int cashRefill = 0 )
    {
        LogMonetizeSelect( itemProperties.name, itemProperties.itemId.category, purchaseType, cost, storeType, scrapRefill, oilRefill, cashRefill );
    }

    /// <summary>
    /// Increments the player's purchase count first, then stores it along with the cost for
    /// LogMonetizeResult. For example, a count of 7 becomes 8, and 8 is both remembered and sent as
    /// the Purchase ID. Refill amounts default to 0.
    /// </summary>
    public static void LogMonetizeSelect( string itemName, ItemCategory itemCategory, PurchaseType purchaseType, string cost, StoreType storeType, int scrapRefill = 0, int oilRefill = 0, int cashRefill = 0 )
    {
        player.IncrementPurchaseCount();
        ms_selectedPurchaseID = player.purchaseCount;
        ms_selectedCost = cost;
        LogEvent( FlurryEventKey.MonetizationItemSelect, new string[] { player.purchaseCount.ToString(), itemName, purchaseType.ToString(), itemCategory.ToString(), cost, storeType.ToString(), scrapRefill.ToString(), oilRefill.ToString(), cashRefill.ToString(), player.level.ToString() } );
    }

    /// <summary>
    /// Does nothing without a current player. A missing item is logged under the name "null". A
    /// successful purchase of an EquipmentPack-tagged item also logs STORE_BoughtGear, which goes
    /// through the overload that does not report to the server.
    /// </summary>
    public static void LogMonetizeResult( ItemStaticProperties itemProperties, PurchaseResult result )
    {
        if( player == null )
            return;

        LogMonetizeResult( itemProperties != null ? itemProperties.name : "null", result );

        if( result == PurchaseResult.Success && itemProperties != null && Util.HasTag( itemProperties.itemTags, ItemTags.EquipmentPack ) )
        {
            LogButtonPress( ButtonEvent.STORE_BoughtGear );
        }
    }

    public static void LogMonetizeResult( string itemName, PurchaseResult result )
    {
        // If anything changed the purchase count after the matching select, a soft error records
        // both IDs; the completion is still logged. For example, a stored 8 against a current 9
        // gives "Expected ID 8 but got 9".
        if( ms_selectedPurchaseID != player.purchaseCount )
        {
            LogSoftError( "Mismatched purchase ID for user " + player.playerID, string.Concat( "Expected ID ", ms_selectedPurchaseID, " but got ", player.purchaseCount ) );
        }
        // Scrap Pct and Oil Pct are the current amount over the cap times 100, rounded to nearest:
        // 450 of 1000 gives "45". Either is "0" when its cap is zero or less. Price is the cost
        // stored by the last select.
        LogEvent( FlurryEventKey.MonetizationItemComplete, new string[] { player.purchaseCount.ToString(), itemName, result.ToString(), player.level.ToString(), ms_selectedCost, player.maxScrap > 0 ? Mathf.RoundToInt((float)player.scrap / player.maxScrap * 100).ToString() : "0", player.maxOil > 0 ? Mathf.RoundToInt((float)player.oil / player.maxOil * 100).ToString() : "0", player.cashMoney.ToString(), player.cashMoneyFree.ToString(), player.cashMoneyPaid.ToString() } );
    }
    #endregion

    #region AchievementLogging
    /// <summary>
    /// The scrap and oil percentages are computed as in the purchase-complete event. The value sent
    /// as "XP to Next Level" is the time since the player last levelled up, in minutes rounded up,
    /// so 12.2 minutes gives "13".
    /// </summary>
    private static void LogMissionEvent( FlurryEventKey eventKey, MissionObject mission )
    {
        LogEvent( eventKey, new string[] { mission.name, mission.missionType.ToString(), mission.autoComplete.ToString(), player.maxScrap > 0 ? Mathf.RoundToInt((float)player.scrap / player.maxScrap * 100).ToString() : "0", player.maxOil > 0 ? Mathf.RoundToInt((float)player.oil / player.maxOil * 100).ToString() : "0", player.cashMoney.ToString(), player.level.ToString(), Math.Ceiling(player.timeSinceLevelledUp.TotalMinutes).ToString() } );
    }

    public static void LogMissionComplete( MissionObject mission )
    {
        LogMissionEvent( FlurryEventKey.EngagementGameMissionComplete, mission );
    }

    public static void LogMissionCollect( MissionObject mission )
    {
        LogMissionEvent( FlurryEventKey.EngagementGameMissionCollect, mission );
    }

    /// <summary>
    /// Sends only the mission name and the player's level; the player must be loaded.
    /// </summary>
    public static void LogAchievementComplete( MissionObject mission )
    {
        LogEvent( FlurryEventKey.EngagementGameAchievement, new string[] { mission.name, player.level.ToString() } );
    }
    #endregion

    #region ButtonEvents
    /// <summary>
    /// This overload passes reportToServer as false, so these presses only reach OnFlurryEvent
    /// listeners and are not sent to Flurry. A missing item becomes "none".
    /// </summary>
    public static void LogButtonPress( ButtonEvent buttonEvent, ItemStaticProperties itemProperties = null )
    {
        LogButtonPress( buttonEvent, itemProperties != null ? itemProperties.name : "none", false );
    }
    /// <summary>
    /// Unlike the overload above, reportToServer defaults to true here, so direct string-message
    /// calls are sent to Flurry unless the caller opts out.
    /// </summary>
    public static void LogButtonPress( ButtonEvent buttonEvent, string message, bool reportToServer = true )
    {
        // With no player, nothing is logged, and listeners are not notified either.
        if( player == null )
            return;
        
        LogEvent( FlurryEventKey.ButtonPress, new string[] { buttonEvent.ToString(), message, player.level.ToString() }, reportToServer );
    }
    #endregion

    #region private functions
    /// <summary>
    /// Central path for every table-driven event. It looks up the definition, rejects a wrong
    /// number of values, pairs values with parameter names by position, notifies listeners, then
    /// optionally forwards to Flurry under the definition's eventKey string.
    /// </summary>
    private static void LogEvent( FlurryEventKey flurryEventKey, string[] values, bool reportToServer = true )
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        FlurryEventDefinition eventDefinition;

        // A key with no table entry is reported through Error.Log and dropped, so neither
        // listeners nor Flurry see it.
        if( !eventDefinitions.TryGetValue( flurryEventKey, out eventDefinition ) )
        {
            Error.Log( "Missing parameter definition for Flurry event key: " + flurryEventKey );
            return;
        }
        // A mismatched value count drops the event after logging the values. For example, passing
        // only { mobageID } for Mobage Login Result, which defines two names, sends nothing.
        if( eventDefinition.parameters.Count != values.Length )
        {
            Error.Log( "Flurry event " + flurryEventKey + " was given bad values: " + string.Join( ", ", values ) );
            return;
        }

        // The index walks values in step with the definition's entries, so value 0 goes to the
        // first name written in the table, value 1 to the second, and so on.
        int index = 0;
        foreach( KeyValuePair<string, Type> parameterInfo in eventDefinition.parameters )
        {
            parameters[parameterInfo.Key] = values[index];
            ++index;
        }

        // Listeners are notified before the Flurry call, and regardless of reportToServer.
        if( OnFlurryEvent != null )
            OnFlurryEvent( flurryEventKey, parameters );

        if( reportToServer )
            FlurryWrapper.logEventWithParameters( eventDefinition.eventKey, parameters );
    }

    /// <summary>
    /// Unit items return the player's available count for that unit. Equipment items return the
    /// number of active equipment items, whatever the item. Anything else counts objects on the
    /// current grid whose itemId equals the item's itemId, independent of targetPlayer.
    /// </summary>
    private static int GetItemCount( Player targetPlayer, ItemStaticProperties itemProperties )
    {
        int itemCount = 0;
        if( Util.HasTag( itemProperties.itemTags, ItemTags.Unit ) )
        {
            itemCount = targetPlayer.GetAvailableUnitCount( itemProperties );
        }
        else if( Util.HasTag( itemProperties.itemTags, ItemTags.Equipment ) )
        {
            itemCount = targetPlayer.activeEquipment.Count;
        }
        else
        {
            foreach( Placeable item in GridSpace.Instance.GridObjects )
                if( item.me.Properties.itemId == itemProperties.itemId )
                    itemCount++;
        }
        return itemCount;
    }

    /// <summary>
    /// Adds up the values in availableUnits through SerializableInt's explicit int conversion. For
    /// example, entries of 5 and 3 give 8.
    /// </summary>
    private static int GetPlayerTotalUnitCount( Player targetPlayer )
    {
        int totalUnitCount = 0;
        foreach( KeyValuePair<string, SerializableInt> unit in targetPlayer.availableUnits )
            totalUnitCount += (int)unit.Value;
        return totalUnitCount;
    }

    /// <summary>
    /// Counts equipment the same way LogPlayerState does: inactive plus active.
    /// </summary>
    private static int GetPlayerTotalEquipmentCount()
    {
        return player.inactiveEquipment.Count + player.activeEquipment.Count;
    }

    /// <summary>
    /// All three counts are zero for a null player or a null instance list. Instances with a null
    /// type ID, an unknown type ID or a non-placeable type are ignored. The checks run in order:
    /// decoration or expansion is skipped, then wall, then turret, and everything else is a
    /// building. So an item tagged both Wall and Turret counts as a wall.
    /// </summary>
    private static int GetBuildingCount( Player targetPlayer, out int numWalls, out int numTurrets )
    {
        int numBuildings = 0;
        numWalls = 0;
        numTurrets = 0;
        if( targetPlayer == null || targetPlayer.itemInstances == null )
            return 0;

        foreach( var itemInstance in targetPlayer.itemInstances )
        {
            ItemStaticProperties itemProperties;
            if( itemInstance.itemTypeIDString != null && Model.dictionaryOfStaticProperties.TryGetValue( itemInstance.itemTypeIDString, out itemProperties ) && itemProperties.isPlaceable )
            {
                if( itemProperties.Placeable.isDecoration || Util.HasTag( itemProperties.itemTags, ItemTags.BaseExpansion ) || Util.HasTag( itemProperties.itemTags, ItemTags.Decoration ) )
                    continue; // skip decorations and base expansions
                else if( Util.HasTag( itemProperties.itemTags, ItemTags.Wall ) )
                   ++numWalls;
                else if( Util.HasTag( itemProperties.itemTags, ItemTags.Turret ) )
                   ++numTurrets; 
                else
                    numBuildings++;
            }
        }
        return numBuildings;
    }

    /// <summary>
    /// Classifies objects on the current grid rather than a player's instance list. Decorations and
    /// expansions are excluded by tag only; the Placeable isDecoration flag is not consulted.
    /// </summary>
    private static int GetGridBuildingCount( out int numWalls, out int numTurrets )
    {
        int numBuildings = 0;
        numWalls = 0;
        numTurrets = 0;

        foreach( Placeable item in GridSpace.Instance.GridObjects )
        {
            if( Util.HasTag( item.me.Properties.itemTags, ItemTags.Decoration ) || Util.HasTag( item.me.Properties.itemTags, ItemTags.BaseExpansion ) )
                continue;
            if( Util.HasTag( item.me.Properties.itemTags, ItemTags.Wall ) )
                ++numWalls;
            else if( Util.HasTag( item.me.Properties.itemTags, ItemTags.Turret ) )
                ++numTurrets;
            else
                numBuildings++;
        }

        return numBuildings;
    }

    /// <summary>
    /// Items with zero or negative staging slots report 0, which avoids dividing by zero. Otherwise
    /// the result is rounded down: maxStaging 20 with 3 slots per unit gives 6.
    /// </summary>
    private static int GetPlayerUnitStagingCapacity( Player targetPlayer, ItemStaticProperties itemProperties )
    {
        if( itemProperties.Cost.stagingSlots <= 0 )
            return 0;
        return Mathf.FloorToInt( targetPlayer.maxStaging / itemProperties.Cost.stagingSlots );
    }
    #endregion

    #region Errors
    /// <summary>
    /// Writes a warning line, then sends "hard_error" with only the arguments that are non-null.
    /// restPath is sent to Flurry but not included in the warning text.
    /// </summary>
    public static void LogHardError( string typeString, string other_info = null, string itemID = null, string fullURL = null, string userID = null, string restPath = null )
    {

        Warning.Log( "Hard Error: " + typeString + "  info: " + other_info + "  itemID: " + itemID + "  fullURL: " + fullURL + "  userID: " + userID );

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        if( typeString != null )
            parameters.Add( "type", typeString );
        if( other_info != null )
            parameters.Add( "other_info", other_info );
        if( itemID != null )
            parameters.Add( "itemID", itemID );
        if( fullURL != null )
            parameters.Add( "fullURL", fullURL );
        if( userID != null )
            parameters.Add( "userID", userID );
        if( restPath != null )
            parameters.Add( "restPath", restPath );

        FlurryWrapper.logEventWithParameters( "hard_error", parameters );
    }

    /// <summary>
    /// Sends the name of the dependency that could not be retrieved as the single "type" parameter.
    /// </summary>
    public static void LogDependencyFailure( string dependencyTryingToRetrieve )
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
                { "type", dependencyTryingToRetrieve }
        };
        FlurryWrapper.logEventWithParameters( "dependency_failure", parameters );
    }

    /// <summary>
    /// userID is left out when it is null or empty, while the other optional values are left out
    /// only when null. Since userID defaults to an empty string, omitting it adds no userID
    /// parameter.
    /// </summary>
    public static void UserdataOverwritingWarning( string errorSubtype, string userID = "", string serverReportedUpdateTime = null, string localDataUpdateTime = null )
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        if( errorSubtype != null )
            parameters.Add( "subtype", errorSubtype );
        if(!string.IsNullOrEmpty(userID))
            parameters.Add( "userID", userID );
        if( serverReportedUpdateTime != null )
            parameters.Add( "server_reported_update_time", serverReportedUpdateTime );
        if( localDataUpdateTime != null )
            parameters.Add( "local_data_update_time", localDataUpdateTime );

        FlurryWrapper.logEventWithParameters( "userDataOverwriteWarning", parameters );
    }

    /// <summary>
    /// Writes a warning and sends an "info" event. Each optional argument becomes a parameter only
    /// when it is non-null.
    /// </summary>
    public static void LogInfo(string typeString, string other_info = null, string targetAction = null, string contextInfo = null)
    {
        Warning.Log("Soft Error: " + typeString + "  info: " + other_info);
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        if (typeString != null)
            parameters.Add("type", typeString);
        if (other_info != null)
            parameters.Add("other_info", other_info);
        if (targetAction != null)
            parameters.Add("target_action", targetAction);
        if (contextInfo != null)
            parameters.Add("contextInfo", contextInfo);

        FlurryWrapper.logEventWithParameters("info", parameters);
    }

    /// <summary>
    /// Sends "soft_error" with each optional argument added only when non-null. LogMonetizeResult
    /// uses this to report mismatched purchase IDs.
    /// </summary>
    public static void LogSoftError( string typeString, string other_info = null, string itemID = null, string playerBaseID = null, string serverErrorCode = null, string restPath = null, string mobageError = null )
    {
        Warning.Log( "Soft Error: " + typeString + "  info: " + other_info + "  itemID: " + itemID + "  playerBaseID: " + playerBaseID );
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        if( typeString != null )
            parameters.Add( "type", typeString );
        if( other_info != null )
            parameters.Add( "other_info", other_info );
        if( itemID != null )
            parameters.Add( "itemID", itemID );
        if( playerBaseID != null )
            parameters.Add( "playerBaseID", playerBaseID );
        if( serverErrorCode != null )
            parameters.Add( "serverErrorCode", serverErrorCode );
        if( restPath != null )
            parameters.Add( "restPath", restPath );
        if( mobageError != null )
            parameters.Add( "mobageError", mobageError );

        FlurryWrapper.logEventWithParameters( "soft_error", parameters );
    }

    /// <summary>
    /// The stack trace is captured inside this method, so it includes this frame and points to
    /// wherever the assert failure was reported.
    /// </summary>
    public static void LogAssertFailure( string assertMessage )
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
        { "message", assertMessage },
        { "stacktrace", UnityEngine.StackTraceUtility.ExtractStackTrace().ToString() }
    };

        FlurryWrapper.logEventWithParameters( "assert_failure", parameters );
    }

    /// <summary>
    /// Sends the user ID together with the same three bucket fields used by User Info, taken from
    /// ApiVersionClass.instance, which must already be set.
    /// </summary>
    public static void LogUserId( long newUserId )
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
        { "User ID", newUserId.ToString() },
        { "Bucket ID", ApiVersionClass.instance.bucketId },
        { "Bucket Version", ApiVersionClass.instance.versionOfTheDataInTheBucketThatIAmIn },
        { "Bucket URL", ApiVersionClass.instance.dataUrl }
    };

        FlurryWrapper.logEventWithParameters( "User ID", parameters );
    }
    #endregion
}
