/*
 * Holds the player's play statistics, which Save turns into JSON stored under the key
 * GameStatistics. The backing lists are exposed through public properties, so Newtonsoft.Json
 * writes them out and assigns them back on load. Init must run after loading: it replaces missing
 * lists and pads each one to the length that index-based methods such as AddEatBlock,
 * FinishedChallengeStage and PayGetGolds rely on. Per-stage counters live in nested
 * StageStatistics objects, one per normal stage and one per riddle stage. GetStageStatistics picks
 * the right one from the current game mode and stage number.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class StatisticsData
{
    /// <summary>
    /// Init pads this list with zeros to four entries per riddle count, the same length as
    /// m_openBoxGolds.
    /// </summary>
    private List<int> m_unlockBoxHelps = new List<int>();
    private List<int> m_openBoxGolds = new List<int>();
    private List<StageStatistics> m_riddleStageDatas = new List<StageStatistics>();
    private List<StageStatistics> m_stagedatas = new List<StageStatistics>();
    private List<int> m_finishedStages = new List<int>();
    private List<int> m_totalEatBlocks = new List<int>();
    private List<int> m_payGetGolds = new List<int>(); // 七天礼包，幸运轮轮转，超级圆片，幸运路线，超值月末礼包，抢劫金币 

    #region 纯数据
    /// <summary>
    /// 最中连击数
    /// </summary>
    public int MaxCombo { get; set; }

    /// <summary>
    /// 一次最多消除多少果冻
    /// </summary>
    public int MaxOneStepEatIce { get; set; }

    /// <summary>
    /// 一次最多消除多少果酱
    /// </summary>
    public int MaxOneStepEatBottle { get; set; }

    /// <summary>
    /// 一次最多消除多少笼子
    /// </summary>
    public int MaxOneStepEatCage { get; set; }

    /// <summary>
    /// 彩色炸弹
    /// </summary>
    public int MaxOneStepEatColorBomb { get; set; }

    /// <summary>
    /// 条纹爆炸
    /// </summary>
    public int MaxOneStepEatCream { get; set; }

    /// <summary>
    /// 范围爆炸
    /// </summary>
    public int MaxOneStepEatTimeBomb { get; set; }

    /// <summary>
    /// 一次游戏中最多使用多少道具锤子
    /// </summary>
    public int MaxUseHammerInGame { get; set; }

    /// <summary>
    /// 一次游戏中最多使用多少道加五步道具
    /// </summary>
    public int MaxUse5MoreStepInGame { get; set; }

    /// <summary>
    /// 一次游戏足有多少步结束，剩余步数
    /// </summary>
    public int LeftZeroStepInGame { get; set; }

    /// <summary>
    /// 是否有过充值
    /// </summary>
    public bool HasPayment { get; set; }

    /// <summary>
    /// 总共花钱了多少
    /// </summary>
    public int TotalCostGold { get; set; }

    /// <summary>
    /// 共走过多少步
    /// </summary>
    public int TotalMoveSteps { get; set; }

    /// <summary>
    /// 使用过多少个爱心
    /// </summary>
    public int TotalUseHeart { get; set; }

    /// <summary>
    /// 使用过多少宠物点数
    /// </summary>
    public int TotalusePetPoint { get; set; }

    /// <summary>
    /// 连续登陆次数
    /// </summary>
    public int ContinuousLoginCount { get; set; }

    /// <summary>
    /// 所有宠物等级综合
    /// </summary>
    public int PetTotalLevel { get; set; }

    /// <summary>
    /// 总共发出表情次数
    /// </summary>
    public int TotalSentiment { get; set; }

    /// <summary>
    /// 赠送爱心次数
    /// </summary>
    public int SendHeartCount { get; set; }

    /// <summary>
    /// 索取爱心次数
    /// </summary>
    public int GetHeartCount { get; set; }

    /// <summary>
    /// 删除好友次数
    /// </summary>
    public int DeleteFriendCount { get; set; }

    /// <summary>
    /// 砖块协助次数
    /// </summary>
    public int UnLockBlockHelpCount { get; set; }

    /// <summary>
    /// 从开始游戏到结束总局数
    /// </summary>
    public int PlayCount { get; set; }
    #endregion

    #region 序列管理
    /// <summary>
    /// 解锁箱子协助次数
    /// </summary>
    public List<int> UnLockBoxHelpCount
    {
        get { return m_unlockBoxHelps; }
        // Deserialization assigns the saved list through setters like this one, so whatever the
        // JSON holds, null included, replaces the default list until Init runs.
        set { m_unlockBoxHelps = value; }
    }

    /// <summary>
    /// 有效朋友数量
    /// </summary>
    public int FriendCount { get; set; }

    /// <summary>
    /// 打开箱子花费金币总数
    /// </summary>
    public List<int> OpenBoxUseGold
    {
        get { return m_openBoxGolds; }
        set { m_openBoxGolds = value; }
    }

    /// <summary>
    /// 挑战关完成情况
    /// </summary>
    public List<int> ChallengeStageFinished
    {
        get { return m_finishedStages; }
        set { m_finishedStages = value; }
    }

    /// <summary>
    /// 总共消除了多少个砖块
    /// </summary>
    public List<int> TotalEatSomeBlocks
    {
        get { return m_totalEatBlocks; }
        set { m_totalEatBlocks = value; }
    }

    /// <summary>
    /// 7天奖励，幸运轮转，超级圆片，抢劫获取，幸运道路，超值金币总数
    /// </summary>
    public List<int> PayGolds
    {
        get { return m_payGetGolds; }
        set { m_payGetGolds = value; }
    }

    /// <summary>
    /// 关卡相关统计
    /// </summary>
    public List<StageStatistics> Stages
    {
        get { return m_stagedatas; }
        set { m_stagedatas = value; }
    }

    /// <summary>
    /// 谜语关卡相关统计
    /// </summary>
    public List<StageStatistics> RiddleStages
    {
        get { return m_riddleStageDatas; }
        set { m_riddleStageDatas = value; }
    }
    #endregion

    #region Promotion Analytics Data
    // 最高购买金额
    public float MaxPurchase { get; set; }
    // 道具使用情况
    public List<int> UsedItems { get; set; }
    // 失败3次之后杠铃棒使用的次数
    public int UseAddStepItemAfterFail3Times { get; set; }
    // 失败3次之后花钱的次数
    public int UseGoldAfterFail3Times { get; set; }
    // 失败3次后使用道具次数
    public int Failed3TimesWithItemCount { get; set; }
    // 失败3次后使用50 coins次数
    public int Failed3TimesWithGoldCount { get; set; }
    // 爱心数不足时是否使用道具 0:为使用 1：使用
    public int DontUseHeartItemWhenNoHeart { get; set; }
    // 爱心数不足时是否使用金币  0：未使用 1：使用
    public int DontUseGoldWhenNoHeart { get; set; }
    // 爱心道具被使用的次数
    public int NoHeartWithItemCount { get; set; }
    // 金币使用次数
    public int NoHeartWithCoinsCount { get; set; }
    // 完成关卡的总数
    public int FinishedStage { get; set; }
    #endregion

    /// <summary>
    /// 数据纠正
    /// </summary>
    public void Init()
    {
        // Deserialized data can carry null for any list, so each list is re-created before the
        // padding loops below index into it.
        if (m_totalEatBlocks == null)
        {
            m_totalEatBlocks = new List<int>();
        }
        if (m_finishedStages == null)
        {
            m_finishedStages = new List<int>();
        }
        if (m_payGetGolds == null)
        {
            m_payGetGolds = new List<int>();
        }
        // UsedItems has no initializer, so on a freshly constructed object it stays null until
        // this line.
        if (UsedItems == null)
        {
            UsedItems = new List<int>();
        }
        if (m_stagedatas == null)
        {
            m_stagedatas = new List<StageStatistics>();
        }
        if (m_riddleStageDatas == null)
        {
            m_riddleStageDatas = new List<StageStatistics>();
        }
        if (m_openBoxGolds == null)
        {
            m_openBoxGolds = new List<int>();
        }

        // Appends zeros until the list holds at least 53 entries. With an empty list, i runs from
        // 1 to 53 and each pass adds one entry, ending at Count 53. Existing counts are kept and
        // only the tail is extended.
        for (int i = 1; i < 54; i++)
        {
            if (m_totalEatBlocks.Count <= i)
            {
                m_totalEatBlocks.Add(0);
            }
        }

        // This loop and the next two pad in the same way: 29 UsedItems slots, 6 finished-challenge
        // slots and 15 pay-gold slots, so that indexed writes stay inside each list.
        for (int i = 0; i < 29; i++)
        {
            if (UsedItems.Count <= i)
            {
                UsedItems.Add(0);
            }
        }

        for (int i = 0; i < 6; i++)
        {
            if (m_finishedStages.Count <= i)
            {
                m_finishedStages.Add(0);
            }
        }

        for (int i = 0; i < 15; i++)
        {
            if (m_payGetGolds.Count <= i)
            {
                m_payGetGolds.Add(0);
            }
        }

        // 检查用户是否有增加可用关卡数量
        while (m_stagedatas.Count < LocalUser.Current.StageAvailableCount)
        {
            // Adds one empty entry per available stage, so GetStageStatistics finds stage n at
            // index n-1. Entries beyond the count are never removed.
            m_stagedatas.Add(new StageStatistics());
        }

        // Riddle stages get one entry each, up to the riddle total.
        while (m_riddleStageDatas.Count < RiddleManager.Singleton.GetRiddleTotoalCount())
        {
            m_riddleStageDatas.Add(new StageStatistics());
        }
        // The box gold and unlock-help lists need four slots per riddle count. With 10 riddles,
        // both are padded to 40 zeros.
        int riddleTotalAvaliableStageCount = RiddleManager.Singleton.GetRiddleTotoalCount() * 4;
        while (m_openBoxGolds.Count < riddleTotalAvaliableStageCount)
        {
            m_openBoxGolds.Add(0);
        }
        while (m_unlockBoxHelps.Count < riddleTotalAvaliableStageCount)
        {
            m_unlockBoxHelps.Add(0);
        }
    }

    /// <summary>
    /// 获取当前关卡统计数据
    /// </summary>
    /// <returns></returns>
    public StageStatistics GetStageStatistics()
    {
        // Starts as a fresh object that is not stored anywhere. It is returned only if neither
        // branch replaces it.
        StageStatistics ret = new StageStatistics();
        // Every mode other than riddle reads the normal stage list.
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            // Grows the stage list first when more stages have become available since Init ran.
            if (m_stagedatas.Count < LocalUser.Current.StageAvailableCount)
            {
                while (m_stagedatas.Count < LocalUser.Current.StageAvailableCount)
                {
                    ret = new StageStatistics();
                    m_stagedatas.Add(ret);
                }
            }

            // Stage numbers are 1-based, so stage 1 reads index 0. A stage number of 0 or one past
            // the list returns a new object that is not stored, so counts written to it are not
            // saved.
            ret = GlobalVars.CurStageNum > 0 && GlobalVars.CurStageNum <= m_stagedatas.Count ? m_stagedatas[GlobalVars.CurStageNum - 1] : new StageStatistics();
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (m_riddleStageDatas.Count < RiddleManager.Singleton.GetRiddleTotoalCount())
            {
                while (m_riddleStageDatas.Count < RiddleManager.Singleton.GetRiddleTotoalCount())
                {
                    ret = new StageStatistics();
                    m_riddleStageDatas.Add(ret);
                }
            }

            // RiddleManager.Singleton.CurStageNum is 1-based here and must lie between 1 and the
            // list count.
            ret = m_riddleStageDatas[RiddleManager.Singleton.CurStageNum - 1];
        }
        return ret;
    }

    /// <summary>
    /// 完成挑战
    /// </summary>
    /// <param name="stage"></param>
    public void FinishedChallengeStage(int stage)
    {
        // stage is a 0-based index into the six slots padded by Init.
        m_finishedStages[stage] = m_finishedStages[stage] + 1;
    }

    /// <summary>
    /// 消除砖块
    /// </summary>
    /// <param name="color"></param>
    /// <param name="count"></param>
    public void AddEatBlock(TBlockColor color, int count = 1)
    {
        // Block colour values start at 1, so colour 1 writes index 0. The resulting index must
        // stay within the 53 slots Init pads.
        int index = (int)color - 1;
        m_totalEatBlocks[index] = m_totalEatBlocks[index] + count;
    }

    public void PayGetGolds(int index, int gold)
    {
        // Zero and negative amounts are ignored, so the totals only grow. index must be below the
        // 15 padded slots.
        if (gold > 0)
        {
            m_payGetGolds[index] = m_payGetGolds[index] + gold;
        }
    }

    public void Save()
    {
        // Serializes the current user's statistics object, not necessarily this instance, and
        // writes nothing when that object is null.
        if (LocalUser.Current.GameStatistics != null)
        {
            // The JSON string is passed to DB.SetString under the key GameStatistics.
            DB.SetString("GameStatistics", JsonConvert.SerializeObject(LocalUser.Current.GameStatistics));
        }
    }

    /// <summary>
    /// Per-stage counters. The short JsonProperty names are the keys in the saved JSON, so renaming
    /// one stops earlier saved values from loading into that property.
    /// </summary>
    public class StageStatistics
    {
        /// <summary>
        /// 过关统计
        /// </summary>
        [JsonProperty("w")]
        public int WinCount { get; set; }

        /// <summary>
        /// 失败统计
        /// </summary>
        [JsonProperty("f")]
        public int FaileCount { get; set; }

        /// <summary>
        /// 燃烧炸弹失败次数
        /// </summary>
        [JsonProperty("f1")]
        public int FaileCount1 { get; set; }

        /// <summary>
        /// 超级冰冻失败统计
        /// </summary>
        [JsonProperty("f2")]
        public int FaileCount2 { get; set; }

        /// <summary>
        /// 老虎机失败统计
        /// </summary>
        [JsonProperty("f3")]
        public int FaileCount3 { get; set; }

        /// <summary>
        /// 彩钻失败统计
        /// </summary>
        [JsonProperty("f4")]
        public int FaileCount4 { get; set; }

        /// <summary>
        /// 退出统计
        /// </summary>
        [JsonProperty("q")]
        public int QuitCount { get; set; }

        /// <summary>
        /// 游戏时长
        /// </summary>
        [JsonProperty("p")]
        public int PlayTime { get; set; }

        /// <summary>
        /// 使用步数
        /// </summary>
        [JsonProperty("u")]
        public int UseSteps { get; set; }

        /// <summary>
        /// 退出步数
        /// </summary>
        [JsonProperty("q1")]
        public int QuitStep { get; set; }

        /// <summary>
        /// 花费金币统计
        /// </summary>
        [JsonProperty("c1")]
        public int CostCoins { get; set; }

        /// <summary>
        /// 砸金蛋失败
        /// </summary>
        [JsonProperty("f5")]
        public int FaileCount5 { get; set; }

        /// <summary>
        /// 开始进入游戏时记录时间
        /// </summary>
        public void StartPlay()
        {
            // For a while PlayTime holds the start time in whole seconds since startup. EndPlay
            // must follow to turn it into a duration.
            PlayTime = (int)Time.realtimeSinceStartup;
        }

        /// <summary>
        /// 结束游戏计算结果
        /// </summary>
        public void EndPlay()
        {
            // Subtracts the stored start: a play started at 120 and ended at 185 leaves 65.
            // Calling EndPlay without StartPlay subtracts the previous duration instead.
            PlayTime = (int)Time.realtimeSinceStartup - PlayTime;
        }

        /// <summary>
        /// 获取失败总次数
        /// </summary>
        /// <returns></returns>
        public int GetFailCount()
        {
            // Sums the plain fail count and the five special fail counts. Quits are not included.
            return FaileCount
                + FaileCount1
                + FaileCount2
                + FaileCount3
                + FaileCount4
                + FaileCount5;
        }
    }
}
