/*
 * Drives the festival map window: ten level buttons split across two map halves, an energy counter
 * with a buy panel and a watch-video option, and reward icons. OnCreate binds all children by name
 * once. OnShow then rebuilds every visible state from the festival activity: button sprites, the
 * active map, reward visibility, the video button and titles. It ends by opening the stage-info
 * popup or playing a transition first. OnUpdate refreshes the countdown labels each frame. Reward
 * and level transitions use delayed fly effects whose callbacks open the follow-up popups.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;

public class UIHalloweenMap : UIWindow
{
    /// <summary>
    /// DB key marking that the map-2 reward fly-in has already played, so it runs once per device
    /// store.
    /// </summary>
    public const string Key_Reward_MoveTo_Map2 = "Key_Reward_MoveTo_Map2";

    /// <summary>
    /// Index i maps to child "Level(i+1)" and to stage id i+1. Buttons 0–4 sit on map1 and 5–9 on
    /// map2.
    /// </summary>
    private UIButton[] buttonLevels = new UIButton[10];
    private UILabel[] labelLevels = new UILabel[10];

    private TweenScale tweenBuyEnergyPanel;
    private UIButton buttonBuyEnergy;
    private UIButton buttonWatchVedio;
    private UIButton buttonCanelBuy;
    private UILabel labelEnergyPrice;
    private UILabel labelFreeCountDown;
    private ShowSimpleUIEffect m_houseEffect;

    private UILabel labelMapTitle;
    private UILabel labelMapRule;
    private UIButton buttonClose;
    private UILabel labelEnergy;
    private UILabel labelEneryTime;
    private UIButton buttonAddEnergy;

    private UILabel labelTime;

    private Transform map1;
    private Transform map2;
    private Transform reward1;
    private Transform reward2;
    private Transform rewardFrom;
    private Transform rewardTo;
    private TweenPosition handEffect;
    private bool m_needChangeMap;
    /// <summary>
    /// Ad placement id for the festival, read once in OnCreate and used for both the availability
    /// check and playback.
    /// </summary>
    private string videoid = string.Empty;

    public override void OnCreate()
    {
        base.OnCreate();
        buttonClose = this.GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", new EventDelegate.Callback(OnClickClose));

        labelEnergy = this.GetChildComponent<UILabel>("LabelEnergy");
        buttonAddEnergy = this.GetChildComponent<UIButton>("ButtonAddEnergy");
        AddChildComponentMouseClick("ButtonAddEnergy", new EventDelegate.Callback(OnClickAddEnergy));
        labelEneryTime = this.GetChildComponent<UILabel>("LabelEnergyTime");

        labelTime = this.GetChildComponent<UILabel>("LabelTime");

        for (int i = 0; i < buttonLevels.Length; i++)
        {
            buttonLevels[i] = this.GetChildComponent<UIButton>("Level" + (i + 1));
            this.labelLevels[i] = UIToolkits.FindComponent<UILabel>(buttonLevels[i].transform, "Label");
            // The copy gives each click delegate its own value; capturing the shared loop variable
            // i would make every button report the final value.
            int index = i;
            labelLevels[i].text = (index + 1).ToString();
            UIToolkits.AddChildComponentMouseClick(buttonLevels[i].gameObject, delegate ()
            {
                OnClickLevel(index);
            });
        }

        m_houseEffect = this.GetChildComponent<ShowSimpleUIEffect>("House");

        tweenBuyEnergyPanel = GetChildComponent<TweenScale>("BuyEnergyPanel");
        buttonCanelBuy = GetChildComponent<UIButton>("ButtonCanelBuy");
        AddChildComponentMouseClick("ButtonCanelBuy", new EventDelegate.Callback(CloseBuyEnergy));
        buttonBuyEnergy = GetChildComponent<UIButton>("ButtonBuyEnergy");
        AddChildComponentMouseClick("ButtonBuyEnergy", new EventDelegate.Callback(OnClickBuyEnergy));
        buttonWatchVedio = GetChildComponent<UIButton>("ButtonWatchVideo");
        AddChildComponentMouseClick("ButtonWatchVideo", new EventDelegate.Callback(OnClickWatchVideo));
        labelEnergyPrice = GetChildComponent<UILabel>("LabelEnergyPrice");
        labelFreeCountDown = GetChildComponent<UILabel>("WatchVideoCountDown");

        map1 = GetChildComponent<Transform>("Map1");
        map2 = GetChildComponent<Transform>("Map2");
        reward1 = GetChildComponent<Transform>("Reward1");
        reward2 = GetChildComponent<Transform>("Reward2");
        AddChildComponentMouseClick("Reward1", OnClickReward);
        AddChildComponentMouseClick("Reward2", OnClickReward);
        rewardTo = GetChildComponent<Transform>("RewardTo");
        rewardFrom = GetChildComponent<Transform>("RewardFrom");

        labelMapTitle = GetChildComponent<UILabel>("LabelTitle");
        labelMapRule = GetChildComponent<UILabel>("LabelRule");
        handEffect = GetChildComponent<TweenPosition>("SpriteHand");
        // Fetched here so OnShow and OnClickWatchVideo query the same placement.
        videoid = GameEnviroment.Instance.GetAdsId(PlacementID.halloween);
    }


    /// <summary>
    /// At full energy the energy timer label pulses instead of opening the buy panel, since no more
    /// energy can be added.
    /// </summary>
    private void OnClickAddEnergy()
    {
        if (FestivalManager.Instance.GetActivityEnergy() >= FestivalManager.Instance.halloweenActivity.energy.maxEnergyCount)
        {
            labelEneryTime.GetComponent<TweenScale>().ResetToBeginning();
            labelEneryTime.GetComponent<TweenScale>().PlayForward();
        }
        else
        {
            ShowBuyEnergy();
        }
    }

    /// <summary>
    /// When the activity needs a map switch, a flash window covers the swap. Its shown-callback
    /// flips the maps, hides the flash and reruns OnShow to rebuild the state. Otherwise the push
    /// window is shown.
    /// </summary>
    public void ChangeMap()
    {
        if (FestivalManager.Instance.halloweenActivity.NeedSwitchMap())
        {
            UIWindow flash = UIWindowManager.Singleton
                .CreateWindow<UIWindow>("UIFlash", UIWindowManager.Anchor.Center, false, true);
            flash.ShowWindow(delegate ()
            {
                map1.gameObject.SetActive(false);
                map2.gameObject.SetActive(true);
                flash.HideWindow(true);
                OnShow();
            });
        }
        else
        {
            LoginState.Instance
                .PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHalloweenPush>());
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        GlobalVars.ResourceSource = "Halloween";
        buttonClose.enabled = true;

        // Festival mode is set here and cleared in OnClickClose, and the energy is refreshed
        // before any label reads it.
        FestivalManager.Instance.isFestivalMode = true;
        FestivalManager.Instance.halloweenActivity.energy.RefreshEnergy();

        // The normal map and HUD are suppressed while this window is up; OnHide restores them.
        if (MapController.Instance != null)
        {
            MapController.Instance.OpenFog(false, false);
        }
        if (HudManager.Instance != null)
        {
            HudManager.Instance.HideAllItem(false);
        }

        // Once every stage is finished and rewards have not yet been sent, the manager is told, so
        // the later IsSendRewards branch can run.
        if (FestivalManager.Instance.halloweenActivity.FinishedStageId
            >= FestivalManager.Instance.halloweenActivity.stages.Count
            && !FestivalManager.Instance.halloweenActivity.IsSendRewards())
        {
            FestivalManager.Instance.AllLevelFinished();
        }

        // m_showCount only increases inside the delayed callback, so the house effect plays after
        // 0.5 on the first show.
        if (m_showCount == 0)
        {
            m_houseEffect.gameObject.SetActive(false);
            Timer.AddDelayFunc(0.5f, delegate ()
            {
                this.m_houseEffect.gameObject.SetActive(true);
                this.m_houseEffect.ShowEffect(null);
                this.m_showCount++;
            });
        }

        for (int i = 0; i < buttonLevels.Length; i++)
        {
            // Only the button for the next unplayed stage is clickable. With FinishedStageId 3,
            // buttons 0–2 get Button_2, button 3 gets Button_1 and is enabled, and buttons 4–9 get
            // Button_3.
            if (i != FestivalManager.Instance.halloweenActivity.FinishedStageId)
            {
                buttonLevels[i].enabled = false;
                if (i > FestivalManager.Instance.halloweenActivity.FinishedStageId)
                {
                    buttonLevels[i].normalSprite = "Button_3";
                }
                else
                {
                    buttonLevels[i].normalSprite = "Button_2";
                }
            }
            else
            {
                buttonLevels[i].enabled = true;
                buttonLevels[i].normalSprite = "Button_1";
            }
            buttonLevels[i].pixelSnap = true;
        }

        // More than 4 finished stages means the first five are done, so map2 and its reward slot
        // (rewards[1]) are used.
        if (FestivalManager.Instance.halloweenActivity.FinishedStageId > 4)
        {
            map2.gameObject.SetActive(true);
            map1.gameObject.SetActive(false);

            if (FestivalManager.Instance.halloweenActivity.rewards[1].HadReward)
            {
                reward2.gameObject.SetActive(false);
            }
            else
            {
                reward2.gameObject.SetActive(true);
                RewardMoveToMap2();
            }
        }
        else
        {
            map2.gameObject.SetActive(false);
            map1.gameObject.SetActive(true);
            if (FestivalManager.Instance.halloweenActivity.rewards[0].HadReward)
            {
                reward1.gameObject.SetActive(false);
            }
            else
            {
                reward1.gameObject.SetActive(true);
            }
        }

        // Shows the current energy count.
        labelEnergy.text = FestivalManager.Instance.GetActivityEnergy().ToString();

        labelFreeCountDown.gameObject.SetActive(true);
        // The video button is enabled only when free energy is due and an ad can play. When an ad
        // cannot play, the countdown text is blanked.
        if (FestivalManager.Instance.halloweenActivity.energy.CanGetFreeEnergy())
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

        // While rewards are being sent, closing and level clicks are blocked. The map is picked
        // with a >5 threshold, so at exactly 5 finished stages map1 is shown and ShowRewardEffect
        // flies reward1.
        if (FestivalManager.Instance.halloweenActivity.IsSendRewards())
        {
            buttonClose.enabled = false;
            for (int i = 0; i < buttonLevels.Length; i++)
            {
                buttonLevels[i].enabled = false;
            }
            if (FestivalManager.Instance.halloweenActivity.FinishedStageId > 5)
            {
                map2.gameObject.SetActive(true);
                map1.gameObject.SetActive(false);
            }
            else
            {
                map2.gameObject.SetActive(false);
                map1.gameObject.SetActive(true);
            }
            ShowRewardEffect();
        }

        // The title and rule text follow whichever map ended up active after the branches above.
        if (map1.gameObject.activeSelf)
        {
            labelMapTitle.text = Localization.Get("Halloween_Map_Title1");
            labelMapRule.text = Localization.Get("Halloween_Map_Des1");
        }
        else
        {
            labelMapTitle.text = Localization.Get("Halloween_Map_Title");
            labelMapRule.text = Localization.Get("Halloween_Map_Des2");
        }
        // The default stage is the next one after the finished count, using the same one-based
        // numbering as OnClickLevel.
        FestivalManager.Instance.halloweenActivity.currentStageId = FestivalManager.Instance.halloweenActivity.FinishedStageId + 1;
        handEffect.ResetToBeginning();
        handEffect.PlayForward();

        // A pending level-up plays the button fly effect, whose callback opens stage info.
        // Otherwise, with energy left, stage info opens after 0.5 unless the map-2 reward fly-in
        // is running, because that callback opens stage info itself.
        if(FestivalManager.Instance.isLevelUp)
        {
            NewLevelEffect(FestivalManager.Instance.halloweenActivity.FinishedStageId);
            FestivalManager.Instance.isLevelUp = false;
        }
        else if (FestivalManager.Instance.GetActivityEnergy() > 0 && !firstEnterMap2)
        {
            Timer.AddDelayFunc(0.5f, delegate ()
            {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            });
        }
    }
    
    private void ShowRewardEffect()
    {
        Timer.AddDelayFunc(0.5f, delegate ()
        {
            // Uses the same ≤5 split as the branch in OnShow, so the reward chosen matches the map
            // shown. The static icon hides while its copy flies to rewardTo, and landing opens the
            // reward window.
            Transform trans = FestivalManager.Instance.halloweenActivity.FinishedStageId <= 5 ? reward1 : reward2;
            trans.gameObject.SetActive(false);
            Vector2 pos = UIToolkits.GetUIObjectScreenPos(trans, CurCamera);
            Vector2 center = UIToolkits.GetUIObjectScreenPos(rewardTo, CurCamera);
            FlyEffectManager.Singleton.AddFlyEffect(
                EffectSprite.UIActivitySpriteOnUI,
                trans.GetComponent<UISprite>().spriteName,
                "HalloweenRewardMove",
                "ScoreGetStar",
                pos,
                center,
                0f,
                0f,
                delegate ()
                {
                    LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHalloweenReward>());
                });
        });
    }

    /// <summary>
    /// Set synchronously in RewardMoveToMap2 and cleared in its fly callback; OnShow reads it later
    /// in the same call.
    /// </summary>
    private bool firstEnterMap2;
    private void RewardMoveToMap2()
    {
        // Runs only once per stored key, and only after the map-1 reward was taken. The reward
        // icon flies from rewardFrom into its map-2 slot, then the icon becomes visible again.
        if(!DB.HasKey(Key_Reward_MoveTo_Map2) 
            && FestivalManager.Instance.halloweenActivity.rewards[0].HadReward)
        {
            reward2.gameObject.SetActive(false);
            Timer.AddDelayFunc(0.5f, delegate ()
            {
                Vector2 pos = UIToolkits.GetUIObjectScreenPos(rewardFrom, CurCamera);
                Vector2 center = UIToolkits.GetUIObjectScreenPos(reward2.transform, CurCamera);
                FlyEffectManager.Singleton.AddFlyEffect(
                    EffectSprite.UIActivitySpriteOnUI,
                    reward2.GetComponent<UISprite>().spriteName,
                    "HalloweenRewardMove2",
                    "ScoreGetStar",
                    pos,
                    center,
                    0f,
                    0f,
                    delegate ()
                    {
                        reward2.gameObject.SetActive(true);
                        firstEnterMap2 = false;
                        if (FestivalManager.Instance.GetActivityEnergy() > 0)
                        {
                            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
                        }
                    });
            });
            // Set before the delayed fly starts, so the remainder of OnShow already sees it as
            // true.
            firstEnterMap2 = true;
            DB.SetInt(Key_Reward_MoveTo_Map2, 1);
        }
    }


    /// <summary>
    /// Restores the map and HUD items hidden in OnShow.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();

        if (MapController.Instance != null)
        {
            MapController.Instance.Show();
        }
        if (HudManager.Instance != null)
        {
            HudManager.Instance.ShowMapItems();
        }
    }

    private int m_showCount;
    private TimeSpan timeSpan;
    /// <summary>
    /// Updates the event time, the video countdown while the buy panel is open, and the energy
    /// regeneration timer, in that order.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        timeSpan = FestivalManager.Instance.GetActivityTime();
        // Above 3 days only whole days show, so 3.5 days shows "3Days". Below that, hours include
        // whole days: 2 days 5:07:09 becomes 53:07:09.
        if (timeSpan.TotalDays > 3)
        {
            labelTime.text = ((int)timeSpan.TotalDays).ToString() + "Days";
        }
        else
        {
            labelTime.text = (timeSpan.Days * 24 + timeSpan.Hours).ToString("D2")
                + ":" + timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");
        }

        if (tweenBuyEnergyPanel.gameObject.activeSelf)
        {
            // The countdown text is filled only while free energy is not yet due and the named
            // countdown started after a video is still running.
            if (!FestivalManager.Instance.halloweenActivity.energy.CanGetFreeEnergy())
            {
                timeSpan = FestivalManager.Instance.halloweenActivity.energy.GetFreeCountDown();
                if (CountDownManager.Instance.CountDown("HalloweenAdsCountDown",
                     CountDownManager.CountDownType.Local))
                {
                    labelFreeCountDown.text = "Watchable in " + CountDownManager.Instance.GetCountDownStr("HalloweenAdsCountDown",
                        CountDownManager.CountDownType.Local);
                }
                else
                {
                    labelFreeCountDown.text = string.Empty;
                }
            }
            else
            {
                labelFreeCountDown.text = string.Empty;
            }
        }

        // At maximum energy the timer shows "Max" and the method returns before the regeneration
        // countdown is read or the energy refreshed.
        if (FestivalManager.Instance.halloweenActivity.energy.EnergyCount >=
            FestivalManager.Instance.halloweenActivity.energy.maxEnergyCount)
        {
            labelEneryTime.text = "Max";
            return;
        }
        timeSpan = FestivalManager.Instance.halloweenActivity.energy.GetEnergyCountDown();
        // Once the countdown reaches zero or below, the energy is refreshed. The label still shows
        // the span read before the refresh.
        if (timeSpan.CompareTo(TimeSpan.Zero) <= 0)
        {
            FestivalManager.Instance.halloweenActivity.energy.RefreshEnergy();
        }
        labelEneryTime.text = StringHelper.GetTimeCountDownString(timeSpan);
    }

    /// <summary>
    /// Leaves festival mode and returns the app flow to the map before hiding; OnHide then restores
    /// the map views.
    /// </summary>
    public void OnClickClose()
    {
        FestivalManager.Instance.isFestivalMode = false;
        GlobalVars.CurAppFlow = TAppFlow.Map;
        HideWindow(true);
    }

    public void OnClickLevel(int index)
    {
        // Clicks are ignored while stage info is already visible. Button index 0 becomes stage 1,
        // and with no energy the buy panel opens instead.
        if (!UIWindowManager.Singleton.IsVisible<UIStageInfo>())
        {
            FestivalManager.Instance.halloweenActivity.currentStageId = index + 1;
            if (FestivalManager.Instance.GetActivityEnergy() <= 0)
            {
                ShowBuyEnergy();
            }
            else
            {
                LoginState.Instance.PopUpWindow(UIWindowManager.Singleton
                    .GetUIWindow<UIStageInfo>());
            }
        }
    }

    public void ShowBuyEnergy()
    {
        tweenBuyEnergyPanel.gameObject.SetActive(true);
        // CloseBuyEnergy adds a hide-on-finish handler. Clearing it stops a reopened panel from
        // switching itself off when the forward tween ends.
        tweenBuyEnergyPanel.onFinished.Clear();
        tweenBuyEnergyPanel.PlayForward();
    }

    public void CloseBuyEnergy()
    {
        // The panel is deactivated only after the reverse tween finishes, so the closing animation
        // stays visible.
        tweenBuyEnergyPanel.AddOnFinished(delegate ()
        {
            tweenBuyEnergyPanel.gameObject.SetActive(false);
        });
        tweenBuyEnergyPanel.PlayReverse();
    }

    private void OnClickWatchVideo()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("Ads:Halloween");
        }
        // The reward runs in the ad callback: one energy, a free-energy timestamp, stage info, and
        // a 5 * 60 = 300 local countdown that OnUpdate displays.
        GlobalVars.Ads.ShowVideo(delegate ()
        {
            CloseBuyEnergy();
            FestivalManager.Instance.halloweenActivity.energy.AddEnergy(1);
            labelEnergy.text = FestivalManager.Instance.GetActivityEnergy().ToString();
            FestivalManager.Instance.halloweenActivity.energy.LastFreeEnergyTime = GlobalVars.TimeUtcNow;
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
            CountDownManager.Instance.StartCountDown(
                "HalloweenAdsCountDown",
                5 * 60, CountDownManager.CountDownType.Local);
        }, videoid);
    }
    
    private void OnClickBuyEnergy()
    {
        // The panel closes before payment is tried. A successful coin spend adds one energy and
        // opens stage info; a failed one opens the coin store tab.
        CloseBuyEnergy();
        if (PaymentManager.GetInstance().ConsumeCoins(FestivalManager.Instance.halloweenActivity.energy.energyPrice))
        {
            FestivalManager.Instance.halloweenActivity.energy.AddEnergy(1);
            labelEnergy.text = FestivalManager.Instance.GetActivityEnergy().ToString();
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
        }
        else
        {
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
        }
    }

    private void NewLevelEffect(int finishId)
    {
        // Skipped for 0 (no earlier button), 5 (the earlier button is on the other map) and 10
        // (past index 9, the last button).
        if (finishId == 0 || finishId == 5 || finishId ==  10)
        {
            return;
        }
        // The earlier button hides while a Button_1 sprite flies from its LevelImg to the new
        // button's. For finishId 3, button 2 hides and button 3 shows Button_3 until landing.
        buttonLevels[finishId - 1].gameObject.SetActive(false);
        buttonLevels[finishId].normalSprite = "Button_3";
        buttonLevels[finishId].pixelSnap = true;
        Vector2 start = UIToolkits.GetUIObjectScreenPos(
            UIToolkits.FindComponent<Transform>(
                buttonLevels[finishId - 1].transform, "LevelImg"), CurCamera);
        Vector2 end = UIToolkits.GetUIObjectScreenPos(
            UIToolkits.FindComponent<Transform>(
                buttonLevels[finishId].transform, "LevelImg"), CurCamera);
        FlyEffectManager.Singleton.AddFlyEffect(
            EffectSprite.UIActivitySpriteOnUI,
            "Button_1",
            "HalloweenButtonFly",
            "ScoreGetStar",
            start,
            end,
            0f,
            0.2f,
            delegate ()
            {
                // On landing both buttons are restored and the new one becomes Button_1; with
                // energy left, stage info opens.
                buttonLevels[finishId - 1].gameObject.SetActive(true);
                buttonLevels[finishId].normalSprite = "Button_1";
                buttonLevels[finishId - 1].pixelSnap = true;
                buttonLevels[finishId].pixelSnap = true;
                if (FestivalManager.Instance.GetActivityEnergy() > 0)
                {
                    LoginState.Instance.PopUpWindow(UIWindowManager.Singleton
                    .GetUIWindow<UIStageInfo>());
                }
            });
    }

    /// <summary>
    /// The flag is set before the reward window opens, marking this opening as a viewing request.
    /// </summary>
    private void OnClickReward()
    {
        FestivalManager.Instance.isSeeReward = true;
        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIHalloweenReward>());
    }
}
