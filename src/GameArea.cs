/*
 * Runs the end-of-drop phase of a match board and its helpers. ProcessDropDown waits until nothing
 * drops or eats and the slope lock is free, then calls OnDropEnd. OnDropEnd runs step effects such
 * as portal moves, virus spread, jets, chocolate, round doors and flames, any of which can end the
 * call early. Per-cell passes then recolor bubbles, latch an exploded time bomb and reset hit
 * flags. One class serves a rendered game board and a simulated board, told apart by IsGameType.
 * Random choices below come from the seeded m_gameSeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class GameArea
{
	/// <summary>
	/// Called from ProcessDropDown once the board has settled. Step effects are tried in a fixed
	/// order, and the first one that returns true ends the call. That skips the cell pass, leaves
	/// Dropping set and keeps m_stepChange, so the rest of this step waits for a later call.
	/// </summary>
	private void OnDropEnd()
	{
		// The game board does nothing outside the Playing state; the simulated board never takes
		// this return.
		if (IsGameType() && GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing)
		{
			return;
		}
		if (m_needAutoPortalMove)
		{
			// Cleared before starting, so one request yields at most one portal move, even when
			// that move ends this call.
			m_needAutoPortalMove = false;
			if (ProcessPortalMoveStart())
			{
				return;
			}
		}
		// Virus infection and super-virus recovery run only when m_stepChange is set; fission is
		// also tried without it.
		if (m_stepChange)
		{
			if (m_needVirusInfect && VirusInfect())
			{
				return;
			}
			if (m_needVirusFission && VirusFission())
			{
				return;
			}
			if (m_needSuperVirusRecovery)
			{
				SuperVirusRecovery();
			}
		}
		else if (m_needVirusFission && VirusFission())
		{
			return;
		}
		if (m_needJetingBlock && JetBlock())
		{
			return;
		}
		// Chocolate grows only on a step. At zero steps left GenChocolate runs; otherwise the
		// countdown drops by one, floored at 0, and growth is cancelled. Example: with 2 left,
		// this call sets 1 and clears m_needGrowChocolate.
		if (m_stepChange && m_needGrowChocolate)
		{
			if (m_chocolateMachineGrownLeftStep == 0)
			{
				GenChocolate();
			}
			else
			{
				m_chocolateMachineGrownLeftStep = Mathf.Max(0, m_chocolateMachineGrownLeftStep -= 1);
				m_needGrowChocolate = false;
			}
		}
		// Round doors are processed whenever the level has any, and are told whether this call
		// follows a step.
		if (GameLogic.Singleton.m_roundDoorPos != null && GameLogic.Singleton.m_roundDoorPos.Count > 0)
		{
			GameLogic.Singleton.ProcessRoundDoor(m_stepChange);
		}
		// Area blocks queued in m_genAreaBlocks are generated here, before the flame check that
		// may end the call.
		if (m_genAreaBlocks.Count > 0)
		{
			GenAreaBlockWhenDropEnd();
		}
		if (ProcessFlamesRise())
		{
			return;
		}
		// One pass over the playable cells: recolor color bubbles, check time bombs and clear
		// per-step flags. Once m_timeBombIsBombed is true it is not evaluated again here; Clear
		// resets it.
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				OnDropEndChangeBubbleColor(i, j);
				if (!m_timeBombIsBombed)
				{
					m_timeBombIsBombed = OnDropEndValidateTimeBombIsBombed(i, j);
				}
				OnDropEndResetLogicFlag(i, j);
			}
		}
		if (IsGameType())
		{
			GameLogic.Singleton.OnGameDropFinish(m_stepChange);
		}
		CalcPowerDownAndGridElements();
		// Only a call that runs to the end clears Dropping and consumes the step flag.
		Dropping = false;
		if (m_stepChange)
		{
			m_stepChange = false;
		}
	}

	/// <summary>
	/// On a step, gives a color bubble a random usable color other than its current one. If the new
	/// color forms a line at that cell, it rerolls. A draw equal to the color already set removes
	/// that color from the candidates. When every color still makes a line, the loop ends once the
	/// list is empty and the last color tried stays. Any line left at the cell is eaten and a drop
	/// pass requested.
	/// </summary>
	private void OnDropEndChangeBubbleColor(int x, int y)
	{
		if (!m_stepChange)
		{
			return;
		}
		if (m_blocks[x, y] == null)
		{
			return;
		}

		if (m_blocks[x, y].special != TSpecialBlock.ColorBubble)
		{
			return;
		}
		Position position = new Position(x, y);
		TBlockColor color = m_blocks[x, y].color;
		List<TBlockColor> list = new List<TBlockColor>();
		for (int i = 0; i < GameLogic.Singleton.m_canUseColorList.Count; i++)
		{
			if (color != GameLogic.Singleton.m_canUseColorList[i])
			{
				list.Add(GameLogic.Singleton.m_canUseColorList[i]);
			}
		}
		// The old color is excluded from this first pick, so the bubble always changes color when
		// at least two colors are usable.
		TBlockColor tBlockColor = list[m_gameSeed.Next(0, list.Count)];
		m_blocks[x, y].color = tBlockColor;
		if (IsHaveLine(position))
		{
			while (list.Count > 0)
			{
				tBlockColor = list[m_gameSeed.Next(0, list.Count)];
				if (m_blocks[x, y].color == tBlockColor)
				{
					list.Remove(tBlockColor);
					continue;
				}
				m_blocks[x, y].color = tBlockColor;
				if (!IsHaveLine(position))
				{
					break;
				}
			}
		}
		// On the game board a caged cell also gets its grid sprites refreshed for the new color.
		if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage) && IsGameType())
		{
			GameLogic.Singleton.ProcessGridSprites(x, y, true);
		}
		if (IsGameType())
		{
			m_blocks[x, y].RefreshBlockSprite();
		}
		else
		{
			m_blocks[x, y].RefreshBlockSprite();
		}
		// EatLine returning true means a line was eaten here, so ProcessDropDown has to run again.
		if (EatLine(new Position(x, y)))
		{
			m_needProcessDropDownEnd = true;
		}
	}

	/// <summary>
	/// True only while the time-bomb counter is nonzero and this cell holds a time bomb whose
	/// countdown is zero or below.
	/// </summary>
	private bool OnDropEndValidateTimeBombIsBombed(int x, int y)
	{
		return GetSpecialCounter(TSpecialBlock.TimeBomb).currentCount != 0 && m_blocks[x, y] != null && m_blocks[x, y].special == TSpecialBlock.TimeBomb && !(m_blocks[x, y].TimeBombCountDown > 0);
	}

	/// <summary>
	/// Clears hit and eat markers on the cell and its block so the next step starts fresh. It also
	/// adds one to the cell's noActionStep, which GetFlyBombTarget reads to favour cells above 4.
	/// </summary>
	public void OnDropEndResetLogicFlag(int x, int y)
	{
		m_gridDatas[x, y].hasChangedByEat = false;
		if (m_blocks[x, y] != null)
		{
			m_blocks[x, y].hitBy = HitType.None;
			m_blocks[x, y].HasBeenHit = false;
			m_blocks[x, y].IsRealEat = false;
			m_blocks[x, y].eatLinePos = Position.UnAvailablePos;
			m_blocks[x, y].hittingCount = 0;
		}
		m_gridDatas[x, y].hitBy = HitType.None;
		m_gridDatas[x, y].hasProcessThingsAround = false;
		m_gridDatas[x, y].noActionStep++;
	}

	/// <summary>
	/// Turns every Key block into a Normal block across the whole board, not just the playable
	/// range. It reads GameLogic's block array rather than this area's m_blocks.
	/// </summary>
	private void ClearKeys()
	{
		for (int i = 0; i < GameLogic.BlockCountX; i++)
		{
			for (int j = 0; j < GameLogic.BlockCountY; j++)
			{
				if (GameLogic.Singleton.m_blocks[i, j] != null && GameLogic.Singleton.m_blocks[i, j].special == TSpecialBlock.Key)
				{
					GameLogic.Singleton.m_blocks[i, j].special = TSpecialBlock.Normal;
					if (IsGameType())
					{
						GameLogic.Singleton.m_blocks[i, j].RefreshBlockSprite();
					}
				}
			}
		}
	}

	public bool IsGameType()
	{
		return type == BlockAreaType.GameBlock;
	}

	/// <summary>
	/// Only the game board returns its blocks typed as GameBlock; the simulation gets null. The
	/// cast through object succeeds only if m_blocks really is a GameBlock array at runtime.
	/// </summary>
	public GameBlock[,] GetGameBlocks()
	{
		if (type == BlockAreaType.GameBlock)
		{
			return (GameBlock[,])(object)m_blocks;
		}
		return null;
	}

	/// <summary>
	/// Seeding m_gameSeed makes the random picks in this class repeatable for a given seed.
	/// </summary>
	public void SetSeed(int seed)
	{
		Debug.Log((object)("Game Seed:" + seed));
		m_gameSeed.SetSeed(seed);
	}

	/// <summary>
	/// Resets per-level logic state: special counters, pending effect flags, queued lists and
	/// runtime statistics. Grid data and slope locks are reset by ClearLogic instead.
	/// </summary>
	public void Clear()
	{
		m_isExchangeMatch = false;
		GetSpecialCounter(TSpecialBlock.Nut).Reset();
		for (int i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
		{
			GetSpecialCounter(GameUitil.SpecialDropPrioritylevel[i]).Reset();
		}
		m_timeBombIsBombed = false;
		m_needAutoPortalMove = false;
		m_needVirusInfect = false;
		m_needSuperVirusRecovery = false;
		m_needVirusFission = false;
		m_needJetingBlock = false;
		m_needGrowChocolate = false;
		m_needProcessDropDownEnd = false;
		m_needCheckStageFinished = false;
		flamesRising = false;
		StopDropping = false;
		m_delayProcessGridSet.Clear();
		m_idleStateCheckList.Clear();
		m_genAreaBlocks.Clear();
		m_genAreaGrid.Clear();
		m_virusFissions.Clear();
		m_genItems.Clear();
		m_virusInfects.Clear();
		m_superVirusInfectToList.Clear();
		m_normalVirusInfectToList.Clear();
		m_jetMap.Clear();
		RuntimeStatistics = new GameRuntimeStatistics();
	}

	/// <summary>
	/// Clears every grid cell's data and sets each column's slope-drop lock back to 10.
	/// </summary>
	public void ClearLogic()
	{
		for (int i = 0; i < GameLogic.BlockCountX; i++)
		{
			for (int j = 0; j < GameLogic.BlockCountY; j++)
			{
				m_gridDatas[i, j].Clear();
			}
		}
		for (int k = 0; k < GameLogic.BlockCountX; k++)
		{
			m_slopeDropLock[k] = 10;
		}
		m_bSlopeLocked = false;
		m_needProcessDropDownEnd = false;
	}

	/// <summary>
	/// Parks a block in m_capBlockFreeList for reuse: it is moved off screen to (2000, 2000), reset
	/// and removed from the board. An empty cell is left as is.
	/// </summary>
	public void MakeBlockFree(int x, int y)
	{
		if (m_blocks[x, y] != null)
		{
			m_capBlockFreeList.AddLast(m_blocks[x, y]);
			m_blocks[x, y].SetTransPos(new Vector3(2000f, 2000f));
			m_blocks[x, y].Reset();
			m_blocks[x, y] = null;
		}
	}

	/// <summary>
	/// The base factory makes a LogicBlock bound to this area. Being virtual, it lets a derived
	/// area supply its own block type.
	/// </summary>
	public virtual LogicBlock CreateBlock()
	{
		return new LogicBlock
		{
			m_myArea = this
		};
	}

	/// <summary>
	/// The base area has no pool to draw from and always returns null.
	/// </summary>
	public virtual LogicBlock GetFreeCapBlock()
	{
		return null;
	}

	/// <summary>
	/// Scans the four collect slots in order and returns the color of the first one below its stage
	/// target, or None when all four are met.
	/// </summary>
	public TBlockColor GetUnFinishedCollectColor()
	{
		for (int i = 0; i < 4; i++)
		{
			if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
			{
				return PlayingStageData.CollectColors[i];
			}
		}
		return TBlockColor.None;
	}

	/// <summary>
	/// Returns the amount missing for the first unfinished slot only, not the sum over all slots.
	/// Example: targets 10 and 5 with 7 and 1 collected return 3.
	/// </summary>
	public int GetUnFinishedCountToCollect()
	{
		int unfinishedCount = 0;
		for (int i = 0; i < 4; i++)
		{
			if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
			{
				return unfinishedCount + (GlobalVars.CurStageData.CollectCount[i] - PlayingStageData.CollectCount[i]);
			}
		}
		return unfinishedCount;
	}

	public int GetUnFinishedCollectColorCount()
	{
		int unfinishedColorCount = 0;
		for (int i = 0; i < 4; i++)
		{
			if (PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
			{
				unfinishedColorCount++;
			}
		}
		return unfinishedColorCount;
	}

	/// <summary>
	/// Rates the board for the simulation by trying each swap between adjacent selectable blocks.
	/// Involving a Bee or WenXiang blocks any combo score. Otherwise a Rainbow neighbour lifts the
	/// score to at least 100, and two specials lift it to at least 200. Swaps of different colors
	/// are performed and checked for lines from both cells. If the eaten cells would supply exactly
	/// the amount still missing for the first unfinished goal, 999 is returned at once. Otherwise
	/// the swap is reversed.
	/// </summary>
	public int EstimateAIScore()
	{
		int result = 0;
		int score = 0;
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				if (m_blocks[i, j] != null && m_blocks[i, j].SelectAble() && m_blocks[i, j].color <= TBlockColor.Cyan + 1)
				{
					Position pos = new Position(i, j);
					for (TDirection tDirection = TDirection.EDir_Up; tDirection <= TDirection.EDir_Left; tDirection++)
					{
						Position neighbourPos = GameLogic.GoTo(pos, tDirection);
						if (CheckPosAvailable(neighbourPos) && m_blocks[neighbourPos.x, neighbourPos.y] != null && m_blocks[neighbourPos.x, neighbourPos.y].SelectAble())
						{
							TSpecialBlock neighbourSpecial = m_blocks[neighbourPos.x, neighbourPos.y].special;
							TSpecialBlock special = m_blocks[pos.x, pos.y].special;
							// Time bombs and both random box types count as plain blocks when
							// judging combos.
							if (neighbourSpecial == TSpecialBlock.TimeBomb || neighbourSpecial == TSpecialBlock.RandomBox || neighbourSpecial == TSpecialBlock.RandomItemBox)
							{
								neighbourSpecial = TSpecialBlock.Normal;
							}
							if (special == TSpecialBlock.TimeBomb || special == TSpecialBlock.RandomBox || special == TSpecialBlock.RandomItemBox)
							{
								special = TSpecialBlock.Normal;
							}
							if (neighbourSpecial != special || (neighbourSpecial != TSpecialBlock.Bee && neighbourSpecial != TSpecialBlock.WenXiang))
							{
								bool comboAllowed = true;
								if (neighbourSpecial == TSpecialBlock.WenXiang || special == TSpecialBlock.WenXiang)
								{
									comboAllowed = false;
								}
								if (neighbourSpecial == TSpecialBlock.Bee || special == TSpecialBlock.Bee)
								{
									comboAllowed = false;
								}
								if (neighbourSpecial == TSpecialBlock.Rainbow && comboAllowed && score < 100)
								{
									score = 100;
								}
								if (neighbourSpecial != 0 && special != 0 && comboAllowed && score < 200)
								{
									score = 200;
								}
								TBlockColor color = GetBlockColor(pos);
								TBlockColor neighbourColor = GetBlockColor(neighbourPos);
								// Only swaps that change the colors at the two cells are
								// simulated.
								if (color != neighbourColor)
								{
									ExchangeBlock(neighbourPos, pos);
									TBlockColor unFinishedCollectColor = GetUnFinishedCollectColor();
									int collectedCount = 0;
									TSpecialBlock specialType;
									Position bombPos;
									int basePoints;
									int stageScore;
									// Checks lines from the neighbour's cell, which now holds this
									// block, and then sets slot 0 of allEatBlockPos to the other
									// swapped cell. For a jelly goal, each listed cell with either
									// jelly flag counts once. For a color goal, each listed block
									// of that color counts.
									if (CheckEatLine(neighbourPos, allEatBlockPos, out specialType, out bombPos, out basePoints, out result, out stageScore))
									{
										allEatBlockPos[0] = pos;
										if (unFinishedCollectColor == TBlockColor.Jelly)
										{
											foreach (Position eatPos in allEatBlockPos)
											{
												long gridData = PlayingStageData.GridData[eatPos.x, eatPos.y];
												bool hasJellyDouble = (gridData & (long)GridFlag.JellyDouble) > 0L;
												bool hasJelly = (gridData & (long)GridFlag.Jelly) > 0L;
												if (hasJellyDouble || hasJelly)
												{
													collectedCount++;
												}
											}
										}
										else if (unFinishedCollectColor >= TBlockColor.Purple && unFinishedCollectColor <= TBlockColor.Cyan)
										{
											foreach (Position eatPos in allEatBlockPos)
											{
												if (m_blocks[eatPos.x, eatPos.y].color == unFinishedCollectColor)
												{
													collectedCount++;
												}
											}
										}
									}
									if (CheckEatLine(pos, allEatBlockPos, out specialType, out bombPos, out basePoints, out result, out stageScore))
									{
										allEatBlockPos[0] = neighbourPos;
										if (unFinishedCollectColor == TBlockColor.Jelly)
										{
											foreach (Position eatPos in allEatBlockPos)
											{
												long gridData = PlayingStageData.GridData[eatPos.x, eatPos.y];
												bool hasJellyDouble = (gridData & (long)GridFlag.JellyDouble) > 0L;
												bool hasJelly = (gridData & (long)GridFlag.Jelly) > 0L;
												if (hasJellyDouble || hasJelly)
												{
													collectedCount++;
												}
											}
										}
										else if (unFinishedCollectColor >= TBlockColor.Purple && unFinishedCollectColor <= TBlockColor.Cyan)
										{
											foreach (Position eatPos in allEatBlockPos)
											{
												if (m_blocks[eatPos.x, eatPos.y].color == unFinishedCollectColor)
												{
													collectedCount++;
												}
											}
										}
									}
									// collectedCount adds up both line checks before it is
									// compared with the first unfinished slot's shortfall.
									if (collectedCount == GetUnFinishedCountToCollect())
									{
										return 999;
									}
									ExchangeBlock(neighbourPos, pos);
								}
							}
						}
					}
				}
			}
		}
		return score;
	}

	/// <summary>
	/// Applies queued grid changes whose start time has passed. Finished items are gathered in
	/// m_delayProceedClears and removed after the loop, because the set cannot change while it is
	/// being enumerated.
	/// </summary>
	public void ProcessDelayProcessGrid()
	{
		if (m_delayProcessGridSet.Count <= 0)
		{
			return;
		}
		foreach (DelayProceedGrid item in m_delayProcessGridSet)
		{
			if (Timer.GetGameTimeSinceStartUp() > item.startTime)
			{
				ProcessEatChanges(item);
				m_delayProceedClears.Add(item);
			}
		}
		if (m_delayProceedClears.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < m_delayProceedClears.Count; i++)
		{
			m_delayProcessGridSet.Remove(m_delayProceedClears[i]);
		}
		m_delayProceedClears.Clear();
	}

	/// <summary>
	/// Runs only when a drop pass was requested. After dropping and finishing moves, a still board
	/// with waiting idle cells may eat more and request another pass. OnDropEnd is reached only
	/// with nothing dropping or eating, the slope lock free, the move timer started and no big
	/// block being eaten.
	/// </summary>
	public void ProcessDropDown()
	{
		if (!m_needProcessDropDownEnd)
		{
			return;
		}
		m_needProcessDropDownEnd = false;
		DropDown();
		ProcessMoveEnd();
		if (DropingBlockCount == 0 && EatingBlockCount == 0 && m_idleStateCheckList.Count > 0 && IdleStateCheckEat())
		{
			if (IsGameType())
			{
				GameLogic.Singleton.ProcessTempBlocks();
			}
			if (DropingBlockCount == 0)
			{
				m_needProcessDropDownEnd = true;
			}
		}
		if (UpdateSlopeLock() || DropingBlockCount != 0 || EatingBlockCount != 0 || m_bSlopeLocked || GameLogic.Singleton.timerMoveBlock.GetState() == Timer.StateType.ENOTSTART || m_isEatingBigBlock)
		{
			return;
		}
		m_needProcessDropDownEnd = false;
		OnDropEnd();
	}

	/// <summary>
	/// Builds a weighted checksum of the board: each block adds (x + y) times its color's enum
	/// value. Example: a color-3 block at (2, 4) adds 18; empty cells add nothing. Different boards
	/// can give the same code.
	/// </summary>
	public int CalcAICode()
	{
		int aiCode = 0;
		for (int i = GameLogic.BlockYStart; i <= GameLogic.BlockYEnd; i++)
		{
			for (int j = GameLogic.BlockXStart; j <= GameLogic.BlockXEnd; j++)
			{
				if (m_blocks[j, i] != null)
				{
					aiCode += (j + i) * (int)m_blocks[j, i].color;
				}
			}
		}
		return aiCode;
	}

	/// <summary>
	/// A start time of 0.1 or less means no move is running. Once AutoMoveDuration has passed since
	/// the start, each block is placed at its destination, counted as dropping if it was not, and
	/// taken off the eating count if it was eating. Then it is marked MovingEnd, and a drop pass is
	/// requested.
	/// </summary>
	public void ProcessPortalMoveEnd()
	{
		if (m_autoMoveStartTime > 0.1f && CurTime - m_autoMoveStartTime > AutoMoveDuration)
		{
			foreach (AutoMoveBlock autoMove in m_autoMoveList)
			{
				// The destination is written even when the entry carries no block, which empties
				// that cell.
				m_blocks[autoMove.to.x, autoMove.to.y] = autoMove.block;
				if (autoMove.block != null)
				{
					if (!autoMove.block.IsDroping())
					{
						DropingBlockCount++;
					}
					if (autoMove.block.IsEating())
					{
						EatingBlockCount--;
					}
					autoMove.block.CurState = BlockState.MovingEnd;
					autoMove.block.x = autoMove.to.x;
					autoMove.block.y = autoMove.to.y;
					autoMove.block.ResetMove();
				}
			}
			if (IsGameType())
			{
				GameLogic.Singleton.m_gameTransporter.SetFramedLoop(false);
			}
			m_needProcessDropDownEnd = true;
			m_autoMoveList.Clear();
			m_autoMoveStartTime = 0f;
		}
	}

	/// <summary>
	/// Advances eating blocks each frame. After its eat start time, each block is collected once:
	/// an effect on the game board, AICollect in the simulation. When EatDuration has passed it
	/// leaves the eating count. A special whose counter config has changeSkin lowers its counters,
	/// runs its hit handler and stays on the board unless the stage is finished. Other blocks are
	/// freed. Any finished eat refreshes the swap lock and requests a drop pass.
	/// </summary>
	public void ProcessEatUpdate()
	{
		int fishBirthFlag = int.MinValue;
		if (EatingBlockCount <= 0)
		{
			return;
		}
		bool anyEatEnded = false;
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				if (m_blocks[i, j] == null)
				{
					continue;
				}
				LogicBlock logicBlock = m_blocks[i, j];
				if (!logicBlock.IsEating())
				{
					continue;
				}
				if (CurTime > logicBlock.m_eatStartTime && !logicBlock.HasBeenCollected)
				{
					logicBlock.HasBeenCollected = true;
					Collect(GetBlockColor(new Position(i, j)), new Position(i, j));
					if (IsGameType())
					{
						GameLogic.Singleton.PlayEatEffect(logicBlock as GameBlock, i, j);
					}
					else
					{
						GameLogic.Singleton.AICollect(logicBlock.CollectIndex);
					}
				}
				if (!(CurTime - logicBlock.m_eatStartTime > logicBlock.EatDuration))
				{
					continue;
				}
				EatingBlockCount--;
				if (IsGameType())
				{
					GameLogic.Singleton.OnBlockEated(logicBlock as GameBlock, i, j);
				}
				if (logicBlock.special != 0)
				{
					SpecialCounter specialCounter = GetSpecialCounter(logicBlock.special);
					if (specialCounter.config.changeSkin)
					{
						specialCounter.currentCount--;
						specialCounter.dropDownCount--;
						if (logicBlock.special == TSpecialBlock.RandomBox)
						{
							HitRandomBox(new Position(i, j));
						}
						else if (logicBlock.special == TSpecialBlock.Virus)
						{
							HitVirus(new Position(i, j));
						}
						else if (logicBlock.special == TSpecialBlock.FissionVirus)
						{
							HitFissionVirus(new Position(i, j));
						}
						anyEatEnded = true;
						if (GameLogic.Singleton.IsStageFinish())
						{
							MakeBlockFree(i, j);
						}
						else if (m_blocks[i, j] != null && m_blocks[i, j].hittingCount > 1)
						{
							EatBlock(new Position(i, j), null, null, null);
						}
						continue;
					}
				}
				else if (PlayingStageData.CheckFlag(i, j, (GridFlag)fishBirthFlag))
				{
					anyEatEnded = true;
					HitFishBirth(new Position(i, j));
					continue;
				}
				MakeBlockFree(i, j);
				anyEatEnded = true;
			}
		}
		if (anyEatEnded)
		{
			UpdateSwapLock();
			m_needProcessDropDownEnd = true;
		}
	}

	/// <summary>
	/// Colors start at enum value 1: the result is 1 plus the draw modulo ColorCount. Example: a
	/// draw of 10 with 4 colors gives 3.
	/// </summary>
	public TBlockColor GetRandomColor()
	{
		return (TBlockColor)(1 + m_gameSeed.Next() % PlayingStageData.ColorCount);
	}

	/// <summary>
	/// Bounds cover the whole board, not only the playable range.
	/// </summary>
	public bool CheckPosAvailable(Position p)
	{
		if (p.x >= 0 && p.x < GameLogic.BlockCountX && p.y >= 0)
		{
			return p.y < GameLogic.BlockCountY;
		}
		return false;
	}

	/// <summary>
	/// A cell can take a falling block when it is on the board, empty and has grid data. HasRopes
	/// for dir must not hold; this is checked only if the level has ropes and checkRopes is true.
	/// Finally the stage data must allow dropping there.
	/// </summary>
	public bool CheckPosCanDropDown(int x, int y, bool checkRopes = true, TDirection dir = TDirection.EDir_Up)
	{
		if (CheckPosAvailable(new Position(x, y)) && m_blocks[x, y] == null && PlayingStageData.GridData[x, y] != 0L && (PlayingStageData.Ropes.Count <= 0 || !checkRopes || !HasRopes(x, y, dir)))
		{
			return PlayingStageData.CheckDropAble(x, y);
		}
		return false;
	}

	/// <summary>
	/// Recounts, from the board, the specials listed in SpecialDropPrioritylevel. Counters are
	/// zeroed first, and each block adds to at most one type.
	/// </summary>
	public void CalcSpecialCount()
	{
		for (int i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
		{
			GetSpecialCounter(GameUitil.SpecialDropPrioritylevel[i]).currentCount = 0;
		}
		for (int j = GameLogic.BlockXStart; j <= GameLogic.BlockXEnd; j++)
		{
			for (int k = GameLogic.BlockXStart; k <= GameLogic.BlockYEnd; k++)
			{
				if (m_blocks[j, k] == null)
				{
					continue;
				}
				for (int l = 0; l < GameUitil.SpecialDropPrioritylevel.Length; l++)
				{
					if (GameUitil.SpecialDropPrioritylevel[l] == m_blocks[j, k].special)
					{
						GetSpecialCounter(GameUitil.SpecialDropPrioritylevel[l]).currentCount++;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks a fly bomb's target. Skipped: cells without grid data or already hit by a fly bomb,
	/// the start cell and excepted cells. Also skipped: occupied cells whose block is dropping,
	/// eating, a Flame or fly-bomb hit, or that sit on a treasure box or closed round door. Scored
	/// cells are split into near and far groups, each keeping only its top score. Within the chosen
	/// group, cells idle more than 4 drop ends are preferred. Failing that, a zero-score cell is
	/// taken, else the start cell.
	/// </summary>
	private Position GetFlyBombTarget(Position startPos)
	{
		int bestFarScore = 0;
		List<Position> bestFarTargets = new List<Position>();
		List<Position> zeroScoreTargets = new List<Position>();
		List<Position> bestNearTargets = new List<Position>();
		List<Position> idleTargets = new List<Position>();
		int bestNearScore = 0;
		bool stageFinished = GameLogic.Singleton.IsStageFinish();
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				if (PlayingStageData.GridData[i, j] == 0L || m_gridDatas[i, j].hitBy == HitType.FlyBomb)
				{
					continue;
				}
				if (m_blocks[i, j] != null)
				{
					if (m_blocks[i, j].hitBy == HitType.FlyBomb || m_blocks[i, j].IsDroping() || m_blocks[i, j].IsEating() || PlayingStageData.CheckFlag(i, j, GridFlag.TreasureBox) || (PlayingStageData.CheckFlag(i, j, GridFlag.RoundDoor) && !m_gridDatas[i, j].doorOpen) || m_blocks[i, j].special == TSpecialBlock.Flame)
					{
						continue;
					}
				}
				if (startPos.x == i && startPos.y == j)
				{
					continue;
				}
				Position item = new Position(i, j);
				if (m_flyBombTargetExceptList.Contains(item))
				{
					continue;
				}
				// Uses straight-line distance: start (0,0) to (3,4) is 5, still near; (4,4) is
				// about 5.66, far.
				float distance = Mathf.Sqrt(Mathf.Pow(startPos.x - i, 2f) + Mathf.Pow(startPos.y - j, 2f));
				int flyBomScore = GetFlyBomScore(i, j);
				if (flyBomScore > 0)
				{
					if (distance <= 5f)
					{
						if (flyBomScore > bestNearScore)
						{
							bestNearScore = flyBomScore;
							bestNearTargets.Clear();
						}
						if (flyBomScore == bestNearScore)
						{
							bestNearTargets.Add(item);
						}
					}
					else
					{
						if (flyBomScore > bestFarScore)
						{
							bestFarTargets.Clear();
							bestFarScore = flyBomScore;
						}
						if (flyBomScore == bestFarScore)
						{
							bestFarTargets.Add(item);
						}
					}
				}
				else
				{
					zeroScoreTargets.Add(item);
				}
				// Idle cells are tracked separately from scoring, so a zero-score cell can be idle
				// too.
				if (m_gridDatas[i, j].noActionStep > 4)
				{
					idleTargets.Add(item);
				}
			}
		}
		Position position = Position.UnAvailablePos;
		List<Position> idleBestTargets = new List<Position>();
		// Far targets win ties: a far best of 3 against a near best of 3 picks far.
		if (bestFarTargets.Count > 0 && bestFarScore >= bestNearScore)
		{
			if (idleTargets.Count > 0)
			{
				foreach (Position item2 in bestFarTargets)
				{
					if (idleTargets.Contains(item2))
					{
						idleBestTargets.Add(item2);
					}
				}
			}
			if (idleBestTargets.Count > 0)
			{
				position = idleBestTargets[m_gameSeed.Next(0, idleBestTargets.Count)];
			}
			else
			{
				position = bestFarTargets[m_gameSeed.Next(0, bestFarTargets.Count)];
			}
		}
		else if (bestNearTargets.Count > 0)
		{
			if (idleTargets.Count > 0)
			{
				foreach (Position item3 in bestNearTargets)
				{
					if (idleTargets.Contains(item3))
					{
						idleBestTargets.Add(item3);
					}
				}
			}
			if (idleBestTargets.Count > 0)
			{
				position = idleBestTargets[m_gameSeed.Next(0, idleBestTargets.Count)];
			}
			else
			{
				position = bestNearTargets[m_gameSeed.Next(0, bestNearTargets.Count)];
			}
		}
		else if (zeroScoreTargets.Count > 0)
		{
			position = zeroScoreTargets[m_gameSeed.Next(0, zeroScoreTargets.Count)];
		}
		else
		{
			position = startPos;
		}
		// On nut stages a nut is not targeted directly. On the bottom row it is excluded and the
		// search rerun. Otherwise a random qualifying cell below it in the same column is used, or
		// the nut is excluded and the search rerun when none qualifies.
		if (PlayingStageData.IsNutStage() && m_blocks[position.x, position.y] != null && m_blocks[position.x, position.y].special == TSpecialBlock.Nut)
		{
			if (position.y == GameLogic.BlockYEnd)
			{
				m_flyBombTargetExceptList.Add(position);
				position = GetFlyBombTarget(startPos);
				m_flyBombTargetExceptList.Clear();
			}
			else
			{
				List<Position> targetsBelow = new List<Position>();
				for (int k = position.y + 1; k <= GameLogic.BlockYEnd; k++)
				{
					if (PlayingStageData.GridData[position.x, k] != 0L && m_gridDatas[position.x, k].hitBy != HitType.FlyBomb && !PlayingStageData.CheckFlag(position.x, k, (GridFlag)268959744L))
					{
						if (m_blocks[position.x, k] != null || IsIndirectionEatGrid(position.x, k))
						{
							if (m_blocks[position.x, k] == null || m_blocks[position.x, k].special != TSpecialBlock.Nut)
							{
								targetsBelow.Add(new Position(position.x, k));
							}
						}
					}
				}
				if (targetsBelow.Count == 0)
				{
					m_flyBombTargetExceptList.Add(position);
					position = GetFlyBombTarget(startPos);
					m_flyBombTargetExceptList.Clear();
				}
				else
				{
					position = targetsBelow[m_gameSeed.Next(0, targetsBelow.Count)];
				}
			}
		}
		return position;
	}

	/// <summary>
	/// Credits a fly-bomb collect only when the stage collects fly bombs. The game board adds it
	/// after the delay dely with the named effect at pos; the simulation counts it immediately.
	/// </summary>
	private void AddFlyBombCollect(float dely, string effectName, Position pos)
	{
		int collectIndex = GameLogic.Singleton.FindColorCollectIndex(TBlockColor.FlyBomb);
		if (collectIndex > -1 && ((IEnumerable<TBlockColor>)PlayingStageData.CollectColors).Contains(TBlockColor.FlyBomb))
		{
			if (IsGameType())
			{
				Timer.AddDelayFunc(dely, delegate
				{
					GameLogic.Singleton.AddCollect(pos.x, pos.y, collectIndex, effectName, pos, null, null);
				});
			}
			else
			{
				GameLogic.Singleton.AICollect(collectIndex);
			}
		}
	}
}
