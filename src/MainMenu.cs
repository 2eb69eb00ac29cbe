/*
 * Drives the title screen. On start it shows the continue button only if a save file exists,
 * starts background music and checks the app version online, showing an update panel if the build
 * is outdated. New game and continue queue a story payload or load the last save, then switch to
 * the main scene. The other handlers open views or social links and play a click sound. One shared
 * cancellation source keeps only the latest version check's token live, and continueClicked stops
 * continue from starting twice.
 */
using System.Threading;
using Architecture;
using Architecture.SceneManagement;
using Commands;
using CharacterManagement;
using Cysharp.Threading.Tasks;
using Dialogue;
using Questing;
using Serialization;
using TMPro;
using UnityEngine;
using Zenject;
using UnityEngine.InputSystem;

namespace PRIRETRO
{
    public class MainMenu : SceneController
    {
        [SerializeField] string startNewGameKnot;
        [SerializeField] TextMeshProUGUI patreonTMP;
        [SerializeField] ViewMono optionsView;
        [SerializeField] GameObject continueButton;
        [SerializeField] TextMeshProUGUI continueButtonTMP;
        [SerializeField] GameObject newGameButton;
        [SerializeField] GameObject devStoryButton;
        [SerializeField] GameObject exitButton;
        [SerializeField] ViewMono exitScreenView;
        [SerializeField] GameObject PopupVersionPanel;
        [SerializeField] TextMeshProUGUI PopupVersionTitleTMP;
        [SerializeField] TextMeshProUGUI PopupVersionDescTMP;
        [SerializeField] TextMeshProUGUI GameVersionTMP;
        [SerializeField] SaveLoadUIMono _saveLoadUIMono;
        [SerializeField] ViewMono saveLoadViewMono;
        [SerializeField] AudioLibraryEntryReference onEnterBGM;
        /// <summary>
        /// Replaced on every RefreshVersionDialog call. The previous source is cancelled and
        /// disposed first, so a check still waiting on the version query sees its token cancelled.
        /// </summary>
        CancellationTokenSource cts;

        /// <summary>
        /// Created in BaseAwake and removed from the saving manager's status resolver in
        /// BaseDestroy.
        /// </summary>
        StatusObject savingBlocker;
        /// <summary>
        /// Transitions pass nameof(MainScene), which is the text "MainScene", the same as this
        /// constant's value.
        /// </summary>
        const string MainScene = "MainScene";
        Patreon _patreon = new Patreon();
        string buttonClickSound = "CGM3_Select_Button_02_2";
        [Inject] private GameManager _gameManager;
        [Inject] private SavingManager _savingManager;
        [Inject] private SceneSystem _sceneSystem;
        [Inject] private PayloadController _payloadController;
        [Inject] private IAudioManager _audioManager;
        [Inject] private InkManager _inkManager;
        [Inject] private InkManagerSettings _inkManagerSettings;
        [Inject] private QuestManager _questManager;
        [Inject] private RelationsManager _relationsManager;
        [Inject] private ICharacterManager _characterManager;
        [Inject] private CommandManager _commandManager;
        /// <summary>
        /// Set by the first continue click and reset only when no save slot exists. Once a
        /// transition has started, further clicks do nothing.
        /// </summary>
        bool continueClicked;

        protected override void BaseAwake()
        {
            savingBlocker = new BlockedStatus(nameof(MainScene), this);
        }

        public override void ActivateScene()
        {
            base.ActivateScene();
        }

        protected override void BaseStart()
        {
            // Only a warning is logged. Empty links still reach Application.OpenURL in the open
            // handlers.
            if (string.IsNullOrEmpty(Socials.PatreonLink) || string.IsNullOrEmpty(Socials.SubscribeStarLink) || string.IsNullOrEmpty(Socials.ItchIOLink) || string.IsNullOrEmpty(Socials.DiscordLink))
            {
                UnityEngine.Debug.LogWarning("Links in main menu empty");
            }
            RefreshMenuButtonsUI();
            RefreshVersionDialog();
            _audioManager.PlayBGM(onEnterBGM.GetRandom());

            // The dev story button is turned on only in INTERNAL mode. Otherwise it keeps whatever
            // state the scene gave it.
            if (Env.Developer == DeveloperMode.INTERNAL)
            {
                devStoryButton?.SetActive(true);
            }
        }

        protected override void BaseUpdate()
        {
            // Pressing C reruns the version check and cancels the token of any check still
            // running.
            if(Keyboard.current.cKey.wasPressedThisFrame)
            {
                RefreshVersionDialog();
            }
        }

        protected override void BaseDestroy()
        {
            // The null-conditional skips the removal if the saving manager was never injected.
            _savingManager?.SavingStatusResolver.Remove(savingBlocker);
        }

        public void LoginWithPatreonButton()
        {
            // Forget runs the connection without awaiting it, so exceptions go to UniTask's
            // unhandled-exception handling rather than to the button caller.
            LoginWPatreonAsync().Forget();
        }

        UniTask LoginWPatreonAsync()
        {
            return _patreon.ConnectAsync();
        }

        public void RefreshVersionDialog()
        {
            // Cancel comes before Dispose so the old token is signalled before its source is
            // released.
            cts?.Cancel();
            cts?.Dispose();
            cts = new CancellationTokenSource();

            RefreshVersionDialogCore(cts.Token);
        }

