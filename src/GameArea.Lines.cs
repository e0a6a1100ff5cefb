/*
 * Detects and carries out matches on the block grid and runs the board effects of line bombs, X
 * bombs, rainbows, random boxes and viruses. EatLine asks CheckEatLine whether a cell completes a
 * match. CheckEatLine fills the shared allEatBlockPos buffer, using eatBlockPos as per-direction
 * scratch space, and picks the special to create and where to create it. EatLine then eats the
 * collected cells. EatDirLine, BigXBomb, EatALLDirLine and EatAColor eat lines or colours, and
 * GenRandomBox and HitVirus replace a cell's content. All of them edit m_blocks and m_gridDatas in
 * place, and IsGameType() gates the visual effects while the other mode reports to AICollect.
 */
using System;
using System.Linq;
using UnityEngine;

/**
 * <summary>游戏地图</summary>
 */
public partial class GameArea
{
    /// <summary>
    /// Replaces the content of the block at pos with a newly rolled random box. The block is reset,
    /// GenRandomBox picks and applies the new content, and a drop-down end pass is flagged. Once
    /// the stage is finished, nothing changes.
    /// </summary>
    private void HitRandomBox(Position pos)
    {
        // 如果已经胜利了，那么什么都不需要做了
        if (GameLogic.Singleton.IsStageFinish())
        {
            return;
        }

        LogicBlock block = m_blocks[pos.x, pos.y];
        // Clears the hit marker left by the hit that opened the box, before Reset and the new
        // roll.
        block.hitBy = HitType.None;
        block.Reset();

        // A fresh Position copy is passed, so GenRandomBox works on its own value.
        GenRandomBox(block, new Position(pos.x, pos.y));

        // Sets the same pending drop-down end flag that HitVirus sets after changing a grid in
        // place.
        m_needProcessDropDownEnd = true;


        // Animation and particles run only in game mode; HitVirus shows that the other mode
        // reports to AICollect instead.
        if (IsGameType())
        {
            block.StopAnim();
            GameLogic.Singleton.AddGridParticleEffect(CapsConfig.AddSpecialEffect,
                GameUitil.GetEatAudioStr(block.special), new Position(pos.x, pos.y));
        }
        block.RefreshBlockSprite();
    }

    /// <summary>
    /// Removes a virus from the block at pos. If the block's saved special was Virus itself, the
    /// block simply becomes Normal. Otherwise the special, colour and hit count stored in the save
    /// fields are put back. The block is then set to Normal state and queued for the idle-state
    /// check. In game mode it is scored with an effect and progress; otherwise the Virus colour is
    /// reported to AICollect.
    /// </summary>
    public void HitVirus(Position pos)
    {
        LogicBlock block = m_blocks[pos.x, pos.y];
        block.IndirectionEat = false;
        if (block.saveSpecial == TSpecialBlock.Virus)
        {
            // Only the special is reset on this path; color and specialHitCount keep their current
            // values.
            block.special = TSpecialBlock.Normal;
        }
        else
        {
            block.special = block.saveSpecial;
            block.color = block.saveColor;
            block.specialHitCount = block.saveSpecialHitCount;
        }
        block.CurState = BlockState.Normal;
        block.hitBy = HitType.None;
        block.IndirectionEat = false;
        m_needProcessDropDownEnd = true;
        block.RefreshBlockSprite();
        SetIdleStateEatPos(pos);

        if (IsGameType())
        {
            // The eat effect and progress use the same WenXiang constants as a WenXiang eaten by a
            // line in EatDirLine.
            GameLogic.Singleton.AddGridParticleEffect(CapsConfig.WenXingEatEffect, "EatHex", pos);
            GameLogic.Singleton.AddProgress(CapsConfig.EatWenXiang, pos.x, pos.y);
        }
        else
        {
            GameLogic.Singleton.AICollect(TBlockColor.Virus);
        }
    }


