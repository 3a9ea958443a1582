/*
 * Models named prerequisites for server calls as a registry of RegularDependency objects, each
 * with a check, a fetch action and a list of names it relies on, and orders each one's transitive
 * prerequisites so that anything needed comes before what needs it. StringReplacementStrategy2
 * ties a lazily computed string to one of those names, and ServerGETParameter, ServerPOSTParameter
 * and ServerParameters use it to build query strings and POST dictionaries once the values are
 * available. ServerDelegateWrapper subscribes to DependencyChains update events, asks for one
 * dependency and calls back once with success or failure, optionally after a timeout. The VO
 * classes are data shapes for JSON responses, wrapped in TopLevelServerResponseVO subclasses that
 * carry a status code and error, and ServerProtocolErrorHandler reacts to known status codes by
 * resetting the dependencies behind sessions, authentication and API version. The define at the
 * top switches on UNITY_EDITOR for this file only.
 */
#define UNITY_EDITOR

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// One named prerequisite; every instance registers itself in the static dependencyMap under its
/// name when constructed, so the name is the identity used by all lookups in this file. IComparable
/// is used to sort prerequisite lists so that dependents come after what they need.
/// </summary>
public class RegularDependency : IComparable
{
   /// <summary>
   /// Name-to-instance registry shared by all instances; reach it through dependencyMap, which
   /// creates it and seeds the always-available entry.
   /// </summary>
   private static Dictionary<RegularDependencyName, RegularDependency> _dependencyMap;

   public RegularDependencyName name;

   // this is different from errorCheckDependency in that it returns if the dependency is fulfilled
   /// metaphor from programming, which corresponds to the error checking that one should attach to
   /// a method that runs before teh function call to make sure that it is safe to call.
   public Func<bool> hasDependency;

   /// <summary>
   /// Starts obtaining the value that hasDependency later reports; assigned by the constructors.
   /// </summary>
   public Action fetchDependency;
   /// <summary>
   /// Returns the optional reset action, logging when none was set; it can return null, so callers
   /// must check before invoking. Nothing in this class assigns _clearDependencyOptional, so only
   /// subclasses set it.
   /// </summary>
   public Action clearDependency { get { if (_clearDependencyOptional == null) { DependencySpam.Log("Trying to clear a dependency when handler not set"); }; return _clearDependencyOptional; } }

   protected Action _clearDependencyOptional;

   // Not using property because definition requires the name or the function which defines the dependency
   protected List<RegularDependencyName> nameOfOtherDependencies = new List<RegularDependencyName>();

   /// <summary>
   /// Cache for directDependencies, built from nameOfOtherDependencies on first read.
   /// </summary>
   protected List<RegularDependency> _directDependencies;
   public List<RegularDependency> directDependencies
   {
      get
      {
         // Names are resolved only once: the first read turns each name into its registered
         // instance and caches the list, so every named dependency must already be constructed by
         // then, and later edits to nameOfOtherDependencies are not seen. A null name list gives
         // an empty list, as with the always-available entry.
         if (_directDependencies == null)
         {
            _directDependencies = new List<RegularDependency>();
            if (nameOfOtherDependencies == null)
               return _directDependencies;

            foreach (RegularDependencyName name in nameOfOtherDependencies)
            {
               if (dependencyMap.ContainsKey(name))
               {
                  _directDependencies.Add(dependencyMap[name]);
               }
               else
               {
                  // An unregistered name throws instead of being skipped, so a misspelled or
                  // not-yet-created dependency fails at first use.
                  throw new Exception("Tried to get a dependency that doesn't exist in the map: " + name);
               }
            }
         }

         return _directDependencies;
      }
   }

   /// <summary>
   /// Cached transitive prerequisites, excluding this dependency itself; filled by
   /// getAllDependenciesFlattenedAndOrdered and read directly by sanityCheck and
   /// stringOfAllDependencies.
   /// </summary>
   private List<RegularDependency> _allDependenciesFlattened;
   /// <summary>
   /// Builds and caches every dependency reachable through directDependencies, each once, ordered
   /// so prerequisites come first. Example: if A lists B and B lists C, B's result is [C]; A
   /// gathers [C, B], and since B's own list contains C, B compares as 1 against C and sorts after
   /// it, giving [C, B].
   /// </summary>
   public List<RegularDependency> getAllDependenciesFlattenedAndOrdered()
   {
      if (_allDependenciesFlattened == null)
      {
         // Passes through the per-frame limiter registered as "_allDependenciesFlattened" with a
         // limit of 100 before each build.
         LimitPerFrameUsage.nameToLimiterMap["_allDependenciesFlattened"].inifiteRecursionCheck(100);

         // The cache is assigned before the children are visited, so a reentrant call on this
         // instance during the build sees the partial list instead of starting again.
         _allDependenciesFlattened = new List<RegularDependency>();
         List<RegularDependency> intermediateDependencies = new List<RegularDependency>();

         foreach (RegularDependency depends in directDependencies)
         {
            // Each child's own prerequisites are added before the child, so the gathered list
            // already leans toward prerequisite-first order before sorting.
            intermediateDependencies.AddRange(depends.getAllDependenciesFlattenedAndOrdered());
            intermediateDependencies.Add(depends);
         }

         // Duplicates from shared prerequisites are still present here; sorting first means the
         // copy kept by the next loop is the first one in sorted position.
         intermediateDependencies.Sort();

         foreach (RegularDependency intermediateDependency in intermediateDependencies)
         {
            // Contains uses reference equality, since RegularDependency does not override Equals,
            // so duplicates are dropped by instance.
            if (!_allDependenciesFlattened.Contains(intermediateDependency))
            {
               _allDependenciesFlattened.Add(intermediateDependency);
            }
         }
         _allDependenciesFlattened.Sort(); // I think the above loop might not preserve the order that it had before.
      }

      return _allDependenciesFlattened;
   }

