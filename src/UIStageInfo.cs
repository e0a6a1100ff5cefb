/*
 * Drives the pre-stage window shown before a level starts. On show it loads the stage data for the
 * normal, riddle or festival flow, then lays out the title, stars, collect targets and three
 * pre-game item slots. It also picks optional bottom and tip sub-windows, which it shows and hides
 * along with itself. Slot choices live in GlobalVars.StartStageItem, and a rewarded video can make
 * one slot's item free through GlobalVars.FreeStartStageItem; RefrushItems redraws a slot from
 * those globals, so it must run after they change. OnCreate caches the child components every
 * other method uses, and m_hasClickPlay blocks close, item toggles and repeated plays until OnShow
 * resets it.
 */
using UnityEngine;
using System;
using UnityEngine.Analytics;
using System.Linq;

/// <summary>
/// Overrides the UIWindow hooks OnCreate, OnShow, OnUpdate, OnHide and OnCloseWindow, plus the
/// show-effect callbacks, to build and refresh the stage panel.
/// </summary>
public class UIStageInfo : UIWindow
{
    /// <summary>
    /// The per-slot arrays share one index: slot i goes with m_items[i],
    /// GlobalVars.StartStageItem[i] and the children named with N = i + 1, such as Item1Cost,
    /// Item1Btn, State1 and Horn1 for i = 0.
    /// </summary>
    private UILabel[] m_itemNumLabels = new UILabel[3];
    /// <summary>
    /// Horn sprites are shown in place of each star the player has not yet earned on this stage.
    /// </summary>
    private UISprite[] m_horns = new UISprite[3];
    private UIButton[] m_itemButtons = new UIButton[3];
    /// <summary>
    /// Filled in OnShow in the fixed order PlusStep, AddEatColor, AddBomb, and only when stage data
    /// exists; until then the entries keep their default value.
    /// </summary>
    private PurchasedItem[] m_items = new PurchasedItem[3];

    private UIButton m_playBtn;
    /// <summary>
    /// Check sprites per slot, switched between CheckBg, CheckSelect and CheckSelectFree by
    /// RefrushItems.
    /// </summary>
    private UISprite[] m_itemState = new UISprite[3];
    /// <summary>
    /// Four collect-target slots (TargetItem1 to TargetItem4); slot i shows the stage's
    /// CollectCount[i] and CollectColors[i] entries.
    /// </summary>
    private Transform[] m_collectTarget = new Transform[4];
    private Transform m_starFlashTrans = null;
    /// <summary>
    /// Set by the first play click and cleared in OnShow; while true, close, item toggles and
    /// further play clicks do nothing.
    /// </summary>
    private bool m_hasClickPlay = false;

    /// <summary>
    /// Optional sub-window shown under this panel, chosen by SetUpBottomUI on each show and hidden
    /// in OnHide.
    /// </summary>
    private UIWindow m_popBottom = null;
    /// <summary>
    /// Optional tip window chosen by SetTipWindow and shown and hidden together with this panel.
    /// </summary>
    private UIWindow m_popTipWindow = null;

    private UIButton m_adBtn;

    private Transform m_giftTips;
    private UILabel m_giftCountDown;

    private UISprite m_titleImg;
    private UISprite m_activityTitleImg;
    private Transform m_riddleUI;
    private float m_lastWatchAdTime;
    private Transform m_targetBoard;
    private ShowSimpleUIEffect m_stageInfoEffect;
    /// <summary>
    /// Ad cooldown in seconds, compared in OnUpdate against the time elapsed since
    /// LocalUser.Current.LastWatchGiftTick.
    /// </summary>
    private int m_adInterval;
    /// <summary>
    /// Watch tick for which the cooldown expiry has already triggered RefreshGiftAD.
    /// </summary>
    private long m_giftRefreshedTick;
    private Transform activityStarsPanel;
    private Transform activityStarsBoard;
    /// <summary>
    /// Number of collect targets with a non-zero amount, counted in OnShow; it sets their layout
    /// and how many fly in after the board effect.
    /// </summary>
    private int m_collectcount;
    /// <summary>
    /// Stars already earned on the shown stage, read in OnShow and used again when the star fly-in
    /// runs.
    /// </summary>
    private int m_starCount;
    /// <summary>
    /// Ad placement id for the free-item video, fetched once in OnCreate and passed to both
    /// CanPlayVideo and ShowVideo.
    /// </summary>
    private string videoId = string.Empty;

