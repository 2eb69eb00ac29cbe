/*
 * Saves the sentence currently shown in the chat box and puts it back on load. Capture stores the
 * speaker id, the runtime type name of the sentence and its initial text. Restore resolves the
 * speaker through the character manager, rebuilds either a thought sentence or a plain one, and
 * pushes the sentence and its speaker to the UI.
 */
using CharacterManagement;
using Dialogue;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{

    public class ChatPlaceSaveMono : MonoBehaviour, ISavable
    {
        [SerializeField] private ChatBaseUI _chatPlaceSaveMono;
        [Inject] private ICharacterManager _characterManager;

        public JToken CaptureAsJToken()
        {
            // No sentence on screen (before the first line) saves an empty object; a line without
            // a speaker saves a null speaker id.
            var sentence = _chatPlaceSaveMono.GetOriginalSentence();
            if (sentence == null) return new JObject();
            
            return new JObject
            {
                new JProperty("chatSpeakerId", sentence.GetSource()?.GetID()),
                new JProperty("chatSentenceType", sentence.GetType().Name),
                new JProperty("chatDialogueLine", sentence.GetInitialText())
            };
        }

        public void RestoreFromJToken(JToken state)
        {
            if (state is not JObject)
            {
                return;
            }

            DialogueSentence dialogueSentence = null;

            var speakerId = state.SelectToken("chatSpeakerId")?.ToObject<string>();
            // An empty saved object still passes the JObject check, so it restores as a plain
            // sentence with text "" and with whatever a null id resolves to.
            var dialogueLine = state.SelectToken("chatDialogueLine")?.ToObject<string>() ?? "";
            var sentenceType = state.SelectToken("chatSentenceType");
            var source = _characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(speakerId);

            // Only an exact match with the thought type's name picks that type. A missing type
            // name, or any other name including a subclass name, falls through to a plain
            // DialogueSentence.
            if (sentenceType is {} && sentenceType.ToObject<string>().Equals(nameof(ThoughtsDialogueSentence)))
            {
                dialogueSentence = new ThoughtsDialogueSentence(dialogueLine, source);
            }

            if (dialogueSentence == null)
            {
                dialogueSentence = new DialogueSentence(dialogueLine, source);
            }

            // The push is not awaited, so the speaker is set right after the sentence push starts.
            _chatPlaceSaveMono.PushSentenceAsync(dialogueSentence);
            _chatPlaceSaveMono.PushSpeaker(dialogueSentence.GetSource());
        }

        public void ResetState()
        {
            _chatPlaceSaveMono.HideSentence();
            _chatPlaceSaveMono.HideSpeaker();
        }
    }
}
