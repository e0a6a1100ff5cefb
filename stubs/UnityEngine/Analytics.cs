// Stand-in for Unity Analytics: events are not sent anywhere; in debugMode they are written to the console.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class AnalyticsEvent
    {
        public static bool debugMode { get; set; }

        public static void Custom(string eventName, IDictionary<string, object> eventData = null) { Report(eventName, eventData); }

        public static void LevelStart(string levelName, IDictionary<string, object> eventData = null) { Report("level_start " + levelName, eventData); }
        public static void LevelStart(string levelName, int levelIndex, IDictionary<string, object> eventData = null) { Report("level_start " + levelName + " #" + levelIndex, eventData); }
        public static void LevelComplete(string levelName, IDictionary<string, object> eventData = null) { Report("level_complete " + levelName, eventData); }
        public static void LevelComplete(string levelName, int levelIndex, IDictionary<string, object> eventData = null) { Report("level_complete " + levelName + " #" + levelIndex, eventData); }
        public static void LevelFail(string levelName, IDictionary<string, object> eventData = null) { Report("level_fail " + levelName, eventData); }

        static void Report(string name, IDictionary<string, object> data)
        {
            if (!debugMode) return;
            var parts = new List<string>();
            if (data != null)
                foreach (var pair in data) parts.Add(pair.Key + "=" + pair.Value);
            Debug.Log("[Analytics] " + name + (parts.Count > 0 ? " {" + string.Join(", ", parts) + "}" : ""));
        }
    }
}
