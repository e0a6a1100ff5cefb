/*
 * Shows the server's notices that the player has not read yet, one after another: title, text and
 * an OK button whose label the notice gives; a notice of OK type "url" opens its link. Each shown
 * notice counts as read, and the window closes after the last.
 */
using System.Linq;
using UnityEngine;

public class UIServerNotice : UIWindow
{
    private UILabel m_title;
    private UILabel m_content;
    private UILabel m_okLabel;
    private NoticeItem m_notice;

    public override void OnCreate()
    {
        base.OnCreate();
        m_title = GetChildComponent<UILabel>("Title");
        m_content = GetChildComponent<UILabel>("Content");
        m_okLabel = GetChildComponent<UILabel>("OKLabel");
        AddChildComponentMouseClick("OKBtn", OnOK);
        AddChildComponentMouseClick("CloseBtn", ShowNext);
    }

    public override void OnShow()
    {
        base.OnShow();
        ShowNext();
    }

    private void OnOK()
    {
        if (m_notice != null && m_notice.OKType != null && m_notice.OKType.ToLower() == "url" && !string.IsNullOrEmpty(m_notice.OKContent))
        {
            Application.OpenURL(m_notice.OKContent);
        }
        ShowNext();
    }

    private void ShowNext()
    {
        m_notice = CloudStore.Instance.LocalNotice.FirstOrDefault(p => !p.IsRead);
        if (m_notice == null)
        {
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == this)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            }
            else
            {
                HideWindow(true);
            }
            return;
        }
        m_notice.IsRead = true;
        m_title.text = m_notice.Name;
        m_content.text = m_notice.DialogContent;
        m_okLabel.text = string.IsNullOrEmpty(m_notice.OKContent) || m_notice.OKType != null && m_notice.OKType.ToLower() == "url" ? "OK" : m_notice.OKContent;
    }
}
