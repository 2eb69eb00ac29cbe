/*
 * A fading view whose state and alpha are driven by a run counter. Each open, close or snap
 * increments the counter, so only the latest animation keeps writing. StateChanged reports the
 * previous and new state, and fires only when the state actually changes.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Architecture
{
    public enum ViewState
    {
        Opening,
        Opened,
        Closing,
        Closed
    }

    // A view fades its alpha over animationSeconds. Closing hides it (IsVisible false) but never
    // deactivates the GameObject, so its components keep their subscriptions.
    public class ViewMono : MonoBehaviour
    {
        public float animationSeconds = 0.25f;
        public bool startOpened;

        public event Action<ViewState?, ViewState> StateChanged;
        public ViewState CurrentState { get; private set; } = ViewState.Closed;
        public float Alpha { get; private set; }
        public bool IsVisible => CurrentState != ViewState.Closed;

        int _run;

        void Awake()
        {
            // Takes effect only if nothing set a state before Awake. It sets alpha and state
            // directly, so StateChanged is not raised.
            if (startOpened && CurrentState == ViewState.Closed)
            {
                Alpha = 1;
                CurrentState = ViewState.Opened;
            }
        }

        /// <summary>
        /// Opening counts as opened, so a view that is fading in reports true.
        /// </summary>
        public bool IsOpened() => CurrentState == ViewState.Opened || CurrentState == ViewState.Opening;

        public void OpenWithAnimation() => OpenAsync().Forget();

        public UniTask OpenAsync(CancellationToken token = default) =>
            Animate(ViewState.Opening, ViewState.Opened, 1f, token);

        public UniTask CloseAsync(CancellationToken token = default) =>
            Animate(ViewState.Closing, ViewState.Closed, 0f, token);

        public void OpenInstantly() => Snap(ViewState.Opened, 1f);

        public void CloseInstantly() => Snap(ViewState.Closed, 0f);

        void Snap(ViewState state, float alpha)
        {
            _run++;
            Alpha = alpha;
            SetState(state);
        }

        // Returns normally when cancelled, superseded by another open/close, or destroyed; the
        // state then stays where the animation stopped.
        async UniTask Animate(ViewState moving, ViewState end, float target, CancellationToken token)
        {
            // A view already in the end state is left alone. A view midway through the opposite
            // animation starts from its current alpha.
            if (CurrentState == end) return;
            var run = ++_run;
            SetState(moving);
            while (Alpha != target)
            {
                // With zero or negative animationSeconds the step is 1 and no frame is awaited, so
                // the animation completes synchronously.
                if (animationSeconds > 0)
                {
                    await UniTask.Yield();
                    if (run != _run || this == null || token.IsCancellationRequested) return;
                }
                // Example: animationSeconds 0.25 and deltaTime 0.05 give a step of 0.2, so a fade
                // from 0 to 1 takes five frames. Min and Max clamp Alpha to the exact target so
                // the loop ends.
                var step = animationSeconds > 0 ? Time.deltaTime / animationSeconds : 1f;
                Alpha = Alpha < target ? Math.Min(target, Alpha + step) : Math.Max(target, Alpha - step);
            }
            SetState(end);
        }

        void SetState(ViewState state)
        {
            if (CurrentState == state) return;
            var previous = CurrentState;
            CurrentState = state;
            StateChanged?.Invoke(previous, state);
        }
    }
}
