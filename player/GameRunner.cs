// The host's loop: starts the project and a scene, runs frames, feeds keys and clicks, and describes what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Architecture;
using Notifications;
using PRIRETRO;
using QFSW.QC;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    public sealed class GameRunner : IDisposable
    {
        GameRunner() { }

        public static GameRunner Start(string scene = "Startup")
        {
            // Clearing before installing gives each start fresh loop state.
            PlayerLoopHost.Reset();
            PlayerLoopHost.Install();
            // The machine's browser: an opened page is fetched through the web stand-in, redirects followed (sign-in: to the loopback port).
            Application.urlOpened += url => { if (url.StartsWith("http")) UnityWebRequest.Get(url).SendWebRequest(); };
            // Application.version, which saves record as appVersion, comes from version.txt.
            Application.SetVersion(Data.Read("version.txt").Trim());
            // Project-wide objects are built before the scene builders are registered and the
            // first scene loads.
            Scenes.Project.Build();
            SceneManager.RegisterSceneBuilder("Startup", Scenes.Startup.Build);
            SceneManager.RegisterSceneBuilder("MainMenu", Scenes.MainMenu.Build);
            SceneManager.RegisterSceneBuilder("MainScene", Scenes.Main.Build);
            SceneManager.LoadScene(scene);
            var runner = new GameRunner();
            // A few frames let the loaded scene's objects wake and start before the first command.
            runner.Frames(3);
            return runner;
        }

        public bool Quit => Application.quitRequested;

        public void Frames(int n)
        {
            // Stops early once quit is requested, so n is an upper bound.
            for (int i = 0; i < n && !Quit; i++) PlayerLoopHost.RunFrame();
        }

        // Game time, frame by frame; a short real pause per frame lets outside I/O (HTTP) keep pace.
        public void Wait(float seconds)
        {
            // Half a frame is subtracted so float drift cannot add a frame: with 0.1 s frames,
            // Wait(1) runs ten frames, not eleven.
            var end = Time.time + seconds - PlayerLoopHost.DeltaTime / 2;
            while (Time.time < end && !Quit)
            {
                PlayerLoopHost.RunFrame();
                Thread.Sleep(1);
            }
        }

        // The key is down in the next frame and released in the one after.
        public void Key(string name)
        {
            Keyboard.current.Press(ParseKey(name));
            Frames(2);
        }

        static Key ParseKey(string name)
        {
            var n = name.Trim().ToLowerInvariant();
            // Short aliases map to Input System names, e.g. "esc" to Escape, "ctrl" to LeftCtrl; a
            // single digit becomes a Digit key, so "3" is Digit3.
            n = n switch { "esc" => "escape", "ctrl" => "leftctrl", "shift" => "leftshift", "alt" => "leftalt", _ => n };
            if (n.Length == 1 && char.IsDigit(n[0])) n = "digit" + n;
            // An unknown name throws, which Execute reports as an error line.
            return Enum.TryParse<Key>(n, true, out var key) ? key : throw new ArgumentException("unknown key " + name);
        }

        // "Name" or "Name#2" (the second shown button of that name, in hierarchy order).
        public bool Click(string gameObjectName)
        {
            // Numbering counts only interactable shown buttons, so "#2" means the second of those,
            // not of all objects with that name.
            var button = ShownButtons(ShownObjects()).FirstOrDefault(b => b.label == gameObjectName).button;
            if (button == null) return false;
            // onClick is invoked directly, with no pointer events, and one frame then runs.
            button.onClick.Invoke();
            Frames(1);
            return true;
        }

        GameObject _hovered;

        // Moves the pointer onto a shown object ("Name" or "Name#2") that handles it: the one it was on hears the exit, the new one the enter.
        public bool Hover(string gameObjectName)
        {
            // Only shown objects with a pointer-enter handler are candidates, and only they are
            // numbered.
            var target = Labelled(ShownObjects().Where(g => g.GetComponent<IPointerEnterHandler>() != null).ToList())
                .FirstOrDefault(h => h.label == gameObjectName).item;
            if (target == null) return false;
            // Hovering the same object again sends it an exit and then an enter.
            if (_hovered != null) foreach (var h in _hovered.GetComponents<IPointerExitHandler>()) h.OnPointerExit(new PointerEventData());
            _hovered = target;
            foreach (var h in target.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData());
            return true;
        }

        public void Console(string text)
        {
            var console = Object.FindObjectOfType<QuantumConsole>();
            // Commands go only to an open console; otherwise the exception is reported by Execute.
            if (console == null || !console.IsActive) throw new InvalidOperationException("the console is not open");
            console.InvokeCommand(text);
        }

        // Types text into a shown input field, by its GameObject name.
        public bool Type(string field, string text)
        {
            // No "#N" numbering here: the first shown InputField with exactly that name wins.
            var input = ShownObjects().Select(g => g.GetComponent<InputField>()).FirstOrDefault(i => i != null && i.name == field);
            if (input != null) input.text = text;
            return input != null;
        }

        // Live objects in hierarchy order (roots in creation order, children in sibling order).
        static List<GameObject> Hierarchy()
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t.gameObject);
                for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i));
            }
            foreach (var root in Object.FindObjectsOfType<Transform>().Select(t => t.root).Distinct()) Walk(root);
            return list;
        }

        // A thing is seen when it is active and no view around it is closed.
        static bool Shown(GameObject go)
        {
            if (!go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var v = t.GetComponent<ViewMono>();
                // A closed view on the object itself or on any ancestor hides it, even when every
                // object is active.
                if (v != null && !v.IsVisible) return false;
            }
            return true;
        }

        static bool InNotice(GameObject go) => go.GetComponentInParent<NotificationBaseView>() != null;

        static IEnumerable<GameObject> ShownObjects() => Hierarchy().Where(Shown);

        static List<(string label, Button button)> ShownButtons(IEnumerable<GameObject> shown) =>
            Labelled(shown.Select(g => g.GetComponent<Button>()).Where(b => b != null && b.interactable).ToList());

        static List<(string label, T item)> Labelled<T>(List<T> items) where T : Object => items.Select(b =>
        {
            var same = items.Where(x => x.name == b.name).ToList();
            // Names get numbers only when repeated: two OK buttons become OK#1 and OK#2, while a
            // single one stays OK.
            return (same.Count > 1 ? b.name + "#" + (same.IndexOf(b) + 1) : b.name, b);
        }).ToList();

        // Rich text as read: a sprite tag shows its sprite's name, other tags nothing.
        static string Plain(string text) =>
            Regex.Replace(Regex.Replace(text, "<sprite name=\"?([^\">]*)\"?>", "[$1]"), "<[^>]*>", "").Replace("\n", "\n    ");

        public string Screen()
        {
            var shown = ShownObjects().ToList();
            // Objects inside notifications are left out of views and texts, but their buttons
            // still count, since ShownButtons takes the full list.
            var plain = shown.Where(g => !InNotice(g)).ToList();
            var lines = new List<string> { "scene: " + SceneManager.GetActiveScene().name };
            var views = plain.Select(g => g.GetComponent<ViewMono>()).Where(v => v != null)
                .Select(v => v.name + (v.CurrentState == ViewState.Opened ? "" : " (" + v.CurrentState + ")"));
            lines.Add("views: " + string.Join(", ", views));
            lines.Add("buttons: " + string.Join(", ", ShownButtons(shown).Select(b =>
            {
                var label = b.button.GetComponent<TMP_Text>()?.text;
                var on = b.button.GetComponent<ToggleTextSpriteMonoUI>()?.IsOn == true;
                // A button's visible text is added only when it differs from its label, e.g. Play
                // "Start game"; a toggle that is on gets [on].
                return b.label + (string.IsNullOrEmpty(label) || label == b.label ? "" : " \"" + label + "\"") + (on ? " [on]" : "");
            })));
            // Buttons are skipped here, having been listed above.
            foreach (var g in plain.Where(g => g.GetComponent<Button>() == null))
            {
                var text = g.GetComponent<TMP_Text>()?.text;
                if (!string.IsNullOrWhiteSpace(text)) lines.Add("  " + g.name + ": " + Plain(text));
                var sprite = g.GetComponent<Image>()?.sprite;
                if (sprite != null) lines.Add("  " + g.name + " (image): " + sprite.name);
                var bar = g.GetComponent<Slider>();
                if (bar != null) lines.Add("  " + g.name + " (bar): " + bar.value.ToString("0.##", CultureInfo.InvariantCulture));
                var scale = g.transform.localScale.x;
                // Scale is reported only for a direct child of a map place, and only when it is
                // not 1.
                if (scale != 1 && g.transform.parent?.GetComponent<MapPlaceUI>() != null)
                    lines.Add("  " + g.transform.parent.name + " (scale): " + scale.ToString("0.##", CultureInfo.InvariantCulture));
            }
            lines.AddRange(Scenes.Project.Status());
            return string.Join("\n", lines);
        }

        public string Execute(string line)
        {
            // Only the first word is the command; the rest is one trimmed argument, which type
            // splits again into field and text.
            var parts = line.Trim().Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0].ToLowerInvariant())
                {
                    case "": return "";
                    case "key": Key(arg); break;
                    case "click": if (!Click(arg)) return "no button " + arg; break;
                    case "hover": if (!Hover(arg)) return "nothing to hover " + arg; break;
                    case "console": Console(arg); break;
                    case "type": var f = arg.Split(' ', 2); if (!Type(f[0], f.Length > 1 ? f[1] : "")) return "no field " + f[0]; break;
                    // Wait runs its own frames and returns without the trailing five.
                    case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return "";
                    case "screen": return Screen();
                    case "quit": Application.Quit(); return "";
                    default: return "commands: key NAME, click NAME, hover NAME, console TEXT, type FIELD TEXT, wait SECONDS, screen, quit";
                }
            }
            catch (Exception e)
            {
                // An exception from any command becomes a reply instead of stopping the runner,
                // and the trailing frames are skipped.
                return "error: " + e.Message;
            }
            // Commands that act get five frames so their effects show in the next screen.
            Frames(5);
            return "";
        }

        /// <summary>
        /// Resets the loop host, just as Start does before installing it.
        /// </summary>
        public void Dispose() => PlayerLoopHost.Reset();
    }
}
