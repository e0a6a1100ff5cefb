/*
 * Runs three board effects and the counters that decide when special blocks drop. VirusInfect
 * moves each ready virus onto another block, JetBlock recolours up to three blocks for each empty
 * jet bottle, and GenChocolate spreads chocolate onto one neighbouring cell. Each effect first
 * clears its own m_need… flag, picks targets with m_gameSeed so replays stay repeatable, and then
 * updates DropingBlockCount or grid flags. SpecialCounter decides whether another block of its
 * special type should drop, using step spacing from the stage's drop config and relation
 * thresholds read from GameCounter. Its currentCount and destoryCount setters copy each value into
 * the GameCounter for the matching colour, so the two tallies stay in sync.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class GameArea
{
    #region 病毒传播
    /// <summary>
    /// Returns true when at least one virus moved, and false straight away once the stage is
    /// finished. The first pass collects every cell a super virus may jump to. The second pass
    /// walks the virus blocks in x-then-y order and moves each one at most once.
    /// </summary>
    bool VirusInfect()
    {
        // The flag is cleared before the early return, so a finished stage still consumes the
        // request.
        m_needVirusInfect = false;
        if (GameLogic.Singleton.IsStageFinish())
        {
            return false;
        }
        bool virusInfect = false;
        // m_virusInfects maps the target cell's int to the source virus's int, and the two lists
        // split those targets by super or ordinary virus; all three are rebuilt on each call.
        m_virusInfects.Clear();
        m_superVirusInfectToList.Clear();
        m_normalVirusInfectToList.Clear();


        // Super viruses may land anywhere on the board; they prefer normalBlocksPos and use
        // specialBlocksPos (Bomb, line, Rainbow, XBomb) only when no ordinary cell is left.
        List<int> normalBlocksPos = new List<int>();
        List<int> specialBlocksPos = new List<int>();
        Position pos = Position.UnAvailablePos;
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                LogicBlock block = m_blocks[x, y];
                if (block == null)
                {
                    continue;
                }
                // Cells infected here get color None, so this check also keeps existing viruses
                // out of the target lists.
                if (block.color == TBlockColor.None)
                {
                    continue;
                }
                // Caged cells, treasure boxes and cells behind a closed round door can never be
                // infected.
                if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
                {
                    continue;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.TreasureBox))
                {
                    continue;
                }
                if (PlayingStageData.CheckFlag(x, y, GridFlag.RoundDoor))
                {
                    if (!m_gridDatas[x, y].doorOpen)
                    {
                        continue;
                    }
                }
                if (!block.SelectAble())
                {
                    continue;
                }
                // RandomBox is left out of both lists, so a super virus never lands on it.
                if (block.special == TSpecialBlock.RandomBox)
                {
                    continue;
                }
                if (block.special == TSpecialBlock.Bomb
                    || block.special == TSpecialBlock.EatLineDir0
                    || block.special == TSpecialBlock.EatLineDir1
                    || block.special == TSpecialBlock.Rainbow
                    || block.special == TSpecialBlock.XBomb
                    )
                {
                    specialBlocksPos.Add(Position.ToInt(x, y));
                }
                else
                {
                    normalBlocksPos.Add(Position.ToInt(x, y));
                }
            }

        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                // A cell that became a virus earlier in this same sweep is skipped, so a virus
                // cannot move twice in one call even though the scan reaches its new cell later.
                if (m_virusInfects.ContainsKey(Position.ToInt(x, y)))
                {
                    continue;
                }
                LogicBlock block = m_blocks[x, y];
                if (block == null)
                {
                    continue;
                }
                if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.TreasureBox))
                {
                    continue;
                }
                if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.RoundDoor))
                {
                    if (!m_gridDatas[block.x, block.y].doorOpen)
                    {
                        continue;
                    }
                }
                if (block.special == TSpecialBlock.Virus
                    || block.special == TSpecialBlock.FissionVirus
                    || block.special == TSpecialBlock.SuperVirus)
                {
                    // A fission virus whose hit count has fallen to 0 stays where it is.
                    if (block.special == TSpecialBlock.FissionVirus && block.specialHitCount == 0)
                    {
                        continue;
                    }
                    pos = Position.UnAvailablePos;
                    if (block.special == TSpecialBlock.SuperVirus)
                    {
                        // A super virus starts with hitCount 2 from SepcialDropConfig, so one
                        // whose count has dropped to 1 or lower no longer jumps.
                        if (block.specialHitCount <= 1)
                        {
                            continue;
                        }
                        // The chosen cell is removed from its list, so two super viruses never
                        // land on the same cell in one call.
                        if (normalBlocksPos.Count > 0)
                        {
                            pos = Position.CreatePosition(normalBlocksPos[m_gameSeed.Next(0, normalBlocksPos.Count)]);
                            normalBlocksPos.Remove(pos.ToInt());
                        }
                        else if (specialBlocksPos.Count > 0)
                        {
                            pos = Position.CreatePosition(specialBlocksPos[m_gameSeed.Next(0, specialBlocksPos.Count)]);
                            specialBlocksPos.Remove(pos.ToInt());
                        }
                        else
                        {
                            continue;
                        }
                        m_virusInfects.Add(pos.ToInt(), Position.ToInt(x, y));
                        m_superVirusInfectToList.Add(pos.ToInt());

                        // The super virus leaves its own cell empty instead of restoring what was
                        // there before, which is why StopDropping is set below.
                        MakeBlockFree(x, y);
                        // The overwritten special block disappears, so its counter goes down. The
                        // currentCount setter also lowers the GameCounter for that colour.
                        if(m_blocks[pos.x, pos.y].special != TSpecialBlock.Normal)
                        {
                            var sc = GetSpecialCounter(m_blocks[pos.x, pos.y].special);
                            sc.currentCount--;
                            sc.dropDownCount--;
                        }
                        // saveSpecial becomes Normal here, while an ordinary infection saves the
                        // target's old special; the saved colour and hit count are left as they
                        // were.
                        m_blocks[pos.x, pos.y].saveSpecial = TSpecialBlock.Normal;
                        m_blocks[pos.x, pos.y].special = TSpecialBlock.SuperVirus;
                        m_blocks[pos.x, pos.y].color = TBlockColor.None;

                        // For SuperVirus this is 2.
                        m_blocks[pos.x, pos.y].specialHitCount = GetSpecialCounter(TSpecialBlock.SuperVirus).config.hitCount;
                        m_blocks[pos.x, pos.y].IndirectionEat = true;

                        virusInfect = true;

                    }
                    else
                    {
                        // An ordinary or fission virus moves to one orthogonal neighbour, chosen
                        // at random from the cells that pass every check below.
                        List<Position> availPositions = new List<Position>();
                        for (int m = 0; m < 4; m++)
                        {
                            TDirection direction = (TDirection)(m % 4);
                            pos = GameLogic.GoTo(new Position(x, y), direction, 1);
                            if (!CheckPosAvailable(pos))
                            {
                                continue;
                            }
                            // A rope between the two cells blocks the move.
                            if (HasRopes(x, y, direction))
                            {
                                continue;
                            }
                            // A neighbour already claimed by another virus in this call is not
                            // taken a second time.
                            if (m_virusInfects.ContainsKey(pos.ToInt()))
                            {
                                continue;
                            }
                            if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Cage))
                            {
                                continue;
                            }
                            if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.TreasureBox))
                            {
                                continue;
                            }
                            if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.RoundDoor))
                            {
                                if (!m_gridDatas[pos.x, pos.y].doorOpen)
                                {
                                    continue;
                                }
                            }
                            LogicBlock b = m_blocks[pos.x, pos.y];
                            if (b == null)
                            {
                                continue;
                            }
                            if (b.color == TBlockColor.None)
                            {
                                continue;
                            }
                            if (!b.SelectAble())
                            {
                                continue;
                            }
                            availPositions.Add(pos);
                        }
                        // With no eligible neighbour the virus stays and counts as no infection.
                        if (availPositions.Count > 0)
                        {
                            pos = availPositions[m_gameSeed.Next(0, availPositions.Count)];
                            LogicBlock b_hit = m_blocks[pos.x, pos.y];
                            m_virusInfects.Add(pos.ToInt(), Position.ToInt(x, y));
                            m_normalVirusInfectToList.Add(pos.ToInt());

                            // The source cell gets back everything saved when it was infected. For
                            // example, a red normal block infected earlier has saveColor red, so
                            // it turns red again once the virus moves on.
                            SetIdleStateEatPos(new Position(x, y));
                            // Taking the target out of both super-virus lists stops a later super
                            // virus in this sweep from landing on the same block.
                            normalBlocksPos.Remove(pos.ToInt());
                            specialBlocksPos.Remove(pos.ToInt());
                            TSpecialBlock virusSpecial = block.special;
                            block.CurState = BlockState.Normal;
                            block.special = block.saveSpecial;
                            block.color = block.saveColor;
                            block.specialHitCount = block.saveSpecialHitCount;
                            block.IndirectionEat = false;
                            // The target's current state is saved so it can be restored in the
                            // same way when this virus leaves it.
                            b_hit.saveSpecialHitCount = b_hit.specialHitCount;
                            b_hit.saveSpecial = b_hit.special;
                            b_hit.saveColor = b_hit.color;
                            b_hit.special = virusSpecial;
                            b_hit.color = TBlockColor.None;
                            b_hit.IndirectionEat = true;
                            // This is 1 for Virus and FissionVirus, since neither is listed with a
                            // higher count in SepcialDropConfig.
                            b_hit.specialHitCount = GetSpecialCounter(b_hit.special).config.hitCount; ;
                            virusInfect = true;
                        }
                    }
                }
            }

        // Dropping pauses only when a super virus jumped, because that jump leaves an empty source
        // cell.
        StopDropping = m_superVirusInfectToList.Count > 0;
        // One pending block is added for each infection, ordinary or super.
        DropingBlockCount += m_virusInfects.Count;
        return virusInfect;
    }
    #endregion
    #region 果冻
    /// <summary>
    /// Each JetBottle cell whose hp is 0 becomes a key in m_jetMap. Eligible blocks are coloured,
    /// selectable, and not Rainbow, ColorBubble or Cyan; they are shared out at up to three per
    /// bottle and take on the bottle cell's gridColor. Returns true if any block was recoloured.
    /// </summary>
    bool JetBlock()
    {
        m_needJetingBlock = false;
        m_jetMap.Clear();
        bool jetBlock = false;
        GameLogic.Singleton.ClearHelpPoint();
        List<Position> validPos = new List<Position>();
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                // The bottle is registered before the block checks, so a bottle whose own cell is
                // empty or ineligible still gets a slot.
                if (PlayingStageData.CheckFlag(x, y, GridFlag.JetBottle))
                {
                    if (m_gridDatas[x, y].hp == 0)
                    {
                        m_jetMap.Add(new Position(x, y), new List<Position>());
                    }
                }
                LogicBlock b = m_blocks[x, y];
                if (b == null)
                {
                    continue;
                }
                if (b.color == TBlockColor.None)
                {
                    continue;
                }
                if (b.special == TSpecialBlock.Rainbow || b.special == TSpecialBlock.ColorBubble)
                {
                    continue;
                }
                if (!b.SelectAble())
                {
                    continue;
                }
                if (b.color == TBlockColor.Cyan)//巧克力颜色
                {
                    continue;
                }
                validPos.Add(new Position(x, y));
            }
        // With three or fewer eligible blocks, all of them go to a single bottle chosen at random.
        if (validPos.Count <= 3)//只有3个以内的块可以果冻
        {
            List<Position> keys = m_jetMap.Keys.ToList();
            m_jetMap[keys[m_gameSeed.Next(0, keys.Count)]] = validPos;
        }
        else
        {
            // Otherwise the bottles are filled three at a time in key order until the pool runs
            // out.
            foreach (Position key in m_jetMap.Keys)
            {
                while (m_jetMap[key].Count < 3)
                {
                    // If the pool plus this bottle's picks cannot reach three, the bottle takes
                    // the whole pool. For example, a bottle holding 0 with 2 left in the pool
                    // takes both, and the pool is emptied.
                    if (validPos.Count + m_jetMap[key].Count < 3)
                    {
                        m_jetMap[key].AddRange(validPos);
                        validPos.Clear();
                        break;
                    }
                    else
                    {
                        // Each pass makes as many random draws as the pool has entries and skips
                        // repeats, so a pass can end below three; the while loop repeats until the
                        // bottle holds three.
                        for (int i = 0; i < validPos.Count; i++)
                        {
                            int index = m_gameSeed.Next(0, validPos.Count);
                            if (!m_jetMap[key].Contains(validPos[index]))
                            {
                                m_jetMap[key].Add(validPos[index]);
                            }
                            if (m_jetMap[key].Count == 3)
                            {
                                break;
                            }
                        }
                        // Picked cells leave the pool so no block is given to two bottles.
                        for (int i = 0; i < m_jetMap[key].Count; i++)
                        {
                            validPos.Remove(m_jetMap[key][i]);
                        }
                    }
                }
                // Once the pool is empty the remaining bottles keep empty lists and are skipped
                // below.
                if (validPos.Count == 0)
                {
                    break;
                }
            }
        }
            foreach (Position key in m_jetMap.Keys)
            {
                if (m_jetMap[key].Count > 0)
                {
                    List<Position> value = m_jetMap[key];
                    for (int i = 0; i < value.Count; i++)
                    {
                        m_blocks[value[i].x, value[i].y].color = m_gridDatas[key.x, key.y].gridColor;
                        m_blocks[value[i].x, value[i].y].IsJetBlock = true;
                        SetIdleStateEatPos(value[i]);
                        DropingBlockCount += 1;
                    }
                    jetBlock = true;
                    // Only bottles that actually sprayed go back to hp 3; empty ones stay at 0 and
                    // qualify again on the next call.
                    m_gridDatas[key.x, key.y].hp = 3;
                }
            }
        return jetBlock;
    }
    #endregion

    #region 巧克力
    /// <summary>
    /// Grows chocolate onto one cell next to a Chocolate or ChocolateMachine cell, skipping sources
    /// behind a closed door. Normal and TimeBomb neighbours are preferred, and other specials
    /// except Key and Flame are used only when none are found.
    /// </summary>
    void GenChocolate()
    {
        m_needGrowChocolate = false;
        int chocolateCount = PlayingStageData.CalcChocoCount();
        List<Position> validPositions = new List<Position>();
        List<Position> validPositions2 = new List<Position>();
        // refMap links each candidate cell to the first source found next to it; the Contains
        // guards keep a cell from being added twice.
        Dictionary<int, int> refMap = new Dictionary<int, int>();
        Position pos = Position.UnAvailablePos;
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            int tx = x;
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                if (!PlayingStageData.CheckFlag(tx, y, GridFlag.Chocolate) && !PlayingStageData.CheckFlag(tx, y, GridFlag.ChocolateMachine))
                {
                    continue;
                }
                if (PlayingStageData.CheckFlag(tx, y, GridFlag.RoundDoor))
                {
                    if (!m_gridDatas[tx, y].doorOpen)
                    {
                        continue;
                    }
                }
                // Each orthogonal neighbour passes the same rope, cage, treasure box, door and
                // colour checks that the virus uses.
                for (int m = 0; m < 4; m++)
                {
                    TDirection direction = (TDirection)(m % 4);
                    pos = GameLogic.GoTo(new Position(tx, y), direction, 1);
                    if (!CheckPosAvailable(pos))
                    {
                        continue;
                    }
                    if (HasRopes(tx, y, direction))
                    {
                        continue;
                    }
                    if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Cage))
                    {
                        continue;
                    }
                    if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.TreasureBox))
                    {
                        continue;
                    }
                    if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.RoundDoor))
                    {
                        if (!m_gridDatas[pos.x, pos.y].doorOpen)
                        {
                            continue;
                        }
                    }
                    LogicBlock b = m_blocks[pos.x, pos.y];
                    if (b == null)
                    {
                        continue;
                    }
                    if (b.color == TBlockColor.None)
                    {
                        continue;
                    }
                    // This sets the two tiers: validPositions is always drawn from first, and
                    // validPositions2 only when the first list is empty.
                    if (b.special == TSpecialBlock.Normal || b.special == TSpecialBlock.TimeBomb)
                    {
                        if (!validPositions.Contains(pos))
                        {
                            validPositions.Add(pos);
                            refMap.Add(pos.ToInt(), Position.ToInt(tx, y));
                        }
                    }
                    else if (b.special != TSpecialBlock.Key && b.special != TSpecialBlock.Flame)
                    {
                        if (!validPositions2.Contains(pos))
                        {
                            validPositions2.Add(pos);
                            refMap.Add(pos.ToInt(), Position.ToInt(tx, y));
                        }
                    }
                }
            }
        }
        if (validPositions.Count > 0 || validPositions2.Count > 0)
        {
            if(validPositions.Count > 0)
            {
                pos = validPositions[m_gameSeed.Next(0, validPositions.Count)];
            }
            else
            {
                pos = validPositions2[m_gameSeed.Next(0, validPositions2.Count)];
            }
            Position refPos = Position.CreatePosition(refMap[pos.ToInt()]);
            // The block is removed first, then the cell gets the Chocolate flag, and GenerateCap
            // is swapped for NotGenerateCap.
            MakeBlockFree(pos.x, pos.y);
            PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Chocolate);
            PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.GenerateCap);
            PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.NotGenerateCap);
            m_chocolateGrowPos = pos;
            RefreshGridData(pos.x, pos.y);
            // m_chocolateMachinePos is set only when the source was a machine and is
            // UnAvailablePos otherwise, so a stale machine cell is never kept.
            if (PlayingStageData.CheckFlag(refPos.x, refPos.y, GridFlag.ChocolateMachine))
            {
                m_chocolateMachinePos = refPos;
                RefreshGridData(refPos.x, refPos.y);
            }
            else
            {
                m_chocolateMachinePos = Position.UnAvailablePos;
            }
            // Goes up once for each successful growth; nothing changes when no candidate exists.
            PlayingStageData.SelfGrowBlockCount++;
        }
    }

    #endregion

    /// <summary>
    /// Holds fixed behaviour flags worked out only from the special type. The parameterless
    /// constructor leaves every flag false and hitCount at 1.
    /// </summary>
    public class SepcialDropConfig
    {
        public bool hasColor;
        public bool needIndirectionEat;
        public bool exchange;//置换
        public bool successionHit;//连续击打 消消消
        public int hitCount = 1;
        public bool onlyHitByBomb;//只能被炸弹击打
        public bool areaGen;
        public bool canRestore;
        public bool changeSkin;//皮肤变化
        public bool genBombOriginalPlace;
        public SepcialDropConfig()
        {

        }
        public SepcialDropConfig(TSpecialBlock sp)
        {
            if(sp == TSpecialBlock.WenXiang 
                || sp == TSpecialBlock.Bee 
                || sp == TSpecialBlock.Syrup 
                || sp == TSpecialBlock.Nut 
                || sp == TSpecialBlock.FissionVirus 
                || sp == TSpecialBlock.Virus 
                || sp == TSpecialBlock.SuperVirus
                || sp == TSpecialBlock.Rainbow
                || sp == TSpecialBlock.Flame)
            {
                hasColor = false;
            }
            else
            {
                hasColor = true;
            }
            if (sp == TSpecialBlock.FissionVirus || sp == TSpecialBlock.Virus || sp == TSpecialBlock.SuperVirus)
            {
                exchange = false;
            }
            else
            {
                exchange = true;
            }
            if (sp == TSpecialBlock.WenXiang 
                || sp == TSpecialBlock.Bee 
                || sp == TSpecialBlock.Syrup
                || sp == TSpecialBlock.SuperVirus
                || sp == TSpecialBlock.Virus
                || sp  == TSpecialBlock.FissionVirus
                || sp == TSpecialBlock.Flame)
            {
                needIndirectionEat = true;
            }
            else
            {
                needIndirectionEat = false;
            }
            // hitCount is 2 for SuperVirus and Syrup, -1 for Nut and Flame, and 1 for every other
            // type.
            hitCount = 1;
            if(sp == TSpecialBlock.SuperVirus || sp == TSpecialBlock.Syrup)
            {
                hitCount = 2;
            }
            if(sp == TSpecialBlock.Nut || sp == TSpecialBlock.Flame)
            {
                hitCount = -1;
            }
            // changeSkin and areaGen are only ever set to true here; every other type keeps the
            // default false.
            if(sp == TSpecialBlock.Virus || sp == TSpecialBlock.RandomBox || sp == TSpecialBlock.FissionVirus)
            {
                changeSkin = true;
            }
            if(sp == TSpecialBlock.FissionVirus)
            {
                onlyHitByBomb = true;
            }
            else
            {
                onlyHitByBomb = false;
            }
            if (sp == TSpecialBlock.WenXiang
                || sp == TSpecialBlock.Bee
                || sp == TSpecialBlock.Syrup
                || sp == TSpecialBlock.Nut
                || sp == TSpecialBlock.FissionVirus
                || sp == TSpecialBlock.Virus
                || sp == TSpecialBlock.Key
                || sp == TSpecialBlock.Flame)
            {
                successionHit = false;
            }
            else
            {
                successionHit = true;
            }
            if (sp == TSpecialBlock.Syrup)
            {
                areaGen = true;
            }
            if (sp == TSpecialBlock.RandomBox
                || sp == TSpecialBlock.RandomItemBox
                || sp == TSpecialBlock.EatLineDir0
                || sp == TSpecialBlock.EatLineDir1
                || sp == TSpecialBlock.Bomb
                || sp == TSpecialBlock.XBomb
                || sp == TSpecialBlock.Rainbow
                )
            {
                canRestore = true;
            }
            else
            {
                canRestore = false;
            }
            // genBombOriginalPlace is assigned only for coloured types, so colourless types keep
            // false.
            if (hasColor)
            {
                if (sp == TSpecialBlock.TimeBomb
                    || sp == TSpecialBlock.ColorBubble)
                {
                    genBombOriginalPlace = true;
                }
                else
                {
                    genBombOriginalPlace = false;
                }
            }
        }
    }
    /// <summary>
    /// Tallies for one special type that feed the drop decision in Gen. This counter and the
    /// GameCounter for the same colour must be updated through the properties so both stay in step.
    /// </summary>
    public class SpecialCounter
    {
        GameArea m_gameArea;
        public TSpecialBlock special;
        public int lastDropStep;
        /// <summary>
        /// The setter copies the value into totalDestoryCount of the GameCounter for this special's
        /// colour, and that setter adds any increase to the GameCounter's destoryCount.
        /// </summary>
        public int destoryCount
        {
            get { return m_d; }
            set
            {
                m_d = value;
                m_gameArea.GetGameCounter(GameUitil.GetBlockColor(special)).totalDestoryCount = m_d;
            }
        }
        /// <summary>
        /// The setter copies the value into the GameCounter's currentCount for the same colour.
        /// </summary>
        public int currentCount
        {
            get { return m_c; }
            set
            {
                m_c = value;
                m_gameArea.GetGameCounter(GameUitil.GetBlockColor(special)).currentCount = m_c;
            }
        }
        /// <summary>
        /// Compared with initNum, minCount and maxCount in StepGen; VirusInfect lowers it when a
        /// super virus overwrites a special.
        /// </summary>
        public int dropDownCount;
        private int m_c;
        private int m_d;// 既已消除 又新掉落的方块
        /// <summary>
        /// Counts the blocks generated in the current burst of spaced drops and returns to 0 when
        /// the burst ends.
        /// </summary>
        private int spaceCount;
        /// <summary>
        /// nut1 and nut2 count the nuts of each kind this counter has produced. StepGen adds them
        /// to the collected counts so it stops asking for a kind that already meets its target.
        /// </summary>
        public int nut1;
        public int nut2;
        /// <summary>
        /// 0 所有坚果都不是目标
        /// 1 坚果1是目标
        /// 2 坚果2是目标
        /// </summary>
        public int nutIndex;
        /// <summary>
        /// When true, the next Gen call clears it and returns false, so one generation is skipped.
        /// </summary>
        public bool genLastTime;
        public SepcialDropConfig config;
        public SpecialCounter(GameArea gameArea)
        {
            m_gameArea = gameArea;
        }
        public SpecialCounter(TSpecialBlock sp, GameArea gameArea) :this(gameArea)
        {
            special = sp;
            config = new SepcialDropConfig(sp);
        }
        /// <summary>
        /// The properties are set in the initializer, so the new area's GameCounters get these
        /// values too. spaceCount and genLastTime are not copied and start at 0 and false, and
        /// config is the same object, shared.
        /// </summary>
        public SpecialCounter GetCopy(GameArea gameArea)
        {
            return new SpecialCounter(gameArea) { special = this.special, lastDropStep = this.lastDropStep, destoryCount = this.destoryCount, currentCount = currentCount, dropDownCount = dropDownCount, nut1 = nut1, nut2 = nut2, nutIndex = nutIndex, config = this.config };
        }

        /// <summary>
        /// Checks run in this order: no drop config, the skip flag, an all-zero config, then the
        /// step rules and, if there are relations, the relation thresholds.
        /// </summary>
        public bool Gen()
        {
            nutIndex = 0;
            SpecialEditorDropConfig dropInfo = GameLogic.Singleton.PlayingStageData.GetSpecialDrop(special);
            if (dropInfo == null)
            {
                return false;
            }
            if(genLastTime)
            {
                genLastTime = false;
                return false;
            }
            if(dropInfo.minCount == 0 && dropInfo.initNum == 0 && dropInfo.dropSpace == 0 
                && dropInfo.maxCount == 0 && dropInfo.relation.Count == 0)
            {
                return false;
            }
            if(dropInfo.relation.Count == 0)
            {
                return StepGen(dropInfo);
            }
            else
            {
                // Because && short-circuits, RelationshipGen runs, and resets tallies, only when
                // StepGen agrees. StepGen's own side effects on spaceCount, lastDropStep and the
                // nut tallies still happen even if the relations then say no.
                return StepGen(dropInfo) && RelationshipGen(dropInfo);
            }
        }

        /// <summary>
        /// Returns true when a block of this type should drop now. Nuts and keys are checked
        /// against the stage goals first; then initNum and minCount force a drop, and otherwise the
        /// dropSpace step gap decides.
        /// </summary>
        bool StepGen(SpecialEditorDropConfig editorConfig)
        {
            bool gen = false;
            if (special == TSpecialBlock.Nut)
            {
                int index1 = GameLogic.Singleton.FindColorCollectIndex(TBlockColor.Nut1);
                int index2 = GameLogic.Singleton.FindColorCollectIndex(TBlockColor.Nut2);
                int targetNut1 = index1 <= -1 ? 0 : GlobalVars.CurStageData.CollectCount[index1];
                int targetNut2 = index2 <= -1 ? 0 : GlobalVars.CurStageData.CollectCount[index2];
                int curNut1 = index1 <= -1 ? 0 : GameLogic.Singleton.PlayingStageData.CollectCount[index1];
                int curNut2 = index2 <= -1 ? 0 : GameLogic.Singleton.PlayingStageData.CollectCount[index2];
                // No more nuts drop once the nuts on the board plus those collected reach the
                // combined target. For example, targets 5+5=10, collected 3+4=7 and 3 on the board
                // gives 10 ≥ 10, so nothing drops.
                if (currentCount + curNut1 + curNut2 >= targetNut1 + targetNut2)
                {
                    return false;
                }
                else
                {
                    // If both kinds are short, the seed picks 1 or 2, since the upper bound is
                    // exclusive. If neither kind is short, nutIndex stays 0 and neither tally goes
                    // up.
                    if (curNut1 + nut1 < targetNut1 && curNut2 + nut2 < targetNut2)
                    {
                        nutIndex = m_gameArea.m_gameSeed.Next(1, 3);
                    }
                    else if (curNut1 + nut1 < targetNut1)
                    {
                        nutIndex = 1;
                    }
                    else if (curNut2 + nut2 < targetNut2)
                    {
                        nutIndex = 2;
                    }
                }

            }
            else if (special == TSpecialBlock.Key)
            {
                // Keys drop only while at least one treasure box position is listed.
                if (GameLogic.Singleton.m_treasureBoxsPos == null || GameLogic.Singleton.m_treasureBoxsPos.Count < 1)
                {
                    return false;
                }
            }
            if (dropDownCount < editorConfig.initNum)
            {
                gen = true;
            }
            // Below minCount a drop is forced and the spacing branches are skipped; note this is
            // an if, not an else-if, after the initNum check.
            if (dropDownCount < editorConfig.minCount)
            {
                gen = true;
            }
            else if (editorConfig.maxCount > 0 && editorConfig.dropSpace > 0)
            {
                // A drop is due once lastDropStep minus the current StepLimit reaches dropSpace,
                // for example 20 − 17 = 3 ≥ 3. With spaceCount set to 2, two calls in a row
                // generate; then lastDropStep takes the current StepLimit so the gap starts again.
                if (dropDownCount < editorConfig.maxCount && lastDropStep - GameLogic.Singleton.PlayingStageData.StepLimit >= editorConfig.dropSpace)
                {
                    if (editorConfig.spaceCount > 0)
                    {
                        if (spaceCount < editorConfig.spaceCount)
                        {
                            spaceCount++;
                            gen = true;
                        }
                        if (spaceCount == editorConfig.spaceCount)
                        {
                            spaceCount = 0;
                            lastDropStep = GameLogic.Singleton.PlayingStageData.StepLimit;
                        }
                    }
                    else
                    {
                        spaceCount = 0;
                        lastDropStep = GameLogic.Singleton.PlayingStageData.StepLimit;
                        gen = true;
                    }
                }
            }
            else if (editorConfig.dropSpace > 0 && lastDropStep - GameLogic.Singleton.PlayingStageData.StepLimit >= editorConfig.dropSpace)//满足出现间隔后  随机出现
            {
                if (editorConfig.spaceCount > 0)
                {
                    if (spaceCount < editorConfig.spaceCount)
                    {
                        spaceCount++;
                        gen = true;
                    }
                    if (spaceCount == editorConfig.spaceCount)
                    {
                        spaceCount = 0;
                        lastDropStep = GameLogic.Singleton.PlayingStageData.StepLimit;
                    }
                }
                else
                {
                    spaceCount = 0;
                    lastDropStep = GameLogic.Singleton.PlayingStageData.StepLimit;
                    gen = true;
                }
            }
            // The nut tallies change only when a drop is actually made.
            if (gen)
            {
                if (nutIndex == 1)
                {
                    nut1 ++;
                }
                else if (nutIndex == 2)
                {
                    nut2 ++;
                }
            }
            return gen;
        }

        /// <summary>
        /// Every related colour with a positive threshold must have destroyed more than
        /// destoryCount and have fewer than leftCount on the board; a threshold of 0 is ignored. If
        /// any one fails, nothing drops and no tally is reset.
        /// </summary>
        bool RelationshipGen(SpecialEditorDropConfig editorConfig)
        {
            TBlockColor passColor = GameUitil.GetBlockColor(special);
            bool canGen = true;
            foreach (var pair in editorConfig.relation)
            {
                int destroyCount = pair.Value.destoryCount;
                int leftCount = pair.Value.leftCount;
                int destroyCountA = m_gameArea.GetGameCounter(pair.Key).destoryCount;
                int leftCountA = m_gameArea.GetGameCounter(pair.Key).currentCount;
                if (destroyCount > 0 && destroyCountA <= destroyCount)
                {
                    canGen = false;
                    break;
                }
                if (leftCount > 0 && leftCountA >= leftCount)
                {
                    canGen = false;
                    break;
                }
            }
            if (canGen)
            {
                // After success, each thresholded colour's destroy tally goes back to 0. With a
                // threshold of 10, the next drop then needs at least 11 new eliminations.
                foreach (var pair in editorConfig.relation)
                {
                    if (pair.Value.destoryCount > 0 && m_gameArea.GetGameCounter(pair.Key).destoryCount > pair.Value.destoryCount)
                    {
                        m_gameArea.GetGameCounter(pair.Key).destoryCount = 0;
                    }
                }
            }
            return canGen;
        }

        /// <summary>
        /// currentCount and destoryCount are reset through their setters, so the matching
        /// GameCounter's currentCount and totalDestoryCount become 0 as well.
        /// </summary>
        public void Reset()
        {
            spaceCount = 0;
            currentCount = 0;
            lastDropStep = 0;
            genLastTime = false;
            destoryCount = 0;
            nutIndex = 0;
            dropDownCount = 0;
            nut1 = 0;
            nut2 = 0;
        }
    }

    /// <summary>
    /// Tallies for one colour. destoryCount gathers destructions and can be reset by
    /// RelationshipGen on its own, while totalDestoryCount mirrors the SpecialCounter's figure.
    /// </summary>
    public class GameCounter
    {
        public int totalDestoryCount
        {
            get { return m_tc; }
            set
            {
                // Only increases count. For example, going from 5 to 8 adds 3 to destoryCount,
                // while a drop back to 0 leaves it unchanged.
                int preCount = totalDestoryCount;
                m_tc = value;
                if (m_tc > preCount)
                {
                    destoryCount += m_tc - preCount;
                }

            }
        }
        int m_tc;
        public int currentCount;
        public int destoryCount;// 既已消除 又新掉落的方块

        public GameCounter()
        {
        }

        public void Reset()
        {
            currentCount = 0;
            destoryCount = 0;
            // totalDestoryCount is set after destoryCount; since going down adds nothing,
            // destoryCount stays 0.
            totalDestoryCount = 0;
        }
    }


    /// <summary>
    /// Plain data with no logic: the special and grid flag to create, the genInStopDroping switch,
    /// a time, and the target cell.
    /// </summary>
    public class DelyGen
    {
        public TSpecialBlock genSpecial;
        public GridFlag genFlag;
        public bool genInStopDroping;
        public float genTime;
        public int x;
        public int y;
    }


}
