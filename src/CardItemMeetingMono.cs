/*
 * Shows one character on a card. Set resolves the character through the injected character manager
 * by its ID, then shows its active sprite and name. CardMeetingPanel later hides and reveals these
 * widgets directly.
 */
using CharacterManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace PRIRETRO
{
  public class CardItemMeetingMono : MonoBehaviour
  {
    [SerializeField] public GameObject panel;
    [SerializeField] public Image characterImage;
    [SerializeField] public Image lockImage;
    [SerializeField] public Image unlockImage;
    [SerializeField] public TextMeshProUGUI charNameTMP;
    [Inject] PRIRETROCharacterManager _characterManager;
    PriretroCharacterLibraryEntry _character;

    public void Set(ICharacter character)
    {
      // The direct cast throws if the manager returns an entry of another type. Set must run
      // before SetActualNameTMP.
      _character = (PriretroCharacterLibraryEntry)_characterManager.GetCharacterDefinedInGameByIdOrNameOrAlias(character.GetID());

      characterImage.sprite = _character.relationsCardListActiveSprite;
      SetActualNameTMP();
    }

    public void SetActualNameTMP()
    {
      charNameTMP.SetText($"{_character.GetName()}");
    }
  }
}
