/*
 * Drives a three-tab store window with a gift-pack list, an item grid and a coin-package grid;
 * SetTab shows one panel, hides the other two, refreshes the shown one and records the selected
 * tab. OnCreate must run first: it parses the StoreSetting table into m_configs, builds the
 * filtered item list, finds the panel and tab nodes, wires the fixed buttons and takes the row
 * templates that RefreshItems and RefreshGiftBag clone. Gift-pack purchases go through BuyGiftBag,
 * which stores the chosen bag and callback in fields that ProcessBuyGiftBag later reads to grant
 * rewards, count the purchase and, for time-limited bags, refresh the coin buttons. OnShow and
 * OnHide bracket each visit: they record the coin balance and the show time, so the close button
 * can react to an unchanged balance and OnHide to a very short visit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Analytics;


public class UIStore : UIWindow
{
    /// <summary>
    /// Tab choices for SetTab; any value other than GIFT or ITEM, NONE included, falls through to
    /// the coin panel there.
    /// </summary>
    public enum StoreTab
    {
        GIFT,
        ITEM,
        COIN,
        NONE,
    }

    float m_lastConnectTime = 0;
    #region 控制家族

    /// <summary>
    /// Panel roots found under the Other child in OnCreate; SetTab keeps exactly one of the item,
    /// gold and gift panels active.
    /// </summary>
    Transform m_itemTrans;
    Transform m_goldTrans;
    Transform m_giftTrans;
    Transform m_timeGiftBagBtn;
    Transform m_body;
    /// <summary>
    /// Tab buttons matched to GIFT, ITEM and COIN in that order; SetTab swaps their sprites or
    /// plays their scale tweens to mark the selected one.
    /// </summary>
    UIButton m_tab1;
    UIButton m_tab2;
    UIButton m_tab3;
    /// <summary>
    /// Heart icons in the gold panel, shown or hidden together with the HeartTips node by
    /// RefreshGold.
    /// </summary>
    List<UISprite> m_heartIconList = new List<UISprite>();
    TweenPosition m_slidePos;
    /// <summary>
    /// Six slots, filled in OnCreate from BuyItem1Btn to BuyItem6Btn in the gold panel.
    /// </summary>
    Transform[] m_coinBtnList = new Transform[6];
    /// <summary>
    /// Gift-pack rows; the first entry is the template that RefreshGiftBag clones when more bags
    /// are listed than rows exist.
    /// </summary>
    List<Transform> m_giftBagList = new List<Transform>();
    /// <summary>
    /// Store items sorted by StoreOrder, built once in OnCreate and laid out by RefreshItems in the
    /// same order.
    /// </summary>
    private List<GameItem> m_storeItems;
    TweenAlpha m_wifiAlpha;
    UILabel m_videoCountDownLabel;
    /// <summary>
    /// Last value of the WatchVideoAD server flag, read again on each RefreshWatchVideoBtn call.
    /// </summary>
    int m_watchVideoAD = 0;

    /// <summary>
    /// Compared against Timer.GetSysTimeSinceStartUp in RefreshWatchVideoBtn to decide whether the
    /// video cooldown has passed.
    /// </summary>
    public double LastWatchVideoTime = 0;
    /// <summary>
    /// Time when OnShow ran; OnHide subtracts it to measure how long the store stayed open.
    /// </summary>
    float m_showTime = 0;
    UILabel m_timePackCountDown;
    /// <summary>
    /// Bag and callback of the purchase in progress, set by BuyGiftBag and read by
    /// ProcessBuyGiftBag when it runs, so they must still describe that bag when a payment callback
    /// arrives.
    /// </summary>
    GiftBag m_curBuyingGiftBag;
    Action m_buyGiftCallback;
    Transform m_adsCoinsBoard;
    /// <summary>
    /// Loaded in RefreshGoldPackage, and only while it still equals DateTime.MinValue.
    /// </summary>
    DateTime m_timeBagExpireDate;
    /// <summary>
    /// Coin balance captured in OnShow; the close button compares the current balance with it.
    /// </summary>
    int tempCoin;
    #endregion

    /// <summary>
    /// Tab button currently marked as selected; null until the first SetTab call, which then skips
    /// the scroll reset and, for FishCrush, the de-select tween.
    /// </summary>
    private UIButton m_currentTap = null;
    private UIScrollView scrollview;
    /// <summary>
    /// Last tab passed to SetTab, reapplied by CheckNetState once the connection indicator has
    /// faded out.
    /// </summary>
    private StoreTab m_selectTabIndex;
    string freeGame = string.Empty;
    /// <summary>
    /// Rows parsed from the StoreSetting table by LoadStoreSetting; RefreshGold uses the type 1
    /// rows to choose which coin buttons appear and how they look.
    /// </summary>
    private List<StoreSettingItem> m_configs = new List<StoreSettingItem>();

    #region UI Methods

    //礼包配置信息
    private class StoreSettingItem
    {
        //唯一ID
        public int id { get; set; }

        //类型
        public int type { get; set; }

        //消费条件
        public List<float> condition { get; set; }

        //展现页面
        public List<int> displays { get; set; }

        //特价档位
        public int special { get; set; }

    }

    /// <summary>
    /// Parses each tab-separated row of the StoreSetting text into a StoreSettingItem. Columns 2 to
    /// 4 are split on both commas and colons with empty parts removed, so the first token is the
    /// keyword: a condition cell payment:0,10 yields tokens payment, 0 and 10 and a condition of
    /// [0, 10]. A cell whose first token is not the expected keyword leaves an empty list or a
    /// special of 0, and a money display cell must hold at least six numbers after its keyword.
    /// </summary>
    private void LoadStoreSetting()
    {
        ConfigOperator co = new ConfigOperator();
        string text = ResourceManager.Singleton.LoadTextFile("StoreSetting");
        List<string[]> lines = co.ReadTextTable(text, new string[] { "\t" });
        foreach (string[] parts in lines)
        {
            StoreSettingItem storeSettingItem = new StoreSettingItem();
            storeSettingItem.id = parts[0].ToInt();
            storeSettingItem.type = parts[1].ToInt();
            storeSettingItem.condition = new List<float>();
            string[] conditions = parts[2].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);
            // Only the payment form fills the two bounds; RefreshGold reads condition[0] and
            // condition[1], so type 1 rows need this form.
            if (conditions[0] == "payment")
            {
                storeSettingItem.condition.Add(conditions[1].ToSingle());
                storeSettingItem.condition.Add(conditions[2].ToSingle());
            }
            storeSettingItem.displays = new List<int>();
            string[] displays = parts[3].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);
            if (displays[0] == "money")
            {
                // Exactly six display indices are read, matching the six coin button slots; any
                // further numbers in the cell are ignored.
                for (int i = 0; i < 6; i++)
                {
                    storeSettingItem.displays.Add(displays[i+1].ToInt());
                }
            }
            string[] specials = parts[4].Split(new string[] { ",", ":" }, StringSplitOptions.RemoveEmptyEntries);
            // The special index picks the coin button that RefreshGold draws with the orange
            // sprite.
            if (specials[0] == "money")
            {
                storeSettingItem.special = specials[1].ToInt();
            }
            m_configs.Add(storeSettingItem);
        }
    }

    /// <summary>
    /// Loads the store settings before anything can call RefreshGold, subscribes to login changes,
    /// finds the panel and tab nodes and wires the fixed buttons once; later refreshes reposition,
    /// relabel and clone these nodes.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();
        LoadStoreSetting();
        CloudLoginManager.Instance.OnLoginStateChange += Instance_OnLoginStateChange;
        // Only store items with a positive StoreOrder are listed, in ascending StoreOrder.
        m_storeItems = CapsConfig.GameItems.Where(p => p.IsStore && p.StoreOrder > 0).OrderBy(p => p.StoreOrder).ToList();

        m_body = GetChildComponent<Transform>("Other");
        // The India node is hidden only for the DessertCrush skin, and only when it exists.
        if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
        {
            Transform trans = GetChildComponent<Transform>("India");
            if (trans != null)
            {
                trans.gameObject.SetActive(false);
            }
        }
        m_body.gameObject.SetActive(true);
        m_videoCountDownLabel = GetChildComponent<UILabel>("VideoCountDown");
        m_videoCountDownLabel.gameObject.SetActive(false);
        m_adsCoinsBoard = GetChildComponent<Transform>("AdsGoldBoard");

        m_itemTrans = m_body.FindComponent<Transform>("StoreItemTrans");
        m_goldTrans = m_body.FindComponent<Transform>("GoldTrans");
        m_giftTrans = m_body.FindComponent<Transform>("GiftBagTrans");
        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        m_tab3 = GetChildComponent<UIButton>("TabBtn3");
        m_timeGiftBagBtn = GetChildComponent<Transform>("BuyItem0Btn");
        m_timePackCountDown = GetChildComponent<UILabel>("TimeBagCountDown");
        // Fades the connection indicator out and deactivates it when the reverse tween finishes;
        // onFinished is cleared first so only the deactivation handler is attached.
        AddChildComponentMouseClick("CloseWifiBtn", () =>
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, () =>
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                });
            }
        });

        // On close, if the balance still equals the value captured in OnShow and the player has no
        // subscription, the subscription offer is pushed.
        m_body.AddChildComponentMouseClick("CloseBtn", () =>
        {
            freeGame = GameEnviroment.Instance.GetAdsId(PlacementID.freeShop);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (tempCoin == LocalUser.Current.Coins)
            {
                if (!SubscribeManager.Instance.HadSubscribe)
                {
                    SubscribeManager.Instance.PushSubscribeOnStore();
                }
            }
        });
        List<PaymentManager.PaymentSubItem> coinList = PaymentManager.GetInstance().GetShopStoreCoinsPackage();
        // Buttons are named CoinBtn1 upward, one per package; i is copied into index because a
        // lambda capturing the for variable itself would see its value after the loop ends.
        for (int i = 1; i <= coinList.Count; i++)
        {
            int index = i;
            m_body.AddChildComponentMouseClick("CoinBtn" + index, () =>
            {
                // index is 1-based, matching the button name.
                PaymentManager.GetInstance().BuyCoins(index);
            });
        }
        AddButtonClick("AdsGoldBtn", () =>
        {
            // The reward amount is read when the button is clicked, then granted in the callback
            // passed to ShowGiftAd together with a fly effect starting at the button.
            int gold = GameEnviroment.Instance.AdsCoins;
            GlobalVars.ResourceSource = "WatchVideo";
            GlobalVars.Ads.ShowGiftAd(() =>
            {
                AnalyticsEvent.Custom("Ads:GetCoinsFromStore", null);
                PaymentManager.GetInstance().AddCoins(gold);
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, GetChildComponent<Transform>("AdsGoldBtn"));
            });
        });

        //点击礼包tap按钮
        AddChildComponentMouseClick("TabBtn1", () =>
        {
            SetTab(StoreTab.GIFT);
            LocalUser.Current.ChangePayScore(PayScores.ClickGiftInStore);
        });
        AddChildComponentMouseClick("TabBtn2", () =>
        {
            SetTab(StoreTab.ITEM);
        });
        AddChildComponentMouseClick("TabBtn3", () =>
        {
            SetTab(StoreTab.COIN);
        });

        m_goldTrans.FindComponents<UISprite>("HeartIcon", m_heartIconList);
        for (int i = 0; i < 6; i++)
        {
            m_coinBtnList[i] = m_goldTrans.FindComponent<Transform>("BuyItem" + (i + 1) + "Btn");
        }
        // The Item child of the item panel becomes m_items[0], the template whose position
        // RefreshItems uses as the grid origin.
        m_items.Add(m_itemTrans.FindComponent<Transform>("Item"));
        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
        m_wifiAlpha = GetChildComponent<TweenAlpha>("WifiTrans");
        // GiftItem1 becomes the gift row template at m_giftBagList[0].
        m_giftBagList.Add(m_giftTrans.FindComponent<Transform>("GiftItem1"));

    }

    /// <summary>
    /// Grants a fixed 10 coins for a rewarded video, shows the notice, reports the reward and
    /// raises the pay score, then refreshes the video button so its cooldown state is redrawn.
    /// </summary>
    public void OnGetVideoReward()
    {
        GlobalVars.ResourceSource = "WatchVideo";
        PaymentManager.GetInstance().AddCoins(10);
        UIMessageBox.Show(string.Format("奖励 {0} 金币", 10), true, null, "通知");
        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("Ads:GetCoinsFromRewardedVideo", null);
        }
        TDGAVirtualCurrency.OnReward(10, "Ads");
        LocalUser.Current.ChangePayScore(PayScores.WatchRewardedVideo);
        RefreshWatchVideoBtn();
    }
    /// <summary>
    /// Hides the watch-video board and countdown label first, so every path that does not turn one
    /// on leaves both off. The board can show only when TestAD is on, or the WatchVideoAD flag is
    /// positive and the pay score is below the NormalScore threshold; in addition the player must
    /// never have paid and an ad must be able to play. The cooldown is the flag times 60, in the
    /// units Timer.GetSysTimeSinceStartUp returns: a flag of 5 gives 300, and inside it the
    /// countdown label shows instead of the board.
    /// </summary>
    private void RefreshWatchVideoBtn()
    {
        var videoBoard = GetChildComponent<Transform>("WatchVideoBoard");
        m_watchVideoAD = ServerFlag.Instance.GetIntFlag("WatchVideoAD");
        double countdown = m_watchVideoAD * 60;
        videoBoard.gameObject.SetActive(false);
        m_videoCountDownLabel.gameObject.SetActive(false);
        if (GameEnviroment.Instance.TestAD || (m_watchVideoAD > 0 && LocalUser.Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val))
        {
            if (!LocalUser.Current.GameStatistics.HasPayment && GlobalVars.Ads.CanPlayVideo())
            {
                if (Timer.GetSysTimeSinceStartUp() - LastWatchVideoTime > countdown)
                {
                    videoBoard.gameObject.SetActive(true);
                    m_videoCountDownLabel.gameObject.SetActive(false);
                }
                else
                {
                    m_videoCountDownLabel.gameObject.SetActive(true);
                    videoBoard.gameObject.SetActive(false);
                }
            }
            else
            {
                videoBoard.gameObject.SetActive(false);
            }
        }
        else
        {
            videoBoard.gameObject.SetActive(false);
        }
    }

    #endregion
    #region 背包更新

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    #endregion

    #region 购买礼包
    /// <summary>
    /// Reacts only to LoginSuccess, fading out the connection indicator if it is showing; other
    /// states leave it as it is.
    /// </summary>
    private void Instance_OnLoginStateChange(KiiLoginState state)
    {
        if (state == KiiLoginState.LoginSuccess)
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, () =>
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                });
            }
        }
    }
    /// <summary>
    /// Item cells for RefreshItems; index 0 is the template added in OnCreate and also the origin
    /// of the grid.
    /// </summary>
    private List<Transform> m_items = new List<Transform>();
    /// <summary>
    /// Lays out the bags marked ShowInStore in Order, reusing existing rows and cloning the
    /// template for extra ones. A bag is hidden when it is not open, or when its BuyCount is not -1
    /// and the player has bought it that many times; hidden bags take no vertical space. Visible
    /// rows start at y 320 and step down 180 for JellyCrush and 220 otherwise, so the third visible
    /// row of another skin sits at 320 - 440 = -120.
    /// </summary>
    private void RefreshGiftBag()
    {
        List<GiftBag> bags = CapsConfig.GiftBags.Where(p => p.ShowInStore).OrderBy(p => p.Order).ToList();
        int startY = 320;
        int n = bags.Count;
        for (int i = 0; i < n; i++)
        {
            Transform trans;
            if (i < m_giftBagList.Count)
            {
                trans = m_giftBagList[i];
            }
            else if (m_giftBagList.Count < n && m_giftBagList.Count <= i)
            {
                trans = UIToolkits.Instantiate(m_giftBagList[0].gameObject).transform;
                m_giftBagList.Add(trans);
            }
            else
            {
                continue;
            }
            var bag = bags[i];
            // HasBuyGiftBags is indexed by bag ID, so every listed ID must fall inside that array.
            if (bag.BuyCount != -1 && bag.BuyCount <= LocalUser.Current.HasBuyGiftBags[bags[i].Id])
            {
                trans.gameObject.SetActive(false);
                continue;
            }
            if (!bags[i].IsOpen)
            {
                trans.gameObject.SetActive(false);
                continue;
            }
            trans.gameObject.SetActive(true);
            trans.LocalPositionY(startY);

            if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
            {
                startY -= 180;
            }
            else
            {
                startY -= 220;
            }
            UIButton icon = trans.FindComponent<UIButton>("Texture");
            UILabel sale = trans.FindComponent<UILabel>("SalePrice");
            UILabel price = trans.FindComponent<UILabel>("Price");
            UILabel smallTitle = trans.FindComponent<UILabel>("SmallTitle");
            UILabel title = trans.FindComponent<UILabel>("GiftBagName");
            PaymentManager.PaymentSubItem paymentSubItem = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex); ;
            price.text = paymentSubItem.PriceStr;
            // The sale label shows the bag's own Price after the ￥ sign, while the price label
            // uses the payment entry chosen by PayIndex.
            sale.text = "￥" + bag.Price;
            title.text = bag.Name;
            Transform itemsTrans = trans.FindComponent<Transform>("List");
            // Six reward slots exist; slots past the bag's reward count are hidden, so at most six
            // rewards can be shown.
            for (int itemIndex = 0; itemIndex < 6; itemIndex++)
            {
                UISprite item = itemsTrans.FindComponent<UISprite>("Item" + (itemIndex + 1));
                if (itemIndex >= bag.Rewards.Items.Count)
                {
                    item.gameObject.SetActive(false);
                    continue;
                }
                item.gameObject.SetActive(true);
                UILabel itemNum = item.transform.FindComponent<UILabel>("ItemNum");
                // Gold rewards use the BoxGold sprite and item rewards a sprite named after the
                // item ID; every shown slot gets its amount as x followed by the value.
                if (bag.Rewards.Items[itemIndex].Type == GameRewardType.Gold)
                {
                    item.spriteName = "BoxGold";
                }
                else if (bag.Rewards.Items[itemIndex].Type == GameRewardType.Item)
                {
                    item.spriteName = bag.Rewards.Items[itemIndex].ItemId.ToString();
                }
                {
                    itemNum.text = "x" + bag.Rewards.Items[itemIndex].Value.ToString();
                }
            }
            icon.normalSprite = bag.ImgBg;
           
            // Coin-priced bags (PayType 0) ask for confirmation when the balance covers Price, or
            // offer the coin tab when it does not; any other pay type goes straight to BuyGiftBag.
            // The confirm font size is set first, 40 for Chinese and 30 otherwise.
            UIToolkits.AddChildComponentMouseClick(icon.gameObject,()=>
            {
                Debug.Log("点击礼包：" + bag.Name);
                if (bag.PayType == 0)
                {
                    if (LocalUser.Current.Coins >= bag.Price)
                    {
                        String msg = String.Format("确定要购买 {0} 礼包吗？", bag.Name);
                        if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
                        {
                            UIMessageBox.SetFontSize(40);
                        }
                        else
                        {
                            UIMessageBox.SetFontSize(30);
                        }
                        UIMessageBox.ShowConfirm(msg, false, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        }, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            BuyGiftBag(bag.Id);
                        });
                    }
                    else
                    {
                        UIMessageBox.ShowConfirm("金币不足，是否要购买金币", true, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        }, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                            SetTab(StoreTab.COIN);
                        });
                    }
                }
                else
                {
                    BuyGiftBag(bag.Id);
                }
            });
        }
    }

    /// <summary>
    /// Finds the bag with the given ID and stores it and the callback for ProcessBuyGiftBag; an
    /// unknown ID does nothing. Coin bags are paid at once through ConsumeCoins and, on success,
    /// are processed, reported unless DeveloperMode is on, and followed by a switch to the item
    /// tab; if the coins cannot be consumed nothing else happens. Other bags are bought through
    /// PaymentManager with their PayIndex, and ProcessBuyGiftBag runs from its callback.
    /// </summary>
    public void BuyGiftBag(int giftBagID,Action callback = null)
    {
        foreach (var v in CapsConfig.GiftBags)
        {
            if (v.Id == giftBagID)
            {
                m_curBuyingGiftBag = v;
                m_buyGiftCallback = callback;
                // Bags 16 to 18 take their rewards from PiggyManager at purchase time, replacing
                // the configured rewards of m_curBuyingGiftBag.
                if (giftBagID >= 16 && giftBagID <= 18)
                {
                    m_curBuyingGiftBag.Rewards = PiggyManager.Instance.GetPiggyRewards();
                }
                if (v.PayType == 0)
                {
                    // Price is truncated to int before it is consumed, so a Price of 9.5 costs 9
                    // coins.
                    if (PaymentManager.GetInstance().ConsumeCoins((int)v.Price))
                    {
                        ProcessBuyGiftBag();
                        if (!GlobalVars.DeveloperMode)
                        {
                            TDGAItem.OnPurchase(v.Name, 1, v.Price);
                            TDGAItem.OnUse(v.Name, 1);
                        }
                        SetTab(StoreTab.ITEM);
                        if (GlobalVars.UseSFX)
                        {
                            AudioController.Play("Purchase");
                        }
                    }
                }
                else
                {
                    Debug.Log("payIndex：" + m_curBuyingGiftBag.PayIndex);
                    PaymentManager.GetInstance().BuyGiftBag(m_curBuyingGiftBag.PayIndex, () =>
                    {
                        ProcessBuyGiftBag();
                    });
                }
            }
        }

    }

    /// <summary>
    /// Grants each reward of m_curBuyingGiftBag by type: gold goes to the balance and the new-item
    /// list, pet points to PetManager, and items with their time limit to the item manager and the
    /// list; other reward types are ignored. It then adds one to the purchase count for the bag's
    /// ID, hands the counts to DB.SetIntArray, uploads user data and shows the collected items,
    /// passing on the callback given to BuyGiftBag.
    /// </summary>
    public void ProcessBuyGiftBag()
    {
        GlobalVars.ResourceSource = "OldGiftPack";
        foreach (var v in m_curBuyingGiftBag.Rewards.Items)
        {
            if (v.Type == GameRewardType.Gold)
            {
                PaymentManager.GetInstance().AddCoins(v.Value);
                UINewItem.AppendGold(v.Value);
            }
            if (v.Type == GameRewardType.PetPoint)
            {
                PetManager.Singleton.AddPetPoint(v.Value);
            }
            if (v.Type == GameRewardType.Item)
            {
                GameUserItemManager.Instance.AddItem(v.ItemId, v.Value, v.TimeLimit);
                UINewItem.AppendItem(v.ItemId, v.Value);
            }
        }
        LocalUser.Current.HasBuyGiftBags[m_curBuyingGiftBag.Id]++;
        if (m_curBuyingGiftBag.Id == 12)
        {
            GlobalVars.Ads.HasBuyRemoveAds = true;
            GlobalVars.Ads.HideBanner();
        }
        DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
        CloudLoginManager.Instance.UploadUserData();
        UINewItem.ShowItems(m_buyGiftCallback);
        if (GlobalVars.UseSFX)
        {
            AudioController.Play("Purchase");
        }
        // For a type 1 bag the HUD countdown is cleared, the TimeBag key deleted and
        // m_timeBagPayIndex reset to 0 before RefreshGold runs, so that refresh stops hiding the
        // coin button whose index matched the bag and starts the grid at y 270 instead of 60.
        // HudManager.Instance must be a CookyHudManager here, or the cast throws
        // InvalidCastException.
        if (m_curBuyingGiftBag.type == 1)
        {
            ((CookyHudManager)HudManager.Instance).m_giftCountDownTime = DateTime.MinValue;
            DB.DeleteKey("TimeBag");
            m_timeBagPayIndex = 0;
            RefreshGold();
        }
    }
    #endregion

    /// <summary>
    /// When login is neither successful nor offline, retries the automatic login and fades the
    /// connection indicator in. Otherwise, if the indicator is showing, fades it out and, once it
    /// is hidden, reapplies the selected tab so that tab's panel is refreshed.
    /// </summary>
    private void CheckNetState()
    {
        if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            CloudLoginManager.Instance.RetryAutoLogin();
            m_wifiAlpha.gameObject.SetActive(true);
            m_wifiAlpha.onFinished.Clear();
            m_wifiAlpha.PlayForward();
        }
        else
        {
            if (m_wifiAlpha.gameObject.activeSelf)
            {
                m_wifiAlpha.PlayReverse();
                m_wifiAlpha.onFinished.Clear();
                EventDelegate.Set(m_wifiAlpha.onFinished, () =>
                {
                    m_wifiAlpha.gameObject.SetActive(false);
                    SetTab(m_selectTabIndex);
                });
            }
        }
    }

    /// <summary>
    /// Activates the panel for the tab, points scrollview at that panel's scroll view and refreshes
    /// its content; the scroll position is reset only when switching from a different tab. For
    /// FishCrush the old tab is scaled back and re-enabled after its tween, while the new tab's
    /// button is disabled and the slide marker moves from its previous target to the new tab's x at
    /// y 65, after which the new tab scales up. Other skins reset all three tab sprites and give
    /// the chosen tab its Bright sprite.
    /// </summary>
    public void SetTab(StoreTab tabindex = StoreTab.COIN)
    {
        if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
        {
            UIButton tab = null;
            if (tabindex == StoreTab.GIFT)
            {
                tab = m_tab1;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(true);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_giftTrans.GetComponent<UIScrollView>();
                RefreshGiftBag();
            }
            else if (tabindex == StoreTab.ITEM)
            {
                tab = m_tab2;
                m_itemTrans.gameObject.SetActive(true);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_itemTrans.GetComponent<UIScrollView>();
                RefreshItems();
            }
            else
            {
                tab = m_tab3;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(true);
                scrollview = m_goldTrans.FindComponent<UIScrollView>("GoldItemTrans");
                RefreshGold();
            }

            if (m_currentTap != null && m_currentTap != tab)
            {
                if (scrollview != null)
                {
                    scrollview.ResetPosition();
                }
                // The previous button is copied to a local so the finish handler re-enables that
                // button rather than whatever m_currentTap holds when the tween ends.
                var tempTab = m_currentTap;
                TweenScale tabScale1 = m_currentTap.GetComponent<TweenScale>();
                tabScale1.PlayReverse();
                EventDelegate.Set(tabScale1.onFinished, () =>
                {
                    tempTab.enabled = true;
                });
            }
            m_currentTap = tab;
            m_selectTabIndex = tabindex;
            TweenScale tabScale = tab.GetComponent<TweenScale>();
            tab.enabled = false;
            // ResetToBeginning runs before from and to change, and from takes the previous to, so
            // each move starts where the last one ended.
            m_slidePos.ResetToBeginning();
            m_slidePos.from = m_slidePos.to;
            m_slidePos.to = new Vector3(tab.transform.localPosition.x, 65, tab.transform.localPosition.z);
            m_slidePos.PlayForward();
            EventDelegate.Set(m_slidePos.onFinished, () =>
            {
                tabScale.PlayForward();
            });
        }
        else
        {
            m_tab3.normalSprite="store_button_Coins_page";
            m_tab2.normalSprite="store_button_Items_page";
            m_tab1.normalSprite="store_button_Packs_page";
            
            UIButton tab = null;
            if (tabindex == StoreTab.GIFT)
            {
                tab = m_tab1;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(true);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_giftTrans.GetComponent<UIScrollView>();
                RefreshGiftBag();
                tab.normalSprite="store_button_PacksBright_page";
            }
            else if (tabindex == StoreTab.ITEM)
            {
                tab = m_tab2;
                m_itemTrans.gameObject.SetActive(true);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(false);
                scrollview = m_itemTrans.GetComponent<UIScrollView>();
                RefreshItems();
                tab.normalSprite="store_button_ItemsBright_page";
            }
            else
            {
                tab = m_tab3;
                m_itemTrans.gameObject.SetActive(false);
                m_giftTrans.gameObject.SetActive(false);
                m_goldTrans.gameObject.SetActive(true);
                scrollview = m_goldTrans.FindComponent<UIScrollView>("GoldItemTrans");
                RefreshGold();
                tab.normalSprite="store_button_CoinsBright_page";
            }
            
            if (m_currentTap != null && m_currentTap != tab)
            {
                if (scrollview != null)
                {
                    scrollview.ResetPosition();
                }
            }
            m_currentTap = tab;
            m_selectTabIndex = tabindex;
        }
    }

    /// <summary>
    /// Pay index of the displayed time-limited bag, or 0 when there is none; set by
    /// RefreshGoldPackage and cleared after a type 1 bag is bought. RefreshGold hides the coin
    /// button with this index.
    /// </summary>
    private int m_timeBagPayIndex;
    /// <summary>
    /// Uses the first type 1 setting whose payment range, from condition[0] inclusive to
    /// condition[1] exclusive, contains the player's MaxPurchase, and stops after it; if none
    /// matches, no coin button is changed. For each package, the display index c.displays[i] names
    /// the button, price label and coin counts, all 1-based, so the package count must not exceed
    /// the six display entries. Shown buttons fill a two-column grid by realIndex, which skips the
    /// hidden time-bag button.
    /// </summary>
    private void RefreshGold()
    {
        List<PaymentManager.PaymentSubItem> coinList = PaymentManager.GetInstance().GetShopStoreCoinsPackage();
        // With CandyWorld on the oppo_India channel only the first package is kept and no button
        // is hidden for a time bag.
        if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld && GameEnviroment.Instance.EditorChannel == Channel.oppo_India)
        {
            m_timeBagPayIndex = 0;
            coinList = new List<PaymentManager.PaymentSubItem>() { coinList[0] };
        }
        bool needShow = false;
        foreach (var c in m_configs.Where(p=>p.type==1))
        {
            if (LocalUser.Current.GameStatistics.MaxPurchase >= c.condition[0]
                && LocalUser.Current.GameStatistics.MaxPurchase < c.condition[1])
            {
                // The grid starts lower, at y 60, while a time-bag button is set, and at y 270
                // otherwise.
                int startY = 0;
                if (m_timeBagPayIndex > 0)
                {
                    startY = 60;
                }
                else
                {
                    startY = 270;
                }
                int coinOff = -285;
                int realIndex = 0;
                for (int i = 0; i < coinList.Count; i++)
                {
                    int index = c.displays[i];
                    Transform trans = GetChildComponent<Transform>("BuyItem" + index + "Btn");

                    if (index == m_timeBagPayIndex)
                    {
                        trans.gameObject.SetActive(false);
                    }
                    else
                    {
                        trans.gameObject.SetActive(true);
                        // coinList is indexed by display index minus one, so displays map buttons
                        // to packages rather than to grid positions.
                        m_body.FindComponent<UILabel>("PriceBtnText" + index).text = coinList[index - 1].PriceStr;

                        var icon = trans.FindComponent<UIButton>("CoinBtn" + index);
                        var extra = trans.FindComponent<UILabel>("ExtraLabel");
                        // The button matching the setting's special index gets the orange sprite;
                        // the others get the normal sprite for the skin.
                        if (index == c.special)
                        {
                            icon.normalSprite="BtnMidOrange";
                        }
                        else if (GameEnviroment.Instance.CurSkin==SkinName.JewelMania)
                        {
                            icon.normalSprite="BtnMid1";
                        }
                        else
                        {
                            icon.normalSprite="BtnMid";
                        }
                        // Row is realIndex / 2 and column realIndex % 2; with the default offsets,
                        // realIndex 3 and startY 270 give y 270 - 285 = -15 and x -150 + 300 =
                        // 150.
                        if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
                        {
                            coinOff = -230;
                            trans.LocalPositionY(startY + coinOff * (realIndex / 2));
                            trans.LocalPositionX(-114 + 224 * (realIndex % 2));
                        }
                        else if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
                        {
                            coinOff = -260;
                            trans.LocalPositionY(startY + coinOff * (realIndex / 2));
                            trans.LocalPositionX(-114 + 224 * (realIndex % 2));
                        }
                        else
                        {
                            trans.LocalPositionY(startY + coinOff * (realIndex / 2));
                            trans.LocalPositionX(-150 + 300 * (realIndex % 2));
                        }



                        UILabel num = trans.FindComponent<UILabel>("LabelCoin");
                        var baseCoins = CustomConfig.CoinBase[index - 1];
                        var extraCoins = CustomConfig.CoinExtra[index - 1];
                        // The coin label shows base plus extra coins, so 100 base and 20 extra
                        // read x 120.
                        if (num != null)
                        {
                            num.text = "x " + (baseCoins + extraCoins).ToString();
                        }

                        // When PurchaseRemoveAds exceeds 0.1 the extra label shows 100 minus the
                        // rounded-up share of extra coins in percent: base 100 and extra 25 give
                        // ceil(25 / 125 * 100) = 20, shown as 80%. Otherwise the label is emptied.
                        if (GameEnviroment.Instance.PurchaseRemoveAds > 0.1f)
                        {
                            if (extra != null)
                            {
                                extra.text = "优惠" + (100- Mathf.Ceil(((float)extraCoins / (baseCoins + extraCoins)) * 100f)) + "%";
                            }
                        }
                        else if (extra != null)
                        {
                            extra.text = string.Empty;
                        }
                        realIndex++;
                    }
                }
                // HeartTips and all heart icons are shown only when the heart limit is 5,
                // PurchaseExtraHeart is set and needShow is false; otherwise all of them are
                // hidden.
                if (HeartManager.MaxHeartCount == 5 && GameEnviroment.Instance.PurchaseExtraHeart && !needShow)
                {
                    GetChildComponent<Transform>("HeartTips").gameObject.SetActive(true);
                    foreach (var v in m_heartIconList)
                    {
                        v.gameObject.SetActive(true);
                    }
                }
                else
                {
                    GetChildComponent<Transform>("HeartTips").gameObject.SetActive(false);
                    foreach (var v in m_heartIconList)
                    {
                        v.gameObject.SetActive(false);
                    }
                }
                break;
            }
        }
        List<UISprite> notShowSprites = new List<UISprite>() { };
        if (GlobalVars.Ads.HasBuyRemoveAds || GameEnviroment.Instance.PurchaseRemoveAds < 0.1f || needShow)
        {
            foreach (var v in notShowSprites)
            {
                v.gameObject.SetActive(false);
            }
        }
    }


    private void SetHeartIconVisible(bool bVis)
    {

    }

    /// <summary>
    /// Lays out every store item in a grid anchored at the template m_items[0], cloning the
    /// template while the cell list is shorter than the item list, then fills name, icon and price,
    /// renames the cells Item0 upward and wires each buy button. Buying needs a balance of at least
    /// Price: then the item becomes GlobalVars.UsingItem and the UIGetItem window is shown;
    /// otherwise the player is offered the coin tab.
    /// </summary>
    private void RefreshItems()
    {
        for (int i = 0; i < m_storeItems.Count; i++)
        {
            Transform item;
            // Clones are added one per index, so on the first call cell i exists by the time it is
            // read; on later calls the list is already long enough and the cells are reused.
            if (i > 0 && m_items.Count < m_storeItems.Count)
            {
                item = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                m_items.Add(item);
            }
            item = m_items[i];
            item.name = "Item" + i;
            if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
            {
                item.LocalPositionX(m_items[0].localPosition.x + (i % 3) * 146);
                item.LocalPositionY(m_items[0].localPosition.y - (i / 3) * 200);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
            {
                item.LocalPositionX(m_items[0].localPosition.x + (i % 3) * 154);
                item.LocalPositionY(m_items[0].localPosition.y - (i / 3) * 216);
            }
            else if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
            {
                item.LocalPositionX(m_items[0].localPosition.x + (i % 4) * 134);
                item.LocalPositionY(m_items[0].localPosition.y - (i / 4) * 216);
            }
            else
            {
                // The default layout has four columns 140 apart and rows 200 apart: item 5 sits in
                // column 1, row 1, at the origin plus 140 in x and minus 200 in y.
                item.LocalPositionX(m_items[0].localPosition.x + (i % 4) * 140);
                item.LocalPositionY(m_items[0].localPosition.y - (i / 4) * 200);
            }

            item.FindComponent<UILabel>("ItemName").text = Localization.GetItemName(((int)m_storeItems[i].Item).ToInt());
            item.FindComponent<UISprite>("ItemIcon").spriteName = m_storeItems[i].Item.ToString();
            item.FindComponent<UILabel>("ItemPrice").text = m_storeItems[i].Price.ToString();
            var bindItem = m_storeItems[i];
            var itemButton = item.FindComponent<UIButton>("ItemBtn");
            UIToolkits.AddChildComponentMouseClick(itemButton.gameObject, () =>
            {
                if (LocalUser.Current.Coins >= bindItem.Price)
                {
                    GlobalVars.UsingItem = bindItem.Item;
                    UIWindowManager.Singleton.GetUIWindow<UIGetItem>().ShowItems();
                }
                else
                {
                    UIMessageBox.ShowConfirm("金币不足，是否要购买金币", true, () =>
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                    }, () =>
                    {
                        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
                        SetTab(StoreTab.COIN);
                    });
                }
            });
        }
    }

    /// <summary>
    /// Captures the balance for the close check, returns the current scroll view to its start and
    /// records the show time.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        tempCoin = LocalUser.Current.Coins;
        if (scrollview != null)
        {
            scrollview.ResetPosition();
        }
        m_showTime = Timer.GetSysTimeSinceStartUp();
    }

    /// <summary>
    /// Sets up the time-limited coin button. A positive TimeBag ID, read with a default of -1,
    /// selects that bag directly; otherwise, with OpenDoubleCoins on and a purchase total between
    /// 0.1 and 99.99, a tier is chosen: below 9.99 gives bag 13, below 19.99 bag 14 and below 99.99
    /// bag 15, so a total of 12 picks 14. The chosen ID must exist in CapsConfig.GiftBags and its
    /// pay index becomes m_timeBagPayIndex; when neither case applies the button is hidden.
    /// </summary>
    private void RefreshGoldPackage()
    {
        if (m_timeGiftBagBtn != null)
        {
            int showTimeBagID = DB.GetInt("TimeBag", -1);
            if (showTimeBagID > 0)
            {
                // The expiry is read only once, while the field still holds DateTime.MinValue, by
                // passing the DB.GetLong value to the DateTime ticks constructor.
                if (m_timeBagExpireDate == DateTime.MinValue)
                {
                    m_timeBagExpireDate = new DateTime(DB.GetLong("TimeBagExpireDate"));
                }
                GiftBag bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == showTimeBagID);
                m_timeBagPayIndex = bag.PayIndex;
                m_timeGiftBagBtn.gameObject.SetActive(true);
                m_timeGiftBagBtn.FindComponent<UILabel>("TimeBagBtnTxt").text = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).PriceStr;
                m_timeGiftBagBtn.FindComponent<UISprite>("Img1").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UISprite>("Img2").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UILabel>("LabelCoin").text = (bag.Rewards.Items[0].Value).ToString();
                // The click handler captures showTimeBagID, so it buys the bag shown on the
                // button.
                AddChildComponentMouseClick("TimeBagBtn", () =>
                {
                    BuyGiftBag(showTimeBagID);
                });
            }
            else if (GameEnviroment.Instance.OpenDoubleCoins && PaymentManager.PurchaseInTotal > 0.1f && PaymentManager.PurchaseInTotal < 99.99f)
            {
                if (PaymentManager.PurchaseInTotal < 9.99f)
                {
                    showTimeBagID = 13;
                }
                else if (PaymentManager.PurchaseInTotal < 19.99f)
                {
                    showTimeBagID = 14;
                }
                else if (PaymentManager.PurchaseInTotal < 99.99f)
                {
                    showTimeBagID = 15;
                }
                GiftBag bag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == showTimeBagID);
                m_timeBagPayIndex = bag.PayIndex;
                m_timeGiftBagBtn.gameObject.SetActive(true);
                // value is twice the first reward's amount; the coin label shows the base amount,
                // the doubling and this result.
                int value = bag.Rewards.Items[0].Value * 2;
                m_timeGiftBagBtn.FindComponent<UILabel>("TimeBagBtnTxt").text = PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).PriceStr;
                m_timeGiftBagBtn.FindComponent<UISprite>("Img1").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UISprite>("Img2").spriteName = "Coins" + m_timeBagPayIndex + "_1";
                m_timeGiftBagBtn.FindComponent<UILabel>("LabelCoin").text = (bag.Rewards.Items[0].Value).ToString() + " x 2 = " + value.ToString();
                // The discount is value divided by the sum of the price times 100 / 0.99 and
                // value, as a percentage truncated to int: value 1000 and price 4.99 give about
                // 504, then 1000 / 1504, about 0.66, shown as 66% off.
                m_timeGiftBagBtn.FindComponent<UILabel>("ExtraLabel").text = string.Format("{0:D2}% off", (int)((value / (PaymentManager.GetInstance().GetPaymentSubItem(bag.PayIndex).Price / 0.99 * 100 + value)) * 100));
                AddChildComponentMouseClick("TimeBagBtn", () =>
                {
                    BuyGiftBag(showTimeBagID);
                });
            }
            else
            {
                m_timeGiftBagBtn.gameObject.SetActive(false);
            }
            if (scrollview != null)
            {
                scrollview.ResetPosition();
            }
        }
    }

    /// <summary>
    /// Measures the visit in the units of Timer.GetSysTimeSinceStartUp, truncated to int: shown at
    /// 10.0 and hidden at 11.7 gives 1, which is under 2 and applies the CloseMallIn2Sec pay score.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        int t = (int)(Timer.GetSysTimeSinceStartUp() - m_showTime);
        if (t < 2)
        {
            LocalUser.Current.ChangePayScore(PayScores.CloseMallIn2Sec);
        }
    }
}
