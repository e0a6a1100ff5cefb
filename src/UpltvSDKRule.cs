/*
 * Supplies ad-pacing limits for each ad type from a JSON config read through an Android plugin,
 * with fixed fallbacks on other platforms. The static constructor creates the Java class handle
 * once on Android, and Init stores the platform that later calls pass to HasInited. Each getter
 * calls GetValue, which fetches and parses the "global" config again on every call and narrows it
 * to the interstitial or reward-video section before reading one key. A zero result becomes the
 * getter's fallback.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class UpltvSDKRule : SDKRule
{
    /// <summary>
    /// Set by the first exception in GetValue and never cleared, so every later lookup returns
    /// default(T) without calling the plugin.
    /// </summary>
    bool m_errorHappen;

    static AndroidJavaClass m_plugin;

    /// <summary>
    /// Holds whichever section GetValue parsed last, so Dump shows the config for the most recently
    /// queried ad type.
    /// </summary>
    JObject m_config;

    static UpltvSDKRule()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (m_plugin == null)
            {
                m_plugin = new AndroidJavaClass("com.up.ads.UPAdsSdk");
            }
        }
    }

    public UpltvSDKRule()
    {

    }

    public override SDKRule Init(TelviDor.AdPlatform sdk)
    {
        m_sdk = sdk;
        Log(string.Format("创建全局广告加载规则!"));
        return this;

    }

    public override int getOpenStage(TelviDor.AdType adtype)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (MBSingleton<TelviDor>.Instance.HasInited(m_sdk))
            {
                // Zero covers both a failed lookup and a config that sets zero; either way the ad
                // opens from stage 1.
                int minLevel = GetValue<int>("minLevel", adtype);
                if (minLevel==0)
                {
                    return 1;
                }
                return minLevel;
            }
            else
            {
                return 1;
            }           
        }
        return 1;
    }
    public override int getPopMaxcount(TelviDor.AdType adtype)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Unlike the other getters this does not check HasInited; a zero result becomes
            // 999999, which works as no cap.
            int maxTimes = GetValue<int>("maxTimes", adtype);
            if (maxTimes == 0)
            {
                return 999999;
            }
            return maxTimes;
        }
        return 999999;
    }
    public override int getPopSpace(TelviDor.AdType adtype)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (MBSingleton<TelviDor>.Instance.HasInited(m_sdk))
            {
                int cdSeconds = GetValue<int>("cdSeconds", adtype);
                if (cdSeconds == 0)
                {
                    return 0;
                }
                return cdSeconds;
            }
            else 
            {
                return 0;
            }
        }
        return 0;
    }
    public override bool Open(TelviDor.AdType adtype)
    {
        return true;
    }

    T GetValue<T>(string key, TelviDor.AdType adtype)
    {
        if (Application.platform == RuntimePlatform.Android && !m_errorHappen)
        {
            string configStr = string.Empty;

            try
            {
                // The config is fetched again on each call, so the next lookup sees a value
                // changed on the native side.
                AndroidJavaObject aa = m_plugin.CallStatic<AndroidJavaObject>("getAbtConfig", "global");
                configStr = aa.Call<string>("toString");
                m_config = JObject.Parse(configStr);

                // Other ad types read the top-level object, and so does an ad type whose section
                // is missing.
                if (adtype == TelviDor.AdType.Insert)
                {
                    if (m_config.Has("interstitial"))
                    {
                        m_config = JObject.Parse(m_config["interstitial"].ToString());
                    }
                }
                if (adtype == TelviDor.AdType.Video)
                {
                    if (m_config.Has("rewardVideo"))
                    {
                        m_config = JObject.Parse(m_config["rewardVideo"].ToString());
                    }
                }
            }
            catch (Exception )
            {
                m_errorHappen = true;
                return default(T);
            }

            return m_config.Value<T>(key);

        }
        return default(T);
    }
    public override void Dump()
    {
        Log(string.Format("Dump Sub config null:" + (m_config == null)));
        if (m_config != null)
        {
            Log(m_config.ToString());
        }
        base.Dump();
    }
}
