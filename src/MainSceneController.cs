/*
 * Runs the main story scene. On activation it reads a one-shot StoryPayload and, if that payload
 * names a knot, opens the story UI and jumps the dialogue there. Each frame it polls the keyboard
 * to advance dialogue, quick-save and quick-load, and in developer mode to snapshot story state
 * and step a test notification. Switching between the "VN" and "VNROAM" modes sets the mode on
 * GameManager, then opens or closes the ViewMono layers together, and a token linked to this
 * component can cut the wait short. The menu actions turn off auto and skip mode and hand off to
 * SceneSystem or the save/load UI.
 */
using System;
using System.Threading;
using Architecture;
using Commands;
using Cysharp.Threading.Tasks;
using Dialogue;
using Notifications;
using Serialization;
using Architecture.SceneManagement;
using Background;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Zenject;

namespace PRIRETRO
{
    public class MainSceneController : SceneController
    {
        [SerializeField] private PRIRETROBackgroundPlace         BackgroundPlace;
        [SerializeField] private ViewMono                    BottomChatView;
        [SerializeField] private ViewMono                    BottomButtonsView;
        [SerializeField] private ViewMono                    ClickLayerView;
        [SerializeField] private ViewMono                    ChoiceLayerView;
        [SerializeField] private ViewMono                    TopButtonsView;
        [SerializeField] private ViewMono                    HistoryView;
        [SerializeField] private SaveLoadUIMono              _saveLoadUIMono;
        [Inject]         private IDialogueManager            _dialogueManager;
        [Inject]         private PayloadController           _payloadController;
        [Inject]         private InkManagerSettings          _inkManagerSettings;
        [Inject]         private SceneSystem                 _sceneSystem;
        [Inject]         private SavingManager               _savingManager;
        [Inject]         private INotificationSystem         _notificationSystem;
        [Inject]         private InkManager                  _inkManager;
        [Inject]         private GameManager                 _gameManager;
        
        
        
        private bool                   _initialized;
        /// <summary>
        /// Holds the story-state JSON captured by the O dev key, and the P key loads it back. It is
        /// null until O is first pressed.
        /// </summary>
        private string                 tempSave;
        private Notification           _bNotification;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Both the N and B handlers share this view. Nothing in this class sets it back to null,
        /// so once a notification has been pushed, later presses only change its state.
        /// </summary>
        private NotificationBaseView _testNotificationView;


        public override async void ActivateScene()
        {
            // The payload is cleared as it is read, so a second activation finds nothing unless a
            // new payload has been set.
            var storyPayload = _payloadController.GetPayloadAndClear<StoryPayload>();
            if (storyPayload != null && !string.IsNullOrEmpty(storyPayload.KnotName))
            {
                // The dialogue continues only after the three views have opened, so the first line
                // appears on UI that is already shown.
                await EnterVNModeAsync(storyPayload.KnotName);
                _dialogueManager.ContinueOnNewFrame();
            }
        }

        protected override void BaseUpdate()
        {
            if (Keyboard.current.spaceKey.wasReleasedThisFrame)
            {
                _dialogueManager.ContinueOnNewFrame();
            }

            if (Keyboard.current.f5Key.wasReleasedThisFrame)
            {
                // A fire-and-forget quick save: the slot name comes from SavingManager with
                // "QUICK" as the extra part, and no cancellation token is passed.
                _savingManager.SaveAsync(new RequestSaveArgs
                              {
                                  SaveType = "QUICK",
                                  slotName = _savingManager.GetDefaultNewSlotNameWithExtra("QUICK"),
                                  token    = default
                              })
                              .Forget();
            }

            if (Keyboard.current.f9Key.wasReleasedThisFrame)
            {
                _savingManager.LoadAndRestoreLastSave();
            }

            // The dev keys are polled only when Env.Developer is anything other than OFF.
            if (Env.Developer != DeveloperMode.OFF)
            {
                TickDevKeys();
            }
        }

        public void TickDevKeys()
        {
            if (Keyboard.current.oKey.wasReleasedThisFrame)
            {
                // The snapshot is also written to the Unity log so it can be inspected.
                tempSave = _inkManager.GetCurrentStoryStateJson();
                Debug.Log(tempSave);
            }

            if (Keyboard.current.pKey.wasReleasedThisFrame)
            {
                _inkManager.LoadJsonStoryState(tempSave);
            }

            // These calls are not awaited. Each handler checks its key synchronously within this
            // same frame.
            HandleNKeyNotificationAsync();
            HandleBKeyNotificationAsync();
        }

        async UniTask HandleNKeyNotificationAsync()
        {
            if (Keyboard.current.nKey.wasReleasedThisFrame)
            {
                // The first press pushes a new notification. Later presses step it along: Closed
                // opens instantly, Opened starts an animated close, and Closing finishes instantly.
                // Any other state is ignored.
                if (_testNotificationView == null)
                {
                    var notification = new Notification();
                    notification.Title = "Controlled note: " + UnityEngine.Random.Range(0, 100);
                    notification.Description = UnityEngine.Random
                                                          .Range(0, 100)
                                                          .ToString();

                    _testNotificationView = _notificationSystem.PushNotification(notification, "top");
                }
                else
                {
                    if (_testNotificationView.ViewMono.CurrentState == ViewState.Closed)
                    {
                        _testNotificationView.ViewMono.OpenInstantly();
                    }
                    else if (_testNotificationView.ViewMono.CurrentState == ViewState.Opened)
                    {
                        _testNotificationView.ViewMono.CloseAsync().Forget();
                    }
                    else if (_testNotificationView.ViewMono.CurrentState == ViewState.Closing)
                    {
                        _testNotificationView.ViewMono.CloseInstantly();
                    }
                }
            }
        }

