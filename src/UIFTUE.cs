/*
 * The first tutorial overlay. LoadFtueDataFile reads a tutorial (a JSON list of FTUEData steps)
 * from Resources/Config/<name>; ShowFTUE shows the next step (or, in a level, the first of the steps
 * that the level's tutorial, FtueManager's FtueType.Game one, has for that many moves): its dialog
 * text, head and picture, and a finger on the object it points at; the board's mask takes the
 * touches meant for what lies under it. A step that waits for a window keeps its board hidden until
 * that window is open. ContinueBtn ends the step, SkipBtn the whole tutorial; when the last step ends
 * the overlay closes and a level waiting in its tutorial state plays on. A level's tutorial counts
 * as done after its last step or a skip.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class UIFTUE : UIWindow
{
    private List<FTUEData> m_steps = new List<FTUEData>();
    private int m_curStep;
    private bool m_waiting;
    private bool m_levelSteps;
    private bool m_endsTutorial;

    private UILabel m_dialog;
    private UISprite m_head;
    private UISprite m_picture;
    private Transform m_finger;
    private Transform m_skipBtn;
    private Transform m_board;

    public override void OnCreate()
    {
        base.OnCreate();
        m_dialog = GetChildComponent<UILabel>("Dialog");
        m_head = GetChildComponent<UISprite>("Head");
        m_picture = GetChildComponent<UISprite>("Picture");
        m_finger = GetChildComponent<Transform>("Finger");
        m_skipBtn = GetChildComponent<Transform>("SkipBtn");
        m_board = GetChildComponent<Transform>("Board");
        AddChildComponentMouseClick("ContinueBtn", EndFTUEStep);
        AddChildComponentMouseClick("SkipBtn", () =>
        {
            m_curStep = m_steps.Count;
            m_endsTutorial = m_levelSteps;
            Finish();
        });
    }

    public bool LoadFtueDataFile(string name)
    {
        TextAsset data = Resources.Load("Config/" + name) as TextAsset;
        m_steps = data != null ? JsonConvert.DeserializeObject<List<FTUEData>>(data.text) : new List<FTUEData>();
        m_curStep = 0;
        m_levelSteps = false;
        m_endsTutorial = false;
        return m_steps.Count > 0;
    }

    private void LoadLevelSteps(int step)
    {
        FtueManager ftue = FtueManager.Instance;
        List<FtueItem> items = ftue != null && ftue.HasFtue() && ftue.CurrentIs(FtueType.Game) && ftue.CurrentFtue.triggerStage == GlobalVars.CurStageNum
            ? ftue.CurrentFtue.GetGameFtue(step) : new List<FtueItem>();
        m_steps = items.ConvertAll(i => new FTUEData { headImage = i.headImage, dialog = i.dialog, pic = i.pic, pointToGameObject = i.pointToGameObject });
        m_curStep = 0;
        m_levelSteps = true;
        m_endsTutorial = items.Count > 0 && ftue.CurrentFtue.IsEndFtue(items[items.Count - 1]);
    }

    public bool HasFtue()
    {
        return m_curStep < m_steps.Count;
    }

    public bool ShowFTUE(int step = -1)
    {
        if (step >= 0)
        {
            LoadLevelSteps(step);
        }
        if (m_curStep >= m_steps.Count)
        {
            return false;
        }
        m_skipBtn.gameObject.SetActive(true);
        FTUEData data = m_steps[m_curStep];
        m_waiting = !string.IsNullOrEmpty(data.waitForWindow) && !UIWindowManager.Singleton.IsVisible(data.waitForWindow);
        if (!Visible)
        {
            ShowWindow();
        }
        m_board.gameObject.SetActive(!m_waiting);
        if (!m_waiting)
        {
            ShowStep(data);
        }
        return true;
    }

    private void ShowStep(FTUEData data)
    {
        m_dialog.text = Localization.Get(data.dialog);
        m_head.spriteName = data.headImage;
        m_picture.gameObject.SetActive(!string.IsNullOrEmpty(data.pic));
        m_picture.spriteName = data.pic;
        GameObject target = string.IsNullOrEmpty(data.pointToGameObject) ? null : GameObject.Find(data.pointToGameObject);
        m_finger.gameObject.SetActive(target != null);
        if (target != null)
        {
            m_finger.position = target.transform.position;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_waiting && HasFtue() && UIWindowManager.Singleton.IsVisible(m_steps[m_curStep].waitForWindow))
        {
            m_waiting = false;
            m_board.gameObject.SetActive(true);
            ShowStep(m_steps[m_curStep]);
        }
    }

    public void HideSkipBtn()
    {
        m_skipBtn.gameObject.SetActive(false);
    }

    public void EndFTUEStep()
    {
        m_curStep++;
        if (HasFtue())
        {
            ShowFTUE();
            return;
        }
        Finish();
    }

    public void ResetFTUEStep()
    {
        m_curStep = 0;
        m_waiting = false;
        if (Visible)
        {
            HideWindow(false);
        }
    }

    private void Finish()
    {
        m_waiting = false;
        if (Visible)
        {
            HideWindow(true);
        }
        GlobalVars.InMapFTUE = false;
        if (m_endsTutorial)
        {
            m_endsTutorial = false;
            FtueManager.Instance.FinishedFtue();
        }
        if (GameLogic.Singleton != null && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_FTUE)
        {
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
        }
    }
}
