/*
 * Resolves "eating" on the board: EatBlock is the main entry for a hit on one cell, and
 * EatAllByFlame hits every cell at once. EatBlock filters out closed or boxed cells, spends hit
 * points on special blocks through HitToEatBlock, and starts line, X, bomb, rainbow or fly-bomb
 * chains. It then hands the cell to AddDelayProceedGrid, which runs ProcessEatChanges at once for
 * a zero delay or stores it in m_delayProcessGridSet. ProcessEatChanges hits the first grid
 * obstacle it finds, or else the block's own handler and the jelly, and EatAround then splashes
 * the four neighbours. Every call shares m_blocks, m_gridDatas and the
 * EatingBlockCount/DropingBlockCount totals, and visuals on GameLogic.Singleton are gated by
 * IsGameType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public partial class GameArea
{
	/// <summary>
	/// Hits every cell in the block range with a Rainbow hit and schedules one fly effect per
	/// non-empty cell. Every cell is first marked hasProcessThingsAround, so EatAround skips all of
	/// them and no splash runs on top of the sweep.
	/// </summary>
	public void EatAllByFlame(LogicBlock block)
	{
		Position position = new Position(block.x, block.y);
		// The start is pushed back by flameRiseCount, which HitFlame raises once per hit or resets
		// to 1 on a Torch cell.
		float startDelay = block.flameRiseCount * CapsConfig.Flame_EffectStartDelay;
		float unionEffectFlyDuration = CapsConfig.Flame_EffectFlyDuration;
		int gridCount = 0;
		for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++)
		{
			for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++)
			{
				m_gridDatas[i, j].hasProcessThingsAround = true;
				gridCount++;
			}
		}
		// gridCount counts every cell, but effectIndex below counts only non-empty ones. Example:
		// on 81 cells with 9 holes, the 72nd effect starts at startDelay + 71 * Flame_Eat_Duration
		// / 81, which is before the full duration has passed.
		float eatInterval = CapsConfig.Flame_Eat_Duration / gridCount;
		int effectIndex = 0;
		for (int k = GameLogic.BlockXStart; k <= GameLogic.BlockXEnd; k++)
		{
			for (int l = GameLogic.BlockYStart; l <= GameLogic.BlockYEnd; l++)
			{
				if (PlayingStageData.GridData[k, l] != 0L)
				{
					if (IsGameType())
					{
						GameLogic.Singleton.AddFlyParticleEffect("EatColorFlyEffect", "BombRainbowShot", position, new Position(k, l), unionEffectFlyDuration, startDelay + eatInterval * effectIndex, CapsConfig.Flame_Eat_Duration);
					}
					effectIndex++;
				}
				if (m_blocks[k, l] != null)
				{
					m_blocks[k, l].hitBy = HitType.Rainbow;
				}
				m_gridDatas[k, l].hitBy = HitType.Rainbow;
			}
		}
		if (IsGameType())
		{
			GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_EffectTime);
			// The effect state lasts for two fly legs plus the start delay plus the whole
			// staggered eat window.
			GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAllByFlame, unionEffectFlyDuration * 2f + startDelay + CapsConfig.Flame_Eat_Duration);
			GameLogic.Singleton.SetSpecialEffectColorAndPos(TBlockColor.None, position);
		}
		// HitFlame locks the flame block, so it is set back to Normal before Eat(0f) is called on
		// it.
		if (block.CurState == BlockState.Locked)
		{
			block.CurState = BlockState.Normal;
		}
		block.Eat(0f);
		// Swaps the torch sprites on this cell's exit image. The call expects child objects named
		// TorchOn and TorchOff under specialExit.
		UIToolkits.FindComponent<UISprite>(GameLogic.Singleton.m_gridBackImage[block.x, block.y].specialExit.transform, "TorchOn").gameObject.SetActive(true);
		UIToolkits.FindComponent<UISprite>(GameLogic.Singleton.m_gridBackImage[block.x, block.y].specialExit.transform, "TorchOff").gameObject.SetActive(false);
	}

	/// <summary>
	/// Applies one hit to a cell. Coordinates outside the board are ignored. When
	/// onlyChangeGridOnce is set, hasChangedByEat makes a later call on the same cell return at
	/// once. The flag is passed on to EatDirLine, so line chains keep the same guard.
	/// </summary>
	public void EatBlock(Position position, string eatEffectName = null, string audioName = null, string animName = null, float delay = 0f, bool onlyChangeGridOnce = false, bool eatSpecial = true)
	{
		if (position.x >= GameLogic.BlockCountX || position.y >= GameLogic.BlockCountY || position.x < 0 || position.y < 0)
		{
			return;
		}
		if (onlyChangeGridOnce)
		{
			if (m_gridDatas[position.x, position.y].hasChangedByEat)
			{
				return;
			}
			m_gridDatas[position.x, position.y].hasChangedByEat = true;
		}
		LogicBlock logicBlock = m_blocks[position.x, position.y];
		// An empty cell still gets its grid processed (jelly, obstacles), unless a closed round
		// door covers it.
		if (logicBlock == null)
		{
			if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.RoundDoor) && !m_gridDatas[position.x, position.y].doorOpen)
			{
				return;
			}
			AddDelayProceedGrid(position.x, position.y, delay);
			return;
		}
		else
		{
			// A treasure-box cell takes no hit at all, and neither does its grid.
			if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.TreasureBox))
			{
				return;
			}
			if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.RoundDoor) && !m_gridDatas[position.x, position.y].doorOpen)
			{
				return;
			}
			// True when the block is already scheduled to be eaten later than this hit would eat
			// it, with 0.05s of tolerance. Example: CurTime 10, delay 0.2, m_eatStartTime 10.5
			// gives 10.5 > 10.25, so this hit may reschedule the block to eat sooner.
			bool eatStartsLater = logicBlock.m_eatStartTime > CurTime + delay + 0.05f;
			if (logicBlock.special != TSpecialBlock.Normal)
			{
				// Nut blocks are never eaten here; only their grid is processed, with no block
				// passed.
				if (logicBlock.special == TSpecialBlock.Nut)
				{
					AddDelayProceedGrid(position.x, position.y, delay);
					return;
				}
				// Flame is passed with its block, so ProcessEatChanges can send it to its special
				// handler.
				if (logicBlock.special == TSpecialBlock.Flame)
				{
					AddDelayProceedGrid(position.x, position.y, delay, logicBlock);
					return;
				}
				SpecialCounter specialCounter = GetSpecialCounter(logicBlock.special);
				// A changeSkin special with no hits left only has its eat moved earlier and
				// hittingCount raised. No spread is started and no grid is processed.
				if (specialCounter.config.changeSkin && logicBlock.specialHitCount == 0)
				{
					if (eatStartsLater)
					{
						logicBlock.Eat(delay);
					}
					logicBlock.hittingCount++;
					return;
				}
			}
			// Blocks that are moving, or already eating at an earlier or equal time, skip the hit
			// and fall through to plain grid processing at the end.
			if (logicBlock.CurState != BlockState.Moving && (logicBlock.CurState != BlockState.Eating || eatStartsLater))
			{
				// Hit points are spent here even when the block is not eaten yet.
				bool eaten = HitToEatBlock(logicBlock);
				bool startedEating = false;
				if (eaten)
				{
					// startedEating is true only on the first hit that puts the block into Eating.
					// The Rainbow and FlyBomb chains below need it, so repeated hits do not
					// trigger them twice. The line, X and bomb chains run on every eating hit.
					if (logicBlock.CurState != BlockState.Eating)
					{
						logicBlock.SetEatEffect(eatEffectName, audioName, animName);
						startedEating = true;
					}
					logicBlock.Eat(delay);
					if (eatSpecial)
					{
						switch (logicBlock.special)
						{
						case TSpecialBlock.EatLineDir0:
						case TSpecialBlock.EatLineDir1:
							// During an exchange match in game mode, any special chain clears the
							// no-bomb counter.
							if (m_isExchangeMatch && IsGameType())
							{
								GameLogic.Singleton.ClearNoBombCount();
							}
							m_curEatingID++;
							if (logicBlock.special == TSpecialBlock.EatLineDir0)
							{
								// Dir0 eats the column (up and down) and Dir1 eats the row. Both
								// start EatLineEffectStartDelay after this hit's delay.
								EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Up, onlyChangeGridOnce);
								EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Down, onlyChangeGridOnce);
								// The effect name is built from the numeric enum value minus 2, so
								// reordering TSpecialBlock changes which effect is requested.
								logicBlock.SetEatEffect("Dir" + ((int)(logicBlock.special - 2)) + "Effect", "LineBomb", CapsConfig.LineEatDir0Anim);
							}
							else
							{
								EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Left, onlyChangeGridOnce);
								EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Right, onlyChangeGridOnce);
								logicBlock.SetEatEffect("Dir" + ((int)(logicBlock.special - 2)) + "Effect", "LineBomb", CapsConfig.LineEatDir1Anim);
							}
							break;
						case TSpecialBlock.XBomb:
							if (m_isExchangeMatch && IsGameType())
							{
								GameLogic.Singleton.ClearNoBombCount();
							}
							m_curEatingID++;
							// The X bomb sends four diagonal chains, all with the same start delay
							// and interval.
							EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_UpRight, onlyChangeGridOnce);
							EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_DownRight, onlyChangeGridOnce);
							EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftDown, onlyChangeGridOnce);
							EatDirLine(position, CapsConfig.EatLineEffectStartDelay + delay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftUp, onlyChangeGridOnce);
							logicBlock.SetEatEffect("XBombEffect", "BombX", CapsConfig.BombEatAnim);
							break;
						case TSpecialBlock.Bomb:
							if (m_isExchangeMatch && IsGameType())
							{
								GameLogic.Singleton.ClearNoBombCount();
							}
							m_curEatingID++;
							// The explosion starts EatBombEffectStartDelay after this hit's own
							// delay.
							BombExplode(position, 2, 2, delay + CapsConfig.EatBombEffectStartDelay);
							logicBlock.SetEatEffect(CapsConfig.BombEffect, "BlockBomb", null);
							break;
						case TSpecialBlock.Rainbow:
							if (startedEating)
							{
								m_curEatingID++;
								// A rainbow hit directly, not by a swap, clears a random colour.
								EatAColor(GetRandomColor(), position, false, delay);
								if (m_isExchangeMatch && IsGameType())
								{
									GameLogic.Singleton.ClearNoBombCount();
								}
							}
							break;
						default:
							if (logicBlock.special == TSpecialBlock.FlyBomb && startedEating)
							{
								StartFlyBomb(position, delay);
							}
							break;
						}
					}
					// The block is passed along, so ProcessEatChanges treats the cell as a block
					// eat (scoring, jelly, splash) rather than an empty-cell hit.
					AddDelayProceedGrid(position.x, position.y, delay, logicBlock);
				}
				else
				{
					// The block survived with hits left: only its hit effect plays, and SuperVirus
					// and Syrup react with their delayed handlers. No grid processing is queued on
					// this path.
					logicBlock.SetEatEffect(eatEffectName, audioName, animName);
					if (logicBlock.special == TSpecialBlock.SuperVirus)
					{
						HitSuperVirus(position, delay);
					}
					if (logicBlock.special == TSpecialBlock.Syrup)
					{
						HitSyrup(position, delay);
					}
				}
				return;
			}
		}
		// Reached only when the block was skipped by the state check above; the grid is processed
		// without the block.
		AddDelayProceedGrid(position.x, position.y, delay);
	}

	/// <summary>
	/// Raises hittingCount on every call. It returns true when the block should be eaten: always
	/// for normal blocks, and for specials once specialHitCount reaches 0. A hit counts only if the
	/// config allows it. With onlyHitByBomb, hitBy must be Bomb, LineBomb, Rainbow or FlyBomb.
	/// Without successionHit, only the first hit counts while HasBeenHit is still false. Example:
	/// hitCount 3 with successionHit gives false, false, then true.
	/// </summary>
	private bool HitToEatBlock(LogicBlock block)
	{
		block.hittingCount++;
		bool result;
		if (block.special != TSpecialBlock.Normal)
		{
			bool countsAsHit = false;
			SpecialCounter specialCounter = GetSpecialCounter(block.special);
			if (specialCounter.config.successionHit)
			{
				countsAsHit = (!specialCounter.config.onlyHitByBomb || block.hitBy == HitType.Bomb || block.hitBy == HitType.LineBomb || block.hitBy == HitType.Rainbow || block.hitBy == HitType.FlyBomb);
			}
			else if (!block.HasBeenHit)
			{
				countsAsHit = (!specialCounter.config.onlyHitByBomb || block.hitBy == HitType.Bomb || block.hitBy == HitType.LineBomb || block.hitBy == HitType.Rainbow || block.hitBy == HitType.FlyBomb);
			}
			// A special that already has 0 hits left is not decremented below zero, and it still
			// returns true.
			if (countsAsHit && block.specialHitCount > 0)
			{
				block.HasBeenHit = true;
				block.specialHitCount--;
			}
			result = (block.specialHitCount == 0);
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Puts a hit fission virus back to Normal with its hit animation and zeroes its hittingCount.
	/// It sets m_needVirusFission and m_needProcessDropDownEnd so a later step can act on them. An
	/// empty cell is ignored.
	/// </summary>
	private void HitFissionVirus(Position pos)
	{
		if (m_blocks[pos.x, pos.y] != null)
		{
			m_blocks[pos.x, pos.y].hitBy = HitType.None;
			m_needProcessDropDownEnd = true;
			m_blocks[pos.x, pos.y].EnableAndPlayAnim("FissionVirusHit");
			m_blocks[pos.x, pos.y].RefreshBlockSprite();
			m_blocks[pos.x, pos.y].CurState = BlockState.Normal;
			m_needVirusFission = true;
			m_blocks[pos.x, pos.y].hittingCount = 0;
		}
	}

	/// <summary>
	/// Scores and counts the nut in game mode, then eats it at once. The cell must hold a block.
	/// </summary>
	public void EatNut(int x, int y)
	{
		if (IsGameType())
		{
			GameLogic.Singleton.m_scoreToShow[x, y] += CapsConfig.FruitDropDown;
			GameLogic.Singleton.AddGridParticleEffect("EatNutEffect", "GetDiamond", new Position(x, y), 0f);
			GameLogic.Singleton.m_eatBootleCount++;
		}
		m_blocks[x, y].Eat(0f);
	}

	/// <summary>
	/// Cycles colours that are numbered from 1. Example with ColorCount 5: colour 5 gives index 4,
	/// and (4+1)%5+1 = 1, which wraps to the first colour; colour 2 gives 3.
	/// </summary>
	public TBlockColor GetNextColor(TBlockColor color)
	{
		int colorIndex = (int)(color - 1);
		return (TBlockColor)((colorIndex + 1) % PlayingStageData.ColorCount + 1);
	}

	/// <summary>
	/// True when row y lies above the column's m_slopeDropLock threshold. No bounds check is done.
	/// </summary>
	public bool CheckPosCanDropIndirect(int x, int y)
	{
		return m_slopeDropLock[x] > y;
	}

	public LogicBlock GetBlock(Position p)
	{
		return m_blocks[p.x, p.y];
	}

	/// <summary>
	/// Only the two references in m_blocks are swapped; nothing on the blocks themselves is updated
	/// here.
	/// </summary>
	public void ExchangeBlock(Position position1, Position position2)
	{
		LogicBlock logicBlock = m_blocks[position1.x, position1.y];
		m_blocks[position1.x, position1.y] = m_blocks[position2.x, position2.y];
		m_blocks[position2.x, position2.y] = logicBlock;
	}

	/// <summary>
	/// Returns None for unavailable or empty cells, for specials whose config has no colour, and
	/// for normal blocks that are dropping. Coloured specials report their colour even while
	/// dropping.
	/// </summary>
	public TBlockColor GetBlockColor(Position p)
	{
		TBlockColor result;
		if (!CheckPosAvailable(p))
		{
			result = TBlockColor.None;
		}
		else
		{
			LogicBlock logicBlock = m_blocks[p.x, p.y];
			if (logicBlock == null)
			{
				result = TBlockColor.None;
			}
			else if (logicBlock.special != TSpecialBlock.Normal)
			{
				if (GetSpecialCounter(logicBlock.special).config.hasColor)
				{
					result = logicBlock.color;
				}
				else
				{
					result = TBlockColor.None;
				}
			}
			else if (!logicBlock.IsDroping())
			{
				result = logicBlock.color;
			}
			else
			{
				result = TBlockColor.None;
			}
		}
		return result;
	}

	/// <summary>
	/// A delay of exactly 0 processes the grid at once, inside the caller. Any other delay stores
	/// the item with its absolute startTime in m_delayProcessGridSet for later processing.
	/// </summary>
	private void AddDelayProceedGrid(int x, int y, float delay, LogicBlock block = null)
	{
		DelayProceedGrid item = new DelayProceedGrid
		{
			x = x,
			y = y,
			startTime = CurTime + delay,
			block = block
		};
		if (delay == 0f)
		{
			ProcessEatChanges(item);
		}
		else
		{
			m_delayProcessGridSet.Add(item);
		}
	}

	/// <summary>
	/// Does nothing for a cell whose grid data is 0, not even RefreshGridData.
	/// </summary>
	private void ProcessEatChanges(DelayProceedGrid processGrid)
	{
		bool isEatSyrup = false;
		long gridData = PlayingStageData.GridData[processGrid.x, processGrid.y];
		if (gridData != 0L)
		{
			int x = processGrid.x;
			int y = processGrid.y;
			Position pos = new Position(x, y);
			// Only the first matching obstacle takes the hit. When an obstacle is present, the
			// block's special handler, jelly and splash are all skipped.
			if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
			{
				HitCage(pos);
			}
			else if (PlayingStageData.CheckFlag(x, y, GridFlag.Flower))
			{
				HitFlower(pos, TBlockColor.None);
			}
			else if (PlayingStageData.CheckFlag(x, y, GridFlag.JetBottle))
			{
				HitJetBottle(processGrid.x, processGrid.y);
			}
			else if (PlayingStageData.CheckFlag(x, y, GridFlag.Chocolate))
			{
				if (IsGameType())
				{
					GameLogic.Singleton.m_eatCreameCount++;
				}
				HitChocolate(pos);
			}
			else if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone | GridFlag.Stone2 | GridFlag.Stone3 | GridFlag.Stone4 | GridFlag.Stone5 | GridFlag.Stone6))
			{
				HitStone(pos);
			}
			else if (PlayingStageData.CheckFlag(x, y, GridFlag.BigBlock))
			{
				HitBigGrid(pos);
			}
			else if (processGrid.block != null && !processGrid.block.IsRealEat)
			{
				if (processGrid.block.special == TSpecialBlock.Normal)
				{
					isEatSyrup = true;
				}
				else if (processGrid.block.special == TSpecialBlock.Rainbow)
				{
					isEatSyrup = true;
				}
				else
				{
					SpecialCounter specialCounter = GetSpecialCounter(processGrid.block.special);
					if (specialCounter.config.hasColor)
					{
						isEatSyrup = true;
						if (specialCounter.special == TSpecialBlock.RandomItemBox)
						{
							HitRandomItemBox(pos);
						}
						else if (specialCounter.special == TSpecialBlock.Key)
						{
							HitTreasureBox();
						}
					}
					else
					{
						// This check stands apart from the chain below it, but a block has a
						// single special, so at most one handler runs.
						if (specialCounter.special == TSpecialBlock.WenXiang)
						{
							HitWenXiang(pos);
						}
						if (specialCounter.special == TSpecialBlock.Syrup)
						{
							HitSyrup(pos);
						}
						else if (specialCounter.special == TSpecialBlock.Bee)
						{
							HitBee(pos.x, pos.y);
						}
						else if (specialCounter.special == TSpecialBlock.SuperVirus)
						{
							HitSuperVirus(pos);
						}
						else if (specialCounter.special == TSpecialBlock.Flame)
						{
							HitFlame(pos);
						}
					}
				}
				processGrid.block.IsRealEat = true;
			}
			else
			{
				HitJelly(pos);
			}
			if (isEatSyrup)
			{
				HitJelly(pos);
				if (IsGameType())
				{
					// In game mode the block is expected to be a GameBlock. EatProgressAdded keeps
					// the score to one award per block: 50 adjusted by the pet, plus 300 when the
					// block has a collect index.
					GameBlock gameBlock = processGrid.block as GameBlock;
					if (!gameBlock.EatProgressAdded)
					{
						gameBlock.EatProgressAdded = true;
						GameLogic.Singleton.AddScoreToShow(PetManager.Singleton.AddPetScore(processGrid.block.color, 50), processGrid.x, processGrid.y);
						if (gameBlock.CollectIndex > -1)
						{
							GameLogic.Singleton.AddScoreToShow(300, processGrid.x, processGrid.y);
						}
					}
					gameBlock.m_dropDownStartTime = 0f;
				}
				// The splash to neighbours follows the jelly hit, and only for blocks that were
				// really eaten here.
				EatAround(processGrid.x, processGrid.y, processGrid);
			}
			// Any processed cell resets its idle step counter and refreshes its grid data.
			m_gridDatas[x, y].noActionStep = 0;
			RefreshGridData(x, y);
		}
	}

	/// <summary>
	/// A key hit takes one hp from every treasure box in the list. A box at 0 hp loses its flag and
	/// sprite, and the block under it is set back to Normal.
	/// </summary>
	public void HitTreasureBox()
	{
		if (GameLogic.Singleton.m_treasureBoxsPos != null && GameLogic.Singleton.m_treasureBoxsPos.Count > 0)
		{
			for (int i = 0; i < GameLogic.Singleton.m_treasureBoxsPos.Count; i++)
			{
				int x = GameLogic.Singleton.m_treasureBoxsPos[i].x;
				int y = GameLogic.Singleton.m_treasureBoxsPos[i].y;
				if (IsGameType())
				{
					GameLogic.Singleton.EatTreasureBox(x, y);
				}
				m_gridDatas[x, y].hp--;
				if (m_gridDatas[x, y].hp <= 0)
				{
					PlayingStageData.ClearFlag(x, y, GridFlag.TreasureBox);
					if (IsGameType() && GameLogic.Singleton.m_gridBackImage[x, y].layer2 != null)
					{
						GameLogic.Singleton.m_gridBackImage[x, y].layer2.gameObject.SetActive(false);
					}
					if (GameLogic.Singleton.m_blocks[x, y] != null)
					{
						GameLogic.Singleton.m_blocks[x, y].CurState = BlockState.Normal;
					}
					SetIdleStateEatPos(new Position(x, y));
					if (EatingBlockCount == 0 && DropingBlockCount == 0)
					{
						m_needProcessDropDownEnd = true;
					}
					if (GameLogic.Singleton.m_treasureBoxsPos.Contains(new Position(x, y)))
					{
						GameLogic.Singleton.m_treasureBoxsPos.Remove(new Position(x, y));
						// Removing shifts later entries down, so i is stepped back to visit the
						// entry that moved into this slot.
						i--;
					}
					// Once no boxes remain, the keys are cleared.
					if (GameLogic.Singleton.m_treasureBoxsPos == null || GameLogic.Singleton.m_treasureBoxsPos.Count < 1)
					{
						ClearKeys();
					}
				}
				else if (IsGameType())
				{
					// A surviving box shows a sprite chosen by its remaining hp.
					GameLogic.Singleton.m_gridBackImage[x, y].layer2.spriteName = "Box" + m_gridDatas[x, y].hp;
				}
			}
		}
	}

	/// <summary>
	/// When the stage is finished, the fish birth cell is simply cleared and freed. Otherwise only
	/// empty cells or normal blocks are handled.
	/// </summary>
	public void HitFishBirth(Position pos)
	{
		if (GameLogic.Singleton.IsStageFinish())
		{
			if (IsGameType() && GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer1 != null)
			{
				GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer1.gameObject.SetActive(false);
			}
			GridFlag birthFlag = GridFlag.FishBirth;
			PlayingStageData.ClearFlag(pos.x, pos.y, birthFlag);
			MakeBlockFree(pos.x, pos.y);
		}
		else if (m_blocks[pos.x, pos.y] == null || m_blocks[pos.x, pos.y].special == TSpecialBlock.Normal)
		{
			LogicBlock logicBlock = m_blocks[pos.x, pos.y];
			if (logicBlock != null)
			{
				TBlockColor color = logicBlock.color;
				logicBlock.Reset();
				// With no hp left the birth cell is cleared; otherwise the block is turned into a
				// FlyBomb of its old colour. Example: hp 2 converts and leaves 1; the next hit
				// converts again, reaches 0 and clears the flag.
				if (m_gridDatas[pos.x, pos.y].hp <= 0)
				{
					if (IsGameType() && GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer1 != null)
					{
						GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer1.gameObject.SetActive(false);
					}
					GridFlag birthFlag2 = GridFlag.FishBirth;
					PlayingStageData.ClearFlag(pos.x, pos.y, birthFlag2);
					MakeBlockFree(pos.x, pos.y);
				}
				else
				{
					m_blocks[pos.x, pos.y].special = TSpecialBlock.FlyBomb;
					m_blocks[pos.x, pos.y].color = color;
					if (IsGameType())
					{
						m_blocks[pos.x, pos.y].RefreshBlockSprite();
						FlyEffectManager.Singleton.AddTweenerAnim("GenSpecial", GameLogic.Singleton.m_blocks[pos.x, pos.y].m_blockSprite.transform, null);
					}
					m_gridDatas[pos.x, pos.y].hp--;
					if (m_gridDatas[pos.x, pos.y].hp <= 0)
					{
						if (IsGameType() && GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer1 != null)
						{
							GameLogic.Singleton.m_gridBackImage[pos.x, pos.y].layer1.gameObject.SetActive(false);
						}
						GridFlag birthFlag3 = GridFlag.FishBirth;
						PlayingStageData.ClearFlag(pos.x, pos.y, birthFlag3);
					}
					m_blocks[pos.x, pos.y].RefreshBlockSprite();
					// logicBlock is the same object as m_blocks here, so this reads the FlyBomb
					// counter. The new special's counters, hit count and eat time are set as if it
					// had just been dropped in.
					SpecialCounter specialCounter = GetSpecialCounter(logicBlock.special);
					specialCounter.currentCount++;
					specialCounter.dropDownCount++;
					logicBlock.IndirectionEat = specialCounter.config.needIndirectionEat;
					logicBlock.specialHitCount = specialCounter.config.hitCount;
					logicBlock.m_eatStartTime = 0f;
					SetIdleStateEatPos(pos);
				}
			}
			else
			{
				RefreshGridData(pos.x, pos.y);
			}
		}
	}

	/// <summary>
	/// Frees a caged block: its eat and drop are cancelled, keeping EatingBlockCount and
	/// DropingBlockCount in step. hitBy is set to Bomb, so EatAround skips it. The Cage flag is
	/// cleared only when a block is present.
	/// </summary>
	private void HitCage(Position pos)
	{
		if (IsGameType())
		{
			GameLogic.Singleton.AddScoreToShow(CapsConfig.EatCagePoint, pos.x, pos.y);
			GameLogic.Singleton.EatCage(pos.x, pos.y);
		}
		LogicBlock logicBlock = m_blocks[pos.x, pos.y];
		if (logicBlock != null)
		{
			if (logicBlock.IsEating())
			{
				EatingBlockCount--;
			}
			m_blocks[pos.x, pos.y].m_eatStartTime = 0f;
			m_blocks[pos.x, pos.y].hitBy = HitType.Bomb;
			if (m_blocks[pos.x, pos.y].IsDroping())
			{
				DropingBlockCount--;
			}
			m_blocks[pos.x, pos.y].CurState = BlockState.Normal;
			SetIdleStateEatPos(new Position(pos.x, pos.y));
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Cage);
			// With nothing left eating or dropping, the drop-down end pass is requested.
			if (EatingBlockCount == 0 && DropingBlockCount == 0)
			{
				m_needProcessDropDownEnd = true;
			}
		}
	}

	/// <summary>
	/// A hit bee gives progress and spreads jelly onto its cell if there is none yet. That counts
	/// as one bee destroyed on the Bee counter.
	/// </summary>
	private void HitBee(int x, int y)
	{
		if (m_blocks[x, y] != null)
		{
			if (IsGameType())
			{
				GameLogic.Singleton.AddProgress(CapsConfig.EatWenXiang, x, y);
			}
			if (!PlayingStageData.CheckFlag(x, y, GridFlag.Jelly))
			{
				PlayingStageData.AddFlag(x, y, GridFlag.Jelly);
				PlayingStageData.RefreshJellyCount();
				RefreshGridData(x, y);
				if (IsGameType())
				{
					GameLogic.Singleton.ProcessGridSprites(x, y, true);
				}
				GetGameCounter(TBlockColor.Bee).totalDestoryCount++;
				GetGameCounter(TBlockColor.Bee).currentCount--;
			}
			// Clearing IndirectionEat lets EatAround splash from this block later.
			m_blocks[x, y].IndirectionEat = false;
		}
	}

	private bool IsIndirectionEatGrid(int x, int y)
	{
		// An IndirectionEatCount of -1 also counts as a cell that takes splash hits.
		return m_gridDatas[x, y].IndirectionEatCount > 0 || m_gridDatas[x, y].IndirectionEatCount == -1;
	}

	/// <summary>
	/// Splashes from an eaten cell to its four neighbours, for drop-able cells only. There is no
	/// splash when the centre is already marked, when the block was hit by a line, bomb or fly
	/// bomb, or when it still needs an indirect eat.
	/// </summary>
	private void EatAround(int x, int y, DelayProceedGrid grid)
	{
		if (PlayingStageData.CheckDropAble(x, y))
		{
			if (m_gridDatas[x, y].hasProcessThingsAround)
			{
				return;
			}
			if (m_blocks[x, y] != null)
			{
				if (m_blocks[x, y].hitBy == HitType.LineBomb || m_blocks[x, y].hitBy == HitType.Bomb || m_blocks[x, y].hitBy == HitType.FlyBomb)
				{
					return;
				}
				if (m_blocks[x, y].IndirectionEat)
				{
					return;
				}
			}
			bool hitGrid;
			for (int i = 0; i < 4; i++)
			{
				Position position = GameLogic.GoTo(new Position(x, y), (TDirection)i);
				hitGrid = false;
				if (!CheckPosAvailable(position) || m_gridDatas[position.x, position.y].hasProcessThingsAround)
				{
					continue;
				}
				// Neighbour obstacles take a splash only on indirect-eat cells. Cages, boxes,
				// closed doors and chocolate machines are never splashed.
				if (IsIndirectionEatGrid(position.x, position.y))
				{
					if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.Cage))
					{
						continue;
					}
					if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.TreasureBox))
					{
						continue;
					}
					if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.RoundDoor) && !m_gridDatas[position.x, position.y].doorOpen)
					{
						continue;
					}
					if (PlayingStageData.GridData[x, y] == 0L)
					{
						continue;
					}
					if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.ChocolateMachine))
					{
						continue;
					}
					if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.BigBlock))
					{
						HitBigGrid(position, true);
						hitGrid = true;
					}
					else if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.Flower) && grid.block != null)
					{
						// A flower is hit with the colour of the block that was eaten at the
						// centre.
						HitFlower(position, grid.block.color);
						hitGrid = true;
					}
					else if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.JetBottle))
					{
						HitJetBottle(position.x, position.y);
						hitGrid = true;
					}
					else if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.Chocolate))
					{
						HitChocolate(position);
						hitGrid = true;
					}
					else if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.Stone | GridFlag.Stone2 | GridFlag.Stone3 | GridFlag.Stone4 | GridFlag.Stone5 | GridFlag.Stone6))
					{
						HitStone(position);
						hitGrid = true;
					}
				}
				LogicBlock logicBlock = m_blocks[position.x, position.y];
				if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.TreasureBox))
				{
					continue;
				}
				if (PlayingStageData.CheckFlag(position.x, position.y, GridFlag.RoundDoor) && !m_gridDatas[position.x, position.y].doorOpen)
				{
					continue;
				}
				// A neighbour obstacle that was just hit shields its block from the same splash.
				if (!hitGrid)
				{
					if (logicBlock != null && logicBlock.special != TSpecialBlock.Normal && !logicBlock.IsEating() && !logicBlock.IsDroping())
					{
						SpecialCounter specialCounter = GetSpecialCounter(logicBlock.special);
						// Only specials that need an indirect eat and are not bomb-only take a
						// splash; blocks already hit by a bomb or line are left alone.
						if (!specialCounter.config.needIndirectionEat || logicBlock.hitBy == HitType.LineBomb || logicBlock.hitBy == HitType.Bomb || logicBlock.hitBy == HitType.FlyBomb || specialCounter.config.onlyHitByBomb)
						{
							continue;
						}
						// Specials without successionHit are marked, so they take one splash per
						// round.
						if (!specialCounter.config.successionHit)
						{
							m_gridDatas[position.x, position.y].hasProcessThingsAround = true;
						}
						if (HitToEatBlock(logicBlock))
						{
							logicBlock.SetEatEffect(GameUitil.GetEatEffectStr(logicBlock.special), GameUitil.GetEatAudioStr(logicBlock.special), GameUitil.GetEatAnimStr(logicBlock.special));
							logicBlock.Eat(0f);
						}
						if (m_blocks[position.x, position.y].special == TSpecialBlock.WenXiang)
						{
							HitWenXiang(position);
						}
						else if (m_blocks[position.x, position.y].special == TSpecialBlock.Syrup)
						{
							HitSyrup(position);
						}
						else if (m_blocks[position.x, position.y].special == TSpecialBlock.Bee)
						{
							HitBee(position.x, position.y);
						}
						else if (m_blocks[position.x, position.y].special == TSpecialBlock.SuperVirus)
						{
							HitSuperVirus(position);
						}
						else if (m_blocks[position.x, position.y].special == TSpecialBlock.Flame)
						{
							HitFlame(position);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Steps jelly down one level: a double jelly becomes single, and a single jelly is removed.
	/// Boxed cells and cells behind closed doors are skipped.
	/// </summary>
	private void HitJelly(Position pos)
	{
		if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.TreasureBox))
		{
			return;
		}
		if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.RoundDoor))
		{
			if (!m_gridDatas[pos.x, pos.y].doorOpen)
			{
				return;
			}
		}
		long gridData = PlayingStageData.GridData[pos.x, pos.y];
		bool hasJellyDouble = (gridData & (long)GridFlag.JellyDouble) > 0;
		bool hasJelly = (gridData & (long)GridFlag.Jelly) > 0;
		if (hasJellyDouble || hasJelly)
		{
			if (hasJellyDouble)
			{
				PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.JellyDouble);
				PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Jelly);
			}
			else if (hasJelly)
			{
				PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Jelly);
			}
			if (IsGameType())
			{
				GameLogic.Singleton.HitJelly(pos);
			}
			else
			{
				GameLogic.Singleton.AICollect(TBlockColor.Jelly);
			}
			// The goal counter that drops depends on the stage's collect colours, checked in
			// order: Syrup first, then Bee, else Jelly.
			if (PlayingStageData.CollectColors.Contains(TBlockColor.Syrup))
			{
				GetGameCounter(TBlockColor.Syrup).currentCount--;
				GetGameCounter(TBlockColor.Syrup).totalDestoryCount++;
			}
			else if (PlayingStageData.CollectColors.Contains(TBlockColor.Bee))
			{
				GetGameCounter(TBlockColor.Bee).currentCount--;
				GetGameCounter(TBlockColor.Bee).totalDestoryCount++;
			}
			else
			{
				GetGameCounter(TBlockColor.Jelly).currentCount--;
				GetGameCounter(TBlockColor.Jelly).totalDestoryCount++;
			}
			PlayingStageData.RefreshJellyCount();
		}
	}

	/// <summary>
	/// Adds progress for a hit WenXiang and clears its IndirectionEat. Boxed cells and cells behind
	/// closed doors are skipped.
	/// </summary>
	private void HitWenXiang(Position pos)
	{
		if (m_blocks[pos.x, pos.y] == null)
		{
			return;
		}
		if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.TreasureBox))
		{
			return;
		}
		if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.RoundDoor))
		{
			if (!m_gridDatas[pos.x, pos.y].doorOpen)
			{
				return;
			}
		}
		if (IsGameType())
		{
			GameLogic.Singleton.AddProgress(CapsConfig.EatWenXiang, pos.x, pos.y);
		}
		m_blocks[pos.x, pos.y].IndirectionEat = false;
	}

	/// <summary>
	/// Locks the flame block before the box and door checks, so it is locked even when those return
	/// early.
	/// </summary>
	private void HitFlame(Position pos)
	{
		if (m_blocks[pos.x, pos.y] != null)
		{
			m_blocks[pos.x, pos.y].CurState = BlockState.Locked;
			if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.TreasureBox))
			{
				return;
			}
			if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.RoundDoor))
			{
				if (!m_gridDatas[pos.x, pos.y].doorOpen)
				{
					return;
				}
			}
			// A flame on a Torch cell resets its rise count to 1. Elsewhere each hit adds one,
			// which delays EatAllByFlame's effects further.
			if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Torch))
			{
				m_blocks[pos.x, pos.y].flameRiseCount = 1;
			}
			else
			{
				m_blocks[pos.x, pos.y].flameRiseCount++;
			}
		}
	}
}
