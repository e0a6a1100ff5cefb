/*
 * The login screen shown after loading: play at once (StartBtn) or sign in with the social
 * account first (FacebookBtn); a label tells how the sign-in goes. Once it shows, loading counts
 * as finished (GlobalVars.InitFinished), so a sign-in's data sync goes on. EnterGame leaves the
 * login screen for the map: it builds the HUD the first time, shows the map and its HUD, tells the
 * story of an area just reached as GlobalVars.GotoMap does, opens the opening comic for a new
 * player and queues the new-version notice for the map.
 */
using System;
using UnityEngine;

public class UILogin : UIWindow
{
    private UILabel m_stateLabel;
    private UIButton m_startBtn;
    private UIButton m_facebookBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        m_stateLabel = GetChildComponent<UILabel>("LoginStateLabel");
        m_startBtn = GetChildComponent<UIButton>("StartBtn");
        m_facebookBtn = GetChildComponent<UIButton>("FacebookBtn");
        AddChildComponentMouseClick("StartBtn", () => EnterGame(null));
        AddChildComponentMouseClick("FacebookBtn", () => SocialLoginManager.Instance.Login(() => EnterGame(null)));
    }

    public override void OnShow()
    {
        base.OnShow();
        GlobalVars.InitFinished = true;
        RefreshLoginUI(SocialLoginManager.Instance.CurrentLoginState);
    }

    public void RefreshLoginUI(SocialLoginState state)
    {
        bool busy = state == SocialLoginState.LoginingToSDK || state == SocialLoginState.LoginingToKii;
        m_startBtn.isEnabled = !busy;
        m_facebookBtn.isEnabled = !busy;
        switch (state)
        {
            case SocialLoginState.LoginingToSDK:
            case SocialLoginState.LoginingToKii:
                m_stateLabel.text = Localization.Get("WaitConnectSocial");
                break;
            case SocialLoginState.Failed:
                m_stateLabel.text = Localization.Get("WaitConnectSocialFaile");
                break;
            case SocialLoginState.Success:
                m_stateLabel.text = Localization.Get("LoginSuccess");
                break;
            default:
                m_stateLabel.text = string.Empty;
                break;
        }
    }

    public static void EnterGame(Action callback)
    {
        UILogin login = UIWindowManager.Singleton.GetUIWindow<UILogin>();
        if (login.Visible)
        {
            login.HideWindow(true);
        }
        if (HudManager.Instance == null)
        {
            Match3Application.Singleton.EnterLoading();
        }
        GlobalVars.CurAppFlow = TAppFlow.Map;
        Initor.CheckMapInit();
        MapController.Instance.Show();
        HudManager.Instance.ShowMapItems();
        MapUI.Instance.ShowMapStory();
        if (GlobalVars.UseMusic)
        {
            AudioController.PlayMusic("MapMusic");
        }
        if (UIComic.NeedShow())
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIComic>());
        }
        MapPopManager.PopNewVersion();
        if (callback != null)
        {
            callback();
        }
    }
}
