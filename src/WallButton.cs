/*
 * Shows one wall type in the wall menu. Init stores the index and item properties, fills the cost
 * panel and the name, and loads the art under spriteParent. WallIndex and Properties read those
 * values back.
 */
using UnityEngine;

[RequireComponent(typeof(UIBasicButton))]
public class WallButton : MonoBehaviour
{
	public UILabel nameLabel;
	public GameObject spriteParent;
	public UISprite[] spritesToTint;
	
	public ItemCostPanel costPanel;
	
	public int WallIndex { get { return wallIndex; }}
	
	int wallIndex;
	
	ItemStaticProperties wallProperties;
	public ItemStaticProperties Properties { get { return wallProperties; } }
	
	public void Init(int index, ItemStaticProperties props)
	{
		wallIndex = index;
		wallProperties = props;
		
		// With null properties, only the index is stored, and no text or art is set.
		if (wallProperties!=null)
		{
			costPanel.Set(wallProperties, null);
			nameLabel.text = wallProperties.itemId.Name;
			
			UpdateImage();
		}
	}
	
	public void UpdateLock()
	{
		costPanel.Set(wallProperties, null);
	}
	
	public void SetTintColor(Color tintColor)
	{
		foreach (UISprite sprite in spritesToTint)
		{
			if (sprite != null)
			{
				sprite.color = tintColor;
			}
		}
	}
	
	void UpdateImage()
	{
		GameObject go = Util.LoadArt (wallProperties.MapDisplayable.display, spriteParent);
		
		go.transform.localPosition = Vector3.zero;
	}
}
