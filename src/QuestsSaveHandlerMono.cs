/*
 * Saves the quest tree as nested JSON and rebuilds it from the quest stock on load. Capture walks
 * every runtime quest recursively, writing its id, state value, secret and started flags, and its
 * child tasks. Restore creates a fresh runtime quest from its stock entry for each saved top-level
 * id. It then overlays the saved fields onto that quest and onto its children matched by id, and
 * hands the whole list to the quest manager. A lighter parse into id and state pairs is also
 * offered.
 */
using System.Collections.Generic;
using System.Linq;
using Ardalis.SmartEnum;
using JetBrains.Annotations;
using Questing;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace PRIRETRO
{
    public class QuestsSaveHandlerMono : MonoBehaviour, ISavable
    {
        [Inject] private QuestManager _questManager;
        [Inject] private QuestsStock _questsStock;

        public JToken CaptureAsJToken()
        {
            return new JObject(
                new JProperty("tasks", CaptureTasksToJArray(_questManager.runtimeQuests.Values.ToList<TaskBaseRuntime>())));
        }

        /// <summary>
        /// Mutual recursion with CaptureJObjectFromTask walks the child tree to any depth.
        /// </summary>
        public JArray CaptureTasksToJArray(List<TaskBaseRuntime> tasks)
        {
            return new JArray(
                tasks.Select(t => CaptureJObjectFromTask(t))
            );
        }

        public JObject CaptureJObjectFromTask(TaskBaseRuntime t)
        {
            var taskJObject = new JObject(
                new JProperty("taskId", t.Id),
                new JProperty("taskState", t.State.Value),
                new JProperty("secret", t.Secret),
                new JProperty("started", t.Started)
            );

            // Leaf tasks get no childTasks key, and restore treats a missing key the same as an
            // empty array.
            if (t.ChildTasks.Count > 0)
            {
                taskJObject.Add(new JProperty("childTasks", CaptureTasksToJArray(t.ChildTasks.ToList())));
            }

            return taskJObject;
        }

        public void RestoreFromJToken(JToken state)
        {
            if (state is not JObject)
            {
                Debug.Log(GetType().Name + "loaded token is null");
                return;
            }

            // An id that is not in the stock gives a null entry in this list.
            List<TaskRuntime> quests = new(state["tasks"].Select(p => CreateRuntimeQuestFromJToken(p)));
            _questManager.SetAllRuntimeQuests(quests);
        }

        public TaskRuntime CreateRuntimeQuestFromJToken(JToken token)
        {
            string id = token.SelectToken("taskId")?.ToObject<string>();
            TaskRuntime runtimeTask = CreateRuntimeQuestFromStock(id);

            if (runtimeTask is null)
            {
                return null;
            }

            ParseTokenToTask(runtimeTask, token);
            return runtimeTask;
        }

        /// <summary>
        /// Saved values only overwrite the stock defaults. A field that is missing or invalid is
        /// logged and left as built from the stock.
        /// </summary>
        public void ParseTokenToTask(TaskBaseRuntime taskRuntime, JToken token)
        {
            SetTaskStateFromToken(taskRuntime, token);
            SetTaskStartedFromToken(taskRuntime, token);
            SetTaskSecretFromToken(taskRuntime, token);

            var childTaskTokens = token["childTasks"];
            if (childTaskTokens is not null && childTaskTokens.HasValues)
            {
                childTaskTokens.ToList().ForEach((childTaskToken) =>
                {
                    var childTaskId = childTaskToken.SelectToken("taskId")?.ToObject<string>();
                    if (childTaskId == null)
                    {
                        return;
                    }

                    // Children are found by id in the tree built from the stock. Saved children
                    // absent from that tree are skipped, and stock children absent from the save
                    // keep their defaults.
                    var childTask = taskRuntime.GetTaskFromChildren(childTaskId);
                    if (childTask is null)
                    {
                        return;
                    }

                    ParseTokenToTask(childTask, childTaskToken);
                });
            }
        }

        public class TaskSaveParse
        {
            public string id;
            public TaskState State;

            public TaskSaveParse() { }
        }

        public List<TaskSaveParse> GetTasksParseFromToken(JToken token)
        {
            return new List<TaskSaveParse>(token.Select(p => GetTaskParseFromToken(p)));
        }

        public TaskSaveParse GetTaskParseFromToken(JToken token)
        {
            // A missing state yields null here and falls back to INCOMPLETE.
            var load = (TaskState)token["taskState"]?.ToObject<string>();

            return new TaskSaveParse()
            {
                id = token["taskId"].ToObject<string>(),
                State = load == null ? TaskState.INCOMPLETE : load,
            };
        }

        public void ResetState()
        {
            _questManager.SetAllRuntimeQuests(new List<TaskRuntime>());
        }


        public void SetTaskStateFromToken(TaskBaseRuntime taskBaseRuntime, JToken token)
        {
            // Capture writes the state's numeric value, so it is read back as an int and mapped
            // through SmartEnum. TryFromValue fails for a number that is not a defined TaskState,
            // and the task then keeps its current state.
            var state = token.SelectToken("taskState")?.ToObject<int?>();

            if (state is null)
            {
                L.og("failed to cast save task state to task state " + state);
                return;
            }

            if (!SmartEnum<TaskState>.TryFromValue(state.Value, out TaskState newState))
            {
                L.og("failed to cast save task state to task state " + state);
                return;
            }

            taskBaseRuntime.State = newState;
        }

        public void SetTaskSecretFromToken(TaskBaseRuntime taskBaseRuntime, JToken token)
        {
            bool? secret = token.SelectToken("secret")?.ToObject<bool>();
            if (secret is null)
            {
                L.og("failed to cast save task secret  " + secret);
                return;
            }

            taskBaseRuntime.Secret = secret ?? false;
        }

        public void SetTaskStartedFromToken(TaskBaseRuntime taskBaseRuntime, JToken token)
        {
            bool? started = token.SelectToken("started")?.ToObject<bool>();
            if (started is null)
            {
                L.og("failed to cast save task state 'started' " + started);
                return;
            }

            taskBaseRuntime.Started = started ?? false;
        }


        [CanBeNull]
        public TaskRuntime CreateRuntimeQuestFromStock(string questId)
        {
            TaskStockBaseEntry stock = _questsStock.GetQuestByID(questId);

            if ( stock == null)
            {
                Debug.LogWarning("No stock quest of id " + questId);
                return null;
            }

            // The new runtime task is built from the stock entry. It is the tree that
            // ParseTokenToTask then matches saved children against.
            return TaskEx.ToRuntimeTaskEx(stock);
        }
    }
}
