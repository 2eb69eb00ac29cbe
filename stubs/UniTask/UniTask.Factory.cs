// Stand-in for UniTask's frame-driven factories (Cysharp.Threading.Tasks): Delay, DelayFrame, Yield, NextFrame, WaitUntil/While, SwitchToMainThread on PlayerLoopHost.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Update, TimeUpdate, PostLateUpdate, LastPostLateUpdate }

    public enum DelayType { DeltaTime, UnscaledDeltaTime, Realtime }

    public readonly partial struct UniTask
    {
        // Completes on the first PlayerLoopHost system pass where done() is true; cancellation ends it with OperationCanceledException.
        internal static UniTask WaitFor(Func<bool> done, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var tcs = new TaskCompletionSource<bool>();
            var registration = cancellationToken.CanBeCanceled
                ? cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken))
                : default;
            Action step = null;
            step = () =>
            {
                if (!tcs.Task.IsCompleted)
                {
                    try { if (!done()) return; }
                    catch (Exception e) { tcs.TrySetException(e); }
                }
                PlayerLoopHost.Unregister(step);
                registration.Dispose();
                tcs.TrySetResult(true);
            };
            PlayerLoopHost.Register(step);
            return new UniTask(tcs.Task);
        }

        /// <summary>
        /// DelayType.Realtime is read from Time.unscaledTime here, so it advances only as frames
        /// run, unlike UniTask, which times Realtime delays with a stopwatch.
        /// </summary>
        static Func<float> Clock(DelayType type) => type == DelayType.DeltaTime ? () => Time.time : () => Time.unscaledTime;

        static UniTask DelayCore(double seconds, DelayType type, CancellationToken cancellationToken)
        {
            var now = Clock(type);
            float end = now() + (float)seconds;
            return WaitFor(() => now() >= end - 1e-4f, cancellationToken);
        }

        /// <summary>
        /// delayTiming is ignored here, as is the PlayerLoopTiming of every factory below; UniTask
        /// checks in that player loop phase, while this stub checks on each PlayerLoopHost pass.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => DelayCore(millisecondsDelay / 1000.0, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => DelayCore(delayTimeSpan.TotalSeconds, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => DelayCore(delayTimeSpan.TotalSeconds, delayType, cancellationToken);

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int end = Time.frameCount + delayFrameCount;
            return WaitFor(() => Time.frameCount >= end, cancellationToken);
        }

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) => DelayFrame(1, timing, cancellationToken);

        public static YieldAwaitable Yield() => new YieldAwaitable(WaitFor(() => true, default));

        public static YieldAwaitable Yield(PlayerLoopTiming timing) => Yield();

        public static UniTask WaitUntil(Func<bool> conditionFunc, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => WaitFor(conditionFunc, cancellationToken);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => WaitFor(() => !predicate(), cancellationToken);

        public static SwitchToMainThreadAwaitable SwitchToMainThread() => default;
    }

    public readonly struct YieldAwaitable
    {
        readonly UniTask _task;
        internal YieldAwaitable(UniTask task) { _task = task; }
        public UniTask.Awaiter GetAwaiter() => _task.GetAwaiter();
    }

    // Continues on the loop thread: at once when already there, else through the loop's queue.
    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => PlayerLoopHost.OnLoopThread;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => PlayerLoopHost.Post(continuation);
            public void UnsafeOnCompleted(Action continuation) => PlayerLoopHost.Post(continuation);
        }
    }
}
