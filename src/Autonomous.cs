/*
 * Runs an item's behaviour tree through a `BTreeController` added to the same GameObject.
 * `FactoryReset` rebuilds the controller from the static properties outside replay mode and
 * removes it in replay mode. The item's lifecycle events, subscribed in `Bootstrap` and removed in
 * `OnDestroy`, throttle the tree through `Pause`.
 */
using UnityEngine;

[System.Serializable]
public class AutonomousStaticProperties
{
	public bool IsAutonomous;
	public BTreeObject BehaviourTree;
	public int UpdateFrequency = -1;  //-1 leaves BT ready to check each frame for transitions, so it is the normal default.
}

public class Autonomous : ItemInstanceComponent
{
    private BTreeController _btreeController;

    // ---- Public methods ----

    public void Pause(bool pause)
    {
        if (_btreeController != null)
        {
            _btreeController.m_updateFrequency = (pause ? 0 : me.Properties.Autonomous.UpdateFrequency);
        }
    }

    // ---- ItemInstanceComponent methods ----

    protected override void Bootstrap(SerializedItemInstance serializedProps = null)
    {
        me.OnNeedsRepair += OnNeedsRepair;
        me.OnRepaired += OnRepaired;
        me.OnDeath += OnDeath;
    }

    protected override void FactoryReset(SerializedItemInstance serializedProps = null)
    {
        if (!me.replayMode)
        {
            // Any previous controller is destroyed first, so the object keeps a single one.
            if (_btreeController != null)
            {
                Destroy(_btreeController);
                _btreeController = null;
            }
            _btreeController = gameObject.AddComponent<BTreeController>();
            _btreeController.m_behaviourTree = me.Properties.Autonomous.BehaviourTree;
            D.assert(_btreeController.m_behaviourTree != null, name + " has an Autonomous module, but no behaviour tree defined.", true);
            _btreeController.m_updateFrequency = me.Properties.Autonomous.UpdateFrequency;
            _btreeController.Init();
        }
        else
        {
            // In replay mode no behaviour tree runs.
            Destroy(_btreeController);
            _btreeController = null;
        }
    }

    public override void UpdateSerializedVersion(SerializedItemInstance serializedItem)
    {
        // we don't have anything custom in the serialized item to process
    }

    // ---- Monobehaviour message handlers ----

    void OnNeedsRepair(ItemInstance itemInstance)
    {
        Pause(true);
    }

    void OnRepaired(ItemInstance itemInstance)
    {
        Pause(false);
    }

    void OnDeath(ItemInstance itemInstance)
    {
        Pause(true);

        if (_btreeController != null)
        {
            // After death the controller is disabled, and a later `OnRepaired` restores only its
            // frequency.
            _btreeController.enabled = false;
        }
    }

    void OnDestroy()
    {
        me.OnNeedsRepair -= OnNeedsRepair;
        me.OnRepaired -= OnRepaired;
        me.OnDeath -= OnDeath;
    }
}
