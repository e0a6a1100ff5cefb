// Stand-in for the Bugly crash-reporting SDK (BuglyAgent): keeps its settings and reports nothing.
public enum LogSeverity
{
    Log,
    LogDebug,
    LogInfo,
    LogWarning,
    LogAssert,
    LogError,
    LogException
}

public static class BuglyAgent
{
    public static string AppId { get; private set; }
    public static bool DebugMode { get; private set; }
    public static string Channel { get; private set; }
    public static string Version { get; private set; }
    public static LogSeverity AutoReportLogLevel { get; private set; }
    public static bool AutoQuitApplication { get; private set; }
    public static bool ExceptionHandlerEnabled { get; private set; }

    public static void ConfigDebugMode(bool enable) { DebugMode = enable; }

    public static void ConfigDefault(string channel, string version, string user, long delay)
    {
        Channel = channel;
        Version = version;
    }

    public static void ConfigAutoReportLogLevel(LogSeverity level) { AutoReportLogLevel = level; }
    public static void ConfigAutoQuitApplication(bool autoQuit) { AutoQuitApplication = autoQuit; }
    public static void InitWithAppId(string appId) { AppId = appId; }
    public static void EnableExceptionHandler() { ExceptionHandlerEnabled = true; }
}
