/*
 * Handles the Christmas help popup. Its confirm button reads the localized OK when the Christmas
 * map is already visible and GO otherwise, and confirming opens the festival map only in the
 * second case before closing the popup, while the close button just closes it.
 */
using UnityEngine;

public class UIChristmasPush : UIWindow {

    UIButton buttonSure;
    UIButton buttonClose;
    UILabel m_btMsg;

    public override void OnCreate()
    {
        base.OnCreate();
        buttonSure = GetChildComponent<UIButton>("ButtonSure");
        m_btMsg = GetChildComponent<UILabel>("BtMsg");

        AddChildComponentMouseClick("ButtonSure", delegate {
            OnClickSure();
        });

        buttonClose = GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", delegate {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        if (UIWindowManager.Singleton.IsVisible<UIChristmasMap>())
        {
            m_btMsg.text = Localization.Get("OK");
        }
        else
        {
            m_btMsg.text = "GO";
        }
    }

    private void OnClickSure()
    {
        if (!UIWindowManager.Singleton.IsVisible<UIChristmasMap>())
        {
            FestivalManager.Instance.ShowFestivalMap();
        }

        LoginState.Instance.ClosePopUpWindow(true, false);
    }

}
