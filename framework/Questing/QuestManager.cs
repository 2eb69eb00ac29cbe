/*
 * Keeps the runtime quest map keyed by id, built lazily, and answers questions about the
 * visibility and state of child tasks from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace Questing
{
    // Runtime quests start as copies of QuestsStock; SetAllRuntimeQuests overlays the given quests on fresh stock copies.
    public class QuestManager
    {
        [Inject] private QuestsStock _stock;

        private Dictionary<string, TaskRuntime> _quests;

        public event Action<QuestUpdateData> QuestUpdated;

        public Dictionary<string, TaskRuntime> runtimeQuests => _quests ??= BuildFromStock();

        /// <summary>
        /// Null entries and null ids are skipped; for a duplicate id only the first stock entry is
        /// used.
        /// </summary>
        private Dictionary<string, TaskRuntime> BuildFromStock() =>
            (_stock != null ? _stock.quests : new List<TaskStockBaseEntry>())
                .Where(q => q != null && q.id != null)
                .GroupBy(q => q.id)
                .ToDictionary(g => g.Key, g => g.First().ToRuntimeTaskEx());

        /// <summary>
        /// Quests with a null id are dropped, and a later quest with the same id overwrites an
        /// earlier one in the map, yet QuestUpdated is raised for each given quest in list order.
        /// </summary>
        public void SetAllRuntimeQuests(List<TaskRuntime> quests)
        {
            var map = BuildFromStock();
            var set = quests.Where(q => q?.Id != null).ToList();
            foreach (var quest in set) map[quest.Id] = quest;
            _quests = map;
            foreach (var quest in set) QuestUpdated?.Invoke(new QuestUpdateData { task = quest });
        }

        public TaskRuntime GetRuntimeTaskById(string questId) =>
            questId != null && runtimeQuests.TryGetValue(questId, out var quest) ? quest : null;

        private TaskBaseRuntime GetTask(string questId, string taskId) =>
            taskId == null ? null : GetRuntimeTaskById(questId)?.GetTaskFromChildren(taskId);

        /// <summary>
        /// The result is null when the quest or task is missing; otherwise it says whether the task
        /// has started.
        /// </summary>
        public bool? IsTaskFromMainTaskVisible(string questId, string taskId) => GetTask(questId, taskId)?.Started;

        public bool? IsTasksTaskStateFromMainTask(string questId, string taskId, TaskState state)
        {
            var task = GetTask(questId, taskId);
            // Null marks a missing task, so callers can tell it apart from a task in another
            // state.
            return task == null ? null : task.State == state;
        }
    }
}
