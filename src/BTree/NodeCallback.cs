/*
 * Calls a method, found by name through reflection, with optional fixed int, float and string
 * values appended to the caller's arguments. Configure must run before Invoke: it resolves
 * actionName to a type and methodName to a method on that type. Invoke passes the resolved Type
 * object as the invocation target.
 */
using System.Reflection;
using System;

namespace BTree {

    [Serializable]
    public class NodeCallback {
        public string methodName = String.Empty;
        public string actionName = String.Empty; // The Action that is to run
        // -----------------------------------------------
        public bool enabled;

        public bool useIntParam;
        public int intParam;

        public bool useFloatParam;
        public float floatParam;

        public bool useStringParam;
        public string stringParam = String.Empty;

        private Type callbackClass; // The class that defines our method
        private MethodInfo callbackMethod; // Our method

        public NodeCallback() {
        }

        public void Configure() {
            callbackClass = Type.GetType(actionName);
            // If actionName resolves to no type, callbackClass is null and this call throws before
            // enabled is set.
            callbackMethod = callbackClass.GetMethod(methodName);

            enabled = true;
        }

        public object Invoke(object[] args) {
            object returnValue = null;

            if (callbackMethod != null && callbackClass != null) {
                // Extra values are appended in the fixed order int, float, string; for example,
                // args {x} with the int and string values enabled becomes {x, intParam,
                // stringParam}.
                AppendCallbackParamaters(ref args);
                returnValue = callbackMethod.Invoke(callbackClass, args);
            } else {
                Error.Log("Failed to invoke node callback: callback or instance is null");
            }

            return returnValue;
        }

        private void AppendCallbackParamaters(ref object[] args) {
            if (useIntParam || useFloatParam || useStringParam) {
                if (args == null) {
                    args = new object[0];
                }

                if (useIntParam) {
                    Array.Resize(ref args, args.Length + 1);
                    args[args.Length - 1] = intParam;
                }
                if (useFloatParam) {
                    Array.Resize(ref args, args.Length + 1);
                    args[args.Length - 1] = floatParam;
                }
                if (useStringParam) {
                    Array.Resize(ref args, args.Length + 1);
                    args[args.Length - 1] = stringParam;
                }
            }
        }

        public NodeCallback Clone() {
            // The resolved Type and MethodInfo references are copied along with the settings, so a
            // clone of a configured callback can be invoked without calling Configure.
            return this.MemberwiseClone() as NodeCallback;
        }
    }
}
