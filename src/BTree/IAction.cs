using UnityEngine;

namespace BTree {
    /// <summary>
    /// An action node's behaviour. Node.InitAction creates it by class name, so implementers need a parameterless ctor.
    /// </summary>
    public interface IAction {
        bool CanStart(GameObject caller);
        bool Start(GameObject caller, ActionNodeArguments args);
        Status Update(GameObject caller, float deltaTime, ActionNodeArguments args);
        bool Stop(GameObject caller, ActionNodeArguments args);
    }
}
