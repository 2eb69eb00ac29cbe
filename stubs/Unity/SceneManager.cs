// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and AsyncOperation: scenes are builders the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(string name) => this.name = name;

        public string name { get; }

        public GameObject[] GetRootGameObjects()
        {
            var n = name;
            return GameObject.all.Where(g => g.transform.parent == null && !g.isPrefab && !g.destroyed && g.sceneName == n).ToArray();
        }
    }

    public static class SceneManager
    {
        internal const string DontDestroyScene = "DontDestroyOnLoad";
        static readonly Dictionary<string, Action> builders = new();
        static readonly List<Action> pendingLoads = new();
        static string activeScene = "", loadingScene;

        internal static string CreationScene => loadingScene ?? activeScene;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void RegisterSceneBuilder(string name, Action build) => builders[name] = build;

        public static Scene GetActiveScene() => new Scene(activeScene);

        /// <summary>
        /// The scene's builder runs inside this call, so its objects exist on return, unlike Unity,
        /// where LoadScene finishes loading in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been registered.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (var root in GameObject.all.ToArray())
                    if (root.transform.parent == null && !root.isPrefab && root.sceneName != DontDestroyScene) Object.Destroy(root);
                activeScene = sceneName;
            }
            var previousDefer = GameObject.DeferAwake;
            var previousLoading = loadingScene;
            GameObject.DeferAwake = true;
            loadingScene = sceneName;
            try { build(); }
            finally
            {
                loadingScene = previousLoading;
                GameObject.DeferAwake = previousDefer;
            }
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        // The load happens at the start of the next frame; the operation completes right after it.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pendingLoads.Add(() => { LoadScene(sceneName, mode); op.Finish(); });
            return op;
        }

        internal static void RunPendingLoads()
        {
            var loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (var load in loads) load();
        }

        internal static void Reset()
        {
            builders.Clear();
            pendingLoads.Clear();
            activeScene = "";
            loadingScene = null;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation
    {
        Action<AsyncOperation> onCompleted;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else onCompleted += value; }
            remove => onCompleted -= value;
        }

        internal void Finish()
        {
            isDone = true;
            progress = 1f;
            var handlers = onCompleted;
            onCompleted = null;
            handlers?.Invoke(this);
        }
    }
}
