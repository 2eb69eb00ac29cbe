/*
 * Creates notification views under a named place found in the loaded scenes and keeps the live
 * ones so that a changed notification can be redrawn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Notifications
{
    public class NotificationSystem : INotificationSystem
    {
        public const float DefaultTime = 3f;

        [Inject(Id = "DefaultNotificationPlaceName")] private string _defaultPlaceName;

        private readonly List<NotificationBaseView> _views = new();

        public NotificationBaseView PushNotification(Notification notification, string placeName = null)
        {
            placeName ??= _defaultPlaceName;
            // The first place with a matching name wins; when none exists, null is returned with a
            // warning.
            var place = Object.FindObjectsOfType<NotificationPlace>().FirstOrDefault(p => p.PlaceName == placeName);
            if (place == null)
            {
                Debug.LogWarning($"No notification place \"{placeName}\" for \"{notification.Title}\"");
                return null;
            }
            // Views destroyed at the end of their lifetime are dropped, so the list does not grow.
            _views.RemoveAll(v => v == null);
            var view = NotificationBaseView.Create(place.transform, notification);
            _views.Add(view);
            view.Show(notification.customTime > 0 ? notification.customTime : DefaultTime);
            return view;
        }

        public void UpdateNotificationViewsByNotification(Notification notification)
        {
            // Matching is by reference: only views created from this same Notification instance
            // refresh.
            foreach (var view in _views.Where(v => v != null && v.Notification == notification)) view.Refresh();
        }
    }
}
