/*
 * Static wrappers that forward cloud log messages to Unity's Debug.Log, LogWarning and LogError.
 */
using BestHTTP;
using UnityEngine;

public class CloudLog
{
    public CloudLog()
    {

    }

    public static void LogError(object msg) {
        Debug.LogError(msg);
    }

    public static void Log(object msg) {
        Debug.Log(msg);
    }


    public static void LogWarning(object msg) {
        Debug.LogWarning(msg);
    }
}
