/*
 * Builds one notification view at runtime: a root holding the view, ViewMono and Button, and three
 * children for icon, title and description. Show starts a lifetime of open, timed wait, close and
 * destroy. A click or the object's destruction cancels the wait through one shared token source.
 * Refresh copies the notification data into the widgets and can run again after that data changes.
 */
using System;
using System.Threading;
using Architecture;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Notifications
{
    // One shown notice: opens, stays its time, closes and is destroyed; a click runs onClicked and closes it.
    public class NotificationBaseView : MonoBehaviour
    {
        [SerializeField] private ViewMono viewMono;
        [SerializeField] private TextMeshProUGUI titleTMP;
        [SerializeField] private TextMeshProUGUI descriptionTMP;
        [SerializeField] private Image image;
        [SerializeField] private Button button;

        /// <summary>
        /// One source serves the whole lifetime and is never reset, so the wait can be cut short
        /// only once.
        /// </summary>
        private readonly CancellationTokenSource _dismiss = new();

        public ViewMono ViewMono => viewMono;
        public Notification Notification { get; private set; }

        public static NotificationBaseView Create(Transform parent, Notification notification)
        {
            var go = new GameObject("Notification " + notification.Title);
            go.transform.SetParent(parent, false);
            var view = go.AddComponent<NotificationBaseView>();
            view.viewMono = go.AddComponent<ViewMono>();
            view.button = go.AddComponent<Button>();
            view.button.onClick.AddListener(view.Click);
            view.image = Child<Image>(go, "Icon");
            view.titleTMP = Child<TextMeshProUGUI>(go, "Title");
            view.descriptionTMP = Child<TextMeshProUGUI>(go, "Description");
            view.Notification = notification;
            view.Refresh();
            return view;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        public void Refresh()
        {
            // A null title or description shows as empty text.
            titleTMP.SetText(Notification.Title ?? "");
            descriptionTMP.SetText(Notification.Description ?? "");
            image.sprite = Notification.Sprite;
        }

        public void Show(float seconds) => LifeAsync(seconds).Forget();

        private async UniTaskVoid LifeAsync(float seconds)
        {
            await viewMono.OpenAsync(_dismiss.Token);
            try
            {
                await UniTask.Delay(TimeSpan.FromSeconds(seconds), cancellationToken: _dismiss.Token);
            }
            catch (OperationCanceledException) { }
            // The object may be destroyed while waiting; Unity's comparison then reports null and
            // the close is skipped.
            if (this == null) return;
            await viewMono.CloseAsync();
            if (this != null) Destroy(gameObject);
        }

        public void Click()
        {
            Notification?.onClicked?.Invoke();
            // Cancelling after the handler means the handler runs while the view is still open.
            _dismiss.Cancel();
        }

        private void OnDestroy() => _dismiss.Cancel();
    }
}
