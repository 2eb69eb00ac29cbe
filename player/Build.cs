// What Unity's scene deserializer does for the scene builders: objects, components, serialized fields, persistent listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Architecture;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    public static class B
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Parents are GameObjects or components (their GameObject).
        public static GameObject Go(string name, Object parent = null, bool active = true)
        {
            var go = new GameObject(name);
            var p = parent as GameObject ?? (parent as Component)?.gameObject;
            if (p != null) go.transform.SetParent(p.transform, false);
            if (!active) go.SetActive(false);
            return go;
        }

        // Adds T and assigns its serialized fields by name, as a scene file would.
        public static T Add<T>(this GameObject go, params (string field, object value)[] fields) where T : Component
        {
            var c = go.GetComponent<T>();
            if (c == null) c = go.AddComponent<T>();
            foreach (var (f, v) in fields) Set(c, f, v);
            return c;
        }

        public static T Set<T>(T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Flags);
                if (f != null) { f.SetValue(target, value); return target; }
                var p = t.GetProperty(field, Flags);
                if (p != null && p.CanWrite) { p.SetValue(target, value); return target; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static List<T> L<T>(params T[] items) => items.ToList();

        public static AudioLibraryEntryReference Sound(string id) => new() { ids = L(id) };

        public static TextMeshProUGUI Label(Button b) => b.GetComponent<TextMeshProUGUI>();

        public static TextMeshProUGUI Text(string name, Object parent, string text = "", bool active = true)
        {
            var t = Go(name, parent, active).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        // A button whose persistent listeners call the given handlers; its label is a text on the same object.
        public static Button Btn(string name, Object parent, string label, params Action[] onClick)
        {
            var go = Go(name, parent);
            go.AddComponent<TextMeshProUGUI>().text = label;
            var b = go.AddComponent<Button>();
            foreach (var a in onClick) b.onClick.AddListener(() => a());
            return b;
        }

        // A persistent listener inside a prefab: bound when the copy wakes, so each copy calls its own component.
        public static void Call(GameObject go, Component target, string method) =>
            go.Add<PersistentCall>(("target", target), ("method", method));

        public static Image Img(string name, Object parent, string art = null) =>
            Go(name, parent).Add<Image>(("sprite", art == null ? null : Art(art)));

        public static ViewMono View(string name, Object parent, bool open = false) => Go(name, parent).Add<ViewMono>(("startOpened", open));

        // Blank placeholder art: a named sprite on a 1x1 texture.
        public static Sprite Art(string name) => Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    }

    public class PersistentCall : MonoBehaviour
    {
        public Component target;
        public string method;

        void Awake()
        {
            var handler = target.GetType().GetMethod(method);
            GetComponent<Button>().onClick.AddListener(() => handler.Invoke(target, null));
        }
    }

    // An event trigger's pointer entries, as a scene sets them: enter and exit call the given handlers.
    public class PointerTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Action enter, exit;
        public void OnPointerEnter(PointerEventData eventData) => enter();
        public void OnPointerExit(PointerEventData eventData) => exit();
    }
}
