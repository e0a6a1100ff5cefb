/*
 * A top-anchored network status indicator, driven by CloudLoginManager login events and by
 * explicit calls. ShowWifiState plays the Connecting tween. A later LoginSuccess swaps it for
 * Connected, while LoginFailed shows a reconnect button that starts the sequence again.
 * ShowSyncData shows the save icon, and SyncFailed or SyncEnd arm the hide timer. m_displayTime is
 * shared by all of these paths: 0 keeps the window open, and any other value makes OnUpdate hide
 * it 2 seconds later.
 */
using UnityEngine;

public class UICloudConnect : UIWindow
{
    TweenPosition m_connecting;
    TweenPosition m_sync;
    TweenPosition m_connected;
    TweenPosition m_connectFailedBtn;

    bool m_hasBeenSucceed = false;

    /// <summary>
    /// Start time of the hide countdown, in seconds since startup; 0 means no countdown is running.
    /// </summary>
    float m_displayTime = 0;

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        // Subscribes only when the manager exists at creation; otherwise this window gets no login
        // events.
        if (CloudLoginManager.Instance != null)
        {
            CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
        }

        m_connecting = GetChildComponent<TweenPosition>("Connecting");
        m_sync = GetChildComponent<TweenPosition>("Syncing");
        m_connected = GetChildComponent<TweenPosition>("Connected");
        m_connectFailedBtn = GetChildComponent<TweenPosition>("ConnectFailedBtn");

        AddChildComponentMouseClick("ConnectFailedBtn", OnReconnectBtn);
    }

    void Instance_OnLoginStateChange(KiiLoginState state)
    {
        {
            // Events that arrive while the window is hidden are dropped, and the indicators stay
            // unchanged.
            if (!Visible)
                return;

            if (state == KiiLoginState.LoginSuccess)
            {
                m_connecting.PlayReverse();

                m_connected.gameObject.SetActive(true);
                m_connected.PlayForward();

                m_displayTime = Timer.GetSysTimeSinceStartUp();
            }

            if (state == KiiLoginState.LoginFailed)
            {
                // The reconnect button appears only if a connect attempt is on screen. The timer
                // is cleared so the window stays open until the player acts.
                if (m_connecting.gameObject.activeSelf)
                {
                    m_connecting.PlayReverse();
                    m_connectFailedBtn.gameObject.SetActive(true);
                    m_connectFailedBtn.PlayForward();
                }
                m_displayTime = 0;
            }
        }
    }

    void OnReconnectBtn()
    {
        // The indicator is reset to Connecting before the retry, so the retry's result can be
        // shown.
        ShowWifiState();
        CloudLoginManager.Instance.RetryAutoLogin();
    }

    public override void OnShow()
    {
        base.OnShow();

        m_connecting.gameObject.SetActive(false);
        m_sync.gameObject.SetActive(false);
        m_connected.gameObject.SetActive(false);
        m_connectFailedBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// 显示连接状态
    /// </summary>
    public void ShowWifiState()
    {
        // Shows nothing while offline or once m_hasBeenSucceed is set.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine
            && !m_hasBeenSucceed)
        {
            ShowWindow();

            m_displayTime = 0;

            m_connecting.gameObject.SetActive(true);
            m_connecting.enabled = true;

            m_connecting.PlayForward();

            m_sync.gameObject.SetActive(false);
            m_connected.gameObject.SetActive(false);
            m_connectFailedBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 显示同步状态
    /// </summary>
    public void ShowSyncData()
    {
        // Unlike ShowWifiState, this does not check m_hasBeenSucceed.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            ShowWindow();

            m_displayTime = 0;

            m_connecting.gameObject.SetActive(false);
            m_sync.gameObject.SetActive(true);
            m_sync.GetComponent<UISprite>().spriteName = "pic-netindicater-save";
            m_sync.enabled = true;

            m_sync.PlayForward();

            m_connected.gameObject.SetActive(false);
            m_connectFailedBtn.gameObject.SetActive(false);
        }
    }

    public void SyncFailed()
    {
        // Swaps in the failure icon and starts the countdown, so the failure stays visible for
        // about 2 seconds.
        m_sync.GetComponent<UISprite>().spriteName = "pic-netindicater-savefailed";
        m_displayTime = Timer.GetSysTimeSinceStartUp();
    }

    public void SyncEnd()
    {
        m_displayTime = Timer.GetSysTimeSinceStartUp();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Example: SyncEnd at 40.0 seconds since startup hides the window on the first update
        // after 42.0.
        if (m_displayTime > 0 && Timer.GetSysTimeSinceStartUp() - m_displayTime > 2f)
        {
            HideWindow(true);
        }
    }
}
