/*
 * Lets the player choose friends and send them a request: ask for a life (type 0), ask for unlock
 * help on the current stage (type 1), or ask for help with the timed riddle stage (type 2).
 * ShowFriendRequestUI sets the type and pops up the window, and OnShow switches to type 2 while on
 * the riddle screen and selects everyone. RefreshFriends loads the eligible friends into a fixed
 * set of 20 head slots. The send button saves a one-day cooldown on each selected friend and,
 * after a successful save, uploads the matching game message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class UIFriendsRequest : UIWindow
{
    private Transform m_empty;

    private Transform m_friend;

    /// <summary>
    /// Selection flags line up by index with the head slots and with m_listFriendData, so slot i
    /// stands for friend i.
    /// </summary>
    private bool[] m_select = new bool[20];

    private List<Transform> m_listTrans = new List<Transform>();

    private UILabel m_infoTxt;

    private UILabel m_emptyTipTxt;

    /// <summary>
    /// 0 asks for a life, 1 asks for unlock help, and 2 asks for riddle time help.
    /// </summary>
    private int m_type;

    private List<CloudFriendData> m_listFriendData;

    public UIFriendsRequest()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        Transform headTemplate = base.GetChildComponent<Transform>("Head1");
        this.m_empty = base.GetChildComponent<Transform>("Empty");
        this.m_friend = base.GetChildComponent<Transform>("Friend");
        this.m_empty.gameObject.SetActive(false);
        this.m_infoTxt = base.GetChildComponent<UILabel>("IntroText0");
        this.m_emptyTipTxt = base.GetChildComponent<UILabel>("EmptyTipTxt");
        // Builds 20 head slots. Slot 0 reuses the template, and the others are clones of it.
        for (int i = 0; i < 20; i++)
        {
            Transform slot;
            if (i > 0)
            {
                slot = UIToolkits.Instantiate(headTemplate.gameObject).transform;
            }
            else
            {
                slot = headTemplate;
            }
            // Lays the slots out in rows of three, 150 apart horizontally and 160 apart
            // vertically. For example, i = 7 gives column 1 and row 2, so the slot sits at x +
            // 150, y - 320.
            slot.localPosition = new Vector3(headTemplate.transform.localPosition.x + (float)(i % 3 * 150), headTemplate.transform.localPosition.y - (float)(i / 3 * 160), 0f);
            slot.gameObject.SetActive(false);
            UIToolkits.AddChildComponentMouseClick(slot.GetComponent<UIButton>().gameObject, new EventDelegate.Callback(this.OnHeadClick));
            this.m_listTrans.Add(slot);
        }
        this.AddChildComponentMouseClick("CloseBtn", new EventDelegate.Callback(delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        }));
        this.AddChildComponentMouseClick("AddFriendBtn", new EventDelegate.Callback(delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
        }));
        this.AddChildComponentMouseClick("SendBtn", new EventDelegate.Callback(delegate
        {
            bool anySelected = false;
            // Because RefreshFriends clears the flags of slots beyond the friend count, any index
            // still selected here has a matching entry in m_listFriendData.
            for (int i = 0; i < this.m_select.Length; i++)
            {
                if (this.m_select[i])
                {
                    // fd is declared inside the loop, so each save callback captures its own
                    // friend.
                    CloudFriendData fd = this.m_listFriendData[i];
                    if (this.m_type == 0)
                    {
                        // 60 * 60 * 24 * 1 is 86400 seconds, so this friend can be asked again one
                        // server day from now. Any type other than 0 sets SendHelpTime instead.
                        fd.RequestHeartTime = GlobalVars.ServerTime.AddSeconds(60.0 * 60.0 * 24.0 * 1.0);
                    }
                    else
                    {
                        fd.SendHelpTime = GlobalVars.ServerTime.AddSeconds(60.0 * 60.0 * 24.0 * 1.0);
                    }
                    fd.Save(delegate(CloudObject d, CloudRequestState state)
                    {
                        // Messages are uploaded only after the cooldown has been saved
                        // successfully. Type 1 sends the current stage number, and type 2 also
                        // records the friend as asked for this riddle.
                        if (state.ResponseSuccess)
                        {
                            if (this.m_type == 0)
                            {
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskHeart, null, null, string.Empty);
                            }
                            else if (this.m_type == 1)
                            {
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskUnLockHelp, null, null, GlobalVars.CurStageNum.ToString());
                            }
                            if (this.m_type == 2)
                            {
                                RiddleManager.Singleton.AddAskedHelpFriends(fd.FriendUserId);
                                RiddleManager.Singleton.SaveAskedHelpFriendsData();
                                // Formats the message as the riddle stage number and the reward
                                // progress, separated by a comma.
                                string msgstr = string.Format("{0},{1}", RiddleManager.Singleton.CurStageNum, RiddleManager.Singleton.GetCurrentRewardProgress());
                                CloudStore.Instance.UploadGameMessage(fd.FriendUserId, KiiMsgType.AskReduceRiddleTime, null, null, msgstr);
                            }
                        }
                    });
                    anySelected = true;
                }
            }
            // The notice appears once, when at least one friend was selected. It does not wait for
            // the saves to finish.
            if (anySelected)
            {
                UIMessageBox.Show("请求已发送！", false, null, "通知");
            }
        }));
    }

    private void OnHeadClick()
    {
        // Finds which slot was clicked by matching the clicked button's transform against the slot
        // list, then redraws so that slot's selected marker follows the toggled flag.
        int index = this.m_listTrans.IndexOf(UIButton.current.transform);
        this.m_select[index] = !this.m_select[index];
        this.RefreshFriends();
    }

    public override void OnShow()
    {
        base.OnShow();
        // The riddle screen always forces type 2, whatever type ShowFriendRequestUI set.
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            this.m_type = 2;
        }
        // Starts with every slot selected. RefreshFriends then clears the flags of slots that have
        // no friend.
        for (int i = 0; i < this.m_select.Length; i++)
        {
            this.m_select[i] = true;
        }
        this.RefreshFriends();
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        // Closing the friend picker on the riddle screen brings back the riddle time-reduction
        // window.
        if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleReduceTime>());
        }
    }

    public void RefreshFriends()
    {
        // When the player is not logged in, only the empty panel and its tip are shown, and the
        // method returns before the friend list or the slots are touched.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            this.m_friend.gameObject.SetActive(false);
            this.m_empty.gameObject.SetActive(true);
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
            {
                this.m_emptyTipTxt.text = Localization.Get("FriendUnlockRiddle");
            }
            else
            {
                this.m_emptyTipTxt.text = Localization.Get("FriendGetHeart");
            }
            return;
        }
        // Ends the loading state that ShowFriendRequestUI begins.
        WindowHelper.LoadingData(this, false, null);
        if (this.m_type == 0)
        {
            // Keeps only the friends whose cooldown time is now or already past, meaning the
            // difference from the server time is zero or less.
            this.m_listFriendData = (from p in CloudLoginManager.Instance.CurrentUser.Friends
                                     where (p.RequestHeartTime - GlobalVars.ServerTime).TotalSeconds <= 0.0
                                     select p).ToList<CloudFriendData>();
        }
        else if (this.m_type == 1)
        {
            this.m_listFriendData = (from p in CloudLoginManager.Instance.CurrentUser.Friends
                                     where (p.SendHelpTime - GlobalVars.ServerTime).TotalSeconds <= 0.0
                                     select p).ToList<CloudFriendData>();
        }
        else
        {
            this.m_listFriendData = RiddleManager.Singleton.GetCanHelpFriends();
        }
        // Only the first 20 friends get a slot. Unused slots are hidden and deselected, so Send
        // never reaches past the end of the list.
        for (int i = 0; i < 20; i++)
        {
            if (i < this.m_listFriendData.Count)
            {
                this.m_listTrans[i].gameObject.SetActive(true);
                SocialHeadTexture socialHeadTexture = UIToolkits.FindComponent<SocialHeadTexture>(this.m_listTrans[i], "SocialHead");
                socialHeadTexture.TryDisplayHead(this.m_listFriendData[i].HeadUrl);
                UISprite selectedMarker = UIToolkits.FindComponent<UISprite>(this.m_listTrans[i], "Selected");
                UILabel nameLabel = UIToolkits.FindComponent<UILabel>(this.m_listTrans[i], "NameLabel");
                nameLabel.text = this.m_listFriendData[i].DisplayName;
                if (this.m_select[i])
                {
                    selectedMarker.gameObject.SetActive(true);
                }
                else
                {
                    selectedMarker.gameObject.SetActive(false);
                }
            }
            else
            {
                this.m_listTrans[i].gameObject.SetActive(false);
                this.m_select[i] = false;
            }
        }
        // The empty panel is shown when no friend qualifies. Otherwise the friend panel is shown
        // and the intro text depends on the current app flow.
        if (this.m_listFriendData == null || this.m_listFriendData.Count == 0)
        {
            this.m_friend.gameObject.SetActive(false);
            this.m_empty.gameObject.SetActive(true);
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
            {
                this.m_emptyTipTxt.text = Localization.Get("FriendUnlockRiddle");
            }
            else
            {
                this.m_emptyTipTxt.text = Localization.Get("FriendGetHeart");
            }
        }
        else
        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
            {
                this.m_infoTxt.text = Localization.Get("FriendUnlockRiddle");
            }
            else
            {
                this.m_infoTxt.text = Localization.Get("MessageTip");
            }
            this.m_empty.gameObject.SetActive(false);
            this.m_friend.gameObject.SetActive(true);
        }
    }

    public void ShowFriendRequestUI(int type = 0)
    {
        // The type is set before the window is popped up.
        this.m_type = type;
        BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
        // Turns on the loading state, which RefreshFriends turns off once the friend list has been
        // filled.
        WindowHelper.LoadingData(this, true, null);
        if (type == 0)
        {
            this.m_infoTxt.text = Localization.Get("MessageTip");
        }
        else
        {
            this.m_infoTxt.text = Localization.Get("MessageTip1");
        }
    }
}
