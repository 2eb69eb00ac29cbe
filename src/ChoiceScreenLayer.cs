/*
 * Shows the current ink choices as buttons, one per choice, and turns a click or a digit key into
 * a choice made on the ink story. It opens its view when it builds buttons. It closes the view
 * when a choice is made, or when a restored save has no choices. While the view is open, a named
 * modifier sits on the dialogue manager's ContinueBlocker, and it is removed on close. Buttons are
 * built from the ink manager's current choices on a choice-present event and after a save is
 * restored. keyActive gates digit input between DisplayChoices and the chosen action.
 */
using System.Collections.Generic;
using Architecture;
using Cysharp.Threading.Tasks;
using Dialogue;
using Ink.Runtime;
using Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;

namespace PRIRETRO
{
    [RequireComponent(typeof(ViewMono))]
    public class ChoiceScreenLayer : MonoBehaviour
    {
        [SerializeField] private GameObject choiceButtonPrefab;
        [SerializeField] private ViewMono viewMono;
        [SerializeField] private Transform content;

        [Inject] private IDialogueManager _inkBasedDialogueManager;
        [Inject] private InkManager _inkManager;
        [Inject] private SavingManager _savingManager;
        [Inject] private IAudioManager _audioManager;
        [SerializeField] private AudioLibraryEntryReference soundOnChosing;
        /// <summary>
        /// Holds the buttons in the order they were built, so list position i matches digit key
        /// i+1; DeleteAllChoices leaves this list alone and DisplayChoices clears it.
        /// </summary>
        private List<ChoiceButtonUI> _choiceButtonUis;
        /// <summary>
        /// The same key is used to add and to remove the blocker modifier, so the two calls pair
        /// up.
        /// </summary>
        private string _choiceScreen = "ChoiceScreen";

        protected void Awake()
        {
            _choiceButtonUis = new List<ChoiceButtonUI>();
            if (viewMono == null)
            {
                viewMono = GetComponent<ViewMono>();
            }

            // Clears content before any choice is shown.
            DeleteAllChoices();
        }

        private void OnEnable()
        {
            // Each subscription is undone in OnDisable, so a disabled layer gets no choice, view
            // or restore events.
            _inkBasedDialogueManager.ChoicePresent += OnChoicePresent;
            viewMono.StateChanged += ViewStateChanged;
            _savingManager.PostStateRestore += PostLoad;
        }

        private void OnDisable()
        {
            _inkBasedDialogueManager.ChoicePresent -= OnChoicePresent;
            viewMono.StateChanged -= ViewStateChanged;
            _savingManager.PostStateRestore -= PostLoad;
        }

        /// <summary>
        /// Set true once buttons exist and false after a choice is made, so Update reads digits
        /// only while choices are on screen.
        /// </summary>
        private bool keyActive;

        private void Update()
        {
            if (!keyActive)
            {
                return;
            }

            // Scans ten keys starting at Digit1; the key at offset i stands for choice number i+1,
            // and the first pressed key ends the scan for this frame.
            for (int i = 0; i <= 9; ++i)
            {
                if (Keyboard.current[Key.Digit1 + i].isPressed)
                {
                    TriggerKeyOfNumberIfExist(i + 1);
                    return;
                }
            }
        }

        private void TriggerKeyOfNumberIfExist(int keyNumber)
        {
            var index = keyNumber - 1;
            // A number above the button count is ignored: with two buttons, key 3 returns here,
            // while key 2 uses index 1.
            if (keyNumber > _choiceButtonUis.Count)
            {
                return;
            }

            var possibleButton = _choiceButtonUis[index];
            if (possibleButton == null)
            {
                return;
            }

            // The button's action clears keyActive, which stops Update from triggering it again
            // while the key stays held.
            possibleButton.TriggerChoice();
        }

        private void PostLoad(SaveSlotRuntimeData saveSlotRuntimeData)
        {
            // After a save is restored, the buttons are rebuilt from the story's current choices
            // rather than kept.
            Refresh();
        }

        private void Refresh()
        {
            DeleteAllChoices();
            var choices = _inkManager.GetCurrentChoices();
            if (choices.Count > 0)
            {
                DisplayChoices(choices);
            }
            else
            {
                // No choices in the restored state means there is nothing to pick, so the view is
                // closed.
                viewMono.CloseAsync();
            }
        }


        void ViewStateChanged(ViewState? previousState, ViewState state)
        {
            if (state == ViewState.Opened)
            {
                // Null-conditional: with no ContinueBlocker set, opening and closing change
                // nothing here.
                _inkBasedDialogueManager.ContinueBlocker?.AddModifier(_choiceScreen);
            }

            if (state == ViewState.Closed)
            {
                _inkBasedDialogueManager.ContinueBlocker?.RemoveModifier(_choiceScreen);
            }
        }

        private void OnChoicePresent()
        {
            var choices = _inkManager.GetCurrentChoices();
            // An event with no current choices leaves the screen as it is.
            if (choices.Count <= 0)
            {
                return;
            }

            DisplayChoices(choices);
        }


        private Button CreateChoiceView(string text)
        {
            // Creates the button from a prefab
            GameObject choice = Instantiate(choiceButtonPrefab, content, false);

            // Gets the text from the button prefab
            choice.GetComponentInChildren<TextMeshProUGUI>().text = text;
            // Turns off forced height expansion on the nearest VerticalLayoutGroup above the new
            // button, so the layout does not stretch buttons to fill its height.
            choice.GetComponentInParent<VerticalLayoutGroup>().childForceExpandHeight = false;

            return choice.GetComponentInChildren<Button>();
        }

        private void DeleteAllChoices()
        {
            content.DestroyChildren();
        }


        public void DisplayChoices(List<Choice> choices)
        {
            if (choices.Count <= 0)
            {
                return;
            }
            // Clears the list so indices restart at 0 for this set of choices; the button objects
            // under content are removed by DeleteAllChoices, not here.
            _choiceButtonUis.Clear();
            viewMono.OpenAsync();
            for (int i = 0; i < choices.Count; i++)
            {
                // choice is declared inside the loop, so each button's action captures its own
                // choice rather than the last one.
                var choice = choices[i];
                Button button = CreateChoiceView(choice.text.Trim());
                var choiceButton = button.transform.GetComponent<ChoiceButtonUI>();
                _choiceButtonUis.Add(choiceButton);
                choiceButton.AnimateEntry();
                // The label is built from the 1-based position, e.g. the third button gets KEY_3,
                // matching the digit key that triggers it.
                choiceButton.keyTMP.SetText(string.Format("KEY_{0}", i + 1).WrapInSpriteNameTag(), true);

                // entryDelay is static and shared by all buttons; it grows by 0.1 per button (0.1,
                // 0.2, 0.3 for three) and is reset to 0 after the loop so the next display starts
                // over.
                ChoiceButtonUI.entryDelay += 0.1f;
                // Tell the button what to do when we press it
                choiceButton.SetChoiceAction(() =>
                {
                    // Order: sound, choice made on the story, buttons removed, view closed,
                    // dialogue continued on a new frame, then digit keys disabled.
                    _audioManager.PlaySFXAsync(soundOnChosing.GetRandom().Name);
                    // choice.index is the story's own index for the choice, not the button's
                    // position in the list.
                    _inkManager.MakeAChoice(choice.index);
                    DeleteAllChoices();
                    viewMono.CloseAsync();
                    _inkBasedDialogueManager.ContinueOnNewFrame();
                    keyActive = false;
                });
            }

            keyActive = true;
            ChoiceButtonUI.entryDelay = 0;
        }
    }
}
