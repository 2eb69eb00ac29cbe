/*
 * Developer console commands, exposed through Quantum Console's [Command] attribute, that switch
 * the developer mode kept in Env and run debug actions. Every command other than the mode switches
 * first calls ThrowIfNotDev, so with the mode OFF it throws before doing anything. The story-jump
 * commands find the SceneContext and resolve SceneSystem, the ink settings or manager, and
 * PayloadController from its Zenject container. They then store a StoryPayload naming a knot and
 * start an unawaited transition to MainScene. The remaining commands reset the ink story, flip a
 * static flag or set the typing speed of every TextWriterMono found.
 */
using System;
using System.Linq;
using Architecture;
using Architecture.SceneManagement;
using Cysharp.Threading.Tasks;
using Dialogue;
using QFSW.QC;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class ConsoleCommands
    {
        /// <summary>
        /// Static toggle flipped by TempDebugFlag; it starts false and keeps its value for as long
        /// as the class stays loaded, across scene changes.
        /// </summary>
        public static bool tempDebugFlag;
        
        /// <summary>
        /// The parameterless overload assigns Env.Developer itself and then calls
        /// SwitchDeveloperMode, which assigns the same value again and logs to the console.
        /// </summary>
        [Command]
        public static void SwitchToDeveloperCommand()
        {
            var newDevMode = DeveloperMode.DEV_CONSOLE;
            Env.Developer = newDevMode;
            SwitchDeveloperMode(newDevMode);
        }
        [Command]
        public static void SwitchToDeveloperCommand(bool on)
        {
            SwitchDeveloperMode(
                                on
                                    ? DeveloperMode.DEV_CONSOLE
                                    : DeveloperMode.OFF);
        }

        /// <summary>
        /// Assigning Env.Developer also marks the mode as user set, so the Env getter stops forcing
        /// OFF. Any mode other than OFF is reported as "on". With no QuantumConsole in the scene,
        /// FindObjectOfType returns null and the ?. skips the message.
        /// </summary>
        [Command]
        public static void SwitchDeveloperMode(DeveloperMode mode)
        {
            Env.Developer = mode;

            var quantumConsole = GameObject.FindObjectOfType<QuantumConsole>();
            quantumConsole?.LogToConsole("Developer is turned " + (mode == DeveloperMode.OFF ? "off" : "on"), true);
        }

        [Command]
        public static void ToTestStroy()
        {
            ThrowIfNotDev();
            
            // Each lookup searches for the SceneContext again. TryResolve yields null instead of
            // throwing when a binding is absent, and a missing context also yields null through
            // the ?. operator.
            var sceneSystem = GameObject.FindObjectOfType<SceneContext>()?.Container.TryResolve<SceneSystem>();
            if (sceneSystem == null)
            {
                Debug.LogWarning("Did not find scene system");
                return;
            }
            
            var settings = GameObject.FindObjectOfType<SceneContext>()?.Container.TryResolve<InkManagerSettings>();
            if (settings == null)
            {
                Debug.LogWarning("Did not find ink manager settings");
                return;
            }
            
            // The start knot comes from the ink settings' TestingStartKnot, not from a command
            // argument.
            var payload = new StoryPayload() {KnotName = settings.TestingStartKnot};
            
            var payloadController = GameObject.FindObjectOfType<SceneContext>()?.Container.TryResolve<PayloadController>();
            if (payloadController == null)
            {
                Debug.LogWarning("Did not find payload controller");
                return;
            }
            
            // The payload is stored before the transition is started, so it is already in place
            // when the change to MainScene begins.
            payloadController.AddPayloadAndCleanPreviousTypes(payload);

            // Forget runs the transition without awaiting it, so the command returns before the
            // scene has loaded, and errors from the transition are not thrown back to the console
            // caller.
            sceneSystem.TransitionSceneAsync("MainScene").Forget();
            
        }
        
        /// <summary>
        /// Unlike ToTestStroy, a failed lookup here throws through ThrowIfNull instead of logging
        /// and returning.
        /// </summary>
        [Command]
        public static void ToStoryKnot(string knot)
        {
            ThrowIfNotDev();
            
            var inkManager = GameObject.FindObjectOfType<SceneContext>()?.Container.TryResolve<InkManager>();
            ThrowIfNull(inkManager, "Did not find ink manager ");
            // Writes every named content key of the story's main container to the log, one line
            // per key, which lists the knots that can be passed to this command.
            inkManager.currentStory.mainContentContainer.namedContent.ToList().ForEach(e=>Debug.Log(e.Key));
            // The conditional passes the knot when the story has named content with that key and
            // null otherwise, so an unknown knot name makes ThrowIfNull throw.
            ThrowIfNull(inkManager.currentStory.mainContentContainer.namedContent.ContainsKey(knot) ? knot : null, "Did not find ink knot");

            var sceneSystem = GameObject.FindObjectOfType<SceneContext>()?.Container.TryResolve<SceneSystem>();
            ThrowIfNull(sceneSystem, "Did not find scene system");
            
            var payloadController = GameObject.FindObjectOfType<SceneContext>()?.Container.TryResolve<PayloadController>();
            ThrowIfNull(payloadController, "Did not find payload controller");
            
            var payload = new StoryPayload(knot);
            
            payloadController.AddPayloadAndCleanPreviousTypes(payload);

            sceneSystem.TransitionSceneAsync("MainScene").Forget();
        }

        [Command]
        public static void ResetInkStory()
        {
            ThrowIfNotDev();
            
            var inkManager = GameObject.FindObjectOfType<SceneContext>()?.Container.TryResolve<InkManager>();
            if(inkManager == null){
                Debug.LogWarning("Did not find ink");
                return;
            }
            // Ink's Story.ResetState returns the running story to its initial state. Nothing here
            // changes the scene or the payloads.
            inkManager.currentStory.ResetState();
        }
        
        [Command]
        public static void TempDebugFlag()
        {
            ThrowIfNotDev();
            tempDebugFlag = !tempDebugFlag;
        }
        
        /// <summary>
        /// Logs the message as a warning, then throws a plain Exception whose text leaves that
        /// message out, so the reason appears only in the Unity log.
        /// </summary>
        static void ThrowIfNull(object obj, string message)
        {
            if(obj == null) 
            {
                Debug.LogWarning("Object is null " + message);
                throw new Exception("Object is null Exception throw");
            }
        }
        
        static void ThrowIfNotDev()
        {
            // Only OFF blocks a command; any other DeveloperMode value passes.
            if(Env.Developer == DeveloperMode.OFF) 
            {
                Debug.LogWarning("Developer mode required for this command!");
                throw new Exception("Not developer exception");
            }
        }

        [Command]
        public static void TextWriterSpeed(float speed)
        {
            ThrowIfNotDev();
            
            // Zero and negative speeds are rejected. For example, 0 logs a warning and returns
            // without touching any writer.
            if(speed <= 0)
            {
                Debug.LogWarning("Can't be < or = than 0");
                return;
            }
            // Unity's FindObjectsOfType returns only active instances, and each one found gets the
            // same value.
            var textWriters = GameObject.FindObjectsOfType<TextWriterMono>();
            if (textWriters.IsNullOrEmpty())
            {
                Debug.LogWarning("Not found textWriters");
                return;
            }
            foreach (var writer in textWriters)
            {
                writer.SetMsPerCharacter(speed);
            }
        }
    }
}
