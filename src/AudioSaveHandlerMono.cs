/*
 * Saves the current audio into a JSON object and rebuilds it on load. Capture writes one
 * background music id and the ids of looping sound effects. Restore stops or replaces the music,
 * destroys every playing effect and starts each saved effect again as a loop. ResetState only
 * stops the music.
 */
using System.Linq;
using Architecture;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class AudioSaveHandlerMono : MonoBehaviour, ISavable
    {
        [Inject] private AudioManager _audioManager;

        public JToken CaptureAsJToken()
        {
            var root = new JObject();

            // Music that is being cleaned up or has faded below 0.1 volume is saved as an empty
            // id, so it is not resumed on load. For example, a track fading out at 0.05 counts as
            // silent.
            if (_audioManager.CurrentBGM.SourceState == AudioSourceState.CLEANUP ||
                _audioManager.CurrentBGM.GetVolume() < .1)
            {
                root.Add(new JProperty("bgm_id", ""));
            }
            else
            {
                root.Add(new JProperty("bgm_id", _audioManager.CurrentBGM.preset.ID));
            }


            // One-shot effects are not written, so a load never replays them.
            var loopingSfx = _audioManager.CurrentSfx
                .Where(sfx => sfx.SourceState != AudioSourceState.CLEANUP && sfx.IsLoop()).ToList();

            if (loopingSfx.Count() > 0)
            {
                root.Add(new JProperty("sfxs", new JArray(loopingSfx.Select(sfx => new JObject
                {
                    new JProperty("id", sfx.preset.ID),
                    new JProperty("loop", true)
                }))));
            }
            else
            {
                root.Add(new JProperty("sfxs", new JArray()));
            }


            return root;
        }

        public void RestoreFromJToken(JToken state)
        {
            if (state is not JObject)
            {
                Debug.Log(GetType().Name + "loaded token is null");
                return;
            }
            // A missing key and an empty id both take the stop branch below.
            var bgmId = state.SelectToken("bgm_id")?.ToObject<string>();

            
            // Stop previous BGMs
            if (string.IsNullOrEmpty(bgmId))
            {
                _audioManager.CurrentBGM.StopAndDestroyAsync();
            }
            else
            {
                // Play BGM
                _audioManager.PlayBGM(bgmId);   
            }
            
            // Stop all SFXs
            _audioManager.CurrentSfx.ToList().ForEach(e => e.Destroy());

            // Effects are restarted with the loop flag set to true, without reading the saved loop
            // field. The previous set was destroyed just before, by iterating a copied list.
            var sfxToken = state.SelectToken("sfxs");
            if (sfxToken != null && sfxToken.Count() > 0)
            {
                sfxToken.ToList().ForEach((e =>
                {
                    var id = e.SelectToken("id")?.ToObject<string>();
                    _audioManager.PlaySFXAsync(id, true);
                }));
            }
        }

        public void ResetState()
        {
            _audioManager.StopBGM(1000);
        }
    }
}
