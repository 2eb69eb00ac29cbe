/*
 * An empty MonoBehaviour with no fields and no behaviour.
 */
using UnityEngine;

namespace PRIRETRO
{
    public class MouseMono : MonoBehaviour
    {
    }
}
