// Stand-in for DOTween's extension methods (DG.Tweening): Complete/Kill, SetLink/SetAutoKill and the Transform shortcuts called.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Complete(this Tween t) => t.CompleteNow();

        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete) t.CompleteNow();
            t.KillNow();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end) =>
            new Tweener(target, duration, () =>
            {
                Vector3 a = get(), b = end(a);
                return t => set(new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t));
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.localScale, v => target.localScale = v, _ => endValue);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration) =>
            To(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(endValue, s.y, s.z));

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            To(target, duration, () => target.localScale, v => target.localScale = v, s => new Vector3(s.x, endValue, s.z));

        /// <summary>
        /// snapping is ignored here; in DOTween, true makes the moved values whole numbers.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            To(target, duration, () => target.localPosition, v => target.localPosition = v, _ => endValue);

        // Each angle turns the short way round (DOTween's RotateMode.Fast).
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v,
                a => new Vector3(Near(a.x, endValue.x), Near(a.y, endValue.y), Near(a.z, endValue.z)));

        static float Near(float from, float to) => from + ((to - from) % 360 + 540) % 360 - 180;

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90) =>
            target.DOShakeRotation(duration, new Vector3(strength, strength, strength), vibrato, randomness);

        // Swings the angles randomly, weaker towards the end, and puts them back at completion.
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90)
        {
            // vibrato and randomness are unused here: every step takes a fresh random offset
            // between -1 and 1 times strength, fading linearly with t, while DOTween uses vibrato
            // for the number of shakes and randomness for how much their direction varies.
            var tween = new Tweener(target, duration, () =>
            {
                Vector3 a = target.localEulerAngles;
                var rng = new System.Random();
                float R(float s, float k) => s * k * (float)(rng.NextDouble() * 2 - 1);
                return t => target.localEulerAngles = new Vector3(a.x + R(strength.x, 1 - t), a.y + R(strength.y, 1 - t), a.z + R(strength.z, 1 - t));
            });
            tween.linear = true;
            return tween;
        }
    }
}
