/*
 * Turns SavingManager events into notifications on the "rightSide" channel. PreSave pushes a
 * "Saving..." notification and keeps it with its view; SavingFailed and PostSave then rewrite that
 * same notification if its view is still open, or push a fresh one if it has closed. A restored
 * save pushes a short "Loaded!" notice. SaveData is a serializable record of story state, quests
 * and relations, marked obsolete.
 */
using Notifications;
using Serialization;
using Questing;
using System.Collections.Generic;
using Dialogue;
using UnityEngine;
using Zenject;
using Architecture.Result;

using Architecture;

using Cysharp.Threading.Tasks;

namespace PRIRETRO
{
    [System.Obsolete]
    [System.Serializable]
    public class SaveData
    {
        public string storyState;
        public string lastVisitedKnot;
        public string gameVersion;
        public List<QuestSaveData> quests;
        public List<RelationSaveData> relations;
    }

    // notification for saving
    public class SaveToNotificationMono : MonoBehaviour
    {
        [Inject]
        private INotificationSystem _notificationSystem;

        [Inject]
        private SavingManager _savingManager;

        [SerializeField]
        private Sprite SaveSprite;

        private Notification _saveNotification;
        private NotificationBaseView _notificationBaseView;

        /// <summary>
        /// Handlers are added here and removed in OnDisable in matching pairs, so events are only
        /// handled while enabled.
        /// </summary>
        private void OnEnable()
        {
            _savingManager.PreSave += PreSave;

            _savingManager.SavingFailed += SavingFailed;

            _savingManager.PostSave += PostSave;

            _savingManager.PostStateRestore += PostLoad;
        }

        private void OnDisable()
        {
            _savingManager.PreSave -= PreSave;
            _savingManager.SavingFailed -= SavingFailed;
            _savingManager.PostSave -= PostSave;
            _savingManager.PostStateRestore -= PostLoad;
        }
        float timeCalledPreSave;
        private void PreSave(RequestSaveArgs requestSaveArgs)
        {
            timeCalledPreSave = Time.time;
            // The notification and its view are kept in fields so later events can update this
            // same entry instead of stacking a new one.
            _saveNotification = new()
            {
                Title = "Saving...",
                Sprite = SaveSprite,
                customTime = 3
            };
            _notificationBaseView = _notificationSystem.PushNotification(_saveNotification, "rightSide");
        }

        private void SavingFailed(Error error)
        {
            // Reuse needs all three: a pushed notification, its view, and that view still in the
            // Opened state; otherwise the saving message has closed and a separate failure notice
            // is pushed.
            if(_notificationBaseView != null && _saveNotification != null && _notificationBaseView.ViewMono.CurrentState == ViewState.Opened)
            {
                // With a null error the title stays "Saving..." but the views are still refreshed.
                if(error != null)
                {
                    _saveNotification.Title = error.InnerMessage;
                }
                _notificationSystem.UpdateNotificationViewsByNotification(_saveNotification);
            }
            else
            {
                var tmpNotification = new Notification()
                {
                    Title = "Save failed!",
                    Sprite = SaveSprite,
                    customTime = 3
                };
                _notificationSystem.PushNotification(tmpNotification, "rightSide");
            }
        }
        private void PostSave(SaveSlotRuntimeData saveSlotRuntimeData)
        {
            PostSaveDelay().Forget();
        }
        private async UniTask PostSaveDelay()
        {
            // Same reuse test as SavingFailed: the open "Saving..." entry is retitled to "Saved!",
            // otherwise a new notice is pushed.
            if (_notificationBaseView != null && _saveNotification != null && _notificationBaseView.ViewMono.CurrentState == ViewState.Opened)
            {
                _saveNotification.Title = "Saved!";
                _notificationSystem.UpdateNotificationViewsByNotification(_saveNotification);
            }
            else
            {
                var tmpNotification = new Notification()
                {
                    Title = "Saved!",
                    Sprite = SaveSprite,
                    customTime = 3
                };
                _notificationSystem.PushNotification(tmpNotification, "rightSide");
            }
        }

        private void PostLoad(SaveSlotRuntimeData obj)
        {
            var tmpNotification = new Notification()
            {
                Title = "Loaded!",
                Sprite = SaveSprite,
                customTime = 2
            };
            _notificationSystem.PushNotification(tmpNotification, "rightSide");
        }
    }
}
