/*
 * Makes quest queries and a scripted save callable by name from the Ink story held by InkManager.
 * Zenject injects the three managers and then calls Initialize, which adds each query method to
 * its public delegate field and binds that delegate under its Ink name; OnDestroy unbinds the same
 * four names. Each query returns a boxed bool and answers false, with a log line, when the quest,
 * task or state can't be resolved, so the story never receives null.
 */
using System;
using Architecture;
using Architecture.Result;
using Cysharp.Threading.Tasks;
using Dialogue;
using Serialization;
using JetBrains.Annotations;
using Questing;
using Zenject;

namespace PRIRETRO
{
	public class InkStoryFunctionBinder : IInitializable
	{
		[Inject] private QuestManager _questManager;
		[Inject] private InkManager _inkManager;
		[Inject] private SavingManager _savingManager;

		/// <summary>
		/// Initialize appends with +=, so a handler already assigned here is bound as well; Ink
		/// then gets the return value of the last handler invoked, which is this class's method.
		/// </summary>
		public Func<string, string, object> FuncIsTaskSecret; //can be null
		public Func<string, string, object> FuncIsTaskShown; //can be null
		public Func<string, string, string, object> FuncIsTaskState; //can be null

		public void Initialize()
		{
			// Each field is filled before its bind because BindExternalFunction receives the
			// delegate as it is at that moment, and a handler added to the field afterwards is not
			// seen by the story. currentStory must already exist when Initialize runs.
			FuncIsTaskSecret += IsTaskSecret;
			_inkManager.currentStory.BindExternalFunction("IsTaskSecret", FuncIsTaskSecret);
			FuncIsTaskShown += IsQuestTaskShown;
			_inkManager.currentStory.BindExternalFunction("IsQuestTaskShown", FuncIsTaskShown);
			FuncIsTaskState += IsQuestTaskState;
			_inkManager.currentStory.BindExternalFunction("IsQuestTaskState", FuncIsTaskState);
			_inkManager.currentStory.BindExternalFunction("Save", Save);
		}


		/// <summary>
		/// Returns at once: Forget drops the save task, so the story goes on before the save
		/// finishes and a failed save never reaches Ink.
		/// </summary>
		private void Save()
		{
			_savingManager.SaveAsync(new RequestSaveArgs()
			{
				SaveType = "SCRIPTED",
				slotName = _savingManager.GetDefaultNewSlotNameWithExtra("SCRIPTED")
			}).Forget();
		}

		private void OnDestroy()
		{
			_inkManager.currentStory.UnbindExternalFunction("IsTaskSecret");
			_inkManager.currentStory.UnbindExternalFunction("IsQuestTaskShown");
			_inkManager.currentStory.UnbindExternalFunction("IsQuestTaskState");
			_inkManager.currentStory.UnbindExternalFunction("Save");
		}

		private object IsTaskSecret(string questId, string taskId)
		{
			// Two-step lookup: first the top-level quest by questId, then its child task by
			// taskId; either one missing gives false.
			var questRuntime = _questManager.GetRuntimeTaskById(questId);

			if (questRuntime == null)
			{
				UnityEngine.Debug.Log("Top Task not found FuncIsTaskSecret");
				return false;
			}

			bool? secret = null;

			var task = questRuntime.GetTaskFromChildren(taskId);

			if (task == null)
			{
				UnityEngine.Debug.Log("Task not found FuncIsTaskSecret");
				return false;
			}

			secret = task.Secret;
			UnityEngine.Debug.Log($"External call  IsQuestTaskShown questId {questId} taskId {taskId} with result {secret}");


			// An unset Secret is passed on as false, so the story treats the task as not secret.
			if (!secret.HasValue)
			{
				secret = false;
				UnityEngine.Debug.LogWarning(
					$"_questManager.IsQuestTaskState(questId, taskId, lState) of quest id {questId} and task {taskId} returned null (not found), passing default value to ink {secret}");
			}

			return secret;
		}

		[NotNull]
		private object IsQuestTaskShown(string questId, string taskId)
		{
			var taskIsActive = _questManager.IsTaskFromMainTaskVisible(questId, taskId);
			UnityEngine.Debug.Log(
				$"External call  IsQuestTaskShown questId {questId} taskId {taskId} with result {taskIsActive}");


			if (!taskIsActive.HasValue)
			{
				taskIsActive = false;
				UnityEngine.Debug.LogWarning(
					$"_questManager.IsQuestTaskState(questId, taskId, lState) of quest id {questId} and task {taskId} returned null (not found), passing default value to ink {taskIsActive}");
			}

			return taskIsActive;
		}

		[NotNull]
		private object IsQuestTaskState(string questId, string taskId, string state)
		{
			// The explicit conversion from string is defined by TaskState; a null result is logged
			// as an error and answered with false without asking QuestManager.
			var lState = (TaskState)state;
			if (lState == null)
			{
				UnityEngine.Debug.LogError("cant convert task string to task");
				return false;
			}

			var active = _questManager.IsTasksTaskStateFromMainTask(questId, taskId, lState);
			UnityEngine.Debug.Log(
				$"External call  IsQuestTaskState questId {questId} taskId {taskId} state {state} with result {active}");


			if (!active.HasValue)
			{
				active = false;
				UnityEngine.Debug.LogWarning(
					$"_questManager.IsQuestTaskState(questId, taskId, lState) of quest id {questId} and task {taskId} returned null(not found), passing default value to ink {active}");
			}

			return active;
		}
	}
}
