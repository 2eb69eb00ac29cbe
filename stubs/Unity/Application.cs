// Stand-in for Unity's Application, Device.Application, Debug, Random, LogType, ILogHandler, NetworkReachability and RuntimePlatform (UnityEngine).
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action<string> urlOpened;

        public static string version { get; private set; } = "0.0.0";
        public static bool quitRequested { get; private set; }

        /// <summary>
        /// Only three platforms exist in this enum, and any OS other than Windows or macOS is
        /// reported as LinuxPlayer; Unity reports the real player platform.
        /// </summary>
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string persistentDataPath
        {
            get
            {
                var path = System.Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static NetworkReachability internetReachability =>
            System.Environment.GetEnvironmentVariable("NETWORK_REACHABLE")?.Trim().ToLowerInvariant() is "0" or "false" or "none"
                ? NetworkReachability.NotReachable
                : NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void SetVersion(string value) => version = value;

        /// <summary>
        /// Nothing is opened here: the URL is printed and handed to urlOpened listeners, while
        /// Unity opens it with the system handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            urlOpened?.Invoke(url);
        }

        /// <summary>
        /// The process keeps running here; only quitRequested is set and OnApplicationQuit is
        /// called on live, enabled behaviours, whereas Unity shuts the player down.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
            foreach (var mb in Lifecycle.live.ToArray())
                if (!mb.destroyed && mb.onEnabled) Lifecycle.Call(mb, "OnApplicationQuit");
        }

        // Listeners hear logs on the loop thread, as in Unity; logs from other threads reach them on the next frame.
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (PlayerLoopHost.OnLoopThread) logMessageReceived?.Invoke(condition, stackTrace, type);
            else PlayerLoopHost.Post(() => logMessageReceived?.Invoke(condition, stackTrace, type));
        }

        internal static void Reset()
        {
            quitRequested = false;
            logMessageReceived = null;
            urlOpened = null;
        }
    }

    public static class Device
    {
        public static class Application
        {
            public static string version => UnityEngine.Application.version;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context is ignored here; Unity uses it to point at that object from the console
        /// entry.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message)
        {
            string text = message switch
            {
                null => "Null",
                Exception e => e.GetType().Name + ": " + e.Message,
                _ => message.ToString(),
            };
            Console.WriteLine($"[{type}] {text}");
            Application.RaiseLog(text, (message as Exception)?.StackTrace ?? "", type);
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new();

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }
}
