/*
 * Wires the deploy screen's close button to the caller's close action and shows a menu with one
 * Attack option that runs the caller's attack action.
 */
using UnityEngine;
using System;


[Serializable]
class DeployController : GUIController
{
	[SerializeField] private UIBasicButton closeButton;
	[SerializeField] private MenuOptionsGroup deployMenuOptions;
	
	public void setCallbacks(Action onClose, Action onAttack)
	{
		closeButton.Clicked = delegate {onClose();};
	
		this.deployMenuOptions.Show(true);
		
		this.deployMenuOptions.AddButton("Attack", delegate { onAttack(); } , FlurryEvent.ButtonEvent.STAGING_DeployAccept);
		
		this.closeButton.Clicked = delegate { onClose(); };
	}
}
