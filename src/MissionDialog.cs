/// <summary>
/// Mission dialog.
/// </summary>
[System.Serializable]
public class MissionDialog
{
    public MissionUIHandler.MissionDisplayType missionDisplayType;
    public ApocGUI.HintSide hintSide;
    public ItemDisplayProperties smallDisplay;
    public bool allowUserDismiss = true;
    /// <summary>
    /// Seconds before closing on its own; the -1 default lies outside any real delay.
    /// </summary>
    public float autoCloseAfterSeconds = -1;
	/// <summary>
	/// Text fields start empty rather than null.
	/// </summary>
	public string largeDisplay = string.Empty;
    public string titleText = string.Empty;
    public string dialogText = string.Empty;
}
