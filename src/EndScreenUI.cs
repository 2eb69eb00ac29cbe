/*
 * Drives the end screen: the version label is refreshed on each enable, and two link buttons each
 * show feedback text, play the injected click sound and open a link from Socials.
 */
using UnityEngine;
using Zenject;
using TMPro;
using UnityEngine.Events;
using Architecture;

namespace PRIRETRO
{
    public class EndScreenUI : MonoBehaviour
    {
        [Inject]
        IAudioManager _audioManager;
        private string buttonClickSound = "CGM3_Select_Button_01_2";

        [SerializeField]
        private TextMeshProUGUI _clickedFeedbackTMP;

        [SerializeField]
        private TextMeshProUGUI _versionTMP;

        void OnEnable()
        {
            _versionTMP.SetText(Application.version);
        }

        public void PatreonButton()
        {
            ShowClickedMessage("Opened patreon site for updates.");
            _audioManager.PlaySFXAsync(buttonClickSound);
            Application.OpenURL(Socials.PatreonLink);
        }
        public void DiscordButton()
        {
            ShowClickedMessage("Opened discord server link for updates.");
            _audioManager.PlaySFXAsync(buttonClickSound);
            Application.OpenURL(Socials.DiscordLink);
        }

        public void ShowClickedMessage(string customMsg)
        {
            // Null or empty input falls back to "clicked"; the label is then activated and nothing
            // here hides it again.
            _clickedFeedbackTMP.SetText(string.IsNullOrEmpty(customMsg) ? "clicked" : customMsg);
            _clickedFeedbackTMP.gameObject.SetActive(true);
        }
    }
}
