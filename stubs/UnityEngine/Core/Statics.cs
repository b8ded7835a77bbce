// Stand-in for Unity's Debug, Application and Time.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Log("Log", message?.ToString());
        public static void LogWarning(object message) => Engine.Log("Warning", message?.ToString());
        public static void LogError(object message) => Engine.Log("Error", message?.ToString());
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => Engine.Log("Exception", e?.ToString());
    }

    public enum RuntimePlatform { WindowsEditor = 7, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        public static string dataPath => Engine.Settings.DataPath;
        public static string streamingAssetsPath => Engine.Settings.StreamingAssetsPath;
        public static string persistentDataPath => Engine.Settings.PersistentDataPath;
        /// <summary>
        /// A fixed value, whereas Unity reports the platform that is actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// Only logs the address, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Engine.Log("Browser", url);
    }

    public static class Time
    {
        static readonly Stopwatch clock = new Stopwatch();
        static double last;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// No time scale exists here, so this always equals deltaTime, whereas Unity scales
        /// deltaTime by Time.timeScale.
        /// </summary>
        public static float unscaledDeltaTime => deltaTime;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Begin() => clock.Restart();
        internal static void Tick()
        {
            double now = clock.Elapsed.TotalSeconds;
            deltaTime = frameCount == 0 ? 0.02f : (float)(now - last);
            last = now;
            time = (float)now;
            frameCount++;
        }
    }
}