        public async UniTask RefreshVersionDialogCore(CancellationToken token)
        {
            // Waits two frames, then returns early if the transform or the destroy token shows
            // this object is gone, so no UI field is touched after destruction.
            await UniTask.DelayFrame(2);
            if (this.transform.IsNull())
            {
                return;
            }

            if (this.GetCancellationTokenOnDestroy().IsNullOrCanceled())
            {
                return;
            }

            // The panel is hidden and a default title is set first. The panel reappears only when
            // the online check reports an outdated version.
            PopupVersionPanel.SetActive(false);
            GameVersionTMP.SetText(Application.version);
            PopupVersionTitleTMP.SetText("Check the changelog!");
            // With no network the online query is skipped and the panel stays hidden. Only the
            // title changes.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                PopupVersionTitleTMP.SetText("Offline. Click to check for updates!");
                return;
            }
            var isUpToDate = await Versioner.IsVersionUpToDateAsync(token);

            // Checked again after the await, because the menu may have been destroyed while the
            // version query ran.
            if (this.GetCancellationTokenOnDestroy().IsNullOrCanceled())
            {
                return;
            }

            if (!isUpToDate)
            {
                PopupVersionTitleTMP.SetText("Update available!");
                PopupVersionPanel.SetActive(true);
            }
        }

        void RefreshMenuButtonsUI()
        {
            if (_savingManager.IsAnySaveSlotFileExist())
            {
                continueButton.SetActive(true);
                return;
            }
            continueButton.SetActive(false);
        }

        public void ContinueButtonClick()
        {
            // Not awaited, so the click sound starts at once while the cache wait and the load go
            // on.
            ContinueButtonClickCore();
            _audioManager.PlaySFXAsync(buttonClickSound);
        }

        async UniTask ContinueButtonClickCore()
        {
            if (continueClicked)
            {
                return;
            }
            continueClicked = true;


            // While the saving manager rebuilds its cache, the button text changes and the method
            // polls every frame until the rebuild ends. Only then does it look for saves.
            if (_savingManager.IsRefreshingCache)
            {
                continueButtonTMP.SetText("Loading cache...");
                await UniTask.WaitUntil(() => _savingManager.IsRefreshingCache == false);
            }

            // No save is found, so the guard is cleared and the button works again.
            if (_savingManager.IsAnySaveSlotFileExist() == false)
            {
                continueClicked = false;
                return;
            }

            // Loading the last save runs as a load action inside the scene transition, with a
            // label for the loading step.
            await _sceneSystem.TransitionSceneAsync(nameof(MainScene), loadingActions: new LoadAction[] { new LoadAction(async () => { await _savingManager.LoadAndRestoreLastSave(); }, "Loadind save...") });
        }

        public void StartNewGameButtonClick()
        {
            // Game state is reset before the start-knot payload is registered, then the main scene
            // is loaded.
            _gameManager.ResetGameState();
            var startPayload = new StoryPayload
            {
                KnotName = startNewGameKnot,
            };
            _payloadController.AddPayloadAndCleanPreviousTypes(startPayload);
            _audioManager.PlaySFXAsync(buttonClickSound);
            _sceneSystem.TransitionSceneAsync(nameof(MainScene));
        }

        public void OptionsButtonClick()
        {
            ShowOptions();
        }

        public void DevStoryButtonClick()
        {
            // Same flow as a new game, but it uses the testing start knot from the ink settings
            // and does not reset game state.
            var startPayload = new StoryPayload
            {
                KnotName = _inkManagerSettings.TestingStartKnot,
            };
            _payloadController.AddPayloadAndCleanPreviousTypes(startPayload);
            _sceneSystem.TransitionSceneAsync(nameof(MainScene)).Forget();
        }

        public void VersionDialogButtonClick()
        {
            // Opens the same link as OpenPatreon.
            Application.OpenURL(Socials.PatreonLink);
            _audioManager.PlaySFXAsync(buttonClickSound);
        }


        public void ExitButtonClicked()
        {
            exitScreenView.OpenInstantly();
            _audioManager.PlaySFXAsync(buttonClickSound);
        }



        public void ExitApplication()
        {
            // Application.Quit has no effect inside the Unity editor.
            Application.Quit();
        }

        public void OpenItchIO()
        {
            _audioManager.PlaySFXAsync(buttonClickSound);
            Application.OpenURL(Socials.ItchIOLink);
        }

        public void OpenSubscribeStar()
        {
            _audioManager.PlaySFXAsync(buttonClickSound);
            Application.OpenURL(Socials.SubscribeStarLink);
        }

        public void OpenDiscord()
        {
            _audioManager.PlaySFXAsync(buttonClickSound);
            Application.OpenURL(Socials.DiscordLink);
        }

        public void OpenPatreon()
        {
            _audioManager.PlaySFXAsync(buttonClickSound);
            Application.OpenURL(Socials.PatreonLink);
        }

        public void LoadButtonClick()
        {
            // OpenOnLoadMode(false) is called right away, without waiting for the view's async
            // open to finish.
            saveLoadViewMono.OpenAsync().Forget();
            _saveLoadUIMono.OpenOnLoadMode(false);
        }

        public void ShowOptions()
        {
            optionsView.OpenInstantly();
            _audioManager.PlaySFXAsync(buttonClickSound);
        }

        public void HideOptions()
        {
            optionsView.CloseInstantly();
            _audioManager.PlaySFXAsync(buttonClickSound);
        }

        public void HideExitScreen()
        {
            exitScreenView.CloseInstantly();
            _audioManager.PlaySFXAsync(buttonClickSound);
        }
    }
}
