/*
 * Drives an Ink story line by line and sends each line to a chat place. Input queues a continue
 * for a later frame; a generation counter and the ContinueBlocker decide whether it still runs,
 * and scene loads, jumps and restores bump the counter. Continuing runs each line's tags through
 * the instruction wares, splits off a known speaker, raises the speaker and dialogue events and
 * pushes the sentence to the chat. Snapshots of story state, speakers and the shown sentence back
 * the undo of player actions, while the skip and auto passives tick from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Architecture;
using CharacterManagement;
using Commands;
using Cysharp.Threading.Tasks;
using Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Dialogue
{
    public interface IDialogueSettings
    {
        /// <summary>
        /// When true, lines, unhandled tags, unknown speakers and story end are logged.
        /// </summary>
        bool VNLineDebugging { get; }
    }

    public interface IDialogueManager
    {
        event Action ChoicePresent;
        event Action<ICharacter> SpeakerChanged;
        event Action<DialogueSentence> CurrentDialogueChanged;
        event Action StoryEnd;
        ContinueBlocker ContinueBlocker { get; }
        DmPassiveSet DmPassives { get; }
        ICharacter LastSpeaker { get; set; }
        ICharacter CurrentSpeaker { get; set; }
        void ContinueOnNewFrame();
        void MoveToPointInStory(string knot);
        string GetLastVisitedStoryPoint();
        void SetLastVisitedStoryPoint(string knot);
        bool IsLineAvailable();
        bool IsChoiceAvailable();
    }

    // Keyed modifiers; the story does not continue while any is held.
    public class ContinueBlocker
    {
        /// <summary>
        /// This is a set, so a key added twice is released by a single removal.
        /// </summary>
        private readonly HashSet<string> _keys = new HashSet<string>();
        public void AddModifier(string key) => _keys.Add(key);
        public void RemoveModifier(string key) => _keys.Remove(key);
        public bool IsBlocked => _keys.Count > 0;
        public void Clear() => _keys.Clear();
    }

    public class InkBasedDialogueManager : IDialogueManager, IInitializable, ITickable
    {
        [Inject] private InkManager _inkManager;
        [Inject] private ICharacterManager _characterManager;
        [Inject] private IDialogueSettings _settings;
        [Inject(Id = "ActiveChatPlaces")] private List<IChat> _chats;
        [Inject(Id = "DefaultLastUsedChatPlaceName")] private string _chatPlace;
        [Inject] private SavingManager _savingManager;
        [Inject] protected CommandManager CommandManager;
        [Inject] private Architecture.ILogger _logger;

        /// <summary>
        /// The coordinator is created in Initialize with no wares, so every tag goes unhandled
        /// until wares are added.
        /// </summary>
        protected InstructionWareCoordinator InstructionWareCoordinator { get; private set; }

        public event Action ChoicePresent;
        public event Action<ICharacter> SpeakerChanged;
        public event Action<DialogueSentence> CurrentDialogueChanged;
        public event Action StoryEnd;

        public ContinueBlocker ContinueBlocker { get; } = new ContinueBlocker();
        public DmPassiveSet DmPassives { get; }
        public ICharacter LastSpeaker { get; set; }
        public ICharacter CurrentSpeaker { get; set; }

        /// <summary>
        /// Holds the last knot name seen while continuing or jumped to, and is stored in snapshots.
        /// </summary>
        private string _lastVisited;
        /// <summary>
        /// True while a continue is queued, so repeated input cannot queue a second one.
        /// </summary>
        private bool _pending;
        /// <summary>
        /// CancelPending bumps this; a queued continue gives up when its captured value no longer
        /// matches.
        /// </summary>
        private int _generation;

        public InkBasedDialogueManager()
        {
            DmPassives = new DmPassiveSet(new SkipModeDmPassive(this), new AutoModeDmPassive(this));
            // Modifiers belong to scene objects and a pending continue to the scene it came from.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                ContinueBlocker.Clear();
                CancelPending();
            };
        }

        public virtual void Initialize()
        {
            InstructionWareCoordinator = new InstructionWareCoordinator();
            // Undo steps never reach back past a loaded save.
            if (_savingManager != null)
                _savingManager.PostStateRestore += slot => CommandManager?.CleanHistory();
        }

        /// <summary>
        /// Zenject calls this every frame, and the passives decide whether to skip or
        /// auto-continue.
        /// </summary>
        public void Tick() => DmPassives.Tick();

        // Player input lands here: the step is recorded (once a frame) and the story continues
        // on the next frame, or as soon as no modifier blocks it.
        public void ContinueOnNewFrame()
        {
            // The recording comes before the continue, so the snapshot holds the line still on
            // show. Nothing is recorded when the story cannot continue, as when choices are open.
            if (_inkManager.currentStory.canContinue)
                PlayerActionTagCommand.Record();
            if (_pending)
                return;
            _pending = true;
            ContinueLaterAsync(_generation).Forget();
        }

        /// <summary>
        /// The task always waits at least one frame, then keeps waiting while any modifier is held.
        /// On a generation change it returns without touching _pending, which CancelPending has
        /// already reset.
        /// </summary>
        private async UniTask ContinueLaterAsync(int generation)
        {
            await UniTask.NextFrame();
            while (generation == _generation && ContinueBlocker.IsBlocked)
                await UniTask.NextFrame();
            if (generation != _generation)
                return;
            _pending = false;
            ContinueStory(false);
        }

        private void CancelPending()
        {
            _generation++;
            _pending = false;
        }

        /// <summary>
        /// The passives use this to continue within the same frame. It refuses while a continue is
        /// queued, a modifier blocks or no line is available, and returns whether it continued.
        /// </summary>
        internal bool TryContinueNow(bool instant)
        {
            if (_pending || ContinueBlocker.IsBlocked || !IsLineAvailable())
                return false;
            ContinueStory(instant);
            return true;
        }

        private void ContinueStory(bool instant)
        {
            var story = _inkManager.currentStory;
            var advanced = false;
            // The loop continues past empty lines, running their tags, until the first line with
            // text is shown.
            while (story.canContinue)
            {
                advanced = true;
                // The knot is the first path segment: "intro.3" gives "intro". A segment starting
                // with a digit is not stored as a knot.
                var knot = story.state.currentPathString?.Split('.')[0];
                if (!string.IsNullOrEmpty(knot) && !char.IsDigit(knot[0]))
                    _lastVisited = knot;
                var line = story.Continue()?.Trim();
                var tags = story.currentTags?.ToList() ?? new List<string>();
                if (_settings?.VNLineDebugging == true)
                    _logger.Log($"[VN] {_lastVisited}: {line}" + string.Concat(tags.Select(t => " #" + t)));
                foreach (var tag in tags)
                    RunTag(tag);
                if (string.IsNullOrEmpty(line))
                    continue;
                ShowLine(line, instant);
                break;
            }
            // ChoicePresent fires only when this call advanced and the story stopped at the
            // choices; a call that moves nothing at open choices returns quietly.
            if (IsChoiceAvailable())
            {
                if (advanced && !story.canContinue)
                    ChoicePresent?.Invoke();
                return;
            }
            // StoryEnd comes only from a call that found nothing to continue and no choices; a
            // call that consumed only empty lines returns without it.
            if (advanced)
                return;
            if (_settings?.VNLineDebugging == true)
                _logger.Log("[VN] story end");
            StoryEnd?.Invoke();
        }

        private void RunTag(string tag)
        {
            try
            {
                if (!InstructionWareCoordinator.Handle(tag) && _settings?.VNLineDebugging == true)
                    _logger.Log("[VN] no ware for tag: " + tag);
            }
            catch (Exception e)
            {
                // A failing ware is logged, and the remaining tags and the line still run.
                Debug.LogException(e);
            }
        }

        private void ShowLine(string line, bool instant)
        {
            ICharacter speaker = null;
            var text = line;
            // A colon after the first character marks a possible speaker. "Guard: Halt" gives the
            // text "Halt" if a character with that id, name or alias exists; otherwise the whole
            // line stays as text with no speaker.
            var colon = line.IndexOf(':');
            if (colon > 0)
            {
                var name = line.Substring(0, colon).Trim();
                speaker = _characterManager?.GetCharacterDefinedInGameByIdOrNameOrAlias(name);
                if (speaker != null)
                    text = line.Substring(colon + 1).Trim();
                else if (_settings?.VNLineDebugging == true)
                    Debug.LogWarning("[VN] unknown speaker: " + name);
            }
            // The parentheses stay in the text of a thought sentence.
            var sentence = text.StartsWith("(") && text.EndsWith(")")
                ? new ThoughtsDialogueSentence(text, speaker)
                : new DialogueSentence(text, speaker);

            // Speakers are compared by ID, so two null speakers count as the same and raise no
            // event.
            if (speaker?.GetID() != CurrentSpeaker?.GetID())
            {
                LastSpeaker = CurrentSpeaker;
                CurrentSpeaker = speaker;
                SpeakerChanged?.Invoke(speaker);
            }
            var chat = Chat;
            if (chat != null)
            {
                chat.PushSpeaker(speaker);
                // Instant mode passes 0 ms a character, which the writer shows in full at once.
                // The typing task is not awaited.
                chat.PushSentenceAsync(sentence, instant ? 0f : null).Forget();
            }
            CurrentDialogueChanged?.Invoke(sentence);
        }

        /// <summary>
        /// The last registered place with the configured name wins; without one, any ChatBaseUI in
        /// the scene is used.
        /// </summary>
        internal ChatBaseUI Chat =>
            _chats?.OfType<ChatBaseUI>().LastOrDefault(c => c != null && c.PlaceName == _chatPlace)
            ?? UnityEngine.Object.FindObjectOfType<ChatBaseUI>();

        /// <summary>
        /// A queued continue is cancelled first so it cannot run at the new position. If the jump
        /// throws, the error is logged and the last visited knot stays as it was.
        /// </summary>
        public void MoveToPointInStory(string knot)
        {
            CancelPending();
            try
            {
                _inkManager.MoveToKnot(knot);
                _lastVisited = knot;
            }
            catch (Exception e)
            {
                Debug.LogError($"Cannot move the story to \"{knot}\": {e.Message}");
            }
        }

        public string GetLastVisitedStoryPoint() => _lastVisited;

        public void SetLastVisitedStoryPoint(string knot) => _lastVisited = knot;

        public bool IsLineAvailable() => _inkManager.currentStory.canContinue;

        public bool IsChoiceAvailable() => _inkManager.currentStory.currentChoices.Count > 0;

        internal Snapshot TakeSnapshot() => new Snapshot
        {
            StoryJson = _inkManager.GetCurrentStoryStateJson(),
            Knot = _lastVisited,
            LastSpeaker = LastSpeaker,
            CurrentSpeaker = CurrentSpeaker,
            Sentence = Chat?.GetOriginalSentence()
        };

        internal void RestoreSnapshot(Snapshot s)
        {
            CancelPending();
            // Skip and auto mode are switched off so they do not run straight past the restored
            // line.
            DmPassives.AllOff();
            _inkManager.LoadJsonStoryState(s.StoryJson);
            _lastVisited = s.Knot;
            LastSpeaker = s.LastSpeaker;
            CurrentSpeaker = s.CurrentSpeaker;
            var chat = Chat;
            // The saved sentence is shown instantly with its own speaker; with no saved sentence
            // the chat is emptied.
            if (chat != null && s.Sentence != null)
            {
                chat.PushSpeaker(s.Sentence.GetSource());
                chat.PushSentenceAsync(s.Sentence, 0f).Forget();
            }
            else if (chat != null)
            {
                chat.HideSentence();
                chat.HideSpeaker();
            }
            // Buttons on show belong to the undone moment: they go, and their view closes (its
            // modifier with it); the restored choices, if any, are presented afresh.
            var buttons = UnityEngine.Object.FindObjectsOfType<ChoiceButtonUI>().ToList();
            var views = buttons.Select(b => b.GetComponentInParent<ViewMono>()).Where(v => v != null).Distinct().ToList();
            buttons.ForEach(b => UnityEngine.Object.Destroy(b.gameObject));
            views.ForEach(v => v.CloseInstantly());
            if (IsChoiceAvailable())
                ChoicePresent?.Invoke();
        }

        internal class Snapshot
        {
            public string StoryJson, Knot;
            public ICharacter LastSpeaker, CurrentSpeaker;
            public DialogueSentence Sentence;
        }
    }
}
