/*
 * Runs a save/load screen. Opening a mode sets the title and left button, builds group tabs from
 * SaveType names and selects the first tab. Selecting a tab fetches slot data from the saving
 * manager, fills pooled slot items, sorts them by date and animates them in. The nullable
 * `_ctsProcessing` works as a busy flag: OpenMode, GroupTabClicked, LoadSaveFromSlot and
 * SaveOnSlot set it while they work, and entry points that check IsProcessing return early while
 * it is set. Slot items and tab buttons get this screen through SetParent(this) and report clicks
 * back to it. In save mode one empty slot is offered, and a successful save into it moves it into
 * the filled list and blocks further saves until the mode is opened again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Architecture;
using Architecture.Result;
using Architecture.SceneManagement;
using Cysharp.Threading.Tasks;
using Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
namespace PRIRETRO
{
    public class SaveLoadUIMono : MonoBehaviour
    {
        /// <summary>
        /// Save mode gets one tab, MANUAL, built from the enum name so
        /// GroupTypeTabTitleStringToSaveType maps it back to SaveType.MANUAL.
        /// </summary>
        private string[] _saveGroupTabNames = { Enum.GetName(typeof(SaveType), SaveType.MANUAL) };
        public SaveLoadUIMode saveLoadUIMode;

        /// <summary>
        /// Load mode gets a tab for every SaveType name. GroupTypeTabTitleStringToSaveType maps
        /// only the names listed there, and any other title falls back to MANUAL.
        /// </summary>
        private string[] LoadGroupTabNames => Enum.GetNames(typeof(SaveType));
        private string[] SortingGroupTabNames => Enum.GetNames(typeof(Sorting));

        [Space]
        [SerializeField]
        private Transform groupTabsContent;

        [SerializeField]
        private GameObject groupTabPrefab;

        /// <summary>
        /// Title of the selected tab. GroupTabClicked compares against it so that clicking the
        /// current tab again does not reload it.
        /// </summary>
        public string currentGroupSelected;

        private List<SaveLoadScreenGroupTabButton> _activeGroupTabs;

        private Sorting _currentSorting;

        [Space]
        [SerializeField]
        private Transform slotContent;

        [SerializeField]
        private GameObject slotPrefab;

        private List<SaveSlotItemUI> _activeSlots;
        /// <summary>
        /// Slots without save data, kept apart from `_activeSlots` so sorting always puts them
        /// first and SaveOnSlot can move a filled one across.
        /// </summary>
        private List<SaveSlotItemUI> _emptyActiveSlots;

        [Space]
        [SerializeField]
        private ViewMono leftButtonView;

        [SerializeField]
        private Button leftButton;

        private Action _leftButtonAction;

        [SerializeField]
        private TextMeshProUGUI leftButtonTitleTMP;

        [SerializeField]
        private TextMeshProUGUI titleTMP;

        [SerializeField]
        private ViewMono rightButtonView;

        [SerializeField]
        private Button rightButton;

        private Action _rightButtonAction;

        [SerializeField]
        private TextMeshProUGUI rightButtonTitleTMP;

        [SerializeField]
        private TextMeshProUGUI feedbackTMP;

        /// <summary>
        /// Replaced on every SendFeedback call, so a timed clear still pending from an older
        /// message cannot blank a newer one.
        /// </summary>
        [SerializeField]
        CancellationTokenSource _feedbackCts;

        [Space]
        [SerializeField]
        private PopupDialogUI _popupDialogUI;

        [Space]
        [Inject]
        SavingManager _savingManager;

        [Inject]
        SceneSystem _sceneSystem;

        [Inject]
        PoolManager _poolManager;

        /// <summary>
        /// Null when idle. In this class it is only read through IsProcessing as a busy flag; its
        /// token is not passed to the awaited work.
        /// </summary>
        private CancellationTokenSource _ctsProcessing;

        bool _loadingAllowed;
        bool _savingAllowed;

        /// <summary>
        /// Set by a successful save and reset by every OpenMode, which allows one manual save per
        /// opening of the mode.
        /// </summary>
        bool _savedOnCurrentSaveModeOpen;

        bool IsProcessing => !_ctsProcessing.IsNullOrCanceled();

        /// <summary>
        /// The lists must exist before the Clean calls below, because those calls iterate them.
        /// DestroyChildren removes whatever already sits under both containers.
        /// </summary>
        void Awake()
        {
            _activeSlots = new List<SaveSlotItemUI>();
            _emptyActiveSlots = new List<SaveSlotItemUI>();
            _activeGroupTabs = new List<SaveLoadScreenGroupTabButton>();
            slotContent.DestroyChildren();
            groupTabsContent.DestroyChildren();
            CleanSlots();
            CleanGroupTabs();
            CleanEmptySlots();
            // The listeners call whatever the action fields hold at click time, so UpdateButton
            // can rebind a button without adding listeners again.
            leftButton.onClick.AddListener(() => _leftButtonAction?.Invoke());
            rightButton.onClick.AddListener(() => _rightButtonAction?.Invoke());
        }

        void OnEnable()
        {
            // Cancels any pending timed clear from the last time the screen was shown and blanks
            // the text.
            _feedbackCts?.Cancel();
            feedbackTMP.SetText("");
        }

        /// <summary>
        /// Save mode always permits saving; loadingAllowed only decides whether the left button
        /// offers a switch to load. The call is dropped if the screen is busy.
        /// </summary>
        public void OpenOnSaveMode(bool loadingAllowed)
        {
            _savingAllowed = true;
            _loadingAllowed = loadingAllowed;
            OpenMode(SaveLoadUIMode.SAVE).Forget();
        }

        public void OpenOnLoadMode(bool savingAllowed)
        {
            _loadingAllowed = true;
            _savingAllowed = savingAllowed;
            OpenMode(SaveLoadUIMode.LOAD).Forget();
        }

        /// <summary>
        /// Hiding returns before the text and action are touched, so the previous action stays
        /// stored behind a hidden view. A button other than the left or right one is only shown.
        /// </summary>
        public void UpdateButton(ViewMono buttonViewMono, Button button, bool show, string text = "", Action onClick = null)
        {
            if (show) buttonViewMono.GetComponent<ViewMono>().OpenInstantly();
            else
            {
                buttonViewMono.GetComponent<ViewMono>().CloseInstantly();
                return;
            }

            if (button == leftButton)
            {
                leftButtonTitleTMP.SetText(text);
                _leftButtonAction = onClick;
            }
            else if (button == rightButton)
            {
                rightButtonTitleTMP.SetText(text);
                _rightButtonAction = onClick;
            }
        }

        public async UniTask OpenMode(SaveLoadUIMode mode)
        {
            // A mode switch that arrives during a save or a tab load is dropped silently.
            if (IsProcessing) return;
            _ctsProcessing = _ctsProcessing.RefreshEx();

            _savedOnCurrentSaveModeOpen = false;
            saveLoadUIMode = mode;
            CleanGroupTabs();

            switch (mode)
            {
                case SaveLoadUIMode.SAVE:
                    {
                        // The left button toggles to the other mode through OpenMode, which
                        // rebuilds the tabs and slots.
                        if (_loadingAllowed)
                            UpdateButton(leftButtonView, leftButton, true, "Load", onClick: () => OpenMode(SaveLoadUIMode.LOAD).Forget());
                        else
                            UpdateButton(leftButtonView, leftButton, false);
                        titleTMP.SetText("Save");
                        UpdateButton(rightButtonView, rightButton, false);
                        break;
                    }
                case SaveLoadUIMode.LOAD:
                    {
                        if (_savingAllowed)
                            UpdateButton(leftButtonView, leftButton, true, "Save", onClick: () => OpenMode(SaveLoadUIMode.SAVE).Forget());
                        else
                            UpdateButton(leftButtonView, leftButton, false);
                        titleTMP.SetText("Load");
                        // The right button is hidden in both modes.
                        UpdateButton(rightButtonView, rightButton, false);
                        break;
                    }
            }


            // Load mode puts "ALL" first, so it is the tab SelectFirstGroupTab opens; save mode
            // has only the MANUAL tab.
            switch (mode)
            {
                case SaveLoadUIMode.SAVE:
                    {
                        foreach (var tabName in _saveGroupTabNames)
                        {
                            CreateGroupTabAndAdd(tabName);
                        }
                        break;
                    }
                case SaveLoadUIMode.LOAD:
                    {
                        CreateGroupTabAndAdd("ALL");
                        foreach (var loadGroupTabName in LoadGroupTabNames)
                        {
                            CreateGroupTabAndAdd(loadGroupTabName);
                        }
                        break;
                    }
            }
            // Awaited so the slot count checked below reflects the data just loaded.
            await SelectFirstGroupTab();

            switch (mode)
            {
                case SaveLoadUIMode.SAVE:
                    SendFeedback("Save as new!").Forget();
                    break;
                case SaveLoadUIMode.LOAD:
                    // `_activeSlots` excludes the empty save slot, so this message counts only
                    // real saves.
                    if (_activeSlots.Count > 0)
                        SendFeedback("Choose a slot to load!").Forget();
                    else
                        SendFeedback("There is no saves to load").Forget();
                    break;
            }

            // Clearing, rather than cancelling, the source releases the busy flag.
            _ctsProcessing = null;
        }

        public async UniTask SelectFirstGroupTab()
        {
            var tabButton = _activeGroupTabs.FirstOrDefault();
            if (tabButton != null)
                await SelectGroupTab(tabButton);
        }

        /// <summary>
        /// This method does not set `_ctsProcessing` itself; OpenMode and GroupTabClicked hold it
        /// around the call. The old slots go back to the pool before the fetch, and only the
        /// clicked tab ends up marked selected.
        /// </summary>
        public async UniTask SelectGroupTab(SaveLoadScreenGroupTabButton tab)
        {
            CleanSlots();
            CleanEmptySlots();
            currentGroupSelected = tab.Title;
            _activeGroupTabs.ForEach(e =>
            {
                if (tab == e)
                {
                    if (!tab.IsSelected()) tab.SetSelected(true);
                }
                else
                {
                    e.SetSelected(false);
                }
            });

            SendFeedback("Loading slots...").Forget();

            List<SaveSlotRuntimeData> dataList = new();
            switch (saveLoadUIMode)
            {
                case SaveLoadUIMode.SAVE:
                    dataList = await _savingManager.GetAllCacheOrRefreshSaveFileSlotsOverFramesAsync(GroupTypeTabTitleStringToSaveType(tab.Title));
                    // The empty slot is created after the fetch and blinks for 4 seconds.
                    // OpenOnSaveMode always sets `_savingAllowed`, so that entry path always
                    // offers it.
                    if (_savingAllowed) CreateAndAddEmptySlot().BlinkAsync(sec: 4).Forget();
                    break;
                case SaveLoadUIMode.LOAD:
                    dataList = await _savingManager.GetAllCacheOrRefreshSaveFileSlotsOverFramesAsync(GroupTypeTabTitleStringToSaveType(tab.Title));
                    break;
            }

            FillSlotsWith(dataList);

            // The type label is shown only on the "ALL" tab, where saves of different types are
            // mixed.
            ToggleActiveSlotsTypeLabel(tab.Title.EqualsEx("ALL"));
            RefreshSorting();

            SendFeedback("").Forget();

            // Runs after RefreshSorting, once the slots stand in their sibling order.
            AnimateEntries();
        }

        public void AnimateEntries()
        {
            _emptyActiveSlots.ForEach(e => e.AnimateEntry().Forget());
            _activeSlots.ForEach(e => e.AnimateEntry().Forget());
        }

        public void SetSorting(Sorting sorting)
        {
            _currentSorting = sorting;
            RefreshSorting();
        }

        /// <summary>
        /// Any unlisted Sorting value falls back to newest first.
        /// </summary>
        public void RefreshSorting()
        {
            switch (_currentSorting)
            {
                case Sorting.Newest:
                    SortByNewestFirst();
                    break;
                case Sorting.Oldest:
                    SortByOldestFirst();
                    break;
                default:
                    SortByNewestFirst();
                    break;
            }
        }

        public void ToggleActiveSlotsTypeLabel(bool v)
        {
            _activeSlots.ForEach(e => e.ToggleTypeLabel(v));
        }

        /// <summary>
        /// The match is case-sensitive. For example, "AUTO" gives [AUTO], "ALL" gives every
        /// SaveType value, and an unknown title gives [MANUAL].
        /// </summary>
        public SaveType[] GroupTypeTabTitleStringToSaveType(string str) =>
            str switch
            {
                "ALL" => Enum.GetValues(typeof(SaveType)).Cast<SaveType>().ToArray(),
                "MANUAL" => new[] { SaveType.MANUAL },
                "AUTO" => new[] { SaveType.AUTO },
                "SCRIPTED" => new[] { SaveType.SCRIPTED },
                "QUICK" => new[] { SaveType.QUICK },
                _ => new[] { SaveType.MANUAL }
            };

        public void FillSlotsWith(List<SaveSlotRuntimeData> infos)
        {
            // Resets the static delay shared by all slot items before a new batch is filled.
            SaveSlotItemUI.appearAnimationDelayMs = 0;
            foreach (var info in infos)
            {
                var slot = CreateSlotAndAdd();
                slot.SetInfo(info);
            }
        }

        /// <summary>
        /// Empty slots take sibling indices from 0, so the new-save slot stays on top. For example,
        /// with one empty slot and saves from 10:00 and 12:00, the order is empty at 0, 12:00 at 1
        /// and 10:00 at 2. Every slot in `_activeSlots` must hold data, because `.Value` on an
        /// empty nullable throws.
        /// </summary>
        public void SortByNewestFirst()
        {
            var pos = 0;
            _emptyActiveSlots.ForEach(e => e.transform.SetSiblingIndex(pos++));

            // Reassigning the list keeps its order the same as the hierarchy order, which later
            // sorts rely on.
            _activeSlots = _activeSlots.OrderByDescending(e => e.SaveSlotRuntimeData.Value.DateTimeUtc).ToList();
            _activeSlots.ForEach(e => e.transform.SetSiblingIndex(pos++));
        }

        public void SortByOldestFirst()
        {
            var pos = 0;
            _emptyActiveSlots.ForEach(e => e.transform.SetSiblingIndex(pos++));

            _activeSlots = _activeSlots.OrderBy(e => e.SaveSlotRuntimeData.Value.DateTimeUtc).ToList();
            _activeSlots.ForEach(e => e.transform.SetSiblingIndex(pos++));
        }

        public void OpenSaveFolder()
        {
            ExplorerEx.OpenInExplorer(_savingManager.GetRootSaveDirectoryPath());
        }

        /// <summary>
        /// A slot without data is the empty save slot. A filled slot loads only in load mode; in
        /// save mode clicking it does nothing.
        /// </summary>
        public async UniTask AnySaveSlotClicked(SaveSlotItemUI saveSlotItemUI)
        {
            if (IsProcessing) return;
            if (!saveSlotItemUI.SaveSlotRuntimeData.HasValue)
            {
                EmptySlotClickedAsync(saveSlotItemUI).Forget();
                return;
            }

            await ExistingSlotWithSaveClickedAsync(saveSlotItemUI);
        }

        /// <summary>
        /// Combines the one-save-per-opening rule with the saving manager's own check.
        /// </summary>
        private bool CanManualSave()
        {
            if (_savedOnCurrentSaveModeOpen) return false;
            return _savingManager.CanManualSave().Success;
        }

        private async UniTask ExistingSlotWithSaveClickedAsync(SaveSlotItemUI slot)
        {
            // For the nullable data, `== null` is the same test as `!HasValue`.
            if (slot == null || slot.SaveSlotRuntimeData == null)
            {
                Debug.LogWarning("Save slot is null");
                return;
            }

            switch (saveLoadUIMode)
            {
                case SaveLoadUIMode.SAVE:
                    break;
                case SaveLoadUIMode.LOAD:
                    // The restore is wrapped in a LoadAction passed to the scene transition, so it
                    // runs as part of loading "MainScene" in Single mode. This path does not set
                    // the busy flag.
                    var loadAction = new LoadAction(async () =>
                    {
                        await _savingManager.RestoreGameStateFromSaveSlotAsync(slot.SaveSlotRuntimeData.Value);
                    }, "Loading save...");
                    await _sceneSystem.TransitionSceneAsync("MainScene", LoadSceneMode.Single, null, loadAction);
                    break;
            }
        }

        /// <summary>
        /// Restores in place without a scene transition, holding the busy flag for the duration.
        /// </summary>
        public async UniTask LoadSaveFromSlot(SaveSlotItemUI slot)
        {
            if (slot == null || slot.SaveSlotRuntimeData == null)
            {
                Debug.LogWarning("Save slot is null");
                return;
            }

            if (IsProcessing) return;
            _ctsProcessing = _ctsProcessing.RefreshEx();

            SendFeedback("Loading...").Forget();
            await _savingManager.RestoreGameStateFromSaveSlotAsync(slot.SaveSlotRuntimeData.Value);
            SendFeedback("Loaded!").Forget();

            _ctsProcessing = null;
        }

        private async UniTask EmptySlotClickedAsync(SaveSlotItemUI saveSlotItemUI)
        {
            // Empty slots do nothing in load mode.
            if (saveLoadUIMode != SaveLoadUIMode.SAVE) return;
            if (_savedOnCurrentSaveModeOpen)
            {
                SendFeedback("Already saved!").Forget();
                return;
            }

            await SaveOnSlot(saveSlotItemUI);
        }

        public async UniTask SaveOnSlot(SaveSlotItemUI saveSlotItemUI)
        {
            // Holds _ctsProcessing until the save ends, so clicks and mode switches meanwhile are
            // ignored.
            if (IsProcessing) return;
            _ctsProcessing = _ctsProcessing.RefreshEx();

            SendFeedback("Saving...").Forget();

            // The save type is sent as the enum name, and the slot name comes from the manager.
            // The clicked item only receives the result and does not choose where the data is
            // written.
            var result = await _savingManager.SaveAsync(new RequestSaveArgs { SaveType = nameof(SaveType.MANUAL), slotName = _savingManager.GetDefaultNewSlotNameWithExtra(extra: "MANUAL") });
            if (result is OKResult<SaveSlotRuntimeData> okResult)
            {
                SendFeedback("Saved!").Forget();
                saveSlotItemUI.SetInfo(okResult.Data);
                _emptyActiveSlots.Remove(saveSlotItemUI);
                _activeSlots.Add(saveSlotItemUI);
                RefreshSorting();
                saveSlotItemUI.BlinkAsync().Forget();
                _savedOnCurrentSaveModeOpen = true;
            }
            else if (result is ErrorResult error)
            {
                SendFeedback("Failed save:  " + error.Message).Forget();
            }
            _ctsProcessing = null;
        }

        #region Slots

        public SaveSlotItemUI CreateAndAddEmptySlot()
        {
            var slot = CreateSlot();
            _emptyActiveSlots.Add(slot);
            return slot;
        }

        public SaveSlotItemUI CreateSlotAndAdd()
        {
            var slot = CreateSlot();
            _activeSlots.Add(slot);
            return slot;
        }

        /// <summary>
        /// Items may come from the pool. Parenting without keeping world position, zeroing z and
        /// resetting scale make a reused item sit flat in the layout like a new one. SetAsEmpty
        /// clears data left over from earlier use.
        /// </summary>
        public SaveSlotItemUI CreateSlot()
        {
            var item = _poolManager.GetOrCreate(slotPrefab);
            item.transform.SetParent(slotContent, false);
            var v3 = item.transform.localPosition;
            item.transform.localPosition = new Vector3(v3.x, v3.y, 0);
            item.transform.localScale = new Vector3(1, 1, 1);
            var component = item.GetComponent<SaveSlotItemUI>();
            component.SetAsEmpty();
            component.SetParent(this);
            return component;
        }

        #endregion Slots

        #region UI

        /// <summary>
        /// Slots go back to the pool instead of being destroyed; tabs, by contrast, are destroyed.
        /// </summary>
        public void CleanSlots()
        {
            _activeSlots.ForEach(e => _poolManager.ReleaseObject(e.gameObject));
            _activeSlots.Clear();
        }

        public void CleanEmptySlots()
        {
            _emptyActiveSlots.ForEach(e => _poolManager.ReleaseObject(e.gameObject));
            _emptyActiveSlots.Clear();
        }

        /// <summary>
        /// The busy flag is cleared through ContinueWith after the selection finishes, so other
        /// clicks are ignored until then.
        /// </summary>
        public void GroupTabClicked(SaveLoadScreenGroupTabButton groupTab)
        {
            if (IsProcessing) return;
            if (groupTab.Title.EqualsEx(currentGroupSelected)) return;
            _ctsProcessing = _ctsProcessing.RefreshEx();
            SelectGroupTab(groupTab).ContinueWith(() => _ctsProcessing = null).Forget();
        }

        public void CleanGroupTabs()
        {
            _activeGroupTabs.ForEach(e => Destroy(e.gameObject));
            _activeGroupTabs.Clear();
        }

        /// <summary>
        /// Returns the created tabs in order and appends each one to `_activeGroupTabs`, so the
        /// first name given becomes the first tab.
        /// </summary>
        public List<SaveLoadScreenGroupTabButton> CreateGroupTabAndAdd(params string[] tabNames)
        {
            return tabNames.Select((tabName) =>
            {
                var slot = CreateGroupTabSlot(tabName);
                _activeGroupTabs.Add(slot);
                return slot;
            }).ToList();
        }
        /// <summary>
        /// The GameObject is named after the tab, but the title is what the type mapping and the
        /// re-click check read.
        /// </summary>
        public SaveLoadScreenGroupTabButton CreateGroupTabSlot(string tabName)
        {
            var item = Instantiate(groupTabPrefab, groupTabsContent);
            item.name = tabName;
            var component = item.GetComponent<SaveLoadScreenGroupTabButton>();
            component.SetTitle(tabName);
            component.SetParent(this);
            return component;
        }

        /// <summary>
        /// A `sec` of 0 leaves the text until the next message. For example, a `sec` of 3 waits
        /// 3000 ms and then clears it. The delay is cancelled by a newer message or by this
        /// object's destruction.
        /// </summary>
        public async UniTask SendFeedback(string feedback, int sec = 0)
        {
            _feedbackCts = _feedbackCts.RefreshEx();
            feedbackTMP.SetText(feedback);
            if (sec > 0)
            {
                await UniTask.Delay(sec * 1000, cancellationToken: TaskEx.LinkWithEx(_feedbackCts, this.GetCancellationTokenOnDestroy()).Token);
                // Stops the clear if either cancellation happened during the wait.
                if (_feedbackCts.IsNullOrCanceled() || this.GetCancellationTokenOnDestroy().IsNullOrCanceled()) return;
                feedbackTMP.SetText("");
            }
        }

        #endregion UI

        /// <summary>
        /// Returns every slot object held in the two lists to the pool when the screen is
        /// destroyed.
        /// </summary>
        void OnDestroy()
        {
            CleanSlots();
            CleanEmptySlots();
        }
    }
}
