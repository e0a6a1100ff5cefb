/*
 * Runs a limited daily event as a single instance that is replaced through Reload. A text config
 * supplies the date window, the stage range, the stage gaps, the key lifetime and the rewards. The
 * event is active only when the server flag is 1, the environment flag is on, the player's
 * progress is within the stage range, the unlock countdown has not expired, and the day is Monday
 * to Thursday. Winning the newest stage moves State through UnStart, StartChasing, GetBox and
 * GetKey. SendRewards ends the event with Finish, and a key that runs out leads to UnStart or
 * Fail. Each state change also sets ViewState, which CheckViewState turns into a single popup, and
 * every property setter writes to DB at once.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

//头号玩家
//每日限定
public class ChasingManager : BaseManager
{
    //解锁日期key
    public const string Key_User_Open_Date = "Key_User_Open_Date_Chasing";
    //玩家状态
    public const string Key_User_Chasing_State = "Key_User_Chasing_State";
    //记录开始时期
    public const string Key_Last_Start_Date = "Key_Last_Start_Chasing_Date";
    //开始玩头号玩家记录的起始关卡ID
    public const string Key_Start_Chasing_Stage = "Key_Start_Chasing_Stage";
    //弹出界面提示
    public const string Key_Chasing_View_State = "Key_Chasing_View_State";
    //钥匙生成次数，一次
    public const string Key_Key_Generate_Times = "Key_Key_Generate_Times";
    //开启限制时间，马上开始计算n分钟钥匙生命力倒计时
    public const string Key_Start_Limit_Date = "Key_Chasing_Start_Limit_Date";
    //是否已经获得宝箱
    public const string Key_Chasing_Had_Box = "Key_Chasing_Had_Box";
    //已经LEVEL PASS关卡，如果获得宝箱，不会加1；只有开始挑战状态，是+1；生成钥匙后，标识清空为0
    public const string Key_New_Stage_In_Chasing = "Key_New_Stage_In_Chasing";
    //服务器开关
    public const string Key_ServerFlag = "OpenChasing";
    //每日头号玩家 游戏次数
    public const int DailyChasingTimes = 2;
    //每次使用钥匙需要挑战的关卡数
    public const int KeyActiveNeedStage = 2;
    //活动配置
    public ChasingConfig chasingConfig;

    //活动开启关闭
    bool isActive;
    //达到挑战开放的起始关卡时间
    System.DateTime userOpenDate;
    //活动开放的星期范围
    private int OpenWeekDay = (int)System.DayOfWeek.Monday;
    /// <summary>
    /// Day numbers here are the DayOfWeek values with Sunday moved to 7, so the event runs on days
    /// 1 to 4 inclusive.
    /// </summary>
    private int CloseWeekDay = (int)System.DayOfWeek.Thursday;
    //玩家状态
    ChasingState state;
    //玩家相关数据
    ChasingViewState viewState;
    //开始日期
    System.DateTime lastStartDate;
    //开始关卡
    int startStageId;
    //钥匙生成次数
    int keyGenerateTimes;
    //钥匙限制时间
    System.DateTime startLimitDate;
    //宝箱获取情况
    bool isHadBox;
    //头号玩家轮训新关卡时间
    int newStageInChasing;

    /// <summary>
    /// Set by CheckViewState when a popup is queued; nothing in this class clears them.
    /// </summary>
    public bool showBoxCreate = false;
    public bool showKeyCreate = false;

    /// <summary>
    /// 实例
    /// </summary>
    public static ChasingManager Instance { get; private set; }

    /// <summary>
    /// The server flag overrides the stored value, so IsActive reads false while the flag is not 1,
    /// even after CheckActive set it to true.
    /// </summary>
    public bool IsActive
    {
        get
        {
            //服务器开关判断
            if (ServerFlag.Instance.GetIntFlag(Key_ServerFlag) != 1) return false;

            return isActive;
        }

        set
        {
            isActive = value;
        }
    }

    /// <summary>
    /// Every persisted property below follows the same pattern: the setter updates the field and
    /// writes it to DB straight away, and dates are stored as strings made by Convert.ToString.
    /// </summary>
    public System.DateTime UserOpenDate
    {
        get
        {
            return userOpenDate;
        }
        set
        {
            userOpenDate = value;
            DB.SetString(Key_User_Open_Date, System.Convert.ToString(userOpenDate));
        }
    }

    public ChasingState State
    {
        get
        {
            return state;
        }

        private set
        {
            state = value;
            DB.SetInt(Key_User_Chasing_State, state.ToInt());
        }
    }

    public ChasingViewState ViewState
    {
        get
        {
            return viewState;
        }

        private set
        {
            viewState = value;
            DB.SetInt(Key_Chasing_View_State, viewState.ToInt());
        }
    }

    public System.DateTime LastStartDate
    {
        get
        {
            return lastStartDate;
        }

        set
        {
            lastStartDate = value;
            DB.SetString(Key_Last_Start_Date, System.Convert.ToString(lastStartDate));
        }
    }

    public int StartStageId
    {
        get
        {
            return startStageId;
        }

        set
        {
            startStageId = value;
            DB.SetInt(Key_Start_Chasing_Stage, startStageId);
        }
    }

    public int KeyGenerateTimes
    {
        get
        {
            return keyGenerateTimes;
        }

        set
        {
            keyGenerateTimes = value;
            DB.SetInt(Key_Key_Generate_Times, keyGenerateTimes);
        }
    }

    public System.DateTime StartLimitDate
    {
        get
        {
            return startLimitDate;
        }

        set
        {
            startLimitDate = value;
            DB.SetString(Key_Start_Limit_Date, System.Convert.ToString(startLimitDate));
        }
    }

    public bool IsHadBox
    {
        get
        {
            return isHadBox;
        }

        set
        {
            isHadBox = value;
            DB.SetInt(Key_Chasing_Had_Box, isHadBox ? 1 : 0);
        }
    }

    public int NewStageInChasing
    {
        get
        {
            return newStageInChasing;
        }

        set
        {
            newStageInChasing = value;
            DB.SetInt(Key_New_Stage_In_Chasing, newStageInChasing);
        }
    }

    #region Method

    //构造
    public ChasingManager()
    {
        // A second construction while Instance is set throws; Reload clears Instance first so that
        // it can build a replacement.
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

    public override void Reload()
    {
        Instance = null;
        new ChasingManager();
    }

    //初始化
    void Init()
    {
        // When the environment flag is off, the config is never loaded and chasingConfig stays
        // null. CheckActive tests the same flag before it touches the config.
        if (!GameEnviroment.Instance.OpenChasing)
        {
            IsActive = false;
            return;
        }
        //记载活动数据
        chasingConfig = LoadChasingConfig();
        //检查活动是否开启
        CheckActive();

        if (IsActive)
        {
            //记录最近一次开始日期
            LastStartDate = System.Convert.ToDateTime(DB.GetString(Key_Last_Start_Date, System.Convert.ToString(GlobalVars.TimeNow.Date)));
            //每次开启一次新活动 重置活动状态
            if (GlobalVars.TimeNow.Date.CompareTo(LastStartDate) == 0)
            {
                //头号玩家状态
                State = (ChasingState)DB.GetInt(Key_User_Chasing_State, (int)ChasingState.UnStart);
                //弹窗提示
                ViewState = (ChasingViewState)DB.GetInt(Key_Chasing_View_State, (int)ChasingViewState.None);
                //开始的关卡ID
                StartStageId = DB.GetInt(Key_Start_Chasing_Stage);
                //钥匙生成次数
                KeyGenerateTimes = DB.GetInt(Key_Key_Generate_Times);
                //开启限制时间
                StartLimitDate = System.Convert.ToDateTime(DB.GetString(Key_Start_Limit_Date, System.Convert.ToString(System.DateTime.MinValue)));
                //是否已经获取宝箱
                IsHadBox = DB.GetInt(Key_Chasing_Had_Box, 0) > 0 ? true : false;
                //轮循新关卡
                NewStageInChasing = DB.GetInt(Key_New_Stage_In_Chasing, 0);
            }
            else
            {
                //头号玩家状态
                State = ChasingState.UnStart;
                //弹窗提示
                ViewState = ChasingViewState.None;
                //开始的关卡ID
                StartStageId = 0;
                //重置开始时期
                LastStartDate = GlobalVars.TimeNow.Date;
                //钥匙生成次数
                KeyGenerateTimes = 0;
                //重置钥匙限制
                StartLimitDate = System.DateTime.MinValue;
                //重置获取宝箱情况
                IsHadBox = false;
                //轮循新关卡
                NewStageInChasing = 0;
            }
        }
        else
        {
            //活动开启状态下 如此并非第一次判断该活动开启，上次成功开启后的最后状态保持在数据库，等待强制失效
            if (DB.HasKey(Key_Last_Start_Date))
            {
                DB.DeleteKey(Key_Last_Start_Date);
                //头号玩家状态
                State = ChasingState.UnStart;
                //弹窗提示
                ViewState = ChasingViewState.None;
                //开始的关卡ID
                StartStageId = 0;
                //钥匙生成次数
                KeyGenerateTimes = 0;
                //重置钥匙限制
                StartLimitDate = System.DateTime.MinValue;
                //重置获取宝箱情况
                IsHadBox = false;
                //轮循新关卡
                NewStageInChasing = 0;
            }
        }
    }

    //检查开启情况
    public void CheckActive()
    {
        if (!GameEnviroment.Instance.OpenChasing)
        {
            IsActive = false;
            return;
        }
        //玩家关卡未达到开启情况
        if (LocalUser.Current.StageAvailableCount < chasingConfig.openLevel || LocalUser.Current.StageAvailableCount > chasingConfig.closeLevel || GetActivityCountDown().CompareTo(System.TimeSpan.Zero) == 0)
        {
            IsActive = false;
            return;
        }
        //获取活动时间
        int day = ((int)GlobalVars.TimeNow.DayOfWeek).ToInt();
        if (day == 0) day = 7;
        if (day < OpenWeekDay || day > CloseWeekDay)
        {
            IsActive = false;
            return;
        }
        //开启活动
        IsActive = true;

        // The key and popup checks run only after the event was confirmed active on this call.
        CheckKeyActive();
        //检查弹窗
        CheckViewState();
    }

    //检查开始日期
    public void RefreshChasingData()
    {
        // Same day rollover as Init: when the stored start day is not today, every field is reset
        // and today becomes the new start day; on the same day nothing else changes.
        LastStartDate = System.Convert.ToDateTime(DB.GetString(Key_Last_Start_Date, System.Convert.ToString(GlobalVars.TimeNow.Date)));
        //每次开启一次新活动 重置活动状态
        if (GlobalVars.TimeNow.Date.CompareTo(LastStartDate) != 0)
        {
            //头号玩家状态
            State = ChasingState.UnStart;
            //弹窗提示
            ViewState = ChasingViewState.None;
            //开始的关卡ID
            StartStageId = 0;
            //重置开始时期
            LastStartDate = GlobalVars.TimeNow.Date;
            //钥匙生成次数
            KeyGenerateTimes = 0;
            //重置钥匙限制
            StartLimitDate = System.DateTime.MinValue;
            //重置获取宝箱情况
            IsHadBox = false;
            //轮循新关卡
            NewStageInChasing = 0;
        }
    }

    /// <summary>
    /// 该活动剩余天数
    /// </summary>
    /// <returns></returns>
    public System.TimeSpan GetActivityCountDown()
    {
        //如果解锁过活动 活动结束 倒计时为0
        if (DB.HasKey(Key_User_Open_Date))
        {
            UserOpenDate = System.Convert.ToDateTime(DB.GetString(Key_User_Open_Date, GlobalVars.TimeNow.ToString()));
        }
        else
        {
            // Without a stored unlock date, the player can only unlock the event between the
            // config's open and close dates; outside that range the result is zero and nothing is
            // stored.
            if (GlobalVars.TimeNow.CompareTo(chasingConfig.openDate) < 0 || GlobalVars.TimeNow.CompareTo(chasingConfig.closeDate) > 0) return System.TimeSpan.Zero;
            UserOpenDate = GlobalVars.TimeNow;
        }
        // Each player gets a window as long as the configured one, counted from their own unlock.
        // For example, open 1 December and close 31 December give 30 days, so an unlock on 10
        // December ends on 9 January.
        System.DateTime endDate = UserOpenDate + chasingConfig.closeDate.Subtract(chasingConfig.openDate);
        if ((endDate - GlobalVars.TimeNow).TotalSeconds < 0)
        {
            // The expired unlock date is removed, so the next call treats the player as not yet
            // unlocked.
            DB.DeleteKey(Key_User_Open_Date);
            return System.TimeSpan.Zero;
        }
        return endDate - GlobalVars.TimeNow;
    }

    //通关该关卡状态迁移
    public void ChangeStateWhenWin(int stageId)
    {
        //判断未开活动 关卡ID不符 状态不符
        if (!IsActive || GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal || stageId != LocalUser.Current.StageAvailableCount)
        {
            return;
        }
        switch (State)
        {
            case ChasingState.UnStart:
                // With no box yet, this win becomes the starting stage that the box and key stage
                // numbers are counted from.
                if (!IsHadBox)
                {
                    State = ChasingState.StartChasing;
                    ViewState = ChasingViewState.StartChasing;
                    StartStageId = stageId;
                    NewStageInChasing = 0;
                }
                //获得宝箱
                else
                {
                    // After a key ran out with the box already held, the player must win
                    // KeyActiveNeedStage new stages (two) to get another key. That skips
                    // StartChasing and restarts counting from this stage.
                    NewStageInChasing += 1;
                    //每2关生成1次钥匙
                    if (NewStageInChasing == KeyActiveNeedStage)
                    {
                        State = ChasingState.GetBox;
                        StartStageId = stageId;
                        NewStageInChasing = 0;
                        SetKeyActive(true);
                    }
                }
                break;

            case ChasingState.StartChasing:
                //检查宝箱
                if (stageId >= GetBoxStageId() - 1)
                {
                    State = ChasingState.GetBox;
                    ViewState = ChasingViewState.GetBox;
                    IsHadBox = true;
                    SetKeyActive(true);
                }
                break;

            case ChasingState.GetBox:
                //检查钥匙
                if (GetKeyActiveCountDown().CompareTo(System.TimeSpan.Zero) != 0 && stageId >= GetKeyStageId() - 1)
                {
                    State = ChasingState.GetKey;
                    ViewState = ChasingViewState.GetKey;
                }
                break;
        }
    }

    // 判断是否有新弹框需要出现在界面
    public bool CheckViewState()
    {
        if (IsActive)
        {
            // Each pending view state queues one popup and is then reset to None, so the popup is
            // not queued again. The return value tells whether a popup was queued.
            switch (ViewState)
            {
                //状态提示需要开始挑战
                case ChasingViewState.StartChasing:
                    showBoxCreate = true;
                    MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChasingInfo>(), 5);
                    ViewState = ChasingViewState.None;
                    return true;
                // 获取宝箱
                case ChasingViewState.GetBox:
                    showKeyCreate = true;
                    MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChasingInfo>(), 5);
                    ViewState = ChasingViewState.None;
                    AnalyticsEvent.Custom("reindeer:find_chest");//统计notify 1
                    return true;
                //显示选关奖励
                case ChasingViewState.GetKey:
                    MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChasingReward>(), 5);
                    ViewState = ChasingViewState.None;
                    return true;
                //显示钥匙销毁
                case ChasingViewState.KeyDestroy:
                    MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChasingInfo>(), 5);
                    if (MapController.Instance != null)
                    {
                        MapController.Instance.RefreshChasingIcon();
                    }
                    ViewState = ChasingViewState.None;
                    return true;
            }
        }

        return false;
    }

    // 检查当前关卡是否宝箱关
    public bool CheckIsBoxStage(int stageId)
    {
        // Once the box is held no stage is a box stage; otherwise only the exact box stage
        // qualifies, and only while it is not behind current progress.
        if (IsHadBox) return false;
        if (stageId >= (LocalUser.Current.StageAvailableCount) && stageId == GetBoxStageId())
        {
            return true;
        }
        return false;
    }

    // 检查当前关卡是否钥匙关
    public bool CheckIsKeyStage(int stageId)
    {
        if (stageId >= (LocalUser.Current.StageAvailableCount) && stageId == GetKeyStageId())
        {
            return true;
        }
        return false;
    }

    #region TaskState

    //当前活动状态
    public bool IsFinishOrFail()
    {
        return State == ChasingState.Finish || State == ChasingState.Fail;
    }

    public bool ShouldShowBox()
    {
        // Relies on the enum order: only StartChasing lies strictly between 0 and GetBox.
        if ((int)State > 0 && (int)State < (int)ChasingState.GetBox)
        {
            return true;
        }
        return false;
    }

    public bool ShouldShowKey()
    {
        if (State == ChasingState.GetBox)
        {
            return true;
        }
        return false;
    }

    #endregion

    //获得关卡ID
    public int GetBoxStageId()
    {
        return StartStageId + chasingConfig.rewardInterval;
    }

    //获得钥匙关卡ID
    public int GetKeyStageId()
    {
        // The first key, and the case of no key yet, sit keyInterval stages past the box stage.
        // Later keys count from the stage that issued them. For example, start 100, rewardInterval
        // 5 and keyInterval 3 give 108 for the first key.
        if (KeyGenerateTimes <= 1)
        {
            return StartStageId + chasingConfig.rewardInterval + chasingConfig.keyInterval;
        }
        else
        {
            return StartStageId + chasingConfig.keyInterval;
        }
    }

    //返回当前钥匙失效时间
    public System.TimeSpan GetKeyActiveCountDown()
    {
        // A StartLimitDate of DateTime.MinValue, the cleared value, always gives zero here, which
        // means no key.
        if (StartLimitDate.AddMinutes(chasingConfig.activeLimit).CompareTo(GlobalVars.TimeNow) <= 0)
        {
            return System.TimeSpan.Zero;
        }
        System.TimeSpan activeSeconds = StartLimitDate.AddMinutes(chasingConfig.activeLimit) - GlobalVars.TimeNow;
        if (activeSeconds.CompareTo(System.TimeSpan.Zero) <= 0)
        {
            return System.TimeSpan.Zero;
        }
        return activeSeconds;
    }

    // 设置钥匙状态
    public void SetKeyActive(bool isActive)
    {
        if (isActive)
        {
            // Each new key raises KeyGenerateTimes, which decides both the next key stage and
            // whether an expired key allows a retry.
            KeyGenerateTimes++;
            StartLimitDate = GlobalVars.TimeNow;
        }
        else
        {
            StartLimitDate = System.DateTime.MinValue;
        }
    }

    //返回更新选关奖励
    public List<GameRewards.RewardValue> GetRewardItems()
    {
        // The fixed rewards plus one entry drawn from randomRewards. The random list must be
        // non-empty, or the index lookup fails.
        List<GameRewards.RewardValue> tmpRewardsItems = new List<GameRewards.RewardValue>();
        tmpRewardsItems.AddRange(chasingConfig.rewards.Items);
        MyRandom ram = new MyRandom();
        int index = ram.Next(0, chasingConfig.randomRewards.Items.Count);
        tmpRewardsItems.Add(chasingConfig.randomRewards.Items[index]);
        return tmpRewardsItems;
    }

    //领奖方案
    public void SendRewards(List<GameRewards.RewardValue> rewards)
    {
        GlobalVars.ResourceSource = "Chasing";
        // Gold goes to coins, the infinite-heart item starts a free-heart timer, and the timed
        // AddEatColor item gets a time limit. Other items are added with their value. Reward types
        // other than Gold and Item are skipped.
        for (int i = 0; i < rewards.Count; ++i)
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
                {
                    ItemTimeLimitManager.Instance.SetItemTimeLimit(rewards[i].ItemId, rewards[i].TimeLimit);
                }
                else
                {
                    GameUserItemManager.Instance.AddItem(rewards[i].ItemId, rewards[i].Value, rewards[i].TimeLimit);
                }
            }
        }
        // Finish ends the event for this day; only a day rollover in Init or RefreshChasingData
        // resets it.
        State = ChasingState.Finish;
        ViewState = ChasingViewState.None;
        AnalyticsEvent.Custom("reindeer:find_reindeer");//统计notify 3
    }

    // 检查当前钥匙有效性
    public void CheckKeyActive()
    {
        if (IsActive)
        {
            if (IsHadBox)
            {
                if (State == ChasingState.GetBox)
                {
                    // Acts only when the box is held, the state is GetBox and the key has run out.
                    // The first expiry (count 1) returns to UnStart for another try, while an
                    // expiry at count 2 or more is final and sets Fail.
                    if (GetKeyActiveCountDown().CompareTo(System.TimeSpan.Zero) == 0)
                    {
                        if (KeyGenerateTimes < DailyChasingTimes)
                        {
                            State = ChasingState.UnStart;
                            ViewState = ChasingViewState.KeyDestroy;
                            AnalyticsEvent.Custom("reindeer:reset_count");//统计notify 4
                        }
                        else
                        {
                            State = ChasingState.Fail;
                            ViewState = ChasingViewState.KeyDestroy;
                        }
                    }
                }
            }
        }
    }

    #endregion

    // Ini加载任务数据
    private ChasingConfig LoadChasingConfig()
    {
        ChasingConfig config = null;
        ConfigOperator configOperator = new ConfigOperator();
        // If the text is empty, the method returns null and every later config read would fail.
        string text = ResourceManager.Singleton.LoadTextFile(@"ChasingConfig");
        if (!string.IsNullOrEmpty(text))
        {
            config = new ChasingConfig();
            // Only row 0 is read, with tabs or spaces as separators. Columns 0 and 1 hold
            // month-day open and close dates, column 3 is not read, and columns 4 to 8 feed the
            // fields below.
            List<string[]> table = configOperator.ReadTextTable(text, new string[] { "\t", " " });
            // 解析开启时间
            string[] tmp = table[0][0].Split('-');
            config.openDate = new System.DateTime(GlobalVars.TimeNow.Year, System.Convert.ToInt32(tmp[0]), System.Convert.ToInt32(tmp[1]));
            string[] tmp2 = table[0][1].Split('-');
            // An open month later than the close month means the window spans the new year. For
            // example, 12-20 to 01-10 read on 5 January 2025 first gives 2025-12-20 to 2026-01-10,
            // then both move back a year to 2024-12-20 to 2025-01-10 because today is before the
            // open date.
            if (System.Convert.ToInt32(tmp[0]) > System.Convert.ToInt32(tmp2[0]))
            {
                config.closeDate = new System.DateTime(GlobalVars.TimeNow.Year + 1, System.Convert.ToInt32(tmp2[0]), System.Convert.ToInt32(tmp2[1]));
                if (GlobalVars.TimeNow.CompareTo(config.openDate) < 0)
                {
                    config.openDate = config.openDate.AddYears(-1);
                    config.closeDate = config.closeDate.AddYears(-1);
                }
            }
            else
            {
                config.closeDate = new System.DateTime(GlobalVars.TimeNow.Year, System.Convert.ToInt32(tmp2[0]), System.Convert.ToInt32(tmp2[1]));
            }

            config.openLevel = System.Convert.ToInt32(table[0][2]);
            // The upper stage limit does not come from the file; it is always the total stage
            // count minus 30.
            config.closeLevel = CapsConfig.TotalStageCount - 30;
            // Read as minutes, since GetKeyActiveCountDown adds it with AddMinutes.
            config.activeLimit = System.Convert.ToInt32(table[0][4]);
            config.rewardInterval = System.Convert.ToInt32(table[0][5]);
            config.keyInterval = System.Convert.ToInt32(table[0][6]);
            config.rewards = CapsConfig.TranslateStrToRewards(table[0][7]);
            config.randomRewards = CapsConfig.TranslateStrToRewards(table[0][8]);
        }
        return config;
    }


    #region SubData

    public class ChasingConfig
    {
        public System.DateTime openDate;
        public System.DateTime closeDate;
        public int openLevel;
        public int closeLevel;
        public int activeLimit;
        public int rewardInterval;
        public int keyInterval;
        public GameRewards rewards;
        public GameRewards randomRewards;
    }

    //头号玩家状态
    public enum ChasingState
    {
        UnStart = 0,    //未开始
        StartChasing,   //开始挑战   
        GetBox,         //已获取宝箱 满关数获得钥匙
        GetKey,         //获取钥匙 满关结算
        Finish,         //通关成功 兑现奖励
        Fail            //结算失败
    }

    //玩家状态
    public enum ChasingViewState
    {
        None = 0,       //无弹窗
        StartChasing,   //开始挑战   
        GetBox,         //已获取宝箱
        GetKey,         //获取钥匙
        KeyDestroy      //提醒销毁钥匙
    }
    #endregion
}
