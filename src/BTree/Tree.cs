using UnityEngine;

// Wrapper around a behaviour tree for ease of use and serialization
namespace BTree
{
    [System.Serializable]
    public sealed class Tree
    {
        #region Internal Data

        /// <summary>
        /// Every tree starts with a root node, whose single child is the real entry point.
        /// </summary>
        [SerializeField] private Node m_root = new Node(NodeType.Root);

        #endregion Internal Data

        #region Constructors

        /// <summary>
        /// Constructor - Empty tree containing only a root node
        /// </summary>
        public Tree()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// Creates a deep copy of otherTree
        /// </summary>
        /// <param name="otherTree">Tree to make a copy of</param>
        public Tree(Tree otherTree)
        {
            // The clone keeps controllers from sharing node state held in the asset.
            m_root = Node.Clone(otherTree.Root);
        }
        #endregion Constructors

        #region Public Methods

        // Exposes the root member
        public Node Root { get { return m_root; } }

        // Run the tree
        // First node must be a root with ONLY ONE child - no exceptions
        // Returns true if tree updates correctly
        public bool Update(GameObject caller, float deltaTime)
        {
            // This throws if the root has no children. Any children after the first are never run.
            Status status = m_root.Children[0].Update(caller, deltaTime);

            // Only Error counts as failure, so any other status reports success.
            if(status == Status.Error)
            {
                // Something has gone horribly wrong
                return false;
            }

            return true;
        }

        #endregion Public Methods
    }
}
