/*
 * Runs the riddle side mode, where each level has three sub-levels whose stars unlock a chain of
 * timed reward boxes. Level rows come from the BoxStage text and box rules from BoxStageRule.
 * Player progress lives in LocalUser arrays, which OnCreate loads and which are written back
 * through DB after each change. GetLevelState derives each box's state from finished stages,
 * sub-level stars, reward progress and an opening timestamp, and the open, reduce and claim
 * methods move a box through those states. Friend help is tracked per box in two keyed sets, which
 * are saved as delimited strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;

public class RiddleManager : BaseManager
{

    public static readonly int MAX_LEVEL                    = 30;                           // 总关卡数
    /// <summary>
    /// Sub-levels per riddle level. Stars and scores are stored flat at (level - 1) * LEVEL_NUM +
    /// (subLevel - 1), so level 2 sub-level 3 is index 5.
    /// </summary>
    public const int LEVEL_NUM = 3;
    /// <summary>
    /// Box slots per level in the UnLockBoxHelpCount statistics array, which is indexed (level - 1)
    /// * BOX_NUM + reward progress.
    /// </summary>
    public const int BOX_NUM = 4;

    /// <summary>
    /// Static, so it is shared by all instances. ReadConfig clears and refills it, and most lookups
    /// index it by level - 1, so rows are expected in level order starting from 1.
    /// </summary>
    public static List<RiddleData> m_datas = new List<RiddleData>();

    private Transform m_riddleStagesTrans;
    private Dictionary<int, Transform> m_stages = new Dictionary<int, Transform>();
    
    private List<MapTimer> m_mapTimers = new List<MapTimer>();
    /// <summary>
    /// One row per reward progress step: index n describes the box opened after n boxes have been
    /// claimed.
    /// </summary>
    private List<RiddleRuleData> m_ruleDatas = new List<RiddleRuleData>();

    // 选择好友求助             Map_StarIndex, 求助过的人
    private Dictionary<int, HashSet<string>> m_askedHelpFriends = new Dictionary<int, HashSet<string>>();
    // 收到好友的求助           Map_StarIndex, 助力过你的人
    private Dictionary<int, HashSet<string>> m_recievedHelpFriends = new Dictionary<int, HashSet<string>>();

    private int m_lastFTUEStage = -1;

    public enum LevelState
    {
        NONE,
        NOT_ARRIVED,        // 没有解锁,是完成关卡解锁
        LOCKED,             // 没有解锁, 是完成关卡后点击星球解锁
        CAN_NOT_OPEN,       // 解锁了, 但星数不够
        CAN_OPEN,           // 解锁了, 星数足够, 可以开启
        OPENING,            // 开启中
        CAN_GET,            // 开启时间到, 可以领奖
        EMPTY               // 空的(解完所有谜题)
    }

    public enum RiddleBoxType
    {
        Wood,
        Copper,
        Silver,
        Gold,
    }

    /// <summary>
    /// Keeps a single live instance: the first construction becomes Singleton and loads everything,
    /// and a later one throws while Singleton is still set.
    /// </summary>
    public RiddleManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Clears Singleton first so the new instance passes the constructor check; this re-reads both
    /// configs and reloads all saved progress.
    /// </summary>
    public override void Reload()
    {
        Singleton = null;
        new RiddleManager();
    }

    /// <summary>
    /// PassCurrentSubLevel raises this with the sub-level number, but only when that sub-level
    /// raises the stored progress.
    /// </summary>
    public Action<int> OnPassCurrentLevel { private get; set; }                                        // 通过了当前关卡

    public int CurStageNum { get; private set; }                                                       // 当前谜题的关卡号 (1.....30)
    public int CurSubLevel { get; private set; }                                                       // 当前谜题子关卡 (1, 2, 3)

    public static RiddleManager Singleton { get; private set; }

    public void OnCreate()
    {
        ReadConfig();
        ReadRuleConfig();

        // This is the config row count, so ReadConfig must have filled m_datas first; the box
        // timer and ask-count arrays are requested with this size.
        int mapCount = GetRiddleTotoalCount();
        LocalUser.Current.RiddleRewardProgress = DB.GetIntArray("RiddleRewardProgress", 0, MAX_LEVEL);
        LocalUser.Current.RiddleProgress = DB.GetIntArray("RiddleProgress", 0, MAX_LEVEL);
        LocalUser.Current.RiddleStars = DB.GetIntArray("RiddleStars", 0, MAX_LEVEL * LEVEL_NUM);
        // Total stars combine main-stage and riddle stars, so RiddleStars must be loaded before
        // this line; PassCurrentSubLevel recomputes the total the same way.
        LocalUser.Current.TotalStar = LocalUser.Current.StageStars.Sum() + LocalUser.Current.RiddleStars.Sum();
        LocalUser.Current.RiddleIsOpening = DB.GetIntArray("RiddleIsOpening", 0, mapCount);
        LocalUser.Current.RiddleOpenCountDown = DB.GetIntArray("RiddleOpenCountDown", 0, mapCount);
        LocalUser.Current.RiddleAskFriendCount = DB.GetIntArray("RiddleAskFriendCount", 0, mapCount);
        ReadAskedHelpFriends();
        ReadRecievedHelpFriends();
    }

    /// <summary>
    /// Each data line needs at least seven tab- or space-separated columns: map name, level,
    /// required finished stage, comma-separated star thresholds, start box, end box and
    /// pipe-separated reward groups.
    /// </summary>
    public static void ReadConfig()
    {
        m_datas.Clear();
        string content = ResourceManager.Singleton.LoadTextFile("BoxStage");
        if (content != string.Empty)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(content))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    // A line containing // anywhere is dropped whole, not just from the marker
                    // onward.
                    if (line.Contains("//"))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    if (string.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }

                    string[] values = line.Split(new string[] { "\t", " "}, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length > 0)
                    {
                        RiddleData data = new RiddleData();
                        // Strips the Map prefix and makes the index zero-based, so Map5 becomes 4.
                        data.mapIndex = values[0].Replace("Map", string.Empty).ToInt() - 1;
                        data.level = values[1].ToInt();
                        data.unlockStage = values[2].ToInt();
                        // 解析星座需要的星星数
                        data.unlockStars = new List<int>();
                        // These are total-star targets, one per box. GetLevelState compares
                        // TotalStar against the entry at the current reward progress.
                        foreach (string str in values[3].Split(new char[]{ ','}))
                        {
                            data.unlockStars.Add(str.ToInt());
                        }

                        data.startBox = values[4].ToInt();
                        data.endBox = values[5].ToInt();
                        // 奖励读取
                        data.rewards = new List<GameRewards>();
                        // Each pipe-separated group becomes one box's rewards; GetBoxRewards reads
                        // group n - 1 for progress n.
                        foreach (string str in values[6].Split(new char[]{'|'}))
                        {
                            data.rewards.Add(CapsConfig.TranslateStrToRewards(str));
                        }
                        
                        m_datas.Add(data);
                    }
                    line = reader.ReadLine();
                }
            }
        }
    }

    /// <summary>
    /// Uses the same line rules as ReadConfig and needs seven columns per row. Rows are appended in
    /// file order, and reward progress indexes into that order. The list is not cleared here, so
    /// each new instance starts from its own empty list.
    /// </summary>
    private void ReadRuleConfig()
    {
        string content = ResourceManager.Singleton.LoadTextFile("BoxStageRule");
        if (content != string.Empty)
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(content))
            {
                var line = reader.ReadLine();
                while (line != null)
                {
                    if (line.Contains("//"))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    if (string.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }

                    string[] values = line.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length > 0)
                    {
                        RiddleRuleData data = new RiddleRuleData();
                        data.name = values[0];
                        data.id = values[1].ToInt();
                        data.rewardId = values[2].ToInt();
                        data.openTime = values[3].ToInt();
                        data.helpFriendCount = values[4].ToInt();
                        // Stored in hours; FriendReduceTime multiplies it by 3600.
                        data.reduceTimePerFriend = values[5].ToInt();
                        data.minOpenTime = values[6].ToInt();

                        m_ruleDatas.Add(data);
                    }
                    line = reader.ReadLine();
                }
            }
        }
    }

    /// <summary>
    /// On each call, writes every timer's remaining seconds to its 3D display. A level outside the
    /// countdown array shows 0.
    /// </summary>
    public void Update()
    {
        for (int i = 0; i < m_mapTimers.Count; ++i)
        {
            int totalTime = GetCountDownLeftTime(m_mapTimers[i].level);
            m_mapTimers[i].timeNumber.SetSecond(totalTime);
        }
    }

    // 获取关卡解锁需要的关卡数
    public int GetOpenStage(int riddleLevel)
    {
        // Matches on the level column rather than on row position.
        for (int i = 0; i < m_datas.Count; ++i)
        {
            if (m_datas[i].level == riddleLevel)
                return m_datas[i].unlockStage;
        }

        // When no row matches, 10000 keeps the level NOT_ARRIVED for any finished-stage count
        // below 10000.
        return 10000;
    }

    public bool IsTestMode()
    {
        return false;
    }

    public int GetRiddleTotoalCount()
    {
        return m_datas.Count;
    }

    /// <summary>
    /// Reads the three sub-level star slots of a level. stageNum is 1-based, so level 4 reads
    /// indices 9, 10 and 11.
    /// </summary>
    public void GetSubLevelStar(int stageNum, out int star1, out int star2, out int star3)
    {
        star1 = LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM];
        star2 = LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM + 1];
        star3 = LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM + 2];
    }

    /// <summary>
    /// Tests states in a fixed order: stage gate, all three sub-levels starred, boxes exhausted,
    /// star threshold, opening flag, then timer. Example: thresholds 10,20,30 with progress 1 and
    /// TotalStar 15 give CAN_NOT_OPEN, because 15 &lt; 20.
    /// </summary>
    public LevelState GetLevelState(int riddleLevel)
    {
        if (LocalUser.Current.FinishedStageCount < GetOpenStage(riddleLevel))
            return LevelState.NOT_ARRIVED;

        int total = LocalUser.Current.TotalStar;

        int star1, star2, star3;
        GetSubLevelStar(riddleLevel, out star1, out star2, out star3);
        // One unstarred sub-level keeps the box LOCKED whatever the total star count.
        if (star1 == 0 || star2 == 0 || star3 == 0) return LevelState.LOCKED;

        // 已经奖过多少宝箱
        int progress = LocalUser.Current.RiddleRewardProgress[riddleLevel - 1];
        // Indexed by position, so row riddleLevel - 1 must be that level. Progress at or past the
        // threshold count means every box is claimed, which gives EMPTY.
        RiddleData data = m_datas[riddleLevel - 1];
        // 已经到头了
        if (progress >= data.unlockStars.Count)
            return LevelState.EMPTY;

        // 星数不够
        if (total < data.unlockStars[progress])
            return LevelState.CAN_NOT_OPEN;

        // Only the value 1 counts as opening; OpenCurrentBox sets it and _GetReward clears it.
        if (LocalUser.Current.RiddleIsOpening[riddleLevel - 1] != 1)
            return LevelState.CAN_OPEN;
  
        // Zero remaining seconds gives CAN_GET, including after ImmediateGetReward or after enough
        // time reductions.
        int countDown = GetCountDownLeftTime(riddleLevel);
        if (countDown > 0)
            return LevelState.OPENING;

        return LevelState.CAN_GET;
    }

    public void InitCurrentMap(Transform transform, int mapIndex)
    {
        
    }

    /// <summary>
    /// Only NOT_ARRIVED blocks entry, and it shows a notice naming the required stage. Any other
    /// state sets CurStageNum, which the methods without a level argument read, and shows the
    /// riddle window.
    /// </summary>
    public bool OnRiddleStageClick(int riddleLevel)
    {
        if (GetLevelState(riddleLevel) == LevelState.NOT_ARRIVED)
        {
            InGameNoticeManager.Instance.AddNotice(string.Format("请完成关卡{0}", GetOpenStage(riddleLevel)), 1.5f);
            return false;
        }
        CurStageNum = riddleLevel;

        UIWindowManager.Singleton.GetUIWindow<UIRiddle>().ShowWindow();
        return true;
    }

    public void RefreshStages()
    {
       
    }

    public int GetTotalStar()
    {
        return GetTotalStar(CurStageNum);
    }

    /// <summary>
    /// Returns the star target for the next box. Once all boxes are claimed it clamps to the last
    /// threshold, so thresholds 10,20,30 with progress 3 return 30.
    /// </summary>
    public int GetTotalStar(int riddleLevel)
    {
        int progress = LocalUser.Current.RiddleRewardProgress[riddleLevel - 1];
        List<int> ls = m_datas[riddleLevel - 1].unlockStars;
        if (progress >= ls.Count)
        {
            progress = ls.Count - 1;
        }
        return ls[progress];
    }

    public int GetStageBoxCount(int stage)
    {
        return m_datas[stage - 1].endBox;
    }

    /// <summary>
    /// Casts reward progress straight to the enum, so progress 0 is Wood and 3 is Gold.
    /// </summary>
    public RiddleBoxType GetCurrentBoxType()
    {
        return (RiddleBoxType)LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
    }

    public void EnterSubLevel(int subLevel)
    {
        CurSubLevel = subLevel;
    }

    /// <summary>
    /// A 1-based id across all levels: level 2 sub-level 3 gives 3 + 3 = 6, which is one more than
    /// its star index.
    /// </summary>
    public int GetCurrentRiddleId()
    {
        return (CurStageNum - 1) * LEVEL_NUM + CurSubLevel;
    }

    /// <summary>
    /// Needs CurStageNum and CurSubLevel to be set first, by OnRiddleStageClick and EnterSubLevel.
    /// </summary>
    public void PassCurrentSubLevel(int star, int score)
    {
        // Progress only moves forward, so replaying an earlier sub-level neither fires the
        // callback nor lowers progress.
        if (LocalUser.Current.RiddleProgress[CurStageNum - 1] < CurSubLevel)
        {
            // 通知GM通过了某关
            if (OnPassCurrentLevel != null)
            {
                OnPassCurrentLevel(CurSubLevel);
            }
            LocalUser.Current.RiddleProgress[CurStageNum - 1] = CurSubLevel;
        }

        int mapStageIndex = (CurStageNum - 1) * LEVEL_NUM + (CurSubLevel - 1);
        int oldScore = LocalUser.Current.RiddleScores[mapStageIndex];
        // Stars and scores keep the best result. A worse replay leaves them unchanged, but the
        // arrays are still saved and user data still uploaded.
        LocalUser.Current.RiddleStars[mapStageIndex] = Math.Max(star, LocalUser.Current.RiddleStars[mapStageIndex]);
        LocalUser.Current.RiddleScores[mapStageIndex] = Math.Max(score, LocalUser.Current.RiddleScores[mapStageIndex]);
        LocalUser.Current.TotalStar = LocalUser.Current.StageStars.Sum() + LocalUser.Current.RiddleStars.Sum();
        ArchivementManager.Instance.RefreshArchivement();

        DB.SetIntArray("RiddleScores", LocalUser.Current.RiddleScores);
        DB.SetIntArray("RiddleStars", LocalUser.Current.RiddleStars);
        DB.SetIntArray("RiddleProgress", LocalUser.Current.RiddleProgress);
        CloudLoginManager.Instance.UploadUserData(null, null);
        try
        {
            // Level data goes to the cloud store only when the score improved. Any exception from
            // that upload is swallowed, so the method still reaches RefreshStages.
            if (oldScore < LocalUser.Current.RiddleScores[mapStageIndex])
            {
                CloudStore.Instance.UploadLevelData(GetCurrentRiddleId(), LocalUser.Current.RiddleScores[mapStageIndex], LocalUser.Current.RiddleStars[mapStageIndex], "Riddle", null);
            }
        }
        catch (Exception)
        {
        	
        }
        RefreshStages();
    }

    /// <summary>
    /// Starts the timer for the current box. LOCKED gets its own notice; every other state except
    /// CAN_OPEN, including OPENING and EMPTY, gets the star-shortage notice.
    /// </summary>
    public bool OpenCurrentBox()
    {
        LevelState levelState = GetLevelState(CurStageNum);

        if (levelState == LevelState.LOCKED)
        {
            InGameNoticeManager.Instance.AddNotice("挑战谜题！", 1.5f);
            return false;
        }

        if (levelState != LevelState.CAN_OPEN)
        {
            InGameNoticeManager.Instance.AddNotice("星星数量不足！", 1.5f);
            return false;
        }

        int rewardProgress = LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];

        // Gold is the fourth box type, so progress above 3 cannot start another box.
        if (rewardProgress > TypeExtend.ToInt(RiddleBoxType.Gold))
        {
            return false;
        }

        LocalUser.Current.RiddleIsOpening[CurStageNum - 1] = 1;
        // The stored value is the start time in seconds, not a remaining count;
        // GetCountDownLeftTime subtracts elapsed time from the box's full duration.
        LocalUser.Current.RiddleOpenCountDown[CurStageNum - 1] = CurrentTime();
        DB.SetIntArray("RiddleIsOpening", LocalUser.Current.RiddleIsOpening);
        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);
        return true;
    }

    /// <summary>
    /// Moves the start time back by the full duration, so the remaining time computes to 0 and the
    /// box reads CAN_GET.
    /// </summary>
    public void ImmediateGetReward()
    {
        int current = CurrentTime();
        int total = GetTotalCountDown(CurStageNum);
        LocalUser.Current.RiddleOpenCountDown[CurStageNum - 1] = current - total;
    }

    /// <summary>
    /// Claims only in CAN_GET; in any other state it does nothing.
    /// </summary>
    public void GetReward()
    {
        LevelState levelState = GetLevelState(CurStageNum);
        if (levelState == LevelState.CAN_GET)
        {
            _GetReward();
        }
    }

    private void _GetReward()
    {
        int rewardProgress = LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
        // Box rewards are 1-based, so after two claims the third reward group is paid.
        var rewards = GetBoxRewards(rewardProgress + 1);
        GlobalVars.ResourceSource = "PreRiddle";
        for (int i = 0; i < rewards.Count; i++)
        {
            // Only gold, items and pet points are granted; other reward types in the group are
            // passed over.
            switch (rewards[i].Type)
            {
                case GameRewardType.Gold:
                    PaymentManager.GetInstance().AddCoins(rewards[i].Value, true);
                    TDGAVirtualCurrency.OnReward(rewards[i].Value, "Riddle");      
                    break;
                case GameRewardType.Item:
                    GameUserItemManager.Instance.AddItem(rewards[i].ItemId, rewards[i].Value, rewards[i].TimeLimit);
                    break;
                case GameRewardType.PetPoint:
                    PetManager.Singleton.AddPetPoint(rewards[i].Value);
                    break;
            }
        }

        LocalUser.Current.RiddleIsOpening[CurStageNum - 1] = 0;
        LocalUser.Current.RiddleOpenCountDown[CurStageNum - 1] = 0;
        // Advancing progress moves every per-box lookup to the next box: rules, thresholds, open
        // time and friend keys.
        LocalUser.Current.RiddleRewardProgress[CurStageNum - 1]++;
        DB.SetIntArray("RiddleIsOpening", LocalUser.Current.RiddleIsOpening);
        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);
        DB.SetIntArray("RiddleRewardProgress", LocalUser.Current.RiddleRewardProgress);
        CloudLoginManager.Instance.UploadUserData(null, null);
    }

    /// <summary>
    /// Applies one friend's help to a level's running box. It checks the per-box help limit,
    /// subtracts the rule's hours from the start time, counts the help and records the helper under
    /// the current box key. Example: reduceTimePerFriend 2 moves the start 7200 seconds earlier.
    /// </summary>
    private void FriendReduceTime(int stageNum, string userId)
    {
        if (!CanAskFriendReduceTime(stageNum))
        {
            return;
        }

        int rewardProgress = LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        if (rewardProgress < 0 || rewardProgress >= m_ruleDatas.Count)
        {
            return;
        }


        // The statistics slot is (level - 1) * BOX_NUM + progress, so level 3 after one claim is
        // slot 9.
        int idx = (stageNum - 1) * BOX_NUM;
        idx += LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        LocalUser.Current.GameStatistics.UnLockBoxHelpCount[idx]++;

        int sec = m_ruleDatas[rewardProgress].reduceTimePerFriend * 3600;
        LocalUser.Current.RiddleOpenCountDown[stageNum - 1] -= sec;
        LocalUser.Current.RiddleAskFriendCount[stageNum - 1]++;

        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);
        DB.SetIntArray("RiddleAskFriendCount", LocalUser.Current.RiddleAskFriendCount);
        AddRecievedHelpFriends(stageNum, userId);
        SaveRecievedHelpFriendData();
    }

    // recudeHour  1小时
    public void ReduceTime(int recudeHour)
    {
        // Works on the current level. Unlike FriendReduceTime, it skips the help-limit check and
        // records no helper, but it still adds to RiddleAskFriendCount.
        int stageNum = Singleton.CurStageNum;

        int idx = (stageNum - 1) * BOX_NUM;
        idx += LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        LocalUser.Current.GameStatistics.UnLockBoxHelpCount[idx]++;

        // recudeHour is in hours; 1 hour moves the start time back 3600 seconds.
        int sec = recudeHour * 3600;
        LocalUser.Current.RiddleOpenCountDown[stageNum - 1] -= sec;
        LocalUser.Current.RiddleAskFriendCount[stageNum - 1]++;

        DB.SetIntArray("RiddleOpenCountDown", LocalUser.Current.RiddleOpenCountDown);
        DB.SetIntArray("RiddleAskFriendCount", LocalUser.Current.RiddleAskFriendCount);
    }

    /// <summary>
    /// True while the level's ask count is below the current box's helpFriendCount. False for
    /// levels outside the progress array, or once progress runs past the rule rows.
    /// </summary>
    public bool CanAskFriendReduceTime(int stageNum)
    {
        if (stageNum < 1 || stageNum > LocalUser.Current.RiddleRewardProgress.Length)
        {
            return false;
        }

        int rewardProgress = LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        return (rewardProgress >= 0 && rewardProgress < m_ruleDatas.Count) 
            && LocalUser.Current.RiddleAskFriendCount[stageNum - 1] < m_ruleDatas[rewardProgress].helpFriendCount;
    }

    public int GetCountDownLeftTime()
    {
        return GetCountDownLeftTime(CurStageNum);
    }

    /// <summary>
    /// Remaining time is the full duration minus the time since start, floored at 0. Example: an
    /// 8-hour box (28800 s) started 1000 s ago leaves 27800. A level with no running box has start
    /// 0, so elapsed exceeds the duration and the result is 0.
    /// </summary>
    public int GetCountDownLeftTime(int riddleLevel)
    {
        if (riddleLevel < 1 || riddleLevel > LocalUser.Current.RiddleOpenCountDown.Length)
        {
            return 0;
        }

        int current = CurrentTime();
        int total = GetTotalCountDown(riddleLevel); // 总时长(s)
        int left = total - (current - LocalUser.Current.RiddleOpenCountDown[riddleLevel - 1]);
        if (left < 0)
        {
            left = 0;
        }
        return left;
    }

    public int GetCurStageTotalCountDown()
    {
        return GetTotalCountDown(CurStageNum);
    }

    /// <summary>
    /// Full box duration in seconds, from the hours in CapsConfig.RiddleBoxOpenTime at the current
    /// reward progress; 0 when the level or progress is out of range.
    /// </summary>
    public int GetTotalCountDown(int stageNum)
    {
        if (stageNum < 1 || stageNum > LocalUser.Current.RiddleRewardProgress.Length)
        {
            return 0;
        }

        int rewardProgress = LocalUser.Current.RiddleRewardProgress[stageNum - 1];
        if (rewardProgress < 0 || rewardProgress >= CapsConfig.RiddleBoxOpenTime.Length)
        {
            return 0;
        }

        return CapsConfig.RiddleBoxOpenTime[rewardProgress] * 3600;
    }

    /// <summary>
    /// Rounds the remaining time up to whole hours, then charges 4 per hour up to 24, 2 per hour up
    /// to 96 and 1 per hour beyond; the bands meet at 96 and 240. Examples: 3601 s is 2 hours and
    /// costs 8, 30 hours costs 96 + 12 = 108, and 100 hours costs 240 + 4 = 244.
    /// </summary>
    public int GetImmediateOpenGold()
    {
        int count = GetCountDownLeftTime(CurStageNum);
        int hour = count / 3600;
        int leftSec = count % 3600;
        if (leftSec != 0)
        {
            hour += 1;
        }

        if (hour <= 24)
        {
            return hour * 4;
        }
        else if (hour <= 96)
        {
            return 96 + (hour - 24) * 2;
        }
        else
        {
            return 240 + (hour - 96);
        }
    }

    /// <summary>
    /// Server time as whole seconds since 1970-1-1; all box start times and remaining times use
    /// this scale.
    /// </summary>
    private int CurrentTime()
    {
        System.DateTime epochStart = System.DateTime.Parse("1970-1-1");
        int current = (int)(GlobalVars.ServerTime - epochStart).TotalSeconds;

        return current;
    }

    public List<GameRewards.RewardValue> GetStageRewards()
    {
        return GetStageRewards(CurStageNum);
    }

    /// <summary>
    /// Flattens every reward group of the level into one list; an out-of-range level gives an empty
    /// list.
    /// </summary>
    public List<GameRewards.RewardValue> GetStageRewards(int stageNum)
    {
        if (stageNum < 1 || stageNum > m_datas.Count)
        {
            return new List<GameRewards.RewardValue>();
        }

        List<GameRewards> rewards = m_datas[stageNum - 1].rewards;
        List<GameRewards.RewardValue> ret = new List<GameRewards.RewardValue>();
        for (int i = 0; i < rewards.Count; ++i)
        {
            ret.AddRange(rewards[i].Items);
        }
        return ret;
    }

    public List<GameRewards.RewardValue> GetNextBoxRewards()
    {
        return GetBoxRewards(CurStageNum, GetCurrentRewardProgress() + 1);
    }

    public List<GameRewards.RewardValue> GetBoxRewards(int progress)
    {
        return GetBoxRewards(CurStageNum, progress);
    }

    /// <summary>
    /// progress is 1-based, so 1 is the first box. Out-of-range input gives a new empty list; in
    /// range, the group's own Items list is returned.
    /// </summary>
    public List<GameRewards.RewardValue> GetBoxRewards(int stageNum, int progress)
    {
        if (stageNum < 1 || stageNum > m_datas.Count 
            || progress < 1 || progress > (m_datas[stageNum - 1].rewards.Count))
        {
            return new List<GameRewards.RewardValue>();
        }

        return m_datas[stageNum-1].rewards[progress - 1].Items;
    }

    public int GetCurStageRewardCount()
    {
        return m_datas[CurStageNum - 1].rewards.Count;
    }

    // 当前领取了宝箱几个级别
    public int GetCurrentRewardProgress()
    {
        return LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
    }

    public int GetCurStageStar(int subLevel)
    {
        return GetStar(CurStageNum, subLevel);
    }

    public int GetStar(int stageNum, int subLevel)
    {
      return LocalUser.Current.RiddleStars[(stageNum - 1) * LEVEL_NUM + (subLevel - 1)];
    }

    // 能请求几个好友解锁宝箱
    public int GetHelpFriendCount()
    {
        // Doubles once per claimed box, so progress 2 allows 4. This does not read the rule
        // table's helpFriendCount.
        int helpCount = 1;
        for (int i = 0; i < LocalUser.Current.RiddleRewardProgress[CurStageNum-1]; i++)
        {
            helpCount *= 2;
        }
        
        return helpCount;
    }

    public RiddleRuleData GetCurrentRuleData()
    {
        // Indexes rule rows by reward progress with no range check, so progress must be below the
        // rule count.
        return m_ruleDatas[GetCurrentRewardProgress()];
    }

    public void StatisticsGameBegin()
    {
        // GetCurrentRiddleId is 1-based and star slots are 0-based, so id - 1 is the current
        // sub-level's star slot; zero stars there marks a first attempt.
        int stagenum = GetCurrentRiddleId();
        // 第一次进关卡
        if (LocalUser.Current.RiddleStars[stagenum - 1] == 0)
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                AnalyticsEvent.LevelStart("Riddle" + Singleton.GetCurrentRiddleId(), null);    
            }
        }
        
        // The mission name pads the riddle id to three digits, so id 6 appears as 006.
        TDGAMission.OnBegin(string.Format("CookyRiddle{0:D3}Stage{1}", stagenum, CurStageNum));
    }

    public void StatisticsGameCompleted()
    {        
        TDGAMission.OnCompleted(string.Format("CookyRiddle{0:D3}Stage{1}", GetCurrentRiddleId(), CurStageNum));

        if (GameEnviroment.Instance.EnableGA)
        {
            string useItemType = GameLogic.Singleton.RuntimeStatistics.useItemCount <= 0 ? "UnUseItem" : "UseItem";
            AnalyticsEvent.LevelComplete("Riddle" + Singleton.GetCurrentRiddleId(), null);
        }
    }

    /// <summary>
    /// Maps the helper ids recorded for the current box to entries in the friend list; ids not in
    /// the list are dropped.
    /// </summary>
    public List<CloudFriendData> GetHelpedFriends()
    {
        HashSet<string> friends = GetRecievedHelpFriends(CurStageNum);
        var ret = new List<CloudFriendData>();
        if (CloudLoginManager.Instance.CurrentUser.Friends == null)
        {
            return ret;
        }

        foreach (string id in friends)
        {
            CloudFriendData friend = CloudLoginManager.Instance.CurrentUser.Friends.Find(p => p.FriendUserId == id);
            if (friend != null)
            {
                ret.Add(friend);
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns every friend not yet asked for the current box; a new box key starts with nobody
    /// asked.
    /// </summary>
    public List<CloudFriendData> GetCanHelpFriends()
    {
        HashSet<string> friends = GetAskedHelpFriends(CurStageNum);
        var ret = new List<CloudFriendData>();
        if (CloudLoginManager.Instance.CurrentUser.Friends == null)
        {
            return ret;
        }

        foreach (CloudFriendData data in CloudLoginManager.Instance.CurrentUser.Friends)
        {
            if (!friends.Contains(data.FriendUserId))
            {
                ret.Add(data);
            }
        }

        return ret;
    }

    /// <summary>
    /// Parses the comma-separated box|user pairs written by HelpedMapToString. The empty piece
    /// after the trailing comma, and any piece without exactly one pipe, is skipped.
    /// </summary>
    private void ReadRecievedHelpFriends()
    {
        string friends = DB.GetString("RiddleRecievedHelpFriends");
        string[] strs = friends.Split(',');
        for (int i = 0; i < strs.Length; i++)
        {
            string[] kv = strs[i].Split('|');
            if (kv.Length == 2)
            {
                int boxNum = kv[0].ToInt();
                _AddRecievedHelpFriends(boxNum, kv[1]);
            }
        }
    }

    private void ReadAskedHelpFriends()
    {
        string friends = DB.GetString("RiddleAskedHelpFriends");
        string[] strs = friends.Split(',');
        for (int i = 0; i < strs.Length; i++)
        {
            string[] kv = strs[i].Split('|');
            if (kv.Length == 2)
            {
                int boxNum = kv[0].ToInt();
                _AddAskedHelpFriends(boxNum, kv[1]);
            }
        }
    }

    public void AddAskedHelpFriends(string userId)
    {
        AddAskedHelpFriends(CurStageNum, userId);
    }

    private void AddAskedHelpFriends(int stageNum, string userId)
    {
        int riddleBoxNum = CurStageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[CurStageNum - 1];
        _AddAskedHelpFriends(riddleBoxNum, userId);
    }

    private void _AddAskedHelpFriends(int riddleBoxNum, string userId)
    {
        if (!m_askedHelpFriends.ContainsKey(riddleBoxNum))
        {
            m_askedHelpFriends[riddleBoxNum] = new HashSet<string>();
        }
        // The HashSet ignores a repeated id for the same box.
        m_askedHelpFriends[riddleBoxNum].Add(userId);
    }

    private void AddRecievedHelpFriends(int stageNum, string userId)
    {
        // The box key is level * 10 + reward progress, so level 3 after one claim is 31.
        int riddleBoxNum = stageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[stageNum - 1];   // 第几个宝箱
        _AddRecievedHelpFriends(riddleBoxNum, userId);
    }
    private void _AddRecievedHelpFriends(int riddleBoxNum, string userId)
    {
        if (!m_recievedHelpFriends.ContainsKey(riddleBoxNum))
        {
            m_recievedHelpFriends[riddleBoxNum] = new HashSet<string>();
        }
        m_recievedHelpFriends[riddleBoxNum].Add(userId);
    }

    /// <summary>
    /// Writes only to DB; SaveAskedHelpFriendsData also mirrors its string into LocalUser.
    /// </summary>
    public void SaveRecievedHelpFriendData()
    {
        string value = HelpedMapToString(m_recievedHelpFriends);
        DB.SetString("RiddleRecievedHelpFriends", value);
    }

    public void SaveAskedHelpFriendsData()
    {
        string value = HelpedMapToString(m_askedHelpFriends);
        LocalUser.Current.RiddleAskedHelpFriends = value;
        DB.SetString("RiddleAskedHelpFriends", LocalUser.Current.RiddleAskedHelpFriends);
    }

    /// <summary>
    /// Emits one key|userId pair per user, each followed by a comma, for example 31|a,31|b, ; a key
    /// with an empty set writes nothing.
    /// </summary>
    public string HelpedMapToString(Dictionary<int, HashSet<string>> map)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var item in map)
        {
            int riddleBoxNum = item.Key;
            foreach (string userId in item.Value)
            {
                sb.Append(riddleBoxNum);
                sb.Append("|");
                sb.Append(userId);
                sb.Append(",");
            }
        }
        return sb.ToString();
    }

    // 当前关卡的宝箱已经分享过的朋友
    public HashSet<string> GetAskedHelpFriends(int stageNum)
    {
        // When the key exists, the stored set itself is returned; otherwise a new empty set is
        // returned, and the map does not hold it.
        int riddleBoxNum = stageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[stageNum - 1];

        if (m_askedHelpFriends.ContainsKey(riddleBoxNum))
        {
            return m_askedHelpFriends[riddleBoxNum];
        }
        return new HashSet<string>();
    }

    public HashSet<string> GetRecievedHelpFriends(int stageNum)
    {
        int riddleBoxNum = stageNum * 10;
        riddleBoxNum += LocalUser.Current.RiddleRewardProgress[stageNum - 1];

        if (m_recievedHelpFriends.ContainsKey(riddleBoxNum))
        {
            return m_recievedHelpFriends[riddleBoxNum];
        }

        return new HashSet<string>();
    }

    /// <summary>
    /// Walks levels in config order and stops with false at the first level whose required stage is
    /// not reached, so later levels are not checked. Returns true at the first CAN_OPEN or CAN_GET.
    /// </summary>
    public bool HasAvailableBox()
    {
        for (int i = 0; i < m_datas.Count; ++i)
        {
            if (LocalUser.Current.FinishedStageCount < m_datas[i].unlockStage)
                return false;

            if (LocalUser.Current.RiddleRewardProgress[i] > m_ruleDatas.Count)
                return false;

            LevelState state = GetLevelState(i + 1);
            if (state == LevelState.CAN_OPEN || state == LevelState.CAN_GET)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans from the last level down and returns the highest reached level (1-based) that has any
    /// sub-level still at zero stars, or -1 when there is none.
    /// </summary>
    public int GetFTUEStage()
    {
        for (int i = m_datas.Count - 1; i >= 0; --i)
        {
            if (LocalUser.Current.FinishedStageCount >= m_datas[i].unlockStage)
            {
                int star1, star2, star3;
                GetSubLevelStar(i + 1, out star1, out star2, out star3);
                if (star1 == 0 || star2 == 0 || star3 == 0)
                    return i + 1;
            }
        }
        return -1;
    }

    /// <summary>
    /// Pairs a 3D time display with the level whose remaining time Update writes into it.
    /// </summary>
    private class MapTimer
    {
        public TimeNumber3D timeNumber;
        public int level;
    }
}
