/*
 * Re-wires the click handler each time the controller is shown; a click opens the community UI
 * through the adapter singleton.
 */
using UnityEngine;

public class MobageButtonController : GUIController
{
	public UIBasicButton mobageButton;
	
	public override void Show (bool show)
	{
		base.Show (show);
		if(show)
		{
			mobageButton.Clicked = OnMobageButtonClicked;
		}
	}
	
	void OnMobageButtonClicked(UIBasicButton button)
	{
		com.sydaza.adapters.mobage.MobageAdapter.instance.showCommunityUI();
	}
	
}
