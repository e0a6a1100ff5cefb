/*
 * Drives the per-tick flow of a match board. FixedUpdate waits out a start countdown, then calls
 * ProcessState to advance whichever timed phase m_gameFlow names, runs hints and the stage-finish
 * check while play is ongoing, and ticks every block. ProcessState carries special effects through
 * their steps: color eats, chained flames, two-wave line blasts, color-to-special conversions and
 * board reshuffles. It times each one against m_curStateStartTime, step counters or its own
 * timestamps, and returns the flow to Playing when it ends. Once the flow reaches the sugar-crush
 * phase, an ending sequence sets off the bombs left on the board one at a time, turns each
 * leftover step into a scored special block, and then opens the win or fail screens. QuickEnd
 * skips that sequence by crediting the step score at once and zeroing the steps, and HideUI and
 * ShowUI swap the play windows for the current app mode.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class GameLogic
{
    #region Skip

    /// <summary>
    /// Skips the ending sequence in one call: it credits the whole step-reward score at once, tops
    /// progress up to the first star if needed, stops the step-reward loop, plays the win animation
    /// and opens the result window one second later. m_quickEnd makes every call after the first do
    /// nothing.
    /// </summary>
    public void QuickEnd()
    { 
        if(!m_quickEnd)
        {  
            m_quickEnd = true;                                       
            // Each remaining step i, from 1 to m_passStageLeftStep, is worth SugarCrushStepReward
            // + SugarCrushStepIncrease * i; with a reward of 100, an increase of 10 and 3 steps
            // left this is 110 + 120 + 130 = 360. With zero steps left the loop does not run and
            // the sum stays 0.
            m_saveQuickEndScore = 0;
            for (int i = 1; i <= m_passStageLeftStep; i ++)
            {
                m_saveQuickEndScore += CapsConfig.SugarCrushStepReward + CapsConfig.SugarCrushStepIncrease * i;
            }
            m_progress += m_saveQuickEndScore;
            // When the step score still leaves progress under StarScore[0], progress is raised to
            // that threshold and the head window is passed that difference; otherwise the head
            // window is passed the step score.
            if (m_progress < PlayingStageData.StarScore[0])
            {
                int add = PlayingStageData.StarScore[0] - m_progress;
                m_progress = PlayingStageData.StarScore[0];
                // Normal and Riddle modes share UIGameHead; every other mode is sent to
                // UIGameChallengeHead.
                if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
                   GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeProgress(add);
                }
                else
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeProgress(add);
                }
            }
            else
            {
                if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
                   GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeProgress(m_saveQuickEndScore);
                }
                else
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeProgress(m_saveQuickEndScore);
                }
            }
            // Zeroing StepLimit and the reward counter, together with m_quickEnd now being set,
            // keeps the EndEatingSpecial and EndStepRewarding branches of ProcessState from
            // running, so steps are not rewarded a second time.
            PlayingStageData.StepLimit = 0;
            m_stepRewardCount = 0;
            HideUI();
            Singleton.PlayEndGameAnim(true);
            // The result window opens one second after the end animation starts; app modes other
            // than Normal, Challenge and Riddle open nothing.
            Timer.AddDelayFunc(
                1f,
                () =>
                {
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                    {
                        GameState.Instance.PopUpRetryUI(false);
                    }
                    else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                    {
                        GameState.Instance.PopUpChallengeStageUI(true);
                    }
                    else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                    {
                        GameState.Instance.PopUpRetryUI(false);
                    }      
                });
        }
    }

    public void HideQuickEndBtn()
    {
    }

    #endregion

    /// <summary>
    /// Advances whichever timed phase m_gameFlow is in, once per FixedUpdate and before the hint
    /// and finish checks. Effect phases end by setting the flow back to Playing, and the ending
    /// phases hand off to each other or to the result windows. Several branches return early to
    /// hold the flow where it is until a later tick.
    /// </summary>
    private void ProcessState()
    {
        if (m_gameFlow == TGameFlow.EGameState_EffectTime)
        {
            // Seconds of game time since this effect phase began.
            float effectTime = Timer.GetGameTimeSinceStartUp() - m_curStateStartTime;
            // Once a positive m_effectStateDuration has passed, the final sweep for the effect
            // runs below and the flow returns to Playing whatever the effect type. The else-if
            // branches after this block run only on ticks before that point, or on every tick when
            // the duration is zero or less, and those effects end the phase themselves.
            if (m_effectStateDuration > 0 && effectTime > m_effectStateDuration)
            {
                if (m_curSpecialEffect == TSpecialEffect.EEatAColor)
                {
                    // Rainbow hit. With no target color (m_colorToBomb is None), every cell except
                    // those holding Nut blocks is eaten; otherwise only non-rainbow blocks of that
                    // color are eaten. The camera focus is stronger for the whole-board case.
                    FlyEffectManager.Singleton.AddPartile("EatColorImpactEffect", null, (int)GetXPos(m_curSpecialEffectPos), (int)GetYPos(m_curSpecialEffectPos), m_capsPool.transform, 0, 1);
                    if (GameEnviroment.Instance.UseShaderEffects)
                    {
                        if (m_colorToBomb == TBlockColor.None)
                        {
                            CameraEffectManager.Singleton.AddForcusEffect((int)GetXPos(m_curSpecialEffectPos), (int)GetYPos(m_curSpecialEffectPos), 0.4f, 0.4f, 0.15f);
                        }
                        else
                        {
                            CameraEffectManager.Singleton.AddForcusEffect((int)GetXPos(m_curSpecialEffectPos), (int)GetYPos(m_curSpecialEffectPos), 0.3f, 0.3f, 0.12f);
                        }
                    }                 
                    for (int x = BlockXStart; x <= BlockXEnd; x++)
                    {
                        for (int y = BlockYStart; y <= BlockYEnd; y++)
                        {
                            // The straight-line distance from the effect origin sets each cell's
                            // eat delay at 0.05 seconds per cell, so the board clears in a ripple;
                            // a cell 3 across and 4 down from the origin is 5 away and is eaten
                            // after 0.25 seconds.
                            float moveTime = Vector2.Distance(new Vector2(m_curSpecialEffectPos.x, m_curSpecialEffectPos.y), new Vector2(x, y));
                            if (m_colorToBomb == TBlockColor.None)
                            {
                                // Empty cells are passed to EatBlock as well, since only Nut
                                // blocks are excluded in this case.
                                if (m_blocks[x, y] == null || m_blocks[x, y].special != TSpecialBlock.Nut)
                                {
                                    m_blockArea.EatBlock(new Position(x, y), CapsConfig.RainbowEatEffect, null, null, moveTime * 0.05f);
                                }
                            }
                            else
                            {
                                // Rainbow blocks of the target color are left alone, and this
                                // sweep passes false as the last EatBlock argument, which the
                                // whole-board sweep does not.
                                if (m_blocks[x, y] != null && m_blocks[x, y].special != TSpecialBlock.Rainbow && m_blocks[x, y].color == m_colorToBomb)
                                {
                                    m_blockArea.EatBlock(new Position(x, y), CapsConfig.RainbowEatEffect, null, null, moveTime * 0.05f, false);
                                }
                            }
                        }
                    }
                }
                else if (m_curSpecialEffect == TSpecialEffect.EEatAllByFlame)
                {
                    // Same impact and focus as the color eat, but cells listed in
                    // m_blockArea.arriveFlames are spared, so flame sources still waiting their
                    // turn are not eaten by this sweep.
                    FlyEffectManager.Singleton.AddPartile("EatColorImpactEffect", null, (int)GetXPos(m_curSpecialEffectPos), (int)GetYPos(m_curSpecialEffectPos), m_capsPool.transform, 0, 1);
                    if (GameEnviroment.Instance.UseShaderEffects)
                    {
                        if (m_colorToBomb == TBlockColor.None)
                        {
                            CameraEffectManager.Singleton.AddForcusEffect((int)GetXPos(m_curSpecialEffectPos), (int)GetYPos(m_curSpecialEffectPos), 0.4f, 0.4f, 0.15f);
                        }
                        else
                        {
                            CameraEffectManager.Singleton.AddForcusEffect((int)GetXPos(m_curSpecialEffectPos), (int)GetYPos(m_curSpecialEffectPos), 0.3f, 0.3f, 0.12f);
                        }
                    }                 
                    for (int x = BlockXStart; x <= BlockXEnd; x++)
                    {
                        for (int y = BlockYStart; y <= BlockYEnd; y++)
                        {
                            float moveTime = Vector2.Distance(new Vector2(m_curSpecialEffectPos.x, m_curSpecialEffectPos.y), new Vector2(x, y));
                            if (m_blocks[x, y] == null || m_blocks[x, y].special != TSpecialBlock.Nut)
                            {
                                if (!m_blockArea.arriveFlames.Contains(new Position(x, y)))
                                {
                                    m_blockArea.EatBlock(new Position(x, y), CapsConfig.RainbowEatEffect, null, null, moveTime * 0.05f);
                                }
                            }
                        }
                    }
                    // arriveFlames works as a queue. The flame that just finished is removed from
                    // the front, and if another remains, per-cell logic flags are reset and that
                    // flame starts from its cell. The early return leaves the flow in the effect
                    // phase so the chain goes on; only when the queue is empty does control reach
                    // the return to Playing below.
                    if (m_blockArea.arriveFlames.Count > 0)
                    {
                        m_blockArea.arriveFlames.RemoveAt(0);
                        if (m_blockArea.arriveFlames.Count > 0)
                        {
                            for (int x = BlockXStart; x <= BlockXEnd; x++)
                            {
                                for (int y = BlockYStart; y <= BlockYEnd; y++)
                                {
                                    m_blockArea.OnDropEndResetLogicFlag(x, y);
                                }
                            }
                            LogicBlock startBlock = m_blocks[m_blockArea.arriveFlames[0].x, m_blockArea.arriveFlames[0].y];
                            m_blockArea.EatAllByFlame(startBlock);
                            return;
                        }
                    }
                }
                // Every timed effect ends here: play resumes and the board drops to fill the gaps.
                SetGameFlow(TGameFlow.EGameState_Playing);
                m_blockArea.DropDown();
                // When m_bNeedCheckEatLine is set, every cell is tested for a line to eat after
                // the drop starts. The flag is cleared first so this runs once per effect, and
                // ProcessTempBlocks runs only if at least one line was eaten.
                if (m_bNeedCheckEatLine)
                {
                    m_bNeedCheckEatLine = false;
                    bool eatLine = false;
                    for (int x = BlockXStart; x <= BlockXEnd; x ++)
                    {
                        for (int y = BlockYStart; y <= BlockYEnd; y ++)
                        {
                            if (m_blockArea.EatLine(new Position(x, y)))
                                eatLine = true;
                        }
                    }
                    if (eatLine)
                    {
                        ProcessTempBlocks();
                    }
                }
            }
            else if (m_curSpecialEffect == TSpecialEffect.EAllDirBig)
            {
                // The all-direction blast fires in two waves: the first after a third of the
                // duration, passing 2 to EatALLDirLine, and the second after two thirds, passing
                // 3. m_effectStep keeps each wave to one firing; with a 0.9-second duration the
                // waves start past 0.3 and 0.6 seconds. Both tests are plain ifs, so a tick that
                // first arrives after two thirds fires both waves at once.
                if (m_effectStep == 0 && effectTime > m_effectStateDuration / 3)
                {                       
                    m_effectStep = 1;
                    m_blockArea.EatALLDirLine(m_curSpecialEffectPos, true, CapsConfig.Line_Bomb_EffectStartDelay, CapsConfig.Line_Bomb_EffectInterval, 2);
                    if (GameEnviroment.Instance.UseShaderEffects)
                    {
                        // The camera shake starts 0.15 seconds after each wave; the two waves swap
                        // the first two shake arguments.
                        Timer.AddDelayFunc(0.15f, () =>
                        {
                            CameraEffectManager.Singleton.AddShakeCameraEffect(0.03f, 0.3f, 15, 0.5f);
                        });
                    }
                }
                if (m_effectStep == 1 && effectTime > m_effectStateDuration * 2 / 3)
                {
                    m_effectStep = 2;
                    m_blockArea.EatALLDirLine(m_curSpecialEffectPos, true, CapsConfig.Line_Bomb_EffectStartDelay, CapsConfig.Line_Bomb_EffectInterval, 3);
                    if (GameEnviroment.Instance.UseShaderEffects)
                    {
                        Timer.AddDelayFunc(0.15f, () =>
                        {
                            CameraEffectManager.Singleton.AddShakeCameraEffect(0.3f, 0.03f, 15, 0.5f);
                        });
                    }
                }
            }
            else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDBomb || m_curSpecialEffect == TSpecialEffect.EEatAColorNDXBomb || m_curSpecialEffect == TSpecialEffect.EEatAColorNDDir || m_curSpecialEffect == TSpecialEffect.EEatAColorNDFlyBomb)
            {
                // Color-plus-special effects run in two phases. While m_colorToBombLastTime is
                // above zero, blocks of m_colorToBomb are converted one at a time, one per
                // Rainbow_Bomb_EffectAddItemInterval seconds; afterwards, once nothing is eating
                // or dropping, the converted blocks are all set off.
                if (m_colorToBombLastTime > 0f)
                {
                    // A tick before the interval has passed returns without doing anything else.
                    if (Timer.GetGameTimeSinceStartUp() - m_colorToBombLastTime > CapsConfig.Rainbow_Bomb_EffectAddItemInterval)
                    {
                        // The scan goes column by column, converts only the first eligible block
                        // it finds and then returns. When a full scan finds nothing left to
                        // convert, m_colorToBombLastTime is set to 0 below, which ends the
                        // conversion phase.
                        for (int x = BlockXStart; x <= BlockXEnd; x ++)
                        {
                            for (int y = BlockYStart; y <= BlockYEnd; y ++)
                            {
                                GameBlock block = m_blocks[x, y];
                                if (block != null && block.color == m_colorToBomb)
                                {
                                    if (block.special == TSpecialBlock.None || (block.color != TBlockColor.None))
                                    {
                                        // Blocks that are already bombs, and RandomBox blocks, are
                                        // not converted.
                                        if (!GameUitil.IsBomb(block.special) && block.special != TSpecialBlock.RandomBox)
                                        {
                                            //处理笼子
                                            if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
                                            {
                                                // Removing the cage clears its flag, queues its
                                                // score in m_scoreToShow, hides its overlay and puts
                                                // the cell on the idle check list.
                                                PlayingStageData.ClearFlag(x, y, GridFlag.Cage);
                                                FlyEffectManager.Singleton.AddPartile("CageEffect", "Stone", (int)GetXPos(x), (int)GetYPos(x, y), m_capsPool.transform, 0, 1);
                                                m_scoreToShow[x, y] += CapsConfig.EatCagePoint;
                                                m_gridBackImage[x, y].layer2.gameObject.SetActive(false);
                                                m_blockArea.m_idleStateCheckList.Add(new Position(x, y));
                                            }                                    

                                            // Cells under a treasure box, or under a round door
                                            // that is not open, are not converted, and the scan
                                            // moves on.
                                            if (!PlayingStageData.CheckFlag(x, y, GridFlag.TreasureBox) && (!PlayingStageData.CheckFlag(x, y, GridFlag.RoundDoor) || m_blockArea.m_gridDatas[x, y].doorOpen))
                                            {
                                                if (block.special != TSpecialBlock.None)
                                                {
                                                    // The old special of the block stops being counted:
                                                    // its live count and its drop count in the special
                                                    // counter each go down by one, and a Key being
                                                    // replaced also registers a hit on the treasure box.
                                                    m_blockArea.GetSpecialCounter(block.special).currentCount --;
                                                    m_blockArea.GetSpecialCounter(block.special).dropDownCount --;
                                                    if (block.special == TSpecialBlock.Key)
                                                    {
                                                        m_blockArea.HitTreasureBox();
                                                    }
                                                }
                                                FlyEffectManager.Singleton.AddPartile(CapsConfig.AddSpecialEffect, "CreateRainbow", (int)GetXPos(x), (int)GetYPos(x, y), m_capsPool.transform, 0, 1);
                                                if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDBomb)
                                                {
                                                    block.special = TSpecialBlock.Bomb;
                                                }
                                                else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDXBomb)
                                                {
                                                    block.special = TSpecialBlock.XBomb;
                                                }
                                                else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDFlyBomb)
                                                {
                                                    block.special = TSpecialBlock.FlyBomb;
                                                }
                                                else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDDir)
                                                {
                                                    // For the line-eater variant, each block gets one of
                                                    // the two line directions, depending on whether
                                                    // m_gameSeed.Next() is even or odd.
                                                    if (m_blockArea.m_gameSeed.Next() % 2 == 0)
                                                    {
                                                        block.special = TSpecialBlock.EatLineDir0;
                                                    }
                                                    else
                                                    {
                                                        block.special = TSpecialBlock.EatLineDir1;
                                                    }
                                                }
                                                block.RefreshBlockSprite();
                                                // Restarting the timer here puts the next conversion
                                                // one interval after this one, and the return leaves
                                                // the rest of the board for later ticks.
                                                m_colorToBombLastTime = Timer.GetGameTimeSinceStartUp();
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }				
                    // Reached only when a full scan converted nothing.
                    m_colorToBombLastTime = 0f;	
                }
                // Setting off the converted blocks waits until no block is eating or dropping.
                // Every present block is tagged as hit by Rainbow. Then each block of the target
                // color that carries the matching special is eaten with BombEatEffect;
                // EEatAColorNDDir accepts either line direction.
                if (m_blockArea.EatingBlockCount == 0 && m_blockArea.DropingBlockCount == 0)
                {
                    for (int x = BlockXStart; x <= BlockXEnd; x ++)
                    {
                        for (int y = BlockYStart; y <= BlockYEnd; y ++)
                        {
                            if (m_blocks[x, y] != null)
                            {
                                m_blockArea.m_blocks[x, y].hitBy = HitType.Rainbow;
                                m_blockArea.m_gridDatas[x, y].hitBy = HitType.Rainbow;
                                if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDBomb)
                                {
                                    if (m_blocks[x, y].special == TSpecialBlock.Bomb && m_blocks[x, y].color == m_colorToBomb)
                                    {
                                        m_blockArea.EatBlock(new Position(x, y), CapsConfig.BombEatEffect);
                                    }
                                }
                                else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDDir)
                                {
                                    if (m_blocks[x, y].special == TSpecialBlock.EatLineDir0 || m_blocks[x, y].special == TSpecialBlock.EatLineDir1)
                                    {
                                        if (m_blocks[x, y].color == m_colorToBomb)
                                        {
                                            m_blockArea.EatBlock(new Position(x, y), CapsConfig.BombEatEffect);
                                        }
                                    }
                                }
                                else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDXBomb)
                                {
                                    if (m_blocks[x, y].special == TSpecialBlock.XBomb && m_blocks[x, y].color == m_colorToBomb)
                                    {
                                        m_blockArea.EatBlock(new Position(x, y), CapsConfig.BombEatEffect);
                                    }
                                }
                                else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDFlyBomb)
                                {
                                    if (m_blocks[x, y].special == TSpecialBlock.FlyBomb && m_blocks[x, y].color == m_colorToBomb)
                                    {
                                        m_blockArea.EatBlock(new Position(x, y), CapsConfig.BombEatEffect);
                                    }
                                }
                            }
                        }
                    }
                    // Per-cell logic flags are reset before play resumes and the board drops.
                    for (int x = BlockXStart; x <= BlockXEnd; x ++)
                    {
                        for (int y = BlockYStart; y <= BlockYEnd; y ++)
                        {
                            m_blockArea.OnDropEndResetLogicFlag(x, y);
                        }
                    }
                    SetGameFlow(TGameFlow.EGameState_Playing);
                    m_blockArea.DropDown();
                    // Shake strength differs per effect, and the FlyBomb variant gets no shake.
                    if (GameEnviroment.Instance.UseShaderEffects)
                    {
                        if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDBomb)
                            CameraEffectManager.Singleton.AddShakeCameraEffect(0.2f, 0.2f, 20, 1f);
                        else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDDir)
                            CameraEffectManager.Singleton.AddShakeCameraEffect(0.1f, 0.1f, 15, 0.5f);
                        else if (m_curSpecialEffect == TSpecialEffect.EEatAColorNDXBomb)
                            CameraEffectManager.Singleton.AddShakeCameraEffect(0.15f, 0.15f, 15, 0.8f);
                    }
                }
            }
            else if (m_curSpecialEffect == TSpecialEffect.EResortEffect)//精力瓶重洗
            {
                // The reshuffle runs in three steps tracked by m_effectStep. Step 0 shuffles the
                // board and flies the blocks into the restore object, step 1 flies them back
                // showing their new look, and step 2 resumes play or fails the level.
                if (m_effectStep == 0)
                {
                    //计算重洗
                    int retryTime = 0;
                    // AutoResort is tried up to five times, and retryTime counts the failed tries.
                    // Success on the third call leaves it at 2 and the shuffle counts as a
                    // success; five failures leave it at 5 and the shuffle counts as failed. The
                    // fly animations below play in both cases.
                    while (AutoResort() == false)
                    {
                        retryTime ++;
                        if (retryTime >= 5)
                            break;
                    }
                    m_resortSuccess = retryTime < 5;
                    
                    m_restoreObj.gameObject.SetActive(true);

                    // The screen position of the restore object is looked up once and cached;
                    // Vector2.zero marks it as not yet known.
                    if (m_restorePos == Vector2.zero)
                    {
                        m_restorePos = UIToolkits.GetUIObjectScreenPos(m_restoreObj.transform.Find("rotate"), m_gameHeadUI.CurCamera);
                    }
                    
                    // m_restoreCount counts fly effects still in the air: each launch adds one and
                    // each landing callback takes one away, and steps 1 and 2 wait until it is
                    // back at zero.
                    m_restoreCount = 0;
                    for (int x = BlockXStart; x <= BlockXEnd; x ++)
                    {
                        for (int y = BlockYStart; y <= BlockYEnd; y ++)
                        {
                            GameBlock block = m_blocks[x, y];
                            // Only selectable, colored blocks whose special is None, or whose
                            // counter config allows restoring, are animated; step 1 applies the
                            // same test.
                            if (block != null && block.color != TBlockColor.None && block.SelectAble())
                            {
                                if (block.special == TSpecialBlock.None || m_blockArea.GetSpecialCounter(block.special).config.canRestore)
                                {
                                    // Hiding the block leaves the flying sprite as the only
                                    // visible copy.
                                    block.m_blockTransform.gameObject.SetActive(false);
                                    Vector2 startPos = UIToolkits.GetUIObjectScreenPos(block.m_blockTransform, m_gameHeadUI.CurCamera);
                                    string flySprite = "RestoreFly1";
                                    m_restoreCount ++;
                                    block.m_blockTransform.gameObject.SetActive(false);
                                    FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite1, block.m_blockSprite.spriteName, flySprite, startPos, m_restorePos, 0, 0, () =>
                                        {
                                            m_restoreCount --;                                           
                                        });
                                }
                            }
                        }
                    }
                    // Step 0 runs once; the next ticks wait in step 1 until every sprite has
                    // landed.
                    m_effectStep = 1;
                }
                else if (m_effectStep == 1 && m_restoreCount == 0)
                {
                    // RefreshBlockSprite gives each block its shuffled look, which then flies from
                    // the restore object to the block; the block reappears only when its sprite
                    // lands.
                    for (int x = BlockXStart; x <= BlockXEnd; x ++)
                    {
                        for (int y = BlockYStart; y <= BlockYEnd; y ++)
                        {
                            GameBlock block = m_blocks[x, y];
                            if (block != null && block.color != TBlockColor.None && block.SelectAble())
                            {
                                if (block.special == TSpecialBlock.None || m_blockArea.GetSpecialCounter(block.special).config.canRestore)
                                {
                                    block.RefreshBlockSprite();
                                    m_restoreCount ++;
                                    Vector2 endPos = UIToolkits.GetUIObjectScreenPos(block.m_blockTransform, m_gameHeadUI.CurCamera);
                                    string flySprite = "RestoreFly2";
                                    FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite1, block.m_blockSprite.spriteName, flySprite, m_restorePos, endPos, 0, 0, () =>
                                        {
                                            m_restoreCount --;
                                            block.m_blockTransform.gameObject.SetActive(true);
                                        });
                                }
                            }
                        }
                    }
                    m_effectStep = 2;
                }
                else if (m_effectStep == 2 && m_restoreCount == 0)
                {
                    // On success the restore object is hidden, play resumes and the step counter
                    // is reset for the next reshuffle; otherwise the level fails with
                    // CanNotRestore.
                    if (m_resortSuccess)
                    {
                        m_restoreObj.gameObject.SetActive(false);
                        SetGameFlow(TGameFlow.EGameState_Playing);
                        m_effectStep = 0;
                    }
                    else
                    {
                        SetGameFailReason(TGameFailReason.CanNotRestore);
                        EndGameFailed();
                    }
                }
            }
        }

        // After the no-moves message has shown for ShowNoPossibleExhangeTextTime seconds, the
        // reshuffle effect starts. ProcessHelp enters this state when Help finds no move.
        if (m_gameFlow == TGameFlow.EGameState_ResortAnim && Timer.GetGameTimeSinceStartUp() - m_curStateStartTime > ShowNoPossibleExhangeTextTime)
        {
            PlayAutoResortEffect();
        }
        // When the end animation time has passed, the bomb-clearing ending phase starts.
        // m_lastEndingActTime is set so that the 12-second limit below counts from here.
        if (m_gameFlow == TGameFlow.EGameState_SugarCrushAnim && Timer.GetGameTimeSinceStartUp() - m_curStateStartTime > SugarCrushAnimTime)
        {
            SetGameFlow(TGameFlow.EGameState_EndEatingSpecial);
            m_lastEndingActTime = Timer.GetGameTimeSinceStartUp();
            return;
        }
        //尾声状态，激活所有的动物弹道具
        if (m_gameFlow == TGameFlow.EGameState_EndEatingSpecial && !m_quickEnd)
        {
            // Runs at most once every 0.3 seconds of system time, or at once when
            // m_lastEatEndSpecialTime is 0. Each pass sets off the first bomb found in column
            // order that is not already eating and not behind a closed round door.
            if (m_lastEatEndSpecialTime == 0 || Timer.GetSysTimeSinceStartUp() - m_lastEatEndSpecialTime > 0.3f)
            {
                m_lastEatEndSpecialTime = Timer.GetSysTimeSinceStartUp();
                bool bFinallyEatBomb = false;//只能爆一个
                for (int x = BlockXStart; x <= BlockXEnd; x ++)
                {
                    if (bFinallyEatBomb)
                        break;
                    for (int y = BlockYStart; y <= BlockYEnd; y ++)
                    {
                        if (bFinallyEatBomb)
                            break;
                        if (m_blocks[x, y] != null && GameUitil.IsBomb(m_blocks[x, y].special) && m_blocks[x, y].CurState != BlockState.Eating)
                        {
                            if (!PlayingStageData.CheckFlag(x, y, GridFlag.RoundDoor) || m_blockArea.m_gridDatas[x, y].doorOpen)
                            {
                                m_blockArea.EatBlock(new Position(x, y), CapsConfig.EatEffect, null, null, 0f, false);
                                bFinallyEatBomb = true;
                                m_lastEndingActTime = Timer.GetGameTimeSinceStartUp();
                                break;
                            }
                        }
                    }
                }
                // If more than 12 seconds of game time have passed since the last ending action,
                // an error is logged and the phase moves on without waiting for drops, eats or fly
                // effects. Otherwise it returns while a bomb was just set off, blocks are still
                // dropping or eating, or any fly effect is still in the air.
                if (Timer.GetGameTimeSinceStartUp() - m_lastEndingActTime > 12f)
                {
                    Debug.LogError("Stuck in EGameState_EndEatingSpecial in level" + GlobalVars.CurStageNum);
                }
                else
                {
                    if (bFinallyEatBomb || m_blockArea.DropingBlockCount != 0 || m_blockArea.EatingBlockCount != 0)
                        return;
                    if (FlyEffectManager.Singleton.GetFlyingEffectCount() > 0)
                        return;
                }
                // Clearing the throttle timestamp lets the next entry into this phase act on its
                // first tick.
                m_lastEatEndSpecialTime = 0;
                // With steps left, the step-reward phase starts. It hands the flow back here when
                // the steps reach zero, so the second visit takes the finish branch below.
                if (PlayingStageData.StepLimit > 0 && !m_quickEnd)
                {
                    // m_endStepRewordEffect sets what each leftover step turns into; EatLineDir1
                    // here stands for a line eater whose direction is picked per block when its
                    // reward lands.
                    if (m_blockArea.m_gameSeed.Next(0, 1) == 0)
                        m_endStepRewordEffect = TSpecialBlock.EatLineDir1;
                    else
                        m_endStepRewordEffect = TSpecialBlock.Bomb;
                    SetGameFlow(TGameFlow.EGameState_EndStepRewarding);
                    m_lastStepRewardTime = Timer.millisecondNow();
                    m_stepRewardCount = 0;
                    // IAPTest_StepChange is adjusted only when ABTestIncreaseIAP is on, the player
                    // added no steps and at least 3 steps are left. It drops by 2 for 6 or more
                    // steps or by 1 for 3 to 5, with a floor of -5, and is saved under the same
                    // key; e.g. -4 with 7 steps left becomes -6 and is then raised to -5.
                    if (GameEnviroment.Instance.ABTestIncreaseIAP && RuntimeStatistics.addStepCount == 0 && PlayingStageData.StepLimit >= 3)
                    {
                        if (PlayingStageData.StepLimit >= 6)
                            LocalUser.Current.IAPTest_StepChange -= 2;
                        else
                            LocalUser.Current.IAPTest_StepChange -= 1;
                        if (LocalUser.Current.IAPTest_StepChange < -5)
                            LocalUser.Current.IAPTest_StepChange = -5;
                        DB.SetInt("IAPTest_StepChange", LocalUser.Current.IAPTest_StepChange);
                    }
                }
                else
                {
                    // With no steps left the level ends and the UI is hidden. A finished stage
                    // takes the win path: progress is raised to the first star threshold if below,
                    // the end animation plays, and the result window opens one second later. An
                    // unfinished stage fails with StepLimit.
                    m_gameStartTime = 0L;
                    HideUI();
                    if (IsStageFinish())
                    {
                        if (m_progress < PlayingStageData.StarScore[0])
                        {
                            int add = PlayingStageData.StarScore[0] - m_progress;
                            m_progress = PlayingStageData.StarScore[0];
                            if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
                               GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                            {
                                UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeProgress(add);
                            }
                            else
                            {
                                UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().OnChangeProgress(add);
                            }
                        }
                        Singleton.PlayEndGameAnim(true);
                        Timer.AddDelayFunc(
                            1f,
                            () =>
                            {
                                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                                {
                                    GameState.Instance.PopUpRetryUI(false);
                                }
                                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                                {
                                    GameState.Instance.PopUpChallengeStageUI(true);
                                }
                                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                                {
                                    GameState.Instance.PopUpRetryUI(false);
                                }      
                            });
                    }
                    else
                    {
                        SetGameFailReason(TGameFailReason.StepLimit);
                        EndGameFailed();
                    }
                }
                // Every pass that gets past the throttle returns here, so the step-reward branch
                // below does not run in the same tick.
                return;
            }
        }
        //尾声状态，活动所有的步数转大动物道具
        if (m_gameFlow == TGameFlow.EGameState_EndStepRewarding && !m_quickEnd)
        {
            // One leftover step is converted every StepRewardInterval milliseconds, timed with
            // Timer.millisecondNow rather than game seconds.
            if (Timer.millisecondNow() - m_lastStepRewardTime > StepRewardInterval)
            {
                float stepFlyEffectTime = 0f; 
                if (PlayingStageData.StepLimit > 0)
                {
                    // FindRandomPos with TBlockColor.None picks the target cell; if the position
                    // it returns is not available, StepLimit is zeroed and the conversion stops
                    // early.
                    Position rewardPos = FindRandomPos(TBlockColor.None);
                    if (rewardPos.IsAvailable())
                    {
                        Vector2 moveStepPos = Vector2.zero;
                        Vector2 blockPos = Vector2.zero;
                        // The fly effect starts at the move-step counter of the head window for
                        // the current mode; in any other mode both positions stay at Vector2.zero.
                        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                        {
                            moveStepPos = UIToolkits.GetUIObjectScreenPos(m_gameHeadUI.m_moveStep.transform, m_gameHeadUI.CurCamera);
                            blockPos = UIToolkits.GetUIObjectScreenPos(m_blocks[rewardPos.x, rewardPos.y].m_blockSprite.transform, m_gameHeadUI.CurCamera);
                        }
                        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                        {
                            moveStepPos = UIToolkits.GetUIObjectScreenPos(m_gameHeadUI.m_moveStep.transform, m_gameHeadUI.CurCamera);
                            blockPos = UIToolkits.GetUIObjectScreenPos(m_blocks[rewardPos.x, rewardPos.y].m_blockSprite.transform, m_gameHeadUI.CurCamera);
                        }
                        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                        {
                            moveStepPos = UIToolkits.GetUIObjectScreenPos(m_gameChallengeHeadUI.GetChildComponent<NumberDrawer>("MoveStep").transform, m_gameChallengeHeadUI.CurCamera);
                            blockPos = UIToolkits.GetUIObjectScreenPos(m_blocks[rewardPos.x, rewardPos.y].m_blockSprite.transform, m_gameChallengeHeadUI.CurCamera);
                        }
                        // AddFlyEffect returns the flight time, which is kept to delay the
                        // hand-off below. When the sprite lands, a block still in the cell gets
                        // the reward special, with enum value 2 or 3 chosen at random for the
                        // line-eater choice. It also gets a spawn animation and particle, and the
                        // step score is added both to m_addStepScoreByAnim and to progress at that
                        // cell.
                        stepFlyEffectTime = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "EndRewardEffect", "EndRewardEffect", moveStepPos, blockPos, 0, 0, () =>
                            {
                                if (m_blocks[rewardPos.x, rewardPos.y] == null)
                                    return;
                                if (m_endStepRewordEffect == TSpecialBlock.EatLineDir1)
                                {
                                    m_blocks[rewardPos.x, rewardPos.y].special = (TSpecialBlock)(2 + m_blockArea.m_gameSeed.Next() % 2);
                                }
                                else
                                {
                                    m_blocks[rewardPos.x, rewardPos.y].special = m_endStepRewordEffect;
                                }
                                m_blocks[rewardPos.x, rewardPos.y].RefreshBlockSprite();
                                FlyEffectManager.Singleton.AddTweenerAnim("GenSpecial", m_blocks[rewardPos.x, rewardPos.y].m_blockSprite.transform, null);
                                FlyEffectManager.Singleton.AddPartile(CapsConfig.AddSpecialEffect, "GameEndScore", (int)GetXPos(rewardPos.x), (int)GetYPos(rewardPos.x, rewardPos.y), m_capsPool.transform);
                                m_addStepScoreByAnim += CapsConfig.SugarCrushStepReward + CapsConfig.SugarCrushStepIncrease * m_stepRewardCount;
                                AddProgress(CapsConfig.SugarCrushStepReward + CapsConfig.SugarCrushStepIncrease * m_stepRewardCount, rewardPos.x, rewardPos.y);
                            });
                        // The step is spent at launch, not at landing, and the counter in the head
                        // window is updated right away.
                        PlayingStageData.StepLimit --;
                        m_lastEndingActTime = Timer.GetGameTimeSinceStartUp();
                        m_stepRewardCount ++;
                        if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                        {
                            m_gameChallengeHeadUI.OnChangeStep(PlayingStageData.StepLimit);
                        }
                        else if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                        {
                            m_gameHeadUI.OnChangeStep(PlayingStageData.StepLimit);
                        }
                        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                        {
                            m_gameHeadUI.OnChangeStep(PlayingStageData.StepLimit);
                        }
                    }
                    else
                    {
                        PlayingStageData.StepLimit = 0;
                    }
                }
                // Once the steps run out after at least one reward, the flow returns to
                // EndEatingSpecial after the last flight time plus one interval per reward. For
                // example, a 0.5-second flight, 4 rewards and a 200 ms interval give 0.5 + 4 * 0.2
                // = 1.3 seconds. Resetting m_stepRewardCount keeps this from being scheduled again
                // on later ticks.
                if (PlayingStageData.StepLimit == 0 && m_stepRewardCount > 0)
                {
                    Timer.AddDelayFunc(stepFlyEffectTime + m_stepRewardCount * StepRewardInterval / 1000f, ()=>
                        {                                                         
                            SetGameFlow(TGameFlow.EGameState_EndEatingSpecial);                            
                        });
                    m_stepRewardCount = 0;
                }
                // The timestamp is refreshed every interval, whether or not a step was converted.
                m_lastStepRewardTime = Timer.millisecondNow();
            }
        }
    }

    /// <summary>
    /// Closes any popup, then hides the head window for the current mode unless hideHead is false.
    /// It also hides the bottom bar, the HUD items and the quick-end window.
    /// </summary>
    public void HideUI(bool hideHead = true)
    {
        GameState.Instance.ClosePopUpWindow(true);
        if (hideHead)
        {
            if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
               GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(true);
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideWindow(true);
            }
        }
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().HideWindow(true);
        HudManager.Instance.HideAllItem();
        m_quickEndUI.HideWindow(true);
    }

    /// <summary>
    /// Called each tick in the Playing state. Nothing happens until m_lastHelpTime is above zero
    /// and the board has settled, with the stage unfinished and moves possible.
    /// </summary>
    public void ProcessHelp()
    {
        if (m_lastHelpTime > 0 && !IsStageFinish() && IsMoveAble() && m_blockArea.DropingBlockCount == 0 && m_blockArea.EatingBlockCount == 0)
        {
            if (m_saveHelpBlocksCount == 0)//杂质为0说明无解
            {
                // Once game time passes m_lastHelpTime, Help is called. If it returns false, the
                // target window shows the auto-resort message and hides itself one second after it
                // has shown. The flow then moves to ResortAnim, which ProcessState turns into the
                // reshuffle.
                if (Timer.GetGameTimeSinceStartUp() > m_lastHelpTime)
                {
                    if (Help() == false)
                    {
                        m_curStateStartTime = Timer.GetGameTimeSinceStartUp();
                        m_stageTargetUI.Mode = UIStageTarget.TargetMode.AutoResort;
                        m_stageTargetUI.ShowWindow(()=>
                            {
                                Timer.AddDelayFunc(1f, ()=>
                                    {
                                        m_stageTargetUI.HideWindow(true);
                                    });
                            });
                        SetGameFlow(TGameFlow.EGameState_ResortAnim);
                    }
                }
            }
            else
            {
                // The hint animation replays once ShowHelpTimeInterval plus ShowHelpAnimDuration
                // have passed since the last hint, and never while an item is in use. The
                // timestamp is moved to now, so the next hint waits a full cycle.
                if (Timer.GetGameTimeSinceStartUp() > m_lastHelpTime + ShowHelpTimeInterval + ShowHelpAnimDuration && GlobalVars.UsingItem == PurchasedItem.None)
                {
                    m_lastHelpTime = Timer.GetGameTimeSinceStartUp();
                    ShowHelpAnim();
                }
            }
            // VirusRandomWink runs on every tick that passes the outer checks, whether or not a
            // hint was shown.
            VirusRandomWink();
        }
    }

    /// <summary>
    /// Reverses HideUI for the head window, the bottom bar and the HUD main menu; popups and the
    /// quick-end window are not reopened.
    /// </summary>
    public void ShowUI()
    {
        if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
           GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().ShowWindow();
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().ShowWindow();
        }
        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ShowWindow();
        HudManager.Instance.JustShowMainMenu();
    }

    /// <summary>
    /// Per-tick entry point; nothing runs while m_bAvailable is false.
    /// </summary>
    public void FixedUpdate()
    {
        if(!m_bAvailable)
            return;
        // A value of 1 in m_bReadyToStart is a start countdown: after 2.2 seconds of game time it
        // becomes 2 and StartGame runs. Every tick in this state returns before any game logic.
        if (m_bReadyToStart == 1)
        {
            if (Timer.GetGameTimeSinceStartUp() - m_readyToStartTime > 2.2f)
            {
                m_bReadyToStart = 2;
                StartGame();
            }
            return;
        }

        // ProcessState may change m_gameFlow, so the Playing checks below see the state it leaves.
        ProcessState();
        if (m_gameFlow == TGameFlow.EGameState_Playing)
        {
            ProcessHelp();
        }

        // The stage-finish check waits until nothing moves and a check has been requested.
        // DropDown returning true means blocks still had to fall, so the flag stays set and the
        // check is retried on a later tick.
        if (m_gameFlow == TGameFlow.EGameState_Playing && IsNothingMoving() && m_blockArea.m_needCheckStageFinished)
        {
            if (m_blockArea.DropDown() == false)
            {
                m_blockArea.m_needCheckStageFinished = false;
                CheckStageFinish();
            }
        }

        // Every present block gets its own FixedUpdate after the game logic for this tick.
        for (int x = BlockXStart; x <= BlockXEnd; x ++)
        {
            for (int y = BlockYStart; y <= BlockYEnd; y ++)
            {
                if (m_blocks[x, y] != null)
                    m_blocks[x, y].FixedUpdate();
            }
        }
        // While m_lastFlashBlockTime is above zero, once more than 7 seconds of game time have
        // passed since it was set, AddBlockFlash is called with position (-1, -1).
        if (m_lastFlashBlockTime > 0 && Timer.GetGameTimeSinceStartUp() - m_lastFlashBlockTime > 7f)
        {
            AddBlockFlash(new Position(-1, -1));
        }
    }
}
