// Stand-in for Unity's Application, Time, Screen, SystemInfo, Debug and Event (device facts come from Player).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get { return Player.Platform; } }
        public static bool isPlaying { get { return true; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; }
        public static string identifier { get { return "com.example.match3"; } }
        public static string productName { get { return "Match3"; } }
        public static NetworkReachability internetReachability { get { return Player.InternetReachability; } }
        public static string persistentDataPath { get { Directory.CreateDirectory(Player.DataPath); return Player.DataPath; } }

        // As in the editor: the folder that holds Resources/.
        public static string dataPath { get { return Path.GetDirectoryName(Path.GetFullPath(Player.ResourcesPath).TrimEnd('/', '\\')); } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

        public static void OpenURL(string url) { Console.WriteLine("[Application] OpenURL " + url); }

        public static void Quit()
        {
            Console.WriteLine("[Application] Quit");
            if (Player.QuitRequested) return;
            Player.QuitRequested = true;
            Lifecycle.Broadcast("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }
    }

    public static class Time
    {
        static double s_time, s_levelLoadTime;
        static float s_deltaTime;
        static int s_frameCount;

        public static float fixedDeltaTime { get { return Player.TimeStep; } }
        public static float time { get { return (float)s_time; } }
        public static float deltaTime { get { return s_deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)s_time; } }
        public static float timeSinceLevelLoad { get { return (float)(s_time - s_levelLoadTime); } }
        public static int frameCount { get { return s_frameCount; } }

        internal static void Advance(float step)
        {
            s_deltaTime = step;
            s_time += step;
            s_frameCount++;
        }

        internal static void LevelLoaded() { s_levelLoadTime = s_time; }

        internal static void Reset()
        {
            s_time = s_levelLoadTime = 0;
            s_deltaTime = 0f;
            s_frameCount = 0;
        }
    }

    public static class Screen
    {
        static int s_width = 640, s_height = 1136;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
        }
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get { return 2048; } }
        public static int graphicsShaderLevel { get { return 35; } }
        public static bool supportsRenderTextures { get { return true; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var md5 = MD5.Create())
                    return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public sealed class Event
    {
        internal static Event s_current;

        // Set while OnGUI runs (once a frame, as a Repaint), null otherwise.
        public static Event current { get { return s_current; } }
        public EventType type { get; set; }
    }
}
