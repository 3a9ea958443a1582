using System;
using UnityEngine;

/// <summary>
/// How an item looks in one place (map, shop icon, big shop art, dialogs): a sprite or model prefab,
/// or a sprite named in the GUI atlas, placed by offset, rotation and scale.
/// </summary>
[Serializable]
public class ItemDisplayProperties
{
	public enum DisplayType
	{
		SpritePrefab,
		SpriteFromAtlas,
		ModelPrefab
	}

	public DisplayType displayType;
	public GameObject prefab;
	public UIAtlas atlas;
	public string spriteName;
	public Vector3 offset = Vector3.zero;
	public Vector3 rotation = Vector3.zero;
	public float Scale = 1f;
	public bool flat;

	/// <summary>
	/// A new copy of the prefab, or a sprite of the atlas; an empty object when there is neither.
	/// </summary>
	public GameObject GetArt()
	{
		if (prefab != null)
		{
			return (GameObject)UnityEngine.Object.Instantiate(prefab);
		}
		GameObject art = new GameObject(string.IsNullOrEmpty(spriteName) ? "Art" : spriteName);
		if (displayType == DisplayType.SpriteFromAtlas && atlas != null)
		{
			UISprite sprite = art.AddComponent<UISprite>();
			sprite.atlas = atlas;
			sprite.spriteName = spriteName;
			sprite.MakePixelPerfect();
		}
		return art;
	}

	public bool HasSomethingToDisplay()
	{
		return prefab != null || !string.IsNullOrEmpty(spriteName);
	}
}
