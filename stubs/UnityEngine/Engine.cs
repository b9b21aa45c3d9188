// A plain stand-in for the Unity engine's player loop and object store, written for this project: the
// scene's objects, the message calls (Awake, OnEnable, Start, Update, OnGUI, OnDisable, OnDestroy) found
// by reflection, coroutines, deferred and immediate destruction, and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Engine
    {
        private sealed class ByReference : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> Scripts = new List<MonoBehaviour>();
        private static readonly List<Object> Doomed = new List<Object>();
        private static readonly List<Coroutine> Routines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Attach(GameObject go, Component c)
        {
            c.owner = go;
            go.components.Add(c);
            if (c is MonoBehaviour m) Scripts.Add(m);
        }

        // ---- messages ----

        private static MethodInfo Message(Type type, string name)
        {
            if (Messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Messages[(type, name)] = found;
        }

        /// <summary>Calls a message; an exception is logged, as the engine does, and does not stop the frame.</summary>
        internal static void Send(MonoBehaviour m, string name)
        {
            var method = Message(m.GetType(), name);
            if (method == null) return;
            try { method.Invoke(m, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Awaken(Component c)
        {
            if (c is not MonoBehaviour m || m.awoken || !c.owner.activeInHierarchy) return;
            m.awoken = true;
            Send(m, "Awake");
            if (m.Running) Send(m, "OnEnable");
        }

        internal static IEnumerable<GameObject> Tree(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !root.activeInHierarchy) yield break;
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var g in Tree(child.gameObject, includeInactive)) yield return g;
        }

        internal static List<MonoBehaviour> Behaviours(GameObject root)
            => Tree(root, true).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>After an object turned active or inactive: Awake, OnEnable or OnDisable where the state changed.</summary>
        internal static void ActiveChanged(GameObject root, List<MonoBehaviour> before)
        {
            foreach (var m in Behaviours(root))
            {
                if (!m.awoken && m.gameObject.activeInHierarchy) { m.awoken = true; Send(m, "Awake"); }
                EnabledChanged(m, before.Contains(m));
            }
            StopCoroutines(c => !c.owner.gameObject.activeInHierarchy);
        }

        internal static void EnabledChanged(MonoBehaviour m, bool was)
        {
            if (!was && m.Running) Send(m, "OnEnable");
            else if (was && !m.Running) Send(m, "OnDisable");
        }

        // ---- destruction ----

        internal static void DestroyLater(Object obj)
        {
            if (obj && !Doomed.Any(d => ReferenceEquals(d, obj))) Doomed.Add(obj);
        }

        internal static void DestroyDoomed()
        {
            while (Doomed.Count > 0)
            {
                var list = Doomed.ToList();
                Doomed.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            // A Transform is skipped without a word here, unlike Unity, which logs an error that a
            // Transform component can't be destroyed and that Destroy should be called on its game
            // object instead.
            if (!obj || obj is Transform) return;
            if (obj is GameObject go)
            {
                var all = Tree(go, true).ToList();
                foreach (var m in Behaviours(go)) Ending(m);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                foreach (var g in all)
                {
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                }
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour m) Ending(m);
                c.destroyed = true;
                c.owner?.components.Remove(c);
            }
            else obj.destroyed = true;
            Scripts.RemoveAll(m => m.destroyed);
            StopCoroutines(r => r.owner.destroyed);
        }

        private static void Ending(MonoBehaviour m)
        {
            if (m.Running) Send(m, "OnDisable");
            if (m.awoken) Send(m, "OnDestroy");
        }

        // ---- finding ----

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            var live = objects.Where(g => !g.asset && !g.destroyed && (includeInactive || g.activeInHierarchy)).ToList();
            if (typeof(GameObject).IsAssignableFrom(type)) return live;
            // Only game objects and their components are searched here, so a type such as a
            // ScriptableObject is never found, unlike Unity, whose FindObjectsOfType also returns
            // loaded objects of other Object types.
            return live.SelectMany(g => g.components).Where(type.IsInstanceOfType);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, (Vector3 pos, Quaternion rot)? at)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only game objects and components can be copied here; an original of any other Object
            // type, such as a ScriptableObject, throws, unlike Unity, which instantiates such
            // objects too.
            var source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new NotSupportedException("the stand-in copies game objects and components only");
            var map = new Dictionary<object, object>(new ByReference());
            var pairs = new List<(Component from, Component to)>();
            var root = Shell(source, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            root.name = source.name + "(Clone)";
            var t = root.transform;
            t.SetParent(parent, false);
            if (at is var (pos, rot)) t.SetPositionAndRotation(pos, rot);
            foreach (var g in Tree(root, true).ToList())
                foreach (var c in g.components.ToList()) Awaken(c);
            return original is GameObject ? root : (Object)map[original];
        }

        // A copy of the object and its children with new, empty components of the same types.
        private static GameObject Shell(GameObject from, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var to = new GameObject(from.name, false) { layer = from.layer, tag = from.tag, hideFlags = from.hideFlags, active = from.activeSelf };
            map[from] = to;
            foreach (var c in from.components)
            {
                Component copy;
                if (c is Transform ft)
                    copy = new Transform { localPosition = ft.localPosition, localRotation = ft.localRotation, localScale = ft.localScale };
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    pairs.Add((c, copy));
                }
                Attach(to, copy);
                map[c] = copy;
            }
            foreach (var child in from.transform.children)
            {
                var ct = Shell(child.gameObject, map, pairs).transform;
                ct.parentTransform = to.transform;
                to.transform.children.Add(ct);
            }
            return to;
        }

        // Every field below Component, except MonoBehaviour's own bookkeeping; references into the copied
        // hierarchy point at the copies, lists and arrays are new.
        private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                // Every instance field is copied here, private ones without SerializeField
                // included, unlike Unity, whose Instantiate copies only serialized fields and
                // leaves the copy's other fields at their defaults.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly || !f.FieldType.IsValueType) f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                // The copy gets a new, empty event, so listeners set up in the inspector are lost,
                // unlike Unity, which copies an event's persistent listeners to the clone.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
                case Array a:
                    var copy = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                    return copy;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) l.Add(CopyValue(item, map));
                    return l;
                // Any other object is shared between original and copy, so a serializable plain
                // class field points at the same instance in both, unlike Unity, which gives the
                // clone its own copy of such a field.
                default: return v;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Step(c);
            if (!c.done) Routines.Add(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var c in Routines.Where(which).ToList()) c.done = true;
            Routines.RemoveAll(c => c.done);
        }

        // Runs the routine until it waits; a yielded IEnumerator runs inside it, and an exception ends it.
        private static void Step(Coroutine c)
        {
            c.waitFor = null;
            c.frame = Time.frameCount;
            while (c.stack.Count > 0 && !c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator inner: c.stack.Push(inner); continue;
                    case WaitForSecondsRealtime w: c.waitFor = Time.realtimeSinceStartup + w.seconds; return;
                    case var other: c.waitFor = other; return;
                }
            }
            c.done = true;
        }

        private static bool Ready(Coroutine c) => c.waitFor switch
        {
            float until => Time.realtimeSinceStartup >= until,
            Coroutine other => other.done,
            _ => true,
        };

        // ---- the frame ----

        internal static void Frame(Action beforeGui)
        {
            foreach (var m in Scripts.ToList())
                if (m.Running && !m.started) { m.started = true; Send(m, "Start"); }
            foreach (var m in Scripts.ToList())
                if (m.Running && m.started) Send(m, "Update");
            foreach (var c in Routines.ToList())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (c.frame != Time.frameCount && Ready(c)) Step(c);
            }
            Routines.RemoveAll(c => c.done);
            DestroyDoomed();
            beforeGui();
            // OnGUI is sent once a frame here, unlike Unity, which calls it several times a frame,
            // once for layout and again for each input and repaint event.
            foreach (var m in Scripts.ToList())
                if (m.Running) Send(m, "OnGUI");
            Event.current = null;
            DestroyDoomed();
        }

        /// <summary>The world box around a local box's eight corners, each put in the world by toWorld.</summary>
        internal static Bounds WorldBounds(Bounds local, Func<Vector3, Vector3> toWorld)
        {
            var b = new Bounds(toWorld(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(toWorld(local.center + new Vector3(
                    (i & 1) == 0 ? -local.extents.x : local.extents.x,
                    (i & 2) == 0 ? -local.extents.y : local.extents.y,
                    (i & 4) == 0 ? -local.extents.z : local.extents.z)));
            return b;
        }
    }
}
