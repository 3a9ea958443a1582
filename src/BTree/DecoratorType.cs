/*
 * Decorator kinds in the BTree namespace.
 */
namespace BTree {
    public enum DecoratorType {
        ControlStart,
        AlterStatus,
        Restart
    }
}
