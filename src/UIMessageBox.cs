/*
 * Keeps one shared message box, created on first use through UIWindowManager and stored by
 * OnCreate in a static field that every static entry point reads. Show, ShowConfirm and
 * ShowConfirmAsWindow each make sure the instance exists, set the button layout through
 * MessageMode, fill in the text and callbacks, open the box, then set the localized title. Clicks
 * run the stored actions. OnHide runs the finish callback once and hides the item icon, so both
 * last for a single showing.
 */
using System;
using UnityEngine;
using static BaseApplication;

public class UIMessageBox : UIWindow
{
    UILabel m_msgLabel;
    UILabel m_titleLabel;
    System.Action m_finishedFunc;
    private UISprite spriteGetItem;

    private Action m_left;
    private Action m_right;
    private Action m_mid;

    private UILabel m_leftTxt;
    private UILabel m_rightTxt;

    /// <summary>
    /// Assigned only in OnCreate, so SetMidButtonAction, SetFontSize and SetItemIcon, which skip
    /// the null check, need an earlier Show to have created the box.
    /// </summary>
    private static UIMessageBox m_Inistance;
    public UIButton m_leftBtn;
    public UIButton m_rightBtn;
    public UIButton m_midBtn;

    Vector3 m_leftBtnPos;
    Vector3 m_rightBtnPos;

    /// <summary>
    /// Holds the message font size from before the last SetFontSize call, and is 30 until one is
    /// made.
    /// </summary>
    private int m_storeSize = 30;

    /// <summary>
    /// Setting the mode also rearranges the live box's buttons, creating the box first if needed;
    /// the getter only returns the last value set.
    /// </summary>
    public static ButtonMode MessageMode
    {
        get
        {
            return m_btmode;
        }
        set
        {
            m_btmode = value;
            if (m_Inistance == null)
            {
                // The dereferences below rely on CreateWindow having run OnCreate, which assigns
                // m_Inistance.
                UIWindowManager.Singleton.CreateWindow<UIMessageBox>();
            }
            if (m_btmode == ButtonMode.JustOK)
            {
                m_Inistance.m_midBtn.gameObject.SetActive(true);
                m_Inistance.m_leftBtn.gameObject.SetActive(false);
                m_Inistance.m_rightBtn.gameObject.SetActive(false);
            }
            else if (m_btmode == ButtonMode.LeftCancel_RightOK)
            {
                m_Inistance.m_midBtn.gameObject.SetActive(false);
                m_Inistance.m_leftBtn.gameObject.SetActive(true);
                m_Inistance.m_rightBtn.gameObject.SetActive(true);
                m_Inistance.m_leftBtn.transform.localPosition = m_Inistance.m_leftBtnPos;
                m_Inistance.m_rightBtn.transform.localPosition = m_Inistance.m_rightBtnPos;
            }
            else if (m_btmode == ButtonMode.LeftOk_RightCancle)
            {
                m_Inistance.m_midBtn.gameObject.SetActive(false);
                m_Inistance.m_leftBtn.gameObject.SetActive(true);
                m_Inistance.m_rightBtn.gameObject.SetActive(true);
                // Swaps the saved positions: m_leftBtn moves to the right-hand spot and m_rightBtn
                // to the left. Each button keeps its own callback, so m_left then fires from the
                // right side.
                m_Inistance.m_leftBtn.transform.localPosition = m_Inistance.m_rightBtnPos;
                m_Inistance.m_rightBtn.transform.localPosition = m_Inistance.m_leftBtnPos;
            }
        }
    }

    private static ButtonMode m_btmode;

    public enum ButtonMode
    {
        LeftOk_RightCancle,
        LeftCancel_RightOK,
        JustOK
    }

