/*
 * Drives a two-tab social popup: a friends list ranked by stars and a message inbox, both drawn
 * into fixed pools of 50 pre-built rows. OnCreate builds the row pools once and wires every
 * button. Row clicks find their row index by looking up the clicked button's parent in m_list1 or
 * m_list2, then use that index in m_listFriend or m_listMsg, so row order must match list order.
 * SelectTab switches tabs, calls RefreshFriends or RefreshMessage, and animates the slider. The
 * active state of m_btnGroup2 doubles as the "deleting friends" mode flag, and OnUpdate ticks
 * heart-request countdowns on the friends tab.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class UISocial : UIWindow
{
    UIScrollView        m_friendList;
    BoxCollider         m_userCollider;
    UIPanel             m_userPanel;

	UIButton            m_tab1;
	UIButton            m_tab2;
    UIButton            m_cancleBtn;
    UIButton            m_onekeyBtn;
    // sliding button
    TweenPosition       m_slidePos;

	Transform           m_friend;
	Transform           m_message;

	Transform           m_btnGroup1;
	Transform           m_btnGroup2;
    Transform           m_btnGroup3;
	
	/// <summary>
	/// tips
	/// </summary>
	UILabel             m_emptyTxt;
	UISprite            m_emptyImg;

    // my info
    Transform           m_myinfo;

    /// <summary>
    /// One checkbox flag per friend row; its size matches the 50-row pool, and index i refers to
    /// m_list1[i] and m_listFriend[i].
    /// </summary>
    bool[]              m_friendSelects = new bool[50];

    /// <summary>
    /// Row pools for the friends tab (m_list1) and the messages tab (m_list2), each filled with 50
    /// rows in OnCreate and reused on every refresh.
    /// </summary>
    List<Transform>     m_list1 = new List<Transform>();
	List<Transform>     m_list2 = new List<Transform>();
    /// <summary>
    /// Data shown in the message rows; RefreshMessage reloads it from the user's messages only when
    /// it is empty, so entries kept here survive refreshes.
    /// </summary>
    List<CloudMessageData>  m_listMsg = new List<CloudMessageData>();
    List<CloudFriendData>   m_listFriend = new List<CloudFriendData>();

    /// <summary>
    /// Parallel lists filled by RefreshFriends: label i counts down to time i in OnUpdate; both
    /// must keep the same length and order.
    /// </summary>
    List<UILabel>       m_updateLbls = new List<UILabel>();
    List<DateTime>      m_sendLifeTime = new List<DateTime>();

    // Current pos
    UIButton            m_currentTap;
    /// <summary>
    /// -1 means no tab chosen yet; SelectTab ignores -1, so OnShow does nothing until a tab has
    /// been picked.
    /// </summary>
    int                 m_selectTabIndex = -1;
    /// <summary>
    /// The local user's 1-based place among friends, computed in RefreshMyInfo and read by
    /// RefreshFriends to leave a gap in the friend rank numbers.
    /// </summary>
    int                 m_myrank = 0;
	//-------------------------------------------------------------------------
	public UISocial() : base()
	{

	}
	//-------------------------------------------------------------------------
	public override void OnCreate()
	{
        base.OnCreate();
        m_userCollider = GetChildComponent<BoxCollider>("FriendList");
        m_userPanel = GetChildComponent<UIPanel>("FriendList");
        m_friendList = GetChildComponent<UIScrollView>("FriendList");
        m_friend = GetChildComponent<Transform>("Friend");
        m_message = GetChildComponent<Transform>("Message");
        Transform friendItem = GetChildComponent<Transform>("FriendItem");
		Transform messageItem = GetChildComponent<Transform>("MessageItem");

		m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_btnGroup1 = GetChildComponent<Transform>("BtnGroup1");
        m_btnGroup2 = GetChildComponent<Transform>("BtnGroup2");
        m_btnGroup3 = GetChildComponent<Transform>("BtnGroup3");

        m_emptyImg = GetChildComponent<UISprite>("EmptyImg");
        m_emptyTxt = GetChildComponent<UILabel>("EmptyMsg");

        m_myinfo = GetChildComponent<Transform>("MyInfoItem");
        m_cancleBtn = GetChildComponent<UIButton>("CancelBtn");
        m_onekeyBtn = GetChildComponent<UIButton>("OneKeyBtn");

        // clicked my user head
        UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<Transform>(m_myinfo, "SocialHead").gameObject, () =>
        {
            // The local user's own head passes empty strings for all three arguments, while friend
            // and message rows pass a user id.
            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
        });

        // Builds the 50 friend rows; the count must stay equal to m_friendSelects.Length and the
        // 50 used in RefreshFriends.
        for (int i = 0; i < 50; i++)
        {
            GameObject btnObj = null;
            // Row 0 reuses the scene template itself and the rest are clones, so RefreshFriends
            // can position every row relative to m_list1[0].
            if (i > 0)
                btnObj = UIToolkits.Instantiate(friendItem.gameObject);
            else
                btnObj = friendItem.gameObject;

            btnObj.gameObject.SetActive(false);

            UIButton headBtn = UIToolkits.FindComponent<UIButton>(btnObj.transform, "HeartBtn");
            UIToolkits.AddChildComponentMouseClick(headBtn.gameObject, () =>
            {
                headBtn.gameObject.SetActive(false);

                // The row index is found at click time from UIButton.current rather than the loop
                // variable, so the handler matches whatever friend RefreshFriends last put in that
                // row.
                int idx = m_list1.IndexOf(UIButton.current.transform.parent);

                var friendData = m_listFriend[idx];
                // Blocks further requests to this friend for 86400 seconds (24 hours);
                // RefreshFriends then shows a countdown until this time passes.
                friendData.RequestHeartTime = GlobalVars.ServerTime.AddSeconds(86400);
                friendData.Save((CloudObject d, CloudRequestState state) =>
                {
                    // The AskHeart message is only uploaded when the save succeeded and the friend
                    // last logged in at most 4 days ago; otherwise only the cooldown is stored.
                    if ((GlobalVars.ServerTime - friendData.LastLoginTime).TotalDays <= 4 && state.ResponseSuccess == true)
                    {
                        CloudStore.Instance.UploadGameMessage(friendData.FriendUserId, KiiMsgType.AskHeart, null, null, string.Empty);
                    }
                });

                // Runs at once without waiting for the save, so the row switches to the countdown
                // right away.
                RefreshFriends();
            });

			UIButton stateBtn = UIToolkits.FindComponent<UIButton>(btnObj.transform, "State");
			UIToolkits.AddChildComponentMouseClick(stateBtn.gameObject, () =>
                {
                    // Toggles the row's checkbox sprite and its flag together; DelBtn1 later
                    // deletes every friend whose flag is true.
                    int idx = m_list1.IndexOf(UIButton.current.transform.parent);
                    if (!m_friendSelects[idx])
                    {
                        UIButton.current.pixelSnap = false;
                        UIButton.current.normalSprite = "CheckBox-on";
                        m_friendSelects[idx] = true;
                    }
                    else
                    {
                        UIButton.current.pixelSnap = false;
                        UIButton.current.normalSprite = "CheckBox-off";
                        m_friendSelects[idx] = false;
                    }
                }
            );

            UIButton headBtn1 = UIToolkits.FindComponent<UIButton>(btnObj.transform, "SocialHead");
            UIToolkits.AddChildComponentMouseClick(headBtn1.gameObject, () =>
            {
                int idx = m_list1.IndexOf(UIButton.current.transform.parent);
                UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_listFriend[idx].FriendUserId, string.Empty, string.Empty);
            });

            m_list1.Add(btnObj.transform);
		}

		for (int i = 0; i < 50; i++)
		{
            GameObject btnObj = null;
            if (i > 0)
                btnObj = UIToolkits.Instantiate(messageItem.gameObject);
            else
                btnObj = messageItem.gameObject;
            btnObj.gameObject.SetActive(false);

            UIButton b = UIToolkits.FindComponent<UIButton>(btnObj.transform, "Btn1");
            UIToolkits.AddChildComponentMouseClick(b.gameObject, OnReadMessage);

            UIButton b1 = UIToolkits.FindComponent<UIButton>(btnObj.transform, "Btn2");
			UIToolkits.AddChildComponentMouseClick(b1.gameObject, OnReadMessage1);
			m_list2.Add(btnObj.transform);

			UIButton headBtn1 = UIToolkits.FindComponent<UIButton>(btnObj.transform, "SocialHead");
			UIToolkits.AddChildComponentMouseClick(headBtn1.gameObject, () =>
			{
				int idx = m_list2.IndexOf(UIButton.current.transform.parent);
				UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(m_listMsg[idx].FromUserId, string.Empty, string.Empty);
			});
		}

        // click canncle button
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // Closing discards selections and both data lists, so the next RefreshMessage reloads
            // messages from the user.
            for (int i = 0; i < m_friendSelects.Length; i++)
            {
                m_friendSelects[i] = false;
            }
            m_listMsg.Clear();
            m_listFriend.Clear();
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        //click add friend button
        AddChildComponentMouseClick("AddFriendBtn", () =>
        {
            // Adding friends requires a name first; otherwise the change-name window opens with an
            // empty callback.
            if (LocalUser.Current.NeedChangeName())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI("需要填写昵称或进行账号登陆来添加好友",()=> { });
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
            }
        });

        AddChildComponentMouseClick("AddFriendBtn1", () =>
        {
            if (LocalUser.Current.NeedChangeName())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI("需要填写昵称或进行账号登陆来添加好友", () => { });
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
            }
        });

        // Clicked destory friend button
        AddChildComponentMouseClick("DelFriendBtn", () =>
        {
            m_btnGroup2.gameObject.SetActive(true);
            m_btnGroup1.gameObject.SetActive(false);

            RefreshFriends();
        });

        // Delete friend btn click
        AddChildComponentMouseClick("DelBtn1", () =>
        {
            // Counts the checked rows; with none checked the button does nothing and no dialog
            // opens.
            int delcount = m_friendSelects.Count(p => p);
            if(delcount != 0)
            {
                UIMessageBox.ShowConfirm("确定要删除所有好友吗？", true, () =>
                {
                    LoginState.Instance.ClosePopUpWindow(true, false);
                }, () =>
                {
                    // The first callback only closes the popup; this second one performs the
                    // deletion and adds the number of checked rows to the statistics.
                    LocalUser.Current.GameStatistics.DeleteFriendCount += delcount;
                    // Walks m_listFriend by index, relying on m_friendSelects being aligned with
                    // it; each checked friend is dropped locally and a delete is sent, and the map
                    // stages refresh when it completes.
                    for (int i = 0; i < m_listFriend.Count; i++)
                    {
                        if (m_friendSelects[i])
                        {
                            CloudLoginManager.Instance.CurrentUser.Friends.Remove(m_listFriend[i]);
                            CloudStore.Instance.DeleteFriend(m_listFriend[i].FriendUserId, () =>
                            {
                                MapController.Instance.RefreshMapStages();
                            });

                            m_friendList.ResetPosition();
                        }
                    }

                    // After deleting, selections are cleared and the window returns to the normal
                    // button group before rebuilding the rows.
                    for (int i = 0; i < m_friendSelects.Length; i++)
                    {
                        m_friendSelects[i] = false;
                    }
                    m_btnGroup2.gameObject.SetActive(false);
                    m_btnGroup1.gameObject.SetActive(true);
                    LoginState.Instance.ClosePopUpWindow(true, false);

                    RefreshFriends();
                }, "取消", "确认", "通知");
            }
        });

        // Clicked cancel delete friend button
        AddChildComponentMouseClick("DelBtn2", () =>
        {
            // Leaving delete mode clears every checkbox flag and swaps the button groups back;
            // RefreshFriends then hides the checkboxes again because m_btnGroup2 is inactive.
            for (int i = 0; i < m_friendSelects.Length; i++)
            {
                m_friendSelects[i] = false;
            }
            m_btnGroup2.gameObject.SetActive(false);
            m_btnGroup1.gameObject.SetActive(true);

            RefreshFriends();
        });

        // Clicked read all messages button
        AddChildComponentMouseClick("OneKeyBtn", () =>
        {
            // Reads every unread message in one pass, applying the same daily caps as
            // OnReadMessage: heart gifts are skipped once FriendHeart reaches 5, heart requests
            // once SendFriendHeart reaches 10.
            bool readallmsg = false;
            string gethearttips = string.Empty;
            if (m_listMsg != null && m_listMsg.Count > 0)
            {
                foreach (var msg in m_listMsg)
                {
                    if (!msg.IsRead)
                    {
                        if (msg.MsgType == KiiMsgType.SendGiftHeart || msg.MsgType == KiiMsgType.SendAskHeart)
                        {
                            // A capped message stays unread and only the tip text is set; if both
                            // caps are hit, the tip shown is from the last capped message.
                            if (CloudLoginManager.Instance.CurrentUser.FriendHeart >= 5)
                            {
                                gethearttips = Localization.Get("MessageGetHeartLimit");
                                continue;
                            }
                            CloudLoginManager.Instance.CurrentUser.FriendHeart++;
                        }

                        if (msg.MsgType == KiiMsgType.AskHeart)
                        {
                            if (CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
                            {
                                gethearttips = Localization.Get("MessageHeartLimit");
                                continue;
                            }
                            CloudLoginManager.Instance.CurrentUser.SendFriendHeart++;
                        }

                        // Messages of any other type are read with no limit check.
                        msg.Read(null, null);
                        readallmsg = true;
                    }
                }

                // Refresh and upload happen only if at least one message was read, so a click
                // where every message hit a cap changes nothing but shows the tip.
                if (readallmsg)
                {
                    RefreshMessage();

                    CloudLoginManager.Instance.UploadUserData(null, null);
                    CloudLoginManager.Instance.RefreshMyPublicData();
                }

                if (!string.IsNullOrEmpty(gethearttips))
                {
                    UIMessageBox.Show(gethearttips, true, null, "通知");
                }
            }
        });

        // Clicked the tab1 button
        AddChildComponentMouseClick("TabBtn1", () =>
        {
            SelectTab(0);
        });

        // Clicked the tab2 button
        AddChildComponentMouseClick("TabBtn2", () => {
			SelectTab(1);
		});

        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
    }

    public void SelectTab(int tabindex = 0)
    {
        // Index -1 means no tab, and any value other than 0 or 1 leaves btn null and skips the
        // block; the case chosen also refreshes that tab's content.
        if (tabindex != -1)
        {
            UIButton btn = null;
            switch (tabindex)
            {
                case 0:
                    btn = m_tab1;
                    RefreshFriends();
                    break;
                case 1:
                    btn = m_tab2;
                    RefreshMessage();
                    break;
            }

            // The previously selected tab shrinks back and is re-enabled only when its reverse
            // scale tween finishes; reselecting the same tab skips this.
            if (m_currentTap != null && m_currentTap != btn)
            {
                UIButton currentBt = m_currentTap;
                TweenScale currentScale = m_currentTap.GetComponent<TweenScale>();
                currentScale.PlayReverse();
                EventDelegate.Set(currentScale.onFinished, () =>
                {
                    currentBt.enabled = true;
                });
            }
            m_currentTap = btn;
            m_selectTabIndex = tabindex;
            
            // The selected tab button is disabled so it cannot be clicked again while it is
            // current.
            TweenScale tabScale = btn.GetComponent<TweenScale>();
            btn.enabled = false;

            m_slidePos.ResetToBeginning();
            // The slide starts from where the last slide ended and moves to the new tab's x and z,
            // keeping the slider's own y.
            m_slidePos.from = m_slidePos.to;
            m_slidePos.to = new Vector3(btn.transform.localPosition.x, m_slidePos.to.y, btn.transform.localPosition.z);
            m_slidePos.PlayForward();

            // The tab's scale-up plays only after the slide finishes, chaining the two animations.
            EventDelegate.Set(m_slidePos.onFinished, () =>
            {
                tabScale.PlayForward();
            });
        }
    }

    void RefreshMyInfo()
    {
        // The local user's star total, compared against each friend's TotalStars to compute
        // m_myrank.
        var totalstars = LocalUser.Current.StageStars.Sum();
        m_myinfo.gameObject.SetActive(true);
        var head = UIToolkits.FindComponent<SocialHeadTexture>(m_myinfo, "SocialHead");
        UIToolkits.FindComponent<UILabel>(m_myinfo, "StageNum").text = LocalUser.Current.StageAvailableCount.ToString();
        UIToolkits.FindComponent<UILabel>(m_myinfo, "StarNum").text = totalstars.ToString();
        UIToolkits.FindComponent<UILabel>(m_myinfo, "UserName").text = LocalUser.Current.GetDisplayName();
        UIToolkits.FindComponent<UILabel>(m_myinfo, "FriendCount").text = string.Format(Localization.Get("TxtFriendLimit"), m_listFriend.Count + "/20");
        

        head.TryDisplayHead(CloudLoginManager.Instance.CurrentUser.HeadUrl);

        // Counts friends with strictly fewer stars than the local user; friends with equal stars
        // rank above the local user.
        var rank = 0;
        foreach (var frienddata in m_listFriend)
        {
            if (frienddata.TotalStars < totalstars)
                rank++;
        }

        // Example: 5 friends, 2 with fewer stars gives rank 5 - 2 + 1 = 4; none with fewer gives
        // 6, the place after every friend.
        if (rank > 0)
            m_myrank = m_listFriend.Count - rank + 1; 
        else
            m_myrank = m_listFriend.Count + 1;

        UIToolkits.FindComponent<UILabel>(m_myinfo, "Rank").text = m_myrank.ToString();
    }

    /// <summary>
    /// start refresh friends list
    /// </summary>
    void RefreshFriends()
    {
        WindowHelper.LoadingData(this, false, null);
        m_listFriend.Clear();
        // Friends are sorted by TotalStars, highest first, and capped at 50 to fit the row pool.
        m_listFriend = CloudLoginManager.Instance.CurrentUser.Friends.OrderByDescending(p => p.TotalStars).Take(50).ToList();
        // Must run after m_listFriend is reloaded and before the row loop, because the rank labels
        // below read m_myrank.
        RefreshMyInfo();
        m_sendLifeTime.Clear();
        m_updateLbls.Clear();

        m_friend.gameObject.SetActive(true);
        m_friendList.gameObject.SetActive(true);
        m_message.gameObject.SetActive(false);
        m_btnGroup3.gameObject.SetActive(false);

        // The normal button group shows only when delete mode (m_btnGroup2) is off.
        m_btnGroup1.gameObject.SetActive(!m_btnGroup2.gameObject.activeSelf);

        m_emptyImg.transform.parent.gameObject.SetActive(false);

        // Every pooled row is visited: rows up to the friend count are filled, the rest hidden.
        for (int i = 0; i < 50; i++)
        {
            var uiobj = m_list1[i];
            if (i < m_listFriend.Count)
            {
                var frienddata = m_listFriend[i];
                uiobj.gameObject.SetActive(true);
                // Rows are stacked below row 0 at 120 units each for the BillingCrush skin and 110
                // otherwise.
                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                    uiobj.LocalPositionY(m_list1[0].transform.localPosition.y - i * 120);
                else
                    uiobj.LocalPositionY(m_list1[0].transform.localPosition.y - i * 110);

                var head = UIToolkits.FindComponent<SocialHeadTexture>(uiobj, "SocialHead");
                UIToolkits.FindComponent<UILabel>(uiobj, "StageNum").text = frienddata.AvailabeStage.ToString();
                UIToolkits.FindComponent<UILabel>(uiobj, "StarNum").text = frienddata.Stars.Sum().ToString();
                UIToolkits.FindComponent<UILabel>(uiobj, "UserName").text = frienddata.DisplayName;

                // Skips the local user's place in the numbering. Example with m_myrank 4: rows 0
                // to 2 show 1 to 3, and rows 3 and 4 show 5 and 6.
                if (i >= (m_myrank - 1))
                {
                    UIToolkits.FindComponent<UILabel>(uiobj, "Rank").text = (i + 2).ToString();
                }
                else
                {
                    UIToolkits.FindComponent<UILabel>(uiobj, "Rank").text = (i + 1).ToString();
                }

                var heartBtn = UIToolkits.FindComponent<UIButton>(uiobj, "HeartBtn");
                var selectbtn = UIToolkits.FindComponent<UIButton>(uiobj, "State");
                var TimeCount = UIToolkits.FindComponent<UILabel>(uiobj, "TimeCount");
                var LastLoginTime = UIToolkits.FindComponent<UILabel>(uiobj, "LastLoginTime");

                head.TryDisplayHead(frienddata.HeadUrl);
                // Delete mode shows the checkbox and days since last login instead of the heart
                // button and countdown.
                if (m_btnGroup2.gameObject.activeSelf)
                {
                    TimeCount.gameObject.SetActive(false);
                    heartBtn.gameObject.SetActive(false);
                    selectbtn.gameObject.SetActive(true);
                    LastLoginTime.gameObject.SetActive(true);

                    // Days are truncated; more than 365 is shown as 1, and 0 uses its own text
                    // with no number.
                    int day = (int)(GlobalVars.ServerTime - frienddata.LastLoginTime).TotalDays;
                    if (day > 365)
                        day = 1;

                    if (day == 0)
                        LastLoginTime.text = Localization.Get("FriendLastLogin1");
                    else
                        LastLoginTime.text = string.Format(Localization.Get("FriendLastLogin"), day);
                }
                else
                {
                    LastLoginTime.gameObject.SetActive(false);
                    heartBtn.gameObject.SetActive(true);
                    selectbtn.gameObject.SetActive(false);
                    selectbtn.normalSprite = "CheckBox-off";

                    // A request time still in the future means the cooldown is running: the label
                    // and time are registered for OnUpdate and the heart button stays hidden.
                    if ((frienddata.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds > 0 )
                    {
                        m_sendLifeTime.Add(frienddata.RequestHeartTime);
                        m_updateLbls.Add(TimeCount);
                        heartBtn.gameObject.SetActive(false);
                        TimeCount.gameObject.SetActive(true);
                    }
                    else
                    {
                        heartBtn.gameObject.SetActive(true);
                        TimeCount.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                uiobj.gameObject.SetActive(false);
            }
        }

        // With no friends, the list, my-info row and both normal button groups are hidden, and the
        // empty picture and button group 3 are shown.
        if (m_listFriend.Count == 0)
        {
            m_myinfo.gameObject.SetActive(false);
            m_friendList.gameObject.SetActive(false);
            m_btnGroup1.gameObject.SetActive(false);
            m_btnGroup2.gameObject.SetActive(false);
            m_btnGroup3.gameObject.SetActive(true);

            m_emptyImg.transform.parent.gameObject.SetActive(true);
            m_emptyImg.spriteName = "Pic-charactor-gameover";
            m_emptyTxt.text = Localization.Get("FriendEmpty");
        }

    }

    /// <summary>
    /// start refresh messages
    /// </summary>
    public void RefreshMessage()
    {
        WindowHelper.LoadingData(this, false, null);
        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(true);

        // Only an empty list is reloaded, so messages kept in m_listMsg after OnReadMessage stay
        // visible as read rows.
        if (m_listMsg.Count == 0)
        {
            // Filters out AgreeUnLockHelp and SendReduceRiddleTime messages and keeps at most 50,
            // the size of the row pool.
            m_listMsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp && p.MsgType != KiiMsgType.SendReduceRiddleTime).Take(50).ToList();
        }

        m_emptyImg.transform.parent.gameObject.SetActive(false);

        m_onekeyBtn.gameObject.SetActive(true);

        // Every pooled row is visited: rows within the message count are filled, the rest hidden.
        for (int i = 0; i < m_list2.Count; i++)
        {
            if (i < m_listMsg.Count)
            {
                var messageData = m_listMsg[i];
                UIButton btn = null;
                UIButton btn1 = null;
                UILabel content = null;
                SocialHeadTexture head = null;

                m_list2[i].gameObject.SetActive(true);
                // Message rows stack at 125 units for the BillingCrush skin and 110 otherwise,
                // measured from row 0.
                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                    m_list2[i].LocalPositionY(m_list2[0].localPosition.y - 125 * i);
                else
                    m_list2[i].LocalPositionY(m_list2[0].localPosition.y - 110 * i);

                btn = UIToolkits.FindComponent<UIButton>(m_list2[i], "Btn1");
                btn.gameObject.SetActive(true);
                btn1 = UIToolkits.FindComponent<UIButton>(m_list2[i], "Btn2");
                // Btn2 is first hidden, then shown again below with its label set, so every unread
                // message shows it.
                btn1.gameObject.SetActive(false);
                content = UIToolkits.FindComponent<UILabel>(m_list2[i], "Content");
                head = UIToolkits.FindComponent<SocialHeadTexture>(m_list2[i], "SocialHead");

                UIToolkits.FindComponent<UILabel>(m_list2[i], "UserName").text = messageData.DisplayName;

                var sprite = UIToolkits.FindComponent<UISprite>(btn.transform, "Sprite");
                var label = UIToolkits.FindComponent<UILabel>(btn.transform, "Label");
                var state = UIToolkits.FindComponent<UISprite>(m_list2[i], "State");
                state.gameObject.SetActive(false);

                var txtLbl = UIToolkits.FindComponent<UILabel>(btn1.transform, "Label");
                txtLbl.text = Localization.Get("UIMessageFriendRequest2");
                btn1.gameObject.SetActive(true);

                // Sets Btn1's label by message type; heart gifts also show the extra sprite and
                // shift the label left to make room.
                if (messageData.MsgType == KiiMsgType.SendGiftHeart || messageData.MsgType == KiiMsgType.SendAskHeart)
                {
                    label.transform.LocalPositionX(-13);
                    label.text = Localization.Get("UIMessageGetHeart");
                    sprite.gameObject.SetActive(true);
                }
                else if (messageData.MsgType == KiiMsgType.AskUnLockHelp || messageData.MsgType == KiiMsgType.AskHeart)
                {
                    label.transform.LocalPositionX(0);
                    label.text = Localization.Get("UIMessageSendHeart");
                    sprite.gameObject.SetActive(false);
                }
                else if(messageData.MsgType == KiiMsgType.AskReduceRiddleTime)
                {
                    label.transform.LocalPositionX(0);
                    label.text = Localization.Get("UIMessageReduceRiddle");
                    sprite.gameObject.SetActive(false);
                }
                else if(messageData.MsgType == KiiMsgType.SendFriendRequest)
                {
                    label.transform.LocalPositionX(0);
                    sprite.gameObject.SetActive(false);
                    label.text = Localization.Get("UIMessageFriendRequest1");
                }

                // A read message hides both buttons and shows the State sprite instead.
                if (messageData.IsRead)
                {
                    btn.gameObject.SetActive(false);
                    btn1.gameObject.SetActive(false);
                    state.gameObject.SetActive(true);
                }

                if (messageData.MsgType == KiiMsgType.AskReduceRiddleTime)
                {
                    string txt = Localization.Get("MessageType"+ ((int)messageData.MsgType).ToString());
                    // MsgData must split into exactly two parts, a stage and a riddle index.
                    // Example: "12,0" shows stage 12 with the name under key UIRiddleName1, since
                    // the index is shifted by one.
                    var msgs = messageData.MsgData.Split(',');
                    if (msgs.Length == 2)
                    {
                        var stage = msgs[0].ToInt();
                        var idx = msgs[1].ToInt();
                        var riddlename = Localization.Get("UIRiddleName" + (idx + 1).ToString());
                        content.text = string.Format(txt, stage,riddlename);
                    }
                }
                else
                {
                    // Other types use the text keyed "MessageType" plus the numeric enum value.
                    content.text = Localization.Get("MessageType" + ((int)messageData.MsgType).ToString());
                }
                string headurl = "1";

                // A local friend record's head url takes priority over the one stored in the
                // message; an empty result falls back to "1".
                var localfriendData = CloudStore.Instance.GetFriend(messageData.FromUserId);
                if(localfriendData == null)
                    headurl = messageData.HeadUrl;
                else
                    headurl = localfriendData.HeadUrl;
                if(string.IsNullOrEmpty(headurl))
                    headurl = "1";

                head.TryDisplayHead(headurl);
            }
            else
            {
                m_list2[i].gameObject.SetActive(false);
            }
        }

        // With no messages, the message panel and the one-key button are hidden and the empty
        // picture is shown.
        if (m_listMsg.Count == 0)
        {
            m_message.gameObject.SetActive(false);

            m_emptyImg.transform.parent.gameObject.SetActive(true);
            m_emptyImg.spriteName = "Pic-charactor-gameover";
            m_emptyTxt.text = Localization.Get("MsgEmpty");

            m_onekeyBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Btn2 handler: removes the message from the user's messages, sends a delete, and drops it
    /// from m_listMsg so the row disappears on refresh.
    /// </summary>
    void OnReadMessage1()
    {
        var idx = m_list2.IndexOf(UIButton.current.transform.parent);
        var removeMsgdata = m_listMsg[idx];

        CloudLoginManager.Instance.CurrentUser.Messages.Remove(removeMsgdata);
        removeMsgdata.Delete(null);

        // If this empties m_listMsg, RefreshMessage reloads from the user's messages, which no
        // longer contain this one.
        m_listMsg.Remove(removeMsgdata);
        RefreshMessage();
    }

    /// <summary>
    /// Btn1 handler: checks the limit for the message type, applies it, marks the message read, and
    /// keeps it in m_listMsg so its row stays.
    /// </summary>
    void OnReadMessage()
    {
        var idx = m_list2.IndexOf(UIButton.current.transform.parent);
        var removeMsgdata = m_listMsg[idx];
        if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
        {
            // Friend requests are refused once 20 friends have an empty SocialPlateformId; friends
            // with one are not counted.
            if (CloudLoginManager.Instance.CurrentUser.Friends.Count(p => string.IsNullOrEmpty(p.SocialPlateformId)) >= 20)
            {
                UIMessageBox.Show(string.Format(Localization.Get("UIAddFriendError3"), CloudStore.CloudFriendMaxNum), true);
                return;
            }
        }
        bool senthear = false;
        if (removeMsgdata.MsgType == KiiMsgType.SendGiftHeart || removeMsgdata.MsgType == KiiMsgType.SendAskHeart)
        {
            if (CloudLoginManager.Instance.CurrentUser.FriendHeart >= 5)
            {
                UIMessageBox.Show("今日已经无法领取更多的体力了", true);
                return;
            }
            else
            {
                senthear = true;
                CloudLoginManager.Instance.CurrentUser.FriendHeart++;
                // The one-key and cancel buttons stay disabled until the flying heart animation
                // started from this row completes.
                m_onekeyBtn.isEnabled = false;
                m_cancleBtn.isEnabled = false;
                HudManager.Instance.PlayFlyItem(PurchasedItem.Item_AddOneHeart, UIButton.current.transform.parent.parent, 1, () =>
                {
                    m_onekeyBtn.isEnabled = true;
                    m_cancleBtn.isEnabled = true;
                });
            }
        }

        // Answering a heart request counts against SendFriendHeart, capped at 10; at the cap the
        // method returns before reading.
        if (removeMsgdata.MsgType == KiiMsgType.AskHeart)
        {
            if (CloudLoginManager.Instance.CurrentUser.SendFriendHeart >= 10)
            {
                UIMessageBox.Show("每人可以每天领取5个体力并赠送10个体力", true);
                return;
            }
            else
            {
                senthear = true;
                CloudLoginManager.Instance.CurrentUser.SendFriendHeart++;
            }
        }

        // For friend requests, the map stages and friend list refresh only after the read
        // completes.
        removeMsgdata.Read(()=> {

            if (removeMsgdata.MsgType == KiiMsgType.SendFriendRequest)
            {
                MapController.Instance.RefreshMapStages();
                RefreshFriends();
            }
        }, null);
        // Removed from the user's messages but not from m_listMsg, so the row is redrawn below
        // with its read state.
        CloudLoginManager.Instance.CurrentUser.Messages.Remove(removeMsgdata);
        RefreshMessage();

        // User data is uploaded only when a heart counter changed.
        if (senthear)
        {
            CloudLoginManager.Instance.UploadUserData(null, null);
        }
    }

    /// <summary>
    /// Entry point: resets the tab, opens the popup with both panels hidden, and opens the messages
    /// tab if any messages pass the filter, otherwise the friends tab.
    /// </summary>
    public void ShowSocialUI()
    {
        m_selectTabIndex = -1;
        LoginState.Instance.PopUpWindow(this);
        m_friend.gameObject.SetActive(false);
        m_message.gameObject.SetActive(false);
        m_emptyImg.transform.parent.gameObject.SetActive(false);

        // Loads messages here so the check below can decide the starting tab; RefreshMessage then
        // keeps this list because it is not empty.
        m_listMsg = CloudLoginManager.Instance.CurrentUser.Messages.Where(p => p.MsgType != KiiMsgType.AgreeUnLockHelp && p.MsgType != KiiMsgType.SendReduceRiddleTime).Take(50).ToList();
        if (m_listMsg.Count > 0)
            SelectTab(1);
        else
            SelectTab(0);
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();

        // Once the hide animation finishes, the window leaves delete mode so it reopens with the
        // normal buttons.
        m_btnGroup2.gameObject.SetActive(false);
        m_btnGroup1.gameObject.SetActive(true);
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Emptying both lists makes the next RefreshMessage reload from the user's messages.
        m_listFriend.Clear();
        m_listMsg.Clear();
    }

    public override void OnShow()
    {
        base.OnShow();

        // Clears all checkbox flags, then reselects the last tab; while the index is -1 this does
        // nothing.
        for (int i = 0; i < m_friendSelects.Length; i++)
        {
            m_friendSelects[i] = false;
        }

        SelectTab(m_selectTabIndex);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Countdowns only tick while the friends tab is selected.
        if (m_selectTabIndex != 0) 
            return;
        for (int i = 0; i < m_updateLbls.Count; i++)
        {
            // The remaining time is shown as the first 8 characters of the TimeSpan text. Example:
            // 5 h 12 min 33.4 s shows "05:12:33".
            var timespan = m_sendLifeTime[i] - GlobalVars.ServerTime;
            if (timespan.TotalSeconds > 0)
            {
                m_updateLbls[i].text = string.Format(Localization.Get("FriendHeartCountDown"), (timespan.ToString()).Substring(0, 8));
            }
            else
            {
                // An expired cooldown rebuilds the friend rows, which also rebuilds both countdown
                // lists without that entry; i-- makes the loop check the same index again in the
                // rebuilt lists.
                RefreshFriends();
                i--;
            }
        }

        // Each frame the collider is recentred on the panel's clip offset y, so it follows the
        // scrolled list.
        m_userCollider.center = new Vector3(0, m_userPanel.clipOffset.y);
    }
}
