/*
 * Runs a weekday-based streak event that turns random board blocks into special blocks at the
 * start of a stage. The config sets the unlock stage, the weekdays that open the event, its length
 * in hours and one reward tier per streak level. The last active day and the streak level are
 * saved through DB each time their properties are set. CheckActive decides at most once a day
 * whether an event window covers today. AddRewards spends the level on board bonuses and moves it
 * into TempLevel; RweardLevelUp must then restore and raise it, or the saved level stays zero.
 */
using System;
using System.Collections.Generic;

public class WinningStreak : BaseManager
{
    /// <summary>
    /// Filled from the first config row: activeDays holds DayOfWeek numbers (0 is Sunday), and
    /// rewardDatas holds one tier per streak level, indexed by level minus one.
    /// </summary>
    public class WinningStreakData
    {
        public int openLevel;
        public int[] activeDays;
        public int activeDuration;
        public List<RewardData[]> rewardDatas;
    }

    public class RewardData
    {
        public TBlockColor color;
        public int count;

        public RewardData(TBlockColor color, int count)
        {
            this.color = color;
            this.count = count;
        }
    }

    const string Key_Last_Active = "Win_Key_Last_Active";
    const string Key_Current_Level = "Win_Key_Current_Level";

    WinningStreakData data;

    DateTime lastActiveDate;
    int currentLevel;
    public int TempLevel { get; private set; }

    bool isActive;
    public bool IsActive { get { return isActive; } }

    DateTime currentDate;

    bool checkWhenLevelChange;

    /// <summary>
    /// Only one instance may exist and a second construction throws, so Reload clears Instance
    /// first; the new instance reloads its state from DB and the config.
    /// </summary>
    public WinningStreak()
    {
        if (Instance == null)
        {
            Instance = this;
            InitData();
        }
        else
        {
            throw new Exception();
        }
    }

    public static WinningStreak Instance
    {
        get;
        private set;
    }

    public DateTime LastActiveDate
    {
        get
        {
            return lastActiveDate;
        }
        set
        {
            lastActiveDate = value;
            DB.SetString(Key_Last_Active, Convert.ToString(lastActiveDate));
        }
    }

    public int CurrentLevel
    {
        get
        {
            return currentLevel;
        }
        set
        {
            currentLevel = value;
            DB.SetInt(Key_Current_Level, currentLevel);
        }
    }

    public override void Reload()
    {
        Instance = null;
        new WinningStreak();
    }

    void InitData()
    {
        LastActiveDate = Convert.ToDateTime(DB.GetString(Key_Last_Active, Convert.ToString(DateTime.MinValue)));
        CurrentLevel = DB.GetInt(Key_Current_Level);
        currentDate = DateTime.MinValue;
        LoadConfig();
        CheckActive();
    }

    public void CheckActive()
    {
        // Returning before the date is cached means these gates are checked again on every call.
        if (!GameEnviroment.Instance.OpenWinningStreak ||
            data == null ||
            LocalUser.Current.StageAvailableCount < data.openLevel)
        {
            isActive = false;
            return;
        }

        if (!checkWhenLevelChange)
        {
            checkWhenLevelChange = true;
            currentDate = DateTime.MinValue;
        }

        // The rest runs at most once per calendar day; later calls on the same day keep the
        // earlier result.
        if (currentDate.CompareTo(GlobalVars.TimeNow.Date) == 0)
            return;

        currentDate = GlobalVars.TimeNow.Date;

        if (LastActiveDate > GlobalVars.TimeNow.Date)
        {
            LastActiveDate = DateTime.MinValue;
        }

        // Windows are compared with midnight today, so the decision is made per whole day: a
        // window that starts Monday 00:00 and lasts 48 hours covers Tuesday but not Wednesday.
        if (LastActiveDate.AddHours(data.activeDuration) > GlobalVars.TimeNow.Date)
        {
            CurrentLevel = DB.GetInt(Key_Current_Level);
            isActive = true;
            return;
        }
        else
        {
            // The level is zeroed and saved before the search, so even when a new window is found,
            // the read-back below returns 0 and the streak starts over.
            CurrentLevel = 0;
            var now = GlobalVars.TimeNow.Date;

            // Checks today and the six days before it, newest first, so the most recent configured
            // weekday wins whatever the order of activeDays. Example: activeDays {6}, 48 hours,
            // today Sunday: i=1 matches Saturday, and Saturday plus 48 h is Monday 00:00, which is
            // later than Sunday 00:00, so the event is active; on Monday it is not.
            for (int i = 0; i < 7; i++)
            {
                var day = (int)now.AddDays(-i).DayOfWeek;
                for (int j = 0; j < data.activeDays.Length; j++)
                {
                    if (data.activeDays[j] == day)
                    {
                        LastActiveDate = now.AddDays(-i);
                        if (LastActiveDate.AddHours(data.activeDuration) > GlobalVars.TimeNow.Date)
                        {
                            CurrentLevel = DB.GetInt(Key_Current_Level);
                            isActive = true;
                        }
                        else
                        {
                            CurrentLevel = 0;
                            isActive = false;
                        }
                        return;
                    }
                }
            }

            isActive = false;
        }
    }


