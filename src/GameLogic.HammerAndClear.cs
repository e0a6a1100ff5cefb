/*
 * Implements the hammer item, collect counting, big-grid sprite creation, stage teardown and
 * grid-to-world coordinates for the game logic. CanHammerEat decides whether a cell can take a
 * hammer hit, and HammerEat applies it: it eats a block or hits one grid obstacle, lets pieces
 * drop, counts the use and stores the highest count in the user's statistics. ClearGame tears a
 * stage down by calling ReleaseAll for visuals and input handlers, then ClearLogic for counters
 * and board state. The GetXPos and GetYPos helpers turn cell indices into local positions at cell
 * centres.
 */
using HedgehogTeam.EasyTouch;
using Newtonsoft.Json;
using System;
using System.Linq;
using UnityEngine;

public partial class GameLogic
{
    public void TriggerCollect(TBlockColor color, string effectName, Position pos)
    {
        // A negative index means the color has no collect slot, so nothing is added.
        int idx = this.FindColorCollectIndex(color);

        if (idx > -1)
        {
            AddCollect(pos.x, pos.y, idx, effectName, pos);
        }
    }

    /// <summary>
    /// Mirrors TriggerCollect for the AI: it counts into AICollectCount instead of spawning a
    /// collect effect at a position.
    /// </summary>
    public void AICollect(TBlockColor color)
    {
        int idx = this.FindColorCollectIndex(color);

        if (idx > -1)
        {
            AICollectCount[idx]++;
        }
    }

    /// <summary>
    /// Negative indexes are ignored, and callers must pass an index inside AICollectCount's range.
    /// </summary>
    public void AICollect(int index)
    {
        if (index > -1)
        {
            AICollectCount[index]++;
        }
    }

    /// <summary>
    /// Builds a sprite only for big grids that don't have one yet, so calling it again doesn't
    /// create duplicates.
    /// </summary>
    void RefreshBigGrids()
    {
        foreach (var g in PlayingStageData.BigGridsMap)
        {
            Position pos = Position.CreatePosition(g.Key);
            if (m_gridBackImage[pos.x, pos.y].bigGrid == null)
            {
                UnityEngine.Object curGrid = UnityEngine.Resources.Load(m_blockArea.m_gridDatas[pos.x, pos.y].bigGridData.SpriteName);

                var gridInstance = UnityEngine.Object.Instantiate(curGrid) as GameObject;
                m_gridBackImage[pos.x, pos.y].bigGrid = gridInstance.transform;
                // The sprite is placed beside the grid instance under the same parent, so it
                // shares that parent's local space.
                m_gridBackImage[pos.x, pos.y].bigGrid.parent = m_gridInstance.transform.parent;

                if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
                {
                    m_gridBackImage[pos.x, pos.y].bigGrid.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                }
                else
                {
                    m_gridBackImage[pos.x, pos.y].bigGrid.transform.localScale = new Vector3(1, 1, 1);
                }

                // The key cell is the corner of a multi-cell sprite, so the centre is shifted by
                // (size - 1) * BLOCKWIDTH / 2. For example, SpriteSize.x = 2 moves it half a
                // block, to the seam between the two cells. Y is negated because grid rows grow
                // downward.
                m_gridBackImage[pos.x, pos.y].bigGrid.transform.localPosition = new Vector3(GetXPos(pos.x) + (m_blockArea.m_gridDatas[pos.x, pos.y].bigGridData.SpriteSize.x - 1) * BLOCKWIDTH / 2,
                                                                                    -(GetYPos(pos.x, pos.y) + (m_blockArea.m_gridDatas[pos.x, pos.y].bigGridData.SpriteSize.y - 1) * BLOCKWIDTH / 2), 0);
            }
        }
    }

