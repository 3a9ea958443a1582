// Stands in for Unity's engine: the values a coroutine yields (YieldInstruction, WaitForSeconds,
// WaitForEndOfFrame) and the Coroutine handle that StartCoroutine returns.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object wait;
        internal int waitFrame;
        internal float waitUntil;
        internal bool done;
    }
}
