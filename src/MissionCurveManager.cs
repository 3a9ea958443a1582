using UnityEngine;
public class MissionCurveManager : ScriptableObject
{
	//several lists of available missions to use
    public MissionCurve tutorialCurve;
    public MissionCurve quickCurve;
    public MissionCurve normalCurve;
    public MissionCurve longCurve;
    public MissionCurve[] persistentCurves;
    public MissionCurve achievements;
    public MissionCurve hints;
}
