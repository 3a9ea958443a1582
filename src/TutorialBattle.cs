/*
 * ScriptableObject asset holding a tutorial battle's matchmaking entry and player JSON.
 */
using UnityEngine;

public class TutorialBattle : ScriptableObject
{
	public ServerUserListItem matchmakingEntry;
	
	[HideInInspector]
	public string playerJson;
}
