using UnityEngine;

public class UIChallengeNotice : UIWindow
{
    UILabel m_rewardType;
    UILabel m_reward;

    UISprite m_goldChinese;
    UISprite m_goldEnglise;
    Transform[] m_ranks = new Transform[3];
    public UIWindow BackWindow { get; set; }

    public override void OnCreate()
    {
        base.OnCreate();

        m_rewardType = GetChildComponent<UILabel>("RewardType");
        m_reward = GetChildComponent<UILabel>("RewardTxt");
        m_goldChinese = GetChildComponent<UISprite>("GoldChinese");
        m_goldEnglise = GetChildComponent<UISprite>("GoldEnglise");
        AddChildComponentMouseClick("OKBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
            LoginState.Instance.PopChallengeListUI();
      
            GlobalVars.InvokeStarterStep(StarterStep.ClickNoticeBtn);
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
        m_ranks[0] = GetChildComponent<Transform>("Rank1");
        for (int i = 0; i < 3; i++)
        {
            if (i != 0)
            {
                var tag = GetChildComponent<Transform>("RankTag" + (i + 1));
                var rank = Object.Instantiate(m_ranks[0].gameObject);
                rank.transform.parent = tag.transform.parent;
                rank.transform.localPosition = tag.transform.localPosition;
                rank.transform.localScale = Vector3.one;
                m_ranks[i] = rank.transform;
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        if (BackWindow != null)
        {
            LoginState.Instance.PopUpWindow(BackWindow);
        }
        BackWindow = null;
    }

    public override void OnShow()
    {
        base.OnShow();
        GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeNotice);

        RefreshRankReward();
        if (LocalUser.Current.HasPassedChallenge[0] == 1)
            SetReward();
        else
            SetFirstPassReward();
        if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
        {
            m_goldChinese.gameObject.SetActive(true);
            m_goldEnglise.gameObject.SetActive(false);
        }
        else
        {
            m_goldChinese.gameObject.SetActive(false);
            m_goldEnglise.gameObject.SetActive(true);
        }
    }

    private void RefreshRankReward()
    {
        for (int i = 0; i < 3; i++)
        {
            UILabel rewardLabel = UI_Extensions.FindChild<UILabel>(m_ranks[i], "RankRewardTxt");
            rewardLabel.text = "x" + CapsConfig.ChallengeReputation[i];
        }
    }

    private void SetFirstPassReward()
    {
        m_rewardType.text = "首次通关奖励";
        int rewardGold = 0;
        for (int i = 0; i < CapsConfig.ChallengeFirstReward.Length; i++)
        {
            rewardGold += CapsConfig.ChallengeFirstReward[i];
        }
        m_reward.text = "完成并领取" + "        " + "[E99B0A]" + rewardGold + "[-]";
    }

    private void SetReward()
    {
        m_rewardType.text = "完成奖励";
        int rewardGold = 0;
        for (int i = 0; i < CapsConfig.ChallengeReward.Length; i++)
        {
            rewardGold += CapsConfig.ChallengeReward[i];
        }
        m_reward.text = "完成并领取" + "        " + "[E99B0A]" + rewardGold + "[-]";
    }

}
