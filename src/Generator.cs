using UnityEngine;

/// <summary>
/// Item component that fills a scrap or oil store on a repeating contract, including time that
/// passed while the game was closed, and empties it into the player when collected.
/// </summary>
public class Generator : ItemInstanceComponent {
    private CollectIcon collectIcon;
    public ContractInstance generationContract;
    private bool isBeingDestroyed;
    public event System.Action<int> OnStoredChanged;

    private ResourceHUDController resourceHUD;

    private Player player {
        get {
            return Model.modelIsAvailable ? Model.model.currentPlayer : null;
        }
    }

    /// <summary>
    /// Called after an item receives a build contract to become fully built.
    /// </summary>
    private void OnBuildContractFinished(System.DateTime? timeFinished) {
        if (me.buildable != null) {
            // We don't want to get called twice, and now the item is finished building.
            me.buildable.OnBuildContractFinished -= OnBuildContractFinished;
        }

        // The contract is rebuilt from the static properties and stored on the serialized item
        // first, so this field and the saved copy are the same object from here on.
        me.getSerializedVersion().generatorContract = new ContractInstance(me.Properties.Generator.toGenerate);
        generationContract = me.getSerializedVersion().generatorContract;
        D.assert(timeFinished != null, "timeFinished != null");
        // Generation counts from the moment building finished, not from now, so time spent offline
        // after completion still produces resources.
        generationContract.modifiedAtGMT = timeFinished.Value;
        FirstTimeSimulate();
        startContract();
    }

    /// <summary>
    /// Catches up on generation from modifiedAtGMT to now, or only up to timeDisabled when the item
    /// needs repair, so a broken generator earns nothing for its downtime.
    /// </summary>
    private void FirstTimeSimulate() {
        System.DateTime? startDateTime;
        if (me.NeedsRepair) {
            startDateTime = Util.ServerTimestampToDateTime(me.getSerializedVersion().timeDisabled);
        } else {
            startDateTime = System.DateTime.UtcNow;
        }

        // Simulate to get an idea of how many things have been generated.
        SimpleContractInstanceHandler.ContractUpdateConfig config = new SimpleContractInstanceHandler.ContractUpdateConfig();
        config.contractInstance = generationContract;

        // The return value is how many whole rounds fit into the elapsed time; zero means no
        // partial round is paid out.
        int numberOfTimesFinished = SimpleContractInstanceHandler.SimulateContract(config, startDateTime.Value);

        if (numberOfTimesFinished > 0) {
            GenerateAndStoreResources(numberOfTimesFinished);
        }

        // Progress is reset to now after the catch-up so those same rounds are not counted again
        // on the next simulation.
        generationContract.modifiedAtGMT = System.DateTime.UtcNow;
        me.updateSerializedVersion();
    }

    public void OnDestroy() {
        me.OnNeedsRepair -= OnNeedsRepair;
        me.OnRepaired -= OnRepaired;
        // Set before anything else so a completion callback that fires during teardown returns
        // early instead of starting a new contract.
        isBeingDestroyed = true;
        if (!me.IsTemporaryItem) {
            // Update the time we became defunct.
            me.getSerializedVersion();
            me.updateSerializedVersion();
        }

        if (me.buildable != null) {
            // We don't want to get called twice, and now the item is finished building.
            me.buildable.OnBuildContractFinished -= OnBuildContractFinished;
        }

        // The handler singleton can already be gone when the scene unloads, so it is checked
        // before the contract is unregistered.
        if (SimpleContractInstanceHandler.instance != null) {
            SimpleContractInstanceHandler.instance.stopContractFromMonobehaviour(this);
        }
    }

    /// <summary>
    /// Restarts generation after the contract finished.
    /// </summary>
    private void startGenerationAgain(System.DateTime? timeFinished = null, int numberOfTimesFinished = 0) {
        if (!Model.modelIsAvailable) {
            return;
        } else if (isBeingDestroyed) {
            Warning.Log("Almost restarted generation while destroying an item");
            return;
        }

        // Guards against startContract and this callback calling each other without end within one
        // frame.
        LimitPerFrameUsage.nameToLimiterMap["StartContract"].inifiteRecursionCheck(900);

        // Check for something that's probably a bug.
        if (numberOfTimesFinished > 100000000) {
            ContractSpam.Log("A lot of stuff going on.  May want to investiage, or perhaps there was just a long lull");
            FlurryEvent.LogSoftError("lots_of_contracts_completed", "num_times_finished=" + numberOfTimesFinished);
        }

        ContractSpam.Log("number of times generator finished; " + numberOfTimesFinished + " contract: " + generationContract + " stored: " + generationContract.stored);

        // This must happen before the status reset below, because the payout uses the rounds just
        // finished.
        GenerateAndStoreResources(numberOfTimesFinished);

        if (generationContract.isFinished()) {
            // Simulting the contract set this to Finished, since it was clearly finished while we were gone.
            // Manually set it to Not Started again so that we will start another round and not just turn on and off the production effects non-stop.
            generationContract.status = ContractInstance.ContractUpdateStatus.NOT_STARTED;
        }
        startContract();
    }

