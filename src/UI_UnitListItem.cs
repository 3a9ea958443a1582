/*
 * Holds one unit's data and list index for a list entry. It is visible only while that data is
 * set, shows highlighting by swapping background sprite names, and plays an optional sound on
 * click before calling its click callback.
 */
using UnityEngine;

[AddComponentMenu("Torrelix/UI/Unit List Item")]
public class UI_UnitListItem : MonoBehaviour 
{
	[HideInInspector]
	public ItemStaticProperties unitInfo;
	public UISprite background;
	
	[HideInInspector]
	public int listIndex = -1;
	
	public string clickSound = string.Empty;
	public System.Action<UI_UnitListItem> Clicked;
	
	public void Init(ItemStaticProperties unitInfo, int listIndex)
	{
		this.unitInfo = unitInfo;
		this.listIndex = listIndex;
	}
	
	public void Reset()
	{
		unitInfo = null;
		
		if(background != null)
		{
			background.color = Color.white;
		}
		
		// Because unitInfo was just cleared, this always deactivates the item.
		Show(show:false);
	}
	
	public void Show(bool show = true)
	{
		// Passing true still hides an item that has no unit data.
		gameObject.SetActive(show && HasData());
	}
	
	public bool HasData()
	{
		return unitInfo != null;
	}
	
	public void Highlight(bool highlight = true)
	{
		if(highlight)
		{
			background.spriteName = "bg_item_selected";	
		}
		else
		{
			background.spriteName = "bg_item";
		}
	}
	
	private void OnClick()
	{
		// An empty clickSound plays nothing, but the callback below still runs.
		if(!string.IsNullOrEmpty(clickSound))
		{
			AudioController.Play(clickSound);
		}
		
		if(Clicked != null)
		{
			Clicked(this);
		}
	}
}
