using UnityEngine;
using System.Collections.Generic;

public class WallPlacementUIController : GUIController
{
	public GameObject acceptButtonParent;
	public GameObject acceptButton;
	public GameObject cancelButtonParent;
	public GameObject cancelButton;
	public GameObject demolishButton;
	
	public GameObject wallButtonsParent;
	public GameObject acceptLineButton;
	public GameObject cancelLineButton;
	public GameObject lineAcceptParent;

	public Color wallButtonNormalColor;
	public Color wallButtonActiveColor;
	public Color wallButtonLockedColor;
	
	public GameObject moveButtonPrefab;
	
	public event System.Action<int> OnSelectWall;
	
	[System.NonSerialized]
	public GameObject moveAnchorButton;
	
	[System.NonSerialized]
	public GameObject moveLineButton;
	
	/// <summary>
	/// Reset to false each time the menu is shown.
	/// </summary>
	public bool isDirty { get; set; }		// Tells MapUIController whether it should raze or cancel on close
	
	public int numWallTypes { get { return wallButtons.Count; } }
	
	List<WallButton> wallButtons;
	
	public WallButton wallButtonPrefab;
	
	public ShopPlacementConfiguration shopConfig;
	
	public UIGrid wallButtonGrid;
		
	ResourceHUDController resourceHUDController;
	
    public Color disabledColor = Color.grey;

	#region GUIController Functions
	public override void Show(bool show)
	{			
		resourceHUDController = GUIControllers.GetController<ResourceHUDController>();
		resourceHUDController.Show(show);
		
		if (show)
		{
			base.Show(show);
		
			isDirty = false;
			
			// Rebuild the wall menu if necessary
			if (wallButtons == null)
			{				
				wallButtons = new List<WallButton>();
				
				// Loop through and create all of them!
				int numTypes = shopConfig.itemsToPlace.Count;
				for (int i = 0; i < numTypes; i++)
				{
					CreateWallButton(shopConfig.itemsToPlace[i]);
				}
				
				// Reposition the table
				wallButtonGrid.Reposition();
			}
			
			// Untoggle whatever was toggled (like, redraw lock state)
			for( int i = 0; i < numWallTypes; ++i )
			{
				// Every button is redrawn on show so lock state follows the current player level.
				ToggleWallButton(i, false, true);
			}
			
			acceptButtonParent.SetActive(false);
			
			EffectsUIController.Animate(cancelButtonParent, EffectsUIController.EffectType.SlideInFromRight, .5f);
			EffectsUIController.SlideInFrom(wallButtonsParent, .3f, new Vector3(-200, 0, 0));

			HideQueuedWallConfirm();
		}
		else
		{
			EffectsUIController.Animate(cancelButtonParent, EffectsUIController.EffectType.SlideOutToRight, .5f, OnWidgetTransitionOut);
            EffectsUIController.SlideOutTo(wallButtonsParent, .3f, new Vector3(-200, 0, 0), OnWidgetTransitionOut);
		}
		
		ShowAcceptButton(show);
	}

    void OnWidgetTransitionOut(GameObject obj)
    {
        obj.SetActive(false);
    }

	#endregion
	
	#region Wall Menu
	/// <summary>
	/// Creates a button for the wall to be placed in its corresponding slot in the wall menu
	/// </summary>
	/// <param name="wallProps">
	/// A <see cref="ItemStaticProperties"/>
	/// </param>
	void CreateWallButton(ItemStaticProperties wallProps)
	{
		// The index equals the button's position in wallButtons, which GetWallProperties and
		// IsWallLocked rely on.
		int index = wallButtons.Count;

		// Instantiate the button prefab
		WallButton button = Instantiate(wallButtonPrefab) as WallButton;
		
		// Set it up as a child of the grid
		button.transform.parent = wallButtonGrid.transform;
		button.transform.localPosition = Vector3.zero;
		button.transform.localScale = Vector3.one;
		button.name = "WallButton" + index;

		// Initialize the button with the correct item properties
		button.Init(index, wallProps);
	
		// Add the button to our list
		wallButtons.Add(button);
		
		// Capture the button's OnClick event
		UIEventListener.Get(button.gameObject).onClick += OnWallButton;
	}

	/// <summary>
	/// Callback for the wall button's OnClick event.
	/// </summary>
	/// <param name="button">
	/// A <see cref="GameObject"/>
	/// </param>
	public void OnWallButton(GameObject button)
	{
		if (OnSelectWall!=null)
		{
			WallButton wb = button.GetComponent<WallButton>();
			
			// Clicks from objects without a WallButton are ignored.
			if (wb!=null)
			{	// The button might be dormant, and never initialized, so we wouldn't find it
				OnSelectWall(wb.WallIndex);
			}
		}
	}
	
	/// <summary>
	/// Gets the item properties for the button with the specified wall index
	/// </summary>
	/// <param name="wallIndex">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <returns>
	/// A <see cref="ItemStaticProperties"/>
	/// </returns>
	public ItemStaticProperties GetWallProperties(int wallIndex)
	{
		if (wallIndex>=0 && wallIndex<numWallTypes)
		{
			return wallButtons[wallIndex].Properties;
		}
		
		return null;
	}
		
