/*
 * Runs the weekly collection event as a single instance. Construction loads the event table and
 * the reward table for the normal or holiday row, then CheckActive uses level, weekday and stored
 * progress to decide whether the event is open. During a level, AddTempCollect counts matching
 * blocks into tempCount, and AddCollectCount later moves them into the persisted CollectCount and
 * queues the info window once a milestone is reached. Claiming goes through GetRewardItems,
 * SendRewards and ChangeRewardState, which advances RewardState and re-checks activity after the
 * last milestone. Count, milestone index and last colour are written to DB on every set.
 */
using System.Collections.Generic;
using System;
using UnityEngine.Analytics;

public class CollectionManager : BaseManager
{
    public const string Key_Collect_Count = "Key_Collect_Count";
    public const string Key_Reward_State = "Key_Collect_Reward_State";
    public const string Key_Get_All_Reward = "Key_Collect_Get_All_Reward";
    public const string Key_Last_Collect_Color = "Key_Last_Collect_Color";

    /// <summary>
    /// When the server has this flag at any value other than 1, IsActive is false whatever the
    /// local state is; a missing flag counts as 1.
    /// </summary>
    public const string Key_ServerFlag = "OpenCollection";

    public List<CollectionInfo> infos;
    public List<CollectionReward> rewards;

    public CollectionInfo currentInfo;

    private int collectCount;
    /// <summary>
    /// Blocks matched in the current level but not yet added to CollectCount; it is not persisted,
    /// and Init resets it to zero.
    /// </summary>
    public int tempCount;
    private int rewardState;

    /// <summary>
    /// Total before the latest AddCollectCount, so GetCollectProcess(true) can show progress
    /// starting from the old value.
    /// </summary>
    public int lastCollectCount;
    private int lastCollectColor;

    private bool isActive;
    /// <summary>
    /// Midnight of the day the current weekly window opened; only CheckActive sets it, and the
    /// countdown measures from it.
    /// </summary>
    private DateTime activeTime;

