/*
 * The top bar of a normal or riddle level (UIGameChallengeHead is its challenge-mode sibling):
 * moves left, the score with its progress bar and the three star marks of the level's star scores,
 * the things still to collect, the collect bottle that swings when something lands in it, the
 * video button that gives a pre-game booster, and the extra-move button of the add-one-step offer.
 */
using System;
using UnityEngine;

public class UIGameHead : UIWindow
{
    public int[] m_collectCountToShow = new int[4];

    public UISprite[] m_collectSprite = new UISprite[4];

    public NumberDrawer m_moveStep;

    public Vector3 m_movePos;

    public Transform m_TopBoard;

    public UIButton m_addStarStepBtn;

    public UISprite m_hideStep;

    private NumberDrawer[] m_collectNum = new NumberDrawer[4];
    private UISprite[] m_collectStateSprite = new UISprite[4];
    private UISprite[] m_stars = new UISprite[3];
    private NumberDrawer m_scoreDrawer;
    private UISprite m_progressBar;
    private GameObject m_collectBoard;
    private GameObject m_hurryStepParticle;
    private UIButton m_coinVideoAdBtn;
    private PurchasedItem m_adsItem = PurchasedItem.None;

    private int m_currentScore;
    private int m_targetScore;
    private int m_lastStep;
    private bool m_playTargetAnim;
    private float m_bottleRotZ;
    private float m_bottleRotSpeed;

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_TopBoard = GetChildComponent<Transform>("TopBoard");
        m_moveStep = GetChildComponent<NumberDrawer>("MoveStep");
        m_scoreDrawer = GetChildComponent<NumberDrawer>("ScoreNumber");
        m_progressBar = GetChildComponent<UISprite>("ScoreProgress");
        m_collectBoard = GetChildComponent<Transform>("CollectBoard").gameObject;
        m_hurryStepParticle = GetChildComponent<Transform>("Effect_HurryStep").gameObject;
        m_hurryStepParticle.SetActive(false);
        for (int i = 0; i < 4; i++)
        {
            m_collectSprite[i] = GetChildComponent<UISprite>("Collect" + i);
            m_collectNum[i] = GetChildComponent<NumberDrawer>("Collect" + i + "Num");
            m_collectStateSprite[i] = GetChildComponent<UISprite>("Collect" + i + "State");
        }
        for (int i = 0; i < 3; i++)
        {
            m_stars[i] = GetChildComponent<UISprite>("Star" + (i + 1));
        }
        m_addStarStepBtn = GetChildComponent<UIButton>("AddStepBtn");
        m_hideStep = GetChildComponent<UISprite>("HideStep");
        AddChildComponentMouseClick("AddStepBtn", OnAddStep);
        AddChildComponentMouseClick("Bottle", () => { AddBottleImpact(10f); });

        m_coinVideoAdBtn = GetChildComponent<UIButton>("VideoADBtn");
        AddChildComponentMouseClick("VideoADBtn", () =>
        {
            GlobalVars.Ads.ShowVideo(() =>
            {
                HideAdsBomb();
                GameLogic.Singleton.AddPregameItem(m_adsItem, true);
                GameLogic.Singleton.PlayPreItemAnim();
            }, String.Empty);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        if (m_adsItem == PurchasedItem.None)
        {
            m_adsItem = GlobalVars.Seed.Next(0, 2) == 1 ? PurchasedItem.ItemPreGame_AddEatColor : PurchasedItem.ItemPreGame_AddBomb;
        }
        m_coinVideoAdBtn.normalSprite = m_adsItem == PurchasedItem.ItemPreGame_AddEatColor ? "Rainbow" : "Bomb1";
        m_coinVideoAdBtn.gameObject.SetActive(GameLogic.Singleton.RuntimeStatistics.useStep == 0);

        if (GameLogic.Singleton.m_extraStepAdded == 0)
        {
            OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
        }
        m_scoreDrawer.SetNumberRapid(m_currentScore);
        RefreshProgress();
        m_collectBoard.SetActive(true);
        for (int i = 0; i < 4; i++)
        {
            bool collect = GlobalVars.CurStageData.CollectCount[i] > 0;
            m_collectSprite[i].gameObject.SetActive(collect);
            m_collectNum[i].gameObject.SetActive(collect && !m_playTargetAnim);
            if (collect)
            {
                m_collectSprite[i].spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i]);
            }
        }
        RefreshTarget();

