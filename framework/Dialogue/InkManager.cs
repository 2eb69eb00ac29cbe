/*
 * Owns one Ink Story, built on first use from the injected library source, or from an empty source
 * when no library is injected. Snapshots read and load its state as JSON. The story moves either
 * by picking one of its open choices or by jumping to a knot, which is remembered.
 */
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;
using Zenject;

namespace Dialogue
{
    public class InkStoryLibrary : ScriptableObject
    {
        public string storySource;
    }

    public class InkManagerSettings : ScriptableObject
    {
        public string TestingStartKnot;
    }

    public class InkManager
    {
        [Inject] private InkStoryLibrary _library;
        private Story _story;

        public Story currentStory => _story ??= new Story(_library?.storySource ?? "");

        public string StoryOnLastKnot { get; private set; }

        public void SetStoryOnLastKnot(string knot) => StoryOnLastKnot = knot;

        public string GetCurrentStoryStateJson() => currentStory.state.ToJson();

        public void LoadJsonStoryState(string json)
        {
            // Empty JSON leaves the current state as it is.
            if (string.IsNullOrEmpty(json))
            {
                Debug.LogWarning("Empty story state, nothing loaded");
                return;
            }
            currentStory.state.LoadJson(json);
        }

        public List<Choice> GetCurrentChoices() => currentStory.currentChoices;

        // A pick is a player action: the state with the choices still open is recorded first,
        // so an undo brings the choices back.
        public void MakeAChoice(int choiceIndex)
        {
            // The index is checked against the Ink indices of the open choices; an unknown one
            // only warns and records nothing.
            if (!currentStory.currentChoices.Exists(c => c.index == choiceIndex))
            {
                Debug.LogWarning("No current choice with index " + choiceIndex);
                return;
            }
            PlayerActionTagCommand.Record();
            currentStory.ChooseChoiceIndex(choiceIndex);
        }

        public void MoveToKnot(string knot)
        {
            currentStory.ChoosePathString(knot);
            // The knot is stored only after ChoosePathString returns, so a failed jump keeps the
            // previous one.
            StoryOnLastKnot = knot;
        }
    }
}
