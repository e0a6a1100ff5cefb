/*
 * The banner over the board. Mode picks what the next show tells: the level's goals at its start
 * (score to reach, moves, and what to collect), that the level is lost, or that the board is being
 * reshuffled. Each board pops in through its ShowSimpleUIEffect.
 */
using UnityEngine;

public class UIStageTarget : UIWindow
{
    public enum TargetMode
    {
        StageTarget,
        GameFailed,
        AutoResort
    }

    public TargetMode Mode = TargetMode.StageTarget;

    private Transform m_targetBoard;
    private Transform m_failedBoard;
    private Transform m_resortBoard;
    private UILabel m_scoreLabel;
    private UILabel m_stepLabel;
    private UISprite[] m_collects = new UISprite[4];
    private UILabel[] m_collectNums = new UILabel[4];

    public override void OnCreate()
    {
        base.OnCreate();
        m_targetBoard = GetChildComponent<Transform>("TargetBoard");
        m_failedBoard = GetChildComponent<Transform>("FailedBoard");
        m_resortBoard = GetChildComponent<Transform>("ResortBoard");
        m_scoreLabel = GetChildComponent<UILabel>("TargetScore");
        m_stepLabel = GetChildComponent<UILabel>("TargetStep");
        for (int i = 0; i < 4; i++)
        {
            m_collects[i] = GetChildComponent<UISprite>("Collect" + (i + 1));
            m_collectNums[i] = GetChildComponent<UILabel>("Collect" + (i + 1) + "Num");
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        m_targetBoard.gameObject.SetActive(Mode == TargetMode.StageTarget);
        m_failedBoard.gameObject.SetActive(Mode == TargetMode.GameFailed);
        m_resortBoard.gameObject.SetActive(Mode == TargetMode.AutoResort);
        if (Mode != TargetMode.StageTarget || GlobalVars.CurStageData == null)
        {
            return;
        }
        StageData stage = GlobalVars.CurStageData;
        m_scoreLabel.text = stage.StarScore[0].ToString();
        m_stepLabel.text = stage.StepLimit.ToString();
        for (int i = 0; i < 4; i++)
        {
            bool collect = i < stage.CollectCount.Length && stage.CollectCount[i] > 0;
            m_collects[i].gameObject.SetActive(collect);
            if (collect)
            {
                m_collects[i].spriteName = GameUitil.CollectColorToIcon(stage.CollectColors[i]);
                m_collectNums[i].text = stage.CollectCount[i].ToString();
            }
        }
    }
}
