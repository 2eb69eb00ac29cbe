// Stand-in for Unity's user reporting SDK (Unity.Cloud.UserReporting, .Client, .Plugin): reports made at once and posted as JSON (to WEB_STANDIN when set).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using Unity.Cloud.UserReporting.Client;
using UnityEngine;

namespace Unity.Cloud.UserReporting
{
    /// <summary>
    /// Reports are filled locally and posted as one JSON body through WebRoute; CurrentClient
    /// builds its client on first use with a fixed endpoint and project "local".
    /// </summary>
    public struct UserReportNamedValue
    {
        public UserReportNamedValue(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public struct UserReportScreenshot
    {
        public string DataBase64 { get; set; }
    }

    public class UserReport
    {
        public string ProjectIdentifier { get; set; }
        public string Summary { get; set; }
        public List<UserReportNamedValue> Dimensions { get; set; } = new List<UserReportNamedValue>();
        public List<UserReportNamedValue> Fields { get; set; } = new List<UserReportNamedValue>();
        public List<UserReportNamedValue> DeviceMetadata { get; set; } = new List<UserReportNamedValue>();
        public UserReportScreenshot Thumbnail { get; set; }
    }
}

namespace Unity.Cloud.UserReporting.Client
{
    public interface IUserReportingPlatform : IDisposable
    {
        void Post(string endpoint, string contentType, byte[] content, Action<float, float> progressCallback, Action<bool, byte[]> callback);
    }

    public class UserReportingClientConfiguration { }

    public class UserReportingClient
    {
        readonly string _endpoint;

        internal UserReportingClient(string endpoint, string projectIdentifier, IUserReportingPlatform platform)
        {
            _endpoint = endpoint;
            ProjectIdentifier = projectIdentifier;
            Platform = platform;
        }

        public string ProjectIdentifier { get; }
        public IUserReportingPlatform Platform { get; }
        public bool IsSelfReporting { get; set; }
        public bool SendEventsToAnalytics { get; set; }

        // Callbacks already come back on the player loop, so there is no queue to pump.
        public void Update() { }
        public void UpdateOnEndOfFrame() { }

        // Nothing is rendered, so screenshots are empty.
        public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback) =>
            callback(new UserReportScreenshot { DataBase64 = "" });

        public void CreateUserReport(Action<UserReport> callback)
        {
            var report = new UserReport { ProjectIdentifier = ProjectIdentifier, Thumbnail = new UserReportScreenshot { DataBase64 = "" } };
            report.DeviceMetadata.Add(new UserReportNamedValue("Platform", Application.platform.ToString()));
            report.DeviceMetadata.Add(new UserReportNamedValue("Version", Application.version));
            callback(report);
        }

        public void SendUserReport(UserReport userReport, Action<float, float> progressCallback, Action<bool, UserReport> callback) =>
            Platform.Post(_endpoint + "/api/userreporting/projects/" + ProjectIdentifier + "/reports", "application/json",
                Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(userReport)), progressCallback, (success, _) => callback(success, userReport));
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    public enum UserReportingState { None, Creating, UserReportCreated, Submitting }

    public static class UnityUserReporting
    {
        static UserReportingClient _client;

        public static UserReportingClient CurrentClient
        {
            get
            {
                if (_client == null) Configure(new UserReportingClientConfiguration());
                return _client;
            }
        }

        public static void Configure(UserReportingClientConfiguration configuration) => Configure(new UnityUserReportingPlatform(), configuration);

        /// <summary>
        /// The configuration argument is ignored here, unlike Unity's, where it sets limits such as
        /// event and screenshot counts.
        /// </summary>
        public static void Configure(IUserReportingPlatform platform, UserReportingClientConfiguration configuration) =>
            _client = new UserReportingClient("https://userreporting.cloud.unity3d.com", "local", platform);
    }

    internal class UnityUserReportingPlatform : IUserReportingPlatform
    {
        public async void Post(string endpoint, string contentType, byte[] content, Action<float, float> progressCallback, Action<bool, byte[]> callback)
        {
            bool success = false;
            byte[] answer = Array.Empty<byte>();
            try
            {
                using var message = WebRoute.Request(HttpMethod.Post, new Uri(endpoint));
                message.Content = new ByteArrayContent(content);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                using var response = await WebRoute.Client.SendAsync(message);
                answer = await response.Content.ReadAsByteArrayAsync();
                success = response.IsSuccessStatusCode;
            }
            catch (Exception) { }
            // Progress is reported once, as complete, after the request ends, unlike Unity's
            // platform, which reports it during the upload.
            progressCallback?.Invoke(1f, 1f);
            callback?.Invoke(success, answer);
        }

        public void Dispose() { }
    }
}
