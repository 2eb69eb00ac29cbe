// Stand-in for Unity's Input System keyboard (UnityEngine.InputSystem): the host calls Keyboard.current.Press(key);
// the key is down during the next frame that runs and released the frame after (edges are per Time.frameCount).
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0, Space = 1, Enter = 2, Tab = 3,
        A = 15, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1 = 41, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift = 51, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape = 60, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        F1 = 94, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class KeyControl
    {
        readonly List<int> _downFrames = new List<int>();

        static int Frame => Time.frameCount;
        /// <summary>
        /// True only in a press's single down frame, the same as wasPressedThisFrame, so a key
        /// can't be held across frames as it can in Unity.
        /// </summary>
        public bool isPressed => _downFrames.Contains(Frame);
        public bool wasPressedThisFrame => _downFrames.Contains(Frame);
        public bool wasReleasedThisFrame => _downFrames.Contains(Frame - 1);

        internal void Press()
        {
            int frame = Frame;
            _downFrames.RemoveAll(f => f < frame - 1);
            int last = _downFrames.Count > 0 ? _downFrames[_downFrames.Count - 1] : int.MinValue / 2;
            _downFrames.Add(System.Math.Max(frame, last + 2));
        }

        internal void Clear() => _downFrames.Clear();
    }

    public class Keyboard
    {
        readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        /// <summary>
        /// Never null here, unlike Unity, where it is null when no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        // Queued presses are forgotten when PlayerLoopHost.Reset puts the clock back.
        Keyboard() => PlayerLoopHost.AfterReset += () => { foreach (var k in _keys.Values) k.Clear(); };

        public KeyControl this[Key key]
        {
            get
            {
                if (!_keys.TryGetValue(key, out var control)) _keys[key] = control = new KeyControl();
                return control;
            }
        }

        public void Press(Key key) => this[key].Press();

        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl f2Key => this[Key.F2];
        public KeyControl f5Key => this[Key.F5];
        public KeyControl f9Key => this[Key.F9];
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl eKey => this[Key.E];
        public KeyControl hKey => this[Key.H];
        public KeyControl lKey => this[Key.L];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl uKey => this[Key.U];
        public KeyControl wKey => this[Key.W];
    }
}
