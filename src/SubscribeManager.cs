/*
 * The VIP subscription (pay item 22). A subscription is recorded in LocalUser (VipStartDay) only
 * when PaymentManager reports a successful purchase or restore (OnSubscribeSuccess). It is valid
 * for 30 days from its start; after that it stays valid only while the store still reports the
 * subscription, which moves the start to the latest renewal. A valid subscriber may claim a daily
 * reward (an hour of free hearts), and on a claimed day gets RewardStageItem before each stage.
 * Non-subscribers are offered the subscription on login, after a store visit without purchase, when
 * out of hearts and after repeated failures: each source at most once a day, as a map pop-up.
 */
public class SubscribeManager
{
    public enum SubscribeFrom
    {
        login,
        store,
        no_heart,
        fail,
        confirm_free_active
    }

    private const int SubscribePayIndex = 22;
    private const int FailsBeforePush = 3;

    public static SubscribeManager Instance { get; private set; }

    public SubscribeFrom subscribeFrom;
    /// <summary>
    /// Set when the reward window follows a new subscription, so it opens with the gift box.
    /// </summary>
    public bool isClickReward;
    /// <summary>
    /// Makes the subscribe button refuse by validity rather than by the recorded subscription.
    /// </summary>
    public bool testModel;
    /// <summary>
    /// Failures since the last win; UIRetry clears it.
    /// </summary>
    public int StageFailNumber;

    private int m_lastFailPushStage;

    public SubscribeManager()
    {
        Instance = this;
        PaymentManager.GetInstance().RegisterSubscriptionCallBack(OnSubscribeSuccess, CancelSubscribe);
    }

    public bool ServerOpenFlag
    {
        get { return ServerFlag.Instance.GetIntFlag("OpenSubscribe", 1) == 1; }
    }

    public PurchasedItem RewardStageItem
    {
        get { return PurchasedItem.ItemPreGame_AddEatColor; }
    }

    public bool HadSubscribe
    {
        get { return LocalUser.Current.VipStartDay != 0; }
    }

    public bool SubscribeValidity()
    {
        int days = LocalUser.Current.GetVipDays();
        if (days >= 0)
            return true;
        if (days == -2 && PaymentManager.GetInstance().IsSubscribe(SubscribePayIndex))
        {
            LocalUser.Current.RestartVIP();
            return LocalUser.Current.GetVipDays() >= 0;
        }
        return false;
    }

    public bool IsRewardItem()
    {
        return SubscribeValidity() && LocalUser.Current.VipGetRewardDay == Today();
    }

    public void OnSubscribeSuccess()
    {
        LocalUser.Current.StartVIP();
        DB.SetInt("KEY_HAD_FREE_SUBSCRIBE", 1);
        isClickReward = true;
        if (LoginState.Instance == null)
            return;
        if (LoginState.Instance.GetPopUpWindow() is UISubscribe)
            LoginState.Instance.ClosePopUpWindow(true, false);
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISubscribeReward>());
    }

    public void CancelSubscribe()
    {
        LocalUser.Current.EndVIP();
    }

    public void SendSubscribeReward()
    {
        if (!SubscribeValidity() || LocalUser.Current.VipGetRewardDay == Today())
            return;
        isClickReward = false;
        MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UISubscribeReward>());
    }

    public void GetSubscribeReward()
    {
        if (!SubscribeValidity() || LocalUser.Current.VipGetRewardDay == Today())
            return;
        LocalUser.Current.VipGetRewardDay = Today();
        DB.SetInt("VipGetRewardDay", LocalUser.Current.VipGetRewardDay);
        LocalUser.Current.VipRewardedDay++;
        DB.SetInt("VipRewardedDay", LocalUser.Current.VipRewardedDay);
        GlobalVars.ResourceSource = "Subscribe";
        GameUserItemManager.Instance.AddItem(PurchasedItem.Item_InfiniteHeart, 1, 1);
    }

    public void PushSubscribeOnLogin()
    {
        Push(SubscribeFrom.login);
    }

    public void PushSubscribeOnStore()
    {
        Push(SubscribeFrom.store);
    }

    public void PushWhenNoHeart()
    {
        Push(SubscribeFrom.no_heart);
    }

    public void PushWhenFail(int stage)
    {
        StageFailNumber++;
        if (StageFailNumber < FailsBeforePush || stage == m_lastFailPushStage)
            return;
        if (Push(SubscribeFrom.fail))
        {
            m_lastFailPushStage = stage;
            StageFailNumber = 0;
        }
    }

    private bool Push(SubscribeFrom from)
    {
        if (!GameEnviroment.Instance.OpenSubscribe || !ServerOpenFlag || HadSubscribe)
            return false;
        string key = "SubscribePushDay_" + from;
        if (DB.GetInt(key, 0) == Today())
            return false;
        DB.SetInt(key, Today());
        subscribeFrom = from;
        return MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UISubscribe>());
    }

    // The day in LocalUser's VIP format (yymmdd).
    private static int Today()
    {
        System.DateTime now = GlobalVars.ServerTime;
        return now.Year % 100 * 10000 + now.Month * 100 + now.Day;
    }
}
