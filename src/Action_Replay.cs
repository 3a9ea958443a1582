using UnityEngine;
using BTree;

/// <summary>
/// This action does nothing.   Its just here to keep the behavior tree running
/// while the unit replays.  We cannot go back to the previous state, which could also
/// be "Replay"   if that happens we'll fail the tree.   The unit behavior tree will reset once 
/// the replay stack is empty
/// </summary>
public class Action_Replay : IAction
{
    /// <summary>
    /// Always startable; Update never finishes, so whatever holds the tree ends this node.
    /// </summary>
    public bool CanStart(GameObject caller)
    {
        return true;
    }

    public bool Start(GameObject caller, ActionNodeArguments args)
    {
        if (CanStart(caller))
        {
            return true;
        }
        return false;
    }

    public Status Update(GameObject caller, float deltaTime, ActionNodeArguments args)
    {
        return Status.Running;
    }

    public bool Stop(GameObject caller, ActionNodeArguments args)
    {
        return true;
    }
}
