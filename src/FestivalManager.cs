/*
 * Single owner of the Halloween and Christmas activities. CurrentType selects which one most calls
 * are forwarded to, and each forwarding method returns a neutral value or does nothing when
 * CurrentActivity is null. The constructor registers the instance and builds both activities,
 * throwing if an instance already exists, so Reload clears Instance before constructing a
 * replacement. The config region reads a tab- or space-separated header row into a
 * FestivalActivity and then loads its stage, map and reward tables. The analytics region sends
 * custom events chosen by the current type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

/// <summary>
/// 节日活动管理类
/// </summary>
public class FestivalManager : BaseManager
{
    /// <summary>
    /// With the festival name appended, this marks that the first-entry event was already sent for
    /// that event.
    /// </summary>
    public const string Key_First_Enter_Festival = "Key_First_Enter_Festival";

    /// <summary>
    /// 万圣节活动
    /// </summary>
    public FestivalActivity halloweenActivity;

    /// <summary>
    /// 圣诞活动
    /// </summary>
    public FestivalActivity christmasActivity;

    /// <summary>
    /// 节日模式
    /// </summary>
    public bool isFestivalMode = false;

    /// <summary>
    /// 玩家在当前场景是否升级
    /// </summary>
    public bool isLevelUp = false;

    /// <summary>
    /// 看到节日奖励弹出窗
    /// </summary>
    public bool isSeeReward = false;

    /// <summary>
    /// 活动管理类的唯一实例
    /// </summary>
    public static FestivalManager Instance { get; private set; }

    /// <summary>
    /// 当前奖励类型
    /// </summary>
    public FestivalType CurrentType { get; private set; }

    /// <summary>
    /// 当前节日活动
    /// </summary>
    public FestivalActivity CurrentActivity
    {
        get
        {
            // CurrentType defaults to Halloween, the enum's first value, so before any
            // SetCurrentActivity call the Halloween activity is current; null comes back only for
            // a value outside the two cases.
            switch (CurrentType)
            {
                case FestivalType.Halloween:
                    return halloweenActivity;
                case FestivalType.Christmas:
                    return christmasActivity;
                default:
                    return null;
            }
        }
    }

    static Action cachedAction = null;

    /// <summary>
    /// Creating a second manager while Instance is set throws.
    /// </summary>
    public FestivalManager()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Instance is cleared first, otherwise the constructor would throw.
    /// </summary>
    public override void Reload()
    {
        Instance = null;
        new FestivalManager();
    }

    private void Init()
    {
        halloweenActivity = new HalloweenActivity();
        christmasActivity = new ChristmasActivity();
    }

    /// <summary>
    /// 设置当前节日奖励
    /// </summary>
    /// <param name="type"></param>
    public void SetCurrentActivity(FestivalType type)
    {
        // Nothing happens when the type is unchanged. Because CurrentType starts as Halloween, an
        // initial call with Halloween does not clear OpenChristmas.
        if (CurrentType != type)
        {
            CurrentType = type;
            // Selecting one event switches the other event's open flag off.
            switch (type)
            {
                case FestivalType.Halloween:
                    GameEnviroment.Instance.OpenChristmas = false;
                    break;
                case FestivalType.Christmas:
                    GameEnviroment.Instance.OpenHalloween = false;
                    break;
            }
        }
    }

    /// <summary>
    /// push
    /// </summary>
    public bool LoginPush()
    {
        // IsGetAllReward checks CurrentActivity, so the reward test uses whichever type is
        // current, not necessarily the activity whose IsActive is tested. Halloween is checked
        // first, so at most one push is queued per call.
        if (halloweenActivity.IsActive && !IsGetAllReward())
        {
            MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIHalloweenPush>(), 5);
            AnalyticsEvent.Custom("halloweenevents:halloween_emerge", null);
            return true;
        }
        if (christmasActivity.IsActive && !IsGetAllReward())
        {
            MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChristmasPush>(), 5);
            AnalyticsEvent.Custom("christmas:christmas_pop", null);
            return true;
        }
        return false;
    }

    public int GetActivityEnergy()
    {
        if (CurrentActivity == null)
        {
            return 0;
        }
        return CurrentActivity.GetActivityEnergy();
    }

    public TimeSpan GetActivityTime()
    {
        if (CurrentActivity == null)
        {
            return TimeSpan.Zero;
        }
        return CurrentActivity.GetActivityCountDown();
    }

    public int GetCurrentStageId()
    {
        if (CurrentActivity == null)
        {
            // -1 means no current activity.
            return -1;
        }
        return CurrentActivity.currentStageId;
    }

    /// <summary>
    /// 是否已领取全部奖励
    /// </summary>
    /// <returns></returns>
    public bool IsGetAllReward()
    {
        if (CurrentActivity == null)
        {
            return false;
        }
        return CurrentActivity.IsGetAllReward();
    }

    /// <summary>
    /// 失败
    /// </summary>
    public void LevelFail()
    {
        if (CurrentActivity != null)
        {
            CurrentActivity.LevelFail();
        }
    }


    /// <summary>
    /// 通关所有关卡
    /// </summary>
    public void AllLevelFinished()
    {
        if (CurrentActivity != null)
        {
            CurrentActivity.AllLevelFinished();
        }
    }

    /// <summary>
    /// 显示节日地图
    /// </summary>
    public void ShowFestivalMap()
    {
        if (CurrentActivity != null)
        {
            // Outside the map flow, the map is entered first and the event map is shown directly.
            // Inside the map flow, the switch is wrapped in the loading screen, which hides 0.2 s
            // after the map is shown.
            if (GlobalVars.CurAppFlow != TAppFlow.Map)
            {
                GlobalVars.GotoMap();
                CurrentActivity.ShowFestivalMap();
            }
            else
            {
                UILoading.ShowLoading(() =>
                {
                    CurrentActivity.ShowFestivalMap();
                    Timer.AddDelayFunc(0.2f, () =>
                    {
                        UILoading.HideLoading();
                    });
                });
            }
        }
    }

    /// <summary>
    /// 关地图
    /// </summary>
    public void CloseFestivalMap()
    {
        if (CurrentActivity != null)
        {
            // Only the window that matches CurrentType is hidden.
            switch (CurrentType)
            {
                case FestivalType.Halloween:
                    UIWindowManager.Singleton.GetUIWindow<UIHalloweenMap>().HideWindow(true);
                    break;
                case FestivalType.Christmas:
                    UIWindowManager.Singleton.GetUIWindow<UIChristmasMap>().HideWindow(true);
                    break;
            }
        }
    }

    #region 配置文件

    /// <summary>
    /// 加载活动配置
    /// </summary>
    /// <param name="path"></param>
    public void LoadActivityConfig(string path, FestivalActivity activity)
    {
        // Only the first row is used. Its columns are: name, open level, start month/day, end
        // month/day, stage table path, map table path, max energy, energy interval, energy price
        // and reward table path. An empty or missing file leaves the activity unchanged.
        ConfigOperator config = new ConfigOperator();
        string text = ResourceManager.Singleton.LoadTextFile(path);
        if (!string.IsNullOrEmpty(text))
        {
            List<string[]> tableInfo = config.ReadTextTable(text, new string[] { "\t", " " });
            string[] info = tableInfo[0];
            activity.festivalName = info[0];
            activity.openLevel = Convert.ToInt32(info[1]);
            string[] beginDate = info[2].Split('/');
            // Dates are built in the current year from the month/day values.
            activity.startDate = new DateTime(GlobalVars.TimeNow.Year, Convert.ToInt32(beginDate[0]), Convert.ToInt32(beginDate[1]));
            string[] endDate = info[3].Split('/');
            //跨年数
            if (Convert.ToInt32(beginDate[0]) > Convert.ToInt32(endDate[0]))
            {
                // An end month earlier than the start month means the event crosses the new year,
                // so the end date falls in the next year. If today is before this year's start,
                // both dates move back a year so the range containing today is used. For example,
                // start 12/20 and end 1/5 read on January 2 of year Y give December 20 of Y to
                // January 5 of Y+1, which then shift to December 20 of Y-1 to January 5 of Y.
                activity.endDate = new DateTime(GlobalVars.TimeNow.Year + 1, Convert.ToInt32(endDate[0]), Convert.ToInt32(endDate[1]));
                if (GlobalVars.TimeNow.CompareTo(activity.startDate) < 0)
                {
                    activity.startDate = activity.startDate.AddYears(-1);
                    activity.endDate = activity.endDate.AddYears(-1);
                }
            }
            else
            {
                activity.endDate = new DateTime(GlobalVars.TimeNow.Year, Convert.ToInt32(endDate[0]), Convert.ToInt32(endDate[1]));
            }
            activity.stageTable = info[4];
            activity.mapTable = info[5];
            // The energy pool is created here, and its constructor loads saved state for this
            // festival name right away.
            activity.energy = new FestivalEnergy(activity.festivalName, Convert.ToInt32(info[6]), Convert.ToInt32(info[7]), Convert.ToInt32(info[8]));
            activity.rewardTable = info[9];

            // The tables load after festivalName is set, because rewards build their DB keys from
            // the name passed here.
            activity.stages = LoadActivityStages(activity.stageTable, config);
            activity.maps = LoadActivityMaps(activity.mapTable, config);
            activity.rewards = LoadActivityRewards(activity.rewardTable, config, activity.festivalName);
        }
    }

    /// <summary>
    /// 加载活动奖励配置
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public List<FestivalReward> LoadActivityRewards(string path, ConfigOperator config, string festivalName)
    {
        // Each row holds a required stage number and a reward string parsed by
        // CapsConfig.TranslateStrToRewards. An empty or missing file returns null rather than an
        // empty list.
        string nextText = ResourceManager.Singleton.LoadTextFile(path);
        if (!string.IsNullOrEmpty(nextText))
        {
            List<FestivalReward> festivalRewards = new List<FestivalReward>();
            List<string[]> tableReader = config.ReadTextTable(nextText, new string[] { "\t", " " });
            for (int i = 0; i < tableReader.Count; i++)
            {
                festivalRewards.Add(new FestivalReward(festivalName, Convert.ToInt32(tableReader[i][0]), CapsConfig.TranslateStrToRewards(tableReader[i][1])));
            }
            return festivalRewards;
        }
        return null;
    }

    /// <summary>
    /// 加载地图信息
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    private List<FestivalMap> LoadActivityMaps(string path, ConfigOperator config)
    {
        // Each row gives a map's start and end stage, both inclusive as GetCurrentMap uses them;
        // an empty file returns null.
        string nextText = ResourceManager.Singleton.LoadTextFile(path);
        if (!string.IsNullOrEmpty(nextText))
        {
            List<FestivalMap> festivalMaps = new List<FestivalMap>();
            List<string[]> tableReader = config.ReadTextTable(nextText, new string[] { "\t", " " });
            for (int i = 0; i < tableReader.Count; i++)
            {
                festivalMaps.Add(new FestivalMap(Convert.ToInt32(tableReader[i][0]), Convert.ToInt32(tableReader[i][1])));
            }
            return festivalMaps;
        }
        return null;
    }

    /// <summary>
    /// 加载关卡表
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    List<List<string>> LoadActivityStages(string path, ConfigOperator config)
    {
        // Column 0 is ignored. Column 1 holds stage names separated by '/', so "a/b" becomes [a,
        // b]. The row's position in the list is the stage id used by GetActivityStage and the star
        // array.
        string nextText = ResourceManager.Singleton.LoadTextFile(path);
        if (!string.IsNullOrEmpty(nextText))
        {
            List<List<string>> stage = new List<List<string>>();
            List<string[]> tableReader = config.ReadTextTable(nextText, new string[] { "\t", " " });
            for (int i = 0; i < tableReader.Count; i++)
            {
                List<string> stages = new List<string>();
                string[] temp = tableReader[i][1].Split('/');
                for (int j = 0; j < temp.Length; j++)
                {
                    stages.Add(temp[j]);
                }
                stage.Add(stages);
            }
            return stage;
        }
        return null;
    }
    #endregion

    #region AnalyticsEvent

    /// <summary>
    /// 第一次进入活动
    /// </summary>
    public void FirstEnterAnalytics()
    {
        // Sent once per festival name, and only while the current stage id is 1; the flag is
        // written after the event.
        if (CurrentActivity != null && !DB.HasKey(Key_First_Enter_Festival + CurrentActivity.festivalName) && GetCurrentStageId() == 1)
        {
            if (CurrentType == FestivalType.Halloween)
            {
                AnalyticsEvent.Custom("halloweenevents:halloween_player");
            }
            else if (CurrentType == FestivalType.Christmas)
            {
                AnalyticsEvent.Custom("christmas:christmas_joinin");
            }
            DB.SetInt(Key_First_Enter_Festival + CurrentActivity.festivalName, 1);
        }
    }

    /// <summary>
    /// 通关万圣节事件
    /// </summary>
    public void LevelPassAnalytics()
    {
        // Sends the Halloween-named events at stage ids 5 and 10 whatever CurrentType is.
        if (GetCurrentStageId() == 5)
        {
            AnalyticsEvent.Custom("halloweenevents:5levelpass");
        }
        else if (GetCurrentStageId() == 10)
        {
            AnalyticsEvent.Custom("halloweenevents:10levelpass");
        }
    }

    /// <summary>
    /// 金币消耗
    /// </summary>
    /// <param name="coin"></param>
    public void CoinConsumeAnalytics(int coin)
    {
        Dictionary<string, object> parameter = new Dictionary<string, object>() {
            {"coin",coin }
        };
        // The event name follows CurrentType; any other type sends nothing.
        if (CurrentType == FestivalType.Halloween)
        {
            AnalyticsEvent.Custom("halloweenevents:coin_consume", parameter);
        }
        else if (CurrentType == FestivalType.Christmas)
        {
            AnalyticsEvent.Custom("christmas:christmas_coins", parameter);
        }
    }

    /// <summary>
    /// 道具消耗
    /// </summary>
    public void ItemConsumeAnalytics()
    {
        // Always sends the Halloween-named event.
        AnalyticsEvent.Custom("halloweenevents:item_consume");
    }

    #endregion
}

/// <summary>
/// 节日活动地图类
/// </summary>
public class FestivalMap
{
    /// <summary>
    /// Inclusive stage range; NeedSwitchMap compares startLevel with the next stage number.
    /// </summary>
    public int startLevel;
    public int endLevel;

    public FestivalMap(int startLevel, int endLevel)
    {
        this.startLevel = startLevel;
        this.endLevel = endLevel;
    }
}

/// <summary>
/// 节日活动奖励类
/// </summary>
public class FestivalReward
{
    /// <summary>
    /// The saved flag key is this prefix plus the festival name plus rewardLevel, so two rewards
    /// with the same level in one event share a flag.
    /// </summary>
    public const string Key_Had_Reward = "Key_Had_Reward";

    /// <summary>
    /// 活动名
    /// </summary>
    public string festivalName;

    /// <summary>
    /// 奖励所需关卡
    /// </summary>
    public int rewardLevel;

    /// <summary>
    /// 奖励
    /// </summary>
    public GameRewards rewardItems;

    /// <summary>
    /// 创建节日奖励
    /// </summary>
    /// <param name="rewardLevel"></param>
    /// <param name="rewardItems"></param>
    public FestivalReward(string festivalName, int rewardLevel, GameRewards rewardItems)
    {
        this.festivalName = festivalName;
        this.rewardItems = rewardItems;
        this.rewardLevel = rewardLevel;
        // The claimed state is restored from DB on construction, and the setter saves it again.
        HadReward = DB.GetInt(Key_Had_Reward + festivalName + rewardLevel, 0) > 0 ? true : false;
    }

    private bool hadReward;

    /// <summary>
    /// 是否发放过奖励
    /// </summary>
    public bool HadReward
    {
        get
        {
            return hadReward;
        }
        set
        {
            hadReward = value;
            DB.SetInt(Key_Had_Reward + festivalName + rewardLevel, hadReward ? 1 : 0);
        }
    }

    /// <summary>
    /// 重置数据
    /// </summary>
    public void ResetData()
    {
        HadReward = false;
    }

    /// <summary>
    /// 是否发送
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public bool IsSendRewards(int level)
    {
        // A claimed reward does not qualify again until ResetData; otherwise reaching or passing
        // rewardLevel qualifies.
        if (HadReward)
        {
            return false;
        }
        if (level >= rewardLevel)
        {
            return true;
        }
        return false;
    }
}

/// <summary>
/// 节日奖励类型
/// </summary>
public enum FestivalType
{
    /// <summary>
    /// 万圣节
    /// </summary>
    Halloween,

    /// <summary>
    /// 圣诞
    /// </summary>
    Christmas,
}
