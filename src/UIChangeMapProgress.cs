/*
 * Shown while the player holds the map dragged against its first or last stage: a ring fills over
 * FillTime seconds and then the map moves on to the next (or back to the previous) area through
 * its portal. Letting go hides the window (MapController does that) and nothing happens.
 */
using UnityEngine;

public class UIChangeMapProgress : UIWindow
{
    private const float FillTime = 1.2f;

    private UISprite m_progress;
    private Transform m_nextTip;
    private Transform m_lastTip;
    private bool m_toNext;
    private float m_time;

    public override void OnCreate()
    {
        base.OnCreate();
        m_progress = GetChildComponent<UISprite>("Progress");
        m_nextTip = GetChildComponent<Transform>("NextAreaTip");
        m_lastTip = GetChildComponent<Transform>("LastAreaTip");
    }

    public void ShowChangeProgress(bool toNext)
    {
        m_toNext = toNext;
        m_time = 0f;
        ShowWindow();
    }

    public override void OnShow()
    {
        base.OnShow();
        m_progress.fillAmount = 0f;
        m_nextTip.gameObject.SetActive(m_toNext);
        m_lastTip.gameObject.SetActive(!m_toNext);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (uiWindowState != UIWindowStateEnum.Show)
        {
            return;
        }
        m_time += Time.deltaTime;
        m_progress.fillAmount = Mathf.Clamp01(m_time / FillTime);
        if (m_time >= FillTime)
        {
            HideWindow(false);
            if (m_toNext)
            {
                MapController.Instance.OnPortalToNextArea();
            }
            else
            {
                MapController.Instance.OnPortalToLastArea();
            }
        }
    }
}
