/*
 * Saves and restores the story position of the main scene: the game mode, the Ink story state as
 * JSON, the last visited knot, and the last and current speakers. Restore loads the story data
 * before entering the saved mode and turns off auto and skip modes. It then registers a one-shot
 * callback on the saving manager's post-restore event. That callback jumps to a recap section when
 * the restored story has nothing to show, so it relies on the whole save being restored before it
 * runs.
 */
using Dialogue;
using Newtonsoft.Json.Linq;
using Serialization;
using UnityEngine;
using Zenject;
using CharacterManagement;
using Ink.Runtime;
using UnityEngine.Serialization;

namespace PRIRETRO
{
    public class MainSceneSaveHandlerMono : MonoBehaviour, ISavable
    {
        [Inject] private IDialogueManager _inkBasedDialogueManager;
        [Inject] private ICharacterManager _characterManager;
        [Inject] private GameManager _gameManager;
        [Inject] private InkManager _inkManager;
        [Inject] private UIManager _uiManager;
        [Inject] private SavingManager _savingManager;
        [SerializeField] private MainSceneController _mainSceneController;


        public JToken CaptureAsJToken()
        {
            return new JObject
            {
                new JProperty("currentGameMode", _gameManager.GetCurrentMode()),
                new JProperty("storyOnLastKnot", _inkManager.StoryOnLastKnot),
                new JProperty("currentStoryState", _inkManager.GetCurrentStoryStateJson()),
                new JProperty("lastVisitedKnot", _inkBasedDialogueManager.GetLastVisitedStoryPoint()),
                
                new JProperty("lastSpeakerId", _inkBasedDialogueManager.LastSpeaker?.GetID()),
                new JProperty("currentSpeakerId", _inkBasedDialogueManager.CurrentSpeaker?.GetID())
            };
        }

        public void RestoreFromJToken(JToken state)
        {
            // Removes itself first, so it runs at most once per registration. For example, with
            // last visited point "intro" it checks the path "introRecap". It moves there only when
            // no line and no choice is available and Ink's ContentAtPath resolves that path
            // exactly rather than approximately.
            void PostRestore(SaveSlotRuntimeData slot)
            {
                _savingManager.PostStateRestore -= PostRestore;

                if
                (
                    !_inkBasedDialogueManager.IsLineAvailable() &&
                    !_inkBasedDialogueManager.IsChoiceAvailable() &&
                    !_inkManager.currentStory.ContentAtPath(new Path(
                        _inkBasedDialogueManager.GetLastVisitedStoryPoint() + "Recap")).approximate
                )
                {
                    _inkBasedDialogueManager.MoveToPointInStory(
                        _inkBasedDialogueManager.GetLastVisitedStoryPoint() + "Recap");
                }
            }

            if (state is not JObject)
            {
                Debug.Log("loaded StorySaveHandlerMono token is null");
                return;
            }

            _inkManager.SetStoryOnLastKnot(state.SelectToken("storyOnLastKnot")?.ToObject<string>());
            _inkManager.LoadJsonStoryState(state.SelectToken("currentStoryState")?.ToObject<string>());


            var lastVisitKnot = state.SelectToken("lastVisitedKnot")?.ToObject<string>();
            _inkBasedDialogueManager.SetLastVisitedStoryPoint(lastVisitKnot);


            _inkBasedDialogueManager.LastSpeaker =
                GetCharById(state.SelectToken("lastSpeakerId")?.ToObject<string>());
            _inkBasedDialogueManager.CurrentSpeaker =
                GetCharById(state.SelectToken("currentSpeakerId")?.ToObject<string>());

            _mainSceneController.EnterMode(state.SelectToken("currentGameMode")?.ToObject<string>());

            // Auto and skip passives are switched off, so a loaded game never resumes in auto or
            // skip mode.
            ResetDMDModifiers();


            // The callback is subscribed last. An early return on a non-object token leaves no
            // callback registered.
            _savingManager.PostStateRestore += PostRestore;
        }

        private void ResetDMDModifiers()
        {
            var autoPassive = _inkBasedDialogueManager.DmPassives.GetOfType<AutoModeDmPassive>();
            if (autoPassive is { } )
            {
                autoPassive.State.Value = false;
            }
            
            var skipPassive = _inkBasedDialogueManager.DmPassives.GetOfType<SkipModeDmPassive>();
            if ( skipPassive is { } )
            {
                skipPassive.State.Value = false;
            }
        }

        public void ResetState()
        {
            // Only the Ink story is reset; the speakers, the last visited point and the game mode
            // are left as they are.
            _inkManager.currentStory.ResetState();
        }

        private ICharacter GetCharById(string id)
        {
            return _characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(id);
        }
    }
}
