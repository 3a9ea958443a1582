using UnityEngine;

/// <summary>
/// One currency tuning asset, keyed by the static GUID, feeds
/// CurrencyTuningValues.LoadTuningValues.
/// </summary>
[System.Serializable]
[BalancedExport]
public class CurrencyTuningDefinition : ScriptableObject
{
	//static id of the definition to load
	public static string GUID = "1";

	//this marks your definition as the one to load
	[Balanced("ID", IsUnique = true)] [HideInInspector]
	public string				id = GUID;

	//cost of star/crystal CashMoney currency fixed at 1
	[Balanced("BaseCashMoney")]
	public float		BaseCashMoney = 1.0f;

	//how much BaseCashMoney is worth of scrap
	[Balanced("Scrap")]
	public float		Scrap = 300.0f;

	//how much Base Cash Money is worth in oil
	[Balanced("Oil")]
	public float		Oil = 60.0f;

	//how much BaseCashMoney is worth if speeding up a building construction in seconds
	[Balanced("BuildingSpeedupTimeInSeconds")]
	public float		BuildingSpeedupTimeInSeconds = 12.0f;

	//how much BaseCashMoney is worth if speeding up making a unit in minutes
	[Balanced("UnitSpeedupTimeInMinutes")]
	public float		UnitSpeedupTimeInMinutes = 60.0f;
}
