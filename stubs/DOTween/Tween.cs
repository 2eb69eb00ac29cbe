// Stand-in for DOTween's tweens (DG.Tweening): frame-driven; TweenManager advances every tween once a frame
// through PlayerLoopHost by Time.deltaTime; the end value is set at completion.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal UnityEngine.Object target;
        internal GameObject link;
        internal float duration, elapsed;
        internal bool linear, autoKill = true, active = true, completed;

        internal abstract void Apply(float t);

        internal void Step(float dt)
        {
            if (!TargetAlive()) { KillNow(); return; }
            if (completed) return;
            elapsed += dt;
            if (elapsed >= duration) { CompleteNow(); return; }
            float t = elapsed / duration;
            Apply(linear ? t : 1 - (1 - t) * (1 - t));
        }

        internal void CompleteNow()
        {
            if (!active || completed) return;
            completed = true;
            if (TargetAlive()) Apply(1);
            Call(onComplete);
            if (autoKill) KillNow();
        }

        internal void KillNow()
        {
            if (!active) return;
            active = false;
            Call(onKill);
        }

        // Destroyed Unity objects equal null: a tween on a destroyed target or link is killed.
        bool TargetAlive() => (target is null || target != null) && (link is null || link != null);

        static void Call(TweenCallback callback)
        {
            try { callback?.Invoke(); }
            catch (Exception e) { Debug.LogWarning("DOTween callback error: " + e.Message); }
        }
    }

    // A tweener gets its start values when it first runs (or is completed), as DOTween does; the default ease is OutQuad.
    public class Tweener : Tween
    {
        readonly Func<Action<float>> _start;
        Action<float> _apply;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> start)
        {
            this.target = target;
            this.duration = duration;
            _start = start;
            TweenManager.Tweens.Add(this);
        }

        internal override void Apply(float t)
        {
            _apply ??= _start();
            _apply(t);
        }
    }

    internal static class TweenManager
    {
        internal static readonly List<Tween> Tweens = new List<Tween>();

        static TweenManager()
        {
            PlayerLoopHost.Register(Update);
            PlayerLoopHost.AfterReset += () => { Tweens.Clear(); PlayerLoopHost.Register(Update); };
        }

        static void Update()
        {
            foreach (var tween in Tweens.ToArray())
                if (tween.active) tween.Step(Time.deltaTime);
            Tweens.RemoveAll(t => !t.active);
        }
    }
}
