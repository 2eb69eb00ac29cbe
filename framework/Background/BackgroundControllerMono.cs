/*
 * A background place that records the id of its current background. The id is applied at once or
 * after a delay, and delayed changes share one cancellation source so they can be dropped
 * together.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Background
{
    public enum BackgroundChangeMode
    {
        REPLACE
    }

    public class ChangeBackgroundArgs
    {
        public BackgroundControllerMono Place;
        public string BgId;
        public BackgroundChangeMode ChangeMode;
        public float transitionDelay;
        public float transitionDuration;
    }

    // A place that shows one background; an empty placeName means the GameObject's name.
    public class BackgroundControllerMono : MonoBehaviour
    {
        public string placeName;
        [SerializeField] private string currentBackground = "none";

        private CancellationTokenSource _modifiers;

        public string PlaceName => string.IsNullOrEmpty(placeName) ? gameObject.name : placeName;

        public string GetBGObjectName() => currentBackground;

        // Pending delayed changes are the only modifiers a place has.
        public void StopAndRemoveAllModifiers()
        {
            _modifiers?.Cancel();
            _modifiers = null;
        }

        public async UniTask ChangeAsync(ChangeBackgroundArgs args)
        {
            // A delay of zero or less applies the id synchronously.
            if (args.transitionDelay <= 0)
            {
                currentBackground = args.BgId;
                return;
            }
            // Every pending change shares this source; after StopAndRemoveAllModifiers, the next
            // delayed change creates a fresh one.
            _modifiers ??= new CancellationTokenSource();
            var token = _modifiers.Token;
            // Example: a delay of 0.5 sets the background after half a second. Cancellation ends
            // the wait with an OperationCanceledException, and the id is not applied.
            await UniTask.Delay(TimeSpan.FromSeconds(args.transitionDelay), cancellationToken: token);
            // The place may have been destroyed during the delay.
            if (this != null) currentBackground = args.BgId;
        }
    }
}
