/*
 * Shows a bottom-bar leaderboard for the current stage with two tabs: friends ranked by their
 * stored stage scores, or world scores fetched asynchronously from CloudStore. OnCreate builds a
 * fixed pool of 20 row transforms and wires the tab, head and stage buttons. SelectTab animates
 * the tab highlight, sets m_displayFriend and calls RefreshFriendsRank. RefreshFriendsRank fills
 * the rows, calling RefreshMyInfo first so the local user's rank (m_myrank) is known before row
 * labels are numbered around it. Rows beyond the available data are hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIRankBottom : UIWindow
{

    UIScrollView m_scrollView;

    TweenPosition m_slidePos;

    /// <summary>
    /// Row pool of exactly 20 entries built in OnCreate; RefreshFriendsRank indexes it 0..19 and
    /// never resizes it.
    /// </summary>
    private List<Transform> m_friendTrans = new List<Transform>();
    Transform m_myinfo;

    UIButton m_tab1;
    UIButton m_tab2;
    UIButton m_timeStageBtn;
    UIButton m_currentTap;

    /// <summary>
    /// True while the friends tab is active; the async world callback also reads it to discard
    /// results that arrive after switching to friends.
    /// </summary>
    bool m_displayFriend = false;

    List<CloudFriendData> m_listFriendData;
    List<CloudLevelData> m_listWorldData;

    /// <summary>
    /// Local user's 1-based position computed by RefreshMyInfo; -1 means outside the top 20 in
    /// world mode and is shown as "--".
    /// </summary>
    int m_myrank = 0;

    public override void OnCreate()
    {
        base.OnCreate();

        m_scrollView = GetChildComponent<UIScrollView>("DragView");

        m_myinfo = GetChildComponent<Transform>("MyInfo");

        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");

        m_timeStageBtn = GetChildComponent<UIButton>("BtnRankBottom");

        Transform rankItem = GetChildComponent<Transform>("RankItem1");

        // Index 0 reuses the template row and indices 1..19 are clones, each shifted 170 units
        // right of the template, e.g. row 3 sits at template x + 510.
        for (int i = 0; i < 20; i++)
        {
            Transform rankItemClone = null;

            if (i > 0)
                rankItemClone = UIToolkits.Instantiate(rankItem.gameObject).transform;
            else
                rankItemClone = rankItem;

            rankItemClone.gameObject.SetActive(false);
            rankItemClone.transform.LocalPositionX(rankItem.localPosition.x + (170 * i));

            m_friendTrans.Add(rankItemClone);
        }

        GetChildComponent<Transform>("BottomAnchor").gameObject.SetActive(true);

        AddChildComponentMouseClick("TabBtn1", () =>
        {
            SelectTab(0);
        });

        AddChildComponentMouseClick("TabBtn2", () =>
        {
            SelectTab(1);
        });

        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");

        UIToolkits.AddChildComponentMouseClick(UIToolkits.FindComponent<UIButton>(m_myinfo, "SocialHead").gameObject, () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(string.Empty, string.Empty, string.Empty);
        });


        UISprite bg = GetChildComponent<UISprite>("FriendBottomBg");

        // Stretches the background to the application width plus one.
        bg.width = (int)(BaseApplication.BaseSingleton.Width + 1);

        m_timeStageBtn = GetChildComponent<UIButton>("BtnRankBottom");
        AddChildComponentMouseClick("BtnRankBottom", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIStageInfo>().ChangeBottom(UIWindowManager.Singleton.GetUIWindow<UITimeStage>());
        });
    }

    public override void OnShow()
    {

    }

    public void SelectTab(int tabindex = 0)
    {
        // Passing -1 leaves the tabs and the list untouched.
        if (tabindex != -1)
        {
            UIButton newTab = null;

            switch (tabindex)
            {
                case 0: newTab = m_tab1; m_displayFriend = true; RefreshFriendsRank(); break;
                case 1: newTab = m_tab2; m_displayFriend = false; RefreshFriendsRank(); break;
            }

            // The previously selected tab shrinks back and is re-enabled only when its reverse
            // scale finishes; EventDelegate.Set replaces any earlier onFinished handler rather
            // than adding another.
            if (m_currentTap != null && m_currentTap != newTab)
            {
                var currentBt = m_currentTap;
                TweenScale tabScale = m_currentTap.GetComponent<TweenScale>();
                tabScale.PlayReverse();
                EventDelegate.Set(tabScale.onFinished, () =>
                {
                    currentBt.enabled = true;
                });
            }

            m_currentTap = newTab;
            TweenScale newtabScale = newTab.GetComponent<TweenScale>();
            // Disabling the selected tab's button keeps it from being clicked again while it is
            // current.
            newTab.enabled = false;

            // The slider moves from its last target to the new tab's position, and the new tab's
            // scale-up starts only after the slide ends.
            m_slidePos.ResetToBeginning();
            m_slidePos.from = m_slidePos.to;
            m_slidePos.to = new Vector3(newTab.gameObject.transform.localPosition.x, newTab.gameObject.transform.localPosition.y, newTab.gameObject.transform.localPosition.z);
            m_slidePos.PlayForward();
            EventDelegate.Set(m_slidePos.onFinished, () =>
                {
                    newtabScale.PlayForward();
                });
        }

    }

    public void RefreshFriendsRank()
    {
        // Before login succeeds, the list is hidden and the loading indicator shown; nothing is
        // filled until RefreshFriendsRank runs again.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            m_scrollView.gameObject.SetActive(false);
            WindowHelper.LoadingData(this, true);
            return;
        }

        m_scrollView.gameObject.SetActive(true);
        WindowHelper.LoadingData(this, false);
        m_scrollView.ResetPosition();

        if(m_displayFriend)
        {
            // Keeps only friends who finished the current stage, sorted by that stage's score
            // highest first and capped at 20; Scores is 0-based while stage numbers are 1-based.
            m_listFriendData = CloudLoginManager.Instance.CurrentUser.Friends.Where(p => p.FinishedStage >= GlobalVars.CurStageNum)
                .OrderByDescending(p => p.Scores[GlobalVars.CurStageNum - 1]).Take(20).ToList();
            
            // Must run before the row loop, which numbers rows relative to m_myrank.
            RefreshMyInfo();

            for (int i = 0; i < 20; i++)
            {
                if (i < m_listFriendData.Count)
                {
                    CloudFriendData fd = m_listFriendData[i];
                    m_friendTrans[i].gameObject.SetActive(true);

                    SocialHeadTexture socialTex = UIToolkits.FindComponent<SocialHeadTexture>(m_friendTrans[i], "SocialHead");

                    // Rows at or after the user's slot are shifted by one so the user's rank is
                    // skipped; with m_myrank 3, rows 0 and 1 show 1 and 2, and row 2 shows 4.
                    if (i >= (m_myrank - 1))
                    {
                        UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "Rank").text = (i + 2).ToString();
                    }
                    else
                    {
                        UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "Rank").text = (i + 1).ToString();
                    }

                    socialTex.TryDisplayHead(fd.HeadUrl);
                    UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "PlayerName").text = fd.DisplayName;
                    UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "Score").text = fd.Scores[GlobalVars.CurStageNum - 1].ToString();

                    // fd is declared inside the loop, so each row's click handler opens its own
                    // friend's details.
                    UIToolkits.AddChildComponentMouseClick(socialTex.gameObject, () =>
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(fd.FriendUserId);
                    });
                }
                else
                {
                    m_friendTrans[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            WindowHelper.LoadingData(this, true);

            // The world query passes "Riddle" as the mode only in riddle flows, otherwise an empty
            // mode string.
            string gamemode = (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) ? "Riddle" : string.Empty;

            CloudStore.Instance.GetLevelScoreData(GlobalVars.CurStageNum, gamemode, list         =>
            {
                // Drops a response that arrives after the friends tab was selected.
                if (m_displayFriend)
                    return;

                m_listWorldData = list;

                RefreshMyInfo();

                WindowHelper.LoadingData(this, false);

                for (int i = 0; i < 20; i++)
                {
                    if (i < list.Count)
                    {
                        CloudLevelData ld = list[i];
                        m_friendTrans[i].gameObject.SetActive(true);

                        SocialHeadTexture socialTex = UIToolkits.FindComponent<SocialHeadTexture>(m_friendTrans[i], "SocialHead");

                        // An m_myrank of -1 (outside the top 20) fails the positive check, so
                        // labels run 1..20 unshifted.
                        if (i >= (m_myrank - 1) && m_myrank > 0)
                        {
                            UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "Rank").text = (i + 2).ToString();
                        }
                        else
                        {
                            UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "Rank").text = (i + 1).ToString();
                        }
                        
                        socialTex.TryDisplayHead(ld.Head);
                        UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "PlayerName").text = ld.DisplayName;
                        // The displayed score removes Star * 10000000 from Score; e.g. Score
                        // 30012345 with Star 3 shows 12345. RefreshMyInfo applies the same
                        // subtraction when ranking.
                        UIToolkits.FindComponent<UILabel>(m_friendTrans[i], "Score").text = (ld.Score - (ld.Star * 10000000)).ToString();

                        UIToolkits.AddChildComponentMouseClick(socialTex.gameObject, () =>
                        {
                            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(ld.UserId);
                        });
                    }
                    else
                    {
                        m_friendTrans[i].gameObject.SetActive(false);
                    }
                }

            }, null);
        }
    }

    void RefreshMyInfo()
    {
        // Both guards return before touching m_myrank, so the previously computed rank stays in
        // place.
        if (LocalUser.Current.StageScores.Length < GlobalVars.CurStageNum)
        {
            Debug.LogError("LocalUser.Current.StageScores.Length < GlobalVars.CurStageNum");
            return;
        }

        if (GlobalVars.CurStageNum <= 0)
        {
            Debug.LogError("GlobalVars.CurStageNum < 0");
            return;
        }

        int rankSum = 0;
        int windowSum = 0;
        if (m_displayFriend)
        {
            foreach (CloudFriendData fd in m_listFriendData)
            {
                // rankSum counts entries scoring strictly below the local user's score for this
                // stage; friends whose Scores array is too short are not counted.
                if (fd.Scores.Length >= GlobalVars.CurStageNum && fd.Scores[GlobalVars.CurStageNum - 1] < LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1])
                {
                    rankSum++;
                }
            }

            windowSum = m_listFriendData.Count;
        }
        else
        {
            foreach (CloudLevelData fd in m_listWorldData)
            {
                if ((fd.Score - (fd.Star * 10000000)) < LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1])
                {
                    rankSum++;
                }
            }

            windowSum = m_listWorldData.Count;
        }

        // Example: 8 entries with 3 below the user gives rank 8 - 3 + 1 = 6. With none below, the
        // user ranks after all entries; in world mode a result past 20 becomes -1.
        if (rankSum > 0)
        {
            m_myrank = windowSum - rankSum + 1;
        }
        else
        {
            m_myrank = windowSum + 1;
            if (!m_displayFriend && m_myrank > 20)
            {
                m_myrank = -1;
            }
        }


        SocialHeadTexture socialHead = UIToolkits.FindComponent<SocialHeadTexture>(m_myinfo, "SocialHead");

        UIToolkits.FindComponent<UILabel>(m_myinfo, "PlayerName").text = LocalUser.Current.GetDisplayName();
        UIToolkits.FindComponent<UILabel>(m_myinfo, "Score").text = LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1].ToString();
        socialHead.TryDisplayHead(CloudLoginManager.Instance.GetUserHeadStr());
        UIToolkits.FindComponent<UILabel>(m_myinfo, "Rank").text = m_myrank == -1 ? "--" : m_myrank.ToString();
    }
}
