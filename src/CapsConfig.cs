/*
 * Game balance and config: the constants of play (effect names and timings, scores, speeds, stage
 * numbers, challenge rewards) and the tables under Resources/Config that the loading steps read
 * (items, gift bags, hard stages, scores, difficulties, big grids, blockers, piggy tiers).
 * Tables: one row a line, columns split on tabs/spaces, lines starting with "//" are comments.
 * A reward string is entries joined by ',', each "Name:value[:timeLimit]" where Name is Gold,
 * PetPoint, Gift (value = gift bag id) or a PurchasedItem name (value = count; the time limit is
 * in hours), e.g. "Gold:100,ItemInGame_Hammer:2,Item_InfiniteHeart:1:2".
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CapsConfig
{
    public static CapsConfig Instance;

    #region constants of play
    public static int TotalStageCount = 100;
    public static int[] MapAreaEndStageArray = { 20, 40, 60, 80, 100 };
    public static float[] MapAreaEndPoszArray;
    public static float MapStartPosZ = 0f;
    public static float[] Map2FogColor = { 0.62f, 0.75f, 0.9f };

    public static string EatEffect = "EatEffect";
    public static string BombEatEffect = "BombEatEffect";
    public static string RainbowEatEffect = "RainbowEatEffect";
    public static string WenXingEatEffect = "WenXiangEatEffect";
    public static string AddSpecialEffect = "AddSpecialEffect";
    public static string BombEffect = "BombEffect";
    public static string PlaneBomb = "PlaneBomb";
    public static string LineDir0BombEffect = "Dir0Effect";
    public static string LineDir1BombEffect = "Dir1Effect";
    public static string LineXBombEffect = "XBombEffect";
    public static string EatAnim = "Eat";
    public static string BombEatAnim = "BombEat";
    public static string LineEatDir0Anim = "LineEatDir0";
    public static string LineEatDir1Anim = "LineEatDir1";
    public static string RainbowEatAnim = "RainbowEat";
    public static string Rainbow_Bomb_EatAnim = "RainbowBombEat";

    public static float EatLineEffectStartDelay = 0.1f;
    public static float EatLineEffectInterval = 0.05f;
    public static float Line_Bomb_EffectStartDelay = 0.2f;
    public static float Line_Bomb_EffectInterval = 0.05f;
    public static float EatBombEffectStartDelay = 0.1f;
    public static float EatBigBombEffectStartDelay = 0.2f;
    public static float BombEffectInterval = 0.05f;
    public static float EffectAllDirBigTime = 1.0f;
    public static float Rainbow_EffectStartDelay = 0.2f;
    public static float Rainbow_EffectFlyDuration = 0.3f;
    public static float Rainbow_Rainbow_StartDelay = 0.3f;
    public static float Rainbow_Rainbow_EffectFlyDuration = 0.4f;
    public static float Rainbow_Eat_Duration = 0.6f;
    public static float Rainbow_Bomb_EffectAddItemInterval = 0.1f;
    public static float Flame_EffectStartDelay = 0.1f;
    public static float Flame_EffectFlyDuration = 0.3f;
    public static float Flame_Eat_Duration = 0.6f;
    public static float GridFlashTime = 0.5f;

    public static int EatCagePoint = 100;
    public static int EatStonePoint = 100;
    public static int EatWenXiang = 100;
    public static int EatChocolate = 100;
    public static int EatJelly = 1000;
    public static int FruitDropDown = 10000;
    public static int SugarCrushStepReward = 1000;
    public static int SugarCrushStepIncrease = 500;
    public static GridFlag IceCellGridFlag = GridFlag.Jelly;

    public static int[] RiddleBoxOpenTime = { 1, 3, 8, 12 };
    public static int PetSpinNeedPoint = 100;

    public static int[] ChallengeFirstReward = { 50, 60, 80, 100, 150 };
    public static int[] ChallengeReward = { 10, 15, 20, 25, 30 };
    public static int[] ChallengeReputation = { 100, 80, 60, 50, 40, 30, 20, 15, 10, 5, 2 };
    public static int[] ChallengeGold499 = { 100, 80, 60, 50, 40, 30, 20, 15, 10, 5, 2 };
    public static int[] ChallengeGold999 = { 150, 120, 90, 70, 50, 40, 30, 20, 15, 10, 3 };
    public static int[] ChallengeGold9999 = { 200, 160, 120, 100, 80, 60, 40, 30, 20, 15, 5 };
    public static int[] ChallengeGold99999 = { 300, 250, 200, 150, 120, 90, 60, 40, 30, 20, 10 };

    public float GameSpeed = 1f;
    public float MoveTime = 0.2f;
    public float EatTime = 0.2f;
    public float ExchangeItemMoveTimePerBlock = 0.15f;
    public float SlideSpeed = 8f;
    public float DropSpeed = 8f;
    public float DropAcc = 20f;
    public int MaxKQuanlity = 6;
    public int[] KQuanlityTable = { 1, 2, 3, 4 };
    public int MaxKCombo = 10;
    public int[] KComboTable = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
    public int ChallengeModeStepReduce = 2;
    public int OpenChallengeStageNum = 30;
    public int OpenDailyRewardsStageNum = 8;
    public int OpenMissionStageNum = 6;
    public int OpenActivityStageNum = 15;
    public int OpenMapStory = 1;
    public int GetHeartInterval { get { return 1800; } }
    #endregion

    #region tables
    public static List<GameItem> GameItems = new List<GameItem>();
    public static List<GiftBag> GiftBags = new List<GiftBag>();
    public static List<HardStage> HardStages = new List<HardStage>();
    public static List<GameDifficulty> GameDifficultys = new List<GameDifficulty>();
    public static List<BlockerData> Blockers = new List<BlockerData>();
    public static List<List<BlockerData>> MapBlockers = new List<List<BlockerData>>();

    public Dictionary<HardScores, PayScoreItem> HardScoresMap = new Dictionary<HardScores, PayScoreItem>();
    public Dictionary<PayScores, PayScoreItem> PayScoresMap = new Dictionary<PayScores, PayScoreItem>();
    public Dictionary<PiggyType, PiggyData> PiggyConfigMap = new Dictionary<PiggyType, PiggyData>();
    public Dictionary<int, LevelMapItem> LevelMap = new Dictionary<int, LevelMapItem>();
    public List<List<int>> ChallengeLeve = new List<List<int>>();
    private Dictionary<int, BigGridData> m_bigGrids = new Dictionary<int, BigGridData>();
    #endregion

    public CapsConfig()
    {
        Instance = this;
        CustomConfig.Init(new ConfigOperator("CustomConfig"));
        CustomConfig.InitBuildConfig(new ConfigOperator("BuildConfig"));
        LoadChallengeLevels();
    }

    /// <summary>
    /// Reads the table Resources/Config/name (or its downloaded copy): each row, split on tabs and
    /// spaces, goes to onRow; each comment line ("//...", whole) to onComment.
    /// </summary>
    public static void LoadConfigFile(string name, Action<string[]> onRow, Action<string> onComment = null)
    {
        ReadTable(ResourceManager.Singleton.LoadTextFile(name), onRow, onComment);
    }

    private static void ReadTable(string text, Action<string[]> onRow, Action<string> onComment)
    {
        foreach (string line in text.Split('\n'))
        {
            string row = line.TrimEnd('\r');
            if (row.Trim().Length == 0)
                continue;
            if (row.TrimStart().StartsWith("//"))
            {
                if (onComment != null)
                    onComment(row);
                continue;
            }
            onRow(row.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

    public static GameRewards TranslateStrToRewards(string str)
    {
        GameRewards rewards = new GameRewards();
        foreach (string entry in str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = entry.Split(':');
            GameRewards.RewardValue reward = new GameRewards.RewardValue();
            switch (parts[0])
            {
                case "Gold":
                    reward.Type = GameRewardType.Gold;
                    break;
                case "PetPoint":
                    reward.Type = GameRewardType.PetPoint;
                    break;
                case "Gift":
                    reward.Type = GameRewardType.Gift;
                    break;
                default:
                    reward.Type = GameRewardType.Item;
                    reward.ItemId = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), parts[0]);
                    break;
            }
            reward.Value = int.Parse(parts[1]);
            if (parts.Length > 2)
                reward.TimeLimit = int.Parse(parts[2]);
            rewards.Items.Add(reward);
        }
        return rewards;
    }

    public static int[] ParseStringToIntArray(string str)
    {
        return str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
    }

    /// <summary>Version number as shown: 847 gives "8.4.7", 833935 gives "8.3.3935".</summary>
    public static string GetVersionString(int version)
    {
        string digits = version.ToString();
        if (digits.Length <= 3)
            return string.Join(".", digits.ToCharArray());
        string head = digits.Substring(0, digits.Length - 4);
        string build = digits.Substring(digits.Length - 4);
        if (head.Length == 0)
            return build;
        return head.Substring(0, 1) + "." + (head.Length > 1 ? int.Parse(head.Substring(1)) : 0) + "." + build;
    }

    public static int GetItemPrice(PurchasedItem item)
    {
        return GameItems[(int)item].Price;
    }

    public static HardStage GetHardStage(int stageNum)
    {
        return HardStages.FirstOrDefault(p => p.StageNum == stageNum);
    }

    /// <summary>True when the stage is the last one before a star gate.</summary>
    public static bool IsNextToBlocker(int stageNum)
    {
        return Blockers.Exists(p => p.Stage == stageNum);
    }

    public BigGridData GetBigGridData(int id)
    {
        return m_bigGrids[id];
    }

    /// <summary>GameItem: Item Price UnLockNum UnLockStage IsStore StoreOrder BagOrder UseInBag TimeLimit.</summary>
    public void LoadItems()
    {
        GameItem[] items = new GameItem[(int)PurchasedItem.None];
        for (int i = 0; i < items.Length; i++)
            items[i] = new GameItem { Item = (PurchasedItem)i };
        LoadConfigFile("GameItem", values =>
        {
            PurchasedItem item = (PurchasedItem)Enum.Parse(typeof(PurchasedItem), values[0]);
            items[(int)item] = new GameItem
            {
                Item = item,
                Price = values[1].ToInt(),
                UnLockNum = values[2].ToInt(),
                UnLockStage = values[3].ToInt(),
                IsStore = values[4] == "1",
                StoreOrder = values[5].ToInt(),
                BagOrder = values[6].ToInt(),
                UseInBag = values[7] == "1",
                TimeLimit = values[8].ToInt()
            };
        });
        GameItems = items.ToList();
    }

    /// <summary>
    /// GiftBag: Id Name type PayType PayIndex PayPrice Price BuyCount Order IsOpen ShowInStore ImgBg
    /// Rewards. The text of the table can be handed in; null reads the shipped one.
    /// </summary>
    public void LoadOldGiftBag(string text)
    {
        List<GiftBag> bags = new List<GiftBag>();
        Action<string[]> readRow = values => bags.Add(new GiftBag
        {
            Id = values[0].ToInt(),
            Name = values[1],
            type = values[2].ToInt(),
            PayType = values[3].ToInt(),
            PayIndex = values[4].ToInt(),
            PayPrice = values[5].ToSingle(),
            Price = values[6].ToSingle(),
            BuyCount = values[7].ToInt(),
            Order = values[8].ToInt(),
            IsOpen = values[9] == "1",
            ShowInStore = values[10] == "1",
            ImgBg = values[11],
            Rewards = TranslateStrToRewards(values[12])
        });
        ReadTable(text ?? ResourceManager.Singleton.LoadTextFile("GiftBag"), readRow, null);
        GiftBags = bags;
    }

    /// <summary>HardScore: name (HardScores) val valWhenRepeat repeatAble.</summary>
    public void LoadHardScores()
    {
        HardScoresMap = new Dictionary<HardScores, PayScoreItem>();
        LoadConfigFile("HardScore", values =>
            HardScoresMap[(HardScores)Enum.Parse(typeof(HardScores), values[0])] = ReadScoreItem(values));
    }

    /// <summary>PayScore: name (PayScores) val valWhenRepeat repeatAble.</summary>
    public void LoadPayScores()
    {
        PayScoresMap = new Dictionary<PayScores, PayScoreItem>();
        LoadConfigFile("PayScore", values =>
            PayScoresMap[(PayScores)Enum.Parse(typeof(PayScores), values[0])] = ReadScoreItem(values));
    }

    /// <summary>HardLevel: StageNum Rewards, one row per hard stage.</summary>
    public void LoadHardLevel()
    {
        HardStages = new List<HardStage>();
        LoadConfigFile("HardLevel", values =>
            HardStages.Add(new HardStage { StageNum = values[0].ToInt(), Rewards = TranslateStrToRewards(values[1]) }));
    }

    /// <summary>GameDifficulty: StartLevel EndLevel FaileCount DropAmplification; the first match applies.</summary>
    public void LoadGameDifficultys()
    {
        GameDifficultys = new List<GameDifficulty>();
        LoadConfigFile("GameDifficulty", values => GameDifficultys.Add(new GameDifficulty
        {
            StartLevel = values[0].ToInt(),
            EndLevel = values[1].ToInt(),
            FaileCount = values[2].ToInt(),
            DropAmplification = values[3].ToInt()
        }));
    }

    /// <summary>LevelMap: stage fileName stepChange (the level file a stage plays and its step change).</summary>
    public void LoadLevelMap()
    {
        LevelMap = new Dictionary<int, LevelMapItem>();
        LoadConfigFile("LevelMap", values =>
            LevelMap[values[0].ToInt()] = new LevelMapItem { fileName = values[1], stepChange = values[2].ToInt() });
    }

    /// <summary>No code reads a failed-time table, so this loading step has nothing to fill.</summary>
    public void LoadFailedTime()
    {
    }

    /// <summary>
    /// BigGrid: ID Strenth SpriteName SpriteSize SpriteOffset GenObj GenType EditImg Positions, sizes
    /// and offsets "x,y", Positions the covered cells "x,y|x,y|..." relative to the anchor cell.
    /// </summary>
    public void LoadBigGridsData()
    {
        m_bigGrids = new Dictionary<int, BigGridData>();
        LoadConfigFile("BigGrid", values =>
        {
            BigGridData grid = new BigGridData
            {
                ID = values[0].ToInt(),
                Strenth = values[1].ToInt(),
                SpriteName = values[2],
                SpriteSize = ParsePosition(values[3]),
                SpriteOffset = ParsePosition(values[4]),
                GenObj = values[5].ToInt(),
                GenType = values[6].ToInt(),
                EditImg = values[7],
                PositionArray = values[8].Split('|').Select(ParsePosition).ToArray()
            };
            m_bigGrids[grid.ID] = grid;
        });
    }

    /// <summary>Blocker: MapIndex Stage UnLockUser UnLockStar, in stage order.</summary>
    public void LoadBlockerDatas()
    {
        Blockers = new List<BlockerData>();
        MapBlockers = new List<List<BlockerData>>();
        for (int i = 0; i < MapAreaEndStageArray.Length; i++)
            MapBlockers.Add(new List<BlockerData>());
        LoadConfigFile("Blocker", values =>
        {
            BlockerData blocker = new BlockerData
            {
                MapIndex = values[0].ToInt(),
                Stage = values[1].ToInt(),
                UnLockUser = values[2].ToInt(),
                UnLockStar = values[3].ToInt()
            };
            Blockers.Add(blocker);
            MapBlockers[blocker.MapIndex].Add(blocker);
        });
    }

    /// <summary>
    /// Piggy: tier (PiggyType) openLevel minOpenCoin maxCoin stars price timeLimit(days)
    /// unFullReward fullReward, the rewards as item entries of a reward string.
    /// </summary>
    public void LoadPiggyConfig()
    {
        PiggyConfigMap = new Dictionary<PiggyType, PiggyData>();
        LoadConfigFile("Piggy", values =>
        {
            PiggyType type = (PiggyType)Enum.Parse(typeof(PiggyType), values[0]);
            PiggyConfigMap[type] = new PiggyData
            {
                id = (int)type,
                openLevel = values[1].ToInt(),
                minOpenCoin = values[2].ToInt(),
                maxCoin = values[3].ToInt(),
                stars = values[4].ToInt(),
                price = values[5].ToSingle(),
                timeLimit = values[6].ToInt(),
                unFullReward = TranslateStrToRewards(values[7]).Items.ToDictionary(p => p.ItemId, p => p.Value),
                fullReward = TranslateStrToRewards(values[8]).Items.ToDictionary(p => p.ItemId, p => p.Value)
            };
        });
    }

    /// <summary>ChallengeLevel: one row per challenge step, the stage ids to draw from "a,b,c,...".</summary>
    private void LoadChallengeLevels()
    {
        ChallengeLeve = new List<List<int>>();
        LoadConfigFile("ChallengeLevel", values => ChallengeLeve.Add(ParseStringToIntArray(values[0]).ToList()));
    }

    private static PayScoreItem ReadScoreItem(string[] values)
    {
        return new PayScoreItem { val = values[1].ToSingle(), valWhenRepeat = values[2].ToSingle(), repeatAble = values[3] == "1" };
    }

    private static Position ParsePosition(string str)
    {
        string[] xy = str.Split(',');
        return new Position(xy[0].ToInt(), xy[1].ToInt());
    }
}
