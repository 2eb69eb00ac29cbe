/*
 * Models dialogue lines and the widgets that show them. A chat place stores each pushed sentence
 * and hands its text to a TextWriterMono, which reveals characters from elapsed time; the write
 * task ends when typing finishes, is stopped or cleared, or a newer write starts. The history
 * widget builds one child object for each header or line and destroys them together. Choice
 * buttons hold one action each, fired by their click, and scale in after a shared delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CharacterManagement;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Dialogue
{
    /// <summary>
    /// A line of text with its speaker; ShowLine gives a null source when the line names no known
    /// character.
    /// </summary>
    public class DialogueSentence
    {
        private readonly string _text;
        private readonly ICharacter _source;

        public DialogueSentence(string text, ICharacter source)
        {
            _text = text;
            _source = source;
        }

        public ICharacter GetSource() => _source;
        public string GetInitialText() => _text;
    }

    /// <summary>
    /// Used for text wrapped in parentheses, which ShowLine treats as a thought; it adds no data of
    /// its own.
    /// </summary>
    public class ThoughtsDialogueSentence : DialogueSentence
    {
        public ThoughtsDialogueSentence(string text, ICharacter source) : base(text, source) { }
    }

    public interface IChat
    {
        string PlaceName { get; }
    }

    // A chat place (the bottom chat): the speaker's name and the sentence typed by its writer.
    // It joins the "ActiveChatPlaces" list while enabled; the dialogue manager writes to the one
    // named like "DefaultLastUsedChatPlaceName".
    public class ChatBaseUI : MonoBehaviour, IChat
    {
        [SerializeField] private string placeName = "bot";
        [SerializeField] private TextWriterMono textWriter;
        [SerializeField] private TextMeshProUGUI speakerTMP;
        [Inject(Id = "ActiveChatPlaces")] private List<IChat> _activeChats;
        /// <summary>
        /// The sentence last pushed, kept so a snapshot can show it again; HideSentence resets it
        /// to null.
        /// </summary>
        private DialogueSentence _sentence;

        public string PlaceName => placeName;

        protected virtual void OnEnable() => _activeChats?.Add(this);
        protected virtual void OnDisable() => _activeChats?.Remove(this);

        public DialogueSentence GetOriginalSentence() => _sentence;

        /// <summary>
        /// The sentence is stored even without a writer, and the task then completes at once. A
        /// null speed uses the writer's own, and 0 shows the whole text immediately.
        /// </summary>
        public UniTask PushSentenceAsync(DialogueSentence sentence, float? msPerCharacter = null)
        {
            _sentence = sentence;
            return textWriter != null ? textWriter.WriteAsync(sentence.GetInitialText(), msPerCharacter) : UniTask.CompletedTask;
        }

        public void PushSpeaker(ICharacter character)
        {
            if (speakerTMP != null)
                speakerTMP.text = character?.GetName();
        }

        public void HideSentence()
        {
            _sentence = null;
            textWriter?.Clear();
        }

        public void HideSpeaker() => PushSpeaker(null);

        internal bool IsTyping() => textWriter != null && textWriter.IsTyping();
        /// <summary>
        /// StopWithTimerAsync finishes synchronously, so its returned task need not be awaited.
        /// </summary>
        internal void FinishTyping() => textWriter?.StopWithTimerAsync();
    }

    // A scrolled list of past lines (history): a "[Name]" header when the speaker changes, then
    // one text item a sentence, each a child object with its TextMeshProUGUI.
    public class ScrolledChatUI : MonoBehaviour
    {
        [SerializeField] protected Transform content;
        /// <summary>
        /// Every created item is tracked so that ClearItems can destroy it; entries already
        /// destroyed are skipped there.
        /// </summary>
        private readonly List<TextMeshProUGUI> _items = new List<TextMeshProUGUI>();

        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        /// <summary>
        /// The item is added at once and the returned task is already complete.
        /// </summary>
        public UniTask PushSentenceAsync(DialogueSentence sentence, Transform parent = null, GameObject itemPrefab = null)
        {
            AddItem(sentence.GetInitialText(), parent, itemPrefab);
            return UniTask.CompletedTask;
        }

        public void PushSpeaker(ICharacter character)
        {
            // A header is added on every call with a character; this method does not check whether
            // the speaker changed.
            if (character != null)
                AddItem("[" + character.GetName() + "]", null, null);
        }

        public void ClearItems()
        {
            foreach (var item in _items.Where(i => i != null))
                Destroy(item.gameObject);
            _items.Clear();
        }

        /// <summary>
        /// The parent falls back from the argument to content and then to this object; the text
        /// component comes from the prefab or is added to a plain object.
        /// </summary>
        private void AddItem(string text, Transform parent, GameObject prefab)
        {
            var go = prefab != null ? Instantiate(prefab) : new GameObject("ChatItem");
            go.transform.SetParent(parent ?? (content != null ? content : transform), false);
            var tmp = go.GetComponentInChildren<TextMeshProUGUI>() ?? go.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            _items.Add(tmp);
        }
    }

    // Types a text into its TextMeshProUGUI, one character every msPerCharacter, over frames.
    public class TextWriterMono : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textTMP;
        [SerializeField] private float msPerCharacter = 30f;
        private string _full = "";
        private float? _overrideMs;
        private float _start;
        private bool _typing;
        /// <summary>
        /// Each write takes a new number; a waiting WriteAsync returns once the number no longer
        /// matches, so a newer write releases the older waiter.
        /// </summary>
        private int _version;

        private void Awake()
        {
            if (textTMP == null)
                textTMP = GetComponent<TextMeshProUGUI>();
        }

        public bool IsTyping() => _typing;

        public void SetMsPerCharacter(float speed) => msPerCharacter = speed;

        /// <summary>
        /// Update is called at once so text appears without waiting a frame; with a speed of 0 or
        /// less, this call already completes the write.
        /// </summary>
        public async UniTask WriteAsync(string text, float? ms = null)
        {
            var version = ++_version;
            _full = text ?? "";
            _overrideMs = ms;
            _start = Time.time;
            _typing = true;
            Update();
            await UniTask.WaitUntil(() => !_typing || version != _version);
        }

        /// <summary>
        /// The count comes from elapsed time: at 30 ms a character, 0.1 s after the start gives
        /// 0.1*1000/30 = 3 characters. Reaching the full length ends typing with the whole text
        /// shown.
        /// </summary>
        private void Update()
        {
            if (!_typing)
                return;
            var ms = _overrideMs ?? msPerCharacter;
            var count = ms <= 0 ? _full.Length : (int)((Time.time - _start) * 1000f / ms);
            if (count >= _full.Length)
                StopWithTimerAsync();
            else
                SetText(_full.Substring(0, count));
        }

        // Finishes the text at once.
        public UniTask StopWithTimerAsync()
        {
            _typing = false;
            SetText(_full);
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Unlike StopWithTimerAsync, this drops the text; a waiting WriteAsync also returns.
        /// </summary>
        public void Clear()
        {
            _typing = false;
            _full = "";
            SetText("");
        }

        private void SetText(string text)
        {
            if (textTMP != null)
                textTMP.text = text;
        }
    }

    public class ChoiceButtonUI : MonoBehaviour
    {
        public static float entryDelay;
        public TextMeshProUGUI keyTMP;
        private Action _action;

        private void Awake()
        {
            GetComponent<Button>()?.onClick.AddListener(TriggerChoice);
        }

        public void SetChoiceAction(Action action) => _action = action;

        // Runs the action once; later presses of the same button do nothing.
        public void TriggerChoice()
        {
            var action = _action;
            _action = null;
            action?.Invoke();
        }

        // Grows in after entryDelay seconds (read when called).
        public async UniTask AnimateEntry()
        {
            var delay = entryDelay;
            // The button starts at zero scale, so it stays invisible during the delay.
            transform.localScale = Vector3.zero;
            await UniTask.Delay(TimeSpan.FromSeconds(delay));
            // Unity's comparison treats a destroyed object as null, so a button removed during the
            // delay is not tweened.
            if (this != null)
                transform.DOScale(Vector3.one, 0.2f);
        }
    }
}
