/*
 * One row of the level curve: a level's name, its level-up text, and the balanced XP requirement
 * and equipment cap.
 */
using JsonFx.Json;
using System;

[Serializable]
[BalancedExport]
public class Level
{
	public string levelName = String.Empty;
	public string levelUpText = String.Empty;
	[Balanced("Level",IsUnique=true)]
	public int levelNumber;
	[Balanced("XP")]
	public int xpRequired;
	[Balanced("Equip")]
	public int maxEquipment;
}
