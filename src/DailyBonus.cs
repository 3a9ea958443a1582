using System;

/// <summary>
/// One day of the daily login bonus: the item granted and whether the day is a streak milestone.
/// Balance rows for it apply by day order.
/// </summary>
[Serializable]
public class DailyBonus
{
	[Balanced("Item")]
	public string itemID;
	[Balanced("Milestone")]
	public bool isMilestone;
}
