using System;

/// <summary>
/// What an item is; an item carries any combination of these.
/// </summary>
[Flags]
public enum ItemTags
{
	Wall = 1 << 0,
	Unit = 1 << 1,
	Decoration = 1 << 2,
	GroundTroop = 1 << 3,
	BaseExpansion = 1 << 4,
	CommandCenter = 1 << 5,
	Vehicle = 1 << 6,
	Turret = 1 << 7,
	Equipment = 1 << 8,
	Aircraft = 1 << 9,
	Currency = 1 << 10,
	Barricade = 1 << 11,
	Wreckage = 1 << 12,
	RoadSign = 1 << 13,
	EquipmentPack = 1 << 14,
	Environmental = 1 << 15
}
