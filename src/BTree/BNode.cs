using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BTree {
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class NodeArgsAttribute : Attribute {
        private NodeArgFlags nodeArgFlags;

        public NodeArgsAttribute(NodeArgFlags flags) {
            nodeArgFlags = flags;
        }

        /// <summary>
        /// Each flag is tested by masking, so one attribute can declare several argument kinds.
        /// </summary>
        public bool HasBool { get { return ((nodeArgFlags & NodeArgFlags.Bool) == NodeArgFlags.Bool); } }
        public bool HasInt { get { return ((nodeArgFlags & NodeArgFlags.Int) == NodeArgFlags.Int); } }
        public bool HasFloat { get { return ((nodeArgFlags & NodeArgFlags.Float) == NodeArgFlags.Float); } }
        public bool HasString { get { return ((nodeArgFlags & NodeArgFlags.String) == NodeArgFlags.String); } }
    }


    /// <summary>
    /// A tree node whose behavior depends on its NodeType. One class holds the fields for every
    /// type, and only those for its own type are used.
    /// </summary>
    [Serializable]
    public sealed class Node
    {
        // original
        [SerializeField]
        private NodeType m_nodeType; // The type of node we are

        [SerializeField]
        private List<Node> m_children; // List of our child nodes
        private int m_curChildIndex; // The current child being updated (used by sequences and selecters)
        private Status m_curChildStatus; // The most recent return state from an update

        [NonSerialized]
        private bool m_didStart; // A local flag used to determine if we should start a node

        // action
        public string actionClassName = String.Empty;

        private IAction actionInstance;
        public ActionNodeArguments startArgs = new ActionNodeArguments();
        public ActionNodeArguments updateArgs = new ActionNodeArguments();
        public ActionNodeArguments stopArgs = new ActionNodeArguments();
        
        public enum Policy {
            Any,
            All,
            Master,
        }

        public enum SelectorType {
            Priority,
        }

        // decorator
        public DecoratorType decoratorType;

        public Status[] statusMap;

        public bool keepTrying; // boolarg

        private bool triedToStart;
        private bool didStart;

        // parallel
        public Policy m_failurePolicy;
        public Policy m_successPolicy;
        public int m_masterIndex; // intarg

        private List<Status> m_nodeStatus; // A list of our children and their status
        private int m_numChildren; // The number of nodes we have

        // selector
        public SelectorType m_selectorType;
        /// <summary>
        /// Child indexes already tried since the selector last started, so Reselect never picks
        /// them twice.
        /// </summary>
        private List<int> m_invalidNodes; // Childnodes which are not to be updated - which are invalid
                
        // GETTERS

        // original
        public NodeType Type { get { return m_nodeType; } }
        public List<Node> Children { get { return m_children; } }

        public Node(NodeType nodeType) {
            m_curChildIndex = -1;
            m_children = new List<Node>();
            m_nodeType = nodeType;
        }

        private bool Start(GameObject caller) {
            bool success = false;

            switch (m_nodeType) {
                case NodeType.Sequence: {
                    success = StartSequence(caller);
                    break;
                }
                case NodeType.Selector: {
                    success = StartSelector(caller);
                    break;
                }
                case NodeType.Decorator: {
                    success = StartDecorator(caller);
                    break;
                }
                case NodeType.Action: {
                    success = StartAction(caller);
                    break;
                }
                case NodeType.Parallel: {
                    success = StartParallel(caller);
                    break;
                }
                default: {
                    Error.Log("Failed to start node: unhandled node type " + m_nodeType);
                    break;
                }
            }

            // Resetting to Error stops Stop from treating a child left over from an earlier run as
            // still running.
            m_curChildStatus = Status.Error;

            return success;
        }

        public Status Update(GameObject caller, float deltaTime)
        {
            Status returnStatus = Status.Error;

            // A node starts lazily on its first update after a Stop. If Start fails, the update
            // returns Failure without a Stop.
            if (!m_didStart)
            {

                if (!Start(caller))
                {
                    return Status.Failure;
                }

                m_didStart = true;
            }

            switch (m_nodeType)
            {

                case NodeType.Sequence: {
                        returnStatus = UpdateSequence(caller, deltaTime);
                        break;
                    }

                case NodeType.Selector: {
                        returnStatus = UpdateSelector(caller, deltaTime);
                        break;
                    }

                case NodeType.Decorator: {
                        returnStatus = UpdateDecorator(caller, deltaTime);
                        break;
                    }

                case NodeType.Action: {
                        returnStatus = UpdateAction(caller, deltaTime);
                        break;
                    }

                case NodeType.Parallel: {
                        returnStatus = UpdateParallel(caller, deltaTime);
                        break;
                    }
                default: {
                        Error.Log("Failed to update node: unhandled node type " + m_nodeType);
                        break;
                    }
            }

            // Any finished result, including Error, stops the node, so its next update starts it
            // again.
            if (returnStatus != Status.Running) {
                // This will clean up the current node
                Stop(caller);
            }

            m_curChildStatus = returnStatus;

            return returnStatus;
        }

        private void Stop(GameObject caller)
        {
            switch (m_nodeType)
            {
                case NodeType.Sequence: {
                    StopSequence(caller);
                    break;
                }
                case NodeType.Selector: {
                    StopSelector(caller);
                    break;
                }
                case NodeType.Decorator: {
                    StopDecorator(caller);
                    break;
                }
                case NodeType.Action: {
                    StopAction(caller);
                    break;
                }
                case NodeType.Parallel: {
                    StopParallel(caller);
                    break;
                }
                default: {
                    Error.Log("Failed to stop node: unhandled node type " + m_nodeType);
                    break;
                }
            }

            // A child is stopped only when the last result was Running, the index is valid and the
            // child is still started. For a sequence that index can be one past the end.
            if (m_curChildStatus == Status.Running && m_curChildIndex >= 0 && m_curChildIndex <= m_children.Count - 1 && m_children[m_curChildIndex].m_didStart)
            {
                m_children[m_curChildIndex].Stop(caller);
            }

            m_didStart = false;
        }

        // Builds a copy of a template behavior tree
        public static Node Clone(Node node) {
            // Runtime state such as statuses and indexes is not copied. Each clone starts with
            // fresh state.
            Node newNode = new Node(node.Type);

            // Action
            newNode.actionClassName = node.actionClassName;
            newNode.startArgs.Clone(node.startArgs);
            newNode.updateArgs.Clone(node.updateArgs);
            newNode.stopArgs.Clone(node.stopArgs);

            // selector
            newNode.m_selectorType = node.m_selectorType;

            // parallel
            newNode.m_failurePolicy = node.m_failurePolicy;
            newNode.m_successPolicy = node.m_successPolicy;
            newNode.m_masterIndex = node.m_masterIndex;

            // decorator
            newNode.decoratorType = node.decoratorType;
            newNode.keepTrying = node.keepTrying;
            if (node.statusMap != null) {
                // Four entries cover every Status value used as an index. A longer source map
                // would overflow this copy.
                newNode.statusMap = new Status[4];
                node.statusMap.CopyTo(newNode.statusMap, 0);
            }

            List<Node> childList = node.Children;
            // don't clone the child list itself, or we end up with inifitely nested lists
            List<Node> newChildList = new List<Node>();
            for (int i = 0; i < node.Children.Count; i++) {
                Node child = Clone(node.Children[i]);
                newChildList.Add(child);
            }
            newNode.m_children = newChildList;
            node.m_children = childList;

            return newNode;
        }

        /// <summary>
        /// Expects an assembly-qualified or same-assembly type name. An unknown name returns false
        /// and leaves no instance.
        /// </summary>
        public bool InitAction(GameObject caller) {
            Type type = System.Type.GetType(actionClassName);
            if (type != null) {
                actionInstance = Activator.CreateInstance(type) as IAction;
                return true;
            }

            return false;
        }

        private bool CanStartAction(GameObject caller) {
            return actionInstance.CanStart(caller);
        }
               
        private bool StartAction(GameObject caller) {
            // Update fails if InitAction was never called or did not find the type.
            D.assert(actionInstance != null, "Somehow got here after returning from pause in pauseMenuState, error is below");

            return actionInstance.Start(caller, startArgs);
        }

        private Status UpdateAction(GameObject caller, float deltaTime) {
            return actionInstance.Update(caller, deltaTime, updateArgs);
        }

        private void StopAction(GameObject caller) {
            actionInstance.Stop(caller, stopArgs);
        }

        private bool StartDecorator(GameObject caller) {
            triedToStart = false;
            didStart = false;

            // Decorators always wrap exactly one child, at index 0.
            m_curChildIndex = 0;

            return true;
        }

        private Status UpdateDecorator(GameObject caller, float deltaTime) {
            Status returnStatus = Status.Error;

            switch(decoratorType) {
                case DecoratorType.ControlStart: {
                    returnStatus = UpdateControlStart(caller, deltaTime);
                    break;
                }
                case DecoratorType.AlterStatus: {
                    returnStatus = m_children[0].Update(caller, deltaTime);
                    // Remaps the child's status by its numeric value, so statusMap must have an
                    // entry for every Status.
                    returnStatus = statusMap[(int)returnStatus];
                    break;
                }
                case DecoratorType.Restart: {
                    returnStatus = m_children[0].Update(caller, deltaTime);

                    // Restart the child unless it's running
                    if (returnStatus != Status.Running) {
                        // Restart never reports completion. After finishing, the child, which has
                        // already stopped itself, is started again, and Running is returned.
                        m_children[0].m_didStart = m_children[0].Start(caller);
                        returnStatus = Status.Running;
                    }

                    break;
                }
            }
   
            return returnStatus;
        }

        private void StopDecorator(GameObject caller) {
        }

        private Status UpdateControlStart(GameObject caller, float deltaTime) {
            // Temp variable to hold our return value
            Status returnStatus = Status.Error;

            // This sets if (onetime) we have tried to start our node
            if (!didStart)
            {
                // OK we tried to start - a decision has been made either way.
                // Fail if we aren't supposed to keep trying
                if (triedToStart && !keepTrying)
                {
                    returnStatus = statusMap[(int)Status.Failure];
                }
                else
                {
                    // Call start on our child - don't update
                    bool didItStart = m_children[0].Type == NodeType.Action ? 
                        m_children[0].CanStartAction(caller) : (m_children[0].m_didStart = m_children[0].Start(caller));

                    if (didItStart)
                    {
                        didStart = true;
                        returnStatus = m_children[0].Update(caller, deltaTime);
                    }
                    else if (keepTrying)
                    {
                        returnStatus = Status.Running;

                    }
                    else
                    {
                        returnStatus = statusMap[(int)Status.Failure];

                    }
                    triedToStart = true;
                }
            }
            else
            {
                returnStatus = m_children[0].Update(caller, deltaTime);
            }

            return returnStatus;
        }


        private bool StartParallel(GameObject caller)
        {
            // The status list is built once from the child count at first start. Children added
            // later are never updated.
            if (m_nodeStatus == null)
            {
                // This is the first time we ran, set up our status array
                m_numChildren = m_children.Count;
                m_nodeStatus = new List<Status>();

                // Default all node statuses to running
                for (int i = 0; i < m_numChildren; i++)
                {
                    m_nodeStatus.Add(Status.Running);
                }
            }
            else
            {
                // Reset our status
                for (int i = 0; i < m_numChildren; i++)
                {
                    m_nodeStatus[i] = Status.Running;
                }
            }

            return true;
        }

        private Status UpdateParallel(GameObject caller, float deltaTime) {
            // Loop through all of our children
            for (int i = 0; i < m_numChildren; i++) {
                // No point in rerunning a child that has already succeeded or failed.
                if (m_nodeStatus[i] == Status.Running) {
                    // Grab the current state of the node
                    m_nodeStatus[i] = m_children[i].Update(caller, deltaTime);

                    // If the child had an error, return that status
                    if (m_nodeStatus[i] == Status.Error) {
                        return Status.Error;
                    }
                }
            }

            // At this point we either need to return a
            // success or running. Figure out which one.
            if (CheckFailurePolicy()) {
                return Status.Failure;
            }

            if (CheckSuccessPolicy()) {
                return Status.Success;
            }

            return Status.Running;
        }

        private bool CheckFailurePolicy() {
            // Assume false
            bool result = false;

            switch (m_failurePolicy)
            {
                // the end result becomes true if any node failed
                case Policy.Any:
                    {
                        for (int i = 0; i < m_numChildren; i++)
                        {
                            if (m_nodeStatus[i] == Status.Failure)
                            {
                                result = true;
                                break;
                            }
                        }
                        break;
                    }

                // End result is true if all nodes failed.
                case Policy.All:
                    {
                        result = true;
                        for (int i = 0; i < m_numChildren; i++)
                        {
                            if (m_nodeStatus[i] != Status.Failure)
                            {
                                result = false;
                                break;
                            }
                        }

                        break;
                    }
                // Special case, success or failure is based
                // on a specific node in the child list
                case Policy.Master:
                    {
                        // Master reads the status at m_masterIndex, which must be a valid child
                        // index.
                        if (m_nodeStatus[m_masterIndex] == Status.Failure)
                        {
                            result = true;
                        }
                        break;
                    }

                default:
                    {
                        break;
                    }

            }

            return result;
        }

        private bool CheckSuccessPolicy() {
            // Assume false
            bool result = false;

            switch (m_successPolicy) {
                // the end result becomes true if any node succeeded
                case Policy.Any: {
                    for (int i = 0; i < m_numChildren; i++) {
                        if (m_nodeStatus[i] == Status.Success) {
                            result = true;
                            break;
                        }
                    }
                    break;
                }

                // End result is true if all nodes succeeded.
                case Policy.All: {
                    result = true;
                    for (int i = 0; i < m_numChildren; i++) {
                        if (m_nodeStatus[i] != Status.Success) {
                            result = false;
                            break;
                        }
                    }

                    break;
                }
                // Special case, success or failure is based
                // on a specific node in the child list
                case Policy.Master: {
                    if (m_nodeStatus[m_masterIndex] == Status.Success) {
                        result = true;
                    }
                    break;
                }

                default: {
                    break;
                }

            }

            return result;
        }

        private void StopParallel(GameObject caller)
        {
            // Stop all our child nodes
            for (int i = 0; i < m_numChildren; i++) {
                // Only children still running are stopped. Finished ones have already stopped
                // themselves.
                if (m_nodeStatus[i] == Status.Running) {
                    m_children[i].Stop(caller);
                }
            }
        }

        private bool StartSelector(GameObject caller)
        {
            // Start at the beginning
            m_curChildIndex = -1;

            // Reset our invalid nodes
            if (m_invalidNodes == null) {
                m_invalidNodes = new List<int>();
            }
            m_invalidNodes.Clear();

            // Reselect to get the highest priority available value
            if (!Reselect()) {
                // If we got here, no node was available to run
                return false;
            }

            // Return true if we found a valid node to run
            return true;
        }

        private Status UpdateSelector(GameObject caller, float deltaTime)
        {
            // Update the current child node
            Status status = m_children[m_curChildIndex].Update(caller, deltaTime);

            // If it failed, reselect / find a new node to update
            if (status == Status.Failure)
            {
                // If we found another, update that node
                while(Reselect()) {
                    Status childStatus = m_children[m_curChildIndex].Update(caller, deltaTime);

                    // If that one is running or succeeded, then return the status it returned
                    if (childStatus == Status.Running || childStatus == Status.Success)
                    {
                        status = childStatus;
                        break;
                    }
                }
            }

            return status;
        }

        private void StopSelector(GameObject caller)
        {
            // Do nothing
        }

        private bool Reselect()
        {
            // Store our current child
            int current = m_curChildIndex;

            // Add it to our invalid nodes list so we won't
            // try to call it again in the selection process
            m_invalidNodes.Add(current);

            // Returns false if there is no valid value
            // based on the selector type
            switch (m_selectorType)
            {
                case SelectorType.Priority:
                    m_curChildIndex++;
                    break;

                default:
                    break;
            }

            // Returns false past the last child, on the same index, or on an already tried one.
            // With no children the selector fails to start.
            if (m_curChildIndex < 0 || m_curChildIndex > (m_children.Count - 1) || m_curChildIndex == current || m_invalidNodes.Contains(m_curChildIndex))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool StartSequence(GameObject caller) {
            m_curChildIndex = 0;
            return true;
        }

        private Status UpdateSequence(GameObject caller, float deltaTime) {
            Status status = m_children[m_curChildIndex].Update(caller, deltaTime);

            // If we're done with that child, start the next child
            if (status == Status.Success) {
                // Moving forward on success means one child finishes per tick at most. Only
                // success on the last child ends the sequence.
                m_curChildIndex += 1;

                // If not, we're still running
                if (m_curChildIndex <= m_children.Count - 1) {
                    status = Status.Running;
                }
            }

            return status;
        }

        private void StopSequence(GameObject caller) {
            // Do nothing
        }
    }
}
