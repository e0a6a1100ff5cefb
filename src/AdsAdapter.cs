/*
 * Base ad adapter: subclasses override the virtual hooks that actually show videos, interstitials,
 * banners and gift ads, while this class keeps the ad-free state and the timing gate. The user is
 * ad-free when the stored "RemoveAD" flag is set or when a watch-video grant stored under
 * "RemoveADbyAD" is under 48 hours old. ShowInsertAD(bool, string) checks ad-free status, compares
 * Time.realtimeSinceStartup with LastTime, stamps LastTime and then calls the overridable
 * ShowInsertAD(string). ShowVideo and ShowGiftAd also stamp LastTime, so those ads push back the
 * next interstitial too.
 */
using UnityEngine;
using System;
using UnityEngine.Analytics;

public class AdsAdapter : IAdsAdapter
{
    private bool m_hasRemoveAd;
    public bool hasRemovedAdByWatchvideo = false;
    protected System.Action m_playVideoCallback;

    public bool m_hasPopAdsInGameMode = false;

    private float m_lastCheckCanPlayVideoTime;
    
    private bool m_canPlayVideo;

    private float m_lastCheckGiftADTime;

    private bool m_canPlayGiftAD;

    private float m_lastTime;

    private int m_insertSpace = 5;

    /// <summary>
    /// Init is virtual and called from the base constructor, so a subclass override runs before
    /// that subclass's own constructor body.
    /// </summary>
    public AdsAdapter()
    {
        Init();
    }

    public bool HasBuyRemoveAds
    {
        get
        {
            // Either source makes the user ad-free; the setter only writes m_hasRemoveAd, so it
            // cannot clear an active watch-video grant.
            return m_hasRemoveAd || hasRemovedAdByWatchvideo;
        }
        set
        {
            if (value == true)
            {
                // Storage is written only when LocalUser shows no prior removal, so repeated true
                // sets skip the DB write, the cloud upload and the banner hide, though
                // m_hasRemoveAd is still set below.
                if (LocalUser.Current.RemoveADS == 0)
                {
                    DB.SetInt("RemoveAD", 1);
                    LocalUser.Current.RemoveADS = 1;
                    CloudLoginManager.Instance.UploadUserData();
                    GlobalVars.Ads.HideBanner();
                }
            }
            else
            {
                // Stored state is cleared only when total purchases are under 0.5; a paying user
                // keeps the stored flag even though m_hasRemoveAd becomes false for this session.
                if (LocalUser.Current.RemoveADS > 0 && PaymentManager.PurchaseInTotal < 0.500f)
                {
                    DB.SetInt("RemoveAD", 0);
                    LocalUser.Current.RemoveADS = 0;
                    CloudLoginManager.Instance.UploadUserData();
                }
            }
            m_hasRemoveAd = value;
        }
    }

    public bool HasPopAdsInGameMode
    {
        get { return m_hasPopAdsInGameMode; }
        set { m_hasPopAdsInGameMode = value; }
    }

    public float LastTime
    {
        get { return m_lastTime; }
        set { m_lastTime = value; }
    }

    public bool IsRemoveAdByAds()
    {
        double h = 0;
        if (DB.HasKey("RemoveADbyAD"))
        {
            // The stored value is DateTime ticks of when the grant began; a missing key leaves h
            // at 0, which counts as no grant.
            h = (GlobalVars.TimeNow - new DateTime(DB.GetLong("RemoveADbyAD", GlobalVars.TimeNow.Ticks))).TotalHours;
        }

        // Both ends are excluded: a grant 47.5 hours old returns true, one 48 hours old returns
        // false, and a future timestamp gives a negative h and also returns false. This method
        // sets hasRemovedAdByWatchvideo but never clears it.
        if (h > 0 && h < 48)
        {
            hasRemovedAdByWatchvideo = true;
            return true;
        }
        else
        {
            return false;
        }
    }

    public virtual void Init()
    {
        // Any positive stored value counts as purchased.
        m_hasRemoveAd = DB.GetInt("RemoveAD", 0) > 0;
        IsRemoveAdByAds();
        UnityEngine.Debug.Log("------------ADRemove = " + this.m_hasRemoveAd);

        // Type test on the runtime object: LandeTroAdapter instances get 5, every other adapter
        // gets 60.
        if (this is LandeTroAdapter)
        {
            m_insertSpace = 5;
        }
        else
        {
            m_insertSpace = 60;
        }
    }

