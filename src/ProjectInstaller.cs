/*
 * Zenject project-level installer. It registers managers as single instances under their
 * interfaces and concrete types, and registers inspector-assigned assets by instance. It also
 * binds id-named string defaults, a shared chat list and MessagePipe brokers for three window
 * signals. One frame later it instantiates four helper prefabs that persist across scene loads. On
 * application quit it flushes bindings and clears the container reference.
 */
using CharacterManagement;
using Questing;
using Zenject;
using UnityEngine;
using Architecture;
using Cysharp.Threading.Tasks;
using Serialization;
using System.Collections.Generic;
using Dialogue;
using Notifications;
using Background;
using Commands;
using BestHTTP.Authentication;
using UnityEngine.Audio;
using Architecture.SceneManagement;
using System;
using MessagePipe;

namespace PRIRETRO
{
    public class ProjectInstaller : MonoInstaller<ProjectInstaller>
    {
        [SerializeField] PRIRETROAudioLibrary audioLibrary;
        [SerializeField] RelationLevelStock RelationStock;
        [SerializeField] PRIRETROCharacterStock CharacterStock;
        [SerializeField] ImageLibrary imageLibrary;
        [SerializeField] SpriteStock spriteStock;
        [SerializeField] VideoLibrary videoLibrary;
        [SerializeField] InkStoryLibrary _inkStoryLibrary;
        [SerializeField] InkManagerSettings _inkManagerSettings;
        [SerializeField] QuestsStock _questsStock;
        [SerializeField] WindowsStock _windowsStock;
        [SerializeField] TransitionEffectsStock transitionEffectsStock;
        [SerializeField, Space(20)] SerializationOptions _serializationOptionsSO;
        [SerializeField, Space(20)] SavingOptions _savingOptions;
        [SerializeField] AudioMixer audioMixer;

        [SerializeField] EventSystemHelperMono EventSystemPrefab;
        [SerializeField] MouseMono mouseMonoPrefab;
        [SerializeField] AudioListenerHelperMono audioListenerMonoPrefab;
        [SerializeField] QuantumConsoleMono _quantumConsoleMonoPrefab;

