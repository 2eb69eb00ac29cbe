// Stand-in for Unity's GameObject, Component, Transform and Behaviour (UnityEngine): hierarchy, activity, components.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        internal bool activeSelfValue = true, isPrefab, destroying;
        internal string sceneName;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            sceneName = SceneManager.CreationScene;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        // A prefab (template) never runs lifecycle, is in no scene and is not found; Instantiate makes live copies of it.
        public static GameObject CreatePrefab(string name) => new GameObject(name) { isPrefab = true };

        // While true, Awake/OnEnable of new behaviours wait; setting it back to false runs them in [DefaultExecutionOrder].
        public static bool DeferAwake
        {
            get => Lifecycle.defer;
            set { Lifecycle.defer = value; if (!value) Lifecycle.Flush(); }
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && ActiveChain && !transform.root.gameObject.isPrefab;
        internal bool ActiveChain => activeSelfValue && (transform.parent == null || transform.parent.gameObject.ActiveChain);
        public Scene scene => new Scene(transform.root.gameObject.sceneName);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            activeSelfValue = value;
            Lifecycle.RefreshTree(this);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Lifecycle.live.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) Lifecycle.Refresh(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T[] GetComponents<T>() => Collect<T>(false, true).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var l = Collect<T>(true, includeInactive);
            return l.Count > 0 ? l[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(true, includeInactive).ToArray();

        /// <summary>
        /// Inactive GameObjects are searched too here, unlike Unity, whose parameterless
        /// GetComponentInParent returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        List<T> Collect<T>(bool deep, bool includeInactive, List<T> into = null)
        {
            into ??= new List<T>();
            if (!includeInactive && !ActiveChain) return into;
            foreach (var c in components)
                if (c is T t && !c.destroyed) into.Add(t);
            if (deep)
                foreach (var child in transform.children)
                    child.gameObject.Collect(true, includeInactive, into);
            return into;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb) Lifecycle.Refresh(mb);
            }
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Quaternion localRotation { get => Quaternion.Euler(localEulerAngles); set => localEulerAngles = value.eulerAngles; }
        /// <summary>
        /// Parents are ignored here, so rotation is just the local rotation; in Unity it is the
        /// world rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// A root Transform is left where it is here, while Unity reorders root objects within
        /// their scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// worldPositionStays is ignored here: local position, rotation and scale keep their
        /// values, whereas Unity with true adjusts them so the world pose stays the same.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            for (var p = newParent; p != null; p = p.parentTransform)
                if (p == this) return;
            var oldRoot = root.gameObject;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (newParent == null)
            {
                gameObject.sceneName = oldRoot.sceneName;
                gameObject.isPrefab = oldRoot.isPrefab;
            }
            Lifecycle.RefreshTree(gameObject);
        }
    }
}
