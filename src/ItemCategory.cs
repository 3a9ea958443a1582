/// <summary>
/// Lists the categories an item may belong to.
/// </summary>
public enum ItemCategory
{
	Resource,
	FastTrack,
	Gacha,
	SpeedUp,
	Spy
}
