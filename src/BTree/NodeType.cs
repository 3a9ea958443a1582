/*
 * Kinds of nodes in the BTree namespace.
 */
namespace BTree {
    public enum NodeType {
        Unknown,
        Root,
        Sequence,
        Selector,
        Decorator,
        Action,
        Parallel
    }
}
