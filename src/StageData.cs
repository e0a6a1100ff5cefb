using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// A level: its definition, read from a level file under Resources/Stages, and (as GameArea.PlayingStageData)
// the run-time grid flags and counters of the stage being played.
//
// Level file (JSON): "Grid" lists the rows from the top, each a string of BlockCountX GridFlag sums;
// cells are keyed by Position.ToInt (y * 10 + x); "Portals" lists portals (flag <= 1) and conveyor
// steps (flag > 1). Every other key is the StageData field of that name, enums by name or number.
public class StageData
{
    private const string StagePath = "Stages/";

    public int LoadedStageNum;
    public int StepLimit;
    public int ColorCount = 5;
    public int Seed;
    public int UseColorArray;
    public int DisableFTUE;
    public int MinBeeCount;
    public int TimeBombCountDown;
    public int RandItemID;
    public int[] StarScore = new int[3];
    public TBlockColor[] CollectColors = new TBlockColor[4];
    public int[] CollectCount = new int[4];
    public TSpecialBlock[] CollectSpecial = new TSpecialBlock[4];
    public int[] RandBoxConfig;

    public long[,] GridData = new long[GameLogic.BlockCountX, GameLogic.BlockCountY];
    public Dictionary<int, int> ColorArray = new Dictionary<int, int>();
    public Dictionary<int, int> SpecialBlock = new Dictionary<int, int>();
    public Dictionary<int, int> SpecialBlockNum = new Dictionary<int, int>();
    public List<int>[] ExtendBirths = new List<int>[100];
    public Dictionary<TSpecialBlock, SpecialEditorDropConfig> SpecialDrops = new Dictionary<TSpecialBlock, SpecialEditorDropConfig>();
    public Dictionary<TSpecialBlock, AreaGenConfig> SpecialAreaGenTypes = new Dictionary<TSpecialBlock, AreaGenConfig>();
    public Dictionary<int, List<TDirection>> Ropes = new Dictionary<int, List<TDirection>>();
    public Dictionary<int, Portal> PortalToMap = new Dictionary<int, Portal>();
    public Dictionary<int, Portal> PortalFromMap = new Dictionary<int, Portal>();
    public Dictionary<int, Portal> TransporterToMap = new Dictionary<int, Portal>();
    public Dictionary<int, Portal> TransporterFromMap = new Dictionary<int, Portal>();
    public Dictionary<int, int> JetBottles = new Dictionary<int, int>();
    public Dictionary<int, int> TreasureBoxes = new Dictionary<int, int>();
    public Dictionary<int, int> FishBirths = new Dictionary<int, int>();
    public Dictionary<int, int[]> RoundDoors = new Dictionary<int, int[]>();
    public Dictionary<int, int[]> DoorsData = new Dictionary<int, int[]>();
    public Dictionary<int, int> BigGridsMap = new Dictionary<int, int>();
    public Dictionary<int, List<int>> Flowers = new Dictionary<int, List<int>>();

    public int JellyCount;
    public int StoneCount;
    public int SelfGrowBlockCount;
    public int Nut1Count;
    public int Nut2Count;

    private const GridFlag NotDropAbleFlags = GridFlag.Stone | GridFlag.Stone2 | GridFlag.Stone3 | GridFlag.Stone4 | GridFlag.Stone5
        | GridFlag.Stone6 | GridFlag.Chocolate | GridFlag.ChocolateMachine | GridFlag.BigBlock | GridFlag.Flower | GridFlag.JetBottle;

    public static StageData CreateStageData()
    {
        return new StageData();
    }

    public void LoadCurrentStage()
    {
        LoadStageData(GlobalVars.CurStageNum, GlobalVars.StageMode == EditStageLoadMode.TestB);
    }

    public void LoadStageData(int stageNum, bool testB)
    {
        TextAsset stageAsset = null;
        if (testB)
        {
            stageAsset = Resources.Load(StagePath + "TestB/Stage" + stageNum) as TextAsset;
        }
        if (stageAsset == null)
        {
            stageAsset = Resources.Load(StagePath + "Stage" + stageNum) as TextAsset;
        }
        Load(stageAsset, "Stage" + stageNum);
        LoadedStageNum = stageNum;
    }

    public void LoadCurrentRiddleStage()
    {
        string name = "Riddle" + RiddleManager.Singleton.GetCurrentRiddleId();
        Load(Resources.Load(StagePath + name) as TextAsset, name);
    }

    public void LoadCurrentFestivalStage()
    {
        FestivalManager festival = FestivalManager.Instance;
        string name = "Festival" + festival.CurrentActivity.GetActivityStage(festival.GetCurrentStageId() - 1);
        Load(Resources.Load(StagePath + name) as TextAsset, name);
    }

