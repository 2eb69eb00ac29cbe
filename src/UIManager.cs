/*
 * Hides and restores a fixed set of dialogue-scene UI panels when the U key is pressed.
 * ToggleUIOff records, by GameObject, whether each panel's ViewMono was open, then closes them all
 * instantly. ToggleUIOn reopens only the panels recorded as open. UIToggledOff decides which of
 * the two runs next.
 */
using System.Collections.Generic;
using Architecture;
using Dialogue;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

namespace PRIRETRO
{
    public class UIManager : ITickable
    {
        public TopRightButtons TRButtonsPanelView;
        public VNBottomLineButtonsMenu BottomVNButtonsView;
        public ClickPlace ClickPlace;
        public ChoiceScreenLayer ChoiceScreenLayer;
        public HistoryChatUIMono HistoryChatUIMono;
        public ChatBaseUI BottomLayerChatPlace;

        private bool UIToggledOff;

        public void SwitchAllUIVisibilityState()
        {
            if (UIToggledOff == false)
            {
                ToggleUIOff();
            }
            else
            {
                ToggleUIOn();
            }
        }

        Dictionary<GameObject, bool> prevState = new Dictionary<GameObject, bool>();

        public void ToggleUIOff()
        {
            // A new dictionary on every hide, so only the state from the latest hide is restored.
            prevState = new Dictionary<GameObject, bool>();

            SaveStateAndOff(TRButtonsPanelView);
            SaveStateAndOff(BottomVNButtonsView);
            
            SaveStateAndOff(ClickPlace);
            SaveStateAndOff(ChoiceScreenLayer);
            SaveStateAndOff(HistoryChatUIMono);
            SaveStateAndOff(BottomLayerChatPlace);

            UIToggledOff = true;
        }

        public void ToggleUIOn()
        {
            UIToggledOff = false;
            
            if (prevState == null)
            {
                Debug.LogWarning("prev ui state is null returning");
                return;
            }

            // The top-right panel reopens whether or not it was open before the hide.
            TRButtonsPanelView?.GetComponent<ViewMono>().OpenInstantly();

            foreach (var (mono, state) in prevState)
            {
                if (state == true)
                {
                    mono.GetComponent<ViewMono>().OpenInstantly();
                }
            }
        }

        private void SaveStateAndOff(MonoBehaviour mono)
        {
            // Unassigned panels are skipped. Two panels on the same GameObject would make Add
            // throw on the duplicate key.
            if (mono == null) return;
            
            var viewMono = mono.GetComponent<ViewMono>();
            prevState?.Add(mono.gameObject, viewMono.IsOpened());

            viewMono?.CloseInstantly();
        }


        public void Tick()
        {
            // Zenject calls Tick every frame, so this polls U, and each press alternates between
            // hiding and showing.
            if (Keyboard.current.uKey.wasPressedThisFrame)
            {
                SwitchAllUIVisibilityState();
            }
        }
    }
}
