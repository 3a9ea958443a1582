using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class SpriteScale : MonoBehaviour
{
	public bool continuousUpdate;
	public Vector2 scaleFactor = new Vector3(0.035f, 0.035f);
	public bool maintainAspectRatio = true;

	public void SetScale(float scale)
	{
		scaleFactor.x = scale;
		scaleFactor.y = scale;
		
		FixScale(this);
	}

	public void SetScale(float xScale, float yScale)
	{
		scaleFactor.x = xScale;
		// With maintainAspectRatio set, yScale is ignored and both axes take xScale.
		scaleFactor.y = (maintainAspectRatio) ? xScale : yScale;

		FixScale(this);
	}

	public static void FixScale(SpriteScale spriteScale)
	{
		// scale sprite's transform scale to the underlying texture size
		// this is used to fix up being unable to size sprites in a pixel perfect way
		
		UISprite sprite = spriteScale.gameObject.GetComponent<UISprite>();
		Texture2D texture = sprite.mainTexture as Texture2D;
		
		if(texture != null)
		{
			// Rounds the texture region to whole pixels, then multiplies by the factor; a 64x32
			// region at 0.035 gives 2.24 by 1.12.
			float w = (Mathf.RoundToInt(Mathf.Abs(sprite.outerUV.width * texture.width))) * spriteScale.scaleFactor[0];
    		float h = (Mathf.RoundToInt(Mathf.Abs(sprite.outerUV.height * texture.height))) * spriteScale.scaleFactor[1];
		
			Vector3 v = spriteScale.transform.localScale;
			// Assigning only on change avoids rewriting the transform every frame when
			// continuousUpdate is on.
			if(v.x != w || v.y != h)
				spriteScale.transform.localScale = new Vector2(w, h);
        }
	}

	private void Update()
	{
		if(continuousUpdate)
			FixScale(this);
	}
}
