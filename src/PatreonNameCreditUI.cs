/*
 * A MonoBehaviour that holds only a reference to a panel GameObject.
 */
using UnityEngine;

namespace PRIRETRO
{
    public class PatreonNameCreditUI : MonoBehaviour
    {
        public GameObject panel;
    }
}
