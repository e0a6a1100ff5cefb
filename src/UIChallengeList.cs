/*
 * Runs the challenge-mode lobby window. OnCreate looks up its widgets, wires the click handlers
 * and clones the rank rows once. OnShow and OnFinishLoadingRank refresh the chance count, pet
 * slots and ranking, and OnUpdate ticks a countdown to the next server midnight. A start goes from
 * ChallengeBtn to TryToStartChallenge, which spends a challenge item, offers the rewarded-video
 * start panel, or falls back to StartWithCoin; each path ends in StartChallenge, which loads the
 * stage and switches to the game state. m_isClick blocks double starts, and m_popTrans records
 * which pop-up panel is open, for OnBack and the dark overlay to read.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Linq;
using System;
using System.Collections.Generic;

public class UIChallengeList : UIWindow
{
    UILabel m_CountDown;
    UILabel m_CountDownShadow;
    UILabel m_notice;

    UILabel m_chanceLeft;
    UILabel m_chanceLeftShadow;
    UILabel m_skillcontent;
    UILabel m_sectionLabel;
    UIButton m_challengeBtn;
    private Transform m_clipPanel;

    /// <summary>
    /// Set once a start attempt begins, so repeated taps on ChallengeBtn or CancelBtn do nothing
    /// until OnShow, PopStartPanel or a failed coin purchase clears it.
    /// </summary>
    bool m_isClick = false;
    /// <summary>
    /// Animation on the TimeTxt label; OnUpdate plays it in the final minute of the daily
    /// countdown.
    /// </summary>
    Animation m_timeaim;

    /// <summary>
    /// Separate row pinned over the list for the local player's own entry; OnUpdate moves it and
    /// DisplayList fills it.
    /// </summary>
    private Transform m_myRankItem;

    private UIPanel m_darkpanel;

    /// <summary>
    /// Half of the environment's HoldingBannerHeightReduce, set in OnCreate; OnShow moves the whole
    /// window up by this amount when a holding banner is in game.
    /// </summary>
    private float holdingBannerYMoveOffSet;
    /// <summary>
    /// Set when OnBack starts the exit to the map and cleared in OnShow, so OnUpdate's midnight
    /// handler calls OnBack only once.
    /// </summary>
    private bool m_isWaitingForExit;

    /// <summary>
    /// Display names handed out by sorted position in GetRankList; that list always has 40 entries,
    /// so only indices 0 to 39 are read.
    /// </summary>
    string[] nameArr = new string[]
    {
        "blue",
        "MONSTER",
        "百花深处",
        "Kris",
        "冰上芭蕾丶",
        "Canty",
        "onion",
        "me、",
        "沉醉花海",
        "Taurus",
        "露氺",
        "Naive",
        "单只蝴蝶",
        "繁花落尽",
        "mirror",
        "Amice",
        "绯樱漫天",
        "Pansy",
        "风吹萤火",
        "风er",
        "枫叶、",
        "枫叶红了",
        "浮华一生",
        "孤海未蓝",
        "海天",
        "Luo",
        "行云流浪",
        "数星星。",
        "很久很久",
        "Mad",
        "蝴蝶翩飞",
        "花边载酒",
        "花开馥郁",
        "花满蹊",
        "Just、",
        "Roll",
        "花眠故里",
        "dearly",
        "槐花扫街",
        "Bertha ",
        "Bertha ",
        "Bertha "
    };

    public override void OnCreate()
    {
        base.OnCreate();
        m_CountDown = GetChildComponent<UILabel>("TimeTxt");
        m_CountDownShadow = GetChildComponent<UILabel>("TimeTxtShadow");
        m_challengeBtn = GetChildComponent<UIButton>("ChallengeBtn");
        m_notice = GetChildComponent<UILabel>("Notice");

        m_chanceLeft = GetChildComponent<UILabel>("ChanceTxt");
        m_chanceLeftShadow = GetChildComponent<UILabel>("ChanceTxtShadow");

        m_timeaim = GetChildComponent<Animation>("TimeTxt");
        m_petitem = GetChildComponent<UIButton>("PetItem");

        m_myRankItem = GetChildComponent<Transform>("RankItemMySelf");
        m_petPanelScale = GetChildComponent<TweenScale>("PetPanel");
        m_startPanelScale = GetChildComponent<TweenScale>("StartPanel");

        m_clipPanel = GetChildComponent<Transform>("ClipPanel");
        m_darkpanel = GetChildComponent<UIPanel>("DarkPanel");

        m_skillcontent = GetChildComponent<UILabel>("SkillContent");
        m_sectionLabel = GetChildComponent<UILabel>("SectionLabel");

        m_watchVideoCountDown = GetChildComponent<UILabel>("WatchVideoCountDown");
        m_startByVideoBtn = GetChildComponent<UIButton>("StartWatchVideo");
        m_finger = GetChildComponent<Transform>("FTUEPointer");

        // The layout is built for a 1136-unit-high screen and is only shrunk, never enlarged: a
        // height of 960 gives a scale of about 0.845, while a height of 1280 leaves the scale at
        // 1.
        float scale = BaseApplication.BaseSingleton.Height / 1136f;
        if (scale < 1f)
        {
            mUIObject.transform.localScale = new Vector3(scale, scale, 1f);
        }

        if(GameEnviroment.Instance.HoldingBannerHeightReduce > 0f)
        {
            holdingBannerYMoveOffSet = GameEnviroment.Instance.HoldingBannerHeightReduce/2f;
        }

        #region add action
        // The sub-windows are created lazily on first use and then reused through GetUIWindow.
        AddChildComponentMouseClick("RoomBtn", () =>
        {
            if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() == null)
            {
                UIWindowManager.Singleton.CreateWindow<UIChallengeRoomList>();
            }
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().ShowWindow();
        });

        AddChildComponentMouseClick("RewardBtn", () =>
        {
            if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>() == null)
            {
                UIWindowManager.Singleton.CreateWindow<UIChallengeRuleAndReward>();
            }
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowWindow();
        });

        AddChildComponentMouseClick("StartUseCoin", () =>
        {
            HideStartPanel();
            StartWithCoin();
        });

        AddChildComponentMouseClick("CancelStartPanelBtn", () =>
        {
            HideStartPanel();
        });

        // All bookkeeping runs in the completion callback, so a start only happens after the
        // rewarded video ends; the tick is kept in memory and in DB, and a cooldown is started
        // under KEY_WATCH_VIDEO_START.
        AddChildComponentMouseClick("StartWatchVideo", () =>
        {
            GlobalVars.Ads.ShowVideo(() =>
            {
                HideStartPanel();
                StartChallenge();
                LocalUser.Current.LastWatchChallengeVideoTick = DateTime.Now.Ticks;
                DB.SetLong("LastWatchChallengeVideoTickL", LocalUser.Current.LastWatchChallengeVideoTick);

                if (GameEnviroment.Instance.EnableGA)
                {
                    AnalyticsEvent.Custom("Ads:StartChallengeFromRewardedVideo", null);
                }

                LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo, 0);

                //plus delay counting
                int countDownSecond;
                // Cooldown before the next video start. More than 50 coins gives 1800 s.
                // Otherwise, a total purchase above 0.1 gives 300 s below 4.99 and 600 s from 4.99
                // up. With no purchases it depends on days since RegDay: under 3 gives 300 s, 3 to
                // 6 gives 180 s, and 7 or more gives 120 s. For example, a 5-day-old account with
                // 30 coins and no purchases gets 180 s.
                if (LocalUser.Current.Coins > 50)
                {
                    countDownSecond = 1800;
                }
                else
                {
                    if(PaymentManager.PurchaseInTotal > 0.1f)
                    {
                        if(PaymentManager.PurchaseInTotal < 4.99f)
                        {
                            countDownSecond = 300;
                        }
                        else
                        {
                            countDownSecond = 600;
                        }
                    }
                    else
                    {
                        // If RegDay was never stored, the default is the current time, so days
                        // comes out 0 and the 300 s branch is taken.
                        DateTime tmpRegDay = new DateTime(DB.GetLong("RegDay", GlobalVars.TimeNow.Ticks));
                        int days = (int)(GlobalVars.TimeNow - tmpRegDay).TotalDays;
                        if(days < 3)
                        {
                            countDownSecond = 300;
                        }
                        else if(days >= 3 && days < 7)
                        {
                            countDownSecond = 180;
                        }
                        else
                        {
                            countDownSecond = 120;
                        }
                    }
                }
                CountDownManager.Instance.StartCountDown(KEY_WATCH_VIDEO_START, countDownSecond, CountDownManager.CountDownType.Local);
            }, videoId);
        });

        AddChildComponentMouseClick("WeekRankBtn", () =>
        {
            // The rank window is shown with a loading overlay first, then filled or closed when
            // the cloud request reports back.
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>());
            WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>(), true);
            CloudStore.Instance.GetChallengeWeekRank(GlobalVars.ServerTime.WeekOfYear(), () =>
            {
                if (CloudStore.Instance.ChallengeWeekList.Count > 0)
                {
                    WindowHelper.LoadingData(UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>(), false);
                    CloudStore.Instance.ChallengeWeekRank = 0;
                    // Walks from the end toward index 0 and overwrites on every match, so the
                    // smallest matching index wins; a user found at index 4 gets rank 5. If the
                    // account is absent, ChallengeWeekRank stays 0.
                    for (int i = CloudStore.Instance.ChallengeWeekList.Count - 1; i >= 0; i--)
                    {
                        if (CloudStore.Instance.ChallengeWeekList[i].UserId != null && CloudStore.Instance.ChallengeWeekList[i].UserId.Equals(CloudLoginManager.Instance.CurrentUser.Account))
                        {
                            CloudStore.Instance.ChallengeWeekRank = (i + 1);
                        }
                    }
                    UIWindowManager.Singleton.GetUIWindow<UIWeekRankList>().RefreshData();
                }
                else
                {
                    // An empty list is treated as "no ranking yet": the popup is closed and a
                    // notice is shown instead.
                    LoginState.Instance.ClosePopUpWindow(true, false);
                    UIMessageBox.Show("排行榜还没有排名", true, null, "通知");
                }
            }, () =>
            {
                LoginState.Instance.ClosePopUpWindow(true, false);
                UIMessageBox.Show("服务器响应超时，请尝试重新连接！", true, null, "通知");
            });
        });

        AddChildComponentMouseClick("RewardBtn1", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRuleAndReward>().ShowReward();
        });

        AddChildComponentMouseClick("ChallengeBtn", () =>
        {
            // Records the day of year of the first start tap each day, both on LocalUser and in
            // DB.
            if (LocalUser.Current.LastClickChallengeStartDay != DateTime.Now.DayOfYear)
            {
                LocalUser.Current.LastClickChallengeStartDay = DateTime.Now.DayOfYear;
                DB.SetInt("LastClickChallengeStartDay", LocalUser.Current.LastClickChallengeStartDay);
            }

            GlobalVars.InvokeStarterStep(StarterStep.ClickStartBtn);

            // The first two participations skip the account check. From the third on, a guest
            // account is asked for a nickname or login, with TryToStartChallenge passed as the
            // continuation.
            if(GlobalVars.JoinChallengeTimes < 2)
            {
                TryToStartChallenge();
            }
            else
            {
                if(CloudLoginManager.Instance.CurrentUser.UserType == KiiUserType.Guest)
                {
                    UIWindowManager.Singleton.CreateWindow<UIChangeName>().ShowChangeNameUI("需要填写昵称或进行账号登陆来参加挑战赛", TryToStartChallenge);
                }
                else
                {
                    TryToStartChallenge();
                }
            }
        });

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            // Back is ignored while a start is in progress, so the window can't be closed under
            // the loading transition.
            if (m_isClick == true)
                return;

            OnBack();
        });
        #endregion

        #region 宠物选择
        // Confirms the pet chosen in the select panel for the slot in m_curSelectPetPosition.
        // Nothing changes if that pet id is already in PetsUsedInChallenge, so one pet can't fill
        // two slots.
        AddChildComponentMouseClick("SelectPetBtn", () =>
        {
            HideSelectPetPanel();
            m_popTrans = null;

            if (!PetManager.Singleton.PetsUsedInChallenge.Contains(m_curSelectPetID))
            {
                if (m_curSelectPetID != 0)
                {
                    // The slot button's sprite name is built from the numeric pet id, and id 0
                    // gets no sprite change here.
                    m_petPosBtns[m_curSelectPetPosition].normalSprite = "Block" + (int)(m_curSelectPetID);
                }
                PetManager.Singleton.PetsUsedInChallenge[m_curSelectPetPosition] = m_curSelectPetID;
                PetManager.Singleton.Save();
            }

            RefreshPetPosition();
        });

        AddChildComponentMouseClick("CancelPetBtn", () =>
        {
            HideSelectPetPanel();
            m_popTrans = null;
        });
        #endregion

        #region 宠物
        // Slot buttons Pet1Btn to Pet3Btn are added in order, so a button's index in m_petPosBtns
        // is its slot index in PetsUsedInChallenge.
        for (int i = 0; i < 3; ++i)
        {
            UIButton tmpBtn = GetChildComponent<UIButton>("Pet" + (i + 1) + "Btn");
            m_petPosBtns.Add(tmpBtn);

            AddChildComponentMouseClick(tmpBtn.name, OnPopPetList);
        }

        GameObject firstRankItem = GetChildComponent<Transform>("RankItem1").gameObject;

        // RankItem1 is cloned into RankItem2 to RankItem40 under the same parent, giving the 40
        // rows that DisplayList looks up by name. The clones start at the original's position, and
        // DisplayList places them.
        for (int i = 2; i <= 40; ++i)
        {
            GameObject item = UnityEngine.Object.Instantiate(firstRankItem);
            item.transform.parent = firstRankItem.transform.parent;
            item.transform.localScale = firstRankItem.transform.localScale;
            item.transform.localPosition = firstRankItem.transform.localPosition;
            item.name = "RankItem" + i;
        }
        #endregion

        // Placement id used by every video check and playback in this window.
        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.freeEntry);
    }

    /// <summary>
    /// Tries three ways to pay for a start, in order: a challenge item; if none is held and a video
    /// can play, the start panel (which lets the player choose video or coins); otherwise coins
    /// directly.
    /// </summary>
    void TryToStartChallenge()
    {
        if (m_isClick == true)
            return;

        m_isClick = true;
        // The resource source is tagged before the item or coins are consumed.
        GlobalVars.ResourceSource = "Challenge";
        if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Challenge, 0))
        {
            // UseItem has already taken one item, so the label shows the remaining count.
            m_chanceLeft.text = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge).ToString();
            m_chanceLeftShadow.text = m_chanceLeft.text;

            Vector2 from = UIToolkits.GetUIObjectScreenPos(this.GetChildComponent<Transform>("Chance"), CurCamera);
            Vector2 to = UIToolkits.GetUIObjectScreenPos(this.GetChildComponent<Transform>("Heart1"), CurCamera);
            // A sprite flies from the Chance label to Heart1 using their screen positions, and
            // StartChallenge runs only when the flight finishes.
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIBoardSpriteOnUI, "pic-flash-on", "UseChallengeChance", from, to, 0f, 0f, () =>
            {
                StartChallenge();
            });
        }
        else if(GlobalVars.Ads.CanPlayVideo(videoId))
        {
            PopStartPanel();
        }
        else
        {
            StartWithCoin();
        }
    }

    /// <summary>
    /// Spends the configured challenge price in coins. On success it adds the cost to
    /// ChallengeManager.CostCoinsInChallenge, logs a purchase and a use, and starts.
    /// </summary>
    void StartWithCoin()
    {
        int tmpPrice = CapsConfig.GetItemPrice(PurchasedItem.Item_Challenge);
        GlobalVars.ResourceSource = "Challenge";

        if (PaymentManager.GetInstance().ConsumeCoins(tmpPrice))
        {
            if(GlobalVars.UseSFX)
                AudioController.Play("Purchase");
            ChallengeManager.CostCoinsInChallenge += tmpPrice;
            TDGAItem.OnPurchase(PurchasedItem.Item_Challenge.ToString(), 1, tmpPrice);
            TDGAItem.OnUse(PurchasedItem.Item_Challenge.ToString(), 1);
            StartChallenge();
        }
        else
        {
            // On failure the guard is released so the player can try again after visiting the coin
            // store, which is opened from whichever state (Login or Game) is current.
            m_isClick = false;

            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login)
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
            else
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
        }
    }

    /// <summary>
    /// Plays the scale tween backwards and deactivates the panel when it ends. EventDelegate.Set
    /// replaces any earlier onFinished handlers rather than adding another.
    /// </summary>
    void HideSelectPetPanel()
    {
        m_petPanelScale.PlayReverse();
        EventDelegate.Set(m_petPanelScale.onFinished, delegate ()
        {
            m_petPanelScale.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Clears m_popTrans first, so OnBack and the dark overlay treat the start panel as closed at
    /// once, even while the tween is still shrinking it.
    /// </summary>
    void HideStartPanel()
    {
        m_popTrans = null;
        m_startPanelScale.PlayReverse();
        EventDelegate.Set(m_startPanelScale.onFinished, delegate ()
        {
            m_startPanelScale.gameObject.SetActive(false);
        });
        // Puts back the HUD items that PopStartPanel hid, and shows the tutorial finger again.
        HudManager.Instance.HideAllItem(false);

        m_finger.gameObject.SetActive(true);
    }

    /// <summary>
    /// Releases m_isClick because the start is not committed yet; the player still has to pick
    /// video or coins, or cancel.
    /// </summary>
    void PopStartPanel()
    {
        m_isClick = false;
        HudManager.Instance.SetShowItem(true, false, false, false, false, false, false, false);

        m_hasVideo = GlobalVars.Ads.CanPlayVideo(videoId);
        download = GlobalVars.Ads.GetAdData<int>(videoId, 0, "rewarded_type") > 0;

        // onFinished is cleared before playing forward, so a deactivation handler left by an
        // earlier HideStartPanel can't switch the panel off right after it opens.
        m_startPanelScale.gameObject.SetActive(true);
        AnimationOrTween.Direction oldDiretion = m_startPanelScale.direction;
        oldDiretion = AnimationOrTween.Direction.Forward;
        m_startPanelScale.ResetToBeginning();
        m_startPanelScale.onFinished.Clear();
        m_startPanelScale.PlayForward();

        // Marks the start panel as the open pop-up; OnBack compares against this transform to
        // decide which panel to close.
        m_popTrans = m_startPanelScale.transform;

        RefreshStartPanel();

        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("Challenge:PopStartPanel", null);
        }

        m_finger.gameObject.SetActive(false);
    }

    #region 开始按钮上的广告视频
    UIButton m_startByVideoBtn;
    UILabel m_watchVideoCountDown;
    TweenScale m_startPanelScale;
    bool m_hasVideo = false;
    bool download = false;
    /// <summary>
    /// Countdown key shared by the video callback, which starts the cooldown, and
    /// RefreshStartPanel, which reads it.
    /// </summary>
    const string KEY_WATCH_VIDEO_START = "WatchVideoStartChallenge";

    string videoId = string.Empty;

    Transform m_finger;

    /// <summary>
    /// Runs on open and then every frame from OnUpdate while the panel is active, so the
    /// remaining-time label ticks and the button re-enables once the countdown ends. The cooldown
    /// is ignored when DisableRewardedVideoIntervalControll is set.
    /// </summary>
    void RefreshStartPanel()
    {
        if (m_popTrans == null)
        {
            return;
        }
        if (m_hasVideo)
        {
            if (CountDownManager.Instance.CountDown(KEY_WATCH_VIDEO_START,
                    CountDownManager.CountDownType.Local) && !GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
            {
                m_startByVideoBtn.isEnabled = false;
                m_watchVideoCountDown.gameObject.SetActive(true);
                m_watchVideoCountDown.text = "Free able in " + CountDownManager.Instance.GetCountDownStr(KEY_WATCH_VIDEO_START,
                    CountDownManager.CountDownType.Local);
            }
            else
            {
                m_startByVideoBtn.isEnabled = true;
                m_startByVideoBtn.SetState(UIButtonColor.State.Normal, true);
                m_watchVideoCountDown.gameObject.SetActive(false);
            }
        }
        else
        {
            // No video loaded when the panel opened: the video button stays disabled until the
            // panel is opened again, because m_hasVideo is only read in PopStartPanel.
            m_watchVideoCountDown.gameObject.SetActive(false);
            m_startByVideoBtn.isEnabled = false;
            m_startByVideoBtn.SetState(UIButtonColor.State.Disabled, true);
        }
    }
    #endregion

    #region pet

    /// <summary>
    /// Hidden template for the pet choices. RefreshSelectPetPanel activates it only while cloning,
    /// and clones are kept in m_petToSelectBtns keyed by pet id.
    /// </summary>
    UIButton m_petitem;
    int m_curSelectPetPosition;
    PetEnum m_curSelectPetID;
    TweenScale m_petPanelScale;

    /// <summary>
    /// Transform of the open pop-up (start panel or pet panel), or null when neither is open.
    /// </summary>
    Transform m_popTrans;

    /// <summary>
    /// Rebuilds the pet choice grid from the pets whose canUseInChallenge is 1. A button is created
    /// once per pet id and reused on later calls, and buttons whose pets no longer qualify stay
    /// hidden.
    /// </summary>
    public void RefreshSelectPetPanel()
    {
        m_petitem.gameObject.SetActive(true);
        foreach (var pair in m_petToSelectBtns)
        {
            pair.Value.gameObject.SetActive(false);
        }

        List<PetData> tmpData = new List<PetData>();
        foreach (var pair in PetManager.Singleton.MyPets)
        {
            if (pair.Value.petData.canUseInChallenge == 1)
            {
                tmpData.Add(pair.Value.petData);
            }
        }

        for (int i = 0; i < tmpData.Count; ++i)
        {
            UIButton tmpBtn;
            if (!m_petToSelectBtns.TryGetValue(tmpData[i].id, out tmpBtn))
            {
                GameObject obj = UnityEngine.Object.Instantiate(m_petitem.gameObject);
                obj.transform.parent = m_petitem.transform.parent;
                obj.transform.localScale = m_petitem.transform.localScale;
                obj.transform.localPosition = m_petitem.transform.localPosition;
                tmpBtn = obj.GetComponent<UIButton>();
                tmpBtn.normalSprite = "Block" + (int)(tmpData[i].id);

                // The background size depends on the skin: 95 for BillingCrush and 115 for any
                // other skin.
                obj.transform.FindComponent<UISprite>("Background").width = GameEnviroment.Instance.CurSkin == SkinName.BillingCrush ? 95 : 115;
                obj.transform.FindComponent<UISprite>("Background").height = GameEnviroment.Instance.CurSkin == SkinName.BillingCrush ? 95 : 115;

                m_petToSelectBtns.Add(tmpData[i].id, tmpBtn);
                obj.AddChildComponentMouseClick(OnPetClick);
            }

            tmpBtn.gameObject.SetActive(true);

            UIButton levelupBtn = tmpBtn.transform.FindComponent<UIButton>("PetLevel");

            // With more than 8 pets the grid has two rows and grows sideways: index 5 goes to row
            // 1 (y - 130) and column 2 (x + 260). Otherwise it has four columns, with spacing set
            // by the skin; in the default skin index 5 goes to x + 130 and y - 130.
            if (tmpData.Count > 8)
            {
                tmpBtn.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i % 2) * (130));
                tmpBtn.transform.LocalPositionX(m_petitem.transform.localPosition.x + (i / 2) * (130));
            }
            else
            {
                if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                {
                    tmpBtn.transform.LocalPositionX(m_petitem.transform.localPosition.x + (i % 4) * (100));
                    tmpBtn.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i / 4) * (110));
                }
                else if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
                {
                    tmpBtn.transform.LocalPositionX(m_petitem.transform.localPosition.x + (i % 4) * (120));
                    tmpBtn.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i / 4) * (130));
                }
                else
                {
                    tmpBtn.transform.LocalPositionX(m_petitem.transform.localPosition.x + (i % 4) * (130));
                    tmpBtn.transform.LocalPositionY(m_petitem.transform.localPosition.y - (i / 4) * (130));
                }
            }

            #region petLevelUpFunc
            PetObj tmpObj = PetManager.Singleton.GetPetObj(tmpData[i].id);
            int upPoint;
            int upCoin;
            int addBlastRate;
            PetManager.Singleton.GetLevelUpNeed(tmpData[i].id, out upPoint, out upCoin, out addBlastRate);

            UISprite tmpColor = tmpBtn.transform.FindComponent<UISprite>("Color");
            UILabel tmpLvTxt = levelupBtn.transform.FindComponent<UILabel>("PetLevelTxt");
            tmpLvTxt.text = string.Format("Lv {0}", tmpObj.level);
            tmpColor.spriteName = "GamePetCollect" + (int)tmpObj.petData.collectColor;
            // Level-up is offered only when addBlastRate from GetLevelUpNeed is positive and the
            // player's PetPoint covers it.
            if (LocalUser.Current.PetPoint >= addBlastRate && addBlastRate > 0)
            {
                levelupBtn.isEnabled = true;
                levelupBtn.transform.FindComponent<UISprite>("LevelUp").gameObject.SetActive(true);
                // Index copied for the closure, so each button opens its own pet in UIPetList
                // rather than whatever i holds after the loop.
                int tmpindex = i;
                levelupBtn.gameObject.AddChildComponentMouseClick(() =>
                {
                    UIWindowManager.Singleton.CreateWindow<UIPetList>().SetShowPet(tmpData[tmpindex].id);
                    LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIPetList>());
                    HideSelectPetPanel();
                });
            }
            else
            {
                levelupBtn.isEnabled = false;
                levelupBtn.transform.FindComponent<UISprite>("LevelUp").gameObject.SetActive(false);
            }
            #endregion
        }

        m_petitem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Finds the clicked choice by comparing every button with UIButton.current, highlights it and
    /// stores its pet id. If none matches, m_curSelectPetID keeps its earlier value.
    /// </summary>
    void OnPetClick()
    {
        foreach (var pair in m_petToSelectBtns)
        {
            if (pair.Value == UIButton.current)
            {
                pair.Value.transform.FindComponent<UISprite>("Select").gameObject.SetActive(true);
                m_curSelectPetID = pair.Key;
            }
            else
            {
                pair.Value.transform.FindComponent<UISprite>("Select").gameObject.SetActive(false);
            }
        }

        // Pet id 0 stands for no pet here; it gets a prompt instead of a skill text.
        if (m_curSelectPetID == 0)
        {
            m_skillcontent.gameObject.SetActive(true);
            m_skillcontent.text = "选择一个宠物伙伴";
        }
        else
        {
            string content = string.Empty;
            string name = string.Empty;
            PetManager.Singleton.GetPetSkillDescription(m_curSelectPetID, out content, out name);
            m_skillcontent.gameObject.SetActive(true);
            content = "技能：" + content;
            m_skillcontent.text = content;
        }
    }

    /// <summary>
    /// Lets other code open the select panel for the current slot by faking a click:
    /// UIButton.current is set to the slot button for OnPopPetList and reset to null afterwards.
    /// </summary>
    public void PopPetList()
    {
        UIButton.current = m_petPosBtns[m_curSelectPetPosition];
        OnPopPetList();
        UIButton.current = null;
    }

    void OnPopPetList()
    {
        if (UIButton.current == null)
        {
            return;
        }

        // The clicked slot button's list index is the slot position.
        int pos = m_petPosBtns.IndexOf(UIButton.current);
        m_curSelectPetPosition = pos;
        m_curSelectPetID = PetManager.Singleton.PetsUsedInChallenge[pos];

        // Slots below ChallengeTakePetCount are unlocked and open the pet panel. The others open
        // the buy window for that slot.
        if (LocalUser.Current.ChallengeTakePetCount > m_curSelectPetPosition)
        {
            RefreshSelectPetPanel();

            // Marks the first button in the dictionary as current, so OnPetClick highlights it and
            // makes it the selection when the panel opens.
            using (var pairs = m_petToSelectBtns.GetEnumerator())
            {
                if (pairs.MoveNext())
                {
                    UIButton.current = pairs.Current.Value;
                }
            }

            OnPetClick();

            m_petPanelScale.gameObject.SetActive(true);
            AnimationOrTween.Direction oldDiretion = m_petPanelScale.direction;
            oldDiretion = AnimationOrTween.Direction.Forward;
            m_petPanelScale.ResetToBeginning();
            m_petPanelScale.onFinished.Clear();
            m_petPanelScale.PlayForward();

            m_popTrans = m_petPanelScale.transform;
        }
        else
        {
            UIWindowManager.Singleton.CreateWindow<UIBuyPetPosition>().BuyPosition(m_curSelectPetPosition);
        }
    }

    /// <summary>
    /// Sets each of the three slots to one of four looks. Pets switched off globally: locked. Fewer
    /// than 40 finished stages: locked with the level hint. Unlocked and empty: blinking. Unlocked
    /// and filled: the pet sprite and its level.
    /// </summary>
    public void RefreshPetPosition()
    {
        for (int i = 0; i < 3; ++i)
        {
            if (!GameEnviroment.Instance.OpenPet)
            {
                GetChildComponent<UILabel>("SelectPetTxt").text = string.Empty;
                m_petPosBtns[i].isEnabled = false;
                m_petPosBtns[i].normalSprite = "bg-companions-lock";
            }
            else if (LocalUser.Current.FinishedStageCount >= 40)
            {
                GetChildComponent<UILabel>("SelectPetTxt").text = "宠物伙伴";

                Transform blinkTrans = GetChildComponent<Transform>("BlinkAnim" + (i + 1));
                Transform petTrans = GetChildComponent<Transform>("PetTrans" + (i + 1));

                if (LocalUser.Current.ChallengeTakePetCount > i)
                {
                    if (PetManager.Singleton.PetsUsedInChallenge[i] == 0)
                    {
                        m_petPosBtns[i].normalSprite = "bg-partner";
                        petTrans.gameObject.SetActive(false);
                        blinkTrans.gameObject.SetActive(true);
                    }
                    else
                    {
                        m_petPosBtns[i].normalSprite = "bg-partner";
                        petTrans.gameObject.SetActive(true);
                        blinkTrans.gameObject.SetActive(false);

                        UISprite sp = petTrans.GetComponentInChildren<UISprite>();
                        sp.spriteName = "Block" + (int)(PetManager.Singleton.PetsUsedInChallenge[i]);
                        UILabel txt = petTrans.GetComponentInChildren<UILabel>();
                        txt.text = "Lv" + PetManager.Singleton.GetPetObj(PetManager.Singleton.PetsUsedInChallenge[i]).level;
                    }
                }
                else
                {
                    m_petPosBtns[i].normalSprite = "bg-companions-lock";
                    petTrans.gameObject.SetActive(false);
                    blinkTrans.gameObject.SetActive(false);

                    // Only the first locked slot stays tappable for buying. With
                    // ChallengeTakePetCount 1, slot 1 is enabled and slot 2 is disabled.
                    if (i - LocalUser.Current.ChallengeTakePetCount >= 1)
                    {
                        m_petPosBtns[i].isEnabled = false;
                    }
                    else
                    {
                        m_petPosBtns[i].isEnabled = true;
                    }
                }
            }
            else
            {
                GetChildComponent<UILabel>("SelectPetTxt").text = "40级解锁";
                m_petPosBtns[i].isEnabled = false;
                m_petPosBtns[i].normalSprite = "BlockNone";
            }
        }
    }

    Dictionary<PetEnum, UIButton> m_petToSelectBtns = new Dictionary<PetEnum, UIButton>();
    List<UIButton> m_petPosBtns = new List<UIButton>();

    #endregion

    /// <summary>
    /// Back closes one layer per call, in order: the start panel, then the pet panel, then a
    /// visible room list. Only when none is open does it leave for the map, and callback runs after
    /// the window hides inside the loading transition.
    /// </summary>
    public void OnBack(Action callback = null)
    {
        if (m_popTrans != null)
        {
            if (m_popTrans == m_startPanelScale.transform)
            {
                HideStartPanel();
                return;
            }
            m_popTrans = null;
            HideSelectPetPanel();
            return;
        }
        if (UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>() != null &&
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().Visible == true)
        {
            UIWindowManager.Singleton.GetUIWindow<UIChallengeRoomList>().HideWindow(true);
            return;
        }

        GlobalVars.CurAppFlow = TAppFlow.Map;
        m_petPanelScale.gameObject.SetActive(false);
        // Set before the loading starts, so OnUpdate's midnight check doesn't start a second exit.
        m_isWaitingForExit = true;
        UILoading.ShowLoading(() =>
        {
            HideWindow(true);
            HudManager.Instance.ShowMapItems();
            UILoading.HideLoading();
            if (callback != null)
            {
                callback();
            }
        }, 0, null);
        AudioController.PlayMusic("MapMusic");
        MapController.Instance.ShowMapObj();
        CameraEffectManager.Singleton.EndBlurRapid();
    }

    /// <summary>
    /// Enters a challenge game: it updates the analytics counters, sets the starting rank, loads
    /// the challenge stage and switches to the game state behind a loading screen.
    /// </summary>
    void StartChallenge()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            // These counters and their DB copies are only updated when EnableGA is on, so
            // JoinChallengeTimes (used by ChallengeBtn's guest check) doesn't grow when analytics
            // are off.
            if(GlobalVars.JoinChallengeTimes == 0)
            {
                AnalyticsEvent.Custom("Challenge:TotalUser", null);
            }
            if(CloudLoginManager.Instance.CurrentUser.ChallengeLevel == -1)
            {
                AnalyticsEvent.Custom("Challenge:TodayUser", null);
                GlobalVars.JoinChallengeDays++;
                DB.SetInt("JoinChallengeDays", GlobalVars.JoinChallengeDays);
            }

            GlobalVars.JoinChallengeTimes++;
            DB.SetInt("JoinChallengeTimes", GlobalVars.JoinChallengeTimes);
        }

        GlobalVars.InvokeStarterStep(StarterStep.StartChallenge);

        // The player starts at the bottom. With 39 users and no rank (MyRank 0), the start rank is
        // 40; with a rank it is the user count.
        int myRank = RankManager.Singleton.MyRank <= 0 ? RankManager.Singleton.CurrChallengeUserCount + 1 : RankManager.Singleton.CurrChallengeUserCount;
        ChallengeManager.CurrChallengeRank = myRank;
        ChallengeManager.SavedCurrChallengeRank = myRank;

        UIWindowManager.Singleton.GetUIWindow<UIGameChallengeHead>().SetRankTxt(myRank.ToString());

        // The stage number comes from ChallengeManager before its data is created and loaded, so
        // the game state finds CurStageData ready.
        GlobalVars.CurStageNum = ChallengeManager.GetChallengStage(true);
        GlobalVars.CurStageData = StageData.CreateStageData();
        GlobalVars.CurStageData.LoadStageData(GlobalVars.CurStageNum, false);

        AudioController.StopMusic(1.0f);

        HudManager.Instance.HideAllItem(false);

        UILoading.ShowLoading(() =>
        {
            //please make sure this window will not show up when game start.
            HideWindow(true);
            PetManager.Singleton.LoadPetsForGame();
            BaseApplication.BaseSingleton.ChangeStateNextFrame((int)StateEnum.Game);
            CameraEffectManager.Singleton.EndBlurRapid();
            GlobalVars.EnterGame();
        }, 20, null);
            

        GlobalVars.CurAppFlow = TAppFlow.GameMode_Challenge;
        GlobalVars.UsingItem = PurchasedItem.None;
        ChallengeManager.CurrChallengeProgress = 0;

        RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Idle;

        MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.Challenge, 1, 0,0);
    }

    /// <summary>
    /// A user with no room (ChallengeRoomId 0) is first put in one by AutoJoinRoom, then the rank
    /// data is loaded; a failed join marks the loading state Failed. A user already in a room
    /// reloads only when no cached data is available.
    /// </summary>
    public void InitCloudData()
    {
        if (CloudLoginManager.Instance.CurrentUser.ChallengeRoomId == 0)
        {
            RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Loading;
            CloudStore.Instance.AutoJoinRoom(() =>
            {
                RankManager.Singleton.InitChallengeData(OnFinishLoadingRank, false);
            }, () =>
            {
                RankManager.Singleton.CurLoadingState = RankManager.LoadingState.Failed;
            });
        }
        else
        {
            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                RankManager.Singleton.InitChallengeData(OnFinishLoadingRank, true);
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        UIButton changeBtn = GetChildComponent<UIButton>("RoomBtn");
        changeBtn.SetActive(false);

        //holding banner game have intersection with challenge ui
        if (GameEnviroment.Instance.HoldingBannerInGame)
        {
            // Moves the whole window by the offset computed in OnCreate.
            mUIObject.transform.LocalPositionY(holdingBannerYMoveOffSet);
        }

        CameraEffectManager.Singleton.BlurGameArea(false, false, false);
        MapController.Instance.OpenFog(false, false);
        GlobalVars.CurAppFlow = TAppFlow.ChallengeScreen;
        // Progress -1 is set while the lobby is shown; StartChallenge resets it to 0.
        ChallengeManager.CurrChallengeProgress = -1;

        HudManager.Instance.HideAllItem(false);
        m_isWaitingForExit = false;

        // The lobby music starts after a 0.5 s delay.
        Timer.AddDelayFunc(0.5f, () =>
        {
            AudioController.PlayMusic("ChallengeUI");
        });

        m_isClick = false;
        int chanceCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
        m_chanceLeft.text = chanceCount.ToString();
        m_chanceLeftShadow.text = m_chanceLeft.text;

        GetChildComponent<Transform>("NeedGold").gameObject.SetActive(false);
        m_challengeBtn.normalSprite = "btn-wt-challenge";

        MapController.Instance.HideMapObj();

        int roomId = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;

        if (roomId > 10000)
        {
            roomId -= 10000;
        }

        m_sectionLabel.text = string.Format("房间号 {0}", 1);

        // The list is drawn right away only from cache; otherwise OnFinishLoadingRank draws it
        // when loading ends.
        if (RankManager.Singleton.IsCachedDataAvailable())
        {
            RefreshList();
            RefreshPetPosition();
        }

        ShowWindowRefresh();

        if (LocalUser.Current.LastOpenChallengeUIDay != DateTime.Now.DayOfYear)
        {
            LocalUser.Current.LastOpenChallengeUIDay = DateTime.Now.DayOfYear;
            DB.SetInt("LastOpenChallengeUIDay", LocalUser.Current.LastOpenChallengeUIDay);
        }

        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("Challenge:ShowChallengeUI", null);
        }

        //tutorial
        GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeNotice);
        GlobalVars.InvokeStarterStep(StarterStep.ClickNoticeBtn);
        GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeUI);
    }

    /// <summary>
    /// just for refresh challenge window
    /// </summary>
    public void ShowWindowRefresh()
    {
        // The user count label always shows 40, the number of rows GetRankList produces.
        GetChildComponent<UILabel>("UserCount").text = 40.ToString();

        if (RankManager.Singleton.IsLoadingRank())
        {
            WindowHelper.LoadingData(this, true);
        }
    }

    /// <summary>
    /// Callback for rank loading: it removes the loading overlay and picks the notice text. A
    /// ChallengeLevel of -1 gets notice 1. Otherwise MyRank decides: rank 1 gets notice 4, any
    /// other positive rank gets notice 3, and no rank gets notice 2.
    /// </summary>
    public void OnFinishLoadingRank()
    {
        WindowHelper.LoadingData(this, false);

        if (CloudLoginManager.Instance.CurrentUser.ChallengeLevel > -1)
        {
            int tmpCoin;
            int tmpReliveCompon;
            int tmpItem;
            int tmpNewStage;
            int oldPetPos;
            ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, RankManager.Singleton.MyRank, 
                out tmpCoin, out tmpReliveCompon, out tmpItem, out tmpNewStage,out oldPetPos);

            if (RankManager.Singleton.MyRank == 1)
            {
                m_notice.text = string.Format(Localization.Get("ChallengeNotice4"), RankManager.Singleton.CurrChallengeUserCount);
            }
            else if (RankManager.Singleton.MyRank > 0)
            {
                // The third argument is the rank minus the tmpItem value from GetChallengeReward.
                m_notice.text = string.Format(Localization.Get("ChallengeNotice3"), CloudLoginManager.Instance.CurrentUser.ChallengeLevel, RankManager.Singleton.MyRank, (RankManager.Singleton.MyRank - tmpItem));
            }
            else
            {
                m_notice.text = string.Format(Localization.Get("ChallengeNotice2"), RankManager.Singleton.CurrChallengeUserCount);
            }
        }
        else
        {
            m_notice.text = Localization.Get("ChallengeNotice1");
        }

        // The list and slots are redrawn only while the window is shown, since loading can finish
        // after it has been hidden.
        if (uiWindowState == UIWindowStateEnum.Show)
        {
            RefreshList();
            RefreshPetPosition();
        }
    }

    public void RefreshList()
    {
        int roomId = CloudLoginManager.Instance.CurrentUser.ChallengeRoomId;

        if (roomId > 10000)
        {
            roomId -= 10000;
        }

        m_sectionLabel.text = string.Format("房间号 {0}", 1);

        // MyRank is set to 19 before drawing, so DisplayList matches row index 18 and OnUpdate
        // pins the own-rank row to that row.
        RankManager.Singleton.MyRank = 19;
        DisplayList(GetRankList(), m_myRankItem, m_clipPanel);
    }

    /// <summary>
    /// Builds the 40 list entries locally from random scores, in five groups. The group ranges
    /// never overlap: the first entry's 5 levels sum to 700000–749995, then 4 entries at
    /// 650000–699995, 10 at 600000–649995, 15 at 520000–559996, and 10 at 390000–449997. After
    /// sorting, the groups keep this block order, and the first entry always gets OrderIndex 1 and
    /// nameArr[0].
    /// </summary>
    List<CloudChallenge> GetRankList()
    {
        List<CloudChallenge> returnRankList = new List<CloudChallenge>();
        CloudChallenge me = new CloudChallenge();
        me.ChallengeLevel = 5;
        for (int i = 0; i < me.ChallengeLevel; i++)
        {
            int score = UnityEngine.Random.Range(140000, 150000);
            me.ChallengeScore += score;
        }
        me.HeadUrl = "Head" + UnityEngine.Random.Range(1, 6);
        returnRankList.Add(me);

        for (int j = 0; j < 4; j++)
        {
            CloudChallenge tmpChallenge = new CloudChallenge();
            tmpChallenge.ChallengeLevel = 5;
            for (int i = 0; i < tmpChallenge.ChallengeLevel; i++)
            {
                int score = UnityEngine.Random.Range(130000, 140000);
                tmpChallenge.ChallengeScore += score;
            }
            tmpChallenge.HeadUrl = "Head" + UnityEngine.Random.Range(1, 6);
            returnRankList.Add(tmpChallenge);
        }

        for (int k = 0; k < 10; k++)
        {
            CloudChallenge tmpChallenge = new CloudChallenge();
            tmpChallenge.ChallengeLevel = 5;
            for (int i = 0; i < tmpChallenge.ChallengeLevel; i++)
            {
                int score = UnityEngine.Random.Range(120000, 130000);
                tmpChallenge.ChallengeScore += score;
            }
            tmpChallenge.HeadUrl = "Head" + UnityEngine.Random.Range(1, 6);
            returnRankList.Add(tmpChallenge);
        }

        for (int k = 0; k < 15; k++)
        {
            CloudChallenge tmpChallenge = new CloudChallenge();
            tmpChallenge.ChallengeLevel = 4;
            for (int i = 0; i < tmpChallenge.ChallengeLevel; i++)
            {
                int score = UnityEngine.Random.Range(130000, 140000);
                tmpChallenge.ChallengeScore += score;
            }
            tmpChallenge.HeadUrl = "Head" + UnityEngine.Random.Range(1, 6);
            returnRankList.Add(tmpChallenge);
        }

        for (int k = 0; k < 10; k++)
        {
            CloudChallenge tmpChallenge = new CloudChallenge();
            // The integer Random.Range excludes its maximum, so this level is always 3.
            tmpChallenge.ChallengeLevel = UnityEngine.Random.Range(3, 4);
            for (int i = 0; i < tmpChallenge.ChallengeLevel; i++)
            {
                int score = UnityEngine.Random.Range(130000, 150000);
                tmpChallenge.ChallengeScore += score;
            }
            tmpChallenge.HeadUrl = "Head" + UnityEngine.Random.Range(1, 6);
            returnRankList.Add(tmpChallenge);
        }

        // Sorted by score from highest to lowest before ranks and names are assigned by position.
        returnRankList = returnRankList.OrderByDescending(i => i.ChallengeScore).ToList();
        for (int i = 0; i < returnRankList.Count; i++)
        {
            returnRankList[i].OrderIndex = i + 1;
            returnRankList[i].ChallengeName = nameArr[i];
        }
        return returnRankList;
    }

    public override void OnHide()
    {
        base.OnHide();

        MapController.Instance.Show();

        ArchivementManager.Instance.RefreshArchivement();
    }

    /// <summary>
    /// Runs every frame: it shows the dark overlay while any pop-up is open, keeps the own-rank row
    /// in place, ticks the countdown to midnight, and refreshes the start panel while it is
    /// visible.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        if (LoginState.Instance.GetPopUpWindow() != null || m_popTrans != null)
        {
            m_darkpanel.gameObject.SetActive(true);
        }
        else
        {
            m_darkpanel.gameObject.SetActive(false);
        }
        int showrank = RankManager.Singleton.MyRank;
        // When the rank is above 20, DisplayList puts the player at row index 15, so showrank 16
        // points the pinned row at it.
        if (RankManager.Singleton.MyRank > 20)
        {
            showrank = 16;
        }
        // The row's y follows the list's scroll offset and is clamped to between -177 and 192.
        // With MyRank 19 and no scroll, 185 - 18*52 = -751, which is clamped to -177; with rank 1
        // it stays at 185.
        float localPosY = 185 - (showrank - 1) * 52 + m_clipPanel.localPosition.y;
        float limitPosY = localPosY;
        if (localPosY > 192)
        {
            limitPosY = 192;
        }
        if (localPosY < -208 + 31)
        {
            limitPosY = -208 + 31;
        }

        m_myRankItem.LocalPositionY(limitPosY);

        #region time count down
        long secondsLeft;
        bool withRed;
        // Time left until the next server-day boundary (ServerTime.Date plus one day).
        var tmpString1 = StringHelper.GetTimeCountDownString(out secondsLeft, out withRed, GlobalVars.ServerTime.Date.AddDays(1) - GlobalVars.ServerTime);
        if (secondsLeft != 0)
        {
            m_CountDown.text = tmpString1;
            m_CountDownShadow.text = tmpString1;

            // The blinking animation plays only while withRed is set and under 60 seconds remain.
            if (secondsLeft < 300 && withRed == true && secondsLeft < 60)
            {
                m_timeaim.Play();
            }
        }
        else
        {
            // At zero seconds, the window leaves for the map once, unless an exit or a loading is
            // already under way; the reward popup follows only if the player has a positive rank.
            if (!m_isWaitingForExit && GlobalVars.IsLoading == false)
            {
                OnBack(() =>
                {
                    if (RankManager.Singleton.MyRank > 0)
                    {
                        LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
                    }
                });
                return;
            }
        }
        #endregion

        m_challengeBtn.isEnabled = true;

        if (m_startPanelScale.gameObject.activeSelf)
        {
            RefreshStartPanel();
        }
    }

    /// <summary>
    /// Fills up to 40 rows named RankItem1 to RankItem40 under listTrans. Rows past the end of the
    /// list are hidden, and each shown row is placed 52 units below the previous one, starting at y
    /// 185. The pinned own-rank row is hidden when MyRank is 0.
    /// </summary>
    public static void DisplayList(List<CloudChallenge> list, Transform myRankItem, Transform listTrans)
    {
        if (RankManager.Singleton.MyRank == 0)
        {
            myRankItem.gameObject.SetActive(false);
        }
        else
        {
            myRankItem.gameObject.SetActive(true);
        }

        for (int i = 0; i < 40; i++)
        {
            Transform tmpItem = listTrans.Find("RankItem" + (i + 1));
            if (i > list.Count - 1)
            {
                tmpItem.gameObject.SetActive(false);
            }
            else
            {
                tmpItem.gameObject.SetActive(true);
                tmpItem.LocalPositionY(185 - i * 52);
                if (list.Count > i)
                {
                    // Index copied for the click closures, so each row opens the user info of its
                    // own entry.
                    int storeIndex = i;
                    tmpItem.gameObject.AddChildComponentMouseClick(() =>
                    {
                        UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[storeIndex].UserId, list[storeIndex].ChallengeName, list[storeIndex].HeadUrl);
                    });

                    int rank;
                    // When the rank is above 20, rows from index 10 on show ranks around the
                    // player: with MyRank 30, row 10 shows 25 and row 15 shows 30. The first ten
                    // rows keep ranks 1 to 10.
                    if (RankManager.Singleton.MyRank > 20 && i > 9)
                    {
                        rank = RankManager.Singleton.MyRank - 15 + i;
                    }
                    else
                    {
                        rank = i + 1;
                    }
                    UIButton tmpElement = tmpItem.GetComponent<UIButton>();
                    // Even rows get the bright background and odd rows the dark one.
                    if (i % 2 == 0)
                    {
                        tmpElement.normalSprite = "bg-wt-ranklist_bright";
                    }
                    else
                    {
                        tmpElement.normalSprite = "bg-wt-ranklist_dark";
                    }

                    RefreshRankItem(tmpItem, rank, list[i].ChallengeName, list[i].ChallengeLevel, list[i].ChallengeScore,
                        list[i].HeadUrl);

                    // The pinned row takes the level and score of the matching list row, but the
                    // local player's display name and head.
                    if (rank == RankManager.Singleton.MyRank)
                    {
                        RefreshRankItem(myRankItem, rank, LocalUser.Current.GetDisplayName(), list[i].ChallengeLevel, list[i].ChallengeScore,
                            CloudLoginManager.Instance.GetUserHeadStr(null));
                        myRankItem.gameObject.AddChildComponentMouseClick(() =>
                        {
                            UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().ShowDetailsByUserId(list[storeIndex].UserId, list[storeIndex].ChallengeName, list[storeIndex].HeadUrl);
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills one rank row. Ranks 1 to 3 show crown sprites no1 to no3 and leave the rank label
    /// blank. A rank above 3 shows the number, rank 0 shows "？", and a negative rank leaves the
    /// label blank.
    /// </summary>
    public static void RefreshRankItem(Transform rankitem, int rank, string name, int flagCount, int score, string headImg)
    {
        UISprite crown = rankitem.FindComponent<UISprite>("crown");
        if (crown != null)
        {
#region first 3 with crown
            if (rank <= 3 && rank > 0)
            {
                crown.gameObject.SetActive(true);
                crown.spriteName = "no" + rank ;
            }
            else
            {
                crown.gameObject.SetActive(false);
            }
#endregion
        }

        if (rank == 0)
        {
            rankitem.FindComponent<UILabel>("Rank").text = "？";
        }
        else if (rank > 3)
        {
            rankitem.FindComponent<UILabel>("Rank").text = rank.ToString();
        }
        else
        {
            rankitem.FindComponent<UILabel>("Rank").text = string.Empty;
        }
        // Names longer than 8 characters are cut to 8 followed by "...": a 10-character name keeps
        // its first 8 characters.
        rankitem.FindComponent<UILabel>("Name").text = name.Length <= 8 ? name : name.Substring(0, 8) + "...";
        rankitem.FindComponent<UILabel>("Score").text = score.ToString();

        UISprite tmpuiSprite = rankitem.FindComponent<UISprite>("LevelFlags");
        // The flag sprite is picked by level count: level 5 gives pic-wt-flag5.
        tmpuiSprite.spriteName = "pic-wt-flag" + flagCount;

        SocialHeadTexture tmpTex = rankitem.FindComponent<SocialHeadTexture>("SocialHead");
        tmpTex.gameObject.SetActive(true);
        tmpTex.TryDisplayHead(headImg);
    }
}
