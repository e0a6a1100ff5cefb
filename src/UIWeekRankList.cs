/*
 * Shows the weekly ranking popup. OnCreate clones one template row into rows named RankItem1 to
 * RankItem100. DisplayList finds those rows by name and fills them from
 * CloudStore.Instance.ChallengeWeekList. The player's own row is hidden in the list and drawn in a
 * separate pinned item instead, which OnUpdate moves every frame to follow the scrolled list.
 * Praising a player saves the change and redraws the list, so OnCreate must run before any
 * display.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIWeekRankList : UIWindow
{
    private Transform m_myRankItem;
    private Transform m_clipPanel;
    public override void OnCreate()
    {
        base.OnCreate();
        // Row 1 is the template. Copies 2 to 100 take its parent, scale and position, and
        // DisplayList spreads them out later.
        GameObject rankItem1 = GetChildComponent<Transform>("RankItem1").gameObject;
        for (int i = 2; i <= 100; i++)
        {
            GameObject rankItem = GameObject.Instantiate(rankItem1);
            rankItem.transform.parent = rankItem1.transform.parent;
            rankItem.transform.localScale = rankItem1.transform.localScale;
            rankItem.transform.localPosition = rankItem1.transform.localPosition;
            rankItem.name = "RankItem" + i;
        }

        m_myRankItem = GetChildComponent<Transform>("RankItemMySelf");
        m_clipPanel = GetChildComponent<Transform>("ClipPanel");
        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    /// <summary>
    /// Rows past the end of the list are hidden. The player's own row is hidden and its data goes
    /// to myRankItem. Every other row is placed, wired and filled. A ChallengeWeekRank of 0 means
    /// the player has no rank, so the pinned item is hidden.
    /// </summary>
    public void DisplayList(List<CloudChallengeMonthData> list, Transform myRankItem, Transform listTrans)
    {
        if (CloudStore.Instance.ChallengeWeekRank == 0)
        {
            myRankItem.gameObject.SetActive(false);
        }
        else
        {
            myRankItem.gameObject.SetActive(true);
        }

        for (int i = 0; i < 100; i++)
        {
            if (i > 99)
            {
                continue;
            }

            var item = listTrans.Find("RankItem" + (i + 1));

            if (i > list.Count - 1)
            {
                item.gameObject.SetActive(false);
                continue;
            }
            else
            {
                if (i == CloudStore.Instance.ChallengeWeekRank - 1)
                {
                    item.gameObject.SetActive(false);
                    RefreshRankItem(myRankItem, CloudStore.Instance.ChallengeWeekRank, list[i].UserName, list[i].Reputation, list[i].Head);
                }
                else
                {
                    item.gameObject.SetActive(true);

                    // Rows stack downward from 185, 52 units apart: index 0 sits at 185 and index
                    // 3 at 185 - 156 = 29.
                    item.LocalPositionY(185 - i * 52f);

                    var btnGoodjob = item.transform.FindComponent<UIButton>("GoodJobBtn");

                    if (list.Count > i)
                    {
                        // Copies the loop index so that each click handler keeps its own row and
                        // not the last value of i.
                        int tmpindex = i;
                        item.gameObject.AddChildComponentMouseClick(() =>
                        {
                            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[tmpindex].UserId, list[tmpindex].UserName, list[tmpindex].Head);
                        });

                        if (LocalUser.Current.CanSentiment(list[tmpindex].UserId))
                        {
                            btnGoodjob.isEnabled = true;
                            btnGoodjob.gameObject.SetActive(true);
                            btnGoodjob.gameObject.AddChildComponentMouseClick(() =>
                            {
                                CloudStore.Instance.GetOtherUserInfo(list[tmpindex].UserId, true, (userdata) =>
                                {
                                    userdata.PublicData.Sentiment++;
                                    userdata.PublicData.Save();
                                });
                                // Praise raises the other user's Sentiment through the fetched
                                // data and counts the praise locally. It records the praise so
                                // CanSentiment turns false, then redraws the list with the stored
                                // pinned item and clip panel.
                                LocalUser.Current.GameStatistics.TotalSentiment++;
                                LocalUser.Current.SaveSentimentRecord(list[tmpindex].UserId);
                                btnGoodjob.isEnabled = false;

                                HudManager.Instance.PraiseUser(list[tmpindex].UserId, btnGoodjob, () =>
                                {
                                });

                                DisplayList(CloudStore.Instance.ChallengeWeekList, m_myRankItem, m_clipPanel);
                            });
                        }
                        else
                        {
                            btnGoodjob.isEnabled = false;
                        }

                        var btn = item.GetComponent<UIButton>();
                        if (i % 2 == 0)
                        {
                            btn.normalSprite = "bg-wt-ranklist_bright";
                        }
                        else
                        {
                            btn.normalSprite = "bg-wt-ranklist_dark";
                        }
                        RefreshRankItem(item, i + 1, list[i].UserName, list[i].Reputation, list[i].Head);
                    }
                }
            }
        }
    }

    public void RefreshRankItem(Transform rankitem, int rank, string name, int reputation, string head)
    {
        UIButton btn = rankitem.GetComponent<UIButton>();
        if (rank == CloudStore.Instance.ChallengeWeekRank)
        {
            btn.normalSprite = "bg-wt-myscroe";
        }
        var crown = rankitem.FindComponent<UISprite>("crown");
        if (crown != null)
        {
            // Only ranks 1 to 3 show a crown, using sprite "no1" to "no3".
            if (rank <= 3 && rank > 0)
            {
                crown.gameObject.SetActive(true);
                crown.spriteName = "no" + rank;
            }
            else
            {
                crown.gameObject.SetActive(false);
            }
        }
        // Rank 0 stands for an unranked player and shows a placeholder mark instead of a number.
        if (rank == 0)
        {
            rankitem.FindComponent<UILabel>("Rank").text = "？";
        }
        else
        {
            rankitem.FindComponent<UILabel>("Rank").text = rank.ToString();
        }
        // Names over eight characters are cut: a ten-character name keeps its first eight plus
        // "...".
        rankitem.FindComponent<UILabel>("Name").text = name.Length <= 8 ? name : name.Substring(0, 8) + "...";
        rankitem.FindComponent<UILabel>("Score").text = reputation.ToString();
        var head_sprite = rankitem.FindComponent<SocialHeadTexture>("SocialHead");
        head_sprite.gameObject.SetActive(true);
        head_sprite.TryDisplayHead(head);
    }

    public override void OnShow()
    {
        base.OnShow();
        this.RefreshData();
    }

    public void RefreshData()
    {
        DisplayList(CloudStore.Instance.ChallengeWeekList, m_myRankItem, m_clipPanel);
        this.GetChildComponent<UILabel>("WeekRankCount").text = string.Format(Localization.Get("WeekRankCount"), CloudStore.Instance.ChallengeWeekList.Count.ToString());
        this.GetChildComponent<UILabel>("TimeTxt").text = string.Format(Localization.Get("RankWeek"), GlobalVars.ServerTime.Year, GlobalVars.ServerTime.WeekOfYear());
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        int rank = CloudStore.Instance.ChallengeWeekRank;
        // Ranks above 20 use the position of rank 16, which is 185 - 15 * 52 = -595, instead of
        // their real row.
        if (CloudStore.Instance.ChallengeWeekRank > 20)
        {
            rank = 16;
        }
        // The row position plus the clip panel's scroll gives where the row shows on screen. Rank
        // 5 with scroll 100 gives 185 - 208 + 100 = 77, so the pinned row sits over it.
        float localy = 185 - (rank - 1) * 52f;
        Vector3 localscroll = m_clipPanel.localPosition;
        float localoffset = localy + localscroll.y;
        float offset = localoffset;
        // Clamped to the range -242 to 185, so the pinned row stays at the top or bottom edge when
        // its real row scrolls out. Rank 1 with scroll 100 gives 285, which is held at 185.
        if (localoffset > 185)
        {
            offset = 185;
        }

        if (localoffset < -185 - 57)
        {
            offset = -185 - 57;
        }
        m_myRankItem.LocalPositionY(offset);
    }
}
