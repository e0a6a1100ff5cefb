/*
 * Fills a popup with up to a given number of friends from
 * SocialDatas.Instance.FriendsOutsideGameList. Each friend is shown as a toggleable head cloned
 * from the single Head1 template. ShowFriends runs on every show: it destroys the previous clones,
 * marks a random subset of the list, lays the chosen friends out in a four-column grid and records
 * their IDs in display order. The select-all toggle drives every head toggle. The send button
 * walks the heads in that same order, so head i pairs with ID i. Both buttons close the popup and
 * then run the callback stored by the last ShowFriends call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIInviteFriendsPop : UIWindow
{
    /// <summary>
    /// Head transforms in display order; index 0 is always the Head1 template and the rest are
    /// clones this window creates and destroys.
    /// </summary>
    private Transform[] m_socialHeads;
    /// <summary>
    /// One flag per entry of FriendsOutsideGameList, true where that friend was picked for display.
    /// </summary>
    private bool[] m_randomSelected;
    private Transform m_friendTrans;
    private Action m_callBack;
    /// <summary>
    /// Friend IDs in the same order as m_socialHeads, so both share one index.
    /// </summary>
    private List<string> m_showedFriendsIDList = new List<string>();

    private UILabel m_IntroText;
    private UIToggle m_selectAllToggle;

    public override void OnCreate()
    {
        base.OnCreate();
        
        m_friendTrans = GetChildComponent<Transform>("Head1");
        m_IntroText = GetChildComponent<UILabel>("IntroText");

        m_selectAllToggle = GetChildComponent<UIToggle>("SelectAll");
        EventDelegate.Add(m_selectAllToggle.onChange, SelectAll);
        AddChildComponentMouseClick("SendBtn", () =>
        {
            // Head i and m_showedFriendsIDList[i] describe the same friend, so checked heads map
            // straight to their IDs.
            List<string> sendList = new List<string>();
            for (int i = 0; i < m_socialHeads.Length; i++)
            {
                var toggle = m_socialHeads[i].GetComponent<UIToggle>();
                if (toggle.value == true)
                {
                    sendList.Add(m_showedFriendsIDList[i]);
                }
            }

            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);

            if (m_callBack != null)
            {
                m_callBack();
            }
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);

            if (m_callBack != null)
            {
                m_callBack();
            }
        });
    }

    /// <summary>
    /// Copies the select-all state onto every head toggle currently in m_socialHeads.
    /// </summary>
    public void SelectAll()
    {
        foreach (Transform tran in m_socialHeads)
        {
            var toggle = tran.GetComponent<UIToggle>();
            toggle.value = m_selectAllToggle.value;
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // OnShow always passes the defaults, so at most 40 friends are shown and no callback is
        // kept.
        ShowFriends();
    }
    
    public void ShowFriends( int limitCount = 40, Action callback = null)
    {
        if (GameEnviroment.Instance.EnableGA)
        {
        }
        m_selectAllToggle.value = true;
        var scrollView = UIToolkits.FindComponent<UIScrollView>(mUIObject.transform, "DragPanel");
        scrollView.ResetPosition();
        // The day of year is written to GlobalVars and persisted through DB only when it differs
        // from the stored one.
        if (GlobalVars.LastInvitedFriendsDay != DateTime.Now.DayOfYear)
        {
            GlobalVars.LastInvitedFriendsDay = DateTime.Now.DayOfYear;
            DB.SetInt("LastInvitedFriendsDay", GlobalVars.LastInvitedFriendsDay);
        }

        m_callBack = callback; 
        m_showedFriendsIDList.Clear();

        // Clones from the previous show are destroyed, but the template survives because it is
        // reused as head 0.
        if (m_socialHeads != null)
        {
            foreach (var tran in m_socialHeads)
            {
                if (tran != m_friendTrans)
                {
                    GameObject.Destroy(tran.gameObject);
                }
            }

            m_socialHeads = null;
        }
        // Caps the head count at the list size; for example, 25 friends with the default 40 gives
        // 25 heads.
        if (limitCount > SocialDatas.Instance.FriendsOutsideGameList.Count)
        {
            limitCount = SocialDatas.Instance.FriendsOutsideGameList.Count;
        }
        m_socialHeads = new Transform[limitCount];
        if (limitCount > 0)
        {
            m_socialHeads[0] = m_friendTrans;
        }

        m_randomSelected = new bool[SocialDatas.Instance.FriendsOutsideGameList.Count];
        // Picks at random only when there are more friends than heads. Each draw starts at a
        // random index and probes forward, wrapping around, to the first unpicked friend, so
        // exactly limitCount distinct friends get marked. For example, with 50 friends, a draw of
        // 49 that is already taken moves on to 0.
        if (limitCount != SocialDatas.Instance.FriendsOutsideGameList.Count)
        {
            MyRandom rad = new MyRandom(DateTime.Now.Millisecond);
            for (int i = 0; i < limitCount; i++)
            {
                int index = rad.Next(0, SocialDatas.Instance.FriendsOutsideGameList.Count);
                for (int j = 0; j < SocialDatas.Instance.FriendsOutsideGameList.Count; j++)
                {
                    if (!m_randomSelected[(index + j) % SocialDatas.Instance.FriendsOutsideGameList.Count])
                    {
                        m_randomSelected[(index + j) % SocialDatas.Instance.FriendsOutsideGameList.Count] = true;
                        break;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < SocialDatas.Instance.FriendsOutsideGameList.Count; i++)
            {
                m_randomSelected[i] = true;
            }
        }

        {
            int srcIndex = 0;
            int showIndex = 0;
            // Walks the list in its own order, so shown friends keep list order rather than draw
            // order; srcIndex follows the list and showIndex the head slot.
            foreach (var friendSocialUser in SocialDatas.Instance.FriendsOutsideGameList)
            {
                if (m_randomSelected[srcIndex] == false)
                {
                    srcIndex++;
                }
                else
                {
                    Transform friendTranform;
                    if (showIndex == 0)
                    {
                        friendTranform = m_socialHeads[0];
                    }
                    else
                    {
                        var go = GameObject.Instantiate(m_friendTrans.gameObject);
                        m_socialHeads[showIndex] = go.transform;
                        friendTranform = m_socialHeads[showIndex];
                        friendTranform.parent = m_friendTrans.parent;
                        friendTranform.localScale = Vector3.one;
                    }
                    // Four columns 120 apart and rows 135 apart; showIndex 5 lands in column 1,
                    // row 1, giving (-71, 80).
                    int x = -191 + (showIndex%4)*120;
                    int y = 215 - (showIndex/4)*135;
                    friendTranform.localPosition = new Vector3(x, y, 0);

                    Transform friendTransform = friendTranform;
                    SocialUser friendUser = friendSocialUser;
                    // Head images load staggered through locals captured per friend: slot 0 after
                    // 0.2 s, slot 5 after 0.95 s.
                    Timer.AddDelayFunc(0.2f + showIndex * 0.15f, () =>
                    {
                        var socialHeadTexture1 = UIToolkits.FindComponent<SocialHeadTexture>(friendTransform, "SocialHead");
                        socialHeadTexture1.TryDisplayHead(friendUser.ImgUrl);
                    });

                    var nameLabel = UIToolkits.FindComponent<UILabel>(friendTranform, "NameLabel");
                    nameLabel.text = friendSocialUser.Name;

                    m_showedFriendsIDList.Add(friendSocialUser.Id);

                    showIndex++;
                    srcIndex++;
                }
            }
        }
    }
}