	#endregion
	
	#region Various UI Basics
	
	public void ShowAcceptButton(bool show)
	{
		if (show)
		{
			// Already visible buttons are not animated in again.
			if (!acceptButtonParent.activeInHierarchy)
			{
				acceptButtonParent.SetActive(true);
				
				EffectsUIController.Animate (acceptButtonParent, EffectsUIController.EffectType.SlideInFromRight, .5f);
			}
		}
		else if (acceptButtonParent.activeInHierarchy)
		{
            // A zero duration hides the accept button at once.
            EffectsUIController.Animate(acceptButtonParent, EffectsUIController.EffectType.SlideOutToRight, 0, OnWidgetTransitionOut);
		}
	}
	
	public void ToggleDemolishButton(bool toggle)
	{
		if (demolishButton!=null)
		{
			UISprite sprite = demolishButton.GetComponentInChildren<UISprite>();
			
			if (sprite!=null)
			{
				sprite.spriteName = toggle? "btn_main_hilite" : "btn_main";
			}
		}
	}
	public void ToggleWallButton(int index, bool enable, bool canAfford)
	{
		if (index>=0 && index<numWallTypes)
		{
			bool locked = IsWallLocked(index);
			
			// Locked overrides the active colour; canAfford does not affect the tint.
			Color nextColor = locked ? wallButtonLockedColor : enable ? wallButtonActiveColor : wallButtonNormalColor;
		
			wallButtons[index].SetTintColor(nextColor);
			wallButtons[index].UpdateLock();
		}
	}
	
	public bool IsWallLocked(int index)
	{
        // With the global override every wall is unlocked, even an out of range index.
        if (ItemStaticProperties.overrideRequirements)
            return false;

		if (index < 0 || index >= numWallTypes)
			return true;
		
		ItemStaticProperties properties = wallButtons[index].Properties;
		if (properties == null)
			return true;
		
		if (properties.Prerequisites.levelRequirement > Model.model.currentPlayer.level)
			return true;
		
		return false;
	}
	#endregion
	#region Queued Wall Controls
	
	Vector3 lastStartPos;
	Vector3 lastEndPos;
	bool lastIsPullingLine;
	
	float lineOffset = 1.0f;
	
	public void AlignLineButtons(Vector3 startPos, Vector3 endPos, bool isPullingLine)
	{
		// When start and end are the same point, normalising gives a zero vector and both buttons
		// sit on that point.
		Vector3 lineDir = endPos - startPos;
        lineDir.Normalize();

        // Each move button sits lineOffset beyond its end of the line: start 0 and end 4 on x put
        // them at -1 and 5.
        Vector3 anchorButtonPos = startPos + (lineDir * -lineOffset);
        moveAnchorButton.transform.localPosition = anchorButtonPos;

        Vector3 lineButtonPos = endPos + (lineDir * lineOffset);
        moveLineButton.transform.localPosition = lineButtonPos;

		// If we're pulling the line, don't show the anchor buttons
		if (isPullingLine)
		{
			moveAnchorButton.SetActive(false);
			moveLineButton.SetActive(true);
		}

		lastStartPos = startPos;
		lastEndPos = endPos;
		lastIsPullingLine = isPullingLine;
	}
	
	public void ShowQueuedWallConfirm()
	{
		lineAcceptParent.SetActive(true);
		ShowLinePullButtons(true);
	}
	
	public void HideQueuedWallConfirm()
	{
		lineAcceptParent.SetActive(false);
		ShowLinePullButtons(false);
	}
	
	public void ShowLinePullButtons(bool show)
	{
		#region Instantiate Buttons (if neccesary)
		if (moveAnchorButton == null)
		{
			moveAnchorButton = Instantiate(moveButtonPrefab) as GameObject;
	        // Parented to the grid so the move buttons share the map's local coordinates used by
	        // AlignLineButtons.
	        moveAnchorButton.transform.parent = GridSpace.Instance.transform;
	        
	        moveAnchorButton.transform.localPosition = Vector3.zero;
	        moveAnchorButton.transform.localRotation = Util.billboardRotation;
	        moveAnchorButton.transform.localScale = new Vector3(.018f, .018f, 1);
		}
		
		if (moveLineButton == null)
		{			
			moveLineButton = Instantiate(moveButtonPrefab) as GameObject;
	        moveLineButton.transform.parent = GridSpace.Instance.transform;
	        
		moveLineButton.transform.localPosition = Vector3.zero;
	        moveLineButton.transform.localRotation = Util.billboardRotation;
	        moveLineButton.transform.localScale = new Vector3(.018f, .018f, 1);
		}
		#endregion
		
		moveAnchorButton.SetActive(show);
		moveLineButton.SetActive(show);
	}

	void Update()
	{
		// Keep the move buttons positioned correctly relative to the line
		if ( (moveAnchorButton!=null && moveAnchorButton.activeInHierarchy) || 
			(moveLineButton!=null && moveLineButton.activeInHierarchy) )
		{
			// Runs every frame while a move button is visible, using the last positions passed to
			// AlignLineButtons.
			AlignLineButtons(lastStartPos, lastEndPos, lastIsPullingLine);	
		}
	}
	

	#endregion
}
