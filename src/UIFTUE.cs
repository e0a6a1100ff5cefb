/*
 * The first tutorial overlay. LoadFtueDataFile reads a tutorial (a JSON list of FTUEData steps)
 * from Resources/Config/<name>; ShowFTUE shows the next step (or, in a level, the step of that
 * many moves): its dialog text, head and picture, and a finger on the object it points at. A step
 * that waits for a window keeps its board hidden until that window is open. ContinueBtn ends the step, SkipBtn the
 * whole tutorial; when the last step ends the overlay closes and a level waiting in its tutorial
 * state plays on.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class UIFTUE : UIWindow
{
    private List<FTUEData> m_steps = new List<FTUEData>();
    private int m_curStep;
    private bool m_waiting;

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
            Finish();
        });
    }

    public bool LoadFtueDataFile(string name)
    {
        TextAsset data = Resources.Load("Config/" + name) as TextAsset;
        m_steps = data != null ? JsonConvert.DeserializeObject<List<FTUEData>>(data.text) : new List<FTUEData>();
        m_curStep = 0;
        return m_steps.Count > 0;
    }

    public bool HasFtue()
    {
        return m_curStep < m_steps.Count;
    }

    public bool ShowFTUE(int step = -1)
    {
        int index = step < 0 ? m_curStep : step;
        if (index >= m_steps.Count)
        {
            return false;
        }
        m_curStep = index;
        m_skipBtn.gameObject.SetActive(true);
        FTUEData data = m_steps[index];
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
        if (GlobalVars.CurAppFlow == TAppFlow.Map && HasFtue())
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
        if (GameLogic.Singleton != null && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_FTUE)
        {
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
        }
    }
}