    /// <summary>
    /// Allows one instance: a second construction throws unless Reload has cleared Instance first.
    /// </summary>
    public CollectionManager()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else
        {
            throw new System.Exception();
        }
    }

    public static CollectionManager Instance { get; private set; }

    /// <summary>
    /// These read whichever row currentInfo points at, so they follow the switch between the normal
    /// and holiday rows.
    /// </summary>
    public int OpenDayOfWeek { get { return currentInfo.openDayOfWeek; } }
    public int Duration { get { return currentInfo.duration; } }
    public List<TBlockColor> CollectColor { get { return currentInfo.collectColor; } }
    public int OpenLevel { get { return currentInfo.openLevel; } }
    public int CloseLevel { get { return currentInfo.closeLevel; } }

    /// <summary>
    /// Each setter writes straight to DB, so progress survives restarts even when the value is
    /// unchanged.
    /// </summary>
    public int CollectCount { get { return collectCount; } set { collectCount = value;DB.SetInt(Key_Collect_Count, collectCount); } }
    public int RewardState { get { return rewardState; } set { rewardState = value; DB.SetInt(Key_Reward_State, rewardState); } }
    public int LastCollectColor { get { return lastCollectColor; } set { lastCollectColor = value; DB.SetInt(Key_Last_Collect_Color, lastCollectColor); } }

    /// <summary>
    /// The server flag is checked on every read; the stored isActive only counts while the flag is
    /// 1.
    /// </summary>
    public bool IsActive { get { if (ServerFlag.Instance.GetIntFlag(Key_ServerFlag, 1) != 1) return false; else return isActive; } set { isActive = value; } }



    /// <summary>
    /// Clears the singleton and builds a new manager, which runs Init again and so reloads both
    /// tables and recomputes activity.
    /// </summary>
    public override void Reload()
    {
        Instance = null;
        new CollectionManager();
    }

    private void Init()
    {
        LoadCollectionConfig();
        // Row 1 is the holiday variant and row 0 the normal one, so the table needs two rows while
        // the holiday is active.
        if (FestivalManager.Instance.christmasActivity.IsActive)
        {
            currentInfo = infos[1];
        }
        else
        {
            currentInfo = infos[0];
        }
        // Rewards must be loaded before CheckActive, which compares RewardState with
        // rewards.Count.
        LoadCollectionReward(currentInfo.rewardPath);
        
        CheckActive();

        // Sets the baseline to the stored count, so GetCollectProcess(true) matches the current
        // value until the next AddCollectCount.
        lastCollectCount = CollectCount;
        tempCount = 0;
    }

    public void CheckActive()
    {
        if (!GameEnviroment.Instance.OpenCollection)
        {
            IsActive = false;
            return;
        }

        // Players below OpenLevel never get the event, and players past CloseLevel only get it
        // while they still have stored progress.
        if (LocalUser.Current.StageAvailableCount < OpenLevel ||
            (LocalUser.Current.StageAvailableCount > CloseLevel && DB.GetInt(Key_Collect_Count, 0) <= 0))
        {
            IsActive = false;
            return;
        }

        // DayOfWeek gives Sunday as 0; changing it to 7 numbers Monday 1 through Sunday 7, which
        // is how OpenDayOfWeek is compared.
        int dayOfWeek = TypeExtend.ToInt(GlobalVars.TimeNow.DayOfWeek);
        if (dayOfWeek == 0)
            dayOfWeek = 7;
        // activeTime becomes the latest midnight on OpenDayOfWeek, today included. For example,
        // with OpenDayOfWeek 5 on Tuesday (2), 5 - 2 - 7 = -4 days gives the previous Friday, and
        // on Saturday (6), 5 - 6 = -1 day.
        if (dayOfWeek >= OpenDayOfWeek)
        {
            activeTime = GlobalVars.TimeNow.Date.AddDays(OpenDayOfWeek - dayOfWeek);
        }
        else
        {
            activeTime = GlobalVars.TimeNow.Date.AddDays(OpenDayOfWeek - dayOfWeek - 7);
        }

        TimeSpan timeCount = GlobalVars.TimeNow - activeTime;
        if (timeCount.TotalSeconds > 0)
        {
            // The window stays open for Duration hours after activeTime. With Duration 72 and
            // activeTime four days back, more than 96 hours have passed, so control falls through
            // and progress is reset.
            if (timeCount.TotalSeconds < new TimeSpan(Duration, 0, 0).TotalSeconds)
            {
                // Stored progress is read back from DB here, since only this branch fills the
                // in-memory fields.
                CollectCount = DB.GetInt(Key_Collect_Count, 0);
                RewardState = DB.GetInt(Key_Reward_State, 0);

                // Picks the row and reloads rewards again, in case the holiday state has changed
                // since Init.
                if (FestivalManager.Instance.christmasActivity.IsActive)
                {
                    currentInfo = infos[1];
                }
                else
                {
                    currentInfo = infos[0];
                }
                LoadCollectionReward(currentInfo.rewardPath);

                // The first colour identifies the week's event. If it differs from the stored
                // colour, or none is stored (-1), progress from the earlier event is cleared.
                LastCollectColor = DB.GetInt(Key_Last_Collect_Color, -1);
                if (LastCollectColor != TypeExtend.ToInt(CollectColor[0]))
                {
                    CollectCount = 0;
                    RewardState = 0;
                    LastCollectColor = TypeExtend.ToInt(CollectColor[0]);
                }

                // Once every milestone is claimed, the event closes for the rest of the window and
                // progress is not cleared.
                if (RewardState >= rewards.Count)
                {
                    IsActive = false;
                    return;
                }

                IsActive = true;
                return;
            }
        }
        // Reached when the window has not started yet or has already ended; progress is wiped in
        // DB as well as in memory.
        CollectCount = 0;
        RewardState = 0;
        IsActive = false;
    }

    public TimeSpan GetActiveCountDown()
    {
        if (!IsActive) return TimeSpan.Zero;
        // Remaining time is Duration hours minus the time since activeTime, with negative results
        // clamped to zero.
        TimeSpan countDownTime = new TimeSpan(Duration, 0, 0) - (GlobalVars.TimeNow - activeTime);
        if (countDownTime.CompareTo(TimeSpan.Zero) <= 0)
        {
            return TimeSpan.Zero;
        }

        return countDownTime;
    }

    /// <summary>
    /// Threshold of the next unclaimed milestone; it indexes rewards directly, so RewardState must
    /// be below rewards.Count.
    /// </summary>
    public int GetRweardNeedCount()
    {
        return rewards[RewardState].count;
    }

    public void AddTempCollect(TBlockColor color)
    {
        // Counts only in a normal-mode level whose number is the player's newest available stage,
        // so replaying older levels adds nothing.
        if(IsActive && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GlobalVars.CurStageNum == LocalUser.Current.StageAvailableCount)
        {
            if(CollectColor.Contains(color))
            {
                tempCount++;
            }
        }
    }

    /// <summary>
    /// Drops the pending level count without adding it, and does nothing while the event is
    /// inactive.
    /// </summary>
    public void ClearTempCollect()
    {
        if(IsActive)
        {
            tempCount = 0;
        }
    }

    public void AddCollectCount()
    {
        if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            // A zero count changes nothing, so lastCollectCount keeps its earlier value.
            if (tempCount > 0)
            {
                // The old total is saved before the add, so progress can be shown moving from
                // lastCollectCount to CollectCount.
                lastCollectCount = CollectCount;
                CollectCount += tempCount;
                tempCount = 0;
                InGameNoticeManager.Instance.AddCollect();

                if (CollectionManager.Instance.CheckRewardState())
                {
                    MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UICollectionInfo>());
                }
            }
        }
    }

    /// <summary>
    /// True only while active and the total reaches the current milestone. For example, milestones
    /// 50 and 120 with RewardState 1 and CollectCount 130 give true.
    /// </summary>
    public bool CheckRewardState()
    {
        if (RewardState >= rewards.Count)
            return false;

        if (IsActive && CollectCount >= rewards[RewardState].count)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Grants each entry by type: gold becomes coins, unlimited life becomes a timed free-heart
    /// period, the timed colour item becomes an item time limit, and other items go to the item
    /// manager. Other reward types are skipped. ResourceSource is set before any grant.
    /// </summary>
    public void SendRewards(List<GameRewards.RewardValue> rewards)
    {
        GlobalVars.ResourceSource = "Collection";
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i].Type == GameRewardType.Gold)
            {
                PaymentManager.GetInstance().AddCoins(rewards[i].Value, true);
            }
            else if (rewards[i].Type == GameRewardType.Item)
            {
                if (rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                {
                    HeartManager.StartFreeHeart(rewards[i].TimeLimit);
                }
                else if (rewards[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && rewards[i].TimeLimit > 0)
                    ItemTimeLimitManager.Instance.SetItemTimeLimit(rewards[i].ItemId, rewards[i].TimeLimit);
                else
                {
                    GameUserItemManager.Instance.AddItem(rewards[i].ItemId, rewards[i].Value, rewards[i].TimeLimit);
                }
            }
        }
    }

    /// <summary>
    /// Advances to the next milestone, and after the last one CheckActive turns the event off. The
    /// analytics name uses the new index, so claiming the first milestone sends finish_level1.
    /// </summary>
    public void ChangeRewardState()
    {
        RewardState++;
        if(rewardState >= rewards.Count)
        {
            CheckActive();
        }
        AnalyticsEvent.Custom("crushtime:finish_level" + RewardState);
    }

    /// <summary>
    /// Returns null once every milestone is claimed.
    /// </summary>
    public List<GameRewards.RewardValue> GetRewardItems()
    {
        if (RewardState >= rewards.Count)
            return null;

        return rewards[RewardState].rewards.Items;
    }

    /// <summary>
    /// Fraction toward the current milestone, not clamped: 60 collected against a threshold of 50
    /// gives 1.2.
    /// </summary>
    public float GetCollectProcess(bool isLast = false)
    {
        if(isLast)
        {
            return (float)lastCollectCount / (float)GetRweardNeedCount();
        }
        else
        {
            return (float)CollectCount / (float)GetRweardNeedCount();
        }
    }

    /// <summary>
    /// Only while active, queues the info window on the map and logs an analytics event.
    /// </summary>
    public void LoginPush()
    {
        if (IsActive)
        {
            MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UICollectionInfo>());
            AnalyticsEvent.Custom("crushtime:crushtime_popup");
        }
    }

    public string GetCollectionIcon()
    {
        return GameUitil.CollectColorToIcon(CollectColor[0], false);
    }

    public string GetRewardIcon()
    {
        return rewards[RewardState].icon;
    }

    /// <summary>
    /// Each row of the CollectionActivity text, split on tabs or spaces, becomes one
    /// CollectionInfo. Column 1 is the weekday, 2 the hours, 3 colour numbers joined by '/', 4 the
    /// reward file, 5 the open level and 7 the icon. An empty file leaves infos empty.
    /// </summary>
    public void LoadCollectionConfig()
    {
        infos = new List<CollectionInfo>();
        ConfigOperator configOP = new ConfigOperator();
        string collectionConfig = ResourceManager.Singleton.LoadTextFile("CollectionActivity");
        if (string.IsNullOrEmpty(collectionConfig))
            return;
        List<string[]> configs = configOP.ReadTextTable(collectionConfig, new string[] { "\t", " " });

        for (int j = 0; j < configs.Count; j++)
        {
            CollectionInfo info = new CollectionInfo();

            info.openDayOfWeek = Convert.ToInt32(configs[j][1]);
            info.duration = Convert.ToInt32(configs[j][2]);
            info.collectColor = new List<TBlockColor>();
            string[] tempColor = configs[j][3].Split('/');
            for (int i = 0; i < tempColor.Length; i++)
                info.collectColor.Add((TBlockColor)Convert.ToInt32(tempColor[i]));
            info.rewardPath = configs[j][4];
            info.openLevel = Convert.ToInt32(configs[j][5]);
            // closeLevel ignores the table and is always 30 stages before the last stage.
            info.closeLevel = CapsConfig.TotalStageCount - 30;
            info.icon = configs[j][7];

            infos.Add(info);
        }
    }

    /// <summary>
    /// In each row, column 1 gives the required total, column 2 a reward string for
    /// CapsConfig.TranslateStrToRewards, and column 3 the icon. A missing or empty file leaves
    /// rewards empty.
    /// </summary>
    public void LoadCollectionReward(string path)
    {
        rewards = new List<CollectionReward>();
        ConfigOperator configOP = new ConfigOperator();
        string collectionConfig = ResourceManager.Singleton.LoadTextFile(path);
        if (!string.IsNullOrEmpty(collectionConfig))
        {
            List<string[]> configs = configOP.ReadTextTable(collectionConfig, new string[] { "\t", " " });

            for (int j = 0; j < configs.Count; j++)
            {
                CollectionReward reward = new CollectionReward();

                reward.count = Convert.ToInt32(configs[j][1]);
                GameRewards gameRewards = CapsConfig.TranslateStrToRewards(configs[j][2]);
                reward.rewards = (GameRewards)gameRewards;
                reward.icon = configs[j][3];

                rewards.Add(reward);
            }
        }
    }
    /// <summary>
    /// A reference comparison with the two table rows picks the normal or holiday button sprite,
    /// and falls back to the normal one.
    /// </summary>
    public string GetCurrentIcon()
    {
        if (currentInfo == infos[0])
            return "collect_btn";
        else if (currentInfo == infos[1])
            return "btn_collect_christmas";
        else
            return "collect_btn";
    }
}

/// <summary>
/// One milestone: the total CollectCount it needs, what it grants and its icon.
/// </summary>
public class CollectionReward
{
    public int count;
    public GameRewards rewards;
    public string icon;
}
