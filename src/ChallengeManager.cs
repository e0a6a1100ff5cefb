/*
 * Keeps the daily challenge state in static fields, picks the stage IDs for a given date, and
 * looks up challenge rewards by player count and rank. Stage picking seeds MyRandom from the
 * date's day of year plus year plus month. The first stage comes from tier 0 of
 * CapsConfig.Instance.ChallengeLeve, and later stages come from the tier at CurrChallengeProgress.
 * m_challengeStageCache holds the IDs already handed out so the same ID is not picked twice in one
 * sequence. The availability checks read the logged-in user from CloudLoginManager and return
 * false whenever login has not succeeded.
 */
using UnityEngine;

#region Using Libaray
using System;
using System.Collections.Generic;

#endregion

public class ChallengeManager
{
    public static int CurrChallengeProgress = 0;
    public static int CurrChallengeRank = 0;
    public static int CurrChallengeRankChange = 0;
    public static int CurrChallengeScore = 0;
    public static int SavedCurrChallengeRank = 0;
    public static int CostCoinsInChallenge = 0;
    public static int HasOpenChallenge = 0;
    public static bool HasGetChallengeReward = false;
    /// <summary>
    /// Must be assigned before RefreshChallengeChance runs, since that method walks its Length and
    /// writes every slot.
    /// </summary>
    public static int[] CanGetChallengeRewardLevelToday = null;
    /// <summary>
    /// 挑战排名
    /// </summary>
    public static List<CloudRoom> ChallengeRooms = null;
    //挑战评论
    public static List<CloudCommentData> Comments = new List<CloudCommentData>();
    //上次随机时生成的主题ID的List，为了控制随机挑战和历史挑战是同一关
    private static List<int> m_challengeStageCache = new List<int>();

    public static int GetChallengStage(bool isStart = false)
    {
        // Uses the server clock rather than the device clock, so every caller gets the stage for
        // the server's current day.
        return GetChallengStage(GlobalVars.ServerTime, isStart);
    }

    public static int GetChallengStage(DateTime time, bool isStart = false)
    {
        // Each call builds a new generator from the same date-derived seed; for example, 10
        // February 2024 gives 41 + 2024 + 2 = 2067.
        MyRandom seed = new MyRandom(time.DayOfYear + time.Year + time.Month);
        int stageId;
        if (isStart)
        {   //最新一阶段的第1题 生成一次
            // Starting a sequence clears the cache first, so the new list of used IDs holds only
            // this first stage.
            m_challengeStageCache.Clear();
            //确保第一题都是简单题
            int idx = seed.Next(0, CapsConfig.Instance.ChallengeLeve[0].Count);
            stageId = CapsConfig.Instance.ChallengeLeve[0][idx];
            m_challengeStageCache.Add(stageId);
        }
        else
        {
            //递归随机生成主题ID
            stageId = GetChallengeStage(seed);
        }
        return stageId;
    }

    //通过随机生成器 随机出关卡
    private static int GetChallengeStage(MyRandom seed)
    {
        // Needs at least one ID in the current tier that is not yet cached, because a repeated
        // draw recurses on the same generator until an unused ID appears.
        int idx = seed.Next(0, CapsConfig.Instance.ChallengeLeve[CurrChallengeProgress].Count);
        int stageId = CapsConfig.Instance.ChallengeLeve[CurrChallengeProgress][idx];
        if (m_challengeStageCache.Contains(stageId))
        {//避免重复，递归改变下标序列，重新分配下标
            return GetChallengeStage(seed);
        }
        m_challengeStageCache.Add(stageId);
        return stageId;
    }

    public static string GetChallengeStageStr(DateTime day)
    {
        string result = string.Empty;
        // CurrChallengeProgress and the cache are saved because the loop below overwrites both;
        // restoring them afterwards leaves an in-progress challenge untouched.
        int savedProgress = CurrChallengeProgress;
        List<int> savedCache = new List<int>(m_challengeStageCache);
        // Builds five IDs joined with underscores, such as "a_b_c_d_e". Pass 0 starts a fresh
        // sequence and passes 1 to 4 each draw from their own tier.
        for (int i = 0; i < 5; ++i)
        {
            if (result.Length > 0) result += "_";
            CurrChallengeProgress = i;
            result += GetChallengStage(day, i == 0);
        }
        CurrChallengeProgress = savedProgress;
        m_challengeStageCache = savedCache;
        return result;
    }

    /// <summary>
    /// Shortcut for callers that only need the gold; the reputation and next-tier outputs are
    /// thrown away.
    /// </summary>
    public static int GetChallengeRewardGold(int userCount, int rank)
    {
        int gold = 0;
        int reputation = 0;
        int nextRank = 0;
        int nextGold = 0;
        int nextReputation = 0;
        GetChallengeReward(userCount, rank, out gold, out reputation, out nextRank, out nextGold, out nextReputation);
        return gold;
    }

