/*
 * A MonoBehaviour whose Start and Update methods are both empty.
 */
using UnityEngine;

namespace PRIRETRO
{
    public class NameCreditUI : MonoBehaviour
    {
        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
