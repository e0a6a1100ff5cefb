/*
 * Runs the game-over popup that offers ways to keep playing after a stage fails: use a step item
 * or 90 coins, buy a gift bag, watch a rewarded video, or spin a draw that a gift ad unlocks.
 * OnCreate finds the child widgets by name, wires their click handlers and builds a SpinDraw.
 * OnShow and RefreshBoard each read GameLogic's fail reason and set m_needToBuyItem, and that
 * field later decides what Add5StepAndResumeGame extends. OnUpdate ticks the spin-hint countdown
 * and drives the draw each frame. Giving up goes through OnGameEndLogic, which may first open a
 * UIGameEndConfirm window whose buttons call back into GiveUp, OnPlayWithGold and OnPlaySpinAds.
 */
using UnityEngine;
using System;

using UnityEngine.Analytics;

public class UIGameEnd : UIWindow
{
    /// <summary>
    /// Shows the continue cost: OnShow sets it to 0 when the needed item is owned and to 90
    /// otherwise.
    /// </summary>
    NumberDrawer m_GoldNum;
    UILabel m_info;
    /// <summary>
    /// RefreshBoard repoints this to the "Item" sprite of whichever board it activates, and
    /// Add5StepAndResumeGame hides it once extra steps are granted.
    /// </summary>
    public UISprite m_itemimg;
    public UISprite m_noAdsImg;//getBackstep 弹窗里的noAds标识 
    Transform m_BombAndStep;
    /// <summary>
    /// The continue item that the current fail reason calls for. It stays None for fail reasons
    /// other than the three handled ones, and then Add5StepAndResumeGame only sets
    /// m_extraStepAdded.
    /// </summary>
    PurchasedItem m_needToBuyItem;

    UIButton m_playWithItem;
    UIButton m_playWithGold;
    UIButton m_playWithRewardedVideo;//Ads
    /// <summary>
    /// Both ids are resolved from the fiveMoves placement in OnCreate. videoId is forwarded to the
    /// confirm window, and chanceVideoId gates the video chance in RefreshBoard and plays the gift
    /// ad in OnPlaySpinAds.
    /// </summary>
    string videoId = string.Empty;
    string chanceVideoId = string.Empty;


    //Ads
    UISprite m_videItem;
    UILabel m_videoTxt;
    /// <summary>
    /// Seconds shown on the spin button. OnShow resets it to 9, OnUpdate lowers it once per elapsed
    /// second, and the hint board closes when it reaches 0.
    /// </summary>
    int m_countDown = 9;
    UILabel m_playWithVideoCountDown;
    private UILabel m_itemNum;

    Transform m_body;
    SpinDraw m_spinDraw;

    /// <summary>
    /// Read from the server flag "WatchDownInterval" in RefreshBoard and passed, with
    /// m_lastWatchVideoTime, to the confirm window.
    /// </summary>
    int m_watchVideoCD;

    Transform m_buy1Board;
    Transform m_NormalBoard;
    Transform m_VideoBoard;
    UIChallengeMap m_map;
    UIButton m_giveUpChallengeBtn;
    UIButton m_giveUpBtn;
    /// <summary>
    /// The give-up-challenge button's Y captured once in OnCreate, so each SetShowMap call offsets
    /// from that value instead of from an already shifted position.
    /// </summary>
    float m_originGiveUpChallengePos;

    Transform m_watchVideoHintBoard;
    Transform m_watchVideoHintBoard1;
    UILabel m_watchADHint;
    UIButton m_playADBtn;
    UIButton m_adsDiscountBtn;
    UILabel m_spinlbl;
    UILabel m_goldNumWatchVideo;
    /// <summary>
    /// Time of the last countdown tick; 0 means the countdown is stopped.
    /// </summary>
    float m_lastCountDownTime;
    /// <summary>
    /// When true, RefreshBoard shows Buy1Board and points the item and no-ads sprites at its
    /// children.
    /// </summary>
    bool m_buy1Mode;
    public static int m_failedCount; 
    public static bool m_confirmCanceled = false;

    /// <summary>
    /// Set when a spin gift ad completes and handed to the confirm window with the cooldown.
    /// </summary>
    float m_lastWatchVideoTime;

