/*
 * Holds quests and tasks in two forms: a serializable stock form kept in a QuestsStock asset, and
 * a runtime tree that ToRuntimeTaskEx builds from it by copying each field and recursing through
 * the child tasks. Task state is a smart enum parsed from the stock's state name, and INCOMPLETE
 * is used when that name does not match any state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ardalis.SmartEnum;
using UnityEngine;

namespace Questing
{
    public sealed class TaskState : SmartEnum<TaskState>
    {
        public static readonly TaskState INCOMPLETE = new(nameof(INCOMPLETE), 0);
        public static readonly TaskState COMPLETED = new(nameof(COMPLETED), 1);
        public static readonly TaskState FAILED = new(nameof(FAILED), 2);

        private TaskState(string name, int value) : base(name, value) { }

        /// <summary>
        /// Matches ignoring case and surrounding spaces, so " completed " yields COMPLETED; a null
        /// or unknown name gives null instead of throwing.
        /// </summary>
        public static explicit operator TaskState(string name) =>
            name != null && TryFromName(name.Trim(), true, out var state) ? state : null;
    }

    public class TaskBaseRuntime
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public TaskState State { get; set; } = TaskState.INCOMPLETE;
        public bool Secret { get; set; }
        public bool Started { get; set; }
        public List<TaskBaseRuntime> ChildTasks { get; } = new();

        public TaskBaseRuntime GetTaskFromChildren(string taskId)
        {
            foreach (var child in ChildTasks)
            {
                // Depth-first: each child is compared and then its whole subtree is searched
                // before the next sibling, and the first match wins; the node itself is never
                // compared.
                var found = child.Id == taskId ? child : child.GetTaskFromChildren(taskId);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class TaskRuntime : TaskBaseRuntime
    {
    }

    [Serializable]
    public class TaskStockBaseEntry
    {
        public string id;
        public string title;
        public string description;
        /// <summary>
        /// Kept as a name and parsed back through TaskState's explicit string conversion.
        /// </summary>
        public string state = nameof(TaskState.INCOMPLETE);
        public bool secret;
        public bool started;
        public List<TaskStockBaseEntry> childTasks = new();
    }

    public class QuestsStock : ScriptableObject
    {
        public List<TaskStockBaseEntry> quests = new();

        public TaskStockBaseEntry GetQuestByID(string questId) => quests.FirstOrDefault(q => q.id == questId);
    }

    public static class TaskEx
    {
        public static TaskRuntime ToRuntimeTaskEx(this TaskStockBaseEntry stock)
        {
            var task = new TaskRuntime
            {
                Id = stock.id,
                Title = stock.title,
                Description = stock.description,
                State = (TaskState)stock.state ?? TaskState.INCOMPLETE,
                Secret = stock.secret,
                Started = stock.started
            };
            // A null child list is treated as empty.
            foreach (var child in stock.childTasks ?? new List<TaskStockBaseEntry>()) task.ChildTasks.Add(child.ToRuntimeTaskEx());
            return task;
        }
    }

    public class QuestUpdateData
    {
        public TaskBaseRuntime task;
    }

    [Serializable]
    public class QuestSaveData
    {
    }
}