    /// <summary>
    /// A cell with a block can be hit unless it is a nut, holds a treasure box or sits behind a
    /// closed round door. An empty cell can be hit only if it has one of the listed obstacle flags.
    /// HammerEat can still return false for a Flame block, which this check allows.
    /// </summary>
    public bool CanHammerEat(Position pos)
    {
        LogicBlock block = m_blockArea.GetBlock(pos);
        if (block != null)
        {
            return !(block.special == TSpecialBlock.Nut
                || PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.TreasureBox)
                || (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.RoundDoor) && !m_blockArea.m_gridDatas[pos.x, pos.y].doorOpen));
        }
        else
        {
            if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Chocolate) || PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone | GridFlag.Stone2 | GridFlag.Stone3
                | GridFlag.Stone4 | GridFlag.Stone5 | GridFlag.Stone6) || PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.BigBlock) || PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.JetBottle | GridFlag.Flower))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Returns true only when a hit was applied. Each true path increments m_useHammerCount and
    /// updates MaxUseHammerInGame. Blocks are checked first, then chocolate, stone, big block,
    /// flower and jet bottle, so only the first match is hit.
    /// </summary>
    public bool HammerEat(Position pos)
    {
        GameBlock block = (GameBlock)m_blockArea.GetBlock(pos);
        if (block != null)
        {
            // hitBy is set before the Flame check, so a rejected Flame block keeps the Item hit
            // type.
            block.hitBy = HitType.Item;
            // The special type is read before EatBlock, because eating can change the block in the
            // cell.
            TSpecialBlock special = m_blockArea.GetBlock(pos).special;
            if (special == TSpecialBlock.Flame) return false;
            m_blockArea.EatBlock(pos, CapsConfig.EatEffect);
            ProcessTempBlocks();
            // Resets the per-grid processed marker on every cell after the eat, so later passes
            // evaluate the surroundings again.
            for (int i = 0; i < BlockCountX; i++)
            {
                for (int j = 0; j < BlockCountY; j++)
                {
                    m_blockArea.m_gridDatas[i, j].hasProcessThingsAround = false;
                }
            }
            // DropDown always runs first because of the short-circuit order. The virus reaction
            // happens only when nothing dropped and the eaten block was a FissionVirus.
            if (!m_blockArea.DropDown() && special == TSpecialBlock.FissionVirus)
            {
                block.specialHitCount = 0;
                // Fission starts in the animation's completion callback, not right away. The
                // sprite refresh below runs immediately with the reset hit count.
                EffectAnimationManager.Singleton.PlayAnim(block.m_animation, "FissionVirusHit", delegate
                {
                    m_blockArea.VirusFission();
                });
                block.RefreshBlockSprite();
            }
            m_useHammerCount ++;
            LocalUser.Current.GameStatistics.MaxUseHammerInGame = Math.Max(m_useHammerCount, LocalUser.Current.GameStatistics.MaxUseHammerInGame);
            return true;
        }
        if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Chocolate))
        {
            m_blockArea.HitChocolate(pos);
            m_useHammerCount++;
            LocalUser.Current.GameStatistics.MaxUseHammerInGame = Math.Max(m_useHammerCount, LocalUser.Current.GameStatistics.MaxUseHammerInGame);
            m_blockArea.DropDown();
            return true;
        }
        else
        {
            if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone | GridFlag.Stone2 | GridFlag.Stone3
                        | GridFlag.Stone4 | GridFlag.Stone5 | GridFlag.Stone6))
            {
                m_blockArea.HitStone(pos);
                m_useHammerCount++;
                LocalUser.Current.GameStatistics.MaxUseHammerInGame = Math.Max(m_useHammerCount, LocalUser.Current.GameStatistics.MaxUseHammerInGame);
                m_blockArea.DropDown();
                return true;
            }
            else
            {
                if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.BigBlock))
                {
                    m_blockArea.HitBigGrid(pos);
                    m_useHammerCount++;
                    LocalUser.Current.GameStatistics.MaxUseHammerInGame = Math.Max(m_useHammerCount, LocalUser.Current.GameStatistics.MaxUseHammerInGame);
                    m_blockArea.DropDown();
                    return true;
                }
                else
                {
                    if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Flower))
                    {
                        m_blockArea.HitFlower(pos, TBlockColor.None);
                        m_useHammerCount++;
                        LocalUser.Current.GameStatistics.MaxUseHammerInGame = Math.Max(m_useHammerCount, LocalUser.Current.GameStatistics.MaxUseHammerInGame);
                        m_blockArea.DropDown();
                        return true;
                    }
                    else
                    {
                        if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.JetBottle))
                        {
                            m_blockArea.HitJetBottle(pos.x, pos.y);
                            m_useHammerCount++;
                            LocalUser.Current.GameStatistics.MaxUseHammerInGame = Math.Max(m_useHammerCount, LocalUser.Current.GameStatistics.MaxUseHammerInGame);
                            m_blockArea.DropDown();
                            return true;
                        }
                    }

                    // No block and no matching obstacle: nothing is hit or counted.
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Clears the list after destroying the objects, so it holds no destroyed objects when it is
    /// refilled.
    /// </summary>
    void ReleaseAngles()
    {
        foreach (GameObject angle in m_gridAngles)
        {
            UnityEngine.Object.Destroy((UnityEngine.Object)angle);
        }

        m_gridAngles.Clear();
    }

    void ReleaseAll()
    {
        m_stageTargetUI.HideWindow(true);

        // Shadow sprites are only deactivated, not destroyed, so they stay available in the free
        // list.
        foreach (var sprite in m_freeShadowSpriteList)
        {
            sprite.gameObject.SetActive(false);
        }

        // Number effects go back to the free list for reuse. The showing list is then cleared so
        // they aren't returned twice.
        foreach (var number in m_showingNumberEffectList)
        {
            number.SetFree();
            m_freeNumberList.Add(number);
        }
        m_showingNumberEffectList.Clear();

        FlyEffectManager.Singleton.ReleasePartilePool();

        ReleaseAngles();

        // The bounds are inclusive on both ends.
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_gridBackImage[i, j] != null)
                {
                    m_gridBackImage[i, j].DestoryLayers();

                    if (m_gridBackImage[i, j].portalFrom != null)
                    {
                        UnityEngine.Object.Destroy(m_gridBackImage[i, j].portalFrom);
                    }

                    if (m_gridBackImage[i, j].specialExit != null)
                    {
                        UnityEngine.Object.Destroy(m_gridBackImage[i, j].specialExit);
                        m_gridBackImage[i, j].specialExit = null;
                    }

                    // Nulling the slot makes the null check above skip it on a later release.
                    m_gridBackImage[i, j] = null;
                }
            }
        }

        // Removes the touch handlers so input doesn't reach the logic after the stage is gone. It
        // assumes they were added with the same method groups.
        EasyTouch.On_SimpleTap -= OnTap;
        EasyTouch.On_Swipe -= OnTouchMove;
        EasyTouch.On_TouchStart -= OnTouchBegin;
        EasyTouch.On_TouchUp -= OnTouchEnd;

        m_bFailedFTUE = false;
        m_bStopFTUE = false;
    }

    /// <summary>
    /// With RestartEffectClear true, m_bFailedFTUE and m_curStateStartTime keep their values; every
    /// other counter listed is reset.
    /// </summary>
    public void ClearLogic(bool RestartEffectClear = false)
    {
        if (ArchivementManager.Instance != null)
        {
            ArchivementManager.Instance.ClearStageRecord();
        }

        FreeAllBlocks();
        
        m_showingGridFlashLish.Clear();

        m_progress = 0;
        m_blockArea.Clear();

        if (!RestartEffectClear)
        {
            m_bFailedFTUE = false;
            m_curStateStartTime = 0;
        }

        m_quickEnd = false;
        m_canUseColorList.Clear();
        m_gameTransporter.Clear();
        m_lastStepRewardTime = 0;
        m_lastHelpTime = 0;
        m_gettingExtraScore = false;
        m_bHurryAnimPlayed = false;
        m_saveHelpBlocksCount = 0;
        m_comboCount = 0;

        m_eatCageCount = 0;
        m_eatColorBombCount = 0;
        m_eatCreameCount = 0;
        m_eatIceCount = 0;
        m_eatOneStepTimeBomb = 0;
        m_eatBootleCount = 0;
        m_useHammerCount = 0;

        m_use5Steps = 0;
        m_passStageLeftStep = 0;

        m_blockArea.DropingBlockCount = 0;
        m_blockArea.EatingBlockCount = 0;
        m_keepPingPongIceTipStartTime = 0;
        
        // Resets every column's swap lock to 0.
        for (int i = 0; i < BlockCountX; i++)
        {
            m_swapLock[i] = 0;
        }

        // The block area gets both Clear, earlier, and ClearLogic here.
        m_blockArea.ClearLogic();
        m_pregameItemHintBlocks.Clear();
    }

    public void ClearGame()
    {
        UIFTUE ui = UIWindowManager.Singleton.GetUIWindow<UIFTUE>();
        ui.ResetFTUEStep();
        // The moves added in this play leave the stage, whose next start copies its own count.
        GlobalVars.CurStageData.StepLimit -= RuntimeStatistics.addStep;
        // Visual release runs before the logic reset, then the failure reason and availability
        // flag are cleared.
        ReleaseAll();
        ClearLogic();
        m_failReason = TGameFailReason.None;

        // Forces a collection after the stage objects have been released.
        System.GC.Collect();
        m_bAvailable = false;
        SetClickMoveSelectedPos(Position.UnAvailablePos);
        m_gameArea.SetActive(false);

        GameUserItemManager.Instance.ClearTemporaryFreeBoxItem();
    }

    public static float GetXPos(int x)
    {
        // Returns the centre of column x. For example, x = 2 gives gameAreaX + 2.5 * BLOCKWIDTH.
        return gameAreaX + x * BLOCKWIDTH + BLOCKWIDTHHALF;
    }

    /// <summary>
    /// Only y affects the result; x is not used.
    /// </summary>
    public static float GetYPos(int x, int y)
    {
        return gameAreaY + y * BLOCKHEIGHT + BLOCKHEIGHTHALF;
    }

    public Vector3 GetTransPos(int x, int y)
    {
        return m_gridBackImage[x, y].trans.position;
    }

    /// <summary>
    /// Uses the same formula as the int overload, taking the column from pos.
    /// </summary>
    public static float GetXPos(Position pos)
    {
        return gameAreaX + pos.x * BLOCKWIDTH + BLOCKWIDTHHALF;
    }

    public static float GetYPos(Position pos)
    {
        return gameAreaY + pos.y * BLOCKHEIGHT + BLOCKHEIGHTHALF;
    }

    /// <summary>
    /// Uses the same formula as the public GetXPos(int).
    /// </summary>
    private float GetXPosF(int x)
    {
        return gameAreaX + x * BLOCKWIDTH + BLOCKWIDTHHALF;
    }

    private float GetYPosF(int x, int y)
    {
        return gameAreaY + y * BLOCKHEIGHT + BLOCKHEIGHTHALF;
    }
}
