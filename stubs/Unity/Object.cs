// Stand-in for Unity's UnityEngine.Object: destroyed-equals-null, names, Instantiate (deep clone with in-tree remap), Destroy, DontDestroyOnLoad, FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Clone(original, parent, instantiateInWorldSpace);

        /// <summary>
        /// Destruction happens at once, with OnDisable and OnDestroy sent inside this call, unlike
        /// Unity, which delays it until after the current Update loop, so there the object still
        /// tests non-null until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) Lifecycle.DestroyTree(go);
            else if (obj is Component c) Lifecycle.DestroyComponent(c);
            else if (obj is not null) obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object moves its whole root into the kept scene here, while Unity accepts
            // only root objects or components on them and warns otherwise.
            if (go != null) go.transform.root.gameObject.sceneName = SceneManager.DontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            var all = FindObjectsOfType<T>(includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed || go.transform.root.gameObject.isPrefab || !includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        static Object Clone(Object original, Transform parent, bool worldStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // Any other object is copied field by field, shallowly and with unserialized
                // fields too, where Unity copies only serialized state.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c)
                    CopyFields(c, (Component)pair.Value, map);
            root.isPrefab = false;
            root.sceneName = SceneManager.CreationScene;
            if (parent != null) root.transform.SetParent(parent, worldStays);
            else Lifecycle.RefreshTree(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { isPrefab = true };
            go.activeSelfValue = src.activeSelfValue;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.parentTransform = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        // Unity copies serialized state only: public or [SerializeField] fields of game types, plus the stand-ins' own state.
#pragma warning disable SYSLIB0050 // Unity's rule is the old serializable flag
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabledValue = b.enabledValue;
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.localPosition = st.localPosition;
                dt.localEulerAngles = st.localEulerAngles;
                dt.localScale = st.localScale;
                return;
            }
            foreach (var f in SerializedFields(src.GetType()))
            {
                var v = f.GetValue(src);
                if (v is Delegate || v != null && !(v is Object || v is UnityEventBase || v.GetType().IsValueType || (v.GetType().Attributes & TypeAttributes.Serializable) != 0)) continue;
                f.SetValue(dst, CopyValue(v, map));
            }
        }

        static readonly Dictionary<Type, List<FieldInfo>> serializedFields = new();

        static List<FieldInfo> SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            var stubs = typeof(Object).Assembly;
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic && (f.Attributes & FieldAttributes.NotSerialized) == 0 || f.IsDefined(typeof(SerializeField)) || t.Assembly == stubs)
                        list.Add(f);
            return serializedFields[type] = list;
        }

#pragma warning restore SYSLIB0050

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case UnityEventBase e: return e.Copy();
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(arr.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(CopyValue(x, map));
                    return list;
                // Instances of other [Serializable] classes are shared between the original and
                // the clone here, unlike Unity, which copies them by value.
                default: return v;
            }
        }
    }
}
