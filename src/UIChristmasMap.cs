/*
 * Runs the Christmas event map window. OnCreate looks up child widgets by name and wires their
 * click handlers. OnShow refreshes energy, hides the map fog and HUD, then calls RefreshView and
 * SetViewByLevel. OnUpdate ticks the event clock, the video cooldown and energy regeneration every
 * frame. All state comes from the shared ChristmasActivity. SetViewByLevel places the head marker,
 * and PlayStarsEffect flies newly earned stars to the star box before calling CheckReward.
 * CheckReward then shows a gift or box reward, opens the stage info popup, or opens the buy-energy
 * panel, where coins or a rewarded video add one energy.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;

public class UIChristmasMap : UIWindow {

    TweenScale tweenBuyEnergyPanel;
    UIButton buttonBuyEnergy;
    UIButton buttonWatchVedio;
    UIButton buttonCanelBuy;
    UILabel labelEnergyPrice;
    UILabel labelFreeCountDown;

    TweenScale tweenRewardBoard;
    UITable tableReward;
    /// <summary>
    /// Five reward item slots filled in OnCreate. Entry i pairs child Item(i+1) with its own Label
    /// and SpriteLimit children, kept at the same index in the three arrays.
    /// </summary>
    UISprite[] spriteRewards = new UISprite[5];
    UISprite[] spriteItemsLimit = new UISprite[5];
    UILabel[] labelRewards = new UILabel[5];
    UILabel labelGiftTitle;
    UILabel labelGiftDes;
    UIButton buttonCloseGift;
    Transform rewardBoardMask;

    Transform starsBox;
    UIButton buttonStars;
    UILabel LabelStars;
    UISlider sliderStars;
    Transform userHead;
    UISprite spriteHead;
    Transform starEffect;
    /// <summary>
    /// Start points SpriteStar1..3 for flying stars. PlayStarsEffect reads one entry per new star,
    /// so a single run can fly at most three stars.
    /// </summary>
    Transform[] starsFrom = new Transform[3];


    UIButton buttonClose;
    UIButton buttonHelp;
    UILabel labelEnergy;
    UILabel labelEneryTime;
    UIButton buttonAddEnergy;
    UILabel labelTime;

    /// <summary>
    /// Stage buttons Level1..Level10. Array index i is stage i+1, matching currentStageId = index +
    /// 1 in OnClickLevel and FinishedStageId comparisons in RefreshView.
    /// </summary>
    UIButton[] buttonLevels = new UIButton[10];
    UILabel[] labelLevels = new UILabel[10];
    /// <summary>
    /// Gift buttons Reward1..Reward3, indexed the same way as activity.rewards in RefreshView and
    /// ShowRewardEffect.
    /// </summary>
    UIButton[] buttonRewards = new UIButton[3];
    /// <summary>
    /// One candy sprite per energy point. Three matches the cap at which OnUpdate shows "Max".
    /// </summary>
    UISprite[] spriteEnergys = new UISprite[3];

    ChristmasActivity activity;
    /// <summary>
    /// Key of the local countdown that locks the free video after use. OnClickWatchVideo starts it
    /// at 7200 seconds, which is two hours.
    /// </summary>
    public string Key_Ads_Interval = "ChristmasAdsCountDown";
    /// <summary>
    /// Scratch value reused within a frame by OnUpdate, first for the event time left and then for
    /// the energy regeneration countdown.
    /// </summary>
    TimeSpan timeSpan;
    string videoid = string.Empty;


    public override void OnCreate()
    {
        base.OnCreate();

        buttonClose = GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", delegate
        {
            OnClickClose();
        });

        buttonHelp = GetChildComponent<UIButton>("ButtonHelp");
        AddChildComponentMouseClick("ButtonHelp", delegate{
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChristmasPush>());
        });

        labelEnergy = GetChildComponent<UILabel>("LabelEnergy");
        buttonAddEnergy = GetChildComponent<UIButton>("ButtonAddEnergy");

        AddChildComponentMouseClick("ButtonAddEnergy", delegate
        {
            OnClickAddEnergy();
        });

        labelEneryTime = GetChildComponent<UILabel>("LabelEnergyTime");

        for (int i=0;i<spriteEnergys.Length;i ++)
        {
            spriteEnergys[i] = GetChildComponent<UISprite>("SpriteEnergy" + (i + 1));
        }

        labelTime = GetChildComponent<UILabel>("LabelTime");

        for (int i = 0;i< buttonLevels.Length;i ++)
        {
            buttonLevels[i] = GetChildComponent<UIButton>("Level" + (i + 1));
            labelLevels[i] = UIToolkits.FindComponent<UILabel>(buttonLevels[i].transform, "Label");
            // Copy the loop variable so each delegate captures its own index. A captured i is
            // shared across iterations and would hold the final value when clicked.
            int index = i;
            labelLevels[i].text = (index + 1).ToString();
            UIToolkits.AddChildComponentMouseClick(buttonLevels[i].gameObject, delegate
            {
                OnClickLevel(index);
            });
        }

        for(int i=0;i< buttonRewards.Length;i++)
        {
            buttonRewards[i] = GetChildComponent<UIButton>("Reward" + (i + 1));
            int index = i;
            UIToolkits.AddChildComponentMouseClick(buttonRewards[i].gameObject, delegate {
                OnClickReward(index);
            });
        }



        tweenBuyEnergyPanel = GetChildComponent<TweenScale>("BuyEnergyPanel");
        buttonCanelBuy = GetChildComponent<UIButton>("ButtonCanelBuy");
        AddChildComponentMouseClick("ButtonCanelBuy", delegate
        {
            CloseBuyEnergy();
        });

        buttonBuyEnergy = GetChildComponent<UIButton>("ButtonBuyEnergy");
        AddChildComponentMouseClick("ButtonBuyEnergy",delegate
        {
            OnClickBuyEnergy();
        });

        buttonWatchVedio = GetChildComponent<UIButton>("ButtonWatchVideo");
        AddChildComponentMouseClick("ButtonWatchVideo", delegate
        {
            OnClickWatchVideo();
        });

        labelEnergyPrice = GetChildComponent<UILabel>("LabelEnergyPrice");
        labelFreeCountDown = GetChildComponent<UILabel>("WatchVideoCountDown");

        tweenRewardBoard = GetChildComponent<TweenScale>("RewardBoard");
        tableReward = GetChildComponent<UITable>("Table");
        for (int i=0;i< spriteRewards.Length;i ++)
        {
            spriteRewards[i] = GetChildComponent<UISprite>("Item" + (i + 1));
            labelRewards[i] = UIToolkits.FindComponent<UILabel>(spriteRewards[i].transform, "Label");
            spriteItemsLimit[i] = UIToolkits.FindComponent<UISprite>(spriteRewards[i].transform,"SpriteLimit");
        }

        starsBox = GetChildComponent<Transform>("StarsBox");
        LabelStars = GetChildComponent<UILabel>("LabelStars");
        sliderStars = GetChildComponent<UISlider>("SliderStars");
        buttonStars = GetChildComponent<UIButton>("ButtonStars");

        AddChildComponentMouseClick("ButtonStars", delegate {
            // The star box reuses OnClickReward, with -1 selecting the star box text instead of a
            // gift entry.
            OnClickReward(-1);
        });

        userHead = GetChildComponent<Transform>("UserHead");
        spriteHead = GetChildComponent<UISprite>("SpriteHead");
        starEffect = GetChildComponent<Transform>("StarEffect");
        for(int i=0;i< starsFrom.Length;i ++)
        {
            starsFrom[i] = GetChildComponent<Transform>("SpriteStar" + (i + 1));
        }

        labelGiftTitle = GetChildComponent<UILabel>("LabelGiftTitle");
        labelGiftDes = GetChildComponent<UILabel>("LabelGiftDes");

        buttonCloseGift = GetChildComponent<UIButton>("ButtonCloseGift");
        rewardBoardMask = GetChildComponent<Transform>("RewardBoardMask");

        AddChildComponentMouseClick("ButtonCloseGift",delegate {

            // Deactivate the board only after the reverse tween ends. OnClickReward clears
            // onFinished before playing forward, so this callback cannot hide the board as it
            // opens.
            tweenRewardBoard.AddOnFinished(delegate {
                tweenRewardBoard.gameObject.SetActive(false);
            });
            tweenRewardBoard.PlayReverse();
            UIToolkits.SetActive(rewardBoardMask, false);
        });

        // Every handler dereferences activity without a check, so the festival manager's
        // christmasActivity must be a ChristmasActivity when the window is created.
        activity = FestivalManager.Instance.christmasActivity as ChristmasActivity;
        videoid = GameEnviroment.Instance.GetAdsId(PlacementID.christmas);
    }

    public override void OnShow()
    {
        base.OnShow();
        GlobalVars.ResourceSource = "Christmas";
        // Re-enabled here because CheckReward disables the close button while a reward animation
        // runs.
        buttonClose.enabled = true;
        FestivalManager.Instance.isFestivalMode = true;

        //能量
        activity.energy.RefreshEnergy();

        //关掉迷雾
        if (MapController.Instance != null)
        {
            MapController.Instance.OpenFog(false, false);
        }
        //隐藏地图上的UI按钮
        if (HudManager.Instance != null)
        {
            HudManager.Instance.HideAllItem(false);
        }

        //礼包关闭
        UIToolkits.SetActive(rewardBoardMask, false);

        // RefreshView runs first so button states and currentStageId match the activity before the
        // head marker moves and the star and reward sequence starts.
        RefreshView();
        //存在升级，则播放动画
        SetViewByLevel(activity.FinishedStageId);
    }

    public override void OnHide()
    {
        base.OnHide();

        //打开迷雾
        if (MapController.Instance != null)
        {
            // The map is restored with Show rather than reversing the OpenFog call made in OnShow.
            MapController.Instance.Show();

        }
        //显示地图上的其他按钮
        if (HudManager.Instance != null)
        {
            HudManager.Instance.ShowMapItems();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        //活动时间
        timeSpan = FestivalManager.Instance.GetActivityTime();
        //活动剩余天数
        if (timeSpan.TotalDays > 3)
        {
            labelTime.text = (int)timeSpan.TotalDays + "Days";
        }
        else
        {
            labelTime.text = (timeSpan.Days * 24 + timeSpan.Hours).ToString("D2")
               + ":" + timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");
        }

        //购买体力板
        if (tweenBuyEnergyPanel.gameObject.activeSelf)
        {
            // Only while the buy panel is open, show the video cooldown while it is running, and
            // clear the text once it ends.
            if (CountDownManager.Instance.CountDown(Key_Ads_Interval, CountDownManager.CountDownType.Local))
            {
                labelFreeCountDown.text = "Watchable in " + CountDownManager.Instance.GetCountDownStr("ChristmasAdsCountDown", CountDownManager.CountDownType.Local);
            }
            else
            {
                labelFreeCountDown.text = string.Empty;
            }
        }

        // Three or more energy counts as full, so there is no regeneration timer.
        if (FestivalManager.Instance.GetActivityEnergy() >= 3)
        {
            labelEneryTime.text = "Max";
        }
        else
        {
            // With some energy left, a zero timeSpan forces the refresh branch below every frame.
            // At zero energy, the real regeneration countdown decides when to refresh.
            if (FestivalManager.Instance.GetActivityEnergy() > 0)
            {
                timeSpan = TimeSpan.Zero;
            }
            else
            {
                timeSpan = activity.energy.GetEnergyCountDown();
            }

            //如果倒计时结束，则获取体力
            if (timeSpan.CompareTo(TimeSpan.Zero) <= 0)
            {
                int energyBefore = FestivalManager.Instance.GetActivityEnergy();
                activity.energy.RefreshEnergy();
                // Rebuild the view only when the refresh actually changed energy, not on every
                // frame.
                if (FestivalManager.Instance.GetActivityEnergy() != energyBefore)
                {
                    RefreshView();
                }
            }

            labelEneryTime.text = StringHelper.GetTimeCountDownString(timeSpan);
        }
    }

    /// <summary>
    /// 点击关闭
    /// </summary>
    public void OnClickClose()
    {
        FestivalManager.Instance.isFestivalMode = false;
        GlobalVars.CurAppFlow = TAppFlow.Map;
        this.HideWindow(true);
    }

    /// <summary>
    /// 点击体力获取
    /// </summary>
    void OnClickAddEnergy()
    {
        if (FestivalManager.Instance.GetActivityEnergy() > 0)
        {
            // With energy left, replay the timer label's scale tween from the start as feedback.
            // Only at zero energy does the buy panel open.
            labelEneryTime.GetComponent<TweenScale>().ResetToBeginning();
            labelEneryTime.GetComponent<TweenScale>().PlayForward();
        }
        else
        {
            ShowBuyEnergy();
        }
    }

    /// <summary>
    /// 礼物图标飞向UI
    /// </summary>
    /// <param name="index"></param>
    void ShowRewardEffect(int index)
    {
        // After 0.5 s, fly a gift icon from the gift button. On arrival, open UIChristmasReward
        // for that index and set the button to the same empty, static state RefreshView gives a
        // claimed gift.
        Timer.AddDelayFunc(0.5f, delegate {
            FlyEffectManager.Singleton.AddTweenerAnim("ChristmasGift", buttonRewards[index].transform, 0f, delegate {
                UIChristmasReward uiRewardBoard = UIWindowManager.Singleton.GetUIWindow<UIChristmasReward>();
                uiRewardBoard.ShowReward(index);
                LoginState.Instance.PopUpWindow(uiRewardBoard);
                buttonRewards[index].normalSprite = "christmas_giftbox_empty";
                buttonRewards[index].enabled = false;
                buttonRewards[index].GetComponent<TweenScale>().enabled = false;
                buttonRewards[index].GetComponent<TweenRotation>().enabled = false;
            });
        });
    }

    /// <summary>
    /// 星星宝箱飞向UI
    /// </summary>
    /// <param name="index"></param>
    void ShowStarRewardEffect(int index)
    {
        // Same flow as ShowRewardEffect but for the star box. The star button itself is left
        // unchanged.
        Timer.AddDelayFunc(0.5f, delegate {
            FlyEffectManager.Singleton.AddTweenerAnim("ChristmasGift", buttonStars.transform,0f, delegate{
                UIChristmasReward uiRewardBoard = UIWindowManager.Singleton.GetUIWindow<UIChristmasReward>();
                uiRewardBoard.ShowBoxReward(index);
                LoginState.Instance.PopUpWindow(uiRewardBoard);
            });
        });
    }

    public void OnClickLevel(int index)
    {
        // Clicks are ignored while stage info is already open. The stage id is set before either
        // branch so stage info or a later purchase uses it: Level3 gives stage 3.
        if (!UIWindowManager.Singleton.IsVisible<UIStageInfo>())
        {
            activity.currentStageId = index + 1;
            if(FestivalManager.Instance.GetActivityEnergy() <= 0)
            {
                ShowBuyEnergy();
            }
            else
            {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            }
        }
    }

    /// /////////////////////////体力板/////////////////////
    public void ShowBuyEnergy()
    {
        // Refresh the video button first. Clearing onFinished drops any hide callback left by
        // CloseBuyEnergy, which would otherwise deactivate the panel right after it opens.
        RefreshEnergyBoard();
        tweenBuyEnergyPanel.gameObject.SetActive(true);
        tweenBuyEnergyPanel.onFinished.Clear();
        tweenBuyEnergyPanel.PlayForward();
    }

    public void CloseBuyEnergy()
    {
        // AddOnFinished adds to the tween's callback list, and ShowBuyEnergy is what clears it
        // before the next opening.
        tweenBuyEnergyPanel.AddOnFinished(delegate {
            tweenBuyEnergyPanel.gameObject.SetActive(false);
        });
        tweenBuyEnergyPanel.PlayReverse();
    }

    private void OnClickWatchVideo()
    {
        if (GameEnviroment.Instance.EnableGA)
            AnalyticsEvent.Custom("christmas:christmas_ads", null);
        // This runs only after the video completes. It grants one energy, records the free-energy
        // time, opens stage info for the current stage id, and locks the button for 7200 seconds.
        GlobalVars.Ads.ShowVideo(delegate
        {

            CloseBuyEnergy();
            activity.energy.AddEnergy(1);
            labelEnergy.text = FestivalManager.Instance.GetActivityEnergy().ToString();
            activity.energy.LastFreeEnergyTime = GlobalVars.TimeUtcNow;
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            CountDownManager.Instance.StartCountDown(Key_Ads_Interval, 7200, CountDownManager.CountDownType.Local);
            RefreshView();

        }, videoid);
    }

    private void OnClickBuyEnergy()
    {
        // The panel closes before the payment result is known. If ConsumeCoins fails, the coin tab
        // of the store opens instead of granting energy.
        CloseBuyEnergy();
        GlobalVars.ResourceSource = "Christmas";
        if (PaymentManager.GetInstance().ConsumeCoins(activity.energy.energyPrice))
        {
            activity.energy.AddEnergy(1);
            labelEnergy.text = FestivalManager.Instance.GetActivityEnergy().ToString();
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            RefreshView();
        }
        else
        {
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
        }

    }

    /// <summary>
    /// 根据等级刷新头部位置
    /// </summary>
    /// <param name="finishId"></param>
    void SetViewByLevel(int finishId)
    {
        //先判断升级
        if (FestivalManager.Instance.isLevelUp)
        {
            // The level-up flag is cleared on use, so the move animation plays only on the first
            // show after a level-up.
            FestivalManager.Instance.isLevelUp = false;
            //播放升级动画
            if (finishId > 0 && finishId < 10)
            {
                //上一关
                Vector3 beginPos = buttonLevels[finishId - 1].transform.position;
                //本关
                Vector3 endPos = buttonLevels[finishId].transform.position;
                userHead.transform.position = beginPos;
                //播放1秒的移动动画
                TweenPosition.Begin(userHead.gameObject, 1, endPos, true).AddOnFinished(delegate ()
                {
                    if (FestivalManager.Instance.GetActivityEnergy() > 0)
                    {
                        PlayStarsEffect();
                    }

                });
            }
            else
            {
                //过关回到第一关
                if (activity.FinishedStageId <= 0)
                {
                    userHead.position = buttonLevels[0].transform.position;
                }
                else if (activity.FinishedStageId >= buttonLevels.Length)
                {
                    userHead.position = buttonLevels[buttonLevels.Length - 1].transform.position;
                }
                else
                {
                    userHead.position = buttonLevels[finishId].transform.position;
                }

                // Wait 0.3 s before the star sequence, which ends in CheckReward.
                Timer.AddDelayFunc(0.3f, PlayStarsEffect);
            }
        }
        else
        {
            //没有升级
            if (activity.FinishedStageId <= 0)
            {
                userHead.position = buttonLevels[0].transform.position;
            }
            else if (activity.FinishedStageId >= buttonLevels.Length)
            {
                userHead.position = buttonLevels[buttonLevels.Length - 1].transform.position;
            }
            else
            {
                userHead.position = buttonLevels[finishId].transform.position;
            }

            Timer.AddDelayFunc(0.3f, PlayStarsEffect);
        }
    }

    private void PlayStarsEffect()
    {
        //如果已经打开最后一个箱子，则不再播放动画
        if (activity.IsOpenAllBox())
        {
            return;
        }

        //播放新增加的星星
        if (activity.newStarsCount > 0)
        {
            // The effect appears over the stage button where the new stars were earned.
            starEffect.position = buttonLevels[activity.newStarsLevel].transform.position;

            //播放动画
            Vector2 from = Vector3.zero;
            Vector2 to = UIToolkits.GetUIObjectScreenPos(buttonStars.transform, CurCamera);
            // Stars start 0.3 s apart, so three stars launch at 0, 0.3 and 0.6 s. Only the last
            // star's callback updates the counter and runs CheckReward, so the reward check waits
            // for the final arrival.
            for (int i = 0; i < activity.newStarsCount; i++)
            {
                from = UIToolkits.GetUIObjectScreenPos(starsFrom[i], CurCamera);
                if (i == activity.newStarsCount - 1)
                {
                    FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIActivitySpriteOnUI, "bell_small", "ChristmasStars", "ScoreGetStar" + i, from, to, 0f, i * 0.3f, delegate
                    {
                        LabelStars.text = activity.GetStarsCount() + "/" + activity.GetCurrentBox().rewardLevel;
                        // Slider fill is stars divided by the current box threshold: 6 stars of a
                        // 10-star box gives 0.6.
                        sliderStars.value = activity.GetStarsCount() / (float)activity.GetCurrentBox().rewardLevel;
                        CheckReward();
                    });
                }
                else
                {
                    FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIActivitySpriteOnUI, "bell_small", "ChristmasStars", "ScoreGetStar" + i, from, to, 0f, i * 0.3f);
                }
            }

            // Reset right after scheduling so reopening the window does not replay the same stars.
            activity.newStarsCount = 0;
            activity.newStarsLevel = 0;

        }
        else
        {
            LabelStars.text = activity.GetStarsCount() + "/" + activity.GetCurrentBox().rewardLevel;
            sliderStars.value = activity.GetStarsCount() / (float)activity.GetCurrentBox().rewardLevel;
            CheckReward();
        }
    }

    /// <summary>
    /// Branches are checked in priority order: a due gift, then an openable star box, then
    /// auto-opening stage info, then the buy panel. The two reward branches lock the close and
    /// level buttons, and only OnShow and RefreshView re-enable them.
    /// </summary>
    public void CheckReward()
    {
        //是否已经完成关卡，可以领取奖励
        if (activity.IsSendRewards())
        {
            buttonClose.enabled = false;
            for (int i = 0; i < buttonLevels.Length; i++)
            {
                buttonLevels[i].enabled = false;
            }

            ShowRewardEffect(activity.GetRewardIndex());
        }
        //完成箱子的开启，就可以发送礼物
        else if (activity.IsOpenBox())
        {
            buttonClose.enabled = false;
            for (int i = 0; i < buttonLevels.Length; i++)
            {
                buttonLevels[i].enabled = false;
            }
            ShowStarRewardEffect(activity.GetBoxIndex());
            return;
        }
        //如果还有体力，则直接进入关卡
        else if (FestivalManager.Instance.GetActivityEnergy() > 0 && !activity.IsGetAllReward())
        {
            Timer.AddDelayFunc(0.5f, delegate {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            });
        }
        //如果没有体力
        else if (FestivalManager.Instance.GetActivityEnergy() <= 0)
        {
            Timer.AddDelayFunc(0.5f, delegate {
                ShowBuyEnergy();
            });
        }
    }


    void OnClickReward(int index)
    {
        // Clicks are ignored while the board is already open. A gift index shows that gift's
        // rewardLevel, and -1 shows the current star box threshold.
        if (!tweenRewardBoard.gameObject.activeSelf)
        {
            if (index >= 0)
            {
                labelGiftTitle.text = Localization.Get("Christmas_Gift_Title");
                labelGiftDes.text = string.Format(Localization.Get("Christmas_Gift_Des1"),activity.rewards[index].rewardLevel);
            }
            else
            {
                labelGiftTitle.text = Localization.Get("Christmas_Star_Title");
                labelGiftDes.text = string.Format(Localization.Get("Christmas_Gift_Des2"), activity.GetCurrentBox().rewardLevel);
            }

            UIToolkits.SetActive(rewardBoardMask, true);
            tweenRewardBoard.gameObject.SetActive(true);
            // Cleared so the hide callback added by ButtonCloseGift does not close the board right
            // after it opens.
            tweenRewardBoard.onFinished.Clear();
            tweenRewardBoard.PlayForward();
        }
    }

    void RefreshEnergyBoard()
    {
        // The countdown label is made visible here, but its text is set each frame in OnUpdate
        // while the panel is open.
        labelFreeCountDown.gameObject.SetActive(true);

        // The video button is usable only when no cooldown is running and the ad service reports a
        // playable video for this placement.
        if (!CountDownManager.Instance.CountDown(Key_Ads_Interval, CountDownManager.CountDownType.Local))
        {
            if (GlobalVars.Ads.CanPlayVideo(videoid))
            {
                buttonWatchVedio.enabled = true;
                buttonWatchVedio.SetState(UIButtonColor.State.Normal, true);
            }
            else
            {
                labelFreeCountDown.text = string.Empty;
                buttonWatchVedio.enabled = false;
                buttonWatchVedio.SetState(UIButtonColor.State.Disabled, true);
            }
        }
        else
        {
            buttonWatchVedio.enabled = false;
            buttonWatchVedio.SetState(UIButtonColor.State.Disabled, true);
        }


    }

    // 刷新
    public void RefreshView()
    {
        // Any open reward board is closed on every refresh.
        tweenRewardBoard.gameObject.SetActive(false);

        spriteHead.spriteName = "Head" + LocalUser.Current.LocalHead;
        labelEnergy.text = activity.GetActivityEnergy().ToString();

        //礼物按钮
        for (int i = 0; i < activity.rewards.Count; i++)
        {
            if (activity.rewards[i].HadReward)
            {
                //设置已经完成的
                buttonRewards[i].normalSprite = "christmas_giftbox_empty";
                buttonRewards[i].enabled = false;
                buttonRewards[i].GetComponent<TweenScale>().enabled = false;
                buttonRewards[i].GetComponent<TweenRotation>().enabled = false;
            }
            else
            {
                buttonRewards[i].normalSprite = "christmas_giftbox";
                buttonRewards[i].enabled = true;
            }
        }

        //关卡按钮
        if (FestivalManager.Instance.IsGetAllReward())
        {
            for (int i = 0; i < buttonLevels.Length; i++)
            {
                buttonLevels[i].normalSprite = "ChristmasMapPointStar" + activity.GetStageStars(i);
                buttonLevels[i].pixelSnap = true;
                buttonLevels[i].enabled = true;
            }

            activity.currentStageId = 1;
        }
        else
        {
            for (int i = 0; i < buttonLevels.Length; i++)
            {
                // Otherwise only index FinishedStageId, the next stage, is clickable. With
                // FinishedStageId 2, Level1 and Level2 show stars but are disabled, Level3 is
                // playable, Level4 to Level10 are locked, and currentStageId becomes 3.
                if (i != activity.FinishedStageId)
                {
                    if (i > activity.FinishedStageId)
                    {
                        buttonLevels[i].enabled = false;
                        buttonLevels[i].normalSprite = "ChristmasMapPoint_NotOpen";
                    }
                    else
                    {
                        buttonLevels[i].enabled = false;
                        buttonLevels[i].normalSprite = "ChristmasMapPointStar" + activity.GetStageStars(i);
                    }
                }
                else
                {
                    buttonLevels[i].enabled = true;
                    buttonLevels[i].normalSprite = "ChristmasMapPointStar" + activity.GetStageStars(i);
                }

                buttonLevels[i].pixelSnap = true;
            }

            activity.currentStageId = activity.FinishedStageId + 1;
        }

        //打开最后一个箱子则隐藏
        if (activity.IsOpenAllBox())
        {
            starsBox.gameObject.SetActive(false);
        }
        else
        {
            starsBox.gameObject.SetActive(true);
        }

        //显示体力的按钮和体力时间，倒计时
        if (activity.GetActivityEnergy() > 0)
        {
            buttonAddEnergy.gameObject.SetActive(false);
            labelEneryTime.gameObject.SetActive(false);
        }
        else
        {
            buttonAddEnergy.gameObject.SetActive(true);
            labelEneryTime.gameObject.SetActive(true);
        }

        //体力
        for (int i = 0; i < spriteEnergys.Length; i++)
        {
            if (i < activity.GetActivityEnergy())
            {
                spriteEnergys[i].spriteName = "christmas_candy_small";
            }
            else
            {
                spriteEnergys[i].spriteName = "christmas_candy_small_gray";
            }
        }
    }
}
