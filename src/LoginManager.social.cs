/*
 * Two social-data import entry points, one of which also takes a platform number.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CloudSocialLoginManager
{
    public static void ImportSocialDatas(System.Action callback = null)
    {
    }

    public static void ImportSocialDatas(System.Action callback, int platform)
    {
    }
}
