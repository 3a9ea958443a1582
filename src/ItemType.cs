/// <summary>
/// Lists the kinds of unit an item may be.
/// </summary>
public enum ItemType
{
	GroundTroop,
	Vehicle,
	Aircraft,
	Spy
}
