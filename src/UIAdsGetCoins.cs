/*
 * Offers free coins for watching a rewarded video from the store. OnCreate resolves the video
 * placement id once, and OnShow reads the coin amount for that id into the message. The video
 * button goes through UIADVideoTip, which calls ADVideo on accept. ADVideo starts the video, and
 * OnCompleteADV grants the coins when it completes.
 */
#region 命名空间

using UnityEngine;
using UnityEngine.Analytics;
#endregion  


/// <summary>  
/// 视屏购买法币窗口
/// </summary>  
public class UIAdsGetCoins : UIWindow
{
    #region 变量类


    #endregion

    #region 属性变量
    /// <summary>
    /// Static, so other code can read when the last reward video started; ADVideo sets it from the
    /// time since start-up.
    /// </summary>
    public static float m_lastRewardVideoTime = 0.0f;
    public static string videoid;
    #endregion


    #region 私有变量
    private UILabel m_msgLbl;
    private int goldNum;
    #endregion

    #region 构造函数
    public UIAdsGetCoins()
    {
    }
    #endregion

    #region 生命周期

    public override void OnCreate()
    {
        base.OnCreate();
        m_msgLbl = GetChildComponent<UILabel>("MessageLabel");
        AddChildComponentMouseClick("VideoBtn",delegate
        {
            UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>().ShowADTip(ADVideo);
        });
        AddChildComponentMouseClick("CloseBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
        videoid = GameEnviroment.Instance.GetAdsId(PlacementID.freeShop);
    }

    #endregion

    #region 公开方法

    public override void OnShow()
    {
        base.OnShow();
        // Read on each show, so the amount shown follows the current ad data; OnCompleteADV grants
        // this same value.
        goldNum = GlobalVars.Ads.GetAdData<int>(videoid, GameEnviroment.Instance.AdsCoins, "number");
        m_msgLbl.text = string.Format(Localization.Get("CloseStoreWatchVideo"), goldNum);
    }

    #endregion

    #region 私有方法

    private void ADVideo()
    {
        GlobalVars.ResourceSource = "WatchVideo";
        m_lastRewardVideoTime = Timer.GetSysTimeSinceStartUp();
        GlobalVars.Ads.ShowVideo(OnCompleteADV, videoid);
    }

    private void OnCompleteADV()
    {
        // Closes the top pop-up, credits goldNum coins and queues them for the new-item display.
        // It then logs the reward and shows the queued items.
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        PaymentManager.GetInstance().AddCoins(goldNum);
        UINewItem.AppendGold(goldNum);

        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("Ads:GetCoinsAfterUIStoreRewarded", null);
        }

        TDGAVirtualCurrency.OnReward(goldNum, "Ads");
        UINewItem.ShowItems(null);
    }

    #endregion

}
