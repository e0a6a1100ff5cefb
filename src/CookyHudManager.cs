/*
 * Drives the map and in-game heads-up display: it finds its child widgets once, shows or hides
 * each side board from the state of the managers it queries, and keeps the countdown labels
 * current every frame. InitMenu must run first, because it caches the widgets, wires the click
 * handlers and resolves goldVideoId, all of which the refresh and update methods read.
 * RefreshLeftOrRightMenu re-evaluates every board at once, while OnUpdate only rewrites time
 * labels and calls a board's refresh again when its countdown reaches zero. Reward flights open
 * the main menu, send sprites to the bag or heart icon, then close the menu and re-enable the
 * buttons.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;

public class CookyHudManager : HudManager
{
    #region Hud_Coins_Vars
    /// <summary>
    /// Placement id of the free-coins rewarded video, resolved in InitMenu; the video button
    /// handler and RefreshVideoADBtn both read it.
    /// </summary>
    public string goldVideoId = string.Empty;

    /// <summary>
    /// Key of the local countdown started after a free-coins video is watched.
    /// </summary>
    private const string Hud_Coins_Key = "MapHudCoins";
    private UIButton buttonSubScribe;
    private Transform buffBoard;
    public UIButton buffColorBtn;
    public UIButton buffScoreBtn;
    private UILabel labelBuffTips;
    private TweenScale tweenBuffTips;
    private UILabel m_heartTime;
    private UIButton m_riddleBtn;
    private UIButton m_videoADBtn;
    private UIButton m_piggyBtn;
    private UILabel m_piggyCoin;
    private UILabel m_piggyCountDown;
    private UILabel m_totalStar;
    /// <summary>
    /// Seconds the last flying item waits before the menu starts closing; PlayFlyItem and
    /// PlayFlyItems set it before FlyItem reads it.
    /// </summary>
    private float m_menuBackDelay;
    private NumberDrawer m_achivementCount;
    private UIButton m_scroeWallBtn;
    private Transform m_luckDrawBoard;
    private Transform m_inviteBoard;
    private Transform m_magScoreBoard;
    private Transform m_riddleBoard;
    private Transform m_videBoard;
    private Transform m_piggyBoard;
    private Transform subscribeBoard;
    private Transform m_collectionBoard;
    private Transform m_chasingBoard;
    private Transform m_removeAdsBoard;
    private UILabel m_luckyDrawBtnTxt;
    /// <summary>
    /// While true, OnUpdate calls RefreshLuckyDrawTime each frame so the lucky-draw label shows the
    /// running countdown.
    /// </summary>
    private bool m_isShowLuckyDrawWatchVideo;
    /// <summary>
    /// Local position of the achievement badge under its original parent, captured before any
    /// reparenting so HideMainMenuInMap can put it back.
    /// </summary>
    private Vector3 m_achivementCountPos;
    /// <summary>
    /// Set when rewarded videos are under interval control; OnUpdate then keeps the video board
    /// visible and rewrites its label each frame.
    /// </summary>
    private bool m_hasVideo;
    private UILabel m_videoCountDown;
    private int m_videoGoldNum;
    private bool m_hasSpinAd;
    #endregion

    protected override void InitMenu()
    {
        // The base menu is set up before any lookups here.
        base.InitMenu();
        m_heartTime = GetChildComponent<UILabel>("HeartTime");
        m_riddleBtn = GetChildComponent<UIButton>("RiddleBtn");
        m_videoADBtn = GetChildComponent<UIButton>("VideoADBtn");
        m_videBoard = GetChildComponent<Transform>("VideoADBoard");
        m_totalStar = GetChildComponent<UILabel>("TotalStarTxt");
        m_achivementCount = GetChildComponent<NumberDrawer>("ArchivementCount");
        // Stored now, while the badge still sits under its original parent; after
        // ShowMainMenuInMap moves it, this value is the only record of where it belongs.
        m_achivementCountPos = m_achivementCount.transform.localPosition;

        m_luckDrawBoard = GetChildComponent<Transform>("LuckyDrawBoard");
        m_inviteBoard= GetChildComponent<Transform>("InviteBoard");
        m_riddleBoard = GetChildComponent<Transform>("RiddleBoard");
        m_magScoreBoard = GetChildComponent<Transform>("MGScroeWallBoard");
        subscribeBoard = GetChildComponent<Transform>("SubscribeBoard");
        buttonSubScribe = GetChildComponent<UIButton>("SubscribeBtn");

        AddChildComponentMouseClick("SubscribeBtn", OnClickSubscribe);

        buffBoard = GetChildComponent<Transform>("BuffBoard");
        buffColorBtn = GetChildComponent<UIButton>("BuffColor");
        buffScoreBtn = GetChildComponent<UIButton>("BuffScore");
        AddChildComponentMouseClick("BuffColor", OnClickBuffColor);
        AddChildComponentMouseClick("BuffScore", OnClickBuffScore);

        // Both subscribe boards are hidden only when the subscribe board exists; if the feature is
        // off but the board is missing, the buff board keeps its state until RefreshBuffBoard
        // runs.
        if(!GameEnviroment.Instance.OpenSubscribe || !SubscribeManager.Instance.ServerOpenFlag)
        {
            if(subscribeBoard!=null)
            {
                UIToolkits.SetActive(subscribeBoard,false);
                UIToolkits.SetActive(buffBoard,false);
            }
        }

        labelBuffTips = GetChildComponent<UILabel>("LabelBuffTips");
        tweenBuffTips = GetChildComponent<TweenScale>("BuffTips");
        // The tip starts hidden and is only shown by ShowBuffTips.
        UIToolkits.SetActive(tweenBuffTips,false);

        m_piggyBoard = GetChildComponent<Transform>("PiggyBoard");
        m_piggyBtn = GetChildComponent<UIButton>("PiggyBtn");
        m_piggyCoin = GetChildComponent<UILabel>("PiggyCoin");
        m_piggyCountDown = GetChildComponent<UILabel>("PiggyCountDown");
        AddChildComponentMouseClick("PiggyBtn", OnPiggyBtnClick);
        tweenHalloweenBoard = GetChildComponent<Transform>("HalloweenBoard");
        labelHalloween = GetChildComponent<UILabel>("HalloweenTime");
        m_halloweenBtn = GetChildComponent<UIButton>("HalloweenBtn");
        AddChildComponentMouseClick("HalloweenBtn", OnClickHalloween);
        tweenChristmasBoard = GetChildComponent<Transform>("ChristmasBoard");
        labelChristmas = GetChildComponent<UILabel>("ChristmasTime");
        m_christmasBtn = GetChildComponent<UIButton>("ChristmasBtn");
        AddChildComponentMouseClick("ChristmasBtn", OnClickChristmas);
        m_collectIcon = GetChildComponent<UISprite>("CollectionIcon");
        m_collectionBoard = GetChildComponent<Transform>("CollectionBoard");
        m_collectCountDown = GetChildComponent<UILabel>("CollectionCountDown");
        m_collectBtn = GetChildComponent<UIButton>("CollectionBtn");
        AddChildComponentMouseClick("CollectionBtn", OnClickCollection);

        m_chasingBoard = GetChildComponent<Transform>("ChasingBoard");
        m_chasingBtn = GetChildComponent<UIButton>("ChasingBtn");
        AddChildComponentMouseClick("ChasingBtn", OnClickChasing);
        m_chasingCountDown = GetChildComponent<UILabel>("ChasingCountDown");
        m_chasingTip = GetChildComponent<UILabel>("ChasingTip");
        m_winningBoard = GetChildComponent<Transform>("WinningBoard");
        m_winningBtn = GetChildComponent<UIButton>("WinningBtn");
        AddChildComponentMouseClick("WinningBtn", OnClickWinning);
        m_winningCountDown = GetChildComponent<UILabel>("WinningCountDown");
        m_removeAdsBoard = GetChildComponent<Transform>("RemoveAds");
        AddChildComponentMouseClick("RemoveAdsBtn", OnRemoveAds);
        m_removeAdsBtn = GetChildComponent<UIButton>("RemoveAdsBtn");
        AddChildComponentMouseClick("RiddleBtn", OnRiddleBtnClick);
        AddChildComponentMouseClick("LuckyDrawBtn", OnLuckyDrawBtnClick);

        m_giftBagCountDownText = GetChildComponent<UILabel>("GiftBagCountDown");
        // Resolved here because the video button handler below and RefreshVideoADBtn both pass it
        // to the ads API.
        goldVideoId = GameEnviroment.Instance.GetAdsId(PlacementID.freeCoins);

        // The gift window is opened only through PopGift's callback, with UIGift.popPos set first
        // so the window knows it came from the login position.
        AddChildComponentMouseClick("GiftBagBtn", () =>
        {
            GiftBagManager.Instance.PopGift(GiftBagManager.PopPos.Login, () =>
            {
                UIGift.popPos = GiftBagManager.PopPos.Login;
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGift>());
            }, true);
        });

        // Flow: tip dialog, then the rewarded video, then the reward block runs when the video's
        // callback fires.
        AddChildComponentMouseClick("VideoADBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>().ShowADTip(() =>
            {
                GlobalVars.Ads.ShowVideo(() =>
                {
                    // The reward amount is the "number" entry of this placement's ad data, read
                    // when the video completes rather than when the button was drawn.
                    int rewardCount = GlobalVars.Ads.GetAdData<int>(goldVideoId, GameEnviroment.Instance.AdsCoins, "number");
                    if (GameEnviroment.Instance.EnableGA)
                        AnalyticsEvent.Custom("Ads:GetCoinsFromHudVideo", null);
                    GlobalVars.ResourceSource = "WatchVideo";
                    PaymentManager.GetInstance().AddCoins(rewardCount);
                    UINewItem.AppendGold(rewardCount);
                    UINewItem.ShowItems(null);
                    SetShowItem(true, false, false, false, false, false,false,false);
                    TDGAVirtualCurrency.OnReward(rewardCount, "Ads");
                    LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo, 0);

                    // The watch time is kept in memory and written to storage, and a 600-second
                    // (ten minute) local countdown is started under Hud_Coins_Key before the
                    // button is refreshed.
                    LocalUser.Current.LastWatchFreeCoinsVideoTick = DateTime.Now.Ticks;
                    DB.SetLong("LastWatchFreeCoinsVideoTickL", LocalUser.Current.LastWatchFreeCoinsVideoTick);
                    CountDownManager.Instance.StartCountDown(Hud_Coins_Key, 600, CountDownManager.CountDownType.Local);
                    RefreshVideoADBtn();
                }, goldVideoId);
            });
        });

        m_scroeWallBtn = GetChildComponent<UIButton>("ScoreWallBtn");
        // The score-wall board is always hidden; RefreshMgScoreBoard hides it again on every menu
        // refresh.
        m_magScoreBoard.gameObject.SetActive(false);

        // Cached label of the lucky-draw button; RefreshLuckyDrawBtn and RefreshLuckyDrawTime
        // write its text.
        m_luckyDrawBtnTxt = m_luckDrawBoard.FindChild<UILabel>("LuckyDrawBtn/ContentLabel");
    }

    private void RefreshMgScoreBoard()
    {
        m_magScoreBoard.gameObject.SetActive(false);
    }

    private void OnScroeWall()
    {

    }

    /// <summary>
    /// If remove-ads is already owned, only the menus are refreshed; otherwise a payment is started
    /// and, on success, the flag is set and the board refreshed.
    /// </summary>
    private void OnRemoveAds()
    {
        if (GlobalVars.Ads.HasBuyRemoveAds)
        {
            RefreshLeftOrRightMenu();
        }
        else
        {
            PaymentManager.GetInstance().Pay(24,
              () =>
              {
                  GlobalVars.Ads.HasBuyRemoveAds = true;
                  RefreshRemoveAdsBoard();
              });
        }
    }

    /// <summary>
    /// The board ends up hidden whichever way HasBuyRemoveAds is set.
    /// </summary>
    void RefreshRemoveAdsBoard()
    {
        if (GlobalVars.Ads.HasBuyRemoveAds)
        {
            UIToolkits.SetActive(m_removeAdsBoard, false);
        }
        else
        {
            UIToolkits.SetActive(m_removeAdsBoard, false);
        }
    }

    /// <summary>
    /// Writes the heart count and the time until the next heart under the heart icon, after the
    /// base refresh.
    /// </summary>
    protected override void RefreshHeart()
    {
        base.RefreshHeart();

        int curHeart = HeartManager.HeartCount;
        // With a fake heart pending, the shown count is one higher than HeartManager holds, which
        // also affects the full-hearts check below.
        if (m_bShowFakeHeart)
            curHeart++;

        UILabel label = GetChildComponent<UILabel>("HeartNum");
        // During free hearts the icon switches sprite and the count label is emptied.
        if (HeartManager.IsFreeHeart())
        {
            Heart.spriteName = "HeartLimit";
            label.text = string.Empty;
        }
        else
        {
            Heart.spriteName = "IconHeart";
            label.text = curHeart + "/" + HeartManager.MaxHeartCount;
        }

        // Three display cases: free hearts show their remaining time and hide the add button, full
        // hearts show the max marker, otherwise the time to the next heart.
        if (HeartManager.IsFreeHeart())
        {
            m_heartTime.gameObject.SetActive(true);
            m_maxHeart.gameObject.SetActive(false);
            m_heartTime.text = HeartManager.GetFreeHeartRestTimeStr();
            m_addHeartBtn.gameObject.SetActive(false);
        }
        else if (curHeart >= HeartManager.MaxHeartCount)
        {
            m_heartTime.gameObject.SetActive(false);
            m_maxHeart.gameObject.SetActive(true);
        }
        else
        {
            int heartInterval = HeartManager.GetHeartInterval();

            m_heartTime.gameObject.SetActive(true);
            m_maxHeart.gameObject.SetActive(false);
            // Remaining time is the interval minus time already elapsed; e.g. interval 1800 s and
            // 1250 s elapsed give 550 s, written as "09:10".
            int restSecond = heartInterval - (int)HeartManager.GetNextHeartSpan().TotalSeconds;
            int minute = restSecond / 60;
            int seconds = restSecond % 60;
            m_heartTime.text = string.Format("{0:D2}", minute) + ":" + string.Format("{0:D2}", seconds);
        }
    }

    /// <summary>
    /// Opening (forward) or closing the main menu; the items animated depend on whether a game mode
    /// or the map is current.
    /// </summary>
    protected override void OnShowMenu(bool forward)
    {
        base.OnShowMenu(forward);
        if (forward)
        {
            // The native ad is shown and hidden only once the player has more than 40 available
            // stages, so both branches use the same test.
            if (LocalUser.Current.StageAvailableCount > 40)
            {
                GlobalVars.Ads.ShowNativeAD();
            }

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                ShowMainMenuItem(m_soundBtn.GetComponent<TweenPosition>());
                ShowMainMenuItem(m_musicBtn.GetComponent<TweenPosition>());
                ShowMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
                ShowMainMenuItem(m_helpBtn.GetComponent<TweenPosition>());

                // Opening the menu in any of the three game modes pauses the game.
                GameLogic.Singleton.PauseGame();
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.Map)
            {
                ShowMainMenuInMap();
            }
        }
        else
        {
            if (LocalUser.Current.StageAvailableCount > 40)
            {
                GlobalVars.Ads.HideNativeAD();
            }

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                HideMainMenuItem(m_soundBtn.GetComponent<TweenPosition>());
                HideMainMenuItem(m_musicBtn.GetComponent<TweenPosition>());
                HideMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
                HideMainMenuItem(m_helpBtn.GetComponent<TweenPosition>());
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.Map)
            {
                HideMainMenuInMap();
            }
        }
    }

    /// <summary>
    /// Slides in the four map menu buttons, then moves the achievement badge onto the achievement
    /// button.
    /// </summary>
    public void ShowMainMenuInMap()
    {
        ShowMainMenuItem(m_achivementBtn.GetComponent<TweenPosition>());
        ShowMainMenuItem(m_bagBtn.GetComponent<TweenPosition>());
        ShowMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
        ShowMainMenuItem(m_settingBtn.GetComponent<TweenPosition>());
        // The 0.2-second delay lets the buttons start moving before the badge is reparented; its
        // offset on the button depends on the current skin.
        Timer.AddDelayFunc(0.2f, () =>
        {
            m_achivementCount.transform.parent = m_achivementBtn.transform;
            if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
            {
                m_achivementCount.transform.localPosition = new Vector3(80,80,0);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
            {
                m_achivementCount.transform.localPosition = new Vector3(85, 90, 0);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
            {
                m_achivementCount.transform.localPosition = new Vector3(70,80, 0);
            }
            else
            {
                m_achivementCount.transform.localPosition = new Vector3(105,105,0);
            }
        });
    }

    /// <summary>
    /// Reverses ShowMainMenuInMap; the badge goes back under "MainImg" at its stored position only
    /// once the achievement button's tween finishes.
    /// </summary>
    public void HideMainMenuInMap()
    {
        HideMainMenuItem(m_achivementBtn.GetComponent<TweenPosition>(), () =>
        {
            m_achivementCount.transform.parent = GetChildComponent<Transform>("MainImg");
            m_achivementCount.transform.localPosition = m_achivementCountPos;
        });
        HideMainMenuItem(m_bagBtn.GetComponent<TweenPosition>());
        HideMainMenuItem(m_outBtn.GetComponent<TweenPosition>());
        HideMainMenuItem(m_settingBtn.GetComponent<TweenPosition>());
    }

    /// <summary>
    /// Picks sprites for the main, music and sound buttons, then refreshes the achievement badge.
    /// </summary>
    protected override void RefreshIcons()
    {
        base.RefreshIcons();

        // In a game mode the main button shows a pause sprite; anywhere else it shows the menu
        // sprite.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
                GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            m_mainBtn.normalSprite = "settings-Pause";
        }
        else
        {
            m_mainBtn.normalSprite = "settings-Main";
        }

        if (GlobalVars.UseMusic)
            m_musicBtn.normalSprite = "OptionMusic";
        else
            m_musicBtn.normalSprite = "OptionMusic_Close";

        if (GlobalVars.UseSFX)
            m_soundBtn.normalSprite = "OptionSound";
        else
            m_soundBtn.normalSprite = "OptionSound_Close";

        RefreshAchievementCount();
    }

    /// <summary>
    /// Full refresh of every side board after the base refresh.
    /// </summary>
    protected override void RefreshLeftOrRightMenu()
    {
        base.RefreshLeftOrRightMenu();
        #region Hud_Coins_Refresh
        RefreshTotalStar();
        RefreshAchievementCount();

        RefreshLuckyDrawBtn();
        RefreshInviteBtn();
        RefreshGiftBoard();
        RefreshMgScoreBoard();
        RefreshTimeBag();

        RefreshLuckyDrawBtn(false);
        RefreshPiggyBoard();

        RefreshBuffBoard();

        RefreshHalloween();
        RefreshChristmas();
        RefreshCollectBoard();
        RefreshChasingBoard();
        RefreshWinningBoard();
        RefreshRemoveAdsBoard();
        // Runs last, after each board's visibility has been set.
        RefreshButtonPosition();
        #endregion
    }

    /// <summary>
    /// The gift board shows only when the gift feature is active, cloud login succeeded and a
    /// login-position gift can pop.
    /// </summary>
    private void RefreshGiftBoard()
    {
        if (GiftBagManager.Instance.Active)
        {
            m_giftBoard.gameObject.SetActive(CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && GiftBagManager.Instance.CheckCanPop(GiftBagManager.PopPos.Login));
        }
        else
        {
            m_giftBoard.gameObject.SetActive(false);
        }
    }

    private void RefreshInviteBtn()
    {
        m_inviteBoard.gameObject.SetActive(false);
       
    }

    /// <summary>
    /// Sends num copies of the item's sprite from the source widget to the bag (or to the heart for
    /// infinite hearts), and after the last one lands closes the menu and re-enables its buttons.
    /// </summary>
    public override void FlyItem(PurchasedItem item, Transform from, int num, Action endCb)
    {
        base.FlyItem(item, from, num, endCb);
        // Both screen positions are taken with the camera of the UIArchivement window.
        Camera uiCamera = UIWindowManager.Singleton.GetUIWindow<UIArchivement>().CurCamera;
        Vector2 iconPos = UIToolkits.GetUIObjectScreenPos(from, uiCamera);
        Vector2 bagPos = Vector2.zero;
        UISprite effectTarget = m_flyBag.GetComponent<UISprite>();

        if (item == PurchasedItem.Item_InfiniteHeart)
            bagPos = UIToolkits.GetUIObjectScreenPos(Heart.transform, uiCamera);
        else
            bagPos = UIToolkits.GetUIObjectScreenPos(m_flyBag.transform, uiCamera);

        // Sprite direction depends on which half of the screen the source is in and whether the
        // target is above it; e.g. a source on the right with the bag above flies with
        // "ItemRewardFlyLeft".
        int halfScreenX = BaseApplication.BaseSingleton.Width / 2;
        string spriteName = string.Empty;
        if (iconPos.x > halfScreenX)
        {
            if (bagPos.y > iconPos.y)
            {
                spriteName = "ItemRewardFlyLeft";
            }
            else
            {
                spriteName = "ItemRewardFlyRight";
            }
        }
        else
        {
            if (bagPos.y > iconPos.y)
            {
                spriteName = "ItemRewardFlyRight";
            }
            else
            {
                spriteName = "ItemRewardFlyLeft";
            }
        }

        // Copies start 0.05 s apart: four items launch at 0, 0.05, 0.10 and 0.15 s.
        for (int i = 0; i < num; i++)
        {
            // Copy of the loop index so each landing callback sees its own value instead of the
            // shared loop variable.
            int index = i;
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, item.ToString(), spriteName, iconPos, bagPos, 0,  0.05f * i,
            () =>
            {
                // Each landing replays the target's animation and its "ObtainItem" particles.
                Animation anim = effectTarget.GetComponent<Animation>();
                anim.Rewind();
                anim.Play();
                ParticleSystem obtainEffect = effectTarget.transform.FindChild<ParticleSystem>("ObtainItem");
                obtainEffect.gameObject.SetActive(true);
                obtainEffect.Play();
                // Only the last copy starts the closing sequence: wait m_menuBackDelay, then the
                // achievement button's tween time, then hide the menu, then 0.4 s later restore
                // the buttons.
                if (index == num - 1)
                {
                    Timer.AddDelayFunc(m_menuBackDelay, () =>
                    {
                        TweenPosition tp = m_achivementBtn.GetComponent<TweenPosition>();
                        Timer.AddDelayFunc(tp.duration + tp.delay, () =>
                        {
                            // Only the call that carries a callback hides the map menu, so in
                            // PlayFlyItems the menu is hidden once, by the first item's flight.
                            if(endCb != null)
                            {
                                HideMainMenuInMap();
                            }
                            Timer.AddDelayFunc(0.4f, () =>
                            {
                                m_flyBag.gameObject.SetActive(false);
                                m_achivementBtn.isEnabled = true;
                                m_bagBtn.isEnabled = true;
                                m_settingBtn.isEnabled = true;
                                m_mainBtn.isEnabled = true;
                                m_outBtn.isEnabled = true;
                                GetChildComponent<UIButton>("BlockerBtn").isEnabled = true;
                                m_mainMenu.gameObject.SetActive(false);
                                m_bShowMainMenu = false;
                                if (endCb != null)
                                {
                                    endCb.Invoke();
                                }
                            });

                        });
                        // The obtain particles are switched off m_menuBackDelay after the last
                        // landing, before the menu hides.
                        obtainEffect.gameObject.SetActive(false);
                    });
                }
            });
        }
    }

    /// <summary>
    /// Opens the main menu with its buttons and blocker disabled, waits for the menu and bag button
    /// tweens, then flies the item; infinite hearts skip this sequence here.
    /// </summary>
    public override void PlayFlyItem(PurchasedItem item, Transform from, int num, Action endCb)
    {
        base.PlayFlyItem(item, from, num, endCb);
        if (item == PurchasedItem.Item_InfiniteHeart)
            return;

        PlayForward(m_mainMenu);
        m_mainMenu.gameObject.SetActive(true);
        m_flyBag.gameObject.SetActive(true);
        m_achivementBtn.isEnabled = false;
        m_bagBtn.isEnabled = false;
        m_settingBtn.isEnabled = false;
        m_mainBtn.isEnabled = false;
        m_outBtn.isEnabled = false;
        GetChildComponent<UIButton>("BlockerBtn").isEnabled = false;
        // Fixed 1.1-second pause after a single item's last landing.
        m_menuBackDelay = 1.1f;
        // FlyItem waits for the bag button's tween so the flight targets the bag where it comes to
        // rest.
        Timer.AddDelayFunc(m_mainMenu.duration + m_mainMenu.delay, () =>
        {
            TweenPosition tp = m_bagBtn.GetComponent<TweenPosition>();
            Timer.AddDelayFunc(tp.delay + tp.duration, () =>
            {
                FlyItem(item, from, num, endCb);
            });

            ShowMainMenuInMap();
        });
    }

    /// <summary>
    /// Same sequence as PlayFlyItem for several items at once; the four lists are read by shared
    /// index, so items must be non-empty and froms and nums at least as long.
    /// </summary>
    public override void PlayFlyItems(List<PurchasedItem> items, List<Transform> froms, List<int> nums, Action endCb)
    {
        PlayForward(m_mainMenu);
        m_mainMenu.gameObject.SetActive(true);
        m_flyBag.gameObject.SetActive(true);
        m_achivementBtn.isEnabled = false;
        m_bagBtn.isEnabled = false;
        m_settingBtn.isEnabled = false;
        m_mainBtn.isEnabled = false;
        m_outBtn.isEnabled = false;
        GetChildComponent<UIButton>("BlockerBtn").isEnabled = false;

        int maxNum = 0;
        for (int i = 0; i < nums.Count; i++)
        {
            if (maxNum < nums[i])
                maxNum = nums[i];
        }
        // The closing pause grows with the largest count; e.g. counts 3 and 5 give 1.1 + 5 × 0.08
        // = 1.5 seconds.
        m_menuBackDelay = 1.1f + maxNum * 0.08f;
        Timer.AddDelayFunc(m_mainMenu.duration + m_mainMenu.delay, () =>
        {
            TweenPosition tp = m_bagBtn.GetComponent<TweenPosition>();
            Timer.AddDelayFunc(tp.delay + tp.duration, () =>
            {
                // Only the first item gets endCb, so the callback and the menu hide happen once.
                FlyItem(items[0], froms[0], nums[0], endCb);
                for (int i = 1; i < items.Count; i++)
                {
                    FlyItem(items[i], froms[i], nums[i], null);
                }
            });

            ShowMainMenuInMap();
        });
    }

    #region HUd_Coins_Interface
    void OnRiddleBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleRetry>());
    }

    void RefreshTimeBag()
    {

    }

    /// <summary>
    /// The riddle board appears only when riddle stages are enabled, a RiddleManager exists and the
    /// player has finished at least the opening stage of the first riddle.
    /// </summary>
    protected override void RefreshRiddleBtn()
    {
        // The null check comes before GetOpenStage because && stops at the first false test.
        if (GameEnviroment.Instance.EnableRiddleStage && (RiddleManager.Singleton != null && LocalUser.Current.FinishedStageCount >= RiddleManager.Singleton.GetOpenStage(1)))
        {
            m_riddleBoard.gameObject.SetActive(true);
            UISprite aim = m_riddleBtn.transform.FindComponent<UISprite>("Aim");
            // The "Aim" marker shows when a riddle box is available.
            aim.gameObject.SetActive(RiddleManager.Singleton.HasAvailableBox());
        }
        else
        {
            m_riddleBoard.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Hides the video board when no gift ad is available; otherwise either shows it now or sets
    /// m_hasVideo so OnUpdate shows it.
    /// </summary>
    protected override void RefreshVideoADBtn()
    {
        if (!GlobalVars.Ads.IsGiftAdAvailable(goldVideoId))
        {
            m_videBoard.gameObject.SetActive(false);
            m_hasVideo = false;
            return;
        }

        int goldNum = GlobalVars.Ads.GetAdData<int>(goldVideoId, GameEnviroment.Instance.AdsCoins, "number");

        // The button's label is looked up once and cached.
        if (m_videoCountDown == null)
            m_videoCountDown = m_videoADBtn.transform.Find("ContentLabel").GetComponent<UILabel>();

        // With interval control turned off or test ads on, the board is filled in here and
        // m_hasVideo stays false, so OnUpdate leaves it alone.
        if (GameEnviroment.Instance.DisableRewardedVideoIntervalControll || GameEnviroment.Instance.TestAD)
        {
            m_videBoard.gameObject.SetActive(true);
            m_videoADBtn.enabled = true;
            m_videoADBtn.SetState(UIButtonColor.State.Normal, false);
            m_videoCountDown.text = string.Format(Localization.Get("TextFreeCoins"), goldNum);

            SetHudButtonState(m_videBoard, 0, true);
            m_hasVideo = false;
        }
        else
        {
            m_hasVideo = true;

            // The coin amount is stored for OnUpdate, which writes the label each frame.
            m_videoGoldNum = GlobalVars.Ads.GetAdData<int>(goldVideoId, GameEnviroment.Instance.AdsCoins, "number");

            SetHudButtonState(m_videBoard, 0, true);
        }
    }

    /// <summary>
    /// Per-frame work: lucky-draw timer, gift-bag countdown, video board, then the piggy, festival,
    /// collection, chasing and winning countdowns.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        if (m_isShowLuckyDrawWatchVideo)
            RefreshLuckyDrawTime();

        // The gift countdown shows while the login gift can pop and time remains; once any
        // condition fails, the whole gift board is hidden.
        if (GiftBagManager.Instance.Active && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess && m_giftBagCountDownText != null && GiftBagManager.Instance.CheckCanPop(GiftBagManager.PopPos.Login))
        {
            if (GiftBagManager.Instance.GetLeftActiveTime(GiftBagManager.PopPos.Login) != TimeSpan.Zero)
            {
                m_giftBagCountDownText.gameObject.SetActive(true);
                m_giftBagCountDownText.text = StringHelper.GetTimeCountDownString(GiftBagManager.Instance.GetLeftActiveTime(GiftBagManager.PopPos.Login));
            }
            else
            {
                m_giftBagCountDownText.gameObject.SetActive(false);
            }
        }
        else
        {
            m_giftBoard.gameObject.SetActive(false);
        }

        if (m_hasVideo && m_videoCountDown != null)
        {
            m_videBoard.gameObject.SetActive(true);
            m_videoADBtn.enabled = true;
            m_videoADBtn.SetState(UIButtonColor.State.Normal, false);
            m_videoCountDown.text = string.Format(Localization.Get("TextFreeCoins"), m_videoGoldNum);
            // Layout is redone each frame while the video board is forced visible.
            RefreshButtonPosition();
        }

        if (m_piggyBoard != null)
        {
            ShowPiggyCountDown();
        }

        if (GameEnviroment.Instance.OpenHalloween
            && FestivalManager.Instance.halloweenActivity.IsActive)
        {
            ShowHalloweenTime();
        }

        if (GameEnviroment.Instance.OpenChristmas
            && FestivalManager.Instance.christmasActivity.IsActive)
        {
            ShowChristmasTime();
        }
        ShowCollectCountDown();
        ShowChasingCountDown();
        ShowWinningCountDown();
    }

    /// <summary>
    /// Writes the collected stars over the stars reachable so far, which stops at the next blocker
    /// stage and adds riddle stars.
    /// </summary>
    private void RefreshTotalStar()
    {
        int star = LocalUser.Current.TotalStar;
        int starMax = CapsConfig.TotalStageCount;
        // Walks blockers from last to first while their stage is at or past the finished count,
        // keeping the lowest; e.g. blockers at 100, 200, 300 with 150 finished give 200, so 600
        // stars max.
        for (int i = CapsConfig.Blockers.Count - 1; i >= 0 && CapsConfig.Blockers[i].Stage >= LocalUser.Current.FinishedStageCount; i--)
        {
            starMax = CapsConfig.Blockers[i].Stage;
        }
        starMax = starMax * 3;

        if (RiddleManager.Singleton != null)
        {
            int riddleCount = RiddleManager.Singleton.GetRiddleTotoalCount();
            // Counts down from the riddle total until the riddle's opening stage is within the
            // finished count.
            while (RiddleManager.Singleton.GetOpenStage(riddleCount) > LocalUser.Current.FinishedStageCount && riddleCount >= 0)
            {
                riddleCount--;
            }

            if (riddleCount > 0)
            {
              
                // Each opened riddle adds nine stars; two open riddles add 18.
                starMax += riddleCount * 3 * 3;
            }
        }

        m_totalStar.text = star + "/" + starMax;
    }

    /// <summary>
    /// The badge shows only on the map (or with no flow), after a successful cloud login, and with
    /// at least one achievement reward waiting.
    /// </summary>
    private void RefreshAchievementCount()
    {
        if ((GlobalVars.CurAppFlow == TAppFlow.Map || GlobalVars.CurAppFlow == TAppFlow.Null)
             && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess
             && ArchivementManager.Instance.CanGetRewardAchivementCount > 0)
        {
            m_achivementCount.SetNumberRapid(ArchivementManager.Instance.CanGetRewardAchivementCount);
            m_achivementCount.gameObject.SetActive(true);
        }
        else
        {
            m_achivementCount.gameObject.SetActive(false);
        }
    }

    private void OnLuckyDrawBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIActivityDraw>());
    }

    /// <summary>
    /// Hides the lucky-draw board below the opening stage; otherwise shows it with a count of draw
    /// items plus one if a free-spin video can be watched.
    /// </summary>
    private void RefreshLuckyDrawBtn(bool refreshTime = true)
    {
        if (LocalUser.Current.FinishedStageCount < CustomConfig.OpenLuckyDrawStage)
        {
            if (m_luckDrawBoard.gameObject.activeSelf)
                m_luckDrawBoard.gameObject.SetActive(false);
            return;
        }

        if (!m_luckDrawBoard.gameObject.activeSelf)
            m_luckDrawBoard.gameObject.SetActive(true);

        int luckyNum = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance);
        if (UIActivityDraw.CanWatchVideo(UIActivityDraw.freeSpin))
            luckyNum++;
        SetHudButtonState(m_luckDrawBoard, luckyNum);

        // Passing false refreshes the count only, which lets RefreshLuckyDrawTime call back here
        // without starting the timer again.
        if (refreshTime)
        {
            // With a draw available and a playable video, the button shows its fixed label;
            // otherwise the per-frame countdown is switched on.
            if (luckyNum > 0 && GlobalVars.Ads.CanPlayVideo(UIActivityDraw.freeSpin))
            {
                m_luckyDrawBtnTxt.text = "幸运转转转";
            }
            else
            {
                m_isShowLuckyDrawWatchVideo = true;
                RefreshLuckyDrawTime();
            }
        }
    }

    /// <summary>
    /// Shows the remaining lucky-draw countdown; when it has run out, recounts the draws, stops the
    /// per-frame updates and restores the fixed label.
    /// </summary>
    private void RefreshLuckyDrawTime()
    {
        if (CountDownManager.Instance.CountDown("LuckyDrawCountDown", CountDownManager.CountDownType.Local))
        {
            m_luckyDrawBtnTxt.text = CountDownManager.Instance.GetCountDownStr("LuckyDrawCountDown", CountDownManager.CountDownType.Local);
        }
        else
        {
            RefreshLuckyDrawBtn(false);
            m_isShowLuckyDrawWatchVideo = false;
            m_luckyDrawBtnTxt.text = "幸运转转转";
        }
    }

    /// <summary>
    /// Shows the piggy board when the piggy is open, writes its coins and plays its scale tween on
    /// a coin gain or when full.
    /// </summary>
    private void RefreshPiggyBoard()
    {
        if (m_piggyBoard == null)
        {
            return;
        }

        // Called before IsPiggyOpen is read.
        PiggyManager.Instance.IsCanOpenPiggy();
        if (PiggyManager.Instance.IsPiggyOpen)
        {
            // The clear-countdown flag is reset after queuing the UIPiggyClear popup so it is
            // queued once.
            if (PiggyManager.Instance.IsClearCountDown)
            {
                MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIPiggyClear>(), 5);
                PiggyManager.Instance.IsClearCountDown = false;
            }

            m_piggyBoard.gameObject.SetActive(true);
            m_piggyCoin.text = PiggyManager.Instance.GetCoinText();

            // IsCoinAdd is cleared after the pulse, so each coin gain pulses once.
            if (PiggyManager.Instance.IsCoinAdd)
            {
                m_piggyBoard.GetComponent<TweenScale>().delay = 0.5f;
                m_piggyBoard.GetComponent<TweenScale>().PlayForward();
                PiggyManager.Instance.IsCoinAdd = false;
            }
            if (PiggyManager.Instance.IsPiggyFull())
            {
                m_piggyBoard.GetComponent<TweenScale>().delay = 0.5f;
                m_piggyBoard.GetComponent<TweenScale>().PlayForward();
                // The countdown label shows only while the piggy is full.
                m_piggyCountDown.gameObject.SetActive(true);
            }
            else
            {
                m_piggyCountDown.gameObject.SetActive(false);
            }
        }
        else
        {
            m_piggyBoard.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Seconds between idle pulses of the piggy icon.
    /// </summary>
    private float piggyIconEffectTime = 10f;
    private float piggyIconCurrTime;
    private void OnPiggyBtnClick()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPiggyInfo>());
    }

    /// <summary>
    /// Runs each frame while the piggy is open and full: updates the countdown and pulses the icon
    /// on a timer.
    /// </summary>
    private void ShowPiggyCountDown()
    {
        if (m_piggyBoard == null || !PiggyManager.Instance.IsPiggyOpen || !PiggyManager.Instance.IsPiggyFull())
        {
            return;
        }

        TimeSpan span = PiggyManager.Instance.GetCountDown();
        // At zero or below the board is re-evaluated instead of showing a time.
        if (span.CompareTo(TimeSpan.Zero) <= 0)
        {
            RefreshPiggyBoard();
        }
        else
        {
            if (m_piggyCountDown != null)
            {
                // More than two days shows whole days; shorter spans use the full countdown
                // format.
                if (span.TotalDays > 2)
                {
                    m_piggyCountDown.text = (int)span.TotalDays + "天";
                }
                else
                {
                    m_piggyCountDown.text = StringHelper.GetTimeCountDownString(span);
                } 
            }
              
        }

        if (piggyIconCurrTime < piggyIconEffectTime)
        {
            piggyIconCurrTime += Time.deltaTime;
        }
        else
        {
            // Resetting to -2 rather than 0 means after the first pulse the icon pulses roughly
            // every 12 seconds.
            piggyIconCurrTime = -2.0f;
            m_piggyBoard.GetComponent<TweenScale>().delay = 0f;
            m_piggyBoard.GetComponent<TweenScale>().ResetToBeginning();
            m_piggyBoard.GetComponent<TweenScale>().PlayForward();
        }
    }
    private Transform tweenHalloweenBoard;
    private UIButton m_halloweenBtn;
    private UILabel labelHalloween;

    /// <summary>
    /// Re-checks the Halloween activity and shows its board only while the feature is on and the
    /// activity is active.
    /// </summary>
    private void RefreshHalloween()
    {
        if (GameEnviroment.Instance.OpenHalloween)
        {
            FestivalManager.Instance.halloweenActivity.RefreshActive();
            if (FestivalManager.Instance.halloweenActivity.IsActive)
            {
                UIToolkits.SetActive(tweenHalloweenBoard,true);
            }
            else
            {
                UIToolkits.SetActive(tweenHalloweenBoard,false);
            }
        }
        else
        {
            UIToolkits.SetActive(tweenHalloweenBoard, false);
        }
    }

    private void ShowHalloweenTime()
    {
        if (!GameEnviroment.Instance.OpenHalloween)
        {
            return;
        }

        // More than three days left shows whole days; at zero or below the board is re-evaluated.
        TimeSpan span = FestivalManager.Instance.halloweenActivity.GetActivityCountDown();
        if (span.CompareTo(TimeSpan.Zero) <= 0)
        {
            RefreshHalloween();
        }
        else
        {
            if (span.TotalDays > 3)
            {
                if (labelHalloween != null)
                {
                    labelHalloween.text = (int)span.TotalDays + "Days";
                }
            }
            else
            {
                if (labelHalloween != null)
                {
                    labelHalloween.text = StringHelper.GetTimeCountDownString(span);
                }
            }
        }
    }

    void OnClickHalloween()
    {
        FestivalManager.Instance.ShowFestivalMap();
    }

    private Transform tweenChristmasBoard;
    private UIButton m_christmasBtn;
    private UILabel labelChristmas;

    /// <summary>
    /// Same rules as RefreshHalloween, for the Christmas activity.
    /// </summary>
    private void RefreshChristmas()
    {
        if (GameEnviroment.Instance.OpenChristmas)
        {
            FestivalManager.Instance.christmasActivity.RefreshActive();
            if (FestivalManager.Instance.christmasActivity.IsActive)
            {
                UIToolkits.SetActive(tweenChristmasBoard, true);
            }
            else
            {
                UIToolkits.SetActive(tweenChristmasBoard, false);
            }
        }
        else
        {
            UIToolkits.SetActive(tweenChristmasBoard, false);
        }
    }

    private void ShowChristmasTime()
    {
        if (!GameEnviroment.Instance.OpenChristmas)
        {
            return;
        }

        // More than three days left shows whole days; at zero or below the board is re-evaluated.
        TimeSpan span = FestivalManager.Instance.christmasActivity.GetActivityCountDown();
        if (span.CompareTo(TimeSpan.Zero) <= 0)
        {
            RefreshChristmas();
        }
        else
        {
            if (span.TotalDays > 3)
            {
                if (labelChristmas != null)
                {
                    labelChristmas.text = (int)span.TotalDays + "Days";
                }
            }
            else
            {
                if (labelChristmas != null)
                {
                    labelChristmas.text = StringHelper.GetTimeCountDownString(span);
                }
            }
        }
    }

    void OnClickChristmas()
    {
        FestivalManager.Instance.ShowFestivalMap();
    }

    private void OnClickSubscribe()
    {
        // The source is set before the window opens.
        SubscribeManager.Instance.subscribeFrom = SubscribeManager.SubscribeFrom.confirm_free_active;
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UISubscribe>());
        AnalyticsEvent.Custom("Subscribe:active_emerge", null);
    }

    /// <summary>
    /// The buff board shows only when subscription is enabled, the server flag is on and the
    /// subscription is valid; the color buff is added only when IsRewardItem holds.
    /// </summary>
    private void RefreshBuffBoard()
    {
        if(GameEnviroment.Instance.OpenSubscribe
            && SubscribeManager.Instance.ServerOpenFlag)
        {
            if(SubscribeManager.Instance.SubscribeValidity())
            {
                UIToolkits.SetActive(buffBoard,true);
                UIToolkits.SetActive(buffScoreBtn,true);

                if(SubscribeManager.Instance.IsRewardItem())
                {
                    UIToolkits.SetActive(buffColorBtn, true);
                }
                else
                {
                    UIToolkits.SetActive(buffColorBtn, false);
                }
              
            }
            else
            {
                UIToolkits.SetActive(buffBoard,false);
            }
        }
        else
        {
            UIToolkits.SetActive(buffBoard, false);
        }
    }

    private void OnClickBuffColor()
    {
        ShowBuffTips(buffColorBtn.transform, Localization.Get("Subscribe_Reward5"));
    }

    private void OnClickBuffScore()
    {
        ShowBuffTips(buffScoreBtn.transform, Localization.Get("Subscribe_Reward4"));
    }

    /// <summary>
    /// Moves the shared tip under the tapped button, sets its text and plays its scale tween,
    /// hiding it one second after the tween ends.
    /// </summary>
    public void ShowBuffTips(Transform parent,string content)
    {
        labelBuffTips.text = content;
        tweenBuffTips.transform.SetParent(parent,false);

        tweenBuffTips.transform.localPosition = new Vector3(96f,10f,0f);
        tweenBuffTips.gameObject.SetActive(true);

        tweenBuffTips.ResetToBeginning();
        // Old finish handlers are cleared first, so repeated taps add no extra hide timers.
        tweenBuffTips.onFinished.Clear();
        tweenBuffTips.AddOnFinished(()=>{

            Timer.AddDelayFunc(1f,()=>{
                tweenBuffTips.gameObject.SetActive(false);
            });
        });
        tweenBuffTips.PlayForward();
    }

    /// <summary>
    /// Shows the board and both buff buttons without checking subscription state; the next
    /// RefreshBuffBoard may hide them again.
    /// </summary>
    public void ShowBuffBoard()
    {
        UIToolkits.SetActive(buffBoard,true);
        UIToolkits.SetActive(buffColorBtn, true);
        UIToolkits.SetActive(buffScoreBtn, true);
    }

    private UIButton m_collectBtn;
    private UILabel m_collectCountDown;
    private UISprite m_collectIcon;
    /// <summary>
    /// Re-checks the collection event; the board and its icon follow IsActive while the feature is
    /// on.
    /// </summary>
    private void RefreshCollectBoard()
    {
        if (GameEnviroment.Instance.OpenCollection)
        {
            CollectionManager.Instance.CheckActive();
            UIToolkits.SetActive(m_collectionBoard, CollectionManager.Instance.IsActive);
            if (CollectionManager.Instance.IsActive && m_collectIcon != null)
            {
                m_collectIcon.spriteName = CollectionManager.Instance.GetCurrentIcon();
            }
        }
        else
        {
            UIToolkits.SetActive(m_collectionBoard, false);
        }
    }

    private void OnClickCollection()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UICollectionInfo>());
        AnalyticsEvent.Custom("crushtime:click_crushtime_window", null);
    }

    /// <summary>
    /// While the event is active, writes its countdown; at zero or below the board is re-evaluated.
    /// </summary>
    private void ShowCollectCountDown()
    {
        if (GameEnviroment.Instance.OpenCollection
            && CollectionManager.Instance.IsActive)
        {
            TimeSpan span = CollectionManager.Instance.GetActiveCountDown();
            if (span.CompareTo(TimeSpan.Zero) <= 0)
            {
                RefreshCollectBoard();
            }
            else
            {
                if (m_collectCountDown != null)
                {
                    m_collectCountDown.text = StringHelper.GetTimeCountDownString(span);
                }
            }
        }
    }

    public UILabel m_giftBagCountDownText;
    public DateTime m_giftCountDownTime;
    private int m_timeBagId;
    private UIButton m_chasingBtn;
    private UILabel m_chasingCountDown;
    private UILabel m_chasingTip;
    private Transform m_winningBoard;
    private UIButton m_winningBtn;
    private UILabel m_winningCountDown;
    
    private UIButton m_removeAdsBtn;

    private void OnClickChasing()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChasingInfo>());
    }

    /// <summary>
    /// While chasing is on and active, refreshes its data and shows the board; tip and countdown
    /// are hidden once the run is finished or failed, and the countdown also while no key time is
    /// left.
    /// </summary>
    private void RefreshChasingBoard()
    {
        if (GameEnviroment.Instance.OpenChasing)
        {
            ChasingManager.Instance.CheckActive();
            if (ChasingManager.Instance.IsActive)
            {
                ChasingManager.Instance.RefreshChasingData();
                UIToolkits.SetActive(m_chasingBoard, true);
                if (ChasingManager.Instance.IsFinishOrFail())
                {
                    UIToolkits.SetActive(m_chasingTip, false);
                    UIToolkits.SetActive(m_chasingCountDown, false);
                }
                else
                {
                    UIToolkits.SetActive(m_chasingTip, true);
                    if (ChasingManager.Instance.GetKeyActiveCountDown().CompareTo(TimeSpan.Zero) > 0)
                    {
                        UIToolkits.SetActive(m_chasingCountDown, true);
                    }
                    else
                    {
                        UIToolkits.SetActive(m_chasingCountDown, false);
                    }
                }
            }
            else
            {
                UIToolkits.SetActive(m_chasingBoard, false);
            }
        }
        else
        {
            UIToolkits.SetActive(m_chasingBoard, false);
        }
    }

    /// <summary>
    /// More than three days left shows whole days; at zero or below the board is re-evaluated.
    /// </summary>
    private void ShowChasingCountDown()
    {
        if (!GameEnviroment.Instance.OpenChasing || !ChasingManager.Instance.IsActive)
        {
            return;
        }

        TimeSpan span = ChasingManager.Instance.GetKeyActiveCountDown();
        if (span.CompareTo(TimeSpan.Zero) <= 0)
        {
            RefreshChasingBoard();
        }
        else
        {
            if (m_chasingCountDown != null)
            {
                if (span.TotalDays > 3)
                {
                    m_chasingCountDown.text = (int)span.TotalDays + "Days";
                }
                else
                {
                    m_chasingCountDown.text = StringHelper.GetTimeCountDownString(span);
                }
            }
        }
    }

    private void OnClickWinning()
    {
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIWinningStreak>());
    }

    /// <summary>
    /// The winning-streak board follows WinningStreak's active state after a fresh check, with no
    /// feature switch.
    /// </summary>
    private void RefreshWinningBoard()
    {
        WinningStreak.Instance.CheckActive();
        if (WinningStreak.Instance.IsActive)
        {
            UIToolkits.SetActive(m_winningBoard,true);
        }
        else
        {
            UIToolkits.SetActive(m_winningBoard, false);
        }
    }

    /// <summary>
    /// While the streak is active, writes its countdown; at zero or below the board is
    /// re-evaluated.
    /// </summary>
    private void ShowWinningCountDown()
    {
        if (WinningStreak.Instance.IsActive)
        {
            TimeSpan span = WinningStreak.Instance.GetActiveCountDown();
            if (span.CompareTo(TimeSpan.Zero) <= 0)
            {
                RefreshWinningBoard();
            }
            else
            {
                if (m_winningCountDown != null)
                {
                    m_winningCountDown.text = StringHelper.GetTimeCountDownString(span);
                }
            }
        }
    }

    #endregion

}
