using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Simple grid component. Works on horizontal line of vertical line.
/// The script then proceeds to reposition the items in beautiful order.
/// </summary>

[AddComponentMenu("Apoc/UI/Grid")]
public class UI_Grid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement;
    public int cellWidth = 100;
    public int cellHeight = 100;

    /// <summary>
    /// Supplied by SetItems; until then Start and Reposition do nothing.
    /// </summary>
    List<GameObject> items;
    
    private void Start()
    {
        Reposition();
    }
    
    public void SetItems(List<GameObject> items)
    {
        this.items = items;
        Reposition();
    }

    /// <summary>
    /// Lays items out from the origin in list order, one cell apart; with cellWidth 100 the third
    /// horizontal item sits at x 200.
    /// </summary>
    public void Reposition()
    {
        if (items == null || items.Count == 0) {
            return;
		}
        
        for(int i = 0; i < items.Count; i++)
        {
            if (arrangement == Arrangement.Horizontal)
            {
                items[i].transform.localPosition = new Vector3(i * cellWidth, 0.0f, 0.0f);
            }
            else
            {
                items[i].transform.localPosition = new Vector3(0.0f, i * cellHeight, 0.0f);
            }
        }

    }
}
