/*
 * Holds display, icon and large display art settings and loads them under a parent through
 * Util.LoadArt. The icon and large art fall back to the main display when they have nothing to
 * display.
 */
using UnityEngine;

[System.Serializable]
public class ShoppableStaticProperties
{
	public ItemDisplayProperties display;
	public ItemDisplayProperties icon;
	public ItemDisplayProperties bigDisplay;
	
	public GameObject LoadArt(GameObject parent)
	{
		return Util.LoadArt(display, parent);	
	}
	
	public GameObject LoadIcon(GameObject parent)
	{
		if(icon.HasSomethingToDisplay())
		{
			return Util.LoadArt(icon, parent);	
		}
		else
		{
			return Util.LoadArt(display, parent);	
		}
	}
	
	public GameObject LoadBigArt(GameObject parent)
	{
		if(bigDisplay.HasSomethingToDisplay())
		{
			return Util.LoadArt(bigDisplay, parent);	
		}
		else
		{
			return Util.LoadArt(display, parent);	
		}
	}
}
