/*
 * Zenject-bound service that holds the current game-mode string and resets the game state.
 * SetCurrentMode stores a mode and then notifies CurrentModeChanged, while GetCurrentMode and
 * IsCurrentMode read it back. ResetGameState calls, in turn, the saving manager, the ink story,
 * quests, relations, command history and character name overrides, and hands the collections fresh
 * empty lists. Initialize and Tick have empty bodies, and TransitionToMainSceneAndLoadKnot returns
 * an already completed task.
 */
using System;
using System.Collections.Generic;
using Architecture;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Questing;
using Serialization;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
	public class GameManager : IInitializable, ITickable
	{
		[Inject] private SavingManager        _savingManager;
		[Inject] private Architecture.SceneManagement.SceneSystem  _sceneSystem;
		[Inject] private PayloadController    _payloadController;
		[Inject] private IAudioManager        _audioManager;
		[Inject] private Dialogue.InkManager          _inkManager;
		[Inject] private Dialogue.InkManagerSettings  _inkManagerSettings;
		[Inject] private QuestManager         _questManager;
		[Inject] private PRIRETRO.RelationsManager          _relationsManager;
		[Inject] private CharacterManagement.ICharacterManager         _characterManager;
		[Inject] private Commands.CommandManager         _commandManager;


		/// <summary>
		/// Invoked only after the new mode is stored, so a listener that calls GetCurrentMode sees
		/// the new value.
		/// </summary>
		[CanBeNull] public    Action<string>              CurrentModeChanged;

		/// <summary>
		/// Null until the first SetCurrentMode call.
		/// </summary>
		[CanBeNull] string CurrentGameMode;

		public string GetCurrentMode()
		{
			return CurrentGameMode;
		}

		public void SetCurrentMode(string newMode)
		{
			CurrentGameMode = newMode;
			CurrentModeChanged?.Invoke(newMode);
		}
		
    
		
		public void Initialize()
		{
		}

		public void Tick()
		{
		}

		public UniTask TransitionToMainSceneAndLoadKnot(string knot)
		{
			return UniTask.CompletedTask;
		}

		public bool IsCurrentMode(string modeString)
		{
			return CurrentGameMode.EqualsEx(modeString);
		}

		public void ResetGameState()
		{
			// The saving manager is given the "gameSave" key to reset.
			_savingManager.ResetGameState("gameSave");
			_inkManager.currentStory.ResetState();
			_questManager.SetAllRuntimeQuests(new List<TaskRuntime>());
			// Because the list is empty, SetAllRelations loops over nothing and raises no
			// RelationUpdated events.
			_relationsManager.SetAllRelations(new List<RuntimeRelationData>(), "");
			_commandManager.CleanHistory();
			_characterManager.SetAllNameOverrides(new List<CharacterManagement.NameOverride>());
		}
	}
}
