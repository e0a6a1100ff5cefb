using System;
using System.Collections.Generic;
#if UNITY_PS3
#endif
using UnityEngine;
#if UNITY_IPHONE
#endif
#if (UNITY_ANDROID && !UNITY_EDITOR)
#endif

public class LandeTroAdapter : AdsAdapter
{
    float m_lastLoadAdsTime = 0;
    System.Random m_seed = new System.Random();

    List<string> m_downloadAndWatchs = new List<string>();
    List<string> m_notDownloadAndWatchs = new List<string>();

    public LandeTroAdapter()
    {
    }
    public override void Init()
    {
        base.Init();
        foreach (var item in GameEnviroment.Instance.AdsPlatform)
        {
            MBSingleton<TelviDor>.Instance.SetAppId(item.platform, item.appId, item.appKey, item.openRule);
            MBSingleton<TelviDor>.Instance.SetAdvertisementId(item.platform, TelviDor.AdType.Insert, item.insertIds, item.openRule);
            MBSingleton<TelviDor>.Instance.SetAdvertisementId(item.platform, TelviDor.AdType.Video, item.videoIds, item.openRule);
            MBSingleton<TelviDor>.Instance.SetAdvertisementId(item.platform, TelviDor.AdType.Native, item.naviteIds, item.openRule);
            MBSingleton<TelviDor>.Instance.SetAdvertisementId(item.platform, TelviDor.AdType.Banner, item.bannerIds, item.openRule);
        }

        MBSingleton<TelviDor>.Instance.Init();
        MBSingleton<TelviDor>.Instance.OnClick += Instance_OnClick;
        MBSingleton<TelviDor>.Instance.OnCancel += Instance_OnCancel;
    }

    void Instance_OnCancel(TelviDor.AdPlatform sdk, TelviDor.AdType adtype, string id)
    {
        switch (adtype)
        {
            case TelviDor.AdType.Video:
                GlobalVars.Ads.LastTime = Time.realtimeSinceStartup;
                break;
            case TelviDor.AdType.Insert:
                GlobalVars.Ads.LastTime = Time.realtimeSinceStartup;
                break;
        }
    }

    void Instance_OnClick(TelviDor.AdPlatform sdk, TelviDor.AdType adtype, string id)
    {
    }

    public override void ShowVideo(Action callBack, string videoid = "")
    {
        base.ShowVideo(callBack);
        MBSingleton<TelviDor>.Instance.ShowVideoAd(videoid, callBack, IsDownloadAndWatch(videoid));
    }

    public override bool GetNativeAdLoaded()
    {
        return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Native, TelviDor.AdState.Loaded);
    }

    public override void ShowBanner(string bannerId = "")
    {
        base.ShowBanner(bannerId);
        MBSingleton<TelviDor>.Instance.ShowBannerAd(bannerId);
    }

    public override bool ShowInsertAD(string id = "")
    {
        base.ShowInsertAD(id);
        MBSingleton<TelviDor>.Instance.ShowInterstitialAd(id);
        return true;
    }

    public override void HideBanner()
    {
        base.HideBanner();
        if (!GameEnviroment.Instance.HoldingBannerInGame)
            MBSingleton<TelviDor>.Instance.HideBannerAd();
    }

    public override void HideNativeAD()
    {
        base.HideNativeAD();
        MBSingleton<TelviDor>.Instance.HideNativeAd();
    }

    public override void ShowNativeAD()
    {
        base.ShowNativeAD();
        MBSingleton<TelviDor>.Instance.ShowNativeAd();
    }
    public override void ShowGiftAd(Action callBack, string videoId = "")
    {
        base.ShowGiftAd(callBack, videoId);
        MBSingleton<TelviDor>.Instance.ShowVideoAd(videoId, callBack, IsDownloadAndWatch(videoId));
    }
    public override void SDKExit()
    {
        base.SDKExit();
    }
    public override bool IsInsertADReady(string id = "")
    {
        return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Insert, TelviDor.AdState.Loaded, id);
    }
    public override bool DoIsGiftAdAvailable(string id = "")
    {
        return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Video, TelviDor.AdState.Loaded, id);
    }
    public override bool DoCanPlayVideo(string id = "")
    {
        return MBSingleton<TelviDor>.Instance.FindState(TelviDor.AdType.Video, TelviDor.AdState.Loaded, id);
    }

    public bool TestAD(TelviDor.AdPlatform sdk, TelviDor.AdType adtype)
    {
        return MBSingleton<TelviDor>.Instance.TestAD(sdk, adtype);
    }

    public override T GetAdData<T>(string id, T defaultValue, string datakey = "")
    {
        AdsRule rule = MBSingleton<TelviDor>.Instance.GetAdsRule(id);
        if (rule == null)
        {
            return defaultValue;
        }

        T ret = rule.GetData<T>(datakey);
        if (ret == null)
        {
            return defaultValue;
        }
        if (ret.Equals(default(T)))
        {
            return defaultValue;
        }
        return ret;
    }
    public override void PingAD()
    {
        if (GameEnviroment.Instance.AdsPlatform != null && GameEnviroment.Instance.AdsPlatform.Count > 0)
        {
            foreach (var item in GameEnviroment.Instance.AdsPlatform)
            {
                foreach (var adid in item.insertIds)
                {
                    var aa = MBSingleton<TelviDor>.Instance.GetAdsRule(adid);
                    if (aa != null)
                    {
                        Debug.Log("Ping InsertAd:" + adid + " " + aa.ConditionMatch());
                    }
                }

                foreach (var adid in item.videoIds)
                {
                    var aa = MBSingleton<TelviDor>.Instance.GetAdsRule(adid);
                    if (aa != null)
                    {
                        Debug.Log("Ping VideoAd:" + adid + " " + aa.ConditionMatch());
                    }
                }
            }
        }
        
    }

    public override bool IsDownloadAndWatch(string id)
    {
        if (string.IsNullOrEmpty(id))
            return false;

        try
        {
            if (GameEnviroment.Instance.AdsPlatform[0].downloadAndWatchids.Contains(id))
            {
                if (GlobalVars.UserCode < ServerFlag.Instance.GetIntFlag("WatchDownUserRate"))
                {
                    if (m_downloadAndWatchs.Contains(id))
                    {
                        return true;
                    }
                    if (m_notDownloadAndWatchs.Contains(id))
                    {
                        return false;
                    }

                    if (m_seed.Next(0, 100) < ServerFlag.Instance.GetIntFlag("WatchDownRate"))
                    {
                        m_downloadAndWatchs.Add(id);
                        return true;
                    }
                    
                    m_notDownloadAndWatchs.Add(id);
                    return false;
                }

                return false;
            }
            else
            {
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }
}
