/*
 * A modal "please wait" with a message, while the game waits for a payment or the server.
 * StartWait opens it over the current pop-ups, StartWaitWithoutPop shows it outside them. It ends
 * with EndWait / EndWaitWithoutPop, or by itself after the time-out, which then runs the time-out
 * callback.
 */
using System;
using UnityEngine;

public class UIWait : UIWindow
{
    private UILabel m_message;
    private float m_endTime;
    private bool m_popped;
    private Action m_timeOutFunc;
    private Action m_endFunc;

    public override void OnCreate()
    {
        base.OnCreate();
        m_message = GetChildComponent<UILabel>("MessageLabel");
    }

    public void StartWait(float timeOut, string msg, Action timeOutFunc = null)
    {
        Begin(timeOut, msg, timeOutFunc, null);
        m_popped = true;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
    }

    public void StartWaitWithoutPop(float timeOut, string msg, Action timeOutFunc, Action endFunc)
    {
        Begin(timeOut, msg, timeOutFunc, endFunc);
        m_popped = false;
        ShowWindow();
    }

    private void Begin(float timeOut, string msg, Action timeOutFunc, Action endFunc)
    {
        m_message.text = msg;
        m_endTime = Timer.GetSysTimeSinceStartUp() + timeOut;
        m_timeOutFunc = timeOutFunc;
        m_endFunc = endFunc;
    }

    public void EndWait()
    {
        if (!Visible)
        {
            return;
        }
        m_timeOutFunc = null;
        State state = BaseApplication.BaseSingleton.mCurGameState;
        if (m_popped && state.GetPopUpWindow() == this)
        {
            state.ClosePopUpWindow(false, false);
        }
        else
        {
            HideWindow(true);
        }
    }

    public void EndWaitWithoutPop()
    {
        m_timeOutFunc = null;
        HideWindow(true);
        Action endFunc = m_endFunc;
        m_endFunc = null;
        if (endFunc != null)
        {
            endFunc();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (uiWindowState != UIWindowStateEnum.Show || Timer.GetSysTimeSinceStartUp() < m_endTime)
        {
            return;
        }
        Action timeOutFunc = m_timeOutFunc;
        if (m_popped)
        {
            EndWait();
        }
        else
        {
            EndWaitWithoutPop();
        }
        if (timeOutFunc != null)
        {
            timeOutFunc();
        }
    }
}
