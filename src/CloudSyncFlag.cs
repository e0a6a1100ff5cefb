using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Tags a field / property with attribute so it can be included in saving / cloud sync
/// </summary>
public class CloudSyncFlag : Attribute
{
    public string CloudKey { get; set; }

    public CloudSyncMode UploadMode { get; set; }

    public CloudSyncMode DownloadMode { get; set; }

    public FieldInfo Property { get; set; }
}
