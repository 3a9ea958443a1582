/*
 * Fills or empties one queue slot: it shows a unit icon at its configured scale, or hides the
 * icon, and swaps the optional background sprite between enabled and disabled.
 */
using UnityEngine;

public class UI_UnitQueueItem : MonoBehaviour
{
	public UISprite icon;
	public UISprite background;
	private SpriteScale spriteScale;
	
	public void Set(ItemStaticProperties props, bool highlight = false)
	{
		if (props != null)
		{
			icon.gameObject.SetActive(true);
			
			icon.spriteName = props.Shoppable.icon.spriteName;
			// The SpriteScale component is looked up once, on the first non-null Set, and then
			// reused.
			if (spriteScale == null)
			{
				spriteScale = icon.gameObject.GetComponent<SpriteScale>();
			}
			// The icon is scaled before MakePixelPerfect runs on it.
			spriteScale.SetScale(props.Shoppable.icon.Scale);
			
			icon.MakePixelPerfect();
			
			// The background is optional, so the sprite swap is skipped when it is unassigned.
			if (background)
			{
				background.spriteName = "bg_slot_enabled";
			}
		}
		else
		{
			icon.gameObject.SetActive(false);
			
			if (background)
			{
				background.spriteName = "bg_slot_disabled";
			}
		}
	}
}
