/*
 * Holds the single bool, int, float and string argument that a behavior-tree node passes to an
 * action's start, update or stop call. Clone copies all four values into this existing instance
 * and does not create a new one.
 */
using System;

namespace BTree {

    [Serializable]
    public class ActionNodeArguments {
        public bool boolArg;
        public int intArg;
        public float floatArg;
        public string stringArg = String.Empty;

        public ActionNodeArguments() {
        }

        public override string ToString() {
            return String.Format("{0}, {1}, {2}, {3}", boolArg, intArg, floatArg, stringArg);
        }

        public void Clone(ActionNodeArguments otherArgs) {
            boolArg = otherArgs.boolArg;
            intArg = otherArgs.intArg;
            floatArg = otherArgs.floatArg;
            stringArg = otherArgs.stringArg;
        }
    }
}