    private void Load(TextAsset stageAsset, string name)
    {
        if (stageAsset == null)
        {
            Debug.LogError("Stage file not found: " + name);
            return;
        }
        JObject level = JObject.Parse(stageAsset.text);
        JToken rows;
        if (level.TryGetValue("Grid", out rows))
        {
            level.Remove("Grid");
            for (int y = 0; y < GameLogic.BlockCountY && y < ((JArray)rows).Count; y++)
            {
                string[] cells = rows[y].ToString().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int x = 0; x < GameLogic.BlockCountX && x < cells.Length; x++)
                {
                    GridData[x, y] = long.Parse(cells[x]);
                }
            }
        }
        JToken portals;
        if (level.TryGetValue("Portals", out portals))
        {
            level.Remove("Portals");
            foreach (Portal portal in portals.ToObject<List<Portal>>())
            {
                if (portal.flag <= 1)
                {
                    PortalToMap[portal.to.ToInt()] = portal;
                    PortalFromMap[portal.from.ToInt()] = portal;
                }
                else
                {
                    TransporterToMap[portal.to.ToInt()] = portal;
                    TransporterFromMap[portal.from.ToInt()] = portal;
                }
            }
        }
        JToken births;
        if (level.TryGetValue("ExtendBirths", out births))
        {
            level.Remove("ExtendBirths");
            foreach (JProperty birth in births.Children<JProperty>())
            {
                ExtendBirths[int.Parse(birth.Name)] = birth.Value.ToObject<List<int>>();
            }
        }
        JsonConvert.PopulateObject(level.ToString(), this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        CalcStoneCount();
        CalcChocoCount();
        RefreshJellyCount();
    }

    public void CopyStageData(StageData data, bool copyCollect)
    {
        LoadedStageNum = data.LoadedStageNum;
        StepLimit = data.StepLimit;
        ColorCount = data.ColorCount;
        Seed = data.Seed;
        UseColorArray = data.UseColorArray;
        DisableFTUE = data.DisableFTUE;
        MinBeeCount = data.MinBeeCount;
        TimeBombCountDown = data.TimeBombCountDown;
        RandItemID = data.RandItemID;
        StarScore = (int[])data.StarScore.Clone();
        CollectColors = (TBlockColor[])data.CollectColors.Clone();
        CollectSpecial = (TSpecialBlock[])data.CollectSpecial.Clone();
        if (copyCollect)
        {
            CollectCount = (int[])data.CollectCount.Clone();
        }
        RandBoxConfig = data.RandBoxConfig == null ? null : (int[])data.RandBoxConfig.Clone();
        GridData = (long[,])data.GridData.Clone();
        ColorArray = new Dictionary<int, int>(data.ColorArray);
        SpecialBlock = new Dictionary<int, int>(data.SpecialBlock);
        SpecialBlockNum = new Dictionary<int, int>(data.SpecialBlockNum);
        ExtendBirths = new List<int>[data.ExtendBirths.Length];
        for (int i = 0; i < ExtendBirths.Length; i++)
        {
            ExtendBirths[i] = data.ExtendBirths[i] == null ? null : new List<int>(data.ExtendBirths[i]);
        }
        SpecialDrops = new Dictionary<TSpecialBlock, SpecialEditorDropConfig>(data.SpecialDrops);
        SpecialAreaGenTypes = new Dictionary<TSpecialBlock, AreaGenConfig>(data.SpecialAreaGenTypes);
        Ropes = new Dictionary<int, List<TDirection>>();
        foreach (var rope in data.Ropes)
        {
            Ropes.Add(rope.Key, new List<TDirection>(rope.Value));
        }
        CopyPortals(data.PortalToMap, data.PortalFromMap, PortalToMap = new Dictionary<int, Portal>(), PortalFromMap = new Dictionary<int, Portal>());
        CopyPortals(data.TransporterToMap, data.TransporterFromMap, TransporterToMap = new Dictionary<int, Portal>(), TransporterFromMap = new Dictionary<int, Portal>());
        JetBottles = data.JetBottles == null ? null : new Dictionary<int, int>(data.JetBottles);
        TreasureBoxes = data.TreasureBoxes == null ? null : new Dictionary<int, int>(data.TreasureBoxes);
        FishBirths = data.FishBirths == null ? null : new Dictionary<int, int>(data.FishBirths);
        RoundDoors = data.RoundDoors == null ? null : new Dictionary<int, int[]>(data.RoundDoors);
        DoorsData = data.DoorsData == null ? null : new Dictionary<int, int[]>(data.DoorsData);
        BigGridsMap = new Dictionary<int, int>(data.BigGridsMap);
        Flowers = new Dictionary<int, List<int>>();
        foreach (var flower in data.Flowers)
        {
            Flowers.Add(flower.Key, new List<int>(flower.Value));
        }
        JellyCount = data.JellyCount;
        StoneCount = data.StoneCount;
        SelfGrowBlockCount = data.SelfGrowBlockCount;
        Nut1Count = data.Nut1Count;
        Nut2Count = data.Nut2Count;
    }