   /// <summary>
   /// Development-only check that the cached flattened list puts no dependency before one it relies
   /// on, throwing on the first offending pair. It reads _allDependenciesFlattened directly, so
   /// getAllDependenciesFlattenedAndOrdered must have run on this instance first; the pair loop is
   /// quadratic in the list length.
   /// </summary>
   public void sanityCheck()
   {
      if (DevelopmentSettings.isTagActive("developmentSettings"))
      {
         printAllDependencies();
         for (int i = 0; i < _allDependenciesFlattened.Count; i++)
         {
            RegularDependency dependencyA = _allDependenciesFlattened[i];
            for (int j = i + 1; j < _allDependenciesFlattened.Count; j++)
            {
               RegularDependency dependencyB = _allDependenciesFlattened[j];
               // Each pair passes through the "regulardependencyAllDep" per-frame limiter with a
               // limit of 10000.
               LimitPerFrameUsage.nameToLimiterMap["regulardependencyAllDep"].inifiteRecursionCheck(10000);

               // Because i comes before j, the earlier entry relying on the later one breaks
               // prerequisite-first order.
               if (dependencyA.getAllDependenciesFlattenedAndOrdered().Contains(dependencyB))
               {
                  throw new Exception("invalid ordering of dependencies: " + dependencyA.name + " depends on :" + dependencyB.name + " but it is listed after it.");
               }
            }
         }
      }
   }

   public void printAllDependencies()
   {
      if (DevelopmentSettings.isTagActive("developmentSettings"))
      {
         DependencySpam.Log(stringOfAllDependencies());
      }
   }

   /// <summary>
   /// Logs one segment per prerequisite of target, not of this instance, in the form
   /// __NAME:hasFlag:fetch:beingFetchedFlag, taking both flags from DependencyChains.
   /// </summary>
   public void printAllDependenciesAndTheirState(RegularDependency target)
   {
      string s = string.Empty;
      foreach (RegularDependency dep in target.getAllDependenciesFlattenedAndOrdered())
      {
         s += ("__" + dep.name.ToString() + ":" + DependencyChains.HasDependency(dep.name) + ":fetch:" + DependencyChains.dependenciesBeingFetched.Contains(dep));
      }

      Debug.Log(s);
   }

   /// <summary>
   /// Reads the cached list directly, so it needs a prior getAllDependenciesFlattenedAndOrdered
   /// call; the output ends with a comma after the last name.
   /// </summary>
   public string stringOfAllDependencies()
   {
      StringBuilder b = new StringBuilder("dependencies for :" + name + " are: ");
      foreach (RegularDependency dep in _allDependenciesFlattened)
      {
         b.Append(dep.name + ",");
      }

      return b.ToString();
   }

   /// <summary>
   /// Checks only the transitive prerequisites, not this dependency's own hasDependency, and stops
   /// at the first unmet one; with no prerequisites it returns true.
   /// </summary>
   public bool hasAllChildDependenciesSatisfied()
   {
      foreach (RegularDependency requiredDependency in getAllDependenciesFlattenedAndOrdered())
      {
         if (requiredDependency.hasDependency() == false)
         {
            return false;
         }
      }

      return true;
   }

   /// <summary>
   /// Registers the new instance under its name before any overload body runs. A repeated name is
   /// logged and then Dictionary.Add throws ArgumentException, so each name can be constructed at
   /// most once.
   /// </summary>
   protected RegularDependency(RegularDependencyName nameIn)
   {
      name = nameIn;
      if (dependencyMap.ContainsKey(nameIn))
      {
         Error.Log("Why are we adding this multiple times?:" + nameIn);
      }

      DependencySpam.Log("DependencyMap is adding the dependency named: " + nameIn);
      dependencyMap.Add(nameIn, this);
   }

   /// <summary>
   /// Dependency with no prerequisites: nameOfOtherDependencies keeps its initial empty list.
   /// </summary>
   public RegularDependency(
      RegularDependencyName nameIn,
      Func<bool> hasDependencyIn,
      Action fetchDependencyIn)
   :
   this(nameIn)
   {
      hasDependency = hasDependencyIn;
      fetchDependency = fetchDependencyIn;
   }

   /// <summary>
   /// Passing null for the name list is allowed; directDependencies then yields an empty list.
   /// </summary>
   public RegularDependency(
      RegularDependencyName nameIn,
      Func<bool> hasDependencyIn,
      Action fetchDependencyIn,
      List<RegularDependencyName> nameOfOtherDependenciesIn)
   :
   this(nameIn, hasDependencyIn, fetchDependencyIn)
   {
      nameOfOtherDependencies = nameOfOtherDependenciesIn;
   }

