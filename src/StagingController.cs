/*
 * Runs the staging screen shown before units are deployed. It builds one StagingSlider for each
 * deployable unit type, shares one capacity budget across them, and runs the spy
 * rover/drone/satellite menu and its deploy confirmation panel. Init builds the sliders through
 * ReloadSliders. Each slider change calls UpdateSlider, which recomputes every slider's limit and
 * adds or removes queued units in UnitDeployManager to match. Slide animations raise flags that
 * make isAnimating true, and slider updates are ignored until their completion callbacks clear
 * those flags. Spy picks, confirm and cancel are reported through the public System.Action fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class StagingController : GUIController
{
	public UILabel playerNameLabel;
	public Renderer fbPortrait;
	public Shader fbShader;
	public GameObject spawnSliderAnchor;
	public GameObject menuOptionPrefab;
	
	public MenuOptionsGroup spyOptions;
	public GameObject menuButtonsParent;

	//spy mode controls
	public UIBasicButton backButton;
	public UIBasicButton	spyButton;
	public UIBasicButton	attackButton;

	[System.Serializable]
	public class SpyButtonData
	{
		public GameObject button;
		public UILabel label;
		public GameObject buyMeIcon;
	}

	public enum SpyType
	{
		None = -1,
		Rover = 0,
		Drone,
		Satellite,
	}

	/// <summary>
	/// Indexed by SpyType value: element 0 is the rover, 1 the drone and 2 the satellite. Init and
	/// UpdateSpyCount both rely on this order.
	/// </summary>
	public SpyButtonData[]	spyButtons;

	public GameObject deployConfirmParent;
	public UIBasicButton deployAcceptButton;
	public UIBasicButton deployCancelButton;
	public UILabel deployConfirmLabel;
	public UILabel deployConfirmTitle;

	public System.Action OnDeployConfirm;
	public System.Action OnDeployCancel;

	public GameObject spawnSliderPrefab;
	public GameObject spawnSliderParent;

	public UISlider unitCapacitySlider;
	
	[HideInInspector]
	public List<StagingSlider>	spawnSliders = new List<StagingSlider>();
	/// <summary>
	/// Maps each live slider to the unit properties it controls, so UpdateSlider can tell which
	/// unit type to add or remove. It is filled in AddSpawnSlider and emptied in ClearSliders.
	/// </summary>
	private Dictionary<StagingSlider, ItemStaticProperties> sliderToUnitLookup = new Dictionary<StagingSlider, ItemStaticProperties>();

	public System.Action OnSpyRoverButton;
	public System.Action OnSpyDroneButton;
	public System.Action OnSpySatelliteButton;

	/// <summary>
	/// Guards the one-time registration of the spy buttons, because Init can run more than once.
	/// </summary>
	private bool isInitialized = false;
	
	private bool isInSpyMode = false;
	private bool isShelfSliding = false;
	private bool isMenuButtonSliding = false;

	[HideInInspector]
	public SpyType selectedSpyType = SpyType.None;

	public bool isSelectingSpy { get { return isInSpyMode; } }

	private Player player { get { return Model.modelIsAvailable ? Model.model.currentPlayer : null; }}


	/// <summary>
	/// The shelf slides in and the spy options fold instantly whether the screen is being shown or
	/// hidden. The staging hint is cleared only when hiding. The resource HUD is hidden in both
	/// cases.
	/// </summary>
	public override void Show(bool show )
	{
		base.Show(show);
		
		ShowSliderShelf(true);

		FoldSpyOptionsInstantly();
		
		if(!show)
		{
			ShowStagingHint(false);
		}
		
		backButton.gameObject.SetActive(true);
		
		GUIControllers.GetController<ResourceHUDController>().Show(false);
		
		CameraControl.AllowDrag = true;
		
	}

	public void Init()
	{
		UnitDeployManager.instance.Init();

		// Sliders are rebuilt on every Init, but the spy buttons below are added only on the first
		// call.
		ReloadSliders();
		
		if (!isInitialized) {
			isInitialized = true;
			spyOptions.InitMenuButton("Spy", null);
			spyOptions.AddButton(spyButtons[0].button, OnSpyOptionRover);
			spyOptions.AddButton(spyButtons[1].button, OnSpyOptionDrone);
			spyOptions.AddButton(spyButtons[2].button, OnSpyOptionSatellite);
		}
	
		spyOptions.Init();
		
		spyOptions.customRootPos = new Vector3(0.0f, -300.0f, 0.0f);
		
		deployConfirmParent.SetActive(false);
	}


	public void SetPlayerName(string playerName)
	{
		playerNameLabel.text = "[ffbb00]spying on:[-]\n" + playerName;
	}

	public void SetPictureUrl(string pictureUrl)
	{
		if (fbPortrait == null) {
			return;
		}
		
		// If no texture is available, the renderer is disabled and its shared material is
		// destroyed. Otherwise a DontSave material using fbShader is created once and then reused,
		// with only its texture swapped.
		Texture2D newTexture = PictureUrlManager.GetInstance().getTextureForUrl(pictureUrl);
		
		if (newTexture == null) {
			fbPortrait.enabled = false;

			if (fbPortrait.sharedMaterial != null) {
				Destroy(fbPortrait.sharedMaterial);
				fbPortrait.sharedMaterial = null;
			}

			return;
		} else {
			fbPortrait.enabled = true;
		}

		if (fbPortrait.sharedMaterial == null) {
			Material newMaterial = new Material(fbShader);
			newMaterial.hideFlags = HideFlags.DontSave;
			fbPortrait.sharedMaterial = newMaterial;
		}

		fbPortrait.sharedMaterial.mainTexture = newTexture;
	}

	void ClearSliders()
	{
		foreach (var slider in spawnSliders) {
			// DestroyImmediate removes the sliders now rather than at frame end, so the grid
			// reposition that follows in ReloadSliders lays out only the new sliders.
			DestroyImmediate(slider.gameObject);
		}
		
		spawnSliders.Clear();
		sliderToUnitLookup.Clear();
		// Clearing the deploy queue keeps UnitDeployManager in step with the new sliders, which
		// all start at zero.
		UnitDeployManager.instance.DespawnAllQueuedTroops();
	}

	void RefreshSliders ()
    {
		spawnSliderParent.GetComponent<UIGrid>().Reposition();
		
		int numUnits;
		GetSelectedUnitCount(out numUnits);
		UpdateSliderLimits(numUnits);
	}

	void AddSpawnSlider(ItemStaticProperties props)
	{
		GameObject sliderObject = Object.Instantiate(spawnSliderPrefab) as GameObject;
		sliderObject.transform.parent = spawnSliderParent.transform;
		sliderObject.transform.localPosition = Vector3.zero;
		sliderObject.transform.localScale = spawnSliderPrefab.transform.localScale;
		StagingSlider sliderController = sliderObject.GetComponent<StagingSlider>();
		sliderController.Init(this, props, UnitDeployManager.instance.CapacityUnitsOfType(props));
		spawnSliders.Add(sliderController);
		sliderToUnitLookup.Add(sliderController, props);
	}

	public void EnableSliders(bool enable)
	{
		foreach (var slider in spawnSliders) {
			slider.EnableInteraction(enable);
		}
	}

	public void UpdateSlider(StagingSlider slider)
	{
		// Slider input that arrives during a shelf or menu slide is dropped without changing the
		// queue.
		if(isAnimating)
		{
			return;
		}

		GridSpace.Instance.CheckSpawnPointValidity();	// fixes bug with target retaining validity state after targeting window has closed
		
		int totalCount;
		var allSelected = GetSelectedUnitCount(out totalCount);

		if (allSelected) {
			 FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.STAGING_AllUnitsSelected, null);
		}

		UpdateSliderLimits(totalCount);

		ItemStaticProperties props;
		if (!sliderToUnitLookup.TryGetValue(slider, out props)) {
			Debug.Log("ERROR! Slider is trying to update, but we don't know which slider.");
			return;
		}

		// Brings the manager's queue in line with the slider by adding or removing only the
		// difference. For example, 2 queued units and a slider at 5 adds 3.
		int numUnits = UnitDeployManager.instance.NumUnitsOfType(props);
		if (numUnits < slider.CurrentCount) {
			UnitDeployManager.instance.AddUnitsOfType(props, slider.CurrentCount - numUnits);
		}
		else if (numUnits > slider.CurrentCount) {
			UnitDeployManager.instance.RemoveUnitsOfType(props, numUnits - slider.CurrentCount);
		}
	}

	public void ReloadSliders ()
	{
	    ClearSliders();
	   
		var playerProps = Model.listOfStaticProperties;

		foreach (var props in playerProps) {
			// A slider is made only for items tagged GroundTroop, Vehicle or Aircraft, and only
			// when the deploy manager reports a capacity above zero for them.
			if (Util.HasTag(props.itemTags, ItemTags.GroundTroop) || Util.HasTag(props.itemTags, ItemTags.Vehicle) || Util.HasTag(props.itemTags, ItemTags.Aircraft)) {
				if (UnitDeployManager.instance.CapacityUnitsOfType(props) > 0) {
					AddSpawnSlider(props);
				}
			}
		}
		
		RefreshSliders();
	}

	private void UpdateSliderLimits(int currentCount)
	{
		// Every slider gets a limit equal to its current count plus as many more units as the
		// remaining budget can pay for. For example, with maxStaging 20 and 14 used, 6 slots
		// remain, so a slider at 3 with a cost of 2 slots gets a limit of 3 + 6/2 = 6. The
		// capacity bar then shows 14/20 = 0.7.
		int maxCount = player.maxStaging;
		int remainingCount = maxCount - currentCount;
		
		foreach (var slider in spawnSliders) {
			int costPerUnit = slider.ItemProperties.Cost.stagingSlots;
			int newLimit = slider.CurrentCount + Mathf.FloorToInt((float) remainingCount / costPerUnit);
			slider.SetLimit(newLimit);
		}

		unitCapacitySlider.sliderValue = (float) currentCount / player.maxStaging;
	}

	/// <summary>
	/// totalCount adds up each slider's count times its staging-slot cost. The method returns true
	/// only when no slider's weighted count is below that unit's capacity and the total is above
	/// zero, so no sliders, or all sliders at zero, gives false.
	/// </summary>
	public bool GetSelectedUnitCount(out int totalCount)
	{
		totalCount = 0;
		bool allSelected = true;
		
		foreach (var slider in spawnSliders) {
			int numUnits = slider.CurrentCount * slider.ItemProperties.Cost.stagingSlots;
			totalCount += numUnits;
			if (numUnits < UnitDeployManager.instance.CapacityUnitsOfType(slider.ItemProperties)) {
				allSelected = false;
			}
		}

		if (totalCount <= 0) {
			allSelected = false;
		}
		
		return allSelected;
	}


	// Deploy Menu Buttons
	private void OnSpyOptionRover(UIBasicButton button)
	{
		if(OnSpyRoverButton != null)
		{
			OnSpyRoverButton();
		}
	}
	private void OnSpyOptionDrone(UIBasicButton button)
	{
		if(OnSpyDroneButton != null)
		{
			OnSpyDroneButton();
		}
	}
	private void OnSpyOptionSatellite(UIBasicButton button)
	{
		if(OnSpySatelliteButton != null)
		{
			OnSpySatelliteButton();
		}
	}
	
	/// <summary>
	/// Entering spy mode hides the slider shelf, queued troops and spawn point, and shows the spy
	/// options with fresh counts. Leaving spy mode despawns and rebuilds the sliders so they
	/// restart from zero. In both cases the confirm panel closes, the spy selection is cleared and
	/// the ground target returns to the spawn position.
	/// </summary>
	public void ToggleSpyModeOld(bool spyMode)
	{
		isInSpyMode = spyMode;

		if (spyMode) {
			spyOptions.Unfold(false);
			UpdateSpyCount();
			ShowSliderShelf(false);
			
			UnitDeployManager.instance.ShowQueuedTroops(false);
			GridSpace.Instance.ShowSpawnPoint(false);
		} else {
			spyOptions.Fold(false);
			//to bring back the unit button counts
			UnitDeployManager.instance.DespawnAllQueuedTroops();
			ReloadSliders();
			ShowSliderShelf(true);
			UnitDeployManager.instance.ShowQueuedTroops(true);
			GridSpace.Instance.HideClickTarget();			
		}
		
		ShowDeployConfirm(false);
		SelectSpyType(SpyType.None);
		GridSpace.Instance.SetGroundTarget(GridSpace.Instance.SpawnPos);
	}
	
	public void ToggleDeployAcceptButton(bool toggle)
	{
		// Enables or disables the first UIBasicButton found under the confirm panel, according to
		// whether the spawn point is valid.
		UIBasicButton deployAccept = deployConfirmParent.gameObject.GetComponentInChildren<UIBasicButton>();
		if(deployAccept != null)
		{
			deployAccept.EnableInteraction(toggle);
		}
		
	}

	/// <summary>
	/// True while either slide animation is running. Each flag is set when its slide starts and
	/// cleared only by its completion callback.
	/// </summary>
	public bool isAnimating { get { return isShelfSliding || isMenuButtonSliding; }}
	
	public void ShowSliderShelf(bool show)
	{
		if( show )
		{
			isShelfSliding = true;
			// Both directions use the same 0.3 offset of -365 on x, so the shelf moves
			// horizontally between its laid-out position and off to the left.
			EffectsUIController.SlideInFrom(spawnSliderAnchor, 0.3f, new Vector3(-365.0f, 0.0f, 0.0f), OnSlideShelfComplete);
		}
		else if( ! show )
		{
			isShelfSliding = true;
			EffectsUIController.SlideOutTo(spawnSliderAnchor, 0.3f, new Vector3(-365.0f, 0.0f, 0.0f), OnSlideShelfComplete);
		}
	}
	private void OnSlideShelfComplete(GameObject obj)
	{
		isShelfSliding = false;
	}
	
	public void ShowMenuButtons(bool show)
	{
		if (show) {
			isMenuButtonSliding = true;
			EffectsUIController.Animate(menuButtonsParent.gameObject, EffectsUIController.EffectType.SlideInFromRight, 0.3f, OnShowMenuButtonsComplete);
		} else if (show == false) {
			isMenuButtonSliding = true;
			EffectsUIController.Animate(menuButtonsParent.gameObject, EffectsUIController.EffectType.SlideOutToRight, 0.5f, OnShowMenuButtonsComplete);
		}
	}
	private void OnShowMenuButtonsComplete(GameObject obj)
	{
		isMenuButtonSliding = false;
	}

	public void ShowDeployConfirm(bool show, string confirmText = "", string confirmTitle = "")
	{
		if (show) {
			FoldSpyOptions();
			
			ShowMenuButtons(false);
			
			ShowStagingHint(false);
			
			deployConfirmParent.SetActive(show);
			deployConfirmLabel.text = confirmText;
			deployConfirmTitle.text = confirmTitle;
			
			ToggleDeployAcceptButton(GridSpace.Instance.IsSpawnValid);
			
			// The accept and cancel handlers are attached only once the slide-in completes.
			EffectsUIController.SlideInFrom(deployConfirmParent, 0.3f, new Vector3(0.0f, -600.0f, 0.0f), (GameObject obj) => {
				deployAcceptButton.Clicked = OnDeployAcceptButton;	
				deployCancelButton.Clicked = OnDeployCancelButton;
			});

			deployCancelButton.gameObject.SetActive(true);
			
		} else if (deployConfirmParent.activeInHierarchy) {
			EffectsUIController.SlideOutTo(deployConfirmParent, 0.3f, new Vector3(0.0f, -600.0f, 0.0f), OnDeployConfirmSlideOut);
		}
	}
	
	private void OnDeployConfirmSlideOut(GameObject obj)
	{
		deployConfirmParent.SetActive(false);
	}
	
	private void OnDeployAcceptButton(UIBasicButton button)
	{
		if (OnDeployConfirm != null) {
			OnDeployConfirm();
		}
	}
	
	private void OnDeployCancelButton(UIBasicButton button)
	{
		if (OnDeployCancel != null) {
			OnDeployCancel();
		}
	}

	/// <summary>
	/// Only the show case does anything: it posts hintText as a white notification. The duration
	/// argument is not read.
	/// </summary>
	public void ShowStagingHint(bool show, string hintText = "", float duration = 12.0f)
	{
		if(show)
	    {
			ApocGUI.Notification(hintText, Color.white);
        }
    }


	public void UpdateSpyCount()
	{
		// Loops over indices 0 to 2, since Satellite is 2. Each spy button shows its available
		// count, or its buy icon when the count is zero.
		for( int i = 0; i < (int)SpyType.Satellite + 1; i++ )
		{
			SpyButtonData sb = spyButtons[i];
			int count = GetSpyCount( (SpyType) i );
			
			// the expected behavior is if the player has units, display those,
			// otherwise, show the flower icon
			if(count > 0) 
			{
				sb.label.text = count.ToString();
				sb.label.gameObject.SetActive(true);
				sb.buyMeIcon.SetActive(false);
			}
			else
			{
				sb.label.gameObject.SetActive(false);
				sb.buyMeIcon.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Returns null for SpyType.None.
	/// </summary>
	public static ItemStaticProperties GetSpyProperties( SpyType spyType )
	{
		ItemStaticProperties spyProperty = null;
		
		switch( spyType )
		{
			case SpyType.Rover:
				spyProperty = Model.hardcodedGUIDs.getSpyRoverProperty();
				break;
			case SpyType.Drone:
				spyProperty = Model.hardcodedGUIDs.getSpyDroneProperty();
				break;
			case SpyType.Satellite:
				spyProperty = Model.hardcodedGUIDs.getSpySatelliteProperty();
				break;
		}
		
		return spyProperty;
	}
	
	public int GetSpyCount( SpyType spyType )
	{
		return player.GetAvailableUnitCount( GetSpyProperties(spyType) );
	}
	
	public void SelectSpyType( SpyType type )
	{
		selectedSpyType = type;

		if( selectedSpyType != SpyType.None )
		{
			ShowSliderShelf(false);
			ShowMenuButtons(false);
			// The confirm text is built from the chosen spy unit's item name, and the camera is
			// then pointed at the spawn position.
			ShowDeployConfirm(true, "Deploy a " + GetSpyProperties(selectedSpyType).itemId.Name + "?", "spy");

			ToggleDeployAcceptButton(GridSpace.Instance.IsSpawnValid);
			CameraControl.Instance.LookAtPosition(GridSpace.Instance.SpawnPos, 2.0f);
		}
		else
		{
			ShowDeployConfirm(false);
		}
	}

	public void FoldSpyOptions()
	{
		spyOptions.Fold(false);
	}

	public void FoldSpyOptionsInstantly()
	{
		spyOptions.Fold(true);
	}
}
