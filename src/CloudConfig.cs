/*
 * Wraps a string-to-string map that starts empty; only this class can replace it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudConfig
{
    public CloudConfig()
    {
        LocalMap = new Dictionary<string, string>();
    }

    public Dictionary<string, string> LocalMap { get; private set; }
}
