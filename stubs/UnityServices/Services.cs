// Stand-in for Unity Gaming Services (Unity.Services.Core, .Authentication, .RemoteConfig): local anonymous sign-in; remote config fetched as JSON (from WEB_STANDIN when set).
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Unity.Services.Core
{
    /// <summary>
    /// Local service start-up and sign-in with no network; FetchConfigs posts JSON through
    /// WebRoute, replaces appConfig.config only on success and raises FetchCompleted once, with
    /// origin Remote or Default.
    /// </summary>
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        Task SignInAnonymouslyAsync();
    }

    public static class AuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new LocalAuthentication();
    }

    internal class LocalAuthentication : IAuthenticationService
    {
        public bool IsSignedIn { get; private set; }

        /// <summary>
        /// Only a flag is set here, unlike Unity's service, which obtains a player session from its
        /// servers.
        /// </summary>
        public Task SignInAnonymouslyAsync()
        {
            IsSignedIn = true;
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.RemoteConfig
{
    public enum ConfigOrigin { Default, Cached, Remote }

    public struct ConfigResponse
    {
        public ConfigOrigin requestOrigin;
    }

    public class RuntimeConfig
    {
        public JObject config { get; internal set; } = new JObject();

        public string GetJson(string key, string defaultValue) => config[key]?.ToString(Formatting.None) ?? defaultValue;
    }

    public static class Utilities
    {
        public static bool CheckForInternetConnection() => Application.internetReachability != NetworkReachability.NotReachable;
    }

    public sealed class RemoteConfigService
    {
        string _environmentId, _customUserId;

        public static RemoteConfigService Instance { get; } = new RemoteConfigService();
        public RuntimeConfig appConfig { get; } = new RuntimeConfig();
        public event Action<ConfigResponse> FetchCompleted;

        [Obsolete("Use the custom user id of the authentication service")]
        public void SetCustomUserID(string customUserID) => _customUserId = customUserID;

        public void SetEnvironmentID(string environmentID) => _environmentId = environmentID;

        // Posts the environment id and attributes; the answer (a JSON object) becomes appConfig.config.
        public async void FetchConfigs<TUser, TApp>(TUser userAttributes, TApp appAttributes) where TUser : struct where TApp : struct
        {
            var origin = ConfigOrigin.Default;
            if (Utilities.CheckForInternetConnection())
                try
                {
                    var body = new JObject
                    {
                        ["environmentId"] = _environmentId, ["customUserId"] = _customUserId,
                        ["userAttributes"] = JObject.FromObject(userAttributes), ["appAttributes"] = JObject.FromObject(appAttributes),
                    };
                    using var message = WebRoute.Request(HttpMethod.Post, new Uri("https://config.unity3d.com/settings"));
                    message.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                    using var response = await WebRoute.Client.SendAsync(message);
                    var text = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        appConfig.config = JObject.Parse(text);
                        origin = ConfigOrigin.Remote;
                    }
                    else Debug.LogWarning("Remote config fetch failed: " + (int)response.StatusCode);
                }
                catch (Exception e) { Debug.LogWarning("Remote config fetch failed: " + e.Message); }
            // Cached is never reported here, unlike Unity's service, which falls back to cached
            // settings.
            FetchCompleted?.Invoke(new ConfigResponse { requestOrigin = origin });
        }
    }
}