   /// <summary>
   /// Sort key for prerequisite order: 0 for the same instance, 1 (sort after) when this relies on
   /// obj directly or transitively, otherwise -1; a non-RegularDependency also gives 1. Calling it
   /// builds and caches this instance's flattened list if that has not happened yet.
   /// </summary>
   public int CompareTo(object obj)
   {
      if (obj is RegularDependency)
      {
         RegularDependency a = obj as RegularDependency;
         if (a == this)
         {
            return 0;
         }

         // make this dependent on everything that a depends on
         if (getAllDependenciesFlattenedAndOrdered().Contains(a))
         {
            return 1;
         }

         /// even though this isn't nesccarily true, ... we can assume that if the subset of ... 
         /// the most conditionally dependent ones... are not equal... then there is no sensical way
         /// to compare them
         return -1;
      }

      return 1;
   }

   /// <summary>
   /// Creates the registry on first access and seeds it with ALWAYS_AVAILABLE_DEPENDENCY, whose
   /// check returns true and whose fetch does nothing. The seeding constructor reads this property
   /// again; by then _dependencyMap is set, so the flag is false in that inner read and it goes no
   /// deeper.
   /// </summary>
   public static Dictionary<RegularDependencyName, RegularDependency> dependencyMap
   {
      get
      {
         bool addAlwaysAvailableIfItDoesntExist = false;
         if (ReferenceEquals(_dependencyMap, null))
         {
            _dependencyMap = new Dictionary<RegularDependencyName, RegularDependency>();
            addAlwaysAvailableIfItDoesntExist = true;
         }

         // The seeded entry adds itself to the map through its constructor, which is why the
         // result of new is not stored.
         if (addAlwaysAvailableIfItDoesntExist && _dependencyMap.ContainsKey(RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY) == false)
            new RegularDependency(
                  RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY,
                  () => { return true; },
                  () => { return; },
                  null);

         return _dependencyMap;
      }
   }
}

// Server Parameter that handles one name=value pair
// Note that the assumptions is two fold:
// a) this only happens fairly infrequently
// b) it could crash because it assumes the parameterValue is added before...
public class ServerGETParameter
{
   private readonly string parameterName;
   private readonly StringReplacementStrategy2 parameterValue;

   public ServerGETParameter(string nameIn, StringReplacementStrategy2 paramValueIn)
   {
      parameterName = nameIn;
      parameterValue = paramValueIn;
   }

   /// <summary>
   /// Returns the registered dependency that must be satisfied before ToString is called; throws if
   /// that name is not registered.
   /// </summary>
   public RegularDependency getDependency()
   {
      return parameterValue.getDependency();
   }

   /// <summary>
   /// Produces name=value by calling the value function now, so the value reflects the moment the
   /// URL is built; it is inserted as returned, with no encoding in this method. Example: name "id"
   /// and value "42" give "id=42".
   /// </summary>
   public override string ToString()
   {
      StringReplacementStrategy2 paramValue = parameterValue;
      D.assert(paramValue != null);
      D.assert(paramValue.isAvailable());
      return string.Format("{0}={1}", parameterName, paramValue.functionToGetValue());
   }
}

/// <summary>
/// One form field whose value comes from a StringReplacementStrategy2 and is read only when the
/// request body is assembled.
/// </summary>
public class ServerPOSTParameter
{
   private readonly string parameterName;
   private readonly StringReplacementStrategy2 paramToReplace;

   public ServerPOSTParameter(string nameIn, StringReplacementStrategy2 paramToReplaceIn)
   {
      parameterName = nameIn;
      paramToReplace = paramToReplaceIn;
   }

   public RegularDependency getDependency()
   {
      return paramToReplace.getDependency();
   }

   public string getValueOfDependency()
   {
      D.assert(paramToReplace.isAvailable());
      return paramToReplace.functionToGetValue();
   }

   /// <summary>
   /// Explicit cast used by ServerParameters to build its dictionaries; asserts availability first,
   /// then evaluates the value function.
   /// </summary>
   public static explicit operator KeyValuePair<string, string>(ServerPOSTParameter postParam)
   {
      D.assert(postParam != null);
      D.assert(postParam.paramToReplace != null);
      D.assert(postParam.paramToReplace.isAvailable(), "trying to get a keyvalue pair before it is available: " + postParam.paramToReplace.nameOfStringReplacementForDebugging);
      return new KeyValuePair<string, string>(postParam.parameterName, postParam.getValueOfDependency());
   }
}

/// <summary>
/// Describes one request: base url, request type and three parameter lists whose values are
/// resolved only when the URL or dictionaries are built, so build them after their dependencies are
/// satisfied.
/// </summary>
public class ServerParameters
{
   public string url;
   public ServerRequestType requestType;

   public List<ServerGETParameter> getParameters = new List<ServerGETParameter>();
   public List<ServerPOSTParameter> postParameters = new List<ServerPOSTParameter>();

