using System.Collections.Generic;
using UnityEngine;

// The board's state (blocks, grid cells, counters, step flags) and the steps the other GameArea parts call:
// making blocks, dropping them down (straight, through portals, diagonally), and refilling from birth cells.
public partial class GameArea
{
    public BlockAreaType type = BlockAreaType.EType_Normal;
    public StageData PlayingStageData = StageData.CreateStageData();
    public GameRuntimeStatistics RuntimeStatistics = new GameRuntimeStatistics();
    public MyRandom m_gameSeed = new MyRandom();

    public LogicBlock[,] m_blocks;
    public GridCellData[,] m_gridDatas = new GridCellData[GameLogic.BlockCountX, GameLogic.BlockCountY];

    public float CurTime;
    public int EatingBlockCount;
    public int DropingBlockCount;
    public bool Dropping;
    public bool StopDropping;

    public Position[] eatBlockPos = new Position[20];
    public Position[] allEatBlockPos = new Position[20];
    public int m_curEatingID;

    public bool m_isExchangeMatch;
    public bool m_stepChange;
    public bool m_needProcessDropDownEnd;
    public bool m_needCheckStageFinished;
    public bool m_needAutoPortalMove;
    public bool m_needVirusInfect;
    public bool m_needVirusFission;
    public bool m_needSuperVirusRecovery;
    public bool m_needJetingBlock;
    public bool m_needGrowChocolate;
    public bool m_timeBombIsBombed;
    public bool m_isEatingBigBlock;
    public bool m_hasAutoPortal;
    public bool flamesRising;

    public bool m_bDropFromLeft;
    public bool m_bSlopeLocked;
    public int[] m_slopeDropLock = new int[GameLogic.BlockCountX];

    public int m_chocolateMachineGrownLeftStep;
    public Position m_chocolateGrowPos = Position.UnAvailablePos;
    public Position m_chocolateMachinePos = Position.UnAvailablePos;

    public float AutoMoveDuration = 0.4f;
    public float m_autoMoveStartTime;
    public List<AutoMoveBlock> m_autoMoveList = new List<AutoMoveBlock>();

    public SpecialCounter[] m_specialDropCounter = new SpecialCounter[(int)TSpecialBlock.Flame + 1];
    private Dictionary<TBlockColor, GameCounter> m_gameCounters = new Dictionary<TBlockColor, GameCounter>();

    public LinkedList<LogicBlock> m_capBlockFreeList = new LinkedList<LogicBlock>();
    public List<Position> m_idleStateCheckList = new List<Position>();
    private HashSet<DelayProceedGrid> m_delayProcessGridSet = new HashSet<DelayProceedGrid>();
    private List<DelayProceedGrid> m_delayProceedClears = new List<DelayProceedGrid>();
    private List<Position> m_flyBombTargetExceptList = new List<Position>();

    public Dictionary<int, PurchasedItem> m_genItems = new Dictionary<int, PurchasedItem>();
    public Dictionary<int, List<DelyGen>> m_genAreaBlocks = new Dictionary<int, List<DelyGen>>();
    public Dictionary<int, List<DelyGen>> m_genAreaGrid = new Dictionary<int, List<DelyGen>>();
    public Dictionary<Position, Position> m_virusFissions = new Dictionary<Position, Position>();
    public Dictionary<int, int> m_virusInfects = new Dictionary<int, int>();
    public List<int> m_superVirusInfectToList = new List<int>();
    public List<int> m_normalVirusInfectToList = new List<int>();
    public Dictionary<Position, int> m_bottleHitMap = new Dictionary<Position, int>();
    public Dictionary<Position, List<Position>> m_jetMap = new Dictionary<Position, List<Position>>();
    public List<Position> arriveFlames = new List<Position>();
    public List<List<Position>> flamesPaths = new List<List<Position>>();

    public GameArea()
    {
        m_blocks = new LogicBlock[GameLogic.BlockCountX, GameLogic.BlockCountY];
        ClearLogic();
    }

