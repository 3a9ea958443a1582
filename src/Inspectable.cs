/*
 * Keeps a queue of unit IDs that a training building works through, with one contract for the unit
 * at the front. On bootstrap it rebuilds the queue from the saved item and simulates the time
 * spent away, up to now or to the moment the building was disabled, crediting each unit that
 * finished. It then hands the front contract to the contract handler for live training. Each
 * finished contract credits the player, dequeues the unit and creates the next contract stamped
 * with the finish time. While the building needs repair training waits, and OnRepaired resumes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inspectable : ItemInstanceComponent {
    #region Static
    /// <summary>
    /// Raised when a unit finishes training in any inspectable.
    /// </summary>
    public delegate void OnUnitFinishedTrainingHandler(Inspectable inspectable, ItemStaticProperties unitProps);

    /// <summary>
    /// Shared by every Inspectable; raised for each live completion and for each unit in
    /// FinishQueueNow, but not for units credited during offline simulation.
    /// </summary>
    public static event OnUnitFinishedTrainingHandler OnUnitFinishedTraining;
    #endregion

    #region Instance
    /// <summary>
    /// The front entry is the unit being trained; IDs are keys into
    /// Model.dictionaryOfStaticProperties. Stays null for buildings whose detail type is not
    /// UnitTraining.
    /// </summary>
    public Queue<string> unitQueue;  // Keyed by unit ID - could be empty
    public ContractInstance currentUnitQueueContract;  // Contract for the first item.  Null if the queue is empty
    /// <summary>
    /// Raised only from OnTrainingUnitFinished, so simulated and instantly finished units do not
    /// reach it.
    /// </summary>
    public System.Action<ItemStaticProperties> MyUnitFinishedTraining;
    /// <summary>
    /// Raised only by FinishQueueNow.
    /// </summary>
    public System.Action WholeQueueFinished;

    private BuildingDetailMenuController menuController;
    private UI_BuildingTrainingMeter trainingMeter;
    /// <summary>
    /// Upper bound for offline simulation, set in SimulateQueue and read by
    /// StartSimulatingCurrentUnit for each unit in the chain.
    /// </summary>
    private System.DateTime? simulateEndTime;

    /// <summary>
    /// The meter must exist before InitUnitQueue, because that path can reach
    /// StartTrainingCurrentUnit, which configures the meter.
    /// </summary>
    protected override void Bootstrap(SerializedItemInstance serializedItem) {
        if (trainingMeter == null) {
            CreateTrainingMeter();
        }

        InitUnitQueue();
    }

    protected override void FactoryReset(SerializedItemInstance serializedItem) {
    }

    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem) {
        // A null queue means this is not a training building, so nothing is written; the contract
        // written may be null when the queue is empty.
        if (unitQueue != null) {
            serializedItem.unitQueue = unitQueue.ToArray();
            serializedItem.currentUnitQueueContract = currentUnitQueueContract;
        }
    }

    private void CreateTrainingMeter() {
        // Buildings without a bar prefab leave trainingMeter null, and every later use checks for
        // that.
        if (me.Properties.Inspectable.trainingBarPrefab == null) { return; }

        var bar = Instantiate(me.Properties.Inspectable.trainingBarPrefab) as GameObject;
        bar.transform.parent = this.transform;
        bar.transform.localPosition = me.Properties.Inspectable.trainingBarOffset;
        bar.transform.localRotation = Util.billboardRotation;

        trainingMeter = bar.GetComponent<UI_BuildingTrainingMeter>();
        D.assert(trainingMeter != null, "No progress bar MonoBehaviour on the progress bar prefab");
        // Hidden until StartTrainingCurrentUnit has a unit to show.
        trainingMeter.Show(false);
    }

    private void InitUnitQueue() {
        if (me.Properties.Inspectable.buildingDetailType != BuildingDetailTypes.UnitTraining) {
            return;
        }

        // A saved queue means time may have passed while away, so it is simulated; otherwise an
        // empty queue is created and saved, and OnSimulationDone only hooks repair if the building
        // is broken.
        if (me.getSerializedVersion().unitQueue != null) {
            unitQueue = new Queue<string>(me.getSerializedVersion().unitQueue);
            SimulateQueue();
        } else {
            unitQueue = new Queue<string>();
            me.updateSerializedVersion();
            OnSimulationDone();
        }
    }

    private void OnSimulationDone() {
        // A broken building does not start training; it waits for OnRepaired, which removes its
        // own subscription.
        if (!me.NeedsRepair) {
            if (unitQueue.Count > 0) {
                StartTrainingCurrentUnit();
            }
        } else {
            me.OnRepaired += OnRepaired;
        }
    }

    private void OnRepaired(ItemInstance itemInstance) {
        me.OnRepaired -= OnRepaired;
        if (unitQueue.Count > 0) {
            // Reuses the saved contract so earlier progress is kept; a fresh contract from the
            // unit's cost is made only when none was saved.
            if (me.getSerializedVersion().currentUnitQueueContract != null) {
                currentUnitQueueContract = me.getSerializedVersion().currentUnitQueueContract;
            } else {
                ItemStaticProperties unitProps = Model.dictionaryOfStaticProperties[unitQueue.Peek()];
                currentUnitQueueContract = new ContractInstance(unitProps.Cost);
                me.updateSerializedVersion();
            }
            // Restamped to now so the time spent broken does not count toward training.
            currentUnitQueueContract.modifiedAtGMT = System.DateTime.UtcNow;
            StartTrainingCurrentUnit();
        }
    }

    private void SimulateQueue() {
        if (unitQueue.Count == 0) {
            Spam.Log("Nothing in the queue");

            OnSimulationDone();
            return;
        }

        currentUnitQueueContract = me.getSerializedVersion().currentUnitQueueContract;
        D.assert(currentUnitQueueContract != null, "No current unit queue contract in the serialized version. This shouldn't happen.");
        // When broken, simulation stops at the time it was disabled so no units train while it is
        // defunct.
        if (me.NeedsRepair) {
            simulateEndTime = Util.ServerTimestampToDateTime(me.getSerializedVersion().timeDisabled);
        } else {
            simulateEndTime = System.DateTime.UtcNow;
        }

        StartSimulatingCurrentUnit();

        me.updateSerializedVersion();
    }

    private void StartSimulatingCurrentUnit() {
        Spam.Log("Simulating the next unit.");
        SimpleContractInstanceHandler.ContractUpdateConfig config = new SimpleContractInstanceHandler.ContractUpdateConfig();
        config.callContractUpdate = true;
        config.contractInstance = currentUnitQueueContract;
        // Reset to NOT_STARTED so the handler treats the contract as a fresh round;
        // StartTrainingCurrentUnit does the same.
        currentUnitQueueContract.status = ContractInstance.ContractUpdateStatus.NOT_STARTED;
        config.relatedMonobehaviour = this;
        config.OnContractComplete = OnFinishedSimulatingUnit;
        // One completion per call means each finished unit gets its own callback, letting
        // OnFinishedSimulatingUnit dequeue it and chain the next unit.
        config.canOnlyCompleteOneContractAtATime = true;

        D.assert(simulateEndTime.HasValue, "simulateEndTime is null");
        // The count decides whether OnFinishedSimulatingUnit will be called; the live update that
        // follows is bounded by the same end time.
        int numberOfTimesCompleted = SimpleContractInstanceHandler.SimulateContract(config, simulateEndTime.Value);

        SimpleContractInstanceHandler.instance.startToUpdateProgress(config, simulateEndTime);

        // The contract that did not finish stays current, keeping the progress already simulated.
        if (numberOfTimesCompleted == 0) {
            // Didn't finish anyting in the previous simulation, so we aren't getting a callback, so we aren't going to call OnSimulationDone
            OnSimulationDone();
        }
    }


    /// <summary>
    /// Example: queue [A, B] with A done offline at time T: A is credited and dequeued, B gets a
    /// new contract stamped T and is simulated to the end time; if B does not finish,
    /// OnSimulationDone starts live training of B.
    /// </summary>
    private void OnFinishedSimulatingUnit(System.DateTime? timeFinished, int numberOfTimesCompleted) {
        D.assert(unitQueue.Count > 0, "Unit queue somehow got emptied while a contract was simulating");

        ItemStaticProperties unitProps = Model.dictionaryOfStaticProperties[unitQueue.Peek()];
        Model.model.currentPlayer.AddAvailableUnits(unitProps, 1);
        ApocGUI.Notification("Finished training " + unitProps.itemId.Name, Color.green);

        unitQueue.Dequeue();
        FlurryEvent.LogBuildComplete(unitProps);

        if (unitQueue.Count == 0) {
            Spam.Log("Nothing left in the queue");

            currentUnitQueueContract = null;

            OnSimulationDone();
        } else {
            ItemStaticProperties newUnitProps = Model.dictionaryOfStaticProperties[unitQueue.Peek()];
            currentUnitQueueContract = new ContractInstance(newUnitProps.Cost);
            // Stamping with the previous finish time rather than now lets the offline time after A
            // finished count toward B.
            currentUnitQueueContract.modifiedAtGMT = timeFinished;  // Start the timer on the next contract.
            me.updateSerializedVersion();

            StartSimulatingCurrentUnit();
        }
    }

    private void StartTrainingCurrentUnit() {
        Spam.Log("Training the next unit.");
        SimpleContractInstanceHandler.ContractUpdateConfig config = new SimpleContractInstanceHandler.ContractUpdateConfig();
        config.callContractUpdate = true;
        config.contractInstance = currentUnitQueueContract;
        currentUnitQueueContract.status = ContractInstance.ContractUpdateStatus.NOT_STARTED;
        config.relatedMonobehaviour = this;
        config.OnContractComplete = OnTrainingUnitFinished;
        config.canOnlyCompleteOneContractAtATime = true;

        SimpleContractInstanceHandler.instance.startToUpdateProgress(config);

        // The meter and production effect are on only when the building works and has a unit;
        // otherwise both are cleared so a broken or idle building shows no progress.
        if (!me.NeedsRepair && trainingMeter != null && unitQueue.Count > 0) {
            ItemStaticProperties unitProps = Model.dictionaryOfStaticProperties[unitQueue.Peek()];
            trainingMeter.SetCurrentUnit(unitProps, currentUnitQueueContract);
            trainingMeter.UpdateQueueCount(unitQueue.Count);
            trainingMeter.Show(true);

            if (me.effects != null) {
                me.effects.PlayProduction();
            }
        } else {
            if (trainingMeter != null) {
                trainingMeter.SetCurrentUnit(null, null);
                trainingMeter.Show(false);
            }

            if (me.effects != null) {
                me.effects.PlayProduction(false);
            }
        }
    }

    /// <summary>
    /// Live counterpart of OnFinishedSimulatingUnit; it also plays the unit's sound and raises both
    /// completion callbacks.
    /// </summary>
    private void OnTrainingUnitFinished(System.DateTime? timeFinished, int numberOfTimesCompleted) {
        // If this check fails, then somehow we finished training a unit while the queue was empty.  This should not be possible.
        // Doing the defensive thing since the user could get their number messed up permanently.  This way the number is stuck after they restart, so it will be a headdesk moment for them.
        // I don't think this is worth locking statics to prevent this
        if (unitQueue.Count <= 0) {
            Warning.Log("Got OnTrainingUnitFinished when there was nothing left in the queue.");
            D.Log("Got OnTrainingUnitFinished when there was nothing left in the queue.");
            return;
        }
        D.assert(unitQueue.Count > 0, "Got OnTrainingUnitFinished when there was nothing left in the queue.");

        // Peek before Dequeue, so the props are those of the unit that just finished.
        ItemStaticProperties unitProps = Model.dictionaryOfStaticProperties[unitQueue.Peek()];
        Model.model.currentPlayer.AddAvailableUnits(unitProps, 1);
        AudioController.Play(unitProps.Effects.notificationSound);
        ApocGUI.Notification("Finished training " + unitProps.itemId.Name, Color.green);

        unitQueue.Dequeue();
        FlurryEvent.LogBuildComplete(unitProps);
        if (unitQueue.Count == 0) {
            Spam.Log("Nothing left in the queue");

            // An empty queue leaves no contract, so the meter is hidden and the production effect
            // turned off.
            currentUnitQueueContract = null;
            if (trainingMeter != null) {
                trainingMeter.SetCurrentUnit(null, null);
                trainingMeter.Show(false);
            }

            if (me.effects != null) {
                me.effects.PlayProduction(false);
            }
        } else {
            ItemStaticProperties newUnitProps = Model.dictionaryOfStaticProperties[unitQueue.Peek()];
            // The next unit's timer starts at the finish time of this one, and the new contract is
            // saved right away.
            currentUnitQueueContract = new ContractInstance(newUnitProps.Cost);
            currentUnitQueueContract.modifiedAtGMT = timeFinished; // Start the timer on the next contract.
            me.updateSerializedVersion();
        }

        // Callbacks run after the queue and contract are updated, so listeners see the new state.
        if (MyUnitFinishedTraining != null) {
            MyUnitFinishedTraining(unitProps);
        }

        if (OnUnitFinishedTraining != null) {
            OnUnitFinishedTraining(this, unitProps);
        }

        // Training restarts only after the callbacks, and only if units remain.
        if (unitQueue.Count > 0) {
            StartTrainingCurrentUnit();
        }
    }


    /// <summary>
    /// Only the first unit added to an empty queue gets a contract and starts training; example:
    /// with [A] training, adding B gives [A, B] and B waits for A's completion to create its
    /// contract.
    /// </summary>
    public void TrainUnit(ItemStaticProperties unitProps) {
        Spam.Log("Adding a unit to the queue");
        unitQueue.Enqueue(unitProps.itemId);
        if (unitQueue.Count == 1) {
            currentUnitQueueContract = new ContractInstance(unitProps.Cost);
            currentUnitQueueContract.modifiedAtGMT = System.DateTime.UtcNow;
            StartTrainingCurrentUnit();
        }
        // Saved after every enqueue so the queue survives a restart even when no training started.
        me.updateSerializedVersion();

        if (trainingMeter != null) {
            trainingMeter.UpdateQueueCount(unitQueue.Count);
        }
    }

    public void FinishQueueNow() {
        // Logged before the empty check, so an empty queue is still reported.
        FlurryEvent.LogFinishNowItems(unitQueue);

        if (unitQueue.Count == 0) {
            return;
        }

        if (currentUnitQueueContract != null) {
            // Live updates for this component are stopped before the queue is credited directly.
            SimpleContractInstanceHandler.instance.stopContractFromMonobehaviour(this, true);
            currentUnitQueueContract = null;
        }

        if (me.effects != null) {
            me.effects.PlayProduction(false);
        }

        // The count is read before the loop drains the queue.
        ApocGUI.Notification("Finished training " + unitQueue.Count + " units!", Color.white);
        // Each unit is credited in queue order and the static event is raised per unit;
        // MyUnitFinishedTraining is not raised on this path.
        while (unitQueue.Count > 0) {
            string unitKey = unitQueue.Dequeue();
            ItemStaticProperties unitProps = Model.dictionaryOfStaticProperties[unitKey];
            Model.model.currentPlayer.AddAvailableUnits(unitProps, 1);
            FlurryEvent.LogBuildComplete(unitProps);
            if (OnUnitFinishedTraining != null) {
                OnUnitFinishedTraining(this, unitProps);
            }
        }

        if (trainingMeter != null) {
            trainingMeter.SetCurrentUnit(null, null);
            trainingMeter.Show(false);
        }
        if (WholeQueueFinished != null) {
            WholeQueueFinished();
        }
    }
    #endregion
}