    public UIMessageBox()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_Inistance = this;
        m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
        m_leftBtn = GetChildComponent<UIButton>("LeftBtn");
        m_midBtn = GetChildComponent<UIButton>("MidBtn");
        m_rightBtn = GetChildComponent<UIButton>("RightBtn");
        m_titleLabel = GetChildComponent<UILabel>("Title");
        m_leftTxt = UIToolkits.FindComponent<UILabel>(m_leftBtn.transform);
        m_rightTxt = UIToolkits.FindComponent<UILabel>(m_rightBtn.transform);
        AddChildComponentMouseClick("MidBtn", OnMidButton);
        AddChildComponentMouseClick("LeftBtn", OnLeftButton);
        AddChildComponentMouseClick("RightBtn", OnRightButton);
        // These are captured before any mode change, so they hold the original layout that the
        // MessageMode swap and restore depend on.
        m_leftBtnPos = m_leftBtn.transform.localPosition;
        m_rightBtnPos = m_rightBtn.transform.localPosition;
        spriteGetItem = GetChildComponent<UISprite>("SpriteGetItem");
        UIToolkits.SetActive(spriteGetItem, false);
    }

    public static void Show(string msg, bool issub = true, System.Action func = null, string title="通知")
    {
        if (m_Inistance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UIMessageBox>();
        }
        MessageMode = ButtonMode.JustOK;
        m_Inistance.SetString(msg);
        // Replaces any earlier finish callback, so passing null leaves OnHide with nothing to run.
        m_Inistance.SetFunc(func);
        if (issub)
        {
            BaseSingleton.mCurGameState.PopUpSubWindow(m_Inistance);
        }
        else
        {
            BaseSingleton.mCurGameState.PopUpWindow(m_Inistance);
        }
        if (m_Inistance.m_titleLabel != null)
        {
            // title is a key resolved through Localization.Get, and it is applied after the popup
            // opens.
            m_Inistance.m_titleLabel.text = Localization.Get(title);
        }
    }
    public static void SetMidButtonAction(Action mid)
    {
        m_Inistance.m_mid = mid;
    }
    public static void ShowConfirm(string msg, bool issub = true, Action left = null, Action right = null, string leftTxt = "", string rightTxt = "", string title="通知")
    {
        if (m_Inistance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UIMessageBox>();
        }
        MessageMode = ButtonMode.LeftCancel_RightOK;
        m_Inistance.SetString(msg);
        m_Inistance.m_left = left;
        m_Inistance.m_right = right;
        // An empty caption keeps whatever the label last showed. For example, ShowConfirm with
        // leftTxt "Buy" followed by a call with no captions still shows Buy.
        if (m_Inistance.m_leftTxt != null && !string.IsNullOrEmpty(leftTxt))
        {
            m_Inistance.m_leftTxt.text = leftTxt;
        }
        if (m_Inistance.m_rightTxt != null && !string.IsNullOrEmpty(rightTxt))
        {
            m_Inistance.m_rightTxt.text = rightTxt;
        }
        if (issub)
        {
            BaseSingleton.mCurGameState.PopUpSubWindow(m_Inistance);
        }
        else
        {
            BaseSingleton.mCurGameState.PopUpWindow(m_Inistance);
        }
        if (m_Inistance.m_titleLabel != null)
        {
            m_Inistance.m_titleLabel.text = Localization.Get(title);
        }
    }
    public static void ShowConfirmAsWindow(string msg, Action left = null, Action right = null, string leftTxt = "", string rightTxt = "", string title="通知")
    {
        if (m_Inistance == null)
        {
            UIWindowManager.Singleton.CreateWindow<UIMessageBox>();
        }
        MessageMode = ButtonMode.LeftCancel_RightOK;
        m_Inistance.SetString(msg);
        m_Inistance.m_left = left;
        m_Inistance.m_right = right;
        if (m_Inistance.m_leftTxt != null && !string.IsNullOrEmpty(leftTxt))
        {
            m_Inistance.m_leftTxt.text = leftTxt;
        }
        if (m_Inistance.m_rightTxt != null && !string.IsNullOrEmpty(rightTxt))
        {
            m_Inistance.m_rightTxt.text = rightTxt;
        }
        // Shows the box directly, not through the game state's popup calls that ShowConfirm uses.
        m_Inistance.ShowWindow();
        if (m_Inistance.m_titleLabel != null)
        {
            m_Inistance.m_titleLabel.text = Localization.Get(title);
        }
    }
    public static void SetFontSize(int size)
    {
        // Saves the current size before overriding it; the new size stays for later messages until
        // it is changed again.
        m_Inistance.m_storeSize = m_Inistance.m_msgLabel.fontSize;
        m_Inistance.m_msgLabel.fontSize = size;
    }
    public void SetFunc(System.Action func)
    {
        m_finishedFunc = func;
    }

    public void SetString(string str)
    {
        m_msgLabel.text = str;
    }
    public override void OnShow()
    {
        base.OnShow();
    }
    public override void OnHide()
    {
        base.OnHide();
        // Runs once and is then cleared, so a callback set by Show fires only for that showing,
        // however the box is closed.
        if (m_finishedFunc != null)
        {
            var func = m_finishedFunc;
            m_finishedFunc = null;
            func();
        }
        UIToolkits.SetActive(m_Inistance.spriteGetItem, false);
    }

    public void OnMidButton()
    {
        if (m_mid != null)
        {
            // The action is copied and cleared before the call, so it runs once, and a new action
            // that it sets through SetMidButtonAction survives.
            var action = m_mid;
            m_mid = null;
            action();
        }
        BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }
    public void OnLeftButton()
    {
        // Unlike OnMidButton, the side buttons keep their action and do not close the popup, so a
        // second click runs it again.
        if (m_left != null)
        {
            m_left();
        }
    }
    public void OnRightButton()
    {
        if (m_right != null)
        {
            m_right();
        }
    }

    public void OnBackKey()
    {
        BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
    }

    public static void SetItemIcon(PurchasedItem item)
    {
        if (m_Inistance.spriteGetItem != null)
        {
            UIToolkits.SetActive(m_Inistance.spriteGetItem, true);
            // The sprite name is the item's ToString text, so the atlas needs a sprite by that
            // name; OnHide hides the icon again.
            m_Inistance.spriteGetItem.spriteName = item.ToString();
        }
    }
}
