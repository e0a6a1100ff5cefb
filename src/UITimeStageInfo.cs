/*
 * Shows a popup that pages through the three target stages' rewards and marks each stage as
 * collected or not, with the event countdown kept up to date. RefreshRewards must be called with a
 * stage number first. It sets m_currentIndex, which the left and right buttons then move within
 * 0..2, re-rendering the page each time.
 */
using System;
using UnityEngine;

public class UITimeStageInfo : UIWindow
{
    UnityEngine.Transform[] m_rewardItems = new UnityEngine.Transform[4];
    UILabel m_timelbl;
    UILabel m_msg;
    UIButton m_playBtn;
    UIButton m_leftBtn;
    UIButton m_rightBtn;
    UIButton m_collectedBtn;
    /// <summary>
    /// Stays -1 until RefreshRewards runs, and the paging handlers do nothing before then.
    /// </summary>
    int m_currentIndex = -1;
    public override void OnCreate()
    {
        base.OnCreate();
        for (int m = 0; m < 4; m++)
        {
            m_rewardItems[m] = GetChildComponent<UnityEngine.Transform>("Reward" + (m + 1));
        }
        m_timelbl = GetChildComponent<UILabel>("Time");
        m_playBtn = GetChildComponent<UIButton>("PlayBtn");
        m_collectedBtn = GetChildComponent<UIButton>("CollectedBtn");
        m_leftBtn = GetChildComponent<UIButton>("LeftBtn");
        m_rightBtn = GetChildComponent<UIButton>("RightBtn");
        m_msg = GetChildComponent<UILabel>("RewardInfo");
        AddButtonClick("PlayBtn", OnPlay);
        AddButtonClick("LeftBtn", OnLast);
        AddButtonClick("RightBtn", OnNext);
        AddButtonClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }

    void OnPlay()
    {
        LoginState.Instance.ClosePopUpWindow(true, false);
    }

    void OnNext()
    {
        if (m_currentIndex != -1)
        {
            // Stops at index 2, the last of the three target stages; RefreshRewards also disables
            // the right button there.
            if (m_currentIndex < 2)
            {
                m_currentIndex++;
                RefreshRewards(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
            }
        }
    }

    void OnLast()
    {
        if (m_currentIndex != -1)
        {
            if (m_currentIndex > 0)
            {
                m_currentIndex--;
                RefreshRewards(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
            }
        }
    }
    public override void OnShow()
    {
        base.OnShow();
    }

    public void RefreshRewards(int stageNum)
    {
        // Finds the page by the stage number, not by position, then sets the arrows: index 0
        // disables left and index 2 disables right.
        m_currentIndex = TimeStageManager.Instance.TargetStages.FindIndex((p) => { return p.Stage == stageNum; });
        m_rightBtn.isEnabled = m_currentIndex < 2;
        m_leftBtn.isEnabled = m_currentIndex > 0;
        TimeStageManager.TimeStage stage = TimeStageManager.Instance.TargetStages[m_currentIndex];
        UnityEngine.Transform rewards = GetChildComponent<UnityEngine.Transform>("RewardBoards");
        // Uses the same centring offsets as the main window: 4 rewards give -125, 3 give -80, 2
        // give -40, and fewer give 0.
        if (stage.Rewards.Items.Count == 4)
        {
            UI_Extensions.LocalPositionX(rewards, -125f);
        }
        else if (stage.Rewards.Items.Count == 3)
        {
            UI_Extensions.LocalPositionX(rewards, -80f);
        }
        else if (stage.Rewards.Items.Count == 2)
        {
            UI_Extensions.LocalPositionX(rewards, -40f);
        }
        else
        {
            UI_Extensions.LocalPositionX(rewards, 0);
        }
        // Stages up to RewardIndex count as collected. For example, RewardIndex 0 marks only the
        // first page as collected; -1 marks none.
        bool collected = m_currentIndex <= TimeStageManager.Instance.RewardIndex;
        for (int i = 0; i < 4; i++)
        {
            if (i < stage.Rewards.Items.Count)
            {
                m_rewardItems[i].gameObject.SetActive(true);
                UIMission.RefreshReward(m_rewardItems[i], stage.Rewards.Items[i]);
                // Collected rewards hide their count and show the State marker instead;
                // uncollected ones do the reverse.
                if (collected)
                {
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "CountLabel").gameObject.SetActive(false);
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "State").gameObject.SetActive(true);
                }
                else
                {
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "CountLabel").gameObject.SetActive(true);
                    UIToolkits.FindComponent<UnityEngine.Transform>(m_rewardItems[i], "State").gameObject.SetActive(false);
                }
            }
            else
            {
                m_rewardItems[i].gameObject.SetActive(false);
            }
        }
        m_msg.text = string.Format("成功挑战第 {0} 关来领取奖励", stage.Stage);
        m_msg.gameObject.SetActive(!collected);
        m_collectedBtn.gameObject.SetActive(collected);
        // The collected button is only an indicator and is always disabled, so it cannot be
        // pressed.
        m_collectedBtn.isEnabled = false;
        m_playBtn.gameObject.SetActive(!collected);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The popup refreshes the countdown on every update with no gate, unlike the main window's
        // m_openCountDown flag.
        bool canRes;
        long ts;
        string str = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, TimeStageManager.Instance.EndTime, out ts, out canRes);
        m_timelbl.text = str;
    }
}
