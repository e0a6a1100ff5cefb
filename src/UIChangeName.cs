/*
 * Runs a pop-up where the player edits a display name and picks one of six head icons, then sends
 * both to the cloud login service and refreshes any open screens that show them. OnCreate wires
 * the input, the buttons and the head grid once. OnShow marks the stored head and loads the
 * current name each time the window appears. ShowChangeNameUI stores a message and a one-shot
 * callback before popping the window up, and the OK handler runs that callback after a save and
 * then clears it. The chosen head is kept in m_headNum: the head buttons set it, and the OK
 * handler writes it to LocalUser and the local store.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;

public class UIChangeName : UIWindow
{
    UIInput m_nameTxt;
    /// <summary>
    /// Six slots, filled in OnCreate in row-major order (two rows of three); a head's array
    /// position plus one is the head number stored for the user.
    /// </summary>
    UIButton[] m_heads = new UIButton[6];
    /// <summary>
    /// One-based head number of the current choice, set from the stored head in OnShow and from the
    /// clicked button's array position.
    /// </summary>
    private int m_headNum;
    private UIButton m_okBt;
    private UIButton m_socialLoginBtn;
    private UILabel m_messageLabel;
    /// <summary>
    /// Optional action set by ShowChangeNameUI. It runs once after a successful OK and is then
    /// cleared, so a later save through the same window does not repeat it.
    /// </summary>
    System.Action m_callback;

    public override void OnCreate()
    {
        base.OnCreate();

        m_nameTxt = GetChildComponent<UIInput>("NameTxt");

        m_okBt = GetChildComponent<UIButton>("OKBtn");
        m_socialLoginBtn = GetChildComponent<UIButton>("SocialLoginBtn");
        SocialLoginManager.Instance.RefreshLoginBtn(m_socialLoginBtn.gameObject);
        // After a social login succeeds, the pop-up closes and any visible challenge list or user
        // info window reloads; each window is checked for null first.
        UIToolkits.AddChildComponentMouseClick(m_socialLoginBtn.gameObject, delegate ()
        {
            SocialLoginManager.Instance.Login(delegate ()
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();

                if ((UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null) && (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible))
                {
                    UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
                }

                if ((UIWindowManager.Singleton.GetUIWindow<UIUserInfo>() != null) && (UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().Visible))
                {
                    UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId();
                }
            });
        });

        // Re-evaluates the OK button on every text change.
        EventDelegate.Set(m_nameTxt.onChange, RefreshOKBtnState);

        m_messageLabel = GetChildComponent<UILabel>("MessageLabel");

        AddChildComponentMouseClick("OKBtn", delegate ()
        {
            string name = m_nameTxt.value;

            // Names shorter than three characters are rejected here: the prompt label shows an
            // error text and nothing is saved.
            if (name.Length < 3)
            {
                GetChildComponent<UILabel>("EnterNameLabel").text = "无效名称";

                return;
            }

            // Rejects reserved names case-insensitively, any name containing a banned substring,
            // and the localized name-limit text, leaving the window open with the error shown.
            if ((name.ToLower() == "anonymous user") || (name.ToLower() == "admin") || (name.ToLower() == "administrator") || (name.ToLower().Contains("fuck")) || (name == Localization.Get("UINameLimit")))
            {
                GetChildComponent<UILabel>("EnterNameLabel").text = "无效名称";

                return;
            }

            // A name equal to the localized invalid-name text, or made only of whitespace, is
            // dropped without any message.
            if ((name == Localization.Get("UINameInvalid")) || (name.IsNullOrWhiteSpace()))
            {
                return;
            }

            // The name and head are passed to the cloud service before UploadUserData is called;
            // the head is also written to the local store under LocalHead as a string.
            CloudLoginManager.Instance.ChangeName(name);
            LocalUser.Current.LocalHead = m_headNum.ToString();
            DB.SetString("LocalHead", LocalUser.Current.LocalHead);

            CloudLoginManager.Instance.ChangeHead(LocalUser.Current.LocalHead.ToString());

            CloudLoginManager.Instance.UploadUserData();

            if (MapController.Instance != null)
            {
                MapController.Instance.RefreshMySocialHead();
            }

            // The pop-up closes first, then a visible challenge list and user info screen redraw
            // with the new details.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();

            if ((UIWindowManager.Singleton.GetUIWindow<UIChallengeList>() != null) && (UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().Visible))
            {

                UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
            }

            if ((UIWindowManager.Singleton.GetUIWindow<UIUserInfo>() != null) && (UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().Visible))
            {
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowMyDetials();
            }

            if (m_callback != null)
            {
                m_callback();
            }

            m_callback = null;
        });

        AddChildComponentMouseClick("CancelBtn", delegate ()
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });

        // Head1 in the layout is the template: it becomes slot 0 and is cloned for the other five
        // slots.
        UnityEngine.Transform head_1 = GetChildComponent<UnityEngine.Transform>("Head1");

        int index = 0;

        // Row i and column j map to index i*3+j. Each clone copies Head1's parent, scale and
        // position and is then offset by skin: for JewelCrush, row 1 column 2 (index 5) sits 260
        // right of and 100 below Head1 and uses sprite Head6.
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                GameObject head_clone = null;

                if (i == 0 && j == 0)
                {
                    head_clone = head_1.gameObject;
                }
                else
                {
                    head_clone = UnityEngine.Object.Instantiate(head_1.gameObject) as GameObject;
                    head_clone.transform.parent = head_1.parent;
                    head_clone.transform.localScale = head_1.localScale;
                    head_clone.transform.localPosition = head_1.localPosition;

                    if (GameEnviroment.Instance.CurSkin == SkinName.JewelCrush)
                    {
                        head_clone.transform.LocalPositionX(head_1.localPosition.x + (130 * j));
                        head_clone.transform.LocalPositionY(head_1.localPosition.y - (100 * i));
                    }
                    else if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                    {
                        head_clone.transform.LocalPositionX(head_1.localPosition.x + (120 * j));
                        head_clone.transform.LocalPositionY(head_1.localPosition.y - (90 * i));
                    }
                    else
                    {
                        head_clone.transform.LocalPositionX(head_1.localPosition.x + (100 * j));
                        head_clone.transform.LocalPositionY(head_1.localPosition.y - (70 * i));
                    }
                }

                m_heads[index] = head_clone.GetComponent<UIButton>();
                m_heads[index].normalSprite = "Head" + (index + 1);

                // UIButton.current identifies the clicked button, so one handler serves all six.
                // It re-enables every head and hides every selected mark, then disables and marks
                // the clicked one so the current choice can't be clicked again.
                UIToolkits.AddChildComponentMouseClick(m_heads[index].gameObject, delegate ()
                {
                    UIButton clickbutton = UIButton.current;

                    if (clickbutton != null)
                    {
                        foreach (UIButton bu in m_heads)
                        {
                            bu.isEnabled = true;
                            UIToolkits.FindComponent<UISprite>(bu.transform, "selected").gameObject.SetActive(false);
                        }

                        clickbutton.isEnabled = false;
                        // IndexOf returns the array slot, e.g. 2 for the third head in the top
                        // row, which gives m_headNum 3.
                        m_headNum = Array.IndexOf(m_heads, clickbutton) + 1;
                        UIToolkits.FindComponent<UISprite>(clickbutton.transform, "selected").gameObject.SetActive(true);
                    }
                });

                index++;
            }
        }
    }

    /// <summary>
    /// Enables OK only when the text is longer than three characters, and swaps the prompt label
    /// between the entry hint and the minimum-length hint.
    /// </summary>
    void RefreshOKBtnState()
    {
        if (m_nameTxt.value.Length > 3)
        {
            m_okBt.isEnabled = true;
            GetChildComponent<UILabel>("EnterNameLabel").text = "输入昵称";
        }
        else
        {
            m_okBt.isEnabled = false;
            GetChildComponent<UILabel>("EnterNameLabel").text = "请输入至少四个字母";
        }
    }

    public void OnBack()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnShow()
    {
        base.OnShow();

        int index = 0;

        // An empty stored head defaults to "1", the first slot, before the selected marks are set.
        if (LocalUser.Current.LocalHead == string.Empty)
        {
            LocalUser.Current.LocalHead = "1";
        }

        // Unlike a click, this loop leaves every button enabled, including the stored head's, and
        // only moves the selected mark.
        foreach (UIButton bu in m_heads)
        {
            bu.isEnabled = true;

            if ((index + 1) == TypeExtend.ToInt(LocalUser.Current.LocalHead))
            {
                UIToolkits.FindComponent<UISprite>(bu.transform, "selected").gameObject.SetActive(true);
            }
            else
            {
                UIToolkits.FindComponent<UISprite>(bu.transform, "selected").gameObject.SetActive(false);
            }

            index++;
        }

        // The stored head string becomes the number saved if the player presses OK without
        // clicking a head.
        m_headNum = TypeExtend.ToInt(LocalUser.Current.LocalHead);

        RefreshOKBtnState();

        m_nameTxt.value = LocalUser.Current.GetDisplayName();
        m_nameTxt.isSelected = true;
    }

    /// <summary>
    /// Entry point for callers: it stores the callback and the message, then pushes this window as
    /// a sub-window of the current game state.
    /// </summary>
    public void ShowChangeNameUI(string str, System.Action callback)
    {
        m_callback = callback;
        m_messageLabel.text = str;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
    }
}
