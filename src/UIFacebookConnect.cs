/*
 * Defines two login-related windows. UIFacebookConnect resets IsFinished when it is created and
 * calls RefreshState each time it is shown. UIFacebookPop offers the social login: its login
 * button sets a coin reward and then starts the login, and its close button dismisses the popup
 * through LoginState.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class UIFacebookConnect : UIWindow
{
    public UIFacebookConnect()
    {
    }

    public bool IsFinished
    {
        get;
        set;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        this.IsFinished = false;
    }

    public override void OnShow()
    {
        base.OnShow();
        this.RefreshState();
    }

    public void RefreshState()
    {
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}

public class UIFacebookPop : UIWindow
{
    public UIFacebookPop()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        this.AddChildComponentMouseClick("SocialLoginBtn", new EventDelegate.Callback(this.OnFacebookLogin));
        this.AddChildComponentMouseClick("CloseBtn", new EventDelegate.Callback(delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        }));
    }

    public override void OnShow()
    {
        base.OnShow();
        // Analytics events are sent only while EnableGA is on, both here and on the login button.
        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("SocialLogin:Pop Facebook Rewards", null);
        }
    }

    private void OnFacebookLogin()
    {
        // The reward amount is set before Login is called, so it is already in place by the time
        // the login result is handled.
        GlobalVars.GiveFacebookGold = 100;
        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("Social:Facebook Rewards Login", null);
        }
        SocialLoginManager.Instance.Login(null, null, -1);
    }
}
