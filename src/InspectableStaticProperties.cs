using UnityEngine;

[System.Serializable]
public class InspectableStaticProperties {
    public bool isInspectable;  // When an item gets selected, show it's details

    public BuildingDetailTypes buildingDetailType;  // Controls what work adres should be placed on the side of the screen when this item is selected
    public ShopPlacementConfiguration shopPlacementConfig;  // Controls what items can be placed on this item.  (Example - you can only attach generetors to mines)

    /// <summary>
    /// When this is null, no training meter is created and meter updates are skipped.
    /// </summary>
    public GameObject trainingBarPrefab;  // Used by training barracks
    public Vector3 trainingBarOffset;
}
