using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class ActivityManager : BaseManager
{
    public enum IconType
    {
        SPRITE,
        TEXTURE
    }

    public enum ActivityType
    {
        LEVEL, NOLIMIT_HEART, NOLIMIT_CHALLENGE,
        DAILY, LUCKY_DRAW, PHONE_FARE, MISSION
    }

    public enum ActivityPhoneFareType
    {
        STAGE,STAR,LOGIN,CHALLENGE_RANK
    }

    public class ActivityTimeParam
    {
        public DateTime startDate;
        public DateTime endDate;
        public int lastTime;
    }

    public class ActivityPreshowParam
    {
        public DateTime preshowBeginDate;
        public string preshowImgPath;
    }

    public class Activity
    {
        public int id;
        public bool isOpen;
        public IconType iconType;
        public ActivityType type;
        public string iconPath;
        public string imgPath;
        public ActivityTimeParam timeParam;
        public ActivityPreshowParam preshowParam;
    }

    public class ActivityLevel
    {
        public int level;
        public GameRewards rewards;
        public int restartGold;
        public bool hasGot;
    }

    public class ActivityTime
    {
        public ActivityType type;
        public DateTime endDate;
    }

    public class ActivityDailyData
    {
        public int id;
        public HashSet<TAppFlow> gameModes = new HashSet<TAppFlow>();
        public TBlockColor color;
        public int[] nums;
        public List<GameRewards> rewards = new List<GameRewards>();
    }

    public class ActivityLuckyDrawReward
    {
        public int weight;
        public GameRewards rewards;
        public string path;
        public bool isDrawAgain;
        public int goldWeight;
        public int sellPrice;
        public bool isGoldBoard;
    }

    public class ActivityLuckyDrawGift
    {
        public int time;
        public GameRewards rewards;
    }

    public class ActivityLuckyDrawRand
    {
        public int[] sec;
    }

    public class ActivityPhoneFare
    {
        public ActivityPhoneFareType type;
        public int param;
    }

    public static readonly int MAX_LEVEL = 7;
    private List<Activity> m_activities = new List<Activity>();
    private List<ActivityLevel> m_levelActivities = new List<ActivityLevel>();
    private Dictionary<int, ActivityDailyData> m_dailyActivityDatas = new Dictionary<int, ActivityDailyData>();
    //里面存的是日期
    private Dictionary<string, int> m_dailyActivities = new Dictionary<string, int>();
    private int m_dailyActivityProgress;
    private string m_dailyActivityDate;
    private int m_dailyActivityRewardGetProgress;
    private List<ActivityLuckyDrawReward> m_luckyDrawRewards = new List<ActivityLuckyDrawReward>();
    private List<ActivityLuckyDrawReward> m_gameEndluckyDrawRewards = new List<ActivityLuckyDrawReward>();
    private List<ActivityLuckyDrawGift> m_luckyDrawGifts = new List<ActivityLuckyDrawGift>();
    private List<ActivityLuckyDrawRand> m_luckyDrawRand = new List<ActivityLuckyDrawRand>();
    private int m_luckyDrawRandIndex;
    private int m_luckyDrawRandSecIndex;

    public static ActivityManager Singleton { get; private set; }
    public int LuckyDrawTimes { get; private set; }
    public int LukyDrawPayedTimes { get; private set; }
    public int LuckyDrawFreeChance { get; private set; }
    public int LuckyDrawFriendHelpCount { get; private set; }
    public List<ActivityPhoneFare> PhoneFareActivities { get; private set; }
    public List<MissionManager.MissionData> MissionActivities { get; private set; }

    public int PhoneFareActivityChallengeRank { get; set; }

    public List<ActivityLuckyDrawRand> LuckyDrawRandSec
    {
        get
        {
            return m_luckyDrawRand;
        }
        private set
        {

        }
    }

    public ActivityPhoneFare CurrentPhoneFareActivity
    {
        get
        {
            if (!IsPhoneFareActivityOpen)
            {
                return null;
            }
            if (LocalUser.Current.ActivityPhoneFareProgress >= PhoneFareActivities.Count)
            {
                return null;
            }
            return PhoneFareActivities[LocalUser.Current.ActivityPhoneFareProgress];
        }
        private set
        {

        }
    }

    public bool IsPhoneFareActivityOpen { get; private set; }

    public int DailyActivityProgress {
        get { return m_dailyActivityProgress; }
    }

    public int DailyActivityRewardProgress {
        get { return m_dailyActivityRewardGetProgress; }
    }

    private readonly string startTime = "2000-1-1";

    public int[] ActivityMissionProgress = new int[3];

    //服务器同步 决定活动时间的一个DateTime 用startTime加上时间戳秒数来记录
    //int id activity表的id
    //DateTime datetime 你会在这里面写 “xx活动结束时间”
    //在Activity.txt里面写到lasttime 那么 datetime = now+lasttime
    //同一个活动加载时间不会变持续 Saves/ActivityTimeDate 里面会有记录
    //如果Activity.csv里面写道endDate之前startDate之后 那么进入游戏是判定为开始活动
    //如果datetime == null 表示活动根本没开启过 活动在endDate时间结束
    //lasttime 一般为1-2天，为了防止玩家退出游戏不计时
    private Dictionary<int, DateTime> m_timeActivityDate = new Dictionary<int, DateTime>();

    private Dictionary<ActivityType ,ActivityTime> m_timeActivities = new Dictionary<ActivityType, ActivityTime>();

    public ActivityManager()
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

    public override void Reload()
    {
        Singleton = null;
        new ActivityManager();
    }

    public void OnCreate()
    {
        ReadConfig();

        ReadLevelConfig();

        ReadDailyConfig();

        ReadLuckyDrawConfig();

        ReadPhoneFareConfig();

        ReadMissionConfig();

        LocalUser.Current.ActivityLevelStartTime = DB.GetInt("ActivityLevelStartTime");
        LocalUser.Current.ActivityLevelRewardGet = DB.GetIntArray("ActivityLevelRewardGet", 0, MAX_LEVEL);
        LocalUser.Current.ActivityPhoneFareProgress = DB.GetInt("ActivityPhoneFareProgress");
        m_levelRestart = DB.GetIntArray("ActivityLevelRestart", 0, MAX_LEVEL);
        m_levelCanGet = DB.GetIntArray("ActivityLevelCanGet", 0, MAX_LEVEL);

        RefreshLevelState();

        InitTimeActivities();
        InitDailyActivityData();
        InitLukyDrawActivityData();

        m_newActivityState = DB.GetIntArray("ActivityNewState", 0, m_activities.Count);
    }

    public void GetNewProgress()
    {
        RefreshLevelState();
    }

    private int TimeToSec(DateTime now)
    {
        DateTime start = DateTime.Parse(startTime);
        return (int)((now - start).TotalSeconds);
    }

    private void ReadConfig()
    {
        CapsConfig.LoadConfigFile("Activity", delegate (string[] values)
        {
            Activity activity = new Activity();
            activity.id = values[0].ToInt();
            activity.isOpen = "1".Equals(values[1]);
            activity.iconType = IconType.SPRITE;
            if ("1".Equals(values[2]))
            {
                activity.iconType = IconType.TEXTURE;
            }
            if (values.Length > 3)
            {
                activity.type = (ActivityType)int.Parse(values[3]);
            }
            if (values.Length > 4)
            {
                activity.iconPath = values[4];
            }
            if (values.Length > 5)
            {
                activity.imgPath = values[5];
            }
            if (activity.type == ActivityType.NOLIMIT_CHALLENGE || activity.type == ActivityType.NOLIMIT_HEART || activity.type == ActivityType.LUCKY_DRAW || activity.type == ActivityType.PHONE_FARE || activity.type == ActivityType.MISSION)
            {
                activity.timeParam = new ActivityTimeParam();
                string[] preTimes = values[6].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                activity.timeParam.startDate = DateTime.Parse(preTimes[0].Replace('_',' '));
                activity.timeParam.endDate = DateTime.Parse(preTimes[1].Replace('_', ' '));
                if (preTimes.Length > 2)
                {
                    activity.timeParam.lastTime = preTimes[2].ToInt();
                }

                if (values.Length > 7 && !string.IsNullOrEmpty(values[7]))
                {
                    //有预展示参数
                    activity.preshowParam = new ActivityPreshowParam();
                    preTimes = values[7].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                    activity.preshowParam.preshowBeginDate = DateTime.Parse(preTimes[0].Replace('_', ' '));
                    activity.preshowParam.preshowImgPath = preTimes[1];
                }
            }
            if (activity.type == ActivityType.PHONE_FARE)
            {
                IsPhoneFareActivityOpen = activity.isOpen;
            }
            m_activities.Add(activity);

        }, null);
    }
    private void ReadLevelConfig()
    {
        CapsConfig.LoadConfigFile("ActivityLevel", delegate (string[] values)
        {
            ActivityLevel activityLevel = new ActivityLevel();
            activityLevel.level = values[1].ToInt();
            activityLevel.restartGold = values[2].ToInt();
            activityLevel.rewards = CapsConfig.TranslateStrToRewards(values[3]);
            m_levelActivities.Add(activityLevel);

        }, null);
    }

    private void ReadDailyConfig()
    {
        CapsConfig.LoadConfigFile("ActivityDailyData", delegate (string[] values)
        {
            ActivityDailyData activityDailyData = new ActivityDailyData();
            activityDailyData.id = values[0].ToInt();
            var tmp = CapsConfig.ParseStringToIntArray(values[1]);
            for (int i = 0; i < tmp.Length; i++)
            {
                if (tmp[i] == 1)
                {
                    activityDailyData.gameModes.Add(TAppFlow.GameMode_Normal);
                }
                else if (tmp[i] == 2)
                {
                    activityDailyData.gameModes.Add(TAppFlow.GameMode_Challenge);
                }
                else if (tmp[i] == 3)
                {
                    activityDailyData.gameModes.Add(TAppFlow.GameMode_Riddle);
                }
            }

            activityDailyData.color = (TBlockColor)values[2].ToInt();
            activityDailyData.nums = CapsConfig.ParseStringToIntArray(values[3]);
            string[] strRewards = values[4].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strRewards.Length; i++)
            {
                GameRewards items = CapsConfig.TranslateStrToRewards(strRewards[i]);
                activityDailyData.rewards.Add(items);
            }

            m_dailyActivityDatas.Add(activityDailyData.id, activityDailyData);

        }, null);

        CapsConfig.LoadConfigFile("ActivityDaily", delegate (string[] values)
        {
            DateTime time = DateTime.Parse(values[0]);
            int dataId = values[1].ToInt();
            m_dailyActivities.Add(time.ToShortDateString(), dataId);

        }, null);
    }

    private void ReadLuckyDrawConfig()
    {
        CapsConfig.LoadConfigFile("ActivityLuckyDrawReward", delegate (string[] values)
        {
            ActivityLuckyDrawReward reward = new ActivityLuckyDrawReward();
            reward.weight = values[0].ToInt();
            if (values[1].StartsWith("again"))
            {
                //再来一次
                reward.isDrawAgain = true;
            }
            else
            {
                reward.rewards = CapsConfig.TranslateStrToRewards(values[1]);
                if (values.Length > 2)
                {
                    reward.path = values[2];
                }
                reward.goldWeight = values[2].ToInt();
                reward.sellPrice = values[3].ToInt();
                reward.isGoldBoard = !values[4].Equals("0");
            }
            m_luckyDrawRewards.Add(reward);

        }, null);

        CapsConfig.LoadConfigFile("ActivityLuckyDrawGift", delegate (string[] values)
        {
            ActivityLuckyDrawGift gift = new ActivityLuckyDrawGift();
            gift.time = values[0].ToInt();
            gift.rewards = CapsConfig.TranslateStrToRewards(values[1]);
            m_luckyDrawGifts.Add(gift);

        }, null);

        CapsConfig.LoadConfigFile("ActivityLuckyDrawRand", delegate (string[] values)
        {
            ActivityLuckyDrawRand rand = new ActivityLuckyDrawRand();
            rand.sec = CapsConfig.ParseStringToIntArray(values[0]);
            m_luckyDrawRand.Add(rand);

        }, null);

        CapsConfig.LoadConfigFile("GameEndLuckyDrawReward", delegate (string[] values)
        {
            ActivityLuckyDrawReward reward = new ActivityLuckyDrawReward();
            reward.weight = values[0].ToInt();
            if (values[1].StartsWith("again"))
            {
                //再来一次
                reward.isDrawAgain = true;
            }
            else
            {
                reward.rewards = CapsConfig.TranslateStrToRewards(values[1]);
                if (values.Length > 2)
                {
                    reward.path = values[2];
                }
                reward.goldWeight = values[2].ToInt();
                reward.sellPrice = values[3].ToInt();
                reward.isGoldBoard = !values[4].Equals("0");
            }
            m_gameEndluckyDrawRewards.Add(reward);

        }, null);
    }

    private void ReadPhoneFareConfig()
    {
        PhoneFareActivities = new List<ActivityPhoneFare>();
        CapsConfig.LoadConfigFile("ActivityPhoneFare", delegate (string[] values)
        {
            ActivityPhoneFare phoneFare = new ActivityPhoneFare();
            phoneFare.type = (ActivityPhoneFareType)values[1].ToInt();
            phoneFare.param = values[2].ToInt();
            PhoneFareActivities.Add(phoneFare);

        }, null);
    }

    private void ReadMissionConfig()
    {
        MissionActivities = new List<MissionManager.MissionData>();
        CapsConfig.LoadConfigFile("ActivityMission", delegate (string[] values)
        {
            MissionManager.MissionData data = MissionManager.ReadMissionData(values);
            MissionActivities.Add(data);
        }, null);
    }
    /// <summary>
    /// 读存档的时间活动加载进来的时候就读了，因为早就决定了
    /// </summary>
    public void InitTimeActivities()
    {
        if (DB.HasKey("ActivityTimeDate"))
        {
            string dateStr = DB.GetString("ActivityTimeDate");
            string[] tmp = dateStr.Split('|');
            for (int i = 0; i < tmp.Length; i++)
            {
                if (!string.IsNullOrEmpty(tmp[i]))
                {
                    string[] tmp1 = tmp[i].Split(',');
                    m_timeActivityDate.Add(tmp1[0].ToInt(), DateTime.Parse(tmp1[1]));
                }
            }
        }

        //开始倒记时间的活动
        for (int i = 0; i < m_activities.Count; i++)
        {
            var activity = m_activities[i];
            InitTimeActivity(activity);
        }
    }


    /// <summary>
    /// 服务器的时间活动开始后加进来的，之前没有过的
    /// </summary>
    /// <param name="activity"></param>
    public void InitTimeActivity(Activity activity)
    {
        DateTime now = Now();
        if (activity.isOpen && activity.timeParam != null)
        {
            ActivityTimeParam timeParam = activity.timeParam;
            if (!m_timeActivityDate.ContainsKey(activity.id))
            {
                if (now.CompareTo(timeParam.startDate) >= 0 && now.CompareTo(timeParam.endDate) <= 0)
                {
                    if (timeParam.lastTime == 0)
                    {
                        m_timeActivityDate[activity.id] = timeParam.endDate;
                    }
                    else
                    {
                        m_timeActivityDate[activity.id] = now.AddMinutes(timeParam.lastTime);
                    }

                    SaveActivityTimeData();
                }
            }

            if (m_timeActivityDate.ContainsKey(activity.id))
            {
                ActivityTime data = new ActivityTime();
                data.type = activity.type;
                data.endDate = m_timeActivityDate[activity.id];
                m_timeActivities[data.type] = data;
            }
        }
    }

    public bool IsTimeActivityCanStart(Activity activity)
    {
        DateTime now = Now();
        if (activity.isOpen && activity.timeParam != null)
        {
            if (!m_timeActivityDate.ContainsKey(activity.id))
            {
                if (now.CompareTo(activity.timeParam.startDate) >= 0 && now.CompareTo(activity.timeParam.endDate) <= 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void InitDailyActivityData()
    {
        if (DB.HasKey("ActivityDailyProgress"))
        {
            m_dailyActivityProgress = DB.GetInt("ActivityDailyProgress");
        }

        if (DB.HasKey("ActivityDailyDate"))
        {
            m_dailyActivityDate = DB.GetString("ActivityDailyDate");
        }

        if (DB.HasKey("ActivityRewardGetProgress"))
        {
            m_dailyActivityRewardGetProgress = DB.GetInt("ActivityRewardGetProgress");
        }

        CheckDailyActivityDate();
    }

    public void CheckLuckyDrawActivityDate()
    {
        if (IsTimeActivityAvailable(ActivityType.LUCKY_DRAW))
        {
            if (DB.HasKey("ActivityLuckyDrawChance"))
            {
                LuckyDrawFreeChance = DB.GetInt("ActivityLuckyDrawChance");
            }
            string now = Now().ToShortDateString();
            string last = DB.GetString("ActivityLuckyDrawDate");
            if (string.IsNullOrEmpty(last) || !now.Equals(last))
            {
                LuckyDrawFreeChance++;

                DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);

                LukyDrawPayedTimes = 0;
                DB.SetInt("ActivityLuckyDrawPayedTimes", LukyDrawPayedTimes);
            }
            DB.SetString("ActivityLuckyDrawDate", now);
        }
    }

    private void InitLukyDrawActivityData()
    {
        CheckLuckyDrawActivityDate();

        m_luckyDrawGiftState = DB.GetIntArray("ActivityLuckyDrawGiftState", 0, m_luckyDrawGifts.Count);

        if (DB.HasKey("ActivityLukyDrawRandIndex"))
        {
            m_luckyDrawRandIndex = DB.GetInt("ActivityLukyDrawRandIndex");
        }
        else
        {
            m_luckyDrawRandIndex = -1;
        }

        if (DB.HasKey("ActivityLukyDrawRandSecIndex"))
        {
            m_luckyDrawRandSecIndex = DB.GetInt("ActivityLukyDrawRandSecIndex");
        }
        else
        {
            m_luckyDrawRandSecIndex = -1;
        }

        LukyDrawPayedTimes = DB.GetInt("ActivityLuckyDrawPayedTimes");
        LuckyDrawTimes = DB.GetInt("ActivityLuckyDrawTimes");
    }

    private void SaveActivityTimeData()
    {
        StringBuilder str = new StringBuilder();
        foreach (var data in m_timeActivityDate)
        {
            str.Append(data.Key.ToString());
            str.Append(",");
            str.Append(data.Value.ToString());
            str.Append("|");
        }
        DB.SetString("ActivityTimeDate", str.ToString());
    }

    public List<Activity> GetOpenedActivitiesData()
    {
        DateTime now = Now();
        List<Activity> openActivities = new List<Activity>();
        for (int i = 0; i < m_activities.Count; i++)
        {
            Activity activity = m_activities[i];
            if (!activity.isOpen || activity.type == ActivityType.PHONE_FARE || activity.type == ActivityType.MISSION)
            {
                continue;
            }
            if (activity.timeParam != null)
            {
                if (now.CompareTo(activity.timeParam.endDate) <= 0)
                {
                    if (activity.preshowParam != null)
                    {
                        if (now.CompareTo(activity.preshowParam.preshowBeginDate) >= 0)
                        {
                            openActivities.Add(activity);
                        }
                    }
                    else
                    {
                        if (now.CompareTo(activity.timeParam.startDate) >= 0)
                        {
                            openActivities.Add(activity);
                        }
                    }
                }
            }
            else
            {
                openActivities.Add(activity);
            }
        }
        return openActivities;
    }

    public ActivityLevel GetLevelData(int day)
    {
        if (day <= 0 || day > m_levelActivities.Count)
        {
            return null;
        }

        return m_levelActivities[day - 1];
    }

    public DateTime Now()
    {
        return GlobalVars.ServerTime;
    }

    public string GetLevelTimeRest()
    {
        DateTime now = Now();
        DateTime tomorrow = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0).AddDays(1);
        TimeSpan rest = tomorrow - now;
        return string.Format("{0:D2}:{1:D2}:{2:D2}", rest.Hours, rest.Minutes, rest.Seconds);
    }

    public void RefreshLevelState()
    {
        if (LocalUser.Current.FinishedStageCount >= CapsConfig.Instance.OpenActivityStageNum && LocalUser.Current.ActivityLevelStartTime == 0)
        {
            LocalUser.Current.ActivityLevelStartTime = TimeToSec(Now());
            DB.SetInt("ActivityLevelStartTime", LocalUser.Current.ActivityLevelStartTime);
        }

        int day = GetLevelCurrentDay();

        for (int i = 0; i < m_levelActivities.Count; i++)
        {
            m_levelActivities[i].hasGot = LocalUser.Current.ActivityLevelRewardGet[i] == 1;
            if (i + 1 == day || m_levelRestart[i] == 1)
            {
                if (m_levelCanGet[i] == 0)
                {
                    m_levelCanGet[i] = LocalUser.Current.FinishedStageCount >= m_levelActivities[i].level ? 1 : 0;
                }
            }
        }

        DB.SetIntArray("ActivityLevelCanGet", m_levelCanGet);
    }

    public bool GetLevelReward(int day, Transform trans, Action cb)
    {
        if (day <= 0 || day > m_levelActivities.Count)
        {
            return false;
        }
        if (m_levelActivities[day - 1].hasGot)
        {
            return false;
        }
        if (m_levelCanGet[day - 1] != 1 && m_levelRestart[day - 1] != 1)
        {
            return false;
        }

        GameRewards rewards = m_levelActivities[day - 1].rewards;

        LocalUser.Current.ActivityLevelRewardGet[day - 1] = 1;

        m_levelCanGet[day - 1] = 0;

        m_levelActivities[day - 1].hasGot = true;

        DB.SetIntArray("ActivityLevelRewardGet", LocalUser.Current.ActivityLevelRewardGet);
        DB.SetIntArray("ActivityLevelCanGet", m_levelCanGet);

        CloudLoginManager.Instance.UploadUserData(null, null);

        HudManager.Instance.SubmitRewards("Activity", "Level");

        HudManager.Instance.PlayFlyRewards(rewards, trans, cb, 0.6f);

        return true;
    }

    private int[] m_levelRestart;
    private int[] m_levelCanGet;

    public bool LevelRestart(int day)
    {
        if (day <= 0 || day > m_levelRestart.Length)
        {
            return false;
        }

        int curDay = GetLevelCurrentDay();
        if (day >= curDay)
        {
            return false;
        }

        if (LocalUser.Current.ActivityLevelRewardGet[day - 1] == 0)
        {
            ActivityLevel data = m_levelActivities[day - 1];
            if (PaymentManager.GetInstance().ConsumeCoins(data.restartGold))
            {
                TDGAItem.OnPurchase("Item_RestartActivity", 1, data.restartGold);
                TDGAItem.OnUse("Item_RestartActivity", data.restartGold);

                m_levelRestart[day - 1] = 1;

                DB.SetIntArray("ActivityLevelRestart", m_levelRestart);

                RefreshLevelState();

                return true;
            }
            else
            {
                UIStore store = UIWindowManager.Singleton.GetUIWindow<UIStore>();
                store.SetTab(UIStore.StoreTab.COIN);
                LoginState.Instance.PopUpWindow(store);
            }
        }

        return false;
    }

    public int GetLevelCurrentDay()
    {
        string nowStr = Now().ToShortDateString();
        DateTime now = DateTime.Parse(nowStr);
        string startDateStr = DateTime.Parse(startTime).AddSeconds(
            LocalUser.Current.ActivityLevelStartTime).ToShortDateString();
        DateTime startDateTime = DateTime.Parse(startDateStr);
        return (int)(now - startDateTime).TotalDays + 1;
    }

    public bool IsLevelAvailabelByDay(int day)
    {
        if (day <= 0 || day > m_levelRestart.Length)
        {
            return false;
        }

        int curDay = GetLevelCurrentDay();
        if (day == curDay)
        {
            return true;
        }

        if (m_levelRestart[day - 1] == 1)
        {
            return true;
        }

        return false;
    }

    public int GetRewardCount()
    {
        int count = 0;
        for (int i = 0; i < m_levelActivities.Count; i++)
        {
            if (m_levelCanGet[i] == 1 && !m_levelActivities[i].hasGot)
            {
                count++;
            }
        }
        return count;
    }

    public bool CanGetRewardByDay(int day)
    {
        if (day <= 0 || day > m_levelCanGet.Length)
        {
            return false;
        }

        return m_levelCanGet[day - 1] == 1;
    }

    public bool IsNoLimitHeartAvailable()
    {
        return IsTimeActivityAvailable(ActivityType.NOLIMIT_HEART);
    }

    public bool IsNoLimitChallengeAvailable()
    {
        return IsTimeActivityAvailable(ActivityType.NOLIMIT_CHALLENGE);
    }

    public bool IsTimeActivityAvailable(ActivityType type)
    {
        DateTime now = Now();
        if (!m_timeActivities.ContainsKey(type))
        {
            return false;
        }
        if (now.CompareTo(m_timeActivities[type].endDate) <= 0)
        {
            return true;
        }
        return false;
    }

    public DateTime GetTimeActivityEndDate(ActivityType type)
    {
        if (!m_timeActivities.ContainsKey(type))
        {
            return new DateTime();
        }

        return m_timeActivities[type].endDate;
    }

    public bool IsTimeActivityPreshow(int id)
    {
        if (id < 1 || id > m_activities.Count)
        {
            return false;
        }
        Activity activity = m_activities[id - 1];
        if (activity.preshowParam == null)
        {
            return false;
        }
        DateTime now = Now();
        if (now.CompareTo(activity.preshowParam.preshowBeginDate) >= 0 && now.CompareTo(activity.timeParam.startDate) <= 0)
        {
            return true;
        }
        return false;
    }

    public List<Activity> GetActivitiesData()
    {
        return m_activities;
    }

    public Activity GetActivityData(int id)
    {
        if (id <= 0 || id > m_activities.Count)
        {
            return null;
        }
        return m_activities[id - 1];
    }

    public List<ActivityLuckyDrawGift> GetLuckyDrawGiftData()
    {
        return m_luckyDrawGifts;
    }

    public List<ActivityLuckyDrawReward> GetLuckyDrawRewardData()
    {
        return m_luckyDrawRewards;
    }

    public List<ActivityLuckyDrawReward> GetGgameEndLuckyDrawRewardData()
    {
        return m_gameEndluckyDrawRewards;
    }

    public ActivityDailyData GetCurrentDailyActivity()
    {
        string date = Now().ToShortDateString();
        if (m_dailyActivities.ContainsKey(date))
        {
            int id = m_dailyActivities[date];
            if (m_dailyActivityDatas.ContainsKey(id))
            {
                return m_dailyActivityDatas[id];
            }
        }
        return null;
    }

    public bool IsDailyActivityRewardAvailable()
    {
        CheckDailyActivityDate();

        ActivityDailyData data = GetCurrentDailyActivity();
        if (data != null)
        {
            if (m_dailyActivityRewardGetProgress < data.nums.Length)
            {
                if (data.nums[m_dailyActivityRewardGetProgress] <= m_dailyActivityProgress)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool IsDailyActivityFinished()
    {
        ActivityDailyData data = GetCurrentDailyActivity();

        if (data == null)
        {
            return true;
        }

        return m_dailyActivityRewardGetProgress == GetCurrentDailyActivity().rewards.Count;
    }

    public bool GetDailyActivityReward(Transform[] trans, Action endCb)
    {
        if (!IsDailyActivityRewardAvailable())
        {
            return false;
        }

        ActivityDailyData data = GetCurrentDailyActivity();
        HudManager.Instance.SubmitRewards("Activity", "Daily");
        HudManager.Instance.PlayFlyRewards(data.rewards[m_dailyActivityRewardGetProgress], trans, endCb, 0.6f);

        m_dailyActivityRewardGetProgress++;
        DB.SetInt("ActivityRewardGetProgress", m_dailyActivityRewardGetProgress);

        return true;
    }

    public void AddEatBlock(TBlockColor color, int count)
    {
    }

    public void SaveDailyActivityProgress()
    {
        DB.SetInt("ActivityDailyProgress", m_dailyActivityProgress);
        DB.SetString("ActivityDailyDate", m_dailyActivityDate);
        CheckDailyActivityDate();
    }

    private void CheckDailyActivityDate()
    {
        string now = Now().ToShortDateString();
        if (!now.Equals(m_dailyActivityDate))
        {
            m_dailyActivityProgress = 0;
            m_dailyActivityDate = now;
            m_dailyActivityRewardGetProgress = 0;
            SaveDailyActivityProgress();
        }
    }

    public int GetLuckyDrawTotalProgress()
    {
        ActivityLuckyDrawGift gift = m_luckyDrawGifts[m_luckyDrawGifts.Count - 1];
        return gift.time;
    }

    public bool IsLukyDrawGiftGet(int index)
    {
        if (index < 0 || index >= m_luckyDrawGiftState.Length)
        {
            return false;
        }
        return (m_luckyDrawGiftState[index] == 1);
    }

    public int LuckyDrawRandCooky()
    {
        int totalWeight = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            totalWeight += m_luckyDrawRewards[i].weight;
        }

        int ran = UnityEngine.Random.Range(0, totalWeight);
        totalWeight = 0;
        int result = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            if (ran >= totalWeight && ran < totalWeight + m_luckyDrawRewards[i].weight)
            {
                result = i;
                break;
            }
            totalWeight += m_luckyDrawRewards[i].weight;
        }
        return result;
    }


    public int LuckyDrawRandCookyGold()
    {
        int totalWeight = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            totalWeight += m_luckyDrawRewards[i].goldWeight;
        }

        int ran = UnityEngine.Random.Range(0, totalWeight);
        totalWeight = 0;
        int result = 0;
        for (int i = 0; i < m_luckyDrawRewards.Count; i++)
        {
            if (ran >= totalWeight && ran < totalWeight + m_luckyDrawRewards[i].goldWeight)
            {
                result = i;
                break;
            }
            totalWeight += m_luckyDrawRewards[i].goldWeight;
        }
        return result;
    }

    public int LuckyDrawGameEndGold()
    {
        int totalWeight = 0;
        for (int i = 0; i < m_gameEndluckyDrawRewards.Count; i++)
        {
            totalWeight += m_gameEndluckyDrawRewards[i].goldWeight;
        }

        int ran = UnityEngine.Random.Range(0, totalWeight);
        totalWeight = 0;
        int result = 0;
        for (int i = 0; i < m_gameEndluckyDrawRewards.Count; i++)
        {
            if (ran >= totalWeight && ran < totalWeight + m_gameEndluckyDrawRewards[i].goldWeight)
            {
                result = i;
                break;
            }
            totalWeight += m_gameEndluckyDrawRewards[i].goldWeight;
        }
        return result;
    }


    public int LuckyDrawRand()
    {
        if (m_luckyDrawRandIndex == -1)
        {
            m_luckyDrawRandIndex = UnityEngine.Random.Range(0, m_luckyDrawRand.Count);
            m_luckyDrawRandSecIndex = 0;
        }

        int result = m_luckyDrawRand[m_luckyDrawRandIndex].sec[m_luckyDrawRandSecIndex];

        m_luckyDrawRandSecIndex++;

        if (m_luckyDrawRandSecIndex >= m_luckyDrawRand[m_luckyDrawRandIndex].sec.Length)
        {
            m_luckyDrawRandIndex = -1;
        }

        DB.SetInt("ActivityLukyDrawRandIndex", m_luckyDrawRandIndex);
        DB.SetInt("ActivityLukyDrawRandSecIndex", m_luckyDrawRandSecIndex);

        return result - 1;
    }

    public bool LuckyDraw()
    {
        if (LuckyDrawFreeChance > 0)
        {
            LuckyDrawFreeChance--;
            DB.SetInt("ActivityLuckyDrawChance", LuckyDrawFreeChance);
            TDGAItem.OnUse("DrawActivity", 1);
            AddLuckyDrawTimes();
            return true;
        }
        return false;
    }

    private void AddLuckyDrawTimes()
    {
        LuckyDrawTimes++;
        DB.SetInt("ActivityLuckyDrawTimes", LuckyDrawTimes);
    }

    private int[] m_luckyDrawGiftState;

    public bool GetLuckyDrawReward(int index)
    {
        if(index < 0 || index >= m_luckyDrawRewards.Count)
        {
            return false;
        }

        if(m_luckyDrawRewards[index].isDrawAgain)
        {
            LuckyDrawFreeChance++;
            DB.SetInt("ActivityLuckyDrawChance",LuckyDrawFreeChance);
            return true;
        }

        AddRewardItem(m_luckyDrawRewards[index].rewards);
        return true;
    }

    public bool CanGetLuckyDrawGift(int index)
    {
        if (index < 0 || index >= m_luckyDrawGifts.Count)
        {
            return false;
        }
        if (LuckyDrawTimes >= m_luckyDrawGifts[index].time && m_luckyDrawGiftState[index] == 0)
        {
            return true;
        }
        return false;
    }

    public bool GetLuckyDrawGift(int index, Transform[] trans, Action endCb)
    {
        if (CanGetLuckyDrawGift(index))
        {
            HudManager.Instance.SubmitRewards("Activity", "LuckyDraw");
            HudManager.Instance.PlayFlyRewards(m_luckyDrawGifts[index].rewards, trans, endCb, 0.6f);
            m_luckyDrawGiftState[index] = 1;
            DB.SetIntArray("ActivityLuckyDrawGiftState", m_luckyDrawGiftState);
            return true;
        }
        return false;
    }

    private void AddRewardItem(GameRewards rewards)
    {
        for (int i = 0; i < rewards.Items.Count; i++)
        {
            switch (rewards.Items[i].Type)
            {
                case GameRewardType.Gold:
                    PaymentManager.GetInstance().AddCoins(rewards.Items[i].Value, true);
                    TDGAVirtualCurrency.OnReward(rewards.Items[i].Value, "ActLuckyDraw");
                    break;
                case GameRewardType.PetPoint:
                    PetManager.Singleton.AddPetPoint(rewards.Items[i].Value);
                    break;
                case GameRewardType.Item:
                    GameUserItemManager.Instance.AddItem(rewards.Items[i].ItemId, rewards.Items[i].Value, rewards.Items[i].TimeLimit);
                    break;
                case GameRewardType.Gift:
                    GiftBag data = CapsConfig.GiftBags.Find((GiftBag p) => { return p.Id == rewards.Items[i].Value; });
                    AddRewardItem(data.Rewards);
                    break;
            }
        }
    }

    private int[] m_newActivityState;

    public bool HasNewActivity()
    {
        List<Activity> openActivities = GetOpenedActivitiesData();
        for (int i = 0; i < openActivities.Count; i++)
        {
            if(m_newActivityState[openActivities[i].id - 1] == 0)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsNewActivity(int id)
    {
        if (id < 1 || id > m_newActivityState.Length)
        {
            return false;
        }
        return m_newActivityState[id - 1] == 0;
    }

    public void SetActivityNotNew(int id)
    {
        if (id >= 1 && id <= m_newActivityState.Length)
        {
            if (m_newActivityState[id - 1] == 0)
            {
                m_newActivityState[id - 1] = 1;
                DB.SetIntArray("ActivityNewState", m_newActivityState);
            }
        }
    }

    public bool InvokePhoneFareMission(ActivityPhoneFareType type)
    {
        ActivityPhoneFare data = CurrentPhoneFareActivity;
        if (data == null)
        {
            return false;
        }
        if (data.type != type)
        {
            return false;
        }
        if (IsCurrentPhoneFareMissionFinished())
        {
            return true;
        }
        return false;
    }

    public bool PhoneFareMissionFinish()
    {
        if (IsCurrentPhoneFareMissionFinished())
        {
            if (CurrentPhoneFareActivity.type == ActivityPhoneFareType.CHALLENGE_RANK)
            {
                PhoneFareActivityChallengeRank = 0;
            }
            //完成一个phonefare 进度增加
            LocalUser.Current.ActivityPhoneFareProgress++;
            DB.SetInt("ActivityPhoneFareProgress", LocalUser.Current.ActivityPhoneFareProgress);
            return true;
        }
        return false;
    }

    public bool IsCurrentPhoneFareMissionFinished()
    {
        ActivityPhoneFare data = CurrentPhoneFareActivity;
        if (data != null)
        {
            RefreshPhoneFareMissionLogin();
            if (data.type == ActivityPhoneFareType.CHALLENGE_RANK)
            {
                return GetCurrentPhoneFareMissionProgress() == 1;
            }
            else
            {
                return GetCurrentPhoneFareMissionProgress() >= data.param;
            }
        }
        return false;
    }

    public int GetCurrentPhoneFareMissionTotalProgress()
    {
        ActivityPhoneFare data = CurrentPhoneFareActivity;
        if (data == null)
        {
            return 0;
        }
        if (data.type == ActivityPhoneFareType.CHALLENGE_RANK)
        {
            return 1;
        }
        return data.param;
    }

    public int GetCurrentPhoneFareMissionProgress()
    {
        ActivityPhoneFare data = CurrentPhoneFareActivity;
        if (data == null)
        {
            return 0;
        }
        switch (data.type)
        {
            case ActivityPhoneFareType.STAGE:
                return LocalUser.Current.FinishedStageCount;
            case ActivityPhoneFareType.STAR:
                return LocalUser.Current.TotalStar;
            case ActivityPhoneFareType.LOGIN:
                if (!DB.HasKey("ActivityPhoneFareLoginDate"))
                {
                    return 0;
                }
                DateTime lastLoginDate = DateTime.Parse(DB.GetString("ActivityPhoneFareLoginDate"));
                return (Now() - lastLoginDate).Days + 1;
            case ActivityPhoneFareType.CHALLENGE_RANK:
                if (PhoneFareActivityChallengeRank != 0 && PhoneFareActivityChallengeRank <= data.param)
                {
                    return 1;
                }
                return 0;
        }
        return 0;
    }

    public void RefreshPhoneFareMissionLogin()
    {
        ActivityPhoneFare data = CurrentPhoneFareActivity;
        if (data != null && data.type == ActivityPhoneFareType.LOGIN)
        {
            DateTime now = Now();
            if (!DB.HasKey("ActivityPhoneFareLoginDate"))
            {
                DB.SetString("ActivityPhoneFareLoginDate", now.ToShortDateString());
                DB.SetInt("ActivityPhoneFareLoginDay", 0);
            }
            DateTime lastLoginDate = DateTime.Parse(DB.GetString("ActivityPhoneFareLoginDate"));
            int day = DB.GetInt("ActivityPhoneFareLoginDay");
            TimeSpan timeSpan = now - lastLoginDate;
            if (timeSpan.Days == day + 1)
            {
                day = timeSpan.Days;
                DB.SetInt("ActivityPhoneFareLoginDay", day);
            }
            if (timeSpan.Days > day + 1)
            {
                DB.SetString("ActivityPhoneFareLoginDate", now.ToShortDateString());
                DB.SetInt("ActivityPhoneFareLoginDay", 0);
            }
        }
    }

    public static DateTime ZalrerelActiviyPhoneFareStart;
    public static DateTime ZalrerelActiviyPhoneFareEnd;
    public static bool HasZalrerelActiviyPhoneFareParam = false;

    public static bool IsZalrerelParamPhoneFareActivityOpen()
    {
        if (HasZalrerelActiviyPhoneFareParam)
        {
            DateTime now = ActivityManager.Singleton.Now();
            if (now.CompareTo(ZalrerelActiviyPhoneFareStart) >= 0 && now.CompareTo(ZalrerelActiviyPhoneFareEnd) <= 0)
            {
                return true;
            }
            return false;
        }
        return false;
    }
}
