/*
 * Plays a list of startup views one at a time and then moves to the "MainMenu" scene. Each view is
 * opened, held for its open time, closed, and held for its closed time; both holds are capped by
 * timeoutMs. Escape, or a click on the screen button, cancels the current view's token and sets
 * escapeWasPressed. Because that flag stays set, the current view and all later ones open and
 * close instantly. current is the view being played, and BaseUpdate uses it to decide whether
 * escape counts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Architecture;
using Architecture.SceneManagement;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Zenject;

namespace PRIRETRO
{
    [Serializable]
    public class StartupView
    {
        public ViewMono ViewMono;

        /// <summary>
        /// Both times are in milliseconds; the open wait is cut short by timeoutMs, and the closed
        /// wait is too.
        /// </summary>
        [Range(500, 20000)] public float viewOpenWaitMs = 2000f;
        [Range(500, 20000)] public float viewClosedWaitMs = 500f;
    }

    public class StartupSceneController : SceneController
    {
        [SerializeField] private List<StartupView> startupViews;
        private Queue<StartupView> _startupViewsQueue;
        private StartupView current;

        [Inject] private SceneSystem _sceneSystem;
        private CancellationTokenSource _ctsCurrentView;
        private CancellationToken currentTimeoutToken;
        private bool escapeWasPressed = false;
        
        [Header("misc")]
        [Range(2000, 20000)] public float timeoutMs = 3000f;
        TimeoutController timeoutController = new TimeoutController();

        protected override void BaseAwake()
        {
            // The list is copied into a queue, so views play in their inspector order and the list
            // itself is left as it is.
            _startupViewsQueue = new Queue<StartupView>();
            startupViews.ForEach(e => _startupViewsQueue.Enqueue(e));
        }

        protected override void BaseStart()
        {
            HandleStartup().Forget();
        }

        private void RefreshCurrentViewToken()
        {
            _ctsCurrentView?.Dispose();
            _ctsCurrentView = new CancellationTokenSource();
        }

        public async UniTask HandleStartup()
        {
            // Two frames pass before the first view opens.
            await UniTask.DelayFrame(2);

            if (_startupViewsQueue.IsNullOrEmpty() == false)
            {
                await HandleViewQueue();
            }

            var token = this.GetCancellationTokenOnDestroy();
            
            // A controller destroyed while its views were playing starts no scene transition.
            if(token.IsCancellationRequested)
                return;
            
            current = null;
            
            _sceneSystem.TransitionSceneAsync("MainMenu");
        }

        protected override void BaseUpdate()
        {
            if (current == null) return;

            var state = current.ViewMono.CurrentState;
            // Escape only counts while a view is opening or open; a press during closing or
            // between views does nothing.
            if (state == ViewState.Opened || state == ViewState.Opening)
            {
                if (Keyboard.current.escapeKey.wasPressedThisFrame)
                {
                    SkipPressed();
                }
            }
        }

        private void SkipPressed()
        {
            // The flag is never cleared in this class, so one skip makes the rest of the sequence
            // instant.
            escapeWasPressed = true;
            _ctsCurrentView?.Cancel();
        }

        public async UniTask HandleViewQueue()
        {
            while (_startupViewsQueue.IsNullOrEmpty() == false)
            {
                // Because current is set back to null after each view, this normally passes at
                // once. It keeps two views from running together and ends when the object is
                // destroyed.
                await UniTask.WaitUntil(
                    () => current == null || this.GetCancellationTokenOnDestroy().IsCancellationRequested,
                    cancellationToken: this.GetCancellationTokenOnDestroy());

                if (this.GetCancellationTokenOnDestroy().IsCancellationRequested)
                {
                    return;
                }
                
                current = _startupViewsQueue.Dequeue();
                // Each view gets a new token source, so a skip cancels only the view that is
                // playing.
                RefreshCurrentViewToken();
                await HandleCurrentView();
                current = null;
            }
        }

        public async UniTask HandleCurrentView()
        {
            await OpenCurrentViewAsync(_ctsCurrentView.Token);
            
            await AwaitOpenTimerAsync(_ctsCurrentView.Token);
            
            // A frame passes between the open hold and the close.
            await UniTask.DelayFrame(1);
            await CloseCurrentViewAsync(_ctsCurrentView.Token);
        }

        private async UniTask OpenCurrentViewAsync(CancellationToken token)
        {
            if (escapeWasPressed)
            {
                current.ViewMono.OpenInstantly();
            }
            else
            {
                await current.ViewMono.OpenAsync(token);

                // A skip that arrives during the open animation snaps the view to fully open.
                if (token.IsCancellationRequested)
                {
                    current.ViewMono.OpenInstantly();
                }
            }
        }

        private async UniTask AwaitOpenTimerAsync(CancellationToken token)
        {
            try
            {
                timeoutController.Dispose();
                timeoutController = new TimeoutController();
                currentTimeoutToken = timeoutController.Timeout(TimeSpan.FromMilliseconds(timeoutMs));

                // The hold ends at whichever comes first: a skip, timeoutMs, or viewOpenWaitMs.
                // For example, a 5000 ms view with timeoutMs 3000 is held about 3000 ms.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, currentTimeoutToken);

                await UniTask.Delay(TimeSpan.FromMilliseconds(current.viewOpenWaitMs),
                    delayTiming: PlayerLoopTiming.PostLateUpdate,
                    cancellationToken: linkedCts.Token);
            }
            catch
            {
            }
        }

        private async UniTask CloseCurrentViewAsync(CancellationToken token)
        {
            if (escapeWasPressed || token.IsCancellationRequested)
            {
                current.ViewMono.CloseInstantly();
            }
            else
            {
                // After a normal close, the closed hold runs. If the close was skipped, the view
                // snaps shut and the hold is skipped.
                await current.ViewMono.CloseAsync(token);

                if (token.IsCancellationRequested)
                {
                    current.ViewMono.CloseInstantly();
                    return;
                }
                await AwaitCloseTimerAsync();
            }
        }

        private async UniTask AwaitCloseTimerAsync()
        {
            // A new controller per hold means the open hold's timeout cannot cut this wait short.
            timeoutController.Reset();
            timeoutController.Dispose();
            timeoutController = new TimeoutController();
            
            currentTimeoutToken = timeoutController.Timeout(TimeSpan.FromMilliseconds(timeoutMs));

            try
            {
                // This wait ignores time scale and listens only to the timeout token, so a skip
                // does not shorten it. It lasts viewClosedWaitMs or timeoutMs, whichever is
                // shorter.
                await UniTask.Delay(
                    TimeSpan.FromMilliseconds(current.viewClosedWaitMs),
                    ignoreTimeScale: true,
                    cancellationToken: currentTimeoutToken);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Gives the on-screen button the same effect as pressing escape.
        /// </summary>
        public void ScreenClickedButton()
        {
            SkipPressed();
        }
    }
}
