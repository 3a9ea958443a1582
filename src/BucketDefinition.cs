using UnityEngine;

/// <summary>
/// The tutorial and login options applied to a player bucket, exported under the fixed GUID.
/// </summary>
[System.Serializable]
[BalancedExport]
public class BucketDefinition : ScriptableObject
{
	//static id of the definition to load
	public static string GUID = "1";
	
	//this marks your definition as the one to load
	[Balanced("ID", IsUnique = true)]
	[HideInInspector]
	public string 			id = GUID;
	
	[Balanced("Tutorial")]
	public TutorialBucket 	tutorial;
	
	[Balanced("AllowSkip")]
	public bool				canSkipTutorial;
	
	/// <summary>
	/// Exported under the key "DelayLogin", which does not match the field name.
	/// </summary>
	[Balanced("DelayLogin")]
	public bool				delayLogin;
}
