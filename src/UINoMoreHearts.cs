/*
 * Runs the out-of-hearts popup. OnCreate caches child widgets and wires the buttons. OnShow and
 * OnUpdate keep the heart countdown, the item buttons and the video offer in step with
 * HeartManager and the item inventory, and OnHideEffectPlayOver chains the next map popup once the
 * window is gone. Every heart grant (a one-heart item, a full-refill item or a finished rewarded
 * video) adds hearts and then calls RefreshHeartDisplay, so the Play button and boards show the
 * new count. The static ClickedStageNumber carries the stage that Play reopens from the map, and
 * RefreshADBtn must run before OnShow's analytics checks because they read the m_showAD it sets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UINoMoreHearts : UIWindow
{
    private UILabel m_MessageLabel;
    private UILabel m_CountDown;
    private UILabel m_CountDownShadow;
    private UILabel m_AskFriendLabel;
    private UIButton m_askfriendBtn;
    private UIButton m_watchVideoBtn;
    /// <summary>
    /// Panel that RefreshADBtn shows only when no video is offered and hearts are full.
    /// </summary>
    private Transform m_adBoard;
    private UIButton m_askFriendHeartBtn;
    private UISprite m_mapHeartFront;
    private UISprite m_heartLine;
    private UILabel m_heartNum;
    private UILabel m_heartNumShadow;
    private UIButton m_facebookBtn;
    private UIButton m_1HeartBtn;
    private UIButton m_5HeartBtn;
    private UIButton m_playBtn;
    /// <summary>
    /// Burst played when an item grants hearts; OnShow hides it again.
    /// </summary>
    private ParticleSystem m_getHeartParticle;
    /// <summary>
    /// The recovering and max boards are mutually exclusive. RefreshHeartDisplay shows recovering
    /// below max and max otherwise, and OnUpdate reads the max board's active state to detect when
    /// the count crosses max.
    /// </summary>
    private Transform m_heartRecoveringBoard;
    private Transform m_heartMaxBoard;

    /// <summary>
    /// Ad placement id for the free-life video, looked up once in OnCreate and passed to both
    /// CanPlayVideo and ShowVideo.
    /// </summary>
    private string heartVideoId = string.Empty;
    /// <summary>
    /// Incremented after each completed video; once it exceeds 5, RefreshADBtn stops offering the
    /// video.
    /// </summary>
    public int WatchVideoCount = 0;

    public UINoMoreHearts() : base()
    {
        
    }

    public override void OnCreate()
    {
        base.OnCreate();

        // ClickedStageNumber is static, so it is cleared here; -1 keeps the Play handler from
        // opening a stage on the map.
        ClickedStageNumber = -1;

        m_MessageLabel = this.GetChildComponent<UILabel>("MessageLabel");
        m_CountDown = this.GetChildComponent<UILabel>("CountLabel");
        m_CountDownShadow = this.GetChildComponent<UILabel>("CountLabelShadow");
        m_AskFriendLabel = this.GetChildComponent<UILabel>("AskFriendLabel");
        m_mapHeartFront = this.GetChildComponent<UISprite>("HeartFront");
        m_heartLine = this.GetChildComponent<UISprite>("HeartLine");
        m_heartNum = this.GetChildComponent<UILabel>("HeartNum");
        m_heartNumShadow = this.GetChildComponent<UILabel>("HeartNumShadow");
        m_facebookBtn = this.GetChildComponent<UIButton>("FacebookBtn");
        m_watchVideoBtn = this.GetChildComponent<UIButton>("WatchVideoBtn");
        m_playBtn = this.GetChildComponent<UIButton>("PlayGameBtn");
        // Hidden until RefreshADBtn decides a video can be offered.
        m_watchVideoBtn.gameObject.SetActive(false);
        // Play closes this popup first, then reopens the stage info when in the game state, or on
        // the map clicks the remembered stage if one was set.
        AddChildComponentMouseClick("PlayGameBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
                GameState.Instance.PopUpStageInfo();
            else if (UINoMoreHearts.ClickedStageNumber > -1)
                MapController.Instance.ClickStage(UINoMoreHearts.ClickedStageNumber);
        });

        m_1HeartBtn = this.GetChildComponent<UIButton>("Heart1Btn");
        m_5HeartBtn = this.GetChildComponent<UIButton>("Heart5Btn");
        m_getHeartParticle = this.GetChildComponent<ParticleSystem>("HeartFullEffect");
        m_heartRecoveringBoard = this.GetChildComponent<Transform>("HeartRecovering");
        m_heartMaxBoard = this.GetChildComponent<Transform>("HeartMax");

        AddChildComponentMouseClick("Heart1Btn", () =>
        {
            GlobalVars.ResourceSource = "NoMoreHeart";
            // UseItem reports whether an owned item was consumed; on false, UsingItem is set to
            // this item before the item purchase window opens.
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_AddOneHeart, 1))
            {
                AudioController.Play("Purchase");
                HeartManager.AddHeart(1);
                // Remembering the current stage lets the Play button, which RefreshHeartDisplay
                // now shows because hearts are above zero, open that stage from the map.
                ClickedStageNumber = GlobalVars.CurStageNum;
                m_getHeartParticle.gameObject.SetActive(true);
                m_getHeartParticle.Play(true);
                RefreshHeartDisplay();
            }
            else
            {
                GlobalVars.UsingItem = PurchasedItem.Item_AddOneHeart;
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });

        AddChildComponentMouseClick("Heart5Btn", () =>
        {
            GlobalVars.ResourceSource = "NoMoreHeart";
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.Item_Hearts, 1))
            {
                AudioController.Play("Purchase");
                m_getHeartParticle.gameObject.SetActive(true);
                m_getHeartParticle.Play(true);
                ClickedStageNumber = GlobalVars.CurStageNum;
                // Adds MaxHeartCount hearts in one call rather than one.
                HeartManager.AddHeart(HeartManager.MaxHeartCount);
                RefreshHeartDisplay();
            }
            else
            {
                GlobalVars.UsingItem = PurchasedItem.Item_Hearts;
                BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UIGetItem>());
            }
        });

        m_adBoard = this.GetChildComponent<Transform>("AdBoard");
        m_askFriendHeartBtn = this.GetChildComponent<UIButton>("AskFriendHeartBtn");

        // Both start hidden; RefreshHeartDisplay and RefreshADBtn turn them on when the state
        // allows.
        m_askFriendHeartBtn.gameObject.SetActive(false);
        m_adBoard.gameObject.SetActive(false);

        // Closing while in the game state also leaves the level for the map; on the map, the popup
        // only closes.
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
            {
                GameState.Instance.BackToMap();
            }
        });

        AddChildComponentMouseClick("GotoStoreBtn", () =>
        {
            GlobalVars.ResourceSource = "NoMoreHeart";
            // Opens the coin tab of the store through LoginState during login and through
            // GameState otherwise.
            if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Login)
            {
                LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
            else
            {
                GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN);
            }
        });

        AddChildComponentMouseClick("FacebookBtn", () => { });
        heartVideoId = GameEnviroment.Instance.GetAdsId(PlacementID.freeLife);
        AddChildComponentMouseClick("WatchVideoBtn", () =>
        {
            GlobalVars.ResourceSource = "WatchVideo";
            UIADVideoTip videoTip = UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>();
            // The tip shows first, and the video plays only from its confirm callback; the reward
            // code below runs only from ShowVideo's completion callback.
            videoTip.ShowADTip(() =>
            {
                GlobalVars.Ads.ShowVideo(delegate ()
                {
                    WatchVideoCount++;
                    string soure = string.Empty;
                    if (GameEnviroment.Instance.OpenUpltvCloud)
                    {
                        System.DateTime now = System.DateTime.Now;
                        string key = "firstViewHeartAd";
                        DateTime minValue = System.DateTime.MinValue;
                        // Once a day the video grants an infinite-heart item instead of one heart.
                        // The stored tick of the last such grant defaults to DateTime.MinValue, so
                        // the first view ever qualifies. A view 25 hours after the last grant
                        // qualifies again, while one 23 hours after gives a single heart.
                        if ((now - new System.DateTime(DB.GetLong(key, minValue.Ticks))).TotalDays >= 1)
                        {
                            DB.SetLong("firstViewHeartAd", System.DateTime.Now.Ticks);
                            soure = "UIGotHeartLimit";
                            GameUserItemManager.Instance.AddItem(PurchasedItem.Item_InfiniteHeart, 1, 1);
                            if (GameEnviroment.Instance.EnableGA)
                                UnityEngine.Analytics.AnalyticsEvent.Custom("Ads:GetLimitHeart");
                            HudManager.Instance.FlyItem(PurchasedItem.Item_InfiniteHeart, m_mapHeartFront.transform, 1);
                        }
                        else
                        {
                            soure = "UIGotHeart";
                            HeartManager.AddHeart(1);
                            if (GameEnviroment.Instance.EnableGA)
                                UnityEngine.Analytics.AnalyticsEvent.Custom("Ads:GetHeart");
                        }
                    }
                    else
                    {
                        soure = "UIGotHeart";
                        HeartManager.AddHeart(1);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                        }
                    }

                    UIMessageBox.Show("数据为空", true, null, "通知");
                    // Stores the watch time both on the user and in DB, then refreshes, so the
                    // video button and heart widgets reflect the new count.
                    LocalUser.Current.LastWatchHeartVideoTick = System.DateTime.Now.Ticks;
                    DB.SetLong("LastWatchHeartVideoTickL", LocalUser.Current.LastWatchHeartVideoTick);
                    RefreshADBtn();
                    RefreshHeartDisplay();
                }, heartVideoId);
            }, Localization.Get("TitleFreeHeart"), Localization.Get("WatchGetHeart"), "Item_AddOneHeart", false);
        });

        AddChildComponentMouseClick("AskFriendHeartBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().ShowFriendRequestUI();
        });

        m_askfriendBtn = this.GetChildComponent<UIButton>("AskfriendsBtn");

        UISprite adBoard = this.GetChildComponent<UISprite>("AdBoard");
    }

    /// <summary>
    /// Syncs widgets with the heart count and item stock. Play shows only with hearts and a stage
    /// to return to, meaning the game state or a remembered map stage. Ask-friend shows when Play
    /// is hidden and cloud login succeeded. Each buy button switches between using an owned item
    /// and buying one. It is called from OnShow, after heart grants, and by OnUpdate when the count
    /// crosses max.
    /// </summary>
    void RefreshHeartDisplay()
    {
        //play button
        if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game || UINoMoreHearts.ClickedStageNumber > -1)
        {
            if (HeartManager.HeartCount > 0)
            {
                m_playBtn.gameObject.SetActive(true);
                m_askFriendHeartBtn.gameObject.SetActive(false);
            }
            else
            {
                m_playBtn.gameObject.SetActive(false);
                // With zero hearts, ask-friend is only turned on here, never off; if the login
                // check fails, it keeps whatever state it had.
                if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                    m_askFriendHeartBtn.gameObject.SetActive(true);
            }
        }
        else
        {
            m_playBtn.gameObject.SetActive(false);
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                m_askFriendHeartBtn.gameObject.SetActive(true);
        }

        //heart recovering
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            m_heartMaxBoard.gameObject.SetActive(false);
            m_heartRecoveringBoard.gameObject.SetActive(true);
        }
        else
        {
            m_heartMaxBoard.gameObject.SetActive(true);
            m_heartRecoveringBoard.gameObject.SetActive(false);
        }

        //buy hearts
        UILabel hBtnLabel = UIToolkits.FindComponent<UILabel>(m_1HeartBtn.transform, "Label");
        int itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
        // With stock, the button uses the item and is disabled and dimmed to 0.5 alpha at full
        // hearts. Without stock it turns orange to buy, and its enabled flag and alpha are left as
        // they were.
        if (itemCount > 0)
        {
            hBtnLabel.text = "使用";

            // The JewelMania skin has its own mid button sprite.
            if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
                m_1HeartBtn.normalSprite = "BtnMid1";
            else
                m_1HeartBtn.normalSprite = "BtnMid";

            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_1HeartBtn.transform, 1);
                m_1HeartBtn.enabled = true;
            }
            else
            {
                m_1HeartBtn.enabled = false;
                SetButtonAlpha(m_1HeartBtn.transform, 0.5f);
            }
        }
        else
        {
            hBtnLabel.text = "购买";
            m_1HeartBtn.normalSprite = "BtnMidOrange";
        }

        // Same rules for the full-refill button.
        hBtnLabel = UIToolkits.FindComponent<UILabel>(m_5HeartBtn.transform, "Label");
        itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
        if (itemCount > 0)
        {
            hBtnLabel.text = "使用";

            if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
                m_5HeartBtn.normalSprite = "BtnMid1";
            else
                m_5HeartBtn.normalSprite = "BtnMid";

            if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
            {
                SetButtonAlpha(m_5HeartBtn.transform, 1);
                m_5HeartBtn.enabled = true;
            }
            else
            {
                m_5HeartBtn.enabled = false;
                SetButtonAlpha(m_5HeartBtn.transform, 0.5f);
            }
        }
        else
        {
            hBtnLabel.text = "购买";
            m_5HeartBtn.normalSprite = "BtnMidOrange";
        }

        // Stock badges show the count only when at least one item is owned.
        UILabel item1Count = this.GetChildComponent<UILabel>("FreeItem1");
        itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
        if (itemCount > 0)
        {
            item1Count.text = itemCount.ToString();
            item1Count.gameObject.SetActive(true);
        }
        else
        {
            item1Count.gameObject.SetActive(false);
        }
        UILabel item5Count = this.GetChildComponent<UILabel>("FreeItem5");
        itemCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts);
        if (itemCount > 0)
        {
            item5Count.gameObject.SetActive(true);
            item5Count.text = itemCount.ToString();
        }
        else
        {
            item5Count.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the alpha on each widget FindComponents collects under the transform, so labels and
    /// sprites dim together.
    /// </summary>
    void SetButtonAlpha(Transform trans, float alpha)
    {
        List<UIWidget> ws = new List<UIWidget>();
        UIToolkits.FindComponents<UIWidget>(trans, ws);
        foreach (UIWidget w in ws)
            w.alpha = alpha;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (HeartManager.HeartCount < HeartManager.MaxHeartCount)
        {
            // Example: an interval of 1800 s and a 600 s span give timeoutseconds 1200, shown as
            // 00:20:00, and fillAmount (1800-1200)/1800 ≈ 0.33.
            int heartInterval = (int)HeartManager.GetHeartInterval();
            int timeoutseconds = heartInterval - (int)HeartManager.GetNextHeartSpan().TotalSeconds;
            int minute = timeoutseconds / 60;
            int second = timeoutseconds % 60;

            m_mapHeartFront.fillAmount = (float)(heartInterval - timeoutseconds) / (float)heartInterval;

            if (!m_heartLine.isVisible)
            {
                m_heartLine.gameObject.SetActive(true);
            }
            // The line follows the fill height. At fill 0.33, Y is -72+144*0.33 ≈ -24 and the X
            // scale is 0.1+1.3*0.33 ≈ 0.53.
            m_heartLine.LocalPositionY(Mathf.Lerp(-72, 72, m_mapHeartFront.fillAmount));
            if (m_mapHeartFront.fillAmount < 0.31)
            {
                // Mathf.Lerp clamps t to 0..1, so X moves from 25 to 7 as fill goes from 0 to 0.13
                // and stays at 7 up to 0.31.
                m_heartLine.LocalPositionX(Mathf.Lerp(25, 7, m_mapHeartFront.fillAmount / 0.13f));
            }
            else
            {
                m_heartLine.LocalPositionX(7);
            }
            m_heartLine.transform.LocalScaleX(Mathf.Lerp(0.1f, 1.4f, m_mapHeartFront.fillAmount));


            m_CountDown.text = "00:" + minute.ToString("D2") + ":" + second.ToString("D2");
            m_MessageLabel.text = "距离下个体力恢复时间";

            // Refreshes only while the max board is still shown, so the refresh happens on the
            // frame hearts drop below max rather than every frame; the else branch handles the
            // reverse crossing.
            if (m_heartMaxBoard.gameObject.activeSelf)
            {
                RefreshHeartDisplay();
            }
        }
        else
        {
            if (!m_heartMaxBoard.gameObject.activeSelf)
            {
                RefreshHeartDisplay();
            }
        }
        // Shadow and count labels update every frame, whether or not hearts are recovering.
        m_CountDownShadow.text = m_CountDown.text;
        m_heartNum.text = HeartManager.HeartCount.ToString();
        m_heartNumShadow.text = HeartManager.HeartCount.ToString();
    }

    /// <summary>
    /// Set by RefreshADBtn; OnShow reads it for analytics, so RefreshADBtn must run first.
    /// </summary>
    bool m_showAD;
    /// <summary>
    /// Offers the video only if hearts are not full, no heart items are owned, coins are 400 or
    /// fewer and at most 5 videos were watched. It then also requires a playable video, a non-payer
    /// user and exactly zero hearts. Example: 0 hearts, no items, 300 coins, 2 videos and a ready
    /// ad shows it; 401 coins hides it.
    /// </summary>
    private void RefreshADBtn()
    {
        m_showAD = false;
        if (HeartManager.IsFullHeart()
            || GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0
            || GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0
            || LocalUser.Current.Coins > 400
            || WatchVideoCount > 5)
        {
            m_showAD = false;
        }
        else if (GlobalVars.Ads.CanPlayVideo(heartVideoId) && LocalUser.Current.GetPayLevel() != PayLevel.Payer && HeartManager.HeartCount == 0)
            m_showAD = true;

        if (m_showAD)
        {
            m_watchVideoBtn.gameObject.SetActive(true);
            m_adBoard.gameObject.SetActive(false);
            // Uses the same daily check as the video callback, so the text matches the reward the
            // next view gives.
            if (GameEnviroment.Instance.OpenUpltvCloud)
            {
                System.DateTime now = System.DateTime.Now;
                string key = "firstViewHeartAd";
                DateTime minValue = System.DateTime.MinValue;
                if ((now - new System.DateTime(DB.GetLong(key, minValue.Ticks))).TotalDays >= 1)
                {
                    this.GetChildComponent<UILabel>("WatchVideoText").text = Localization.Get("UIWatchVideoClick1");
                }
                else
                {
                    this.GetChildComponent<UILabel>("WatchVideoText").text = Localization.Get("UIWatchVideoClick");
                    this.GetChildComponent<UILabel>("VideoBtnTxt").text = Localization.Get("UIWatchAdToGetHeart");

                }
            }
            
        }
        else
        {
            m_watchVideoBtn.gameObject.SetActive(false);
            // With no video offered, the ad board appears only at full hearts.
            if (HeartManager.IsFullHeart())
            {
                m_adBoard.gameObject.SetActive(true);
            }
            else
            {
                m_adBoard.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides widgets left from earlier shows and refreshes. Statistics and analytics then run only
    /// when the user has zero hearts.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        m_getHeartParticle.gameObject.SetActive(false);
        m_askfriendBtn.gameObject.SetActive(false);
        m_AskFriendLabel.gameObject.SetActive(false);

        RefreshADBtn();
        RefreshHeartDisplay();

        if (HeartManager.HeartCount != 0)
            return;

        // Statistics count only while NoMoreHeartState is false, and setting it stops repeat
        // counting. Users with heart items are counted first; otherwise users with more coins than
        // the one-heart item's price are counted.
        if (GlobalVars.NoMoreHeartState == false)
        {
            GlobalVars.NoMoreHeartState = true;

            if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0 ||
                GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
            {
                LocalUser.Current.GameStatistics.NoHeartWithItemCount++;
            }
            else if (LocalUser.Current.Coins > GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
            {
                LocalUser.Current.GameStatistics.NoHeartWithCoinsCount++;
            }
        }

        if (GameEnviroment.Instance.EnableGA)
            UnityEngine.Analytics.AnalyticsEvent.Custom("UI:NoMoreHeart Pop");

        // Extra event for users with no video offer, fewer coins than the price of
        // CapsConfig.GameItems[21], and no heart items of either kind.
        if (GameEnviroment.Instance.EnableGA && !m_showAD && LocalUser.Current.Coins < CapsConfig.GameItems[21].Price)
        {
            int oneHeartCount = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
            if (oneHeartCount + GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) == 0)
                UnityEngine.Analytics.AnalyticsEvent.Custom("UI:MoreHeart Pop and No Coins and Items");
        }

    }

    /// <summary>
    /// After the hide animation, and only in the map flow, chains the next popup. With no hearts it
    /// shows the login gift bag and tries a challenge, falling back to activities; with hearts it
    /// goes straight to activities.
    /// </summary>
    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        if (GlobalVars.CurAppFlow != TAppFlow.Map)
            return;

        if (HeartManager.HeartCount <= 0)
        {
            MapPopManager.PopGiftBag(GiftBagManager.PopPos.Login);
            if (!MapPopManager.PopStartChallengeFromNormalGame())
                MapPopManager.PopActivite();
        }
        else
        {
            MapPopManager.PopActivite();
        }
    }

    /// <summary>
    /// Stage for Play to reopen from the map; -1 means none. Being static, it is shared by all
    /// instances and kept between shows.
    /// </summary>
    public static int ClickedStageNumber = -1;
}
