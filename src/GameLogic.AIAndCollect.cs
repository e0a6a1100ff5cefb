/*
 * Runs the board's per-frame update and the moves that follow a player's swap, and credits
 * collected items to the stage goals with flying effects. It also holds two AI helpers that replay
 * the board on a separate copy, m_aiBlockArea, so that the live area m_blockArea is not touched.
 * AICheckFUUU searches for a swap that would meet every collect goal, and AICalc tries random
 * seeds and keeps a favourable one. The live board (Update) and each simulation step the same
 * processing calls in the same order. Collect progress is the sum of
 * PlayingStageData.CollectCount, compared against the targets in
 * GlobalVars.CurStageData.CollectCount.
 */
using System;
using UnityEngine;

public partial class GameLogic
{
	public void PlayDropSound()
	{
		// Throttles the sound to once per 0.2 s of Timer time. For example, calls at 1.00 and 1.15
		// play once, and a call at 1.25 plays again. The timestamp moves even when SFX is off.
		if (Timer.s_currentTime > m_lastPlayDropSoundTime + 0.2f)
		{
			m_lastPlayDropSoundTime = Timer.s_currentTime;
			if (GlobalVars.UseSFX)
			{
				AudioController.Play("Drop");
			}
		}
	}

	public void PlayNutDropSound()
	{
		// Same throttle as PlayDropSound but with a 1 s window, so a burst of nut drops gives one
		// sound.
		if (Timer.s_currentTime > m_lastPlayDropNutSoundTime + 1.0f)
		{
			m_lastPlayDropNutSoundTime = Timer.s_currentTime;
			if (GlobalVars.UseSFX)
			{
				AudioController.Play("DiamonDrop");
			}
		}
	}

	/// <summary>
	/// Scans every cell in the block range and tries swapping it with each neighbour. The first
	/// swap that AICheckFUUU(pos1, pos) reports as meeting all goals is applied and the method
	/// returns. Cells that are empty or not selectable are skipped, as are cells whose color value
	/// is above 7. Neighbour pairs are skipped when a rope lies between them.
	/// </summary>
	public void AICheckFUUU()
	{
		for (int i = BlockXStart; i <= BlockXEnd; ++i)
		{
			for (int j = BlockYStart; j <= BlockYEnd; ++j)
			{
				if (m_blocks[i, j] == null || (!m_blocks[i, j].SelectAble()) || (int)m_blocks[i, j].color > 7)
					continue;

				Position pos = new Position(i, j);
				for (TDirection d = TDirection.EDir_Up; d < TDirection.EDir_End; ++d)
				{
					Position pos1 = GoTo(pos, d, 1);
					if (m_blockArea.CheckPosAvailable(pos1) && m_blocks[pos1.x, pos1.y] != null && m_blocks[pos1.x, pos1.y].SelectAble()
						&& (!m_blockArea.HasRopes(pos.x, pos.y, d)))
					{						
						TSpecialBlock special1 = m_blocks[pos1.x, pos1.y].special;
						TSpecialBlock special2 = m_blocks[pos.x, pos.y].special;

						GameArea.SpecialCounter counter1 = m_blockArea.GetSpecialCounter(special1);
						GameArea.SpecialCounter counter2 = m_blockArea.GetSpecialCounter(special2);

						// Both blocks' special types must allow exchange and carry a color.
						// Otherwise the pair cannot be a legal swap and no simulation is run.
						if (counter1.config.exchange && counter2.config.exchange 
							&& counter1.config.hasColor && counter2.config.hasColor)
						{
							bool bLineBomb1 = GameUitil.IsBomb(special1);
							bool bLineBomb2 = GameUitil.IsBomb(special2);
							// True when exactly one of the two blocks is a bomb. Combined with a
							// Rainbow neighbour, this is a special combo that is worth simulating
							// even if the colors match.
							bool bIsXOR = (bLineBomb1 || bLineBomb2) && !(bLineBomb1 && bLineBomb2);

							if (bIsXOR && special1 == TSpecialBlock.Rainbow)
							{
								if (AICheckFUUU(pos1, pos))
								{
									// Only this branch and the one at 72 leave the found pair
									// exchanged on the live area when they return.
									m_blockArea.ExchangeBlock(pos1, pos);
									return;
								}
							}
							else if (bLineBomb1 && bLineBomb2)
							{
								if (AICheckFUUU(pos1, pos))
								{
									m_blockArea.ExchangeBlock(pos1, pos);
									return;
								}
							}

							//Test if two block is same color
							TBlockColor color1 = m_blockArea.GetBlockColor(pos);
							TBlockColor color2 = m_blockArea.GetBlockColor(pos1);

							// Same-colored neighbours cannot form a new line by swapping, so only
							// differing colors get a trial swap.
							if (color1 != color2)
							{
								// Trial swap on the live area so that CheckEatLine can test for a
								// line. Calling ExchangeBlock again with the same pair, as at 104,
								// undoes it.
								m_blockArea.ExchangeBlock(pos1, pos);
								Position eatLinePos;
								TSpecialBlock specialBlock;
								int c, d2, s1;

								// A line at either cell makes the swap legal, so only then is the
								// costly full simulation run. The out values are not used here.
								if (m_blockArea.CheckEatLine(pos1, m_blockArea.allEatBlockPos, out specialBlock, out eatLinePos, out c, out d2, out s1))
								{
									if (AICheckFUUU(pos1, pos))
									{
										// This second exchange undoes the trial swap from 83, so a
										// hit on this path returns with the board as it was.
										m_blockArea.ExchangeBlock(pos1, pos);
										return;
									}
								}
								else if (m_blockArea.CheckEatLine(pos, m_blockArea.allEatBlockPos, out specialBlock, out eatLinePos, out c, out d2, out s1))
								{
									if (AICheckFUUU(pos1, pos))
									{
										m_blockArea.ExchangeBlock(pos1, pos);
										return;
									}
								}
								m_blockArea.ExchangeBlock(pos1, pos);
							}
						}
					}
				}
			}
		}
	}	

