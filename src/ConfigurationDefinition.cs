/*
 * Serializable item definition with name, category, type, rarity, level and description, keyed by
 * DefinitionID, which starts as DEFAULT_ID and converts implicitly to string.
 */
using System;
using UnityEngine;

[Serializable]
public class ConfigurationDefinition
{
	public const string DEFAULT_ID = "DEFAULT_ID";

	[Balanced("Name")]
	public string Name;
	public string NamePlural;

	public ItemCategory category;
	public ItemType type;
	public ItemRarity rarity;

	[Balanced("ID", IsUnique=true)]
	public string DefinitionID = DEFAULT_ID;
	public int level = 1;

	public string Description = "This is a description of this item.";

	// allows you to just specify DefinitionID as a string
	public static implicit operator string (ConfigurationDefinition i)
	{
		// A null definition throws here, since the field is read without a check.
		return i.DefinitionID;
	}
}
