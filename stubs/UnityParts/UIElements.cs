// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): an element tree with names, found by Q<T>(name); no layout.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Elements kept as a parent-linked tree, which Q&lt;T&gt; searches depth-first, the element
    /// itself before its children.
    /// </summary>
    public class VisualElement
    {
        readonly List<VisualElement> _children = new List<VisualElement>();

        public string name { get; set; }
        public object userData { get; set; }
        public VisualElement parent { get; private set; }
        public IEnumerable<VisualElement> Children() => _children;

        public void Add(VisualElement child)
        {
            child.parent?._children.Remove(child);
            child.parent = this;
            _children.Add(child);
        }
    }

    public class TemplateContainer : VisualElement { }

    public class Label : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class ListView : VisualElement
    {
        public Func<VisualElement> makeItem { get; set; }
        public float fixedItemHeight { get; set; }
    }

    public static class UQueryExtensions
    {
        /// <summary>
        /// className is never tested here, unlike UI Toolkit, where it filters by class.
        /// </summary>
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            if (e is T self && (name == null || e.name == name)) return self;
            foreach (var child in e.Children())
            {
                var found = child.Q<T>(name, className);
                if (found != null) return found;
            }
            return null;
        }
    }

    // The host gives the template a builder that creates the element tree (a UXML file would).
    public class VisualTreeAsset : Object
    {
        public Action<VisualElement> build;

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer();
            build?.Invoke(container);
            return container;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        public VisualElement rootVisualElement { get; } = new VisualElement();
    }
}