   // This allows raw POST data, instead of sorting it into url-encoded param format.
   public List<ServerPOSTParameter> binaryPostParameters = new List<ServerPOSTParameter>();

   public ServerParameters()
   {
      if (requestType == ServerRequestType.get)
      {
         D.assert(postParameters.Count == 0, "Specified a get request, but added post parameters");
      }
   }

   /// <summary>
   /// Appends the query string to url as is; with no GET parameters the url comes back unchanged.
   /// </summary>
   public string getFullURL()
   {
      return url + getParameterString();
   }

   /// <summary>
   /// Joins the GET parameters with "&amp;" after a leading "?". Example: parameters a=1 and b=2
   /// give "?a=1&amp;b=2".
   /// </summary>
   private string getParameterString()
   {
      if (getParameters.Count == 0)
      {
         return string.Empty;
      }

      // isFirst turns false only after a non-empty entry is appended, so the separator starts from
      // the second real entry; a null entry appends nothing itself.
      bool isFirst = true;
      StringBuilder b = new StringBuilder();
      b.Append("?");

      foreach (ServerGETParameter parameter in getParameters)
      {
         if (isFirst == false)
         {
            b.Append("&");
         }

         string s = null;
         if (parameter != null)
         {
            s = parameter.ToString();
            b.Append(s);
         }
         if (string.IsNullOrEmpty(s) == false)
         {
            isFirst = false;
         }
      }

      return b.ToString();
   }

   /// <summary>
   /// Returns null for GET requests and otherwise a new dictionary of evaluated POST values; each
   /// cast asserts the value is available, and a repeated parameter name makes Dictionary.Add
   /// throw.
   /// </summary>
   public Dictionary<string, string> postParameterDictionary()
   {
      if (requestType == ServerRequestType.get)
      {
         return null;
      }

      Dictionary<string, string> postParamDictionary = new Dictionary<string, string>();

      if (postParameters.Count == 0) return postParamDictionary;
      foreach (ServerPOSTParameter postParameter in postParameters)
      {
         KeyValuePair<string, string> postPair = (KeyValuePair<string, string>)postParameter;
         postParamDictionary.Add(postPair.Key, postPair.Value);
      }

      return postParamDictionary;
   }

   // see binaryPostParameters declaration
   public Dictionary<string, string> binaryPostParamDictionary()
   {
      if (requestType == ServerRequestType.get)
      {
         return null;
      }

      // Same rules as postParameterDictionary: GET gives null, values are evaluated now and
      // duplicate names throw.
      Dictionary<string, string> binaryPostParamDictionary = new Dictionary<string, string>();
      if (binaryPostParameters.Count == 0) return binaryPostParamDictionary;
      foreach (ServerPOSTParameter b in binaryPostParameters)
      {
         KeyValuePair<string, string> postPair = (KeyValuePair<string, string>)b;
         binaryPostParamDictionary.Add(postPair.Key, postPair.Value);
      }
      return binaryPostParamDictionary;
   }
}

// simple string substitution... started out with a string, but now it's a function...
public class StringReplacementStrategy2
{
   /// <summary>
   /// Name of the registered dependency that must report true before functionToGetValue is used;
   /// defaults to the always-available entry.
   /// </summary>
   private RegularDependencyName whatThisDependsOn;
   public Func<string> functionToGetValue;
   /// <summary>
   /// Set from the dependency name and used only in messages.
   /// </summary>
   public string nameOfStringReplacementForDebugging;

   public StringReplacementStrategy2(Func<string> functionToGetValueIn, RegularDependencyName whatThisDependsOnIn = RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY)
   {
      whatThisDependsOn = whatThisDependsOnIn;
      functionToGetValue = functionToGetValueIn;
      nameOfStringReplacementForDebugging = whatThisDependsOn.ToString();
   }

   /// <summary>
   /// Looks the dependency up on every access instead of caching it, and throws when the name is
   /// not registered.
   /// </summary>
   private RegularDependency dependencyToGetIt { get { if (RegularDependency.dependencyMap.ContainsKey(whatThisDependsOn) == false) { throw new Exception("dependency not declared, or you are calling this in a static context.  which is bad until I have an explicit two stage startup for this"); } return RegularDependency.dependencyMap[whatThisDependsOn]; } }
   public RegularDependency getDependency()
   {
      return dependencyToGetIt;
   }

   /// <summary>
   /// True when the named dependency's hasDependency reports true; an unregistered name throws in
   /// the lookup instead of returning false.
   /// </summary>
   public bool isAvailable()
   {
      if (dependencyToGetIt != null)
      {
         if (dependencyToGetIt.hasDependency() == false)
         {
            return false;
         }
      }
      return true;
   }

   /// <summary>
   /// When the dependency is unmet this returns "UNAVAILABLE" followed by the dependency name
   /// instead of throwing, unlike the implicit string conversion below.
   /// </summary>
   public override string ToString()
   {
      if (isAvailable() == false)
      {
         return "UNAVAILABLE" + nameOfStringReplacementForDebugging;
      }

      return functionToGetValue();
   }

