/*
 * Handles end-of-move and end-of-stage processing for the board held in m_blocks, which is scanned
 * from BlockXStart to BlockXEnd and BlockYStart to BlockYEnd. After blocks settle,
 * OnGameDropFinish updates the warning and combo UI and folds per-move counters into statistics.
 * It then either calls CheckStageFinish at once or sets m_blockArea.m_needCheckStageFinished to
 * defer it. CheckStageFinish decides a win from the collect targets, records statistics and starts
 * the celebration or end popups; otherwise it checks the step limit and routes to EndGameFailed.
 * Helpers cover time bombs, round doors, swap animation, random cell picking, touch-to-cell
 * mapping, big grids, portal removal and highlights.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



public partial class GameLogic
{
	//播放时间炸弹爆炸动画 2s
	public float PlayTimeBombBombedAnimation()
	{
		// Two seconds is returned whether or not a bomb was found, so callers always wait the same
		// time. Only the first time bomb found with a countdown of 0 gets the explosion, and it is
		// scheduled 0.5 s later.
		float duration = 2.0f;
		for (int i = BlockXStart; i <= BlockXEnd; i++) {
			for (int j = BlockYStart; j <= BlockYEnd; j++) {
				if (m_blocks [i, j] != null && m_blocks [i, j].special == TSpecialBlock.TimeBomb && m_blocks [i, j].TimeBombCountDown == 0) {
					//生成爆炸特效 大片
					Timer.AddDelayFunc (0.5f, () => {
						FlyEffectManager.Singleton.AddPartile ("TimeBombFinalExplode", 
							"BigBomb", (int)GetXPos (i), (int)GetYPos (i, j), 
							this.m_capsPool.transform, 0, 1);
						this.BombExplodeEffect(new Position(i,j),3,4,false);
					});
					// Returning here keeps i and j, which the delayed lambda captures, at this
					// cell's values. If the loops went on, the lambda would read shifted indices
					// when it fires.
					return duration;
				}
			}
		}
		return duration;
	}
	//处理时间炸弹转动表盘动画
	public void ProcessTimeBombCountDown()
	{
		// Each call lowers every live time bomb's countdown by one. Bombs inside a treasure box or
		// behind a closed round door are skipped. A countdown already at 0 fails the > 0 test, so
		// it never goes negative; 0 is the state PlayTimeBombBombedAnimation looks for.
		for (int i = BlockXStart; i <= BlockXEnd; i++) {
			for (int j = BlockYStart; j <= BlockYEnd; j++) {
				if (m_blocks [i, j] != null && m_blocks [i, j].special == TSpecialBlock.TimeBomb && m_blocks [i, j].TimeBombCountDown > 0) {
					if (PlayingStageData.CheckFlag (i, j, GridFlag.TreasureBox)) {
						continue;
					}
					if (PlayingStageData.CheckFlag (i, j, GridFlag.RoundDoor) && !m_blockArea.m_gridDatas [i, j].doorOpen) {
						continue;
					}
					FlyEffectManager.Singleton.AddTweenerAnim ("TimeBombCountDown", m_blocks [i, j].m_blockTransform, null);
					m_blocks [i, j].DisplayHp = true;
					m_blocks [i, j].TimeBombCountDown--;
					m_blocks [i, j].RefreshBlockSprite ();
				}
			}
		}
	}
	/// <summary>
	/// Runs only when a step was spent. Each door counts steps in doorRound and flips once the
	/// count reaches doorOpenRound while open or doorCloseRound while closed; the count then
	/// resets. Example: a closed door with doorCloseRound 2 has round 1 after one step, then opens
	/// on the second step with round back at 0.
	/// </summary>
	public void ProcessRoundDoor(bool stepChange)
	{
		if(!stepChange) return;
		for(int i = 0;i < m_roundDoorPos.Count;i++)
		{
			int x = m_roundDoorPos[i].x;
			int y = m_roundDoorPos[i].y;
			m_blockArea.m_gridDatas [x, y].doorRound++;
			if (m_blockArea.m_gridDatas [x, y].doorOpen && m_blockArea.m_gridDatas [x, y].doorRound >= m_blockArea.m_gridDatas [x, y].doorOpenRound) {
				m_blockArea.m_gridDatas [x, y].doorRound = 0;
				m_blockArea.m_gridDatas [x, y].doorOpen = false;
				//此处播放旋转动画，动画播放完除障cb
				m_blockArea.m_gridDatas [x, y].doorChange = true;
			} else if (!m_blockArea.m_gridDatas [x, y].doorOpen && m_blockArea.m_gridDatas [x, y].doorRound >= m_blockArea.m_gridDatas [x, y].doorCloseRound) {
				m_blockArea.m_gridDatas [x, y].doorRound = 0;
				m_blockArea.m_gridDatas [x, y].doorOpen = true;
				//此处播放旋转动画，动画播放完设置门可见
				m_blockArea.m_gridDatas [x, y].doorChange = true;
			}
			// Sprites are refreshed on every step, even when the door did not flip.
			ProcessGridSprites(x,y,true);
			// Blocks in a cage or treasure box keep their own state. Otherwise a block under an
			// open door becomes Normal and is queued for an eat check, and a block under a closed
			// door is Locked.
			if (!PlayingStageData.CheckFlag (x, y, GridFlag.Cage) 
				&& !PlayingStageData.CheckFlag (x, y, GridFlag.TreasureBox)) {
				if (m_blocks [x, y] != null) {
					if (m_blockArea.m_gridDatas [x, y].doorOpen) {
						m_blocks [x, y].CurState = BlockState.Normal;
						m_blockArea.SetIdleStateEatPos (m_roundDoorPos [i]);
					} else {
						m_blocks [x, y].CurState = BlockState.Locked;
					}
				}
			}
		}
		// The eat check runs once, after all doors, so every block unlocked in this pass is
		// checked together.
		m_blockArea.IdleStateCheckEat ();
		m_blockArea.m_needProcessDropDownEnd = true;//重新计算目标点
	}

	/// <summary>
	/// Moves pending per-cell scores into progress. Each cell is zeroed after being added, so a
	/// later call cannot add the same score twice.
	/// </summary>
	public void ProcessTempBlocks()
	{
		for (int i = BlockXStart; i <= BlockXEnd; i++) {
			for (int j = BlockYStart; j <= BlockYEnd; j++) {
				if (m_scoreToShow [i, j] > 0) {
					AddProgress (m_scoreToShow [i, j], i, j);
					m_scoreToShow [i, j] = 0;
				}
			}
		}
	}

	//from	动的方块
	//to	被动的方块
	void ProcessMoveBlock(Position from,Position to,float moveTime)
	{
		// An x of -1 marks an unavailable position; nothing is animated then or when either cell
		// is empty.
		if (from.x == -1 || to.x == -1) {
			return;
		}
		float duration = this.m_exchangeMoveTime;
		if (m_blocks[from.x,from.y] == null || m_blocks[to.x,to.y] == null) {
			return;
		}
		//设置x移动
		this.m_blocks [from.x, from.y].x_move = (int)((to.x - from.x) * moveTime * GameLogic.BLOCKWIDTH / duration);
		this.m_blocks [to.x, to.y].x_move = (int)((from.x - to.x) * moveTime * GameLogic.BLOCKWIDTH / duration);
		//设置y移动
		this.m_blocks[from.x,from.y].y_move = (int)((to.y - from.y) * moveTime * GameLogic.BLOCKHEIGHT / duration);
		this.m_blocks[to.x,to.y].y_move = (int)((from.y - to.y) * moveTime * GameLogic.BLOCKHEIGHT / duration);
		//设置显示顺序
		if(!m_isUsingExchangeItem)
		{
			// The passive block is drawn above the moving one (depth 5 over 4), except while the
			// exchange item is in use.
			this.m_blocks [from.x, from.y].m_blockSprite.depth = 4;
			this.m_blocks [to.x, to.y].m_blockSprite.depth = 5;
		}
		//设置放大缩小
		if (moveTime < duration / 2) {
			this.m_blocks [to.x, to.y].m_blockTransform.localScale = new Vector3 (1 + 0.6f * moveTime / duration, 1 + 0.6f * moveTime / duration, 1.0f);
			this.m_blocks [from.x, from.y].m_blockTransform.localScale = new Vector3 (1 - 0.6f * moveTime / duration, 1 - 0.6f * moveTime / duration, 1.0f);
		} else {
			this.m_blocks [to.x, to.y].m_blockTransform.localScale = new Vector3 (1 + (0.6f - 0.6f * moveTime / duration), 1 + (0.6f - 0.6f * moveTime / duration), 1.0f);
			this.m_blocks [from.x, from.y].m_blockTransform.localScale = new Vector3 (1 - (0.6f - 0.6f * moveTime / duration), 1 - (0.6f - 0.6f * moveTime / duration), 1.0f);
		}
	}

	/// <summary>
	/// Collects candidate cells that hold a block in Normal state with no special type, whose color
	/// differs from excludeColor (None disables this filter) and which are not in excludePos. One
	/// is chosen as idx % count; for example, 5 candidates and idx 12 give posContainer[2].
	/// UnAvailablePos is returned when there are none.
	/// </summary>
	public Position FindRandomPos(TBlockColor excludeColor,Position[] excludePos = null)
	{
		posContainer.Clear ();
		// The seed is drawn before scanning, so the game random sequence advances once per call
		// even when no cell qualifies.
		int idx = m_blockArea.m_gameSeed.Next ();
		for (int x = BlockXStart; x <= BlockXEnd; x++) {
			for (int y = BlockYStart; y <= BlockYEnd; y++) {
				if (m_blocks [x, y] != null && m_blocks [x, y].CurState == BlockState.Normal) {
					if (excludeColor == TBlockColor.None || m_blocks [x, y].color != excludeColor) {
						if (m_blocks [x, y].special == TSpecialBlock.Normal) {
							Position pos = new Position (x, y);
							bool excluded = false;
							if (excludePos != null) {
								for (int i = 0; i < excludePos.Length; i++) {
									if (excludePos [i].Equals (pos)) {
										excluded = true;
										break;
									}
								}
							}
							if (!excluded)
								posContainer.Add (pos);
						}
					}
				}
			}
		}
		int count = posContainer.Count;
		if (count == 0) {
			return Position.UnAvailablePos;
		}
		return posContainer [idx % count];
	}

	//改变色块颜色
	private void ChangeColor(Position pos, TBlockColor color)
	{
		// No null check is made here; the caller must pass a cell that holds a block.
		this.m_blocks [pos.x, pos.y].color = color;
		this.m_blocks [pos.x, pos.y].RefreshBlockSprite ();
	}

	/// <summary>
	/// Stops the hint animation on every saved help block, restores its scale and hides its
	/// add-color sprite. m_lastHelpTime restarts only if hints were showing, but
	/// m_lastFlashBlockTime restarts on every call.
	/// </summary>
	public void ClearHelpPoint()
	{
		if (m_saveHelpBlocksCount > 0) {
			for (int i = 0; i < m_saveHelpBlocksCount; i++) {
				if (m_saveHelpBlocks [i].IsAvailable () && m_blocks [m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y] != null) {
					this.m_blocks [m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y].m_animation.enabled = false;
					this.m_blocks [m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y].m_animation.Stop ();
					this.m_blocks [m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y].m_animation.gameObject.transform.localScale = Vector3.one;
					this.m_blocks [m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y].m_addColorSprite.alpha = 0;
					this.m_blocks [m_saveHelpBlocks[i].x, m_saveHelpBlocks[i].y].m_addColorSprite.gameObject.SetActive (false);
				}
			}
			// All saved entries are invalidated, including those skipped above because their cell
			// was empty.
			for (int i = 0; i < m_saveHelpBlocksCount; i++) {
				m_saveHelpBlocks [i].MakeItUnAvailable ();
			}
			m_lastHelpTime = Timer.GetGameTimeSinceStartUp ();
		}
		m_saveHelpBlocksCount = 0;
		m_lastFlashBlockTime = Timer.GetGameTimeSinceStartUp ();
	}

	public bool CheckLimit()
	{
		// True only for stages configured with a step limit whose remaining steps have reached
		// zero. Stages configured with 0 steps never fail here.
		return GlobalVars.CurStageData.StepLimit > 0 && PlayingStageData.StepLimit == 0;
	}

	public bool CheckGetEnoughScore()
	{
		// Compares progress with the first star threshold.
		return m_progress >= PlayingStageData.StarScore [0];
	}

	/// <summary>
	/// Under AutoJumpStage the stage counts as finished at once. Otherwise each of the four collect
	/// targets with a positive goal must be met; goals of 0 are ignored, so a stage with none is
	/// finished immediately.
	/// </summary>
	public bool IsStageFinish()
	{
		if (GlobalVars.AutoJumpStage) {
			//自动过关
			return true;
		}
		for (int i = 0; i < 4; i++) {
			if (GlobalVars.CurStageData.CollectCount [i] > 0 && PlayingStageData.CollectCount [i] < GlobalVars.CurStageData.CollectCount [i]) {
				return false;
			}
		}
		return true;
	}

	public void CheckStageFinish()
	{
		if (this.IsStageFinish ()) {
			m_blockArea.OnStageFinished();//通知每个方块过关了
			// Remaining steps at the moment the target was reached.
			m_stepCountWhenReachTarget = PlayingStageData.StepLimit;
			if (!GlobalVars.AutoJumpStage) {
				LocalUser.Current.GameStatistics.GetStageStatistics().UseSteps = GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit;
			}
			// The break leaves only the inner loop, but the flag stays true once set, so the
			// result is unchanged.
			bool hasSpecialBlock = false;
			for (int i = GameLogic.BlockXStart; i <= GameLogic.BlockXEnd; i++) {
				for (int j = GameLogic.BlockYStart; j <= GameLogic.BlockYEnd; j++) {
					if (m_blocks [i, j] != null && m_blocks [i, j].special != TSpecialBlock.Normal) {
						hasSpecialBlock = true;
						break;
					}
				}
			}
			// Steps used are the configured limit minus the steps left. Example: limit 30 with 12
			// left adds 18 to TotalStep, and the new total is persisted under "TotalStep".
			LocalUser.Current.TotalStep += GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit;
			DB.SetInt ("TotalStep", LocalUser.Current.TotalStep);

			// Reports wrong moves when the steps used fall below three times the wrong-move count.
			// Example: 18 steps used and 7 wrong moves gives 18 < 21.
			if (GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit < RuntimeStatistics.wrongMoveTotalCount * 3) {
				LocalUser.Current.ChangeHardScore (HardScores.WrongMoves);
			}
			// Average think time per used step picks one tag. Above 3.3 gives SlowAct2 and above
			// 2.3 gives SlowAct1. Below 0.8 gives FastAct2 and below 1.3 gives FastAct1. Values
			// from 1.3 to 2.3 change nothing, and testing 0.8 before 1.3 gives the faster tag
			// priority.
			if (RuntimeStatistics.thinkTime / (GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit) > 3.3f)
				LocalUser.Current.ChangeHardScore (HardScores.SlowAct2);
			else if (RuntimeStatistics.thinkTime / (GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit) > 2.3f)
				LocalUser.Current.ChangeHardScore (HardScores.SlowAct1);
			else if (RuntimeStatistics.thinkTime / (GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit) < 0.8f)
				LocalUser.Current.ChangeHardScore (HardScores.FastAct2);
			else if (RuntimeStatistics.thinkTime / (GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit) < 1.3f)
				LocalUser.Current.ChangeHardScore (HardScores.FastAct1);

			// Swaps the add-step button for the hidden step display so it cannot be used after the
			// win.
			if (GameEnviroment.Instance.OpenAddOneStep) {
				if (this.m_gameHeadUI.m_addStarStepBtn.gameObject.activeSelf == true) {
					this.m_gameHeadUI.m_addStarStepBtn.gameObject.SetActive (false);
					this.m_gameHeadUI.m_hideStep.gameObject.SetActive (true);
					this.m_gameHeadUI.m_hideStep.enabled = true;
				}
			}
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal) {
				this.m_gameHeadUI.HideAdsBomb ();
			} else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge) {
				this.m_gameChallengeHeadUI.HideAdsBomb ();
			}

			RuntimeStatistics.endCoins = LocalUser.Current.Coins;
			RuntimeStatistics.endPaymentCount = PaymentManager.PurchaseCount;
			RuntimeStatistics.endPayments = PaymentManager.PurchaseInTotal;
			// When special blocks or steps remain, the flow moves to the celebration state and
			// keeps the leftover steps in m_passStageLeftStep. The quick-end UI appears once the
			// bottom bar has hidden. The show-time UI closes ShowTimeDuration seconds after it has
			// opened.
			if (hasSpecialBlock || PlayingStageData.StepLimit > 0) {
				if (GlobalVars.UseSFX) {
					AudioController.Play ("ShowTime");
				}
				this.m_passStageLeftStep = PlayingStageData.StepLimit;
				this.SetGameFlow (TGameFlow.EGameState_SugarCrushAnim); //2015-10-27需求变动->Game结束第一步步数庆祝动画，去除之前的第一步消除钻炸
				m_saveQuickEndScore = 0;
				UIWindowManager.Singleton.GetUIWindow<UIGameBottom> ().HideUseItemState ();
				//播放fuuu动画，以及步数飞动效果
				UIWindowManager.Singleton.GetUIWindow<UIGameBottom> ().HideWindow (() => {
					m_quickEndUI.ShowWindow ();
				});
				this.m_showTimeUI.ShowWindow (() => {
					Timer.AddDelayFunc (GameEnviroment.Instance.ShowTimeDuration, () => {
						this.m_showTimeUI.HideWindow ();
					});
				});
                
				// Hints are cleared so they do not animate during the celebration, and
				// m_curStateStartTime marks the start of the new flow state.
				ClearHelpPoint ();
				this.m_curStateStartTime = Timer.GetGameTimeSinceStartUp ();
			} else {
				// Nothing is left to celebrate, so the end animation plays directly.
				this.m_gameStartTime = 0;
				LocalUser.Current.GameStatistics.LeftZeroStepInGame++;
				this.PlayEndGameAnim (true);
				this.HideUI (true);

				// After one second, the popup depends on the app flow. Normal mode first runs the
				// stage-end dialog and then shows the retry UI from its callback.
				Timer.AddDelayFunc (1f, () => {
					if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal) {
						UIWindowManager.Singleton.GetUIWindow<UIDialog> ().TriggerDialog (GlobalVars.CurStageNum, DialogTriggerPos.StageEnd, () => {
							GameState.Instance.PopUpRetryUI (false);
						});
					} else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge) {
						GameState.Instance.PopUpChallengeStageUI (true);
					} else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
						GameState.Instance.PopUpRetryUI (false);
					}
				});
			}
			// Returning keeps a finished stage from reaching the step-limit failure check below.
			return;
		}
		if (GameEnviroment.Instance.OpenCheckFuuu) {
			AICheckFUUU ();
		}
		// A stage that is not finished and has no steps left fails with the StepLimit reason.
		if (this.CheckLimit()) {
			this.SetGameFailReason (TGameFailReason.StepLimit);
			this.EndGameFailed ();
		}
	}

	/// <summary>
	/// Expects the fail reason to be set beforehand: the delayed popup reads m_failReason.
	/// ScoreNotEnough and CanNotRestore show the special end UI; any other reason shows the
	/// standard end UI with its confirm flag cleared.
	/// </summary>
	void EndGameFailed()
	{
		this.m_gameStartTime = 0;
		this.SetGameFlow (TGameFlow.EGameState_End);
		this.HideUI (false);
		Timer.AddDelayFunc (0.5f, () => {
			if (m_failReason == TGameFailReason.ScoreNotEnough || m_failReason == TGameFailReason.CanNotRestore) {
				GameState.Instance.PopUpGameEndSpecialUI ();
			}
			else {
				UIGameEnd.m_confirmCanceled = false;
				GameState.Instance.PopUpGameEndUI();
			}
		});
	}

	public void OnGameDropEndBeforePortalAutoMove()
	{
	}
	
	/// <summary>
	/// Called when a drop ends. stepChange is not read here.
	/// </summary>
	public void OnGameDropFinish(bool stepChange)
	{
		// The hurry warning plays once per game, at exactly 5 steps left, during play;
		// m_bHurryAnimPlayed stops repeats.
		if (m_bHurryAnimPlayed == false && m_gameFlow == TGameFlow.EGameState_Playing) {
			if (PlayingStageData.StepLimit == 5) {
				this.m_bHurryAnimPlayed = true;
				this.m_hurryTimeUI.ShowWindow ();
				Timer.AddDelayFunc (2.5f, () => {
					this.m_hurryTimeUI.HideWindow ();
				});
				//播放警告音效
				if (GlobalVars.UseSFX) {
					AudioController.Play ("StepLeft5Warning");
				}
			}
		}
		// A combo of 5 or more shows the blooming banner for 1.2 s, unless the stage is already
		// finished.
		if (this.m_comboCount >= 5) {
			if (m_gameFlow == TGameFlow.EGameState_Playing) {
				if (IsStageFinish () == false) {
					if (GlobalVars.UseSFX) {
						AudioController.Play ("ComboBlooming");
					}
					m_bloomingTimeUI.ShowWindow ();
					Timer.AddDelayFunc (1.2f, () => {
						m_bloomingTimeUI.HideWindow ();
					});
				}
			}
		}
		// Help timers restart here, so hints count idle time from the end of the drop.
		RuntimeStatistics.dropEndTime = Timer.GetGameTimeSinceStartUp();
		this.m_lastHelpTime = Timer.GetGameTimeSinceStartUp ();
		m_saveHelpBlocksCount = 0;
		//播放消除引导动画
		CheckFTUE ();
		//播放下移阶段动画，直到方块完全停止下来，为了便于FirstStepLeftClear的判定将IsNothingMoving和CheckStageFinish合并作为一个条件
		if (this.IsNothingMoving (true)) {
			this.CheckStageFinish ();
		} else {
			m_blockArea.m_needCheckStageFinished = true;
		}

		this.m_curSpecialEffect = TSpecialEffect.ENone;

		// The no-collect streak is driven by m_eatIceCount in every branch. Jelly stages report
		// after 3 steps and reset the streak. Nut stages report at 10 and beyond without a reset.
		// Stages whose first collect color lies from Purple to Cyan report at 3 and beyond.
		if (m_eatIceCount == 0) {
			RuntimeStatistics.noCollectStepCount++;
			if (PlayingStageData.JellyCount > 3 && PlayingStageData.MinBeeCount == 0) {
				if (RuntimeStatistics.noCollectStepCount >= 3) {
					LocalUser.Current.ChangeHardScore (HardScores.WrongCollectIce);
					RuntimeStatistics.noCollectStepCount = 0;
				}
			} else if (m_blockArea.GetSpecialCounter (TSpecialBlock.Nut).currentCount > 0) {
				if (RuntimeStatistics.noCollectStepCount >= 10) {
					LocalUser.Current.ChangeHardScore (HardScores.WrongCollectNut);
				}
			} else if (PlayingStageData.CollectColors [0] >= TBlockColor.Purple && PlayingStageData.CollectColors [0] <= TBlockColor.Cyan && RuntimeStatistics.noCollectStepCount >= 3) {
				LocalUser.Current.ChangeHardScore (HardScores.WrongCollectColor);
			}
		} else {
			RuntimeStatistics.noCollectStepCount = 0;
		}

		// Per-move counts are folded into the stored maxima before being zeroed below, so the next
		// move starts from zero.
		LocalUser.Current.GameStatistics.MaxOneStepEatIce =  Mathf.Max (m_eatIceCount, LocalUser.Current.GameStatistics.MaxOneStepEatIce);
		LocalUser.Current.GameStatistics.MaxOneStepEatBottle = Math.Max (m_eatBootleCount, LocalUser.Current.GameStatistics.MaxOneStepEatBottle);
		LocalUser.Current.GameStatistics.MaxOneStepEatCage = Mathf.Max (m_eatCageCount, LocalUser.Current.GameStatistics.MaxOneStepEatCage);
		LocalUser.Current.GameStatistics.MaxOneStepEatColorBomb = Math.Max (Singleton.m_eatColorBombCount, LocalUser.Current.GameStatistics.MaxOneStepEatColorBomb);
		LocalUser.Current.GameStatistics.MaxOneStepEatTimeBomb = Math.Max (Singleton.m_eatOneStepTimeBomb, LocalUser.Current.GameStatistics.MaxOneStepEatTimeBomb);
		LocalUser.Current.GameStatistics.MaxOneStepEatCream = Mathf.Max (m_eatCreameCount, LocalUser.Current.GameStatistics.MaxOneStepEatCream);
		LocalUser.Current.GameStatistics.MaxCombo = Mathf.Max (m_comboCount, LocalUser.Current.GameStatistics.MaxCombo);
		this.m_comboCount = 0;
		m_eatCageCount = 0;
		m_eatColorBombCount = 0;
		m_eatCreameCount = 0;
		m_eatIceCount = 0;
		m_eatOneStepTimeBomb = 0;
		m_eatBootleCount = 0;
		// In AI test mode, the block area's computed code is compared with the expected
		// AIResultCode; the result is only logged.
		if (GameEnviroment.Instance.OpenAITest && AIResultCode != 0) {
			if (m_blockArea.CalcAICode () == AIResultCode) {
				Debug.Log ("AI works perfect!!" );
			} else {
				Debug.LogError ("AI Wrong result!");
			}
		}
		// An exploded time bomb fails an unfinished stage. The reason also records whether the
		// steps ran out at the same time.
		if (!IsStageFinish () && m_blockArea.m_timeBombIsBombed) {
			if (PlayingStageData.StepLimit == 0) {
				SetGameFailReason(TGameFailReason.StepLimitAndTimeBombIsBombed);
			} else {
				SetGameFailReason (TGameFailReason.TimeBombIsBombed);
			}
			EndGameFailed ();
		}
	}

	/// <summary>
	/// Runs only while any virus kind is on the board. A wink start time of 0 means not yet
	/// scheduled, so the first visit sets a start offset taken from m_uirandom.Next(0, 8). Later
	/// calls wink each virus whose start time has passed.
	/// </summary>
	private void VirusRandomWink(){
		if (m_blockArea.GetSpecialCounter(TSpecialBlock.Virus).currentCount > 0 || m_blockArea.GetSpecialCounter(TSpecialBlock.FissionVirus).currentCount > 0
			|| m_blockArea.GetSpecialCounter(TSpecialBlock.SuperVirus).currentCount > 0) {
		for (int i = BlockXStart; i <= BlockXEnd; ++i) {
			for (int j = BlockYStart; j <= BlockYEnd; ++j) {
				GameBlock block = m_blocks [i, j];
				if (block != null) {
					if (block.special == TSpecialBlock.Virus 
							|| block.special == TSpecialBlock.FissionVirus 
							|| block.special == TSpecialBlock.SuperVirus) {
						//使用Random.Range() 每个病毒都是在同一时间眨眼
						if (0 == block.m_winkstartTime) {
								block.m_winkstartTime = Timer.GetGameTimeSinceStartUp () + m_uirandom.Next (0, 8);
						} else if (block.m_winkstartTime <= Timer.GetGameTimeSinceStartUp ()) {
								block.Wink ();
						}			
					}
				}
			}
		}
		}
	}

	/// <summary>
	/// Converts screen coordinates to design units by scaling with the design height over
	/// Screen.height and flips y to count from the top. Example: a screen height of 1920, a design
	/// height of 960 and a touch at (400, 1500) give x = 200 and y = 210.
	/// </summary>
	public Position GetBlockByTouch(int xPos,int yPos)
	{
		int yGameArea = 0;
		float x = (xPos * BaseApplication.BaseSingleton.Height) / Screen.height;
		float y = ((Screen.height - (yPos + yGameArea)) * BaseApplication.BaseSingleton.Height) / Screen.height;
		Position pos = new Position();
		// Touches outside the game rectangle return an unavailable position.
		if(x < gameAreaX || y < gameAreaY || x > gameAreaX + BLOCKWIDTH * BlockCountX || y > gameAreaY + BLOCKHEIGHT * BlockCountY)
		{
			pos.MakeItUnAvailable();
			return pos;
		}
		pos.x = (int)((x - gameAreaX) / BLOCKWIDTH);
		pos.y = (int)((y - gameAreaY) / BLOCKHEIGHT);
		if (pos.y >= BlockCountY || pos.y < 0) {
			pos.MakeItUnAvailable();
			return pos;
		}
		// The rough cell is refined by picking the nearest cell center among three columns and the
		// rows pos.y - 1 and pos.y. Cell centers come from GetXPos and GetYPos, and the y center
		// depends on the column. Out-of-range neighbors are filtered out.
		float tmpMinDis = 999999;
		Position returnPos = new Position();
		for (int i = pos.x - 1; i <= pos.x + 1; i++) {
			if (i >= 0 && i < GameLogic.BlockCountX) {
				for (int j = pos.y - 1; j < pos.y + 1; j++) {
					if (j >= 0 && j < GameLogic.BlockCountY) {
						float distance = (x - GetXPos (i)) * (x - GetXPos (i)) + (y - GetYPos (i, j)) * (y - GetYPos (i, j));
						if (tmpMinDis > distance) {
							tmpMinDis = distance;
							returnPos.Set (i, j);
						}
					}
				}
			}
		}
		return returnPos;
	}

	/// <summary>
	/// Works in two passes. The first checks that every covered cell is in range and has nonzero
	/// grid data; one failure aborts with nothing changed. The second clears the listed flags and
	/// marks each cell BigBlock and NotGenerateCap. It then links each cell to the anchor p, frees
	/// its block and rebuilds its back image.
	/// </summary>
	private void AddBigGrid(BigGridData data,Position p)
	{
		foreach(Position pos_offset in data.PositionArray)
		{
			Position pos = new Position(pos_offset.x + p.x,pos_offset.y + p.y);
			if (!m_blockArea.CheckPosAvailable (pos)) {
				return;
			}
			if (PlayingStageData.GridData [pos.x, pos.y] == 0) {
				return;
			}
		}
		foreach(Position pos_offset in data.PositionArray)
		{
			Position pos = new Position(pos_offset.x + p.x,pos_offset.y + p.y);
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.GenerateCap;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.Jelly;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.JellyDouble;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.Stone;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.Cage;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.Chocolate;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.Flower;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.JetBottle;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.Birth;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.VirusBirth;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.TimeBomberBirth;
			PlayingStageData.GridData [pos.x, pos.y] &= ~(long)GridFlag.FissionVirusBirth;

			PlayingStageData.GridData [pos.x, pos.y] |= (long)GridFlag.NotGenerateCap;
			PlayingStageData.GridData [pos.x, pos.y] |= (long)GridFlag.BigBlock;

			m_blockArea.m_gridDatas [pos.x, pos.y].bigGridData = data;
			m_blockArea.m_gridDatas [pos.x, pos.y].bigGridAttachTo = p;
			if (m_blocks [pos.x, pos.y] != null) {
				m_blockArea.MakeBlockFree (pos.x, pos.y);
			}
			if(m_gridBackImage[pos.x,pos.y] != null)
			{
				// Old layers are dropped first, and the image object is released only when the
				// cell carries no flags.
				m_gridBackImage [pos.x, pos.y].DestoryLayers();
				if (PlayingStageData.GridData [pos.x, pos.y] == (long)GridFlag.NoFlag) {
					m_gridBackImage [pos.x, pos.y] = null;
				}
			}
			// A flagged cell gets a back image created if missing, then its sprites are redrawn.
			if (PlayingStageData.GridData [pos.x, pos.y] != (long)GridFlag.NoFlag) {
				if(m_gridBackImage[pos.x,pos.y] == null)
				{
					m_gridBackImage[pos.x,pos.y] = new GridSprites();
				}
				ProcessGridSprites(pos.x,pos.y,true);
			}
		}
		// Strength is stored only on the anchor cell.
		m_blockArea.m_gridDatas [p.x, p.y].hp = data.Strenth;
	}

	/// <summary>
	/// Removes any transporter or portal touching p, together with the matching entry at its other
	/// end, keyed by ToInt. The portal objects are then rebuilt and m_hasAutoPortal is refreshed
	/// from the result.
	/// </summary>
	public void DelPortal(Position p)
	{
		Position tmpPos = Position.UnAvailablePos;
		Position tmpToPos = Position.UnAvailablePos;
		Portal tmpPortal;
		if (PlayingStageData.TransporterToMap.TryGetValue (p.ToInt (), out tmpPortal)) {
			PlayingStageData.TransporterToMap.Remove (p.ToInt ());
			m_gameTransporter.ClearPortalObject (p);
		}
		// TryGetValue overwrites tmpPortal on every lookup, so each null check reflects only the
		// lookup just before it.
		if (tmpPortal != null) {
			tmpPos = tmpPortal.from;
		}
		if (PlayingStageData.TransporterFromMap.TryGetValue (p.ToInt (), out tmpPortal)) {
			PlayingStageData.TransporterFromMap.Remove (p.ToInt ());
			m_gameTransporter.ClearPortalObject (p);
		}
		if (tmpPortal != null) {
			tmpToPos = tmpPortal.to;
		}
		if (tmpPos.IsAvailable() && PlayingStageData.TransporterFromMap.TryGetValue (tmpPos.ToInt (), out tmpPortal)) {
			PlayingStageData.TransporterFromMap.Remove (tmpPos.ToInt ());
			m_gameTransporter.ClearPortalObject (tmpPos);
		}
		if (tmpToPos.IsAvailable() && PlayingStageData.TransporterToMap.TryGetValue (tmpToPos.ToInt (), out tmpPortal)) {
			PlayingStageData.TransporterToMap.Remove (tmpToPos.ToInt ()); 
			m_gameTransporter.ClearPortalObject (tmpToPos);
		}
		// The partner positions are reset so that leftovers from the transporter pass cannot
		// affect the portal pass.
		tmpPos = Position.UnAvailablePos;
		tmpToPos = Position.UnAvailablePos;
		if (PlayingStageData.PortalToMap.TryGetValue (p.ToInt (), out tmpPortal)) {
			PlayingStageData.PortalToMap.Remove (p.ToInt ());
			m_gameTransporter.ClearPortalObject (p);
		}
		if (tmpPortal != null) {
			tmpPos = tmpPortal.from;
		}
		if (PlayingStageData.PortalFromMap.TryGetValue (p.ToInt (), out tmpPortal)) {
			PlayingStageData.PortalFromMap.Remove (p.ToInt ());
			m_gameTransporter.ClearPortalObject (p);
		}
		if (tmpPortal != null) {
			tmpToPos = tmpPortal.to;
		}
		if (tmpToPos.IsAvailable() && PlayingStageData.PortalToMap.TryGetValue (tmpToPos.ToInt (), out tmpPortal)) {
			PlayingStageData.PortalToMap.Remove (tmpToPos.ToInt ()); 
			m_gameTransporter.ClearPortalObject (tmpToPos);
		}
		if (tmpPos.IsAvailable() && PlayingStageData.PortalFromMap.TryGetValue (tmpPos.ToInt (), out tmpPortal)) {
			PlayingStageData.PortalFromMap.Remove (tmpPos.ToInt ());
			m_gameTransporter.ClearPortalObject (tmpPos);
		}
		m_gameTransporter.Clear ();
		m_blockArea.m_hasAutoPortal = m_gameTransporter.GeneratePortalGameObject ();
	}

	void AddBlockFlash(Position p, float interval = 0.12f)
	{
		// Only records the flash start, position and interval; both timers start now.
		this.m_flashBlockStartTime = Timer.GetGameTimeSinceStartUp ();
		this.m_lastFlashBlockTime = Timer.GetGameTimeSinceStartUp ();
		this.m_flashBlockStartPos = p;
		this.m_flashInterval = interval;
	}

	void SetClickMoveSelectedPos(Position pos)
	{
		// The selection frame is placed at the cell with y negated for its local position, or
		// hidden when pos is unavailable.
		this.m_clickMoveSelectPos = pos;
		if (this.m_clickMoveSelectPos.IsAvailable ()) {
			this.m_selectFrame.gameObject.SetActive (true);
			m_selectFrame.localPosition = new Vector3 (GetXPos (pos), -GetYPos (pos), 0);
		} else {
			this.m_selectFrame.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Raises every sprite under each fruit exit to depth 125, or restores it to 4. Any flagged
	/// cell with FruitExit must already have a back image.
	/// </summary>
	public void HighLightBaskets(bool bVal)
	{
		for (int i = BlockXStart; i <= BlockXEnd; ++i) {
			for (int j = BlockYStart; j <= BlockYEnd; ++j) {
				if (PlayingStageData.GridData [i, j] != (long)GridFlag.NoFlag) {
					if(PlayingStageData.CheckFlag(i,j,GridFlag.FruitExit))
					{
						UISprite[] allsprites = m_gridBackImage [i, j].specialExit.GetComponentsInChildren<UISprite> ();
						for (int t = 0; t < allsprites.Length; ++t) {
							if (bVal) {
								allsprites [t].depth = 125;
							} else {
								allsprites [t].depth = 4;
							}
						}
					}
				}
			}
		}
	}

	public void HideHightLight()
	{
	}

	public void SetHighLight(Position p,int lightType)
	{
	}

	/// <summary>
	/// Forwards to the coordinate overload and logs the position on any exception instead of
	/// rethrowing.
	/// </summary>
	public void SetHighLight(bool bVal,Position p,bool bLightBackground = false,bool bLightBlock = true,bool bAdd=true)
	{
		//bAdd=true表示使用锁定类道具,设置"可使用"的方块高亮
		try {
			SetHighLight(bVal,p.x, p.y, bLightBackground, bLightBlock,bAdd);
		}catch(Exception e){

			Debug.LogError (p.ToString() + " 设置高亮错误!");
		}

	}



}
