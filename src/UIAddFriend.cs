/*
 * Shows a friend window with two tabs: recommended players who can be sent a friend request, and a
 * form for adding a friend by numeric id. OnCreate builds a pool of 20 list rows from one template
 * row and wires each row's buttons to look up their own index in m_list. ShowAddFriendUI opens the
 * window and fetches recommendations from the cloud, then selects the list tab, or the id tab
 * through the second callback. SelectTab fills the chosen tab and animates the slider and tab
 * buttons. UIAddFriendRecommend reuses the window to request every shown recommendation at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIAddFriend : UIWindow
{
    private UIButton m_tab1;
    private UIButton m_tab2;
    private UIButton m_addBtn;
    private Transform m_item;
    private TweenPosition m_slidePos;
    private UILabel m_userId;
    private UIInput m_numberIdTxt;
    private Transform m_addFrientTrnas;
    private Transform m_userTrans;
    private UIPanel m_userPanel;
    private BoxCollider m_userCollider;
    private UIButton m_currentTap;
    protected List<Transform> m_list = new List<Transform>();
    /// <summary>
    /// Recommendations as last fetched; row i in m_list shows entry i, so row order and list order
    /// must stay aligned.
    /// </summary>
    private List<CloudFriendNomination> m_friendNominations = new List<CloudFriendNomination>();
    public override void OnCreate()
    {
        base.OnCreate();
        m_userPanel = GetChildComponent<UIPanel>("List");
        m_userCollider = GetChildComponent<BoxCollider>("List");

        m_userTrans = GetChildComponent<Transform>("Users");
        m_item = GetChildComponent<Transform>("MessageItem");
        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_numberIdTxt = GetChildComponent<UIInput>("NumberIdTxt");
        m_userId = GetChildComponent<UILabel>("UserID");
        m_addFrientTrnas = GetChildComponent<Transform>("AddFriend");
        m_addBtn = GetChildComponent<UIButton>("AddBtn");
        

        // The first row reuses the template itself and the rest are clones, giving 20 hidden rows;
        // RefreshNominationFriends positions and shows at most the first 10.
        for (int i = 0; i < 20; i++)
        {
            GameObject item = null;
            if (i == 0)
            {
                item = m_item.gameObject;
            }
            else
            {
                item = UIToolkits.Instantiate(m_item.gameObject);
            }
            item.gameObject.SetActive(false);

            var bt = UIToolkits.FindComponent<UIButton>(item.transform, "HeartBtn");
            UIToolkits.AddChildComponentMouseClick(bt.gameObject, () =>
            {
                // The row index is found at click time through IndexOf on the button's parent, so
                // HeartBtn must be a direct child of its row.
                OnAddFriend(m_list.IndexOf(bt.transform.parent));
            });
            UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<Transform>(item.transform, "SocialHead").gameObject, () =>
            {
                // Uses UIButton.current, the control raising the click, so SocialHead must
                // likewise be a direct child of its row.
                int index = m_list.IndexOf(UIButton.current.transform.parent);
                var uiUserInfo = UIWindowManager.Singleton.GetUIWindow<UIUserInfo>();
                uiUserInfo.ShowDetailsByUserId(m_friendNominations[index].UserId);
            });
            m_list.Add(item.transform);
        }
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // Closing during one of these game modes returns to the no-more-hearts window instead
            // of closing the popup.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
              GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
              GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
            }
            else
            {
                LoginState.Instance.ClosePopUpWindow();
            }
        });
        AddChildComponentMouseClick("AddBtn", () =>
        {
            // Only friends without a social platform id count toward the cap of 20.
            if (CloudLoginManager.Instance.CurrentUser.Friends.Count(p => String.IsNullOrEmpty(p.SocialPlateformId)) >= 20)
            {
                InGameNoticeManager.Instance.AddNotice("你不能添加更多的朋友", 1.5f);
            }
            else
            {
                // Players who still need a name are sent to the rename window and no request is
                // made.
                if (LocalUser.Current.NeedChangeName())
                {
                    var win = UIWindowManager.Singleton.GetUIWindow<UIChangeName>();
                    win.ShowChangeNameUI("需要填写昵称或进行账号登陆来添加好友", () => { });
                    return;
                }

                int friendId = 0;
                // The input must parse as an int, differ from the player's own NumberId and be
                // above 10000. For example, 10000 or non-numeric text gives the format notice.
                if (Int32.TryParse(m_numberIdTxt.value, out friendId))
                {
                    if (friendId == CloudLoginManager.Instance.CurrentUser.NumberId)
                    {
                        InGameNoticeManager.Instance.AddNotice("你不能添加你自己", 1.5f);
                    }
                    else if (friendId > 10000)
                    {
                        InGameNoticeManager.Instance.AddNotice("正在连接服务器...", 1.5f);
                        // The add button stays disabled until the request succeeds or fails, and
                        // both outcomes clear the input.
                        m_addBtn.isEnabled = false;
                        CloudStore.Instance.SendAddGameFriendRequest(friendId, () =>
                        {
                            m_numberIdTxt.value = string.Empty;
                            InGameNoticeManager.Instance.AddNotice("好友请求已发送给对方！", 1.5f);
                            m_addBtn.isEnabled = true;
                        }, (error) =>
                        {
                            m_numberIdTxt.value = string.Empty;
                            InGameNoticeManager.Instance.AddNotice("申请失败，请检查ID是否正确！", 1.5f);
                            m_addBtn.isEnabled = true;
                        });
                    }
                    else
                    {
                        InGameNoticeManager.Instance.AddNotice("ID格式错误", 1.5f);
                    }
                }
                else
                {
                    InGameNoticeManager.Instance.AddNotice("ID格式错误", 1.5f);
                }
            }
        });

        AddChildComponentMouseClick("TabBtn1", () =>
        {
            SelectTab(0);
        });
        AddChildComponentMouseClick("TabBtn2", () =>
        {
            SelectTab(1);
        });
        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
    }

    public void SelectTab(int tabindex = 0)
    {
        // Passing false pairs with the true call in ShowAddFriendUI made before the fetch.
        WindowHelper.LoadingData(this, false);
        UIButton tab = null;
        // An index other than 0 or 1 leaves tab null, so only the previous tab is reset.
        switch (tabindex)
        {
            case 0:
                tab = m_tab1;
                RefreshNominationFriends();
                break;
            case 1:
                tab = m_tab2;
                RefreshAddFriend();
                break;
        }
        // The previous tab shrinks back and becomes clickable only when its reverse tween
        // finishes. The local copy keeps that callback tied to the old tab after m_currentTap
        // changes.
        if (m_currentTap != null && m_currentTap != tab)
        {
            var currentBt = m_currentTap;
            var scale = m_currentTap.GetComponent<TweenScale>();
            scale.PlayReverse();
            EventDelegate.Set(scale.onFinished, () =>
            {
                currentBt.enabled = true;
            });
        }

        m_currentTap = tab;

        if (tab != null)
        {
            TweenScale tabScale = tab.GetComponent<TweenScale>();
            // The selected tab is disabled so it cannot be clicked again. The slider tweens from
            // its last target to the tab's x, and the tab scales up when the slide finishes.
            tab.enabled = false;
            m_slidePos.ResetToBeginning();
            m_slidePos.from = m_slidePos.to;
            m_slidePos.to = new Vector3(tab.transform.localPosition.x, m_slidePos.to.y, tab.transform.localPosition.z);
            m_slidePos.PlayForward();
            EventDelegate.Set(m_slidePos.onFinished, () =>
            {
                tabScale.PlayForward();
            });
        }
    }

    public void ShowFriendUI(int tabindex = 0)
    {
        SelectTab(tabindex);
        LoginState.Instance.PopUpWindow(this);
    }

    private void RefreshAddFriend()
    {
        m_userTrans.gameObject.SetActive(false);
        m_addFrientTrnas.gameObject.SetActive(true);
        m_userId.text = CloudLoginManager.Instance.CurrentUser.NumberId.ToString();
        m_numberIdTxt.value = string.Empty;
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public void ShowAddFriendUI()
    {
        BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);

        if (m_numberIdTxt != null)
        {
            m_numberIdTxt.value = string.Empty;
        }

        if (m_addBtn != null)
            m_addBtn.isEnabled = true;
        // Both tab bodies are hidden while the recommendations load; SelectTab shows one when the
        // fetch returns.
        m_userTrans.gameObject.SetActive(false);
        if (m_addFrientTrnas != null)
            m_addFrientTrnas.gameObject.SetActive(false);

        WindowHelper.LoadingData(this, true);
        CloudStore.Instance.GetNominationFriends((list) =>
        {
            m_friendNominations = list;
            SelectTab(0);
        }, () =>
        {
            SelectTab(1);
        });
    }

    private void RefreshNominationFriends()
    {


        m_userTrans.gameObject.SetActive(true);
        if (m_addFrientTrnas != null)
            m_addFrientTrnas.gameObject.SetActive(false);


        // Only the first 10 rows are filled, and rows past the fetched count are hidden. Shown
        // rows stack below row 0 by 120 units on BillingCrush and by 110 otherwise, e.g. row 3
        // sits 330 below row 0.
        for (int i = 0; i < 10; i++)
        {
            var itemTrans = m_list[i];
            if (i < m_friendNominations.Count)
            {
                itemTrans.gameObject.SetActive(true);
                var nominaion = m_friendNominations[i];

                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                {
                    itemTrans.LocalPositionY(m_list[0].transform.localPosition.y - i * 120);
                }
                else
                {
                    itemTrans.LocalPositionY(m_list[0].transform.localPosition.y - i * 110);
                }

                var socialHead = UIToolkits.FindComponent<SocialHeadTexture>(itemTrans, "SocialHead");
                UIToolkits.FindComponent<UILabel>(itemTrans, "StageNum").text = nominaion.AvailabeStage.ToString();
                UIToolkits.FindComponent<UILabel>(itemTrans, "StarNum").text = nominaion.TotalStar.ToString();
                UIToolkits.FindComponent<UILabel>(itemTrans, "UserName").text = nominaion.DisplayName;
                UIToolkits.FindComponent<UILabel>(itemTrans, "Rank").text = (i + 1).ToString() + ".";
                // An already requested row shows the State sprite in place of the heart button, so
                // it cannot be requested again and the one-key add skips it.
                if (nominaion.HasSendRequest)
                {
                    UIToolkits.FindComponent<UISprite>(itemTrans, "State").gameObject.SetActive(true);
                    UIToolkits.FindComponent<UIButton>(itemTrans, "HeartBtn").gameObject.SetActive(false);
                }
                else
                {
                    UIToolkits.FindComponent<UISprite>(itemTrans, "State").gameObject.SetActive(false);
                    UIToolkits.FindComponent<UIButton>(itemTrans, "HeartBtn").gameObject.SetActive(true);
                }
                socialHead.TryDisplayHead(nominaion.HeadUrl);
            }
            else
            {
                itemTrans.gameObject.SetActive(false);
            }
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_userPanel.gameObject.activeSelf)
        {
            // Keeps the list collider centred on the panel's scroll offset each frame while the
            // list is visible.
            m_userCollider.center = new Vector3(0, m_userPanel.clipOffset.y);
        }
    }

    public void OnAddFriend(int index)
    {
        if (LocalUser.Current.NeedChangeName())
        {
            var win = UIWindowManager.Singleton.GetUIWindow<UIChangeName>();
            win.ShowChangeNameUI("需要填写昵称或进行账号登陆来添加好友", () => { });
            return;
        }

        // Marks the entry locally, sends the request message and redraws the rows so that row's
        // heart button is replaced.
        var nominaion = m_friendNominations[index];
        nominaion.HasSendRequest = true;
        CloudStore.Instance.UploadGameMessage(nominaion.UserId, KiiMsgType.SendFriendRequest);
        RefreshNominationFriends();
    }
}

/// <summary>
/// A variant that loads the recommendation list when shown and adds a one-key button that requests
/// every row still offering a heart, then closes.
/// </summary>
class UIAddFriendRecommend : UIAddFriend
{
    private UIButton m_oneKeyAddBtn;

    public override void OnCreate()
    {
        base.OnCreate();
        m_oneKeyAddBtn = GetChildComponent<UIButton>("OneKeyBtn");
        AddChildComponentMouseClick("OneKeyBtn", OneKeyAddBtn);
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            MapController.Instance.OnStageClicked(0);
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        m_oneKeyAddBtn.isEnabled = true;
        ShowAddFriendUI();
    }

    private void OneKeyAddBtn()
    {
        if (LocalUser.Current.NeedChangeName())
        {
            var win = UIWindowManager.Singleton.GetUIWindow<UIChangeName>();
            win.ShowChangeNameUI("��Ҫ��д�ǳƻ�����˺ŵ�½����Ӻ���", () => { });
            return;
        }

        // Only visible rows with an active heart button are requested. Each OnAddFriend call
        // redraws the rows, turning that row's heart off before the next row is checked.
        for (int i = 0; i < m_list.Count; i++)
        {
            if (m_list[i].gameObject.activeSelf && UIToolkits.FindComponent<UIButton>(m_list[i], "HeartBtn").gameObject.activeSelf)
            {
                OnAddFriend(i);
            }
        }

        // The one-key button stays disabled until OnShow enables it again.
        m_oneKeyAddBtn.isEnabled = false;
        LoginState.Instance.ClosePopUpWindow();
    }
}
