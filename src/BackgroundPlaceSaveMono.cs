/*
 * Saves which background is shown in one place, together with the manager's default loop flag, and
 * on load swaps that background in instantly. Restore first clears modifiers on a controller
 * attached to the same object, then requests a replace with zero delay and zero duration.
 * ResetState does the same with a black background and turns looping back on.
 */
using Architecture;
using Background;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class BackgroundPlaceSaveMono : MonoBehaviour, ISavable
    {
        [SerializeField] private BackgroundControllerMono backgroundControllerMono;
        [Inject] private BackgroundManager _backgroundManager;

        public JToken CaptureAsJToken()
        {
            return new JObject
            {
                new JProperty("backgroundDataName", backgroundControllerMono.GetBGObjectName()),
                new JProperty("backgroundLoop", _backgroundManager.DefaultLoop)
            };
        }

        public void RestoreFromJToken(JToken state)
        {
            if (state is not JObject)
            {
                return;
            }

            // The controller is looked up on this GameObject, so it may be a different instance
            // from the serialized one used as the change target. When none is attached, the
            // clearing is skipped.
            var controller = GetComponent<BackgroundControllerMono>();
            if (controller != null)
            {
                controller.StopAndRemoveAllModifiers();
            }

            // A save without the name key restores the background id "none".
            string bgId = state.SelectToken("backgroundDataName")?.ToObject<string>() ?? "none";
            _backgroundManager.ChangeBackground(new ChangeBackgroundArgs()
            {
                Place = backgroundControllerMono,
                BgId = bgId,
                ChangeMode = BackgroundChangeMode.REPLACE,
                transitionDelay = 0,
                transitionDuration = 0
            });

            _backgroundManager.DefaultLoop = state.SelectToken("backgroundLoop").ToObject<bool>();
        }

        public void ResetState()
        {
            _backgroundManager.ChangeBackground(new()
            {
                Place = backgroundControllerMono,
                BgId = "black",
                ChangeMode = BackgroundChangeMode.REPLACE,
                transitionDelay = 0,
                transitionDuration = 0
            });

            _backgroundManager.DefaultLoop = true;
        }
    }
}
