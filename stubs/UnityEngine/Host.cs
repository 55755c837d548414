// Stand-in for Unity's player loop, driven by the host: Engine.Frame/Run/Reset, message dispatch, lifecycle, Destroy, Invoke and coroutine scheduling, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<Scheduled> s_Invokes = new List<Scheduled>();
        static readonly List<Routine> s_Routines = new List<Routine>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_Updaters = new List<MonoBehaviour>();
        static readonly string[] s_FrameMessages = { "FixedUpdate", "Update", "LateUpdate", "OnGUI" };
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static bool s_AnyDestroyed;
        static long s_Seq;

        class Scheduled { public MonoBehaviour target; public string name; public double due; public float rate; public int minFrame; public long seq; public bool removed; }
        class Routine { public MonoBehaviour owner; public IEnumerator e; public int minFrame; }

        // ---- host API ----

        /// <summary>One frame: Start for new scripts, FixedUpdate + physics/trigger callbacks, Update, animators,
        /// due Invokes and coroutines, LateUpdate, OnGUI, the end-of-frame destroys, then the grids' layout.</summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.Advance(deltaTime);
            RunStarts();
            // FixedUpdate and the physics step run exactly once per Frame with that frame's
            // deltaTime, whereas Unity runs them zero or more times per frame on its fixed
            // timestep.
            Broadcast("FixedUpdate");
            Physics2D.Step(Time.deltaTime);
            RunStarts();
            Broadcast("Update");
            Animator.StepAll(Time.deltaTime);
            RunInvokes();
            RunRoutines();
            Broadcast("LateUpdate");
            GUI.labels.Clear();
            Broadcast("OnGUI");
            ProcessDestroys();
            foreach (UI.GridLayoutGroup grid in UI.GridLayoutGroup.s_Grids.ToArray()) grid.Layout();
            Input.EndFrame();
        }

        /// <summary>Frames of deltaTime until that much unscaled time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++) Frame(deltaTime);
        }

        /// <summary>Destroys every object (no messages), clears invokes, coroutines, time, input, physics, Resources cache and PlayerPrefs cache.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects) MarkDestroyed(go);
            s_Objects.Clear();
            s_PendingDestroy.Clear();
            s_Invokes.Clear();
            s_Routines.Clear();
            s_StartQueue.Clear();
            s_Updaters.Clear();
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Screen.Reset();
            RenderSettings.Reset();
            Animator.Reset();
            EventSystems.BaseRaycaster.s_Raycasters.Clear();
            UI.GridLayoutGroup.s_Grids.Clear();
        }

        // ---- registry and lifecycle ----

        internal static void Register(GameObject go)
        {
            go.m_InScene = true;
            s_Objects.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (go.m_InScene)
            {
                Physics2D.Added(c);
                if (go.activeInHierarchy) Activate(c);
            }
            return c;
        }

        // Awake once, then OnEnable if enabled: a component joining an active hierarchy.
        static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_StartQueue.Add(mb);
                if (s_FrameMessages.Any(m => FindMethod(mb.GetType(), m) != null)) s_Updaters.Add(mb);
                SendMessage(mb, "Awake");
            }
            if (mb.enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) SendMessage(mb, "OnEnable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.m_GameObject.m_InScene || !mb.m_GameObject.activeInHierarchy) return;
            if (b.enabled) Activate(mb);
            else if (mb.m_Awoken) SendMessage(mb, "OnDisable");
        }

        // Runs a change (SetActive, SetParent) and sends OnEnable/OnDisable to the objects whose activeInHierarchy it flips.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            if (!root.m_InScene) { change(); return; }
            var subtree = new List<GameObject>();
            Subtree(root.transform, subtree);
            var before = subtree.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < subtree.Count; i++)
            {
                GameObject g = subtree[i];
                bool now = g.activeInHierarchy;
                if (now == before[i]) continue;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (now) Activate(c);
                    else if (c is MonoBehaviour mb && mb.m_Awoken && mb.enabled && !mb.m_Destroyed) SendMessage(mb, "OnDisable");
                }
            }
        }

        static void Subtree(Transform t, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            foreach (Transform c in t.m_Children) Subtree(c, list);
        }

        internal static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed || obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            for (int i = 0; i < s_PendingDestroy.Count; i++) DestroyNow(s_PendingDestroy[i]);
            s_PendingDestroy.Clear();
            if (s_AnyDestroyed)
            {
                s_Objects.RemoveAll(g => g.m_Destroyed);
                s_Invokes.RemoveAll(s => s.target.m_Destroyed);
                s_Updaters.RemoveAll(mb => mb.m_Destroyed);
                s_AnyDestroyed = false;
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var subtree = new List<GameObject>();
                Subtree(go.transform, subtree);
                foreach (GameObject g in subtree)
                {
                    if (!g.m_InScene || !g.activeInHierarchy) continue;
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && mb.enabled && !mb.m_Destroyed) SendMessage(mb, "OnDisable");
                }
                foreach (GameObject g in subtree)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) SendMessage(mb, "OnDestroy");
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (GameObject g in subtree) MarkDestroyed(g);
            }
            else if (obj is Component comp)
            {
                if (comp is MonoBehaviour mb && mb.m_Awoken && mb.m_GameObject.m_InScene)
                {
                    if (mb.enabled && mb.m_GameObject.activeInHierarchy) SendMessage(mb, "OnDisable");
                    SendMessage(mb, "OnDestroy");
                }
                comp.m_GameObject.m_Components.Remove(comp);
                comp.m_Destroyed = true;
                s_AnyDestroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void MarkDestroyed(GameObject g)
        {
            foreach (Component c in g.m_Components) c.m_Destroyed = true;
            g.m_Destroyed = true;
            s_AnyDestroyed = true;
        }

        // Application.Quit: OnApplicationQuit on every object first, then every object is destroyed (OnDisable, OnDestroy).
        internal static void Quit()
        {
            foreach (GameObject go in s_Objects.ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken) SendMessage(mb, "OnApplicationQuit");
            foreach (GameObject go in s_Objects.ToArray())
                if (go.transform.m_Parent == null) DestroyNow(go);
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_Invokes.Clear();
            s_Routines.Clear();
        }

        // ---- messages ----

        // A message by name on the runtime type: the most-derived declaration wins, any accessibility.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            s_Methods[(type, name)] = m;
            return m;
        }

        internal static bool SendMessage(Object target, string name, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            Call(target, m, arg);
            return true;
        }

        internal static void Call(object target, MethodInfo m, object arg)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void Broadcast(string message)
        {
            int n = s_Updaters.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = s_Updaters[i];
                if (mb.m_Started && mb.enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) SendMessage(mb, message);
            }
        }

        // Start, once, before a script's first Update (scripts awoken while Starts run get theirs in the same pass).
        static void RunStarts()
        {
            for (int i = 0; i < s_StartQueue.Count; i++)
            {
                MonoBehaviour mb = s_StartQueue[i];
                if (mb.m_Destroyed || mb.m_Started || !mb.enabled || !mb.m_GameObject.activeInHierarchy) continue;
                mb.m_Started = true;
                SendMessage(mb, "Start");
            }
            s_StartQueue.RemoveAll(mb => mb.m_Destroyed || mb.m_Started);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay, float rate) =>
            s_Invokes.Add(new Scheduled { target = mb, name = name, due = Time.s_Time + delay, rate = rate, minFrame = Time.frameCount + 1, seq = s_Seq++ });

        internal static void CancelInvoke(MonoBehaviour mb, string name) =>
            s_Invokes.RemoveAll(s => s.target == (object)mb && s.name == name && (s.removed = true));

        // The calls due this frame, in due-time order; a repeating call runs at most once a frame.
        static void RunInvokes()
        {
            if (Time.timeScale == 0f) return;
            var due = s_Invokes.Where(s => s.due <= Time.s_Time + 1e-6 && s.minFrame <= Time.frameCount)
                               .OrderBy(s => s.due).ThenBy(s => s.seq).ToList();
            foreach (Scheduled next in due)
            {
                if (next.removed) continue;
                if (next.target.m_Destroyed) { next.removed = true; s_Invokes.Remove(next); continue; }
                if (next.rate >= 0f) { next.due += next.rate; next.minFrame = Time.frameCount + 1; }
                else { next.removed = true; s_Invokes.Remove(next); }
                SendMessage(next.target, next.name);
            }
        }

        // ---- coroutines ----

        internal static void StartCoroutine(MonoBehaviour mb, IEnumerator e)
        {
            // Unity refuses to start a coroutine on an inactive object and logs an error; here the
            // first step runs whatever the owner's state, and RunRoutines drops the routine on the
            // next frame if the object is inactive.
            var r = new Routine { owner = mb, e = e };
            s_Routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            bool more;
            // Only MoveNext is called and the yielded value is never examined, so WaitForSeconds,
            // WaitForEndOfFrame and a yielded nested routine all resume on the next frame, and the
            // nested routine itself is never run; Unity waits on each of these.
            try { more = r.e.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { s_Routines.Remove(r); return; }
            r.minFrame = Time.frameCount + 1;
        }

        static void RunRoutines()
        {
            foreach (Routine r in s_Routines.ToArray())
            {
                if (r.owner.m_Destroyed || !r.owner.m_GameObject.activeInHierarchy) { s_Routines.Remove(r); continue; }
                if (r.minFrame <= Time.frameCount) Step(r);
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool placed = false, Vector3 position = default, Quaternion rotation = default)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original is GameObject g ? g : ((Component)original).m_GameObject;
            GameObject root = CloneTree(src, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component) Serialization.CopyFields(pair.Key, pair.Value, map);
            root.name = src.name + "(Clone)";
            if (parent != null)
            {
                root.transform.m_Parent = parent;
                parent.m_Children.Add(root.transform);
            }
            if (placed) { root.transform.position = position; root.transform.rotation = rotation; }
            var all = new List<GameObject>();
            Subtree(root.transform, all);
            foreach (GameObject go in all) { Register(go); foreach (Component c in go.m_Components) Physics2D.Added(c); }
            foreach (GameObject go in all)
                if (go.activeInHierarchy)
                    foreach (Component c in go.m_Components.ToArray()) Activate(c);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false, src.transform.GetType());
            go.layer = src.layer;
            go.tag = src.tag;
            go.SetActiveSilently(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                Component c = src.m_Components[i];
                if (c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                GameObject childCopy = CloneTree(child.m_GameObject, map);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            return go;
        }

        // ---- types ----

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        // A game (or engine) type by class name, as CreateInstance(string) and the Resources data name them.
        internal static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out Type found)) return found;
            foreach (Assembly a in new[] { Assembly.Load("Game"), typeof(Engine).Assembly })
                if ((found = a.GetTypes().FirstOrDefault(t => t.Name == name && !t.IsNested)) != null) break;
            return s_Types[name] = found;
        }
    }
}
