/*
 * Keeps the map's place list and one feedback line. Places are gathered from placesContent on
 * Awake and can also add themselves; a timed message clears itself unless cancelled first.
 */
using Architecture;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PRIRETRO
{
    public class MapUI : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI feedbackTMP;
        System.Threading.CancellationTokenSource _feedbackCts;

        [SerializeField]
        GameObject placesContent;

        [SerializeField]
        List<MapPlaceUI> places;
        void Awake()
        {
            GatherPlacesFromContent();
        }

        private void GatherPlacesFromContent()
        {
            var mapPlaceUIs = placesContent.GetComponentsInChildren<MapPlaceUI>();
            foreach (var placeUI in mapPlaceUIs)
            {
                AddPlace(placeUI);
            }
        }
        public void AddPlace(MapPlaceUI placeUI)
        {
            // Skips duplicates, since a place can arrive both from GatherPlacesFromContent and
            // from its own registration.
            if (!places.Contains(placeUI))
            {
                places.Add(placeUI);
            }
        }


        public async UniTask SendFeedback(string feedback, int sec = 0)
        {
            _feedbackCts = _feedbackCts.RefreshEx();
            feedbackTMP.SetText(feedback);
            // With sec 3 the wait is 3000 ms; with sec 0 this block is skipped and the text stays.
            if(sec > 0)
            {
                using var linkedCts = _feedbackCts.LinkWithEx(new System.Threading.CancellationToken[] { this.GetCancellationTokenOnDestroy() });
                await UniTask.Delay(sec * 1000, false, PlayerLoopTiming.Update, linkedCts.Token);

                // Returns without clearing if the token source was canceled or the object is being
                // destroyed.
                if (_feedbackCts.IsNullOrCanceled() || this.GetCancellationTokenOnDestroy().IsNullOrCanceled())
                {
                    return;
                }

                feedbackTMP.SetText("");
            }
        }
    }
}