   //implicit conversion from a string to this
   public static implicit operator StringReplacementStrategy2(string baseString)
   {
      D.assert(baseString != null);
      // The lambda captures baseString, so a plain string becomes an always-available value usable
      // wherever a StringReplacementStrategy2 is expected.
      Func<string> func = new Func<string>(() => { return baseString; });
      return new StringReplacementStrategy2(func, RegularDependencyName.ALWAYS_AVAILABLE_DEPENDENCY);
   }

   /// <summary>
   /// Converts by evaluating the value function, logging and throwing when the dependency is unmet.
   /// </summary>
   public static implicit operator string(StringReplacementStrategy2 stringReplacement)
   {
      D.assert(stringReplacement != null);
      if (stringReplacement.isAvailable() == false)
      {
         Error.Log("trying to use a dependency " + stringReplacement.nameOfStringReplacementForDebugging + " before it is loaded");
         throw new Exception("trying to use a dependency before it is loaded");
      }
      return stringReplacement.functionToGetValue();
   }
}

/// <summary>
/// Wrapper matching a JSON object whose alliance field holds the alliance data.
/// </summary>
public class ServerAllianceContainerVO
{
   public ServerAllianceVO alliance;
}

/// <summary>
/// Field names in these classes mirror the server's JSON keys, so renaming a field changes what is
/// read unless a JsonName attribute maps it.
/// </summary>
[Serializable]
public class ServerAllianceVO
{
   public SerializableLong id;
   public string name;
   public bool active;
   public SerializableInt memberCount;

   public List<ServerUserListItem> memberData;
}

public class ServerAllyListContainerVO
{
   public List<ServerUserListItem> unalliedPlayers;
   public List<ServerUserListItem> alliedPlayers;
   public List<ServerUserListItem> friendPlayers;
}

[Serializable]
public class ServerCreatedAllianceContainerVO
{
   public ServerCreatedAllianceVO alliance;
}

[Serializable]
public class ServerCreatedAllianceVO
{
   public SerializableLong id;
   public string name;
}

/// <summary>
/// Fields of the API version response, including the API version number and where the config bundle
/// lives.
/// </summary>
public class ServerGetAPIKeyVO
{
   public int api_version;
   public string md5;
   public string config_bundle_url;
   public string config_bucket;
   public string config_version;
}

[Serializable]
public class ServerLoginTokenVO
{
   public string session_id;
   public SerializableLong last_update;
   public string last_update_session_id;
}

[Serializable]
public class ServerMatchmakingContainerVO
{
   public List<ServerUserListItem> matches;
   public List<ServerUserListItem> npcs;
   public List<ServerUserListItem> friendPlayers;
}

[Serializable]
public class ServerNewUserContainerVO
{
   public ServerNewUserObject user;
   public bool is_new;
   public SerializableLong time;
}

[Serializable]
public class ServerNewUserObject
{
   public SerializableLong id;
}

[Serializable]
public class ServerReplayObject
{
   [Serializable]
   public class Replay
   {
      public string url;
      public int version;
   }

   public Replay replay;
   public int user_id;
}

[Serializable]
public class ServerSaveGameDataObject
{
   public SerializableLong last_update;
}

[Serializable]
public class ServerSyncObject
{
   public List<ServerAttackObject> attacks;
   public List<ServerSystemMessageObject> system_messages;
   public List<ServerMailMessageObject> mailbox;
   public List<ServerDailyBonusObject> serverDailyBonusObject;
   public ServerAllianceVO alliance;
   public List<ServerGiftInstance> gifts;

   /// <summary>
   /// JsonName maps the short JSON key "woc" onto this field.
   /// </summary>
   [JsonName("woc")]
   public SerializableLong currentServerTicks;
}

[System.Serializable]
public class ServerAttackObject
{
   public SerializableLong attacker;
   public SerializableLong target;
   public ServerUserListItem attackerPlayer;
   public ServerUserListItem targetPlayer;
   public SerializableLong timestamp;
   public bool win;
   public int metadataVersion;
   public string metadata;
   public int replayDataVersion;
   public string replayDataUrl;

   /// <summary>
   /// Client-side flag, marked NonSerialized so serializers that honour that attribute skip it.
   /// </summary>
   [System.NonSerialized]
   public bool IsUnProcessedClientSideFlag;
}

[System.Serializable]
public class ServerSystemMessageObject
{
   public SerializableLong displayTime;
   public SerializableLong expireTime;
   public string message;
}

[System.Serializable]
public class ServerMailMessageObject
{
   public SerializableLong id;
   public SerializableLong fromUser;
   public SerializableLong toUser;
   public string type;
   public string subject;
   public string message;
   public string metadata; // json string
   public bool read;
   public bool deleted;
}

[System.Serializable]
public class ServerMailMetadataObject
{
   public ServerUserListItem player;
}

[System.Serializable]
public class ServerGiftInstance
{
   public ServerGift gift;
   public SerializableLong fromUser;
   public SerializableLong toUser;
   public SerializableLong timestamp;
}

[System.Serializable]
public class ServerGift
{
   public SerializableLong id;
   public string item;
}

[System.Serializable]
public class ServerSystemMessageMetadata
{
   public string id;
   public string imgurl;
   public string exturl;
   public string button;
   public string title;
   public string text;
   public string img;
}

