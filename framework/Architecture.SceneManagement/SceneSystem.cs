/*
 * Scene transitions. SceneSystem loads a scene through Unity's SceneManager and waits for the new
 * SceneController to finish Start. It then runs the caller's LoadAction steps one after another
 * and finally calls the controller's ActivateScene. IsTransitioning is the state it shares with
 * SceneController, which skips its self-initialization while a transition runs. Only one
 * transition runs at a time: a call made while the flag is set is logged and dropped.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Architecture.SceneManagement
{
    public class LoadAction
    {
        public Func<UniTask> Action { get; }
        public string Text { get; }

        public LoadAction(Func<UniTask> action, string text)
        {
            Action = action;
            Text = text;
        }
    }

    public class TransitionEffectsStock : ScriptableObject
    {
    }

    public class SceneSystem
    {
        [Inject] PayloadController _payloadController;

        public bool IsTransitioning { get; private set; }

        // Loads the scene (the old one's objects are destroyed), waits until its controller has
        // started, runs the loading actions in order, then activates the controller. A payload,
        // when given, is handed to the next scene through the PayloadController.
        public async UniTask TransitionSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single,
            object payload = null, params LoadAction[] loadingActions)
        {
            if (IsTransitioning)
            {
                Debug.LogWarning("Scene transition to " + sceneName + " ignored: another transition is running");
                return;
            }
            IsTransitioning = true;
            try
            {
                if (payload != null) _payloadController.AddPayloadAndCleanPreviousTypes(payload);
                var operation = SceneManager.LoadSceneAsync(sceneName, mode);
                await UniTask.WaitUntil(() => operation.isDone);
                // When a single-mode load leaves a different scene active, no action runs and no
                // controller is activated; the finally block still clears the flag.
                if (mode == LoadSceneMode.Single && SceneManager.GetActiveScene().name != sceneName) return;
                var controller = UnityEngine.Object.FindObjectOfType<SceneController>();
                // Unity's null comparison also ends the wait if the controller is destroyed before
                // it starts.
                if (controller != null) await UniTask.WaitUntil(() => controller == null || controller.IsStarted);
                foreach (var action in loadingActions ?? Array.Empty<LoadAction>())
                {
                    // A failing action is logged and the remaining actions still run.
                    try
                    {
                        await action.Action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                // The flag is cleared before activation so that code run from ActivateScene can
                // start another transition.
                IsTransitioning = false;
                if (controller != null) controller.ActivateScene();
            }
            finally
            {
                IsTransitioning = false;
            }
        }
    }
}
