using UnityEngine;

/// <summary>
/// One module of an item in the world (Mortal, Attacker, Mobile ...). ItemInstanceManager bootstraps
/// it once, then factory-resets it to its starting state.
/// </summary>
public abstract class ItemInstanceComponent : MonoBehaviour
{
	public ItemInstance me;

	/// <summary>
	/// Set as Bootstrap starts; until then the module's state is not written to the serialized item.
	/// </summary>
	public bool IsBootstrapped { get; private set; }

	public virtual void Awake()
	{
		if (me == null)
		{
			me = GetComponent<ItemInstance>();
		}
	}

	public int GetReplayID()
	{
		return me.itemReplayID;
	}

	public void Init(SerializedItemInstance serializedItem)
	{
		IsBootstrapped = true;
		Bootstrap(serializedItem);
		FactoryReset(serializedItem);
	}

	protected virtual void Bootstrap(SerializedItemInstance serializedItem)
	{
	}

	protected virtual void FactoryReset(SerializedItemInstance serializedItem)
	{
	}

	public virtual void UpdateSerializedVersion(SerializedItemInstance serializedItem)
	{
	}
}