	/// <summary>
	/// Simulates the swap from curPos to targetPos on a fresh copy of the live area until all drops
	/// settle. It returns true only if, for every goal slot with a positive target, the collected
	/// count plus AICollectCount reaches that target. Example: target 20, collected 15,
	/// AI-collected 4 gives 20 &gt; 19, so it returns false.
	/// </summary>
	public bool AICheckFUUU(Position curPos, Position targetPos)
	{
		for (int i = 0; i < 4; ++i)
			AICollectCount[i] = 0;

		// The copy must be taken after AICollectCount is cleared and before the exchange, so that
		// each trial starts from the live state.
		m_aiBlockArea.AICopyArea(m_blockArea);
		// suppose the exchange will succeed
		m_aiBlockArea.ProcessExchange(curPos, targetPos);		

		float startTime = Timer.GetGameTimeSinceStartUp();
		float curTime = startTime;
		bool bSuccess = true;
		// Advances simulated time in fixed 0.03 s steps instead of real frames. The steps are the
		// same as Update's minus drawing. After 10 simulated seconds, about 334 steps, the run
		// counts as failed.
		while (m_aiBlockArea.Dropping)
		{
			m_aiBlockArea.CurTime = curTime;
			m_aiBlockArea.ProcessDelayProcessGrid();
			m_aiBlockArea.ProcessEatUpdate();
			m_aiBlockArea.ProcessDropDownMove();
			m_aiBlockArea.ProcessDropDown();
			m_aiBlockArea.ProcessPortalMoveEnd();

			curTime = curTime + 0.03f;
			if (curTime > startTime + 10)
			{
				bSuccess = false;
				UnityEngine.Debug.LogError("AI time out");
				break;
			}
		}


		if (bSuccess)
		{
			for (int i = 0; i < 4; ++i)
			{
				if (GlobalVars.CurStageData.CollectCount[i] > 0)
				{
					if (GlobalVars.CurStageData.CollectCount[i] > PlayingStageData.CollectCount[i] + AICollectCount[i])
						return false;
				}
			}
			UnityEngine.Debug.Log("Get FUUU in " + curPos.x + "," + curPos.y + "  " + targetPos.x + "," + targetPos.y);
			return true;								
		}

		return false;
	}

	/// <summary>
	/// Replays the current live state on the AI copy without any exchange, then stores CalcAICode's
	/// result in AIResultCode. Called from ProcessMoveBlock after a successful exchange when
	/// OpenAITest is on. Ticker 99 times the run.
	/// </summary>
	public void AITest()
	{
		UnityEngine.Debug.Log("AI Trying");
		Timer.StartTicker(99);
		m_aiBlockArea.AICopyArea(m_blockArea);
		AIResultCode = 0;

		int time = Environment.TickCount;
		bool bSuccess = true;
		float startTime = Timer.GetGameTimeSinceStartUp();
		float curTime = startTime;
		while (m_aiBlockArea.Dropping)
		{
			m_aiBlockArea.CurTime = curTime;
			m_aiBlockArea.ProcessDelayProcessGrid();
			m_aiBlockArea.ProcessEatUpdate();
			m_aiBlockArea.ProcessDropDownMove();
			m_aiBlockArea.ProcessDropDown();
			m_aiBlockArea.ProcessPortalMoveEnd();

			curTime = curTime + 0.03f;
			if (curTime > startTime + 10)
			{
				bSuccess = false;
				UnityEngine.Debug.LogError("AI time out");
				break;
			}
		}

		// AIResultCode was set to 0 at 166, so this computes the code unless it changed during the
		// loop. On success with OpenAITest, 196 recomputes it.
		if (AIResultCode == 0)
			AIResultCode = m_aiBlockArea.CalcAICode();
		if (bSuccess)
		{
			Timer.LogTick(99, "AI work");
			if (GameEnviroment.Instance.OpenAITest)
				AIResultCode = m_aiBlockArea.CalcAICode();
		}
	}

