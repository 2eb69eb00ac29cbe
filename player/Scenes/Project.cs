// The project context: ProjectInstaller with its assets (from Data/*.json) and the prefabs it spawns; plus what the screen shows of it.
using System.Collections.Generic;
using System.Linq;
using Architecture;
using Background;
using CharacterManagement;
using Dialogue;
using Notifications;
using PRIRETRO;
using QFSW.QC;
using Questing;
using Serialization;
using UnityEngine;
using UnityEngine.Audio;
using Zenject;
using Architecture.SceneManagement;
using Object = UnityEngine.Object;

namespace Player.Scenes
{
    public static class Project
    {
        public static void Build()
        {
            // The ink story asset is loaded and its storySource filled from story.ink before it
            // goes to the installer.
            var story = Data.Asset<InkStoryLibrary>();
            story.storySource = Data.Read("story.ink");
            // DeferAwake is on only while the project context is put together and goes off once
            // ProjectContext is added, so scenes built later run with it off.
            GameObject.DeferAwake = true;
            var go = B.Go("ProjectContext");
            go.Add<ProjectInstaller>(
                ("audioLibrary", Data.Asset<PRIRETROAudioLibrary>()),
                ("RelationStock", Data.Asset<RelationLevelStock>()),
                ("CharacterStock", Data.Asset<PRIRETROCharacterStock>()),
                ("imageLibrary", Data.Asset<ImageLibrary>()),
                ("spriteStock", Data.Asset<SpriteStock>()),
                ("videoLibrary", Data.Asset<VideoLibrary>()),
                ("_inkStoryLibrary", story),
                ("_inkManagerSettings", Data.Asset<InkManagerSettings>()),
                ("_questsStock", Data.Asset<QuestsStock>()),
                ("_windowsStock", Data.Asset<WindowsStock>()),
                ("transitionEffectsStock", Data.Asset<TransitionEffectsStock>()),
                ("_serializationOptionsSO", Data.Asset<SerializationOptions>()),
                ("_savingOptions", Data.Asset<SavingOptions>()),
                ("audioMixer", new AudioMixer { name = "Mixer" }),
                ("EventSystemPrefab", Prefab("EventSystem").AddComponent<EventSystemHelperMono>()),
                ("mouseMonoPrefab", Prefab("Mouse").AddComponent<MouseMono>()),
                ("audioListenerMonoPrefab", Prefab("AudioListener").AddComponent<AudioListenerHelperMono>()),
                ("_quantumConsoleMonoPrefab", ConsolePrefab()));
            go.AddComponent<ProjectContext>();
            GameObject.DeferAwake = false;
        }

        static GameObject Prefab(string name) => GameObject.CreatePrefab(name);

        static QuantumConsoleMono ConsolePrefab()
        {
            var go = Prefab("QuantumConsole");
            go.AddComponent<QuantumConsole>();
            return go.Add<QuantumConsoleMono>(("AutoOpenOn", B.L(LogType.Error, LogType.Exception)));
        }

        /// <summary>
        /// Gives null when there is no project context yet or the container has no binding for T,
        /// so Status can run before or without the game's services.
        /// </summary>
        static T Get<T>() where T : class => ProjectContext.Instance?.Container.TryResolve<T>();

        // The parts of the picture that are not texts: notices, backgrounds, music and sounds, the open console.
        public static IEnumerable<string> Status()
        {
            // The lines are produced lazily, so nothing is looked up until the caller enumerates
            // them. Only visible notices count; a notice outside any NotificationPlace shows empty
            // brackets, and the trimmed description follows a dash only when not empty, so "Saved"
            // with " slot 3 " gives "notice [top]: Saved - slot 3".
            foreach (var n in Object.FindObjectsOfType<NotificationBaseView>().Where(n => n.ViewMono.IsVisible))
                yield return $"notice [{n.GetComponentInParent<NotificationPlace>()?.PlaceName}]: {n.Notification.Title}" +
                             (string.IsNullOrEmpty(n.Notification.Description) ? "" : " - " + n.Notification.Description.Trim());
            foreach (var p in Object.FindObjectsOfType<BackgroundControllerMono>())
                yield return $"background [{p.PlaceName}]: {p.GetBGObjectName()}";
            var audio = Get<AudioManager>();
            if (audio != null)
            {
                var bgm = audio.CurrentBGM;
                // Music names the current BGM preset only while its source is playing; otherwise
                // the line reads "music: none".
                yield return "music: " + (bgm.SourceState == AudioSourceState.PLAYING ? bgm.preset.ID : "none");
                var sfx = audio.CurrentSfx.Select(s => s.preset.ID + (s.IsLoop() ? " (loop)" : "")).ToList();
                // Looping sounds get " (loop)", and with no current sounds the line is left out.
                if (sfx.Count > 0) yield return "sounds: " + string.Join(", ", sfx);
            }
            var mode = Get<GameManager>()?.GetCurrentMode();
            // No GameManager or no current mode leaves the mode line out; the console line
            // likewise appears only when a QuantumConsole exists and is active.
            if (mode != null) yield return "mode: " + mode;
            if (Object.FindObjectOfType<QuantumConsole>()?.IsActive == true) yield return "console: open";
        }
    }
}
