/*
 * Panel for a selected unit. Scrapping logs through D, destroys the selected unit's GameObject if
 * one is set, and disables this component.
 */
using UnityEngine;

public class WireFrameScrapMenu : GUIController
{

    public GameObject scrapButton;
    public ItemInstance unitSelected;
    public UILabel attackText;
    public UILabel speedText;
    public UILabel healthText;
    public UISprite unitImage;
    public GameObject displayModelParent;
    private GameObject modelGenerated;

    public void doScrapUnit(GameObject go)
    {
        D.Log("Scrap Unit");
        if (unitSelected)
            GameObject.Destroy(unitSelected.gameObject);
        enabled = false;
    }
}