    /// <summary>
    /// Counts spin ads started while visible and is never reset here. Once it is positive, OnShow
    /// keeps the spin hint closed for high-ROI users.
    /// </summary>
    int m_spinCount;
    /// <summary>
    /// Set when a spin is requested while hidden, and consumed by OnShowEffectPlayOver after the
    /// show effect ends.
    /// </summary>
    bool m_autoSpin;
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Bottom;
    }

    /// <summary>
    /// Every field the other methods use is assigned here, so this must run before OnShow,
    /// RefreshBoard or any click.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        m_NormalBoard = this.GetChildComponent<Transform>("NormalBoard");
        m_buy1Board = this.GetChildComponent<Transform>("Buy1Board");
        m_VideoBoard = this.GetChildComponent<Transform>("WatchVideoBoard");
        m_watchVideoHintBoard = this.GetChildComponent<Transform>("WatchVideoHintBoard");

        m_watchADHint = UIToolkits.FindComponent<UILabel>(m_watchVideoHintBoard, "MessageLabel");

        m_playADBtn = UIToolkits.FindComponent<UIButton>(m_watchVideoHintBoard, "PlayVideoBtn");
        m_spinlbl = UIToolkits.FindComponent<UILabel>(m_playADBtn.transform, "SpinLabel");

        // Both the pay button and the item button call OnPlayWithGold, which tries the owned item
        // first and falls back to coins.
        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithPayBtn", OnPlayWithGold);
        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithItem", OnPlayWithGold);
        UIToolkits.AddChildComponentMouseClick(m_watchVideoHintBoard, "PlayVideoBtn", OnPlaySpinAds);
        AddChildComponentMouseClick("PlayOnWithBuy1", OnPlayWithBuy1);



        m_GoldNum = UIToolkits.FindComponent<NumberDrawer>(m_NormalBoard, "GoldNum");
        m_BombAndStep = UIToolkits.FindComponent<Transform>(m_NormalBoard, "BombAndStep");
        m_info = UIToolkits.FindComponent<UILabel>(mUIObject.transform, "AlertInfo");
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, "GiveUpBtn", OnEndGameClicked);
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, "GiveUpChallengeBtn", OnEndGameClicked);
        UIToolkits.AddChildComponentMouseClick(mUIObject.transform, "ConfirmQuitBtn", OnEndGameClicked);

        UIToolkits.AddChildComponentMouseClick(m_NormalBoard, "PlayOnWithRewardedVideo", OnPlayFreeAds);

        m_playWithItem = this.GetChildComponent<UIButton>("PlayOnWithItem");
        m_playWithGold = this.GetChildComponent<UIButton>("PlayOnWithPayBtn");

        m_playWithRewardedVideo = this.GetChildComponent<UIButton>("PlayOnWithRewardedVideo");
        // The rewarded-video widgets are optional; their labels are looked up only when the button
        // exists.
        if (m_playWithRewardedVideo != null)
        {
            m_playWithVideoCountDown = UIToolkits.FindComponent<UILabel>(m_playWithRewardedVideo.transform);
            m_videItem = this.GetChildComponent<UISprite>("VideoItem");
            m_videoTxt = this.GetChildComponent<UILabel>("VideoTxt");
        }

        m_itemNum = this.GetChildComponent<UILabel>("ItemNum");

        m_giveUpChallengeBtn = this.GetChildComponent<UIButton>("GiveUpChallengeBtn");
        m_giveUpBtn = this.GetChildComponent<UIButton>("GiveUpBtn");
        // Only Y is stored, because SetShowMap moves the button vertically and nothing else.
        var posChallenge = m_giveUpChallengeBtn.transform.localPosition;
        m_originGiveUpChallengePos = posChallenge.y;

        m_adsDiscountBtn = this.GetChildComponent<UIButton>("PlayOnWithVideo");
        m_goldNumWatchVideo = m_adsDiscountBtn.transform.FindChild<UILabel>("GoldNumWatchVideo");

        UISprite backBoard = this.GetChildComponent<UISprite>("BackBoard");
        backBoard.width = BaseApplication.BaseSingleton.Width + 1;

        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.fiveMoves);
        chanceVideoId = GameEnviroment.Instance.GetAdsId(PlacementID.fiveMoves);

        m_spinDraw = new SpinDraw();
        // The draw is built from the game-end lucky draw reward data, and OnGet is its completion
        // callback.
        m_spinDraw.OnCreate(this.mUIObject.transform, ActivityManager.Singleton.GetGgameEndLuckyDrawRewardData(), "SpinBoard", OnGet);
    }

    /// <summary>
    /// Completion callback of the spin draw. It stops and hides the draw and reads the first reward
    /// of randReward, so the reward list must hold at least one entry. An Item reward grants five
    /// steps through Add5StepAndResumeGame; any other type adds item.Value coins.
    /// </summary>
    void OnGet()
    {
        m_spinDraw.Stop();
        var rewards = new GameRewards(m_spinDraw.randReward.rewards);

        var item = rewards.Items[0];

        // Tags the source as "Spin" before either grant runs, so coins or steps added below carry
        // that tag.
        GlobalVars.ResourceSource = "Spin";

        m_spinDraw.Hide();

        if (item.Type == GameRewardType.Item)
        {
            Add5StepAndResumeGame(5);
        }
        else
            PaymentManager.GetInstance().AddCoins(item.Value, true);
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // The countdown and draw advance only while the window is fully shown, not during its show
        // or hide effects.
        if (uiWindowState != UIWindowStateEnum.Show)
        {
            return;
        }

        //可用
        if (m_watchVideoHintBoard.gameObject.activeInHierarchy)
        {
            // A tick needs more than one second since the last one, and it restarts timing from
            // this frame, so fractions are dropped. From 9 at show, about nine ticks reach 0; the
            // board then closes and m_lastCountDownTime becomes 0, which stops further ticks.
            if (m_lastCountDownTime > 0 && Timer.GetSysTimeSinceStartUp() - m_lastCountDownTime > 1f)
            {
                m_countDown--;
                m_lastCountDownTime = Timer.GetSysTimeSinceStartUp();
                m_spinlbl.text = "抽奖" + "(" + m_countDown + "s)";
                if (m_countDown == 0)
                {
                    m_lastCountDownTime = 0;
                    m_watchVideoHintBoard.gameObject.SetActive(false);
                }
            }
        }

        // The draw keeps updating even after the hint board has closed, so a running spin
        // finishes.
        m_spinDraw.Update();
    }


    public override void OnShow()
    {
        base.OnShow();

        // Restarts the countdown on every show, from 9 seconds and the current time.
        m_countDown = 9;
        m_spinlbl.text = "抽奖" + "(" + m_countDown + "s)";
        m_lastCountDownTime = Timer.GetSysTimeSinceStartUp();

        // High-ROI users who have already spun once do not get the spin hint again; everyone else
        // sees it each show.
        if (LocalUser.Current.IsHighRoiUser() && m_spinCount > 0)
        {
            m_watchVideoHintBoard.gameObject.SetActive(false);
        }
        else
        {
            m_watchVideoHintBoard.gameObject.SetActive(true);
        }

        // Reset first so that an unhandled fail reason leaves None rather than the previous show's
        // item.
        m_needToBuyItem = PurchasedItem.None;

        TGameFailReason failReason = GameLogic.Singleton.GetFailReason();
        int itemCount = 0;
        switch (failReason)
        {
            // Both time-bomb cases always offer the gold button and never the item button,
            // whatever the item stock.
            case TGameFailReason.TimeBombIsBombed:
                m_info.text = "定时炸弹马上要爆炸了！";
                m_itemimg.spriteName = "5MoreMoveBomb";
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTime;
                m_itemimg.gameObject.SetActive(true);
                m_BombAndStep.gameObject.SetActive(false);
                m_playWithGold.gameObject.SetActive(true);
                m_playWithItem.gameObject.SetActive(false);
                break;
            case TGameFailReason.StepLimitAndTimeBombIsBombed:
                m_info.text = "定时炸弹马上要爆炸了！";
                m_itemimg.gameObject.SetActive(false);
                m_BombAndStep.gameObject.SetActive(true);
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTimeAndStep;
                m_playWithGold.gameObject.SetActive(true);
                m_playWithItem.gameObject.SetActive(false);
                break;
            case TGameFailReason.StepLimit:
                {
                    m_info.text = "步数不足！";
                    m_itemimg.spriteName = PurchasedItem.ItemAfterGame_PlusStep.ToString();
                    m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusStep;
                    m_itemimg.gameObject.SetActive(true);
                    m_BombAndStep.gameObject.SetActive(false);

                    // For a step-limit fail the owned count picks the button. With 2 items, the
                    // item button shows with "2" and the cost below becomes 0; with 0 items, the
                    // gold button shows.
                    itemCount = GameUserItemManager.Instance.GetItemCount(m_needToBuyItem);

                    if (itemCount > 0)
                    {
                        m_playWithGold.gameObject.SetActive(false);
                        m_playWithItem.gameObject.SetActive(true);
                        m_itemNum.text = itemCount.ToString();

                        // Counted only for a stage failed at least three times with no win while
                        // the player holds the item.
                        if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount >= 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                        {
                            LocalUser.Current.GameStatistics.Failed3TimesWithItemCount++;
                        }
                    }
                    else
                    {
                        m_playWithGold.gameObject.SetActive(true);
                        m_playWithItem.gameObject.SetActive(false);
                    }
                }
                break;
            default:
                break;
        }

        // Counted only when the gold button is visible, the stage has at least three fails and no
        // win, and the player holds more than 90 coins.
        if (m_playWithGold.gameObject.activeInHierarchy && LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount >= 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0 && LocalUser.Current.Coins > 90)
        {
            LocalUser.Current.GameStatistics.Failed3TimesWithGoldCount++;
        }

        // Any owned stock of the needed item makes the displayed cost 0, matching OnPlayWithGold's
        // item-first order.
        if (GameUserItemManager.Instance.GetItemCount(m_needToBuyItem) > 0)
        {
            m_GoldNum.SetNumberRapid(0);
        }
        else
        {

            m_GoldNum.SetNumberRapid(90);
        }
    }

    public override void OnHide()
    {
        // m_map is set only by SetShowMap, so the map is hidden only if that ran.
        if (m_map != null)
            m_map.HideWindow();
    }

    /// <summary>
    /// Recomputes m_needToBuyItem with the same mapping as OnShow, then activates exactly one of
    /// three layouts: buy-one, normal plus video chance, or normal alone. It also resets the
    /// give-up buttons to the non-challenge pair.
    /// </summary>
    public void RefreshBoard()
    {
        m_watchVideoCD = ServerFlag.Instance.GetIntFlag("WatchDownInterval");
        m_buy1Mode = false;
        m_giveUpChallengeBtn.gameObject.SetActive(false);
        m_giveUpBtn.gameObject.SetActive(true);

        TGameFailReason failReason = GameLogic.Singleton.GetFailReason();
        m_needToBuyItem = PurchasedItem.None;
        switch (failReason)
        {
            case TGameFailReason.TimeBombIsBombed:
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTime;
                break;
            case TGameFailReason.StepLimitAndTimeBombIsBombed:
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusBombTimeAndStep;
                break;
            case TGameFailReason.StepLimit:
                m_needToBuyItem = PurchasedItem.ItemAfterGame_PlusStep;
                break;
            default:
                break;
        }

        bool hasWatchVideoChance = false;
        // A video chance is offered only for a step-limit fail and only while a gift ad for
        // chanceVideoId is available.
        if (!m_buy1Mode && GlobalVars.Ads.IsGiftAdAvailable(chanceVideoId) && m_needToBuyItem == PurchasedItem.ItemAfterGame_PlusStep)
            hasWatchVideoChance = true;

        if (m_buy1Mode)
        {
            m_NormalBoard.gameObject.SetActive(false);
            m_buy1Board.gameObject.SetActive(true);
            m_VideoBoard.gameObject.SetActive(false);
            m_itemimg = UIToolkits.FindComponent<UISprite>(m_buy1Board, "Item");
            m_noAdsImg = UIToolkits.FindComponent<UISprite>(m_buy1Board, "RemoveAds");
            var priceLabel = GetChildComponent<UILabel>("Buy1Price");
            if (PaymentManager.GetInstance().GetPaymentItemByIndex(15) != null)
                priceLabel.text = string.Format("用 {0} 继续游戏", PaymentManager.GetInstance().GetPaymentItemByIndex(0).GetDefaultSubItem().PriceStr);
            else
                priceLabel.text = string.Format("用 {0} 继续游戏", "1.00");

            if (m_noAdsImg != null)
            {
                // The no-ads badge is hidden if remove-ads was already bought, or if past spending
                // plus this item's price stays below the PurchaseRemoveAds threshold. For example,
                // spending 3 plus a price of 1 against a threshold of 5 hides it; spending 4 or
                // more shows it.
                if (GlobalVars.Ads.HasBuyRemoveAds ||
                    PaymentManager.PurchaseInTotal + PaymentManager.GetInstance().GetPaymentItemByIndex(0).GetDefaultSubItem().Price < GameEnviroment.Instance.PurchaseRemoveAds)
                {
                    m_noAdsImg.gameObject.SetActive(false);
                }
                else
                {
                    m_noAdsImg.gameObject.SetActive(true);
                }
            }
        }
        else if (hasWatchVideoChance)
        {
            // Video-chance layout: the normal board and the video board are both active, the spin
            // hint is forced open, and the discount button is hidden while its label still shows
            // 90.
            m_watchADHint.text = "赢得免费续步的机会";
            m_NormalBoard.gameObject.SetActive(true);
            m_buy1Board.gameObject.SetActive(false);
            m_VideoBoard.gameObject.SetActive(true);
            m_itemimg = UIToolkits.FindComponent<UISprite>(m_NormalBoard, "Item");
            m_watchVideoHintBoard.gameObject.SetActive(true);
            m_playADBtn.gameObject.SetActive(true);
            m_adsDiscountBtn.gameObject.SetActive(false);
            m_goldNumWatchVideo.text = 90.ToString();
        }
        else
        {
            m_NormalBoard.gameObject.SetActive(true);
            m_buy1Board.gameObject.SetActive(false);
            m_VideoBoard.gameObject.SetActive(false);
            m_itemimg = UIToolkits.FindComponent<UISprite>(m_NormalBoard, "Item");
        }
    }

    //页面显示（上方显示金币，关卡，即距离徽章）
    void SetShowMap()
    {
        m_giveUpChallengeBtn.gameObject.SetActive(true);
        m_giveUpBtn.gameObject.SetActive(false);

        m_map = UIWindowManager.Singleton.GetUIWindow<UIChallengeMap>();
        m_map.ShowGameEnd();
        m_map.Refresh(false);
        m_map.RefreshRank();

        // Moves the button by the screen height's difference from 1136. With Height 1280 and a
        // stored Y of -400, it lands at -256.
        m_giveUpChallengeBtn.transform.LocalPositionY(BaseApplication.BaseSingleton.Height - 1136 + m_originGiveUpChallengePos);
    }

    /// <summary>
    /// All three give-up buttons end here. Closing the hint board first also stops the countdown in
    /// OnUpdate.
    /// </summary>
    void OnEndGameClicked()
    {
        if (m_watchVideoHintBoard.gameObject.activeSelf)
        {
            m_watchVideoHintBoard.gameObject.SetActive(false);
        }
        AudioController.Play("Button");
        OnGameEndLogic();
    }


    /// <summary>
    /// Checks run in order and the first match returns: time-bomb fail, Christmas festival, pending
    /// collection, active winning streak, then a single unfinished collect target. When a needed
    /// window is missing, or no case applies, it calls GiveUp directly. The confirm windows receive
    /// GiveUp, OnPlayWithGold and OnPlaySpinAds as their button actions.
    /// </summary>
    private void OnGameEndLogic()
    {
        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed
            || GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            // The bomb animation call returns the delay used here, so GiveUp runs only after the
            // explosion has played.
            Timer.AddDelayFunc(GameLogic.Singleton.PlayTimeBombBombedAnimation(), GiveUp);
            return;
        }
        if (FestivalManager.Instance.isFestivalMode && FestivalManager.Instance.CurrentActivity is ChristmasActivity)
        {
            UIGameEndConfirm confirmWindow = UIWindowManager.Singleton.GetUIWindow<UIGameEndConfirm>();
            if (confirmWindow != null)
            {
                confirmWindow.SetVideoState(m_lastWatchVideoTime, m_watchVideoCD, videoId);
                confirmWindow.SetButtonEvent(GiveUp, OnPlayWithGold, OnPlaySpinAds);
                confirmWindow.ShowFestival();
                BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(confirmWindow);
            }
            else
                GiveUp();
            return;
        }

        if (CollectionManager.Instance.tempCount > 0)
        {
            TBlockColor color = CollectionManager.Instance.CollectColor[0];
            UIGameEndConfirm confirmWindow = UIWindowManager.Singleton.GetUIWindow<UIGameEndConfirm>();
            if (confirmWindow != null)
            {
                confirmWindow.SetVideoState(m_lastWatchVideoTime, m_watchVideoCD, videoId);
                confirmWindow.SetButtonEvent(GiveUp, OnPlayWithGold, OnPlaySpinAds);
                confirmWindow.ShowCollection(color, CollectionManager.Instance.tempCount);
                BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(confirmWindow);
            }
            else
            {
                GiveUp();
            }
            return;
        }

        if (WinningStreak.Instance.IsActive && WinningStreak.Instance.TempLevel > 0)
        {
            var winWindow = UIWindowManager.Singleton.GetUIWindow<UIWinningBreak>();

            if (winWindow != null)
            {
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(winWindow);
            }
            else
            {
                GiveUp();
            }

            return;
        }

        // Looks for exactly one collect target whose stage count differs from the playing count. A
        // second differing target resets collectColor to -1 and stops the loop. The loop length
        // comes from PlayingStageData while also indexing CurStageData, so both arrays are
        // expected to be the same length.
        int collectCount = 0;
        int collectColor = -1;
        for (int i = 0; i < GameLogic.Singleton.PlayingStageData.CollectCount.Length; i++)
        {
            if (GlobalVars.CurStageData.CollectCount[i] != 0)
            {
                if (GlobalVars.CurStageData.CollectCount[i] != GameLogic.Singleton.PlayingStageData.CollectCount[i])
                {
                    if (collectColor != -1)
                    {
                        collectColor = -1;
                        break;
                    }
                    // The difference between the stage and playing counts; for example, 10 against
                    // 8 gives 2.
                    collectCount = GlobalVars.CurStageData.CollectCount[i] - GameLogic.Singleton.PlayingStageData.CollectCount[i];
                    collectColor = (int)GlobalVars.CurStageData.CollectColors[i];
                }
            }
        }
        TBlockColor color2 = (TBlockColor)collectColor;

        UIGameEndConfirm confirmWindow1 = UIWindowManager.Singleton.GetUIWindow<UIGameEndConfirm>();

        // The confirm window is used only for one differing color with a difference of 3 or less.
        // A difference of 2 shows ShowNormal(color, 2), while 5 goes straight to GiveUp.
        if (collectColor > -1 && confirmWindow1 != null && collectCount <= 3)
        {
            confirmWindow1.SetVideoState(m_lastWatchVideoTime, m_watchVideoCD, videoId);
            confirmWindow1.SetButtonEvent(GiveUp, OnPlayWithGold, OnPlaySpinAds);
            confirmWindow1.ShowNormal(color2, collectCount);
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(confirmWindow1);
        }
        else
        {
            GiveUp();
        }
    }

    /// <summary>
    /// Ends the failed stage: resumes and ends game logic, hides the play UI, and shows the stage
    /// target in GameFailed mode, which hides itself 0.3 seconds after it appears. After 1.3
    /// seconds it opens the next screen by mode: the challenge UI, the festival failure and map, or
    /// the retry UI. It is static, so it touches no window fields.
    /// </summary>
    static void GiveUp()
    {
        HudManager.Instance.JustShowMainMenu();
        GameLogic.Singleton.ResumeGame();
        GameLogic.Singleton.PlayEndGameAnim(false);
        GameLogic.Singleton.HideUI(true);

        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;

        if (GameEnviroment.Instance.ABTestIncreaseIAP)//Test 降低中期付费效果
        {
            // While the test is on, each give-up moves a negative step change one toward zero and
            // saves it; 0 or above is left alone.
            if (LocalUser.Current.IAPTest_StepChange < 0)
            {
                LocalUser.Current.IAPTest_StepChange += 1;
                DB.SetInt("IAPTest_StepChange", LocalUser.Current.IAPTest_StepChange);
            }
        }

        if (GlobalVars.UseSFX)
        {
            // Music pauses over 1 second for the fail sound and resumes over 2 seconds, 2 seconds
            // later.
            AudioController.PauseMusic(1.0f);
            AudioController.Play("GameFailed");
            Timer.AddDelayFunc(2f, () => { AudioController.UnpauseMusic(2f); });
        }

        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(() =>
        {
            Timer.AddDelayFunc(0.3f, () =>
            {
                UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true);
            });
        });

        Timer.AddDelayFunc(1.3f, () =>
        {

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                GameState.Instance.PopUpChallengeStageUI();
            else if (FestivalManager.Instance.isFestivalMode)
            {
                FestivalManager.Instance.LevelFail();
                FestivalManager.Instance.ShowFestivalMap();
            }
            else
                GameState.Instance.PopUpRetryUI(true);
        });
    }



    /// <summary>
    /// Grants steps and resumes play. Callers pass 5 for item, coin, gift-bag and spin continues
    /// and 3 for the free video. Only a value of 5 updates addStepCount and the stage-band
    /// counters.
    /// </summary>
    void Add5StepAndResumeGame(int step = 5)
    {
        if (m_confirmCanceled&&GameEnviroment.Instance.EnableGA)
        {
        }

        if (step == 5)
        {
            GameLogic.Singleton.RuntimeStatistics.addStepCount += 1;
        }

        // What is extended follows m_needToBuyItem: steps and the bomb timer, steps alone, or the
        // bomb timer alone. The bomb-only case leaves m_extraStepAdded untouched, so the branch
        // below then depends on its existing value.
        switch (m_needToBuyItem)
        {
            case PurchasedItem.ItemAfterGame_PlusBombTimeAndStep:
                GameLogic.Singleton.AddStep(step);
                GameLogic.Singleton.AddTimeBombCountDownStep(step);
                break;
            case PurchasedItem.ItemAfterGame_PlusStep:
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    GameLogic.Singleton.AddStep(step);
                    GameLogic.Singleton.m_extraStepAdded = step;
                }
                else
                {
                    GameLogic.Singleton.m_extraStepAdded = step;
                    GameLogic.Singleton.AddStep(step);
                }
                break;
            case PurchasedItem.ItemAfterGame_PlusBombTime:
                GameLogic.Singleton.AddTimeBombCountDownStep(step);
                break;
            default:
                GameLogic.Singleton.m_extraStepAdded = step;
                break;
        }
        // Clearing the fail reason stops later GetFailReason reads, including OnShow, RefreshBoard
        // and OnGameEndLogic, from seeing the old failure.
        GameLogic.Singleton.SetGameFailReason(TGameFailReason.None);

        var button = UIButton.current;

        // A positive extra-step count also plays the step animation, refreshes the header step
        // display and hides the item image; both paths return flow to Playing and close the popup.
        if (GameLogic.Singleton.m_extraStepAdded > 0)
        {
            GameLogic.Singleton.PlayAddStepAnim();
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            UIWindowManager.Singleton.GetUIWindow<UIGameHead>().OnChangeStep(0);//统一在这里调用 以显示额外步数
            m_itemimg.gameObject.SetActive(false); //隐藏起来 表示该广告已经使用
        }
        else
        {
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
        }

        if (step == 5)
        {
            // Bands by current stage number: below 15, 15 to 29, and 30 to 39. Stage 20 increments
            // and saves IAPTest_UseCoinsIn16_30, and stage 40 or above changes nothing.
            if (GlobalVars.CurStageNum < 15)
            {
                LocalUser.Current.IAPTest_UseCoinsIn1_15 += 1;
                DB.SetInt("IAPTest_UseCoinsIn1_15", LocalUser.Current.IAPTest_UseCoinsIn1_15);
            }
            else if (GlobalVars.CurStageNum < 30)
            {
                LocalUser.Current.IAPTest_UseCoinsIn16_30 += 1;
                DB.SetInt("IAPTest_UseCoinsIn16_30", LocalUser.Current.IAPTest_UseCoinsIn16_30);
            }

            else if (GlobalVars.CurStageNum < 40)
            {
                LocalUser.Current.IAPTest_UseCoinsIn31_40 += 1;
                DB.SetInt("IAPTest_UseCoinsIn31_40", LocalUser.Current.IAPTest_UseCoinsIn31_40);
            }
        }

        HudManager.Instance.JustShowMainMenu();
        GameLogic.Singleton.ResumeGame();
    }

    /// <summary>
    /// The popup closes before gift bag 11 is bought, and steps are granted only in the purchase
    /// callback. The bottom bar refreshes its item buttons only if it is visible.
    /// </summary>
    void OnPlayWithBuy1()//弹窗上的购买按钮
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        GlobalVars.ResourceSource = "GameEnd";
        UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(11, () =>
        {
            Add5StepAndResumeGame(5);
            var bar = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
            if (bar.Visible)
            {
                bar.UpdateItemButtons();
            }
        });
    }

    /// <summary>
    /// The guard closes the popup and returns unless the flow is End, or Playing without a step
    /// limit in both stage and playing data. Past it, one owned item is used first; otherwise 90
    /// coins are charged, and if that fails the coin store opens without granting steps.
    /// </summary>
    void OnPlayWithGold()
    {
        GlobalVars.ResourceSource = "GameEnd";
        if ((GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing && GlobalVars.CurStageData.StepLimit > 0 && GameLogic.Singleton.PlayingStageData.StepLimit > 0) ||
            (GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_End && GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing))
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            return;
        }

        if (GameUserItemManager.Instance.UseItem(m_needToBuyItem, 1))
        {
            Add5StepAndResumeGame(5);
            LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame += 1;
            // These fail-three-times counters need a fail count of exactly 3 with no win.
            if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount == 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                LocalUser.Current.GameStatistics.UseAddStepItemAfterFail3Times += 1;
        }
        else
        {
            var price = 90;
            if (PaymentManager.GetInstance().ConsumeCoins(price))
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
                {
                    // In challenge mode the 90 coins are also added to the challenge spending
                    // total.
                    ChallengeManager.CostCoinsInChallenge += price;
                }
                if (GlobalVars.UseSFX)
                    AudioController.Play("Purchase");

                // Logs one purchase and one use of the needed item at the coin price.
                TDGAItem.OnPurchase(m_needToBuyItem.ToString(), 1, price);
                TDGAItem.OnUse(m_needToBuyItem.ToString(), 1);

                Add5StepAndResumeGame(5);
                if (LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount == 3 && LocalUser.Current.GameStatistics.GetStageStatistics().WinCount == 0)
                    LocalUser.Current.GameStatistics.UseGoldAfterFail3Times += 1;
                LocalUser.Current.GameStatistics.MaxUse5MoreStepInGame += 1;
            }
            else
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
        }

    }

    /// <summary>
    /// While visible, it counts the spin, resets the draw and plays the gift ad. When the ad
    /// callback runs, it stores the watch time, starts the draw with the game-end gold setting and
    /// closes the hint. When not visible, it pops this window first and leaves the spin to
    /// OnShowEffectPlayOver through m_autoSpin. Confirm windows can call this while the popup is
    /// hidden.
    /// </summary>
    void OnPlaySpinAds()
    {
        if (Visible)
        {
            m_spinCount++;

            m_spinDraw.Reset();
            GlobalVars.Ads.ShowGiftAd(() =>
            {
                GameLogic.Singleton.RuntimeStatistics.watchAdsCount += 1;
                m_lastWatchVideoTime = Timer.GetSysTimeSinceStartUp();
                if (GameEnviroment.Instance.EnableGA)
                {
                    AnalyticsEvent.Custom("Ads:SpinGameEnd", null);
                }
                m_spinDraw.RefreshDrawCoin();
                m_spinDraw.StartDraw(ActivityManager.Singleton.LuckyDrawGameEndGold());
                m_watchVideoHintBoard.gameObject.SetActive(false);

            }, chanceVideoId);
        }
        else
        {
            //先显示弹窗 再观看视频
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
            m_autoSpin = true;
        }
    }

    void OnPlayFreeAds()
    {
        // Steps are granted only when the video reports full completion, and at 3 steps the 5-step
        // statistics are skipped.
        SdkManager.Instance.PlayVideoAd((completed) =>
        {
            if (completed)
                Add5StepAndResumeGame(3);
        });
    }

    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);
        // Runs the deferred spin once the show effect ends, then clears the flag so a later show
        // does not spin again.
        if (m_autoSpin)
        {
            OnPlaySpinAds();
            m_autoSpin = false;
        }
    }
}
