/*
 * Shares one menu backdrop and animated title among all menus through static calls on a lazily
 * found scene instance, counting show requests so nested menus keep the backdrop until the last
 * one hides it.
 */
using System;

using UnityEngine;

using Studios.StrategyZ.Assertions;

/// <summary>
/// Responsible for coordinating the menu background, title text, and other specific per-background behavior.
/// </summary>
public class MenuBackground : GUIController
{
	public Texture defaultBackgroundTexture;
	public UILabel titleLabel;

	private static MenuBackground instance;


#region Data Members
	/// <summary>
	/// Number of Show(true) calls minus Show(false) calls, never allowed below zero.
	/// </summary>
	private static int numShowing = 0;
#endregion

	public static void Show(bool show, Texture texture)
	{
		if(show)
		{
			++numShowing;
		
		}
		else
		{
			numShowing = Mathf.Max(numShowing-1,0);
			// With two menus open the count drops from 2 to 1 here and the backdrop stays up; only
			// the blur/pause call receives false.
			if(numShowing>0)
			{
				BlurAndPause.Show(false);
				return;
			}
		}



		// A null texture falls back to the inspector default.
		if(texture == null)
		{
			texture = GetMenuBackground().defaultBackgroundTexture;
		}

		BlurAndPause.Show(show, texture);

		GetMenuBackground().Show( show );
	}

	public static void SetTitleText(string text)
	{
		MenuBackground menuBackground = GetMenuBackground();
		menuBackground.titleLabel.text = text.ToUpper();
		EffectsUIController.Animate(menuBackground.titleLabel.gameObject, EffectsUIController.EffectType.SlideInFromLeft);
	}

	public static void HideTitleText()
	{
		EffectsUIController.Animate(GetMenuBackground().titleLabel.gameObject, EffectsUIController.EffectType.SlideOutToLeft);
	}

	private static MenuBackground GetMenuBackground()
	{
		if(instance == null)
		{
			instance = GUIControllers.GetController<MenuBackground>();
		}

		D.assert(instance != null,
		    "Couldn't get MenuBackground instance. Perhaps it's not in the controller list in GUIControllers.");

		return instance;
	}
}
