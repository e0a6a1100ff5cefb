/*
 * Shows a gift-bag popup in one of two layouts, chosen by the bag's PayIndex: an ad-watching
 * layout when it is -1, where each watched video advances a progress bar toward the bag, or a paid
 * layout that animates the gift box opening and the rewards flying out before revealing sale tags.
 * OnShow passes the bag selected by the static popPos to RefreshUI, which fills whichever layout
 * applies and hides the other. OnConfirm either buys directly or, for the ad bag, starts a fly
 * effect whose completion arms the progress animation that OnUpdate runs until it reaches its
 * target and then calls BuyGiftBag.
 */
using System;
using UnityEngine;

public class UIGift : UIWindow
{
    private Transform	m_rewardBoard, m_rewardBoard2;
    private UILabel		m_priceOld, m_priceNow, m_priceSale;
    private UILabel		m_titletxt;
    private UISprite	m_title, m_limitImg;
    private UISprite	m_bg, m_progress;
    private UILabel     m_okText, m_timeCountDown, m_progressTxt;
    private Transform   m_noAds;
    private int		    m_BagId;
    private UIButton    m_watchVideoBtn, m_closeBtn, m_debugBtn;
    /// <summary>
    /// Time at which the paid layout was filled; OnHide compares against it to detect a close
    /// within two seconds.
    /// </summary>
    private float       m_showTime;
    private Transform   m_limitTrans1, m_limitTrans2;
    private TweenScale  m_giftBoxTween;
    private bool m_isPop = true;

    /// <summary>
    /// Cleared by OnBack whenever the window closes through the cancel path.
    /// </summary>
    public static string	analyticsPosition;

    private static System.Random m_seed = new System.Random();

    public override void OnCreate()
    {
        base.OnCreate();
        // Scales the window down on screens shorter than 1136, so a 960-high screen gives 960 /
        // 1136 ≈ 0.845; taller screens keep the scale as it is rather than enlarging.
        var screenPadding = BaseApplication.BaseSingleton.Height / 1136f;
        if(screenPadding < 1f)
        {
            mUIObject.transform.localScale = new Vector3(screenPadding, screenPadding, screenPadding);
        }
        m_debugBtn = this.GetChildComponent<UIButton>("DebugBtn");
        if (m_debugBtn != null)
        {
            // Captured by the click handler, so the index persists between clicks and each press
            // shows the next bag, wrapping back to the first after the last one.
            int giftIndex = 0;
            this.AddChildComponentMouseClick("DebugBtn", () =>
            {
                if (giftIndex >= GiftBagManager.Instance.GiftBags.Count)
                    giftIndex = 0;
                RefreshUI(GiftBagManager.Instance.GiftBags[giftIndex]);
                if(giftIndex < GiftBagManager.Instance.GiftBags.Count)
                    ++giftIndex;
            });
        }
    }

    public void OnBack()
    {
        // The close button is disabled while animations run (until the first reward lands in the
        // paid layout, or during a video confirmation in the ad layout), so back input is ignored
        // until then.
        if(m_closeBtn.isEnabled)
        {
            if(m_callback != null)
            {
                m_callback();
            }
            // The callback is consumed once, so a second close never runs it again.
            m_callback = null;
            analyticsPosition = "";
            // Only closes the popup if this window is the one on top, so a stale back press cannot
            // close some other popup.
            if(BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == this)
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        }
    }