        m_addStarStepBtn.gameObject.SetActive(GameEnviroment.Instance.OpenAddOneStep);
        m_hideStep.gameObject.SetActive(false);
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
        m_movePos = m_moveStep.transform.position;
        // The +3 moves of the stage information flies to the moves now in place.
        if (GameLogic.Singleton.m_extraStepAdded > 0)
        {
            GameLogic.Singleton.PlayAddStepAnim();
        }
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] <= 0)
            {
                continue;
            }
            if (m_playTargetAnim)
            {
                int index = i;
                FlyEffectManager.Singleton.AddTweenerAnim("ShowCollectTarget", m_collectNum[i].transform, () =>
                {
                    m_collectNum[index].gameObject.SetActive(true);
                });
            }
            else
            {
                m_collectNum[i].gameObject.SetActive(true);
            }
        }
        m_playTargetAnim = false;
    }

    private void OnAddStep()
    {
        GlobalVars.Ads.ShowVideo(() =>
        {
            GameLogic.Singleton.AddStep(1);
            OnChangeStep(GameLogic.Singleton.PlayingStageData.StepLimit);
            m_addStarStepBtn.gameObject.SetActive(false);
            m_hideStep.gameObject.SetActive(true);
        }, String.Empty);
    }

    public void HideAdsBomb()
    {
        m_coinVideoAdBtn.gameObject.SetActive(false);
    }

    public void OnChangeStep(int curStep)
    {
        m_moveStep.SetNumberRapid(curStep);
        m_hurryStepParticle.SetActive(curStep <= 5 && curStep > 0 && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing);
        if (m_lastStep == 6 && curStep == 5 && GameLogic.Singleton.GetGameFlow().ToInt() < TGameFlow.EGameState_SugarCrushAnim.ToInt())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ShowTip();
        }
        m_lastStep = curStep;
    }

    public void OnChangeProgress(int progress)
    {
        m_targetScore += progress;
    }

    private void RefreshProgress()
    {
        int[] starScore = GlobalVars.CurStageData.StarScore;
        int full = starScore[2] > 0 ? starScore[2] : 1;
        m_progressBar.fillAmount = Mathf.Clamp01((float)m_currentScore / full);
        for (int i = 0; i < 3; i++)
        {
            m_stars[i].spriteName = m_currentScore >= starScore[i] && starScore[i] > 0 ? "ProgressStar" : "ProgressStarEmpty";
        }
    }

    /// <summary>World positions of the three star marks on the score bar.</summary>
    public Vector3[] GetStarsPosition()
    {
        Vector3[] positions = new Vector3[3];
        for (int i = 0; i < 3; i++)
        {
            positions[i] = m_stars[i].transform.position;
        }
        return positions;
    }

    public void PlayCollectAnim(int collectIndex)
    {
        int left = GlobalVars.CurStageData.CollectCount[collectIndex] - m_collectCountToShow[collectIndex];
        m_collectNum[collectIndex].SetNumberRapid(Mathf.Max(left, 0));
        if (left <= 0)
        {
            m_collectNum[collectIndex].SetEnable(false);
            FlyEffectManager.Singleton.AddTweenerAnim("CollectFinished", m_collectStateSprite[collectIndex].transform, () =>
            {
                m_collectStateSprite[collectIndex].gameObject.SetActive(true);
            });
        }
        else
        {
            Animation anim = m_collectSprite[collectIndex].GetComponent<Animation>();
            if (anim != null)
            {
                anim.Rewind();
                anim.Play();
            }
        }
    }

    public void RefreshTarget()
    {
        for (int i = 0; i < 4; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] > 0 && m_collectCountToShow[i] < GlobalVars.CurStageData.CollectCount[i])
            {
                m_collectNum[i].SetNumberRapid(GlobalVars.CurStageData.CollectCount[i] - m_collectCountToShow[i]);
                m_collectStateSprite[i].gameObject.SetActive(false);
            }
            else if (GlobalVars.CurStageData.CollectCount[i] <= 0)
            {
                m_collectStateSprite[i].gameObject.SetActive(false);
            }
        }
    }

    public void AddBottleImpact(float impact = 10f)
    {
        if (GameEnviroment.Instance.CurSkin != SkinName.ToyCrush)
        {
            return;
        }
        m_bottleRotSpeed += m_bottleRotSpeed > 0.1f ? impact : -impact;
        if (Mathf.Abs(m_bottleRotSpeed) > 40f)
        {
            m_bottleRotSpeed = Mathf.Sign(m_bottleRotSpeed) * 40f;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_currentScore != m_targetScore)
        {
            int step = Mathf.Max(1, (int)(Mathf.Abs(m_targetScore - m_currentScore) * Time.deltaTime * 5f));
            m_currentScore = m_currentScore < m_targetScore ? Mathf.Min(m_currentScore + step, m_targetScore) : m_targetScore;
            m_scoreDrawer.SetNumberRapid(m_currentScore);
            RefreshProgress();
        }

        m_collectBoard.transform.rotation = Quaternion.Euler(0, 0, m_bottleRotZ);
        m_bottleRotZ += m_bottleRotSpeed * Time.deltaTime;
        m_bottleRotSpeed -= 20f * m_bottleRotZ * Time.deltaTime;
        m_bottleRotSpeed *= 1f - Time.deltaTime * 1.5f;
        if (Mathf.Abs(m_bottleRotSpeed) < 0.1f && Mathf.Abs(m_bottleRotZ) < 0.2f)
        {
            m_bottleRotSpeed = 0f;
        }
    }

    /// <summary>Clears the score and steps for a new level; the targets pop in after the next show.</summary>
    public void Reset()
    {
        m_playTargetAnim = true;
        m_lastStep = 0;
        m_currentScore = 0;
        m_targetScore = 0;
    }
}
