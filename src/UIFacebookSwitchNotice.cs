/*
 * Shows a confirmation window for switching the social account, with OK and Cancel actions
 * supplied by the caller through static callbacks. ShowNotice stores the callbacks and pops up the
 * instance that was saved in OnCreate, so the window must have been created before ShowNotice is
 * called. Each button closes the popup first and then runs its callback once.
 */
using System;
using UnityEngine;

public class UIFacebookSwitchNotice : UIWindow
{
    /// <summary>
    /// Both callbacks are static and shared, so each ShowNotice call replaces whatever either
    /// previous caller supplied.
    /// </summary>
    private static Action m_finishedFunc;

    private static Action m_cancelback;

    private static UIFacebookSwitchNotice m_this;

    public UIFacebookSwitchNotice()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        UIFacebookSwitchNotice.m_this = this;
        this.AddChildComponentMouseClick("OKBtn", new EventDelegate.Callback(delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            if (UIFacebookSwitchNotice.m_finishedFunc != null)
            {
                // The callback runs after the popup is closed, so it can open another window. It
                // is set to null before it runs so a second click cannot run it again.
                Action finished = UIFacebookSwitchNotice.m_finishedFunc;
                UIFacebookSwitchNotice.m_finishedFunc = null;
                finished();
            }
        }));
        this.AddChildComponentMouseClick("CancelBtn", new EventDelegate.Callback(delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            if (UIFacebookSwitchNotice.m_cancelback != null)
            {
                UIFacebookSwitchNotice.m_cancelback();
                UIFacebookSwitchNotice.m_cancelback = null;
            }
        }));
    }

    public static void ShowNotice(Action okcallback, Action cancelcallback)
    {
        UIFacebookSwitchNotice.m_finishedFunc = okcallback;
        UIFacebookSwitchNotice.m_cancelback = cancelcallback;
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIFacebookSwitchNotice.m_this);
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public override void OnHide()
    {
        base.OnHide();
    }
}
