using System;

/// <summary>
/// Result of a purchase check: Ok (also spelt OK, or Allowed) when nothing is missing, otherwise every
/// unmet requirement. MissingItem also covers forbidden items and the ownership limit.
/// </summary>
[Flags]
public enum PurchaseStatus
{
	Ok = 0,
	OK = Ok,
	Allowed = Ok,
	NotEnoughLevel = 1 << 0,
	MissingItem = 1 << 1,
	NotEnoughScrap = 1 << 2,
	NotEnoughOil = 1 << 3,
	NotEnoughCashMoney = 1 << 4,
	NotEnoughEnergy = 1 << 5,
	Embargoed = 1 << 6
}
