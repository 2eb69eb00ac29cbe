/*
 * Holds an injected CameraManager plus a speed and a camera distance, and defines no methods.
 */
using Architecture;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class FollowMouse : MonoBehaviour
    {
        [Inject] private CameraManager _cameraManager;

        public float speed = 8f;
        public float distanceFromCamera = 5f;
    }
}
