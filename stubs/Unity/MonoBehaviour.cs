// Stand-in for Unity's MonoBehaviour and ScriptableObject (UnityEngine), with the lifecycle messages Unity sends, found by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
            return so;
        }
    }

    internal static class Lifecycle
    {
        internal static bool defer;
        internal static readonly List<MonoBehaviour> live = new(), starting = new(), pending = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        internal static void Call(object target, string message)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                methods[(type, message)] = m;
            }
            if (m == null) return;
            // Handlers are looked up only as parameterless methods, and the return value is
            // dropped, so an IEnumerator Start runs none of its body, unlike Unity, which runs it
            // as a coroutine.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable in line with its object's activity and its enabled flag.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.owner == null) return;
            bool active = mb.owner.activeInHierarchy;
            if (active && !mb.awoken)
            {
                if (defer) { if (!pending.Contains(mb)) pending.Add(mb); return; }
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed) return;
            }
            bool on = mb.awoken && mb.enabledValue && mb.owner.activeInHierarchy;
            if (on == mb.onEnabled) return;
            mb.onEnabled = on;
            if (!on) { Call(mb, "OnDisable"); return; }
            Call(mb, "OnEnable");
            if (!mb.started && !starting.Contains(mb)) starting.Add(mb);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) Refresh(mb);
            foreach (var child in go.transform.children.ToArray())
                RefreshTree(child.gameObject);
        }

        internal static void Flush()
        {
            while (pending.Count > 0)
            {
                var batch = pending.OrderBy(mb => mb.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0).ToList();
                pending.Clear();
                foreach (var mb in batch) Refresh(mb);
            }
        }

        internal static void DestroyTree(GameObject go)
        {
            if (go.destroyed || go.destroying) return;
            var tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
            tree.ForEach(g => g.destroying = true);
            foreach (var g in tree)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
            foreach (var g in tree)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                    c.destroyed = true;
                }
                g.destroyed = true;
                GameObject.all.Remove(g);
            }
            go.transform.parentTransform?.children.Remove(go.transform);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed || c is Transform || c.owner.destroying) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
            c.owner.components.Remove(c);
        }

        internal static void RunStarts()
        {
            for (int i = 0; i < starting.Count; i++)
            {
                var mb = starting[i];
                if (mb.destroyed || mb.started || !mb.onEnabled) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            starting.Clear();
        }

        internal static void RunAll(string message)
        {
            live.RemoveAll(mb => mb.destroyed);
            foreach (var mb in live.ToArray())
                if (!mb.destroyed && mb.onEnabled && mb.started) Call(mb, message);
        }

        internal static void Reset()
        {
            defer = false;
            live.Clear();
            starting.Clear();
            pending.Clear();
            foreach (var go in GameObject.all)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            GameObject.all.Clear();
        }
    }
}
