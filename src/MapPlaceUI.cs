/*
 * Shows one place on the map with its name and a lock icon, locked when OverrideToLocked is set or
 * MapManager reports PlaceId as not unlocked. Hover scales the wrapper; a click on a locked place
 * shakes it with a timed message, and a click on an open place asks MapManager whether travel is
 * allowed before travelling.
 */
using Architecture;
using Notifications;
using Questing;
using UnityEngine;
using Zenject;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using Architecture.Result;
using Cysharp.Threading.Tasks;

namespace PRIRETRO
{
    public class MapPlaceUI : MonoBehaviour, ITooltipable
    {
        public string PlaceId;
        public string PlaceName;
        public bool OverrideToLocked = false;

        [SerializeField]
        GameObject Wrapper;

        [SerializeField]
        TextMeshProUGUI titleTMP;
        [SerializeField]
        Image LockImage;
        [SerializeField]
        Sprite UnlockedSprite;
        [SerializeField]
        Sprite LockedSprite;
        [SerializeField]
        Button _button;

        [Inject]
        INotificationSystem _notificationSystem;
        [Inject]
        MapManager _mapManager;

        MapUI _mapUI;
        private void Awake()
        {
            // Requires a MapUI above this object; AddPlace ignores duplicates, so registering here
            // is harmless if MapUI already collected this place from its content.
            _mapUI = GetComponentInParent<MapUI>();

            _mapUI.AddPlace(this);

            titleTMP.SetText(PlaceName);
            if (OverrideToLocked || !_mapManager.IsPlaceUnlocked(PlaceId))
            {
                SetLockedSprite(true);
            }
            else
            {
                SetLockedSprite(false);
            }
        }
        Tweener _tweener;
        void OnDestroy()
        {
        }
        public void PointerEnter()
        {
            _tweener = Wrapper.transform.DOScale(1.1f, 0.5f).SetLink(Wrapper).SetAutoKill(true);
        }

        public void PointerExit()
        {
            _tweener = Wrapper.transform.DOScale(1f, 0.5f).SetLink(Wrapper).SetAutoKill(true);
        }

        public void ButtonClick()
        {
            Debug.Log("Place click " + PlaceName);
            if (OverrideToLocked || !_mapManager.IsPlaceUnlocked(PlaceId))
            {
                _mapUI.SendFeedback("In next update...", 3).Forget();
                // Locked places show the message for 3 seconds and shake about the z axis
                // (strength 50, 10 vibrations, randomness 90).
                _tweener = Wrapper.transform.DOShakeRotation(0.5f, new Vector3(0, 0, 50), 10, 90).SetLink(Wrapper).SetAutoKill(true);

                // Resets rotation when the shake ends or is killed, so an interrupted shake does
                // not leave the wrapper tilted.
                _tweener.onKill += () =>
                {
                    Wrapper.transform.rotation = Quaternion.identity;
                };
                
            }
            else
            {
                var result = _mapManager.CanTravelGlobal();
                if (result.Failure)
                {
                    // A failed result is treated as an ErrorResult; its message is sent with no
                    // timeout, so it stays until the next feedback replaces it.
                    var errorResult = result as ErrorResult;
                    _mapUI.SendFeedback(errorResult.Message).Forget();
                }
                else
                {
                    _mapManager.TryTravelToPlace(PlaceId);
                }
            }
        }

        public void SetLockedSprite(bool isLocked)
        {
            LockImage.sprite = isLocked ? LockedSprite : UnlockedSprite;
        }

        public TooltipDataContainer GetTooltip()
        {
            return TooltipFactory.CreateSimpleTooltip(PlaceName);
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }
    }
}
