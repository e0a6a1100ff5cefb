/*
 * Shows or hides the loading indicators inside a UI window and can run a callback on timeout.
 * Showing turns each LoadingConnector on and hides the content it covers; hiding does the reverse.
 * Passing a callback while showing arms one static 15-second deadline, and Update must be called
 * regularly for it to fire. Because there is only one deadline, a later call replaces or cancels
 * an earlier one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WindowHelper
{
    static UIWindow m_currentWin = null;

    static float m_timeOutTime = 0;
    static Action m_timeOutFunc = null;

    public static void Update()
    {
        if (m_timeOutTime != 0)
        {
            if (Timer.GetSysTimeSinceStartUp() > m_timeOutTime)
            {
                // The callback runs once and both fields are then cleared. For example, a deadline
                // armed at 100 s fires on the first Update after 115 s.
                m_timeOutFunc();
                m_timeOutTime = 0;
                m_timeOutFunc = null;
            }
        }
    }

    public static void LoadingData(UIWindow popwindow, bool bShowWindow = true, Action timeOutFunc = null)
    {
        List<LoadingConnector> loadCon = new List<LoadingConnector>();
        // Collects every LoadingConnector under the window's root object, so callers don't have to
        // pass the list themselves.
        UIToolkits.FindComponents<LoadingConnector>(popwindow.mUIObject.transform, loadCon);
        LoadingData(popwindow, loadCon, bShowWindow, timeOutFunc);
    }

    public static void LoadingData(UIWindow popwindow, List<LoadingConnector> loadingItemList, bool bShowWindow = true, Action timeOutFunc = null)
    {
        if (bShowWindow)
        {
            if (timeOutFunc != null) 
            {
                m_timeOutTime = Timer.GetSysTimeSinceStartUp() + 15f;
                m_timeOutFunc = timeOutFunc;
            }
            else
            {
                m_timeOutTime = 0;
            }
        }
        else
        {
            m_timeOutTime = 0;
            m_timeOutFunc = null;
        }

        if (m_currentWin != popwindow)
        {
            m_currentWin = popwindow;
        }
        foreach (LoadingConnector loadItem in loadingItemList)
        {
            if (bShowWindow)
            {
                if (loadItem.transfromToLoad != null)
                {
                    loadItem.transfromToLoad.gameObject.SetActive(false);
                }
                loadItem.gameObject.SetActive(true); //进度条先显示
            }
            else
            {
                if (loadItem.transfromToLoad != null)
                {
                    loadItem.transfromToLoad.gameObject.SetActive(true); //显示数据
                }
                loadItem.gameObject.SetActive(false);//隐藏进度条
            }
        }
    }
}
