/*
 * Scene component holding a card prefab reference. Its injection method takes nothing and does
 * nothing.
 */
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
  public class CharactersScreen : MonoBehaviour
  {
    #region Variables

    // Public
    public GameObject characterCardPrefab;

    #endregion

    #region UnityCallbacks

    [Zenject.Inject]
    public void Construct()
    {
    }

    #endregion
  }
}