    void LoadConfig()
    {
        //load
        string stream_content = ResourceManager.Singleton.LoadTextFile("WinningStreakConfig");

        if (!string.IsNullOrEmpty(stream_content))
        {
            data = new WinningStreakData();
            ConfigOperator config = new ConfigOperator();
            // Only the first row is used. Columns are split on tabs or spaces, and each column
            // from index 3 on is one reward tier of comma-separated Color:count pairs, with Color
            // parsed by TBlockColor name.
            List<string[]> s2 = config.ReadTextTable(stream_content, new string[] { "\t", " " });
            data.openLevel = Convert.ToInt32(s2[0][0]);

            var days = s2[0][1].Split(',');

            data.activeDays = new int[days.Length];

            for (int i = 0; i < days.Length; i++)
            {
                data.activeDays[i] = Convert.ToInt32(days[i]);
            }

            data.activeDuration = Convert.ToInt32(s2[0][2]);

            data.rewardDatas = new List<RewardData[]>();

            for (int i = 3; i < s2[0].Length; i++)
            {
                var s3 = s2[0][i].Split(',');
                var rd = new RewardData[s3.Length];
                for (int j = 0; j < s3.Length; j++)
                {
                    var s4 = s3[j].Split(':');
                    rd[j] = new RewardData((TBlockColor)Enum.Parse(typeof(TBlockColor), s4[0]), Convert.ToInt32(s4[1]));
                }
                data.rewardDatas.Add(rd);
            }
        }
        else
        {
            isActive = false;
        }
    }

    /// <summary>
    /// 关卡结束时发送额外奖励
    /// </summary>
    public void AddRewards()
    {
        // warning: 关卡退出方式有两种
        // 1 over 一般关卡结束
        // 2 stage failed 挑战关卡结束
        // 当前逻辑只考虑 一般关卡结束的情况
        // 根据需要添加条件
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal)
            return;

        // Rewards apply only from level 1 and only on the player's furthest unlocked stage;
        // otherwise TempLevel is cleared, so a later RweardLevelUp gives level 1.
        if (currentLevel < 1 || GlobalVars.CurStageNum < LocalUser.Current.StageAvailableCount)
        {
            TempLevel = 0;
            return;
        }

        List<Position> blocks = new List<Position>();
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                if (GameLogic.Singleton.m_blocks[x, y] != null &&
                    GameLogic.Singleton.m_blocks[x, y].special == TSpecialBlock.None &&
                    GameLogic.Singleton.m_blocks[x, y].CurState != BlockState.Locked)
                {
                    blocks.Add(new Position(x, y));
                }
            }
        }

        // With fewer than nine candidate blocks, or while the tutorial is still running, no reward
        // is placed, but the level is still moved into TempLevel and zeroed, as after a real
        // reward.
        if (blocks.Count < 9)
        {
            TempLevel = CurrentLevel;
            CurrentLevel = 0;

            return;
        }

        if (!GameLogic.Singleton.m_bStopFTUE)
        {
            TempLevel = CurrentLevel;
            CurrentLevel = 0;
            return;
        }

        UnityEngine.Vector2 pos = new UnityEngine.Vector2(GameLogic.GetXPos(0), -GameLogic.GetYPos(0, 9));
        float maxTime = 0;

        // Each entry of the tier converts one randomly chosen block, and removing that block from
        // the list keeps two entries off the same block.
        var rds = data.rewardDatas[currentLevel - 1];
        for (int j = 0; j < rds.Length; j++)
        {
            var p = blocks[UnityEngine.Random.Range(0, blocks.Count)];
            var block = GameLogic.Singleton.m_blocks[p.x, p.y];
            switch (rds[j].color)
            {
                case TBlockColor.Bomb:
                    block.special = TSpecialBlock.Bomb;
                    break;
                case TBlockColor.XBomb:
                    block.special = TSpecialBlock.XBomb;
                    break;
                case TBlockColor.LineBomb:
                    // Random.Range(0, 2) returns 0 or 1, so enum value 3 or 2 is chosen with equal
                    // odds.
                    block.special = (TSpecialBlock)(UnityEngine.Random.Range(0, 2) <= 0 ? 3 : 2);
                    break;
                case TBlockColor.ColorBomb:
                    block.special = TSpecialBlock.Rainbow;
                    break;
            }
            blocks.Remove(p);
            UnityEngine.Vector2 ep = UIToolkits.GetUIObjectScreenPos(block.m_blockTransform, GameLogic.Singleton.m_gameHeadUI.CurCamera);
            // Effects start at a fixed board position and are staggered by 0.2 s per entry; each
            // block is redrawn only when its effect arrives.
            var flyTime = FlyEffectManager.Singleton.AddFlyEffect(
                EffectSprite.GameElemSprite1,
                GameUitil.GetSpecialImgStr(block.special),
                "stepanim",
                pos,
                ep,
                0, 0.2f * j,
                () =>
                {
                    block.RefreshBlockSprite();
                });
            maxTime = UnityEngine.Mathf.Max(flyTime, maxTime);
        }

        // Hints are rebuilt only after the slowest effect ends, so they include the new special
        // blocks.
        Timer.AddDelayFunc(maxTime, () =>
        {
            GameLogic.Singleton.ClearHelpPoint();
            GameLogic.Singleton.Help();
        });
        TempLevel = CurrentLevel;
        CurrentLevel = 0;
    }

    public void RweardLevelUp()
    {
        // Example with three tiers: TempLevel 1 gives level 2 and queues the streak window;
        // TempLevel 3 gives 4, which is capped at 3, and no window is shown.
        CurrentLevel = TempLevel;
        TempLevel = 0;
        CurrentLevel++;
        if (CurrentLevel > data.rewardDatas.Count)
        {
            CurrentLevel = data.rewardDatas.Count;
        }
        else
        {
            MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIWinningStreak>(), 5);
        }
    }

    public TimeSpan GetActiveCountDown()
    {
        return LastActiveDate.AddHours(data.activeDuration) - GlobalVars.TimeNow;
    }
}
