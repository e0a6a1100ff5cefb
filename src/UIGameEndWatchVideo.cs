/*
 * Popup offering a video ad for the fiveMoves placement, whose id is read once in OnCreate. When
 * ShowVideo invokes its callback, the popup hides and the UIGameEnd window's object is
 * reactivated; closing only hides the popup.
 */
using UnityEngine;

public class UIGameEndWatchVideo : UIWindow
{
    UILabel m_watchVideoHint;
    string adid = string.Empty;
    public override void OnCreate()
    {
        base.OnCreate();

        m_watchVideoHint = this.GetChildComponent<UILabel>("MessageLabel");
        AddChildComponentMouseClick("PlayVideoBtn", OnPlayVideo);
        AddChildComponentMouseClick("CloseBtn", OnCloseBtn);

        adid = GameEnviroment.Instance.GetAdsId(PlacementID.fiveMoves);
    }

    void OnPlayVideo()
    {
        GlobalVars.Ads.ShowVideo(() =>
        {
            HideWindow(true);
            UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().mUIObject.gameObject.SetActive(true);
        }, adid);
    }

    void OnCloseBtn()
    {
        HideWindow(true);

    }
}
