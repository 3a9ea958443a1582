/*
 * Static front end for analytics. Events go to Flurry only on Android, since the iPhone branches
 * are empty, and timed events also get stopwatches in the editor. Debug builds can copy
 * parameterised events into a queue that a coroutine posts to a test endpoint one entry at a time.
 * Battle statistics build up in one static matrix: LogBattleStart registers units, LogBattleDamage
 * adds per-attacker, per-victim totals, and LogBattleEnd fills the header and posts it. Damage is
 * recorded only for units registered by the preceding start.
 */
#define DEBUG_LEVEL_LOG
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class FlurryWrapper
{
    /// <summary>
    /// Keyed by event name. Starting a timed event again replaces its stopwatch, and endTimedEvent
    /// removes the entry.
    /// </summary>
    public static Dictionary<string, Stopwatch> eventToTimerForEditor = new Dictionary<string, Stopwatch>();
    
    /// <summary>
    /// Set by init and never cleared, so init's body runs once per process, even after endSession.
    /// </summary>
    private static bool hasBeenInitialized = false;
    
    private class SydazaAnalyticsData
    {
        public string eventName;
        public Dictionary<string, string> parameters;
    }
    
    public const string SYDAZA_ANALYTICS_TEST_URL = "http://analytics-test.example/update.php";
    public const string SYDAZA_ANALYTICS_BATTLE_URL = "http://battle-analytics.example/update.php";

    private static bool enableSydazaAnalyticsLog = false;

    /// <summary>
    /// Keeps a second draining coroutine from running. If logging is disabled and re-enabled while
    /// the first loop is still alive, the new coroutine sees this flag set and ends at once.
    /// </summary>
    private static bool isListeningForSydazaData = false;
    /// <summary>
    /// Filled by logEventToSydazaQA and drained one item per post by PostEventsToSydaza.
    /// Disabling logging clears whatever is still waiting.
    /// </summary>
    private static Queue<SydazaAnalyticsData> sydazaDataQueue = new Queue<SydazaAnalyticsData>();
    
    /// <summary>
    /// On Android this starts a Flurry session with the id from development settings; on other
    /// platforms it only sets the flag.
    /// </summary>
    public static void init()
    {
        if (!FlurryWrapper.hasBeenInitialized)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                FlurryAndroid.onStartSession(DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.FLURRY_ID_ANDROID), false, false);
            }
            
            FlurryWrapper.hasBeenInitialized = true;
        }
    }
    
    public static void endSession()
    {
        if (FlurryWrapper.hasBeenInitialized)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                FlurryAndroid.onEndSession();
            }
        }
    }

    /// <summary>
    /// The Flurry call depends on the platform, but the timing block below runs on every platform.
    /// </summary>
    public static void logEvent(string eventName, bool isTimed = false)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            UnityEngine.Debug.Log("Flurry logEvent() - eventName:'" + eventName + "' isTimed:" + isTimed);
            FlurryAndroid.logEvent(eventName, isTimed);
        }

        if (isTimed)
        {
            // A stopwatch is kept in either editor, or on any platform while the StateSpam tag is
            // active.
            if (DevelopmentSettings.isTagActive("StateSpam")
                || Application.platform == RuntimePlatform.OSXEditor
                || Application.platform == RuntimePlatform.WindowsEditor)
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();
    			Spam.Log("adding stopwatch: " + eventName);
                eventToTimerForEditor[eventName] = timer;
            }
        }
    }
    
    /// <summary>
    /// The debug copy is queued before nulls are replaced. Because the queue stores the same
    /// dictionary reference, the replacement below still shows in the queued entry. A null
    /// argument, however, stays null in the queue, since only the local variable is reassigned.
    /// </summary>
    public static void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed = false)
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            logEventToSydazaQA (eventName, parameters);
        }

        if (parameters == null)
        {
            parameters = new Dictionary<string, string>();
        }
        else
        {
            // Flurry crashes if any key pair has a null. Replace null with "".
            List<string> nullKeys = new List<string>();
            foreach(KeyValuePair<string, string> pair in parameters)
            {
                if (pair.Value == null)
                {
                    nullKeys.Add(pair.Key);
                }
            }
            foreach(string key in nullKeys)
            {
                parameters[key] = System.String.Empty;
            }
        }

        
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            UnityEngine.Debug.Log("Flurry logEvent() - eventName:'" + eventName + "' parameters:" + parameters + " isTimed:" + isTimed);
            FlurryAndroid.logEvent(eventName, parameters, isTimed);
        }
        
        if (isTimed)
        {
            if (DevelopmentSettings.isTagActive("StateSpam")
                || Application.platform == RuntimePlatform.OSXEditor
                || Application.platform == RuntimePlatform.WindowsEditor)
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();
                eventToTimerForEditor[eventName] = timer;
            }
        }
    }

    public static void endTimedEvent(string eventName, Dictionary<string, string> parameters = null)
    {
        if (parameters == null)
        {
            parameters = new Dictionary<string, string>();
        }

        // Same condition as the start methods. Ending a name that has no stopwatch, such as ending
        // it twice, only logs a warning.
        if (DevelopmentSettings.isTagActive("StateSpam")
            || Application.platform == RuntimePlatform.OSXEditor
            || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (eventToTimerForEditor.ContainsKey(eventName))
            {
                eventToTimerForEditor.Remove(eventName);
            }
            else
            {
                Warning.Log("calling end timed event on an event that hasn't started : " + eventName);
            }
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            FlurryAndroid.endTimedEvent(eventName);
        }
    }
    
    #region SydazaAnalyticsData

    public static bool sydazaAnalyticsEnabled
    {
        get { return enableSydazaAnalyticsLog;}
    }
    public static bool sydazaAnalyticsDebugEnabled
    {
        get;
        set;
    }

    /// <summary>
    /// Only the switch from off to on starts the draining coroutine, and it runs on
    /// GameFlowBehaviour.instance, so that instance must exist and be active.
    /// </summary>
    public static void EnableSydazaAnalyticsLogging()
    {
        if (!enableSydazaAnalyticsLog)
        {
            enableSydazaAnalyticsLog = true;
            GameFlowBehaviour.instance.StartCoroutine(PostEventsToSydaza());
        }
    }       
    
    /// <summary>
    /// Drops pending entries. An entry already dequeued by the coroutine still finishes its post.
    /// </summary>
    public static void DisableSydazaAnalyticsLogging()
    {
        if (enableSydazaAnalyticsLog)
        {
            enableSydazaAnalyticsLog = false;
            sydazaDataQueue.Clear();
        }
    }   

    /// <summary>
    /// Enqueues only while logging is enabled, and stores the caller's dictionary, not a copy.
    /// </summary>
    private static void logEventToSydazaQA(string eventName, Dictionary<string, string> parameters)
    {
        if (enableSydazaAnalyticsLog)
        {
            SydazaAnalyticsData data = new SydazaAnalyticsData();
            data.eventName = eventName;
            data.parameters = parameters;

            sydazaDataQueue.Enqueue(data);
        }
    }

    /// <summary>
    /// Each cycle polls every second until an entry exists, dequeues one and posts it. It then
    /// polls the request every 0.2 s up to 100 times (about 20 s) and pauses one more second. The
    /// enabled flag is checked only between posts, not while waiting on an empty queue.
    /// </summary>
    private static IEnumerator PostEventsToSydaza() 
    {
        if (!isListeningForSydazaData)
        {
            isListeningForSydazaData = true;
            while (enableSydazaAnalyticsLog)
            {
                while (sydazaDataQueue.Count <= 0)
                {
                    yield return new WaitForSeconds(1.0f);
                }

                SydazaAnalyticsData data = sydazaDataQueue.Dequeue();
                // Queued parameters are null when logEventWithParameters was called with null; they
                // serialize as null.
                string jsonString = data.parameters.JsonSerialize();

                WWWForm sydazaForm = new WWWForm();
                // The form field's name is the event name and its value is the parameters as JSON.
                sydazaForm.AddField(data.eventName, jsonString);
                
                WWW www = new WWW(SYDAZA_ANALYTICS_TEST_URL, sydazaForm);
                
                int count = 0;
                do
                {
                    yield return new WaitForSeconds(0.2f);

                    count++;
                }
                while (!www.isDone && count < 100);

                yield return new WaitForSeconds(1.0f);
            }

            isListeningForSydazaData = false;
        }
    }
    #endregion SydazaAnalyticsData
        
        
        
    #region BattleMatrix
    
    /// <summary>
    /// Serialized whole to JSON when a battle ends. Header fields come from LogBattleEnd, and units
    /// come from LogBattleStart and LogBattleDamage.
    /// </summary>
    public class SydazaBattleMatrix
    {
        public string date;
        public long attackerID;
        public long defenderID;
        public string battleID;
        public int level;
        public int defenderLevel;
        public Player.Type defenderType;
        public bool win;
        public int duration;

        public List<string> attackEquip;
        public List<string> defendEquip;

        /// <summary>
        /// Keyed by item name, so every unit of the same item shares one entry and is told apart
        /// only by count.
        /// </summary>
        public Dictionary<string, SydazaBattleUnit> units;
        public SydazaBattleMatrix()
        {
            this.units = new Dictionary<string, SydazaBattleUnit>();
        }
    }
    
    public class SydazaBattleUnit
    {
        public int count;
        public int lost;
        public int hp;
        public int attack;
        public float cooldown;
        public float reload;
        public int clip;
        public Dictionary<string, SydazaBattleRecord> record;
    }
    
    public class SydazaBattleRecord
    {
        public int damage;
        public int kills;
    }
    
    /// <summary>
    /// One matrix is reused for every battle. A start clears only the units, and an end overwrites
    /// the header and the equipment lists.
    /// </summary>
    static SydazaBattleMatrix battleMatrix = new SydazaBattleMatrix();
    
    public static void LogBattleStart(string battleID)
    {
        battleMatrix.units.Clear();
        foreach (ItemInstance item in Combat.Invaders.Items)
        {
            AddUnitToBattleMatrix(item);
        }
        foreach (ItemInstance item in Combat.Defenders.Items)
        {
            // Only defenders tagged Turret are registered, so damage dealt by any other defender
            // is ignored by LogBattleDamage.
            if (Util.HasTag(item.Properties.itemTags, ItemTags.Turret))
            AddUnitToBattleMatrix(item);
        }
    }

    private static void AddUnitToBattleMatrix(ItemInstance itemInstance)
    {
        string itemName = itemInstance.Properties.itemId.Name;
        SydazaBattleUnit unit;

        // Stats are taken from the first instance of a name. Later instances only raise count, so
        // three invaders of one item give count 3 with the first one's stats.
        if (!battleMatrix.units.TryGetValue(itemName, out unit))
        {
            unit = new SydazaBattleUnit();
            unit.hp = itemInstance.EquippedProperties.MaxHealth;
            unit.attack = itemInstance.EquippedProperties.AttackDamage;
            unit.cooldown = itemInstance.EquippedProperties.AttackCooldown;
            unit.reload = itemInstance.EquippedProperties.ReloadTime;
            unit.clip = itemInstance.EquippedProperties.AttacksBetweenReloads;
        }
        
        unit.count++;
        
        battleMatrix.units[itemName] = unit;
    }
    
    /// <summary>
    /// Records only attackers registered at battle start, with one record per victim name created
    /// on the first hit. For example, hits of 10 and 15 where the second kills give damage 25 and
    /// kills 1. A kill also raises the victim's lost count unless it is a wall or unregistered.
    /// </summary>
    public static void LogBattleDamage(string attackerName, string victimName, int damage, bool didKill, bool isWall)
    {
        SydazaBattleUnit attackerStats;
        
        if (battleMatrix.units.TryGetValue(attackerName, out attackerStats))
        {
            if (attackerStats.@record == null)
            {
                attackerStats.@record = new Dictionary<string, SydazaBattleRecord>();
            }
            
            SydazaBattleRecord attackerRecord;
            
            if (!attackerStats.@record.TryGetValue(victimName, out attackerRecord))
            {
                attackerRecord = new SydazaBattleRecord();
            }
            
            attackerRecord.damage += damage;
            
            if (didKill)
            {
                attackerRecord.kills += 1;
                
                SydazaBattleUnit victimStats;
                
                if (!isWall && battleMatrix.units.TryGetValue(victimName, out victimStats))
                {
                    victimStats.lost +=  1;
                    
                    battleMatrix.units[victimName] = victimStats;
                }
            }
            
            attackerStats.@record[victimName] = attackerRecord;
            
            battleMatrix.units[attackerName] = attackerStats;
        }
    }
    
    public static void LogBattleEnd(string battleID, long attackerID, long defenderID, int attackerLevel, int defenderLevel, bool didWin, Player.Type playerType, float duration, Player attacker, Player defender)
    {
        // Current UTC time at the end of the battle, formatted in the current culture's default
        // date format.
        battleMatrix.date = System.DateTime.UtcNow.ToString();
        battleMatrix.attackerID = attackerID;
        battleMatrix.defenderID = defenderID;
        battleMatrix.battleID = battleID;
        battleMatrix.level = attackerLevel;
        battleMatrix.defenderLevel = defenderLevel;
        battleMatrix.defenderType = playerType;
        battleMatrix.win = didWin;
        // Duration is floored to whole seconds, so 42.9 becomes 42.
        battleMatrix.duration = Mathf.FloorToInt(duration);

        battleMatrix.attackEquip = new List<string>();
        battleMatrix.defendEquip = new List<string>();
        
        // Each equipment id maps to its static properties; null entries are written as "null", so
        // list positions still line up with the equipment.
        var lootEquip = Util.ListOfIdsToStaticProperties(attacker.activeEquipment);

        foreach(var item in lootEquip)
    	{
            battleMatrix.attackEquip.Add(item != null ? item.itemId.Name : "null");
        }

        var campEquip = Util.ListOfIdsToStaticProperties(defender.activeEquipment);
        foreach(var item in campEquip)
        {
            battleMatrix.defendEquip.Add(item != null ? item.itemId.Name : "null");
        }

        LogBattleMatrixToServer();
    }
    
    /// <summary>
    /// Fire and forget: the request object is not kept, and its result is never checked.
    /// </summary>
    private static void LogBattleMatrixToServer()
    {
        string jsonString = battleMatrix.JsonSerialize();
        
        WWWForm form = new WWWForm();
        form.AddField("Battle Matrix", jsonString);
        
        new WWW(SYDAZA_ANALYTICS_BATTLE_URL, form);
    }   
    
    #endregion BattleMatrix
}
