/*
 * Small UI pieces: a logger interface, marker MonoBehaviours, an on/off toggle, an alpha pulser,
 * and tooltip data with a factory that builds it.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Architecture
{
    public interface ILogger
    {
        void Log(string log);
        void Log(string log, UnityEngine.Object context);
    }

    public class EventSystemHelperMono : MonoBehaviour
    {
    }

    public class AudioListenerHelperMono : MonoBehaviour
    {
    }

    public class PopupDialogUI : MonoBehaviour
    {
    }

    public class ToggleTextSpriteMonoUI : MonoBehaviour
    {
        public bool IsOn { get; private set; }

        public void SetOn() => IsOn = true;

        public void SetOff() => IsOn = false;
    }

    // Pulses Alpha between 0 and 1 every periodSeconds until the token is cancelled or StopFigit.
    public class ImageAlphaFiditerMono : MonoBehaviour
    {
        public float periodSeconds = 1f;
        public float Alpha { get; private set; }
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Run counter: each ShowAndStart and each StopFigit increments it, and a loop that sees a
        /// newer value exits without touching state.
        /// </summary>
        int _run;

        public async UniTask ShowAndStart(CancellationToken token)
        {
            var run = ++_run;
            IsRunning = true;
            Alpha = 1;
            for (var t = 0f; ;)
            {
                await UniTask.Yield();
                // When superseded or destroyed, the loop returns without resetting Alpha or
                // IsRunning, since StopFigit or the newer run set them.
                if (run != _run || this == null) return;
                if (token.IsCancellationRequested) break;
                t += Time.deltaTime;
                // Cosine pulse: t 0 gives 1 and half a period gives 0. Example: periodSeconds 1
                // and t 0.25 give 0.5 + 0.5·cos(π/2) = 0.5.
                Alpha = 0.5f + 0.5f * (float)Math.Cos(t * 2 * Math.PI / periodSeconds);
            }
            IsRunning = false;
            Alpha = 1;
        }

        public void StopFigit(bool hide)
        {
            _run++;
            IsRunning = false;
            Alpha = hide ? 0 : 1;
        }
    }

    public interface ITooltipable
    {
        TooltipDataContainer GetTooltip();
        GameObject GetGameObject();
    }

    public class TooltipDataContainer
    {
        public string text;
    }

    public static class TooltipFactory
    {
        public static TooltipDataContainer CreateSimpleTooltip(string text) => new TooltipDataContainer { text = text };
    }
}