	/// <summary>
	/// Only active with OpenAITest. Tries up to 100 seeds, starting from the live area's current
	/// seed, each on a fresh copy, and scores each settled board. A score above 999 wins at once.
	/// Otherwise the highest score is kept. The search stops after 200 ms of wall-clock time. The
	/// live seed changes only if the best score exceeds 100. Example: scores 50, 120 and 80 give
	/// bestSeed = base + 1.
	/// </summary>
	public void AICalc()
	{
		if (!GameEnviroment.Instance.OpenAITest)
			return;

		UnityEngine.Debug.Log("AI Trying");
		AIResultCode = 0;
		int maxScore = 0;
		int bestSeed = m_blockArea.m_gameSeed.GetSeed();
		// Despite its name, baseTime is the current seed value. Candidate seeds are baseTime + i.
		int baseTime = m_blockArea.m_gameSeed.GetSeed();
		bool bSuccess = true;

		int startTime = Environment.TickCount;
		for (int i = 0; i < 100; ++i)
		{
			bSuccess = true;
			m_aiBlockArea.AICopyArea(m_blockArea);
			m_aiBlockArea.SetSeed(baseTime + i);
			float startTime1 = Timer.GetGameTimeSinceStartUp();
			float curTime = startTime1;
			while (m_aiBlockArea.Dropping)
			{
				m_aiBlockArea.CurTime = curTime;
				m_aiBlockArea.ProcessDelayProcessGrid();
				m_aiBlockArea.ProcessEatUpdate();
				m_aiBlockArea.ProcessDropDownMove();
				m_aiBlockArea.ProcessDropDown();
				m_aiBlockArea.ProcessPortalMoveEnd();

				curTime = curTime + 0.03f;
				if (curTime > startTime1 + 10)
				{
					UnityEngine.Debug.LogError("AI time out");
					bSuccess = false;
					break;
				}
			}
			
			if (bSuccess)
			{
				int curScore = m_aiBlockArea.EstimateAIScore();
				if (curScore > 999)
				{
					maxScore = curScore;
					bestSeed = baseTime + i;
					break;
				}
				else if (curScore > maxScore)
				{
					bestSeed = baseTime + i;
					maxScore = curScore;
				}
			}

			// A wall-clock budget, separate from the simulated 10 s per-trial cap, bounds the
			// whole search.
			if (Environment.TickCount - startTime > 200)
			{
				UnityEngine.Debug.Log("AI Timeout");
				break;
			}
		}

		if (maxScore > 100)
		{
			UnityEngine.Debug.Log("AI works!!!!");
			m_blockArea.SetSeed(bestSeed);
		}
	}

	/// <summary>
	/// Per-frame driver for the live board, skipped entirely while m_bAvailable is false. Drawing
	/// sits between ProcessDropDownMove and ProcessDropDown, so each frame renders the moved
	/// positions before drops are finalized.
	/// </summary>
	public void Update()
	{
		if (!m_bAvailable)
			return;

		ProcessMoveBlock();

		m_blockArea.CurTime = Timer.GetGameTimeSinceStartUp();

		m_blockArea.ProcessDelayProcessGrid();
		m_blockArea.ProcessEatUpdate();
		m_blockArea.ProcessDropDownMove();
		DrawGraphics();
		m_blockArea.ProcessDropDown();
		m_blockArea.ProcessPortalMoveEnd();

		// While in FTUE with a positive game speed, pushes m_gameStartTime forward by each frame's
		// length in whole milliseconds. For example, a 0.0167 s frame adds 16.
		if (CapsConfig.Instance.GameSpeed > 0.0f && m_gameFlow == TGameFlow.EGameState_FTUE)
			m_gameStartTime = m_gameStartTime + (long)(UnityEngine.Time.deltaTime * 1000f);
	}

	public void ShowHelpAnim()
	{
		// The guard checks that slot 1 (not slot 0) still holds a block. Each slot is then
		// rechecked before its Help animation plays. m_dropDownStartTime is reset to 0 on each
		// animated block.
		if (m_saveHelpBlocksCount > 0 && m_blocks[m_saveHelpBlocks[1].x, m_saveHelpBlocks[1].y] != null)
		{
			for (int i = 0; i < m_saveHelpBlocksCount; ++i)
			{
				if (m_saveHelpBlocks[i].IsAvailable() && m_blocks[m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y] != null)
				{
					m_blocks[m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y].EnableAndPlayAnim("Help");
					m_blocks[m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y].m_dropDownStartTime = 0.0f;
				}
			}
		}
	}

	/// <summary>
	/// Reverts a swap that made no line. The pair is animated back over MoveTime, and m_changeBack
	/// tells ProcessMoveBlock that the finished animation is a failed move.
	/// </summary>
	public void ChangeBackSelected(Position p0, Position p1)
	{
		if (GlobalVars.UseSFX)
		{
			AudioController.Play("MoveFailed");
		}
		timerMoveBlock.Play();
		ProcessMoveBlock(p0, p1, CapsConfig.Instance.MoveTime);
		m_changeBack = true;
	}

