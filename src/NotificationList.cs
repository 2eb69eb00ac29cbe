/*
 * Builds a notification list in UI Toolkit. NotificationListViewController looks up a ListView and
 * a title label under a given root, and sets the list up so that each new row is made from a
 * template and gets its own NotificationListEntryController. That controller finds the row's
 * "title" label and writes text into it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Random = UnityEngine.Random;

namespace PRIRETRO
{
    public class NotificationListEntryController
    {
        Label m_NameLabel;

        /// <summary>
        /// This must run before Set, because Set writes into the label found here.
        /// </summary>
        public void SetVisualElement(VisualElement visualElement)
        {
            m_NameLabel = visualElement.Q<Label>("title");
        }

        public void Set(string title)
        {
            m_NameLabel.text = title;
        }
    }

    public class NotificationListViewController
    {
        VisualTreeAsset m_ListEntryTemplate;
        ListView m_NotificationList;
        Label m_TitleLabel;
        VisualElement m_CharPortrait;

        public void InitializeNotificationList(VisualElement root, VisualTreeAsset listElementTemplate)
        {
            m_ListEntryTemplate = listElementTemplate;
            // Both lookups are by element name. If no element has that name, the field stays null
            // and FillNotificationList will fail.
            m_NotificationList = root.Q<ListView>("character-list");
            m_TitleLabel = root.Q<Label>("title");

            FillNotificationList();
        }

        void FillNotificationList()
        {
            m_NotificationList.makeItem = () =>
            {
                var newListEntry = m_ListEntryTemplate.Instantiate();
                var newListEntryLogic = new NotificationListEntryController();
                // The row's controller is stored in userData so that code holding the row can get
                // its controller back.
                newListEntry.userData = newListEntryLogic;
                newListEntryLogic.SetVisualElement(newListEntry);

                return newListEntry;
            };

            // Each row has a fixed height of 45, so the ListView can place rows without measuring
            // them.
            m_NotificationList.fixedItemHeight = 45;
        }

        void Add(VisualElement visualElement)
        {
            // Adds the element straight under the ListView instead of going through makeItem.
            m_NotificationList.Add(visualElement);
        }

        void OnNotificationSelected(IEnumerable<object> selectedItems)
        {
            Debug.Log(selectedItems);
        }
    }
}
