/*
 * Menu that offers a matchmade fight or a fight against the dirtbags. Show toggles the menu
 * background, title, back-button action and the three buttons, and hides the resource HUD while
 * open. Closing restores the HUD unless a fight choice set suppressResourceHud. Until the tutorial
 * is complete, showing the menu immediately picks the dirtbags fight.
 */
using System;
using UnityEngine;

public class SelectAttackController : GUIController
{
	public string		titleText;
	public Texture		backgroundTexture;
	public UIBasicButton	closeButton;
	public UIBasicButton	findAMatchButton;
	public UIBasicButton	fightTheDirtbagsButton;
	
	public Action OnFindAMatch;
	public Action OnFightTheDirtbags;
	
	bool suppressResourceHud;
	
	void ShowHud(bool show)
	{
		ResourceHUDController hud = GUIControllers.GetController<ResourceHUDController>();
		if( hud != null )
			hud.Show(show);
	}
	
	public override void Show( bool show )
	{
		base.Show(show);
		
		MenuBackground.Show(show, backgroundTexture);

		if( show )
		{
			suppressResourceHud = false;
			// Close is pushed as the back-button action on show and popped on hide, so shows and
			// hides must be paired.
			InputManager.Instance.PushBackButtonAction( Close );
			MenuBackground.SetTitleText( titleText );
			ShowHud(false);
			
		}
		else
		{
			InputManager.Instance.PopBackButtonAction( Close );
			MenuBackground.HideTitleText();
		}

		if( closeButton != null )
		{
			closeButton.Show( show );
			if( show )
				closeButton.Clicked = OnCloseButton;
		}
		
		if( findAMatchButton != null )
		{
			findAMatchButton.Show( show );
			if( show )
				findAMatchButton.Clicked = OnFindAMatchButton;
		}
		
		if( fightTheDirtbagsButton != null )
		{
			fightTheDirtbagsButton.Show( show );
			if( show )
				fightTheDirtbagsButton.Clicked = OnFightTheDirtbagsButton;
		}
		
		// autoclick on dirtbags if needed
		if( show && !MissionSystem.isTutorialComplete )
			OnFightTheDirtbagsButton(fightTheDirtbagsButton);
	}
	
	public void Close()
	{
		if( !suppressResourceHud )
			ShowHud(true);
		
		// Show(false) runs only while the menu is active, so calling Close on a hidden menu does
		// not pop the back action a second time.
		if( gameObject.activeInHierarchy )
			Show(false);
	}
	
	void OnCloseButton(UIBasicButton button)
	{
		suppressResourceHud = false;
		Close();
	}
	
	void OnFindAMatchButton(UIBasicButton button)
	{
		suppressResourceHud = true;
		Close();
		if( OnFindAMatch != null )
			OnFindAMatch();
	}
	
	void OnFightTheDirtbagsButton(UIBasicButton button)
	{
		suppressResourceHud = true;
		Close();
		if( OnFightTheDirtbags != null )
			OnFightTheDirtbags();
	}
	
}