    /**
     * <summary>生成随机道具</summary>
     */
    private void GenRandomBox(LogicBlock block, Position p)
    {
        // boxType selects a case of the switch below: 0 line bomb, 1 Bomb, 2 XBomb, 3 Rainbow, 4
        // to 6 stone grids, 7 WenXiang, 8 caged block, 9 TimeBomb and 10 plain block.
        int boxType = 0;
        if (PlayingStageData.RandBoxConfig == null)
        {
            // With no stage table the roll is Next() % 10, which gives 0 to 9 for a non-negative
            // Next(), so this path never produces the plain block of case 10.
            boxType = m_gameSeed.Next() % 10;
        }
        else
        {
            // RandBoxConfig is read as flat pairs of type then weight; an odd trailing element
            // falls outside the Length / 2 bound and is ignored.
            int totalWeight = 0;
            int count = 0;
            for (int i = 0; i < PlayingStageData.RandBoxConfig.Length / 2; i++)
            {
                // Only the weights of the first ten pairs add up to totalWeight, while the pick
                // loop below walks every pair.
                if (count == 10)
                {
                    break;
                }
                totalWeight += PlayingStageData.RandBoxConfig[i * 2 + 1];
                count++;
            }

            // Example: a table {0,3, 1,1} gives totalWeight 4. A ranNum of 0 to 2 drops below zero
            // at the first pair and picks type 0. A ranNum of 3 reaches 0 after the first pair and
            // -1 after the second, and picks type 1.
            int ranNum = m_gameSeed.Next(0, totalWeight);
            // If the subtraction never drops below zero, boxType keeps its initial value of 0.
            for (int i = 0; i < PlayingStageData.RandBoxConfig.Length / 2; i++)
            {
                ranNum -= PlayingStageData.RandBoxConfig[i * 2 + 1];
                if (ranNum < 0)
                {
                    boxType = PlayingStageData.RandBoxConfig[i * 2];
                    break;
                }
            }
        }

        // Values outside 0 to 10 fall back to 10, a plain block with a random colour.
        if (boxType < 0 || boxType > 10)
        {
            boxType = 10;
        }

        switch (boxType)
        {
            case 0:
                // Case 0 uses a second roll of the same generator to choose between the two
                // line-bomb orientations.
                if (m_gameSeed.Next() % 2 == 0)
                {
                    block.special = TSpecialBlock.EatLineDir0;
                }
                else
                {
                    block.special = TSpecialBlock.EatLineDir1;
                }

                // Every coloured result takes its colour from GetRandomColor.
                block.color = GetRandomColor();
                block.RefreshBlockSprite();
                break;
            case 1:
                block.special = TSpecialBlock.Bomb;
                block.color = GetRandomColor();
                block.RefreshBlockSprite();
                break;
            case 2:
                block.special = TSpecialBlock.XBomb;
                block.color = GetRandomColor();
                block.RefreshBlockSprite();
                break;
            case 3:
                // Case 3 assigns no colour, so the Rainbow keeps whatever colour the block has
                // after Reset.
                block.special = TSpecialBlock.Rainbow;
                block.RefreshBlockSprite();
                break;
            case 4:
                // Cases 4 to 6 put a stone of the matching level on the grid. The block is
                // released with MakeBlockFree, and the local reference is set to null. This skips
                // the counter update after the switch and sends the grid to RefreshGridData
                // instead.
                MakeBlockFree(p.x, p.y);
                PlayingStageData.AddFlag(p.x, p.y, GridFlag.Stone);

                if (IsGameType())
                {
                    GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
                }

                block = null;
                break;
            case 5:
                MakeBlockFree(p.x, p.y);
                PlayingStageData.AddFlag(p.x, p.y, GridFlag.Stone2);

                if (IsGameType())
                {
                    GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
                }

                block = null;
                break;
            case 6:
                MakeBlockFree(p.x, p.y);
                PlayingStageData.AddFlag(p.x, p.y, GridFlag.Stone3);

                if (IsGameType())
                {
                    GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
                }

                block = null;
                break;
            case 7:
                // A WenXiang gets no colour here; its IndirectionEat and hit count come from its
                // special counter config after the switch.
                block.special = TSpecialBlock.WenXiang;
                block.RefreshBlockSprite();
                break;
            case 8:
                block.color = GetRandomColor();
                block.special = TSpecialBlock.Normal;
                // Case 8 keeps a plain coloured block but locks it and flags the grid as Cage.
                // EatAColor's cage rule then still lets this block be eaten.
                block.CurState = BlockState.Locked;
                PlayingStageData.AddFlag(p.x, p.y, GridFlag.Cage);
                block.RefreshBlockSprite();
                if (IsGameType())
                {
                    GameLogic.Singleton.ProcessGridSprites(p.x, p.y, true);
                }
                break;
            case 9:
                block.special = TSpecialBlock.TimeBomb;
                block.color = GetRandomColor();
                // A stage TimeBombCountDown of 0 is replaced by 10 for this block.
                if (GlobalVars.CurStageData.TimeBombCountDown == 0)
                {
                    block.TimeBombCountDown = 10;
                }
                else
                {
                    block.TimeBombCountDown = GlobalVars.CurStageData.TimeBombCountDown;
                }
                // Unlike the other cases, the TimeBomb sprite is refreshed only in game mode.
                if (IsGameType())
                {
                    block.RefreshBlockSprite();
                }
                break;
            case 10:
                block.special = TSpecialBlock.Normal;
                block.color = GetRandomColor();
                block.RefreshBlockSprite();
                break;
        }

        if (block != null)
        {
            // Each non-normal result increments both counts of its special counter and takes
            // IndirectionEat and specialHitCount from that counter's config. EatLine decrements
            // both counts when it overwrites a cell's special.
            if (block.special != TSpecialBlock.Normal)
            {
                var counter = GetSpecialCounter(block.special);
                counter.currentCount++;
                counter.dropDownCount++;
                block.IndirectionEat = counter.config.needIndirectionEat;
                block.specialHitCount = counter.config.hitCount;
            }
            // The eat start time is zeroed and the position is queued on m_idleStateCheckList, so
            // the new content gets checked like a settled block.
            block.m_eatStartTime = 0f;
            SetIdleStateEatPos(p);
        }
        else if(boxType != 8)
        {
            // This branch is reached for the stone results, whose grid data is rebuilt after the
            // flag was added.
            RefreshGridData(p.x, p.y);
        }
    }



