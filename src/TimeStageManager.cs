/*
 * Runs a time-limited stage event: Init loads saved progress and a reward table, then
 * StartTimeStage either begins a new event or restores a running one. A new event is Design (the
 * config row keyed by the player's current stage count) or Random (the three stages after the
 * current one, with the rewards of row 99999). Finished records cleared stages, and
 * CanCollect/CollectRewards pay the three reward tiers in order. All progress lives in DB keys
 * prefixed "TimeStage", and an event expires two days after it starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TimeStageManager : BaseManager
{
    /// <summary>
    /// 限时关卡id和关卡的映射表
    /// </summary>
    private Dictionary<int, List<TimeStage>> m_timeStageMap = null;
    /// <summary>
    /// 限时关卡的时段，用来处理面板显示上的
    /// </summary>
    private List<TimeStage> m_targetRewards = null;

    /// <summary>
    /// Stage numbers in tier order, matched by index to m_targetRewards. Only Random events persist
    /// it, as "TimeStages"; Design events rebuild it from the table.
    /// </summary>
    private List<int> m_targetStages
    {
        get;
        set;
    }
    /// <summary>
    /// 限时关卡的关卡列表
    /// </summary>
    public List<TimeStage> TargetStages
    {
        get { return m_targetRewards; }
    }

    /// <summary>
    /// 当前限时关开启的类型
    /// </summary>
    private TimeStageType m_stageType = TimeStageType.None;
    /// <summary>
    /// 当前限时关开启的类型
    /// </summary>
    public TimeStageType StageType
    {
        get { return m_stageType; }
    }
    /// <summary>
    /// 限时关卡结束时间
    /// </summary>
    private DateTime m_endTime = DateTime.MinValue;
    /// <summary>
    /// 限时关卡结束时间，开启2天后结束
    /// </summary>
    public DateTime EndTime
    {
        get { return m_endTime; }
    }
    /// <summary>
    /// 本次限时关开服是否开启,在每天的开服时间控制
    /// </summary>
    private bool m_active;
    /// <summary>
    /// 有效性，包含时间条件的判断
    /// </summary>
    public bool Active
    {
        // The global switch, the per-event flag and the end time must all hold, so turning
        // OpenTimeStage off or reaching EndTime hides an event that has already started.
        get { return GameEnviroment.Instance.OpenTimeStage && m_active && m_endTime > GlobalVars.TimeNow; }
    }

    /// <summary>
    /// 限时关卡的Singleton
    /// </summary>
    public static TimeStageManager Instance;
    /// <summary>
    /// 对应的限时有奖的层数
    /// </summary>
    public int RewardIndex
    {
        get;
        private set;
    }
    /// <summary>
    /// 当前的限时关的完成索引
    /// </summary>
    public int CurrentIndex
    {
        get;
        private set;
    }
    /// <summary>
    /// 完成限时关卡的进度数目
    /// </summary>
    public int FinishedStageIndex
    {
        get;
        private set;
    }
    /// <summary>
    /// 是否全部完成了关卡,当到领取最后一个奖励时
    /// </summary>
    public bool StageClear
    {
        get;
        private set;
    }
    /// <summary>
    /// 情况2，首次激活抛出通知的状态
    /// </summary>
    public bool FirstActivite
    {
        get;
        set;
    }

    /// <summary>
    /// 两种开启限时关卡的类型
    /// </summary>
    public enum TimeStageType
    {
        None,
        Random,
        Design
    }
    /// <summary>
    /// 限时关的层类
    /// </summary>
    public class TimeStage
    {
        /// <summary>
        /// 层数
        /// </summary>
        public int Stage
        {
            get;
            set;
        }
        /// <summary>
        /// 奖励
        /// </summary>
        public GameRewards Rewards
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 构造
    /// </summary>
    public TimeStageManager()
    {
        // A second construction throws, so Reload must clear Instance before it builds a
        // replacement.
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else {
            throw new Exception("重复的单例!");
        }
    }
    /// <summary>
    /// 重新加载
    /// </summary>
    public override void Reload()
    {
        // Clearing first lets the new constructor pass its singleton check; the constructor itself
        // reassigns Instance.
        Instance = null;
        new TimeStageManager();
    }

    private void Init() {
        // With the feature off, the map and the stage lists stay null; every public method except
        // IsTimeStage checks OpenTimeStage before using them.
        if (!GameEnviroment.Instance.OpenTimeStage) {
            return;
        }
        m_stageType = (TimeStageType)DB.GetInt("TimeStageType", (int)TimeStageType.None);
        m_targetRewards = new List<TimeStage>();
        m_endTime = new DateTime(DB.GetLong("TimeStageEndTime", DateTime.MinValue.Ticks));
        // The event has expired (or never started), so every saved key is reset and StartTimeStage
        // later sees EndTime == MinValue, which allows a fresh event.
        if (m_endTime <= GlobalVars.TimeNow)
        {
            m_endTime = DateTime.MinValue;
            DB.SetLong("TimeStageEndTime", DateTime.MinValue.Ticks);
            m_stageType = TimeStageType.None;
            DB.SetInt("TimeStageRewardIndex", -1);
            DB.SetInt("TimeStageFinishedIndex", -1);
            DB.SetInt("TimeStageCurrentIndex", -1);
            DB.DeleteKey("TimeStages");
            DB.DeleteKey("TimeStageType");
        }
        int[] stages = DB.GetIntArray("TimeStages");
        if (stages != null)
        {
            m_targetStages = new List<int>(stages);
        }
        else {
            m_targetStages = new List<int>();
        }
        m_timeStageMap = new Dictionary<int, List<TimeStage>>();
        string text = ResourceManager.Singleton.LoadTextFile("TimeStage");
        var config = new ConfigOperator();
        var infos = config.ReadTextTable(text, new string[] { "\t", " " });
        // Each of columns 1 to 3 is "stage|rewards"; for example "42|..." gives Stage 42 and the
        // rewards parsed from the second part.
        foreach (var info in infos)
        {
            var rewards = new List<TimeStage>();
            for (int i = 0; i < 3; i++)
            {
                TimeStage reward = new TimeStage();
                var valueInfos = info[i + 1].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // A bad reward string is only logged, which leaves Rewards null;
                    // CollectRewards then spends that tier without paying it.
                    reward.Rewards = CapsConfig.TranslateStrToRewards(valueInfos[1]);
                }
                catch
                {
                    Debug.Log("TimeStage:" + info[0]+"配置错误!");
                }
                // The stage number is parsed outside the try, so a malformed value here propagates
                // out of Init.
                reward.Stage = valueInfos[0].ToInt();
                rewards.Add(reward);
            }
            // Dictionary.Add throws if two rows share a key in column 0.
            m_timeStageMap.Add(info[0].ToInt(), rewards);
        }
        StartTimeStage();
    }
    /// <summary>
    /// 开始限时关卡
    /// </summary>
    public  void StartTimeStage()
    {
        if (!GameEnviroment.Instance.OpenTimeStage) {
            return;
        }

        // A new event needs more than 29 available stages and no running event. Otherwise control
        // goes to the restore branch below.
        if (LocalUser.Current.StageAvailableCount > 29 /*新玩家前三十关不能弹出*/
            && EndTime == DateTime.MinValue/*世界终结时间都是默认的时候才弹出*/)
        {
            m_active = true;
            TimeStageType stageType = (TimeStageType)DB.GetInt("TimeStageType", (int)TimeStageType.None);
            // A type saved from an earlier start is kept. Otherwise a player whose PayScore is
            // above the NormalScore threshold gets a Design event, and everyone else gets a Random
            // one.
            if (stageType == TimeStageType.None)
            {
                if (LocalUser.Current.PayScore >
                    CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
                {
                    stageType = TimeStageType.Design;
                }
                else
                {
                    stageType = TimeStageType.Random;
                }
            }
            if (stageType == TimeStageType.Design)
            {
                //程序通过配置表来开启
                if (m_timeStageMap.ContainsKey(LocalUser.Current.StageAvailableCount))
                {
                    m_targetStages.Clear();
                    m_targetRewards = m_timeStageMap[LocalUser.Current.StageAvailableCount];
                    m_targetStages = new List<int>(from p in m_targetRewards select p.Stage);
                    
                    m_stageType = TimeStageType.Design;
                    DB.SetInt("TimeStageType", m_stageType.ToInt());
                    CurrentIndex = 0;
                    // The trigger key is saved so the restore branch can find the same row again
                    // after a restart.
                    DB.SetInt("TimeStageTrigger", LocalUser.Current.StageAvailableCount);
                    DB.SetInt("TimeStageCurrentIndex", CurrentIndex);
                    m_endTime = GlobalVars.TimeNow.AddDays(2);
                    DB.SetLong("TimeStageEndTime", m_endTime.Ticks);
                    FirstActivite = true;
                    if (GameEnviroment.Instance.EnableGA)
                    {
                    }
                }
                else {
                    m_active = false;
                }
            }
            else {
                //程序进行随机产生，周五15点到周日15点开启
                m_active = false;
                
                // DayOfWeek puts Sunday at 0 and Friday at 5, so this accepts Friday, Saturday and
                // Sunday. Friday before 15:00 is turned off, and so is Sunday from 16:00 on;
                // Sunday at 15:30 still passes because Hour is 15.
                if (GlobalVars.TimeNow.DayOfWeek.ToInt() >= DayOfWeek.Friday.ToInt()
                    || GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Sunday) {
                    if (GlobalVars.TimeNow.DayOfWeek.ToInt() <= 7) {
                        m_active = true;
                        if (GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Friday) {
                            if (GlobalVars.TimeNow.Hour < 15) {
                                m_active = false;
                            }
                        }
                        if (GlobalVars.TimeNow.DayOfWeek == DayOfWeek.Sunday) {
                            if (GlobalVars.TimeNow.Hour > 15) {
                                m_active = false;
                            }
                        }
                    }
                }
                //程序通过随机产生,需要加上测试条件
                if (GameEnviroment.Instance.TestTimeStage) {
                    m_active = true;
                }

                // More than 10 stages must remain past the player's position.
                if (CapsConfig.TotalStageCount - LocalUser.Current.StageAvailableCount > 10 && m_active)
                {
                    m_targetStages.Clear();
                    // The seed is the current millisecond, 0 to 999.
                    System.Random rand = new System.Random(GlobalVars.TimeNow.Millisecond);
                    int temp = LocalUser.Current.StageAvailableCount;
                    //$2到3层
                    int offset = rand.Next(2, 4);
                    temp = temp + offset;
                    m_targetStages.Add(temp);//第一层
                    //$3到4层
                    offset = rand.Next(3, 5);                   
                    temp = temp + offset;
                    m_targetStages.Add(temp);//第二层
                    //$4到6层
                    offset = rand.Next(4, 7);             
                    temp = temp + offset;
                    m_targetStages.Add(temp);//第三层

                    DB.SetIntArray("TimeStages", m_targetStages.ToArray());
                    m_stageType = TimeStageType.Random;
                    // The list is the map's own row, so writing Stage here changes the cached
                    // entries of row 99999 as well.
                    m_targetRewards = m_timeStageMap[99999];
                    for (int i = 0; i < m_targetRewards.Count; i++) {
                        m_targetRewards[i].Stage = m_targetStages[i];
                    }

                    DB.SetInt("TimeStageType", m_stageType.ToInt());
                    CurrentIndex = 0;
                    DB.SetInt("TimeStageCurrentIndex", CurrentIndex);
                    m_endTime = GlobalVars.TimeNow.AddDays(2);
                    DB.SetLong("TimeStageEndTime", m_endTime.Ticks);
                    FirstActivite = true;
                    if (GameEnviroment.Instance.EnableGA)
                    {
                    }
                }
                else {
                    m_active = false;//不开启限时关卡
                }
            }
        }
        else {
            //确实已经开启
            if (m_stageType == TimeStageType.Random)
            {
                m_targetRewards = m_timeStageMap[99999];
                for (int i = 0; i < m_targetRewards.Count; i++)
                {
                    m_targetRewards[i].Stage = m_targetStages[i];
                }
                m_active = true;
            }
            else if(m_stageType == TimeStageType.Design)
            {
                m_targetStages.Clear();
                // Reads the trigger key saved at start; without it, the lookup fails.
                m_targetRewards = m_timeStageMap[DB.GetInt("TimeStageTrigger")];
                m_targetStages = new List<int>(from p in m_targetRewards select p.Stage);
                m_active = true;
            }
        }
        // Counters default to -1 when nothing is saved, meaning no stage finished and no reward
        // claimed.
        RewardIndex = DB.GetInt("TimeStageRewardIndex", -1);
        FinishedStageIndex = DB.GetInt("TimeStageFinishedIndex", -1);
        CurrentIndex = DB.GetInt("TimeStageCurrentIndex", -1);
        //已完成
        if (m_active && m_endTime > GlobalVars.TimeNow &&
            RewardIndex == m_targetStages.Count - 1)
        {
            m_active = false;
        }
    }
    /// <summary>
    /// 是否是限时关
    /// </summary>
    /// <param name="stageNum"></param>
    /// <returns></returns>
    public bool IsTimeStage(int stageNum)
    {
        if (TargetStages == null) {
            return false;
        }
        // Only stages past FinishedStageIndex count. With stages [42,46,51] and FinishedStageIndex
        // 0, stages 46 and 51 qualify and 42 does not.
        int index = TargetStages.FindIndex(p => { return p.Stage == stageNum; });
        return Active &&
            TargetStages != null &&  
            !StageClear //$已经完成的情况下不用判断了
            && index != -1
            && index > FinishedStageIndex;
    }
    /// <summary>
    /// 完成某一关
    /// </summary>
    /// <param name="stage"></param>
    public void Finished(int stage)
    {
        if (!GameEnviroment.Instance.OpenTimeStage) {
            return;
        }
        // Completion order isn't enforced here; finishing 51 first jumps straight to the
        // last-stage case, and IsTimeStage's index check does the gating.
        int index = m_targetStages.IndexOf(stage);
        if (index == -1) {
            return;
        }
        // Finishing stage 51 of [42,46,51] gives CurrentIndex 3 and FinishedStageIndex 2.
        // Finishing 46 gives CurrentIndex 2 and FinishedStageIndex 1.
        if (index == (m_targetStages.Count - 1))
        {
            CurrentIndex = m_targetStages.Count;
            FinishedStageIndex = m_targetRewards.Count - 1;
            StageClear = true;
        }
        else if (index != -1)
        {
            CurrentIndex = index + 1;
            FinishedStageIndex = index;
        }
        else
        {
            CurrentIndex = -1;
            FinishedStageIndex = -1;
        }
        // StageClear is not saved. After a restart, FinishedStageIndex 2 alone keeps IsTimeStage
        // false for every stage.
        DB.SetInt("TimeStageCurrentIndex", CurrentIndex);
        DB.SetInt("TimeStageFinishedIndex", FinishedStageIndex);
    }
    /// <summary>
    /// 关闭限时关卡
    /// </summary>
    public void CloseTimeStage()
    {
        // Only the in-memory flag changes, so the next StartTimeStage recomputes it from DB.
        m_active = false;
    }
    /// <summary>
    /// 是否可以掉落
    /// </summary>
    /// <returns></returns>
    public bool CanCollect()
    {
        if (!GameEnviroment.Instance.OpenTimeStage) {
            return false;
        }
        // -1 means no event has been started or restored.
        if (CurrentIndex == -1)
        {
            return false;
        }
        // Tier 2 is the last of the three tiers each row defines, so nothing is left to pay.
        if (RewardIndex == 2) {
            return false;
        }
        bool res = false;
        // With nothing claimed yet, the first tier is payable no matter how many stages are
        // finished.
        if (RewardIndex == -1)
        {
            res = true;
        }
        else if (RewardIndex >= 0 && RewardIndex < FinishedStageIndex) {
            res = true;
        }
        return res;
    }
    /// <summary>
    /// 领取奖励
    /// </summary>
    /// <param name="items"></param>
    /// <param name="callback">领取完成物品之后的回调</param>
    public bool CollectRewards(Transform[] items,Action callback = null)
    {
        if (!GameEnviroment.Instance.OpenTimeStage) {
            return false;
        }
        if (!CanCollect())
        {
            return false;
        }
        // The index is advanced and saved before the null check, so a tier with no rewards is
        // still consumed.
        RewardIndex += 1;
        GameRewards rewards = m_targetRewards[RewardIndex].Rewards;
        DB.SetInt("TimeStageRewardIndex", RewardIndex);
        if (rewards != null)
        {
            if (GameEnviroment.Instance.EnableGA && 
                    LocalUser.Current.PayScore >
                        CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val) {
            }
            // Set before the call, so ResourceSource already reads "TimeStage" while
            // PlayFlyRewards runs.
            GlobalVars.ResourceSource = "TimeStage";
            HudManager.Instance.PlayFlyRewards(rewards, items, callback);
            return true;
        }
        return false;
    }
}
