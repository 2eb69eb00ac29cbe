/*
 * Starts Unity Services remote config when Zenject initializes this class. If an internet check
 * passes, it initializes services, signs in anonymously when no one is signed in and sets the
 * environment ID chosen by developer mode. It then subscribes to FetchCompleted, fetches configs
 * with empty user and app attributes, and logs the config once the fetch completes.
 */
using Cysharp.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.RemoteConfig;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public partial class USManager : IInitializable
    {
        /// <summary>
        /// These empty structs are passed as the attribute sets, so the fetch sends no custom
        /// attributes.
        /// </summary>
        public struct userAttributes { }
        public struct appAttributes { }

        string prodEnvId = "YOUR_PRODUCTION_ENVIRONMENT_ID";
        string devEnvId = "YOUR_DEVELOPMENT_ENVIRONMENT_ID";

        /// <summary>
        /// INTERNAL developer mode selects devEnvId, and any other mode selects prodEnvId.
        /// </summary>
        string currentEnvId => Env.Developer == DeveloperMode.INTERNAL ? devEnvId : prodEnvId;

        public void Initialize()
        {
            // Runs without awaiting, so Initialize returns before services are ready.
            Start().Forget();
        }

        async UniTask InitializeRemoteConfigAsync()
        {
            await UnityServices.InitializeAsync();

            // This will check the any authentication state for the current user and
            // if none are present it will assign the user anonymously
            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }

            if (Env.Developer == DeveloperMode.INTERNAL)
            {
#pragma warning disable 618
                RemoteConfigService.Instance.SetCustomUserID("an-env-id");
            }

            RemoteConfigService.Instance.SetEnvironmentID(currentEnvId);


        }

        async UniTask Start()
        {
            // With no connection, services are not initialized but the fetch below is still
            // issued.
            if (Utilities.CheckForInternetConnection())
            {
                await InitializeRemoteConfigAsync();
            }

            // Subscribes before FetchConfigs so that the completion event is not missed.
            RemoteConfigService.Instance.FetchCompleted += ApplyRemoteSettings;
            RemoteConfigService.Instance.FetchConfigs(default(userAttributes), default(appAttributes));
        }

        void ApplyRemoteSettings(ConfigResponse configResponse)
        {
            switch (configResponse.requestOrigin)
            {
                case ConfigOrigin.Default:
                    break;
                case ConfigOrigin.Cached:
                    break;
                case ConfigOrigin.Remote:
                    // Reads the main key only for responses of remote origin, using an empty JSON
                    // object as the default.
                    RemoteConfigService.Instance.appConfig.GetJson("main", "{}");
                    break;
            }

            // Logs the whole config for every origin, including default and cached.
            Debug.Log("RemoteConfigService.Instance.appConfig fetched: " +
                      RemoteConfigService.Instance.appConfig.config.ToString());
        }
    }
}
