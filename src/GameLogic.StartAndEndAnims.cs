/*
 * Builds the corner decorations around the board, searches for a hint move, reshuffles the board,
 * and drives the start, extra-step and end-of-game animations for GameLogic. Help is the shared
 * move finder. It swaps neighbouring blocks on m_blockArea, asks CheckEatLine whether a line
 * forms, swaps them back, and leaves the best move in m_saveHelpBlocks and m_saveHelpBlocksCount.
 * AutoResort and the pre-game item animation both call Help. StartGame switches to the playing
 * state and hands the block intro animation to the stage target window's hide callback.
 * PlayStartEffect, GameEndTweenUp and PlayEndGameAnim all drive the same TweenPosition on
 * m_gameArea, so each one rewrites its from, to and duration.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class GameLogic
{
    /// <summary>
    /// Places corner and edge decoration prefabs around the playable shape. The loops run one cell
    /// past each side of the block area so the outline can sit outside it. Only cells that are
    /// outside the area or have GridData 0 get pieces. Each such cell is tested on its left side
    /// and its right side. For each side, an upper and a lower piece are chosen from whether the
    /// side neighbour, the vertical neighbour and, when the side is empty, the diagonal are filled.
    /// A cell can therefore get up to four pieces.
    /// </summary>
    private void ProcessAngles4Dir()
    {
        for (int x = BlockXStart - 1; x <= BlockXEnd + 1; x++)
        {
            for (int y = BlockYStart - 1; y <= BlockYEnd + 1; y++)
            {
                // The range tests come first so GridData is only indexed inside the block area. A
                // filled cell inside the area never gets pieces.
                if (x < BlockXStart || y < BlockYStart || x > BlockXEnd || y > BlockYEnd || PlayingStageData.GridData[x,y] == 0)
                {
                    // if (left is a space)
                    if (x - 1 >= BlockXStart && y >= BlockYStart && y <= BlockYEnd && PlayingStageData.GridData[x - 1,y] != 0)
                    {
                        // up left
                        if (y - 1 >= BlockYStart && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y-1] != 0)
                        {
                            // With the left neighbour filled, a filled cell above gives piece 12
                            // and an empty one gives piece 4. The x range test keeps border-column
                            // cells from reading a vertical neighbour outside the grid.
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[12])  as GameObject;
                            // Every instantiated piece goes into m_gridAngles, which is the list
                            // that holds all decoration objects made here.
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                // All pieces of one cell share this position: GetXPos gives the
                                // local x and the negated GetYPos gives the local y. Scale always
                                // comes from prefab 0.
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[4])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }

                        // down left
                        if (y + 1 <= BlockYEnd && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y+1] != 0)
                        {
                            // The lower half of the left-filled case works the same way: a filled
                            // cell below gives piece 15, otherwise piece 5.
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[15])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[5])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                    }
                    else
                    {
                        // up left
                        if (y - 1 >= BlockYStart && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y-1] != 0)
                        {
                            // With the left neighbour empty, a filled cell above gives piece 8.
                            // Otherwise a filled up-left diagonal on its own gives piece 6. If
                            // neither is filled, no upper piece is placed.
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[8])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else if (x - 1 >= BlockXStart && y - 1 >= BlockYStart && PlayingStageData.GridData[x-1,y-1] != 0)
                        {
                            // Example: with only (3,3) filled, cell (4,4) finds (3,4) and (4,3)
                            // empty but the up-left diagonal (3,3) filled, so it gets piece 6. Its
                            // lower half finds (4,5) and (3,5) empty and gets nothing.
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[6])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }

                        // down left
                        if (y + 1 <= BlockYEnd && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y + 1] != 0)
                        {
                            // The lower half with the left empty gives piece 1 when the cell below
                            // is filled, piece 3 for a lone down-left diagonal, and nothing
                            // otherwise.
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[1])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else if (x - 1 >= BlockXStart && y + 1 <= BlockYEnd && PlayingStageData.GridData[x-1,y+1] != 0)
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[3])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                    }

                    // The right side mirrors the left. With the right neighbour filled, the upper
                    // piece is 13 or 10 and the lower piece is 14 or 11, depending on the vertical
                    // neighbour. A cell filled on both sides gets pieces from both halves.
                    if (x + 1 <= BlockXEnd && y >= BlockYStart && y <= BlockYEnd && PlayingStageData.GridData[x+1,y] != 0)
                    {
                        if (y - 1 >= BlockYStart && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y - 1] != 0)
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[13])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[10])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }

                        if (y + 1 <= BlockYEnd && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y + 1] != 0)
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[14])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[11])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                    }
                    else
                    {
                        // With the right neighbour empty, the upper piece is 7 for a filled cell
                        // above or 9 for a lone up-right diagonal. The lower piece is 2 for a
                        // filled cell below or 0 for a lone down-right diagonal.
                        if (y - 1 >= BlockYStart && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y-1] != 0)
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[7])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else if (x + 1 <= BlockXEnd && y - 1 >= BlockYStart && PlayingStageData.GridData[x+1,y-1] != 0)
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[9])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }

                        if (y + 1 <= BlockYEnd && x >= BlockXStart && x <= BlockXEnd && PlayingStageData.GridData[x,y + 1] != 0)
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[2])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                        else if (x + 1 <= BlockXEnd && y + 1 <= BlockYEnd && PlayingStageData.GridData[x+1,y+1] != 0)
                        {
                            GameObject angle = UnityEngine.Object.Instantiate(m_angle4DirInstances[0])  as GameObject;
                            m_gridAngles.Add(angle);
                            if (angle != null)
                            {
                                angle.transform.parent = m_gameZonePanel;
                                angle.transform.localScale = m_angle4DirInstances[0].transform.localScale;
                                angle.transform.localPosition = new Vector3(GetXPos(x),  - GetYPos(x,y));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the best swap the player can make and stores it as the hint. Priorities are: 3 for a
    /// special pair touching an unfinished collect colour (Help returns at once), 2 for a line in
    /// an unfinished collect colour, 1 for any other special pair, and 0 for any other line.
    /// Priorities 1 and 0 are only evaluated while maxHelp is still 0. Help returns true when a
    /// saved swap covers at least three blocks or a priority above zero was reached.
    /// </summary>
    public bool Help()
    {
        m_lastHelpTime = Timer.GetGameTimeSinceStartUp();
        // The count is reset first so that a board with no move leaves m_saveHelpBlocksCount at 0
        // and the result is false. StartGame sets the same help timestamp.
        m_saveHelpBlocksCount = 0;

        // tryHelp receives the length of each line CheckEatLine finds. maxHelp holds the best
        // priority found so far.
        int tryHelp = 0;
        int maxHelp = 0;
        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                // Only selectable blocks whose colour is at or below Cyan in the TBlockColor order
                // start a swap. Blocks behind a closed round door are passed over.
                if (m_blocks[x,y] != null && m_blocks[x,y].SelectAble() && m_blocks[x,y].color <= TBlockColor.Cyan)
                {
                    if(PlayingStageData.CheckFlag(x, y, GridFlag.RoundDoor) == true && 
                        m_blockArea.m_gridDatas[x,y].doorOpen == false)
                    {
                        continue;
                    }
                    // nearby
                    Position pos = new Position(x, y);
                    // The loop steps through TDirection from EDir_Up to EDir_Right, so it relies
                    // on the four directions being consecutive in the enum.
                    for (TDirection dir = TDirection.EDir_Up; dir <= TDirection.EDir_Right; ++dir)
                    {
                        Position nextPos = GoTo(pos, dir);
                        // The neighbour must be an available cell holding a selectable block. It
                        // must not sit behind a closed door, and no rope may lie between the two
                        // cells in this direction.
                        if (m_blockArea.CheckPosAvailable(nextPos) && m_blocks[nextPos.x, nextPos.y] != null && m_blocks[nextPos.x, nextPos.y].SelectAble())
                        {
                            if(PlayingStageData.CheckFlag(nextPos.x, nextPos.y, GridFlag.RoundDoor) == true && 
                                m_blockArea.m_gridDatas[nextPos.x,nextPos.y].doorOpen == false)
                            {
                                continue;
                            }
                            // wall blocker
                            if (m_blockArea.HasRopes(pos.x, pos.y, dir))
                                continue;

                            TSpecialBlock specialA = m_blocks[nextPos.x, nextPos.y].special;
                            TSpecialBlock specialB = m_blocks[pos.x, pos.y].special;

                            GameArea.SpecialCounter controllerA = m_blockArea.GetSpecialCounter(specialA);
                            GameArea.SpecialCounter controllerB = m_blockArea.GetSpecialCounter(specialB);

                            // Both blocks' special types must allow exchange. A pair that fails is
                            // skipped before the board is touched.
                            if (controllerA.config.exchange == false || controllerB.config.exchange == false)
                                continue;

                            bool isABomb = GameUitil.IsBomb(specialA);
                            bool isBBomb = GameUitil.IsBomb(specialB);

                            // Collect Rainbow trigger
                            bool isBombBRainbow = GameUitil.IsBomb(specialA) && !isBBomb && controllerB.config.hasColor;
                            // Rainbow pair: the neighbour is a rainbow bomb and this block is a
                            // plain coloured one. It scores 3 when this block's colour still has
                            // an unfinished collect target, otherwise 1, but only while nothing
                            // has been found yet. A saved special pair always covers exactly two
                            // cells.
                            if (isBombBRainbow && specialA == TSpecialBlock.Rainbow)
                            {
                                int priority = -1;
                                if (FindUnFinishedColorCollectIndex(m_blockArea.GetBlockColor(pos)) > -1)
                                    priority = 3;
                                else if (maxHelp == 0)
                                    priority = 1;

                                if (priority > -1)
                                {
                                    // save x1
                                    m_saveHelpBlocks[0] = pos;
                                    // save x2
                                    m_saveHelpBlocks[1] = nextPos;

                                    // update count
                                    m_saveHelpBlocksCount = 2;

                                    // update max help
                                    maxHelp = Mathf.Max(maxHelp, priority); ;
                                }
                                // found something
                                if (priority == 3)
                                    return true;
                            }
                            // Two bombs side by side score 3 if either colour has an unfinished
                            // collect target, otherwise 1 if nothing was found yet. A priority-1
                            // pair replaces an earlier priority-0 line of any length, because the
                            // save depends only on priority being set. Special pairs still fall
                            // through to the colour swap test below.
                            if (isABomb && isBBomb)
                            {
                                int priority = -1;
                                if (FindUnFinishedColorCollectIndex(m_blockArea.GetBlockColor(pos)) > -1 ||
                                    FindUnFinishedColorCollectIndex(m_blockArea.GetBlockColor(nextPos)) > -1)
                                    priority = 3;
                                else if (maxHelp == 0)
                                    priority = 1;

                                if (priority > -1)
                                {
                                    // save x1
                                    m_saveHelpBlocks[0] = pos;
                                    // save x2
                                    m_saveHelpBlocks[1] = nextPos;

                                    // update count
                                    m_saveHelpBlocksCount = 2;

                                    // update max help
                                    maxHelp = Mathf.Max(maxHelp, priority); ;
                                }

                                // found a big boom
                                if (priority == 3)
                                    return true;
                            }

                            // check exchange
                            TBlockColor colorA = m_blockArea.GetBlockColor(pos);
                            TBlockColor colorB = m_blockArea.GetBlockColor(nextPos);

                            // Swapping two blocks of one colour leaves the colours on the board
                            // unchanged, so the pair is skipped before any trial swap.
                            if (colorA == colorB)
                            {
                                continue;
                            }

                            // move time
                            m_exchangeMoveTime = CapsConfig.Instance.MoveTime;
                            // This is a trial swap on the live board. The second ExchangeBlock
                            // below undoes it, so every path past this point must reach that call.
                            // m_exchangeMoveTime is set before each call.
                            m_blockArea.ExchangeBlock(nextPos, pos);
                            // After the swap, the block from pos sits at nextPos, so colorA's
                            // priority goes with the line check at nextPos.
                            int priorityA = -1;
                            if (FindUnFinishedColorCollectIndex(colorA) > -1)
                                priorityA = 2;
                            else if (maxHelp == 0)
                                priorityA = 0;

                            TSpecialBlock createSpecialA;
                            Position magicEffectPosA;
                            int xA;
                            int extraA;
                            // CheckEatLine fills allEatBlockPos and returns the line length in
                            // tryHelp. Slot 0 is then set to pos, the other cell of the swap.
                            if (priorityA > -1 &&
                                m_blockArea.CheckEatLine(nextPos, m_blockArea.allEatBlockPos, out createSpecialA, out magicEffectPosA, out xA, out tryHelp, out extraA))
                            {
                                // record pos
                                m_blockArea.allEatBlockPos[0] = pos;
                                // merge
                                if (tryHelp > m_saveHelpBlocksCount || priorityA > maxHelp)
                                {
                                    // Array.Copy copies the whole length of allEatBlockPos, so
                                    // m_saveHelpBlocks must be at least that long.
                                    m_saveHelpBlocksCount = tryHelp;
                                    // update save help
                                    Array.Copy(m_blockArea.allEatBlockPos, m_saveHelpBlocks, m_blockArea.allEatBlockPos.Length);

                                    // update maxHelp
                                    maxHelp = Mathf.Max(maxHelp, priorityA);
                                }

                            }
                            // Same test for the block that moved from nextPos into pos. Here the
                            // recorded swap cell is nextPos.
                            int priorityB = -1;
                            if (FindUnFinishedColorCollectIndex(colorB) > -1)
                                priorityB = 2;
                            else if (maxHelp == 0)
                                priorityB = 0;
                            TSpecialBlock createSpecialBlock;
                            Position magicEffectPosition;
                            int allCountX;
                            int extraB;
                            // check success
                            if (priorityB > -1 &&
                                m_blockArea.CheckEatLine(pos, m_blockArea.allEatBlockPos, out createSpecialBlock, out magicEffectPosition, out allCountX, out tryHelp, out extraB))
                            {
                                // record pos
                                m_blockArea.allEatBlockPos[0] = nextPos;
                                if (tryHelp > m_saveHelpBlocksCount || priorityB > maxHelp)
                                {
                                    m_saveHelpBlocksCount = tryHelp;
                                    // update save help
                                    Array.Copy(m_blockArea.allEatBlockPos, m_saveHelpBlocks, m_blockArea.allEatBlockPos.Length);

                                    // update maxHelp
                                    maxHelp = Mathf.Max(maxHelp, priorityB);
                                }
                            }

                            // Undoing the trial swap leaves the board as it was when Help started.
                            m_exchangeMoveTime = CapsConfig.Instance.MoveTime;
                            m_blockArea.ExchangeBlock(nextPos, pos);
                        }
                    }
                }
            }
        }

        // A line counts here by its length and a special pair by its priority. For example, a
        // saved pair with priority 1 and count 2 still returns true.
        return m_saveHelpBlocksCount >= 3 || maxHelp > 0 ;
    }

    /// <summary>
    /// Starts the reshuffle effect. It puts the game in the effect state with EResortEffect as the
    /// current effect, restarts the effect timer and step counter from zero, and removes any shown
    /// hint.
    /// </summary>
    public void PlayAutoResortEffect()
    {
        SetGameFlow(TGameFlow.EGameState_EffectTime);
        m_curSpecialEffect = TSpecialEffect.EResortEffect;
        m_curStateStartTime = Timer.GetGameTimeSinceStartUp();

        m_effectStateDuration = 0;
        m_effectStep = 0;

        ClearHelpPoint();
    }

    /// <summary>
    /// Hides the UI and slides the game area in from x -800 to 0 over 0.7 seconds, then shows the
    /// stage target window in StageTarget mode.
    /// </summary>
    public void PlayStartEffect()
    {
        Singleton.HideUI(true);
        
        var gameAreaTweenComponent = m_gameArea.GetComponent<TweenPosition>();
        gameAreaTweenComponent.to = new Vector3(0,0, 0);
        gameAreaTweenComponent.from = new Vector3(-800, 0, 0);

        gameAreaTweenComponent.ResetToBeginning();
        gameAreaTweenComponent.Play(true);

        gameAreaTweenComponent.Snap = 1;

        gameAreaTweenComponent.duration = 0.7f;
        Transform t = m_gridPanel;
        // When the slide finishes, the grid panel is switched off and on and marked static. The
        // handler clears onFinished itself so later plays of the same tween, such as the end slide
        // or GameEndTweenUp, don't run it again.
        EventDelegate.Set(gameAreaTweenComponent.onFinished, delegate
        {
            t.gameObject.SetActive(false);
            t.gameObject.SetActive(true);

            UIToolkits.SetStatic(t.gameObject, true);
            gameAreaTweenComponent.onFinished.Clear();

        });

        SetGameFlow(TGameFlow.EGameState_EffectTime);
        m_bReadyToStart = 1;
        m_readyToStartTime = Timer.GetGameTimeSinceStartUp();

        m_effectStateDuration = 0;
        m_effectStep = 0;

        // The effect timer starts 0.75 of the slide duration ahead (0.7 × 0.75 = 0.525 seconds),
        // so the effect timing begins before the slide ends.
        m_curStateStartTime = Timer.GetGameTimeSinceStartUp() + gameAreaTweenComponent.duration * 0.75f;

        m_stageTargetUI.Mode = UIStageTarget.TargetMode.StageTarget;
        m_stageTargetUI.ShowWindow();
    }

    /// <summary>
    /// Makes the same stage target window call as PlayStartEffect, without the board slide or any
    /// state change.
    /// </summary>
    public void PlaySugarCrushEffect()
    {
        // Logic done, Play effect.
        m_stageTargetUI.Mode = UIStageTarget.TargetMode.StageTarget;
        m_stageTargetUI.ShowWindow();
    }

    /// <summary>
    /// Reshuffles the movable blocks among their own cells while trying to avoid ready-made lines,
    /// and returns whether the board has a move afterwards. Only selectable blocks that are normal,
    /// or whose special config allows restore, take part. All other blocks keep their place.
    /// </summary>
    public bool AutoResort()
    {
        ClearHelpPoint();

        // The array is sized for the whole grid, so there is room even if every cell takes part.
        Position[] reSortBlocks = new Position[BlockCountX * BlockCountY];
        int resortCount = 0;

        for (int x = BlockXStart; x <= BlockXEnd; x++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                // can not resort
                if(m_blocks[x,y] != null && m_blocks[x,y].SelectAble())
                {
                    if(m_blocks[x,y].special == TSpecialBlock.Normal || m_blockArea.GetSpecialCounter(m_blocks[x, y].special).config.canRestore)
                    {
                        reSortBlocks[resortCount].Set(x,y);
                        resortCount++;
                    }
                }
            }
        }

        ArrayList reSortOriginBlocks = new ArrayList();
        for (int i = 0; i < resortCount; i++)
        {
            reSortOriginBlocks.Add(m_blocks[reSortBlocks[i].x, reSortBlocks[i].y]);
        }

        // All chosen cells are emptied before refilling, so IsHaveLine only sees blocks already
        // placed in this shuffle and not the old layout.
        for (int i = 0; i < resortCount; i++)
        {
            m_blocks[reSortBlocks[i].x, reSortBlocks[i].y] = null;
        }
        
        for (int i = 0; i < resortCount; i++)
        {
            // Picks a random block from the remaining pool using the game seed. The pool shrinks
            // by one per slot, so it is empty exactly when the last slot is filled. With no chosen
            // cells, nothing runs.
            int rnd = m_blockArea.m_gameSeed.Next() % reSortOriginBlocks.Count;

            m_blocks[reSortBlocks[i].x, reSortBlocks[i].y] = reSortOriginBlocks[rnd] as GameBlock;

            int indexCache = rnd;
            // If the pick forms a line, the next blocks of the pool are tried in turn. Example:
            // with a pool of 4 and rnd 2, it tries 3, 0 and 1. If all of them also form a line,
            // the index wraps back to 2, that block is placed anyway and m_bNeedCheckEatLine is
            // set.
            while (m_blockArea.IsHaveLine(reSortBlocks[i]))
            {
                indexCache = (indexCache + 1) % reSortOriginBlocks.Count;
                if (indexCache == rnd)
                {
                    m_blocks[reSortBlocks[i].x, reSortBlocks[i].y] = reSortOriginBlocks[indexCache] as GameBlock;
                    m_bNeedCheckEatLine = true;
                    break;
                }
                else
                {
                    m_blocks[reSortBlocks[i].x, reSortBlocks[i].y] = reSortOriginBlocks[indexCache] as GameBlock;
                }
            }
            // The removed block is the one actually placed (indexCache), which is not necessarily
            // the first pick.
            reSortOriginBlocks.RemoveAt(indexCache);

        }

        // With no line left on the board, Help decides whether a move exists, and false reports a
        // shuffle without any move. The hint Help saves is cleared again. This method never sets
        // m_bNeedCheckEatLine to false, so a value already true before the call also skips the
        // check.
        if (!m_bNeedCheckEatLine)
        {
            bool bHelp = Help();
            if (!bHelp)
            {
                return false;
            }
            ClearHelpPoint();
        }

        return true;
    }

    /// <summary>
    /// Flies a step icon to the step counter and updates the counter when it lands.
    /// m_extraStepAdded picks the variant. Values 5 and 2 add to m_use5Steps and start from the
    /// UIGameEnd item image. Value 3 does so only while UIGameEnd is visible. Any other value keeps
    /// the plain stepanim from the board with empty effect info.
    /// </summary>
    public void PlayAddStepAnim()
    {
        Vector2 fromPos = new Vector2(GetXPos(0), -GetYPos(0, 9));
        Vector3 toPosUI = Vector3.zero;
        Vector2 toPos = Vector3.zero;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            toPosUI = m_gameChallengeHeadUI.m_movePos;
        }
        else
        {
            toPosUI = m_gameHeadUI.m_movePos;
        }
        // The target is converted with m_gameHeadUI's camera in both modes, including when the
        // challenge head UI supplies the position.
        toPos = UIToolkits.GetUIObjectScreenPos(toPosUI, m_gameHeadUI.CurCamera);
        string effectInfo = string.Empty;
        string effectName = "stepanim";
        EffectSprite effectType = EffectSprite.UISIngleSprite;

        if (m_extraStepAdded == 5)
        {
            m_use5Steps += 5;
            effectName = "Add5Step";
            fromPos = UIToolkits.GetUIObjectScreenPos(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().m_itemimg.transform, UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().CurCamera);
            effectInfo = "ItemAfterGame_PlusStep";
            effectType = EffectSprite.UISingleSpriteOnUI;
        }
        else if (m_extraStepAdded == 2)
        {
            m_use5Steps += 2;
            effectName = "Add5Step";
            fromPos = UIToolkits.GetUIObjectScreenPos(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().m_itemimg.transform, UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().CurCamera);
            effectInfo = "JokeAddStep";
            effectType = EffectSprite.UISingleSpriteOnUI;
        }
        else if (m_extraStepAdded == 3)
        {
            if (UIWindowManager.Singleton.IsVisible<UIGameEnd>())
            {
                effectName = "Add5Step";
                m_use5Steps += 3;
                fromPos = UIToolkits.GetUIObjectScreenPos(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().m_itemimg.transform, UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().CurCamera);
                effectType = EffectSprite.UISingleSpriteOnUI;
            }
            effectInfo = "ItemPreGame_PlusStep";
        }

        // On landing, the counter is set from PlayingStageData.StepLimit as it is at that moment;
        // this method itself doesn't change the limit. m_extraStepAdded is reset to 0 only here,
        // after the flight.
        FlyEffectManager.Singleton.AddFlyEffect(effectType, effectInfo, effectName, fromPos, toPos, 0, 0.0f, delegate
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            {
                m_gameChallengeHeadUI.OnChangeStep(PlayingStageData.StepLimit);
            }
            else
            {
                m_gameHeadUI.OnChangeStep(PlayingStageData.StepLimit);
            }
            if (effectName == "Add5Step" )
            {
                // The hit animation on the top board plays only for the default skin.
                if(GameEnviroment.Instance.CurSkin == default(SkinName) )
                    FlyEffectManager.Singleton.AddTweenerAnim("5StepHit", m_gameHeadUI.m_TopBoard, null);
            }

            HudManager.Instance.JustShowMainMenu();

            m_extraStepAdded = 0;
        }
        );
    }

    /// <summary>
    /// Moves from the start effect into play. It counts the play, hides the mask, fires starter
    /// steps for stages 1 and 2, records start times, resets the help and flash timers, sets the
    /// playing state and calls DropDown. It then shows the UI and runs the FTUE check. The block
    /// intro and winning streak rewards are passed to the stage target window's HideWindow callback
    /// rather than run inline.
    /// </summary>
    public void StartGame()
    {
        LocalUser.Current.GameStatistics.PlayCount += 1;

        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            if (GlobalVars.CurStageNum == 1)
            {
                GlobalVars.InvokeStarterStep(StarterStep.Stage1Started);
            }

            if (GlobalVars.CurStageNum == 2)
            {
                GlobalVars.InvokeStarterStep(StarterStep.Stage2Started);
            }
        }

        // m_gameStartTime holds milliseconds from Timer, while m_gameStartTimeReal comes from the
        // application's play time.
        long timeStamp = Timer.millisecondNow();

        m_gameStartTime = timeStamp;
        m_gameStartTimeReal = BaseApplication.BaseSingleton.GetPlayTime();

        m_lastHelpTime = Timer.GetGameTimeSinceStartUp();

        m_lastFlashBlockTime = Timer.GetGameTimeSinceStartUp();
        m_flashBlockStartTime = 0;

        RuntimeStatistics.addStepCount = 0;

        m_curStateStartTime = Timer.GetGameTimeSinceStartUp();
        SetGameFlow(TGameFlow.EGameState_Playing);

        m_blockArea.DropDown();

        // fly to up
        m_stageTargetUI.HideWindow(delegate()
        {
            // 游戏开始前的吸引
            PlayStartBlockAnim();
            // 连胜奖励
            if (WinningStreak.Instance.IsActive)
            {
                WinningStreak.Instance.AddRewards();
            }
        });
        ShowUI();

        // 闹钟没用时告诉一下
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().AlertTimeOutItem();

        CheckFTUE();

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            m_gameChallengeHeadUI.SetChallengeScore(ChallengeManager.CurrChallengeScore);

            if (PetManager.Singleton.PetsUsedInChallenge.Contains(PetEnum.Pet_Joke))
            {
                PetObj petJokeUsedInChallenge = PetManager.Singleton.GetPetObj(PetEnum.Pet_Joke);
                // The pet level is compared with progress + 1. With pet level 2, the step
                // animation plays at progress 0 and 1 but not from 2 on, each time after a 1
                // second delay.
                if (ChallengeManager.CurrChallengeProgress + 1 <= petJokeUsedInChallenge.level)
                {
                    Timer.AddDelayFunc(1.0f, delegate
                    {
                        m_gameChallengeHeadUI.PlayAddPetJokeStepAnim();
                    });
                }
            }
            // 挑战模式开始clear宠物任务
            if (ChallengeManager.CurrChallengeProgress == 0)
            {
                m_gameChallengeHeadUI.ClearPetProgress();
            }
        }

        PlayingStageData.RefreshJellyCount();
    }

    /// <summary>
    /// Runs the start-of-game board animations: pre-game item flights, a stage finish check when
    /// AutoJumpStage is on, the time bomb alert and the reveal of self-growing grid cells.
    /// </summary>
    private void PlayStartBlockAnim()
    {
        PlayPreItemAnim();

        if(GlobalVars.AutoJumpStage)
        {
            CheckStageFinish();
        }

        // 计时雷
        if (m_blockArea.GetSpecialCounter(TSpecialBlock.TimeBomb).currentCount > 0)
        {
            // The alert starts at the screen centre, converted to world space at the camera's near
            // plane.
            Vector2 fromPos = m_gameHeadUI.CurCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, m_gameHeadUI.CurCamera.nearClipPlane));

            AnimParameter param = new AnimParameter();
            param.justImg = true;
            param.imgName = "TimeStage_Watch";
            param.effectName = "TimeBombAlert";
            param.posFrom = fromPos;
            param.spriteAtlast = EffectSprite.UISIngleSprite;
            param.callback = delegate ()
            {
                // fromPos is captured by the callback and converted to a screen position there, so
                // each bomb flight starts from where the watch image began.
                fromPos = UIToolkits.GetUIObjectScreenPos(fromPos, m_gameHeadUI.CurCamera);
                for (int x = BlockXStart; x <= BlockXEnd; x++)
                {
                    for (int y = BlockYStart; y <= BlockYEnd; y++)
                    {
                        GameBlock block = m_blocks[x, y];
                        if (block != null && block.special == TSpecialBlock.TimeBomb)
                        {
                            Vector2 toPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[x,y].trans, m_gameHeadUI.CurCamera);
                            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "EndRewardEffect", "TimeBombAlert", fromPos, toPos, 0,
                                0.0f, delegate ()
                                {
                                    // Each bomb's hp display reaches alpha 1 only when its own
                                    // flight lands. block is declared inside the loop body, so
                                    // each callback keeps its own block.
                                    block.m_hp.SetAlpha(1);
                                });
                        }
                    }
                }
            };
            FlyEffectManager.Singleton.AddTweenerAnim(param, null);
        }

        if(PlayingStageData.SelfGrowBlockCount > 0)
        {
            for (int x = BlockXStart; x <= BlockXEnd; x++)
            {
                for (int y = BlockYStart; y <= BlockYEnd; y++)
                {
                    if(PlayingStageData.CheckFlag(x,y, GridFlag.Chocolate))
                    {
                        if(PlayingStageData.CheckFlag(x,y, GridFlag.RoundDoor) == true && 
                            m_blockArea.m_gridDatas[x,y].doorOpen == false)
                        {
                            continue;
                        }
                        // C# for-loop variables are shared by all iterations, so x and y are
                        // copied for the callback. Without the copies, every callback would see
                        // the values left after the loops ended.
                        int tmpx = x;
                        int tmpy = y;
                        // The delay is x × 0.05 seconds, so columns appear left to right; column 4
                        // starts at 0.2 seconds. The callback rechecks the Chocolate flag because
                        // the cell may have changed before it fires.
                        FlyEffectManager.Singleton.AddTweenerImgAnim(EffectSprite.GameElemSprite1, "SelfGrowBlock", "ShowSelefGrown", m_gridBackImage[x, y].layer2.transform,
                            x * 0.05f, delegate ()
                            {
                                if (PlayingStageData.CheckFlag(tmpx, tmpy, GridFlag.Chocolate))
                                {
                                    m_gridBackImage[tmpx, tmpy].layer2.gameObject.SetActive(true);
                                }
                            });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flies each pending pre-game item icon from the board to its block, staggered by 0.15
    /// seconds, and refreshes the block sprite when it lands. After the longest flight, the hint is
    /// rebuilt. A block must be at each hint position when this starts, since its transform is read
    /// to find the target.
    /// </summary>
    public void PlayPreItemAnim()
    {
        if (m_pregameItemHintBlocks.Count > 0)
        {
            Vector2 fromPos = new Vector2(GetXPos(0), -GetYPos(0, 9));

            float delayTime = 0.0f;
            for (int i = 0; i < m_pregameItemHintBlocks.Count; i++)
            {
                PreGameItems pgItem = m_pregameItemHintBlocks[i];
                Vector2 toPos = UIToolkits.GetUIObjectScreenPos(m_blocks[pgItem.pos.x, pgItem.pos.y].m_blockTransform, m_gameHeadUI.CurCamera);
                float time = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, pgItem.item.ToString(), "stepanim", fromPos, toPos, 0, 0.15f * i, delegate
                {
                    if (m_blocks[pgItem.pos.x, pgItem.pos.y] != null)
                    {
                        m_blocks[pgItem.pos.x, pgItem.pos.y].RefreshBlockSprite();
                    }
                });
                // AddFlyEffect returns the flight's total time. The largest value decides when the
                // hint is rebuilt.
                if (time > delayTime)
                {
                    delayTime = time;
                }
            }
            // The list is cleared so the icons play once. Each closure keeps its own pgItem, which
            // is declared inside the loop body.
            m_pregameItemHintBlocks.Clear();

            Timer.AddDelayFunc(delayTime, delegate
            {
                // The old hint is dropped and Help searches again once every flight has ended and
                // the sprites are refreshed.
                ClearHelpPoint();
                Help();
            });
        }
    }
    /// <summary>
    /// Returns true only in normal mode outside festival mode. In developer mode, the UseFTUE
    /// setting alone decides. Otherwise the FTUE also shows when this stage's FTUE isn't finished:
    /// StageFTUEFinished 4 with stage 5 gives true, and with stage 4 gives false.
    /// </summary>
    private bool CheckNeedFTUE()
    {
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal)
            return false;

        // 节日模式无ftue
        if (FestivalManager.Instance.isFestivalMode)
            return false;

        if (GlobalVars.DeveloperMode == true)
        {
            return GlobalVars.UseFTUE;
        }
        else
        {
            return (GlobalVars.UseFTUE || LocalUser.Current.StageFTUEFinished < GlobalVars.CurStageNum);
        }

    }

    public void CheckFTUE()
    {
        // close ftue
        if (GlobalVars.CurStageData.DisableFTUE == 1)
            return;

        // Step is the number of steps used so far: the stage's limit minus the steps left. On
        // stage 1, the values 0 to 3 each fire a starter step whose enum value is 4 + Step. This
        // happens before the m_bStopFTUE check, so it fires even when the FTUE is stopped.
        int Step = GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit;
        if (GlobalVars.CurStageNum == 1 && Step <= 3)
        {
            GlobalVars.InvokeStarterStep((StarterStep)(4 + Step));
        }


        if (m_bStopFTUE == true)
        {
            return;
        }

        // After a failed FTUE, the step is offset by 1000 so a separate set of entries is asked
        // for; step 2 after a failure asks for 1002. If an entry is shown, the game enters the
        // FTUE state. Otherwise StopFTUE ends it.
        if (UIWindowManager.Singleton.GetUIWindow<UIFTUE>().ShowFTUE(Step + (m_bFailedFTUE ? 1000 : 0)))
        {
            SetGameFlow(TGameFlow.EGameState_FTUE);
        }
        else
        {
            StopFTUE();
        }
    }

    /// <summary>
    /// Tweens the game area from y 0 to 270 in 0.3 seconds when bForward is true, or back to 0 when
    /// false, and returns the duration so the caller can wait. m_hasPlayGameEndTween records the
    /// last direction. It replaces the start slide's from, to and duration on the shared tween.
    /// </summary>
    public float GameEndTweenUp(bool bForward)
    {
        m_hasPlayGameEndTween = bForward;
        var tweenComponent = m_gameArea.GetComponent<TweenPosition>();
        tweenComponent.duration = 0.3f;
        tweenComponent.to = new Vector3(0,270, 0);
        tweenComponent.from = new Vector3(0,0, 0);

        tweenComponent.ResetToBeginning();
        tweenComponent.Play(bForward);

        return tweenComponent.duration;
    }

    /// <summary>
    /// Ends play. On a win, every block is eaten in snake order and the board then slides out. On a
    /// loss, the board slides out at once over 0.8 seconds. On a first clear of a normal stage (no
    /// stars yet), completion is reported to the mission tracker and, when EnableGA is set, to
    /// Unity Analytics.
    /// </summary>
    public void PlayEndGameAnim(bool bWin)
    {
        SetGameFlow(TGameFlow.EGameState_End);
        if (bWin)
        {
            for (int x = BlockXStart; x <= BlockXEnd; x++)
            {
                for (int y = BlockYStart; y <= BlockYEnd; y++)
                {
                    if(m_blocks[x,y] != null)
                    {
                        float timeDelay;
                        // Even rows run left to right and odd rows right to left, at 0.06 seconds
                        // per column. With BlockXStart 0 and BlockXEnd 8, x 8 waits 0.48 seconds
                        // on row 0 and 0 on row 1.
                        if(y%2 == 0)
                        {
                            timeDelay = (x - BlockXStart) * 0.06f;
                        }
                        else
                        {
                            timeDelay =(BlockXEnd - x) * 0.06f;
                        }
                        m_blocks[x, y].Eat(timeDelay);
                    }
                }
            }

            // Waits for the longest eat delay plus 0.4 seconds (0.88 with the columns above), then
            // plays the area tween backwards over 0.6 seconds toward x -800. The y values of the
            // current tween are kept, so after GameEndTweenUp it moves from (0,270) to (-800,0).
            Timer.AddDelayFunc((BlockXEnd - BlockXStart)*0.06f + 0.4f, delegate()
            {
                var areaTween = m_gameArea.GetComponent<TweenPosition>();
                areaTween.duration = 0.6f;
                areaTween.to = new Vector3(0, areaTween.to.y, 0);
                areaTween.from = new Vector3(-800,areaTween.from.y, 0);

                areaTween.Play(false);
            });
			
            // logic
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                // StageStars is indexed from 0 while stage numbers start at 1. A 0 entry means the
                // stage had no stars before this win.
                if (LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1] == 0)
                {
                    // The mission name pads the stage number to three digits: stage 7 gives
                    // CookyLevel007.
                    TDGAMission.OnCompleted(string.Format("CookyLevel{0:D3}", GlobalVars.CurStageNum));

                    if (GameEnviroment.Instance.EnableGA)
                    {
                        UnityEngine.Analytics.AnalyticsEvent.LevelComplete(string.Format("CookyLevel{0:D3}", GlobalVars.CurStageNum), GlobalVars.CurStageNum);
                    }
                }
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                RiddleManager.Singleton.StatisticsGameCompleted();
            }

        }
        else
        {
            // This is the same reverse slide as in the win branch, but it starts immediately and
            // lasts 0.8 seconds.
            var areaTween = m_gameArea.GetComponent<TweenPosition>();
            areaTween.to = new Vector3(0, areaTween.to.y, 0);
            areaTween.from = new Vector3(-800, areaTween.from.y, 0);

            areaTween.duration = 0.8f;
            areaTween.Play(false);
        }
    }

    /// <summary>
    /// Frees every block on the board. A block's mirror sprite is first queued in
    /// m_freeShadowSpriteList and unlinked, so the block no longer references it when MakeBlockFree
    /// runs.
    /// </summary>
    void FreeAllBlocks()
    {
        for (int x = BlockXStart; x <= BlockXEnd; ++x)
        {
            for (int y = BlockYStart; y <= BlockYEnd; ++y)
            {
                if(m_blocks[x,y] != null)
                {
                    if(m_blocks[x,y].m_mirrorSprite != null)
                    {
                        m_freeShadowSpriteList.Enqueue(m_blocks[x, y].m_mirrorSprite);
                        m_blocks[x, y].m_mirrorSprite = null;
                    }
                    m_blockArea.MakeBlockFree(x,y);
                }
            }
        }
    }

    /// <summary>
    /// Adds a collect effect at pos only when the colour has a collect slot; a -1 from
    /// FindColorCollectIndex means nothing happens. Help uses the unfinished-collect lookup
    /// instead, while this uses FindColorCollectIndex.
    /// </summary>
    public void TriggerCollect(TBlockColor color, string effectName, Position pos, Position eatPos)
    {
        int collectIndex = FindColorCollectIndex(color);
        if (collectIndex > -1)
        {
            AddCollect(pos.x, pos.y, collectIndex, effectName, eatPos);
        }
    }

}
