/*
 * Works out whether the player is treated as a GDPR user and passes consent settings to an Android
 * plugin. On Android, CheckUserIsEuropn first binds the plugin class and the current activity. It
 * then either trusts a stored flag or asks a public service for the device's public IP address,
 * and looks that address up with a second service to get a country code. A code found in
 * m_unionCountrys sets isEuropn and stores the flag. SetGDPR and ShowGDPR_Setting do nothing until
 * CheckUserIsEuropn has bound the plugin on Android.
 */
using BestHTTP;

using Newtonsoft.Json.Linq;

using System.Collections.Generic;

using UnityEngine;

public class GDPRManager
{
    private static AndroidJavaClass m_plugin;
    private static AndroidJavaClass m_unityPlayer;
    private static AndroidJavaObject m_activity;

    /// <summary>
    /// Only ever set to true here. It stays false until the stored flag is read or both
    /// asynchronous lookups finish, so code reading it straight after CheckUserIsEuropn may still
    /// see false.
    /// </summary>
    public static bool isEuropn;

    public static void CheckUserIsEuropn()
    {
        if (Application.platform == RuntimePlatform.Android && m_plugin == null)
        {
            m_plugin = new AndroidJavaClass("com.landetro.gdpr.GdprManager");
            m_unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            m_activity = m_unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        }

        // Only the value 1 is ever written, so once a player has been detected the network lookup
        // never runs again.
        if (DB.GetInt("GDPRUser") == 1)
        {
            isEuropn = true;
        }
        else
        {
            HTTPManager.SendRequest("https://api.ipify.org", (req, resp) =>
            {
                if (resp != null && resp.IsSuccess)
                {
                    string ipaddress = resp.DataAsText;
                    // The second request is nested so it starts only after the IP text is known. A
                    // failure of either request leaves isEuropn and the stored flag unchanged.
                    HTTPManager.SendRequest("http://ip.taobao.com/service/getIpInfo.php?ip=" + ipaddress, (req1, resp1) =>
                    {
                        if (resp1 != null && resp1.IsSuccess)
                        {
                            var json = JObject.Parse(resp1.DataAsText);
                            if (json != null && json.Has("data"))
                            {
                                string country_id = json["data"]["country_id"].ToString();
                                // The country code is compared as plain text, so "FR" sets the
                                // flag while any code not in the list leaves it false and stores
                                // nothing.
                                if (m_unionCountrys.Contains(country_id))
                                {
                                    DB.SetInt("GDPRUser", 1);
                                    isEuropn = true;
                                }
                            }
                        }
                    });

                }
            });
        }
    }

    public static void SetGDPR(bool isgdpr)
    {
        if (m_plugin != null)
        {
            m_plugin.CallStatic("SetOpenGDPR", new object[] { m_activity, isgdpr });
        }
    }

    public static void ShowGDPR_Setting(string gdprurl = "http://gdpr.landetro.net/cmp/build/index.html")
    {
        if (m_plugin != null)
        {
            m_plugin.CallStatic("SetOpenGDPR", new object[] { m_activity, gdprurl });
        }
    }

    private static List<string> m_unionCountrys = new List<string>
    {
        "AT","BE","BG","CY","HR","CZ","DK","EE","FI","FR","DE","GR","HU","IE","IT","LV","LT","LU","MT","NL","PL","PT","RO","SK","SI","ES","SE","GB"
    };
}
