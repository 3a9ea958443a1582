using System.Collections.Generic;
using UnityEngine;
public class MissionCurve : ScriptableObject
{
	//used to determine when to send flurry tutorial events
	[System.NonSerialized]
	public float startTime;
	
	public MissionType curveType;
	public FlurryEvent.TutorialCategory tutorialCategory;
    /// <summary>
    /// Linear missions come in order; recycled ones can be reused.
    /// </summary>
    public List<MissionObject> linearMissions;
    public List<MissionObject> recycledMissions;
}
