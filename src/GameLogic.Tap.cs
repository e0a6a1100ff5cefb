/*
 * Handles a tap on the board by turning the touch point into a grid cell and acting on that cell
 * in one of two ways. During play, when an in-game item is active, it checks whether the tapped
 * block may take the hammer, rainbow or exchange item, and hands accepted cells to the bottom UI's
 * SelectTarget. When the global edit state is not Normal, it works as a stage editor instead. It
 * calls AutoSave, then changes PlayingStageData and the live m_blocks and m_gridBackImage arrays
 * for ropes, colors, specials, grid flags, portals and conveyors, and rebuilds the visuals that
 * depend on them. Any exception thrown after AutoSave is logged and answered with CtrlZ.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HedgehogTeam.EasyTouch;
using System.Linq;

public partial class GameLogic
{
    /// <summary>
    /// Receives an EasyTouch Gesture. The guard clauses below drop taps over GUI, taps while
    /// IsMoveAble is false, taps during the FTUE flow, and taps from any finger other than index 0.
    /// Only a first-finger tap on the board reaches the item and editor logic.
    /// </summary>
    public void OnTap(Gesture ges)
    {
        Debug.Log("Touch : OnTap");
        if (ges.isOverGui)
        {
            return;
        }
        if (!IsMoveAble())
        {
            return;
        }
        if(m_gameFlow == TGameFlow.EGameState_FTUE)
        {
            return;
        }
        if (ges.fingerIndex != 0)
        {
            return;
        }
        // In challenge mode, a tap made while the header tip is shown only hides the tip. The tap
        // is consumed there, so it never selects a cell or edits the stage.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge && m_gameChallengeHeadUI.IsPopTip)
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideTip();
            return;
        }
        // The screen position is truncated to whole pixels before the lookup. An unavailable
        // Position ends the tap, so every later index into m_blocks, m_gridBackImage and GridData
        // uses a cell that GetBlockByTouch accepted.
        Position block = GetBlockByTouch((int)ges.position.x, (int)ges.position.y);
        if (!block.IsAvailable())
        {
            return;
        }
        // The item checks are not exclusive with the editor path. After a target is selected here,
        // execution still falls through to the EditState test below.
        if (GlobalVars.UsingItem != PurchasedItem.None)
        {
            if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer)
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().SelectTarget(block);
            }
            if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Rainbow)
            {
                // An empty cell is ignored for the rainbow. The enum values are cast to int, so
                // the checks compare the raw numbers: color below 7, state equal to Normal, and no
                // special.
                if (this.m_blocks[block.x, block.y] != null)
                {
                    var livingType = this.m_blocks[block.x, block.y];
                    if ((int)livingType.color < 7 && (int)livingType.CurState == (int)BlockState.Normal &&
                        (int)livingType.special == (int)TSpecialBlock.None)
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().SelectTarget(block);
                    }
                }
            }
            if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Exchange)
            {
                // isSelect starts false, so an empty cell never reaches SelectTarget. A plain
                // block starts as selectable and is then vetoed by a Cage or TreasureBox flag, or
                // by a RoundDoor whose doorOpen is false. For example, a plain block behind an
                // open round door stays selectable.
                bool isSelect = false;
                if (this.m_blocks[block.x, block.y] != null)
                {
                    if (this.m_blocks[block.x, block.y].special == TSpecialBlock.None)
                    {
                        isSelect = true;
                        if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.Cage))
                        {
                            isSelect = false;
                        }
                        else if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.TreasureBox))
                        {
                            isSelect = false;
                        }
                        else if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.RoundDoor))
                        {
                            if (!this.m_blockArea.m_gridDatas[block.x, block.y].doorOpen)
                            {
                                isSelect = false;
                            }
                        }
                    }
                    else
                    {
                        // A special block is selectable only when its counter config allows
                        // exchange. Nut and Flame are then forced off whatever the config says,
                        // and the same Cage, TreasureBox and closed RoundDoor vetoes apply. So a
                        // special whose config allows exchange but which sits in a cage still ends
                        // false.
                        if (m_blockArea.GetSpecialCounter(this.m_blocks[block.x, block.y].special).config.exchange)
                        {
                            isSelect = true;
                        }

                        //部分不能换色的特殊块
                        if (m_blocks[block.x, block.y].special == TSpecialBlock.Nut)
                        {
                            isSelect = false;
                        }
                        if (m_blocks[block.x, block.y].special == TSpecialBlock.Flame)
                        {
                            isSelect = false;
                        }
                        if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.Cage))
                        {
                            isSelect = false;
                        }
                        else if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.TreasureBox))
                        {
                            isSelect = false;
                        }

                        else if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.RoundDoor))
                        {
                            if (!this.m_blockArea.m_gridDatas[block.x, block.y].doorOpen)
                            {
                                isSelect = false;
                            }
                        }
                    }

                    if (isSelect)
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().SelectTarget(block);
                    }
                }
            }
        }
        // Editor path. The help hint is cleared first. AutoSave runs inside the try before any
        // change, so the CtrlZ in the catch follows a save made for this same tap.
        if (GlobalVars.EditState != TEditState.Normal)
        {
            this.ClearHelpPoint();
            try
            {
                AutoSave();
                if (GlobalVars.EditState == TEditState.EditRope)
                {
                    #region
                    // The rope key is the cell packed by Position.ToInt. The entry is created here
                    // when missing, so both the erase branch and the add branch can index
                    // Ropes[key] without a lookup failure.
                    int key = Position.ToInt(block.x, block.y);
                    if (!PlayingStageData.Ropes.ContainsKey(key))
                    {
                        PlayingStageData.Ropes.Add(key, new List<TDirection>());
                    }
                    // An empty EditDir means erase. The cell's rope sprites are destroyed, each
                    // neighbour the cell was joined to loses the matching opposite direction, and
                    // the cell's own entry is removed.
                    if (GlobalVars.EditDir.Count == 0)
                    {
                        List<TDirection> d = null;
                        if (PlayingStageData.Ropes.ContainsKey(key))
                        {
                            d = PlayingStageData.Ropes[block.ToInt()];
                            if (m_gridBackImage[block.x, block.y].ropes != null)
                            {
                                // Each non-null rope sprite's GameObject is destroyed, and then
                                // the cell's sprite dictionary is emptied so no stale references
                                // remain.
                                foreach (KeyValuePair<TDirection, UISprite> kan in m_gridBackImage[block.x, block.y].ropes)
                                {
                                    if (kan.Value != null)
                                    {
                                        GameObject.Destroy(kan.Value.gameObject);
                                    }
                                }
                                m_gridBackImage[block.x, block.y].ropes.Clear();
                            }
                            // Up is y - 1 and Down is y + 1, Left is x - 1 and Right is x + 1. For
                            // example, a cell at (3,4) holding EDir_Up makes the neighbour at
                            // (3,3) drop EDir_Down and destroys that neighbour's Down sprite when
                            // it has one.
                            for (int i = 0; i < d.Count; i++)
                            {
                                if (d[i] == TDirection.EDir_Up)
                                {
                                    int key2 = Position.ToInt(block.x, block.y - 1);
                                    Position rp1 = new Position(block.x, block.y - 1);
                                    if (PlayingStageData.Ropes.ContainsKey(key2))
                                    {
                                        PlayingStageData.Ropes[key2].Remove(TDirection.EDir_Down);
                                        if (m_gridBackImage[rp1.x, rp1.y].ropes.ContainsKey(TDirection.EDir_Down))
                                        {
                                            GameObject.Destroy(m_gridBackImage[rp1.x, rp1.y].ropes[TDirection.EDir_Down].gameObject);
                                        }
                                    }
                                }
                                else if (d[i] == TDirection.EDir_Down)
                                {
                                    int key2 = Position.ToInt(block.x, block.y + 1);
                                    Position rp1 = new Position(block.x, block.y + 1);
                                    if (PlayingStageData.Ropes.ContainsKey(key2))
                                    {
                                        PlayingStageData.Ropes[key2].Remove(TDirection.EDir_Up);
                                        if (m_gridBackImage[rp1.x, rp1.y].ropes.ContainsKey(TDirection.EDir_Up))
                                        {
                                            GameObject.Destroy(m_gridBackImage[rp1.x, rp1.y].ropes[TDirection.EDir_Up].gameObject);
                                        }
                                    }
                                }
                                else if (d[i] == TDirection.EDir_Left)
                                {
                                    int key2 = Position.ToInt(block.x - 1, block.y);
                                    Position rp1 = new Position(block.x - 1, block.y);
                                    if (PlayingStageData.Ropes.ContainsKey(key2))
                                    {
                                        PlayingStageData.Ropes[key2].Remove(TDirection.EDir_Right);
                                        if (m_gridBackImage[rp1.x, rp1.y].ropes.ContainsKey(TDirection.EDir_Right))
                                        {
                                            GameObject.Destroy(m_gridBackImage[rp1.x, rp1.y].ropes[TDirection.EDir_Right].gameObject);
                                        }
                                    }
                                }
                                else if (d[i] == TDirection.EDir_Right)
                                {
                                    int key2 = Position.ToInt(block.x + 1, block.y);
                                    Position rp1 = new Position(block.x + 1, block.y);
                                    if (PlayingStageData.Ropes.ContainsKey(key2))
                                    {
                                        PlayingStageData.Ropes[key2].Remove(TDirection.EDir_Left);
                                        if (m_gridBackImage[rp1.x, rp1.y].ropes.ContainsKey(TDirection.EDir_Left))
                                        {
                                            GameObject.Destroy(m_gridBackImage[rp1.x, rp1.y].ropes[TDirection.EDir_Left].gameObject);
                                        }
                                    }
                                }
                            }
                            // The cell's own list is removed only after the neighbours are
                            // updated, because the loop above reads it.
                            PlayingStageData.Ropes.Remove(key);
                        }
                    }
                    else
                    {
                        // Add mode. Each selected direction is added to the cell when it is
                        // missing. The neighbour in that direction receives the opposite direction
                        // only when its GridData value is greater than 0, so a rope never points
                        // into an empty cell's entry. For example, adding EDir_Right at (2,5)
                        // writes EDir_Left on (3,5) only if GridData[3,5] > 0.
                        foreach (TDirection dir in GlobalVars.EditDir)
                        {
                            if (!PlayingStageData.Ropes[key].Contains(dir))
                            {
                                if (!PlayingStageData.Ropes[key].Contains(dir))
                                {
                                    PlayingStageData.Ropes[key].Add(dir);
                                }
                                if (dir == TDirection.EDir_Up)
                                {
                                    int x2 = block.x;
                                    int y2 = block.y - 1;
                                    int key2 = Position.ToInt(x2, y2);
                                    long tGrid = PlayingStageData.GridData[x2, y2];

                                    if (tGrid > 0)
                                    {
                                        if (!PlayingStageData.Ropes.ContainsKey(key2))
                                        {
                                            PlayingStageData.Ropes.Add(key2, new List<TDirection>());
                                        }
                                        if (!PlayingStageData.Ropes[key2].Contains(TDirection.EDir_Down))
                                        {
                                            PlayingStageData.Ropes[key2].Add(TDirection.EDir_Down);
                                        }
                                    }
                                }
                                else if (dir == TDirection.EDir_Down)
                                {
                                    int x2 = block.x;
                                    int y2 = block.y + 1;
                                    int key2 = Position.ToInt(x2, y2);
                                    long tGrid = PlayingStageData.GridData[x2, y2];

                                    if (tGrid > 0)
                                    {
                                        if (!PlayingStageData.Ropes.ContainsKey(key2))
                                        {
                                            PlayingStageData.Ropes.Add(key2, new List<TDirection>());
                                        }
                                        if (!PlayingStageData.Ropes[key2].Contains(TDirection.EDir_Up))
                                        {
                                            PlayingStageData.Ropes[key2].Add(TDirection.EDir_Up);
                                        }
                                    }
                                }
                                else if (dir == TDirection.EDir_Left)
                                {
                                    int x2 = block.x - 1;
                                    int y2 = block.y;
                                    int key2 = Position.ToInt(x2, y2);
                                    long tGrid = PlayingStageData.GridData[x2, y2];

                                    if (tGrid > 0)
                                    {
                                        if (!PlayingStageData.Ropes.ContainsKey(key2))
                                        {
                                            PlayingStageData.Ropes.Add(key2, new List<TDirection>());
                                        }
                                        if (!PlayingStageData.Ropes[key2].Contains(TDirection.EDir_Right))
                                        {
                                            PlayingStageData.Ropes[key2].Add(TDirection.EDir_Right);
                                        }
                                    }
                                }
                                else if (dir == TDirection.EDir_Right)
                                {
                                    int x2 = block.x + 1;
                                    int y2 = block.y;
                                    int key2 = Position.ToInt(x2, y2);
                                    long tGrid = PlayingStageData.GridData[x2, y2];

                                    if (tGrid > 0)
                                    {
                                        if (!PlayingStageData.Ropes.ContainsKey(key2))
                                        {
                                            PlayingStageData.Ropes.Add(key2, new List<TDirection>());
                                        }
                                        if (!PlayingStageData.Ropes[key2].Contains(TDirection.EDir_Left))
                                        {
                                            PlayingStageData.Ropes[key2].Add(TDirection.EDir_Left);
                                        }
                                    }
                                }
                            }
                        }

                        // Rope visuals are rebuilt once, after all directions are added. The erase
                        // branch destroys its sprites directly and does not call InitRopes.
                        InitRopes();
                    }
                    #endregion
                }
                else if (GlobalVars.EditState == TEditState.ChangeColor)
                {
                    // On a Flower cell, with an editing color value below 7, the color goes into
                    // the flower's slot list instead of recoloring the block.
                    if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.Flower) && (int)GlobalVars.EditingColor < 7)
                    {
                        // When no slot holds None, the list is replaced by three None slots, so
                        // the next color starts a new cycle. For example, [Red, Blue, Green]
                        // tapped with Yellow becomes [Yellow, None, None], while [Red, None, None]
                        // tapped with Blue becomes [Red, Blue, None].
                        if (this.m_blockArea.m_gridDatas[block.x, block.y].flowerColor.Count(p1 => p1 == TBlockColor.None) == 0)
                        {
                            this.m_blockArea.m_gridDatas[block.x, block.y].flowerColor.Clear();
                            this.m_blockArea.m_gridDatas[block.x, block.y].flowerColor = new List<TBlockColor>() { TBlockColor.None, TBlockColor.None, TBlockColor.None };
                        }
                        // The color is written into the first None slot found by IndexOf, and then
                        // the flower sprites for this cell are refreshed.
                        this.m_blockArea.m_gridDatas[block.x, block.y].flowerColor[this.m_blockArea.m_gridDatas[block.x, block.y].flowerColor.IndexOf(TBlockColor.None)] = GlobalVars.EditingColor;
                        RefreshFlowers(block.x, block.y);
                    }
                    else
                    {
                        // Tapping an empty cell in color mode returns quietly inside the try, so
                        // CtrlZ is not called.
                        if (m_blocks[block.x, block.y] == null)
                        {
                            return;
                        }
                        ChangeColor(block, GlobalVars.EditingColor);
                    }
                }
                else if (GlobalVars.EditState == TEditState.ChangeSpecial)
                {
                    // A special can only be set on an existing block, and a RandomItemBox needs a
                    // nonzero RandItemID. Both checks log an error and return before anything
                    // changes.
                    if (m_blocks[block.x, block.y] == null)
                    {
                        Debug.LogError("空只能改变特殊块!");
                        return;
                    }
                    if (GlobalVars.EditingSpecial == TSpecialBlock.RandomItemBox && PlayingStageData.RandItemID == 0)
                    {
                        Debug.LogError("请配置道具盒子的 item id!");
                        return;
                    }
                    m_blocks[block.x, block.y].special = GlobalVars.EditingSpecial;
                    // Virus and FissionVirus move the block's color into saveColor and clear
                    // color. Any other special whose config has hasColor false just loses its
                    // color. Specials with colors keep theirs.
                    if (GlobalVars.EditingSpecial == TSpecialBlock.FissionVirus || GlobalVars.EditingSpecial == TSpecialBlock.Virus)
                    {
                        m_blocks[block.x, block.y].saveColor = m_blocks[block.x, block.y].color;
                        m_blocks[block.x, block.y].color = TBlockColor.None;
                    }
                    else if (!m_blockArea.GetSpecialCounter(GlobalVars.EditingSpecial).config.hasColor)
                    {
                        m_blocks[block.x, block.y].color = TBlockColor.None;
                    }


                    // The hit count always comes from the special's config. TimeBomb and Flame
                    // then get their extra state, and the special totals are recounted before the
                    // sprite is redrawn.
                    m_blocks[block.x, block.y].specialHitCount = m_blockArea.GetSpecialCounter(GlobalVars.EditingSpecial).config.hitCount;
                    if (GlobalVars.EditingSpecial == TSpecialBlock.TimeBomb)
                    {
                        m_blocks[block.x, block.y].TimeBombCountDown = PlayingStageData.TimeBombCountDown;
                    }
                    if (GlobalVars.EditingSpecial == TSpecialBlock.Flame)
                    {
                        m_blocks[block.x, block.y].CurState = BlockState.Locked;
                    }
                    m_blockArea.CalcSpecialCount();
                    m_blocks[block.x, block.y].RefreshBlockSprite();
                }
                else if (GlobalVars.EditState == TEditState.EditStageGrid)
                {
                    // When the cell is an endpoint of a conveyor or portal, the editing value is
                    // OR-ed into the existing grid value instead of replacing it. This keeps the
                    // link's own flags on the cell.
                    if (PlayingStageData.TransporterToMap.ContainsKey(block.ToInt()) || PlayingStageData.PortalToMap.ContainsKey(block.ToInt()) || PlayingStageData.PortalFromMap.ContainsKey(block.ToInt()))
                    {
                        // If the editing value shares any bit with this fixed mask, the cell's
                        // block is freed and every flag in the list below is cleared.
                        // NotGenerateCap is then set before the editing value is OR-ed in.
                        GridFlag error_flag = (GridFlag)1359454432L;
                        if ((GlobalVars.EditingGrid & (long)error_flag) > 0)
                        {
                            if (m_blocks[block.x, block.y] != null)
                            {
                                m_blockArea.MakeBlockFree(block.x, block.y);
                            }
                            GridFlag[] flags = new[]{GridFlag.NotGenerateCap, GridFlag.GenerateCap,GridFlag.Stone,GridFlag.Stone2,GridFlag.Stone3,GridFlag.Stone4,GridFlag.Stone5,GridFlag.Stone6,
                    GridFlag.Chocolate,GridFlag.Cage,GridFlag.Flower,GridFlag.JetBottle,GridFlag.TreasureBox
                } ;
                            for (int i = 0; i < flags.Length; i++)
                            {
                                PlayingStageData.ClearFlag(block.x, block.y, flags[i]);
                            }
                            PlayingStageData.AddFlag(block.x, block.y, GridFlag.NotGenerateCap);
                        }
                        PlayingStageData.AddFlag(block.x, block.y, (GridFlag)GlobalVars.EditingGrid);
                    }
                    else
                    {
                        // For any other cell, the whole grid value is overwritten. The branches
                        // below therefore read GridData after this edit.
                        PlayingStageData.GridData[block.x, block.y] = GlobalVars.EditingGrid;
                    }
                    // A big grid covering the cell is removed before the new grid content is set
                    // up.
                    if (m_blockArea.m_gridDatas[block.x, block.y].bigGridData != null)
                    {
                        m_blockArea.RemoveBigGrid(block, false, 0f);
                    }
                    // RoundDoor is tested on its own rather than in the else-if chain below, so a
                    // value with both RoundDoor and Cage bits gets both setups. An empty cell
                    // receives a placeholder purple block with animation off and HP hidden. The
                    // door's open state and round counters are read from the stage editor window.
                    if ((GlobalVars.EditingGrid & (long)GridFlag.RoundDoor) > 0)
                    {
                        if (m_blocks[block.x, block.y] == null)
                        {
                            m_blocks[block.x, block.y] = this.m_blockArea.GetFreeCapBlock() as GameBlock;
                            m_blocks[block.x, block.y].color = TBlockColor.Purple;
                            m_blocks[block.x, block.y].m_animation.enabled = false;
                            m_blocks[block.x, block.y].EatDuration = CapsConfig.Instance.EatTime;
                            m_blocks[block.x, block.y].m_invisibleBeforeY = -1;
                            m_blocks[block.x, block.y].DisplayHp = false;
                        }
                        m_blockArea.m_gridDatas[block.x, block.y].doorOpen = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().GetDoorState();
                        m_blockArea.m_gridDatas[block.x, block.y].doorOpenRound = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().GetDoorOpenRound();
                        m_blockArea.m_gridDatas[block.x, block.y].doorCloseRound = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().GetDoorCloseRound();
                        m_blockArea.m_gridDatas[block.x, block.y].doorRound = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().GetDoorCurrentRound();
                        InitRoundDoor();
                    }
                    // From here only the first matching branch runs. Cage takes priority over
                    // TreasureBox, then Flower, birth editing, JetBottle and so on.
                    if ((GlobalVars.EditingGrid & (long)GridFlag.Cage) > 0)
                    {
                        if (m_blocks[block.x, block.y] == null)
                        {
                            m_blocks[block.x, block.y] = this.m_blockArea.GetFreeCapBlock() as GameBlock;
                            m_blocks[block.x, block.y].color = TBlockColor.Purple;
                            m_blocks[block.x, block.y].m_animation.enabled = false;
                            m_blocks[block.x, block.y].EatDuration = CapsConfig.Instance.EatTime;
                            m_blocks[block.x, block.y].m_invisibleBeforeY = -1;
                            m_blocks[block.x, block.y].DisplayHp = false;
                        }
                        // A caged cell gets the same placeholder block setup as a round door when
                        // empty, and its block is locked.
                        m_blocks[block.x, block.y].CurState = BlockState.Locked;
                    }
                    else if ((GlobalVars.EditingGrid & (long)GridFlag.TreasureBox) > 0)
                    {
                        if (m_blocks[block.x, block.y] == null)
                        {
                            m_blocks[block.x, block.y] = this.m_blockArea.GetFreeCapBlock() as GameBlock;
                            m_blocks[block.x, block.y].color = TBlockColor.Purple;
                            m_blocks[block.x, block.y].m_animation.enabled = false;
                            m_blocks[block.x, block.y].EatDuration = CapsConfig.Instance.EatTime;
                            m_blocks[block.x, block.y].m_invisibleBeforeY = -1;
                            m_blocks[block.x, block.y].DisplayHp = false;
                        }
                        m_blocks[block.x, block.y].CurState = BlockState.Locked;
                        // The treasure box's hp is taken from the editor's count field before
                        // InitTreasureBox rebuilds the boxes.
                        m_blockArea.m_gridDatas[block.x, block.y].hp = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().GetTreasureBoxCount();
                        InitTreasureBox();
                    }
                    else if ((GlobalVars.EditingGrid & (long)GridFlag.Flower) > 0)
                    {
                        // Flower cells hold no block, so any block here is freed and the layers
                        // are destroyed. The sprite holder is dropped only when the new GridData
                        // is 0. Then all flowers are rebuilt.
                        if (m_blocks[block.x, block.y] != null)
                        {
                            m_blockArea.MakeBlockFree(block.x, block.y);
                        }
                        if (m_gridBackImage[block.x, block.y] != null)
                        {
                            m_gridBackImage[block.x, block.y].DestoryLayers();
                            if (PlayingStageData.GridData[block.x, block.y] == 0)
                            {
                                m_gridBackImage[block.x, block.y] = null;
                            }
                        }
                        this.m_blockArea.InitFlowers();
                    }
                    else if (GlobalVars.IsEditingBirth)
                    {
                        {
                            // The cell's extended birth list is replaced, not merged, with the
                            // packed positions taken from EditExtendSpecialBirth.
                            PlayingStageData.ExtendBirths[block.ToInt()] = new List<int>();
                            for (int i = 0; i < GlobalVars.EditExtendSpecialBirth.Count; i++)
                                PlayingStageData.ExtendBirths[block.ToInt()].Add(GlobalVars.EditExtendSpecialBirth[i].ToInt());
                        }
                    }
                    else if ((GlobalVars.EditingGrid & (long)GridFlag.JetBottle) > 0)
                    {
                        // The JetBottles map is created lazily. The Remove before Add lets a
                        // second edit of the same cell replace its entry instead of throwing on a
                        // duplicate key.
                        if (PlayingStageData.JetBottles == null)
                        {
                            PlayingStageData.JetBottles = new Dictionary<int, int>();
                        }
                        if (m_blocks[block.x, block.y] != null)
                        {
                            m_blockArea.MakeBlockFree(block.x, block.y);
                        }
                        if (m_gridBackImage[block.x, block.y] != null)
                        {
                            m_gridBackImage[block.x, block.y].DestoryLayers();
                            if (PlayingStageData.GridData[block.x, block.y] == 0)
                            {
                                m_gridBackImage[block.x, block.y] = null;
                            }
                        }
                        PlayingStageData.JetBottles.Remove(block.ToInt());
                        PlayingStageData.JetBottles.Add(block.ToInt(), TBlockColor.Cyan.ToInt());
                        InitJetBottle();
                    }
                    else if (GlobalVars.EditingGrid == 0 || (GlobalVars.EditingGrid & 32L) > 0 || ((GlobalVars.EditingGrid & 32L) > 0) ||
                        ((GlobalVars.EditingGrid & 8192L) > 0) || ((GlobalVars.EditingGrid & 32768L) > 0) ||
                        ((GlobalVars.EditingGrid & 65536L) > 0) || ((GlobalVars.EditingGrid & 131072L) > 0) ||
                        ((GlobalVars.EditingGrid & 262144L) > 0) ||
                        ((GlobalVars.EditingGrid & 128L) > 0 || (GlobalVars.EditingGrid & 524288L) > 0))
                    {
                        // A zero value, or one with any of the listed bits, clears the cell. Its
                        // block is freed, its layers are destroyed, and its extended birth entry
                        // and jet bottle entry are removed.
                        if (m_blocks[block.x, block.y] != null)
                        {
                            m_blockArea.MakeBlockFree(block.x, block.y);
                        }
                        if (m_gridBackImage[block.x, block.y] != null)
                        {
                            m_gridBackImage[block.x, block.y].DestoryLayers();
                            if (PlayingStageData.GridData[block.x, block.y] == 0)
                            {
                                m_gridBackImage[block.x, block.y] = null;
                            }
                        }
                        if (PlayingStageData.ExtendBirths[block.ToInt()] != null)
                        {
                            PlayingStageData.ExtendBirths[block.ToInt()] = null;
                        }
                        if (PlayingStageData.JetBottles != null)
                        {
                            PlayingStageData.JetBottles.Remove(block.ToInt());
                        }
                    }
                    else if ((GlobalVars.EditingGrid & (long)(GridFlag.Birth)) >0)
                    {
                        // A birth cell needs a block. When the cell is empty, a new block is
                        // created with a random color and the same display setup as the
                        // placeholder blocks above.
                        if (m_gridBackImage[block.x, block.y] != null)
                        {
                            m_gridBackImage[block.x, block.y].DestoryLayers();
                            if (PlayingStageData.GridData[block.x, block.y] == 0)
                            {
                                m_gridBackImage[block.x, block.y] = null;
                            }
                        }
                        if (m_blocks[block.x, block.y] == null)
                        {
                            m_blocks[block.x, block.y] = this.m_blockArea.GetFreeCapBlock() as GameBlock;
                            m_blocks[block.x, block.y].color = m_blockArea.GetRandomColor();
                            m_blocks[block.x, block.y].m_animation.enabled = false;
                            m_blocks[block.x, block.y].EatDuration = CapsConfig.Instance.EatTime;
                            m_blocks[block.x, block.y].m_invisibleBeforeY = -1;
                            m_blocks[block.x, block.y].DisplayHp = false;
                            // The candidate list holds every usable color except the block's
                            // current one. The loop below picks candidates until the block no
                            // longer forms a line.
                            List<TBlockColor> tmpColorList = new List<TBlockColor>();
                            for (int i = 0; i < m_canUseColorList.Count; i++)
                            {
                                if (m_blocks[block.x, block.y].color != m_canUseColorList[i])
                                {
                                    tmpColorList.Add(m_canUseColorList[i]);
                                }
                            }
                            // Each try draws from the candidate list with the area's seeded RNG,
                            // and a color that still forms a line is removed from the list. For
                            // example, with usable {R,G,B} and a start of R that forms a line, the
                            // list is {G,B}. Drawing B still forms a line, so the list becomes
                            // {G}. Drawing G stops the loop. If every candidate forms a line, the
                            // last one tried stays.
                            while (m_blockArea.IsHaveLine(block) && tmpColorList.Count > 0)
                            {
                                m_blocks[block.x, block.y].color = tmpColorList[m_blockArea.m_gameSeed.Next(0, tmpColorList.Count)];
                                if (!m_blockArea.IsHaveLine(block))
                                {
                                    break;
                                }
                                tmpColorList.Remove(m_blocks[block.x, block.y].color);
                            }
                            m_blocks[block.x, block.y].RefreshBlockSprite();
                        }
                    }
                    else if ((GlobalVars.EditingGrid & (long)GridFlag.BigBlock) > 0 && GlobalVars.EditingBigGrid != null)
                    {
                        // Dictionary.Add throws if the cell already has a big grid entry. The
                        // catch then logs the error and calls CtrlZ.
                        PlayingStageData.BigGridsMap.Add(block.ToInt(), GlobalVars.EditingBigGrid.ID);
                        AddBigGrid(GlobalVars.EditingBigGrid, block);
                        RefreshBigGrids();
                    }
                    else if ((GlobalVars.EditingGrid & 16L) > 0)
                    {
                        // This bit clears a fixed set of birth and exit flags from the cell
                        // without touching its other flags.
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.Birth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.FruitBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.TimeBomberBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.WenXiangBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.FruitExit);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.VirusBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.FissionVirusBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.SuperVirusBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.VirusBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.RandomBoxBirth);
                        PlayingStageData.ClearFlag(block.x, block.y, GridFlag.MilkBirth);
                    }
                    if ((GlobalVars.EditingGrid & l) > 0)
                    {
                        m_blockArea.m_gridDatas[block.x, block.y].hp = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().GetFishBirthCount();
                        InitFishBirth();
                    }

                    // Any non-empty cell gets a sprite holder, created if needed, and its sprites
                    // are rebuilt from the new flags.
                    if (PlayingStageData.GridData[block.x, block.y] != 0)
                    {
                        if (this.m_gridBackImage[block.x, block.y] == null)
                        {
                            m_gridBackImage[block.x, block.y] = new GridSprites();
                        }
                        ProcessGridSprites(block.x, block.y, true);
                    }

                    // The derived state is rebuilt in order. Exit sprites are destroyed and
                    // recreated, the runtime area is recalculated before the corner angles are
                    // released and rebuilt, and the transporters are regenerated.
                    DestorySpecialExitSprites();
                    ProcessSpecialExitSprites();

                    CalcRuntimeGameArea();
                    ReleaseAngles();
                    ProcessAngles4Dir();

                    m_gameTransporter.Clear();
                    // The transporter is cleared before it is regenerated. m_hasAutoPortal takes
                    // the value that GeneratePortalGameObject returns.
                    m_blockArea.m_hasAutoPortal = m_gameTransporter.GeneratePortalGameObject();
                    // Every angle object is activated again after ProcessAngles4Dir has rebuilt
                    // the list.
                    foreach (GameObject kvo in m_gridAngles)
                    {
                        kvo.gameObject.SetActive(true);
                    }
                    PrepareBackground();
                    // The stage counters for stones, chocolate machines, chocolate and jelly are
                    // recomputed after the grid change, followed by the indirect eat grids.
                    PlayingStageData.CalcStoneCount();
                    PlayingStageData.CalcChocolateMachineCount();
                    PlayingStageData.CalcChocoCount();
                    PlayingStageData.RefreshJellyCount();
                    InitIndirectionEatGrid();
                }
                else if (GlobalVars.EditState == TEditState.Eat)
                {
                    ClearHelpPoint();
                    // The block is eaten directly with the eat effect. DropDown is called only
                    // when no eating is still in progress after the call.
                    m_blockArea.EatBlock(block, CapsConfig.EatEffect, null, null, 0f, false, true);
                    if (m_blockArea.EatingBlockCount == 0)
                    {
                        m_blockArea.DropDown();
                    }
                }
                else if (GlobalVars.EditState == TEditState.EditPortal)
                {
                    // A portal takes two taps. The first tap stores from, unless the cell already
                    // has PortalStart.
                    if (!GlobalVars.EditingPortal.from.IsAvailable())
                    {
                        if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.PortalStart))
                        {
                            GlobalVars.EditStageModeStr = "传送门:位置被其它传送门占用,请重新选择";
                            return;
                        }
                        GlobalVars.EditingPortal.from = block;
                        GlobalVars.EditStageModeStr = "传送门:点击第二个位置";
                    }
                    else
                    {
                        // Tapping the same cell again cancels the edit. from is reset to an
                        // unavailable Position, so the next tap starts over.
                        if (block.Equals(GlobalVars.EditingPortal.from))
                        {
                            GlobalVars.EditingPortal.from = new Position();
                            GlobalVars.EditingPortal.from.MakeItUnAvailable();
                            GlobalVars.EditStageModeStr = "传送门:设置失败,选择第一个位置";
                            return;
                        }
                        // A cell that already has PortalEnd cannot become a new end. The start is
                        // discarded as well.
                        if (PlayingStageData.CheckFlag(block.x, block.y, GridFlag.PortalEnd))
                        {
                            GlobalVars.EditingPortal.from = new Position();
                            GlobalVars.EditingPortal.from.MakeItUnAvailable();
                            GlobalVars.EditStageModeStr = "传送门:设置失败,选择第一个位置";
                            return;
                        }
                        GlobalVars.EditingPortal.to = block;
                        // The maps and the Portal, PortalStart and PortalEnd flags are written
                        // only when the portal's flag is 1 or less and the end cell is not already
                        // in PortalToMap. The transporter visuals are regenerated either way.
                        if (GlobalVars.EditingPortal.flag <= 1 && !PlayingStageData.PortalToMap.ContainsKey(block.ToInt()))
                        {
                            PlayingStageData.PortalToMap.Add(block.ToInt(), GlobalVars.EditingPortal);
                            PlayingStageData.PortalFromMap.Add(GlobalVars.EditingPortal.from.ToInt(), GlobalVars.EditingPortal);
                            PlayingStageData.AddFlag(GlobalVars.EditingPortal.from.x, GlobalVars.EditingPortal.from.y, GridFlag.Portal);
                            PlayingStageData.AddFlag(GlobalVars.EditingPortal.from.x, GlobalVars.EditingPortal.from.y, GridFlag.PortalStart);
                            PlayingStageData.AddFlag(GlobalVars.EditingPortal.to.x, GlobalVars.EditingPortal.to.y, GridFlag.Portal);
                            PlayingStageData.AddFlag(GlobalVars.EditingPortal.to.x, GlobalVars.EditingPortal.to.y, GridFlag.PortalEnd);
                        }
                        m_gameTransporter.Clear();
                        m_blockArea.m_hasAutoPortal = m_gameTransporter.GeneratePortalGameObject();
                        // A fresh Portal replaces the edited one but keeps its flag value, so the
                        // next pair uses the same setting.
                        int flagClone = GlobalVars.EditingPortal.flag;
                        GlobalVars.EditingPortal = new Portal();
                        GlobalVars.EditingPortal.flag = flagClone;
                        GlobalVars.EditStageModeStr = "传送门:设置成功,选择第一个位置";
                    }
                }
                else if (GlobalVars.EditState == TEditState.EditPortalTransporter)
                {
                    // Conveyors follow the same two-tap pattern as portals. The start is rejected
                    // when it is already in TransporterFromMap.
                    GlobalVars.ShowFlagInfo = true;
                    if (!GlobalVars.EditingPortal.from.IsAvailable())
                    {
                        Portal mStart = null;
                        if (PlayingStageData.TransporterFromMap.TryGetValue(block.ToInt(), out mStart))
                        {
                            GlobalVars.EditStageModeStr = "传送带:位置被其它传送带占用请重新选择";
                            return;
                        }
                        GlobalVars.EditingPortal.from = block;
                        GlobalVars.EditStageModeStr = "传送带:点击第二个位置";
                    }
                    else
                    {
                        if (block.Equals(GlobalVars.EditingPortal.from))
                        {
                            GlobalVars.EditingPortal.from = new Position();
                            GlobalVars.EditingPortal.from.MakeItUnAvailable();
                            GlobalVars.EditStageModeStr = "传送带:设置失败,选择第一个位置";
                            return;
                        }
                        Portal mEnd = null;
                        // An end already present in TransporterToMap cancels the whole pair and
                        // resets from.
                        if (PlayingStageData.TransporterToMap.TryGetValue(block.ToInt(), out mEnd))
                        {
                            GlobalVars.EditingPortal.from = new Position();
                            GlobalVars.EditingPortal.from.MakeItUnAvailable();
                            GlobalVars.EditStageModeStr = "传送带:设置失败,选择第一个位置";
                            return;
                        }
                        GlobalVars.EditingPortal.to = block;
                        // Conveyors are recorded only in the two transporter maps. No grid flags
                        // are added here, unlike portals.
                        PlayingStageData.TransporterToMap.Add(block.ToInt(), GlobalVars.EditingPortal);
                        PlayingStageData.TransporterFromMap.Add(GlobalVars.EditingPortal.from.ToInt(), GlobalVars.EditingPortal);
                        m_gameTransporter.Clear();
                        m_blockArea.m_hasAutoPortal = m_gameTransporter.GeneratePortalGameObject();
                        int flagClone = GlobalVars.EditingPortal.flag;
                        GlobalVars.EditingPortal = new Portal();
                        GlobalVars.EditingPortal.flag = flagClone;
                        GlobalVars.EditStageModeStr = "传送带:设置成功,选择第一个位置";
                    }
                }

                // This is a separate if, not part of the chain above, so DelPortal handles the
                // tapped cell whenever that edit state is active.
                if (GlobalVars.EditState == TEditState.DelPortal)
                {
                    this.DelPortal(block);
                }
            }
            catch (Exception e)
            {
                // Any exception from the editor path is logged, and CtrlZ is called after the
                // AutoSave made at the start of the try.
                Debug.LogError(e);
                CtrlZ();
            }
        }
    }
}
