/*
 * Base class for a time-limited event with its own stages, maps, rewards and energy pool, keeping
 * player progress in DB under keys that end with the event name. A config loader fills the public
 * fields before Init runs. Init calls the subclass's RefreshActive, then either loads saved
 * progress or wipes it once per inactive period. The UserOpenDate and FinishedStageId setters save
 * on every assignment, while StageStars is saved only by SetStageStars and Init. Reward methods
 * compare FinishedStageId with each reward's rewardLevel, and map methods compare the next stage
 * number with each map's inclusive range.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// 节日活动
/// </summary>
public abstract class FestivalActivity
{
    /// <summary>
    /// Each key below has festivalName appended, so events with different names keep separate saved
    /// values.
    /// </summary>
    public const string Key_FinishStageId = "Key_FinishStageId";
    public const string Key_User_Open_Date = "Key_User_Open_Date";
    public const string Key_Stage_Stars = "Key_Stage_Stars";
    public const string Key_Clear_Data = "Key_Clear_Data";

    /// <summary>
    /// 活动名
    /// </summary>
    public string festivalName;

    /// <summary>
    /// 开启等级
    /// </summary>
    public int openLevel;

    /// <summary>
    /// 活动开始时间
    /// </summary>
    public DateTime startDate;

    /// <summary>
    /// 活动结束时间
    /// </summary>
    public DateTime endDate;

    /// <summary>
    /// 关卡表
    /// </summary>
    public string stageTable;

    /// <summary>
    /// 地图表
    /// </summary>
    public string mapTable;

    /// <summary>
    /// 奖励表
    /// </summary>
    public string rewardTable;

    /// <summary>
    /// 活动体力
    /// </summary>
    public FestivalEnergy energy;

    /// <summary>
    /// 关卡
    /// </summary>
    public List<List<string>> stages;

    /// <summary>
    /// 地图
    /// </summary>
    public List<FestivalMap> maps;

    /// <summary>
    /// 奖励
    /// </summary>
    public List<FestivalReward> rewards;

    /// <summary>
    /// 活动是否激活;
    /// Active为true代表在活动时间内；
    /// Active为false代表在活动时间外，则此时清除活动数据；
    /// </summary>
    protected bool isActive;
    /// <summary>
    /// Init reads this right after calling RefreshActive, so its value at that moment decides
    /// between loading progress and clearing it.
    /// </summary>
    public abstract bool IsActive
    {
        get;
        set;
    }

    /// <summary>
    /// 用户开始游玩活动的时间
    /// </summary>
    private DateTime userOpenDate;

    /// <summary>
    /// Start of this player's personal event window; the setter saves it on every assignment,
    /// including when GetActivityCountDown only reloads it.
    /// </summary>
    public DateTime UserOpenDate
    {
        get
        {
            return userOpenDate;
        }
        set
        {
            userOpenDate = value;
            DB.SetString(Key_User_Open_Date + festivalName, Convert.ToString(userOpenDate));
        }
    }

    /// <summary>
    /// 记录当前活动关卡星数数据
    /// </summary>
    private int[] stageStars;

    /// <summary>
    /// Holds one entry per stage, indexed directly by stage id. Init sizes it to stages.Count, so
    /// valid ids run from 0 to stages.Count - 1.
    /// </summary>
    public int[] StageStars
    {
        get
        {
            return stageStars;
        }
        set
        {
            stageStars = value;
        }
    }

    /// <summary>
    /// 记录当前活动的最后完成的关卡
    /// </summary>
    private int finishedStageId;

    /// <summary>
    /// Highest completed stage, with 0 meaning none. Every assignment is written to DB, so even
    /// Init's load rewrites the stored value.
    /// </summary>
    public int FinishedStageId
    {
        get
        {
            return finishedStageId;
        }
        set
        {
            finishedStageId = value;
            DB.SetInt(Key_FinishStageId + festivalName, finishedStageId);
        }
    }

    /// <summary>
    /// 当前关卡id
    /// </summary>
    public int currentStageId;

    /// <summary>
    /// 活动初始化
    /// </summary>
    public virtual void Init()
    {
        // RefreshActive runs first so IsActive matches the current time. stages must already be
        // loaded, because its Count sizes the star array here.
        RefreshActive();
        StageStars = new int[stages.Count];
        if (IsActive)
        {
            // A saved value at or above stages.Count means every stage is done; for example, with
            // 15 stages a value of 15 triggers the all-finished handling.
            FinishedStageId = DB.GetInt(Key_FinishStageId + festivalName, 0);
            if (FinishedStageId >= stages.Count)
            {
                // The manager forwards this to its CurrentActivity, which is not necessarily this
                // instance.
                FestivalManager.Instance.AllLevelFinished();
            }
            StageStars = DB.GetIntArray(Key_Stage_Stars + festivalName, 0, stages.Count);
            // Removing the clear marker during an active period re-arms the one-time wipe for the
            // next time the event is inactive.
            if (DB.HasKey(Key_Clear_Data + festivalName))
            {
                DB.DeleteKey(Key_Clear_Data + festivalName);
            }
        }
        else
        {
            #region 活动结束后清除数据
            // The marker key makes the wipe run once per inactive period instead of on every Init.
            if (!DB.HasKey(Key_Clear_Data + festivalName))
            {
                //清除活动数据
                FinishedStageId = 0;
                // With nothing finished, the current stage becomes 1.
                currentStageId = FinishedStageId + 1;
                StageStars = new int[stages.Count];
                DB.SetIntArray(Key_Stage_Stars + festivalName, StageStars);
                // Each reset clears that reward's saved claimed flag, so rewards can be claimed
                // again in a later period.
                for (int i = 0; i < rewards.Count; i++)
                {
                    rewards[i].ResetData();
                }
                DB.SetInt(Key_Clear_Data + festivalName, 1);
            }
            #endregion
        }
    }

    /// <summary>
    /// 刷新活动状态
    /// </summary>
    public abstract void RefreshActive();

    /// <summary>
    /// 活动体力
    /// </summary>
    /// <returns></returns>
    public abstract int GetActivityEnergy();

    /// <summary>
    /// 显示活动地图
    /// </summary>
    public abstract void ShowFestivalMap();

    /// <summary>
    /// 关卡失败
    /// </summary>
    public abstract void LevelFail();

    /// <summary>
    /// 通关所有关卡
    /// </summary>
    public abstract void AllLevelFinished();

    /// <summary>
    /// 剩余时间
    /// </summary>
    /// <returns></returns>
    public TimeSpan GetActivityCountDown()
    {
        // Each player gets the full event length counted from their own first open, not from
        // startDate. For example, a 10-day event first opened on day 3 ends for that player 10
        // days later, three days past endDate. A saved open date always takes priority, and
        // reassigning it writes the same value back.
        if (DB.HasKey(Key_User_Open_Date + festivalName))
        {
            UserOpenDate = Convert.ToDateTime(DB.GetString(Key_User_Open_Date + festivalName, GlobalVars.TimeNow.ToString()));
        }
        else
        {
            // With no saved date, a first open is recorded only inside startDate..endDate. Outside
            // that range the countdown is zero and nothing is stored.
            if (GlobalVars.TimeNow.CompareTo(startDate) < 0 || GlobalVars.TimeNow.CompareTo(endDate) > 0)
            {
                return TimeSpan.Zero;
            }
            UserOpenDate = GlobalVars.TimeNow;
        }

        DateTime activityEndDate = UserOpenDate + (endDate - startDate);
        // Once the personal window has passed, the saved open date is dropped, so a later call
        // inside a new event period starts a fresh window.
        if ((activityEndDate - GlobalVars.TimeNow).TotalSeconds < 0)
        {
            //等待活动开启
            DB.DeleteKey(Key_User_Open_Date + festivalName);
            return TimeSpan.Zero;
        }
        return activityEndDate - GlobalVars.TimeNow;
    }

    /// <summary>
    /// 获取活动奖励
    /// </summary>
    /// <param name="index">-1代表筛选关卡Id大于等于奖励Id的可领取的奖励，否则表示固定领取index奖励</param>
    /// <returns></returns>
    public abstract List<GameRewards.RewardValue> GetRewardItems(int index = -1);

    /// <summary>
    /// 是否发放奖励
    /// </summary>
    /// <returns></returns>
    public bool IsSendRewards()
    {
        // True when any reward is unclaimed and its rewardLevel is at or below FinishedStageId; an
        // empty reward list gives false.
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].IsSendRewards(FinishedStageId))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 当前奖励索引
    /// </summary>
    /// <returns></returns>
    public int GetRewardIndex()
    {
        // Uses the same test as IsSendRewards but returns the first matching index in list order,
        // or -1 when none qualify.
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].IsSendRewards(FinishedStageId))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 发放奖励
    /// </summary>
    public void SendReward(System.Action callback = null)
    {
        // Unlike IsSendRewards, this grants only the first reward whose rewardLevel equals
        // FinishedStageId exactly. With rewards at stages 5 and 10 and FinishedStageId 7, nothing
        // is sent.
        int index = -1;
        List<GameRewards.RewardValue> rewardItem = null;
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].rewardLevel == FinishedStageId)
            {
                // The claimed flag is saved before any item is granted.
                rewards[i].HadReward = true;
                rewardItem = rewards[i].rewardItems.Items;
                // This index is 1-based and only feeds the analytics event below; it stays -1 when
                // no reward matches.
                index = i + 1;
                break;
            }
        }
        if (rewardItem != null)
        {
            for (int i = 0; i < rewardItem.Count; i++)
            {
                // Gold goes to coins and items are split three ways below; any other reward type
                // is skipped.
                if (rewardItem[i].Type == GameRewardType.Gold)
                {
                    PaymentManager.GetInstance().AddCoins(rewardItem[i].Value, true);
                }
                else if (rewardItem[i].Type == GameRewardType.Item)
                {
                    if (rewardItem[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                    {
                        // Infinite hearts use TimeLimit as their duration and are not added to the
                        // item inventory.
                        HeartManager.StartFreeHeart(rewardItem[i].TimeLimit);
                    }
                    else if (rewardItem[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && rewardItem[i].TimeLimit > 0)
                    {
                        // Only this item with a positive TimeLimit becomes a timed unlock; with
                        // TimeLimit 0 or less it falls through to a normal inventory add.
                        ItemTimeLimitManager.Instance.SetItemTimeLimit(rewardItem[i].ItemId, rewardItem[i].TimeLimit);
                    }
                    else
                    {
                        GameUserItemManager.Instance.AddItem(rewardItem[i].ItemId, rewardItem[i].Value, rewardItem[i].TimeLimit);
                    }
                }
            }
            // The callback runs only when a matching reward was granted.
            if (callback != null)
            {
                callback();
            }
            if (festivalName == FestivalType.Christmas.ToString())
            {
                AnalyticsEvent.Custom("christmas:bouns_rank", new Dictionary<string, object>
                {
                    {"index",index },
                });
            }
        }
        // This runs whether or not a reward matched, so finishing the last stage still reaches the
        // all-finished handling.
        if (FinishedStageId >= stages.Count)
        {
            FestivalManager.Instance.AllLevelFinished();
        }
    }


    /// <summary>
    /// 获取关卡Id（可根据一周中的不同天更改为不同的关卡）
    /// </summary>
    /// <returns></returns>
    public virtual string GetActivityStage(int stageId, int seed = 0)
    {
        // Returns the first name in the stage's row, which LoadActivityStages builds by splitting
        // the table's second column on '/'.
        if (seed == 0)
        {
            return stages[stageId][0];
        }
        else
        {
            return stages[stageId][0];
        }
    }

    /// <summary>
    /// 获取某个关卡星数
    /// </summary>
    /// <returns></returns>
    public virtual int GetStageStars(int stageId)
    {
        return StageStars[stageId];
    }

    /// <summary>
    /// 设置某个关卡星数
    /// </summary>
    /// <param name="stageId"></param>
    /// <param name="stars"></param>
    public virtual void SetStageStars(int stageId, int stars)
    {
        // The whole array is written back to DB on every call.
        StageStars[stageId] = stars;
        DB.SetIntArray(Key_Stage_Stars + festivalName, StageStars);
    }

    /// <summary>
    /// 是否需要切换地图
    /// </summary>
    /// <returns>if true need change map </returns>
    public virtual bool NeedSwitchMap()
    {
        // Starts at index 1, so reaching the first map's start never counts as a switch. It is
        // true when the next stage is the first stage of a later map: with maps 1–10 and 11–20 and
        // FinishedStageId 10, 11 equals maps[1].startLevel.
        for (int i = 1; i < maps.Count; i++)
        {
            if (FinishedStageId + 1 == maps[i].startLevel)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 获取当前关卡地图id
    /// </summary>
    /// <returns></returns>
    public virtual int GetCurrentMap()
    {
        // Picks the first map in list order whose inclusive range holds the next stage
        // (FinishedStageId + 1). With no match, such as after the last stage, it falls back to 0.
        for (int i = 0; i < maps.Count; i++)
        {
            if (FinishedStageId + 1 >= maps[i].startLevel && FinishedStageId + 1 <= maps[i].endLevel)
            {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// 是否所有奖励都领取
    /// </summary>
    /// <returns></returns>
    public virtual bool IsGetAllReward()
    {
        // An empty reward list counts as all claimed.
        for (int i = 0; i < rewards.Count; i++)
        {
            if (!rewards[i].HadReward)
            {
                return false;
            }
        }
        return true;
    }
}

/// <summary>
/// 节日活动体力类
/// </summary>
public class FestivalEnergy
{
    /// <summary>
    /// These keys also have festivalName appended, so each event has its own energy pool and
    /// timers.
    /// </summary>
    public const string Key_Energy_Count = "Key_Energy_Count";
    public const string Key_Energy_Change_Time = "Key_Energy_Change_Time";
    public const string Key_Get_Free_Energy_Time = "Key_Get_Free_Energy_Time";

    /// <summary>
    /// 刷新体力回调
    /// </summary>
    public Action onAddEneryg;

    /// <summary>
    /// 免费体力时间间隔
    /// </summary>
    public const int freeEnergyInterval = 25;

    /// <summary>
    /// 活动名字
    /// </summary>
    public string festivalName;

    /// <summary>
    /// 最大体力值
    /// </summary>
    public int maxEnergyCount;

    /// <summary>
    /// 回复体力间隔
    /// </summary>
    public int energyInterval;
    
    /// <summary>
    /// 补充体力价格
    /// </summary>
    public int energyPrice;
    
    /// <summary>
    /// 当前体力
    /// </summary>
    private int energyCount;

    /// <summary>
    /// 上次充能时间
    /// </summary>
    private DateTime lastChangeTime;

    /// <summary>
    /// 上次领取免费体力时间
    /// </summary>
    private DateTime lastFreeEnergyTime;

    /// <summary>
    /// A missing free-energy time defaults to DateTime.MinValue, so the first free claim is
    /// available at once. LoadEnergy then restores energy and applies regeneration for the time
    /// that passed since the last save.
    /// </summary>
    public FestivalEnergy(string festivalName,int maxEnergyCount, int energyInterval,int energyPrice)
    {
        this.festivalName = festivalName;
        this.maxEnergyCount = maxEnergyCount;
        this.energyInterval = energyInterval;
        this.energyPrice = energyPrice;
        this.LastFreeEnergyTime = Convert.ToDateTime(DB.GetString(Key_Get_Free_Energy_Time + festivalName, Convert.ToString(DateTime.MinValue)));
        LoadEnergy();
    }

    /// <summary>
    /// 体力
    /// </summary>
    public int EnergyCount
    {
        get
        {
            return energyCount;
        }
        set
        {
            energyCount = value;
            DB.SetInt(Key_Energy_Count + festivalName, energyCount);
        }
    }

    /// <summary>
    /// 最后体力回复时间
    /// </summary>
    public DateTime LastChangeTime
    {
        get
        {
            return lastChangeTime;
        }
        set
        {
            lastChangeTime = value;
            DB.SetString(Key_Energy_Change_Time + festivalName, Convert.ToString(lastChangeTime));
        }
    }

    /// <summary>
    /// 最后免费体力的时间
    /// </summary>
    public DateTime LastFreeEnergyTime
    {
        get
        {
            return lastFreeEnergyTime;
        }
        set
        {
            lastFreeEnergyTime = value;
            DB.SetString(Key_Get_Free_Energy_Time + festivalName, Convert.ToString(LastFreeEnergyTime));
        }
    }

    /// <summary>
    /// 增加体力
    /// </summary>
    /// <param name="count"></param>
    public void AddEnergy(int count)
    {
        // Adds, then clamps to maxEnergyCount. The callback fires on every call, even when the
        // pool was already full.
        EnergyCount += count;
        if (EnergyCount > maxEnergyCount)
        {
            EnergyCount = maxEnergyCount;
        }
        if (onAddEneryg != null)
        {
            onAddEneryg();
        }
    }

    /// <summary>
    /// 刷新体力
    /// </summary>
    public void RefreshEnergy()
    {
        // At full energy the regeneration clock is left alone here; UseEnergy restarts it when
        // energy first drops.
        if (EnergyCount < maxEnergyCount)
        {
            // Regenerates one point per whole energyInterval seconds since LastChangeTime, using
            // UTC. With an interval of 300 and 750 s elapsed, 2 points are added and
            // LastChangeTime moves forward 600 s, so the leftover 150 s still count toward the
            // next point.
            TimeSpan timeSpan = GlobalVars.TimeUtcNow - LastChangeTime;
            // The test is strict, so exactly one interval elapsed adds nothing yet.
            if (timeSpan.TotalSeconds > energyInterval)
            {
                int energyAdd = (int)timeSpan.TotalSeconds / energyInterval;
                AddEnergy(energyAdd);
                // Advances by all elapsed intervals, even when AddEnergy clamped some of them
                // away.
                LastChangeTime = LastChangeTime.AddSeconds(energyAdd * energyInterval);
            }
        }
    }

    /// <summary>
    /// 加载体力
    /// </summary>
    public void LoadEnergy()
    {
        // Saved energy above the current max is cut down. A missing change time defaults to now.
        if (DB.HasKey(Key_Energy_Count + festivalName))
        {
            EnergyCount = DB.GetInt(Key_Energy_Count + festivalName, 0);
            if (EnergyCount > maxEnergyCount)
            {
                EnergyCount = maxEnergyCount;
            }
            LastChangeTime = Convert.ToDateTime(DB.GetString(Key_Energy_Change_Time + festivalName, Convert.ToString(GlobalVars.TimeUtcNow)));
        }
        else
        {
            // On first run energy starts full and the regeneration clock starts at now.
            EnergyCount = maxEnergyCount;
            LastChangeTime = GlobalVars.TimeUtcNow;
        }
        // Applies regeneration for the time that passed between saves.
        RefreshEnergy();
    }

    /// <summary>
    /// 使用体力
    /// </summary>
    /// <returns></returns>
    public bool UseEnergy()
    {
        // Returns false without changes at 0 or below.
        if (EnergyCount <= 0)
        {
            return false;
        }
        // At full energy LastChangeTime may be old because RefreshEnergy skips it, so the clock
        // restarts now. Otherwise the player would regain energy for time spent full.
        if (EnergyCount == maxEnergyCount)
        {
            LastChangeTime = GlobalVars.TimeUtcNow;
        }
        EnergyCount--;
        return true;
    }

    /// <summary>
    /// 是否可以获取免费体力
    /// </summary>
    /// <returns></returns>
    public bool CanGetFreeEnergy()
    {
        // Requires strictly more than freeEnergyInterval (25) minutes since the last claim.
        if ((GlobalVars.TimeUtcNow - LastFreeEnergyTime).TotalMinutes > freeEnergyInterval)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获取页面免费体力显示时间
    /// </summary>
    /// <returns></returns>
    public TimeSpan GetFreeCountDown()
    {
        // Time left until the next free claim; it becomes negative once a claim is available,
        // since nothing clamps it.
        return new TimeSpan(0, freeEnergyInterval, 0) - (GlobalVars.TimeUtcNow - LastFreeEnergyTime);
    }

    /// <summary>
    /// 获取页面体力显示时间
    /// </summary>
    /// <returns></returns>
    public TimeSpan GetEnergyCountDown()
    {
        // Zero when full. Otherwise it is the time left in the current interval, which can go
        // negative if RefreshEnergy has not run since the interval ended.
        if (EnergyCount >= maxEnergyCount)
        {
            return TimeSpan.Zero;
        }
        return new TimeSpan(0, 0, energyInterval) - (GlobalVars.TimeUtcNow - LastChangeTime);
    }
}
