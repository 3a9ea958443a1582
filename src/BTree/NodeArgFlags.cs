/*
 * Flags marking which argument types a node takes.
 */
namespace BTree {
    [System.Flags]
    public enum NodeArgFlags {
        None = 0,
        Bool = 1,
        Int = 2,
        Float = 4,
        String = 8
    }
}
