/*
 * Shows one relation card in a list. Set with null data shows the card locked, as a black
 * silhouette with a lock icon, a disabled button and no name. Otherwise it shows the character's
 * name and neutral sprite. On hover, a locked card shakes its lock icon, while an unlocked card
 * shakes and grows its wrapper and shows the active sprite. Pointer exit shrinks the wrapper back
 * and restores the neutral sprite. Both pointer handlers share one tween list, which they finish
 * and clear before adding their own tweens.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace PRIRETRO
{
  public class CharacterCardItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    #region Variables

    // Private
    [SerializeField] private Transform wrapper;
    [SerializeField] private Button Button;
    [SerializeField] private TextMeshProUGUI CharacterNameTMP;
    [SerializeField] private Image characterImage;
    [SerializeField] private Image LockImage;
    private PRIRETROCharacterStock _characterStock;
    private RuntimeRelationData _relationData;
    private List<Tweener> pointerTweeners = new List<Tweener>();

    /// <summary>
    /// Set writes this flag and the pointer handlers read it. If it is false while no relation data
    /// was given, the sprite lookups on hover throw.
    /// </summary>
    public bool Locked;

    #endregion

    #region UnityCallbacks

    [Zenject.Inject]
    public void Construct(PRIRETROCharacterStock characterStock)
    {
      _characterStock = characterStock;
    }

    #endregion

    public void Set(RuntimeRelationData relationData)
    {
      if (relationData == null)
      {
        Locked = true;
        // Any earlier relation data is kept, not cleared.
        SetLock(true);
      }
      else
      {
        Locked = false;
        SetLock(false);
        _relationData = relationData;
        CharacterNameTMP.SetText(relationData.Character.GetName());
        SetSprite(relationData.Character.relationsCardListNeutralSprite);
      }
    }

    public void SetSprite(Sprite sprite)
    {
      characterImage.sprite = sprite;
    }

    public void SetLock(bool val)
    {
      LockImage.gameObject.SetActive(val);
      Button.interactable = !val;
      // Image color multiplies the sprite, so black turns it into a silhouette.
      characterImage.color = val ? Color.black : Color.white;
      CharacterNameTMP.gameObject.SetActive(!val);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      // Finish and kill the earlier hover tweens first so enter and exit never drive the wrapper
      // scale at once. SetAutoKill(false) keeps them alive, so Kill(true) can still snap them to
      // their end values.
      pointerTweeners.ForEach((e) => e.Kill(true));
      pointerTweeners.Clear();
      if (Locked)
      {
        pointerTweeners.Add(LockImage.transform
                                     .DOShakeRotation(0.3f, 30, 5)
                                     .SetLink(gameObject)
                                     .SetAutoKill(false));
      }
      else
      {
        pointerTweeners.Add(wrapper.DOShakeRotation(0.3f, 30, 5)
                                   .SetLink(gameObject)
                                   .SetAutoKill(false));
        // Grows x and y to 1.2 over 0.5 s and leaves z at 1.
        pointerTweeners.Add(wrapper.DOScale(new Vector3(1.2f, 1.2f, 1), 0.5f).SetLink(gameObject).SetAutoKill(false));
        SetSprite(_relationData.Character.relationsCardListActiveSprite);
      }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      pointerTweeners.ForEach((e) => e.Kill(true));
      pointerTweeners.Clear();
      // A locked card changed neither scale nor sprite on enter, so there is nothing to restore.
      if (Locked) return;

      // Example: leaving mid-grow at scale 1.1, Kill(true) first snaps the scale to 1.2, and this
      // tween then shrinks it from 1.2 to 1 over 0.5 s.
      pointerTweeners.Add(wrapper.DOScale(new Vector3(1, 1, 1), 0.5f).SetLink(gameObject).SetAutoKill(false));
      SetSprite(_relationData.Character.relationsCardListNeutralSprite);
    }
  }
}
