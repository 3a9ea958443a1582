using UnityEngine;

public class PlacementController : GUIController
{
	public UIBasicButton acceptButton;
	public UIBasicButton cancelButton;
	public UIBasicButton mirrorButton;
	
	bool acceptShown;	// Can't use IsShown because this might get called when hidden,
						// but if we should be showing it we'll have to re-vivify it later.
	
	public override void Show( bool show )
	{
		gameObject.SetActive( show );
		
		if( show )
		{
			// Reapply the remembered accept state, because ShowAcceptButton may have been called
			// while this panel was hidden.
			ShowAcceptButton( acceptShown );
			
			cancelButton.gameObject.SetActive( true );
		}
	}
	
	public void ShowAcceptButton( bool show )
	{
		// Record the state even when hidden, so that Show(true) can restore it later.
		acceptShown = show;
		acceptButton.EnableInteraction( show );
	}
}