    void RefreshUI(CloudGiftBag giftbag)
    {
        // With no bag to show, the popup is closed instead of being left empty.
        if (giftbag == null)
        {
            LoginState.Instance.ClosePopUpWindow();
            return;
        }
        m_bag = giftbag;
        Transform trans = null;
        // PayIndex -1 marks a bag earned by watching ads rather than paying.
        if (m_bag.PayIndex == -1)
        {
            var normal = this.GetChildComponent<Transform>("Normal");
            normal.gameObject.SetActive(false);
            trans = this.GetChildComponent<Transform>("Ads");
            trans.FindComponent<Transform>("CancelBtn").gameObject.AddChildComponentMouseClick(OnBack);
            trans.FindComponent<Transform>("WatchVideoBtn").gameObject.AddChildComponentMouseClick(OnConfirm);
            m_timeCountDown = trans.FindComponent<UILabel>("TimeCountDown");
            m_watchVideoBtn = trans.FindComponent<UIButton>("WatchVideoBtn");
            m_closeBtn = trans.FindComponent<UIButton>("CancelBtn");
            m_progress = trans.FindComponent<UISprite>("Progress");
            m_progressTxt = trans.FindComponent<UILabel>("ProgressTxt");

            m_closeBtn.isEnabled = true;
            // The watch button is only usable when an ad is ready; the cancel button is usable
            // straight away in this layout.
            m_watchVideoBtn.isEnabled = GiftBagManager.Instance.IsGiftPackAdsReady();
            m_titletxt = trans.FindComponent<UILabel>("TitleTxt");
            m_titletxt.text = m_bag.GiftName;
            m_timeCountDown.text = StringHelper.GetTimeCountDownString(GiftBagManager.Instance.AdsCDTime);

            // Sale doubles as the number of videos required, so with WatchCount 2 and Sale 5 the
            // label reads 2/5 and the bar is filled to 0.4.
            m_progressTxt.text = GiftBagManager.Instance.WatchCount + "/" + (int)m_bag.Sale;
            m_progress.fillAmount = GiftBagManager.Instance.WatchCount / m_bag.Sale;

            var watchmsg = trans.FindComponent<UILabel>("WatchMsg");
            watchmsg.text = "Watch " + (int)m_bag.Sale + " times to get";
            var rewards = trans.FindComponent<UIGroupTransform>("Rewards");
            // There are four fixed reward slots; slots beyond the reward count are hidden.
            for(int i = 0; i < 4; i++)
            {
                var item = trans.FindComponent<Transform>("Item" + (i + 1));
                if(i < m_bag.Rewards.Items.Count)
                {
                    item.gameObject.SetActive(true);
                    var icon = item.FindChild<UISprite>("RewardIcon");
                    switch (m_bag.Rewards.Items[i].Type)
                    {
                        case GameRewardType.Gold:
                            icon.spriteName = "BoxGold";
                            break;
                        case GameRewardType.PetPoint:
                            icon.spriteName = "BoxPetPoint";
                            break;
                        case GameRewardType.Item:
                            if (m_bag.Rewards.Items[i].ItemId != PurchasedItem.Item_InfiniteHeart)
                                icon.spriteName = m_bag.Rewards.Items[i].ItemId.ToString();
                            else
                                icon.spriteName = "Item_InfiniteHeart_3";
                            break;
                    }
                    item.FindChild<UILabel>("Num").text = "x" + m_bag.Rewards.Items[i].Value;
                    item.Find("LimitTimeImg").gameObject.SetActive(m_bag.Rewards.Items[i].TimeLimit > 0);
                }
                else if (item != null)
                {
                    item.gameObject.SetActive(false);
                }
            }
            // Picks a layout group from the reward count: 4 or more uses group 0, 3 uses 1, 2 uses
            // 2, and 1 or none uses 3, so two rewards show Item1 and Item2 in group 2.
            if (m_bag.Rewards.Items.Count >= 4)
                rewards.SetGroup(0);
            else if (m_bag.Rewards.Items.Count == 3)
                rewards.SetGroup(1);
            else if (m_bag.Rewards.Items.Count == 2)
                rewards.SetGroup(2);
            else
                rewards.SetGroup(3);
        }
        else
        {
            var ads = this.GetChildComponent<Transform>("Ads");
            ads.gameObject.SetActive(false);
            trans = this.GetChildComponent<Transform>("Normal");
            trans.FindComponent<Transform>("ConfirmBtn").gameObject.AddChildComponentMouseClick(OnConfirm);

            // The paid layout starts with the close button disabled and the sale texts hidden;
            // they are revealed in order by the tween chain below.
            trans.gameObject.SetActive(true);

            m_closeBtn = trans.FindComponent<UIButton>("CancelBtn");
            var shaker = trans.GetComponent<UIShaker>();

            m_title = trans.FindComponent<UISprite>("Title");
            m_limitImg = trans.FindComponent<UISprite>("BuyLimit");
            m_bg = trans.FindComponent<UISprite>("BG");
            m_noAds = trans.FindComponent<Transform>("AdsBoard");
            m_priceNow = trans.FindComponent<UILabel>("PriceNow");
            m_priceOld = trans.FindComponent<UILabel>("PriceOld");
            m_priceSale = trans.FindComponent<UILabel>("PriceSale");
            m_limitTrans1 = trans.FindComponent<Transform>("LimitImg");
            m_limitTrans2 = trans.FindComponent<Transform>("TopRight");

            m_titletxt = trans.FindComponent<UILabel>("TitleTxt");
            m_okText = trans.FindComponent<UILabel>("OKText");

            m_titletxt.text = m_bag.GiftName;

            m_showTime = Timer.GetSysTimeSinceStartUp();

            var rttt = trans.FindComponent<TweenPosition>("SaleTxt");
            rttt.gameObject.SetActive(false);
            var rt = trans.FindComponent<TweenScale>("SaleImg");
            rt.gameObject.SetActive(false);

            UISprite defaultBG = trans.FindComponent<UISprite>("DefaultBg");
            UITexture downloadBG = trans.FindComponent<UITexture>("DownloadBg");

            m_closeBtn.isEnabled = false;
            m_closeBtn.gameObject.AddChildComponentMouseClick(() =>
            {
                OnBack();
            });

            // A downloaded image, when present, replaces the default background and is sized 30
            // pixels larger than the screen in each dimension.
            if (m_bag.img == null)
            {
                downloadBG.gameObject.SetActive(false);
                defaultBG.gameObject.SetActive(true);
            }
            else
            {
                downloadBG.gameObject.SetActive(true);
                defaultBG.gameObject.SetActive(false);
                downloadBG.mainTexture = m_bag.img;
                downloadBG.width = Screen.width + 30;
                downloadBG.height = Screen.height + 30;
            }

            m_noAds.gameObject.SetActive(false);
            // The remove-ads badge appears only when a threshold above 0.1 is configured, the
            // bag's price reaches it, and remove-ads has not already been bought.
            if (GameEnviroment.Instance.PurchaseRemoveAds > 0.1f && m_bag.Price >= GameEnviroment.Instance.PurchaseRemoveAds && !GlobalVars.Ads.HasBuyRemoveAds)
            {
                m_noAds.gameObject.SetActive(true);
            }
            // Six boards are prepared and all hidden; the one matching the reward count is shown
            // later, so three rewards use RewardBoard3.
            var rewardBoards = new Transform[6];
            for (int i = 0; i < 6; ++i)
            {
                rewardBoards[i] = trans.FindComponent<Transform>("RewardBoard" + (i + 1));
                rewardBoards[i].gameObject.SetActive(false);
            }

            // When the store knows this PayIndex, its price string is shown; otherwise the bag's
            // own Price is formatted locally.
            if (PaymentManager.GetInstance().GetPaymentSubItem(m_bag.PayIndex) != null)
            {
                m_priceNow.text = PaymentManager.GetInstance().GetPaymentSubItem(m_bag.PayIndex).PriceStr;
                m_priceOld.text = Localization.Get("UIGiftOriginPrice") + string.Format(Localization.Get("PriceFormat"), m_bag.OriginalPrice);
            }
            else
            {
                m_priceNow.text = string.Format(Localization.Get("PriceFormat"), m_bag.Price);
                m_priceOld.text = Localization.Get("UIGiftOriginPrice") + string.Format(Localization.Get("PriceFormat"), m_bag.OriginalPrice);
            }
            // Sale is formatted as a whole percentage, so 0.5 displays as 50 percent.
            m_priceSale.text = m_bag.Sale.ToString("P0");
            if (PaymentManager.GetInstance().GetPaymentSubItem(m_bag.PayIndex) != null)
                m_okText.text = PaymentManager.GetInstance().GetPaymentSubItem(m_bag.PayIndex).PriceStr;
            else
                m_okText.text = string.Format(Localization.Get("PriceFormat"), m_bag.Price);

            m_giftBoxTween = trans.FindComponent<TweenScale>("GiftPack");
            var dir = m_giftBoxTween.direction;
            dir = AnimationOrTween.Direction.Forward;
            m_giftBoxTween.ResetToBeginning();

            var giftbox = m_giftBoxTween.GetComponent<UISprite>();
            giftbox.spriteName = "TimeStage_Box3";
            // When the gift box tween finishes, the box switches to its open sprite and each
            // reward flies from the box's screen position to its slot on the chosen board.
            EventDelegate.Set(m_giftBoxTween.onFinished, () =>
            {
                rewardBoards[m_bag.Rewards.Items.Count - 1].gameObject.SetActive(true);
                giftbox.spriteName = "TimeStage_Box3_1";
                var battleTransPos = giftbox.transform.GetUIObjectScreenPos(CurCamera);
                for (int i = 0; i < 6; ++i)
                {
                    var itemTrans = rewardBoards[m_bag.Rewards.Items.Count - 1].Find("RewardItem" + (i + 1));
                    if (i < m_bag.Rewards.Items.Count)
                    {
                        // A per-iteration copy, because the loop variable of a for loop is shared
                        // by all closures and would read as its final value when the fly effects
                        // complete.
                        int tmpIndex = i;

                        itemTrans.gameObject.SetActive(false);
                        var icon = itemTrans.FindChild<UISprite>("RewardIcon");
                        var rewardBuffTime = itemTrans.FindChild<UILabel>("BuffTime");
                        rewardBuffTime.gameObject.SetActive(false);
                        var limitImg = itemTrans.Find("LimitTimeImg");
                        limitImg.gameObject.SetActive(false);

                        switch (m_bag.Rewards.Items[i].Type)
                        {
                            case GameRewardType.Gold:
                                icon.spriteName = "BoxGold";
                                break;
                            case GameRewardType.PetPoint:
                                icon.spriteName = "BoxPetPoint";
                                break;
                            // Infinite-heart rewards show their duration in hours instead of the
                            // time-limit marker used by other items.
                            case GameRewardType.Item:
                                if (m_bag.Rewards.Items[i].ItemId != PurchasedItem.Item_InfiniteHeart)
                                {
                                    limitImg.gameObject.SetActive(m_bag.Rewards.Items[i].TimeLimit > 0);
                                    icon.spriteName = m_bag.Rewards.Items[i].ItemId.ToString();
                                }
                                else
                                {
                                    icon.spriteName = "Item_InfiniteHeart_3";
                                    rewardBuffTime.gameObject.SetActive(true);
                                    rewardBuffTime.text = m_bag.Rewards.Items[i].TimeLimit.ToString() + "h";
                                }
                                break;
                        }

                        itemTrans.FindChild<UILabel>("Num").text = "x" + m_bag.Rewards.Items[i].Value;
                        var rewardScreenPos = itemTrans.GetUIObjectScreenPos(CurCamera);
                        FlyEffectManager.Singleton.AddFlyEffect(
                            EffectSprite.UISingleSpriteOnUI,
                            icon.spriteName,
                            "GiftPackFlyItem",
                            battleTransPos,
                            rewardScreenPos,
                            0, 0, () =>
                            {
                                // Each landing reward enables closing and reveals its slot; only
                                // the last reward starts the chain of sale text tween, then sale
                                // image tween, then a shake.
                                m_closeBtn.isEnabled = true;
                                itemTrans.gameObject.SetActive(true);
                                if (tmpIndex == m_bag.Rewards.Items.Count - 1)
                                {
                                    rttt.gameObject.SetActive(true);
                                    var dir1 = rttt.direction;
                                    dir1 = AnimationOrTween.Direction.Forward;
                                    rttt.ResetToBeginning();
                                    EventDelegate.Set(rttt.onFinished, () =>
                                    {
                                        rt.gameObject.SetActive(true);
                                        var dir2 = rt.direction;
                                        dir2 = AnimationOrTween.Direction.Forward;
                                        rt.ResetToBeginning();
                                        EventDelegate.Set(rt.onFinished, () =>
                                        {
                                            shaker.AddAShake(0.6f, 0.35f, 35);
                                        });
                                        rt.PlayForward();
                                    });
                                    rttt.PlayForward();
                                }
                            });
                    }
                    else if (itemTrans != null)
                    {
                        itemTrans.gameObject.SetActive(false);
                    }
                }
            });
            m_giftBoxTween.PlayForward();
        }
        
    }

