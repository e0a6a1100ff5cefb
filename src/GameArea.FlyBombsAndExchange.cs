/*
 * Handles the special-block side of a move on the board: launching and resolving fly bombs,
 * diamond-shaped bomb blasts, settling blocks that have finished falling, rechecking queued cells
 * for matches, and the per-column locks that track falling or eating blocks. ProcessExchange is
 * the entry point for a player swap. It either resolves a combo of two special blocks or looks for
 * ordinary line matches, and a move that is refused or makes no match is handed back to
 * ExchangeBlock. Combos send work into StartFlyBomb, BombExplode, EatBlock and the line eaters.
 * When IsGameType is false, every animation, particle and sound is skipped and delays stay at
 * zero, but the board logic still runs.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class GameArea
{
    /// <summary>
    /// Sends one fly bomb from starPos to the cell chosen by GetFlyBombTarget, animates its flight,
    /// and then applies the effect named by flySpecial at the target. When flySpecial is FlyBomb,
    /// the call fans out into three plain fly bombs. An unavailable target makes the call do
    /// nothing. The dely parameter is where the start-up animation begins. It is pushed later by
    /// each stage, so the final eat time equals the flight's finish.
    /// </summary>
    private void StartFlyBomb(Position starPos, float dely = 0f, TSpecialBlock flySpecial = TSpecialBlock.Normal, TBlockColor specialColor = TBlockColor.None)
    {
        if (flySpecial == TSpecialBlock.FlyBomb)
        {
            // Recurses once per plain bomb with delays of 0, 0.3 and 0.6 seconds. These come from
            // the loop index, not from the incoming dely. Each recursive call picks its own target
            // through GetFlyBombTarget.
            for (int i = 0; i < 3; ++i)
            {
                this.StartFlyBomb(starPos, (float)i * 0.3f, TSpecialBlock.Normal, TBlockColor.None);
            }
        }
        else
        {
            Position flyBombTarget = this.GetFlyBombTarget(starPos);
            LogicBlock logicBlock = this.m_blocks[flyBombTarget.x, flyBombTarget.y];
            if (flyBombTarget.IsAvailable())
            {
                if (logicBlock != null)
                {
                    // Marks the target's block and its grid cell as hit by a fly bomb before any
                    // eating is scheduled, so later eat handling can see what caused the hit.
                    logicBlock.hitBy = HitType.FlyBomb;
                }
                // The fly bomb sprite takes the color of the block at the start cell, read now
                // before that block may be eaten.
                TBlockColor color = this.m_blocks[starPos.x, starPos.y].color;
                this.m_gridDatas[flyBombTarget.x, flyBombTarget.y].hitBy = HitType.FlyBomb;
                // Stays 0 unless the visual branch runs. In that case it becomes the finish time
                // returned by AddFlyEffect, and every eat and explosion below is scheduled from
                // it.
                float delayEat = 0f;
                if (this.IsGameType())
                {
                    string specialName = string.Empty;
                    Vector3 scaleTo = Vector3.zero;
                    // A carried special first plays its own start-up animation at the start cell.
                    // The flight then waits an extra 0.3 seconds, and its sprite later grows to
                    // scaleTo: 1.3 for line bombs, 1.6 for XBomb and 2 for Bomb.
                    if (flySpecial != TSpecialBlock.Normal)
                    {
                        if (flySpecial == TSpecialBlock.EatLineDir0)
                        {
                            specialName = "Line" + TypeExtend.ToInt(specialColor) + "_0";
                            scaleTo = new Vector3(1.3f, 1.3f, 1.3f);
                        }
                        else if (flySpecial == TSpecialBlock.EatLineDir1)
                        {
                            specialName = "Line" + TypeExtend.ToInt(specialColor) + "_1";
                            scaleTo = new Vector3(1.3f, 1.3f, 1.3f);
                        }
                        else if (flySpecial == TSpecialBlock.XBomb)
                        {
                            specialName = flySpecial.ToString() + TypeExtend.ToInt(specialColor);
                            scaleTo = new Vector3(1.6f, 1.6f, 1.6f);
                        }
                        else if (flySpecial == TSpecialBlock.Bomb)
                        {
                            specialName = flySpecial.ToString() + TypeExtend.ToInt(specialColor);
                            scaleTo = new Vector3(2f, 2f, 2f);
                        }
                        GameLogic.Singleton.AddBlockTweenerAnim(specialName, "SpecialFlyBomb", starPos, dely);
                        dely += 0.3f;
                    }
                    // Aims the sprite from the start cell's screen position toward the target's.
                    // The JewelMania skin adds 45 degrees to this angle.
                    float angle = FlyEffectManager.Singleton.angle_360(GameLogic.Singleton.GetTransPos(starPos.x, starPos.y), GameLogic.Singleton.GetTransPos(flyBombTarget.x, flyBombTarget.y));
                    if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
                    {
                        angle += 45f;
                    }
                    // First stage: the sprite appears at the start cell and turns from zero to the
                    // aim angle in 0.5 seconds. If a special is carried, it also scales up. The
                    // stage lasts 1 second.
                    AnimParameter animParameter = new AnimParameter();
                    animParameter.spriteAtlast = EffectSprite.GameElemSprite1;
                    animParameter.justImg = true;
                    animParameter.duration = 1f;
                    animParameter.delay = dely;
                    animParameter.imgName = "FlyBomb" + TypeExtend.ToInt(color);
                    animParameter.effectName = "FlyBombRotation";
                    animParameter.rotationFrom = Vector3.zero;
                    animParameter.rotationTo = new Vector3(0f, 0f, angle);
                    animParameter.roattionDuration = 0.5f;
                    if (!string.IsNullOrEmpty(specialName))
                    {
                        animParameter.scaleFrom = new Vector3(1f, 1f, 1f);
                        animParameter.scaleTo = scaleTo;
                        animParameter.scaleDuration = 0.5f;
                    }
                    Transform transAnim = GameLogic.Singleton.AddBlockTweenerAnim(animParameter, starPos);
                    // Second stage: the flight itself. It starts after the first stage, so with a
                    // carried special the trace is 0 + 0.3 + 1 = 1.3 seconds, and without one it
                    // is 1 second. The angle and any grown scale are kept for the whole flight.
                    AnimParameter animParameter2 = new AnimParameter();
                    animParameter2.spriteAtlast = EffectSprite.GameElemSprite1;
                    animParameter2.effectName = "FlyBomb1";
                    animParameter2.imgName = "FlyBomb" + TypeExtend.ToInt(color);
                    dely += animParameter.duration;
                    animParameter2.delay = dely;
                    animParameter2.rotationFrom = new Vector3(0f, 0f, angle);
                    animParameter2.rotationTo = new Vector3(0f, 0f, angle);
                    if (!string.IsNullOrEmpty(specialName))
                    {
                        animParameter2.scaleFrom = animParameter.scaleTo;
                        animParameter2.scaleTo = animParameter.scaleTo;
                    }
                    Vector3 uiobjectScreenPos = UIToolkits.GetUIObjectScreenPos(transAnim, GameLogic.Singleton.m_gameHeadUI.CurCamera);
                    // The flight begins 30 units above the first-stage sprite's screen position
                    // and ends on the target cell's background image, both measured through the
                    // head UI camera.
                    animParameter2.posFrom = new Vector3(uiobjectScreenPos.x, uiobjectScreenPos.y + 30f, uiobjectScreenPos.z);
                    animParameter2.posTo = UIToolkits.GetUIObjectScreenPos(GameLogic.Singleton.m_gridBackImage[flyBombTarget.x, flyBombTarget.y].trans, GameLogic.Singleton.m_gameHeadUI.CurCamera);
                    delayEat = FlyEffectManager.Singleton.AddFlyEffect(animParameter2);
                }
                // Registers the collection at the target for the moment the flight lands. This
                // also runs with delayEat 0 when there is no visual branch.
                this.AddFlyBombCollect(delayEat, "FlyBomb", flyBombTarget);
                // Each branch below ends the method with its own effect at the target. Normal eats
                // only that cell, Bomb blasts with eat range 2, EatLineDir0 runs lines up and
                // down, EatLineDir1 runs lines left and right, and XBomb runs the four diagonals.
                if (flySpecial == TSpecialBlock.Normal)
                {
                    if (this.IsGameType())
                    {
                        FlyEffectManager.Singleton.AddPartile(CapsConfig.PlaneBomb, "BlockBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, delayEat, 1);
                    }
                    this.FlyBombExplode(flyBombTarget, delayEat, false);
                    return;
                }
                if (flySpecial == TSpecialBlock.Bomb)
                {
                    if (this.IsGameType())
                    {
                        FlyEffectManager.Singleton.AddPartile(CapsConfig.BombEffect, "BlockBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, delayEat, 1);
                    }
                    // An eat range of 2 with an impact range of 2 eats the 13 cells within
                    // Manhattan distance 2 of the target that lie on the board.
                    this.BombExplode(flyBombTarget, 2, 2, delayEat, false);
                    return;
                }
                if (flySpecial == TSpecialBlock.EatLineDir0)
                {
                    if (this.IsGameType())
                    {
                        FlyEffectManager.Singleton.AddPartile(CapsConfig.LineDir0BombEffect, "LineBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, delayEat, 1);
                    }
                    // The target cell is eaten at landing time. The line sweeps start later by
                    // EatLineEffectStartDelay and move outward at EatLineEffectInterval per step.
                    this.EatBlock(flyBombTarget, null, null, null, delayEat, true, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_Up, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_Down, false);
                    return;
                }
                if (flySpecial == TSpecialBlock.EatLineDir1)
                {
                    if (this.IsGameType())
                    {
                        FlyEffectManager.Singleton.AddPartile(CapsConfig.LineDir1BombEffect, "LineBomb", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, delayEat, 1);
                    }
                    this.EatBlock(flyBombTarget, null, null, null, delayEat, true, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_Left, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_Right, false);
                    return;
                }
                if (flySpecial == TSpecialBlock.XBomb)
                {
                    if (this.IsGameType())
                    {
                        FlyEffectManager.Singleton.AddPartile(CapsConfig.LineXBombEffect, "BombX", (int)GameLogic.GetXPos(flyBombTarget.x), (int)GameLogic.GetYPos(flyBombTarget.x, flyBombTarget.y), GameLogic.Singleton.m_capsPool.transform, delayEat, 1);
                    }
                    this.EatBlock(flyBombTarget, null, null, null, delayEat, true, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_UpRight, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_DownRight, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftDown, false);
                    this.EatDirLine(flyBombTarget, CapsConfig.EatLineEffectStartDelay + delayEat, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftUp, false);
                }
            }
        }
    }
    /// <summary>
    /// Eats a single cell hit by a fly bomb, after tagging both the block and the grid data with
    /// HitType.FlyBomb. A position that fails CheckPosAvailable is ignored.
    /// </summary>
    private void FlyBombExplode(Position position, float delay, bool onlyChangeGridOnce = false)
    {
        if (this.CheckPosAvailable(position))
        {
            if (this.m_blocks[position.x, position.y] != null)
            {
                this.m_blocks[position.x, position.y].hitBy = HitType.FlyBomb;
            }
            this.m_gridDatas[position.x, position.y].hitBy = HitType.FlyBomb;
            this.EatBlock(position, CapsConfig.EatEffect, null, null, delay, onlyChangeGridOnce, true);
        }
    }
    /// <summary>
    /// Eats every on-board cell whose Manhattan distance from position is at most eatRange. The
    /// loop covers a square of side 2 times (eatRange + impactRange) + 1, but impactRange only
    /// widens the scan, because cells beyond eatRange are skipped. Each cell's eat is delayed by
    /// distance times BombEffectInterval, on top of delay, so the blast spreads outward. For
    /// example, with eatRange 3 a cell two columns and one row away is eaten at 3 intervals after
    /// delay.
    /// </summary>
    private void BombExplode(Position position, int eatRange, int impactRange, float delay, bool onlyChangeGridOnce)
    {
        int range = eatRange + impactRange;
        for (int i = position.x - range; i <= position.x + range; i++)
        {
            for (int j = position.y - range; j <= position.y + range; j++)
            {
                int distance = Mathf.Abs(i - position.x) + Mathf.Abs(j - position.y);
                // The bounds check sits after the distance test, so cells outside the grid are
                // skipped and the arrays are never indexed out of range.
                if (distance <= eatRange && i < GameLogic.BlockCountX && j < GameLogic.BlockCountY && i >= 0 && j >= 0)
                {
                    if (this.m_blocks[i, j] != null)
                    {
                        this.m_blocks[i, j].hitBy = HitType.Bomb;
                    }
                    // Grid data is tagged even when the cell holds no block, so the grid's own
                    // layers can react to the bomb.
                    this.m_gridDatas[i, j].hitBy = HitType.Bomb;
                    this.EatBlock(new Position(i, j), CapsConfig.EatEffect, null, null, (float)distance * CapsConfig.BombEffectInterval + delay, onlyChangeGridOnce, true);
                }
            }
        }
    }
    /// <summary>
    /// Settles blocks that have reached the end of a fall. Each block in the MovingEnd state keeps
    /// falling straight down if it can. If it cannot, its two lower diagonal cells are checked.
    /// Only when both diagonals are blocked does the block become Normal. Settling decrements
    /// DropingBlockCount, plays the landing animation and sound, and tests the block for a match.
    /// The method returns true if any block settled.
    /// </summary>
    private bool ProcessMoveEnd()
    {
        bool result = false;
        bool needProcessTemp = false;
        for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            // Rows are scanned from BlockYEnd back to BlockYStart. Since falling goes toward
            // larger j, lower blocks are handled before the blocks above them.
            for (int j = GameLogic.BlockYEnd; j >= GameLogic.BlockYStart; j--)
            {
                if (this.m_blocks[i, j] != null && this.m_blocks[i, j].CurState == BlockState.MovingEnd)
                {
                    Position p = new Position(i, j);
                    // p2 and p3 are the lower-left and lower-right neighbours used for diagonal
                    // sliding.
                    Position p2 = new Position(i - 1, j + 1);
                    Position p3 = new Position(i + 1, j + 1);
                    if (this.CheckPosCanDropDown(i, j + 1, true, TDirection.EDir_Up))
                    {
                        this.KeepDroping(i, j);
                    }
                    else if (!this.CheckPosCanDropDown(p2.x, p2.y, false, TDirection.EDir_Up) || !this.CheckPosCanDropIndirect(p2.x, p2.y) || this.RopeStopIndirect(p, p2, TDirection.EDir_UpRight))
                    {
                        if (!this.CheckPosCanDropDown(p3.x, p3.y, false, TDirection.EDir_Up) || !this.CheckPosCanDropIndirect(p3.x, p3.y) || this.RopeStopIndirect(p, p3, TDirection.EDir_LeftUp))
                        {
                            this.m_blocks[i, j].CurState = BlockState.Normal;
                            // Must match exactly one earlier increment made when this block
                            // started falling, or the falling count will drift.
                            this.DropingBlockCount--;
                            result = true;
                            if (this.IsGameType())
                            {
                                // Colors numbered below 7 get the normal drop animation and sound.
                                // Colors 7 and above get the nut versions.
                                if ((int)this.m_blocks[i, j].color < 7)
                                {
                                    this.m_blocks[i, j].EnableAndPlayAnim("DropDown");
                                    if (this.m_blocks[i, j].special == TSpecialBlock.Bee)
                                    {
                                        this.m_blocks[i, j].EmitAttachedParticle();
                                    }
                                    GameLogic.Singleton.PlayDropSound();
                                }
                                else
                                {
                                    this.m_blocks[i, j].EnableAndPlayAnim("NutDropDown");
                                    GameLogic.Singleton.PlayNutDropSound();
                                }
                                ((GameBlock)this.m_blocks[i, j]).m_dropDownStartTime = this.CurTime;
                            }
                            // A landed nut is never line-checked. It is eaten only when its cell
                            // carries the FruitExit flag. Any other block is checked for a line at
                            // its landing cell.
                            if (this.m_blocks[i, j].special == TSpecialBlock.Nut)
                            {
                                if (this.PlayingStageData.CheckFlag(i, j, GridFlag.FruitExit))
                                {
                                    this.EatNut(i, j);
                                    needProcessTemp = true;
                                }
                            }
                            else if (this.EatLine(new Position(i, j)))
                            {
                                needProcessTemp = true;
                            }
                        }
                    }
                }
            }
        }
        // Temporary blocks are processed once, after the whole scan, and only if something was
        // eaten during it.
        if (needProcessTemp && this.IsGameType())
        {
            GameLogic.Singleton.ProcessTempBlocks();
        }
        return result;
    }
    /// <summary>
    /// Drains m_idleStateCheckList from the back and runs EatLine on each listed cell that still
    /// holds a block not already being eaten. It returns true if at least one of those cells formed
    /// a line. Once the method finishes, the list is empty.
    /// </summary>
    public bool IdleStateCheckEat()
    {
        bool result = false;
        while (this.m_idleStateCheckList.Count > 0)
        {
            Position position = this.m_idleStateCheckList[this.m_idleStateCheckList.Count - 1];
            if (this.m_blocks[position.x, position.y] != null && this.m_blocks[position.x, position.y].CurState != BlockState.Eating && this.EatLine(position))
            {
                result = true;
            }
            // Remove drops the first entry equal to position. Duplicate positions therefore leave
            // one copy per pass, and each copy is checked again on a later pass.
            this.m_idleStateCheckList.Remove(position);
        }
        this.m_idleStateCheckList.Clear();
        return result;
    }
    /// <summary>
    /// For each column, stores the row of the lowest block that is falling or being eaten in
    /// GameLogic's m_swapLock, or -1 if the column has none. The scan runs upward from BlockYEnd
    /// and stops at the first such block.
    /// </summary>
    public void UpdateSwapLock()
    {
        for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            GameLogic.Singleton.m_swapLock[i] = -1;
            for (int j = GameLogic.BlockYEnd; j >= GameLogic.BlockYStart; j--)
            {
                if (this.m_blocks[i, j] != null && (this.m_blocks[i, j].IsDroping() || this.m_blocks[i, j].IsEating()))
                {
                    GameLogic.Singleton.m_swapLock[i] = j;
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Records in m_slopeDropLock, per column, the topmost row that is busy. A row is busy if it
    /// holds a falling or eating block, or if it is an empty droppable birth cell that generates
    /// caps. Columns with neither are set to 10. The method returns true if any column's value
    /// changed. In that case it also requests drop-end processing. m_bSlopeLocked ends up true if
    /// any column found a busy row.
    /// </summary>
    private bool UpdateSlopeLock()
    {
        this.m_bSlopeLocked = false;
        bool result = false;
        for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
        {
            if (this.IsGameType())
            {
                // m_swapLock is first reset to 0 here and then raised to the busy block's row
                // below. It is not reset to the -1 used by UpdateSwapLock.
                GameLogic.Singleton.m_swapLock[i] = 0;
            }
            // Scans top to bottom, so the first busy row found in each column is its highest one.
            for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
            {
                if (this.m_blocks[i, j] != null)
                {
                    if (this.m_blocks[i, j].IsDroping() || this.m_blocks[i, j].IsEating())
                    {
                        int lockY = j;
                        if (this.m_slopeDropLock[i] != lockY)
                        {
                            result = true;
                        }
                        this.m_slopeDropLock[i] = lockY;
                        if (this.IsGameType() && GameLogic.Singleton.m_swapLock[i] < j)
                        {
                            GameLogic.Singleton.m_swapLock[i] = j;
                        }
                        this.m_bSlopeLocked = true;
                        break;
                    }
                }
                else if (this.PlayingStageData.CheckBirth(i, j, TSpecialBlock.Normal) && this.PlayingStageData.CheckFlag(i, j, GridFlag.GenerateCap) && this.PlayingStageData.CheckDropAble(i, j))
                {
                    if (this.m_slopeDropLock[i] != j)
                    {
                        result = true;
                    }
                    this.m_slopeDropLock[i] = j;
                    this.m_bSlopeLocked = true;
                    break;
                }
                // The fallback to 10 is applied when the scan reaches BlockYEnd - 1 without having
                // stopped. If the last row then turns out to be busy, that row overwrites the 10.
                // Because the value changed, result is also true.
                if (j == GameLogic.BlockYEnd - 1 && this.m_slopeDropLock[i] != 10)
                {
                    result = true;
                    this.m_slopeDropLock[i] = 10;
                }
            }
        }
        if (result && !this.m_needProcessDropDownEnd)
        {
            this.m_needProcessDropDownEnd = true;
        }
        return result;
    }
    /// <summary>
    /// Resolves a player swap of p0 and p1, which must both hold blocks. If either block's config
    /// forbids exchange, or the swap makes neither a combo nor a match, ExchangeBlock is called on
    /// the pair again, the step flags are cleared, and false is returned. Otherwise one step is
    /// spent, the turn-based board updates are requested, Dropping is set, and true is returned.
    /// </summary>
    public bool ProcessExchange(Position p0, Position p1)
    {
        this.m_isExchangeMatch = true;
        this.m_stepChange = true;
        // Chocolate only needs to grow after this move if the stage has a chocolate machine or
        // chocolate on it.
        this.m_needGrowChocolate = (this.PlayingStageData.CalcChocolateMachineCount() > 0 || this.PlayingStageData.CalcChocoCount() > 0);
        TSpecialBlock special = this.m_blocks[p0.x, p0.y].special;
        TSpecialBlock special2 = this.m_blocks[p1.x, p1.y].special;
        GameArea.SpecialCounter specialCounter = this.GetSpecialCounter(special);
        GameArea.SpecialCounter specialCounter2 = this.GetSpecialCounter(special2);
        // A combo fires when both blocks count as bombs under GameUitil.IsBomb, or when one is
        // Rainbow and either block's config has a color.
        bool bothBomb = GameUitil.IsBomb(special) && GameUitil.IsBomb(special2);
        bool rainbowWithColor = (special == TSpecialBlock.Rainbow || special2 == TSpecialBlock.Rainbow) && (specialCounter.config.hasColor || specialCounter2.config.hasColor);
        bool canExchange = specialCounter.config.exchange && specialCounter2.config.exchange;
        if (canExchange)
        {
            if (bothBomb || rainbowWithColor)
            {
                // A combo is not an exchange match. It always scores 300 at p1 and resets
                // GameLogic's no-bomb count.
                this.m_isExchangeMatch = false;
                if (this.IsGameType())
                {
                    GameLogic.Singleton.ClearNoBombCount();
                    GameLogic.Singleton.AddScoreToShow(300, p1.x, p1.y);
                }
                if (special == TSpecialBlock.Rainbow || special2 == TSpecialBlock.Rainbow)
                {
                    // Two Rainbows eat the first one and call EatAColor with TBlockColor.None from
                    // the second.
                    if (special == special2)
                    {
                        this.EatBlock(p0, CapsConfig.RainbowEatEffect, null, null, 0f, false, false);
                        this.EatAColor(TBlockColor.None, p1, true, 0f);
                        if (this.IsGameType())
                        {
                            GameLogic.Singleton.TriggerCollect(TBlockColor.ColorBomb_ColorBomb, "Ex_ColorToColor", p1);
                        }
                        else
                        {
                            GameLogic.Singleton.AICollect(TBlockColor.ColorBomb_ColorBomb);
                        }
                    }
                    else if (bothBomb)
                    {
                        // Rainbow plus another bomb: p2 is the Rainbow's cell, and the color is
                        // taken from the other block. The special effect state is chosen by the
                        // other block's special type. Only the Rainbow cell is eaten here, with
                        // the Rainbow_Bomb eat animation.
                        Position p2 = Position.UnAvailablePos;
                        TBlockColor tBlockColor = this.m_blocks[p0.x, p0.y].color;
                        TSpecialBlock otherSpecial;
                        if (special2 == TSpecialBlock.Rainbow)
                        {
                            p2 = p1;
                            tBlockColor = this.m_blocks[p0.x, p0.y].color;
                            otherSpecial = special;
                        }
                        else
                        {
                            p2 = p0;
                            tBlockColor = this.m_blocks[p1.x, p1.y].color;
                            otherSpecial = special2;
                        }
                        if (this.IsGameType())
                        {
                            if (otherSpecial == TSpecialBlock.EatLineDir0 || otherSpecial == TSpecialBlock.EatLineDir1)
                            {
                                GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDDir, 0f);
                            }
                            else if (otherSpecial == TSpecialBlock.Bomb)
                            {
                                GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDBomb, 0f);
                            }
                            else if (otherSpecial == TSpecialBlock.XBomb)
                            {
                                GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDXBomb, 0f);
                            }
                            else if (otherSpecial == TSpecialBlock.FlyBomb)
                            {
                                GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDFlyBomb, 0f);
                            }
                            GameLogic.Singleton.SetSpecialEffectColorAndPos(tBlockColor, p2);
                        }
                        this.EatBlock(p2, CapsConfig.EatEffect, null, CapsConfig.Rainbow_Bomb_EatAnim, 0f, false, false);
                    }
                    else
                    {
                        // Rainbow with a colored block eats every block of that block's color,
                        // starting from the Rainbow's cell.
                        Position p2 = Position.UnAvailablePos;
                        TBlockColor tBlockColor;
                        if (special2 == TSpecialBlock.Rainbow)
                        {
                            p2 = p1;
                            tBlockColor = this.m_blocks[p0.x, p0.y].color;
                        }
                        else
                        {
                            p2 = p0;
                            tBlockColor = this.m_blocks[p1.x, p1.y].color;
                        }
                        this.EatAColor(tBlockColor, p2, true, 0f);
                    }
                }
                else if (special == TSpecialBlock.FlyBomb || special2 == TSpecialBlock.FlyBomb)
                {
                    // Both blocks are eaten immediately. The fly bomb always launches from p1, and
                    // it carries the special and color of the block that is not the FlyBomb.
                    this.EatBlock(p0, CapsConfig.EatEffect, null, null, 0f, false, false);
                    this.EatBlock(p1, CapsConfig.EatEffect, null, null, 0f, false, false);
                    Position starPos = Position.UnAvailablePos;
                    if (special == TSpecialBlock.FlyBomb)
                    {
                        starPos = p1;
                    }
                    else
                    {
                        starPos = p0;
                    }
                    if (special == special2)
                    {
                        // FlyBomb with FlyBomb becomes three plain fly bombs through
                        // StartFlyBomb's fan-out.
                        this.StartFlyBomb(p1, 0f, TSpecialBlock.FlyBomb, TBlockColor.None);
                    }
                    else if (special == TSpecialBlock.Bomb || special2 == TSpecialBlock.Bomb)
                    {
                        this.StartFlyBomb(p1, 0f, TSpecialBlock.Bomb, this.m_blocks[starPos.x, starPos.y].color);
                    }
                    else if (special == TSpecialBlock.EatLineDir0 || special2 == TSpecialBlock.EatLineDir0)
                    {
                        this.StartFlyBomb(p1, 0f, TSpecialBlock.EatLineDir0, this.m_blocks[starPos.x, starPos.y].color);
                    }
                    else if (special == TSpecialBlock.EatLineDir1 || special2 == TSpecialBlock.EatLineDir1)
                    {
                        this.StartFlyBomb(p1, 0f, TSpecialBlock.EatLineDir1, this.m_blocks[starPos.x, starPos.y].color);
                    }
                    else if (special == TSpecialBlock.XBomb || special2 == TSpecialBlock.XBomb)
                    {
                        this.StartFlyBomb(p1, 0f, TSpecialBlock.XBomb, this.m_blocks[starPos.x, starPos.y].color);
                    }
                }
                else if (special == TSpecialBlock.XBomb || special2 == TSpecialBlock.XBomb)
                {
                    // Any remaining pairing with an XBomb eats both blocks and runs BigXBomb
                    // centered on p1. With shader effects enabled, the camera focuses on p1.
                    this.EatBlock(p0, CapsConfig.EatEffect, null, null, 0f, false, false);
                    this.EatBlock(p1, CapsConfig.EatEffect, null, null, 0f, false, false);
                    this.BigXBomb(p1, false);
                    if (this.IsGameType() && GameEnviroment.Instance.UseShaderEffects)
                    {
                        CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(p1), (int)GameLogic.GetYPos(p1), 0.25f, 0.5f, -0.05f, 0.15f);
                    }
                }
                else if (special == TSpecialBlock.Bomb || special2 == TSpecialBlock.Bomb)
                {
                    if (special == special2)
                    {
                        // Bomb with Bomb eats in a diamond of Manhattan radius 3, which is 25
                        // cells when fully on the board, after EatBigBombEffectStartDelay. The
                        // impact range of 4 only widens BombExplode's scan and GameLogic's
                        // explosion visual.
                        this.EatBlock(p0, CapsConfig.EatEffect, null, null, 0f, false, false);
                        this.EatBlock(p1, "BigBombEffect", "BigBomb", null, 0f, false, false);
                        this.BombExplode(p1, 3, 4, CapsConfig.EatBigBombEffectStartDelay, false);
                        if (this.IsGameType())
                        {
                            GameLogic.Singleton.BombExplodeEffect(p1, 3, 4, true);
                            GameLogic.Singleton.TriggerCollect(TBlockColor.Bomb_Bomb, "Ex_BombToBomb", p1);
                        }
                        else
                        {
                            GameLogic.Singleton.AICollect(TBlockColor.Bomb_Bomb);
                        }
                        if (this.IsGameType() && GameEnviroment.Instance.UseShaderEffects)
                        {
                            CameraEffectManager.Singleton.AddShockWavesEffect((int)GameLogic.GetXPos(p1), (int)GameLogic.GetYPos(p1));
                            // p1 is copied into a local so the delayed callback has a fixed cell
                            // to focus on and shake the camera from, 0.2 seconds later.
                            Position position = p1;
                            Timer.AddDelayFunc(0.2f, delegate
                            {
                                CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(position), (int)GameLogic.GetYPos(position), 0.2f, 0.7f, 0.13f, 0f);
                                CameraEffectManager.Singleton.AddShakeCameraEffect(0.15f, 0.15f, 15f, 1f);
                            });
                        }
                    }
                    else
                    {
                        // Bomb with a non-Bomb partner: FlyBomb and XBomb pairings were already
                        // taken above. p1 is eaten only after EffectAllDirBigTime, matching the
                        // duration of the EAllDirBig effect set for the view.
                        this.EatBlock(p0, CapsConfig.EatEffect, null, null, 0f, false, false);
                        this.EatBlock(p1, CapsConfig.EatEffect, "LineBomb", null, CapsConfig.EffectAllDirBigTime, false, false);
                        if (this.IsGameType())
                        {
                            GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EAllDirBig, CapsConfig.EffectAllDirBigTime);
                            GameLogic.Singleton.SetSpecialEffectColorAndPos(TBlockColor.Cyan, p1);
                        }
                    }
                }
                else if (special == TSpecialBlock.EatLineDir0 || special == TSpecialBlock.EatLineDir1)
                {
                    // Two line bombs clear every direction from p1. A line bomb in p0 whose
                    // partner is not a line bomb reaches no branch here.
                    if (special2 == TSpecialBlock.EatLineDir0 || special2 == TSpecialBlock.EatLineDir1)
                    {
                        this.EatBlock(p0, CapsConfig.EatEffect, null, null, 0f, false, false);
                        this.EatBlock(p1, CapsConfig.EatEffect, null, null, 0f, false, false);
                        this.EatALLDirLine(p1, false, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, -1);
                        if (this.IsGameType() && GameEnviroment.Instance.UseShaderEffects)
                        {
                            CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(p1), (int)GameLogic.GetYPos(p1), 0.25f, 0.5f, -0.05f, 0.15f);
                        }
                    }
                }
            }
            else
            {
                // Ordinary swap: both cells are checked. Both checks always run, because each is
                // stored before they are combined.
                bool eatLine0 = this.EatLine(p0);
                bool eatLine1 = this.EatLine(p1);
                if (!eatLine0 && !eatLine1)
                {
                    this.ExchangeBlock(p0, p1);
                    this.m_stepChange = false;
                    this.m_needGrowChocolate = false;
                    if (this.IsGameType())
                    {
                        GameLogic.Singleton.ChangeBackSelected(p0, p1);
                    }
                    return false;
                }
                // A nut moved onto a FruitExit cell is eaten here, because EatLine does not
                // collect it.
                if (this.m_blocks[p0.x, p0.y] != null && this.m_blocks[p0.x, p0.y].special == TSpecialBlock.Nut && this.PlayingStageData.CheckFlag(p0.x, p0.y, GridFlag.FruitExit))
                {
                    this.EatNut(p0.x, p0.y);
                }
                if (this.m_blocks[p1.x, p1.y] != null && this.m_blocks[p1.x, p1.y].special == TSpecialBlock.Nut && this.PlayingStageData.CheckFlag(p1.x, p1.y, GridFlag.FruitExit))
                {
                    this.EatNut(p1.x, p1.y);
                }
                // If nothing is being eaten yet but cells are queued for checking, they are
                // drained now. When nothing is falling either, drop-end processing is also
                // requested, so the board still advances if no line is found.
                if (this.EatingBlockCount == 0 && this.m_idleStateCheckList.Count > 0)
                {
                    if (this.DropingBlockCount == 0)
                    {
                        this.m_needProcessDropDownEnd = true;
                    }
                    this.IdleStateCheckEat();
                }
            }
            // The step is counted once per accepted move, for combos and matches alike.
            this.PlayingStageData.StepLimit--;
            this.RuntimeStatistics.useStep++;
            if (this.m_stepChange)
            {
                if (this.m_hasAutoPortal)
                {
                    this.m_needAutoPortalMove = true;
                }
                // Viruses spread after the move only if any Virus, FissionVirus or SuperVirus is
                // on the board.
                this.m_needVirusInfect = (this.GetSpecialCounter(TSpecialBlock.Virus).currentCount > 0 || this.GetSpecialCounter(TSpecialBlock.FissionVirus).currentCount > 0 || this.GetSpecialCounter(TSpecialBlock.SuperVirus).currentCount > 0);
                this.m_needSuperVirusRecovery = true;
            }
            if (this.IsGameType())
            {
                GameLogic.Singleton.OnExchanged();
            }
            this.Dropping = true;
            return true;
        }
        // Reached only when one of the two blocks' configs forbids exchange. The swap is handed
        // back exactly as in the no-match case above.
        this.ExchangeBlock(p0, p1);
        this.m_stepChange = false;
        this.m_needGrowChocolate = false;
        if (this.IsGameType())
        {
            GameLogic.Singleton.ChangeBackSelected(p0, p1);
        }
        return false;
    }
}
