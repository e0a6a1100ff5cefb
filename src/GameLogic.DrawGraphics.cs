/*
 * Turns the events the block area queues up (free items, delayed jelly and block generation, virus
 * fission and infection, bottle hits and jets, chocolate growth, flame paths) into particle, fly
 * and tween effects, and then clears each queue so each event plays only once. Several of these
 * effects report back to m_blockArea, through OnVirusFissionEnd, OnVirusInfectEnd and
 * OnJetBlockEnd, from the callback of the entry counted last in its batch. The method also ages
 * timed effects such as number popups, grid flashes and the block flash wave, and draws debug and
 * editor overlays. It places every block sprite from its cell position plus its move and impact
 * offsets, cropping blocks that are still entering from above the board, and it ends by pulsing
 * the jelly layer when few jellies remain.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

public partial class GameLogic{
	/// <summary>
	/// Reads and drains m_blockArea's queues in the order written below. Effects started here may
	/// finish several frames later through their callbacks, so a callback reads the captured locals
	/// of the frame that started it and not the current queue contents.
	/// </summary>
	private void DrawGraphics(){
		
		//缘处理飘数字
		if( this.m_showingNumberEffectList.Count > 0 ){
			// Ended effects are gathered into a separate list first, because removing them from
			// m_showingNumberEffectList inside the foreach would invalidate the enumerator and
			// throw.
			List<ShowingNumberEffect> endedEffects=new List<ShowingNumberEffect>();
			foreach(var showingNumberEffect in this.m_showingNumberEffectList){
				if(showingNumberEffect.IsEnd()){
					// Each finished effect is freed and returned to m_freeNumberList so it can be
					// reused instead of rebuilt.
					showingNumberEffect.SetFree();
					this.m_freeNumberList.Add( showingNumberEffect );
					endedEffects.Add( showingNumberEffect );
				}
			}
			if(endedEffects.Count>0){
				for(int i=0;i<endedEffects.Count;i++){
					this.m_showingNumberEffectList.Remove( endedEffects[i] );
				}
				endedEffects.Clear();
			}
		}
		
		// Each key of m_genItems is a packed cell serial that Position.CreatePosition unpacks.
		// Every key grants one PlayingStageData.RandItemID as a temporary free item, shows a
		// particle at that cell's screen position and bumps GetFreeItemCount. The dictionary is
		// cleared afterwards so the same grant is not repeated next frame.
		if (this.m_blockArea.m_genItems.Count > 0)
        {
            foreach (int serial in this.m_blockArea.m_genItems.Keys)
            {
                Position randpos = Position.CreatePosition(serial);
                var randPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[randpos.x, randpos.y].trans, this.m_gameHeadUI.CurCamera);
				UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().AddGetItemParticle((PurchasedItem)PlayingStageData.RandItemID,  randPos);
                GameUserItemManager.Instance.AddTemporaryFreeBoxItem((PurchasedItem)PlayingStageData.RandItemID);
                this.GetFreeItemCount++;
            }
            this.m_blockArea.m_genItems.Clear();
        }
        // A start time above 0.1 marks an auto move in progress. process is elapsed time over
        // AutoMoveDuration and is not clamped here; with a duration of 0.4 and 0.1 seconds elapsed
        // it is 0.25.
        if (this.m_blockArea.m_autoMoveStartTime > 0.1f)
        {
            float process = (Timer.GetGameTimeSinceStartUp() - this.m_blockArea.m_autoMoveStartTime) / this.m_blockArea.AutoMoveDuration;
            foreach (AutoMoveBlock autoMove in this.m_blockArea.m_autoMoveList)
            {
                var autoBlock = autoMove.block as GameBlock;
                // A gap move makes the block shrink away, jump, then grow back. At process 0.25
                // the scale is 0.5. From 0.5 onward the offset is set to the full destination
                // distance and the scale grows from 0, so at 0.75 it is 0.5 again.
                if (autoMove.bGap)
                {
                    if (autoBlock != null)
                    {
                        if (process < 0.5f)
                        {
                            autoBlock.m_blockTransform.localScale = new Vector3(1f - process * 2f, 1f - process * 2f, 1f);
                        }
                        else
                        {
                            // Both axis offsets use BLOCKWIDTH, so a gap jump assumes a uniform
                            // cell pitch.
                            autoBlock.x_move = (int)((float)(autoMove.to.x - autoMove.from.x) * BLOCKWIDTH);
                            autoBlock.y_move = (int)((float)(autoMove.to.y - autoMove.from.y) * BLOCKWIDTH);
                            autoBlock.m_blockTransform.localScale = new Vector3((process - 0.5f) * 2f, (process - 0.5f) * 2f, 1f);
                        }
                    }
                }
                else
                {
                    // A sliding move interpolates the pixel offset between the GetXPosF/GetYPosF
                    // positions of the source and target cells. An axis whose coordinate does not
                    // change keeps its current offset.
                    if (autoMove.from.x != autoMove.to.x && autoBlock != null)
                    {
                        autoBlock.x_move = (int)Mathf.Lerp(0f, (float)(this.GetXPosF(autoMove.to.x) - this.GetXPosF(autoMove.from.x)), (float)process);
                    }
                    if (autoMove.from.y != autoMove.to.y && autoBlock != null)
                    {
                        // GetYPosF takes the column as well as the row, so each end is converted
                        // with its own x.
                        autoBlock.y_move = (int)Mathf.Lerp(0f, (float)(this.GetYPosF(autoMove.to.x, autoMove.to.y) - this.GetYPosF(autoMove.from.x, autoMove.from.y)), (float)process);
                    }
                    if (autoBlock != null && autoBlock.m_blockTransform != null)
                    {
                        // Sliding blocks are forced back to full scale so they never keep a
                        // shrunken scale while moving.
                        autoBlock.m_blockTransform.localScale = new Vector3(1f, 1f, 1f);
                    }
                }
            }
        }
		
		// Each list entry is scheduled through Timer.AddDelayFunc after its own genTime. delyGen
		// is declared inside the loop, so each closure keeps its own entry. The dictionary is
		// cleared at once because the scheduling, not the playback, is what must happen only once.
		if(m_blockArea.m_genAreaGrid.Count > 0)
		{
			foreach(var genGrid in m_blockArea.m_genAreaGrid)
			{
				for(var i = 0; i < genGrid.Value.Count; i++)
				{
					var delyGen = genGrid.Value[i];
					if(delyGen != null)
					{
						Timer.AddDelayFunc(delyGen.genTime , ()=>{
							AddGridParticleEffect("JellyEffect", "Jelly", new Position(delyGen.x, delyGen.y), 0f);
							ProcessGridSprites(delyGen.x, delyGen.y, true);
						});
					}
				}
				
			}
			m_blockArea.m_genAreaGrid.Clear();
		}
		
		// Block generation waits until IsNothingMoving(false) holds; until then the entries stay
		// queued and are retried on later frames.
		if(m_blockArea.m_genAreaBlocks.Count > 0 && IsNothingMoving(false))
		{
			foreach(var genGrid in m_blockArea.m_genAreaBlocks)
			{
				for(var i = 0; i < genGrid.Value.Count; i++)
				{
					var delyGen = genGrid.Value[i];
					if(delyGen != null)
					{
						Timer.AddDelayFunc(delyGen.genTime , ()=>{
							// A generated special block refreshes its own sprite and shows a bomb
							// creation effect or a plain eat effect. An ordinary generation plays
							// the eat effect and refreshes the cell's grid sprites instead.
							if(delyGen.genSpecial != TSpecialBlock.None)
							{
								m_blocks[delyGen.x, delyGen.y].RefreshBlockSprite();
								if(GameUitil.IsBomb(delyGen.genSpecial))
								{
									AddGridParticleEffect(CapsConfig.AddSpecialEffect, "CreateBomb", new Position(delyGen.x, delyGen.y), 0f);
								}else{
									AddGridParticleEffect("EatEffect", string.Empty, new Position(delyGen.x, delyGen.y), 0f);
								}
							}
							else
							{
								AddGridParticleEffect("EatEffect", string.Empty, new Position(delyGen.x, delyGen.y), 0f);
								ProcessGridSprites(delyGen.x, delyGen.y, true);
							}
							
						});
					}
				}
				
			}
			m_blockArea.m_genAreaBlocks.Clear();
		}

		// Fission entries map a source virus cell to an optional target cell. index runs from 1 to
		// fissionCount in enumeration order, and only the closure whose index equals fissionCount
		// calls OnVirusFissionEnd, after its own animation or flight finishes.
		if(m_blockArea.m_virusFissions.Count > 0)
		{
			var fissionCount = m_blockArea.m_virusFissions.Count;
			var actionCount = 0;
			foreach(var fissionPair in m_blockArea.m_virusFissions)
			{
				var pos1 = fissionPair.Key;
				var pos2 = fissionPair.Value;
				var virus1 = m_blocks[fissionPair.Key.x, fissionPair.Key.y];
				GameBlock virus2 = null;
				// An unavailable target means the virus only animates in place; virus2 stays null
				// and the closure goes straight to the end check.
				if(fissionPair.Value.IsAvailable() )
				{
					virus2 = m_blocks[fissionPair.Value.x, fissionPair.Value.y];
				}
				actionCount++;
				var index = actionCount;
				EffectAnimationManager.Singleton.PlayAnim( virus1.m_animation, "VirusFission", delegate ()
				{
					if(GlobalVars.UseSFX)
					{
						AudioController.Play("CreateCream");
					}
					virus1.RefreshBlockSprite();
					if(virus2 != null)
					{
						var fromPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[pos1.x, pos1.y].trans, this.m_gameHeadUI.CurCamera);
						var toPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[pos2.x, pos2.y].trans, this.m_gameHeadUI.CurCamera);
						FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, "Virus", "virusfission", (Vector3)fromPos, (Vector3)toPos, 0f, 0f, (Action)( () => {
							virus2.RefreshBlockSprite();
							// The wink start is CurTime plus a random integer from 0 to 7 taken
							// from m_uirandom.
							virus2.m_winkstartTime = m_blockArea.CurTime + m_uirandom.Next(0,8);
							this.ClearHelpPoint();
							if(index == fissionCount)
							{
								m_blockArea.OnVirusFissionEnd(fissionCount);
							}
						}));
					}else{
						if(index == fissionCount)
						{
							m_blockArea.OnVirusFissionEnd(fissionCount);
						}
					}
				});
			}
			m_blockArea.m_virusFissions.Clear();
		}
		
		if(m_blockArea.m_virusInfects.Count > 0)
		{
			// m_virusInfects maps a destination serial to its source serial. The destinations are
			// processed with normal infections first and super ones last. OnVirusInfectEnd fires
			// from the closure whose running index equals m_virusInfects.Count.
			var infectCount = m_blockArea.m_virusInfects.Count;
			var actionCount = 0;
			var virusInfects = new List<int>();
			virusInfects.AddRange(m_blockArea.m_normalVirusInfectToList);
			virusInfects.AddRange(m_blockArea.m_superVirusInfectToList);
			var superVirusCount = m_blockArea.m_superVirusInfectToList.Count;
			foreach(var toSerial in virusInfects)
			{
				actionCount++;
				var fromPos = Position.CreatePosition( m_blockArea.m_virusInfects[toSerial]);
				var toPos = Position.CreatePosition( toSerial);
				string effectName = "virusmove";
				var isSuper = m_blockArea.m_superVirusInfectToList.Contains(toSerial);
				if(isSuper)
				{
					effectName = "SuperVirus";
				}
				var fromBlock = m_blocks[fromPos.x, fromPos.y];
				var toBlock = m_blocks[toPos.x, toPos.y];
				var fromScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[fromPos.x, fromPos.y].trans, this.m_gameHeadUI.CurCamera);
				var toScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[toPos.x, toPos.y].trans, this.m_gameHeadUI.CurCamera);
				var index = actionCount;
				// The flying sprite is named after the destination block's special type, and the
				// effect changes to "SuperVirus" when the destination is in the super list.
				FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISIngleSprite, toBlock.special.ToString(), effectName, (Vector3)fromScreenPos, (Vector3)toScreenPos, 0f, 0f, (Action)(() => {
					if(isSuper)
					{
						AddBlockParticleEffect("EatEffect", "Eat", toPos.x, toPos.y, 0f);
					}
					if(fromBlock != null)
					{
						fromBlock.m_blockTransform.gameObject.SetActive(true);
					}
					toBlock.RefreshBlockSprite();
					toBlock.m_winkstartTime = m_blockArea.CurTime + m_uirandom.Next(0,8);
					if(index == infectCount)
					{
						// When any super infection took part, the end notice is delayed by 0.2
						// seconds after the last flight.
						if(superVirusCount > 0)
						{
							Timer.AddDelayFunc(0.2f, ()=>{
								m_blockArea.OnVirusInfectEnd(infectCount);
							});
						}
						else
						{
							m_blockArea.OnVirusInfectEnd(infectCount);
						}
						
					}
				}));
				
				if(GlobalVars.UseSFX)
				{
					AudioController.Play("CreateCream");
				}
				// The source is refreshed immediately. If it is still a virus kind it is hidden
				// during the flight and shown again by the fly callback above.
				if(fromBlock != null)
				{
					fromBlock.RefreshBlockSprite();
					if(fromBlock.special == TSpecialBlock.Virus ||
						fromBlock.special == TSpecialBlock.FissionVirus ||
						fromBlock.special == TSpecialBlock.SuperVirus )
					{
						fromBlock.m_blockTransform.gameObject.SetActive(false);
					}
				}
			}
			m_blockArea.m_virusInfects.Clear();
		}
		
		// The bottle sprite index is 3 minus the cell's hp, so hp 2 shows "Bottle6_1" and hp 0
		// shows "Bottle6_3". Each hit also adds EatCagePoint score at the cell and plays a
		// HitBottle tween on the bottle's Body child.
		if(m_blockArea.m_bottleHitMap.Count > 0)
		{
			foreach(var kv in m_blockArea.m_bottleHitMap)
			{
				var trans = m_gridBackImage[kv.Key.x, kv.Key.y].bottle.Find("Body");
				var sprite = m_gridBackImage[kv.Key.x, kv.Key.y].bottleImg;
				sprite.spriteName = "Bottle6_" + (3 - m_blockArea.m_gridDatas[kv.Key.x, kv.Key.y].hp);
				AddScoreToShow(CapsConfig.EatCagePoint, kv.Key.x, kv.Key.y);
				FlyEffectManager.Singleton.AddTweenerAnim("HitBottle", trans, null);
			}
			m_blockArea.m_bottleHitMap.Clear();
		}
		
		// m_jetMap maps a bottle cell to the cells it sprays. Take bottles with 2, 0 and 3
		// targets: needJetCount is 2 and jetBlockCount is 5. Only the last target of the second
		// non-empty bottle calls OnJetBlockEnd(5).
		if(m_blockArea.m_jetMap.Count > 0)
		{
			var actionCount = 0;
			var needJetCount = m_blockArea.m_jetMap.Where(p=>p.Value.Count> 0).Count();
			var jetBlockCount = m_blockArea.m_jetMap.Sum(p=>p.Value.Count);
			// Pushes m_lastHelpTime 30 units past CurTime while the jets play.
			m_lastHelpTime = m_blockArea.CurTime + 30f;
			foreach(var jetPair in m_blockArea.m_jetMap.Where(p=>p.Value.Count> 0))
			{
				var jetList = jetPair.Value;
				var bottlePos = jetPair.Key;
				var fromPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[bottlePos.x, bottlePos.y].bottle.transform, this.m_gameHeadUI.CurCamera);
				Vector3 from = (Vector3)fromPos;
				// Jets start 40 screen units above the bottle's screen position.
				from.y += 40;
				actionCount++;
				var tmpCount = actionCount;
				var trans = m_gridBackImage[bottlePos.x, bottlePos.y].bottle.Find("Body");
				// Body scale is reset before the JetBottle tween so that an unfinished hit tween
				// does not carry over.
				trans.localScale = Vector3.one;
				var bottleImg = m_gridBackImage[bottlePos.x, bottlePos.y].bottleImg;
				FlyEffectManager.Singleton.AddTweenerAnim("JetBottle", trans, delegate ()
				{
					FlyEffectManager.Singleton.AddPartile("MilkSplashEffect", "EatCream", (int)GetXPos(bottlePos.x), (int)GetYPos(bottlePos.x, bottlePos.y) - 40, this.m_capsPool.transform, 0, 1);
					// Once a bottle has jetted, its pending hit entry is dropped and its sprite
					// goes back to "Bottle6_0".
					m_blockArea.m_bottleHitMap.Remove(bottlePos);
					bottleImg.spriteName = "Bottle6_0";
					for(var i = 0 ; i < jetList.Count; i++)
					{
						var toPos = (Vector3)UIToolkits.GetUIObjectScreenPos(m_gridBackImage[jetList[i].x , jetList[i].y].trans, this.m_gameHeadUI.CurCamera);
						Position pos = jetList[i];
						var tmp_i = i;
						// Each jet flies a sprite named "Item" plus the integer value of the
						// bottle cell's gridColor. tmp_i and pos are copied per iteration so that
						// each callback sees its own target.
						FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite, "Item" + TypeExtend.ToInt(m_blockArea.m_gridDatas[bottlePos.x, bottlePos.y].gridColor), "JetBottle", from, toPos, 0f, 0f, delegate ()
						{
							AudioController.Play("CreateBombLineX");
							// The target block is made visible again, shown with a bomb explosion
							// effect and refreshed when its jet lands.
							m_blocks[pos.x, pos.y].m_blockTransform.gameObject.SetActive(true);
							this.BombExplodeEffect(pos, 1, 1);
							m_blocks[pos.x, pos.y].RefreshBlockSprite();
							if(tmpCount == needJetCount && tmp_i == jetList.Count - 1)
							{
								m_blockArea.OnJetBlockEnd(jetBlockCount);
							}
						});
					}
				 });
			}
			m_blockArea.m_jetMap.Clear();
		}
		
		// m_chocolateGrowPos holds at most one pending growth cell. It is reset to UnAvailablePos
		// at the end so each growth is drawn once.
		if(m_blockArea.m_chocolateGrowPos.IsAvailable())
		{
			var newPos = m_blockArea.m_chocolateGrowPos;
			if(GlobalVars.UseSFX)
			{
				AudioController.Play("CreateCream");
			}
			// The cell's layer2 sprite is created on first use by cloning m_gridInstance under the
			// same parent and scale. It is placed at the cell with y negated, as block positions
			// are, and given depth 4.
			if(m_gridBackImage[newPos.x, newPos.y].layer2 == null)
			{
				GameObject instance = UnityEngine.Object.Instantiate(this.m_gridInstance);
				this.m_gridBackImage[newPos.x, newPos.y].layer2 = instance.GetComponent<UISprite>();
				m_gridBackImage[newPos.x, newPos.y].layer2.transform.parent = this.m_gridInstance.transform.parent;
				m_gridBackImage[newPos.x, newPos.y].layer2.transform.localScale = this.m_gridInstance.transform.localScale;
				m_gridBackImage[newPos.x, newPos.y].layer2.transform.localPosition = new Vector3(GetXPos(newPos.x), -GetYPos(newPos.x, newPos.y), 0f);
				m_gridBackImage[newPos.x, newPos.y].layer2.depth = 4;
			}
			// When a chocolate machine position is set and that cell still has the
			// ChocolateMachine flag, the growth is shown as coming from the machine. The machine
			// position is cleared either way.
			if(m_blockArea.m_chocolateMachinePos.IsAvailable())
			{
				if(PlayingStageData.CheckFlag(m_blockArea.m_chocolateMachinePos.x, m_blockArea.m_chocolateMachinePos.y, GridFlag.ChocolateMachine))
				{
					if(GameEnviroment.Instance.CurSkin == SkinName.FishCrush || GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
					{
						// Under the FishCrush and JewelMania skins the sprite is blanked first,
						// and the SelfGrowBlock image appears only after the machine tween and
						// then the grow tween both complete.
						m_gridBackImage[newPos.x, newPos.y].layer2.spriteName = string.Empty;
						AddGridParticleEffect("EatEffect", "Eat", newPos, 0f);
						FlyEffectManager.Singleton.AddTweenerImgAnim(EffectSprite.GameElemSprite1, "CreamMaker-5", "ChocolateMachine", 
							m_gridBackImage[m_blockArea.m_chocolateMachinePos.x, m_blockArea.m_chocolateMachinePos.y].chocoMachine, 
							0f, ()=>{
									FlyEffectManager.Singleton.AddTweenerImgAnim(EffectSprite.GameElemSprite1, "SelfGrowBlock", "ChocolateGrown",
													m_gridBackImage[newPos.x, newPos.y].layer2.transform, 0f, ()=>{
														m_gridBackImage[newPos.x, newPos.y].layer2.gameObject.SetActive(true);
													m_gridBackImage[newPos.x, newPos.y].layer2.spriteName = "SelfGrowBlock";
													});
							});
					}else{
						// Under any other skin the grown block appears at once and plays its
						// ChocolateGrowAnim clip.
						m_gridBackImage[newPos.x, newPos.y].layer2.spriteName = "SelfGrowBlock";
						m_gridBackImage[newPos.x, newPos.y].layer2.gameObject.SetActive(true);
						Animation anim = m_gridBackImage[newPos.x, newPos.y].layer2.gameObject.GetComponent<Animation>();
						anim.Play("ChocolateGrowAnim");
					}					
				}
				m_blockArea.m_chocolateMachinePos = Position.UnAvailablePos;
			}else{
				// Without a machine the growth uses the same immediate sprite and clip.
				m_gridBackImage[newPos.x, newPos.y].layer2.spriteName = "SelfGrowBlock";
				m_gridBackImage[newPos.x, newPos.y].layer2.gameObject.SetActive(true);
				Animation anim = m_gridBackImage[newPos.x, newPos.y].layer2.gameObject.GetComponent<Animation>();
				anim.Play("ChocolateGrowAnim");
				
			}			
			m_blockArea.m_chocolateGrowPos = Position.UnAvailablePos;
		}
		// flamesRising stays true until the longest path has finished. Each path is a cell list
		// whose consecutive pairs play one after another: startTime adds the duration returned by
		// each AddFlyEffect. With hops of 0.3 on a three-cell path the starts are 0 and 0.3 and
		// the path ends at 0.6.
		if(m_blockArea.flamesPaths.Count > 0)
		{
			m_blockArea.flamesRising = true;
			var maxEndTime = 0f;
			//clear alpha on move begin
			for(var i = 0; i < m_blockArea.flamesPaths.Count; i++)
			{
				var startTime = 0f;
				for(var j = 0; j < m_blockArea.flamesPaths[i].Count - 1; j++)
				{
					Position fromPos = m_blockArea.flamesPaths[i][j];
					Position toPos = m_blockArea.flamesPaths[i][j+1];
					var fromBlock = m_blocks[fromPos.x, fromPos.y];
					var toBlock = m_blocks[toPos.x, toPos.y];
					if(fromBlock != null)
					{
						// Both blocks of a hop are made transparent until their own fly callback
						// restores alpha to 1, so only the flying copies are seen.
						fromBlock.m_blockSprite.alpha = 0f;
					}
					if(toBlock != null)
					{
						toBlock.m_blockSprite.alpha = 0f;
					}
					var fromScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[fromPos.x, fromPos.y].trans, this.m_gameHeadUI.CurCamera);
					var toScreenPos = UIToolkits.GetUIObjectScreenPos(m_gridBackImage[toPos.x, toPos.y].trans, this.m_gameHeadUI.CurCamera);
					// When the source cell is a PortalEnd, both effects play in place at their own
					// cells instead of crossing between them.
					if(PlayingStageData.CheckFlag(fromPos.x, fromPos.y, GridFlag.PortalEnd))
					{
						var timerUp = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite,GameUitil.GetSpecialImgStr(TSpecialBlock.Flame), "FlameRisePortal", (Vector3)fromScreenPos, 
									(Vector3)fromScreenPos, 0f, startTime, (Action)( () => {
										if(toBlock != null)
										{
											toBlock.m_blockSprite.alpha = 1f;
										}
									}));
						if(fromBlock != null)
						{
							FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite, GameUitil.CollectColorToIcon( m_blocks[fromPos.x, fromPos.y].color, false), "FlameRisePortal", (Vector3)toScreenPos, 
							(Vector3)toScreenPos, 0f, startTime, (Action)( () => {
								if(fromBlock != null)
								{
									fromBlock.m_blockSprite.alpha = 1f;
								}
							})	);
						}
						startTime += timerUp;
					}else{
					
						// Otherwise the flame flies from source to target while the target block's
						// colour icon flies the other way, which shows the two blocks swapping.
						var timerUp = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite,GameUitil.GetSpecialImgStr(TSpecialBlock.Flame), "FlameRise", (Vector3)fromScreenPos, 
									(Vector3)toScreenPos, 0f, startTime, (Action)( () => {
										if(toBlock != null)
										{
											toBlock.m_blockSprite.alpha = 1f;
										}
									}));
						if(fromBlock != null)
						{
							FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.GameElemSprite, GameUitil.CollectColorToIcon( m_blocks[fromPos.x, fromPos.y].color, false), "FlameDrop", (Vector3)toScreenPos, 
							(Vector3)fromScreenPos, 0f, startTime, (Action)( () => {
								if(fromBlock != null)
								{
									fromBlock.m_blockSprite.alpha = 1f;
								}
							})	);
						}
						startTime += timerUp;
					}
				}
				if(startTime > maxEndTime)
				{
					maxEndTime = startTime;
				}
			}
			// The flag is cleared only after maxEndTime, the total time of the slowest path.
			Timer.AddDelayFunc(maxEndTime, () =>{
				m_blockArea.flamesRising = false;
			});
			m_blockArea.flamesPaths.Clear();
		}
		
		// A flash more than 1 second past its startTime is hidden and removed after the loop.
		// Between its start and that point, alpha fades from 0.7 by elapsed over GridFlashTime; if
		// GridFlashTime were 0.5, it would be 0.35 after 0.25 seconds. Entries whose start lies in
		// the future are left untouched.
		if(this.m_showingGridFlashLish.Count > 0)
		{
			List<ShowingGridFlash> showingGridFlashTolist = new List<ShowingGridFlash>();
			foreach(var showingGridFlash in m_showingGridFlashLish)
			{
				var gridSprites = this.m_gridBackImage[showingGridFlash.pos.x, showingGridFlash.pos.y];
				if(Timer.GetGameTimeSinceStartUp() - showingGridFlash.startTime > 1f)
				{
					gridSprites.layerFlash.gameObject.SetActive(false);
					showingGridFlashTolist.Add(showingGridFlash);
					continue;
				}
				else if(Timer.GetGameTimeSinceStartUp() > showingGridFlash.startTime)
				{
					if(!gridSprites.layerFlash.gameObject.activeSelf)
					{
						gridSprites.layerFlash.gameObject.SetActive(true);
					}
					gridSprites.layerFlash.color = new Color(1f, 1f, 1f, 0.7f*(1f - (Timer.GetGameTimeSinceStartUp() - showingGridFlash.startTime)/CapsConfig.GridFlashTime));
				}
			}
			if(showingGridFlashTolist.Count > 0)
			{
				for(int i=0;i< showingGridFlashTolist.Count;i++)
				{
					m_showingGridFlashLish.Remove(showingGridFlashTolist[i] );
				}
				showingGridFlashTolist.Clear();
			}
		}


        // This debug overlay labels every cell with nonzero GridData with its "i, j" coordinates.
        // It renames each block's transform to "(i,j)" only when the name differs.
        if (GlobalVars.ShowXYInfo)
        {
            for (int i = BlockXStart; i <= BlockXEnd; i++)
            {
                for (int j = BlockYStart; j <= BlockYEnd; j++)
                {
                    if (PlayingStageData.GridData[i, j] > 0L)
                    {
                        UIDrawer.Singleton.DrawText(string.Concat(new object[]
                        {
                            i, 
                            ", ", 
                            j
                        }), (int)GetXPos(i) - 15, (int)GetYPos(i, j) - 10, string.Concat(new object[]
                        {
                            i, 
                            ", ", 
                            j
                        }), null, 20);
                    }
                    if (this.m_blocks[i, j] != null)
                    {
                        if (this.m_blocks[i, j].m_blockTransform.name != "(" + i + "," + j + ")")
                        {
                            this.m_blocks[i, j].m_blockTransform.name = "(" + i + "," + j + ")";
                        }
                    }
                }
            }
        }
        // This debug overlay labels the cells carrying the flag chosen by GlobalVars.EditingGrid
        // with their hp.
        if (GlobalVars.ShowFlagInfo)
        {
            for (int k = BlockXStart; k <= BlockXEnd; k++)
            {
                for (int l = BlockYStart; l <= BlockYEnd; l++)
                {
                    if (PlayingStageData.CheckFlag(k, l, (GridFlag)GlobalVars.EditingGrid))
                    {
                        UIDrawer.Singleton.DrawText(string.Concat(new object[]
                        {
                            k, 
                            ", ", 
                            l
                        }), (int)GetXPos(k) - 15, (int)GetYPos(k, l) - 10, "hp:" + this.m_blockArea.m_gridDatas[k, l].hp.ToString(), null, 20);
                    }
                }
            }
        }
		// The flash spreads from m_flashBlockStartPos for 2 seconds and skips the origin cell. A
		// block starts at its grid distance times m_flashInterval, brightens for 0.1 seconds and
		// fades for 0.1. At distance 5 from (0,0), for example (3,4), and with an interval of 0.1,
		// it starts at 0.5, peaks at 0.6 and ends at 0.7.
		if(m_flashBlockStartTime > 0f)
		{
			if(Timer.GetGameTimeSinceStartUp() - m_flashBlockStartTime < 2f)
			{
				var time = Timer.GetGameTimeSinceStartUp() - m_flashBlockStartTime;
				for(int i = BlockXStart; i <= BlockXEnd; i++)
				{
					for(int j = BlockYStart; j <= BlockYEnd; j++)
					{
						if(m_blocks[i,j] != null)
						{
							if(i == m_flashBlockStartPos.x && j == m_flashBlockStartPos.y )
							{
								continue;
							}
							float beginTime = Mathf.Sqrt((float)((i - m_flashBlockStartPos.x)*(i - m_flashBlockStartPos.x) + (j - m_flashBlockStartPos.y)*(j - m_flashBlockStartPos.y)))*m_flashInterval;
							if(time > beginTime && time < (beginTime + 0.2f))
							{
								m_blocks[i,j].m_addColorSprite.gameObject.SetActive(true);
								if(time - beginTime < 0.1f )
								{
									m_blocks[i,j].m_addColorSprite.alpha = (time - beginTime)/0.1f;
								}
								else
								{
									m_blocks[i,j].m_addColorSprite.alpha = (0.2f - (time - beginTime))/0.1f;
								}
							}
						}
					}
				}
				
			}else{
				// After 2 seconds every add-colour sprite is hidden, and resetting the start time
				// to 0 stops this section until the next flash.
				for(int i = BlockXStart; i <= BlockXEnd; i++)
				{
					for(int j = BlockYStart; j <= BlockYEnd; j++)
					{
						if(m_blocks[i,j] != null)
						{
							m_blocks[i,j].m_addColorSprite.gameObject.SetActive(false);
						}
					}
				}
				m_flashBlockStartTime = 0f;
			}
		}
        // The main pass covers cells with nonzero GridData. Blocks that are eating skip Update and
        // the crop logic, but they are still positioned below.
        for (int m = BlockXStart; m <= BlockXEnd; m++)
        {
            for (int n = BlockYStart; n <= BlockYEnd; n++)
            {
                if (PlayingStageData.GridData[m, n] != 0L)
                {
                    if (this.m_blocks[m, n] != null)
                    {
                        GameBlock gameBlock = this.m_blocks[m, n];
                        if (!gameBlock.IsEating())
                        {
                            gameBlock.Update();
							// A drop-down animation is stopped and disabled once it has run for
							// more than 1 second.
							if(gameBlock.m_dropDownStartTime > 0f && Timer.GetGameTimeSinceStartUp() - m_blocks[m, n].m_dropDownStartTime > 1f)
							{
								gameBlock.m_animation.Stop();
								gameBlock.m_animation.enabled = false;
								gameBlock.m_dropDownStartTime = 0f;
							}
                            // A block that moves only vertically with a negative y_move is still
                            // sliding in from above. rowsAbove is its offset in rows, and the
                            // 0.001 keeps an exact multiple from rounding up a row. If BLOCKHEIGHT
                            // were 80, a y_move of -120 would give a rowsAbove of 1.499 and a rowY
                            // of n - 2.
                            if (gameBlock.y_move < 0 && gameBlock.x_move == 0)
                            {
                                float rowsAbove = -(float)gameBlock.y_move / BLOCKHEIGHT - 0.001f;
                                int rowY = n - (int)Mathf.Ceil(rowsAbove);
                                gameBlock.m_blockSprite.fillAmount = 1f;
                                gameBlock.m_blockSprite.type = UIBasicSprite.Type.Filled;
                                // While the block is above its m_invisibleBeforeY row it stays
                                // fully cropped and narrowed to 0.7. Reaching that row resets the
                                // threshold to -1.
                                if (rowY < gameBlock.m_invisibleBeforeY)
                                {
                                    gameBlock.m_blockSprite.fillAmount = 0f;
                                    gameBlock.m_blockSprite.transform.localScale = new Vector3(0.7f, 1f, 1f);
                                }
                                else
                                {
                                    gameBlock.m_invisibleBeforeY = -1;
                                    // The block straddles the top edge of the board when the row
                                    // it overlaps is off the board or empty and the row below is
                                    // real. The short-circuit on rowY == -1 keeps GridData from
                                    // being indexed at -1.
                                    if (rowY == -1 || PlayingStageData.GridData[m, rowY] == 0L)
                                    {
                                        if (PlayingStageData.GridData[m, rowY + 1] != 0L)
                                        {
                                            // The fraction above the edge is cropped away. In the
                                            // 1.499 example, 0.499 is hidden and fillAmount is
                                            // 0.501.
                                            float hiddenPart = rowsAbove - Mathf.Floor(rowsAbove);
                                            gameBlock.m_blockSprite.fillAmount = 1f - hiddenPart;
                                            // At a portal exit the mirror sprite shows the
                                            // remaining part at the portal's source cell, found in
                                            // PortalToMap under the key n*10+m.
                                            if (PlayingStageData.CheckFlag(m, n, GridFlag.PortalEnd) && gameBlock.m_mirrorSprite != null)
                                            {
                                                gameBlock.m_mirrorSprite.fillAmount = 1f - gameBlock.m_blockSprite.fillAmount;
                                                Position position=PlayingStageData.PortalToMap[n*10+m].from;
                                                gameBlock.m_mirrorSprite.transform.localPosition = new Vector3(GetXPos(position.x), -(gameBlock.y_move + GetYPos(position.x, position.y+1)), 0f);
                                                float mirrorScaleX;
                                                // The mirror's horizontal scale is 0.55 + 0.45×fill
                                                // at fill 0.5 or more, so 0.5 gives 0.775. Below 0.5
                                                // it is 1 − 0.45×fill, so 0.4 gives 0.82.
                                                if (gameBlock.m_mirrorSprite.fillAmount >= 0.5f)
                                                {
                                                    mirrorScaleX = gameBlock.m_mirrorSprite.fillAmount * 0.45f + 0.55f;
                                                }
                                                else
                                                {
                                                    mirrorScaleX = 1f - gameBlock.m_mirrorSprite.fillAmount * 0.45f;
                                                }
                                                gameBlock.m_mirrorSprite.transform.localScale = new Vector3(mirrorScaleX, 1f, 1f);
                                            }
                                            float x;
                                            // The block's width maps fill 0.25–1 onto scale
                                            // 0.55–1, so 0.625 gives 0.775; below 0.25 it stays at
                                            // 0.7.
                                            if (gameBlock.m_blockSprite.fillAmount > 0.25f)
                                            {
                                                x = (gameBlock.m_blockSprite.fillAmount - 0.25f) * 0.45f / 0.75f + 0.55f;
                                            }
                                            else
                                            {
                                                x = 0.7f;
                                            }
                                            gameBlock.m_blockSprite.transform.localScale = new Vector3(x, 1f, 1f);
                                        }
                                        else
                                        {
                                            // When both rows are empty the block is hidden
                                            // entirely.
                                            gameBlock.m_blockSprite.fillAmount = 0f;
                                            gameBlock.m_blockSprite.type = UIBasicSprite.Type.Filled;
                                            gameBlock.m_blockSprite.transform.localScale = new Vector3(0.7f, 1f, 1f);
                                        }
                                    }
                                    // The shadow darkens with the visible part, up to 0.4 alpha at
                                    // full fill.
                                    gameBlock.m_shadowSprite.color = new Color(0f, 0f, 0f, 0.4f * this.m_blocks[m, n].m_blockSprite.fillAmount);
                                }
                            }
                            else
                            {
                                // Outside the sliding-in case, any mirror sprite is hidden and
                                // queued in m_freeShadowSpriteList for reuse, and the block
                                // returns to a full, simple, unscaled sprite.
                                if (gameBlock.m_mirrorSprite != null)
                                {
                                    gameBlock.m_mirrorSprite.gameObject.SetActive(false);
                                    this.m_freeShadowSpriteList.Enqueue(this.m_blocks[m, n].m_mirrorSprite);
                                    gameBlock.m_mirrorSprite = null;
                                }
                                gameBlock.m_blockSprite.fillAmount = 1f;
                                gameBlock.m_blockSprite.type = UIBasicSprite.Type.Simple;
                                gameBlock.m_blockSprite.transform.localScale = new Vector3(1f, 1f, 1f);
                                gameBlock.m_shadowSprite.color = new Color(0f, 0f, 0f, 0.4f);
                            }
                        }
                        if (gameBlock.CurState == BlockState.Eating)
                        {
                            // A block eaten by a generated special slides from its own cell toward
                            // eatLinePos over EatTime. Mathf.Lerp clamps its factor, so the block
                            // stops at the target.
                            if (gameBlock.m_bEatByGenSpecial){
                                float xTime = Timer.GetGameTimeSinceStartUp() - gameBlock.m_eatStartTime;
                                float from_X=GetXPos(m);
                                float to_X=GetXPos(gameBlock.eatLinePos.x);
                                float from_Y=GetYPos(m,n);
                                float to_Y=GetYPos(gameBlock.eatLinePos);
                                gameBlock.m_blockTransform.localPosition = new Vector3(Mathf.Lerp(from_X, to_X, xTime/CapsConfig.Instance.EatTime), -Mathf.Lerp(from_Y,to_Y, xTime/CapsConfig.Instance.EatTime), 0f);
                            }else{
                                // Local y is the negated sum of the cell's y, y_move and impact
                                // offset; x adds the offsets directly.
                                gameBlock.m_blockTransform.localPosition = new Vector3(GetXPos(m) + gameBlock.x_move + gameBlock.m_impactMove.x, -(gameBlock.y_move + gameBlock.m_impactMove.y + GetYPos(m, n)), 0f);
                            }
                        }
                        else
                        {
                            gameBlock.m_blockTransform.localPosition = new Vector3(GetXPos(m) + gameBlock.x_move + gameBlock.m_impactMove.x, -(gameBlock.y_move + gameBlock.m_impactMove.y + GetYPos(m, n)), 0f);
                        }
						// Time bomb clipping is refreshed only when the sprite is fully shown, so
						// it does not fight the crop above.
						if(gameBlock.special == TSpecialBlock.TimeBomb && gameBlock.m_blockSprite.fillAmount == 1f)
						{
							gameBlock.RefreshTimeBombSpriteClip();
						}
                    }
                    // In edit mode the cell's ExtendBirths entries are drawn as 20×20 icons. The
                    // first four run across the top-left corner at x offsets 0, 20, 40 and 60, and
                    // index 4 onward stacks downward, so index 4 is drawn 20 below the corner.
                    if (GlobalVars.EditStageMode)
                    {
                        var serial = Position.ToInt(m, n);
                        if (PlayingStageData.ExtendBirths[serial] != null)
                        {
                            int index = 0;
                            foreach (var specialBlockValue in PlayingStageData.ExtendBirths[serial])
                            {
                                var specialBlock = (TSpecialBlock)specialBlockValue;
                                var imgStr = GameUitil.GetSpecialImgStr(specialBlock);
                                if(index > 3)
                                {
                                    UIDrawer.Singleton.DrawSprite("InviPortalStart" + serial + "_" + index + "_" + specialBlock.ToString(), (int)GetXPos(m) - 34, (int)GetYPos(m, n) - 34 + (index - 3)*20, imgStr, 20, 20, null);
                                }else{
                                    UIDrawer.Singleton.DrawSprite("InviPortalStart" + serial + "_" + index + "_" + specialBlock.ToString(), (int)GetXPos(m) - 34 + (index)*20, (int)GetYPos(m, n) - 34, imgStr, 20, 20, null);
                                }
                                index++;
                            }
                        }
                    }
                }
            }
        }
        // The editor shows both mode strings and labels each portal's two ends with their
        // coordinates, with each end also tagged with the coordinates of the opposite end.
        if (GlobalVars.EditStageMode)
        {
            UIDrawer.Singleton.DrawText("EditModeStr", 100, 50, GlobalVars.EditStageModeStr, null);
            UIDrawer.Singleton.DrawText("EditModeStr1", 100, 100, GlobalVars.EditGridModeStr, null);
            foreach (var kv in PlayingStageData.PortalToMap)
            {
                UIDrawer.Singleton.DrawText(kv.Value.from.x + ", " + kv.Value.from.y, (int)GetXPos(kv.Value.from.x) - 15, (int)GetYPos(kv.Value.from.x, kv.Value.from.y) - 10, kv.Value.from.x + ", " + kv.Value.from.y, null, 20);
                UIDrawer.Singleton.DrawText(kv.Value.to.x + ", " + kv.Value.to.y, (int)GetXPos(kv.Value.to.x) - 15, (int)GetYPos(kv.Value.to.x, kv.Value.to.y) - 10, kv.Value.to.x + ", " + kv.Value.to.y, null, 20);
                UIDrawer.Singleton.DrawText("InviPortalStart" + kv.Key, (int)GetXPos(kv.Value.from.x) - 10,(int)GetYPos(kv.Value.from.x, kv.Value.from.y) + 40, kv.Value.to.x + "," + kv.Value.to.y, null, 20);
                UIDrawer.Singleton.DrawText("InviPortalStart" + kv.Value.from.ToInt(), (int)GetXPos(kv.Value.to.x) - 10, (int)GetYPos(kv.Value.to.x, kv.Value.to.y) - 60, kv.Value.from.x + ","  + kv.Value.from.y, null, 20);
            }
        }

        // Drawing depth 5 applies to the extra-score sprite drawn next.
        UIDrawer.Singleton.CurDepth = 5;
        if (this.m_gettingExtraScore)
        {
            UIDrawer.Singleton.DrawSprite(PurchasedItem.ItemPreGame_AddBomb.ToString(), 100, 100, PurchasedItem.ItemPreGame_AddBomb.ToString(), 0, 0);
        }
		//高亮冰块
		if(PlayingStageData.JellyCount > 0 
			&& m_blockArea.PlayingStageData.GetJellyCount() <= 3
			&& m_blockArea.PlayingStageData.GetJellyCount() > 0
			&& m_blockArea.PlayingStageData.MinBeeCount == 0)
		{
			// The jelly highlight runs while the stage has jellies, 1 to 3 remain and MinBeeCount
			// is 0. A zero start time marks the first frame, and layer4 is activated only then.
			// Alpha is a 1-second triangle wave on Unity's real time, which Time.timeScale does
			// not affect: 250 ms gives 0.5, 500 ms gives 1 and 750 ms gives 0.5.
			var showKeepPingPong = false;
			if(m_keepPingPongIceTipStartTime == 0f)
			{
				m_keepPingPongIceTipStartTime = Time.realtimeSinceStartup;
				showKeepPingPong = true;
			}
			var tmp = (((int)((Time.realtimeSinceStartup-m_keepPingPongIceTipStartTime)*1000))%1000);
			float alpha = 0f;
			if(tmp < 500)
			{
				alpha = tmp/500f;
			}else if ( tmp < 1000)
			{
				alpha = (1000-tmp)/500f;
			}
			for(int i = BlockXStart; i <= BlockXEnd; i++)
			{
				for(int j = BlockYStart; j <= BlockYEnd; j++)
				{
					// Only cells flagged Jelly or JellyDouble are pulsed.
					if(PlayingStageData.CheckFlag(i, j, GridFlag.Jelly) || PlayingStageData.CheckFlag(i, j, GridFlag.JellyDouble))
					{
						if(showKeepPingPong)
						{
							m_gridBackImage[i, j].layer4.gameObject.SetActive(true);
						}
						m_gridBackImage[i, j].layer4.alpha = alpha;
					}
				}
			}
		}
	}
}
