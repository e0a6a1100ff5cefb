/*
 * Runs the match-3 play state. It builds the game area and HUD windows, starts the board logic a
 * few frames after init, and forwards frame and physics ticks to GameLogic. It also handles
 * popups, quitting and the back key. PopUpWindow and ClosePopUpWindow wrap the base popup
 * handling: opening pauses play, blurs the board, picks visible HUD items by window type and runs
 * tutorial steps tied to the window. Quitting depends on the current app flow. DoDeInitState
 * clears the game, then chooses map popups, partly at random.
 */
using UnityEngine;
using System;

public class GameStateDefaultImpl : GameState
{
    /// <summary>
    /// Pop up no more hearts.
    /// </summary>
    private UINoMoreHearts m_noMoreHearts;
    /// <summary>
    /// Looked up on the first PopUpStoreUI call and reused by every later call.
    /// </summary>
    private UIStore m_storeUI;
    /// <summary>
    /// Pops up QuitGameUI.
    /// </summary>
    public override void PopUpQuitGameUI(bool confirm = true)
    {
        // With the cloud option on and the stage already finished, the quit request is dropped: no
        // window opens and no map transition happens.
        if (GameEnviroment.Instance.OpenUpltvCloud && GameLogic.Singleton.IsStageFinish())
        {
            return;
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            if (confirm)
            {
                // The button mode is set before ShowConfirm so the box is built with it. The first
                // callback only closes the popup. The second also quits the challenge with data
                // submission.
                UIMessageBox.MessageMode = UIMessageBox.ButtonMode.LeftOk_RightCancle;
                UIMessageBox.ShowConfirm("现在退出会导致挑战进度重置并从第一关重新开始挑战，确定要退出吗？", 
                                         true, 
                                         (System.Action)(() => 
                                                         {
                                                             ClosePopUpWindow(true, true);
                                                         }), 
                                         (System.Action)(() => 
                                                         {
                                                             ClosePopUpWindow(true, true);
                                                             QuitChallenge(true);
                                                         }), 
                                          "后退", 
                                          "退出",
                                          "通知");
            }
            else
            {
                // Without confirmation the challenge is quit at once and no data is submitted.
                QuitChallenge(false);
            }


        }
        else if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitGame>());
        }
        else if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            // If the playing stage's step limit differs from the stored stage data's, a window is
            // shown instead of leaving. If they are equal, for example 30 and 30, the player goes
            // straight to the map.
            if (GlobalVars.CurStageData.StepLimit != GameLogic.Singleton.PlayingStageData.StepLimit)
            {
                // While a winning streak is active with a pending TempLevel above zero, the
                // streak-break window replaces the plain quit window.
                if (WinningStreak.Instance.IsActive && WinningStreak.Instance.TempLevel > 0)
                {
                    PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIWinningBreak>());
                }
                else
                {
                    PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIQuitGame>());
                }
            }
            else
            {
                // Leaving directly: festival mode shows the festival map, and any other mode
                // recovers the heart spent on entering the stage.
                GlobalVars.GotoMap();

                if (FestivalManager.Instance.isFestivalMode)
                {
                    FestivalManager.Instance.ShowFestivalMap();
                }
                else 
                {
                    HeartManager.ExitStageRecoverHeart();
                }

                // A pending streak level is committed to CurrentLevel on this direct exit.
                if (WinningStreak.Instance.IsActive && WinningStreak.Instance.TempLevel > 0)
                {
                    WinningStreak.Instance.CurrentLevel = WinningStreak.Instance.TempLevel;
                }
            }
        }
    }

    protected override void QuitChallenge(bool submitData = true)
    {
        // The ranking side is told first, with the submit flag, before the board is cleared and
        // temporary pet items are dropped. The map work then runs inside the loading-screen
        // callback.
        RankManager.Singleton.QuitChallenge(submitData);
        GameLogic.Singleton.ClearGame();

        GameUserItemManager.Instance.ClearTemporaryPetItem();
        UILoading.ShowLoading(() =>
        {
            BackToMap();

            // After returning to the map, the current stage resets to the highest available stage.
            GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;

            UILoading.HideLoading(null);

            // The activity popup is offered only when a challenge exists today.
            if (ChallengeManager.HasChallengeToday())
            {
                MapPopManager.PopActivite();
            }
        }, 0f, null);
    }

    /// <summary>
    /// Quits the game.
    /// </summary>
    public override void QuitGame()
    {
        // Daily activity progress is saved before teardown. The popup is closed without the
        // close-after-hide step.
        ActivityManager.Singleton.SaveDailyActivityProgress();
        GameState.Instance.ClosePopUpWindow(true, false);

        // The fail reason is set before the end animation plays, so anything reading it afterwards
        // sees a self-quit.
        GameLogic.Singleton.SetGameFailReason(TGameFailReason.QuitBySelf);
        GameLogic.Singleton.PlayEndGameAnim(false);
        GameLogic.Singleton.HideUI(true);
        // The mode must be set before ShowWindow. In its show callback the target window schedules
        // its own hide 0.3 seconds later.
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;

        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(()=>
        {
            Timer.AddDelayFunc(0.3f, delegate()
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true);
            });
        });

        if (GlobalVars.UseSFX)
        {
            // Only with sound effects enabled: music is paused, the failure sound plays, and music
            // resumes through a 2-second delayed call.
            AudioController.PauseMusic(1f);
            AudioController.Play("GameFailed");
            Timer.AddDelayFunc(2f, delegate()
            {
                AudioController.UnpauseMusic(2f);
            });
        }
    }

    public override void PopUpGameEndUI()
    {
        // The board is refreshed before the window is popped, so the end window shows current
        // results.
        UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().RefreshBoard();
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
    }

    public override void PopUpGameEndSpecialUI()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEndSpecial>());
    }

    public override void PopUpRetryUI(bool bShowReduceHeart)
    {
        // The piggy branch applies when the piggy feature is open globally or for the current
        // stage.
        if (PiggyManager.Instance.IsPiggyOpen || PiggyManager.Instance.GetOpenState(GlobalVars.CurStageNum))
        {
            // A finished stage with no fail reason counts as a win here.
            if (GameLogic.Singleton.IsStageFinish() && GameLogic.Singleton.GetFailReason() == TGameFailReason.None)
            {
                // A full piggy shows the retry window at most four times per count.
                // FinishLevelTimes values 0 to 3 pass and are raised, so the fifth win with a full
                // piggy shows the piggy effect instead. A piggy that isn't full also goes to the
                // effect window.
                if (PiggyManager.Instance.IsPiggyFull() && PiggyManager.Instance.FinishLevelTimes < 4)
                {
                    ++PiggyManager.Instance.FinishLevelTimes;
                    PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
                }
                else
                {
                    GameState.Instance.PopUpWindow(UIWindowManager.Singleton.CreateWindow<UIPiggyEffect>());
                }
            }
            else
            {
                // Devil rewards appear only when all of these hold: the current stage is the
                // newest available one, it isn't finished yet, it is configured as a hard stage,
                // and it was just won. Example: available 12, current 12, finished 11, won gives
                // rewards. Otherwise the retry window opens.
                HardStage curStage = CapsConfig.GetHardStage(GlobalVars.CurStageNum);
                if (LocalUser.Current.StageAvailableCount == GlobalVars.CurStageNum
                    && LocalUser.Current.FinishedStageCount < GlobalVars.CurStageNum
                    && curStage != null
                    && GameLogic.Singleton.IsStageFinish()
                    && GameLogic.Singleton.GetFailReason() == TGameFailReason.None)
                {
                    PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDevilRewards>());
                }
                else
                {
                    if (bShowReduceHeart)
                    {
                        // The heart-reduction display is set on the retry window before it is
                        // popped, so it shows on opening.
                        UIWindowManager.Singleton.GetUIWindow<UIRetry>().SetShowReduceHeart();
                    }

                    PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
                }
            }
        }
        else
        {
            // Same rewards-or-retry choice as the piggy branch, used when the piggy feature is
            // closed.
            HardStage curStage = CapsConfig.GetHardStage(GlobalVars.CurStageNum);
            if (LocalUser.Current.StageAvailableCount == GlobalVars.CurStageNum
                && LocalUser.Current.FinishedStageCount < GlobalVars.CurStageNum
                && curStage != null
                && GameLogic.Singleton.IsStageFinish()
                && GameLogic.Singleton.GetFailReason() == TGameFailReason.None)
            {
                PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIDevilRewards>());
            }
            else
            {
                if (bShowReduceHeart)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIRetry>().SetShowReduceHeart();
                }

                PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
            }
        }
    }
    
    /// <summary>
    /// Pops up ChallengeStage UI.
    /// </summary>
    public override void PopUpChallengeStageUI(bool refresh = true)
    {
        if (refresh)
        {
            // Passing false reopens the challenge window with its existing contents.
            UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().Refresh();
        }

        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>());
    }
    /// <summary>
    /// Pops up Store UI.
    /// </summary>
    /// <param name="tabindex">The tab index</param>
    public override void PopUpStoreUI(UIStore.StoreTab tabindex = UIStore.StoreTab.ITEM, bool popsub = true)
    {
        // A HideStore value of 1 disables the store entirely; only a notice box is shown.
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show("商店关闭", true, null, "通知");
            return;
        }

        if (m_storeUI == null)
        {
            m_storeUI = UIWindowManager.Singleton.GetUIWindow<UIStore>();
        }

        // The tab is set before popping so the store opens on it. popsub chooses a sub-window push
        // over replacing the main popup.
        m_storeUI.SetTab(tabindex);

        if (!popsub)
        {

            PopUpWindow(m_storeUI);
        }
        else
        {
            PopUpSubWindow(m_storeUI);
        }
    }

    /// <summary>
    /// Pops up StageInfo UI.
    /// </summary>
    public override void PopUpStageInfo()
    {
        PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
    }

    /// <summary>
    /// Pops up a specified window.
    /// </summary>
    /// <param name="pWindow">A specifiled window</param>
    public override void PopUpWindow(UIWindow pWindow)
    {

        // A null window is ignored.
        if (null != pWindow)
        {
            // ftue windows mask
            UIWindow ftueMask = null;
            // If the current tutorial has a pop step for this prefab, a full-screen mask is shown
            // first. The tutorial window's show callback hides it again.
            if (FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null && FtueManager.Instance.CurrentFtue.HasPopWindowFtue(pWindow.prefabName))
            {
                ftueMask = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFTUEMask", UIWindowManager.Anchor.Center, false, true);
                ftueMask.ShowWindow();
            }

            // The callback is registered before base.PopUpWindow so it is in place when the window
            // shows. At that point any pop-mode tutorial items for this prefab are loaded into the
            // tutorial window.
            pWindow.SetShowWindowCallback(() =>
            {
                if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
                {
                    System.Collections.Generic.List<FtueItem> items = FtueManager.Instance.CurrentFtue.GetWindowFtue(pWindow.prefabName, FtueItem.FtueMode.Pop);
                    if (items.Count > 0)
                    {
                        FtueManager.Instance.ChangeUIParent(true);
                        UIFTUENew ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
                        ftueWindow.LoadFtueData(items);
                        ftueWindow.SetShowWindowCallback(() =>
                        {
                            ftueMask.HideWindow(true);
                        });
                        ftueWindow.ShowFTUE(null);
                    }
                }
            });

            base.PopUpWindow(pWindow);
            // Every popped window pauses the game. ClosePopUpWindow resumes it only when no
            // stacked popups remain.
            GameLogic.Singleton.PauseGame();

            Type windowType = pWindow.GetType();
            // The game-end window gets a different first blur flag from all other windows.
            if (windowType != typeof(UIGameEnd))
            {
                CameraEffectManager.Singleton.BlurGameArea(true, false, true);
            }
            else
            {
                // 关卡结束的时候直接获得关卡结束框
                CameraEffectManager.Singleton.BlurGameArea(false, false, true);
            }

            // These two window types get a second all-false blur call, which follows and overrides
            // the one above.
            if (windowType == typeof(UIPiggyEffect) || windowType == typeof(UIGameEndConfirm))
            {
                CameraEffectManager.Singleton.BlurGameArea(false, false, false);
            }

            // 打开窗口的同时隐藏 道具2 道具3 小娃娃 光环(仅2个以上光环）
            if (windowType == typeof(UIGetItem)
                || windowType == typeof(UIGameEnd)
                || windowType == typeof(UIStore)
                )
            {
                HudManager.Instance.SetShowItem(true,
                                                false,
                                                false,
                                                false,
                                                false,
                                                false,
                                                false,
                                                false
                                                );
            }
            else if (windowType == typeof(UINoMoreHearts) || windowType == typeof(UIRetry))
            {
                HudManager.Instance.SetShowItem(false,
                                                true,
                                                false,
                                                false,
                                                false,
                                                false,
                                                false,
                                                false
                                                );
            }
            else if (windowType == typeof(UIDevilRewards))
            {
                HudManager.Instance.SetShowItem(true,
                                                false,
                                                false,
                                                true,
                                                false,
                                                false,
                                                false,
                                                false
                                                );
            }
            else if (windowType == typeof(UINewItem))
            {
                HudManager.Instance.SetShowItem(true,
                                                false,
                                                false,
                                                true,
                                                false,
                                                false,
                                                false,
                                                false
                                                );
            }
            else
            {
                HudManager.Instance.HideAllItem(false);
            }
        }
    }
    
    public override bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
    {
        // Nothing window-specific runs when no popup is open, but the base close is still called.
        if (null != m_popUpWindow)
        {
            // The main menu returns and play resumes only if the stage has a nonzero step limit
            // and this is the last popup on the stack.
            if (GameLogic.Singleton.PlayingStageData.StepLimit != 0
                && m_popUpWindowStack.Count == 0)
            {
                HudManager.Instance.JustShowMainMenu();
                GameLogic.Singleton.ResumeGame(true);
            }

            CameraEffectManager.Singleton.BlurGameArea(false, false, false);

            // The current popup is captured in a local because m_popUpWindow changes once the base
            // close runs, and the hide callback fires later.
            UIWindow tmpwindow = m_popUpWindow;
            m_popUpWindow.SetHideWindowCallback(() =>
            {
                // When the window finishes hiding, any close-mode tutorial items for its prefab
                // are shown.
                if (FtueManager.Instance != null && FtueManager.Instance.HasFtue())
                {
                    System.Collections.Generic.List<FtueItem> items = FtueManager.Instance.CurrentFtue.GetWindowFtue(tmpwindow.prefabName, FtueItem.FtueMode.Close);
                    if (items.Count > 0)
                    {
                        FtueManager.Instance.ChangeUIParent(false);
                        UIFTUENew ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
                        ftueWindow.LoadFtueData(items);
                        ftueWindow.ShowFTUE(null);
                    }
                }
            });
        }

        // bCloseAfterHide is not forwarded; the base always receives false.
        return base.ClosePopUpWindow(bClose, false);
    }

    /// <summary>
    /// Called when [create]
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        Debug.Log("OnCreate Game State");
        // Instance is assigned before the game area, the windows and GameLogic are created, so
        // code run during that setup can reach this state.
        GameState.Instance = this;

        GameArea = Match3Application.Singleton.LoadGameArea();
        GameArea.SetActive(true);

        // create the window
        UIWindowManager.Singleton.CreateWindow<UIGameHead>();
        // These two windows are created by prefab name only, with no dedicated window class.
        UIWindowManager.Singleton.CreateWindow<UIWindow>("UIBloomingTime", UIWindowManager.Anchor.Center, true, true);
        UIWindowManager.Singleton.CreateWindow<UIWindow>("UIShowTime", UIWindowManager.Anchor.Center, true, true);
        UIWindowManager.Singleton.CreateWindow<UIGameBottom>();
        UIWindowManager.Singleton.CreateWindow<UIRetry>();
        UIWindowManager.Singleton.CreateWindow<UIQuitGame>();

        Debug.Log("OnCreate Game State Finished");

        // The new object isn't stored here; later code in this class reaches the game logic
        // through GameLogic.Singleton.
        new GameLogic();
    }

    public override void DoInitState()
    {
        base.DoInitState();

        Debug.Log("DoInitGameState");

        if (FtueManager.Instance != null)
        {
            // Tutorial data is initialised and game-type tutorials are loaded before the board is
            // initialised.
            FtueManager.Instance.InitFtue();
            FtueManager.Instance.LoadStageFtue(FtueType.Game);
        }

        GameLogic.Singleton.Init(-1);

        // Clearing the started flag and zeroing the wait counter arms the delayed start in Update.
        m_bGameLogicStarted = false;
        
        UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowGameBackground();
        m_waitLoadingCount = 0;

        CameraEffectManager.Singleton.EndBlurRapid();

        // Game speed is reset to normal on each entry into the state.
        CapsConfig.Instance.GameSpeed = 1f;

        UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().HideWindow(true);
    }
    
    public override void DoDeInitState()
    {
        base.DoDeInitState();

        // The head windows are hidden only if visible, since normal and challenge modes use
        // different heads.
        if (UIWindowManager.Singleton.IsVisible<UIGameHead>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().HideWindow(false);
        }

        if (UIWindowManager.Singleton.IsVisible<UIGameChallengeHead>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().HideWindow(false);
        }

        UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().HideWindow(false);
        UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().HideWindow(false);

        GameLogic.Singleton.ClearGame();
        // The jump target stage is cleared so it doesn't carry into the next entry.
        GlobalVars.JumpStageNum = 0;

        // Festival mode skips every map popup below.
        if (FestivalManager.Instance.isFestivalMode)
            return ;

        if (GlobalVars.LastFlow == TAppFlow.GameMode_Normal)
        {
            MapPopManager.PopGiftBag(GiftBagManager.PopPos.Login, true);
            if (0 == PaymentManager.PurchaseCount)
            {
                // Next(0, 2) returns 0 or 1. For players with no purchases, 1 shows the daily
                // reward and 0 the lucky draw.
                int popIndex = GlobalVars.Seed.Next(0, 2);
                if (popIndex == 1)
                {
                    MapPopManager.PopDailyReward();
                }
                else
                {
                    MapPopManager.PopLuckyDraw();
                }
            }   
        }

        // Without a challenge today, a coin flip decides whether the challenge prompt or the
        // activity is tried first. If the first call returns false, the other is tried.
        if(!ChallengeManager.HasChallengeToday())
        {
            int popIndex = GlobalVars.Seed.Next(0, 2);
            if (popIndex == 1)
            {
                if (!MapPopManager.PopStartChallengeFromNormalGame())
                {
                    MapPopManager.PopActivite();
                }
                
            }
            else
            {
                if (!MapPopManager.PopActivite())
                {
                    MapPopManager.PopStartChallengeFromNormalGame();
                }
            }
            
        }
        else
        {
            // With a challenge today, the activity is always tried first, and the challenge prompt
            // is the fallback.
            if (!MapPopManager.PopActivite())
            {
                MapPopManager.PopStartChallengeFromNormalGame();
            }
        }
    }

    public override void Update()
    {
        base.Update();

        try
        {
            // The counter runs from 0 after DoInitState. The third Update makes it 3, which passes
            // the check below and starts the game. Setting it to -1 then stops counting for good.
            if (m_waitLoadingCount > -1)
            {
                ++m_waitLoadingCount;
            }

            if (!m_bGameLogicStarted && m_waitLoadingCount > 2)
            {
                m_waitLoadingCount = -1;

                // This start sequence runs once per init: HUD items hidden, start effect played,
                // loading screen hidden.
                HudManager.Instance.HideAllItem(false);
                GameLogic.Singleton.PlayStartEffect();
                m_bGameLogicStarted = true;
                UILoading.HideLoading(null);
            }

            if (m_bGameLogicStarted)
            {
                // GameLogic.Update only runs after the start sequence.
                GameLogic.Singleton.Update();
            }
        }
        catch(Exception e)
        {
            // Exceptions are logged, not rethrown, so one bad frame doesn't stop the state. In
            // stage-edit mode the last move is undone automatically.
            Debug.LogError(e);

            if (GlobalVars.EditStageMode)
            {
                Debug.LogError("报错自动 Ctrl Z");
                GameLogic.Singleton.CtrlZ();
            }
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Physics ticks are skipped until the delayed start has run. Errors are handled as in
        // Update.
        if (m_bGameLogicStarted)
        {
            try
            {
                GameLogic.Singleton.FixedUpdate();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                if (GlobalVars.EditStageMode)
                {
                    Debug.LogError("报错自动 Ctrl Z");
                    GameLogic.Singleton.CtrlZ();
                }
            }

        }
    }

    public override void OnBackKey()
    {
        base.OnBackKey();

        // The back key is ignored while loading, while the button is locked, or while the
        // play-area tip flag is 1.
        if (GlobalVars.IsLoading || GlobalVars.LockBackButton || GlobalVars.NeedPlayArearTip == 1)
        {
            return;
        }

        // The checks below run in priority order, and only the first match acts: message box, then
        // gift, then the rest.
        if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
        {
            //特殊处理Android 返回按钮
            //Android系统中，在消息弹出框关闭同时选择了免费获取激酷体力，就会在游戏背景绑定体力按钮的事件，导致同时
            //打开此窗口
             
            UIWindowManager.Singleton.GetUIWindow<UIMessageBox>().OnBackKey();
        }
        else if (UIWindowManager.Singleton.IsVisible<UIGift>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIGift>().OnBack();
        }
        else
        {
            // A gift guide with an unclaimed reward blocks the back key.
            if (UIWindowManager.Singleton.IsVisible<UIGiftGuide>() &&  UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>().NeedGetReward())
            {
                return;
            }

            if (UIWindowManager.Singleton.IsVisible<UIDevilRewards>())
            {
                // Devil rewards can refuse the back key. If it accepts, it handles the key and
                // processing continues below.
                if (!UIWindowManager.Singleton.GetUIWindow<UIDevilRewards>().OpenBackKey())
                {
                    return;
                }

                UIWindowManager.Singleton.GetUIWindow<UIDevilRewards>().OnBackKey();
            }

            // An active item-use mode on the bottom bar is cancelled before any window is closed.
            if(UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().IsItemShown)
            {
                UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().HideUseItemState();
            }
            else
            {
                if (UIWindowManager.Singleton.IsVisible<UIGameEnd>())
                {
                    return;   //关卡结束的时候是不能退出的
                }

                if (UIWindowManager.Singleton.IsVisible<UIGameEndConfirm>())
                {
                    UIWindowManager.Singleton.GetUIWindow<UIGameEndConfirm>().OnClickClose();
                }
                else
                {
                    // Tutorials, pending tutorial data, the new-item window and the stage-target
                    // window all block the back key.
                    if (UIWindowManager.Singleton.IsVisible<UIFTUE>() 
                        || UIWindowManager.Singleton.GetUIWindow<UIFTUE>().HasFtue()
                        || UIWindowManager.Singleton.IsVisible<UINewItem>()
                        || UIWindowManager.Singleton.IsVisible<UIFTUENew>()
                        || UIWindowManager.Singleton.IsVisible<UIStageTarget>())
                    {
                        return;
                    }

                    if (HudManager.Instance.m_bShowMainMenu)   //因为UIMapChoose没有继承UIWindow
                    {
                        HudManager.Instance.OnQuitClicked();
                        return;
                    }

                    // A visible get-item window that isn't the current popup is hidden directly,
                    // since closing the popup wouldn't reach it.
                    if (UIWindowManager.Singleton.IsVisible<UIGetItem>() && !(GetPopUpWindow() is UIGetItem))
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIGetItem>().HideWindow(true);
                    }

                    if (UIWindowManager.Singleton.IsVisible<UIChallengeStage>())
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIChallengeStage>().OnBack();
                        return;
                    }
                    // With the extended main menu showing, the back key asks to quit. Otherwise it
                    // closes the current popup.
                    if (HudManager.Instance.IsMainMuneShowingExtend)
                    {
                        PopUpQuitGameUI();
                        return;
                    }

                    ClosePopUpWindow(true, true);
                }
            }
        }
    }

    public override void BackToMap()
    {
        GlobalVars.BackToMap();
        // After the global return to the map, the area's stages are hidden if the map is on the
        // area's first stage.
        if (MapController.Instance != null && MapController.Instance.IsAreaFirstStage())
        {
            MapController.Instance.HideAreaStages();
        }
    }
}