        async UniTask HandleBKeyNotificationAsync()
        {
            // This handler follows the same steps as the N-key handler and works on the same
            // _testNotificationView, so either key moves the same notification along.
            if (Keyboard.current.bKey.wasReleasedThisFrame)
            {
                if (_testNotificationView == null)
                {
                    var notification = new Notification();
                    notification.Title = "Controlled note: " + UnityEngine.Random.Range(0, 100);
                    notification.Description = UnityEngine.Random
                                                          .Range(0, 100)
                                                          .ToString();

                    _testNotificationView = _notificationSystem.PushNotification(notification, "top");
                }
                else
                {
                    if (_testNotificationView.ViewMono.CurrentState == ViewState.Closed)
                    {
                        _testNotificationView.ViewMono.OpenInstantly();
                    }
                    else if (_testNotificationView.ViewMono.CurrentState == ViewState.Opened)
                    {
                        _testNotificationView.ViewMono.CloseAsync().Forget();
                    }
                    else if (_testNotificationView.ViewMono.CurrentState == ViewState.Closing)
                    {
                        _testNotificationView.ViewMono.CloseInstantly();
                    }
                }
            }
        }


        protected override void OnBaseSelfInitialization()
        {
            // The call is not awaited, so initialization returns while the views are still
            // opening, and the dialogue then moves to TestingStartKnot.
            EnterVNModeAsync(_inkManagerSettings.TestingStartKnot);
        }

        public async UniTask EnterVNModeAsync(string knot = null)
        {
            // The mode is recorded before the views open, so it changes even if the wait is
            // cancelled.
            _gameManager.SetCurrentMode("VN");
            // Linking default(CancellationToken), a token that never cancels, leaves only this
            // component's own token able to end the wait.
            var linkedSceneToken = this.LinkMonoTokenWithEx(new[] { default(CancellationToken) })
                                      .Token;

            // The three views open at the same time. AttachExternalCancellation stops this await
            // when the linked token fires, but it does not stop the open animations themselves.
            await UniTask.WhenAll(ClickLayerView.OpenAsync(),
                            BottomChatView.OpenAsync(),
                            BottomButtonsView.OpenAsync()
                           )
                   .AttachExternalCancellation(linkedSceneToken);
            // If knot is null or empty, as it is when the call comes from EnterMode, the story
            // position is left unchanged.
            if (!knot.IsNullOrEmpty())
            {
                _dialogueManager.MoveToPointInStory(knot);
            }
        }

        void OnStoryEnd()
        {
            // The handler removes itself first, so it runs once for each time it is subscribed,
            // and then sends the story back to the last point it visited.
            _dialogueManager.StoryEnd -= OnStoryEnd;
            _dialogueManager.MoveToPointInStory(_dialogueManager.GetLastVisitedStoryPoint());
        }

        public async UniTask ExitVNModeAsync()
        {
            // The mode is set even when the IsNull check below then ends the method early.
            _gameManager.SetCurrentMode("VNROAM");

            if (this.IsNull())
                return;

            var linkedSceneToken = this.LinkMonoTokenWithEx(new[] { default(CancellationToken) })
                                      .Token;

            // Opens the top buttons and closes the four story-mode layers at the same time.
            // Cancellation ends only this await.
            await UniTask.WhenAll(
                             TopButtonsView.OpenAsync(),
                             BottomChatView.CloseAsync(),
                             BottomButtonsView.CloseAsync(),
                             ChoiceLayerView.CloseAsync(),
                             ClickLayerView.CloseAsync()
                         )
                         .AttachExternalCancellation(linkedSceneToken);
        }

        /// <summary>
        /// "VN" leads to EnterVNModeAsync and "VNROAM" to ExitVNModeAsync. An empty string is
        /// logged and ignored. Any other string throws.
        /// </summary>
        public async UniTask EnterMode(string modeString)
        {
            if (L.LogIfIsEmpty(modeString))
                return;

            if (CompareMode(modeString, "VN"))
            {
                await EnterVNModeAsync();
                return;
            }

            if (CompareMode(modeString, "VNROAM"))
            {
                await ExitVNModeAsync();
                return;
            }

            throw new Exception("Mode string is wrong " + modeString);
        }

        public bool CompareMode(string modeString, string to)
        {
            return modeString.EqualsEx(to);
        }

        void ResetDMDModifiers()
        {
            // Each passive may be absent. A missing one is skipped, and any that exist have their
            // State set to false.
            var auto = _dialogueManager.DmPassives.GetOfType<AutoModeDmPassive>();
            if (auto != null)
                auto.State.Value = false;

            var skip = _dialogueManager.DmPassives.GetOfType<SkipModeDmPassive>();
            if (skip != null)
                skip.State.Value = false;
        }

        public void ToMainMenu()
        {
            // The modifiers are reset even when GlobalActionBlocker is in progress and no
            // transition happens.
            ResetDMDModifiers();
            if (!GlobalActionBlocker.InProgress)
                _sceneSystem.TransitionSceneAsync("MainMenu");
        }

        public void OpenLoadMenu()
        {
            _saveLoadUIMono.OpenOnLoadMode(true);
        }

        public void OpenSaveMenu()
        {
            _saveLoadUIMono.OpenOnSaveMode(true);
        }
    }
}
