/*
 * Handles a click that advances dialogue in "VN" mode. Nothing happens while
 * GlobalActionBlocker.InProgress is set or in any other mode. Otherwise it plays a random click
 * sound and either stops the text writer or runs a PlayerActionTagCommand before asking the
 * dialogue manager to continue.
 */
using System;
using Architecture;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Dialogue;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Zenject;

namespace PRIRETRO
{
    public class ClickPlace : MonoBehaviour
    {
        [Inject] private IDialogueManager _inkBasedDialogueManager;
        [Inject] GameManager _gameManager;
        [SerializeField] MainSceneController _mainSceneController;

        [SerializeField] AudioLibraryEntryReference onClickSound;
        [SerializeField] TextWriterMono textWriterMono;


        [Inject] private IAudioManager _audioManager;
        public void Click()
        {
            if(GlobalActionBlocker.InProgress){return;}
            if (_gameManager.GetCurrentMode().Equals("VN"))
            {
                _audioManager.PlaySFXAsync(onClickSound.GetRandom());

                // A click while text is still being written only calls StopWithTimerAsync and
                // returns, so that click does not advance the dialogue.
                if (textWriterMono.IsTyping())
                {
                    textWriterMono.StopWithTimerAsync();

                    return;
                }

                var cmd = Commands.Command.Create<PlayerActionTagCommand>();
                cmd.Execute(true);
                _inkBasedDialogueManager.ContinueOnNewFrame();
            }
        }
    }
}
