/*
 * Keeps a running chat history: while enabled it forwards each speaker change and each new
 * dialogue sentence from the injected dialogue manager into the inherited scrolled list, and
 * empties the list after a save is restored so entries from before the load don't remain.
 */
using CharacterManagement;
using Dialogue;
using Serialization;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    // history for chat
    public class HistoryChatUIMono : ScrolledChatUI
    {
        [Inject]
        protected IDialogueManager DialogueManager;
        [Inject]
        private SavingManager _savingManager;

        protected override void OnEnable()
        {
            base.OnEnable();
            DialogueManager.SpeakerChanged += SpeakerChanged;
            DialogueManager.CurrentDialogueChanged += CurrentDialogueChanged;
            _savingManager.PostStateRestore += PostLoad;
        }
        private void PostLoad(SaveSlotRuntimeData obj)
        {
            ClearItems();
        }
        private void CurrentDialogueChanged(DialogueSentence obj)
        {
            PushSentenceAsync(obj, null, null);
        }

        private void SpeakerChanged(ICharacter obj)
        {
            PushSpeaker(obj);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Removes the same three handlers added in OnEnable, so a disabled history stops
            // receiving lines.
            DialogueManager.SpeakerChanged -= SpeakerChanged;
            DialogueManager.CurrentDialogueChanged -= CurrentDialogueChanged;
            _savingManager.PostStateRestore -= PostLoad;
        }
    }
}
