/// <summary>
/// Item rarity tiers, from COMMON up to MYTHIC.
/// </summary>
public enum ItemRarity
{
	COMMON,
	UNCOMMON,
	RARE,
	MYTHIC
}
