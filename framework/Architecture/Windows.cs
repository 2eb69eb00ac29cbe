/*
 * Window stacking driven by MessagePipe signals. WindowManager subscribes to switch, push and
 * close signals in Initialize and disposes the subscriptions in Dispose. It keeps windows in the
 * order they were last opened through it, and that order picks the window a close signal without a
 * target closes. Windows open and close through their ViewMono animations, which are not awaited.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using MessagePipe;
using UnityEngine;
using Zenject;

namespace Architecture
{
    public enum WindowAgressionEntry
    {
        MediumAgression
    }

    public abstract class WindowSignal
    {
        public WindowMono instatiatedInstance;
        public bool dismissibleWindow;
        public Type typeOfWindowToPush;
        public WindowAgressionEntry WindowAgressionEntry;
    }

    public class SwitchWindowSignal : WindowSignal
    {
    }

    public class PushWindowSignal : WindowSignal
    {
    }

    public class CloseWindowSignal : WindowSignal
    {
    }

    // A window shows through its ViewMono (the assigned one, else the one on its GameObject).
    public class WindowMono : MonoBehaviour
    {
        public ViewMono view;

        /// <summary>
        /// Caches the GetComponent result in view. The result is null when the GameObject has no
        /// ViewMono, and then Open and Close do nothing.
        /// </summary>
        public ViewMono View => view != null ? view : view = GetComponent<ViewMono>();
        public bool IsOpened => View != null && View.IsOpened();

        public void Open()
        {
            if (View != null) View.OpenAsync().Forget();
        }

        public void Close()
        {
            if (View != null) View.CloseAsync().Forget();
        }
    }

    public class WindowsStock : ScriptableObject
    {
    }

    // Switch opens its window and closes the other open ones, or closes it when already open.
    // Push opens a window over the others; Close closes the given window, or the last opened one.
    public class WindowManager : IInitializable, IDisposable
    {
        [Inject] ISubscriber<SwitchWindowSignal> _switch;
        [Inject] ISubscriber<PushWindowSignal> _push;
        [Inject] ISubscriber<CloseWindowSignal> _close;

        readonly List<WindowMono> _windows = new List<WindowMono>();
        readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public void Initialize()
        {
            _subscriptions.Add(_switch.Subscribe(Switch));
            _subscriptions.Add(_push.Subscribe(Push));
            _subscriptions.Add(_close.Subscribe(Close));
        }

        public void Dispose()
        {
            _subscriptions.ForEach(s => s.Dispose());
            _subscriptions.Clear();
        }

        void Switch(SwitchWindowSignal signal)
        {
            var window = signal.instatiatedInstance;
            if (window == null) return;
            // Switching to a window that is already open or opening closes it and leaves the other
            // windows as they are.
            if (window.IsOpened)
            {
                window.Close();
                return;
            }
            // Destroyed windows are dropped first, since Unity's equality reports them as null.
            _windows.RemoveAll(w => w == null);
            foreach (var other in _windows)
                if (other != window && other.IsOpened) other.Close();
            OpenOnTop(window);
        }

        void Push(PushWindowSignal signal)
        {
            if (signal.instatiatedInstance != null) OpenOnTop(signal.instatiatedInstance);
        }

        void Close(CloseWindowSignal signal)
        {
            _windows.RemoveAll(w => w == null);
            // Without a target, the last window in opening order that is still open or opening is
            // closed; nothing happens when there is none.
            var window = signal.instatiatedInstance != null
                ? signal.instatiatedInstance
                : _windows.FindLast(w => w.IsOpened);
            if (window != null) window.Close();
        }

        void OpenOnTop(WindowMono window)
        {
            // Removing first keeps each window in the list once and moves it to the end, which is
            // the top of the order.
            _windows.Remove(window);
            _windows.Add(window);
            window.Open();
        }
    }
}
