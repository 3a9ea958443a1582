/*
 * Gives each GameObject its own runtime copy of a shared behaviour tree asset and ticks it at a
 * set rate, while a static per-object log keeps recent tree events. Init clones the asset into a
 * private instance, checks every node (initialising actions against this GameObject) and turns
 * m_updateFrequency into an interval held in m_hz. Update then uses that interval to decide when
 * to tick. Init must run before the first Update, because m_hz starts at -1 and Update
 * dereferences the instance whenever m_hz is negative.
 */
using BTree;
using System.Collections.Generic;
using UnityEngine;

//this is a gameObject's link back to the scriptable object version of the behaviour tree
// processing nodes on the scripatable version will share memory among many gameObjects...
//   that's bad!!

public class BTreeController : MonoBehaviour
{
    //--- event logging ---

    public class BTreeLog
    {
        public float time;
        public NodeType nodeType;
        public string name;
        public string eventType;
        public string eventText;
        public string notes;

        public BTreeLog (NodeType nt, string n, string et, string t, string no)
        {
            // Time.time is read when the entry is built, so each entry holds the game time in
            // seconds at which it was logged.
            time = Time.time;
            nodeType = nt;
            name = n;
            eventType = et;
            eventText = t;
            notes = no;
        }
    }

    /// <summary>
    /// Shared by every controller and keyed by GameObject; each queue is capped at 200 entries,
    /// with the oldest dropped first.
    /// </summary>
    public static Dictionary <GameObject, Queue <BTreeLog>> EventLog = new Dictionary <GameObject,Queue <BTreeLog>>();

    public static void LogEvent (GameObject obj, BTree.Node node, string eventType, string eventText, string notes)
    {
        Queue <BTreeLog> log;
        // An object's first event starts a new queue, which the store at the end of the method
        // registers; for an existing queue that store writes back the same reference.
        if (!EventLog.TryGetValue (obj, out log))
            log = new Queue <BTreeLog>();
        // Only action and decorator nodes get a name; other node types log an empty name, and a
        // null node also gets the Unknown type.
        string nodeName = string.Empty;
        if (node != null) {
            if (node.Type == NodeType.Action)
                nodeName = node.actionClassName;
            else if (node.Type == NodeType.Decorator)
                nodeName = node.decoratorType.ToString();
        }
        log.Enqueue (new BTreeLog ((node != null ? node.Type : NodeType.Unknown), nodeName, eventType, eventText, notes));
        // The cap is enforced after enqueueing, so a 201st entry pushes out the oldest and the
        // count stays at 200.
        if (log.Count > 200)
            log.Dequeue();
        EventLog [obj] = log;
    }

    //-----------------------------------

    public BTree.Node Root
    {
        get
        {
            // Stays null until Init has cloned the asset, and also when Init returned early
            // because no tree was assigned.
            if (m_treeInstance != null)
                return m_treeInstance.Tree.Root;
            return null;
        }
    }

    /// <summary>
    /// Init copies this asset rather than running it directly, so ticking nodes never shares node
    /// state between objects that use the same asset.
    /// </summary>
    public BTreeObject m_behaviourTree; //can't be modified while the game is running
    public int m_updateFrequency = -1; // number of updates per second. -1 or less is infinite 0 = none

    private float m_lastUpdateTime;
    private float m_nextUpdateTime;

    /// <summary>
    /// Seconds between ticks: negative ticks every frame, zero never ticks, positive is the
    /// interval. For example, a frequency of 4 gives 0.25.
    /// </summary>
    private float m_hz = -1f;
    private BTreeObject m_treeInstance;

    public void Init()
    {
        if (m_behaviourTree == null) {
            Error.Log (name + " has a BTreeController without a Behaviour Tree!");
            Destroy (this);
            return;
        }
        m_treeInstance = ScriptableObject.CreateInstance <BTreeObject>();
        m_treeInstance.Load (m_behaviourTree);
        // Validation runs on the copy because action initialisation binds each action to this
        // GameObject.
        if (!ValidateNodes (m_treeInstance.Tree.Root)) {
            // Zero stops Update from ticking during the rest of this frame, before Destroy takes
            // effect.
            m_hz = 0;
            Destroy (this);
            return;
        }
        if (m_updateFrequency > 0)
            m_hz = 1f / m_updateFrequency;
        else if (m_updateFrequency < 0)
            m_hz = -1;
        else
            m_hz = 0;
    }

    /// <summary>
    /// Debug dump of a subtree, depth first, indented four spaces plus four more per level, so
    /// depth 0 already has one level of indent.
    /// </summary>
    private void PrintTree (BTree.Node node, int depth)
    {
        string s = "    ";
        for (int i = 0; i < depth; i++)
            s += "    ";
        D.Log (s + " >> " + node.Type + "  " + (node.Type == NodeType.Decorator ? "Decorator=" + node.decoratorType : ""));
        foreach (BTree.Node n in node.Children) {
            PrintTree (n, depth + 1);
        }
    }

    private void Update()
    {
        // m_nextUpdateTime starts at zero, so with a positive interval the first frame ticks at
        // once, and later ticks wait until Time.time reaches the scheduled time.
        if (m_hz < 0 || (m_hz > 0 && Time.time >= m_nextUpdateTime)) {
            float t = Time.time;
            // dt is the time since the last tick, not the frame delta. With an interval of 0.25 it
            // is about 0.25 s, rounded up to frame boundaries. The first tick measures from time
            // zero.
            float dt = t - m_lastUpdateTime;
            if (!m_treeInstance.Tree.Update (gameObject, dt))
                Error.Log ("Tree update failed!");
            m_lastUpdateTime = t;
            // The next tick is scheduled from the actual tick time, not from the previous target,
            // so a late frame delays later ticks instead of letting them catch up.
            m_nextUpdateTime = t + m_hz;
        }
    }

    /// <summary>
    /// Recursive, depth-first check that stops at the first failure. Action nodes must initialise,
    /// and every other node, the root included, needs at least one child. Children of action nodes
    /// are checked too.
    /// </summary>
    private bool ValidateNodes (Node node)
    {

        if (node.Type == NodeType.Action) {
            if (!node.InitAction (gameObject)) {
                D.assert (false, gameObject.name + ":" + node.actionClassName + " did not initialize properly. Make sure the class name is correct, and the action is implemented.", true);
                return false;
            }
        } else if (node.Children.Count == 0) {
            Error.Log (name + " has a malformed tree: " + node.Type + " node has no children");
            return false;
        }
        foreach (Node child in node.Children) {
            if (!ValidateNodes (child))
                return false;
        }
        return true;
    }
}