        public override void InstallBindings()
        {
            // NonLazy makes the container create this instance when it is built, even if nothing
            // injects it.
            Container.BindInterfacesAndSelfTo<Commands.Zen>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<GameManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<PoolManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<PayloadController>().AsSingle();
            Container.BindInterfacesAndSelfTo<CameraManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SceneSystem>().AsSingle();
            Container.BindInterfacesAndSelfTo<PRIRETROLogger>().AsSingle();
            Container.BindInterfacesAndSelfTo<WindowManager>().AsSingle();
            // FromInstance binds the serialized asset itself, so the container creates nothing and
            // every injection receives that same object.
            Container.Bind<WindowsStock>().FromInstance(_windowsStock).AsSingle();
            Container.Bind<TransitionEffectsStock>().FromInstance(transitionEffectsStock).AsSingle();
            Container.BindInterfacesAndSelfTo<ActionManager>().AsSingle();
            Container.Bind<SerializationOptions>().FromInstance(_serializationOptionsSO).AsSingle();
            Container.BindInterfacesAndSelfTo<SerializationManager>().AsSingle();
            Container.Bind<SavingOptions>().FromInstance(_savingOptions).AsSingle();
            Container.BindInterfacesAndSelfTo<SavingManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<QuestManager>().AsSingle();
            Container.Bind<QuestsStock>().FromInstance(_questsStock).AsSingle();
            Container.BindInterfacesAndSelfTo<NotificationSystem>().AsSingle();
            // Several plain strings are registered, so consumers must inject with the matching id
            // to tell them apart. For example, id "DefaultNotificationPlaceName" resolves to
            // "top".
            Container.Bind<string>().WithId("DefaultNotificationPlaceName").FromInstance("top");
            Container.BindInterfacesAndSelfTo<GlobalActionBlocker>().AsSingle();
            Container.BindInterfacesAndSelfTo<BackgroundManager>().AsSingle();
            Container.Bind<string>().WithId("DefaultLastUsedBGPlaceName").FromInstance("bot");
            Container.BindInterfacesAndSelfTo<CommandManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<SettingsManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<AudioManager>().AsSingle();
            Container.Bind<AudioMixer>().FromInstance(audioMixer).AsSingle();
            Container.BindInterfacesAndSelfTo<PRIRETROCharacterManager>().AsSingle();
            Container.Bind<string>().WithId("DefaultLastUsedChatPlaceName").FromInstance("bot");
            // A single list instance is shared by everything that injects the "ActiveChatPlaces"
            // id, so an addition made by one consumer is seen by all.
            Container.Bind<List<IChat>>().WithId("ActiveChatPlaces").FromInstance(new List<IChat>()).AsSingle();
            Container.BindInterfacesAndSelfTo<RelationsManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<MapManager>().AsSingle();
            // Unlike the plain Bind lines, BindInterfacesAndSelfTo also makes the asset resolvable
            // by every interface it implements.
            Container.BindInterfacesAndSelfTo<RelationLevelStock>().FromInstance(RelationStock).AsSingle();
            Container.BindInterfacesAndSelfTo<PRIRETROAudioLibrary>().FromInstance(audioLibrary).AsSingle();
            // The character stock resolves both as ICharacterStock<CharacterStockEntry> and as its
            // concrete type, and both yield the same inspector asset.
            Container.Bind<ICharacterStock<CharacterStockEntry>, PRIRETROCharacterStock>().To<PRIRETROCharacterStock>().FromInstance(CharacterStock).AsSingle();
            Container.Bind<ImageLibrary>().FromInstance(imageLibrary).AsSingle();
            Container.Bind<SpriteStock>().FromInstance(spriteStock).AsSingle();
            Container.Bind<VideoLibrary>().FromInstance(videoLibrary).AsSingle();
            // BindInterfacesTo without AndSelf: the settings can be resolved only through their
            // interfaces, not as PRIRETRODialogueSettings.
            Container.BindInterfacesTo<PRIRETRODialogueSettings>().AsSingle();
            Container.BindInterfacesAndSelfTo<PRIRETRODialogueManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<InkManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<InkStoryLibrary>().FromInstance(_inkStoryLibrary).AsSingle();
            Container.BindInterfacesAndSelfTo<InkManagerSettings>().FromInstance(_inkManagerSettings).AsSingle();
            Container.BindInterfacesAndSelfTo<InkStoryFunctionBinder>().AsSingle();
            Container.BindInterfacesAndSelfTo<UIManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<USManager>().AsSingle();
            Container.BindInterfacesAndSelfTo<USDiagnosticManager>().AsSingle();

            BindPipeAndEvents();

            // Started without awaiting, so InstallBindings returns before the prefabs exist and
            // before their bindings are added.
            InstanceBindAsync().Forget();
        }

        async UniTask InstanceBindAsync()
        {
            // Continues on a later player loop step, after the install pass has returned.
            await UniTask.Yield();
            InstantiateSinglePersistentMono<EventSystemHelperMono>(EventSystemPrefab);
            InstantiateSinglePersistentMono<MouseMono>(mouseMonoPrefab);
            InstantiateSinglePersistentMono<AudioListenerHelperMono>(audioListenerMonoPrefab);
            InstantiateSinglePersistentMono<QuantumConsoleMono>(_quantumConsoleMonoPrefab);
        }

        void InstantiateSinglePersistentMono<T>(T prefab) where T : Component
        {
            // Zenject instantiates the prefab and injects its dependencies. The null parent places
            // it at the scene root.
            var mono = Container.InstantiatePrefabForComponent<T>(prefab, null);
            // Makes the created component injectable by its type T from this point on.
            Container.Bind<T>().FromInstance(mono).AsSingle();
            // DontDestroyOnLoad works only on root objects, so the instance is kept parentless
            // before it is marked.
            mono.gameObject.transform.SetParent(null);
            GameObject.DontDestroyOnLoad(mono);
        }

        void BindPipeAndEvents()
        {
            // The options returned here are shared by the three broker bindings below, and each
            // signal type gets its own publish and subscribe pair.
            var options = this.Container.BindMessagePipe();
            this.Container.BindMessageBroker<PushWindowSignal>(options);
            this.Container.BindMessageBroker<SwitchWindowSignal>(options);
            this.Container.BindMessageBroker<CloseWindowSignal>(options);
        }

        void OnApplicationQuit()
        {
            this.Container.FlushBindings();
            this.Container = null;
        }


    }
}
