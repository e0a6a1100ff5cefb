/*
 * Keeps the daily challenge leaderboard in one shared instance, filled either from the cloud or
 * from a bundled list plus the player's saved score. InitChallengeData asks the cloud store for
 * the user count, rank, ranked list and rooms. If the player's room is gone or not open, it
 * switches rooms and reloads; otherwise it marks success and calls back. InitChallengeLocalData
 * instead builds a ranked slice around the player. Both stamp m_lastRequestTime so
 * IsCachedDataAvailable can reuse results for a minute, and the Quit methods store or upload the
 * final score before clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RankManager
{
    public enum LoadingState
    {
        Idle,
        Loading,
        Succeed,
        Failed
    }

    public static RankManager Singleton { get; private set; }

	public LoadingState CurLoadingState{ get; set;}

    public static bool IsCommitingChallengeResult = false;

    public int CurrChallengeUserCount;

    public int MyRank;

    List<CloudChallenge> m_rankList = new List<CloudChallenge>();
    List<CloudRoom> m_roomlist = new List<CloudRoom>();
    Action m_loadingRankCallBack;

	bool m_isLoadingRank;
	float m_lastRequestTime;
	float m_lastUpdateTime;

    /// <summary>
    /// A second construction throws, so only one instance ever becomes Singleton.
    /// </summary>
    public RankManager()
    {
        if (Singleton != null)
        {
            throw new System.Exception();
        }
        Singleton = this;
        OnCreate();
    }

    public List<CloudChallenge> GetRankList()
    {
        return m_rankList;
    }

	public bool IsLoadingRank()
	{
		return m_isLoadingRank;
	}

    public void OnCreate()
    {
        
    }

    /// <summary>
    /// Uploads the final score and progress with the server time only when submitData is true, then
    /// always resets both and unloads the game's pets.
    /// </summary>
    public void QuitChallenge(bool submitData)
	{
        #region 参赛结束后提交最后的成绩
        if (submitData)
        {
            CloudStore.Instance.UploadChallengeData(ChallengeManager.CurrChallengeScore, ChallengeManager.CurrChallengeProgress,
                GlobalVars.ServerTime, false);
        }
        #endregion

        ChallengeManager.CurrChallengeScore = 0;
        ChallengeManager.CurrChallengeProgress = 0;
        PetManager.Singleton.UnLoadPetsForGame();
    }

	public bool IsCachedDataAvailable()
	{
		if( m_lastRequestTime == 0 )
		{
			return false;
		}
			
		// Cached data counts only after a successful load and for under 60 seconds; ClearCache
		// zeroes the stamp so the first check fails and a reload is forced.
		if( CurLoadingState == LoadingState.Succeed && Timer.GetSysTimeSinceStartUp() - m_lastRequestTime < 60f )
		{
			return true;
		}

		return false;
	}

	public void ClearCache()
	{
		m_lastRequestTime = 0f;
	}

    /// <summary>
    /// On failure the callback is never invoked, and callers see only CurLoadingState becoming
    /// Failed. After a successful room change it calls itself again with the same arguments, so the
    /// lists are reloaded for the new room.
    /// </summary>
    public void InitChallengeData(Action callBack, bool needCheckRoomAvailable = false)
    {
        m_rankList.Clear();
        m_roomlist.Clear();
        MyRank = -1;

		m_isLoadingRank = true;
		CurLoadingState = LoadingState.Loading;
        CurrChallengeUserCount = -1;

        CloudStore.Instance.GetChallengeList((usercouct, rank, ranklist, roomlist) =>
        {
            CurrChallengeUserCount = usercouct;
            MyRank = rank;
            m_rankList = ranklist;
            m_roomlist = roomlist;

            m_isLoadingRank = false;
			// Zero lets Update refresh the player's own entry right away.
			m_lastUpdateTime = 0;

            CloudRoom room = roomlist.FirstOrDefault(p => p.RoomId == CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);
            // A missing room, or any State other than 1, triggers a move to another room.
            if (room == null || room.State != 1)
            {
                //如果我当前的房间已经结束了，就找一个新的开始的房间换进去
                Debug.Log("Found my room closed room = " + CloudLoginManager.Instance.CurrentUser.ChallengeRoomId);
                // Picks the room with the most empty positions among those whose State is not 0,
                // with more than 10 free places and Area1 not "activity".
                CloudRoom availableRoom = roomlist
                    .OrderByDescending(p => p.EmptyPosition)
                    .FirstOrDefault(p => p.State != 0 && p.EmptyPosition > 10 && p.Area1 != "activity");

                if (availableRoom == null)
                {
                    OnError();
                }
                else
                {
                    CloudStore.Instance.ChangeChallengeRoom(availableRoom.RoomId,
                        () => { InitChallengeData(callBack, needCheckRoomAvailable); },
                        () => { OnError(); });
                }
            }
            else
            {
				m_lastRequestTime = Timer.GetSysTimeSinceStartUp();
				CurLoadingState = LoadingState.Succeed;
                callBack.Invoke();

                CloudStore.Instance.GetChallengeLevelScoreRankList(1, 0, true);
            }
        }, () =>
		{
            m_isLoadingRank = false;
            OnError();
        });
    }

    void OnError()
    {
        CurLoadingState = LoadingState.Failed;
    }

	/// <summary>
	/// Once more than a second has passed since m_lastUpdateTime, copies the signed-in user's
	/// current head URL and display name into their own entry in the loaded list, so profile edits
	/// show on the board.
	/// </summary>
	public void Update()
	{
		if( Timer.GetSysTimeSinceStartUp() - m_lastUpdateTime > 1.0f
			&& m_rankList != null && m_rankList.Count > 0 )
		{
			var user = m_rankList.FirstOrDefault( p => p.UserId == CloudLoginManager.Instance.CurrentUser.UserId );
			if( user != null )
			{
				user.HeadUrl = CloudLoginManager.Instance.CurrentUser.HeadUrl;
				user.ChallengeName = CloudLoginManager.Instance.CurrentUser.DisplayName;
			}
		}
	}


    #region 获取本地挑战排名数据
    List<CloudChallenge> m_localChallengeUserData = new List<CloudChallenge>();
    /// <summary>
    /// MyRank is one-based. Up to rank 20, the top 20 entries are shown. Beyond that come the top
    /// 10, the five entries just above the player, a built entry for the player and up to four
    /// below. For MyRank 30 that is indices 0–9, then 24–28, then the player, then 29–32.
    /// </summary>
    public void InitChallengeLocalData(Action callBack)
    {
        //读取配置文件
        if (m_localChallengeUserData.Count == 0)
        {
            LoadLocalChallengeUserData();
        }

        int myChallengeScore;
        int myChallengeLevel;
        CalMyRank(out myChallengeScore, out myChallengeLevel);

        m_rankList.Clear();
        if (MyRank <= 20 || MyRank == 0)
        {
            for (int i = 0; i < 20 && i < m_localChallengeUserData.Count; i++)
            {
                m_rankList.Add(m_localChallengeUserData[i]);
            }
        }
        else
        {
            for (int i = 0; i < 10 && i < m_localChallengeUserData.Count; i++)
            {
                m_rankList.Add(m_localChallengeUserData[i]);
            }

            int offset = MyRank - 6;
            if (offset <= 10)
            {
                offset = 20;
            }
            for (int i = offset; i < MyRank - 1 && i < m_localChallengeUserData.Count; i++)
            {
                m_rankList.Add(m_localChallengeUserData[i]);
            }

            if (MyRank != 0)
            {
                CloudChallenge data = new CloudChallenge();
                data.ChallengeName = LocalUser.Current.DisplayName;
                data.ChallengeLevel = myChallengeLevel;
                // Uses the same packing as the bundled data, so level outweighs score: level 3
                // with 5000 points gives 30005000.
                data.ChallengeScore = myChallengeScore + myChallengeLevel * 10000000;
                data.HeadUrl = LocalUser.Current.LocalHead;
                m_rankList.Add(data);

                for (int i = MyRank - 1; i < MyRank + 3 && i < m_localChallengeUserData.Count; i++)
                {
                    m_rankList.Add(m_localChallengeUserData[i]);
                }
            }
        }

        m_lastRequestTime = Timer.GetSysTimeSinceStartUp();
        CurLoadingState = LoadingState.Succeed;
        callBack.Invoke();
    }

    void LoadLocalChallengeUserData()
    {
        CapsConfig.LoadConfigFile("LocalChallengeUser", (values) =>
        {
            CloudChallenge challengeData = new CloudChallenge();
            challengeData.ChallengeName = values[0];
            challengeData.ChallengeLevel = values[2].ToInt();
            // Level is packed above the score, so sorting by ChallengeScore orders by level first
            // and then by score.
            challengeData.ChallengeScore = values[1].ToInt() + challengeData.ChallengeLevel * 10000000;
            challengeData.HeadUrl = values[3];
            m_localChallengeUserData.Add(challengeData);
        });
        // Counted before sorting; the sort only reorders the entries by packed score, highest
        // first, so the count still holds.
        CurrChallengeUserCount = m_localChallengeUserData.Count;
        m_localChallengeUserData = (from a in m_localChallengeUserData select a).OrderByDescending(p => p.ChallengeScore).ToList();
    }

    /// <summary>
    /// Reads the saved score and level. If both are zero, or they were saved on a different day
    /// (which also resets them), it returns without touching MyRank. Otherwise MyRank is one plus
    /// the number of bundled entries strictly ahead, so ties place the player above and beating no
    /// one gives Count + 1.
    /// </summary>
    void CalMyRank(out int myChallengeScore, out int myChallengeLevel)
    {
        myChallengeScore = DB.GetInt("LocalChallengeDataMyScore");
        myChallengeLevel = DB.GetInt("LocalChallengeDataMyLevel");
        if (myChallengeScore == 0 && myChallengeLevel == 0)
        {
            return;
        }

        //判断是否是今天
        string challengeDate = DB.GetString("LocalChallengeDataDate");
        // Compares short date strings, so a saved result counts only on the server day it was
        // stored.
        if (!GlobalVars.ServerTime.ToShortDateString().Equals(challengeDate))
        {
            myChallengeScore = 0;
            myChallengeLevel = 0;
            DB.SetInt("LocalChallengeDataMyScore", 0);
            DB.SetInt("LocalChallengeDataMyLevel", 0);
            return;
        }

        int rankValue = myChallengeLevel * 10000000 + myChallengeScore;
        int i = 0;
        for (; i < m_localChallengeUserData.Count; i++)
        {
            if (rankValue >= m_localChallengeUserData[i].ChallengeScore)
            {
                break;
            }
        }

        MyRank = i + 1;
    }

    public void QuitLocalChallenge()
    {
        // The date stamp written here is what CalMyRank checks to discard an earlier day's result.
        DB.SetInt("LocalChallengeDataMyScore", ChallengeManager.CurrChallengeScore);
        DB.SetInt("LocalChallengeDataMyLevel", ChallengeManager.CurrChallengeProgress);
        DB.SetString("LocalChallengeDataDate", GlobalVars.ServerTime.ToShortDateString());

        ChallengeManager.CurrChallengeScore = 0;
        ChallengeManager.CurrChallengeProgress = 0;
        PetManager.Singleton.UnLoadPetsForGame();
    }
    #endregion
}
