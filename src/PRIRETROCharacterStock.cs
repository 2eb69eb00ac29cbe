using CharacterManagement;
using UnityEngine;

namespace PRIRETRO
{
  /// <summary>
  /// Asset listing the characters as PriretroCharacterLibraryEntry. It is created from the SO/Stock
  /// asset menu.
  /// </summary>
  [CreateAssetMenu(fileName = "PRIRETROCharacterStock", menuName = "SO/Stock/PRIRETROCharacterStock")]
  [System.Serializable]
  public class PRIRETROCharacterStock : CharacterStock<PriretroCharacterLibraryEntry>
  {
  }
}