    private void startContract() {
        SimpleContractInstanceHandler.ContractUpdateConfig config = new SimpleContractInstanceHandler.ContractUpdateConfig();
        config.contractInstance = generationContract;
        config.relatedMonobehaviour = this;
        // Each completion runs startGenerationAgain, which starts a new contract, so generation
        // keeps looping until the item is destroyed.
        config.OnContractComplete = startGenerationAgain;

        // Save the new info about how much progress has been made.
        me.updateSerializedVersion();

        SimpleContractInstanceHandler.instance.startToUpdateProgress(config);
    }

    /// <summary>
    /// Adds amount times rounds to the store, capped at capacity. Scrap wins if the contract has
    /// both. Example: scrap 10, 3 rounds, stored 95, capacity 100 gives stored 100.
    /// </summary>
    private void GenerateAndStoreResources(int numberOfThingsGenerated) {
        if (numberOfThingsGenerated > 0) {
            ContractStaticProperties generationContract = me.EquippedProperties.GeneratorContract;

            // -1 marks "no resource found"; with neither scrap nor oil set, nothing is stored and
            // no icon is shown.
            int amountToGenerate = -1;
            int capacity = -1;

            int scrap = generationContract.scrap;
            if (scrap > 0) {
                amountToGenerate = scrap;
                capacity = me.Properties.Generator.scrapCapacity;
            } else {
                int oil = generationContract.oil;
                if (oil > 0) {
                    amountToGenerate = oil;
                    capacity = me.Properties.Generator.oilCapacity;
                }
            }

            // Right now energy production is not specified with a contract, so don't do anything for energy.

            if (amountToGenerate > 0) {
                // A full store neither changes nor plays production, but the collect icon is still
                // shown below.
                if (this.generationContract.stored < capacity) {
                    // Assume this happens on the main thread
                    this.generationContract.stored = Mathf.Min(this.generationContract.stored + (amountToGenerate * numberOfThingsGenerated), capacity);

                    if (OnStoredChanged != null) {
                        OnStoredChanged(this.generationContract.stored);
                    }

                    me.effects.PlayProduction();
                }
                ShowCollectIcon();
            }
        }
    }