    public SpecialCounter GetSpecialCounter(TSpecialBlock special)
    {
        int index = (int)special;
        if (m_specialDropCounter[index] == null)
        {
            m_specialDropCounter[index] = new SpecialCounter(special, this);
        }
        return m_specialDropCounter[index];
    }

    public GameCounter GetGameCounter(TBlockColor color)
    {
        GameCounter counter;
        if (!m_gameCounters.TryGetValue(color, out counter))
        {
            counter = new GameCounter();
            m_gameCounters.Add(color, counter);
        }
        return counter;
    }

    public bool HitFlower(Position pos)
    {
        return HitFlower(pos, TBlockColor.None);
    }

    private void BombExplode(Position position, int eatRange, int impactRange, float delay)
    {
        BombExplode(position, eatRange, impactRange, delay, false);
    }

    public void EatALLDirLine(Position startPos, bool extraEat, float startDelay, float intervalTime)
    {
        EatALLDirLine(startPos, extraEat, startDelay, intervalTime, -1);
    }

    public bool HasRopes(int x, int y, TDirection dir)
    {
        List<TDirection> ropes;
        return PlayingStageData.Ropes.TryGetValue(Position.ToInt(x, y), out ropes) && ropes.Contains(dir);
    }

    // Whether ropes stop a block sliding from p (one row up, one column aside) to p2: both ways around the corner are cut.
    public bool RopeStopIndirect(Position p, Position p2, TDirection dir)
    {
        if (PlayingStageData.Ropes.Count == 0)
        {
            return false;
        }
        TDirection side = p2.x < p.x ? TDirection.EDir_Left : TDirection.EDir_Right;
        bool sideFirst = HasRopes(p.x, p.y, side) || HasRopes(p2.x, p.y, TDirection.EDir_Down);
        bool downFirst = HasRopes(p.x, p.y, TDirection.EDir_Down) || HasRopes(p.x, p2.y, side);
        return sideFirst && downFirst;
    }

    public void RefreshGridData(int x, int y)
    {
        int count = 0;
        for (int i = 0; i < GameUitil.IndirectionEatGridFlag.Length; i++)
        {
            if (PlayingStageData.CheckFlag(x, y, GameUitil.IndirectionEatGridFlag[i]))
            {
                count++;
            }
        }
        m_gridDatas[x, y].IndirectionEatCount = count;
    }