[System.Serializable]
public class ServerDailyBonusObject
{
   public SerializableLong day;
   public string item;
   public bool isMilestone;
}

[Serializable]
public class ServerUserObject
{
   public SerializableLong alliance_id;
   public Dictionary<string, int> alliance_bonus;
   public ServerGameDataObject game_data;
}

[Serializable]
public class ServerGameDataObject
{
   public SerializableLong userId;
   public string name;

   public string data;

   public SerializableInt dataVersion;
   public SerializableInt level;
   public SerializableInt matchmakingStrength;
   public SerializableInt wins;
   public SerializableInt losses;
   public SerializableInt streak;
   public bool isNpc;

   public SerializableLong lastUpdate;

   public string pictureUrl;
}

[Serializable]
public class ServerUserListItem
{
   public SerializableLong userId;
   public string name;
   public SerializableLong allianceId;
   public string allianceName;
   public SerializableInt level;
   public string spec;
   public bool specActive;
   public string pictureUrl;
   public bool isAlly;

   // Special client-only fields
   [NonSerialized]
   public Player.Type playerType;

   [NonSerialized]
   public bool npcUnlocked;
}

/// <summary>
/// Common envelope of the typed responses: status_code and error, with the typed payload in a data
/// field that getDataField returns as object.
/// </summary>
[Serializable]
public abstract class TopLevelServerResponseVO
{
   public SerializableInt status_code;
   public string error;

   /// <summary>
   /// Each subclass returns its own data field; the ignore variant returns null.
   /// </summary>
   public abstract object getDataField();
}

// This is for things that won't respond in a certain expected format.  In reality, none of the calls that we
// want to expose to the client are going to match this.
[Serializable]
public class IgnoreServerTopLevelServerResponseVO : TopLevelServerResponseVO
{
   public override object getDataField()
   {
      return null;
   }
}

// Login
[Serializable]
public class MobageRequestTokenResponse
{
   public string request_token;
}

