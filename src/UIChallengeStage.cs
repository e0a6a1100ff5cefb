/*
 * Between the five stages of a daily challenge. After a won stage the challenge map marks it,
 * pays its gold once a day (more the first time it is ever passed) and walks the road to the next
 * stage; then Next starts that stage in the running game. After the fifth stage, or a lost one,
 * the challenge ends: the result is submitted and the player goes back to the map.
 */
using UnityEngine;

public class UIChallengeStage : UIWindow
{
    private const int StageCount = 5;

    private UIChallengeMap m_map;
    private UIButton m_nextBtn;
    private UIButton m_finishBtn;
    private UIButton m_quitBtn;
    private bool m_won;
    private bool m_shown;

    public override void OnCreate()
    {
        base.OnCreate();
        m_nextBtn = GetChildComponent<UIButton>("NextBtn");
        m_finishBtn = GetChildComponent<UIButton>("FinishBtn");
        m_quitBtn = GetChildComponent<UIButton>("QuitBtn");
        AddChildComponentMouseClick("NextBtn", OnNext);
        AddChildComponentMouseClick("FinishBtn", EndChallenge);
        AddChildComponentMouseClick("QuitBtn", OnBack);
    }

    /// <summary>Reads how the stage just played ended and brings the challenge map up to date.</summary>
    public void Refresh()
    {
        m_won = GameLogic.Singleton.IsStageFinish() && GameLogic.Singleton.GetFailReason() == TGameFailReason.None;
        m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
        m_map.Refresh();
        m_map.RefreshRank();
        m_shown = false;
    }

    public override void OnShow()
    {
        base.OnShow();
        if (m_map == null)
        {
            Refresh();
        }
        if (m_shown)
        {
            // Shown again as a pop-up over it closed: the stage's result is in already.
            return;
        }
        m_shown = true;
        m_map.ShowChallengeStage();
        m_nextBtn.gameObject.SetActive(false);
        m_finishBtn.gameObject.SetActive(!m_won);
        m_quitBtn.gameObject.SetActive(m_won);
        if (!m_won)
        {
            return;
        }

        int level = ChallengeManager.CurrChallengeProgress;
        bool getGold = ChallengeManager.CanGetChallengeRewardLevelToday[level] == 0;
        if (getGold)
        {
            int gold = LocalUser.Current.HasPassedChallenge[level] == 0 ? CapsConfig.ChallengeFirstReward[level] : CapsConfig.ChallengeReward[level];
            ChallengeManager.CanGetChallengeRewardLevelToday[level] = 1;
            DB.SetIntArray("CanGetChallengeRewardLevelToday", ChallengeManager.CanGetChallengeRewardLevelToday);
            GlobalVars.ResourceSource = "Challenge";
            PaymentManager.GetInstance().AddCoins(gold, true);
            HudManager.Instance.SetShowItem(false, false, false, false, false, false, true, false);
            float flyTime = HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_map.GetGoldTrans(level), gold);
            Timer.AddDelayFunc(flyTime + 0.5f, RoadAnimEnd);
        }
        LocalUser.Current.HasPassedChallenge[level] = 1;
        DB.SetIntArray("HasPassedChallenge", LocalUser.Current.HasPassedChallenge);
        ChallengeManager.CurrChallengeProgress++;
        m_map.DisplayFlagAndRoad(level, getGold);
        if (ChallengeManager.CurrChallengeProgress >= StageCount)
        {
            m_quitBtn.gameObject.SetActive(false);
            m_finishBtn.gameObject.SetActive(true);
        }
    }

    /// <summary>The challenge map goes with this window, however the window is left.</summary>
    public override void OnHide()
    {
        base.OnHide();
        if (m_map != null)
        {
            m_map.HideWindow(true);
            m_map = null;
        }
    }

    /// <summary>The road to the next stage is drawn: the next stage can be started.</summary>
    public void RoadAnimEnd()
    {
        if (Visible && m_won && ChallengeManager.CurrChallengeProgress < StageCount)
        {
            m_nextBtn.gameObject.SetActive(true);
        }
    }

    private void OnNext()
    {
        HudManager.Instance.HideAllItem(false);
        GameState.Instance.ClosePopUpWindow(true, false);
        GameLogic.Singleton.ClearGame();
        GlobalVars.CurStageNum = ChallengeManager.GetChallengStage();
        GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum, false);
        GameLogic.Singleton.Init(-1);
        GameLogic.Singleton.PlayStartEffect();
    }

    /// <summary>Leaving before the last stage asks first, and the result is kept.</summary>
    public void OnBack()
    {
        if (!m_won || ChallengeManager.CurrChallengeProgress >= StageCount)
        {
            EndChallenge();
            return;
        }
        GameState.Instance.PopUpQuitGameUI(true);
    }

    private void EndChallenge()
    {
        RankManager.Singleton.QuitChallenge(true);
        GameState.Instance.ClosePopUpWindow(true, false);
        GameState.Instance.PopUpQuitGameUI(false);
    }
}