    /// <summary>
    /// Returns true when the block at position is part of a same-colour run of three or more cells
    /// in any direction from EDir_Up to EDir_Left. The run is counted on both sides of position.
    /// Unlike CheckEatLine, this method applies no availability, treasure-box or round-door checks
    /// and relies on GetBlockColor alone.
    /// </summary>
    public bool IsHaveLine(Position position)
    {
        var color = GetBlockColor(position);
        // A colourless cell can never be in a line.
        if (color == TBlockColor.None)
        {
            return false;
        }
        for (TDirection dir = TDirection.EDir_Up; dir <= TDirection.EDir_Left; dir += 1)
        {
            // The count starts at 1 for position and is not reset between the forward and reverse
            // walks, so it measures the whole run through position. One matching cell on each side
            // already gives 3.
            int sameColorCount = 1;
            var tmpPos = position;
            while (true)
            {
                tmpPos = GameLogic.GoTo(tmpPos, dir);
                if (GetBlockColor(tmpPos) != color)
                {
                    break;
                }
                sameColorCount += 1;
                if (sameColorCount >= 3)
                {
                    return true;
                }
            }
            tmpPos = position;
            while (true)
            {
                // The reverse walk covers the opposite side of the same axis and adds to the count
                // already made by the forward walk.
                tmpPos = GameLogic.GoTo(tmpPos, GameLogic.GetOtherDirection(dir));
                if (GetBlockColor(tmpPos) != color)
                {
                    break;
                }
                sameColorCount += 1;
                if (sameColorCount >= 3)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Maps a corner index to a 2x2 square that has the position as one corner. The return value is
    /// the diagonal toward the far cell, dir1 is always Up or Down, and dir2 is always Left or
    /// Right. Index 0 gives up-left, 1 down-left, 2 up-right, and any other value down-right.
    /// </summary>
    TDirection GetSquareCheckDir(int i, out TDirection dir1, out TDirection dir2)
    {
        if (i == 0)
        {
            dir1 = TDirection.EDir_Up;
            dir2 = TDirection.EDir_Left;
            return TDirection.EDir_LeftUp;        
        }
        else if (i == 1)
        {
            dir1 = TDirection.EDir_Down;
            dir2 = TDirection.EDir_Left;
            return TDirection.EDir_LeftDown;
        }
        else if (i == 2)
        {
            dir1 = TDirection.EDir_Up;
            dir2 = TDirection.EDir_Right;
            return TDirection.EDir_UpRight;
        }
        else
        {
            dir1 = TDirection.EDir_Down;
            dir2 = TDirection.EDir_Right;
            return TDirection.EDir_DownRight;
        }

    }

    /// <summary>
    /// 消除行列方块
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public bool CheckEatLine(Position position, Position[] allEatBlockPos, out TSpecialBlock genSpecial, out Position posToGenSpecial, out int maxCountInSameDir, out int sameColorCount, out int scoreKItem)
    {
        // Decides whether a match happens at position, without eating anything. On return,
        // allEatBlockPos[0..sameColorCount-1] holds position followed by the cells to eat, and
        // maxCountInSameDir is the longest single run through position. genSpecial is the special
        // to create, Normal for none, and posToGenSpecial says where to create it. scoreKItem is 4
        // for no special or FlyBomb, 3 for Rainbow, 2 for either bomb and 1 for a line bomb.
        genSpecial = TSpecialBlock.Normal;
        posToGenSpecial = Position.UnAvailablePos;
        maxCountInSameDir = 1;
        sameColorCount = 1;
        scoreKItem = 4;
        // eatBlockPos is scratch space reused by every direction; only runs of three or more are
        // copied out of it into allEatBlockPos.
        eatBlockPos[0] = position;
        allEatBlockPos[0] = position;
        var color = GetBlockColor(position);
        // Colours above NotInUse, and None, never match.
        if (color > TBlockColor.NotInUse || color == TBlockColor.None)
        {
            return false;
        }
        // isSquare becomes true when some direction has matching cells on both sides of position,
        // which means position lies inside a run rather than at its end.
        var isSquare = false;
        var maxDir = TDirection.EDir_Up;

        for (TDirection dir = TDirection.EDir_Up; dir <= TDirection.EDir_Left; dir += 1)
        {
            int sameColorCountInCurDir = 1;

            var tmpPos = position;
            var findSuccess = false;
            while (true)
            {
                tmpPos = GameLogic.GoTo(tmpPos, dir);
                // A walk stops at the first unavailable grid, different colour, treasure box, or
                // round door that is not open, and the stopping cell is not included.
                if (!CheckPosAvailable(tmpPos))
                {
                    break;
                }
                if (GetBlockColor(tmpPos) != color)
                {
                    break;
                }

                if (PlayingStageData.CheckFlag(tmpPos.x, tmpPos.y, GridFlag.TreasureBox))
                {
                    break;
                }
                if (PlayingStageData.CheckFlag(tmpPos.x, tmpPos.y, GridFlag.RoundDoor))
                {
                    if (!m_gridDatas[tmpPos.x, tmpPos.y].doorOpen)
                    {
                        break;
                    }
                }
                // Index 0 stays position; each walk writes the cells it finds from index 1 onward,
                // and the reverse walk continues after the forward one.
                eatBlockPos[sameColorCountInCurDir] = tmpPos;
                sameColorCountInCurDir += 1;
                findSuccess = true;
            }
            tmpPos = position;
            while (true)
            {
                var inverseDir = GameLogic.GetOtherDirection(dir);
                tmpPos = GameLogic.GoTo(tmpPos, inverseDir);
                if (!CheckPosAvailable(tmpPos))
                {
                    break;
                }
                if (GetBlockColor(tmpPos) != color)
                {
                    break;
                }

                if (PlayingStageData.CheckFlag(tmpPos.x, tmpPos.y, GridFlag.TreasureBox))
                {
                    break;
                }
                if (PlayingStageData.CheckFlag(tmpPos.x, tmpPos.y, GridFlag.RoundDoor))
                {
                    if (!m_gridDatas[tmpPos.x, tmpPos.y].doorOpen)
                    {
                        break;
                    }
                }
                eatBlockPos[sameColorCountInCurDir] = tmpPos;

                sameColorCountInCurDir += 1;
                // It takes just one direction whose forward walk also found a cell for isSquare to
                // be set.
                if (findSuccess)
                {
                    isSquare = true;
                }
            }

            // Because the test is strict, the first direction that reaches the maximum stays
            // maxDir when directions tie.
            if (sameColorCountInCurDir > maxCountInSameDir)
            {
                maxCountInSameDir = sameColorCountInCurDir;
                maxDir = dir;
            }

            // Runs shorter than three are neither eaten nor collected. A longer run appends its
            // cells after those already gathered, skipping index 0. Example: two directions that
            // each hold a run of 3 give sameColorCount 1 + 2 + 2 = 5.
            if (sameColorCountInCurDir >= 3)
            {
                for (int i = 1; i < sameColorCountInCurDir; i++)
                {
                    allEatBlockPos[i + sameColorCount - 1] = eatBlockPos[i];
                }

                sameColorCount += sameColorCountInCurDir - 1;
            }

        }

        // No direction has even one matching neighbour, so neither a line nor a square is
        // possible.
        if (maxCountInSameDir < 2)
        {
            return false;
        }

        // The checks run in priority order: a straight run of five or more, then a total of five
        // or more with position inside a run, then exactly five cells in total, then a straight
        // run of exactly four, and finally the optional 2x2 square.
        if (maxCountInSameDir >= 5)
        {
            genSpecial = TSpecialBlock.Rainbow;
            scoreKItem = 3;
        }
        else if (sameColorCount >= 5 && isSquare)
        {
            genSpecial = TSpecialBlock.XBomb;
            scoreKItem = 2;
        }
        else if (sameColorCount == 5)
        {
            //只有中间一条十字线形的就大炸弹
            genSpecial = TSpecialBlock.Bomb;
            scoreKItem = 2;
        }
        else if (maxCountInSameDir == 4)
        {
            //正好4个做横线或者竖线
            if (maxDir == TDirection.EDir_Up || maxDir == TDirection.EDir_Down)
            {
                // A longest run along Up or Down yields EatLineDir1, and one along Right or Left
                // yields EatLineDir0.
                genSpecial = TSpecialBlock.EatLineDir1;
            }
            if (maxDir == TDirection.EDir_Right || maxDir == TDirection.EDir_Left)
            {
                genSpecial = TSpecialBlock.EatLineDir0;
            }
            scoreKItem = 1;
        }
        else if (GameEnviroment.Instance.OpenPlaneBomb)
        {
            // With OpenPlaneBomb on, a 2x2 square of the colour with position as a corner produces
            // FlyBomb. No other special applied at this point, so maxCountInSameDir is 2 or 3
            // here.
            bool isValid = false;
            TDirection dir1 = TDirection.EDir_Left;
            TDirection dir2 = TDirection.EDir_Left;
            for (int square = 0; square < 4; square++)
            {
                // Corners are tried in index order, and the break below means the first complete
                // square wins.
                TDirection combindDir = GetSquareCheckDir(square, out dir1, out dir2);

                var tmpPos1 = GameLogic.GoTo(position, combindDir);
                var tmpPos2 = GameLogic.GoTo(position, dir1);
                var tmpPos3 = GameLogic.GoTo(position, dir2);
                // The square test uses GetBlockColor alone, without the availability, treasure-box
                // and door checks of the run walks.
                if (GetBlockColor(tmpPos1) == color && GetBlockColor(tmpPos2) == color && GetBlockColor(tmpPos3) == color)
                {
                    isValid = true;
                    // The diagonal cell is never on a straight run through position, so it is
                    // always appended.
                    allEatBlockPos[sameColorCount] = tmpPos1;
                    sameColorCount++;

                    // With a longest run of 2, no run was copied into allEatBlockPos, so both side
                    // cells are added along with the diagonal and sameColorCount goes from 1 to 4.
                    if (maxCountInSameDir == 2)
                    {
                        allEatBlockPos[sameColorCount] = tmpPos2;
                        sameColorCount++;
                        allEatBlockPos[sameColorCount] = tmpPos3;
                        sameColorCount++;
                    }
                    //突出部分向上向下
                    else
                    {
                        //从上下出现
                        if (maxDir == TDirection.EDir_Up || maxDir == TDirection.EDir_Down)
                        {
                            //并且拐角的另一个从左右出现
                            if (dir1 == TDirection.EDir_Left || dir1 == TDirection.EDir_Right)
                            {
                                //另一个从左右出现，获取从上下出来的那个
                                allEatBlockPos[sameColorCount] = tmpPos2;
                                sameColorCount++;
                            }
                            else
                            {
                                // dir1 is always vertical and dir2 always horizontal, so a
                                // vertical longest run lands here and adds the horizontal side
                                // cell tmpPos3, the one off the run's axis.
                                allEatBlockPos[sameColorCount] = tmpPos3;
                                sameColorCount++;
                            }
                        }
                        //从左右出现
                        if (maxDir == TDirection.EDir_Right || maxDir == TDirection.EDir_Left)
                        {
                            //另一个从上下出现，获取从左右出来的那个
                            if (dir1 == TDirection.EDir_Up || dir1 == TDirection.EDir_Down)
                            {
                                // For a horizontal longest run, the vertical side cell tmpPos2 is
                                // added instead.
                                allEatBlockPos[sameColorCount] = tmpPos2;
                                sameColorCount++;
                            }
                            else
                            {
                                allEatBlockPos[sameColorCount] = tmpPos3;
                                sameColorCount++;
                            }
                        }
                    }
                    break;
                }
            }

            if (isValid)
            {
                genSpecial = TSpecialBlock.FlyBomb;
            }
            else
            {
                // If no square is found, only a straight run of three still counts, as a plain
                // match with no special.
                if (maxCountInSameDir < 3)
                {
                    //3个连消了
                    return false;
                }
            }
        }
        else
        {
            // Without the plane bomb, a straight run of three is the smallest plain match.
            if (maxCountInSameDir < 3)
            {
                //3个连消了
                return false;
            }
        }


        // The special goes at position if it holds a Normal block or a special whose config sets
        // genBombOriginalPlace. Otherwise the first collected cell holding a Normal block or such
        // a special is used. If there is none, genSpecial falls back to Normal, yet the match
        // still returns true.
        if (genSpecial != TSpecialBlock.Normal)
        {
            //角落本身特效
            if (m_blocks[position.x, position.y].special == TSpecialBlock.Normal)
            {
                posToGenSpecial = position;
            }
            else
            {
                var myCounter = GetSpecialCounter(m_blocks[position.x, position.y].special);
                //本身特效消除原点生成
                if (myCounter.config.genBombOriginalPlace)
                {
                    posToGenSpecial = position;
                }
                else
                {
                    // The scan runs in collection order, so position (index 0) is checked first,
                    // then the cells of earlier directions.
                    for (int i = 0; i < sameColorCount; i++)
                    {
                        //找到一个特效
                        var counter = GetSpecialCounter(m_blocks[allEatBlockPos[i].x, allEatBlockPos[i].y].special);
                        if (!posToGenSpecial.IsAvailable())
                        {
                            //找到一个不是特效的
                            if (counter.special == TSpecialBlock.Normal)
                            {
                                posToGenSpecial = allEatBlockPos[i];
                                break;
                            }
                            //找到一个角落
                            else if (counter.config.genBombOriginalPlace)
                            {
                                posToGenSpecial = allEatBlockPos[i];
                                break;
                            }
                        }
                    }
                    if (!posToGenSpecial.IsAvailable())
                    {
                        genSpecial = TSpecialBlock.Normal;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// 消除行列方块
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public bool EatLine(Position position)
    {
        // Carries out the match that CheckEatLine finds at position. count entries of the shared
        // allEatBlockPos buffer are read after CheckEatLine fills them. If there is no match, the
        // method returns false and changes nothing.
        int count = 1;
        int maxCountInSameDir = 1;
        Position genSpecialPoint = Position.UnAvailablePos;
        var specialGen = TSpecialBlock.Normal;
        int scoreKItem;
        if (!CheckEatLine(position, allEatBlockPos, out specialGen, out genSpecialPoint, out maxCountInSameDir, out count, out scoreKItem))
        {
            return false;
        }

        // Each successful match gets a new m_curEatingID before any cell is eaten.
        m_curEatingID++;

        if (specialGen != TSpecialBlock.Normal)
        {
            // m_isExchangeMatch decides whether GameLogic is told about a swap match, with or
            // without a bomb; the flag is cleared after every successful EatLine.
            if (m_isExchangeMatch && IsGameType())
            {//交换匹配的特效创建
                GameLogic.Singleton.TriggerGetBomb();
            }

            if (IsGameType())
            {
                for (int i = 0; i < count; i++)
                {
                    // Every cell of a special-producing match flashes, including the cell that
                    // receives the special.
                    GameLogic.Singleton.AddGridFlash(allEatBlockPos[i], 0f);
                }
            }

            // CheckEatLine returns a non-Normal special only together with an available position,
            // so this holds whenever a special is generated.
            if (genSpecialPoint.IsAvailable())
            {
                // The generating cell is not eaten. It is hit for jelly, and its surroundings go
                // through EatAround with a DelayProceedGrid stamped at CurTime.
                var delayProceed = new DelayProceedGrid();
                delayProceed.x = genSpecialPoint.x;
                delayProceed.y = genSpecialPoint.y;
                delayProceed.startTime = CurTime;

                HitJelly(genSpecialPoint);
                EatAround(delayProceed.x, delayProceed.y, delayProceed);

                // The counter of the special currently in the cell is decremented before the
                // assignment below replaces that special.
                GetSpecialCounter(m_blocks[genSpecialPoint.x, genSpecialPoint.y].special).currentCount--;
                GetSpecialCounter(m_blocks[genSpecialPoint.x, genSpecialPoint.y].special).dropDownCount--;

                //colorbubble消除
                if (m_blocks[genSpecialPoint.x, genSpecialPoint.y].CollectIndex != -1)
                {
                    // A collectable that the new special overwrites is still collected, through
                    // AddCollect in game mode or AICollect otherwise, but only if its special maps
                    // to a colour.
                    var color1 = GameUitil.GetBlockColor(m_blocks[genSpecialPoint.x, genSpecialPoint.y].special);
                    if (color1 != TBlockColor.None)
                    {
                        if (IsGameType())
                        {
                            GameLogic.Singleton.AddCollect(genSpecialPoint.x, genSpecialPoint.y, m_blocks[genSpecialPoint.x, genSpecialPoint.y].CollectIndex, "ColorBubble", genSpecialPoint);
                        }
                        else
                        {
                            GameLogic.Singleton.AICollect(m_blocks[genSpecialPoint.x, genSpecialPoint.y].CollectIndex);
                        }
                    }
                }
                // The new special keeps the cell's existing colour; only special and sprite
                // change.
                m_blocks[genSpecialPoint.x, genSpecialPoint.y].special = specialGen;
                m_blocks[genSpecialPoint.x, genSpecialPoint.y].RefreshBlockSprite();

                if (IsGameType())
                {
                    GameLogic.Singleton.AddCollectSpecialEffect(specialGen, genSpecialPoint);
                    
                    // The tween targets GameLogic's block at the same coordinates, not this area's
                    // m_blocks entry.
                    FlyEffectManager.Singleton.AddTweenerAnim("GenSpecial", GameLogic.Singleton.m_blocks[genSpecialPoint.x, genSpecialPoint.y].m_blockSprite.transform, null);
                }
            }
        }
        else
        {
            if (m_isExchangeMatch && IsGameType())
            {
                GameLogic.Singleton.TriggerMatchWithoutBomb();
            }
        }
        


        // Every collected cell except the generating one is eaten.
        for (int i = 0; i < count; i++)
        {
            var pos = allEatBlockPos[i];
            if (pos.x != genSpecialPoint.x || pos.y != genSpecialPoint.y)
            {
                if (IsGameType())
                {
                    if (m_blocks[pos.x, pos.y].CollectIndex > -1)
                    {
                        // In game mode, cells with a collect index show 300 points.
                        GameLogic.Singleton.AddScoreToShow(300, pos.x, pos.y);
                    }
                }
                // A plain match passes the normal eat effect, audio and animation; when a special
                // is generated they are passed as null.
                if (specialGen == TSpecialBlock.Normal)
                {
                    EatBlock(pos, CapsConfig.EatEffect, "Eat", CapsConfig.EatAnim);
                }
                else
                {
                    EatBlock(pos, null, null, null);

                }
                m_blocks[pos.x, pos.y].hitBy = HitType.Match;
                // Each eaten block records the match origin in eatLinePos and whether the match
                // produced a special.
                m_blocks[pos.x, pos.y].eatLinePos = position;
                m_blocks[pos.x, pos.y].m_bEatByGenSpecial = specialGen == TSpecialBlock.Normal ? false : true;

                // The grid records a Match hit as well as the block, for logic that reads
                // m_gridDatas.
                m_gridDatas[pos.x, pos.y].hitBy = HitType.Match;
            }
        }
        m_isExchangeMatch = false;
        //清除时间戳
        for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
        {
            for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
            {
                // hasProcessThingsAround is cleared over the whole block area after each match;
                // EatAColor sets it on every grid in its None case.
                m_gridDatas[x, y].hasProcessThingsAround = false;
            }
        }

        if (IsGameType())
        {
            // The combo receives the eaten cell count, the origin and the scoreKItem factor chosen
            // by CheckEatLine.
            GameLogic.Singleton.AddCombo(count, position, scoreKItem);
        }

        return true;
    }

    /// <summary>
    /// Adds pos unless m_idleStateCheckList already contains it.
    /// </summary>
    public void SetIdleStateEatPos(Position pos)
    {
        if (!m_idleStateCheckList.Contains(pos))
        {
            m_idleStateCheckList.Add(pos);
        }
    }

    /// <summary>
    /// Eats outward from pos in all eight directions, using the shared line start delay and
    /// interval. In game mode it then sets the centre block's eat animation, effect and audio and
    /// plays both line-bomb particles. The centre cell is not eaten here, because each EatDirLine
    /// starts one step away.
    /// </summary>
    private void BigXBomb(Position pos, bool onlyChangeGridOnce = false)
    {
        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_UpRight, onlyChangeGridOnce);
        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_DownRight, onlyChangeGridOnce);
        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftDown, onlyChangeGridOnce);
        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftUp, onlyChangeGridOnce);

        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Up, onlyChangeGridOnce);
        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Down, onlyChangeGridOnce);
        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Left, onlyChangeGridOnce);
        EatDirLine(pos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Right, onlyChangeGridOnce);
        


        if (IsGameType())
        {
            GetGameBlocks()[pos.x, pos.y].EatAnimationName = CapsConfig.BombEatAnim;
            GetGameBlocks()[pos.x, pos.y].EatEffectName = "XBombEffect";
            GetGameBlocks()[pos.x, pos.y].EatAudio = "BombX";
            //新列表的实现方式
            GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir0BombEffect, null, pos);
            GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir1BombEffect, null, pos);
        }
    }

    /// <summary>
    /// 向一个方向消除
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="startDelay"></param>
    /// <param name="intervalTime"></param>
    /// <param name="dir"></param>
    private void EatDirLine(Position startPos, float startDelay, float intervalTime, TDirection dir, bool onlyChangeGridOnce = false)
    {
        // Eats the cells stepping from startPos in dir, excluding startPos, and delays step i by i
        // * intervalTime + startDelay. Example: with startDelay 0.1 and intervalTime 0.05, the
        // third cell goes at 0.25. The walk ends at the first unavailable position.
        var isWenXiang = false;
        Position pos = startPos;
        // The loop makes lineBomb - 1 steps, enough to cross the larger side of the board.
        var lineBomb = (GameLogic.BlockAreaWidth <= GameLogic.BlockAreaHeight) ? GameLogic.BlockAreaHeight : GameLogic.BlockAreaWidth;
        for (int i = 1; i < lineBomb; i++)
        {
            pos = GameLogic.GoTo(pos, dir);
            if (!CheckPosAvailable(pos))
            {
                return;
            }
            // During effect time, a line bomb or X bomb of m_colorToBomb is skipped when the
            // current special effect is the matching colour combo, and the walk continues past it
            // uneaten.
            if (m_blocks[pos.x, pos.y] != null && IsGameType() &&
                GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_EffectTime &&
                ((GameLogic.Singleton.GetCurSpecialEffect() == TSpecialEffect.EEatAColorNDDir &&
                (m_blocks[pos.x, pos.y].special == TSpecialBlock.EatLineDir0 || m_blocks[pos.x, pos.y].special == TSpecialBlock.EatLineDir1) &&
                m_blocks[pos.x, pos.y].color == GameLogic.Singleton.m_colorToBomb) ||
                (GameLogic.Singleton.GetCurSpecialEffect() == TSpecialEffect.EEatAColorNDXBomb && m_blocks[pos.x, pos.y].special == TSpecialBlock.XBomb &&
                 m_blocks[pos.x, pos.y].color == GameLogic.Singleton.m_colorToBomb) || (GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_EndEatingSpecial &&
                  m_blocks[pos.x, pos.y].special == TSpecialBlock.Normal)))
            {
                continue;
            }
            // Only the first eligible WenXiang is eaten. Once isWenXiang is set, neither branch
            // runs, so the cells behind it are walked over without being eaten.
            if (m_blocks[pos.x, pos.y] != null && !isWenXiang && m_blocks[pos.x, pos.y].special == TSpecialBlock.WenXiang)
            {
                // A WenXiang in a treasure box or behind a closed round door is passed over, and
                // the line keeps eating beyond it.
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
                m_blocks[pos.x, pos.y].SetEatEffect(CapsConfig.WenXingEatEffect, "EatHex", null);

                m_blocks[pos.x, pos.y].Eat(i*intervalTime + startDelay);

                

                if (IsGameType())
                {
                    // The default skin plays a particle at the WenXiang; other skins play a block
                    // tween instead.
                    if (GameEnviroment.Instance.CurSkin == default(SkinName))
                    {
                        GameLogic.Singleton.AddGridParticleEffect("LineEatStopEffect", null, pos, i*intervalTime + startDelay);
                    }
                    else
                    {
                        GameLogic.Singleton.AddBlockTweenerAnim("WenXiang", "WenXiangHit", pos, i*intervalTime + startDelay);
                    }
                }
                isWenXiang = true;
            }
            else if (!isWenXiang)
            {
                if (m_blocks[pos.x, pos.y] != null)
                {
                    // The grid is marked LineBomb even when it holds no block.
                    m_blocks[pos.x, pos.y].hitBy = HitType.LineBomb;
                }
                m_gridDatas[pos.x, pos.y].hitBy = HitType.LineBomb;
                // onlyChangeGridOnce is passed through to EatBlock unchanged.
                EatBlock(pos, CapsConfig.EatEffect, null, null, i*intervalTime + startDelay, onlyChangeGridOnce);

                if (IsGameType())
                {
                    // In game mode, each occupied available cell in the 3x3 around an eaten cell
                    // is pushed away from it with strength 35 at the same delay. For the centre
                    // cell the zero offset normalizes to Unity's zero vector, so it gets no push.
                    for (int x = pos.x - 1; x <= pos.x + 1; x++)
                    {
                        for (int y = pos.y - 1; y <= pos.y + 1; y++)
                        {
                            var pos1 = new Position(x, y);
                            if (CheckPosAvailable(pos1))
                            {
                                if (m_blocks[pos1.x, pos1.y] != null)
                                {
                                    var impact = new Vector2(x - pos.x, y - pos.y);
                                    impact = impact.normalized*35f;
                                    GameBlock gameBlock = (GameBlock)m_blocks[pos1.x, pos1.y];
                                    gameBlock.AddImpact(impact, i*intervalTime + startDelay);
                                }
                            }
                        }
                    }
                    
                }
            }
        }
    }


    /// <summary>
    /// Clears lines from startPos like a line bomb. dir -1 clears both axes, 3 only Right and Left,
    /// and 2 only Up and Down; other values do nothing. With extraEat, each axis also clears the
    /// lines offset by one on either side. Each offset cell is eaten directly with BombEatEffect
    /// before its own lines, which makes a band three cells wide. startPos itself is not eaten
    /// here.
    /// </summary>
    public void EatALLDirLine(Position startPos, bool extraEat, float startDelay, float intervalTime, int dir)
    {
        if (dir == -1 || dir == 3)
        {
            EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Right);
            EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Left);

            if (extraEat)
            {
                // For the Right and Left axis, the extra lines start at y + 1 and y - 1.
                Position pos = new Position(startPos.x, startPos.y + 1);
                EatBlock(pos, CapsConfig.BombEatEffect);
                if (IsGameType())
                {
                    GameLogic.Singleton.AddGridFlash(pos, 0f);
                }
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Right);
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Left);

                pos = new Position(startPos.x, startPos.y - 1);

                EatBlock(pos, CapsConfig.BombEatEffect);
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Right);
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Left);
            }

            // Particles are shown only for EType_Normal areas. extraEat gets the big double-line
            // effect, dir -1 gets the single line effect for each axis, and a single-axis call
            // without extraEat shows none here.
            if (type == BlockAreaType.EType_Normal)
            {
                if (extraEat)
                {
                    if (IsGameType())
                    {
                        GameLogic.Singleton.AddGridParticleEffect("Dir1BigEffect", "DoubleLineBomb", startPos, startDelay);
                    }
                }
                else
                {
                    if (dir == -1)
                    {
                        if (IsGameType())
                        {
                            GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir1BombEffect, "LineBomb",
                                                                           startPos, startDelay);
                        }
                    }
                }
            }


        }
        if (dir == -1 || dir == 2)
        {


            EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Up);
            EatDirLine(startPos, startDelay, intervalTime, TDirection.EDir_Down);

            if (extraEat)
            {
                //横着延展的格子

                var pos = new Position(startPos.x + 1, startPos.y);

                EatBlock(pos, CapsConfig.BombEatEffect);
                if (IsGameType())
                {
                    GameLogic.Singleton.AddGridFlash(pos, 0f);
                }
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Up);
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Down);

                pos = new Position(startPos.x - 1, startPos.y);

                EatBlock(pos, CapsConfig.BombEatEffect);
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Up);
                EatDirLine(pos, startDelay, intervalTime, TDirection.EDir_Down);
            }

            if (type == BlockAreaType.EType_Normal)
            {
                if (extraEat)
                {
                    if (IsGameType())
                    {
                        GameLogic.Singleton.AddGridParticleEffect("Dir0BigEffect", "DoubleLineBomb", startPos, startDelay);
                    }
                }
                else
                {
                    if (dir == -1)
                    {
                        if (IsGameType())
                        {
                            GameLogic.Singleton.AddGridParticleEffect(CapsConfig.LineDir0BombEffect, "LineBomb",
                                                                           startPos, startDelay);
                        }
                    }
                }
            }
        }


    }


    /// <summary>消除指定颜色的所以方块
    /// 
    /// </summary>
    /// <param name="color">指定的颜色</param> <param name="startPos">消除指定颜色的方块的方块信息</param>
    public void EatAColor(TBlockColor color, Position startPos, bool bExchange=false, float delay = 0f)
    {

            // Eats every block of color, with startPos as the rainbow source; color None is the
            // board-wide case. A first pass counts targets to spread the animation, and a second
            // pass fires fly effects and marks or eats the blocks. With bExchange, targets are
            // only marked and staggered while the game flow switches to effect time. Without it,
            // each target is eaten when its fly effect lands. The source block is eaten last.
            float rainbowEffectStartDelay = CapsConfig.Rainbow_EffectStartDelay + delay;
            float rainbowEffectFlyDuration = CapsConfig.Rainbow_EffectFlyDuration;

            // Colour None uses its own start delay and fly duration, and the delay parameter is
            // not added in that case.
            if (color == TBlockColor.None)
            {
                rainbowEffectStartDelay = CapsConfig.Rainbow_Rainbow_StartDelay;
                rainbowEffectFlyDuration = CapsConfig.Rainbow_Rainbow_EffectFlyDuration;
            }
            //统计消除的数量
            int eatCount = 0;
            for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            {
                for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
                {
                    if (color == TBlockColor.None)
                    {
                        // For None, every grid in the block area is counted and flagged
                        // hasProcessThingsAround, whether or not it holds a block.
                        m_gridDatas[x, y].hasProcessThingsAround = true;
                        eatCount++;
                    }
                    else
                    {
                        // The counting pass skips colourless or Rainbow blocks, and caged grids
                        // whose block is not Locked. It lacks the NotInUse and hasColor checks of
                        // the eating pass, so eatCount can exceed the number of blocks actually
                        // handled.
                        if (m_blocks[x, y] != null && m_blocks[x, y].color != TBlockColor.None && m_blocks[x, y].special != TSpecialBlock.Rainbow)
                        {
                            //会破坏笼子的不消除
                            if (!PlayingStageData.CheckFlag(x, y, GridFlag.Cage) || m_blocks[x, y].CurState == BlockState.Locked)
                            {
                                if (m_blocks[x, y].color == color)
                                {
                                    eatCount++;
                                }
                            }
                        }
                    }
                }
            }

            //消除动画间隔
            var rainbowEatIntervalTime = CapsConfig.Rainbow_Eat_Duration / eatCount;
            // The interval spreads Rainbow_Eat_Duration over eatCount. For example, 1.0 over 20
            // targets gives 0.05, so the target at intervalCounter 4 starts 0.2 after the start
            // delay.
            var intervalCounter = 0;//表示已经处理的方块数量
            for (int x = GameLogic.BlockXStart; x <= GameLogic.BlockXEnd; x++)
            {
                for (int y = GameLogic.BlockYStart; y <= GameLogic.BlockYEnd; y++)
                {
                    if (color == TBlockColor.None)
                    {
                        // Only grids with nonzero GridData get a fly effect and advance
                        // intervalCounter, but every grid is marked as hit by Rainbow; no block is
                        // eaten in this branch.
                        if (PlayingStageData.GridData[x, y] != 0)
                        {
                            if (IsGameType())
                            {
                                GameLogic.Singleton.AddFlyParticleEffect("EatColorFlyEffect", "BombRainbowShot", startPos, new Position(x,y), rainbowEffectFlyDuration, rainbowEffectStartDelay+rainbowEatIntervalTime*intervalCounter, CapsConfig.Rainbow_Eat_Duration);
                            }

                            intervalCounter++;
                        }

                        if (m_blocks[x, y] != null)
                        {
                            m_blocks[x, y].hitBy = HitType.Rainbow;
                        }

                        m_gridDatas[x, y].hitBy = HitType.Rainbow;
                    }
                    else
                    {
                        //color为其他颜色的方块
                        if (m_blocks[x, y] != null && m_blocks[x, y].color != TBlockColor.None && m_blocks[x, y].color < TBlockColor.NotInUse && m_blocks[x, y].special != TSpecialBlock.Rainbow)
                        {
                            //会破坏笼子的不消除
                            if (GetSpecialCounter(m_blocks[x, y].special).config.hasColor)
                            {
                                // A caged grid is left alone unless its block is Locked; the
                                // special's config must also have hasColor.
                                if (!PlayingStageData.CheckFlag(x, y, GridFlag.Cage) || m_blocks[x, y].CurState == BlockState.Locked)
                                {

                                    if (m_blocks[x, y].color == color)
                                    {
                                        m_gridDatas[x, y].hitBy = HitType.Rainbow;
                                        m_blocks[x, y].hitBy = HitType.Rainbow;

                                        // In exchange mode, targets are marked and their fly
                                        // effects are staggered by intervalCounter, but no
                                        // EatBlock call is made for them here.
                                        if (bExchange)
                                        {
                                            if (IsGameType())
                                            {
                                                GameLogic.Singleton.AddFlyParticleEffect("EatColorFlyEffect","BombRainbowShot", startPos, new Position(x,y), rainbowEffectFlyDuration,
                                                                                              rainbowEffectStartDelay + rainbowEatIntervalTime*intervalCounter, CapsConfig.Rainbow_Eat_Duration);
                                            }
                                        }
                                        else
                                        {
                                            if (IsGameType())
                                            {
                                                // Without exchange, every fly effect starts at the
                                                // same delay, and the block is eaten once the fly
                                                // duration has passed.
                                                GameLogic.Singleton.AddFlyParticleEffect("EatColorFlyEffect","BombRainbowShot", startPos, new Position(x,y), rainbowEffectFlyDuration,
                                                                                              rainbowEffectStartDelay, CapsConfig.Rainbow_Eat_Duration);
                                            }
                                            EatBlock(new Position(x, y), CapsConfig.RainbowEatEffect, null, null, rainbowEffectFlyDuration+rainbowEffectStartDelay, false, true);
                                        }

                                        // intervalCounter still advances in non-exchange mode,
                                        // although only the exchange path uses it for delays.
                                        intervalCounter++;
                                    }
                                }
                            }
                            
                        }
                    }
                }
            }

            //这里计算绽放的总时间,不一定是所有绽放的方块才爆的时间
            float debutWaitTime;
            // With exchange, the source waits for the whole staggered duration plus twice the fly
            // time. The effect state lasts that long plus the start delay. Without exchange, the
            // source waits only the start delay.
            if (bExchange)
            {//等待累计总绽放时间结束
                debutWaitTime = CapsConfig.Rainbow_Eat_Duration + rainbowEffectFlyDuration * 2f;//下落的时间
                if (IsGameType())
                {
                    GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_EffectTime);
                    GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColor, rainbowEffectFlyDuration * 2f + rainbowEffectStartDelay + CapsConfig.Rainbow_Eat_Duration);
                    // GameLogic stores the colour and source position along with the EEatAColor
                    // effect state.
                    GameLogic.Singleton.SetSpecialEffectColorAndPos(color, startPos);
                }
            }
            else
            {//等待所以绽放结束
                debutWaitTime = rainbowEffectStartDelay;
            }

            if (delay == 0f)
            {
                // The rainbow eat animation plays on the source block only when the call has no
                // delay.
                m_blocks[startPos.x, startPos.y].EnableAndPlayAnim(CapsConfig.RainbowEatAnim);
            }

            // The source block is eaten after debutWaitTime with the "Bomb" audio name.
            EatBlock(startPos, CapsConfig.EatEffect, "Bomb", null, debutWaitTime, false, false);
        
    }
}
