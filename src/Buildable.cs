/*
 * Tracks whether an item's construction is finished and, while it is not, runs a construction
 * contract through the shared SimpleContractInstanceHandler. StartBuilding loads the built flag
 * and contract from the item's serialized version, then either treats the item as built or
 * registers the contract with callbacks that move a progress bar and call FinishBuilding on
 * completion. FinishBuilding marks the item built, saves it, refreshes player resource caps (and
 * level and walls for the command center), fires stored finish subscribers once, and plays
 * completion effects. The built flag and contract are written back through
 * UpdateSerializedVersion.
 */
using System;
using UnityEngine;

public class Buildable : ItemInstanceComponent // just a behavior. Used for calling monobehavior functions on an the object which we only want when wee are
// building or upgrading e.g tick methods and stuff
{
	//	 this is a setup flag, which describes if the object is under construction (=false) orconstruction is finished and object is ready to use (true)
    bool hasBeenBuilt;
    /// <summary>
    /// Contract that times the construction; it is read from the serialized item in StartBuilding,
    /// or created there from the item's Cost when none is stored.
    /// </summary>
    public ContractInstance buildContract;

    /// <summary>
    /// Set on the first StartBuilding call so later calls do not register a second contract with
    /// the handler.
    /// </summary>
    bool isSetUpForBuilding;

    /// <summary>
    /// Subscribers added after the build is finished are called at once with the contract's
    /// modified time (now, for an item built without a contract) and never stored, so a late
    /// subscriber still gets exactly one call.
    /// </summary>
    public event System.Action<System.DateTime?> OnBuildContractFinished
	{
		add
		{
			if (hasBeenBuilt)
				value(FinishedAtGMT);
			else
				_OnBuildContractFinished += value;
		}
		
		remove
		{
			_OnBuildContractFinished -= value;
		}
	}
	private event System.Action<System.DateTime?> _OnBuildContractFinished;

	/// <summary>
	/// The time handed to the finish handlers: the contract's modified time, or now for an item built
	/// without a contract.
	/// </summary>
	private System.DateTime? FinishedAtGMT
	{
		get { return buildContract != null ? buildContract.modifiedAtGMT : System.DateTime.UtcNow; }
	}
	
    /// <summary>
    /// Saves the item's state unless it is temporary, then asks the contract handler to stop
    /// updating contracts tied to this behaviour, so no progress or completion callback reaches a
    /// destroyed object.
    /// </summary>
    public void OnDestroy()
    {
		if (!me.IsTemporaryItem)
		{
			SerializedItemInstance i = me.getSerializedVersion();
			me.updateSerializedVersion();
		}
		
		if (SimpleContractInstanceHandler.instance != null) 
			SimpleContractInstanceHandler.instance.stopContractFromMonobehaviour(this, false);		
    }
    #region base class methods
    protected override void Bootstrap(SerializedItemInstance serializedItem)
    {
    	StartBuilding();
    }

    protected override void FactoryReset(SerializedItemInstance serializedItem)
    {	
    }

    /// <summary>
    /// Persists the two pieces of state StartBuilding reads back: the contract and the built flag.
    /// </summary>
    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem)
    {	
    	serializedItem.buildingContract = buildContract;
        serializedItem.hasBeenBuilt = hasBeenBuilt;
    }
    #endregion
    
    /// <summary>
    /// Completion callback passed to the contract handler in StartBuilding; the steps run in order,
    /// so the built flag is set and saved before subscribers and effects see the finished item.
    /// </summary>
    public void FinishBuilding(System.DateTime? timeFinished, int numberOfTimesFinished = 0)
    {
		if (progressBar != null && progressBar.gameObject != null)  {
			Destroy(progressBar.gameObject);
		}
				
        hasBeenBuilt = true;

		if (buildContract != null) 
		{
			UpdateSerializedVersion(me.getSerializedVersion());
		}
		
		CheckForNewBadges();
		
		if (Model.model != null)
		{
			Model.model.currentPlayer.UpdateResourceCaps();
			
			// Finishing the command center also raises the player level and brings the perimeter
			// walls to its level.
			if (Model.hardcodedGUIDs.IsCommandCenter(me.Properties))
			{
				Model.model.currentPlayer.updatePlayerLevel();
				PerimeterWalls.SyncWallsToCommandCenterLevel();
			}
		}
			
		// Subscribers stored before completion are invoked once and then cleared; later
		// subscribers are called straight from the event's add accessor instead.
		if (_OnBuildContractFinished != null)
		{
			D.assert(timeFinished.HasValue);
			
			_OnBuildContractFinished(timeFinished);
			_OnBuildContractFinished = null;
		}
		
		if (me.effects != null)
		{
			me.effects.PlayConstruction(false);
			me.effects.PlayComplete();
			me.effects.PlayNotificationSound();
		}

		
		
		// Only an item that had a contract is logged as a finished build, saved again and
		// announced with an on-screen message.
		if (buildContract != null) {
			FlurryEvent.LogBuildComplete(me.Properties);
			me.updateSerializedVersion();
			ApocGUI.Notification(me.Properties.itemId.Name + " has finished building.", Color.green);
		}
    }
    #region progress tracking

    UI_ProgressBar progressBar;
    
    /// <summary>
    /// Fills the bar with the elapsed fraction and shows the remaining time, e.g. 30000 of 120000
    /// ms active gives 0.25 with 90000 ms left to format.
    /// </summary>
    void UpdateProgress(ContractInstance contract)
    {
        if (progressBar != null)
        {
			float progress = ((float)contract.millisecondsAcitve / (float)contract.millisecondsTotalToFinishContract);
			string displayString = Util.MsToHumanReadable(contract.millisecondsTotalToFinishContract - 
				contract.millisecondsAcitve, false);
			
			progressBar.Set(progress, displayString);
        }
    }

	/// <summary>
	/// Reattaches an existing progress bar to this object and restores its offset and billboard
	/// rotation; it expects progressBar to be set.
	/// </summary>
	public void Refresh()
	{
        progressBar.transform.parent = transform;
        progressBar.transform.localPosition = me.Properties.Buildable.ProgressBarOffset;
        progressBar.transform.localRotation = Util.billboardRotation;
	}

    /// <summary>
    /// Instantiates the definition's progress bar prefab under this object; the prefab must carry a
    /// UI_ProgressBar.
    /// </summary>
    void CreateProgressBar()
    {
        GameObject bar = (GameObject) Instantiate(me.Properties.Buildable.ProgressBarPrefab);
        bar.transform.parent = transform;
        bar.transform.localPosition = me.Properties.Buildable.ProgressBarOffset;
        bar.transform.localRotation = Util.billboardRotation;

        progressBar = bar.GetComponent<UI_ProgressBar>();
		D.assert(progressBar != null, "No progress bar MonoBehaviour on the progress bar prefab");
    } 
    #endregion

    public void StartBuilding(ContractInstance.Type type = ContractInstance.Type.CONSTRUCTION)
    {
    	
    	// A repeated call does not reread state; it only invokes any stored finish subscribers
    	// with FinishedAtGMT and returns.
    	if (isSetUpForBuilding)
    	{
			ContractSpam.Log(string.Format("We've already set up {0} for building.", me.Properties.itemId.Name));
    		
			//call the callback method, cuz otherwise it's not called
			if (_OnBuildContractFinished != null)
				_OnBuildContractFinished(FinishedAtGMT);
			
    		return;
    	}
    		
    	isSetUpForBuilding = true;
    	
        SerializedItemInstance itemInstance = me.getSerializedVersion();

        hasBeenBuilt = itemInstance.hasBeenBuilt;
        this.buildContract = itemInstance.buildingContract;

        if (this.hasBeenBuilt)
		{
			ContractSpam.Log(string.Format("Tried to start building {0}, but it's already been built. Usually valid.", me.Properties.itemId.Name));
        }
		else if (this.buildContract != null && this.buildContract.isFinished()) 
		{
			Warning.Log(string.Format("Tried to start building {0}, but it's already been built. May not be valid. " +
				"Look into this.", me.Properties.itemId.Name));
			
			this.hasBeenBuilt = true;
		}
    			
		if (hasBeenBuilt) {
		
			me.updateSerializedVersion(); //done just so the building state is saved over server (can happen at the client now too)
			
			if (_OnBuildContractFinished != null)
				_OnBuildContractFinished(FinishedAtGMT);
			
			return;
		}
		

		#region start new contract
        if (this.buildContract == null) {
	        this.buildContract = new ContractInstance(me.Properties.Cost);
			this.buildContract.modifiedAtGMT = System.DateTime.UtcNow; 		
		}



		// A contract with zero total time shows a full bar and returns here, before effects,
		// contract type and handler registration, so nothing below runs for such an item.
		if (progressBar == null && me.Properties.Buildable.ProgressBarPrefab != null)
		{
			CreateProgressBar();
			
			if (buildContract.millisecondsTotalToFinishContract == 0) 
			{
				progressBar.Set(1f, string.Empty);
				Error.Log("Item has no ms to finish contract: " + me.Properties.itemId.Name);
				return;
			}
			
			UpdateProgress(buildContract);
		}
				
		if (me.effects != null)
		{
			me.effects.PlayConstruction(true);
		}
		
		this.buildContract.type = type;
		this.buildContract.name = me.Properties.itemId.Name;
		
		Spam.Log("Starting a new contract instance from StartBuilding");
		// The handler drives the contract: it reports progress through UpdateProgress and calls
		// FinishBuilding when the contract completes, passing the modified time and a count.
		SimpleContractInstanceHandler.ContractUpdateConfig config = 
					new SimpleContractInstanceHandler.ContractUpdateConfig();
				config.callContractUpdate= true;
				config.contractInstance= this.buildContract;
				config.relatedMonobehaviour= this;
				config.UpdatePercentageProgressHandler=
					delegate(ContractInstance contract)
					{
						this.UpdateProgress(contract);
					};
				
				config.OnContractComplete= delegate(DateTime? modifiedAt, int args)
					{
						FinishBuilding(modifiedAt, args);
					};
				config.canOnlyCompleteOneContractAtATime= true;
		
		SimpleContractInstanceHandler.instance.startToUpdateProgress(config);
		#endregion    	
		
        me.updateSerializedVersion();
        
    }

    public bool IsUnderConstruction()
    {
        return !hasBeenBuilt;
    }
    
    
    /// <summary>
    /// Runs only after the tutorial; for every unit definition that lists this item's definition
    /// among its required items, badges this item, the unit and the unit's tags. The break stops
    /// scanning that unit's list after a match, while the outer loop goes on to other units.
    /// </summary>
    void CheckForNewBadges()
    {
    	if (!MissionSystem.isTutorialComplete) 
			return;

		for (int i=0,n=Model.listOfStaticProperties.Count;i<n;i++)
		{	
			ItemStaticProperties prop = Model.listOfStaticProperties[i];
			if (Util.HasTag(prop.itemTags, ItemTags.Unit))
			{
				if (prop.Prerequisites.itemsMustExist != null && prop.Prerequisites.itemsMustExist.Count > 0) 
				{
					foreach(ItemStaticProperties itemNeeded in prop.Prerequisites.itemsMustExist)
					{
						if (itemNeeded.itemId.DefinitionID == me.Properties.itemId.DefinitionID) {
							me.ToggleBadge(true);
							
							BadgeManager.ToggleItemBadge(me.Properties, true);
							BadgeManager.ToggleItemBadge(prop, true);
							BadgeManager.ToggleItemTagBadge(prop.itemTags, true);
							break;
						}
					}
				}
			}
		}
    } 
}

/// <summary>
/// Per-definition build settings; ProgressBarPrefab and ProgressBarOffset are what
/// CreateProgressBar and Refresh use to place the bar.
/// </summary>
[Serializable]
public class BuildableStaticProperties
{
    [BalancedCondition]
    public bool IsBuildable;
    public GameObject ProgressBarPrefab;
    public Vector3 ProgressBarOffset;

    [Balanced("Repair")]
    public int scrapRepairCost = 10;
}
