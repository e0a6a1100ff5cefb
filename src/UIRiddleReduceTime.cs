/*
 * Runs the pop-up that shortens the current riddle chest's countdown or opens the chest at once.
 * OnCreate wires the three buttons and caches the ad placement id, and OnShow fills the gold cost
 * labels each time the window opens. OnUpdate re-reads the remaining time from RiddleManager every
 * frame, so the display follows any reduction without extra bookkeeping. A gold spend or a
 * finished video ad changes RiddleManager's state, and then the window closes and the riddle
 * windows are refreshed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIRiddleReduceTime : UIWindow
{
    private UIButton m_watchVideoBtn;
    public static string videoId = string.Empty;
    private List<CloudFriendData> m_listFriendData;
    private int m_cdtime;

    private TimeNumber m_timeCountDown;
    private DateTime m_end;
    private List<GameObject> m_frientHead = new List<GameObject>();    

    public override void OnCreate()
    {
        m_watchVideoBtn = GetChildComponent<UIButton>("WatchVideoBtn");

        AddChildComponentMouseClick("CloseBtn", OnClose);
        AddChildComponentMouseClick("OpenImmediateBtn", OnOpenImmediate);
        AddChildComponentMouseClick("WatchVideoBtn", OnAskFriendHelp);

        m_timeCountDown = GetChildComponent<TimeNumber>("OpenBoxTimeTxt");
        // Read once at creation and kept in a static field, so every instance shares the last id
        // fetched.
        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.cdReduce);
    }
    public override void OnShow()
    {
        base.OnShow();

        // The amount handed to ReduceTime after each completed ad; the intro label below shows the
        // same figure.
        m_cdtime = 12;

        m_end = DateTime.Now.AddSeconds(RiddleManager.Singleton.GetCountDownLeftTime());

        m_listFriendData = RiddleManager.Singleton.GetHelpedFriends();
        
        int helpedCount = RiddleManager.Singleton.GetHelpFriendCount();

        int immediateGold = RiddleManager.Singleton.GetImmediateOpenGold();
        GetChildComponent<UILabel>("UnlockGoldTxt").text = immediateGold.ToString();
        GetChildComponent<UILabel>("UnlockGoldHintTxt").text = string.Format("花费 {0} 金币开启宝藏", immediateGold);

        GetChildComponent<UILabel>("IntroText0").text = "观看广告来缩短12小时等待时间";

        RiddleRuleData currentRuleData = RiddleManager.Singleton.GetCurrentRuleData();
        m_watchVideoBtn.isEnabled = true;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Reads the remaining seconds from the manager each frame instead of from m_end, so the
        // timer also reflects changes made elsewhere.
        m_timeCountDown.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime());
    }
    public override void OnHide()
    {
        base.OnHide();

        // Destroys the spawned head objects and empties the list, so the next show starts with no
        // heads.
        for (int i = 0; i < m_frientHead.Count; ++i)
        {
            GameObject.Destroy(m_frientHead[i]);
        }
        m_frientHead.Clear();
    }

    void OnClose()
    {
        LoginState.Instance.ClosePopUpWindow();
    }

    void OnOpenImmediate()
    {
        int openCost = RiddleManager.Singleton.GetImmediateOpenGold();
        // Set before the coins are spent, so it is already in place during ConsumeCoins.
        GlobalVars.ResourceSource = "PreRiddle";

        if (PaymentManager.GetInstance().ConsumeCoins(openCost))
        {
            // Flat slot for this chest: four slots per stage plus the reward progress. For
            // example, stage 3 with progress 2 gives 2*4+2 = 10. The OpenBoxUseGold list must hold
            // that many entries, or the += throws.
            int opendIndex = (RiddleManager.Singleton.CurStageNum - 1) * 4;
            opendIndex += RiddleManager.Singleton.GetCurrentRewardProgress();

            List<int> openBoxUseGold = new List<int>();

            openBoxUseGold = LocalUser.Current.GameStatistics.OpenBoxUseGold;
            openBoxUseGold[opendIndex] += openCost;

            /// TDGA，砸开补偿宝箱计数
            TDGAItem.OnPurchase(PurchasedItem.Item_OpenRiddle.ToString(), 1, openCost);
            // The reward is granted before the pop-up closes, so the refreshed UIRiddle and
            // UIRiddleBottom already see the opened chest.
            RiddleManager.Singleton.ImmediateGetReward();
            LoginState.Instance.ClosePopUpWindow();
            UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
            UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().Refresh();
            m_end = DateTime.Now.AddSeconds(RiddleManager.Singleton.GetCountDownLeftTime());
        }
        else
        {
            // A failed spend leaves the chest untouched and opens the store on its coin tab.
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
        }
    }
    void OnAskFriendHelp()
    {
        // The callback acts only on a finished video. The window closes only when the countdown
        // reaches zero; otherwise it stays open and OnUpdate shows the shorter time.
        SdkManager.Instance.PlayVideoAd((bool completed) =>
        {
            if (completed)
            {
                RiddleManager.Singleton.ReduceTime(m_cdtime);
                m_end = DateTime.Now.AddSeconds(RiddleManager.Singleton.GetCountDownLeftTime());
                if (RiddleManager.Singleton.GetCountDownLeftTime() == 0)
                {
                    LoginState.Instance.ClosePopUpWindow();
                    UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
                }
            }
        });
    }

    /// <summary>
    /// Fills one head slot; index must be below m_frientHead.Count. Slots past the helper list show
    /// a placeholder head, a blank name and no mark. The Selected mark shows only for friends in
    /// the current stage's received-help set.
    /// </summary>
    void RefreshHead(int index)  
    {
        HashSet<string> recievedHelp = RiddleManager.Singleton.GetRecievedHelpFriends(RiddleManager.Singleton.CurStageNum);
        UILabel label = UIToolkits.FindComponent<UILabel>(m_frientHead[index].transform, "NameLabel");
        SocialHeadTexture heand = UIToolkits.FindComponent<SocialHeadTexture>(m_frientHead[index].transform, "SocialHead");
        Transform selected = UIToolkits.FindComponent<Transform>(m_frientHead[index].transform, "Selected");

        m_frientHead[index].gameObject.SetActive(true);
        if (index < m_listFriendData.Count)
        {
            heand.TryDisplayHead(m_listFriendData[index].HeadUrl);
            label.text = m_listFriendData[index].DisplayName;
            selected.gameObject.SetActive(recievedHelp.Contains(m_listFriendData[index].FriendUserId));
        }
        else
        {
            heand.BeforeLoadingImg.spriteName = "Headunset";
            heand.LoadingImg.gameObject.SetActive(false);
            label.text = string.Empty;
            selected.gameObject.SetActive(false);
        }
    }
}
