/*
 * Resolves a player's swap of two blocks and the hits taken by obstacle cells. ProcessExchange1
 * sorts the pair into three cases: two specials that combine, one special beside a normal block,
 * or two normal blocks. It hands each case to the eat and explosion routines. A swap that eats
 * something uses up a step and raises the per-step flags that later board processing reads. A swap
 * that eats nothing is exchanged back and returns false. The flower, stone and big-grid handlers
 * lower their cell's layer and update the game counters. When IsGameType() is true, visuals run
 * through GameLogic.Singleton; otherwise the flower, stone and big-grid handlers report through
 * AICollect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// 游戏区域逻辑对象
public partial class GameArea
{
	#region 交换处理
	/// <summary>
	/// 处理两个位置的方块交换
	/// </summary>
	/// <param name="p0">第一个位置</param>
	/// <param name="p1">第二个位置</param>
	/// <returns>交换是否成功?</returns>
	public bool ProcessExchange1(Position p0, Position p1)
	{

		//初始化游戏改变标志
		m_isExchangeMatch = true;
		// Marks this swap as a step. Both revert paths set this back to false, so only a swap that
		// eats something counts.
		m_stepChange = true;
		// Chocolate only needs to grow after this move if the stage has a chocolate machine or
		// chocolate. A failed swap clears this again.
		m_needGrowChocolate = PlayingStageData.CalcChocolateMachineCount() > 0 || PlayingStageData.CalcChocoCount() > 0;

		// 获得参与置换的特殊方块类型
		TSpecialBlock t0 = m_blocks[p0.x,p0.y].special;
		TSpecialBlock t1 = m_blocks[p1.x,p1.y].special;
		// Each special counter carries that type's config. config.exchange says whether the block
		// may be swapped at all, and config.hasColor whether it has a color a rainbow can target.
		SpecialCounter c0 = GetSpecialCounter(t0);
		SpecialCounter c1 = GetSpecialCounter(t1); 

		// bombBomb needs both sides to pass GameUitil.IsBomb, while hasBomb needs only one. The
		// combo branch below is therefore tried before the single-special branch.
		bool bombBomb = GameUitil.IsBomb(t0) && GameUitil.IsBomb(t1);
		// A rainbow paired with any block whose config has a color. For example, a rainbow swapped
		// with a plain red block sets this to true.
		bool rainbowEatColor = (t0 == TSpecialBlock.Rainbow || t1 == TSpecialBlock.Rainbow) && 
									(c0.config.hasColor || c1.config.hasColor);
		// Both blocks must allow exchange. If either refuses, control goes to the final else,
		// which reverts the swap.
		bool doExChange = c0.config.exchange && c1.config.exchange; // 是否允许置换
		bool hasBomb = GameUitil.IsBomb(t0) || GameUitil.IsBomb(t1);
		// 允许置换
		if (doExChange) 
		{

			// 特殊方块可以置换
			if ( bombBomb || rainbowEatColor )
			{
				// 如果双炸弹或者彩虹+炸弹方块，开始动画处理
				m_isExchangeMatch = false;
				// Every combo swap resets the no-bomb count and shows 300 points at p1 in the
				// playing game.
				if(IsGameType())
				{
					GameLogic.Singleton.ClearNoBombCount();
					GameLogic.Singleton.AddScoreToShow (300, p1.x, p1.y);
				}

				// Rainbow combos are checked first, so a rainbow paired with a FlyBomb or XBomb is
				// handled here and not by the later branches.
				if(t0 == TSpecialBlock.Rainbow || t1 == TSpecialBlock.Rainbow)
				{
					// 彩虹
					// 如果是彩虹，消掉所有
					if(t0 == t1)
					{
						// Two rainbows: p0 is eaten with the rainbow effect, then EatAColor with
						// TBlockColor.None starts from p1. It is reported as the
						// ColorBomb_ColorBomb collect, or to the AI collector outside the playing
						// game.
						EatBlock (p0, CapsConfig.RainbowEatEffect, null, null, 0f, false, false);
						EatAColor(TBlockColor.None, p1, true, 0f);
						if(IsGameType())
						{
							GameLogic.Singleton.TriggerCollect(TBlockColor.ColorBomb_ColorBomb, "Ex_ColorToColor", p1);
						}
						else
						{
							GameLogic.Singleton.AICollect(TBlockColor.ColorBomb_ColorBomb);
						}

					}
					// 如果是炸弹+彩虹，消掉该炸弹颜色的所有方块，并顺便将炸弹爆炸形状消掉
					else if( bombBomb )
					{
						// Bomb plus rainbow: the rainbow's cell is kept as the source, and the
						// partner bomb supplies both the color and the bomb type.
						Position rainbowPos = Position.UnAvailablePos;// 彩虹位置
						TBlockColor specialEffectColor = m_blocks[p0.x,p0.y].color;

						TSpecialBlock oriT = TSpecialBlock.None;// 炸弹类型

						if ( t1 == TSpecialBlock.Rainbow )
						{	
							rainbowPos = p1;
							specialEffectColor = m_blocks[p0.x,p0.y].color;
							oriT = t0;
						}
						else
						{
							rainbowPos = p0;
							specialEffectColor = m_blocks[p1.x,p1.y].color;
							oriT = t1;
						}
						if(IsGameType())
						{
							// The special-effect state chosen matches the partner's bomb type, so
							// GameLogic can play the matching rainbow-plus-bomb variant from the
							// rainbow's position.
							if(oriT == TSpecialBlock.EatLineDir0 || oriT == TSpecialBlock.EatLineDir1)
							{
								GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDDir, 0);
							}
							else if(oriT == TSpecialBlock.Bomb)
							{
								GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDBomb, 0);
							}
							else if(oriT == TSpecialBlock.XBomb)
							{
								GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDXBomb, 0);
							}
							else if(oriT == TSpecialBlock.FlyBomb)
							{
								GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EEatAColorNDFlyBomb, 0);
							}
							GameLogic.Singleton.SetSpecialEffectColorAndPos(specialEffectColor, rainbowPos);
						}

						// Only the rainbow cell is eaten here, using Rainbow_Bomb_EatAnim. The
						// color and position were handed to GameLogic above.
						EatBlock (rainbowPos, CapsConfig.EatEffect, null, CapsConfig.Rainbow_Bomb_EatAnim, 0, false, false);
					}
					//消除一个颜色
					else
					{
						Position rainbowPos = Position.UnAvailablePos;// 彩虹位置
						TBlockColor toEatColor;//消除的颜色
						// Rainbow plus a colored block: the color comes from the other block. For
						// example, if t1 is the rainbow and p0 is red, then rainbowPos = p1 and
						// red is eaten starting from p1.
						if ( t1 == TSpecialBlock.Rainbow )
						{	
							rainbowPos = p1;
							toEatColor = m_blocks[p0.x,p0.y].color;
						}
						else
						{
							rainbowPos = p0;
							toEatColor = m_blocks[p1.x,p1.y].color;
						}
						EatAColor(toEatColor, rainbowPos, true, 0f);
					}

				}
				else if( t0 == TSpecialBlock.FlyBomb || t1 == TSpecialBlock.FlyBomb )
				{
					// FlyBomb combo: both cells are eaten, then one flying bomb is launched from
					// p1. It carries the partner's type and the color at the partner cell oriPos.
					EatBlock (p0, CapsConfig.EatEffect, null, null, 0f, false, false);
					EatBlock (p1, CapsConfig.EatEffect, null, null, 0f, false, false);

					Position oriPos = Position.UnAvailablePos;
					if (t0 == TSpecialBlock.FlyBomb)
					{
						oriPos = p1;
					}
					else
					{
						oriPos = p0;
					}

					// Two fly bombs launch a plain FlyBomb with no color. After that the chain
					// tests Bomb, then EatLineDir0, EatLineDir1 and XBomb, and the first match
					// decides the payload.
					if (t0 == t1)
					{
						StartFlyBomb(p1, 0, TSpecialBlock.FlyBomb, TBlockColor.None);
					}
					else if (t0 == TSpecialBlock.Bomb || t1 == TSpecialBlock.Bomb)
					{
						StartFlyBomb(p1, 0, TSpecialBlock.Bomb, m_blocks[oriPos.x,oriPos.y].color);
					}
					else if (t0 == TSpecialBlock.EatLineDir0 || t1 == TSpecialBlock.EatLineDir0)
					{
						StartFlyBomb(p1, 0, TSpecialBlock.EatLineDir0, m_blocks[oriPos.x,oriPos.y].color);
					}
					else if (t0 == TSpecialBlock.EatLineDir1 || t1 == TSpecialBlock.EatLineDir1)
					{
						StartFlyBomb(p1, 0, TSpecialBlock.EatLineDir1, m_blocks[oriPos.x,oriPos.y].color);
					}
					else if (t0 == TSpecialBlock.XBomb || t1 == TSpecialBlock.XBomb)
					{
						StartFlyBomb(p1, 0, TSpecialBlock.XBomb, m_blocks[oriPos.x,oriPos.y].color);
					}

				}
				// 如果是XBomb特效
				else if( t0 == TSpecialBlock.XBomb || t1 == TSpecialBlock.XBomb )
				{
					// XBomb with a bomb partner (rainbow and FlyBomb pairs were taken above): both
					// cells are eaten and the big X blast is centred on p1.
					EatBlock (p0, CapsConfig.EatEffect, null, null, 0f, false, false);
					EatBlock (p1, CapsConfig.EatEffect, null, null, 0f, false, false);

					BigXBomb(p1); 
					if(IsGameType() && GameEnviroment.Instance.UseShaderEffects)
					{
						// The camera focus effect runs only when shader effects are on, and only
						// in the playing game.
						CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(p1),(int)GameLogic.GetYPos(p1), 0.25f, 0.5f, -0.05f, 0.15f);
					}
				}
				// 如果是炸弹特效
				else if( t0 == TSpecialBlock.Bomb || t1 == TSpecialBlock.Bomb )
				{
					// 如果双炸弹，中心消除5个（包括中心）
					if (t0 == t1 )
					{
						// Two bombs: p1 gets the big bomb effect, and BombExplode is called with 3
						// and 4, compared with 2 and 2 for a single bomb next to a normal block.
						EatBlock (p0, CapsConfig.EatEffect, null, null, 0f, false, false);
						EatBlock (p1, "BigBombEffect", "BigBomb", null, 0f, false, false);

						BombExplode(p1, 3, 4, CapsConfig.EatBigBombEffectStartDelay);

						if(IsGameType())
						{
							GameLogic.Singleton.BombExplodeEffect(p1, 3, 4, true);
							GameLogic.Singleton.TriggerCollect(TBlockColor.Bomb_Bomb, "Ex_BombToBomb", p1);
						}
						else
						{
							GameLogic.Singleton.AICollect(TBlockColor.Bomb_Bomb);
						}

						if(IsGameType() && GameEnviroment.Instance.UseShaderEffects)
						{
							CameraEffectManager.Singleton.AddShockWavesEffect((int)GameLogic.GetXPos(p1),(int)GameLogic.GetYPos(p1));
							// curPos is the value the delayed lambda captures. The focus and shake
							// then run 0.2 seconds after the shock wave.
							Position curPos = p1;
							Timer.AddDelayFunc(0.2f, () =>
								{
									CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(curPos),(int)GameLogic.GetYPos(curPos), 0.2f, 0.7f, 0.13f, 0);
									CameraEffectManager.Singleton.AddShakeCameraEffect(0.15f,0.15f,15,1);
								});
						}

					}
					else // 如果组合，十字形十一个炸弹
					{
						// Bomb with a line bomb: apart from the two EatBlock calls, nothing is
						// cleared here. The eat at p1 is delayed by EffectAllDirBigTime, and
						// GameLogic gets the EAllDirBig state with Cyan at p1.
						EatBlock (p0, CapsConfig.EatEffect, null, null, 0f, false, false);
						EatBlock (p1, CapsConfig.EatEffect, "LineBomb", null, CapsConfig.EffectAllDirBigTime, false, false);
						if(IsGameType())
						{
							GameLogic.Singleton.SetSpecialEffectState(TSpecialEffect.EAllDirBig, CapsConfig.EffectAllDirBigTime);
							GameLogic.Singleton.SetSpecialEffectColorAndPos(TBlockColor.Cyan, p1);
						}
					}
				}
				// 如果是 积分炸弹，那么同时消除横排和竖排
				else if( t0 == TSpecialBlock.EatLineDir0 || t0 == TSpecialBlock.EatLineDir1 )
				{
					// Two line bombs clear every direction from p1 through EatALLDirLine.
					if( t1 == TSpecialBlock.EatLineDir0 || t1 == TSpecialBlock.EatLineDir1)
					{
						EatBlock (p0, CapsConfig.EatEffect, null, null, 0, false, false);
						EatBlock (p1, CapsConfig.EatEffect, null, null, 0, false, false);

						EatALLDirLine(p1, false, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval);
						if(IsGameType() && GameEnviroment.Instance.UseShaderEffects)
						{
							CameraEffectManager.Singleton.AddForcusEffect((int)GameLogic.GetXPos(p1),(int)GameLogic.GetYPos(p1), 0.25f, 0.5f, -0.05f, 0.15f);
						}
					}
				}
			}
			// 炸弹和积分炸弹同时存在
			else if( hasBomb && !bombBomb && !rainbowEatColor)
			{
				// One special next to a normal block: hasBombPos is the special's cell and
				// normalPos is the partner's. Bomb, XBomb, FlyBomb and EatLineDir0 are tested in
				// that order, and the rest fall to the last else.
				Position hasBombPos = Position.UnAvailablePos;
				Position normalPos = Position.UnAvailablePos;
				LogicBlock logicBlock;
				if( t0 == TSpecialBlock.Bomb || t1 == TSpecialBlock.Bomb )
				{
					if( t0 == TSpecialBlock.Bomb )
					{
						hasBombPos = p0;
						normalPos = p1;
					}
					else
					{
						hasBombPos = p1;
						normalPos = p0;
					}

					logicBlock = m_blocks[hasBombPos.x,hasBombPos.y];
					if( m_isExchangeMatch && IsGameType() )
					{
						GameLogic.Singleton.ClearNoBombCount();
					}
					// Each single-special blast takes a new eating ID. HitBigGrid stores this ID
					// as a grid's hitID.
					m_curEatingID ++;
					// 爆掉炸弹方块 
					BombExplode(hasBombPos, 2, 2, CapsConfig.EatBombEffectStartDelay);
					logicBlock.SetEatEffect(CapsConfig.BombEffect, "BlockBomb", null);
				}
				// X Bomb
				else if( t0 == TSpecialBlock.XBomb || t1 == TSpecialBlock.XBomb )
				{
					if( t0 == TSpecialBlock.XBomb )
					{
						hasBombPos = p0;
						normalPos = p1;
					}
					else
					{
						hasBombPos = p1;
						normalPos = p0;
					}

					logicBlock = m_blocks[hasBombPos.x,hasBombPos.y];
					if( m_isExchangeMatch && IsGameType())
					{
						GameLogic.Singleton.ClearNoBombCount();
					}
					m_curEatingID ++;
					// eat 四个对角线的一行
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_UpRight);
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_DownRight);
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftDown);
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_LeftUp);
					logicBlock.SetEatEffect("XBombEffect", "BombX", CapsConfig.BombEatAnim);
				}
				// 飞弹，从飞弹位置飞出
				else if( t0 == TSpecialBlock.FlyBomb || t1 == TSpecialBlock.FlyBomb )
				{
					if( t0 == TSpecialBlock.FlyBomb )
					{
						hasBombPos = p0;
						normalPos = p1;
					}
					else
					{
						hasBombPos = p1;
						normalPos = p0;
					}

					logicBlock = m_blocks[hasBombPos.x,hasBombPos.y];
					if( m_isExchangeMatch && IsGameType() )
					{
						GameLogic.Singleton.ClearNoBombCount();
					}
					m_curEatingID ++;
					// The fly bomb starts from its own cell. The partner cell is handled by the
					// EatLine call after the branch.
					StartFlyBomb(hasBombPos);
					logicBlock.SetEatEffect(CapsConfig.EatEffect);
				}
				// 炸弹和水平，消除炸弹中心的垂直
				// 炸弹和垂直，消除炸弹中心的水平
				else if( t0 == TSpecialBlock.EatLineDir0 || t1 == TSpecialBlock.EatLineDir0 )
				{
					if( t0 == TSpecialBlock.EatLineDir0 )
					{
						hasBombPos = p0;
						normalPos = p1;
					}
					else
					{
						hasBombPos = p1;
						normalPos = p0;
					}

					logicBlock = m_blocks[hasBombPos.x,hasBombPos.y];
					if( m_isExchangeMatch && IsGameType())
					{
						GameLogic.Singleton.ClearNoBombCount();
					}

					m_curEatingID ++;
					// 横竖一方向
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Up);
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Down);
					logicBlock.SetEatEffect("Dir" + ((int)logicBlock.special - 2) +"Effect", 
											"LineBomb", CapsConfig.LineEatDir0Anim);
				}
				else
				{
					// Catch-all for any remaining bomb type. The side is chosen only by testing t0
					// for EatLineDir1, so any other t0 puts the special at p1. It eats left and
					// right.
					if( t0 == TSpecialBlock.EatLineDir1 )
					{
						hasBombPos = p0;
						normalPos = p1;
					}
					else
					{
						hasBombPos = p1;
						normalPos = p0;
					}

					logicBlock = m_blocks[hasBombPos.x,hasBombPos.y];
					if( m_isExchangeMatch && IsGameType() )
					{
						GameLogic.Singleton.ClearNoBombCount();
					}
					m_curEatingID ++;
					// 横竖一方向
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Left);
					EatDirLine(hasBombPos, CapsConfig.EatLineEffectStartDelay, CapsConfig.EatLineEffectInterval, TDirection.EDir_Right);
					logicBlock.SetEatEffect("Dir" + ((int)logicBlock.special - 2) + "Effect", 
											"LineBomb", CapsConfig.LineEatDir1Anim);
				}

				// All the single-special branches meet here: the special block is eaten at once,
				// then its cell is passed to EatBlock.
				logicBlock.Eat(0f);

				EatBlock(hasBombPos, CapsConfig.EatEffect, "Bomb", null, 0f, false, false);

				// The normal block can still make a line at its new cell. If it does and a Nut
				// lands on a FruitExit cell, the nut is collected.
				bool boom = EatLine(normalPos);
				if (boom)
				{
					if (m_blocks[normalPos.x, normalPos.y] != null && 				    // Eat Noral
						m_blocks[normalPos.x, normalPos.y].special == TSpecialBlock.Nut &&  // Might Eaten
						PlayingStageData.CheckFlag(normalPos.x, normalPos.y, GridFlag.FruitExit)) // Might Eat
					{
						EatNut(normalPos.x, normalPos.y);
					}
				}
			}
			// 两方块可以置换，且普通交换的至少一个方块的颜色能消除一行
			else
			{
				// Both EatLine calls are separate statements, so a line is found and eaten on each
				// side even when the first side already matched.
				bool eat0 = EatLine(p0);
				bool eat1 = EatLine(p1);

				// 如果都不可以形成一行，那么还原回去。
				if( !eat0 && !eat1 )
				{
					// Neither side made a line: the pair is exchanged back, the step flags are
					// cleared, the selection is restored in the playing game, and no step is
					// spent.
					ExchangeBlock(p0, p1);

					m_stepChange = false;
					m_needGrowChocolate = false;
					if(IsGameType())
					{
						GameLogic.Singleton.ChangeBackSelected(p0, p1);
					}

					return false;
				}
				else
				{
					// A nut swapped onto a FruitExit cell is collected if its block survived the
					// eat.
					if (m_blocks[p0.x, p0.y] != null && // Eat Noral
						m_blocks[p0.x, p0.y].special == TSpecialBlock.Nut && // Might Eaten
						PlayingStageData.CheckFlag(p0.x, p0.y, GridFlag.FruitExit)) // Might Eat
					{
						EatNut(p0.x, p0.y);
					}

					if (m_blocks[p1.x, p1.y] != null && // Eat Noral
						m_blocks[p1.x, p1.y].special == TSpecialBlock.Nut && // Might Eaten
						PlayingStageData.CheckFlag(p1.x, p1.y, GridFlag.FruitExit)) // Might Eat
					{
						EatNut(p1.x, p1.y);
					}
					//检查甘草情况
					if (EatingBlockCount == 0 && m_idleStateCheckList.Count > 0)
					{
						if (DropingBlockCount == 0)
						{
							m_needProcessDropDownEnd = true;
						}

						IdleStateCheckEat();
					}

				}

			}
			// A step is spent only on this success path; both revert paths return before reaching
			// it.
			PlayingStageData.StepLimit--;
			RuntimeStatistics.useStep++;

			if(m_stepChange)
			{
				// 只有在交换完成后确实发生步长改变时，才会触发
				if(m_hasAutoPortal)
				{
					// Auto portals move, viruses spread and super viruses recover only when this
					// swap counted as a step change.
					m_needAutoPortalMove = true;
				}
				// Infection is needed when any of the Virus, FissionVirus or SuperVirus counters
				// is above zero.
				m_needVirusInfect = (GetSpecialCounter(TSpecialBlock.Virus).currentCount > 0) ||
									(GetSpecialCounter(TSpecialBlock.FissionVirus).currentCount > 0) ||
									(GetSpecialCounter(TSpecialBlock.SuperVirus).currentCount > 0);

				// 超级病毒也可以恢复
				m_needSuperVirusRecovery = true;
			}

			if(IsGameType())
			{
				// After GameLogic is told of the exchange, the board is marked as dropping so the
				// fall processing picks it up.
				GameLogic.Singleton.OnExchanged();
			}
			// 交换之后，更新为正在掉落
			Dropping = true;
			return true;
		}
		// 不可交换了，那么还原回去。
		else
		{
			// A block whose config forbids exchange: the pair is swapped back and false is
			// returned, without spending a step.
			ExchangeBlock(p0, p1);

			m_stepChange = false;
			m_needGrowChocolate = false;
			if(IsGameType())
			{
				GameLogic.Singleton.ChangeBackSelected(p0, p1);
			}

			return false;

		}
	}
	#endregion
	#region 花朵处理
	// 初始化游戏关卡中的花类方块
	public void InitFlowers()
	{
		// No preset flower data means the colors are drawn at random from the game seed. Otherwise
		// the preset lists are copied in.
		if(PlayingStageData.Flowers.Count == 0)
		{
			// 获得关卡中的收集花的种类
			List<TBlockColor> flowerColorList = new List<TBlockColor>();
			// Only the flower types from Flower1 to Flower6 that the stage collects are kept. Each
			// is converted to a block color by the fixed offset in the cast.
			for(int i = TBlockColor.Flower1.ToInt(); i <= TBlockColor.Flower6.ToInt(); i++)
			{
				if(PlayingStageData.CollectColors.Contains((TBlockColor)i))
					flowerColorList.Add((TBlockColor)(i - 35));
			}

			for(int i = 0; i < GameLogic.BlockCountX; i++)
			{
				for(int j = 0; j < GameLogic.BlockCountY; j++)
				{
					if(PlayingStageData.CheckFlag(i, j, GridFlag.Flower))
					{
						m_gridDatas[i,j].flowerColor = new List<TBlockColor>();
						// 首先挑选出种类与收集种类一样的方块
						while(m_gridDatas[i,j].flowerColor.Count < flowerColorList.Count)
						{
							int index = m_gameSeed.Next(0,flowerColorList.Count);
							if(!m_gridDatas[i,j].flowerColor.Contains(flowerColorList[index]))
								m_gridDatas[i,j].flowerColor.Add(flowerColorList[index]);
						}

						// 然后挑选一种种类不一样的方块。
						while(m_gridDatas[i,j].flowerColor.Count < 3)
						{
							// 挑选一种随机颜色。
							TBlockColor newColor = GetRandomColor();

							// 加入图案，测试该图案是否满足条件:
							// 	当前图案没有重复
							if(!m_gridDatas[i,j].flowerColor.Contains(newColor))
								m_gridDatas[i,j].flowerColor.Add(newColor);
						}
					}
				}
			}
			return;
		}


		for(int i = 0; i < GameLogic.BlockCountX; i++)
		{
			for(int j = 0; j < GameLogic.BlockCountY; j++)
			{
				if(PlayingStageData.CheckFlag(i, j, GridFlag.Flower))
				{
					int pos = Position.ToInt(i,j);

					// Preset lists are indexed by Position.ToInt of the cell and cast to
					// TBlockColor.
					m_gridDatas[i,j].flowerColor = PlayingStageData.Flowers[pos].Cast<TBlockColor>().ToList();
				}
			}
		}
	}

	// 花被命中消除，返回是否起效果
	public bool HitFlower(Position pos, TBlockColor hitColor)
	{
		// -1 means no flower entry has been chosen yet.
		int curFlowerType = -1;
		List<TBlockColor> flowerType = m_gridDatas[pos.x, pos.y].flowerColor;
		// 如果当前只有一种颜色，那么不需要播放任何音效
		if(flowerType.Count(p=>p == TBlockColor.None) == 3)
		{
			return false;
		}
		if(IsGameType())
		{
			GameLogic.Singleton.AddScoreToShow (CapsConfig.EatCagePoint, pos.x, pos.y);
		}

		// 如果碰撞方块不为空，那么优先消除碰撞方块
		if(hitColor != TBlockColor.None)
		{
			// 命中的方块不包含当前位置的图案?测试下一个点
			if( !m_gridDatas[pos.x, pos.y].flowerColor.Contains(hitColor) ) 
				return false;

			// 命中的方块种类存在:
			curFlowerType = flowerType.FindIndex(p=>p == hitColor);

		}
		// 如果碰撞方块是空，那么判定方式需要调整，
		else
		{
			// 乱序去除:
			List<TBlockColor> hasNotEatCollect = new List<TBlockColor>();
			// A colorless hit (for example from a blast) first builds the flower colors whose
			// collect target isn't yet reached. It compares the live CollectCount with the stage's
			// configured CollectCount at the same index.
			for(int i = TBlockColor.Flower1.ToInt(); i <= TBlockColor.Flower6.ToInt(); i++)
			{
				// 比对游戏的收集目标与 已经吃掉的数量
				int index = Array.IndexOf(PlayingStageData.CollectColors, (TBlockColor)i);
				bool hasCollectCount =  PlayingStageData.CollectColors.Contains((TBlockColor)i) && 
					PlayingStageData.CollectCount[index] < GlobalVars.CurStageData.CollectCount[index];
				if(hasCollectCount)
				{
					hasNotEatCollect.Add((TBlockColor)(i - 35));
				}
			}


			// 获得当前的花朵的种类( 类型不包含 None )
			int flowerKindNotNoneCount = flowerType.Count(p=>p != TBlockColor.None);
			if( hasNotEatCollect.Count > 0)
			{
				// With several kinds left, the loop keeps overwriting curFlowerType, so the last
				// non-None entry that isn't still needed wins. For example, with [A,B,None] and A
				// still needed, index 1 (B) is removed.
				if(flowerKindNotNoneCount > 1) // 多种类的情况
				{
					for(int i = 0; i < flowerType.Count; i++)
					{
						// 如果当前块的种类，在收集块中不存在 并且如果是 None，也忽略
						if(!hasNotEatCollect.Contains(flowerType[i]) &&
							flowerType[i] != TBlockColor.None)
						{
							curFlowerType = i;
						}
					}

					// 正常的花朵和需求的花朵完全不同
					if(curFlowerType == -1)
					{
						// Every remaining kind is still needed, so the first non-None entry is
						// removed.
						curFlowerType = flowerType.FindIndex(p=>p != TBlockColor.None);
					}

				}
				else
				{
					// 当前种类数量为1 的情况，找一个不为 None
					curFlowerType = flowerType.FindIndex(p=>p != TBlockColor.None);
				}
			}
			// 种类不齐全
			else
			{
				// 加入当前类型只有一个的时候,
				curFlowerType = flowerType.FindIndex(p=>p != TBlockColor.None);
			}
	

		}

		// 将消除方块设定为 None， 
		m_gridDatas[pos.x, pos.y].flowerColor[curFlowerType] = TBlockColor.None;

		// 计算当前方块是否还有其他种类，否则清除收集标志地:
		if(flowerType.Count(p=>p != TBlockColor.None) == 0)
		{
			// 清除标志
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Flower);

			// 将左侧的看板擦除:
			if(IsGameType())
			{
				// The last flower in the cell is gone: its background is hidden and a Flower
				// collect is triggered, or reported to the AI outside the playing game.
				GameLogic.Singleton.m_gridBackImage[pos.x,pos.y].flowerBg.gameObject.SetActive(false);
				GameLogic.Singleton.TriggerCollect(TBlockColor.Flower, "Flower", pos);
			}
			else
			{
				GameLogic.Singleton.AICollect(TBlockColor.Flower);
			}
		}
		else
		{
			if(IsGameType())
			{
				GameLogic.Singleton.RefreshFlowers(pos.x, pos.y);
			}
		}

		if(IsGameType())
		{
			GameLogic.Singleton.AddGridParticleEffect("CageEffect", "Stone", pos, 0f);
		}

		// 统计
		GetGameCounter(TBlockColor.Flower).currentCount--;
		GetGameCounter(TBlockColor.Flower).totalDestoryCount++;

		return true;
	}
	#endregion
	#region 石头处理
	// 石头被命中
	public void HitStone(Position pos)
	{
		// Only one stone level drops per hit because of the else-if chain. For example, Stone5
		// becomes Stone4, and the sprite is renamed to match.
		if(PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone4))
		{
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone4);
			PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone3);

			if(IsGameType())
			{
				GameLogic.Singleton.m_gridBackImage[pos.x,pos.y].layer2.spriteName = "Stone3";
			}
		}
		else if(PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone5))
		{
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone5);
			PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone4);

			if(IsGameType())
			{
				GameLogic.Singleton.m_gridBackImage[pos.x,pos.y].layer2.spriteName = "Stone4";
			}
		}
		else if(PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone6))
		{
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone6);
			PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone5);

			if(IsGameType())
			{
				GameLogic.Singleton.m_gridBackImage[pos.x,pos.y].layer2.spriteName = "Stone5";
			}
		}
		else if(PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone3))
		{
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone3);
			PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone2);

			if(IsGameType())
			{
				GameLogic.Singleton.m_gridBackImage[pos.x,pos.y].layer2.spriteName = "Stone2";
			}
		}
		else if(PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone2))
		{
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone2);
			PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.Stone);

			if(IsGameType())
			{
				GameLogic.Singleton.m_gridBackImage[pos.x,pos.y].layer2.spriteName = "Stone";
			}
		}
		else if(PlayingStageData.CheckFlag(pos.x, pos.y, GridFlag.Stone))
		{
			// The last stone level clears both the stone and NotGenerateCap and adds GenerateCap,
			// so new blocks can be generated in this cell.
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.Stone);
			PlayingStageData.ClearFlag(pos.x, pos.y, GridFlag.NotGenerateCap);
			PlayingStageData.AddFlag(pos.x, pos.y, GridFlag.GenerateCap);

			if(IsGameType())
			{
				GameLogic.Singleton.m_gridBackImage[pos.x,pos.y].layer2.gameObject.SetActive(false);
			}
		}
		// 更新体统计
		PlayingStageData.StoneCount--;
		// The counters and progress are updated on every hit, not only when the stone is fully
		// cleared.
		GetGameCounter(TBlockColor.Stone).currentCount--;
		GetGameCounter(TBlockColor.Stone).totalDestoryCount++;
		if(IsGameType())
		{
			GameLogic.Singleton.AddProgress(CapsConfig.EatStonePoint, pos.x, pos.y);
			GameLogic.Singleton.TriggerCollect(TBlockColor.Stone, "StoneInbottle", pos);

			GameLogic.Singleton.AddGridParticleEffect("StoneEffect", "Stone", pos, 0f);
		}
		else
		{
			GameLogic.Singleton.AICollect(TBlockColor.Stone);
		}

		RefreshGridData(pos.x, pos.y);
		ArchivementManager.Instance.AddEatBlock(TBlockColor.Stone,1);
	}
	#endregion
	#region 大方块表征
	/// <summary>
	/// 大方块表征(整个大方块被消除，但直接显示表征过于突兀，所以切割连线消除后执行大方块被销毁表现)
	/// </summary>
	/// <param name="pos">游戏坐标点</param>
	/// <param name="bChangeClearAroundFlag"></param>
	public void HitBigGrid(Position pos, bool bChangeClearAroundFlag = false)
	{
		//根据游戏点找到相应的方块配置
		if (m_gridDatas[pos.x, pos.y].bigGridData == null)
			return;

		// oriPos is the big grid's anchor cell. Its hp and background image stand for the whole
		// grid.
		Position oriPos = m_gridDatas[pos.x, pos.y].bigGridAttachTo;
		// With the flag set, a grid is hit only once: if any of its cells is already marked it
		// returns, otherwise all its cells are marked. For example, a blast that touches two cells
		// of one big grid lowers its hp once.
		if (bChangeClearAroundFlag)
		{		
			//检查周围是否有已经处理过的东西
			foreach (Position positionOffset in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
			{
				Position bigGridPos = new Position(m_gridDatas[pos.x, pos.y].bigGridAttachTo.x + positionOffset.x, 
					m_gridDatas[pos.x, pos.y].bigGridAttachTo.y + positionOffset.y);
				if (m_gridDatas[bigGridPos.x, bigGridPos.y].hasProcessThingsAround)
					return;			
			}	

			foreach (Position positionOffset in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
			{
				Position bigGridPos = new Position(m_gridDatas[pos.x, pos.y].bigGridAttachTo.x + positionOffset.x, 
					m_gridDatas[pos.x, pos.y].bigGridAttachTo.y + positionOffset.y);
				m_gridDatas[bigGridPos.x, bigGridPos.y].hasProcessThingsAround = true;
			}
		}

		if (m_gridDatas[oriPos.x, oriPos.y].hp > 1)
		{
			// Records the current eating ID on the anchor when it takes the hit.
			m_gridDatas[oriPos.x, oriPos.y].hitID = m_curEatingID;

			m_gridDatas[oriPos.x, oriPos.y].hp--;

			if (IsGameType())
			{
				GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid.GetComponent<Animation>().Play("BigGridHit" + m_gridDatas[pos.x, pos.y].bigGridData.ID);
				// The child looked up is the Life entry for the hp after the decrement.
				Transform bigBlockHit = GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid.Find("Life" + m_gridDatas[oriPos.x, oriPos.y].hp);
				ParticleSystem ps = bigBlockHit.GetComponentInChildren<ParticleSystem>();
				if (ps != null)
					ps.Play();
				TweenAlpha ta = bigBlockHit.GetComponent<TweenAlpha>();
				ta.PlayForward();
			}
		}
		else
		{
			if (IsGameType())
			{
				// This flag stays set until RemoveBigGrid's delayed body clears it.
				m_isEatingBigBlock = true;

				// Adds 2000 progress at the hit cell and plays an eat particle on every cell of
				// the grid.
				GameLogic.Singleton.AddProgress(2000, pos.x, pos.y);

				foreach (Position positionOffset in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
				{
					Position bigGridPos = new Position(m_gridDatas[pos.x, pos.y].bigGridAttachTo.x + positionOffset.x, 
						m_gridDatas[pos.x, pos.y].bigGridAttachTo.y + positionOffset.y);
					GameLogic.Singleton.AddGridParticleEffect("EatEffect", string.Empty, bigGridPos, 0.1f);
				}

				//先播放动画后做处理
				Transform bigGrid = GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid;

				// In the playing game, removal waits for the BigGridRemove tween to finish.
				// Outside it, removal happens at once.
				FlyEffectManager.Singleton.AddTweenerAnim("BigGridRemove", GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid, () =>
					{
						bigGrid.gameObject.SetActive(false);

						RemoveBigGrid(oriPos, true);
					});
			}
			else
			{
				RemoveBigGrid(oriPos, true);
			}
		}
	}

	/// <summary>
	/// 销毁大方块
	/// </summary>
	/// <param name="pos">游戏坐标点</param>
	/// <param name="bDropDown">销毁后是否要执行掉落处理(因为多个大方块连线消除占用多个游戏坐标点，故开关掉落处理)</param>
	/// <param name="delay">延迟</param>
	public void RemoveBigGrid(Position pos, bool bDropDown = false, float delay = 0f)
	{
		// The anchor is read before the delay. The lambda still reads bigGridData through pos,
		// which must be one of the grid's cells.
		Position oriPos = m_gridDatas[pos.x, pos.y].bigGridAttachTo;

		// The null check inside the delayed body makes a second removal of the same grid do
		// nothing, because the first one clears bigGridData on every cell.
		Timer.AddDelayFunc(delay, () =>
			{
				//根据游戏点找到相应的方块配置
				if (m_gridDatas[pos.x, pos.y].bigGridData != null)
				{
					// 处理大方块消除类型
					if(IsGameType())
					{
						// The collect color is derived from the grid's ID by a fixed offset.
						ArchivementManager.Instance.AddEatBlock((TBlockColor)(13 + m_gridDatas[pos.x, pos.y].bigGridData.ID),1);
						GameLogic.Singleton.TriggerCollect((TBlockColor)(13 + m_gridDatas[pos.x, pos.y].bigGridData.ID), "BigGridCard" + m_gridDatas[pos.x, pos.y].bigGridData.ID, pos); 
					}
					else
					{
						GameLogic.Singleton.AICollect((TBlockColor)(13 + m_gridDatas[pos.x, pos.y].bigGridData.ID));
					}
					// ID 1 updates the BigGrid1 counter, and any other ID updates BigGrid2.
					if(m_gridDatas[pos.x, pos.y].bigGridData.ID == 1){
						GetGameCounter(TBlockColor.BigGrid1).currentCount--;
						GetGameCounter(TBlockColor.BigGrid1).totalDestoryCount++;
					}else{
						GetGameCounter(TBlockColor.BigGrid2).currentCount--;
						GetGameCounter(TBlockColor.BigGrid2).totalDestoryCount++;
					}
					// Every cell of the grid loses its big-grid data and BigBlock flag and gains
					// GenerateCap. PositionArray is evaluated once, before pos's own data is
					// cleared.
					foreach (Position positionOffset in m_gridDatas[pos.x, pos.y].bigGridData.PositionArray)
					{
						Position bigGridPos = new Position(positionOffset.x + oriPos.x, positionOffset.y + oriPos.y);
						m_gridDatas[bigGridPos.x, bigGridPos.y].bigGridData = null;
						PlayingStageData.ClearFlag(bigGridPos.x, bigGridPos.y, GridFlag.BigBlock);
						PlayingStageData.AddFlag(bigGridPos.x, bigGridPos.y, GridFlag.GenerateCap);
					}

					if (IsGameType() && GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y] != null)
					{					
						if (GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid != null)
						{
							GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid.gameObject.gameObject.SetActive(false);
						}
						GameLogic.Singleton.m_gridBackImage[oriPos.x, oriPos.y].bigGrid = null;
					}

					// The grid is keyed by its anchor's ToInt in BigGridsMap.
					PlayingStageData.BigGridsMap.Remove(oriPos.ToInt());

					// 执行之后的掉落下来
					if (bDropDown)
					{
						// Dropping is optional so that several removals in one pass can drop once.
						DropDown();
					}

					m_isEatingBigBlock = false;
				}
			});		
	}

	/// <summary> 超级病毒受击 </summary>
	/// <param name="pos"></param>
	public void HitSuperVirus(Position pos, float dely = 0f)
	{
		// Does nothing after the stage has finished or when the cell is empty.
		if(GameLogic.Singleton.IsStageFinish())
			return;
		var curBlock = m_blocks[pos.x, pos.y];
		if(curBlock == null)
			return;

		// With one hit left, the block winks, immediately or after the delay. The delayed call
		// checks that the same block is still in that cell.
		if(curBlock.specialHitCount == 1)
		{
			if(IsGameType())
			{
				if(dely == 0)
				{
					((GameBlock)curBlock).Wink();
				}
				else
				{
					Timer.AddDelayFunc(dely, () =>
						{
							if(m_blocks[pos.x,pos.y] == curBlock)
							{
								((GameBlock)curBlock).Wink();
							}
						});
				}
			}
		}
		else if(curBlock.specialHitCount == 0)
		{
			// At zero hits left, dropping is allowed again once no super viruses remain, and the
			// block is no longer marked as eaten indirectly.
			if(GetSpecialCounter (TSpecialBlock.SuperVirus).currentCount <= 0)
				StopDropping = false;
			m_blocks[pos.x, pos.y].IndirectionEat = false;
		}
	}

	/// <summary>
	/// 浆果受击
	/// </summary>
	/// <param name="pos"></param>
	public void HitSyrup(Position pos, float dely = 0f)
	{
		// Only a Syrup block in the cell is handled.
		if(m_blocks[pos.x, pos.y] == null)
			return;
		if(m_blocks[pos.x, pos.y].special != TSpecialBlock.Syrup)
			return;
		var curBlock = m_blocks[pos.x, pos.y];
		if(curBlock == null)
			return;

		// At zero hits left, the syrup stops being eaten indirectly and GenAreaElements runs at
		// its cell. Otherwise only its sprite is refreshed, and that refresh is delayed only in
		// the playing game with a positive delay.
		if(curBlock.specialHitCount == 0)
		{
			curBlock.IndirectionEat = false;
			GenAreaElements(pos);
		}
		else
		{
			if(IsGameType() && dely > 0)
			{
				Timer.AddDelayFunc(dely, () =>
					{
						if(curBlock != null)
						{
							curBlock.RefreshBlockSprite();
						}
					});
			}
			else
			{
				curBlock.RefreshBlockSprite();
			}
		}
	}
	#endregion
}