    private static void CopyPortals(Dictionary<int, Portal> toMap, Dictionary<int, Portal> fromMap, Dictionary<int, Portal> newToMap, Dictionary<int, Portal> newFromMap)
    {
        foreach (var pair in toMap)
        {
            Portal portal = new Portal { from = pair.Value.from, to = pair.Value.to, flag = pair.Value.flag };
            newToMap.Add(pair.Key, portal);
            if (fromMap.ContainsKey(portal.from.ToInt()))
            {
                newFromMap[portal.from.ToInt()] = portal;
            }
        }
    }

    public bool CheckFlag(int x, int y, GridFlag flag)
    {
        return (GridData[x, y] & (long)flag) != 0;
    }

    public void AddFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] |= (long)flag;
    }

    public void ClearFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] &= ~(long)flag;
    }

    // Whether blocks can stand in (and fall into) the cell: a cell without a solid grid element.
    public bool CheckDropAble(int x, int y)
    {
        if (x < 0 || y < 0 || x >= GameLogic.BlockCountX || y >= GameLogic.BlockCountY || GridData[x, y] == 0)
        {
            return false;
        }
        return !CheckFlag(x, y, NotDropAbleFlags);
    }

    // Whether new blocks (special: new blocks of that kind) are born in the cell.
    public bool CheckBirth(int x, int y, TSpecialBlock special)
    {
        List<int> births = ExtendBirths[Position.ToInt(x, y)];
        bool birth = births != null;
        for (int i = 0; i < GameUitil.OldStageBirthFlag.Length && !birth; i++)
        {
            birth = CheckFlag(x, y, GameUitil.OldStageBirthFlag[i]);
        }
        if (!birth || special == TSpecialBlock.Normal)
        {
            return birth;
        }
        if (births != null)
        {
            return births.Contains((int)special);
        }
        GridFlag flag = GetBirthFlag(special);
        return flag == GridFlag.NoFlag || CheckFlag(x, y, flag);
    }

    private static GridFlag GetBirthFlag(TSpecialBlock special)
    {
        switch (special)
        {
            case TSpecialBlock.Nut:
                return GridFlag.FruitBirth;
            case TSpecialBlock.WenXiang:
                return GridFlag.WenXiangBirth;
            case TSpecialBlock.TimeBomb:
                return GridFlag.TimeBomberBirth;
            case TSpecialBlock.Virus:
                return GridFlag.VirusBirth;
            case TSpecialBlock.SuperVirus:
                return GridFlag.SuperVirusBirth;
            case TSpecialBlock.FissionVirus:
                return GridFlag.FissionVirusBirth;
            case TSpecialBlock.RandomBox:
                return GridFlag.RandomBoxBirth;
            case TSpecialBlock.Bee:
                return GridFlag.MilkBirth;
        }
        return GridFlag.NoFlag;
    }

    public SpecialEditorDropConfig GetSpecialDrop(TSpecialBlock special)
    {
        SpecialEditorDropConfig config;
        SpecialDrops.TryGetValue(special, out config);
        return config;
    }

    public bool IsNutStage()
    {
        return Array.IndexOf(CollectColors, TBlockColor.Nut1) >= 0 || Array.IndexOf(CollectColors, TBlockColor.Nut2) >= 0;
    }

    public int GetJellyCount()
    {
        return CountCells(GridFlag.Jelly) + CountCells(GridFlag.JellyDouble);
    }

    public void RefreshJellyCount()
    {
        JellyCount = GetJellyCount();
    }

    public int CalcStoneCount()
    {
        StoneCount = CountCells(GridFlag.Stone | GridFlag.Stone2 | GridFlag.Stone3 | GridFlag.Stone4 | GridFlag.Stone5 | GridFlag.Stone6);
        return StoneCount;
    }

    public int CalcChocoCount()
    {
        SelfGrowBlockCount = CountCells(GridFlag.Chocolate);
        return SelfGrowBlockCount;
    }

    public int CalcChocolateMachineCount()
    {
        return CountCells(GridFlag.ChocolateMachine);
    }

    private int CountCells(GridFlag flag)
    {
        int count = 0;
        for (int x = 0; x < GameLogic.BlockCountX; x++)
        {
            for (int y = 0; y < GameLogic.BlockCountY; y++)
            {
                if (CheckFlag(x, y, flag))
                {
                    count++;
                }
            }
        }
        return count;
    }
}
