/*
 * Turns quest updates into notifications. Each update queues one notification titled with the task
 * title, which opens the quests view when clicked. Every frame the queue is checked and, after a
 * two-frame wait, drained into the notification system.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Architecture;
using Cysharp.Threading.Tasks;
using Notifications;
using Questing;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class QuestToNotificationMono : MonoBehaviour
    {
        [Inject] private INotificationSystem _notificationSystem;
        [Inject] private QuestManager _questManager;
        [SerializeField] private ViewMono questsView;
        /// <summary>
        /// Holds pending notifications; titles in it are kept unique by QueueNotification.
        /// </summary>
        private Queue<Notification> _notificationQueue;

        private void Awake()
        {
            _notificationQueue = new Queue<Notification>();
            _questManager.QuestUpdated += QuestUpdated;
        }

        private void OnDestroy()
        {
            _questManager.QuestUpdated -= QuestUpdated;
        }

        private void QuestUpdated(QuestUpdateData questUpdateData)
        {
            string title = questUpdateData.task.Title;
            string desc = null;
            
            QueueNotification(title, desc, () =>
            {
                questsView.OpenAsync().Forget();
            });
        }
        
        private void Update()
        {
            // This is started every frame without awaiting, so several waits can be pending at
            // once. The first to finish empties the queue, and later ones find it empty.
            HandleNotificationTick().Forget();
        }
        
        private async UniTaskVoid HandleNotificationTick()
        {
            if (_notificationQueue.Count > 0)
            {
                await UniTask.DelayFrame(2, PlayerLoopTiming.Update);
                
                while (_notificationQueue.Count > 0)
                {
                    // With no notification system, queued items are still dequeued and are
                    // dropped.
                    _notificationSystem?.PushNotification(_notificationQueue.Dequeue());
                }
            }
        }

        public void QueueNotification(string title, string desc, Action onClicked = null)
        {
            QueueNotification(new Notification { Title = title, Description = desc, onClicked = onClicked });
        }
        
        public void QueueNotification(Notification notification)
        {
            // Check if the notification already exists in the queue
            // If it does, ignore it
            if (!_notificationQueue.Any(n => n.Title.Equals(notification.Title)))
            {
                _notificationQueue.Enqueue(notification);
            }
        }
    }
}