    public bool CanPlayVideo(string id = "")
    {
        return DoCanPlayVideo(id);
    }

    public virtual bool DoCanPlayVideo(string id = "")
    {
        return true;
    }

    public virtual void ShowVideo(System.Action callBack, string id = "")
    {
        // Stamping LastTime here makes a video count as a full-screen ad for the interval check in
        // ShowInsertAD.
        LastTime = Time.realtimeSinceStartup;
    }

    public virtual bool IsInsertADReady(string id = "")
    {
        return true;
    }

    public bool ShowInsertAD(bool withInterval=true, string id = "")
    {
        // Reads the global adapter GlobalVars.Ads rather than this instance.
        if(GlobalVars.Ads.HasBuyRemoveAds)
        {
            return false;
        }
        Debug.Log("show ad");
            float now = Time.realtimeSinceStartup;

            bool canShow = false;

            if (!withInterval)
            {
                // With the interval switched off, both adapter types still need more than 10
                // seconds since LastTime.
                if (this is LandeTroAdapter)
                {
                    if (now - LastTime > 10)
                    {
                       
                    
                        canShow = true;
                        Debug.Log("Show InsertAD With 5 sec interval");
                    }
                }
                else
                {
                    if (now - LastTime > 10)
                    {

                        canShow = true;
                        Debug.Log("Show InsertAD With 60 sec interval");
                    }
                }
                
            }
            else
            {
                // A LastTime of 0 means nothing has stamped it yet, so the first interstitial is
                // allowed at once.
                if (LastTime == 0)
                {
                    canShow = true;
                }
                else
                {
                   
                    
                    float inteval = GlobalVars.ShowFullScreenADInterval;
                    if(GameEnviroment.Instance.TestAD)
                    {
                        inteval = 0;
                    }
                    // Example: interval 30 and LastTime 100 s: at 125 s the gap 25 is not over 30,
                    // so it is refused; at 131 s it passes.
                    if (now - LastTime > inteval)
                    {
                        canShow = true;
                    }
                }
            }

            if (canShow)
            {
                // LastTime is stamped before the readiness check, so an attempt that finds no ad
                // ready still restarts the interval.
                LastTime = now;
                UnityEngine.Debug.Log("ShowInsertAD");

                if (IsInsertADReady(id))
                {
                    // Calls the string overload, the subclass hook that displays the ad and
                    // reports success.
                    return ShowInsertAD(id);
                }
                else
                {
                    if(GameEnviroment.Instance.EnableGA)
                        AnalyticsEvent.Custom("Ads:FullScreenAdNotReady", null);

                    return false;
                }


            }
            else
            {
                if(GameEnviroment.Instance.EnableGA)
                    AnalyticsEvent.Custom("Ads:FullScreenAdIntervalFailed", null);

                return false;
            }
    }

    public virtual bool ShowInsertAD(string id = "")
    {
        return true;
    }

    public virtual void ShowBanner(string bannerId = "")
    {

    }

    public virtual void HideBanner()
    {

    }

    public virtual void SetLevel(int level)
    {

    }

    public virtual void SetResumeAdOff(bool b=true)
    {

    }

    #region Gift ad
    /// <summary>
    /// whether the gift ad is available or not.
    /// </summary>
    public bool IsGiftAdAvailable(string id="")
    {
        return DoIsGiftAdAvailable(id);
    }

    /// <summary>
    /// Real check whether the gift ad is available
    /// </summary>
    public virtual bool DoIsGiftAdAvailable(string id="")
    {
        return true;
    }

    public virtual void ShowGiftAd(System.Action callBack, string id="")
    {
        // Gift ads stamp LastTime too, which delays the next interstitial.
        LastTime = Time.realtimeSinceStartup;
    }

    public virtual bool GetNativeAdLoaded()
    {
        return false;
    }

    public virtual void ShowNativeAD()
    {

    }

    public virtual void HideNativeAD()
    {

    }
    #endregion

    public virtual void SDKExit()
    {

    }

    public virtual T GetAdData<T>(string id, T defaultValue, string datakey = "")
    {
        return defaultValue;
    }
    #region methods
    public void OnPause()
    {

    }

    public void OnResume()
    {

    }

    public virtual void SetHomeShowInterstitial(bool b)
    {
    }

    public virtual void PingAD()
    {
        
    }
    #endregion

    public virtual bool IsDownloadAndWatch(string id)
    {
        return false;
    }
    
}