    public override void OnCreate()
    {
        base.OnCreate();

        m_playBtn = this.GetChildComponent<UIButton>("PlayBtn");
        m_starFlashTrans = this.GetChildComponent<Transform>("StarFlash");
        m_targetBoard = this.GetChildComponent<Transform>("TargetBoard");
        m_stageInfoEffect = this.GetChildComponent<ShowSimpleUIEffect>("StageBoard");


        m_titleImg = this.GetChildComponent<UISprite>("WindowTitle");
        m_activityTitleImg = this.GetChildComponent<UISprite>("ActivityTitle");

        m_giftTips = this.GetChildComponent<Transform>("GiftTips");
        m_giftCountDown = this.GetChildComponent<UILabel>("GiftCountDown");

        activityStarsPanel = this.GetChildComponent<Transform>("ActivityStarPanel");
        activityStarsBoard = this.GetChildComponent<Transform>("ActivityStarBoard");

        // Looks up and wires each of the three slots by building child names from i + 1, so slot 0
        // uses Item1Cost, Item1Btn, State1 and Horn1.
        for (int i = 0; i < m_itemNumLabels.Length; i++)
        {
            m_itemNumLabels[i] = this.GetChildComponent<UILabel>("Item" + (i + 1) + "Cost");

            m_itemButtons[i] = this.GetChildComponent<UIButton>("Item" + (i + 1) + "Btn");
            m_itemState[i] = this.GetChildComponent<UISprite>("State" + (i + 1));

            // Each of the three buttons gets the same handler; OnUseItem finds the slot from which
            // button fired.
            AddChildComponentMouseClick("Item" + (i + 1) + "Btn", OnUseItem);

            m_horns[i] = this.GetChildComponent<UISprite>("Horn" + (i + 1));
        }

        // All four collect targets start hidden and are only revealed by the fly-in in
        // OnShowEffectPlayOver.
        for (int i = 0; i < 4; i++)
        {
            m_collectTarget[i] = this.GetChildComponent<Transform>("TargetItem" + (i + 1));
            m_collectTarget[i].transform.gameObject.SetActive(false);
        }

        // Close is ignored once play was clicked. Otherwise it clears all three slot selections so
        // they do not carry into the next stage, and in festival mode inside a GameState it
        // returns to the festival map.
        AddChildComponentMouseClick("CloseBtn", delegate ()
        {
            if (m_hasClickPlay)
                return;

            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();

            GlobalVars.StartStageItem[0] = PurchasedItem.None;
            GlobalVars.StartStageItem[1] = PurchasedItem.None;
            GlobalVars.StartStageItem[2] = PurchasedItem.None;

            if (FestivalManager.Instance.isFestivalMode && (BaseApplication.BaseSingleton.mCurGameState is GameState))
            {
                FestivalManager.Instance.ShowFestivalMap();
            }
        }
        );
        AddChildComponentMouseClick("PlayBtn", OnPlayClicked);


        m_adBtn = this.GetChildComponent<UIButton>("AdBtn");
        AddChildComponentMouseClick("AdBtn", AdBtnClicked);

        // Creates the gift-guide window here; SetUpBottomUI later fetches it through GetUIWindow.
        UIWindowManager.Singleton.CreateWindow<UIGiftGuide>();

        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.freeItem);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if(m_giftCountDown.gameObject.activeSelf)
        {
            // Tick difference divided by TicksPerSecond gives whole seconds since the last watch.
            // Example: m_adInterval 300 and a watch 90 seconds ago give 210 seconds left.
            long second = m_adInterval - (DateTime.Now.Ticks - LocalUser.Current.LastWatchGiftTick) / TimeSpan.TicksPerSecond;

            // A negative value means the cooldown has passed and the ad button can be
            // re-evaluated.
            if(second < 0)
            {
                // Once per watch, so an expired countdown doesn't ask for the ad every frame.
                if (m_giftRefreshedTick != LocalUser.Current.LastWatchGiftTick)
                {
                    m_giftRefreshedTick = LocalUser.Current.LastWatchGiftTick;
                    RefreshGiftAD();
                }
            }
            else
            {
                // Shows minutes and seconds padded to two digits, so 210 seconds displays as
                // 03:30.
                m_giftCountDown.text = string.Format("{0:D2}:{1:D2}", second / 60, second % 60);
            }
        }
    }

    /// <summary>
    /// Shows a confirmation tip first. On confirm it stores the watch time in LocalUser and in DB
    /// under "LastWatchGiftTickL", which starts the cooldown, and then requests the video; the
    /// reward logic runs in the video callback.
    /// </summary>
    void AdBtnClicked()
    {
        UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>().ShowADTip(
            delegate ()
            {
                LocalUser.Current.LastWatchGiftTick = DateTime.Now.Ticks;
                DB.SetLong("LastWatchGiftTickL", LocalUser.Current.LastWatchGiftTick);
                GlobalVars.Ads.ShowVideo(delegate ()
                    {
                        // Integer Random.Range excludes its upper bound, so this picks slot 0, 1
                        // or 2.
                        int itemIndex = UnityEngine.Random.Range(0, 3);
                        // If the picked slot's item is already free through the subscription
                        // reward, the pick moves to slot 0 or slot 2 with equal chance.
                        if (SubscribeManager.Instance.IsRewardItem() &&  m_items[itemIndex]== SubscribeManager.Instance.RewardStageItem)
                        {
                            if(UnityEngine.Random.Range(0, 2) == 0)
                            {
                                itemIndex = 0;
                            }
                            else
                            {
                                itemIndex = 2;
                            }
                        }

                        // The same re-pick is applied when the time-limited AddEatColor offer is
                        // active and the picked slot holds that item; with the OnShow order this
                        // moves picks off slot 1.
                        if(ItemTimeLimitManager.Instance.IsItemLimitActive(PurchasedItem.ItemPreGame_AddEatColor) && m_items[itemIndex] == PurchasedItem.ItemPreGame_AddEatColor)
                        {
                            if (UnityEngine.Random.Range(0, 2) == 0)
                            {
                                itemIndex = 0;
                            }
                            else
                            {
                                itemIndex = 2;
                            }
                        }

                        // Deferred action handed to the message box below. It records analytics
                        // only when GA is enabled, with separate event names for the map flow and
                        // for riddles.
                        System.Action showAction = delegate ()
                        {
                            if (GameEnviroment.Instance.EnableGA)
                            {
                                if (GlobalVars.CurAppFlow == TAppFlow.Map)
                                {
                                    AnalyticsEvent.Custom("Ads:Watch GiftVideo");
                                }
                                else
                                {
                                    AnalyticsEvent.Custom("Ads:Watch GiftVideo Riddle");
                                }
                            }
                            // Marks this item as the free one and clears the slot's own selection;
                            // RefrushItems then takes its free branch, hides the count and shows
                            // CheckSelectFree.
                            GlobalVars.FreeStartStageItem = m_items[itemIndex];

                            GlobalVars.StartStageItem[itemIndex] = PurchasedItem.None;

                            RefrushItems(itemIndex);
                            
                            // Credits the pay score for watching the gift video once the reward
                            // action runs.
                            LocalUser.Current.ChangePayScore(PayScores.WatchGiftVideo);
                        };

                        // The item's display name comes from the localization key "ItemName" plus
                        // the item's integer enum value.
                        UIMessageBox.Show(string.Format("获得了免费道具 [CE2315]{0}[-]", Localization.Get("ItemName" + (int)m_items[itemIndex])), true, showAction, "通知");

                        // Only the BillingCrush skin adds the item icon to the message box.
                        if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                        {
                            UIMessageBox.SetItemIcon(m_items[itemIndex]);
                        }
                    }, videoId
                    );
            },
            Localization.Get("TitleFreeItem"), Localization.Get("WatchGetItem"), "none", true);

    }

    /// <summary>
    /// Toggles the clicked slot's selection in GlobalVars.StartStageItem and redraws it. Slots
    /// whose item is free through the video, the subscription reward or the AddEatColor time limit
    /// cannot be toggled.
    /// </summary>
    public void OnUseItem()
    {
        if (m_hasClickPlay)
            return;

        // Finds the slot by matching NGUI's current button against the cached buttons, so it
        // relies on the click coming from one of m_itemButtons.
        int pos = Array.IndexOf(m_itemButtons, UIButton.current);

        if(GlobalVars.FreeStartStageItem != PurchasedItem.None && m_items[pos] == GlobalVars.FreeStartStageItem)
        {
            return;
        }

        if (SubscribeManager.Instance.IsRewardItem() && SubscribeManager.Instance.RewardStageItem == m_items[pos])
        {
            return;
        }

        if (ItemTimeLimitManager.Instance.IsItemLimitActive(PurchasedItem.ItemPreGame_AddEatColor) && m_items[pos] == PurchasedItem.ItemPreGame_AddEatColor)
        {
            return;
        }

        // Flips between selected, storing the slot's item, and unselected, storing None.
        if (GlobalVars.StartStageItem[pos] == PurchasedItem.None)
        {
            GlobalVars.StartStageItem[pos] = m_items[pos];
        }
        else
        {
            GlobalVars.StartStageItem[pos] = PurchasedItem.None;
        }

        RefrushItems(pos);

        // When the player owns none of the item, the selection stays toggled and the get-item
        // sub-window opens with UsingItem and ResourceSource set to "PreGame".
        if (GameUserItemManager.Instance.GetItemCount(m_items[pos]) == 0)
        {
            GlobalVars.UsingItem = m_items[pos];

            GlobalVars.ResourceSource = "PreGame";
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
        }
    }

    /// <summary>
    /// Redraws slot i. Three free cases are checked in order (video gift, subscription reward,
    /// AddEatColor time limit); each hides the count, shows CheckSelectFree and returns early.
    /// Otherwise the slot is drawn from the owned count and the selection.
    /// </summary>
    void RefrushItems(int i)
    {
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None && GlobalVars.FreeStartStageItem == m_items[i])
        {
            m_itemNumLabels[i].gameObject.SetActive(false);
            m_itemState[i].spriteName = "CheckSelectFree";
            m_itemState[i].MakePixelPerfect();
            return;
        }

        if (SubscribeManager.Instance.IsRewardItem() && SubscribeManager.Instance.RewardStageItem == m_items[i])
        {
            m_itemNumLabels[i].gameObject.SetActive(false);
            m_itemState[i].spriteName = "CheckSelectFree";
            m_itemState[i].MakePixelPerfect();
            return;
        }

        if (ItemTimeLimitManager.Instance.IsItemLimitActive(PurchasedItem.ItemPreGame_AddEatColor) && m_items[i] == PurchasedItem.ItemPreGame_AddEatColor)
        {
            m_itemNumLabels[i].gameObject.SetActive(false);
            m_itemState[i].spriteName = "CheckSelectFree";
            m_itemState[i].MakePixelPerfect();
            return;
        }

        // Owned count of this slot's item from GameUserItemManager, which decides between the
        // number and the "+" label.
        int count = GameUserItemManager.Instance.GetItemCount(m_items[i]);

        m_itemNumLabels[i].text = count.ToString();

        m_itemButtons[i].enabled = true;
        // The button's normal sprite is named after the PurchasedItem enum member, so the sprite
        // atlas must contain a sprite with each item's enum name.
        m_itemButtons[i].normalSprite = Enum.GetName(typeof(PurchasedItem), m_items[i]);

        m_itemButtons[i].enabled = true;
        m_itemButtons[i].normalSprite = Enum.GetName(typeof(PurchasedItem), m_items[i]);
        m_itemState[i].gameObject.SetActive(true);
        m_itemNumLabels[i].gameObject.SetActive(true);
        // "+" is the default label and stays when none are owned; the count>0 branch overwrites
        // it.
        m_itemNumLabels[i].text = "+";

        // With stock, a selected slot hides the number and shows CheckSelect, while an unselected
        // one shows the number on CheckBg. With zero stock the slot shows "+" on CheckBg even when
        // StartStageItem holds the item.
        if (count > 0)
        {
            m_itemNumLabels[i].text = count.ToString();
            if (GlobalVars.StartStageItem[i] == PurchasedItem.None)
            {
                m_itemNumLabels[i].gameObject.SetActive(true);
                m_itemState[i].spriteName = "CheckBg";
            }
            else
            {
                m_itemNumLabels[i].gameObject.SetActive(false);
                m_itemState[i].spriteName = "CheckSelect";
            }

            m_itemState[i].MakePixelPerfect();
        }
        else
        {
            m_itemState[i].spriteName = "CheckBg";
            m_itemState[i].MakePixelPerfect();
        }
    }

    public void RefreshFriendsRank()
    {
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess
                && GlobalVars.CurAppFlow != TAppFlow.RiddleScreen
                && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            UIRankBottom rank = m_popBottom as UIRankBottom;
        }   
    }

    /// <summary>
    /// Shows the window's whole UI object; HideEffect below hides it again.
    /// </summary>
    public void ShowEffect()
    {
        mUIObject.gameObject.SetActive(true);
    }

    public void HideEffect()
    {
        mUIObject.gameObject.SetActive(false);
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    /// <summary>
    /// When the "StageBoard" show effect finishes, the collect targets fly in one by one, then each
    /// earned star flies in. Other effect names only reach the base handler.
    /// </summary>
    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);

        if (effectName == "StageBoard")
        {
            for (int i = 0; i < m_collectcount; i++)
            {
                // The loop variable is copied because the callback runs later; capturing i
                // directly would make every callback read its final value.
                int j = i;

                FlyEffectManager.Singleton.AddTweenerAnim("UICollectTarget", m_collectTarget[i], delegate ()
                {
                    m_collectTarget[j].gameObject.SetActive(true);
                });
            }

            if (m_starCount > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    UISprite star = this.GetChildComponent<UISprite>("Star" + (i + 1));
                    if (m_starCount > i)
                    {
                        // Stars are staggered by 0.15 seconds, so three stars start at 0, 0.15 and
                        // 0.30. The star flash turns on only when all three stars are earned.
                        FlyEffectManager.Singleton.AddTweenerAnim("StageInfoStar1", star.transform, i * 0.15f, delegate ()
                        {
                            star.gameObject.SetActive(true);

                            if (m_starCount >= 3)
                                m_starFlashTrans.gameObject.SetActive(true);
                        });
                    }
                }
            }
        }
    }

  

    /// <summary>
    /// Hides the current bottom window and shows the new one from the hide callback. m_popBottom is
    /// replaced at once, so a later OnHide targets the new window, and there must already be a
    /// bottom window to hide.
    /// </summary>
    public void ChangeBottom(UIWindow window)
    {
        m_popBottom.HideWindow(() =>
        {
            window.ShowWindow();
        }
        );

        m_popBottom = window;
    }

    /// <summary>
    /// Picks the bottom window from login state, flow, progress and DB keys. Online with at most 12
    /// stages, the gift guide shows when it is enabled, the current stage is 12 or lower and
    /// "JumpGiftGuide" is not set; above 29 stages the time-stage window shows if active. Offline,
    /// the guide needs the "GuideRewardLevel" key instead and the time stage needs more than 30
    /// stages. Example: 30 available stages with an active time stage gives the time-stage window
    /// online and none offline.
    /// </summary>
    void SetUpBottomUI()
    {
        m_popBottom = null;

        // Festival mode never shows a bottom window; m_popBottom was already cleared above.
        if (FestivalManager.Instance.isFestivalMode)
            return;

        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
            {
                if (LocalUser.Current.StageAvailableCount <= 12)
                {
                    if ( GameEnviroment.Instance.OpenGiftGuide
                        && GlobalVars.CurStageNum <= 12
                        && !DB.HasKey("JumpGiftGuide"))
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                    }
                }
                else
                {
                    if(LocalUser.Current.StageAvailableCount > 29 && TimeStageManager.Instance.Active)
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UITimeStage>();
                    }
                }
            }
            else
            {
                m_popBottom = null;
            }
        }
        else
        {
            if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
            {
                if (LocalUser.Current.StageAvailableCount <= 12)
                {
                    if (GameEnviroment.Instance.OpenGiftGuide
                        && GlobalVars.CurStageNum <= 12
                        && DB.HasKey("GuideRewardLevel"))
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                    }
                    else
                    {
                        m_popBottom = null;
                    }
                }
                else if (LocalUser.Current.StageAvailableCount > 30)
                {
                    if (TimeStageManager.Instance.Active)
                    {
                        m_popBottom = UIWindowManager.Singleton.GetUIWindow<UITimeStage>();
                    }
                    else
                    {
                        m_popBottom = null;
                    }
                }
                else
                {
                    m_popBottom = null;
                }
            }
        }
    }

    /// <summary>
    /// Chooses the sub-windows first and loads stage data, then lays out labels, boards, stars,
    /// item slots and collect targets. The chosen sub-windows are shown only at the end.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        SetUpBottomUI();
        SetTipWindow();

        if (FestivalManager.Instance.isFestivalMode)
		{
            // Festival and riddle flows always build fresh stage data.
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadCurrentFestivalStage();
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            GlobalVars.CurStageData = StageData.CreateStageData();
            GlobalVars.CurStageData.LoadCurrentRiddleStage();
        }
        else
        {
            // The normal flow reloads only when no data is loaded or the loaded stage number
            // differs from CurStageNum.
            if (GlobalVars.CurStageData == null || GlobalVars.CurStageData.LoadedStageNum != GlobalVars.CurStageNum)
            {
                GlobalVars.CurStageData = StageData.CreateStageData();
                GlobalVars.CurStageData.LoadCurrentStage();
            }
        }

        RefreshGiftAD();

        // Fires the Stage2Clicked starter step while exactly two stages are available.
        if(LocalUser.Current.StageAvailableCount == 2)
        {
            GlobalVars.InvokeStarterStep(StarterStep.Stage2Clicked);
        }

        // Re-arms the play, close and item buttons for this showing.
        m_hasClickPlay = false;

        if (GlobalVars.CurStageData != null)
        {
            UILabel stageLabel = this.GetChildComponent<UILabel>("StageLabel");

            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                // The label uses the riddle sub-level in riddle flows, the festival stage id in
                // festival mode, and otherwise the current stage number in Chinese numerals.
                stageLabel.text = "谜题" + RiddleManager.Singleton.CurSubLevel.ToString();
            }
            else if (FestivalManager.Instance.isFestivalMode)
            {
                stageLabel.text = "第 " + FestivalManager.Instance.GetCurrentStageId() + " 关";
            }
            else
            {
                if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
                {
                    stageLabel.text = "第 " + StringHelper.GetChineseNumber(GlobalVars.CurStageNum) + " 关";
                }
                else
                {
                    stageLabel.text = "第 " + StringHelper.GetChineseNumber(GlobalVars.CurStageNum) + " 关";
                }

                
            }
        }

        m_playBtn.pixelSnap = true;

        // A stage counts as hard when its number appears in CapsConfig.HardStages; riddle flows
        // never take the hard layout.
        if ((GlobalVars.CurAppFlow != TAppFlow.RiddleScreen
                && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
                && CapsConfig.HardStages.Count(p => p.StageNum == GlobalVars.CurStageNum) > 0)
        {
            if (!FestivalManager.Instance.isFestivalMode)
            {
                // A hard normal stage uses StarBoard1, the "title-difficult" title, the devil play
                // button and no riddle panel; the DessertCrush skin also swaps the window
                // background to "BoardMain".
                this.GetChildComponent<Transform>("StarBoard").gameObject.SetActive(false);
                this.GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(true);
                activityStarsBoard.SetActive(false);
                m_titleImg.gameObject.SetActive(true);
                if(m_activityTitleImg != null)
                    m_activityTitleImg.gameObject.SetActive(false);
                m_titleImg.spriteName = "title-difficult";
                m_playBtn.normalSprite = "btn-play-devil";
                SetRiddleVisible(false);

                if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
                {
                    UISprite windowBg = this.GetChildComponent<UISprite>("WindowBg");
                    windowBg.spriteName = "BoardMain";
                }
            }
            else
            {
                // Hard festival stages show the activity star board and title, with the normal
                // play button.
                activityStarsBoard.SetActive(true);
                this.GetChildComponent<Transform>("StarBoard").gameObject.SetActive(false);
                this.GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(false);
                m_titleImg.spriteName = "BoardTitleLevel";
                m_playBtn.normalSprite = "BtnPlay";
                m_titleImg.gameObject.SetActive(false);
                if (m_activityTitleImg != null)
                    m_activityTitleImg.gameObject.SetActive(true);
                if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                    SetRiddleVisible(true);
                else
                    SetRiddleVisible(false);

                if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
                {
                    UISprite windowBg = this.GetChildComponent<UISprite>("WindowBg");
                    windowBg.spriteName = "BoardStart";
                }
            }
        }
        else
        {
            // Non-hard stages pick the activity board and title in festival mode and the regular
            // StarBoard and level title otherwise; the riddle panel follows the flow.
            if (FestivalManager.Instance.isFestivalMode)
            {
                activityStarsBoard.SetActive(true);
                this.GetChildComponent<Transform>("StarBoard").gameObject.SetActive(false);
                this.GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(false);
                m_titleImg.gameObject.SetActive(false);
                if (m_activityTitleImg != null)
                    m_activityTitleImg.gameObject.SetActive(true);
            }
            else
            {
                activityStarsBoard.SetActive(false);
                this.GetChildComponent<Transform>("StarBoard").gameObject.SetActive(true);
                this.GetChildComponent<Transform>("StarBoard1").gameObject.SetActive(false);
                m_titleImg.gameObject.SetActive(true);
                m_titleImg.spriteName = "BoardTitleLevel";
                if (m_activityTitleImg != null)
                    m_activityTitleImg.gameObject.SetActive(false);

            }
            m_playBtn.normalSprite = "BtnPlay";
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                SetRiddleVisible(true);
            else
                SetRiddleVisible(false);

            if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
            {
                UISprite windowBg = this.GetChildComponent<UISprite>("WindowBg");
                windowBg.spriteName = "BoardStart";
            }
        }

        if (GameEnviroment.Instance.CurSkin != SkinName.DessertCrush)
        {
            m_titleImg.MakePixelPerfect();
        }

        m_starFlashTrans.gameObject.SetActive(false);

        // The star count comes from riddle, festival or normal progress. Ids are 1-based, so stage
        // 5 reads StageStars[4].
        m_starCount = 0;

        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                m_starCount = LocalUser.Current.RiddleStars[RiddleManager.Singleton.GetCurrentRiddleId() - 1];
            }
            else if (FestivalManager.Instance.isFestivalMode)
            {
                m_starCount = FestivalManager.Instance.CurrentActivity.GetStageStars(FestivalManager.Instance.GetCurrentStageId() - 1);
            }
            else
            {
                m_starCount = LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1];
            }
        }

        // Each star slot above m_starCount has its sprite disabled and its horn shown instead. For
        // example, 2 stars enable Star1 and Star2 and show Horn3.
        if(FestivalManager.Instance.isFestivalMode)
        {
            activityStarsPanel.SetActive(true);
            this.GetChildComponent<Transform>("StarPanel").gameObject.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                UISprite star = this.GetChildComponent<UISprite>("ActivityStar" + (i + 1));
                if (m_starCount > i)
                {
                    star.gameObject.SetActive(true);
                    star.enabled = true;
                    if (m_horns[i] != null)
                        m_horns[i].gameObject.SetActive(false);
                }
                else
                {
                    star.enabled = false;
                    if (m_horns[i] != null)
                        m_horns[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            activityStarsPanel.SetActive(false);
            this.GetChildComponent<Transform>("StarPanel").gameObject.SetActive(true);
            for (int i = 0; i < 3; i++)
            {
                UISprite star = this.GetChildComponent<UISprite>("Star" + (i + 1));
                if (m_starCount > i)
                {
                    star.gameObject.SetActive(true);
                    star.enabled = true;
                    if (m_horns[i] != null)
                        m_horns[i].gameObject.SetActive(false);
                }
                else
                {
                    star.enabled = false;
                    if (m_horns[i] != null)
                        m_horns[i].gameObject.SetActive(true);
                }
            }
        }


        // Item slots and collect targets are laid out only when stage data exists.
        if (GlobalVars.CurStageData != null)
        {
            UISprite item1Icon = this.GetChildComponent<UISprite>("Item1Icon");

            m_items[0] = PurchasedItem.ItemPreGame_PlusStep;
            m_items[1] = PurchasedItem.ItemPreGame_AddEatColor;
            m_items[2] = PurchasedItem.ItemPreGame_AddBomb;

            item1Icon.spriteName = m_items[0].ToString();

            for (int i = 0; i < 3; ++i)
            {
                RefrushItems(i);
            }

            m_collectcount = 0;

            // Hides every target and counts the non-zero ones, setting their icons from the
            // stage's collect colors; the counted targets are revealed later by the fly-in.
            for (int i = 0; i < GlobalVars.CurStageData.CollectCount.Length; i++)
            {
                m_collectTarget[i].transform.gameObject.SetActive(false);

                if (GlobalVars.CurStageData.CollectCount[i] != 0)
                {
                    m_collectcount++;
                    UISprite sprite = m_collectTarget[i].GetComponent<UISprite>();
                    sprite.spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i]);
                }
            }

            // The counted targets are centred on x = 0: one sits at 0, two at ±35, three at -70, 0
            // and 70, and four at -100, -35, 35 and 100.
            if (m_collectcount == 1)
                m_collectTarget[0].localPosition = new Vector3(0, 0, 0);

            if (m_collectcount == 2)
            {
                m_collectTarget[0].localPosition = new Vector3(-35, 0, 0);
                m_collectTarget[1].localPosition = new Vector3(35, 0, 0);
            }

            if (m_collectcount == 3)
            {
                m_collectTarget[0].localPosition = new Vector3(-70, 0, 0);
                m_collectTarget[1].localPosition = new Vector3(0, 0, 0);
                m_collectTarget[2].localPosition = new Vector3(70, 0, 0);
            }

            if (m_collectcount == 4)
            {
                m_collectTarget[0].localPosition = new Vector3(-100, 0, 0);
                m_collectTarget[1].localPosition = new Vector3(-35, 0, 0);
                m_collectTarget[2].localPosition = new Vector3(35, 0, 0);
                m_collectTarget[3].localPosition = new Vector3(100, 0, 0);
            }
        }

        // Sub-windows are shown after the panel's layout is complete.
        if (m_popBottom != null)
        {
            m_popBottom.ShowWindow();
        }

        if (m_popTipWindow != null)
        {
            m_popTipWindow.ShowWindow();
        }

        RefreshFriendsRank();
    }

    /// <summary>
    /// Shows the ad button when the free-item video can play and the target board when it cannot,
    /// so exactly one of them is visible; the gift tips are always hidden.
    /// </summary>
    void RefreshGiftAD()
    {
        bool canPlayAd = GlobalVars.Ads.CanPlayVideo(videoId);

        m_adBtn.gameObject.SetActive(canPlayAd);
        m_targetBoard.gameObject.SetActive(!canPlayAd);

        UIToolkits.SetActive(m_giftTips, false);
    }
    /// <summary>
    /// Applies only while the Game state is current: the normal flow returns to the map, and the
    /// riddle flow returns only when the riddle window is not visible.
    /// </summary>
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();

        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
        {
            if(GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                GameState.Instance.BackToMap();
            }

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                if(!UIWindowManager.Singleton.IsVisible<UIRiddle>())
                {
                    GameState.Instance.BackToMap();
                }
            }
        }
    }
    /// <summary>
    /// Hides the bottom and tip sub-windows along with this panel, and also the mask window.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();

        if (m_popBottom != null)
        {
            m_popBottom.HideWindow();
        }

        if(m_popTipWindow != null)
        {
            m_popTipWindow.HideWindow();
        }

        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow();    
    }

    /// <summary>
    /// The guard flag stops repeated clicks and also blocks close and item toggles until the next
    /// OnShow.
    /// </summary>
    void OnPlayClicked()
    {
        if (m_hasClickPlay)
            return;
        m_hasClickPlay = true;

        // Normal entry goes through HeartManager.EnterStage; festival entry only records
        // first-entry analytics.
        if (!FestivalManager.Instance.isFestivalMode)
        {
            HeartManager.EnterStage();
        }
        else
        {
            FestivalManager.Instance.FirstEnterAnalytics();
        }
        LocalUser.Current.GameStatistics.GetStageStatistics().StartPlay();

        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow();

        // Clears any UsingItem left by OnUseItem opening the get-item window.
        GlobalVars.UsingItem = PurchasedItem.None;

        // From the map, input, music and HUD are shut off and a loading screen runs; its callback
        // switches to the Game state on the next frame and enters the game.
        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Map)
        {
            EnableColliders(false);
            AudioController.StopMusic();
            HudManager.Instance.HideAllItem();
            UILoading.ShowLoading(delegate ()
            {
                BaseApplication.BaseSingleton.ChangeStateNextFrame((int)StateEnum.Game);
                CameraEffectManager.Singleton.EndBlurRapid();
                GlobalVars.EnterGame();
            }
            );


            // CurAppFlow is switched after the loading call: riddle flows become GameMode_Riddle
            // and hide the riddle window, while everything else becomes GameMode_Normal and closes
            // the festival map in festival mode.
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                UIWindowManager.Singleton.GetUIWindow<UIRiddle>().HideWindow();
                GlobalVars.CurAppFlow = TAppFlow.GameMode_Riddle;
            }
            else
            {
                GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
                if(FestivalManager.Instance.isFestivalMode)
                {
                    FestivalManager.Instance.CloseFestivalMap();
                }
            }
        }
        else
        {
            // Already in the Game state, the popup closes and GameLogic is re-initialised with -1
            // to restart the stage in place.
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(false);
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                GameLogic.Singleton.Init(-1);
                GameLogic.Singleton.PlayStartEffect();

                if (FestivalManager.Instance.isFestivalMode)
                {
                    FestivalManager.Instance.CloseFestivalMap();
                }
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GameLogic.Singleton.Init(-1);
                GameLogic.Singleton.PlayStartEffect();
                UIWindowManager.Singleton.GetUIWindow<UIRiddle>().HideWindow();
            }
        }
    }

    /// <summary>
    /// On the first request to show, instantiates the riddle prefab from Resources under StageBoard
    /// with zero position and unit scale. Later calls only toggle it, and hiding before it exists
    /// does nothing.
    /// </summary>
    private void SetRiddleVisible(bool b)
    {
        if(b)
        {
            if (m_riddleUI == null)
            {
                GameObject uiRiddle = GameObject.Instantiate(Resources.Load("UIPerfab/UIStageInfoRiddle")) as GameObject;
                m_riddleUI = uiRiddle.transform;
                m_riddleUI.parent = mUIObject.transform.Find("StageBoard");
                m_riddleUI.localPosition = Vector3.zero;
                m_riddleUI.localScale = Vector3.one;
            }
            m_riddleUI.gameObject.SetActive(true);
        }
        else
        {
            if(m_riddleUI != null)
                m_riddleUI.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the chasing tip only while the chasing event is active in its GetBox state, the
    /// current stage is the newest available one, and festival mode is off.
    /// </summary>
    public void SetTipWindow()
    {
        if (ChasingManager.Instance.IsActive
                && ChasingManager.Instance.State == ChasingManager.ChasingState.GetBox
                && GlobalVars.CurStageNum == LocalUser.Current.StageAvailableCount
                && !FestivalManager.Instance.isFestivalMode)
        {
            m_popTipWindow = UIWindowManager.Singleton.GetUIWindow<UIChasingTip>();
        }
        else
        {
            m_popTipWindow = null;
        }
    }
}
