/*
 * Shows an item rarity as a one-letter label, and tints both the label and the sprite with that
 * rarity's colour.
 */
using UnityEngine;

public class UI_RarityIcon : MonoBehaviour
{
	public UILabel label;
	public UISprite sprite;
	
	public void SetRarity( ItemRarity rarity )
	{
		// Use the first letter of each rarity string.
		switch (rarity)
		{
		case ItemRarity.COMMON:
			label.text = "c";
			break;
		case ItemRarity.UNCOMMON:
			label.text = "u";
			break;
		case ItemRarity.RARE:
			label.text = "r";
			break;
		case ItemRarity.MYTHIC:
			label.text = "m";
			break;
		// An unknown rarity returns before any colour is set, so the label keeps its previous text
		// and colour.
		default:
			Error.Log("Invalid rarity!");
			return;
		}
		
		Color color = ApocGUI.GetRarityColor(rarity);
		label.color = color;
		sprite.color = color;
	}
}
