/*
 * Builds the notification list when the component is enabled, using the UIDocument on the same
 * GameObject and the row template assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace PRIRETRO
{
    public class NotificationView : MonoBehaviour
    {
        [SerializeField] VisualTreeAsset m_ListEntryTemplate;

        void OnEnable()
        {
            var uiDocument = GetComponent<UIDocument>();
            // A new controller is made on every enable, and no reference to it is kept here.
            var logic = new NotificationListViewController();
            logic.InitializeNotificationList(uiDocument.rootVisualElement, m_ListEntryTemplate);
        }
    }
}
