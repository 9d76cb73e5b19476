// Stand-in for UnityEngine.Application: data folders (UNITY_PERSISTENT_DATA_PATH, else a temporary folder), version, focus, frame rate and Quit.
using System;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        static string s_DataPath;
        static CancellationTokenSource s_Exit = new();

        public static string persistentDataPath
        {
            get
            {
                if (s_DataPath != null) return s_DataPath;
                var configured = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                s_DataPath = string.IsNullOrEmpty(configured) ? Directory.CreateTempSubdirectory("unity-data-").FullName : configured;
                Directory.CreateDirectory(s_DataPath);
                return s_DataPath;
            }
        }

        public static string streamingAssetsPath => Path.Combine(persistentDataPath, "StreamingAssets");
        public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0";
        public static bool isPlaying => true;
        /// <summary>
        /// Always true in this stub, where Unity reports whether the player actually has focus.
        /// </summary>
        public static bool isFocused => true;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static CancellationToken exitCancellationToken => s_Exit.Token;
        public static event Action quitting;

        /// <summary>Sends OnApplicationQuit to the live components, raises quitting and cancels exitCancellationToken; the host stops its loop.</summary>
        public static void Quit()
        {
            foreach (var c in EngineLoop.s_Components.ToArray())
                if (!c.m_Destroyed && c.m_Awoken) EngineLoop.Send(c, "OnApplicationQuit");
            quitting?.Invoke();
            s_Exit.Cancel();
        }

        /// <summary>
        /// Only logs the link, unlike Unity, which opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"[OpenURL] {url}");

        internal static void ResetState()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"))) s_DataPath = null;
            s_Exit = new CancellationTokenSource();
            targetFrameRate = -1;
            quitting = null;
        }
    }
}
