using Architecture;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PRIRETRO
{
  /// <summary>
  /// Details card for one relation. Fills the text, portrait and level bar, and sways the portrait
  /// while its view is open.
  /// </summary>
  public class CharacterCardDetailsUI : MonoBehaviour, IInitializable
  {
    #region Variables

    // Private
    [SerializeField] private ViewMono _viewMono;
    [SerializeField] private GameObject Panel;
    [SerializeField] private TextMeshProUGUI nameTMP;
    [SerializeField] private TextMeshProUGUI descTMP;
    [SerializeField] private TextMeshProUGUI lvlTMP;
    [SerializeField] private Slider lvlXpSlider;
    [SerializeField] private Image characterImage;

    private RelationLevelStock _relationLevelStock;
    private PRIRETROCharacterStock _characterStock;

    private Tweener cardTweenerR;
    private Tweener cardTweenerSX;
    private Tweener cardTweenerSY;

    #endregion

    #region Events

    public System.Action stateChanged { get; set; }

    /// <summary>
    /// The subscription follows the enable state, so a disabled card ignores view state changes.
    /// </summary>
    private void OnEnable()
    {
      _viewMono.StateChanged += StateChanged;
    }

    private void OnDisable()
    {
      _viewMono.StateChanged -= StateChanged;
    }

    private void StateChanged(ViewState? previousState, ViewState state)
    {
      // Opening starts the sway loop. Closed finishes the tweens and resets the portrait's scale and
      // rotation, so the next opening starts from rest.
      if (state == ViewState.Opening)
      {
        FireAnimation().Forget();
      }
      else if (state == ViewState.Closed)
      {
        cardTweenerR?.Complete();
        cardTweenerR = null;
        cardTweenerSX?.Complete();
        cardTweenerSX = null;
        cardTweenerSY?.Complete();
        cardTweenerSY = null;
        characterImage.transform.localScale = new UnityEngine.Vector3(1, 1, 1);
        characterImage.transform.localRotation = Quaternion.identity;
      }
    }

    #endregion

    #region UIActions
    float tweenSpeed = 1f;

    /// <summary>
    /// Each pass rotates the portrait to the opposite side and waits for that rotation to finish.
    /// The loop stops when the view closes, the component is disabled or the transform or portrait
    /// is destroyed.
    /// </summary>
    private async UniTask FireAnimation()
    {
      if (transform.IsNull() || characterImage.IsNull()) return;
      bool lastOn = false;
      while (this.enabled && _viewMono.IsOpened())
      {
        StartTweener(lastOn);
        bool complete = false;
        // Only the rotation tween advances the loop. The scale tweens use the same duration, so
        // they end at about the same time.
        cardTweenerR.onComplete -= OnRotationComplete;
        cardTweenerR.onComplete += OnRotationComplete;

        void OnRotationComplete()
        {
          lastOn = !lastOn;
          complete = true;
        }

        await UniTask.WaitUntil(conditionFunc: () => complete);
        if (transform.IsNull() || characterImage.IsNull()) return;
      }
    }

    private void StartTweener(bool on)
    {
      if (characterImage.IsNull() || transform.IsNull()) return;

      // on=true targets -2 degrees and false targets +2. lastOn flips each pass, so the portrait
      // swings between them. Scale reaches 1.06 on the first pass and stays there.
      cardTweenerR = characterImage.transform
                                   .DOLocalRotate(
                                     on ? new UnityEngine.Vector3(0, 0, -2) : new UnityEngine.Vector3(0, 0, 2), tweenSpeed).SetLink(gameObject);
      cardTweenerSX = characterImage.transform.DOScaleX(1.06f, tweenSpeed).SetLink(gameObject);
      cardTweenerSY = characterImage.transform.DOScaleY(1.06f, tweenSpeed).SetLink(gameObject);
    }

    #endregion

    #region UnityCallbacks

    [Zenject.Inject]
    public void Construct(RelationLevelStock relationLevelStock, PRIRETROCharacterStock characterStock)
    {
      _relationLevelStock = relationLevelStock;
      _characterStock = characterStock;
    }

    public void Initialize()
    {
    }

    #endregion


    #region Public

    public void Set(RuntimeRelationData character)
    {
      nameTMP.SetText(character.Character.GetName());
      descTMP.SetText(character.Character.GetDescription());
      characterImage.sprite = character.Character.relationsDetailsImage;
      lvlTMP.SetText($"{character.Level}");
      // A null required XP gives a divisor of 1. Example: 2 XP into a level with 10 required
      // gives a bar value of 0.2.
      lvlXpSlider.value = character.currentLevelXp / (float)(_relationLevelStock.GetRequiredXPAtLevel(character.Level) ?? 1);
    }

    #endregion
  }
}