    public static void GetChallengeReward(int userCount, int rank, out int gold, out int reputation, out int nextRank, out int nextGold, out int nextReputation)
    {
        gold = 0;
        reputation = 0;
        nextRank = 0;
        nextGold = 0;
        nextReputation = 0;
        int[] goldList;
        // Picks the gold table by player count: under 500, 500 to 999, 1000 to 9998, and
        // everything from 9999 up goes to the last table.
        if (userCount < 500)
        {
            goldList = CapsConfig.ChallengeGold499;
        }
        else if (userCount < 1000)
        {
            goldList = CapsConfig.ChallengeGold999;
        }
        else if (userCount > 999 && userCount < 9999)
        {
            goldList = CapsConfig.ChallengeGold9999;
        }
        else
        {
            goldList = CapsConfig.ChallengeGold99999;
        }

        // A rank of 0 counts as last place, so it becomes the player count; with no players at all
        // it becomes 2.
        if (rank == 0)
        {
            if (userCount == 0)
            {
                rank = 2;
            }
            else
            {
                rank = userCount;
            }
        }

        // Ranks map to tiers 0 to 10 of the chosen table and of ChallengeReputation, so both
        // arrays need at least 11 entries. Negative ranks and ranks over 200 fall into tier 10.
        if (rank == 1)
        {
            gold = goldList[0];
            reputation = CapsConfig.ChallengeReputation[0];
        }
        else if (rank == 2)
        {
            gold = goldList[1];
            reputation = CapsConfig.ChallengeReputation[1];

            nextGold = goldList[0];
            nextReputation = CapsConfig.ChallengeReputation[0];
            nextRank = 1;
        }
        else if (rank == 3)
        {
            gold = goldList[2];
            reputation = CapsConfig.ChallengeReputation[2];

            nextGold = goldList[1];
            nextReputation = CapsConfig.ChallengeReputation[1];
            nextRank = 2;
        }
        else if (rank == 4)
        {
            gold = goldList[3];
            reputation = CapsConfig.ChallengeReputation[3];

            nextGold = goldList[2];
            nextReputation = CapsConfig.ChallengeReputation[2];
            nextRank = 3;
        }
        else if (rank == 5)
        {
            gold = goldList[4];
            reputation = CapsConfig.ChallengeReputation[4];

            nextGold = goldList[3];
            nextReputation = CapsConfig.ChallengeReputation[3];
            nextRank = 4;
        }
        else if (rank > 5 && rank <= 10)
        {
            gold = goldList[5];
            reputation = CapsConfig.ChallengeReputation[5];

            nextGold = goldList[4];
            nextReputation = CapsConfig.ChallengeReputation[4];
            nextRank = 5;
        }
        else if (rank > 10 && rank <= 20)
        {
            gold = goldList[6];
            reputation = CapsConfig.ChallengeReputation[6];

            nextGold = goldList[5];
            nextReputation = CapsConfig.ChallengeReputation[5];
            nextRank = 10;
        }
        else if (rank > 20 && rank <= 50)
        {
            gold = goldList[7];
            reputation = CapsConfig.ChallengeReputation[7];

            nextGold = goldList[6];
            nextReputation = CapsConfig.ChallengeReputation[6];
            nextRank = 20;
        }
        else if (rank > 50 && rank <= 100)
        {
            gold = goldList[8];
            reputation = CapsConfig.ChallengeReputation[8];

            nextGold = goldList[7];
            nextReputation = CapsConfig.ChallengeReputation[7];
            nextRank = 50;
        }
        else if (rank > 100 && rank <= 200)
        {
            gold = goldList[9];
            reputation = CapsConfig.ChallengeReputation[9];

            nextGold = goldList[8];
            nextReputation = CapsConfig.ChallengeReputation[8];
            nextRank = 100;
        }
        else
        {
            gold = goldList[10];
            reputation = CapsConfig.ChallengeReputation[10];

            nextGold = goldList[9];
            nextReputation = CapsConfig.ChallengeReputation[9];
            nextRank = 200;
        }
    }

    public static void RefreshChallengeChance()
    {
        // Does nothing unless login has succeeded, so neither the flags nor the item count change
        // while offline.
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
        {
            return;
        }

        int extraChance = PetManager.Singleton.GetPetExtraChallengeChance();
        // The base allowance of one chance is added on top of the pet bonus.
        extraChance++;

        //重刷次数，清空所有关卡挑战记录。在成功挑战后3~5奖励刷新
        for (int i = 0; i < CanGetChallengeRewardLevelToday.Length; ++i)
        {
            CanGetChallengeRewardLevelToday[i] = 0;
        }
        //统一存起来
        DB.SetIntArray("CanGetChallengeRewardLevelToday", CanGetChallengeRewardLevelToday);
        //可进行的挑战次数
        GameUserItemManager.Instance.RefreshItem(PurchasedItem.Item_Challenge, extraChance);
    }

    /// <summary>
    /// True only when the logged-in user has a nonzero challenge count, a level of at least 0, and
    /// a stored challenge day equal to today's server day.
    /// </summary>
    public static bool HasChallengeToday()
    {
        return (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && 
            CloudLoginManager.Instance.CurrentUser.ChallengeCount != 0 && 
            CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1 && 
            CloudLoginManager.Instance.CurrentUser.ChallengeDay.Equals(GlobalVars.ServerTime.ToChallengeDay()));
    }

    public static bool HasChallengeBeforeNow()
    {
        return CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrentUser.ChallengeCount > 0;
    }

    /// <summary>
    /// The reward is claimable only after an earlier challenge, never on the day of the challenge
    /// itself, and only while HasGetChallengeReward is still false and a room ID is set.
    /// </summary>
    public static bool CanGetChallengeReward()
    {
        return (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && 
            !HasGetChallengeReward && 
            CloudLoginManager.Instance.CurrentUser.ChallengeRoomId != 0 && 
            ChallengeManager.HasChallengeBeforeNow() && 
            !ChallengeManager.HasChallengeToday() && 
            CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1);
    }
}
