/*
 * Character stock entry with four sprites: list-card active, neutral and hidden states, plus a
 * details portrait.
 */
using CharacterManagement;
using UnityEngine;

namespace PRIRETRO
{
  [System.Serializable]
  public class PriretroCharacterLibraryEntry : CharacterStockEntry
  {
    public Sprite relationsCardListActiveSprite;
    public Sprite relationsCardListNeutralSprite;
    public Sprite relationsCardListHiddenSprite;
    public Sprite relationsDetailsImage;
  }
}
