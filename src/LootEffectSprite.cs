/*
 * Sets the sprite for a loot type, then rescales it through a cached SpriteScale.
 */
using UnityEngine;

public class LootEffectSprite : UISprite
{
	public string[] lootSprites = new string[0];
	
	private SpriteScale spriteScale = null;
	
	public void SetSprite(LootEffect.LootType lootType)
	{
		// Indexed by enum value, so lootSprites needs one name per LootType, in declaration order.
		spriteName = lootSprites[(int)lootType];
		
		if (spriteScale == null)
		{
			spriteScale = gameObject.GetComponent<SpriteScale>();
		}
		
		SpriteScale.FixScale(spriteScale);
	}
}
