using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.Analytics;

public partial class GameLogic
{
    #region 初始化

    /// <summary>
    /// A seed above -1 overrides the stage seed and is stored back into PlayingStageData. The
    /// default -1 keeps the stage's own seed. A resulting seed of 0 means the generator is seeded
    /// from the level time instead, so InitLogic(0) and a stage whose stored seed is 0 both give a
    /// time-based board.
    /// </summary>
    public void InitLogic (int seed = -1)
    {
        // The challenge head UI is only fetched in challenge mode. In other modes the field keeps
        // whatever it held before, which is why the collect-count loop below checks it for null.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            m_gameChallengeHeadUI = UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead> ();
        // - 0、清除游戏数据（但不清除存储数据）
        m_blockArea.Clear ();

        // Both selection positions are made unavailable so no selection from a previous round
        // survives into the new board.
        SetClickMoveSelectedPos (Position.UnAvailablePos);
        m_touchMoveSelectPos.MakeItUnAvailable ();

        GetFreeItemCount = 0;

        this.m_lastFlashBlockTime = 0;

        m_gameStartTime = 0;

        //测试记录使用
        RuntimeStatistics.dropEndTime = Timer.GetGameTimeSinceStartUp ();
        RuntimeStatistics.noCollectStepCount = 0;
        RuntimeStatistics.wrongMoveCount = 0;
        RuntimeStatistics.wrongMoveTotalCount = 0;
        RuntimeStatistics.noBombStepCount = 0;
        RuntimeStatistics.wrongClickCount = 0;
        RuntimeStatistics.missBombStepCount = 0;
        RuntimeStatistics.getBombCount = 0;
        RuntimeStatistics.getBombKeepCount = 0;
        RuntimeStatistics.thinkTime = 0;

        // Coins and purchase totals are snapshotted at stage start into the runtime statistics.
        RuntimeStatistics.startCoins = LocalUser.Current.Coins;
        RuntimeStatistics.startPayments = PaymentManager.PurchaseInTotal;
        RuntimeStatistics.startPaymentCount = PaymentManager.PurchaseCount;

        PlayingStageData.CopyStageData (GlobalVars.CurStageData, false);

        // Exactly four collect slots are zeroed, both in the stage data and in the counts the head
        // UIs display.
        for (int i = 0; i < 4; i++)
        {
            PlayingStageData.CollectCount[i] = 0;
            m_gameHeadUI.m_collectCountToShow[i] = 0;
            if (m_gameChallengeHeadUI != null)
                m_gameChallengeHeadUI.m_collectCountToShow[i] = 0;
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            // In challenge mode the step limit is reduced by ChallengeModeStepReduce. The reduced
            // value is written back to the global stage data, so later reads of
            // GlobalVars.CurStageData.StepLimit match PlayingStageData.
            PlayingStageData.StepLimit = GlobalVars.CurStageData.StepLimit - CapsConfig.Instance.ChallengeModeStepReduce;
            GlobalVars.CurStageData.StepLimit = PlayingStageData.StepLimit;
        }

        m_gameTransporter.InitLogic ();

        m_canUseColorList.Clear ();
        // The usable colors run from Purple's enum value up to ColorCount inclusive, so ColorCount
        // is read as an enum value, not a count from zero. If ColorCount is Purple's value plus 3,
        // four colors are added.
        for (int i = TypeExtend.ToInt (TBlockColor.Purple); i <= PlayingStageData.ColorCount; i++) {
            m_canUseColorList.Add ((TBlockColor)i);
        }

        // Grid data is refreshed for every cell in the runtime area before any block is created.
        InitIndirectionEatGrid ();
        
        m_gridInstance.SetActive (true);
        foreach (GameObject go in m_angle4DirInstances) {
            go.SetActive (true);
        }

        if (seed > -1) {
            PlayingStageData.Seed = seed;
        } else {
            seed = PlayingStageData.Seed;
        }

        // Example: InitLogic(-1) on a stage with stored seed 0 leaves seed at 0. The generator
        // then gets timeSinceLevelLoad in milliseconds, so each load draws a different board.
        if (seed == 0) {
            m_blockArea.SetSeed ((int)(Time.timeSinceLevelLoad * 1000));
        } else {
            m_blockArea.SetSeed (PlayingStageData.Seed);
        }

        // Exit sprites are processed for nut stages, or when any configured special block has the
        // raw value 19.
        if (PlayingStageData.IsNutStage () || PlayingStageData.SpecialBlock.ContainsValue (19)) {
            ProcessSpecialExitSprites ();
        }
        // - 2、生成传送门
        m_gameTransporter.Clear ();
        // Portals are rebuilt from scratch, and the returned flag is kept on the block area as
        // m_hasAutoPortal.
        m_blockArea.m_hasAutoPortal = m_gameTransporter.GeneratePortalGameObject ();

        // - 4、生成Block
        for (int i = 0; i < m_saveHelpBlocksCount; i++) {
            m_saveHelpBlocks[i].MakeItUnAvailable ();
        }

        #region 生成Block

        CollectionManager.Instance.ClearTempCollect ();

        if (PlayingStageData.IsNutStage ()) {
            PlayingStageData.Nut1Count = 0;
            PlayingStageData.Nut2Count = 0;
        }

        // One draw from the seeded generator picks where the fill starts. Because it comes from
        // the seeded generator, the same seed gives the same starting column.
        int startX = m_blockArea.m_gameSeed.Next ();
        int ax = 0;
        // For nut stages the start column is taken from a valid birth cell. Stages numbered above
        // 200 use cells flagged as Nut birth points, older stages use Normal birth points, and
        // cells with the JellyDouble or ice flag are excluded in both cases.
        if (PlayingStageData.IsNutStage ())
        {
            posContainer.Clear ();
            for (int x = BlockXStart; x <= BlockXEnd; x++)
            {
                for (int y = BlockYStart; y <= BlockYEnd; y++)
                {
                    if (PlayingStageData.LoadedStageNum > 200)
                    {
                        //大于200 读取栅格配置的出生点
                        if (PlayingStageData.CheckBirth (x, y, TSpecialBlock.Nut) && !PlayingStageData.CheckFlag (x, y, GridFlag.JellyDouble | CapsConfig.IceCellGridFlag))
                            posContainer.Add (new Position (x, y));
                    }
                    else
                    {
                        if (PlayingStageData.CheckBirth (x, y, TSpecialBlock.Normal) && !PlayingStageData.CheckFlag (x, y, GridFlag.JellyDouble | CapsConfig.IceCellGridFlag))
                            posContainer.Add (new Position (x, y));
                    }
                }
            }

            if (posContainer.Count > 0)
            {
                // Example: with 3 birth cells and startX 7, index 7 % 3 = 1 is used, and ax is
                // that cell's x.
                ax = posContainer[startX % posContainer.Count].x;
            }
            else
            {
                // Fallback with no birth cells: BlockXStart 1, width 9 and startX 20 give ax = 1 +
                // 20 % 9 = 3, and an error is logged.
                ax = BlockXStart + startX % BlockAreaWidth;
                Debug.LogError ("收集目标是果酱,但没有配置果酱生成点!");
            }

        }
        else
        {
            ax = BlockXStart + startX % BlockAreaWidth;
        }




        int loopCount = 0;
        bool bNeedTry = true;
        bool bHasSpe = false;
        // Pseudo-random mode. The whole board is regenerated until every CreateBlock call succeeds
        // and Help returns true.
        if (PlayingStageData.UseColorArray == 0) //伪随机模式
        {
            while (bNeedTry)
            {
                bNeedTry = false;
                for (int i = 0; i < BlockAreaWidth; i++)
                {
                    // Columns are visited once each, wrapping around. With BlockXStart 1, width 9
                    // and ax 3, i = 0..8 gives x = 4,5,…,9,1,2,3.
                    int x = BlockXStart + ((ax + i) % BlockAreaWidth);
                    for (int y = BlockYStart; y <= BlockYEnd; y++)
                    {
                        // Only cells flagged GenerateCap receive a block at setup.
                        if (PlayingStageData.CheckFlag (x, y, GridFlag.GenerateCap) == false)
                            continue;

                        // A single failed CreateBlock frees the whole board and restarts the fill,
                        // rather than fixing one cell.
                        if (!m_blockArea.CreateBlock (x, y))
                        {
                            bNeedTry = true;
                            break;
                        }
                    }
                    if (bNeedTry)
                    {
                        FreeAllBlocks ();
                        break;
                    }
                }
                // Help also runs after a failed fill, on the freed board. Each false result counts
                // as one retry. After 500 retries the loop stops and keeps whatever the last
                // attempt left.
                if (Help () == false)
                {
                    if (loopCount >= 500)
                    {
                        Debug.Log ("找了500次也没找到可用开局!策划请检查掉落配置!");
                        break;
                    }
                    else
                    {
                        loopCount++;
                        bNeedTry = true;
                        FreeAllBlocks ();
                    }
                }

                // Before a retry, the Nut counter and every priority-level special counter are
                // reset, so counts from the discarded board don't carry into the next attempt.
                if (bNeedTry)
                {
                    m_blockArea.GetSpecialCounter (TSpecialBlock.Nut).Reset ();
                    for (int i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
                        m_blockArea.GetSpecialCounter (GameUitil.SpecialDropPrioritylevel[i]).Reset ();
                }
            }
        }
        else //使用自定义配色的模式
        {
            //初始化颜色
            for (int x = BlockXStart; x <= BlockXEnd; x++)
            {
                for (int y = BlockYStart; y <= BlockYEnd; y++)
                {
                    // Custom-color mode. Only non-zero grid cells that have an entry in ColorArray
                    // get a block. The return value of CreateBlock is not checked here.
                    if (PlayingStageData.GridData[x, y] != 0)
                    {
                        if (PlayingStageData.ColorArray.ContainsKey (Position.ToInt (x, y)))
                        {
                            m_blockArea.CreateBlock (x, y);
                            // The configured color replaces the generated one only when both the
                            // current color and the configured value are at or below Yellow.
                            if (m_blocks[x, y].color <= TBlockColor.Yellow && PlayingStageData.ColorArray[Position.ToInt (x, y)] <= TypeExtend.ToInt (TBlockColor.Yellow))
                            {
                                m_blocks[x, y].color = (TBlockColor)PlayingStageData.ColorArray[Position.ToInt (x, y)];
                                m_blocks[x, y].RefreshBlockSprite ();
                            }
                        }
                    }
                }
            }
            // This mode never runs the retry loop's Help check, so the flag forces the Help call
            // near the end of InitLogic.
            bHasSpe = true;
        }

        //特殊方块
        foreach (KeyValuePair<int, int> item in PlayingStageData.SpecialBlock)
        {
            // Special-block keys pack the cell as y*10 + x. For example, key 47 gives x = 7 and y
            // = 4.
            int x = item.Key % 10;
            int y = item.Key / 10;
            if (m_blocks[x, y] != null)
            {
                // If the generated block already carries a special, its counter is decremented
                // first, including the nut1 or nut2 tally by nutIndex. This keeps counts equal to
                // what is on the board once it is overwritten.
                if (m_blocks[x, y].special != TSpecialBlock.Normal)
                {
                    GameArea.SpecialCounter curCounter = m_blockArea.GetSpecialCounter (m_blocks[x, y].special);
                    curCounter.currentCount--;
                    curCounter.dropDownCount--;
                    if (curCounter.special == TSpecialBlock.Nut)
                    {
                        if (m_blocks[x, y].nutIndex == 1)
                            curCounter.nut1--;
                        if (m_blocks[x, y].nutIndex == 2)
                            curCounter.nut2--;
                    }
                }

                m_blocks[x, y].special = (TSpecialBlock)item.Value;
                m_blocks[x, y].saveSpecial = TSpecialBlock.Normal;
                // The block's pre-special color is kept in saveColor. If the block has no color, a
                // random one is drawn so saveColor is never None.
                m_blocks[x, y].saveColor = m_blocks[x, y].color;
                if (m_blocks[x, y].saveColor == TBlockColor.None)
                {
                    m_blocks[x, y].saveColor = m_blockArea.GetRandomColor ();
                }

                GameArea.SpecialCounter curCounter2 = m_blockArea.GetSpecialCounter (m_blocks[x, y].special);
                // Each placed special raises its counter's current and dropped counts, and records
                // the stage's step limit as the last drop step.
                curCounter2.lastDropStep = PlayingStageData.StepLimit;
                curCounter2.currentCount++;
                curCounter2.dropDownCount++;

                if (!curCounter2.config.hasColor)
                    m_blocks[x, y].color = TBlockColor.None;

                m_blocks[x, y].IndirectionEat = curCounter2.config.needIndirectionEat;
                m_blocks[x, y].specialHitCount = curCounter2.config.hitCount;

                if (m_blocks[x, y].special == TSpecialBlock.TimeBomb)
                {
                    // A per-cell countdown from SpecialBlockNum wins over the stage-wide default
                    // countdown.
                    if (GlobalVars.CurStageData.SpecialBlockNum.ContainsKey (item.Key))
                        m_blocks[x, y].TimeBombCountDown = GlobalVars.CurStageData.SpecialBlockNum[item.Key];
                    else
                        m_blocks[x, y].TimeBombCountDown = GlobalVars.CurStageData.TimeBombCountDown;
                }

                if (m_blocks[x, y].special == TSpecialBlock.SuperVirus)
                {
                    // SuperVirus always gets a hit count of 2, overriding the value just copied
                    // from its config.
                    m_blocks[x, y].specialHitCount = 2;
                }
                else if (m_blocks[x, y].special == TSpecialBlock.Flame)
                {
                    m_blocks[x, y].CurState = BlockState.Locked;
                }


                bHasSpe = true;
                m_blocks[x, y].RefreshBlockSprite ();

                // The lock state is initialised from the cell's raw grid value, after the special
                // and sprite are set.
                m_blocks[x, y].InitLockState (PlayingStageData.GridData[x, y]);
            }
        }

        //全自动根据特效优先级生成方块
        for (int i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
        {
            GameArea.SpecialCounter curCounter = m_blockArea.GetSpecialCounter (GameUitil.SpecialDropPrioritylevel[i]);
            SpecialEditorDropConfig curDropConfig = PlayingStageData.GetSpecialDrop (GameUitil.SpecialDropPrioritylevel[i]);
            if (curDropConfig != null)
            {
                while (curCounter.currentCount < curDropConfig.initNum)
                {
                    Debug.Log (curCounter.special + " Generated!");
                    Position pos = FindRandomPos (TBlockColor.None);
                    // When no free position is found, that special stops generating and the loop
                    // moves on to the next priority.
                    if (!pos.IsAvailable ())
                    {
                        break;
                    }
                    else
                    {
                        if (m_blocks[pos.x, pos.y] != null)
                        {
                            // The special is not placed on a null cell, or when both the new and
                            // the existing special are bombs. The count then stays the same, so
                            // another position is drawn.
                            if (!GameUitil.IsBomb (curCounter.special) || !GameUitil.IsBomb (m_blocks[pos.x, pos.y].special))
                            {
                                m_blocks[pos.x, pos.y].saveSpecial = TSpecialBlock.Normal;
                                m_blocks[pos.x, pos.y].saveColor = m_blocks[pos.x, pos.y].color;
                                m_blocks[pos.x, pos.y].special = curCounter.special;
                                if (!curCounter.config.hasColor)
                                {
                                    m_blocks[pos.x, pos.y].color = TBlockColor.None;
                                }
                                curCounter.currentCount++;
                                curCounter.dropDownCount++;
                                if (curCounter.special == TSpecialBlock.TimeBomb)
                                {
                                    m_blocks[pos.x, pos.y].TimeBombCountDown = GlobalVars.CurStageData.TimeBombCountDown;
                                }

                                m_blocks[pos.x, pos.y].RefreshBlockSprite ();

                                m_blocks[pos.x, pos.y].IndirectionEat = curCounter.config.needIndirectionEat;
                                m_blocks[pos.x, pos.y].specialHitCount = curCounter.config.hitCount;

                                m_blocks[pos.x, pos.y].InitLockState (PlayingStageData.GridData[pos.x, pos.y]);

                                bHasSpe = true;
                            }
                        }
                    }
                }
            }
        }

        // Grid features are set up after all blocks exist, since InitRoundDoor changes the state
        // of blocks on door cells.
        m_blockArea.InitFlowers ();

        InitJetBottle ();           //喷水瓶
        InitTreasureBox ();         //百变单品盒
        InitFishBirth ();           //鱼的出生点
        InitRoundDoor ();           //轮转门
        InitRopes();                //绳索

        DrawGridImg ();
        ProcessAngles4Dir ();
        ClearSelected ();

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
            m_gameChallengeHeadUI.Reset ();
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            m_gameHeadUI.Reset ();

            RiddleManager.Singleton.StatisticsGameBegin ();
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            m_gameHeadUI.Reset ();
            //TalkingData
            if (LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1] == 0 && GameEnviroment.Instance.EnableGA)
                AnalyticsEvent.LevelStart (string.Format ("CookyLevel{0:D3}", GlobalVars.CurStageNum), GlobalVars.CurStageNum);
            TDGAMission.OnBegin (string.Format ("CookyLevel{0:D3}", GlobalVars.CurStageNum));
        }
        UIFTUE ftueUI = UIWindowManager.Singleton.GetUIWindow<UIFTUE> ();
        ftueUI.ResetFTUEStep ();

        // Pre-game items are added only when bHaveFtue is false.
        if (!bHaveFtue)
            AddPreGameItems ();

        // Each big-grid map entry gives a config id as its value and a packed position as its key.
        foreach (var item in GlobalVars.CurStageData.BigGridsMap)
        {
            BigGridData grid = CapsConfig.Instance.GetBigGridData (item.Value);
            AddBigGrid (grid, Position.CreatePosition (item.Key));
        }

        RefreshBigGrids ();

        // Help runs again only if the board was changed after the retry loop's last check: by
        // specials, or by custom coloring that was never checked.
        if (bHasSpe)
            Help ();

        // Game speed 1 resumes the game in case it was left paused, and the exchange-item mode is
        // cleared.
        CapsConfig.Instance.GameSpeed = 1;
        m_isUsingExchangeItem = false;

        UIWindowManager.Singleton.GetUIWindow<UIGameBottom> ().Reset ();

        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                GameBlock curBlock = m_blocks[i, j];
                if (curBlock != null && curBlock.special == TSpecialBlock.TimeBomb)
                {
                    // Time-bomb HP displays start fully transparent.
                    curBlock.m_hp.SetAlpha (0);
                }
            }
        }

        m_blockArea.CalcPowerDownAndGridElements ();

        #endregion

        // The start step is recorded after the challenge-mode reduction, so it matches the limit
        // actually played.
        RuntimeStatistics.startStep = PlayingStageData.StepLimit;

        PrepareBackground ();
    }

    /// <summary>
    /// Calls RefreshGridData for every cell of the runtime bounding box. If CalcRuntimeGameArea
    /// found no cells, the box is empty and nothing runs.
    /// </summary>
    void InitIndirectionEatGrid ()
    {
        for (int x = BlockXStart; x <= BlockXEnd; x++) 
        {
            for (int y = BlockYStart; y <= BlockYEnd; y++)
            {
                m_blockArea.RefreshGridData (x, y);
            }
        }
    }

    /// <summary>
    /// The bottle object for a cell is created once and then reused on later InitLogic calls, and
    /// only its sprite and grid data are reset. An exception for one entry is logged with its
    /// coordinates and the remaining bottles are still set up.
    /// </summary>
    void InitJetBottle ()
    {
        if (PlayingStageData.JetBottles != null && PlayingStageData.JetBottles.Count > 0)
        {
            foreach (var item in PlayingStageData.JetBottles)
            {
                Position center = Position.CreatePosition (item.Key);
                int x = center.x;
                int y = center.y;
                try
                {
                    if (m_gridBackImage[x, y].bottle == null)
                    {
                        m_gridBackImage[x, y].bottle = UIToolkits.Instantiate (m_jetbottle).transform;
                        m_gridBackImage[x, y].bottle.transform.parent = m_gridInstance.transform.parent;
                        // The y position is negated, matching how the other grid overlays here are
                        // placed.
                        m_gridBackImage[x, y].bottle.transform.localPosition = new Vector3 (GetXPos (x), - GetYPos (x, y), 0);
                        m_gridBackImage[x, y].bottle.transform.localScale = m_gridInstance.transform.localScale;
                        m_gridBackImage[x, y].bottleImg = m_gridBackImage[x, y].bottle.Find ("Body/Img").GetComponent<UISprite> ();
                    }
                    m_gridBackImage[x, y].bottleImg.width = 68;
                    m_gridBackImage[x, y].bottleImg.height = 68;

                    // The sprite name is built from the bottle's configured value. The same value
                    // becomes the cell's gridColor, and the cell's hp is set to 3.
                    m_gridBackImage[x, y].bottleImg.spriteName = "Bottle" + PlayingStageData.JetBottles[Position.ToInt (x, y)] + "_0";
                    m_gridBackImage[x, y].bottleImg.gameObject.SetActive(true);

                    m_blockArea.m_gridDatas[x, y].hp = 3;
                    m_blockArea.m_gridDatas[x, y].gridColor = (TBlockColor)PlayingStageData.JetBottles[Position.ToInt (x, y)];
                    m_gridBackImage[x, y].bottle.gameObject.SetActive(true);
                }
                catch
                {
                    Debug.LogError (x + "," + y);
                }
            }
        }
    }

    void InitTreasureBox ()
    {
        if (PlayingStageData.TreasureBoxes != null && PlayingStageData.TreasureBoxes.Count > 0)
        {
            // The position list is rebuilt when the stage has boxes and cleared otherwise, so
            // boxes from a previous stage do not remain.
            m_treasureBoxsPos = new List<Position> ();
            foreach (var item in PlayingStageData.TreasureBoxes)
            {
                Position center = Position.CreatePosition (item.Key);
                int x = center.x;
                int y = center.y;
                try
                {
                    // The configured value becomes the cell's hp.
                    m_blockArea.m_gridDatas[x, y].hp = PlayingStageData.TreasureBoxes[Position.ToInt (x, y)];
                    m_treasureBoxsPos.Add (center);
                }
                catch
                {
                    Debug.LogError (x + "," + y);
                }
            }
        }
        else if (m_treasureBoxsPos != null)
        {
            m_treasureBoxsPos.Clear ();
        }
    }

    void InitFishBirth ()
    {
        if (PlayingStageData.FishBirths != null && PlayingStageData.FishBirths.Count > 0)
        {
            foreach (var item in PlayingStageData.FishBirths)
            {
                Position center = Position.CreatePosition (item.Key);
                int x = center.x;
                int y = center.y;
                try
                {
                    // Each fish birth cell's hp is set from its configured value. Unlike boxes and
                    // doors, no position list is kept.
                    m_blockArea.m_gridDatas[x, y].hp = PlayingStageData.FishBirths[Position.ToInt (x, y)];
                }
                catch
                {
                    Debug.LogError (x + "," + y);
                }
            }
        }
    }

    void InitRoundDoor ()
    {
        if (PlayingStageData.RoundDoors != null && PlayingStageData.RoundDoors.Count > 0)
        {
            m_roundDoorPos = new List<Position> ();
            foreach (var item in PlayingStageData.RoundDoors)
            {
                Position center = Position.CreatePosition (item.Key);
                int x = center.x;
                int y = center.y;
                try
                {
                    // Each door entry is read as [open flag, where 1 means open; open round; close
                    // round]. The current round comes from DoorsData's first element, and only
                    // when that table has an entry for the cell.
                    m_blockArea.m_gridDatas[x, y].doorOpen = PlayingStageData.RoundDoors[Position.ToInt (x, y)][0] == 1 ? true : false;
                    m_blockArea.m_gridDatas[x, y].doorOpenRound = PlayingStageData.RoundDoors[Position.ToInt (x, y)][1];
                    m_blockArea.m_gridDatas[x, y].doorCloseRound = PlayingStageData.RoundDoors[Position.ToInt (x, y)][2];
                    if (PlayingStageData.DoorsData != null && PlayingStageData.DoorsData.Count > 0 && PlayingStageData.DoorsData.ContainsKey(Position.ToInt(x, y)))
                        m_blockArea.m_gridDatas[x, y].doorRound = PlayingStageData.DoorsData [Position.ToInt (x, y)][0];

                    m_roundDoorPos.Add (center);

                    // A block on a closed door is Locked and one on an open door is Normal. This
                    // runs after special setup, so it overrides any state set there for that
                    // block.
                    if (m_blocks[x, y] != null)
                    {
                        if (!m_blockArea.m_gridDatas[x, y].doorOpen)
                        {
                            m_blocks[x, y].CurState = BlockState.Locked;
                        }
                        else
                        {
                            m_blocks[x, y].CurState = BlockState.Normal;
                        }
                    }
                }
                catch
                {
                    Debug.LogError (x + "," + y);
                }
            }
        }
        else if (m_roundDoorPos != null)
        {
            m_roundDoorPos.Clear ();
        }
    }
    
    void InitRopes()
    {
        // For each rope cell, a sprite is created for each listed direction other than Left and
        // Up, and at most once per direction.
        if (PlayingStageData.Ropes.Count > 0)
        {
            foreach (var item in PlayingStageData.Ropes)
            {
                Position center = Position.CreatePosition(item.Key);
                int x = center.x;
                int y = center.y;
                if (m_gridBackImage[center.x, center.y] != null)
                {
                    foreach (var dir in item.Value)
                    {
                        if (m_gridBackImage[x, y].ropes == null)
                            m_gridBackImage[x, y].ropes = new Dictionary<TDirection, UISprite>();

                        if (dir != TDirection.EDir_Left && dir != TDirection.EDir_Up && !m_gridBackImage[x, y].ropes.ContainsKey(dir))
                        {
                            Transform ropeTrans = UIToolkits.Instantiate(m_rope).transform;
                            UISprite rope = ropeTrans.GetComponent<UISprite>();
                            ropeTrans.parent = m_gridInstance.transform.parent;
                            ropeTrans.localPosition = new Vector3(GetXPos(x), -GetYPos(x, y), 0);
                            ropeTrans.localScale = m_gridInstance.transform.localScale;
                            ropeTrans.localEulerAngles = Vector3.zero;
                            m_gridBackImage[x, y].ropes.Add(dir, rope);
                            if (dir == TDirection.EDir_Down)
                            {
                                // A Down rope is moved down by half a block height. A Right rope
                                // is turned 90 degrees and moved right by half a block width.
                                ropeTrans.LocalPositionY(ropeTrans.localPosition.y - BLOCKHEIGHTHALF);
                            }
                            else if (dir == TDirection.EDir_Right)
                            {
                                ropeTrans.localEulerAngles = new Vector3(0, 0, 90);
                                ropeTrans.LocalPositionX(ropeTrans.localPosition.x + BLOCKWIDTHHALF);
                            }
                        }
                    }
                }
                else
                {
                    // A rope on a cell with no grid background image is only logged and skipped.
                    Debug.LogError("(" + center.x + "," + center.y + ")的绳子配置错误!");
                }
            }
        }
    }

    #endregion

    #region CommonPropertises

    /// <summary>
    /// Forwards to the block area. The setter is empty, so any assignment is discarded.
    /// </summary>
    public GameBlock[,] m_blocks {
        get { return m_blockArea.GetGameBlocks (); }
        private set {
        }
    }

    /// <summary>
    /// Forwards to the block area's stage data. The setter is empty, so assignments are discarded.
    /// </summary>
    public StageData PlayingStageData {
        get { return m_blockArea.PlayingStageData; }
        private set {
        }
    }

    public GameRuntimeStatistics RuntimeStatistics {
        get { return m_blockArea.RuntimeStatistics; }
    }

    public int GetStagePlayTime ()
    {
        // Elapsed play time since m_gameStartTimeReal, truncated to an int.
        return (int)(BaseApplication.BaseSingleton.GetPlayTime () - m_gameStartTimeReal);
    }

    public Position LastGetProgressPos { get; set; }

    /// <summary>
    /// 自动保存现场
    /// </summary>
    public void AutoSave ()
    {
        // Snapshots from a different stage number are dropped, so the stack only holds snapshots
        // of the current stage.
        if (m_autoSave.Count > 0)
        {
            StageData lastSave = m_autoSave.Peek ();
            if (lastSave.LoadedStageNum != GlobalVars.CurStageData.LoadedStageNum)
            {
                m_autoSave.Clear ();
            }
        }

        StageData stage = StageData.CreateStageData ();
        // The snapshot is copied with true, unlike the false used in InitLogic, then pushed onto
        // the undo stack.
        stage.CopyStageData (Singleton.PlayingStageData, true);
        m_autoSave.Push (stage);
    }

    /// <summary>
    /// 读取现场CtrlZ
    /// </summary>
    public void CtrlZ ()
    {
        // The same stage check as AutoSave runs first, so undo never restores another stage's
        // snapshot.
        if (m_autoSave.Count > 0)
        {
            StageData lastSave = m_autoSave.Peek ();
            if (lastSave.LoadedStageNum != GlobalVars.CurStageData.LoadedStageNum)
            {
                m_autoSave.Clear ();
            }
        }

        if (m_autoSave.Count == 0)
        {
            Debug.LogError ("检测不到快照!");
            return;
        }

        // The popped snapshot becomes the global stage data before ClearGame and Init run. Each
        // call therefore steps back one snapshot.
        GlobalVars.CurStageData = m_autoSave.Pop ();

        ClearGame ();
        // The seed is read from the playing stage data after ClearGame and passed to Init.
        Init (Singleton.PlayingStageData.Seed);
        PlayStartEffect ();
    }

    public TGameFailReason GetFailReason ()
    {
        return m_failReason;
    }

    public void SetGameFailReason (TGameFailReason reason)
    {
        m_failReason = reason;
    }

    public TSpecialEffect GetCurSpecialEffect ()
    {
        return m_curSpecialEffect;
    }

    public void StopFTUE ()
    {
        m_bStopFTUE = true;
    }

    #endregion

    #region Effect

    public void EatCage (int x, int y)
    {
        // A stone particle is spawned at the cell. Then the cell's layer2 image is hidden and the
        // eaten-cage count is raised.
        FlyEffectManager.Singleton.AddPartile ("CageEffect", "Stone", (int)GetXPos (x), (int)GetYPos (x, y), m_capsPool.transform);

        m_gridBackImage[x, y].layer2.gameObject.SetActive(false);
        m_eatCageCount++;
    }

    public void EatTreasureBox (int x, int y)
    {
        FlyEffectManager.Singleton.AddPartile ("CageEffect", "Stone", (int)GetXPos (x), (int)GetYPos (x, y), m_capsPool.transform);
    }

    public void AddScoreToShow (int score, int x, int y)
    {
        // Score is accumulated per cell here and shown later in one ShowProgress call.
        m_scoreToShow[x, y] += score;
    }

    public void AddGridFlash (Position pos, float delay = 0)
    {
        // Out-of-range positions, cells with no background image, and JellyDouble cells get no
        // flash.
        if (pos.x >= BlockCountX || pos.y >= BlockCountY || pos.x < 0 || pos.y < 0)
            return;
        if (m_gridBackImage[pos.x, pos.y] == null)
            return;

        if (PlayingStageData.CheckFlag (pos.x, pos.y, GridFlag.JellyDouble))
            return;

        ShowingGridFlash showItem = new ShowingGridFlash ();
        showItem.pos = pos;
        // The flash start time is pushed forward by the delay, so a flash can be scheduled ahead.
        showItem.startTime = Timer.GetGameTimeSinceStartUp () + delay;
        m_showingGridFlashLish.Add (showItem);
    }

    #endregion

    #region Actions&States

    public TGameFlow GetGameFlow ()
    {
        return m_gameFlow;
    }

    public void SetGameFlow (TGameFlow flow)
    {
        // Entering Playing always refreshes dropEndTime, even if the flow was already Playing.
        if (flow == TGameFlow.EGameState_Playing)
        {
            RuntimeStatistics.dropEndTime = Timer.GetGameTimeSinceStartUp ();
        }
        // The flow start time changes only on a real flow change, so setting the same flow again
        // does not restart its timer.
        if (m_gameFlow != flow)
            m_curGameFlowStartTime = Timer.GetGameTimeSinceStartUp ();
        m_gameFlow = flow;
    }

    /// <summary>
    /// Switches to EffectTime through SetGameFlow, then records the effect's own start time and
    /// duration, and resets its step to 0.
    /// </summary>
    public void SetSpecialEffectState (TSpecialEffect special, float duration)
    {
        SetGameFlow (TGameFlow.EGameState_EffectTime);
        m_effectStateDuration = duration;
        m_curStateStartTime = Timer.GetGameTimeSinceStartUp ();
        m_curSpecialEffect = special;
        m_effectStep = 0;
    }

    public void SetSpecialEffectColorAndPos (TBlockColor color, Position pos)
    {
        m_colorToBombLastTime = Timer.GetGameTimeSinceStartUp ();
        m_colorToBomb = color;
        m_curSpecialEffectPos = pos;
    }

    public void ShowProgress (int x, int y)
    {
        // Sends the cell's accumulated score as one progress gain and zeroes it, so a second call
        // does nothing until more score is added.
        if (m_scoreToShow[x, y] > 0)
        {
            AddProgress (m_scoreToShow[x, y], x, y);
            m_scoreToShow[x, y] = 0;
        }
    }

    public int GetProgress ()
    {
        return m_progress;
    }

    public void AddProgress (int progress, int x, int y)
    {
        // Extra-score mode and an active subscription each multiply by 1.2, but never both
        // together. 100 becomes 120, and 7 becomes (int)8.4 = 8.
        if (m_gettingExtraScore)
        {
            progress = (int)(progress * 1.2f);
        }

        if(SubscribeManager.Instance.SubscribeValidity() && !m_gettingExtraScore)
        {
            progress = (int)(progress * 1.2f);
        }

        m_progress += progress;

        // Challenge mode also adds the gain to the challenge score. Normal and riddle modes only
        // update the head UI.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            ChallengeManager.CurrChallengeScore += progress;
            m_gameChallengeHeadUI.OnChangeProgress (progress);
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            m_gameHeadUI.OnChangeProgress (progress);
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            m_gameHeadUI.OnChangeProgress (progress);
        }
        // The popup color is the block's color. Colorless WenXiang and Bee blocks use their own
        // color values, and an empty cell gives None.
        TBlockColor color = TBlockColor.None;
        if (m_blocks[x, y] != null)
        {
            color = m_blocks[x, y].color;
            if (color == TBlockColor.None)
            {
                if (m_blocks[x, y].special == TSpecialBlock.WenXiang)
                    color = TBlockColor.WenXiang;
                if (m_blocks[x, y].special == TSpecialBlock.Bee)
                    color = TBlockColor.Bee;
            }
        }
        AddNumber (progress, (int)GetXPos (x), (int)GetYPos (x, y), color);
        LastGetProgressPos = new Position (x, y);
    }


    #endregion

    #region Action

    public void PauseGame ()
    {
        // Pausing and resuming do nothing while m_bAvailable is false. Speed 0 pauses the game and
        // 1 resumes it.
        if (m_bAvailable == false)
            return;
        CapsConfig.Instance.GameSpeed = 0;
    }

    public void ResumeGame (bool needShowUI = true)
    {
        if (m_bAvailable == false)
            return;
        if (needShowUI)
            ShowUI ();
        CapsConfig.Instance.GameSpeed = 1;
    }

    #endregion

    #region Numbers

    /// <summary>
    /// Effects are reused from the free list when one exists, or created and initialised from
    /// m_numInstance otherwise. In both cases the effect moves to the showing list.
    /// </summary>
    private void AddNumber (int number, int x, int y, TBlockColor color)
    {
        ShowingNumberEffect effect;
        if (m_freeNumberList.Count == 0)
        {
            effect = new ShowingNumberEffect ();
            effect.Init (m_numInstance);
        }
        else
        {
            effect = m_freeNumberList.FirstOrDefault ();
            m_freeNumberList.Remove (effect);
        }

        effect.SetNumber (number, x, y, color);
        m_showingNumberEffectList.Add (effect);
    }

    #endregion

    #region Flowers

    public void RefreshFlowers (int x, int y)
    {
        // The flower background and its three child sprites, Flower0 to Flower2, are created on
        // first use and then reused.
        if (m_gridBackImage[x, y].flowerBg == null)
        {
            m_gridBackImage[x, y].flowerBg = UIToolkits.Instantiate (m_flower).GetComponent<UISprite> ();
            m_gridBackImage[x, y].flowerBg.transform.parent = m_gridInstance.transform.parent;
            m_gridBackImage[x, y].flowerBg.transform.localPosition = new Vector3 (GetXPos (x), - GetYPos (x, y), 0);
            m_gridBackImage[x, y].flowerBg.transform.localScale = m_gridInstance.transform.localScale;
            m_gridBackImage[x, y].flowerBg.width = 68;
            m_gridBackImage[x, y].flowerBg.height = 68;

            m_gridBackImage[x, y].flowerImgs = new List<UISprite> ();
            for (int i = 0; i < 3; i++)
            {
                m_gridBackImage[x, y].flowerImgs.Add (UIToolkits.FindComponent<UISprite> (m_gridBackImage[x, y].flowerBg.transform, "Flower" + i));
            }
        }
        m_gridBackImage[x, y].flowerBg.gameObject.SetActive(true);

        int count = m_blockArea.m_gridDatas[x, y].flowerColor.Count ((p) => {
            return p != TBlockColor.None;
        });
        
        for (int i = 0; i < 3; i++)
        {
            m_gridBackImage[x, y].flowerImgs[i].gameObject.SetActive(true);
            // Empty slots use a 1-based "FlowerEmpty" sprite name. Filled slots use "Flower" plus
            // the color's int value. The color list is assumed to hold at least three entries.
            if (m_blockArea.m_gridDatas[x, y].flowerColor[i] == TBlockColor.None)
            {
                m_gridBackImage[x, y].flowerImgs[i].spriteName = "FlowerEmpty" + (i + 1);
            }
            else {
                m_gridBackImage[x, y].flowerImgs[i].spriteName = "Flower" + m_blockArea.m_gridDatas[x, y].flowerColor[i].ToInt();
            }
        }
    }

    #endregion

    #region RuntimeGameArea
    /// <summary>
    /// Computes the bounding box of all non-zero grid cells. For example, cells only at (2,3) and
    /// (6,8) give X 2..6 and Y 3..8. With no such cells the 999 and -1 starting values stay, so
    /// Start &gt; End and loops over the area do not run.
    /// </summary>
    void CalcRuntimeGameArea ()
    {
        BlockXStart = 999;
        BlockXEnd = -1;
        BlockYStart = 999;
        BlockYEnd = -1;
        for (int x = 0; x < BlockCountX; x++)
        {
            for (int y = 0; y < BlockCountY; y++)
            {
                if (PlayingStageData.GridData[x, y] != 0)
                {
                    if (x < BlockXStart)
                        BlockXStart = x;
                    if (x > BlockXEnd)
                        BlockXEnd = x;
                    if (y < BlockYStart)
                        BlockYStart = y;
                    if (y > BlockYEnd)
                        BlockYEnd = y;
                }
            }
        }
    }
    #endregion
}
