/*
 * A static Init sets every reporting option from GameEnviroment.Instance values first, and only
 * then registers with the app ID and turns on exception capture.
 */
using UnityEngine;

public class BuglyInitor
{
    public static void Init()
    {
        BuglyAgent.ConfigDebugMode(true);
        BuglyAgent.ConfigDefault(GameEnviroment.Instance.ChannelName, GameEnviroment.Instance.VersionString, null, 0);
        BuglyAgent.ConfigAutoReportLogLevel(LogSeverity.LogError);
        BuglyAgent.ConfigAutoQuitApplication(false);
        BuglyAgent.InitWithAppId(GameEnviroment.Instance.BuglyAppId);
        BuglyAgent.EnableExceptionHandler();
    }
}
