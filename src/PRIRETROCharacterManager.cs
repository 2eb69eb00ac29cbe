/*
 * Adds no members to BaseCharacterManager. Card widgets inject it to look up characters.
 */
using CharacterManagement;

namespace PRIRETRO
{
  public class PRIRETROCharacterManager: BaseCharacterManager
  {
  }
}