    /// <summary>
    /// 当界面显示时
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        // The bag is looked up from popPos, which OnHide resets to None once the window closes.
        RefreshUI(GiftBagManager.Instance.GetCurrent(popPos));
    }

    /// <summary>
    /// 当界面隐藏时
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        m_isPop = true;
        // Closing within two seconds of the paid layout appearing changes the user's pay score.
        if (Timer.GetSysTimeSinceStartUp() - m_showTime < 2)
        {
            LocalUser.Current.ChangePayScore(PayScores.CloseGiftIn2Sec);
        }
        popPos = GiftBagManager.PopPos.None;
    }

    static bool m_hasPopTimeBag = false;
    /// <summary>
    /// Read by OnShow to choose which bag to display.
    /// </summary>
    public static GiftBagManager.PopPos	popPos = GiftBagManager.PopPos.None;

    /// <summary>
    /// Invoked and cleared by OnBack when the window is dismissed.
    /// </summary>
    public static Action m_callback;

    void OnConfirm()
    {
        if(m_bag != null)
        {
            if(m_bag.PayIndex != -1)
            {
                GiftBagManager.Instance.BuyGiftBag();
            }
            else
            {
                // A video can only be confirmed once the ad cooldown has run out; both buttons
                // stay disabled until the progress animation ends.
                if(GiftBagManager.Instance.AdsCDTime == TimeSpan.Zero)
                {
                    m_closeBtn.isEnabled = false;
                    m_watchVideoBtn.isEnabled = false;

                    var battleTransPos = m_watchVideoBtn.transform.GetUIObjectScreenPos(CurCamera);
                    var screenPos = m_progressTxt.transform.GetUIObjectScreenPos(CurCamera);
                    FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, "EndRewardEffect", "GiftGuidFly", battleTransPos, screenPos, 0, 0, () =>
                    {
                        // The target counts the video about to be credited, so with WatchCount 2
                        // and Sale 5 the bar animates to 0.6.
                        m_progressTarget = (GiftBagManager.Instance.WatchCount + 1) / (float)m_bag.Sale;
                        m_refreshProgress = true;
                    });
                }
            }
        }
    }

    /// <summary>
    /// The bag last passed to RefreshUI, used by OnConfirm and OnUpdate to pick the layout
    /// behaviour.
    /// </summary>
    CloudGiftBag    m_bag;
    /// <summary>
    /// Set when the fly effect finishes; OnUpdate grows the progress bar while it is true.
    /// </summary>
    bool            m_refreshProgress;
    float           m_progressTarget;

    public override void OnUpdate()
    {
        base.OnUpdate();
        
        // Only the ad layout has per-frame work: the cooldown label and the progress animation.
        if (m_bag != null && m_bag.PayIndex == -1 && m_timeCountDown != null)
        {
            if(GiftBagManager.Instance.AdsCDTime > TimeSpan.Zero)
            {
                m_timeCountDown.gameObject.SetActive(true);
                m_timeCountDown.text = StringHelper.GetTimeCountDownString(GiftBagManager.Instance.AdsCDTime);
            }
            else
            {
                m_timeCountDown.gameObject.SetActive(false);
            }

            if (!m_refreshProgress)
                return;
            // Fills at two units per second, so going from 0.4 to 0.6 takes 0.1 s; once the target
            // is reached the bar is clamped to it and the purchase is made exactly once.
            m_progress.fillAmount += Time.deltaTime * 2f;
            if(m_progress.fillAmount >= m_progressTarget)
            {
                m_progress.fillAmount = m_progressTarget;
                m_refreshProgress = false;
                GiftBagManager.Instance.BuyGiftBag();
            }
        }
    }
};
