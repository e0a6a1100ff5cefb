/*
 * Popup shown after the festival map. While rewards remain, it offers a way back into the
 * festival. Once all rewards are collected, it shows a finished message, and its only button
 * leaves festival mode through a loading screen.
 */
using UnityEngine;

public class UIHalloweenPush : UIWindow
{
    private UIButton buttonSure;
    private UIButton buttonClose;

    private UILabel m_btMsg;

    private bool canGetReward;

    public override void OnCreate()
    {
        base.OnCreate();
        buttonSure = this.GetChildComponent<UIButton>("ButtonSure");
        m_btMsg = this.GetChildComponent<UILabel>("BtMsg");
        // Whether to go back or exit is decided at click time, not when the window is shown.
        AddChildComponentMouseClick("ButtonSure", delegate ()
        {
            if (!FestivalManager.Instance.IsGetAllReward())
            {
                FestivalManager.Instance.ShowFestivalMap();
                LoginState.Instance.ClosePopUpWindow(true, false);
            }
            else
            {
                // Leaving clears festival mode and hides the map window. The loading callback then
                // closes this popup and brings back the map HUD.
                FestivalManager.Instance.isFestivalMode = false;
                UIWindowManager.Singleton.GetUIWindow<UIHalloweenMap>().HideWindow(true);
                UILoading.ShowLoading(delegate ()
                {
                    LoginState.Instance.ClosePopUpWindow(true, false);
                    HudManager.Instance.ShowMapItems();
                }, 0.5f, null);
            }
        });

        buttonClose = this.GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", delegate ()
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        // The close button is hidden once everything is collected, so the finished screen can only
        // be left through the sure button.
        if (!FestivalManager.Instance.IsGetAllReward())
        {
            buttonClose.gameObject.SetActive(true);
            m_btMsg.text = Localization.Get("Halloween_GO");
            this.GetChildComponent<Transform>("Push").gameObject.SetActive(true);
            this.GetChildComponent<Transform>("Finished").gameObject.SetActive(false);
        }
        else
        {
            m_btMsg.text = "Thanks";
            this.GetChildComponent<Transform>("Push").gameObject.SetActive(false);
            this.GetChildComponent<Transform>("Finished").gameObject.SetActive(true);
            buttonClose.gameObject.SetActive(false);
        }
    }
}