[Serializable]
public class MobageRequestTokenTopLevelServerResponseVO : TopLevelServerResponseVO
{
   public MobageRequestTokenResponse data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class MobageAccessTokenResponse
{
   public string access_token;
}

[Serializable]
public class MobageAccessTokenTopLevelServerResponseVO : TopLevelServerResponseVO
{
   public MobageAccessTokenResponse data;
   public override object getDataField()
   {
      return data;
   }
}

// matchmaking

[Serializable]
public class ServerMatchmakingTopLevelResponseVO : TopLevelServerResponseVO
{
   public ServerMatchmakingContainerVO data;
   public override object getDataField()
   {
      return data;
   }
}

// friends
[Serializable]
public class ServerAllyListResponseVO : TopLevelServerResponseVO
{
   public ServerAllyListContainerVO data;
   public override object getDataField()
   {
      return data;
   }
}

// login
[Serializable]
public class ServerLoginServerResponseVO : TopLevelServerResponseVO
{
   public ServerLoginTokenVO data;
   public override object getDataField()
   {
      return data;
   }
}

// new user
[Serializable]
public class ServerNewUserResponseVO : TopLevelServerResponseVO
{
   public ServerNewUserContainerVO data;
   public override object getDataField()
   {
      return data;
   }
}

// user
[Serializable]
public class ServerUserResponseVO : TopLevelServerResponseVO
{
   public ServerUserObject data;
   public override object getDataField()
   {
      return data;
   }
}

// api version up
[Serializable]
public class ServerAPIVersionResponseVO : TopLevelServerResponseVO
{
   public ServerGetAPIKeyVO data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class CreatedAllianceResponseVO : TopLevelServerResponseVO
{
   public ServerCreatedAllianceContainerVO data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class ServerAllianceResponseVO : TopLevelServerResponseVO
{
   public ServerAllianceContainerVO data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class ServerSyncResponseVO : TopLevelServerResponseVO
{
   public ServerSyncObject data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class ServerReplayResponseVO : TopLevelServerResponseVO
{
   public ServerReplayObject data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class ServerHitListResponseVO : TopLevelServerResponseVO
{
   public ServerHitListContainer data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class ServerHitListContainer
{
   public List<ServerAttackObject> attackers;
}

[Serializable]
public class ServerSaveGameDataResponseVO : TopLevelServerResponseVO
{
   public ServerSaveGameDataObject data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class ConfigbundleResponseVO : TopLevelServerResponseVO
{
   public ConfigBundleUrl data;
   public override object getDataField()
   {
      return data;
   }
}

[Serializable]
public class ConfigBundleUrl
{
   public string config_bundle_url;
}

/// <summary>
/// Waits for one named dependency through DependencyChains and reports the outcome to a callback at
/// most once. Construction subscribes to OnDependencyUpdated, records the wrapper in a static
/// dictionary and then requests the dependency; finish undoes the first two and invokes the
/// callback.
/// </summary>
public class ServerDelegateWrapper
{
   /// <summary>
   /// Holds every wrapper not yet finished with its start time; membership is what isFinished
   /// tests, and the reference keeps pending wrappers alive.
   /// </summary>
   private static Dictionary<ServerDelegateWrapper, DateTime> MakeSurethatTheseThingsDoNotHangOutForever = new Dictionary<ServerDelegateWrapper, System.DateTime>();

   /// <summary>
   /// Copies the keys first because clear calls finish, which removes from the dictionary, and
   /// changing it during the foreach would throw. Callbacks are dropped, so none of the cleared
   /// callers hear back.
   /// </summary>
   public static void clearAllRequests()
   {
      List<ServerDelegateWrapper> toRemove = new List<ServerDelegateWrapper>();
      foreach (KeyValuePair<ServerDelegateWrapper, DateTime> pair in MakeSurethatTheseThingsDoNotHangOutForever)
      {
         if (pair.Key != null)
         {
            toRemove.Add(pair.Key);
         }
      }
      foreach (var item in toRemove)
      {
         item.clear();
      }
   }

   private RegularDependencyName whatWeAreListeningForName;
   private Action<bool> callback;

   /// <summary>
   /// Subscription and registration happen before the request, so an update raised synchronously by
   /// GetDependencyByName is still caught.
   /// </summary>
   protected ServerDelegateWrapper(RegularDependencyName whatWeAreGettingName, Action<bool> callbackIn)
   {
      // The per-frame limiter is keyed by "ServerDelegateWrapper" plus the dependency's enum name,
      // with a limit of 900.
      LimitPerFrameUsage.nameToLimiterMap["ServerDelegateWrapper" + whatWeAreGettingName].inifiteRecursionCheck(900);

      whatWeAreListeningForName = whatWeAreGettingName;
      callback = callbackIn;

      DependencyChains.OnDependencyUpdated += OnDependenciesRetrieved;
      MakeSurethatTheseThingsDoNotHangOutForever.Add(this, System.DateTime.Now);

      // The dependency chains has indicated that it has the updated event
      // but we have actually seen issues here where...
      // the actual item gotten is either just retrieved at the same time that we do this
      // or actually before we do this.  So we necessarily need to catch it.
      DependencyChains.GetDependencyByName(whatWeAreListeningForName);
   }

   /// <summary>
   /// Factory used by callers; a timeout above 0.1 seconds schedules a forced failure, and the
   /// default of 0 means no timeout.
   /// </summary>
   public static ServerDelegateWrapper ArbitraryRequest(
      RegularDependencyName whatWeAreGettingName,
      Action<bool> returnDelegateIn = null ,
      float timeoutInSeconds = 0.0f)
   {
      if (DevelopmentSettings.isTagActive("DependencySpam"))
      {
         Warning.Log("<size=20> trying to get : " + whatWeAreGettingName + " </size>");
      }

      var wrapped = new ServerDelegateWrapper(whatWeAreGettingName, returnDelegateIn);
      if (timeoutInSeconds > 0.1f)
      {
         // On timeout, finish(false) delivers false if the wrapper is still pending; if it already
         // finished, callback is null and nothing is called, and clear then finishes again with no
         // further effect.
         Action timeoutFunc = () =>
         {
            wrapped.finish(false);
            wrapped.clear();
         };
         SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(timeoutFunc, timeoutInSeconds);
      }

      return wrapped;
   }

   public string nameOfWhatWeAreListeningFor()
   {
      return whatWeAreListeningForName.ToString();
   }

   /// <summary>
   /// Drops the callback before finishing so the caller is not notified.
   /// </summary>
   public void clear()
   {
      callback = null;
      finish(false);
   }

   /// <summary>
   /// True once finish has run, since finish removes the wrapper from the static dictionary.
   /// </summary>
   public
   bool isFinished()
   {
      return (MakeSurethatTheseThingsDoNotHangOutForever.ContainsKey(this) == false);
   }

   /// <summary>
   /// Handles every update raised by DependencyChains: the wrapped name finishes with the reported
   /// result, and a failure of any transitive prerequisite finishes with false. Successes of other
   /// dependencies are ignored.
   /// </summary>
   private void OnDependenciesRetrieved(RegularDependency dependencyUpdated, bool wasSuccessful)
   {
      // this is the easiest way to know what our dependency is ...
      if (dependencyUpdated.name == whatWeAreListeningForName)
      {
         finish(wasSuccessful);
         return;
      }
      //now, it's possible that we need to know that a child dependency has failed
      if (wasSuccessful == false)
      {
         // The indexer throws KeyNotFoundException if this name was never registered.
         RegularDependency ourDependency = RegularDependency.dependencyMap[whatWeAreListeningForName];
         if (ourDependency.getAllDependenciesFlattenedAndOrdered().Contains(dependencyUpdated))
         {
            finish(false);
            return;
         }
      }
   }

   /// <summary>
   /// Can run more than once: removing the handler and the dictionary entry again has no effect,
   /// and the callback is cleared before it runs, so a re-entrant finish from inside the callback
   /// cannot call it twice.
   /// </summary>
   private void finish(bool wasSuccessful)
   {
      DependencyChains.OnDependencyUpdated -= OnDependenciesRetrieved;
      MakeSurethatTheseThingsDoNotHangOutForever.Remove(this);

      Action<bool> tempDelegate = callback;
      callback = null;
      if (tempDelegate != null)
      {
         tempDelegate(wasSuccessful);
      }
   }
}

/// <summary>
/// Maps server status codes to recovery actions, mostly resetting dependencies so they are fetched
/// again.
/// </summary>
public class ServerProtocolErrorHandler
{
   /// <summary>
   /// UTC time of the last auth reset, used to skip another reset within
   /// maxTimeBetweenAllowingAuthResets (20 seconds).
   /// </summary>
   public static DateTime? lastTimeResetAuth;
   public static TimeSpan maxTimeBetweenAllowingAuthResets = new TimeSpan(0, 0, 20);

   /// <summary>
   /// Returns false only when statusCode is not a ServerResponseCode value, and true for every
   /// known code whether or not an action below matches it; known codes without a block below are
   /// only logged.
   /// </summary>
   public static bool handleErrorCode(int statusCode)
   {
      // Builds the list of known codes from the enum's values on every call.
      int[] enumAsArray = Enum.GetValues(typeof(ServerResponseCode)) as int[];
      List<int> statusCodesOfInterest = new List<int>();
      foreach (var code in enumAsArray)
      {
         statusCodesOfInterest.Add(code);
      }

      if (statusCodesOfInterest.Contains(statusCode) == false)
         return false;

      if (statusCodesOfInterest.Contains(statusCode))
      {
         Warning.Log("got server error code: " + statusCode);

         // Invalid session: the session token is reset and then requested again so it is
         // refetched.
         if (statusCode == 300 || statusCode == 301)
         {
            D.Log("Got an invalid session, need to quietly retry this call and not stomp on other calls doing the same thing");
            FlurryEvent.LogSoftError("session_expired");
            DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);

            // Hopefully this will retry this after the above call has returned and updated the dependency.
            DependencyChains.GetDependencyByName(RegularDependencyName.SESSION_ID_TOKEN);
         }

         if (statusCode == 101 || statusCode == 400)
         {
            DependencySpam.Log("Need to handle this");
            D.Log("Got an oauth exception, need to quietly retry this call and not stomp on other calls doing the same thing");

            if (statusCode == 400)
            {
               D.Log("Missing auth token response from server :( resetting token and trying again");
            }

            // Within 20 seconds of the previous auth reset a second one is skipped and only logged
            // as a soft error. Example: resets at 0 s and 15 s give one reset; at 0 s and 25 s,
            // two.
            if (lastTimeResetAuth != null && System.DateTime.UtcNow.Subtract((DateTime)lastTimeResetAuth) < maxTimeBetweenAllowingAuthResets)
            {
               FlurryEvent.LogSoftError("almost_double_reset_auth");
               return true;
            }
            else
            {
               // Records the time, then resets the login helper and the request, verifier, access
               // and session tokens in that chain order.
               lastTimeResetAuth = System.DateTime.UtcNow;
               MobageLogin.resetDependencyManually();
               DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_REQUEST_TOKEN);
               DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_VERIFIER_TOKEN);
               DependencyChains.ResetDependency(RegularDependencyName.MOBAGE_ACCESS_TOKEN);
               DependencyChains.ResetDependency(RegularDependencyName.SESSION_ID_TOKEN);
            }
         }

         // Resets the social login and its initialization so both are fetched again.
         if (statusCode == 105)
         {
            DependencyChains.ResetDependency(RegularDependencyName.LOGIN_TO_FACEBOOK_OR_EXTEND_ACCESS_TOKEN);
            DependencyChains.ResetDependency(RegularDependencyName.INITIALIZE_FACEBOOK);
         }

         // Resets the API version dependency so it is fetched again.
         if (statusCode == 308)
         {
            DependencyChains.ResetDependency(RegularDependencyName.API_VERSION_IS_AVAILABLE);
         }

         // Data mismatch: logs a hard error with the player id when the model is loaded, then
         // shows a dialog whose OK overwrites player data and calls doCrash.
         if (statusCode == 302)
         {
            if (Model.modelIsAvailable)
            {
               FlurryEvent.LogHardError("DATA_MISMATCH", Model.model.currentPlayer.playerID.ToString());
            }

            // On the macOS editor or player doCrash is called right away, before either dialog.
            if ((Application.platform == RuntimePlatform.OSXEditor) || (Application.platform == RuntimePlatform.OSXPlayer))
            {
               CrashClient.doCrash();
            }

            EtcWrapper.ShowOk("Cleaning up debris", "Gathering intel on your base. Re-open the app after it quits to refresh.", () =>
            {
               PlayerSerializationHelper.manuallyOverwritePlayerData();
               CrashClient.doCrash();
            });
            ApocGUI.ErrorPopup("Cleaning up debris", "Gathering intel on your base. Re-open the app after it quits to refresh.");
         }

         // New version: with the autoReplay setting on it returns without a prompt; otherwise it
         // shows a dialog whose OK opens the update page.
         if (statusCode == 306)
         {
            if (DevelopmentSettings.getConfigurationBooleanSetting("autoReplay"))
            {
               return true;
            }

            EtcWrapper.ShowOk("New Kickin' Version Available", "All new stuff is waiting for you!", () =>
            {
               Application.OpenURL("http://www.app-updates.example/au");
            });
         }
      }

      return true;
   }
}
