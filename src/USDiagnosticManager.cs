/*
 * Wraps Unity's cloud user reporting client as a Zenject service. Initialize configures the shared
 * client, through an async platform found by reflection when possible, and sends a ping, while
 * Tick drives the client's per-frame and end-of-frame updates. A report is created with
 * screenshots, tagged with a Platform.Version dimension and held in CurrentUserReport, and
 * SubmitUserReport sends that report, waits for the completion callback and then clears it. The
 * isCreatingUserReport and isSubmitting flags block overlapping work and, together with silent
 * mode, decide State.
 */
using System;
using System.Reflection;
using System.Text;
using Architecture.Result;
using Cysharp.Threading.Tasks;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Client;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using Zenject;

namespace PRIRETRO
{
    public class USDiagnosticManager : IInitializable, ITickable, IDisposable
    {
        public UserReport CurrentUserReport { get; set; }

        [Tooltip("A value indicating whether the prefab is in silent mode. Silent mode does not show the user report form.")]
        public bool IsInSilentMode;
        /// <summary>
        /// This and SendEventsToAnalytics are copied onto the client on every tick, so a change
        /// takes effect on the next frame.
        /// </summary>
        public bool IsSelfReporting;
        public bool SendEventsToAnalytics;
        public UserReportingPlatformType UserReportingPlatform;
        /// <summary>
        /// Set only when the async platform type is found and implements IUserReportingPlatform,
        /// and disposed in Dispose.
        /// </summary>
        private IUserReportingPlatform asyncUnityUserReportingPlatform;
        private bool isCreatingUserReport;
        private bool isSubmitting;

        /// <summary>
        /// Raised synchronously once a submission passes both guards and is about to send.
        /// </summary>
        public Action UserReportSubmitting;

        /// <summary>
        /// Configure when the script starts.
        /// </summary>
        public void Initialize()
        {
            var configured = false;

            // The async platform is looked up by its full type name in the executing assembly. If
            // the type is missing or does not implement IUserReportingPlatform, configured stays
            // false and the default configuration is used.
            if (UserReportingPlatform == UserReportingPlatformType.Async)
            {
                var asyncClientType = Assembly.GetExecutingAssembly()
                    .GetType("Unity.Cloud.UserReporting.Plugin.Version2018_3.AsyncUnityUserReportingPlatform");
                if (asyncClientType != null)
                {
                    var client = Activator.CreateInstance(asyncClientType);
                    asyncUnityUserReportingPlatform = client as IUserReportingPlatform;
                    if (asyncUnityUserReportingPlatform != null)
                    {
                        UnityUserReporting.Configure(asyncUnityUserReportingPlatform, GetConfiguration());
                        configured = true;
                    }
                }
            }

            if (!configured) UnityUserReporting.Configure(GetConfiguration());

            // The ping is fire-and-forget, because its progress and result callbacks are empty and
            // the outcome is ignored.
            var pingUrl = string.Format("https://userreporting.cloud.unity3d.com/api/userreporting/projects/{0}/ping",
                UnityUserReporting.CurrentClient.ProjectIdentifier);
            UnityUserReporting.CurrentClient.Platform.Post(pingUrl, "application/json",
                Encoding.UTF8.GetBytes("\"Ping\""),
                new Action<float, float>((_, _) => { }),
                new Action<bool, byte[]>((_, _) => { }));
        }

        /// <summary>
        /// Called every frame
        /// </summary>
        public void Tick()
        {
            // Starts a new update every frame without awaiting it, so the end-of-frame half of one
            // frame's update runs after that frame's last post-late-update.
            TickUpdater().Forget();
        }

        async UniTask TickUpdater()
        {
            UnityUserReporting.CurrentClient.IsSelfReporting = IsSelfReporting;
            UnityUserReporting.CurrentClient.SendEventsToAnalytics = SendEventsToAnalytics;
            UnityUserReporting.CurrentClient.Update();
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate); // yield to end of frame
            UnityUserReporting.CurrentClient.UpdateOnEndOfFrame();
        }

