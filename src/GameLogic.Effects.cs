/*
 * Handles the visual and bookkeeping side of play on the GameLogic board. It highlights cells by
 * moving sprite depths, decides whether a swap may start, and animates normal swaps and the
 * exchange item. It also plays bomb ripples, eat and collect effects, combo scoring and hard-score
 * counters. Board state is shared through m_blocks (one GameBlock or null per cell),
 * m_gridBackImage (background sprites per cell) and m_blockArea, which does the actual exchanging,
 * eating and dropping. The exchange item runs in order: SelectFirstExchangeBlock, then either
 * CancelExchangeBlock or SelectSecondExchangeBlock, whose delayed callback calls
 * InGameItemExchangeUse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public partial class GameLogic
{
	/// <summary>
	/// Moves one cell's sprites between a raised depth band (124–170) and their normal depths
	/// (0–30), and shows or hides the block's additive-colour sprite. bVal true raises and false
	/// restores. bLightBackground decides whether background layers move as well. bLightBlock gates
	/// the block's own changes, and bAdd picks between showing the additive sprite and only setting
	/// plain raised depths. Example: (true, x, y, true, true, true) puts layers at 124/125/127 and
	/// the block at 126, then shows the additive sprite at alpha 1.
	/// </summary>
	public void SetHighLight(bool bVal, int x, int y, bool bLightBackground = false, bool bLightBlock = true, bool bAdd = true)
	{
		if (bVal)
		{
			if (bLightBackground)
			{
				// The block gets 126, between layer1 (125) and layer2 (127), which keeps the
				// normal order layer0 0 < layer1 2 < block 3 < layer2 4 inside the raised band.
				if (m_blocks[x, y] != null)
				{
					m_blocks[x, y].m_addColorSprite.alpha = 0f;
					m_blocks[x, y].m_addColorSprite.gameObject.SetActive(false);
					m_blocks[x, y].m_blockSprite.depth = 126;
					if (m_blocks[x, y].special == TSpecialBlock.Rainbow)
					{
						// A rainbow block carries several child sprites, so all of them are
						// gathered from its sprite transform and lifted to 150 together. The
						// restore path puts them back at 30.
						List<UISprite> rainbowSprites = new List<UISprite>();
						UIToolkits.FindComponents(m_blocks[x, y].m_blockSprite.transform, rainbowSprites);
						for (int i = 0; i < rainbowSprites.Count; i++)
						{
							rainbowSprites[i].depth = 150;
						}
					}
					if (m_blocks[x, y].special == TSpecialBlock.Virus)
					{
						m_blocks[x, y].m_eye.depth = 151;
					}
					if (m_blocks[x, y].special == TSpecialBlock.ColorBubble)
					{
						m_blocks[x, y].m_frontImg.depth = 152;
					}
				}
				if (m_gridBackImage[x, y].layer0 != null)
				{
					m_gridBackImage[x, y].layer0.depth = 124;
				}
				if (m_gridBackImage[x, y].layer1 != null)
				{
					m_gridBackImage[x, y].layer1.depth = 125;
				}
				if (m_gridBackImage[x, y].layer2 != null)
				{
					m_gridBackImage[x, y].layer2.depth = 127;
				}
				if (m_gridBackImage[x, y].bigGrid != null)
				{
					// A big grid has either F1–F3 child frames, which get 127–129, or is itself a
					// single sprite. Its Life sprites number Strenth−1; for example Strenth 3
					// lifts Life1 and Life2 to 130.
					if (UIToolkits.FindChild(m_gridBackImage[x, y].bigGrid, "F1") != null)
					{
						UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "F1").depth = 127;
						UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "F2").depth = 128;
						UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "F3").depth = 129;
					}
					else
					{
						m_gridBackImage[x, y].bigGrid.GetComponent<UISprite>().depth = 127;
					}
					for (int j = 0; j < m_blockArea.m_gridDatas[x, y].bigGridData.Strenth - 1; j++)
					{
						UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "Life" + (j + 1)).depth = 130;
					}
				}
				if (m_gridBackImage[x, y].chocoMachine != null)
				{
					List<UISprite> chocoMachineSprites = new List<UISprite>();
					UIToolkits.FindComponents(m_gridBackImage[x, y].chocoMachine, chocoMachineSprites);
					for (int k = 0; k < chocoMachineSprites.Count; k++)
					{
						chocoMachineSprites[k].depth = 150;
					}
				}
				if (m_gridBackImage[x, y].flowerBg != null)
				{
					for (int l = 0; l < m_gridBackImage[x, y].flowerImgs.Count; l++)
					{
						m_gridBackImage[x, y].flowerImgs[l].depth = 160;
					}
				}
				if (m_gridBackImage[x, y].bottle != null)
				{
					m_gridBackImage[x, y].bottleImg.depth = 161;
				}
				if (m_gridBackImage[x, y].ropes != null && m_gridBackImage[x, y].ropes.Count > 0)
				{
					foreach (KeyValuePair<TDirection, UISprite> rope in m_gridBackImage[x, y].ropes)
					{
						rope.Value.depth = 170;
					}
				}
			}
			// With bLightBlock off or an empty cell, raising stops once the background has been
			// handled.
			if (!bLightBlock || m_blocks[x, y] == null)
			{
				return;
			}
			// The additive sprite is switched on at full alpha. Returning here leaves the block
			// depth as the background step set it, or unchanged when the background was not
			// raised.
			if (bAdd)
			{
				m_blocks[x, y].m_addColorSprite.alpha = 1f;
				m_blocks[x, y].m_addColorSprite.gameObject.SetActive(true);
				return;
			}
			// With bAdd false, the block is raised to 126 and the virus eye to 127 even when
			// bLightBackground is false, so the block alone can sit above an overlay.
			m_blocks[x, y].m_addColorSprite.alpha = 0f;
			m_blocks[x, y].m_addColorSprite.gameObject.SetActive(false);
			m_blocks[x, y].m_blockSprite.depth = 126;
			if (m_blocks[x, y].special == TSpecialBlock.Virus)
			{
				m_blocks[x, y].m_eye.depth = 127;
			}
			return;
		}
		// The restore path returns the block to its normal depths: sprite 3, rainbow children 30,
		// virus eye 4 and bubble front 8. It also hides the additive sprite.
		if (bLightBlock && m_blocks[x, y] != null)
		{
			m_blocks[x, y].m_addColorSprite.alpha = 0f;
			m_blocks[x, y].m_addColorSprite.gameObject.SetActive(false);
			m_blocks[x, y].m_blockSprite.depth = 3;
			if (m_blocks[x, y].special == TSpecialBlock.Rainbow)
			{
				List<UISprite> rainbowSprites = new List<UISprite>();
				UIToolkits.FindComponents(m_blocks[x, y].m_blockSprite.transform, rainbowSprites);
				for (int m = 0; m < rainbowSprites.Count; m++)
				{
					rainbowSprites[m].depth = 30;
				}
			}
			if (m_blocks[x, y].special == TSpecialBlock.Virus)
			{
				m_blocks[x, y].m_eye.depth = 4;
			}
			if (m_blocks[x, y].special == TSpecialBlock.ColorBubble)
			{
				m_blocks[x, y].m_frontImg.depth = 8;
			}
		}
		// When the background was not part of the highlight, only the block is restored.
		if (!bLightBackground)
		{
			return;
		}
		// The block depth is reset again here so it returns to normal even when bLightBlock is
		// false but the block was raised together with the background.
		if (m_blocks[x, y] != null)
		{
			m_blocks[x, y].m_blockSprite.depth = 3;
			if (m_blocks[x, y].special == TSpecialBlock.Virus)
			{
				m_blocks[x, y].m_eye.depth = 4;
			}
			if (m_blocks[x, y].special == TSpecialBlock.ColorBubble)
			{
				m_blocks[x, y].m_frontImg.depth = 8;
			}
		}
		if (m_gridBackImage[x, y].layer0 != null)
		{
			m_gridBackImage[x, y].layer0.depth = 0;
		}
		if (m_gridBackImage[x, y].layer1 != null)
		{
			m_gridBackImage[x, y].layer1.depth = 2;
		}
		if (m_gridBackImage[x, y].layer2 != null)
		{
			m_gridBackImage[x, y].layer2.depth = 4;
		}
		if (m_gridBackImage[x, y].bigGrid != null)
		{
			if (UIToolkits.FindChild(m_gridBackImage[x, y].bigGrid, "F1") != null)
			{
				UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "F1").depth = 3;
				UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "F2").depth = 4;
				UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "F3").depth = 5;
			}
			else
			{
				m_gridBackImage[x, y].bigGrid.GetComponent<UISprite>().depth = 3;
			}
			for (int n = 0; n < m_blockArea.m_gridDatas[x, y].bigGridData.Strenth - 1; n++)
			{
				UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "Life" + (n + 1)).depth = 6;
			}
			for (int lifeIndex = 0; lifeIndex < m_blockArea.m_gridDatas[x, y].bigGridData.Strenth - 1; lifeIndex++)
			{
				UIToolkits.FindComponent<UISprite>(m_gridBackImage[x, y].bigGrid, "Life" + (lifeIndex + 1)).depth = 6;
			}
		}
		if (m_gridBackImage[x, y].chocoMachine != null)
		{
			List<UISprite> chocoMachineSprites = new List<UISprite>();
			UIToolkits.FindComponents(m_gridBackImage[x, y].chocoMachine, chocoMachineSprites);
			for (int spriteIndex = 0; spriteIndex < chocoMachineSprites.Count; spriteIndex++)
			{
				chocoMachineSprites[spriteIndex].depth = 30;
			}
		}
		if (m_gridBackImage[x, y].flowerBg != null)
		{
			for (int flowerIndex = 0; flowerIndex < m_gridBackImage[x, y].flowerImgs.Count; flowerIndex++)
			{
				// The raised path gives every flower sprite 160, while restoring spreads them over
				// 21, 22, 23… so their stacking order among themselves comes back.
				m_gridBackImage[x, y].flowerImgs[flowerIndex].depth = 20 + (flowerIndex + 1);
			}
		}
		if (m_gridBackImage[x, y].bottle != null)
		{
			m_gridBackImage[x, y].bottleImg.depth = 6;
		}
		if (m_gridBackImage[x, y].ropes != null && m_gridBackImage[x, y].ropes.Count > 0)
		{
			foreach (KeyValuePair<TDirection, UISprite> rope in m_gridBackImage[x, y].ropes)
			{
				rope.Value.depth = 7;
			}
		}
	}

	/// <summary>
	/// The player may start a swap only when all of these hold: game speed is not zero and the
	/// camera is not blurred, the flow is Playing or FTUE, and the move timer is not paused. The
	/// auto-move start time must also be at most 0.1, and none of m_blockArea's pending phases may
	/// be active. Steps must remain when the stage sets a positive step limit. Unless
	/// EnableMoveWhenDroping is set, no block may be dropping or being eaten.
	/// </summary>
	public bool IsMoveAble()
	{
		return CapsConfig.Instance.GameSpeed != 0f && !CameraEffectManager.Singleton.Blured && (m_gameFlow == TGameFlow.EGameState_Playing || m_gameFlow == TGameFlow.EGameState_FTUE) && timerMoveBlock.GetState() != Timer.StateType.EPAUSE && m_blockArea.m_autoMoveStartTime <= 0.1f && !m_blockArea.m_needProcessDropDownEnd && !m_blockArea.m_needJetingBlock && !m_blockArea.m_needVirusInfect && !m_blockArea.m_needVirusFission && !m_blockArea.m_needGrowChocolate && !m_blockArea.m_isEatingBigBlock && !m_blockArea.flamesRising && (GlobalVars.CurStageData.StepLimit <= 0 || PlayingStageData.StepLimit != 0) && (GameEnviroment.Instance.EnableMoveWhenDroping || (m_blockArea.DropingBlockCount == 0 && m_blockArea.EatingBlockCount == 0));
	}

	/// <summary>
	/// Uses the same conditions as IsMoveAble, minus the speed, blur, big-block, flames and step
	/// checks. When checkFlyCount is true, it also waits until no fly effect is still in flight.
	/// </summary>
	public bool IsNothingMoving(bool checkFlyCount = true)
	{
		return (m_gameFlow == TGameFlow.EGameState_Playing || m_gameFlow == TGameFlow.EGameState_FTUE) && timerMoveBlock.GetState() != Timer.StateType.EPAUSE && m_blockArea.m_autoMoveStartTime <= 0.1f && !m_blockArea.m_needProcessDropDownEnd && !m_blockArea.m_needJetingBlock && !m_blockArea.m_needVirusInfect && !m_blockArea.m_needVirusFission && !m_blockArea.m_needGrowChocolate && (!checkFlyCount || FlyEffectManager.Singleton.GetFlyingEffectCount() <= 0) && (GameEnviroment.Instance.EnableMoveWhenDroping || (m_blockArea.DropingBlockCount == 0 && m_blockArea.EatingBlockCount == 0));
	}

	/// <summary>
	/// Stores the pair in m_selectedPos, replays both exchange highlight tweens at the two cells (y
	/// is negated for the local position), and starts timerMoveBlock with CapsConfig MoveTime. It
	/// then hands the data swap to m_blockArea.ExchangeBlock and resets the wrong-click counter.
	/// </summary>
	public void MoveSelected(Position p1, Position p2)
	{
		Debug.Log("MoveSelected");
		m_selectedPos[0] = p1;
		m_selectedPos[1] = p2;
		if (GlobalVars.UseSFX)
		{
			AudioController.Play("Move");
		}
		ClearHelpPoint();
		m_exchangeEffect0Alpha.transform.localPosition = new Vector3(GetXPos(p1), 0f - GetYPos(p1));
		m_exchangeEffect0Alpha.ResetToBeginning();
		m_exchangeEffect0Alpha.PlayForward();
		m_exchangeEffect0Scale.ResetToBeginning();
		m_exchangeEffect0Scale.PlayForward();
		m_exchangeEffect1Alpha.transform.localPosition = new Vector3(GetXPos(p2), 0f - GetYPos(p2));
		m_exchangeEffect1Alpha.ResetToBeginning();
		m_exchangeEffect1Alpha.PlayForward();
		m_exchangeEffect1Scale.ResetToBeginning();
		m_exchangeEffect1Scale.PlayForward();
		timerMoveBlock.Play();
		m_exchangeMoveTime = CapsConfig.Instance.MoveTime;
		m_blockArea.ExchangeBlock(p1, p2);
		RuntimeStatistics.wrongClickCount = 0;
		// The bee counter check avoids the two cell lookups on boards with no bees. Otherwise each
		// selected cell holding a bee emits its attached particle.
		if (m_blockArea.GetSpecialCounter(TSpecialBlock.Bee).currentCount > 0)
		{
			if (m_blocks[m_selectedPos[0].x, m_selectedPos[0].y] != null && m_blocks[m_selectedPos[0].x, m_selectedPos[0].y].special == TSpecialBlock.Bee)
			{
				m_blocks[m_selectedPos[0].x, m_selectedPos[0].y].EmitAttachedParticle();
			}
			if (m_blocks[m_selectedPos[1].x, m_selectedPos[1].y] != null && m_blocks[m_selectedPos[1].x, m_selectedPos[1].y].special == TSpecialBlock.Bee)
			{
				m_blocks[m_selectedPos[1].x, m_selectedPos[1].y].EmitAttachedParticle();
			}
		}
	}

	/// <summary>
	/// Scans the square of cells around the centre, but uses Manhattan distance, so only a diamond
	/// is affected. Cells within eatRange flash, delayed by BombEffectInterval × distance, and
	/// cells out to eatRange+impactRange are pushed away from the centre. Example with eat 2 and
	/// impact 2 (total 4): the cell three columns right gets impact (3,0)×50 = (150,0), delayed by
	/// two intervals.
	/// </summary>
	public void BombExplodeEffect(Position position, int eatRange, int impactRange, bool needFlash = true)
	{
		int totalRange = eatRange + impactRange;
		for (int i = position.x - totalRange; i <= position.x + totalRange; i++)
		{
			for (int j = position.y - totalRange; j <= position.y + totalRange; j++)
			{
				int distance = Mathf.Abs(i - position.x) + Mathf.Abs(j - position.y);
				// With needFlash false, cells inside eatRange take the impact branch instead and
				// are pushed with the ×100 factor.
				if (distance <= eatRange && needFlash)
				{
					AddGridFlash(new Position(i, j), CapsConfig.BombEffectInterval * distance);
				}
				else if (distance <= totalRange)
				{
					Position p = new Position(i, j);
					// Off-board coordinates from the scan are filtered out here before m_blocks is
					// indexed.
					if (m_blockArea.CheckPosAvailable(p) && m_blocks[i, j] != null)
					{
						Vector2 impact = new Vector2(i - position.x, j - position.y);
						if (distance == totalRange)
						{
							// The push weakens toward the edge: ×25 at the outermost ring, ×50 one
							// ring in, and ×100 further inside.
							impact *= 25f;
						}
						else
						{
							impact = ((distance != totalRange - 1) ? (impact * 100f) : (impact * 50f));
						}
						m_blocks[i, j].AddImpact(impact, CapsConfig.BombEffectInterval * (distance - 1));
					}
				}
			}
		}
	}

	/// <summary>
	/// Eats every board block of one colour. Colours at or beyond NotInUse return at once, and
	/// colour value 0 does nothing. A block qualifies only when its special type's config has a
	/// colour and that colour matches.
	/// </summary>
	public void ItemEatAColor(TBlockColor color)
	{
		if (color.ToInt() >= TBlockColor.NotInUse.ToInt())
		{
			return;
		}
		if (color != 0)
		{
			// The fly target is the screen position of the "cookybox" transform under the bottom
			// UI's current effect, taken once for all blocks.
			Transform transform = UIToolkits.FindComponent<Transform>(UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().m_currentEffect, "cookybox");
			Vector2 to = UIToolkits.GetUIObjectScreenPos(transform, UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().CurCamera);
			for (int i = BlockXStart; i <= BlockXEnd; i++)
			{
				for (int j = BlockYStart; j <= BlockYEnd; j++)
				{
					if (m_blocks[i, j] == null || !m_blockArea.GetSpecialCounter(m_blocks[i, j].special).config.hasColor || m_blocks[i, j].color != color)
					{
						continue;
					}
					// The block and position are copied into locals because a for-loop variable is
					// shared by every closure. Without the copy, each delegate would see the final
					// i and j.
					GameBlock block = m_blocks[i, j];
					Position eatPos = new Position(i, j);
					// Each matching block plays the "ItemAColor" tween first. Its callback sends a
					// copy of the sprite flying to the box and only then eats the block through
					// m_blockArea.
					FlyEffectManager.Singleton.AddTweenerAnim("ItemAColor", block.m_blockTransform, 0f, delegate
					{
						Vector2 blockScreenPos = UIToolkits.GetUIObjectScreenPos(block.m_blockTransform, m_gameHeadUI.CurCamera);
						FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite1, block.m_blockSprite.spriteName, "ItemAColor", blockScreenPos, to, 0f, 0f, null);
						m_blockArea.EatBlock(eatPos, CapsConfig.EatEffect);
					});
				}
			}
		}
	}

	/// <summary>
	/// Needs a block at pos. The Swapready effect is parented under the block transform at unit
	/// scale and zero offset, so it moves with that block. The instance is kept in
	/// m_firstSelectedExchangeEffect until CancelExchangeBlock or InGameItemExchangeUse destroys
	/// it.
	/// </summary>
	public void SelectFirstExchangeBlock(Position pos)
	{
		m_firstSelectedExchangePos = pos;
		Object original = Resources.Load("Effects/Swapready");
		m_firstSelectedExchangeEffect = Object.Instantiate(original) as GameObject;
		m_firstSelectedExchangeEffect.transform.parent = m_blocks[pos.x, pos.y].m_blockTransform;
		m_firstSelectedExchangeEffect.transform.localScale = Vector3.one;
		m_firstSelectedExchangeEffect.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Marks the stored first position unavailable and destroys its marker, so the next selection
	/// starts over.
	/// </summary>
	public void CancelExchangeBlock()
	{
		m_firstSelectedExchangePos.MakeItUnAvailable();
		Object.Destroy(m_firstSelectedExchangeEffect);
		m_firstSelectedExchangeEffect = null;
	}

	/// <summary>
	/// Runs the exchange-item swap. Both blocks are lifted to depth 500 over the board, the hand
	/// sprite is shown, and the swap time scales with straight-line distance. For example, (2,3) to
	/// (5,7) gives dx −3 and dy −4, a distance of 5, so five times ExchangeItemMoveTimePerBlock.
	/// After that delay, the callback applies the result, calls cb, parks the hand off-screen at
	/// 10000,10000, restores depths and clears m_isUsingExchangeItem.
	/// </summary>
	public void SelectSecondExchangeBlock(Position pos, Action cb)
	{
		m_selectedPos[0] = m_firstSelectedExchangePos;
		m_selectedPos[1] = pos;
		// The GameBlock objects are captured before the swap, so the delayed ResetDepth acts on
		// the same two blocks wherever they end up.
		GameBlock block = m_blocks[m_selectedPos[0].x, m_selectedPos[0].y];
		GameBlock block2 = m_blocks[m_selectedPos[1].x, m_selectedPos[1].y];
		if (block != null)
		{
			block.SetDepth(500);
		}
		if (block2 != null)
		{
			block2.SetDepth(500);
		}
		m_isUsingExchangeItem = true;
		// Read before ExchangeBlock is called, so this is the transform of the block that started
		// at the first position.
		m_exchangingBlock = m_blocks[m_firstSelectedExchangePos.x, m_firstSelectedExchangePos.y].m_blockTransform;
		m_exchangeItemHand.gameObject.SetActive(true);
		float dx = m_firstSelectedExchangePos.x - pos.x;
		float dy = m_firstSelectedExchangePos.y - pos.y;
		float distance = Mathf.Sqrt(dx * dx + dy * dy);
		m_exchangeMoveTime = CapsConfig.Instance.ExchangeItemMoveTimePerBlock * distance;
		m_blockArea.ExchangeBlock(m_firstSelectedExchangePos, pos);
		m_changeBack = true;
		timerMoveBlock.Play();
		Timer.AddDelayFunc(m_exchangeMoveTime, delegate
		{
			InGameItemExchangeUse(pos);
			cb();
			m_exchangeItemHand.gameObject.SetActive(false);
			m_exchangeItemHand.localPosition = new Vector3(10000f, 10000f);
			if (block != null)
			{
				block.ResetDepth();
			}
			if (block2 != null)
			{
				block2.ResetDepth();
			}
			m_isUsingExchangeItem = false;
		});
	}

	/// <summary>
	/// Finishes an exchange-item swap. The fruit-exit cell is found first, because
	/// m_firstSelectedExchangePos is made unavailable below. When both cells are exits, the first
	/// position wins since it is checked second. Then every in-bounds cell is tried with EatLine,
	/// temporary blocks are processed, and a nut standing on the exit is eaten before DropDown
	/// refills the board.
	/// </summary>
	private void InGameItemExchangeUse(Position pos)
	{
		Position nut = Position.UnAvailablePos;
		if (PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.FruitExit))
		{
			nut = pos;
		}
		if (PlayingStageData.CheckFlag(m_firstSelectedExchangePos.x, m_firstSelectedExchangePos.y, GridFlag.FruitExit))
		{
			nut = m_firstSelectedExchangePos;
		}
		Object.Destroy(m_firstSelectedExchangeEffect);
		m_firstSelectedExchangeEffect = null;
		m_firstSelectedExchangePos.MakeItUnAvailable();
		bool needProcessTempBlocks = true;
		for (int i = BlockXStart; i <= BlockXEnd; i++)
		{
			for (int j = BlockYStart; j <= BlockYEnd; j++)
			{
				if (m_blockArea.EatLine(new Position(i, j)))
				{
					needProcessTempBlocks = true;
				}
			}
		}
		if (needProcessTempBlocks)
		{
			ProcessTempBlocks();
		}
		// IsAvailable is tested first, so m_blocks is never indexed with the unavailable position.
		if (nut.IsAvailable() && m_blocks[nut.x, nut.y].special == TSpecialBlock.Nut)
		{
			m_blockArea.EatNut(nut.x, nut.y);
		}
		m_blockArea.DropDown();
	}

	/// <summary>
	/// Only x is set to −1, which is enough to mark both selection slots as empty.
	/// </summary>
	private void ClearSelected()
	{
		m_selectedPos[0].x = -1;
		m_selectedPos[1].x = -1;
	}

	/// <summary>
	/// Returns extra drop amplification as a fraction. It is 0 in challenge mode and 0 unless the
	/// loaded stage equals the user's latest available stage. The five fail counters are summed,
	/// and the first GameDifficulty whose level range contains the stage and whose FaileCount is at
	/// most that sum is used. Because FirstOrDefault is used, list order decides ties. A
	/// DropAmplification of 20 gives 0.2.
	/// </summary>
	private float GetDifficultyAmplification()
	{
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			return 0f;
		}
		if (LocalUser.Current.StageAvailableCount != PlayingStageData.LoadedStageNum)
		{
			return 0f;
		}
		StatisticsData.StageStatistics stageStatistics = LocalUser.Current.GameStatistics.GetStageStatistics();
		int faileCount = stageStatistics.FaileCount + stageStatistics.FaileCount1 + stageStatistics.FaileCount2 + stageStatistics.FaileCount3 + stageStatistics.FaileCount4;
		GameDifficulty gameDifficulty = CapsConfig.GameDifficultys.FirstOrDefault((GameDifficulty p) => GlobalVars.CurStageNum >= p.StartLevel && GlobalVars.CurStageNum <= p.EndLevel && faileCount >= p.FaileCount);
		if (gameDifficulty == null)
		{
			return 0f;
		}
		return gameDifficulty.DropAmplification / 100f;
	}

	/// <summary>
	/// Counts both a streak and a total of bombs obtained. Each call from the second onward in
	/// either count triggers its hard score again.
	/// </summary>
	public void TriggerGetBomb()
	{
		RuntimeStatistics.getBombKeepCount++;
		if (RuntimeStatistics.getBombKeepCount >= 2)
		{
			LocalUser.Current.ChangeHardScore(HardScores.KeepGettingBombs);
		}
		RuntimeStatistics.getBombCount++;
		if (RuntimeStatistics.getBombCount >= 2)
		{
			LocalUser.Current.ChangeHardScore(HardScores.FoundBombs);
		}
	}

	/// <summary>
	/// Any match without a bomb ends the bomb streak. The miss counters advance only when
	/// m_saveHelpBlocksCount exceeds 3. MissBomb fires from the fourth such step and NoBomb from
	/// the sixth.
	/// </summary>
	public void TriggerMatchWithoutBomb()
	{
		RuntimeStatistics.getBombKeepCount = 0;
		if (m_saveHelpBlocksCount > 3)
		{
			RuntimeStatistics.missBombStepCount++;
			if (RuntimeStatistics.missBombStepCount > 3)
			{
				LocalUser.Current.ChangeHardScore(HardScores.MissBomb);
			}
			RuntimeStatistics.noBombStepCount++;
			if (RuntimeStatistics.noBombStepCount > 5)
			{
				LocalUser.Current.ChangeHardScore(HardScores.NoBomb);
			}
		}
	}

	/// <summary>
	/// Resets only the no-bomb step count; the missed-bomb count keeps growing.
	/// </summary>
	public void ClearNoBombCount()
	{
		RuntimeStatistics.noBombStepCount = 0;
	}

	/// <summary>
	/// Records the eaten colour for collection, using a special's mapped colour instead of its own.
	/// A collect fly starts only during Playing or while a special effect runs, for blocks with a
	/// collect index that are not RandomBox, and only while that goal is still short of its target.
	/// Colour bubbles use "ColorBubble", collect colours below 7 use "Item"+colour, and other
	/// blocks use their own sprite unless they are FlyBomb.
	/// </summary>
	public void PlayEatEffect(GameBlock block, int x, int y)
	{
		if (block.special == TSpecialBlock.None)
		{
			CollectionManager.Instance.AddTempCollect(block.color);
		}
		else
		{
			CollectionManager.Instance.AddTempCollect(GameUitil.GetBlockColor(block.special));
		}
		if ((GetGameFlow() == TGameFlow.EGameState_Playing || m_curSpecialEffect != 0) && block.CollectIndex > -1 && block.special != TSpecialBlock.RandomBox && PlayingStageData.CollectCount[block.CollectIndex] < GlobalVars.CurStageData.CollectCount[block.CollectIndex])
		{
			if (block.special == TSpecialBlock.ColorBubble)
			{
				AddCollect(x, y, block.CollectIndex, "ColorBubble", block.eatLinePos);
			}
			else if (PlayingStageData.CollectColors[block.CollectIndex].ToInt() < 7)
			{
				AddCollect(x, y, block.CollectIndex, "Item" + PlayingStageData.CollectColors[block.CollectIndex].ToInt(), block.eatLinePos);
			}
			else if (block.special != TSpecialBlock.FlyBomb)
			{
				AddCollect(x, y, block.CollectIndex, block.m_blockSprite.spriteName, block.eatLinePos);
			}
		}
		// A block with no eat duration set falls back to the configured EatTime.
		if (block.EatDuration == 0f)
		{
			block.EatDuration = CapsConfig.Instance.EatTime;
		}
		if (block.m_animation != null)
		{
			block.EnableAndPlayAnim(block.EatAnimationName);
		}
		if (block.EatEffectName != string.Empty)
		{
			FlyEffectManager.Singleton.AddPartile(block.EatEffectName, block.EatAudio, (int)GetXPos(x), (int)GetYPos(x, y), m_capsPool.transform);
		}
		// The bomb effect adds a shockwave and camera shake when shader effects are on, plus a 2+2
		// ripple. The plane bomb gets only a 1+1 ripple.
		if (block.EatEffectName == CapsConfig.BombEffect)
		{
			if (GameEnviroment.Instance.UseShaderEffects)
			{
				CameraEffectManager.Singleton.AddShockWavesEffect((int)GetXPos(x), (int)GetYPos(x, y));
				CameraEffectManager.Singleton.AddShakeCameraEffect(0.06f, 0.06f, 15f, 0.4f);
			}
			BombExplodeEffect(new Position(x, y), 2, 2);
		}
		else if (block.EatEffectName == CapsConfig.PlaneBomb)
		{
			BombExplodeEffect(new Position(x, y), 1, 1);
		}
	}

	/// <summary>
	/// Plays a creation sound for line, X, bomb and rainbow specials; other kinds stay silent. The
	/// AddSpecialEffect particle plays at pos in every case.
	/// </summary>
	public void AddCollectSpecialEffect(TSpecialBlock generateSpecial, Position pos)
	{
		switch (generateSpecial)
		{
		case TSpecialBlock.EatLineDir0:
		case TSpecialBlock.EatLineDir1:
		case TSpecialBlock.XBomb:
			AudioController.Play("CreateBombLineX");
			break;
		case TSpecialBlock.Bomb:
			AudioController.Play("CreateBomb");
			break;
		case TSpecialBlock.Rainbow:
			AudioController.Play("CreateRainbow");
			break;
		}
		FlyEffectManager.Singleton.AddPartile(CapsConfig.AddSpecialEffect, null, (int)GetXPos(pos.x), (int)GetYPos(pos.x, pos.y), m_capsPool.transform);
	}

	/// <summary>
	/// Adds 2 modulo 4, which pairs values 0↔2 and 1↔3; any input ends up in the 0–3 range.
	/// </summary>
	public static TDirection GetOtherDirection(TDirection dir)
	{
		return (TDirection)(((int)dir + 2) % 4);
	}

	/// <summary>
	/// Steps one cell per recursion, with y growing downward (Up decrements y). Example:
	/// GoTo((2,2), Right, 3) gives (5,2). A step of 0 returns pos unchanged, and a negative step
	/// moves once, since the recursion stops when step−1 is not positive.
	/// </summary>
	public static Position GoTo(Position pos, TDirection direction, int step)
	{
		if (step == 0)
		{
			return pos;
		}
		int x = pos.x;
		int y = pos.y;
		switch (direction)
		{
		case TDirection.EDir_Up:
			y--;
			break;
		case TDirection.EDir_Right:
			x++;
			break;
		case TDirection.EDir_Down:
			y++;
			break;
		case TDirection.EDir_Left:
			x--;
			break;
		case TDirection.EDir_UpRight:
			x++;
			y--;
			break;
		case TDirection.EDir_DownRight:
			x++;
			y++;
			break;
		case TDirection.EDir_LeftDown:
			x--;
			y++;
			break;
		case TDirection.EDir_LeftUp:
			x--;
			y--;
			break;
		}
		Position position = default(Position);
		position.x = x;
		position.y = y;
		if (step - 1 > 0)
		{
			return GoTo(position, direction, step - 1);
		}
		return position;
	}

	/// <summary>
	/// True for orthogonal neighbours. It is also true for diagonal ones that depend on column
	/// parity: from an odd column the other cell must be one row up, and from an even column one
	/// row down. Examples: (3,5)–(4,4) and (2,5)–(3,6) are linked.
	/// </summary>
	private bool CheckTwoPosLinked(Position position1, Position position2)
	{
		return System.Math.Abs(position2.x - position1.x) + System.Math.Abs(position2.y - position1.y) == 1 || (position1.x % 2 == 1 && position1.y - position2.y == 1 && System.Math.Abs(position2.x - position1.x) == 1) || (position1.x % 2 == 0 && position2.y - position1.y == 1 && System.Math.Abs(position2.x - position1.x) == 1);
	}

	public Transform GetBackTrans(Position pos)
	{
		return m_gridBackImage[pos.x, pos.y].trans;
	}

	/// <summary>
	/// Score is 50 × kQuality × (kCombo + kItem + 1). kQuality is looked up by match size minus 3,
	/// capped at MaxKQuanlity−3, so totalSameCount must be at least 3. kCombo is looked up by the
	/// current combo count, capped at MaxKCombo−1. Example: kQuality 2, kCombo 1 and kItem 0 give
	/// 200, passed through the pet manager. Nothing is added without a PetManager or a block at
	/// pos.
	/// </summary>
	public void AddCombo(int totalSameCount, Position pos, int kItem)
	{
		int kflag = 0;
		int kQuality;
		if (totalSameCount >= CapsConfig.Instance.MaxKQuanlity)
		{
			kQuality = CapsConfig.Instance.KQuanlityTable[CapsConfig.Instance.MaxKQuanlity - 3];
		}
		else
		{
			kQuality = CapsConfig.Instance.KQuanlityTable[totalSameCount - 3];
		}
		int kCombo;
		if (m_comboCount + 1 >= CapsConfig.Instance.MaxKCombo)
		{
			kCombo = CapsConfig.Instance.KComboTable[CapsConfig.Instance.MaxKCombo - 1];
		}
		else
		{
			kCombo = CapsConfig.Instance.KComboTable[m_comboCount];
		}
		if (PetManager.Singleton != null && m_blocks[pos.x, pos.y] != null)
		{
			m_scoreToShow[pos.x, pos.y] += PetManager.Singleton.AddPetScore(m_blocks[pos.x, pos.y].color, 50 * kQuality * (kCombo + kItem + kflag + 1));
		}
		m_comboCount++;
		// Combo sounds start on the second combo, at most one per 0.3 s. The second combo plays
		// "Combo1", and the name stops at "Combo8".
		if (m_comboCount > 1 && m_comboCount > m_comboSoundCount && Timer.GetGameTimeSinceStartUp() - m_comboSoundPlayTime > 0.3f)
		{
			m_comboSoundCount++;
			m_comboSoundPlayTime = Timer.GetGameTimeSinceStartUp();
			if (m_comboSoundCount > 8)
			{
				AudioController.Play("Combo8");
			}
			else
			{
				AudioController.Play("Combo" + m_comboSoundCount);
			}
		}
		// The first combo of a chain resets the sound counter and time, so each chain's sounds
		// restart from "Combo1".
		if (m_comboCount == 1)
		{
			m_comboSoundCount = 0;
			m_comboSoundPlayTime = 0f;
		}
	}

	/// <summary>
	/// Grid effects go under m_capsPool at the cell's pixel position, so they stay put if the block
	/// moves.
	/// </summary>
	public void AddGridParticleEffect(string effectName, string audioName, Position pos, float delay)
	{
		FlyEffectManager.Singleton.AddPartile(effectName, audioName, (int)GetXPos(pos.x), (int)GetYPos(pos.x, pos.y), m_capsPool.transform, delay);
	}

	public void AddGridParticleEffect(string effectName, string audioName, int x, int y, float delay)
	{
		FlyEffectManager.Singleton.AddPartile(effectName, audioName, (int)GetXPos(x), (int)GetYPos(x, y), m_capsPool.transform, delay);
	}

	/// <summary>
	/// The particle is parented under the block itself and follows it. Nothing is played for an
	/// empty cell.
	/// </summary>
	public void AddBlockParticleEffect(string effectName, string audioName, int x, int y, float delay)
	{
		if (m_blocks[x, y] != null)
		{
			FlyEffectManager.Singleton.AddPartile(effectName, audioName, x, y, m_blocks[x, y].m_blockTransform, delay);
		}
	}

	/// <summary>
	/// These block tween overloads index m_blocks directly and need a block at pos.
	/// </summary>
	public void AddBlockTweenerAnim(string imgName, string effectName, Position pos, float delay)
	{
		FlyEffectManager.Singleton.AddTweenerImgAnim(EffectSprite.GameElemSprite1, imgName, effectName, m_blocks[pos.x, pos.y].m_blockTransform, delay);
	}

	public void AddBlockTweenerAnim(string effectName, Position pos, Action callback = null)
	{
		FlyEffectManager.Singleton.AddTweenerAnim(effectName, m_blocks[pos.x, pos.y].m_blockTransform, callback);
	}

	public Transform AddBlockTweenerAnim(AnimParameter pars, Position pos)
	{
		return FlyEffectManager.Singleton.AddTweenerAnim(pars, m_blocks[pos.x, pos.y].m_blockTransform);
	}

	/// <summary>
	/// Flies an image between two cells' background transforms in head-UI screen coordinates. The
	/// float from AddFlyEffect is returned to the caller.
	/// </summary>
	public float AddFlyTweenerAnim(string imgName, string effectName, Position from, Position to, Action callback = null)
	{
		Vector2 fromScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[from.x, from.y].trans, m_gameHeadUI.CurCamera);
		Vector2 toScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[to.x, to.y].trans, m_gameHeadUI.CurCamera);
		return FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite1, imgName, effectName, fromScreenPos, toScreenPos, 0f, 0f, callback);
	}

	/// <summary>
	/// Overwrites posFrom and posTo in pars with the two cells' screen positions before starting
	/// the fly.
	/// </summary>
	public float AddFlyTweenerAnim(AnimParameter pars, Position from, Position to)
	{
		Vector2 fromScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[from.x, from.y].trans, m_gameHeadUI.CurCamera);
		Vector2 toScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[to.x, to.y].trans, m_gameHeadUI.CurCamera);
		pars.posFrom = fromScreenPos;
		pars.posTo = toScreenPos;
		return FlyEffectManager.Singleton.AddFlyEffect(pars);
	}
}
