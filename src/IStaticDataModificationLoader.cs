using System.Collections;

/// <summary>
/// Applies balance overrides to the static data after it is loaded from the resources.
/// </summary>
public interface IStaticDataModificationLoader
{
	string dataUrl { get; set; }
	string dataHash { get; set; }
	StaticDataLoader.DataNeededToFinishLoading dataToModify { get; set; }
	string ImportPath { get; }
	bool ImportAllBalanceData(string fpath = null, bool test = false);
	void setup();
	IEnumerator blockForModifiedData();
}
