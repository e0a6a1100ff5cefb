/*
 * Sets up a stage's pre-game boosts and the sprites drawn under its blocks. AddPreGameItems takes
 * boosts from four sources in a fixed order: a free start item, a subscription reward, a
 * time-limited rainbow and the items chosen before the stage. It passes each one to
 * AddPregameItem, which turns random plain blocks into special blocks or raises the step limit
 * through AddStep. DrawGridImg walks the board bounds and calls ProcessGridSprites for each cell
 * whose GridData is nonzero. That method creates each cell's floor, jelly, obstacle and door
 * sprites on first need, keeps them in m_gridBackImage and reuses them on later calls, where the
 * exit markers built by ProcessSpecialExitSprites are also kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public partial class GameLogic


{
    /// <summary>
    /// Applies every pending pre-game boost to the freshly built board and clears the pending slots
    /// it handles; the three early returns below leave the method at once, so sources after that
    /// point are skipped for this call.
    /// </summary>
    public void AddPreGameItems()
    {
        // Stage numbers on which the rainbow (AddEatColor) boost is not placed; the other sources
        // below also stop entirely on these stages.
        var noStonePresStage = new List<int>
        {
            409,
            310,
            271,
            285,
            253,
            242,
            174,
            122,
            95, 
            9, 
        };

        // The free start item is applied only in Normal and Riddle flows; in other flows it stays
        // pending.
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                if (noStonePresStage.Contains(GlobalVars.CurStageNum))
                {
                    // On a listed stage a free rainbow is dropped: the slot is cleared and the
                    // method ends without applying anything else.
                    if (GlobalVars.FreeStartStageItem == PurchasedItem.ItemPreGame_AddEatColor)
                    {
                        GlobalVars.FreeStartStageItem = PurchasedItem.None;
                        return;
                    }
                }

                // Cleared after use so a later call does not apply the same free item twice.
                AddPregameItem(GlobalVars.FreeStartStageItem);
                GlobalVars.FreeStartStageItem = PurchasedItem.None;
            }
        }
        // On a listed stage this return also skips the time-limited rainbow and the selected start
        // items, whatever the reward item is.
        if (SubscribeManager.Instance.IsRewardItem())
        {
            if (noStonePresStage.Contains(GlobalVars.CurStageNum)) return;
            AddPregameItem(SubscribeManager.Instance.RewardStageItem);
        }
        // A running time limit on the rainbow item grants one rainbow without touching inventory.
        if (ItemTimeLimitManager.Instance.IsItemLimitActive(PurchasedItem.ItemPreGame_AddEatColor))
        {
            if (noStonePresStage.Contains(GlobalVars.CurStageNum)) return;
            AddPregameItem(PurchasedItem.ItemPreGame_AddEatColor);
        }
        // Each start slot is checked against inventory; a slot with no stock is simply cleared at
        // the end of the iteration.
        for (int i = 0; i < GlobalVars.StartStageItem.Length; i++)
        {
            int itemNum = GameUserItemManager.Instance.GetItemCount(GlobalVars.StartStageItem[i]);
            if (itemNum > 0)
            {
                //use item
                if (noStonePresStage.Contains(GlobalVars.CurStageNum))
                {
                    // A rainbow in a slot on a listed stage clears only that slot and ends the
                    // method, leaving later slots as they were.
                    if (GlobalVars.StartStageItem[i] == PurchasedItem.ItemPreGame_AddEatColor)
                    {
                        GlobalVars.StartStageItem[i] = PurchasedItem.None;
                        return;
                    }
                }
                // Set before UseItem so that call runs with "PreGame" as the current resource
                // source.
                GlobalVars.ResourceSource = "PreGame";
                bool haveUsed = GameUserItemManager.Instance.UseItem(GlobalVars.StartStageItem[i], 1);
                if (haveUsed)
                {
                    // If one unit was taken but the boost could not be placed, one unit is given
                    // back with AddItem, so a failed placement costs nothing.
                    bool isSucceed = AddPregameItem(GlobalVars.StartStageItem[i]);
                    if (!isSucceed)
                    {
                        GameUserItemManager.Instance.AddItem(GlobalVars.StartStageItem[i], 1, 0);
                    }
                }
            }
            // The slot is cleared whether or not the item was held, used or placed.
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
            
        }
    }

    /// <summary>
    /// Draws the background for every cell inside the inclusive block bounds; cells whose GridData
    /// is 0 get no sprites at all.
    /// </summary>
    private void DrawGridImg()
    {
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (PlayingStageData.GridData[i, j] != 0)
                {
                    ProcessGridSprites(i, j);
                }
            }
        }
    }
    /// <summary>
    /// Places one boost on the board and returns whether it took effect. isAds marks a boost
    /// granted by an ad: a bomb then adds only the Bomb without the XBomb, and the use is not
    /// counted in RuntimeStatistics.
    /// </summary>
    public bool AddPregameItem(PurchasedItem item, bool isAds = false)
    {
        bool isSucceed = false;
        // Candidates are cells holding a block with no special type that is not Locked; the target
        // is picked from these.
        var canPutBlocks = new List<Position>();
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_blocks[i, j] != null && m_blocks[i, j].special==0 && m_blocks[i, j].CurState != BlockState.Locked)
                {
                    canPutBlocks.Add(new Position(i,j));
                }
            }
        }

        // With no candidate the method returns false before any statistics are recorded, even for
        // the score and step boosts that do not need a block.
        if (canPutBlocks.Count ==0) return isSucceed;
        {
            // Next(0, Count) yields an index from 0 to Count - 1, so any candidate can be chosen;
            // e.g. with 5 candidates the index is 0 to 4.
            Position pos = canPutBlocks[m_uirandom.Next(0, canPutBlocks.Count)];
            var block = m_blocks[pos.x, pos.y];

            if (item == PurchasedItem.ItemPreGame_AddEatColor)
            {
                // The hint entry records the sprite name, item and cell so the placement can be
                // shown to the player later.
                block.special = TSpecialBlock.Rainbow;
                isSucceed = true;
                m_pregameItemHintBlocks.Add(new PreGameItems { img = "Rainbow", item = item, pos = pos });
            }
            else if (item == PurchasedItem.ItemPreGame_AddBomb)
            {
                block.special = TSpecialBlock.Bomb;
                isSucceed = true;
                // The hint sprite name joins "Bomb" and the block's color number, e.g. color 3
                // gives "Bomb3".
                m_pregameItemHintBlocks.Add(new PreGameItems { img = "Bomb" + m_blocks[pos.x, pos.y].color.ToInt(), item = item, pos = pos });
                // The bomb counter is raised by hand so the board's tally of live bombs includes
                // the placed one.
                m_blockArea.GetSpecialCounter(TSpecialBlock.Bomb).currentCount += 1;
                // Removing the used cell makes the XBomb below land on a different block.
                canPutBlocks.Remove(pos);
                
                // 是额外增加炸弹物品
                if (!isAds)
                {
                    // Second random pick from the remaining candidates, turning a second block
                    // into an XBomb with its own hint and counter update.
                    pos = canPutBlocks[m_uirandom.Next(0, canPutBlocks.Count)];
                    block = m_blocks[pos.x, pos.y];

                    block.special = TSpecialBlock.XBomb;
                    isSucceed = true;
                    m_pregameItemHintBlocks.Add(new PreGameItems { img = "XBomb" + m_blocks[pos.x, pos.y].color.ToInt(), item = item, pos = pos });
                    m_blockArea.GetSpecialCounter(TSpecialBlock.XBomb).currentCount += 1;
                }
            }
            else if (item == PurchasedItem.ItemPreGame_ExtraScore)
            {
                // Only sets the flag; no block is changed by this boost.
                m_gettingExtraScore = true;
            }
            else if (item == PurchasedItem.ItemPreGame_AddItemStep)
            {
                // The header is told the step limit before AddStep raises it by 3, so the shown
                // value is the one before the bonus.
                m_extraStepAdded = 3;
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                    m_gameChallengeHeadUI.OnChangeStep(PlayingStageData.StepLimit);
                else
                    m_gameHeadUI.OnChangeStep(PlayingStageData.StepLimit);
                AddStep(m_extraStepAdded);
                isSucceed = true;
            }
        }
        if (!isAds) {
            // Counted for every non-ad call that had at least one candidate; the cost comes from
            // the item's price in CapsConfig.GameItems, indexed by the enum value.
            RuntimeStatistics.useItemCount++;
            RuntimeStatistics.costCoins += CapsConfig.GameItems[(int)item].Price;
        }
        return isSucceed;
    }
    /// <summary>
    /// Raises the step limit by step in both the stored stage data and the running copy, adds it to
    /// the statistics, and moves each drop counter's lastDropStep forward by the same amount.
    /// </summary>
    public void AddStep(int step)
    {
        GlobalVars.CurStageData.StepLimit += step;
        PlayingStageData.StepLimit += step;
        RuntimeStatistics.addStep += step;
        m_blockArea.GetSpecialCounter(TSpecialBlock.Nut).lastDropStep += step;
        // Every type in SpecialDropPrioritylevel is shifted as well as Nut, so all these counters
        // move together.
        for (int i = 0; i < GameUitil.SpecialDropPrioritylevel.Length; i++)
        {
            m_blockArea.GetSpecialCounter(GameUitil.SpecialDropPrioritylevel[i]).lastDropStep += step;
        }
    }
    /// <summary>
    /// Normal and Riddle share the same track; any other flow starts no music here.
    /// </summary>
    public void PlayMusic()
    {
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            AudioController.PlayMusic("ChallengeGame");
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            AudioController.PlayMusic("GameMusicJelly");
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            AudioController.PlayMusic("GameMusicJelly");
        }
    }

    /// <summary>
    /// Builds or refreshes every background layer of one cell. The layers are: trans from
    /// m_emptyFloor; layer0 floor at depth 0; layer4 tip at depth 1; layer1 jelly at depth 2;
    /// layer2 obstacle at depth 4; and the door. Each sprite is made on first need and reused after
    /// that, so repeated calls only update names, positions and visibility. show sets whether the
    /// jelly layer is visible.
    /// </summary>
    public void ProcessGridSprites(int x, int y, bool show = true)
    {   

        if (m_gridBackImage[x, y].trans == null)
        {
            // The empty-floor object starts inactive; only its position is kept up to date below.
            m_gridBackImage[x, y].trans = UIToolkits.Instantiate(m_emptyFloor).transform;
            m_gridBackImage[x, y].trans.gameObject.SetActive(false);
        }

        // layerFlash is created only on the call that first creates layer0, so a cell gets at most
        // one flash sprite, and that sprite starts hidden.
        if (m_gridBackImage[x, y].layer0 == null)
        {

            GameObject temp = GameObject.Instantiate(m_floor);
            m_gridBackImage[x, y].layer0 = temp.GetComponent<UISprite>();
            // layer0 is parented to the game zone panel, while the other layers use the parent of
            // m_gridInstance.
            m_gridBackImage[x, y].layer0.transform.parent = m_gameZonePanel;
            m_gridBackImage[x, y].layer0.transform.localScale = m_gridInstance.transform.localScale;
            
            if (m_gridBackImage[x, y].layerFlash == null)
            {
                temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layerFlash = temp.GetComponent<UISprite>();
                m_gridBackImage[x, y].layerFlash.transform.parent = m_gridInstance.transform.parent;
                m_gridBackImage[x, y].layerFlash.transform.localScale = m_gridInstance.transform.localScale;
                m_gridBackImage[x, y].layerFlash.transform.localPosition = new Vector3(GetXPosF(x), -GetYPosF(x, y), 0);
                m_gridBackImage[x, y].layerFlash.spriteName = "GridFlash";
                m_gridBackImage[x, y].layerFlash.gameObject.name = "GridFlash";
                m_gridBackImage[x, y].layerFlash.gameObject.SetActive(false);
            }
        }
        m_gridBackImage[x, y].trans.localPosition = new Vector3(GetXPosF(x), -GetYPosF(x, y), 0);
        // The sprite name alternates in a checkerboard: x % 2 is taken first, then added to y,
        // then % 2; e.g. x=3, y=4 gives (4+1)%2 = 1, "Grid1", and x=2, y=4 gives "Grid0".
        m_gridBackImage[x, y].layer0.spriteName = "Grid" + (y + x % 2) % 2;
        m_gridBackImage[x, y].layer0.transform.localPosition = new Vector3(GetXPosF(x), -GetYPosF(x, y), 0);
        m_gridBackImage[x, y].layer0.depth = 0;
        m_gridBackImage[x, y].layer0.gameObject.SetActive(true);

        bool isJelly = false;
        // Jelly, JellyDouble and the flag cast from l are tested in that order, and only the first
        // one set on the cell is drawn.
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Jelly))
        {
            isJelly = true;
            if (m_gridBackImage[x, y].layer1 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer1 = temp.GetComponent<UISprite>();
            }

            // A stage with a bee minimum above zero shows honey even when it also collects syrup;
            // otherwise syrup, then bees, then plain jelly decide the sprite.
            if (PlayingStageData.MinBeeCount > 0)
            {
                m_gridBackImage[x, y].layer1.spriteName = "Honey";
            }
            else if (PlayingStageData.CollectColors.Contains(TBlockColor.Syrup)) m_gridBackImage[x, y].layer1.spriteName = "Syrup1";
            else if (PlayingStageData.CollectColors.Contains(TBlockColor.Bee)) m_gridBackImage[x, y].layer1.spriteName = "Honey";
            else m_gridBackImage[x, y].layer1.spriteName = "Jelly";
            
            // The tip sprite is created hidden and named "JellyTip", and its sprite name is set
            // only when it is created.
            if (m_gridBackImage[x, y].layer4 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer4 = temp.GetComponent<UISprite>();
                m_gridBackImage[x, y].layer4.transform.parent = m_gridInstance.transform.parent;
                m_gridBackImage[x, y].layer4.transform.localScale = m_gridInstance.transform.localScale;
                m_gridBackImage[x, y].layer4.spriteName = "JellySpark";
                m_gridBackImage[x, y].layer4.gameObject.SetActive(false);
                m_gridBackImage[x, y].layer4.gameObject.name = "JellyTip";



            }
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.JellyDouble))
        {
            isJelly = true;
            if (m_gridBackImage[x, y].layer1 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer1 = temp.GetComponent<UISprite>();
            }

            // Double jelly shows "Syrup2" on syrup-collecting stages and "JellyDouble" otherwise;
            // the bee and honey cases do not apply here.
            if (PlayingStageData.CollectColors.Contains(TBlockColor.Syrup)) m_gridBackImage[x, y].layer1.spriteName = "Syrup2";
            else m_gridBackImage[x, y].layer1.spriteName = "JellyDouble";
            if (m_gridBackImage[x, y].layer4 == null)
            {
                 
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer4 = temp.GetComponent<UISprite>();
                m_gridBackImage[x, y].layer4.transform.parent = m_gridInstance.transform.parent;
                m_gridBackImage[x, y].layer4.transform.localScale = m_gridInstance.transform.localScale;
                m_gridBackImage[x, y].layer4.spriteName = "JellyDoubleSpark";
                m_gridBackImage[x, y].layer4.gameObject.SetActive(false);
                m_gridBackImage[x, y].layer4.gameObject.name = "JellyTip";

            }
        }
        else if (PlayingStageData.CheckFlag(x, y, (GridFlag)l))
        {
            isJelly = true;
            if (m_gridBackImage[x, y].layer1 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer1 = temp.GetComponent<UISprite>();
            }

            // This layer uses "FishBirth" for both the cell sprite and its hidden tip, and the
            // tip's object is named "FishBirthTip".
            m_gridBackImage[x, y].layer1.spriteName = "FishBirth";
            if (m_gridBackImage[x, y].layer4 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer4 = temp.GetComponent<UISprite>();
                m_gridBackImage[x, y].layer4.transform.parent = m_gridInstance.transform.parent;
                m_gridBackImage[x, y].layer4.transform.localScale = m_gridInstance.transform.localScale;
                m_gridBackImage[x, y].layer4.spriteName = "FishBirth";
                m_gridBackImage[x, y].layer4.gameObject.SetActive(false);
                m_gridBackImage[x, y].layer4.gameObject.name = "FishBirthTip";

            }
        }

        if (isJelly)
        {

            // Cells that are keys in TransporterToMap get a 60x60 jelly sprite instead of 68x68.
            bool special = PlayingStageData.TransporterToMap.ContainsKey(Position.ToInt(x, y));

            if (special)
            {
                m_gridBackImage[x, y].layer1.width = 60;
                m_gridBackImage[x, y].layer1.height = 60;
            }
            else
            {
                m_gridBackImage[x, y].layer1.width = 68;
                m_gridBackImage[x, y].layer1.height = 68;
            }
        }
        else
        {
            // With no jelly flag, any layers left from an earlier state are hidden rather than
            // destroyed, so they can be reused if the flag returns.
            if (m_gridBackImage[x, y].layer4 != null)
            {
                m_gridBackImage[x, y].layer4.gameObject.SetActive(false);
            }
            if (m_gridBackImage[x, y].layer1 != null)
            {
                m_gridBackImage[x, y].layer1.gameObject.SetActive(false);
            }
        }

        if (m_gridBackImage[x, y].layer1 != null && isJelly)
        {
            m_gridBackImage[x, y].layer1.transform.parent = m_gridInstance.transform.parent;
            m_gridBackImage[x, y].layer1.transform.localPosition = new Vector3(GetXPos(x), -GetYPos(x, y), 0);
            m_gridBackImage[x, y].layer1.transform.localScale = m_gridInstance.transform.localScale;
            m_gridBackImage[x, y].layer1.depth = 2;
            m_gridBackImage[x, y].layer1.gameObject.SetActive(show);
        }

        if (m_gridBackImage[x, y].layer4 != null)
        {
            // The tip follows the floor sprite's position, which uses GetXPosF and GetYPosF, while
            // jelly and obstacle layers use GetXPos and GetYPos.
            m_gridBackImage[x, y].layer4.transform.localPosition = m_gridBackImage[x, y].layer0.transform.localPosition;
            m_gridBackImage[x, y].layer4.depth = 1;
        }

        
        bool isStone = false;
        // Obstacles form one else-if chain, so a cell shows a single obstacle sprite on layer2,
        // the first that matches in the order of Stone to Stone6, Chocolate, ChocolateMachine,
        // Flower, Cage and TreasureBox.
        if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);

                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }
            m_gridBackImage[x, y].layer2.spriteName = "Stone";
            isStone = true;
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone2))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);

                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }
            m_gridBackImage[x, y].layer2.spriteName = "Stone2";
            isStone = true;
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone3))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);

                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }
            m_gridBackImage[x, y].layer2.spriteName = "Stone3";
            isStone = true;
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone4))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);

                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }

            m_gridBackImage[x, y].layer2.spriteName = "Stone4";
            isStone = true;
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone5))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);

                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }

            m_gridBackImage[x, y].layer2.spriteName = "Stone5";
            isStone = true;
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Stone6))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);

                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }

            m_gridBackImage[x, y].layer2.spriteName = "Stone6";
            isStone = true;
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Chocolate))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);

                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }

            m_gridBackImage[x, y].layer2.spriteName = "SelfGrowBlock";
            isStone = true;
        }
         else if (PlayingStageData.CheckFlag(x, y, GridFlag.ChocolateMachine))
        {

            // With a machine prefab set, a new instance is made and stored in chocoMachine;
            // isStone stays false, so the shared layer2 setup below is not applied.
            if (m_chocMachine!=null)
            {
                GameObject temp = GameObject.Instantiate(m_chocMachine);
                m_gridBackImage[x, y].chocoMachine = temp.transform;

                m_gridBackImage[x, y].chocoMachine.transform.parent = m_gridInstance.transform.parent;
                m_gridBackImage[x, y].chocoMachine.transform.localPosition = new Vector3(GetXPos(x), -GetYPos(x, y), 0);
                m_gridBackImage[x, y].chocoMachine.transform.localScale = m_gridInstance.transform.localScale;

                m_gridBackImage[x, y].chocoMachine.gameObject.SetActive(true);
            }
            else
            {
                if (m_gridBackImage[x, y].layer2 == null)
                {
                    GameObject temp = GameObject.Instantiate(m_gridInstance);
                    m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
                }

                m_gridBackImage[x, y].layer2.spriteName = "CreamMaker-5";
                // Without the prefab, the machine is drawn on layer2, and chocoMachine points at
                // that same transform.
                m_gridBackImage[x, y].chocoMachine = m_gridBackImage[x, y].layer2.transform;
                isStone = true;   
            }
         
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Flower))
        {
            // Flowers are drawn by RefreshFlowers, and isStone is not set.
            RefreshFlowers( x,  y);
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.Cage))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }
            // The cage sprite depends on the block inside: a time bomb gives "TimebombCage" plus
            // the color number, any other block gives "Cage" plus the color number. With no block
            // the old name is kept, but the layer is still shown.
            if (m_blocks[x, y] != null)
            {
                if (m_blocks[x,y].special==TSpecialBlock.TimeBomb)
                {
                    m_gridBackImage[x, y].layer2.spriteName = "TimebombCage" + ((int)m_blocks[x, y].color);
                }
                else
                {
                    m_gridBackImage[x, y].layer2.spriteName = "Cage" + ((int)m_blocks[x, y].color);
                }
            }
            
            isStone = true;
        }
        else if (PlayingStageData.CheckFlag(x, y, GridFlag.TreasureBox))
        {
            if (m_gridBackImage[x, y].layer2 == null)
            {
                GameObject temp = GameObject.Instantiate(m_gridInstance);
                m_gridBackImage[x, y].layer2 = temp.GetComponent<UISprite>();
            }

            // The box sprite reflects remaining hit points, e.g. hp 2 gives "Box2".
            m_gridBackImage[x, y].layer2.spriteName = "Box" + m_blockArea.m_gridDatas[x, y].hp;
            isStone = true;

        }

        // Positions, scales and shows the obstacle layer over the jelly layer; a layer2 left from
        // an earlier obstacle is not hidden when no flag matches.
        if (isStone && m_gridBackImage[x, y].layer2 != null)
        {
            m_gridBackImage[x, y].layer2.transform.parent = m_gridInstance.transform.parent;
            m_gridBackImage[x, y].layer2.transform.localPosition = new Vector3(GetXPos(x), -GetYPos(x, y), 0);
            m_gridBackImage[x, y].layer2.transform.localScale = m_gridInstance.transform.localScale;
            m_gridBackImage[x, y].layer2.depth = 4;
            m_gridBackImage[x, y].layer2.gameObject.SetActive(true);
        }


        if (PlayingStageData.CheckFlag(x, y, GridFlag.RoundDoor)) {
            // The door prefab is loaded from Resources and created once per cell, then reused.
            if (m_gridBackImage[x, y].layerDoor == null) 
            {
                GameObject door = GameObject.Instantiate(Resources.Load("GameElements/RoundDoor")) as GameObject;
                m_gridBackImage[x, y].layerDoor = door.transform;
                m_gridBackImage[x, y].layerDoor.transform.parent = m_gridInstance.transform.parent;
                m_gridBackImage[x, y].layerDoor.transform.localPosition = new Vector3(GetXPos(x), -GetYPos(x, y), 0);
                m_gridBackImage[x, y].layerDoor.transform.localScale = m_gridInstance.transform.localScale;
                m_gridBackImage[x, y].layerDoor.gameObject.SetActive(true);
            }

            FramedSprite framedSpriteDoor = m_gridBackImage[x, y].layerDoor.GetComponentInChildren<FramedSprite>();
            if (framedSpriteDoor != null) {
                framedSpriteDoor.GetComponent<UISprite>().depth = 40;
                // doorChange is cleared as soon as it is read, so the open or close animation is
                // set up and restarted only once for each change. Without a change, only the
                // resting sprite is updated.
                if (m_blockArea.m_gridDatas[x, y].doorChange) {
                    m_blockArea.m_gridDatas[x, y].doorChange = false;
                    if (m_blockArea.m_gridDatas[x, y].doorOpen) {
                        framedSpriteDoor.defaultSprite = "DoorOpen";
                        framedSpriteDoor.prefix = "door_open_";
                    } else {
                        framedSpriteDoor.defaultSprite = "DoorClose";
                        framedSpriteDoor.prefix = "door_close_";
                    }
                    framedSpriteDoor.frameCount = 6;
                    framedSpriteDoor.frameRate = 12;
                    framedSpriteDoor.bLoop = false;
                    framedSpriteDoor.ResetToBeginningPos();
                } else {
                    if (m_blockArea.m_gridDatas[x, y].doorOpen) {
                        framedSpriteDoor.defaultSprite = "DoorOpen";
                    } else {
                        framedSpriteDoor.defaultSprite = "DoorClose";
                    }
                }

                //  tips for doors
                Transform tipOpenDoor = UIToolkits.FindComponent<Transform>(m_gridBackImage[x,y].layerDoor.transform, "OpenTip");
                Transform tipCloseDoor = UIToolkits.FindComponent<Transform>(m_gridBackImage[x,y].layerDoor.transform, "CloseTip");

                // A tip shows when the next round reaches the switch round; e.g. an open door with
                // doorRound 2 and doorOpenRound 3 gives 2+1 >= 3, so the close tip shows. A closed
                // door checks doorCloseRound the same way and shows the open tip.
                if (m_blockArea.m_gridDatas[x, y].doorOpen && m_blockArea.m_gridDatas[x, y].doorRound + 1 >= m_blockArea.m_gridDatas[x, y].doorOpenRound) {//門是打開状態，判斷下一轮是否进入關閉状態
                    UIToolkits.SetActive(tipOpenDoor, false);
                    UIToolkits.SetActive(tipCloseDoor, true);

                } else if (!m_blockArea.m_gridDatas[x, y].doorOpen && m_blockArea.m_gridDatas[x, y].doorRound + 1 >= m_blockArea.m_gridDatas[x, y].doorCloseRound) {
                    UIToolkits.SetActive(tipOpenDoor, true);
                    UIToolkits.SetActive(tipCloseDoor, false);
                } else {
                    UIToolkits.SetActive(tipOpenDoor, false);
                    UIToolkits.SetActive(tipCloseDoor, false);
                }
            } else {
                Debug.Log("framedSprite is NULL");
            }
        }
    }

    /// <summary>
    /// Destroys and clears each cell's exit marker; cells whose record is null are skipped.
    /// </summary>
    private void DestorySpecialExitSprites()
    {
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_gridBackImage[i, j] == null) continue;
                if (m_gridBackImage[i, j].specialExit != null)
                {
                    UnityEngine.Object.Destroy(m_gridBackImage[i, j].specialExit);
                    m_gridBackImage[i, j].specialExit = null;
                }
            }
        }
    }
    
    /// <summary>
    /// Both prefabs are loaded once before the loop. Only cells with nonzero GridData are checked,
    /// and the markers made here are removed by DestorySpecialExitSprites.
    /// </summary>
    private void ProcessSpecialExitSprites()
    {
        UnityEngine.Object fruitExitImage = Resources.Load("Effects/FruitExit");
        UnityEngine.Object torchExitImage = Resources.Load("Effects/TorchExit");
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (PlayingStageData.GridData[i, j] != 0)
                {
                    if (PlayingStageData.CheckFlag(i, j, GridFlag.FruitExit))
                    {
                        m_gridBackImage[i, j].specialExit = UnityEngine.Object.Instantiate(fruitExitImage) as GameObject;
                        m_gridBackImage[i, j].specialExit.transform.parent = m_gridInstance.transform.parent;
                        m_gridBackImage[i, j].specialExit.transform.localPosition = new Vector3(GetXPos(i), -GetYPos(i, j), 0);
                        m_gridBackImage[i, j].specialExit.transform.localScale = m_gridInstance.transform.localScale;
                    }
                  
                    // If a cell has both flags, the torch marker replaces the fruit marker in
                    // specialExit.
                    if (PlayingStageData.CheckFlag(i, j, GridFlag.Torch))
                    {
                        m_gridBackImage[i, j].specialExit = UnityEngine.Object.Instantiate(torchExitImage) as GameObject;
                        m_gridBackImage[i, j].specialExit.transform.parent = m_gridInstance.transform.parent;
                        m_gridBackImage[i, j].specialExit.transform.localPosition = new Vector3(GetXPos(i), -GetYPos(i, j), 0);
                        m_gridBackImage[i, j].specialExit.transform.localScale = m_gridInstance.transform.localScale;
                    }
                }
            }
        }
    }

    
}