	/// <summary>
	/// Bookkeeping after a successful exchange. Time bombs tick only if any exist. Think time
	/// accumulates the time since the last drop ended. Resetting wrongMoveCount here means
	/// ProcessMoveBlock only penalises consecutive failed swaps. The step display is refreshed on
	/// whichever head UI matches the mode.
	/// </summary>
	public void OnExchanged()
	{
		if (m_blockArea.GetSpecialCounter(TSpecialBlock.TimeBomb).currentCount > 0)
			ProcessTimeBombCountDown();
		RuntimeStatistics.thinkTime += Timer.GetGameTimeSinceStartUp() - RuntimeStatistics.dropEndTime;
		RuntimeStatistics.wrongMoveCount = 0;
		LocalUser.Current.GameStatistics.TotalMoveSteps = LocalUser.Current.GameStatistics.TotalMoveSteps + 1;

		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
			m_gameChallengeHeadUI.OnChangeStep(PlayingStageData.StepLimit);
		else
			m_gameHeadUI.OnChangeStep(PlayingStageData.StepLimit);
		ClearSelected();
		ProcessTempBlocks();
	}

	/// <summary>
	/// Sends a flying collect effect from cell (x, y) to the pet's collect icon for that block's
	/// color. When it lands, one point of pet power is credited. The source is grid layer1, then
	/// layer2, then the block itself, whichever exists first.
	/// </summary>
	void AddPetCollect(int x, int y, Position eatPos)
	{
		TBlockColor collectColor = m_blocks[x, y].color;
		Vector2 srcPos = Vector2.zero;
		if (m_gridBackImage[x, y].layer1 != null)
			srcPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[x, y].layer1.transform, m_gameChallengeHeadUI.CurCamera);
		else if (m_gridBackImage[x, y].layer2 != null)
			srcPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[x, y].layer2.transform, m_gameChallengeHeadUI.CurCamera);
		else if (m_blocks[x, y] != null)
			srcPos = UIToolkits.GetUIObjectScreenPos(m_blocks[x, y].m_blockTransform, m_gameHeadUI.CurCamera);

		Vector2 destPos = Vector2.zero;
		destPos = UIToolkits.GetUIObjectScreenPos(m_gameChallengeHeadUI.GetPetCollectImgTrans(collectColor), m_gameChallengeHeadUI.CurCamera);

		FlyAttractor pFlyAttractor = new FlyAttractor();
		pFlyAttractor.attractor = destPos;
		pFlyAttractor.attractorAcc = 200f;
		pFlyAttractor.gravity = 0;
		pFlyAttractor.startTime = Time.realtimeSinceStartup;
		pFlyAttractor.startAttractWaitTime = 0.8f;

		// Blocks removed by a line get staggered trajectories based on their offset from eatPos.
		// Example: dx = 2, dy = -1 gives an acceleration of 130, a wait of 0.8 + 0.24 + 0.15 =
		// 1.19 s and a start speed of (10, 20).
		if (m_blocks[x, y] != null && m_blocks[x, y].eatLinePos.IsAvailable())
		{
			int dx = x - eatPos.x;
			int dy = y - eatPos.y;

			pFlyAttractor.attractorAcc = 150f + dy * 20;
			pFlyAttractor.startAttractWaitTime += dx * 0.12f - dy * 0.15f;

			pFlyAttractor.startSpeed = new Vector2(dx * 5, 20f);
		}
		else
		{
			pFlyAttractor.startSpeed = new Vector2(0, 20.0f);
		}
		// collectColor is captured at 332, so the callback credits the color the block had when
		// eaten, even if the cell changes before the effect lands.
		FlyEffectManager.Singleton.AddFlyEffectWithAttractor(pFlyAttractor, "CollectColor" + ((int)m_blocks[x, y].color),
			 srcPos, () =>
			 {
				 PetManager.Singleton.CollectPowerInGame(collectColor, 1);
				 m_gameChallengeHeadUI.FlyItemAnim(collectColor);
				 m_gameChallengeHeadUI.RefreshPetCollectPorgress(collectColor);
				 m_gameChallengeHeadUI.PlayPetPowerCollectAnim(collectColor);
			 });
	}

	/// <summary>
	/// Credits one item to goal slot collectIndex and flies its sprite from the cell to the goal
	/// icon. Nothing happens once the slot has reached its target. The logical count rises at once,
	/// but the displayed count (m_collectCountToShow) rises only when the effect lands, so the
	/// display can lag behind.
	/// </summary>
	public void AddCollect(int x, int y, int collectIndex, string spriteName, Position eatPos, string bindParticleStr = null, string destParticle = null)
	{
		if (PlayingStageData.CollectCount[collectIndex] >= GlobalVars.CurStageData.CollectCount[collectIndex])
			return;
		Vector2 srcPos = new Vector2(0, 0);
		Vector2 destPos = Vector2.zero;
		srcPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[x, y].trans.transform, m_gameHeadUI.CurCamera);
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
			destPos = UIToolkits.GetUIObjectScreenPos(m_gameChallengeHeadUI.m_collectSprite[collectIndex].transform, m_gameHeadUI.CurCamera);
		else
			destPos = UIToolkits.GetUIObjectScreenPos(m_gameHeadUI.m_collectSprite[collectIndex].transform, m_gameHeadUI.CurCamera);
		PlayingStageData.CollectCount[collectIndex] = PlayingStageData.CollectCount[collectIndex] + 1;
		TBlockColor collectColor = GlobalVars.CurStageData.CollectColors[collectIndex];
		// Nut goals always use the fixed CollectFruit effect, whatever the skin.
		if (collectColor == TBlockColor.Nut1 || collectColor == TBlockColor.Nut2)
		{
			FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite, spriteName, "CollectFruit", srcPos, destPos, 0, 0,
			() =>
			{
				if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
				{
					m_gameChallengeHeadUI.m_collectCountToShow[collectIndex]++;
					m_gameChallengeHeadUI.RefreshTarget();
					m_gameChallengeHeadUI.PlayCollectAnim(collectIndex);
					m_gameChallengeHeadUI.AddBottleImpact(10f);
				}
				else
				{
					m_gameHeadUI.m_collectCountToShow[collectIndex]++;
					m_gameHeadUI.RefreshTarget();
					m_gameHeadUI.PlayCollectAnim(collectIndex);
					m_gameHeadUI.AddBottleImpact();
				}

			});
		}
		else
		{
			string flyParticle = string.Empty;
			// Chooses a fly particle by skin. Skins not listed keep the empty string and take the
			// attractor path at 494 instead.
			if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania || GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
			{
				flyParticle = "JewelFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.CandyMania)
			{
				flyParticle = "CandyManialFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
			{
				flyParticle = "JamFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
			{
				flyParticle = "FishFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.CookieBlast)
			{
				flyParticle = "FishFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
			{
				flyParticle = "FishFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
			{
				flyParticle = "JewelFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.FruitBlast)
			{
				flyParticle = "JewelFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.JewelCrush)
			{
				flyParticle = "JamFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
			{
				flyParticle = "JamFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
			{
				flyParticle = "JamFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch)
			{
				flyParticle = "JamFly";
			}
			else if (GameEnviroment.Instance.CurSkin == SkinName.JewelTemple)
			{
				flyParticle = "JamFly";
			}

			EffectSprite spriteType = EffectSprite.GameElemSprite;
			// Sprite names containing "Line" are looked up in the second element atlas.
			if (spriteName.Contains("Line"))
				spriteType = EffectSprite.GameElemSprite1;
			if (!string.IsNullOrEmpty(flyParticle))
			{
				FlyEffectManager.Singleton.AddFlyEffect(spriteType, spriteName, flyParticle, srcPos, destPos, 0, 0,
				() =>
				{
					if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
					{
						m_gameChallengeHeadUI.m_collectCountToShow[collectIndex]++;
						m_gameChallengeHeadUI.RefreshTarget();
						m_gameChallengeHeadUI.PlayCollectAnim(collectIndex);
						m_gameChallengeHeadUI.AddBottleImpact(10f);
					}
					else
					{
						m_gameHeadUI.m_collectCountToShow[collectIndex]++;
						m_gameHeadUI.RefreshTarget();
						m_gameHeadUI.PlayCollectAnim(collectIndex);
						m_gameHeadUI.AddBottleImpact();
					}
					// The landing particle is always placed on m_gameHeadUI's collect sprite, in
					// both modes. bindParticleStr is not used on this path.
					if (destParticle != null)
						FlyEffectManager.Singleton.AddPartile(destParticle, null, 0, 0, m_gameHeadUI.m_collectSprite[collectIndex].transform, 0, 1);
				});
			}
			else
			{
				FlyAttractor pFlyAttractor = new FlyAttractor();
				pFlyAttractor.attractor = destPos;
				pFlyAttractor.attractorAcc = 400f;
				pFlyAttractor.gravity = 100f;
				pFlyAttractor.startTime = Time.realtimeSinceStartup;
				pFlyAttractor.startAttractWaitTime = 0.4f;

				// Offsets for blocks eaten by a line, from eatPos. Example: dx = 1, dy = 2 gives
				// an acceleration of 290, a wait of 0.4 + 0.12 - 0.3 = 0.22 s and a start speed of
				// (-35, 40).
				if (m_blocks[x, y] != null && m_blocks[x, y].eatLinePos.IsAvailable())
				{
					int dx = x - eatPos.x;
					int dy = y - eatPos.y;

					pFlyAttractor.attractorAcc = 250f + dy * 20;
					pFlyAttractor.startAttractWaitTime += dx * 0.12f - dy * 0.15f;

					pFlyAttractor.startSpeed = new Vector2(-40 + dx * 5, 40f);
				}
				else
				{
					pFlyAttractor.startSpeed = new Vector2(-40.0f, 40.0f);
				}

				FlyEffectManager.Singleton.AddFlyEffectWithAttractor(pFlyAttractor, spriteName,
					srcPos, () =>
					{
						if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
						{
							m_gameChallengeHeadUI.m_collectCountToShow[collectIndex]++;
							m_gameChallengeHeadUI.RefreshTarget();
							m_gameChallengeHeadUI.PlayCollectAnim(collectIndex);
							m_gameChallengeHeadUI.AddBottleImpact(10f);
						}
						else
						{
							m_gameHeadUI.m_collectCountToShow[collectIndex]++;
							m_gameHeadUI.RefreshTarget();
							m_gameHeadUI.PlayCollectAnim(collectIndex);
							m_gameHeadUI.AddBottleImpact();
						}

						if (destParticle != null)
							FlyEffectManager.Singleton.AddPartile(destParticle, null, 0, 0, m_gameHeadUI.m_collectSprite[collectIndex].transform, 0, 1);
					});

				// The optional trail particle reuses the same attractor settings, so it follows
				// the sprite's path.
				if (bindParticleStr != null)
				{
					FlyEffectManager.Singleton.AddFlyPartileWithAttractor(pFlyAttractor, bindParticleStr, srcPos, null);
				}
			}
		}
	}

	/// <summary>
	/// Advances the swap animation while timerMoveBlock runs, with the exchange hand following the
	/// moving block. Once elapsed time passes m_exchangeMoveTime, the timer is stopped and the swap
	/// is finalized. A reverted move is counted as a wrong move. A forward move is handed to
	/// ProcessExchange1. Before that point the remaining time is passed on, e.g. 0.3 s total minus
	/// 0.1 s elapsed leaves 0.2 s.
	/// </summary>
	void ProcessMoveBlock()
	{
		if (timerMoveBlock.GetState() == Timer.StateType.EPROCESS)
		{
			if (m_exchangeItemHand.gameObject.activeSelf)
				m_exchangeItemHand.position = m_exchangingBlock.position;
			// The timer reports milliseconds, while the move times are in seconds.
			float time = timerMoveBlock.GetTime() * 0.001f;

			if (time > m_exchangeMoveTime)
			{
				timerMoveBlock.Stop();

				// The timer has already stopped, so an invalid or emptied selection ends the
				// animation without finalizing either path.
				if (!m_selectedPos[0].IsAvailable() || !m_selectedPos[1].IsAvailable() || m_blocks[m_selectedPos[0].x, m_selectedPos[0].y] == null
					|| m_blocks[m_selectedPos[1].x, m_selectedPos[1].y] == null)
					return;

				UnityEngine.Debug.Log("ProcessMoveBlock1");
				m_blocks[m_selectedPos[0].x, m_selectedPos[0].y].x_move = 0;
				m_blocks[m_selectedPos[0].x, m_selectedPos[0].y].y_move = 0;
				m_blocks[m_selectedPos[1].x, m_selectedPos[1].y].x_move = 0;
				m_blocks[m_selectedPos[1].x, m_selectedPos[1].y].y_move = 0;

				m_blocks[m_selectedPos[0].x, m_selectedPos[0].y].m_blockTransform.localScale = Vector3.one;
				m_blocks[m_selectedPos[1].x, m_selectedPos[1].y].m_blockTransform.localScale = Vector3.one;

				if (m_changeBack)
				{
					UnityEngine.Debug.Log("ProcessMoveBlock2");
					m_changeBack = false;
					RuntimeStatistics.wrongMoveCount = RuntimeStatistics.wrongMoveCount + 1;
					// Counted from the last successful exchange (OnExchanged resets it), so the
					// difficulty score changes from the second consecutive failed swap onward.
					if (RuntimeStatistics.wrongMoveCount >= 2)
						LocalUser.Current.ChangeHardScore(HardScores.WrongMove);
					RuntimeStatistics.wrongMoveTotalCount = RuntimeStatistics.wrongMoveTotalCount + 1;
					if (m_blockArea.GetSpecialCounter(TSpecialBlock.Bee).currentCount > 0)
					{
						if (m_blocks[m_selectedPos[0].x, m_selectedPos[0].y].special == TSpecialBlock.Bee)
							m_blocks[m_selectedPos[0].x, m_selectedPos[0].y].EmitAttachedParticle();
						if (m_blocks[m_selectedPos[1].x, m_selectedPos[1].y].special == TSpecialBlock.Bee)
							m_blocks[m_selectedPos[1].x, m_selectedPos[1].y].EmitAttachedParticle();
					}
					ClearSelected();
				}
				else
				{
					UnityEngine.Debug.Log("ProcessMoveBlock3");
					if (m_blockArea.ProcessExchange1(m_selectedPos[0], m_selectedPos[1]))
					{
						if (GameEnviroment.Instance.OpenAITest)
						{
							UnityEngine.Debug.Log("ProcessMoveBlock4");
							AITest();
						}
					}
					UnityEngine.Debug.Log("ProcessMoveBlock5");
					// Runs whether or not the exchange succeeded.
					m_blockArea.UpdateSwapLock();
				}
			}
			else
			{
				UnityEngine.Debug.Log("ProcessMoveBlock6");
				ProcessMoveBlock(m_selectedPos[0], m_selectedPos[1], m_exchangeMoveTime - time);
			}
		}
	}

	/// <summary>
	/// Returns the first of the 4 goal slots whose color matches, or -1 if none does.
	/// </summary>
	public int FindColorCollectIndex(TBlockColor color)
	{
		for (int i = 0; i < 4; ++i)
			if (PlayingStageData.CollectColors[i] == color) return i;
		return -1;
	}

	/// <summary>
	/// Like FindColorCollectIndex, but also skips slots that have already met their target.
	/// </summary>
	public int FindUnFinishedColorCollectIndex(TBlockColor color)
	{
		for (int i = 0; i < 4; ++i)
			if (PlayingStageData.CollectColors[i] == color && PlayingStageData.CollectCount[i] < GlobalVars.CurStageData.CollectCount[i])
				return i;
		return -1;
	}

	/// <summary>
	/// Handles one jelly layer being hit at pos. It counts the hit, plays an effect, adds
	/// CapsConfig.EatJelly to that cell's score display and refreshes the grid sprites. It also
	/// credits a goal, looking up the slot as Jelly, then Syrup, then Bee.
	/// </summary>
	public void HitJelly(Position pos)
	{
		++m_eatIceCount;

		// Bee-count stages and stages with a Syrup goal use the milk effect. All others use the
		// jelly effect.
		if (PlayingStageData.MinBeeCount > 0 || Array.Exists(PlayingStageData.CollectColors, color => color == TBlockColor.Syrup))
		{
			FlyEffectManager.Singleton.AddPartile("MilkEatEffect", "EatHex", (int)GetXPos(pos.x), (int)GetYPos(pos.x, pos.y), m_capsPool.transform, 0, 1);
		}
		else
		{
			FlyEffectManager.Singleton.AddPartile("JellyEffect", "Jelly", (int)GetXPos(pos.x), (int)GetYPos(pos.x, pos.y), m_capsPool.transform, 0, 1);
		}
		m_scoreToShow[pos.x, pos.y] = m_scoreToShow[pos.x, pos.y] + CapsConfig.EatJelly;

		int collectIndex = FindColorCollectIndex(TBlockColor.Jelly);
		if (collectIndex == -1)
			collectIndex = FindColorCollectIndex(TBlockColor.Syrup);
		if (collectIndex == -1)
			collectIndex = FindColorCollectIndex(TBlockColor.Bee);
		if (collectIndex > -1)
		{
			if (m_blocks[pos.x, pos.y] != null)
			{
				// The sprite and particles follow the same order as the effect choice: MinBeeCount
				// first, then a Syrup goal, then a Bee goal, else jelly. Both branches of the
				// block check behave the same.
				if (PlayingStageData.MinBeeCount > 0)
				{
					AddCollect(pos.x, pos.y, collectIndex, "milkBlock_Icon", pos, "MilkDropEffect", "MilkSplashEffect");
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Bee, 1);
				}
				else if (Array.Exists(PlayingStageData.CollectColors, color => color == TBlockColor.Syrup))
				{
					AddCollect(pos.x, pos.y, collectIndex, "Syrup1", pos);
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Syrup, 1);
				}
				else if (Array.Exists(PlayingStageData.CollectColors, color => color == TBlockColor.Bee))
				{
					AddCollect(pos.x, pos.y, collectIndex, "milkBlock_Icon", pos);
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Bee, 1);
				}
				else
				{
					AddCollect(pos.x, pos.y, collectIndex, "IceBlock_Icon", pos, "JellyDropEffect", "JellySplashEffect");
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Jelly, 1);
				}
			}
			else
			{
				if (PlayingStageData.MinBeeCount > 0)
				{
					AddCollect(pos.x, pos.y, collectIndex, "milkBlock_Icon", pos, "MilkDropEffect", "MilkSplashEffect");
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Bee, 1);
				}
				else if (Array.Exists(PlayingStageData.CollectColors, color => color == TBlockColor.Syrup))
				{
					AddCollect(pos.x, pos.y, collectIndex, "Syrup1", pos);
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Syrup, 1);
				}
				else if (Array.Exists(PlayingStageData.CollectColors, color => color == TBlockColor.Bee))
				{
					AddCollect(pos.x, pos.y, collectIndex, "milkBlock_Icon", pos);
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Bee, 1);
				}
				else
				{
					AddCollect(pos.x, pos.y, collectIndex, "IceBlock_Icon", pos, "JellyDropEffect", "JellySplashEffect");
					ArchivementManager.Instance.AddEatBlock(TBlockColor.Jelly, 1);
				}
			}
		}

		ProcessGridSprites(pos.x, pos.y, true);
	}

	/// <summary>
	/// Ignored once the game has ended. In challenge mode, blocks whose color the pet still needs
	/// fly to the pet icon, staggered from the block's eatLinePos.
	/// </summary>
	public void OnBlockEated(GameBlock block, int x, int y)
	{
		if (GetGameFlow() == TGameFlow.EGameState_End)
			return;

		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
		{
			if (PetManager.Singleton.NeedCollectPower(block.color))
			{
				AddPetCollect(x, y, block.eatLinePos);
			}
		}
	}

	/// <summary>
	/// Clears m_timeBombIsBombed and adds step to every time bomb's countdown, redrawing each one
	/// so the new number shows.
	/// </summary>
	public void AddTimeBombCountDownStep(int step)
	{
		m_blockArea.m_timeBombIsBombed = false;
		for (int i = BlockXStart; i <= BlockXEnd; ++i)
		{
			for (int j = BlockYStart; j <= BlockYEnd; ++j)
			{
				if (m_blocks[i, j] != null && m_blocks[i, j].special == TSpecialBlock.TimeBomb)
				{
					m_blocks[i, j].TimeBombCountDown += step;
					m_blocks[i, j].RefreshBlockSprite();
				}
			}
		}
	}

	/// <summary>
	/// Counts what is left on the board for a goal color. Block colors and bomb-type specials are
	/// counted first, and that count is returned if it is non-zero. Otherwise grid layers are
	/// counted from the stage flags.
	/// </summary>
	public int GetBlockTypeCount(TBlockColor color)
	{
		int count = 0;
		for (int i = BlockXStart; i <= BlockXEnd; ++i)
		{
			for (int j = BlockYStart; j <= BlockYEnd; ++j)
			{
				if (m_blocks[i, j] != null)
				{
					TBlockColor c = m_blocks[i, j].color;
					TSpecialBlock s = m_blocks[i, j].special;

					// Rainbow blocks are excluded from plain color matches, so a rainbow only
					// counts toward ColorBomb.
					if (m_blocks[i, j].color == color && s != TSpecialBlock.Rainbow)
					{
						count++;
					}
					else
					{
						if (color == TBlockColor.LineBomb && (s == TSpecialBlock.EatLineDir0
								|| s == TSpecialBlock.EatLineDir1))
						{
							count++;
						}
						else if (color == TBlockColor.Bomb && s == TSpecialBlock.Bomb)
						{
							count++;
						}
						else if (color == TBlockColor.XBomb && s == TSpecialBlock.XBomb)
						{
							count++;
						}
						else if (color == TBlockColor.ColorBomb && s == TSpecialBlock.Rainbow)
						{
							count ++;
						}
						else if(color == TBlockColor.WenXiang && s == TSpecialBlock.WenXiang)
						{
							count ++;
						}
						else if(color == TBlockColor.Virus && s == TSpecialBlock.Virus)
						{
							count ++;
						}
						else if(color == TBlockColor.FissionVirus && s == TSpecialBlock.FissionVirus)
						{
							count ++;
						}
						else if(color == TBlockColor.SuperVirus && s == TSpecialBlock.SuperVirus)
						{
							count ++;
						}
						else if(color == TBlockColor.TimeBomb && s == TSpecialBlock.TimeBomb)
						{
							count ++;
						}
					}
				}
			}
		}

		if (count > 0)
			return count;

		// The second pass covers the full grid from 0, not just the block range. Layered cells are
		// weighted by depth. For example, one JellyDouble cell and one Stone3 cell count 2 and 3.
		// BigGrid1, BigGrid2 and BigGrid3 all count BigBlock cells.
		for (int i = 0; i < BlockCountX; ++i)
		{
			for (int j = 0; j < BlockCountY; ++j)
			{
				if (color == TBlockColor.Jelly)
				{
					if (PlayingStageData.CheckFlag(i, j, GridFlag.Jelly))
						++count;
					if (PlayingStageData.CheckFlag(i, j, GridFlag.JellyDouble))
						count += 2;
				}
				else if (color == TBlockColor.BigGrid1)
				{
					if (PlayingStageData.CheckFlag(i, j, GridFlag.BigBlock))
						++count;
				}
				else if (color == TBlockColor.BigGrid2)
				{
					if (PlayingStageData.CheckFlag(i, j, GridFlag.BigBlock))
						++count;
				}
				else if (color == TBlockColor.BigGrid3)
				{
					if (PlayingStageData.CheckFlag(i, j, GridFlag.BigBlock))
						++count;
				}
				else if (color == TBlockColor.Stone)
				{
					if (PlayingStageData.CheckFlag(i, j, GridFlag.Stone))
						++count;
					else if (PlayingStageData.CheckFlag(i, j, GridFlag.Stone2))
						count += 2;
					else if (PlayingStageData.CheckFlag(i, j, GridFlag.Stone3))
						count += 3;
					else if (PlayingStageData.CheckFlag(i, j, GridFlag.Stone4))
						count += 4;
					else if (PlayingStageData.CheckFlag(i, j, GridFlag.Stone5))
						count += 5;
					else if (PlayingStageData.CheckFlag(i, j, GridFlag.Stone6))
						count += 6;
				}
				else if (color == TBlockColor.SelfGrowBlock && PlayingStageData.CheckFlag(i, j, GridFlag.Chocolate))
				{
					count++;
				}

			}
		}
		return count;
	}
}
