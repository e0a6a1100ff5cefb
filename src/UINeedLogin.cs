/*
 * A popup with a cancel button that closes it and a looked-up social login button.
 */
using UnityEngine;

public class UINeedLogin : UIWindow
{
    UIButton m_socialLoginBtn;

    public UINeedLogin() : base()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // Closes through the current game state's popup handling, passing true and false as
            // its options.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        });

        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
    }

    public override void OnShow()
    {
        base.OnShow();
    }
}
