// Stand-in for Unity's player loop and Time (UnityEngine): one-thread frames driven by the host, with a SynchronizationContext drained each frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoopHost
    {
        public static float DeltaTime = 1f / 60f;
        static readonly LoopContext context = new();
        static readonly List<Action> systems = new();
        static int loopThread = -1;

        // A hook for the other stand-ins of this assembly: AfterReset lets a stand-in re-register what Reset forgot.
        internal static event Action AfterReset;

        internal static bool OnLoopThread => loopThread == -1 || Environment.CurrentManagedThreadId == loopThread;

        internal static void Post(Action action) => context.Post(_ => action(), null);

        public static void Install()
        {
            loopThread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Register(Action system) => systems.Add(system);

        public static void Unregister(Action system) => systems.Remove(system);

        /// <summary>
        /// Each frame sends only Update and LateUpdate, unlike Unity, which also sends FixedUpdate,
        /// and deltaTime is always the set DeltaTime rather than measured time.
        /// </summary>
        public static void RunFrame()
        {
            Time.deltaTime = Time.unscaledDeltaTime = DeltaTime;
            SceneManager.RunPendingLoads();
            context.Drain();
            Lifecycle.RunStarts();
            Lifecycle.RunAll("Update");
            foreach (var system in systems.ToArray())
            {
                if (!systems.Contains(system)) continue;
                try { system(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Lifecycle.RunAll("LateUpdate");
            Time.time += DeltaTime;
            Time.unscaledTime += DeltaTime;
            Time.frameCount++;
        }

        public static void Reset()
        {
            context.Clear();
            systems.Clear();
            Lifecycle.Reset();
            SceneManager.Reset();
            Application.Reset();
            Time.time = Time.unscaledTime = 0;
            Time.frameCount = 0;
            AfterReset?.Invoke();
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (OnLoopThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            // Runs what was queued before this frame; work queued meanwhile waits for the next frame.
            internal void Drain()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
                {
                    try { work.Item1(work.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            internal void Clear() => queue.Clear();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = PlayerLoopHost.DeltaTime;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; } = PlayerLoopHost.DeltaTime;
        public static int frameCount { get; internal set; }
    }
}
