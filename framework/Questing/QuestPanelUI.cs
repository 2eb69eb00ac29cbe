/*
 * Shows the started, non-secret quests of the injected quest manager in one text component, each
 * followed by its started child tasks. Initialize hooks the view's state changes and the manager's
 * quest updates so that opening the view or any quest update rebuilds the whole text, and
 * OnDestroy unhooks both. Initialize must run after injection, since it uses the manager at once.
 */
using System.Collections.Generic;
using System.Linq;
using Architecture;
using TMPro;
using UnityEngine;
using Zenject;

namespace Questing
{
    // Lists the started quests (and their started tasks) as text lines whenever its view opens or quests change.
    public class QuestPanelUI : MonoBehaviour, IInitializable
    {
        [Inject] private QuestManager _questManager;
        [SerializeField] private ViewMono view;
        [SerializeField] private TextMeshProUGUI listTMP;

        public void Initialize()
        {
            // Falls back to a view on the same object; without one, only quest updates trigger a
            // refresh.
            if (view == null) view = GetComponent<ViewMono>();
            if (view != null) view.StateChanged += ViewStateChanged;
            _questManager.QuestUpdated += QuestUpdated;
            Refresh();
        }

        private void OnDestroy()
        {
            if (view != null) view.StateChanged -= ViewStateChanged;
            if (_questManager != null) _questManager.QuestUpdated -= QuestUpdated;
        }

        private void ViewStateChanged(ViewState? previous, ViewState current)
        {
            // Closing states are ignored, so the text can go stale while hidden and is rebuilt on
            // the next open.
            if (current == ViewState.Opening || current == ViewState.Opened) Refresh();
        }

        private void QuestUpdated(QuestUpdateData data) => Refresh();

        public void Refresh()
        {
            var lines = new List<string>();
            foreach (var quest in _questManager.runtimeQuests.Values.Where(q => q.Started && !q.Secret))
            {
                lines.Add($"{quest.Title} [{quest.State}]");
                // Only one level of children is listed; a secret task still gets a line, with its
                // title masked, while a secret quest is skipped entirely.
                foreach (var task in quest.ChildTasks.Where(t => t.Started))
                    lines.Add($"  - {(task.Secret ? "???" : task.Title)} [{task.State}]");
            }
            if (lines.Count == 0) lines.Add("No quests yet");
            // With no text assigned, one is created as a child on the first refresh and reused
            // afterwards.
            if (listTMP == null)
            {
                var go = new GameObject("QuestList");
                go.transform.SetParent(transform, false);
                listTMP = go.AddComponent<TextMeshProUGUI>();
            }
            listTMP.SetText(string.Join("\n", lines));
        }
    }
}
