/*
 * Switches this sprite among a list of names, by index or at random, then reapplies any
 * SpriteScale sizing on the same object, even when the index is out of range.
 */
using UnityEngine;

public class SpriteSelector : UISprite
{
	private SpriteScale spriteScale;
	private int lastRandomIndex = -1;
	
	public string[] spriteNames	= new string[4];
	public int spriteCount { get { return spriteNames.Length; } }
	
	private void Awake()
	{
		spriteScale = gameObject.GetComponent<SpriteScale>();
	}
	
	public void SetSprite(int index)
	{
		if(index >= 0 && index < spriteCount)
		{
			spriteName = spriteNames[index];
			MakePixelPerfect();
		}
		
		if(spriteScale != null)
			SpriteScale.FixScale(spriteScale);
	}
	
	public void SetRandomSprite()
	{
		int randomIndex = 0;
		// Rerolls until the pick differs from the previous one, unless there is only one name or
		// none.
		do
		{
			randomIndex = Random.Range(0, spriteCount);
		}
		while(randomIndex == lastRandomIndex && spriteCount > 1);
		
		lastRandomIndex = randomIndex;
	
		SetSprite(randomIndex);
	}
}