    // Counts the blocks of each colour and the grid elements left on the board (GameCounter.currentCount).
    public void CalcPowerDownAndGridElements()
    {
        for (TBlockColor color = TBlockColor.Purple; color <= TBlockColor.NotInUse; color++)
        {
            GetGameCounter(color).currentCount = 0;
        }
        TBlockColor jellyColor = GetJellyCollectColor();
        TBlockColor[] elements = { jellyColor, TBlockColor.Stone, TBlockColor.SelfGrowBlock, TBlockColor.Flower, TBlockColor.BigGrid1, TBlockColor.BigGrid2, TBlockColor.BigGrid3 };
        for (int i = 0; i < elements.Length; i++)
        {
            GetGameCounter(elements[i]).currentCount = 0;
        }
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                if (m_blocks[x, y] != null && m_blocks[x, y].special == TSpecialBlock.Normal && m_blocks[x, y].color != TBlockColor.None)
                {
                    GetGameCounter(m_blocks[x, y].color).currentCount++;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.Jelly))
                {
                    GetGameCounter(jellyColor).currentCount++;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.JellyDouble))
                {
                    GetGameCounter(jellyColor).currentCount += 2;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone | GridFlag.Stone2 | GridFlag.Stone3 | GridFlag.Stone4 | GridFlag.Stone5 | GridFlag.Stone6))
                {
                    GetGameCounter(TBlockColor.Stone).currentCount++;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.Chocolate))
                {
                    GetGameCounter(TBlockColor.SelfGrowBlock).currentCount++;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.Flower))
                {
                    GetGameCounter(TBlockColor.Flower).currentCount++;
                }
            }
        }
        foreach (int id in PlayingStageData.BigGridsMap.Values)
        {
            GetGameCounter((TBlockColor)(13 + id)).currentCount++;
        }
    }

    // The counter that HitJelly takes jelly from.
    private TBlockColor GetJellyCollectColor()
    {
        if (System.Array.IndexOf(PlayingStageData.CollectColors, TBlockColor.Syrup) >= 0)
        {
            return TBlockColor.Syrup;
        }
        if (System.Array.IndexOf(PlayingStageData.CollectColors, TBlockColor.Bee) >= 0)
        {
            return TBlockColor.Bee;
        }
        return TBlockColor.Jelly;
    }

    // How much a fly bomb landing on the cell helps the stage targets (0: not at all).
    private int GetFlyBomScore(int x, int y)
    {
        int score = 0;
        LogicBlock block = m_blocks[x, y];
        if (block != null && block.CollectIndex > -1 && PlayingStageData.CollectCount[block.CollectIndex] < GlobalVars.CurStageData.CollectCount[block.CollectIndex])
        {
            score += 2;
        }
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
        {
            score += 1;
        }
        for (int i = 0; i < GameUitil.IndirectionEatGridFlag.Length; i++)
        {
            GridFlag flag = GameUitil.IndirectionEatGridFlag[i];
            if (PlayingStageData.CheckFlag(x, y, flag))
            {
                TBlockColor color = GameUitil.GetColorByGridFlag(flag, Position.ToInt(x, y));
                if (flag == GridFlag.Jelly || flag == GridFlag.JellyDouble)
                {
                    color = GetJellyCollectColor();
                }
                score += GameLogic.Singleton.FindUnFinishedColorCollectIndex(color) > -1 ? 3 : 1;
            }
        }
        return score;
    }

    // Makes a block at (x, y) when the stage starts: a random colour that makes no line (false: none is left).
    public bool CreateBlock(int x, int y)
    {
        LogicBlock block = NewBlock(x, y);
        m_blocks[x, y] = block;
        if (IsNutBirth(x, y) && GenSpecial(block, TSpecialBlock.Nut))
        {
            return FinishNewBlock(block, x, y);
        }
        List<TBlockColor> colors = new List<TBlockColor>();
        for (int i = 1; i <= PlayingStageData.ColorCount; i++)
        {
            colors.Add((TBlockColor)i);
        }
        block.color = colors[m_gameSeed.Next(0, colors.Count)];
        Position pos = new Position(x, y);
        while (IsHaveLine(pos))
        {
            colors.Remove(block.color);
            if (colors.Count == 0)
            {
                MakeBlockFree(x, y);
                return false;
            }
            block.color = colors[m_gameSeed.Next(0, colors.Count)];
        }
        return FinishNewBlock(block, x, y);
    }

    private LogicBlock NewBlock(int x, int y)
    {
        LogicBlock block = GetFreeCapBlock() ?? CreateBlock();
        block.m_myArea = this;
        block.x = x;
        block.y = y;
        block.EatDuration = CapsConfig.Instance.EatTime;
        return block;
    }

    private bool FinishNewBlock(LogicBlock block, int x, int y)
    {
        block.InitLockState(PlayingStageData.GridData[x, y]);
        block.RefreshBlockSprite();
        block.SetTransPos(new Vector3(GameLogic.GetXPos(x), -GameLogic.GetYPos(x, y)));
        return true;
    }

    private bool IsNutBirth(int x, int y)
    {
        if (!PlayingStageData.IsNutStage())
        {
            return false;
        }
        return PlayingStageData.LoadedStageNum > 200 ? PlayingStageData.CheckBirth(x, y, TSpecialBlock.Nut) : PlayingStageData.CheckBirth(x, y, TSpecialBlock.Normal);
    }

    // Turns a new block into the given special when its drop configuration lets one be made now.
    private bool GenSpecial(LogicBlock block, TSpecialBlock special)
    {
        SpecialCounter counter = GetSpecialCounter(special);
        if (!counter.Gen())
        {
            return false;
        }
        counter.genLastTime = true;
        counter.currentCount++;
        counter.dropDownCount++;
        block.special = special;
        block.saveSpecial = TSpecialBlock.Normal;
        block.saveColor = GetRandomColor();
        block.color = counter.config.hasColor ? block.saveColor : TBlockColor.None;
        block.IndirectionEat = counter.config.needIndirectionEat;
        block.specialHitCount = counter.config.hitCount;
        if (special == TSpecialBlock.Nut)
        {
            block.nutIndex = counter.nutIndex;
        }
        else if (special == TSpecialBlock.TimeBomb)
        {
            block.TimeBombCountDown = GlobalVars.CurStageData.TimeBombCountDown == 0 ? 10 : GlobalVars.CurStageData.TimeBombCountDown;
        }
        return true;
    }

    // Moves blocks down into every empty cell they can reach and makes new ones at birth cells. True when anything moved.
    public bool DropDown()
    {
        if (StopDropping)
        {
            return false;
        }
        bool moved = false;
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            int newBlocks = 0;
            for (int y = GameLogic.BlockYEnd; y >= GameLogic.BlockYStart; y--)
            {
                if (CheckPosCanDropDown(x, y) && FillFromAbove(x, y, ref newBlocks))
                {
                    moved = true;
                }
            }
        }
        m_bDropFromLeft = !m_bDropFromLeft;
        for (int y = GameLogic.BlockYEnd - 1; y >= GameLogic.BlockYStart; y--)
        {
            for (int i = 0; i <= GameLogic.BlockXEnd - GameLogic.BlockXStart; i++)
            {
                int x = m_bDropFromLeft ? GameLogic.BlockXStart + i : GameLogic.BlockXEnd - i;
                if (SlideDown(x, y))
                {
                    moved = true;
                }
            }
        }
        if (moved)
        {
            Dropping = true;
        }
        return moved;
    }

    // Fills the empty cell (x, y) with the nearest block above it in its column (or out of a portal); when none can
    // come, a birth cell passed on the way makes a new one (newBlocks: how many the column has made in this pass).
    private bool FillFromAbove(int x, int y, ref int newBlocks)
    {
        int birthY = -1;
        for (int cy = y; cy >= GameLogic.BlockYStart; cy--)
        {
            if (PlayingStageData.CheckFlag(x, cy, GridFlag.PortalEnd))
            {
                Portal portal;
                if (PlayingStageData.PortalToMap.TryGetValue(Position.ToInt(x, cy), out portal) && IsFallAble(m_blocks[portal.from.x, portal.from.y]))
                {
                    LogicBlock block = m_blocks[portal.from.x, portal.from.y];
                    MoveBlock(portal.from, new Position(x, y), new Position(x, cy - 1));
                    if (IsGameType() && ((GameBlock)block).m_mirrorSprite == null)
                    {
                        ((GameBlock)block).m_mirrorSprite = GameLogic.Singleton.GetMirrorSprite((GameBlock)block);
                    }
                    return true;
                }
                return GenAtBirth(x, y, birthY, ref newBlocks);
            }
            if (PlayingStageData.CheckBirth(x, cy, TSpecialBlock.Normal))
            {
                birthY = cy;
            }
            if (cy == 0 || HasRopes(x, cy, TDirection.EDir_Up) || !PlayingStageData.CheckDropAble(x, cy - 1))
            {
                return GenAtBirth(x, y, birthY, ref newBlocks);
            }
            LogicBlock above = m_blocks[x, cy - 1];
            if (above != null)
            {
                if (IsFallAble(above))
                {
                    MoveBlock(new Position(x, cy - 1), new Position(x, y), new Position(x, cy - 1));
                    return true;
                }
                return GenAtBirth(x, y, birthY, ref newBlocks);
            }
        }
        return GenAtBirth(x, y, birthY, ref newBlocks);
    }

    private bool GenAtBirth(int x, int y, int birthY, ref int newBlocks)
    {
        if (birthY < 0)
        {
            return false;
        }
        GenBlock(x, y, birthY, birthY - 1 - newBlocks);
        newBlocks++;
        return true;
    }

    // Slides a block that cannot fall straight down one cell down-left or down-right, where no column feeds that cell.
    private bool SlideDown(int x, int y)
    {
        LogicBlock block = m_blocks[x, y];
        if (!IsFallAble(block) || CheckPosCanDropDown(x, y + 1))
        {
            return false;
        }
        Position from = new Position(x, y);
        int first = m_bDropFromLeft ? -1 : 1;
        for (int k = 0; k < 2; k++)
        {
            int side = k == 0 ? first : -first;
            Position to = new Position(x + side, y + 1);
            TDirection back = side < 0 ? TDirection.EDir_UpRight : TDirection.EDir_LeftUp;
            if (CheckPosCanDropDown(to.x, to.y, false) && CheckPosCanDropIndirect(to.x, to.y) && !RopeStopIndirect(from, to, back))
            {
                MoveBlock(from, to, from);
                return true;
            }
        }
        return false;
    }

    // A block that has landed (MovingEnd) keeps falling straight to the lowest cell it can reach.
    private void KeepDroping(int x, int y)
    {
        int ty = y;
        while (CheckPosCanDropDown(x, ty + 1))
        {
            ty++;
        }
        if (ty != y)
        {
            MoveBlock(new Position(x, y), new Position(x, ty), new Position(x, y));
        }
    }

    private bool IsFallAble(LogicBlock block)
    {
        return block != null && block.IsDropDownAble();
    }

    // Starts moving the block at from to the cell to; it is drawn coming from visualFrom.
    private void MoveBlock(Position from, Position to, Position visualFrom)
    {
        LogicBlock block = m_blocks[from.x, from.y];
        if (!block.IsDroping())
        {
            DropingBlockCount++;
        }
        m_blocks[from.x, from.y] = null;
        m_blocks[to.x, to.y] = block;
        block.CurState = BlockState.Moving;
        StartMove(block, to, visualFrom);
    }

    // Makes a new block at a birth cell (birthY) that falls from row fromY into (x, y).
    private void GenBlock(int x, int y, int birthY, int fromY)
    {
        LogicBlock block = NewBlock(x, y);
        block.color = GetRandomColor();
        bool special = IsNutBirth(x, birthY) && GenSpecial(block, TSpecialBlock.Nut);
        for (int i = 0; i < GameUitil.SpecialDropPrioritylevel.Length && !special; i++)
        {
            TSpecialBlock sp = GameUitil.SpecialDropPrioritylevel[i];
            special = PlayingStageData.GetSpecialDrop(sp) != null && PlayingStageData.CheckBirth(x, birthY, sp) && GenSpecial(block, sp);
        }
        m_blocks[x, y] = block;
        block.CurState = BlockState.Moving;
        DropingBlockCount++;
        block.RefreshBlockSprite();
        StartMove(block, new Position(x, y), new Position(x, fromY));
        if (IsGameType())
        {
            ((GameBlock)block).m_invisibleBeforeY = birthY;
        }
    }

    private void StartMove(LogicBlock block, Position to, Position visualFrom)
    {
        block.droppingFrom = visualFrom;
        block.DropingStartTime = CurTime;
        block.x_move = (int)((visualFrom.x - to.x) * GameLogic.BLOCKWIDTH);
        block.y_move = (int)((visualFrom.y - to.y) * GameLogic.BLOCKHEIGHT);
    }
}
