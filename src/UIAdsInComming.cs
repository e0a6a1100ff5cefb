/*
 * Shows a short notice before an interstitial ad. ShowInsert opens the window only when the ad for
 * insertId is ready, and returns whether it did. About one second later, OnUpdate hides the
 * window, plays the ad with the stored interval flag and id, then clears them.
 */
using UnityEngine;

public class UIAdsInComming : UIWindow
{
    float m_startTime;
    bool m_withInterval;
    string m_insertId = string.Empty;

    public override void OnShow()
    {
        base.OnShow();
    }

    public bool ShowInsert(bool withInterval, string insertId)
    {
        if (GlobalVars.Ads.IsInsertADReady(insertId))
        {
            m_insertId = insertId;
            m_withInterval = withInterval;
            m_startTime = Timer.GetSysTimeSinceStartUp();
            ShowWindow();
            return true;
        }
        return false;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_startTime > 0 && Timer.GetSysTimeSinceStartUp() - m_startTime > 1.0f)
        {
            HideWindow();
            GlobalVars.Ads.ShowInsertAD(m_withInterval, m_insertId);
            m_withInterval = false;
            m_insertId = string.Empty;
        }
    }

}
