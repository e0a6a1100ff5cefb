// Stand-in for the Kochava tracker: keeps its configuration; events are built and sent nowhere.
namespace Kochava
{
    public enum DebugLogLevel
    {
        none,
        error,
        warn,
        info,
        debug,
        trace
    }

    public enum EventType
    {
        Achievement,
        AdClick,
        AdView,
        LevelComplete,
        Purchase
    }

    public class Event
    {
        public string level;
        public double price;

        public Event(EventType type) { Type = type; }

        public EventType Type { get; private set; }
    }

    public static class Tracker
    {
        public static class Config
        {
            public static DebugLogLevel LogLevel { get; private set; }
            public static string AppGuid { get; private set; }

            public static void SetLogLevel(DebugLogLevel level) { LogLevel = level; }
            public static void SetAppGuid(string appGuid) { AppGuid = appGuid; }
        }

        public static bool Initialized { get; private set; }

        public static void Initialize() { Initialized = true; }

        public static void SendEvent(Event kochavaEvent) { }
    }
}
