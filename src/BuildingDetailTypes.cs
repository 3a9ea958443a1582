/// <summary>
/// The menu a selected building offers; None for buildings with neither.
/// </summary>
public enum BuildingDetailTypes
{
	None,
	UnitTraining,
	Equipment
}
