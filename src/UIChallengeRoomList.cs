using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIChallengeRoomList : UIWindow
{
    private GameObject m_roomItem;
    private Transform m_myRoomItem;
    private List<Transform> m_roomItemList = new List<Transform>();
    private List<CloudRoom> m_roomList;
    private FilterType m_curFilter;
    private UILabel m_noRoomLabel;

    public override void OnCreate()
    {
        base.OnCreate();
        m_curFilter = FilterType.Recomanded;
        m_roomItem = GetChildComponent<Transform>("RoomItem1").gameObject;
        m_roomItem.SetActive(false);

        float whScale = BaseApplication.BaseSingleton.Height / 1136.0f;
        if (whScale < 1.0f)
        {
            mUIObject.transform.localScale = new Vector3(whScale, whScale, 1);
        }
        //初始化自己
        m_myRoomItem = UIToolkits.FindChild(mUIObject.transform, "RankHead");

        m_noRoomLabel = GetChildComponent<UILabel>("NoRoomLabel");

        AddChildComponentMouseClick("CloseBtn", () => 
        {
            HideWindow(true);
        });

        AddChildComponentMouseClick("TargetMode0", () =>
        {
            m_curFilter = FilterType.Recomanded;
            refreshData(m_curFilter);
        });

        AddChildComponentMouseClick("TargetMode1", () =>
        {
            m_curFilter = FilterType.Star1;
            refreshData(m_curFilter);
        });

        AddChildComponentMouseClick("TargetMode2", () =>
        {
            m_curFilter = FilterType.Star2;
            refreshData(m_curFilter);
        });

        AddChildComponentMouseClick("TargetMode3", () =>
        {
            m_curFilter = FilterType.Star3;
            refreshData(m_curFilter);
        });
    }


    public override void OnShow()
    {
        base.OnShow();
        m_curFilter = FilterType.Recomanded;
        var toggle = GetChildComponent<UIToggle>("TargetMode0");
        toggle.SetWithoutTrigger(true);

        m_noRoomLabel.gameObject.SetActive(false);

        m_roomList = ChallengeManager.ChallengeRooms;
        refreshData(m_curFilter);
        RefreshMyItem(m_myRoomItem);
    }

    void RefreshMyItem(Transform roomTran)
    {
        var number = UIToolkits.FindComponent<UILabel>(roomTran, "Name");
        int roomID = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;
        if (roomID > 10000)
        {
            roomID = roomID - 10000;
        }
        number.text = string.Format(Localization.Get("ChallengeRoomText"), roomID);
        for (int j = 0; j < 3; j++)
        {
            var head = UIToolkits.FindComponent<SocialHeadTexture>(roomTran, "SocialHead" + (j + 1));
            var names = UIToolkits.FindComponent<UILabel>(roomTran, "PlayerName" + (j + 1));

            List<CloudChallenge> list = RankManager.Singleton.GetRankList();
            if (list.Count > j)
            {
                if (!list[j].ChallengeName.Equals(string.Empty))
                {
                    names.gameObject.SetActive(true);
                    head.gameObject.SetActive(true);
                    head.TryDisplayHead(list[j].HeadUrl);
                    names.text = list[j].ChallengeName;
                }
                else
                {
                    names.gameObject.SetActive(false);
                    head.gameObject.SetActive(false);
                }
            }
            else
            {
                names.gameObject.SetActive(false);
                head.gameObject.SetActive(false);
            }
        }
    }

    void ChangeRoom(int roomID)
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        UILoading.ShowLoading(null, 25.0f, null);
        CloudStore.Instance.ChangeChallengeRoom(roomID, () =>
        {
            HideWindow(true);
            RankManager.Singleton.ClearCache();
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().InitCloudData();
            Timer.AddDelayFunc(() =>
            {
                if (RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Succeed)
                {
                    return true;
                }
                return false;
            },
            () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindowRefresh();
                UILoading.HideLoading(null);
            });
        }, () =>
        {
            UILoading.HideLoading(null);
            UIMessageBox.Show("一旦更换房间会导致挑战失败", true, null, "通知");
        });
    }
    /// <summary>
    /// 刷新Item
    /// </summary>
    /// <param name="roomTran"></param>
    void RefreshItem(Transform roomTran, CloudRoom room)
    {
        var number = UIToolkits.FindComponent<UILabel>(roomTran, "Name");
        int roomID = room.RoomId;
        if (roomID > 10000)
        {
            roomID = roomID - 10000;
        }
        number.text = string.Format(Localization.Get("ChallengeRoomText"), roomID);
        //设置Top用户头像
        for (int j = 0; j < 3; j++)
        {
            var head = UIToolkits.FindComponent<SocialHeadTexture>(roomTran, "SocialHead" + (j + 1));
            var names = UIToolkits.FindComponent<UILabel>(roomTran, "PlayerName" + (j + 1));
            var joinBtn = UIToolkits.FindComponent<UIButton>(roomTran, "JoinBtn");
            var busyStatus = UIToolkits.FindComponent<UISprite>(roomTran, "RoomBusyStatus");
            if (room.EmptyPosition > 500)
            {
                busyStatus.spriteName = "WT_Room_color-g";
            }
            else if (room.EmptyPosition > 200)
            {
                busyStatus.spriteName = "WT_Room_color-y";
            }
            else
            {
                busyStatus.spriteName = "WT_Room_color-r";
            }
            //设置星级
            var sprite = UIToolkits.FindComponent<UISprite>(roomTran, "Stars");
            if (room.Area == 0)
            {
                sprite.spriteName = "WT_Room_level-1";
            }
            else if (room.Area == 1)
            {
                sprite.spriteName = "WT_Room_level-2";
            }
            else if (room.Area == 2)
            {
                sprite.spriteName = "WT_Room_level-3";
            }
            UIToolkits.AddChildComponentMouseClick(joinBtn.gameObject, () =>
            {
                if (ChallengeManager.HasChallengeToday())
                {
                    UIMessageBox.ShowConfirm("更换挑战房间将会导致挑战记录失效，确定要更换吗？", true, () =>
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                    }, () =>
                    {
                        ChangeRoom(room.RoomId);
                    }, "取消", "确认", "通知");
                }
                else
                {
                    ChangeRoom(room.RoomId);
                }
            });

            if (!room.Top3[j].ChallengeName.Equals(string.Empty))
            {
                head.TryDisplayHead("Head" + room.Top3[j].HeadUrl);
                names.text = room.Top3[j].ChallengeName;
            }
            else
            {
                names.gameObject.SetActive(false);
                head.gameObject.SetActive(false);
            }
        }
    }

    private void refreshData(FilterType filter)
    {
        foreach (Transform trans in m_roomItemList)
        {
            Object.Destroy(trans.gameObject);
        }
        m_roomItemList.Clear();
        int i = 0;
        m_roomList = m_roomList.OrderByDescending(p => p.EmptyPosition).ToList();
        foreach (CloudRoom r in m_roomList)
        {
            if (r.RoomId == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId)
            {
                continue;
            }
            if (r.State == 0)
            {
                continue;
            }
            if (filter != FilterType.Recomanded)
            {
                if ((filter != FilterType.Star1 || r.Area != 0) &&
                    (filter != FilterType.Star2 || r.Area != 1) &&
                    (filter != FilterType.Star3 || r.Area != 2))
                {
                    continue;
                }
            }
            GameObject go = Object.Instantiate(m_roomItem) as GameObject;
            m_roomItemList.Add(go.transform);
            go.transform.parent = m_roomItem.transform.parent;
            go.transform.localScale = m_roomItem.transform.localScale;
            go.transform.localPosition = new Vector3(0, 313 - i * 190, 0);
            go.SetActive(true);
            RefreshItem(go.transform, r);
            i++;
        }
        if (i == 0)
        {
            m_noRoomLabel.gameObject.SetActive(true);
        }
        else
        {
            m_noRoomLabel.gameObject.SetActive(false);
        }
    }
}
