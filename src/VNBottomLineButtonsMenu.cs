/*
 * The row of buttons under the dialogue: skip, auto, history, hide UI, undo, quick save and quick
 * load. Initialize finds the skip and auto passives on the dialogue manager and follows their
 * State streams to switch the matching sprites on and off. It also sets the sprites once right
 * away. History opens a non-dismissible window and, from then on, follows the history view's state
 * to update its button. Quick save and load register with GlobalActionBlocker, which tracks them
 * through Started, Finished and IsRunning. GlobalActionBlocker.InProgress stops either one from
 * starting while another blocked action is running. The Left Ctrl, A and H keys act on release and
 * trigger skip, auto and history.
 */
using System;
using Architecture;
using Commands;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Dialogue;
using MessagePipe;
using Serialization;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;
using Debug = UnityEngine.Debug;

namespace PRIRETRO
{
    public class VNBottomLineButtonsMenu : MonoBehaviour, IInitializable, IDisposable,
        IGlobalActionBlockerActionProvider
    {
        public ToggleTextSpriteMonoUI historyTextSpriteMonoUI;
        public ToggleTextSpriteMonoUI skipTextSpriteMonoUI;
        public ToggleTextSpriteMonoUI autoTextSpriteMonoUI;

        [Inject] private IDialogueManager _inkBasedDialogueManager;
        [Inject] private CommandManager _commandManager;
        [Inject] private UIManager _uiManager;
        [Inject] private GameManager _gameManager;
        [Inject] private SavingManager _savingManager;
        

        private SkipModeDmPassive _skipModeDmPassive;
        private AutoModeDmPassive _autoModeDmPassive;

        public ViewMono historyView;
        public WindowMono historyWindow;
        
        [Inject] private IPublisher<SwitchWindowSignal> _switchWindowPublisher;

        private bool savingOrLoading = false;

        [Inject] private GlobalActionBlocker _globalActionBlocker;

        public void Initialize()
        {
            // Either passive may be missing; its button then gets no stream handler and no first
            // sprite update.
            _skipModeDmPassive = _inkBasedDialogueManager.DmPassives.GetOfType<SkipModeDmPassive>();
            _autoModeDmPassive = _inkBasedDialogueManager.DmPassives.GetOfType<AutoModeDmPassive>();

            if (_skipModeDmPassive != null)
            {
                // The stream handler stops when this object is destroyed.
                _skipModeDmPassive.State
                    .ForEachAwaitAsync(x => SkipDialogueOptionChanged(x), cancellationToken: this.GetCancellationTokenOnDestroy())
                    .Forget();

                // Sets the sprite from the current state without waiting for the stream to emit.
                SkipDialogueOptionChanged(_skipModeDmPassive.State);
            }

            if (_autoModeDmPassive != null)
            {
                _autoModeDmPassive.State.ForEachAwaitAsync(x => AutoDialogueOptionChanged(x),
                        cancellationToken: this.GetCancellationTokenOnDestroy())
                    .Forget();
                AutoDialogueOptionChanged(_autoModeDmPassive.State);
            }
            

            // The history sprite starts out matching the view's current state.
            RefreshHistoryButtonUI(null, historyView.CurrentState);
        }

        void OnEnable()
        {
        }

        public void Dispose()
        {
        }

        void Update()
        {
            // Shortcuts act when the key is released, not when it is pressed.
            if (Keyboard.current.leftCtrlKey.wasReleasedThisFrame)
            {
                SkipButtonPressed();
            }

            if (Keyboard.current.aKey.wasReleasedThisFrame)
            {
                AutoButtonPressed();
            }
            if (Keyboard.current.hKey.wasReleasedThisFrame)
            {
                HistoryButtonPressed();
            }
        }

        public void UIButtonPressed()
        {
            _uiManager.SwitchAllUIVisibilityState();
        }

        private UniTask SkipDialogueOptionChanged(bool b)
        {
            if (b)
            {
                skipTextSpriteMonoUI.SetOn();
            }
            else
            {
                skipTextSpriteMonoUI.SetOff();
            }

            // Returns an already finished task because ForEachAwaitAsync expects an awaitable
            // handler.
            return UniTask.FromResult(true);
        }

        private UniTask AutoDialogueOptionChanged(bool b)
        {
            // Reads the passive's current value, not the argument passed in.
            if (_autoModeDmPassive.State.Value)
            {
                autoTextSpriteMonoUI.SetOn();
            }
            else
            {
                autoTextSpriteMonoUI.SetOff();
            }

            return UniTask.FromResult(true);
        }

        public void SkipButtonPressed()
        {
            // The passive is looked up on each press; if there is no skip passive, the press does
            // nothing.
            var passive = _inkBasedDialogueManager.DmPassives.GetOfType<SkipModeDmPassive>();

            if (passive != null) passive.Switch();
        }

        public void HistoryButtonPressed()
        {
            var signal = new SwitchWindowSignal()
            {
                WindowAgressionEntry = WindowAgressionEntry.MediumAgression,
                dismissibleWindow = false, typeOfWindowToPush = typeof(HistoryChatUIMono), instatiatedInstance = historyWindow
            };
                    
            _switchWindowPublisher.Publish(signal);

            // Removing before adding keeps a single handler however many times history is pressed.
            historyView.StateChanged -= RefreshHistoryButtonUI;
            historyView.StateChanged += RefreshHistoryButtonUI;
            // Updates the button now, in case the view's state has already changed.
            RefreshHistoryButtonUI(null, historyView.CurrentState);
        }

        private void RefreshHistoryButtonUI(ViewState? previousState, ViewState state)
        {
            // The arguments are not used; the button follows whether the history view is open
            // right now.
            if (historyView.IsOpened())
            {
                historyTextSpriteMonoUI.SetOn();
            }
            else
            {
                historyTextSpriteMonoUI.SetOff();
            }
        }

        public void AutoButtonPressed()
        {
            _inkBasedDialogueManager.DmPassives.GetOfType<AutoModeDmPassive>()?.Switch();
        }

        public void UndoButtonPressed()
        {
            // The two flags are passed to the command manager unchanged.
            _commandManager.UndoFromIndexUntilType<PlayerActionTagCommand>(true, true);
        }

        public void QSaveButtonPressed()
        {
            QSaveButtonPressedAsync().Forget();
        }

        private async UniTask QSaveButtonPressedAsync()
        {
            // While a blocked action is running, the press is dropped, not queued.
            if(GlobalActionBlocker.InProgress)
                return;
            
            // Started and Finished bracket the work so the blocker can track IsRunning; Finished
            // fires even when the save throws.
            _globalActionBlocker.AddAction(this);
            Started?.Invoke(this);
            savingOrLoading = true;
            try
            {
                // The slot name comes from the saving manager with "QUICK" as its extra part, and
                // the save type is "QUICK" too.
                await _savingManager.SaveAsync(new RequestSaveArgs()
                {
                    SaveType = "QUICK",
                    slotName = _savingManager.GetDefaultNewSlotNameWithExtra("QUICK"),
                });
            }
            finally
            {
                // Runs even if the save throws, so IsRunning drops back and Finished always
                // follows Started. The exception still reaches Forget.
                savingOrLoading = false;
                Finished?.Invoke(this);
            }
        }

        public void QLoadButtonPressed()
        {
            QLoadButtonPressedAsync().Forget();
        }

        private async UniTask QLoadButtonPressedAsync()
        {
            if(GlobalActionBlocker.InProgress)
                return;
            
            // Like quick save, load registers itself with the blocker, which then hears Started
            // and Finished.
            _globalActionBlocker.AddAction(this);
            Started?.Invoke(this);
            savingOrLoading = true;
            try
            {
                // Restores the most recent save through the saving manager.
                await _savingManager.LoadAndRestoreLastSave();
            }
            finally
            {
                savingOrLoading = false;
                Finished?.Invoke(this);
            }
        }

        /// <summary>
        /// True only between the flag being set and the finally block.
        /// </summary>
        public bool IsRunning => savingOrLoading;
        
        /// <summary>
        /// Invoked with null checks, so having no subscriber is fine.
        /// </summary>
        public Action<IGlobalActionBlockerActionProvider> Started { get; set; }
        public Action<IGlobalActionBlockerActionProvider> Finished { get; set; }
    }
}
