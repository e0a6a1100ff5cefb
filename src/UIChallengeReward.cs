using UnityEngine;

public class UIChallengeReward : UIWindow
{
    private int m_lastLoadedDay = -1;
    private int m_loadingDay = -1;

    private Transform m_myRankItem;
    private Transform m_clipPanel;

    private UIButton m_confirmBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        m_confirmBtn = GetChildComponent<UIButton>("ConfirmBtn");

        AddChildComponentMouseClick("ConfirmBtn", () =>
        {
            m_confirmBtn.isEnabled = false;
            CloudStore.Instance.GetChallengeReward(OnGetRewardSuccess, () => 
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            });
        });

        var item1 = GetChildComponent<Transform>("RankItem1").gameObject;
        for (int i = 2; i <= 20; i++)
        {
            GameObject rankItem = Object.Instantiate(item1);
            rankItem.transform.parent = item1.transform.parent;
            rankItem.transform.localScale = item1.transform.localScale;
            rankItem.transform.localPosition = item1.transform.localPosition;
            rankItem.name = "RankItem" + i;
        }
        m_myRankItem = GetChildComponent<Transform>("RankItemMySelf");
        m_clipPanel = GetChildComponent<Transform>("ClipPanel");
    }

    int goldReward;
    int nextRank;
    int reputationReward;
    int nextGold;
    int nextRaputation;
    void OnGetRewardSuccess()
    {
        if (RankManager.Singleton.CurrChallengeUserCount > 200)
        {
            if (RankManager.Singleton.MyRank <= 20)
            {
                LocalUser.Current.ChangeHardScore(HardScores.Challenge20);
                LocalUser.Current.ChangePayScore(PayScores.Challenger, 0);
            }
            else if (RankManager.Singleton.MyRank <= 100)
            {
                LocalUser.Current.ChangeHardScore(HardScores.Challenge100);
            }
        }
        RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;

        GlobalVars.ResourceSource = "Challenge";
        PaymentManager.GetInstance().AddCoins(goldReward, true);
        PetManager.Singleton.AddPetPoint(reputationReward);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, GetChildComponent<UISprite>("GoldImg"), goldReward);
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, GetChildComponent<UISprite>("ReputationImg"), reputationReward);
        LocalUser.Current.Reputation += reputationReward;
        DB.SetInt("Reputation", LocalUser.Current.Reputation);

        Timer.AddDelayFunc(2.0f, () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        CloudStore.Instance.UploadMonthChallengeData(false);
    }

    public void OnLoadRankFinished()
    {

        double rate = 1.0 - (double)RankManager.Singleton.MyRank / RankManager.Singleton.CurrChallengeUserCount - 0.001;
        if (rate < 0.0)
        {
            rate = 0.0;
        }
        string percentage = rate.ToString("P1");
        if (GetChildComponent<UILabel>("WorldProgress") != null)
        {
            GetChildComponent<UILabel>("WorldProgress").text = string.Format(Localization.Get("UIChallengeWorldProgress"), percentage);
        }

        ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount,
                                            CloudLoginManager.Instance.CurrentUser.ChallengeRank,
                                            out goldReward, out reputationReward, out nextRank, out nextGold, out nextRaputation);
        GetChildComponent<NumberDrawer>("RankGold").SetNumberRapid(goldReward);
        GetChildComponent<NumberDrawer>("RankReputation").SetNumberRapid(reputationReward);

        var list = RankManager.Singleton.GetRankList();
        UIChallengeList.DisplayList(list, m_myRankItem, m_clipPanel);

        GetChildComponent<UILabel>("PlayerCount").text = RankManager.Singleton.CurrChallengeUserCount.ToString();
        WindowHelper.LoadingData(this, false, null);
        m_lastLoadedDay = m_loadingDay;
    }
    
    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UIButton>("ConfirmBtn").isEnabled = true;
        GetChildComponent<UILabel>("TimeTxt").text = string.Format(Localization.Get("UIChallengeDay"), CloudLoginManager.Instance.CurrentUser.ChallengeDay.Replace("_", "."));
        try
        {
            m_loadingDay = System.Convert.ToDateTime(CloudLoginManager.Instance.CurrentUser.ChallengeDay.Replace("_","-")).DayOfYear;
        }
        catch
        {
            CloudLoginManager.Instance.CurrentUser.ChallengeRank = 0;
            CloudLoginManager.Instance.CurrentUser.ChallengeReputation = 0;
            CloudLoginManager.Instance.CurrentUser.ChallengeLevel = -1;
            CloudLoginManager.Instance.CurrentUser.ChallengeScore = 0;
            CloudLoginManager.Instance.CurrentUser.ChallengeDay = TypeExtend.ToChallengeDay(GlobalVars.ServerTime);
            Timer.AddDelayFunc(2, () =>
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            });

            return;
        }

        //如果Day不相等则重新获取数据
        if (m_lastLoadedDay != m_loadingDay)
        {
            WindowHelper.LoadingData(this, true, () =>
            {
                UIMessageBox.Show(Localization.Get("UIChallengeRewardErr2"), true, () =>
                {
                    BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                }, "通知");
            });

            RankManager.Singleton.InitChallengeData(OnLoadRankFinished, false);
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        int readOnlyRank = RankManager.Singleton.MyRank;
        if (RankManager.Singleton.MyRank > 20)
            readOnlyRank = 16;

        float y = 185 - (readOnlyRank - 1) * 52;
        float dest = y + m_clipPanel.localPosition.y;
        float destClip = dest;
        if (dest > 190)
        {
            destClip = 190;
        }
        if (dest < -179)
        {
            destClip = -179;
        }
        UI_Extensions.LocalPositionY(m_myRankItem, destClip);
    }
}
