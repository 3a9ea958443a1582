// Stands in for Unity's engine: its player loop. The stand-in's own entry for the host and tests:
// scenes, the frame loop with a fixed time step, messages sent by reflection (OnGUI included), coroutines,
// Destroy/Instantiate, and blank placeholder objects for art and prefabs that no file holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives every script through the shared gameObjects list. Step moves the clock by a fixed
    /// amount, starts new scripts and sends Update and LateUpdate, then moves agents and
    /// coroutines. It then flushes queued destroys and, last, applies any level load or quit asked
    /// for during the frame. Hooks are found by reflection on name and argument count and cached
    /// per type, so they may be private. Refresh and RefreshBehaviour keep each script's Awake,
    /// OnEnable and OnDisable in step with its object's activity, and do nothing while a scene
    /// builder runs. All state is static, so Reset must run between tests.
    /// </summary>
    public static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static string pendingLevel;
        static int suspended;
        internal static bool quitRequested;

        /// <summary>Seconds of game time a frame lasts (times Time.timeScale).</summary>
        public static float FixedStep = 1f / 30f;
        /// <summary>The folder Resources.Load reads from.</summary>
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>True once Application.Quit or SendApplicationQuit has ended the run.</summary>
        public static bool HasQuit { get; private set; }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Replaces the scene at once: destroys every object not kept by DontDestroyOnLoad, then
        /// runs the scene's builder; its objects wake (Awake, OnEnable) once the whole scene is built.</summary>
        public static void LoadScene(string name)
        {
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                Application.isLoadingLevel = false;
                return;
            }
            foreach (var go in SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroyOnLoad)) Destroy(go, true);
            Application.loadedLevelName = name;
            suspended++;
            try { build(); }
            finally { suspended--; }
            foreach (var go in SceneObjects().Where(g => g.transform.parent == null).ToList()) Refresh(go);
            Application.isLoadingLevel = false;
        }

        internal static void LoadLevel(string name) { pendingLevel = name; Application.isLoadingLevel = true; }

        public static void Step()
        {
            if (HasQuit) return;
            WWW.Settle();
            Time.frameCount++;
            // Unlike Unity, where deltaTime follows the wall clock, every frame here lasts exactly
            // FixedStep times timeScale; at the default 1/30 and a timeScale of 0.5, each frame
            // adds about 0.0167 s to Time.time.
            Time.deltaTime = FixedStep * Time.timeScale;
            Time.time += Time.deltaTime;
            // Unity reads the real clock for realtimeSinceStartup, but here it advances by
            // FixedStep each frame and ignores timeScale.
            Time.realtimeSinceStartup += FixedStep;
            RunStarts();
            foreach (var b in Running()) if (b.started && b.isOn) Send(b, "Update");
            NavMeshAgent.MoveAll(Time.deltaTime);
            RunCoroutines(false);
            foreach (var b in Running()) if (b.started && b.isOn) Send(b, "LateUpdate");
            FlushDestroyed();
            // OnGUI is sent only once per frame here, whereas Unity may call it several times per
            // frame, once per GUI event such as layout, repaint and input.
            SendOnGUI();
            RunCoroutines(true);
            FlushDestroyed();
            Input.EndFrame();
            if (pendingLevel != null) { var n = pendingLevel; pendingLevel = null; LoadScene(n); }
            if (quitRequested) SendApplicationQuit();
        }

        /// <summary>The frame's immediate-mode GUI pass: OnGUI to the running scripts that have it.</summary>
        internal static void SendOnGUI() { foreach (var b in Running()) if (b.started && b.isOn) Send(b, "OnGUI"); }

        public static void RunFrames(int frames) { for (int i = 0; i < frames && !HasQuit; i++) Step(); }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !HasQuit; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var b in Running(true)) Send(b, "OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }

        public static void SendApplicationQuit()
        {
            foreach (var b in Running(true)) Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (var go in SceneObjects().Where(g => g.transform.parent == null)) Destroy(go, true);
            HasQuit = true;
        }

        /// <summary>Destroys every object and clears time, coroutines, scenes in flight, cached resources,
        /// unsaved PlayerPrefs, log callbacks and input.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.Where(g => g.transform.parent == null).ToList()) Destroy(go, true);
            gameObjects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingLevel = null;
            quitRequested = HasQuit = false;
            Time.Reset();
            Application.Reset();
            Resources.cache.Clear();
            PlayerPrefs.Reset();
            WWW.Reset();
            Input.Reset();
        }

        public static GameObject Placeholder<T>(string name = null, bool prefab = false) where T : Component { return Placeholder(typeof(T), name, prefab); }

        /// <summary>A GameObject carrying the one script, its serialized fields filled as Unity leaves a
        /// fresh object (empty strings, lists and arrays) and those of engine-object types holding blank
        /// objects: children for GameObjects and components, except that a game script or a field named
        /// as a prefab or template gets a blank prefab of its own. A prefab is kept out of the scene: it
        /// gets no messages, and Instantiate makes live copies of it.</summary>
        public static GameObject Placeholder(Type scriptType, string name = null, bool prefab = false)
        {
            var go = new GameObject(name ?? scriptType.Name, false);
            var script = go.AddComponent(scriptType);
            if (script == null) return go;
            // Unity leaves an unassigned object reference null, but a placeholder's such fields
            // get blank objects, so scripts can run without art or prefabs.
            FillBlanks(script, go.transform, 0);
            if (!prefab) { go.inScene = true; Refresh(go); }
            return go;
        }

        /// <summary>Blanks for the object's empty engine-object fields, and for theirs, a few levels deep.</summary>
        static void FillBlanks(object script, Transform parent, int depth)
        {
            FillDefaults(script, 0);
            if (depth > 2) return;
            foreach (var f in SerializedFields(script.GetType()))
            {
                var v = f.GetValue(script);
                if (typeof(Object).IsAssignableFrom(f.FieldType) && v == null)
                    f.SetValue(script, Blank(f.FieldType, f.Name, parent, depth + 1));
                else if (v != null && f.FieldType.IsClass && f.FieldType != typeof(string) && !(v is Object) && !(v is IList))
                    FillGroup(v, f.Name, parent, depth);
            }
        }

        /// <summary>Scene objects held by a serializable class inside a script: blanks under a child of the group's name.</summary>
        static void FillGroup(object group, string name, Transform parent, int depth)
        {
            Transform holder = null;
            foreach (var f in SerializedFields(group.GetType()))
                if ((f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType)) && f.GetValue(group) == null)
                    f.SetValue(group, Blank(f.FieldType, f.Name, holder ?? (holder = new GameObject(name, false) { transform = { parent = parent } }.transform), depth + 1));
        }

        static Object Blank(Type type, string name, Transform parent, int depth)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var child = new GameObject(name, false);
                var lower = name.ToLowerInvariant();
                if (!lower.Contains("prefab") && !lower.Contains("template"))
                    child.transform.parent = parent;
                if (type == typeof(GameObject)) return child;
                if (type == typeof(Transform)) return child.transform;
                var c = child.AddComponent(type);
                FillBlanks(c, child.transform, depth);
                return c;
            }
            if (type.IsAbstract) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); FillDefaults(so, 0); return so; }
            try { var o = (Object)Activator.CreateInstance(type, true); o.name = name; return o; }
            catch (MissingMethodException) { return null; }
        }

        // ---- object lifetime and messages ----

        internal static IEnumerable<GameObject> SceneObjects() { return gameObjects.Where(g => g.live).ToList(); }

        static List<MonoBehaviour> Running(bool awoken = false)
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in gameObjects.ToList())
                foreach (var c in go.components)
                    if (c is MonoBehaviour b && (awoken ? b.awoken && go.live && go.activeInHierarchy : b.isOn)) list.Add(b);
            return list;
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                var pending = Running().Where(b => !b.started).ToList();
                if (pending.Count == 0) return;
                foreach (var b in pending) if (b.isOn && !b.started) { b.started = true; Send(b, "Start"); }
            }
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b) RefreshBehaviour(b);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void RefreshBehaviour(MonoBehaviour b)
        {
            if (b.destroyed || suspended > 0) return;
            var go = b.gameObject;
            bool active = go.live && go.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed) return;
                active = go.live && go.activeInHierarchy;
            }
            bool on = active && b.enabled;
            if (on && !b.isOn) { b.isOn = true; Send(b, "OnEnable"); }
            else if (!on && b.isOn) { b.isOn = false; Send(b, "OnDisable"); }
            if (!active) StopCoroutines(b, null);
        }

        internal static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var key = (b.GetType(), message, args.Length);
            MethodInfo m;
            if (!messages.TryGetValue(key, out m))
            {
                for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(Members).FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                messages[key] = m;
            }
            if (m == null) return;
            try
            {
                var r = m.Invoke(b, args.Length == 0 ? null : args);
                if (r is IEnumerator e) StartCoroutine(b, e, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static GameObject GameObjectOf(Object o) { return o as GameObject ?? (o as Component)?.gameObject; }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (!immediate) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); return; }
            if (obj is GameObject go)
            {
                DestroyTree(go);
                go.transform.Detach();
            }
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.Skip(1).ToArray()) DestroyComponent(c);
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            gameObjects.RemoveAll(g => ReferenceEquals(g, go));
            go.transform.destroyed = go.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.isOn) { b.isOn = false; Send(b, "OnDisable"); }
                StopCoroutines(b, null);
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.go.components.Remove(c);
            c.destroyed = true;
        }

        static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                Destroy(o, true);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.gameObject == null || !owner.gameObject.live || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = name };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (var c in coroutines) if (c.owner == (object)owner && (name == null || c.methodName == name)) c.done = true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.wait is WaitForEndOfFrame != endOfFrame) continue;
                bool later = Time.frameCount > c.waitFrame;
                bool ready = c.wait is WaitForEndOfFrame ? true
                    : c.wait is WaitForSeconds ? later && Time.time >= c.waitUntil
                    : c.wait is WWW w ? later && w.isDone
                    : c.wait is Coroutine ch ? ch.done
                    : later;
                if (ready) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c.done) return;
            if (!more)
            {
                c.done = true;
                foreach (var p in coroutines.ToArray()) if (!p.done && p.wait == c) Advance(p);
                return;
            }
            c.wait = c.routine.Current;
            c.waitFrame = Time.frameCount;
            // as Unity does, waiting coroutines resume in the order they yielded, not the order they started
            coroutines.Remove(c);
            coroutines.Add(c);
            if (c.wait is WaitForSeconds s) c.waitUntil = Time.time + s.seconds;
        }

        // ---- serialized fields: Instantiate and fresh objects ----

        static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
                || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; !IsEngineBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(Members))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        yield return f;
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
                || (t.IsClass && !t.IsAbstract && t != typeof(object) && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        /// <summary>Leaves no serialized string, list, array or plain serializable object null, as Unity's loading does.</summary>
        internal static void FillDefaults(object o, int depth)
        {
            if (o == null || depth > 7 || o is string || o.GetType().IsValueType) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(o);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t)) v = Activator.CreateInstance(t);
                    else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && depth < 7 && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
                    else continue;
                    f.SetValue(o, v);
                }
                if (v is IList list && !(v is Array a && a.GetType().GetElementType().IsValueType)) { foreach (var e in list) if (!(e is Object)) FillDefaults(e, depth + 1); }
                else if (t.IsClass && t != typeof(string) && !(v is Object)) FillDefaults(v, depth + 1);
            }
        }

        internal static Object Clone(Object original)
        {
            var src = GameObjectOf(original);
            if (src == null)
            {
                Object copy;
                if (original is ScriptableObject)
                {
                    copy = ScriptableObject.CreateInstance(original.GetType());
                    CopyFields(original, copy, null, 0);
                }
                else copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = src.transform.position;
            root.transform.localRotation = src.transform.rotation;
            foreach (var kv in map.ToList())
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map, 0);
            root.inScene = true;
            Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, Object> map)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, hideFlags = src.hideFlags };
            if (!src.activeSelf) go.SetActive(false);
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) go.transform.parent = parent;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.go = go;
                go.components.Add(cc);
                map[c] = cc;
                if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
            }
            foreach (var child in src.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        // Scripts copy their serialized fields; the stand-ins' own engine and library components copy all their state.
        static void CopyFields(object src, object dst, Dictionary<object, Object> map, int depth)
        {
            bool all = src is Object && src.GetType().Assembly == typeof(Engine).Assembly;
            var fields = all ? AllFields(src.GetType()) : SerializedFields(src.GetType());
            foreach (var f in fields) f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; !IsEngineBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(Members)) if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
        }

        static object CloneValue(object v, Dictionary<object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) { Object m; return map != null && map.TryGetValue(o, out m) ? m : o; }
            var t = v.GetType();
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (IsList(t))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(CloneValue(e, map, depth));
                return n;
            }
            if (t.IsSerializable && !t.IsGenericType && !(v is Delegate) && depth < 7 && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var n = Activator.CreateInstance(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
