/*
 * Describes one mission as a Unity asset: its texts, intro, outro and detail dialogs, intro
 * execute steps, an objective counted from event keys with parameter filters, prerequisites, a
 * reward and optional NPC battle data. Fields marked NonSerialized hold runtime state, such as the
 * mission type, owning curve, repeat flag, step number, progress count and start time, which is
 * not saved in the asset and is set while the game runs.
 */
using UnityEngine;

public class MissionObject : ScriptableObject
{
    public enum EventRequirements
    {
        RequireAll,
        AtLeastOne
    }
    /// <summary>
    /// Covers both ordered comparisons and the string tests StartsWith and Contains; like any saved
    /// enum, its values are stored as integers, so new entries go at the end.
    /// </summary>
    public enum EvalType
    {
        Equals,
        NotEquals,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        StartsWith,
        Contains
    }

    [System.Serializable]
    public class EventParameter
    {
        public string key;
        public string val;
        public EvalType eval;
    }
    [System.Serializable]
    public class MissionObjective
    {
        public FlurryEventKey eventKey;
        public int requiredEventCount;
        public EventRequirements eventRequirements;
        public EventParameter[] parameters = new EventParameter[] { };

        /// <summary>
        /// Progress is kept out of the asset, so it starts at zero whenever the mission is loaded.
        /// </summary>
        [System.NonSerialized]
        public int currentEventCount;
    }
    public string missionID;
    public string summaryText;
    public string flavorText;
    public MissionDialog[] dialogIntro;
    public MissionDialog[] dialogOutro;
    public MissionDialog[] dialogDetails;
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public MissionExecute[] executeIntro = new MissionExecute[] { };
    public bool autoComplete = false;
    public bool checkpoint = false;
    public bool tutorialBattle = false;
    public bool npcBattle = false;
    public MissionObjective objective;
    public PurchaseRequirementsProperties prerequisites;
    public ContractStaticProperties reward;
    public FlurryEvent.TutorialType tutorialType;
	[System.NonSerialized]
    public MissionType missionType;
	[System.NonSerialized]
    public MissionCurve missionCurve;
    [System.NonSerialized]
	public bool repeat = false;
    [System.NonSerialized]
    public int stepNumber;
    public int npcUserID;
    public string npcUserName;
    public string npcAllianceName;
    public int npcLevel;
    [System.NonSerialized]
    public float startTime;
}
