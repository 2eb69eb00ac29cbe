/*
 * Runs a reveal animation for a newly met character's card. SetMeetData stores the character and
 * fills the card, then ShowAndStart opens the view and starts the async animation. The animation
 * shows a hidden sprite and a "?" name under shake and scale tweens until the start sound ends,
 * then reveals the active sprite, name, unlock icon and buttons. Update, OnDestroy and the
 * animation share one cancellation source, so Escape or destruction can stop the running
 * animation. meetingInProgress is true while the animation runs and is cleared at its end or on
 * Escape.
 */
using System.Threading;
using Architecture;
using CharacterManagement;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;

namespace PRIRETRO
{
  public class CardMeetingPanel : MonoBehaviour
  {
    [SerializeField] private ViewMono _viewMono;

    [SerializeField] private CardItemMeetingMono _cardItemMeetingMono;
    [SerializeField] private GameObject permaSprayVFX;
    [SerializeField] private GameObject blowAnimationVFX;
    [SerializeField] private GameObject buttonsPanel;
    [SerializeField] private RelationCardsUI relationCardsUI;
    [SerializeField] private CharacterCardDetailsUI _characterCardDetails;
    [SerializeField] private ViewMono _characterCardDetailsViewMono;
    PriretroCharacterLibraryEntry currentShowingCharacter;

    [SerializeField] AudioLibraryEntryReference startAudioSound;
    [SerializeField] AudioLibraryEntryReference blowSound;

    [Inject] private IAudioManager _audioManager;
    [Inject] private RelationsManager _relationsManager;

    private Tweener cardShakeTween;
    private Tweener cardScaleTween;
    private Tweener lockShakeTween;
    public bool meetingInProgress;

    private CancellationTokenSource _ctsAnimation;

    #region Update

    private void Update()
    {
      // This fires even when no meeting is running, so Escape always closes the panel.
      if (Keyboard.current.escapeKey.wasReleasedThisFrame)
      {
        meetingInProgress = false;
        _ctsAnimation?.Cancel();
        ClosePanelButton();
      }
    }

    #endregion

    private void OnDestroy()
    {
      _ctsAnimation?.Cancel();
      _ctsAnimation?.Dispose();
    }

    /// <summary>
    /// Call this before ShowAndStart. A character that is not a PriretroCharacterLibraryEntry leaves
    /// the sprite calls below with null.
    /// </summary>
    public void SetMeetData(ICharacter character)
    {
      currentShowingCharacter = character as PriretroCharacterLibraryEntry;
      _cardItemMeetingMono.Set(character);
    }

    public void ShowAndStart()
    {
      _viewMono.OpenWithAnimation();
      // The task is not awaited, so ShowAndStart returns as soon as the view starts opening.
      StartMeetAnimationAsync();
    }

    private async UniTask StartMeetAnimationAsync()
    {
      meetingInProgress = true;
      // Update and OnDestroy reach only the source made by the latest run.
      _ctsAnimation = new CancellationTokenSource();
      permaSprayVFX.SetActive(true);
      buttonsPanel.SetActive(false);
      blowAnimationVFX.gameObject.SetActive(false);
      _cardItemMeetingMono.lockImage.gameObject.SetActive(true);
      _cardItemMeetingMono.unlockImage.gameObject.SetActive(false);
      _cardItemMeetingMono.characterImage.sprite = currentShowingCharacter?.relationsCardListHiddenSprite;
      _cardItemMeetingMono.charNameTMP.SetText("?");
      _cardItemMeetingMono.panel.transform.localScale = new Vector3(1, 1, 1);
      cardShakeTween = _cardItemMeetingMono.panel.transform.DOShakeRotation(10, 10, 90).SetLink(gameObject);
      cardScaleTween = _cardItemMeetingMono.panel.transform.DOScale(1.3f, 3).SetLink(gameObject);
      lockShakeTween = _cardItemMeetingMono.lockImage.transform.DOShakeRotation(10, 10, 30).SetLink(gameObject);

      // When Escape cancels the token, this await ends without waiting for the sound, and the
      // reveal below does not run.
      await _audioManager.PlaySFXAsync(startAudioSound).AttachExternalCancellation(_ctsAnimation.Token);
      // Not awaited: the blow sound plays while the reveal happens.
      _audioManager.PlaySFXAsync(blowSound.GetRandom()).AttachExternalCancellation(_ctsAnimation.Token);
      // Complete jumps each tween to its end state. The card sits at scale 1.3 before growing to
      // 1.5 over 0.5 s.
      cardShakeTween.Complete();
      lockShakeTween.Complete();
      cardScaleTween.Complete();

      _cardItemMeetingMono.panel.transform.DOScale(1.5f, 0.5f).SetLink(gameObject);
      _cardItemMeetingMono.unlockImage.transform.DOScale(1.4f, 1f).SetLink(gameObject);

      _cardItemMeetingMono.characterImage.sprite = currentShowingCharacter?.relationsCardListActiveSprite;
      _cardItemMeetingMono.SetActualNameTMP();
      blowAnimationVFX.gameObject.SetActive(true);
      buttonsPanel.SetActive(true);
      _cardItemMeetingMono.lockImage.gameObject.SetActive(false);
      _cardItemMeetingMono.unlockImage.gameObject.SetActive(true);
      // The second argument ignores time scale, so the one-second pause runs in real time.
      await UniTask.Delay(1000, true, cancellationToken: _ctsAnimation.Token);
      if (_ctsAnimation.Token.IsCancellationRequested) return;
      _cardItemMeetingMono.unlockImage.gameObject.SetActive(false);
      meetingInProgress = false;
    }

    public void ShowCardDetailsButton()
    {
      // Reads the character stored by SetMeetData.
      _characterCardDetails.Set(_relationsManager.GetRelationByCharacter(currentShowingCharacter));
      _characterCardDetailsViewMono.OpenWithAnimation();
      permaSprayVFX.SetActive(false);
    }

    public void ClosePanelButton()
    {
      // CloseAsync is not awaited, so the spray VFX turns off as closing begins.
      _viewMono.CloseAsync();
      permaSprayVFX.SetActive(false);
    }
  }
}
