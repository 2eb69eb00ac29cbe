using UnityEngine;
using Zenject;

namespace Architecture.SceneManagement
{
    // Unity's lifecycle mapped to Base* hooks. A scene loaded by SceneSystem gets ActivateScene
    // from the transition; a scene started without one gets OnBaseSelfInitialization after Start.
    public abstract class SceneController : MonoBehaviour
    {
        [Inject(Optional = true)] SceneSystem _baseSceneSystem;

        public bool IsStarted { get; private set; }

        void Awake() => BaseAwake();

        void Start()
        {
            BaseStart();
            IsStarted = true;
            if (_baseSceneSystem == null || !_baseSceneSystem.IsTransitioning)
                OnBaseSelfInitialization();
        }

        void Update() => BaseUpdate();

        void OnDestroy() => BaseDestroy();

        public virtual void ActivateScene()
        {
        }

        protected virtual void BaseAwake()
        {
        }

        protected virtual void BaseStart()
        {
        }

        protected virtual void BaseUpdate()
        {
        }

        protected virtual void BaseDestroy()
        {
        }

        protected virtual void OnBaseSelfInitialization()
        {
        }
    }
}