    /// <summary>
    /// Moves the whole store into the player's scrap or oil; an empty store does nothing.
    /// </summary>
    public void CollectResources() {
        if (resourceHUD == null) {
            resourceHUD = GUIControllers.GetController<ResourceHUDController>();
        }

        if (generationContract.stored > 0) {
            if (me.EquippedProperties.GeneratorContract.scrap > 0) {
                Model.model.currentPlayer.scrap += generationContract.stored;

                resourceHUD.BounceScrap();
                FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_CollectScrap);
            } else if (me.EquippedProperties.GeneratorContract.oil > 0) {
                Model.model.currentPlayer.oil += generationContract.stored;

                resourceHUD.BounceOil();
                FlurryEvent.LogButtonPress(FlurryEvent.ButtonEvent.HOME_CollectOil);
            }

            me.effects.PlayCollect();
            // The collect effect gets a short delay before production effects start again.
            SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(() => { me.effects.PlayProduction(); }, 5);

            HideCollectIcon();
            // The store is cleared last, after the amount has been added and the icon hidden.
            generationContract.stored = 0;
        }
    }

    private void PlayLootEffect(int lootAmount, LootEffect.LootType lootType) {
        if (EffectsUIController.Instance != null) {
            EffectsUIController.Instance.SpawnLootEffect(me.GetHitboxCenter(), lootAmount, lootType, LootEffect.AnimType.Eject);
        }
    }

    private void ShowCollectIcon() {
        if (collectIcon == null) {
            collectIcon = Instantiate(GridSpace.Instance.collectIconPrefab) as CollectIcon;
            collectIcon.AttachTo(me);
            collectIcon.lootEffect.gameObject.SetActive(false);
        }

        // Notify is skipped while the loot effect is still showing from a previous collect.
        if (!collectIcon.lootEffect.gameObject.activeInHierarchy) {
            collectIcon.Notify();
        }
    }

    private void HideCollectIcon() {
        if (collectIcon != null) {
            collectIcon.Collect();
        }
    }

    public void ForceGenerateResources() {
        GenerateAndStoreResources(1);
    }

    /// <summary>
    /// Loads the saved store and progress; the contract itself is started a short time later, once
    /// cached properties are ready.
    /// </summary>
    protected override void Bootstrap(SerializedItemInstance serializedItem) {
        me.OnNeedsRepair += OnNeedsRepair;

        if (serializedItem != null) {
            // The properties saved take precedence because they are from a previous play session and could 
            //  only hae been different if the rules change in the middle of a game, which we don't want to support
            ContractInstance localStuffToGenerate = new ContractInstance(me.Properties.Generator.toGenerate);
            // Without a saved generator contract the field stays null, and the callback below
            // chooses between waiting for the build or starting fresh.
            if (serializedItem.generatorContract != null) {
                // We are copying over rasource info, not contract info, so make sure not to copy over static properties.
                localStuffToGenerate.modifiedAtGMT = serializedItem.generatorContract.modifiedAtGMT;
                localStuffToGenerate.millisecondsAcitve = serializedItem.generatorContract.millisecondsAcitve;
                localStuffToGenerate.millisecondsTotalToFinishContract = serializedItem.generatorContract.millisecondsTotalToFinishContract;
                // Marked STARTED so the simulation treats the saved progress as a round that was
                // already running.
                localStuffToGenerate.status = ContractInstance.ContractUpdateStatus.STARTED;
                localStuffToGenerate.stored = serializedItem.generatorContract.stored;
                me.getSerializedVersion().generatorContract = localStuffToGenerate;
            }
            generationContract = me.getSerializedVersion().generatorContract;
        }

        // Wait for te cached properties to be sorted out before starting contracts, since starting a contract fires events.
        SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(() => {
            // Unity's overloaded null check also catches a component destroyed during the wait.
            if (me == null) {
                // It's possible that it got totally destroyed while we were waiting a moment
                return;
            }

            if (generationContract != null) {
                FirstTimeSimulate();
                if (!me.NeedsRepair) {
                    startContract();
                } else {
                    me.OnRepaired += OnRepaired;
                }
            } else if (me.buildable != null) {
                me.buildable.OnBuildContractFinished += OnBuildContractFinished;
            } else {
                // No previously saved info, so we will just assume that this thing has always been generating
                me.getSerializedVersion().generatorContract = new ContractInstance(me.Properties.Generator.toGenerate);
                generationContract = me.getSerializedVersion().generatorContract;
                if (!me.NeedsRepair) {
                    // With no save, generation counts from now; no past rounds are paid out.
                    generationContract.modifiedAtGMT = System.DateTime.UtcNow;
                    startContract();
                } else {
                    me.OnRepaired += OnRepaired;
                }
            }

        }, 0.1f);
    }

    protected override void FactoryReset(SerializedItemInstance serializedItem) {

    }

    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem) {
        serializedItem.generatorContract = generationContract;
    }

    /// <summary>
    /// A generator that needs repair loses its whole store and hides its icon.
    /// </summary>
    private void OnNeedsRepair(ItemInstance itemInstance) {
        // Discard the stored resources when it goes defunct.
        if (generationContract != null) {
            // Generation pauses while broken and restarts once repaired.
            if (SimpleContractInstanceHandler.instance != null) {
                SimpleContractInstanceHandler.instance.stopContractFromMonobehaviour(this);
            }
            generationContract.stored = 0;
            me.OnRepaired -= OnRepaired;
            me.OnRepaired += OnRepaired;
        }
        if (collectIcon != null) {
            collectIcon.gameObject.SetActive(false);
        }
    }

    private void OnRepaired(ItemInstance itemInstance) {
        me.OnRepaired -= OnRepaired;
        // Restarting from now skips the time spent broken, so no output is paid for it.
        generationContract.modifiedAtGMT = System.DateTime.UtcNow;
        startContract();
    }
}
