using UnityEngine;
using BTree;

/// <summary>
/// Return Success if the item has been attacked
/// or the duration has expired after a specified duration
/// </summary>
public class Action_SelfDefense : IAction
{
	/// <summary>
	/// Succeeds when a unit damages the caller, after retargeting onto it, or once floatArg seconds
	/// pass with no damage from a unit.
	/// </summary>
	private Attacker attacker;
	private Mortal mortal;

	private bool hasPath;
	private Vector3 targetDestination;
	private float stoppingDist;
	private float startTime;
	private int startHealth;

	public bool CanStart(GameObject caller)
	{
		if (attacker == null)
		{
			attacker = caller.GetComponent<Attacker>();
			if (attacker == null)
			{
				Error.Log(caller.name + ": Action_SelfDefense couldn't find Attacker component");
				return false;
			}
		}

		if (mortal == null)
		{
			mortal = caller.GetComponent<Mortal>();
			if (mortal == null)
			{
				Error.Log(caller.name + ": Action_SelfDefense couldn't find Mortal component");
				return false;
			}
		}
			
		return true;
	}

	public bool Start(GameObject caller, ActionNodeArguments args)
	{
		if (CanStart(caller))
		{
			startTime = Time.time;
			// Baseline health; any drop below it counts as being hit.
			startHealth = mortal.CurrentHealth;
			return true;
		}

		return false;
	}

	[NodeArgs(NodeArgFlags.Float)]
	public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
	{
		if (mortal.CurrentHealth < startHealth)
		{
			// Damage from a non-unit source keeps the node running until the timeout expires.
			if (mortal.LastAttackedBy != null &&
				Util.HasTag(mortal.LastAttackedBy.me.Properties.itemTags, ItemTags.Unit))
			{
				attacker.me.SetTarget(mortal.LastAttackedBy.me, true);
				return Status.Success;
			}
		}
		if ((Time.time - startTime) >= args.floatArg)
		{
			return Status.Success;
		}
		return Status.Running;
	}

	public bool Stop(GameObject caller, ActionNodeArguments args)
	{
		return true;
	}
}
