/*
 * Runs board rules that move or change blocks and grid cells: rising flames that can pass back
 * through portals toward torches, hits on random item boxes, chocolate and jet bottles, the timed
 * offsets of dropping and sliding blocks, looped auto transporters, area generation of jelly,
 * stones, chocolate and special blocks, and virus fission and super virus recovery. All of these
 * read and write the shared m_blocks and m_gridDatas grids and the flags in PlayingStageData.
 * DropingBlockCount and m_needProcessDropDownEnd tie them to the drop cycle: code here raises or
 * lowers the count around animations and sets the flag when a step ends. Scene work is gated by
 * IsGameType(), so the non-visual rules still run when it is false. AICopyArea fills one area from
 * another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public partial class GameArea
{
    /// <summary>
    /// Moves each flame block with a pending flameRiseCount one cell at a time, up to that many
    /// steps, either toward lower y or from a portal exit back to its entrance. A flame stops at a
    /// torch, the top row, a cell that cannot take drops, a closed round door or any kind of virus.
    /// Each flame's visited cells go to flamesPaths, and flames that reach a torch go to
    /// arriveFlames. Returns true when at least one arrived, after triggering the eat-all for the
    /// first arrival and requesting drop-end processing.
    /// </summary>
    public bool ProcessFlamesRise()
    {
        // Both lists are rebuilt on every call, so readers must use them before the next call.
        flamesPaths.Clear();
        arriveFlames.Clear();
        var hasArriveFlame = false;
        for (var x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            for (var y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                var block = m_blocks[x, y];
                // Flames inside a treasure box or behind a closed round door are skipped before
                // flameRiseCount is reset, so they keep their pending rise for a later call.
                if (block == null || block.special != TSpecialBlock.Flame || block.flameRiseCount == 0 ||
                    PlayingStageData.CheckFlag(x, y, GridFlag.TreasureBox))
                    continue;
                if (PlayingStageData.CheckFlag(x, y, GridFlag.RoundDoor) && !m_gridDatas[x, y].doorOpen)
                    continue;
                var flamePath = new List<Position>();
                // Each pass is one step, and the flame's current cell is checked first, so a flame
                // already on a torch arrives on its first pass without moving.
                for (var flameIndex = 0; flameIndex < block.flameRiseCount; flameIndex++)
                {
                    if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.Torch)) //这个位置有火炬
                    {
                        arriveFlames.Add(new Position(block.x, block.y));
                        break;
                    }
                    else if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.PortalEnd)) //这个是出口
                    {
                        var posInt = Position.ToInt(block.x, block.y);
                        // At a portal exit the flame travels backwards through the portal: looking
                        // up the exit cell gives the portal whose from cell is the entrance, and
                        // that entrance becomes the next cell.
                        var portalInfo = PlayingStageData.PortalToMap[posInt];
                        var targetPos = portalInfo.from;
                        if (!PlayingStageData.CheckDropAble(targetPos.x, targetPos.y)) //入口下面不能掉落
                            break;
                        if (PlayingStageData.CheckFlag(targetPos.x, targetPos.y, GridFlag.RoundDoor) &&
                            !m_gridDatas[targetPos.x, targetPos.y].doorOpen)
                            break;
                        if (m_blocks[targetPos.x, targetPos.y] != null && (m_blocks[targetPos.x, targetPos.y].special == TSpecialBlock.Virus
                            || m_blocks[targetPos.x, targetPos.y].special == TSpecialBlock.SuperVirus
                            || m_blocks[targetPos.x, targetPos.y].special == TSpecialBlock.FissionVirus)) //遇到病毒停下
                        {
                            break;
                        }

                        //传送
                        flamePath.Add(new Position(block.x, block.y));
                        // The cell being left is recorded before the swap. The block's own x and y
                        // are then set to the target by hand, so the next step and the path start
                        // from the new cell, and the old cell is queued for the idle eat check.
                        ExchangeBlock(new Position(block.x, block.y), targetPos);
                        SetIdleStateEatPos(new Position(block.x, block.y));
                        block.x = targetPos.x;
                        block.y = targetPos.y;
                    }
                    else
                    {
                        // Lower y counts as up here; trying to leave row 0 ends the rise.
                        if (block.y - 1 < 0)
                            break;
                        if (!PlayingStageData.CheckDropAble(block.x, block.y - 1))
                            break;
                        if (PlayingStageData.CheckFlag(block.x, block.y - 1, GridFlag.RoundDoor) &&
                            !m_gridDatas[block.x, block.y - 1].doorOpen)
                            break;
                        if (m_blocks[block.x, block.y - 1] != null && (m_blocks[block.x, block.y - 1].special == TSpecialBlock.Virus
                            || m_blocks[block.x, block.y - 1].special == TSpecialBlock.SuperVirus
                            || m_blocks[block.x, block.y - 1].special == TSpecialBlock.FissionVirus)) //遇到病毒停下
                        {
                            break;
                        }

                        //转到下一个位置
                        flamePath.Add(new Position(block.x, block.y));
                        var targetPos = new Position(block.x, block.y - 1);
                        ExchangeBlock(new Position(block.x, block.y), new Position(block.x, block.y - 1));
                        SetIdleStateEatPos(new Position(block.x, block.y));
                        block.x = targetPos.x;
                        block.y = targetPos.y;
                    }
                }

                // The final cell is appended only if the flame moved. For example, a rise count of
                // 2 from (3,5) with nothing in the way gives (3,5),(3,4),(3,3). A flame that could
                // not move adds an empty path, so flamesPaths keeps one entry per processed flame.
                if (flamePath.Count > 0)
                    flamePath.Add(new Position(block.x, block.y));
                flamesPaths.Add(flamePath);
                // Zeroing the count also stops the scan from moving the same flame again if a
                // portal carried it into a cell the loops have not reached yet.
                block.flameRiseCount = 0;
            }
        if (arriveFlames.Count > 0)
        {
            // Only the first arriving flame's block is passed to EatAllByFlame, even when several
            // reached torches in this call.
            var block = m_blocks[arriveFlames[0].x, arriveFlames[0].y];
            //播放流程回调
            EatAllByFlame(block);
            hasArriveFlame = true;
        }
        // IdleStateCheckEat runs whether or not any flame arrived, and handles the cells queued by
        // SetIdleStateEatPos during the moves.
        IdleStateCheckEat();
        if (hasArriveFlame)
            m_needProcessDropDownEnd = true;
        return hasArriveFlame;
    }

    /// <summary>
    /// Queues the stage's random item in m_genItems for a RandomItemBox block at pos, keyed by the
    /// cell's int form; any other block or an empty cell is ignored.
    /// </summary>
    void HitRandomItemBox(Position pos)
    {
        if (m_blocks[pos.x, pos.y] == null)
            return;

        var block = m_blocks[pos.x, pos.y];
        if (block.special != TSpecialBlock.RandomItemBox)
            return;

        //界面显示随机道具
        m_genItems.Add(pos.ToInt(), (PurchasedItem)PlayingStageData.RandItemID);
    }

    /// <summary>
    /// Removes the chocolate at pos: the cell's flags switch from not generating caps to generating
    /// them, and the self-grow counters go down. In game mode the effect, the score, the hidden
    /// back layer and the collect animation are shown.
    /// </summary>
    public void HitChocolate(Position pos)
    {
        PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Chocolate);
        PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.NotGenerateCap);
        PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.GenerateCap);
        PlayingStageData.SelfGrowBlockCount--;
        GetGameCounter(TBlockColor.SelfGrowBlock).currentCount--;
        GetGameCounter(TBlockColor.SelfGrowBlock).totalDestoryCount++;
        // Scene work is limited to game mode; the flag and counter changes above apply in every
        // mode.
        if (IsGameType())
        {
            //播放巧克力销毁动画
            GameLogic.Singleton.AddGridParticleEffect("ChocolateEffect", "EatCream", pos, 0f);
            GameLogic.Singleton.AddScoreToShow(CapsConfig.EatChocolate, pos.x, pos.y);
            GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer2.gameObject.SetActive(false);
            GameLogic.Singleton.TriggerCollect(TBlockColor.SelfGrowBlock, "SelfGrowInBottle", pos, pos);
            ArchivementManager.Instance.AddEatBlock(TBlockColor.SelfGrowBlock, 1);
        }

        //巧克力减少的时候 设置 m_needGrowChocolate -> false.
        m_needGrowChocolate = false;
        if (PlayingStageData.CalcChocoCount() == 0 && PlayingStageData.CalcChocolateMachineCount() > 0)
            m_chocolateMachineGrownLeftStep = 1;
    }

    /// <summary>
    /// Takes one hp off the jet bottle grid at (x, y) per hit and counts the hits per cell in
    /// m_bottleHitMap. A cell stops taking hits once its count reaches 3 or its hp is 0, until the
    /// map is cleared. The hit that brings hp to 0 sets m_needJetingBlock and requests drop-end
    /// processing; for example, hp 2 needs two hits, and the second sets hp to 0.
    /// </summary>
    public void HitJetBottle(int x, int y)
    {
        // After the stage ends, pending bottle hits and the jet request are dropped instead of
        // applied.
        if (GameLogic.Singleton.IsStageFinish())
        {
            m_bottleHitMap.Clear();
            m_needJetingBlock = false;
            return;
        }
        var pos = new Position(x, y);
        if (m_bottleHitMap.ContainsKey(pos) && m_bottleHitMap[pos] == 3)
            return;
        if (m_gridDatas[x, y].hp <= 0)
            return;
        if (!m_bottleHitMap.ContainsKey(pos))
            m_bottleHitMap.Add(pos, 1);
        else
        {
            m_bottleHitMap[pos] = m_bottleHitMap[pos] + 1;
        }

        if (m_gridDatas[pos.x, pos.y].hp > 1)
            m_gridDatas[pos.x, pos.y].hp--;
        else
        {
            m_gridDatas[pos.x, pos.y].hp = 0;
            m_needJetingBlock = true;
            m_needProcessDropDownEnd = true;
        }
    }

    /// <summary>
    /// Advances the offset animation of every block in the Moving state, using its droppingFrom as
    /// the source; the scan is skipped when DropingBlockCount is 0.
    /// </summary>
    public void ProcessDropDownMove()
    {
        //处理Y轴下掉
        if (DropingBlockCount > 0)
            for (var x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; ++x)
                for (var y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; ++y)
                    if (m_blocks[x, y] != null && m_blocks[x, y].CurState == BlockState.Moving)
                    {
                        ProcessBlockOffsetMove(m_blocks[x, y].droppingFrom, new Position(x, y));
                    }
    }

    //x和y不改变数据 只改变偏移量x_move y_move
    public void ProcessBlockOffsetMove(Position from, Position to)
    {
        // The block already sits in its destination cell. x_move and y_move are offsets, in
        // BLOCKWIDTH and BLOCKHEIGHT units, that place it at the source and shrink toward 0 over
        // time. t is the time since DropingStartTime, and a negative t means the move has a
        // delayed start.
        float t = CurTime - m_blocks[to.x, to.y].DropingStartTime;
        if (t < 0)
            return; //尚未触发

        //横向移动
        if (from.x != to.x)
            m_blocks[to.x, to.y].x_move =
                (int)((to.x - from.x) * (t * CapsConfig.Instance.SlideSpeed * GameLogic.BLOCKWIDTH - GameLogic.BLOCKWIDTH));

        //纵向下落
        if (from.x - to.x == 0)
            m_blocks[to.x, to.y].y_move = (int)(CapsConfig.Instance.DropSpeed * t * GameLogic.BLOCKHEIGHT +
                                                t * t * CapsConfig.Instance.DropAcc * GameLogic.BLOCKHEIGHT -
                                                (to.y - from.y) * GameLogic.BLOCKHEIGHT);
        else
            m_blocks[to.x, to.y].y_move =
                (int)(CapsConfig.Instance.SlideSpeed * t * GameLogic.BLOCKHEIGHT - GameLogic.BLOCKHEIGHT);

        // A straight drop over 2 rows starts at y_move = -2 * BLOCKHEIGHT and speeds up through
        // the DropAcc term. A slide always covers one row at SlideSpeed, with x_move starting at
        // -(to.x - from.x) * BLOCKWIDTH. Only y_move is tested: once it reaches 0 the block snaps
        // to its cell, becomes MovingEnd and drop-end processing is requested.
        if (m_blocks[to.x, to.y].y_move >= 0)
        {
            m_blocks[to.x, to.y].x_move = 0;
            m_blocks[to.x, to.y].y_move = 0;
            m_blocks[to.x, to.y].CurState = BlockState.MovingEnd;
            m_blocks[to.x, to.y].x = to.x;
            m_blocks[to.x, to.y].y = to.y;

            if (!m_needProcessDropDownEnd)
                m_needProcessDropDownEnd = true;
        }
    }

    /// <summary>
    /// Starts one step of the auto transporters, which are the TransporterFromMap entries with flag
    /// above 1. Each entry is keyed by its from cell as an int, and following to.ToInt() from key
    /// to key is expected to lead back to the first key, forming a loop. A loop in which any
    /// destination cannot take drops, is a closed round door or holds a flame stays put as a whole.
    /// Every other loop gets one AutoMoveBlock per portal in m_autoMoveList. Returns true when any
    /// move was queued.
    /// </summary>
    private bool ProcessPortalMoveStart()
    {
        m_autoMoveList.Clear();

        //重置处理和停滞标志
        foreach (var portal in PlayingStageData.TransporterFromMap)
            if (portal.Value.flag > 1)
            {
                portal.Value.bStoped = false;
                portal.Value.bProcessed = false;
            }

        //先找出被阻挡而停滞的传送管道
        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
            if (pair.Value.flag <= 1)
                continue;

            // The walk follows the chain from this key. It ends on a portal already processed, a
            // stopping destination or a return to the first key; a key missing from the map leaves
            // chainBroken true.
            var firstPortal = pair.Key;
            var postPortal = pair.Key;
            var Stoped = false;
            var chainBroken = true;
            Portal portal;
            while (PlayingStageData.TransporterFromMap.TryGetValue(postPortal, out portal))
            {
                if (!portal.bProcessed)
                {
                    if (!Stoped && !PlayingStageData.CheckDropAble(portal.to.x, portal.to.y))
                        Stoped = true;
                    else if (!Stoped && PlayingStageData.CheckFlag(portal.to.x, portal.to.y, GridFlag.RoundDoor) &&
                             !m_gridDatas[portal.to.x, portal.to.y].doorOpen)
                        Stoped = true;
                    else if (!Stoped &&
                             m_blocks[portal.to.x, portal.to.y] != null &&
                             m_blocks[portal.to.x, portal.to.y].special == TSpecialBlock.Flame)
                        Stoped = true;
                    else
                    {
                        portal.bProcessed = true;
                        if (portal.to.ToInt() != firstPortal)
                        {
                            postPortal = portal.to.ToInt();
                            continue;
                        }
                    }
                }

                // For a stopped chain, every portal from the first key on is marked bStoped;
                // reaching the first key again confirms a closed loop.
                if (Stoped)
                {
                    postPortal = firstPortal;
                    while (PlayingStageData.TransporterFromMap.TryGetValue(postPortal, out portal))
                    {
                        portal.bStoped = true;
                        if (portal.to.ToInt() == firstPortal)
                        {
                            chainBroken = false;
                            break;
                        }
                        else
                            postPortal = portal.to.ToInt();
                    }
                }
                else
                    chainBroken = false;

                break;
            }

            // An error is logged when following the chain reached a key with no entry, so the
            // chain did not close.
            if (!chainBroken)
                continue;

            var f = Position.CreatePosition(postPortal);
            Debug.LogError("The PortalAuto breaks at " + f.x + "," + f.y);
        }

        //重置处理标志
        foreach (var pair in PlayingStageData.TransporterFromMap)
            if (pair.Value.flag > 1)
                pair.Value.bProcessed = false;

        //把能跑动的传送数据处理
        foreach (var pair in PlayingStageData.TransporterFromMap)
        {
            // bProcessed is reset before this pass and set on each queued portal, so a loop is
            // queued once even though the outer foreach reaches each of its members.
            if (pair.Value.flag > 1 && !pair.Value.bStoped && !pair.Value.bProcessed)
            {
                var firstPortal = pair.Key;
                var postPortal = pair.Key;
                Portal portal;
                while (PlayingStageData.TransporterFromMap.TryGetValue(postPortal, out portal))
                {
                    var move = new AutoMoveBlock();
                    move.from = portal.from;
                    move.to = portal.to;
                    move.block = m_blocks[portal.from.x, portal.from.y];
                    // bGap marks a move between cells that are not side by side by Manhattan
                    // distance. For example, (2,3) to (2,4) has distance 1 and no gap, while (2,3)
                    // to (5,3) has distance 3.
                    if (Mathf.Abs(move.from.x - move.to.x) + Mathf.Abs(move.from.y - move.to.y) > 1)
                        move.bGap = true;
                    else
                        move.bGap = false;
                    m_autoMoveList.Add(move);
                    SetIdleStateEatPos(portal.to);
                    portal.bProcessed = true;
                    if (portal.to.ToInt() != firstPortal)
                        postPortal = portal.to.ToInt();
                    else
                        break;
                }

                // TryGetValue leaves portal null when the walk ended on a missing key rather than
                // on the break at the first key.
                if (portal == null)
                {
                    var f = Position.CreatePosition(postPortal);
                    Debug.LogError("The PortalAuto breaks at " + f.x + "," + f.y);
                }
            }
        }

        if (m_autoMoveList.Count > 0)
        {
            // m_autoMoveStartTime is the shared start for all queued moves; the transporter's
            // framed loop animation runs only in game mode.
            m_autoMoveStartTime = CurTime;
            if (IsGameType())
            {
                GameLogic.Singleton.m_gameTransporter.SetFramedLoop(true);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Makes this area match another. Each non-null block is a new block from CreateBlock filled by
    /// Copy, and null cells stay null. Counters, flags, stage data, special drop counters (via
    /// GetCopy with this area), the random seed and the clock are taken over.
    /// </summary>
    public void AICopyArea(GameArea area)
    {
        for (var x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            for (var y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                if (area.m_blocks[x, y] == null)
                    m_blocks[x, y] = null;
                else
                {
                    m_blocks[x, y] = CreateBlock();
                    m_blocks[x, y].Copy(area.m_blocks[x, y]);
                }
            }

        EatingBlockCount = area.EatingBlockCount;
        DropingBlockCount = area.DropingBlockCount;
        m_bDropFromLeft = area.m_bDropFromLeft;
        m_needProcessDropDownEnd = area.m_needProcessDropDownEnd;
        for (var i = 0; i < GameLogic.BlockCountX; i++)
            m_slopeDropLock[i] = area.m_slopeDropLock[i];
        m_bSlopeLocked = area.m_bSlopeLocked;
        m_needGrowChocolate = area.m_needGrowChocolate;
        PlayingStageData.CopyStageData(area.PlayingStageData, false);
        m_isExchangeMatch = area.m_isExchangeMatch;
        for (var i = 0; i < area.m_specialDropCounter.Length; ++i)
            if (area.m_specialDropCounter[i] != null)
                m_specialDropCounter[i] = area.m_specialDropCounter[i].GetCopy(this);
        m_curEatingID = area.m_curEatingID;
        m_hasAutoPortal = area.m_hasAutoPortal;
        m_needAutoPortalMove = area.m_needAutoPortalMove;
        m_chocolateMachineGrownLeftStep = area.m_chocolateMachineGrownLeftStep;
        m_gameSeed.SetSeed(area.m_gameSeed.GetSeed());
        m_autoMoveStartTime = area.m_autoMoveStartTime;
        Dropping = area.Dropping;
        CurTime = area.CurTime;

        // Array.Copy moves BlockCountX * BlockCountY elements of m_gridDatas, so both arrays must
        // hold at least that many.
        Array.Copy(area.m_gridDatas, m_gridDatas, GameLogic.BlockCountX * GameLogic.BlockCountY);
        m_autoMoveList.Clear();
        foreach (var block in area.m_autoMoveList)
            m_autoMoveList.Add(block);
        m_delayProcessGridSet.Clear();
        foreach (var grid in area.m_delayProcessGridSet)
            m_delayProcessGridSet.Add(grid);
        // The idle check positions are re-added through SetIdleStateEatPos instead of being copied
        // directly.
        m_idleStateCheckList.Clear();
        foreach (var pos in area.m_idleStateCheckList)
            SetIdleStateEatPos(pos);
    }

    /// <summary>
    /// Drops pending chocolate growth, jet and virus requests, generated items, the virus, jet and
    /// bottle maps and the deferred area blocks, and releases StopDropping.
    /// </summary>
    public void OnStageFinished()
    {
        m_needGrowChocolate = false;
        m_needJetingBlock = false;
        m_needSuperVirusRecovery = false;
        m_needVirusFission = false;
        m_needVirusInfect = false;
        m_genItems.Clear();
        m_virusInfects.Clear();
        m_virusFissions.Clear();
        m_jetMap.Clear();
        m_bottleHitMap.Clear();
        m_genAreaBlocks.Clear();
        StopDropping = false;
    }

    //virtual
    public virtual void Collect(TBlockColor color, Position collectPos)
    {
    }

    /// <summary>
    /// Runs the area generation of the special block at pos when the stage's SpecialAreaGenTypes
    /// has an entry for its type. A range of 0 covers the whole board; any other range limits lines
    /// to the cells next to pos and gives the ring count for the circle. actionType 1 fills the
    /// row, 2 the column, 3 both and 4 a spiral; other values do nothing.
    /// </summary>
    private void GenAreaElements(Position pos)
    {
        if (GameLogic.Singleton.IsStageFinish())
        {
            m_genAreaGrid.Clear();
            m_genAreaBlocks.Clear();
            return;
        }

        if (m_blocks[pos.x, pos.y] == null)
            return;
        var type = m_blocks[pos.x, pos.y].special;
        if (!PlayingStageData.SpecialAreaGenTypes.ContainsKey(type))
            return;

        var posVal = pos.ToInt();
        // A center that already has entries in m_genAreaBlocks is skipped; m_genAreaGrid is not
        // checked here.
        if (m_genAreaBlocks.ContainsKey(posVal))
            return;

        var data = PlayingStageData.SpecialAreaGenTypes[type];
        var circleRange = 1;
        int range_xs;
        int range_xe;
        int range_ys;
        int range_ye;
        if (data.range == 0) //全场
        {
            range_xs = GameLogic.BlockXStart;
            range_xe = GameLogic.BlockXEnd;
            range_ys = GameLogic.BlockYStart;
            range_ye = GameLogic.BlockYEnd;
        }
        else
        {
            range_xs = pos.x - 1;
            range_xe = pos.x + 1;
            range_ys = pos.y - 1;
            range_ye = pos.y + 1;
            circleRange = data.range;
        }

        //方向放置
        if (data.actionType == 1)
        {
            CreateLine(false, pos.x, pos.y, range_xs, range_xe, data, pos);
        }
        else if (data.actionType == 2)
        {
            CreateLine(true, pos.y, pos.x, range_ys, range_ye, data, pos);
        }
        else if (data.actionType == 3)
        {
            CreateLine(false, pos.x, pos.y, range_xs, range_xe, data, pos);
            CreateLine(true, pos.y, pos.x, range_ys, range_ye, data, pos);
        }
        else if (data.actionType == 4)
        {
            CreateCircle(pos, circleRange, data, pos);
        }
    }

    /// <summary>
    /// Generates along one line through centerPos: first from the center out to posEnd, then from
    /// the cell before the center back to posStart. For a row, x is the moving coordinate and y the
    /// fixed one; for a column the caller passes them swapped and the calls swap them back, so
    /// CreateReachElements always gets (column, row). dealIndex restarts for the second half, so
    /// both halves animate outward from the center at the same times. Entries marked
    /// genInStopDroping go to m_genAreaBlocks and the rest to m_genAreaGrid, both under the
    /// center's int key.
    /// </summary>
    private void CreateLine(bool isColumn, int x, int y, int posStart, int posEnd, AreaGenConfig data,
        Position centerPos)
    {
        var posVal = centerPos.ToInt();
        var dealIndex = 0;
        for (var i = x; i <= posEnd; i++)
        {
            DelyGen gen;
            if (!isColumn)
                gen = CreateReachElements(data, ref dealIndex, i, y, centerPos);
            else
                gen = CreateReachElements(data, ref dealIndex, y, i, centerPos);
            if (gen != null)
            {
                if (gen.genInStopDroping)
                {
                    if (!m_genAreaBlocks.ContainsKey(posVal))
                        m_genAreaBlocks.Add(posVal, new List<DelyGen>());
                    m_genAreaBlocks[posVal].Add(gen);
                }
                else
                {
                    if (!m_genAreaGrid.ContainsKey(posVal))
                        m_genAreaGrid.Add(posVal, new List<DelyGen>());
                    m_genAreaGrid[posVal].Add(gen);
                }
            }
        }

        dealIndex = 0;
        for (var i = x - 1; i >= posStart; i--)
        {
            if (i < 0)
                continue;
            DelyGen gen;
            if (!isColumn)
                gen = CreateReachElements(data, ref dealIndex, i, y, centerPos);
            else
                gen = CreateReachElements(data, ref dealIndex, y, i, centerPos);
            if (gen != null)
            {
                if (gen.genInStopDroping)
                {
                    if (!m_genAreaBlocks.ContainsKey(posVal))
                        m_genAreaBlocks.Add(posVal, new List<DelyGen>());
                    m_genAreaBlocks[posVal].Add(gen);
                }
                else
                {
                    if (!m_genAreaGrid.ContainsKey(posVal))
                        m_genAreaGrid.Add(posVal, new List<DelyGen>());
                    m_genAreaGrid[posVal].Add(gen);
                }
            }
        }
    }

    /// <summary>
    /// Visits the square of circleNum rings around posStart in spiral order, center first, skips
    /// cells off the board, and spaces the animation 0.05 apart. Reading the map from spiral index
    /// to offset in ascending key order gives that order. The walk also ends when it reaches
    /// posEnd.
    /// </summary>
    private void CreateCircle(Position posStart, int circleNum, AreaGenConfig data, Position centerPos)
    {
        var posVal = Position.ToInt(posStart.x, posStart.y);
        var posEnd = new Position(posStart.x - (circleNum - 1), posStart.y + (circleNum - 1) + 1);
        var map = new Dictionary<int, Position>();
        var posDefs = new List<Position>();
        for (var i = -circleNum; i <= circleNum; i++)
        for (var j = -circleNum; j <= circleNum; j++)
            map.Add(spiral(j, i), new Position(j, i));
        foreach (var k in map.Keys.OrderBy(p => p))
            posDefs.Add(map[k]);
        var dealIndex = 0;
        for (var j = 0; j < posDefs.Count; j++)
        {
            var pos = new Position(posStart.x + posDefs[j].x, posStart.y + posDefs[j].y);
            if (pos.x >= GameLogic.BlockXStart && pos.x <= GameLogic.BlockXEnd &&
                pos.y >= GameLogic.BlockYStart && pos.y <= GameLogic.BlockYEnd)
            {
                var gen = CreateReachElements(data, ref dealIndex, pos.x, pos.y, centerPos, 0.05f);
                if (gen != null)
                {
                    if (gen.genInStopDroping)
                    {
                        if (!m_genAreaBlocks.ContainsKey(posVal))
                            m_genAreaBlocks.Add(posVal, new List<DelyGen>());
                        m_genAreaBlocks[posVal].Add(gen);
                    }
                    else
                    {
                        if (!m_genAreaGrid.ContainsKey(posVal))
                            m_genAreaGrid.Add(posVal, new List<DelyGen>());
                        m_genAreaGrid[posVal].Add(gen);
                    }
                }

                if (pos.x == posEnd.x && pos.y == posEnd.y)
                    break;
            }
        }
    }

    /// <summary>
    /// Decides what data's elementType does to (x, y) and returns a DelyGen describing it, or null
    /// when nothing applies. Jelly and double jelly are applied to the stage at once; other grid
    /// flags and special blocks are only described and marked genInStopDroping for later. Grid
    /// flags need GridData above 0 at the cell, read from GameLogic.Singleton's stage data.
    /// dealIndex counts only returned entries, so genTime = animSpace * dealIndex has no gaps: the
    /// third entry with the default 0.1 gets 0.2.
    /// </summary>
    private DelyGen CreateReachElements(AreaGenConfig data, ref int dealIndex, int x, int y, Position centerPos,
        float animSpace = 0.1f)
    {
        if (x < GameLogic.BlockXStart || x > GameLogic.BlockXEnd || y < GameLogic.BlockYStart || y > GameLogic.BlockYEnd)
            return null;

        GridFlag flag;
        TSpecialBlock sp;
        GetGenData(data, out flag, out sp);
        var delyGen = new DelyGen
        {
            genFlag = flag,
            genSpecial = sp
        };
        var reachFlag = false;
        if (flag != GridFlag.NotGenerateCap)
        {
            if (GameLogic.Singleton.PlayingStageData.GridData[x, y] > 0)
            {
                if (flag != GridFlag.Jelly && flag != GridFlag.JellyDouble)
                {
                    reachFlag = true;
                    delyGen.genInStopDroping = true;
                }
                else
                {
                    // Jelly upgrades: a new double jelly replaces a single one, and single jelly
                    // on single jelly becomes double. Single jelly on a cell already holding
                    // double jelly returns null, and double on double changes nothing and also
                    // returns null.
                    var bSet = !PlayingStageData.CheckFlag(x, y, flag);
                    if (bSet)
                    {
                        if (flag == GridFlag.JellyDouble)
                            PlayingStageData.ClearFlag(x, y, GridFlag.Jelly);
                        if (flag == GridFlag.Jelly && PlayingStageData.CheckFlag(x, y, GridFlag.JellyDouble))
                            return null;
                        PlayingStageData.AddFlag(x, y, flag);
                        if (IsGameType())
                            GameLogic.Singleton.ProcessGridSprites(x, y);
                        PlayingStageData.RefreshJellyCount();
                        reachFlag = true;
                        delyGen.genInStopDroping = false;
                    }
                    else if (flag == GridFlag.Jelly)
                    {
                        PlayingStageData.ClearFlag(x, y, GridFlag.Jelly);
                        PlayingStageData.AddFlag(x, y, GridFlag.JellyDouble);
                        if (IsGameType())
                            GameLogic.Singleton.ProcessGridSprites(x, y);
                        PlayingStageData.RefreshJellyCount();
                        reachFlag = true;
                        delyGen.genInStopDroping = false;
                    }
                }

                // CalcPowerDownAndGridElements runs after any accepted grid flag, including
                // deferred ones that have not been applied yet.
                if (reachFlag)
                    CalcPowerDownAndGridElements();
            }
        }
        else if (sp != TSpecialBlock.Normal)
        {
            // Special blocks get no grid check here; whether the cell can take them is decided in
            // GenAreaBlockWhenDropEnd.
            reachFlag = true;
            delyGen.genInStopDroping = true;
        }

        if (reachFlag)
        {
            delyGen.genTime = animSpace * dealIndex;
            delyGen.x = x;
            delyGen.y = y;
            dealIndex++;

            return delyGen;
        }

        return null;
    }

    /// <summary>
    /// Applies the deferred entries in m_genAreaBlocks. An entry is cancelled by setting it to null
    /// when its cell is caged, in a treasure box, behind a closed round door, empty, holds a
    /// special block, or already has the flag. A flag entry adds the flag, swaps GenerateCap for
    /// NotGenerateCap and refreshes the cell. A special entry turns the normal block into that
    /// special, with its counter's hit count and indirect-eat setting. Cancelled entries stay in
    /// the lists as null.
    /// </summary>
    private void GenAreaBlockWhenDropEnd()
    {
        foreach (var pair in m_genAreaBlocks)
        {
            for (var i = 0; i < pair.Value.Count; i++)
            {
                var gen = pair.Value[i];
                var block = m_blocks[gen.x, gen.y];
                if (PlayingStageData.CheckFlag(gen.x, gen.y, GridFlag.Cage) ||
                    PlayingStageData.CheckFlag(gen.x, gen.y, GridFlag.TreasureBox) ||
                    block == null || (block.special != TSpecialBlock.Normal && block != null))
                    pair.Value[i] = null;
                else if (PlayingStageData.CheckFlag(gen.x, gen.y, GridFlag.RoundDoor) &&
                         !m_gridDatas[gen.x, gen.y].doorOpen)
                    pair.Value[i] = null;
                else if (gen.genFlag != GridFlag.NotGenerateCap)
                {
                    if (PlayingStageData.CheckFlag(gen.x, gen.y, gen.genFlag))
                        pair.Value[i] = null;
                    else
                    {
                        PlayingStageData.AddFlag(gen.x, gen.y, gen.genFlag);
                        PlayingStageData.ClearFlag(gen.x, gen.y, GridFlag.GenerateCap);
                        PlayingStageData.AddFlag(gen.x, gen.y, GridFlag.NotGenerateCap);
                        MakeBlockFree(gen.x, gen.y);
                        RefreshGridData(gen.x, gen.y);
                    }
                }
                else if (gen.genSpecial != TSpecialBlock.Normal)
                {
                    if (block.special == gen.genSpecial)
                        pair.Value[i] = null;
                    else
                    {
                        var counter = GetSpecialCounter(gen.genSpecial);
                        block.special = gen.genSpecial;
                        block.specialHitCount = counter.config.hitCount;
                        block.IndirectionEat = counter.config.needIndirectionEat;
                        counter.currentCount++;
                    }
                }
            }
        }

        // Surviving entries are renumbered 0.05 apart in list order, so cancelled ones leave no
        // pause in the animation.
        foreach (var pair in m_genAreaBlocks)
        {
            var index = 0;
            for (var i = 0; i < pair.Value.Count; i++)
            {
                var gen = pair.Value[i];
                if (gen != null)
                {
                    gen.genTime = 0.05f * index;
                    index++;
                }
            }
        }

        // Stone and chocolate totals are recounted because flag entries may have added either.
        PlayingStageData.CalcStoneCount();
        PlayingStageData.CalcChocoCount();
    }

    /// <summary>
    /// Maps data.elementType to one grid flag or one special block. NotGenerateCap and Normal act
    /// as the "none" values, and a type with no case leaves both, which makes CreateReachElements
    /// return null. Types 1, 13 and 14 all give single jelly.
    /// </summary>
    private static void GetGenData(AreaGenConfig data, out GridFlag genFLag, out TSpecialBlock genSp)
    {
        genFLag = GridFlag.NotGenerateCap;
        genSp = TSpecialBlock.Normal;
        switch (data.elementType)
        {
            case 1:
            case 13:
            case 14:
                genFLag = GridFlag.Jelly;
                break;
            case 2:
                genFLag = GridFlag.JellyDouble;
                break;
            case 3:
                genFLag = GridFlag.Stone;
                break;
            case 4:
                genFLag = GridFlag.Stone2;
                break;
            case 5:
                genFLag = GridFlag.Chocolate;
                break;
            case 6:
                genSp = TSpecialBlock.Bomb;
                break;
            case 7:
                genSp = TSpecialBlock.EatLineDir0;
                break;
            case 8:
                genSp = TSpecialBlock.EatLineDir1;
                break;
            case 9:
                genSp = TSpecialBlock.WenXiang;
                break;
            case 10:
                genSp = TSpecialBlock.Bee;
                break;
            case 11:
                genSp = TSpecialBlock.Virus;
                break;
            case 12:
                genSp = TSpecialBlock.FissionVirus;
                break;
        }
    }

    /// <summary>
    /// Numbers the cell at offset (x, y) along a square spiral from the center: (0,0) is 1, and
    /// ring k ≥ 1 holds the values after (2k-1)^2 up to (2k+1)^2. For ring 1: (1,0)=2, (1,1)=3,
    /// (0,1)=4, (-1,1)=5, (-1,0)=6, (-1,-1)=7, (0,-1)=8, (1,-1)=9; ring 2 then starts with
    /// (2,-1)=10. Each offset in the square gets a distinct value, so map.Add in CreateCircle sees
    /// no duplicate keys.
    /// </summary>
    private static int spiral(int x, int y)
    {
        var ls = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
        var count = (ls * 2 + 1) * (ls * 2 + 1);

        if (y == -ls) return count + (x + y);
        if (x == -ls) return count + (3 * x - y);
        if (y == ls) return count + (-x - 5 * y);

        return count + (-7 * x + y);
    }

    /// <summary>
    /// Splits every fission virus whose hit count has reached 0: the cell becomes a plain Virus
    /// with the Virus counter's settings, then the first usable neighbour in TDirection order 0 to
    /// 3 is infected. m_virusFissions maps each split cell to the infected cell or to
    /// Position.UnAvailablePos. Returns true when any split happened. DropingBlockCount is raised
    /// by the number of splits, and OnVirusFissionEnd takes that count back off.
    /// </summary>
    public bool VirusFission()
    {
        m_needVirusFission = false;
        m_virusFissions.Clear();
        // Outside game mode the stage-finish check is skipped.
        if (IsGameType() && GameLogic.Singleton.IsStageFinish())
            return false;

        for (var x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            for (var y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                var posVirus = new Position(x, y);
                var blockVirus = m_blocks[posVirus.x, posVirus.y];
                if (blockVirus == null || blockVirus.special != TSpecialBlock.FissionVirus ||
                    blockVirus.specialHitCount > 0 || PlayingStageData.CheckFlag(posVirus.x, posVirus.y, GridFlag.TreasureBox))
                    continue;
                if (PlayingStageData.CheckFlag(posVirus.x, posVirus.y, GridFlag.RoundDoor) && !m_gridDatas[posVirus.x, posVirus.y].doorOpen)
                    continue;
                var virusCounter = GetSpecialCounter(TSpecialBlock.Virus);
                virusCounter.currentCount++;
                virusCounter.dropDownCount++;
                blockVirus.special = TSpecialBlock.Virus;
                blockVirus.IndirectionEat = virusCounter.config.needIndirectionEat;
                blockVirus.specialHitCount = virusCounter.config.hitCount;
                m_virusFissions.Add(posVirus, Position.UnAvailablePos);
                //尝试从 上，右，下。左 的顺序搜索能够感染病毒的位置
                var m_virusInfectPos = Position.UnAvailablePos;
                for (var i = 0; i < 4; i++)
                {
                    var dir = i % 4;
                    m_virusInfectPos = GameLogic.GoTo(new Position(posVirus.x, posVirus.y), (TDirection)dir, 1);
                    // A neighbour is usable only if it passes CheckPosAvailable, is not caged,
                    // boxed or behind a closed round door, and holds a coloured block that is not
                    // dropping.
                    if (!CheckPosAvailable(m_virusInfectPos))
                    {
                        m_virusInfectPos = Position.UnAvailablePos;
                        continue;
                    }
                    if (PlayingStageData.CheckFlag(m_virusInfectPos.x, m_virusInfectPos.y, GridFlag.Cage))
                    {
                        m_virusInfectPos = Position.UnAvailablePos;
                        continue;
                    }
                    if (PlayingStageData.CheckFlag(m_virusInfectPos.x, m_virusInfectPos.y, GridFlag.TreasureBox))
                    {
                        m_virusInfectPos = Position.UnAvailablePos;
                        continue;
                    }

                    if (PlayingStageData.CheckFlag(m_virusInfectPos.x, m_virusInfectPos.y, GridFlag.RoundDoor) && !m_gridDatas[m_virusInfectPos.x, m_virusInfectPos.y].doorOpen)
                    {
                        m_virusInfectPos = Position.UnAvailablePos;
                        continue;
                    }
                    var block = m_blocks[m_virusInfectPos.x, m_virusInfectPos.y];
                    if (block == null)
                    {
                        m_virusInfectPos = Position.UnAvailablePos;
                        continue;
                    }
                    if (block.color == TBlockColor.None)
                    {
                        m_virusInfectPos = Position.UnAvailablePos;
                        continue;
                    }
                    if (block.IsDroping())
                    {
                        m_virusInfectPos = Position.UnAvailablePos;
                        continue;
                    }

                    virusCounter.currentCount++;
                    virusCounter.dropDownCount++;
                    // The infected block keeps its special, colour and hit count in the save
                    // fields, then becomes a colourless Virus that needs indirect eating. The
                    // Virus counter rises once for the split cell and once more for each
                    // infection.
                    block.saveSpecial = block.special;
                    block.saveColor = block.color;
                    block.saveSpecialHitCount = block.specialHitCount;
                    block.special = TSpecialBlock.Virus;
                    block.color = TBlockColor.None;
                    block.IndirectionEat = true;
                    block.specialHitCount = virusCounter.config.hitCount;
                    break;
                }
                m_virusFissions[posVirus] = m_virusInfectPos;
            }

        DropingBlockCount += m_virusFissions.Count;
        return m_virusFissions.Count > 0;
    }
    /// <summary>
    /// Ends a fission animation: takes the passed count of fissions off DropingBlockCount, undoing
    /// what VirusFission added, and requests drop-end processing.
    /// </summary>
    public void OnVirusFissionEnd(int fissionCount)
    {
        m_needProcessDropDownEnd = true;
        DropingBlockCount -= fissionCount;
    }

    /// <summary>
    /// Ends an infection animation the same way, then releases StopDropping and runs DropDown right
    /// away.
    /// </summary>
    public void OnVirusInfectEnd(int infectCount)
    {
        m_needProcessDropDownEnd = true;
        DropingBlockCount -= infectCount;
        StopDropping = false;
        //这人的逻辑放在这里是为了保证在 block 降落前都还能被吃
        DropDown();
    }

    /// <summary>
    /// Ends a jet animation: takes jetCount off DropingBlockCount and requests drop-end processing.
    /// </summary>
    public void OnJetBlockEnd(int jetCount)
    {
        m_needProcessDropDownEnd = true;
        DropingBlockCount -= jetCount;
    }

    /// <summary>
    /// Restores super viruses that were hit down to 1. Each call on such a block either raises
    /// WaitingStep or, when it is already 1, sets the hit count back to 2 and WaitingStep to 0. A
    /// block with WaitingStep 0 therefore recovers on the second call. In game mode its sprite is
    /// refreshed, its eye animation's isPlaying is cleared and Wink is called.
    /// </summary>
    private void SuperVirusRecovery()
    {
        m_needSuperVirusRecovery = false;
        for (var x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            for (var y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                if (m_blocks[x, y] != null)
                {
                    var blockVirus = m_blocks[x, y];
                    if (blockVirus.special == TSpecialBlock.SuperVirus && blockVirus.specialHitCount == 1)
                    {
                        if (blockVirus.WaitingStep == 1)
                        {
                            blockVirus.specialHitCount = 2;
                            blockVirus.WaitingStep = 0;
                            if (IsGameType())
                            {
                                blockVirus.RefreshBlockSprite();
                                var gameBlock = (GameBlock)blockVirus;
                                gameBlock.m_eyeAnim.isPlaying = false;
                                gameBlock.Wink();
                            }
                        }
                        else
                            blockVirus.WaitingStep++;
                    }
                }
            }
        }
    }
}