        /// <summary>
        /// In silent mode a held report shows as None because no form is shown. Otherwise a held
        /// report shows as Submitting or UserReportCreated, and with no report the state is
        /// Creating or None.
        /// </summary>
        public UserReportingState State
        {
            get
            {
                if (CurrentUserReport != null)
                {
                    if (IsInSilentMode)
                        return UserReportingState.None;
                    if (isSubmitting)
                        return UserReportingState.Submitting;
                    return UserReportingState.UserReportCreated;
                }

                if (isCreatingUserReport) return UserReportingState.Creating;

                return UserReportingState.None;
            }
        }

        public UserReport CreateUserReport()
        {
            // Returns null while an earlier creation is still pending.
            if (isCreatingUserReport) return null;

            isCreatingUserReport = true;

            // Capture screenshots
            UnityUserReporting.CurrentClient.TakeScreenshot(2048, 2048, _ => { });
            UnityUserReporting.CurrentClient.TakeScreenshot(512, 512, _ => { });

            // Create user report
            UserReport ret = null;
            // ret is filled only if the client calls this callback before CreateUserReport
            // returns. Otherwise the method returns null and the report appears later in
            // CurrentUserReport.
            UnityUserReporting.CurrentClient.CreateUserReport(userReport =>
            {
                if (string.IsNullOrEmpty(userReport.ProjectIdentifier))
                    Debug.LogWarning(
                        "The user report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityUserReporting.Configure().");

                var platform = Application.platform.ToString();
                var version = Application.version;
                // Device metadata named Platform or Version overrides the Application values. For
                // example, Android and 1.3 give the dimension Platform.Version = Android.1.3.
                foreach (var deviceMetadata in userReport.DeviceMetadata)
                {
                    if (deviceMetadata.Name == "Platform") platform = deviceMetadata.Value;

                    if (deviceMetadata.Name == "Version") version = deviceMetadata.Value;
                }

                userReport.Dimensions.Add(new UserReportNamedValue("Platform.Version",
                    string.Format("{0}.{1}", platform, version)));

                CurrentUserReport = userReport;
                ret = userReport;
                isCreatingUserReport = false;

                // In silent mode the new report is submitted at once, without awaiting the result.
                if (IsInSilentMode) SubmitUserReport().Forget();
            });

            return ret;
        }

        private UserReportingClientConfiguration GetConfiguration()
        {
            return new UserReportingClientConfiguration();
        }

        public bool IsSubmitting()
        {
            return isSubmitting;
        }

        /// <summary>
        /// Send the report as the last report we created
        /// </summary>
        public async UniTask<Result> SubmitUserReport(IProgress<string> progress = null)
        {
            if (CurrentUserReport == null) return new ErrorResult("Report not found.", "");

            if (isSubmitting) return new ErrorResult("Is already submitting.", "");

            // Set before SendUserReport so that the completion callback, which clears it, ends the
            // wait below.
            isSubmitting = true;
            UserReportSubmitting?.Invoke();
            var succ = false;
            UnityUserReporting.CurrentClient.SendUserReport(CurrentUserReport,
                new Action<float, float>((uploadProgress, _) =>
                {
                    if (progress != null)
                    {
                        // The P format shows the fraction as a culture-formatted percentage, so
                        // 0.5 becomes about 50.00 %.
                        var progressString = string.Format("{0:P}", uploadProgress);
                        progress.Report(progressString);
                    }
                }),
                new Action<bool, UserReport>((success, _) =>
                {
                    succ = success;
                    // The report is dropped whether sending succeeded or not, so a failed send
                    // cannot be retried with the same report.
                    CurrentUserReport = null;
                    isSubmitting = false;
                }));

            // Checks on each Update until the completion callback clears isSubmitting, and the
            // result is read only after that.
            await UniTask.WaitWhile(() => isSubmitting, PlayerLoopTiming.Update);

            if (succ)
                return new OKResult();
            return new ErrorResult("Failed send report.", "");
        }

        public void Dispose()
        {
            asyncUnityUserReportingPlatform?.Dispose();
        }
    }
}
