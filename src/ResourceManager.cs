/*
 * Reads the game's text configs: a file of the config downloaded from the server
 * (CloudLoginManager.GetConfigString) wins over the one shipped as Resources/Config/<name>
 * (.txt, .json or .bytes). A missing file reads as string.Empty. Reads queued with LoadTextFileAsync
 * run on the next Update, which BaseApplication calls every fixed frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceManager
{
    private static ResourceManager s_singleton;

    private readonly Queue<Action> m_pendingReads = new Queue<Action>();

    public static ResourceManager Singleton
    {
        get
        {
            if (s_singleton == null)
                s_singleton = new ResourceManager();
            return s_singleton;
        }
    }

    public string LoadTextFile(string name)
    {
        string text;
        if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.GetConfigString(name, out text) && !string.IsNullOrEmpty(text))
            return text;
        TextAsset asset = Resources.Load("Config/" + name) as TextAsset;
        return asset != null ? asset.text : string.Empty;
    }

    public void LoadTextFileAsync(string name, Action<string> callback)
    {
        m_pendingReads.Enqueue(() => callback(LoadTextFile(name)));
    }

    public void Update()
    {
        while (m_pendingReads.Count > 0)
            m_pendingReads.Dequeue()();
    }
}
