// Stand-in for Zenject's MonoInstaller, ProjectContext and SceneContext: run installers, inject the scene, drive IInitializable/ITickable/IDisposable.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public class MonoInstallerBase : MonoBehaviour
    {
        [Inject] protected DiContainer Container { get; set; }

        public virtual void InstallBindings() { }

        public virtual void Start() { }
    }

    public class MonoInstaller : MonoInstallerBase { }

    public class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived> { }

    // Installers: the MonoInstallers on the context's GameObject.
    public abstract class Context : MonoBehaviour
    {
        List<IDisposable> _disposables = new List<IDisposable>();
        Action _tick;

        public DiContainer Container { get; private set; }

        protected void Install(DiContainer parent)
        {
            Container = new DiContainer(parent);
            foreach (var installer in GetComponents<MonoInstaller>())
            {
                Container.Inject(installer);
                installer.InstallBindings();
            }
        }

        protected void Run()
        {
            Container.ResolveNonLazy();
            _disposables = Container.ResolveLocal<IDisposable>();
            var tickables = Container.ResolveLocal<ITickable>();
            foreach (var initializable in Container.ResolveLocal<IInitializable>()) Try(initializable.Initialize);
            _tick = () => { foreach (var t in tickables) Try(t.Tick); };
            PlayerLoopHost.Register(_tick);
        }

        protected virtual void OnDestroy()
        {
            if (_tick != null) PlayerLoopHost.Unregister(_tick);
            _tick = null;
            foreach (var d in _disposables) Try(d.Dispose);
            _disposables.Clear();
        }

        /// <summary>
        /// Failures are logged here and the next object still runs; Zenject's InitializableManager
        /// instead rethrows an Initialize failure as a ZenjectException.
        /// </summary>
        static void Try(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    [DefaultExecutionOrder(-9999)]
    public class ProjectContext : Context
    {
        static ProjectContext _instance;

        /// <summary>
        /// Instance is null here until a ProjectContext has woken, so SceneContext can get no
        /// parent; Zenject's Instance creates the context on first access.
        /// </summary>
        public static ProjectContext Instance => _instance != null ? _instance : null;

        void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            Install(null);
            Container.InjectGameObject(gameObject);
            Run();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ReferenceEquals(_instance, this)) _instance = null;
        }
    }

    // Child of ProjectContext.Instance's container; injects every behaviour of its scene (inactive too) before their Awake.
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : Context
    {
        void Awake()
        {
            Install(ProjectContext.Instance?.Container);
            foreach (var root in gameObject.scene.GetRootGameObjects()) Container.InjectGameObject(root);
            Run();
        }
    }
}
