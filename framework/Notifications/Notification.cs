using System;
using UnityEngine;

namespace Notifications
{
    public class Notification
    {
        public string Title;
        public string Description;
        public Sprite Sprite;
        public float customTime;
        public Action onClicked;
    }

    public interface INotificationSystem
    {
        NotificationBaseView PushNotification(Notification notification, string placeName = null);
        void UpdateNotificationViewsByNotification(Notification notification);
    }

    // Marks where notices of one place name appear; an empty placeName means the GameObject's name.
    public class NotificationPlace : MonoBehaviour
    {
        public string placeName;

        public string PlaceName => string.IsNullOrEmpty(placeName) ? gameObject.name : placeName;
    }
}
