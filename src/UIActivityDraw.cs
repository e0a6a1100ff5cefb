/*
 * Runs a lucky-draw popup around a SpinDraw wheel. The wheel is built once in OnCreate and
 * advanced from OnUpdate, while the window decides how each spin is paid for and what happens to
 * its prize. The draw button first tries to spend drawMultipleTime draw-chance items and otherwise
 * charges DrawCoin gold per spin. The watch button spins after a completed rewarded video and
 * starts a one-hour local countdown kept under KEY_LUCKY_DRAW. Each started spin locks the
 * controls through ResetButton; OnGet is the wheel's callback, and OnGet or OnSell play a reward
 * flight whose callback unlocks the controls and reruns RefreshDrawTrans. The static helpers let
 * other screens ask whether a free video spin is ready.
 */
using System;
using UnityEngine;
using UAnalytics = UnityEngine.Analytics;

public class UIActivityDraw : UIWindow
{
    /// <summary>
    /// The same name serves as the DB key for the tick time of the last completed video spin and as
    /// the CountDownManager key, so the stored timestamp and the running countdown share it.
    /// </summary>
    public const string KEY_LUCKY_DRAW = "LuckyDrawCountDown";
    /// <summary>
    /// Cooldown between video spins in seconds: 60 * 60 = 3600, one hour.
    /// </summary>
    private const int WatchVideoTime = 60 * 60;
    private SpinDraw m_spinDraw;
    private UIButton m_getBtn;
    private UIButton m_sellBtn;
    private Transform m_drawTrans;
    private UILabel m_itemNum;
    private UIButton m_drawBtn;
    private UIButton m_cancleBtn;
    private UIButton m_watchVideoBtn;
    private NumberDrawer m_watchVideoNum;
    private UIButton m_draw1;
    private UIButton m_draw3;
    private Transform m_drawByItem;
    private Transform m_drawByCoin;
    private Transform m_sellTrans;
    private UILabel m_worth;
    private UILabel m_watchVideoHint;
    private UILabel m_drawCoin;
    private UILabel m_countDown;
    /// <summary>
    /// Gates RefreshWatchVideoCountDown. It starts true, is set true again after each video spin,
    /// and turns false once the countdown has ended, so the per-frame polling stops.
    /// </summary>
    private bool m_isRefreshWatchVideoHint = true;
    private float m_lastShowFullScreenAdTime = 0f;
    /// <summary>
    /// Static ad placement ids: freeSpin goes to the availability check, spinReward to the ad after
    /// a collected prize, and enterSpin to the ad when the window shows.
    /// </summary>
    public static string freeSpin = String.Empty;
    public static string spinReward = String.Empty;
    public static string enterSpin = String.Empty;
    public override void OnCreate()
    {
        base.OnCreate();

        m_getBtn = GetChildComponent<UIButton>(@"GetBtn");
        m_sellBtn = GetChildComponent<UIButton>(@"SellBtn");
        m_drawTrans = GetChildComponent<Transform>(@"DrawTrans");
        m_cancleBtn = GetChildComponent<UIButton>(@"CancelBtn");
        m_drawBtn = m_drawTrans.FindChild<UIButton>("DrawBtn");
        m_itemNum = GetChildComponent<UILabel>(@"ItemNum");
        m_watchVideoBtn = UIToolkits.FindComponent<UIButton>(m_drawTrans, "WatchBtn");
        // ByItem and ByCoin are alternative price displays under the draw button; RefreshDrawTrans
        // keeps exactly one of them active.
        m_drawByItem = m_drawBtn.transform.Find("ByItem");
        m_drawByCoin = m_drawBtn.transform.Find("ByCoin");
        m_sellTrans = GetChildComponent<Transform>(@"Sell");
        m_worth = GetChildComponent<UILabel>(@"WorthGold");
        m_drawCoin = m_drawByCoin.FindChild<UILabel>(@"DrawCoin");
        m_draw1 = m_drawTrans.FindChild<UIButton>(@"Draw1Btn");
        m_draw3 = m_drawTrans.FindChild<UIButton>(@"Draw3Btn");
        m_countDown = GetChildComponent<UILabel>("CountDown");

        AddChildComponentMouseClick(@"SellBtn", OnSell);
        AddChildComponentMouseClick(@"DrawBtn", OnDraw);
        AddChildComponentMouseClick(@"WatchBtn", OnWatchVideo);

        AddChildComponentMouseClick(@"Draw1Btn", OnDraw1);
        AddChildComponentMouseClick(@"Draw3Btn", OnDraw3);

        AddChildComponentMouseClick(@"CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        // The wheel receives the reward table from ActivityManager and OnGet as its callback, so
        // prizes are collected through OnGet.
        m_spinDraw = new SpinDraw();
        m_spinDraw.OnCreate(mUIObject.transform, ActivityManager.Singleton.GetLuckyDrawRewardData(), "Body", OnGet);
    }

    private void RefreshDrawTrans()
    {
        m_drawBtn.isEnabled = true;
        int amount = (int)GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance);
        m_itemNum.text = "x" + amount;
        // Items are shown as the price only when they cover the whole multiple, matching OnDraw,
        // which tries to use drawMultipleTime items before falling back to gold. For example, 0
        // items with a multiple of 1 shows the coin price.
        if (amount >= m_spinDraw.drawMultipleTime)
        {
            m_drawByCoin.gameObject.SetActive(false);
            m_drawByItem.gameObject.SetActive(true);
        }
        else
        {
            m_drawByCoin.gameObject.SetActive(true);
            m_drawByItem.gameObject.SetActive(false);
        }

        m_spinDraw.Stop();

        // When a video spin is available the countdown label is hidden; otherwise the countdown
        // text is refreshed now instead of on the next update.
        if (CanWatchVideo(freeSpin))
        {
            if (m_countDown != null)
            {
                m_countDown.gameObject.SetActive(false);
            }
        }
        else
        {
            RefreshWatchVideoCountDown();
        }

        // The watch button is re-enabled here, but while the countdown is still being polled,
        // RefreshWatchVideoCountDown disables it again on the next frame.
        m_watchVideoBtn.isEnabled = true;
    }

    public override void OnShow()
    {
        base.OnShow();

        // Hides any prize panel left over from an earlier visit.
        m_spinDraw.rewardTrans.gameObject.SetActive(false);
        ActivityManager.Singleton.CheckLuckyDrawActivityDate();

        RefreshDrawTrans();

        // Every showing resets to a single spin, which also updates the coin price and runs
        // RefreshDrawTrans a second time.
        OnDraw1();

        RefreshDrawTimes();

        // The entry interstitial is tried only with the cloud ad switch on and without purchased
        // ad removal. The analytics event is sent only when ShowInsertAD returns true and
        // analytics is enabled.
        if (GameEnviroment.Instance.OpenUpltvCloud)
        {
            if (!GlobalVars.Ads.HasBuyRemoveAds)
            {
                if (GlobalVars.Ads.ShowInsertAD(true, enterSpin) && GameEnviroment.Instance.EnableGA)
                    UAnalytics.AnalyticsEvent.Custom("Ads:GambOnShow");
            }
        }

        // The banner is shown only for the JewelWitch skin without ad removal; OnHide hides it
        // under the same conditions.
        if(GameEnviroment.Instance.CurSkin == SkinName.JewelWitch)
        {
            if (!GlobalVars.Ads.HasBuyRemoveAds)
                GlobalVars.Ads.ShowBanner(GameEnviroment.Instance.GetAdsId(PlacementID.ProfileScreen));
        }

    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();
    }

    public override void OnHide()
    {
        base.OnHide();

        // Mirrors the banner check in OnShow, so the banner opened for this skin goes away when
        // the window closes.
        if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch)
        {
            if (!GlobalVars.Ads.HasBuyRemoveAds)
                GlobalVars.Ads.HideBanner();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // The wheel animation is advanced every frame. The video countdown label is also refreshed
        // every frame while its flag is set.
        m_spinDraw.Update();

        RefreshWatchVideoCountDown();
    }

    private void OnGet()
    {
        // Get and Sell stay disabled while the reward flies so the same prize cannot be claimed
        // twice; the flight callback turns them back on.
        m_getBtn.isEnabled = false;
        m_sellBtn.isEnabled = false;

        // The first reward entry's value is multiplied by drawMultipleTime, e.g. 50 gold with a
        // multiple of 2 becomes 100. Gold prizes are reported to the virtual-currency tracker with
        // that product.
        var rewards = new GameRewards(m_spinDraw.randReward.rewards);
        var reward = rewards.Items[0];
        reward.Value *= m_spinDraw.drawMultipleTime;
        if (reward.Type == GameRewardType.Gold)
            TDGAVirtualCurrency.OnReward(reward.Value, "GambWin");

        GlobalVars.ResourceSource = "Spin";
        // The flight starts from the prize icon inside rewardTrans. The callback restores the
        // window once the flight is over.
        HudManager.Instance.PlayFlyRewards(rewards, m_spinDraw.rewardTrans.Find("Item/Icon"), () =>
        {
            m_getBtn.isEnabled = true;
            m_sellBtn.isEnabled = true;
            m_spinDraw.rewardTrans.gameObject.SetActive(false);
            m_worth.text = m_spinDraw.GetRewardWorth().ToString();
            RefreshDrawTrans();
            if (!GlobalVars.Ads.HasBuyRemoveAds)
            {
                if (GlobalVars.Ads.ShowInsertAD(false, spinReward) && GameEnviroment.Instance.EnableGA)
                    UAnalytics.AnalyticsEvent.Custom("Ads:GambPop");

                m_lastShowFullScreenAdTime = Timer.GetSysTimeSinceStartUp();
            }

            m_cancleBtn.isEnabled = true;

            // For the JellyJam skin the draw-count buttons are not re-enabled here.
            if (GameEnviroment.Instance.CurSkin != SkinName.JellyJam)
            {
                m_draw1.isEnabled = true;
                m_draw3.isEnabled = true;

                RefreshDrawTimes();
            }
        }, 0.6f);
    }

    private void OnSell()
    {
        m_getBtn.isEnabled = false;
        m_sellBtn.isEnabled = false;

        var rewards = new GameRewards();
        var reward = new GameRewards.RewardValue();
        reward.Type = GameRewardType.Gold;
        // Selling pays gold equal to sellPrice times drawMultipleTime, e.g. a sellPrice of 20 on a
        // double spin pays 40.
        reward.Value = m_spinDraw.randReward.sellPrice * m_spinDraw.drawMultipleTime;
        rewards.Items.Add(reward);

        HudManager.Instance.PlayFlyRewards(rewards, m_spinDraw.rewardTrans.Find("Item/Icon"), () =>
        {
            m_getBtn.isEnabled = true;
            m_sellBtn.isEnabled = true;
            m_draw1.isEnabled = true;
            m_draw3.isEnabled = true;
            m_spinDraw.rewardTrans.gameObject.SetActive(false);
            RefreshDrawTrans();
            m_cancleBtn.isEnabled = true;

            RefreshDrawTimes();
        }, 0.6f);
    }

    private void OnDraw()
    {
        GlobalVars.ResourceSource = "Spin";

        // Draw-chance items are spent first; the gold path is tried only when UseItem returns
        // false.
        if (GameUserItemManager.Instance.UseItem(PurchasedItem.ItemDrawChance, m_spinDraw.drawMultipleTime))
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                // Decrements a stored free-item counter, never below zero, and only when analytics
                // is enabled.
                int freeCount = DB.GetInt("LuckyDrawItemFreeCount");
                if (freeCount > 0)
                {
                    DB.SetInt("LuckyDrawItemFreeCount", freeCount - 1);
                }
            }

            // Players whose purchase total is above zero draw from the gold-buyer roll and others
            // from the default roll. The gold and video paths make the same split.
            if (PaymentManager.PurchaseInTotal > 0)
            {
                m_spinDraw.StartDraw(ActivityManager.Singleton.LuckyDrawRandCookyGold());
            }
            else
            {
                m_spinDraw.StartDraw(ActivityManager.Singleton.LuckyDrawRandCooky());
            }

            ResetButton();

            // The free-draw total counts item spins and video spins; gold spins are not added to
            // it.
            SaveFreeDrawCount();
        }
        else
        {
            // The gold price is DrawCoin per spin times drawMultipleTime. If ConsumeCoins fails,
            // the coin tab of the store opens instead and no spin starts.
            if (PaymentManager.GetInstance().ConsumeCoins(CustomConfig.DrawCoin * m_spinDraw.drawMultipleTime))
            {
                TDGAItem.OnPurchase("ItemDrawChance", m_spinDraw.drawMultipleTime, CustomConfig.DrawCoin * m_spinDraw.drawMultipleTime);
                TDGAItem.OnUse("ItemDrawChance", m_spinDraw.drawMultipleTime);

                // The first gold spins follow a fixed sequence from the first LuckyDrawRandSec
                // entry, indexed by the player's gold-spin count; random rolls take over once the
                // count reaches the array length. For example, with 3 entries, counts 0 to 2 use
                // entries 0 to 2 and count 3 falls through to random.
                var arrSec = ActivityManager.Singleton.LuckyDrawRandSec[0].sec;
                if (LocalUser.Current.LukyDrawWithGoldCount < arrSec.Length)
                {
                    m_spinDraw.StartDraw(arrSec[LocalUser.Current.LukyDrawWithGoldCount]);
                }
                else
                {
                    if (PaymentManager.PurchaseInTotal > 0)
                    {
                        m_spinDraw.StartDraw(ActivityManager.Singleton.LuckyDrawRandCookyGold());
                    }
                    else
                        m_spinDraw.StartDraw(ActivityManager.Singleton.LuckyDrawRandCooky());
                }
                ResetButton();

                // The count grows by the multiple, is written to DB and is uploaded with the cloud
                // user data.
                LocalUser.Current.LukyDrawWithGoldCount+= m_spinDraw.drawMultipleTime;
                DB.SetInt("LukyDrawWithGoldCount", LocalUser.Current.LukyDrawWithGoldCount);
                CloudLoginManager.Instance.UploadUserData();
            }
            else
            {
               LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
            }
        }

        
    }
    /// <summary>
    /// Disables every control that could start another spin or close the window while the wheel
    /// turns. OnGet and OnSell turn them back on, and RefreshDrawTrans re-enables the watch button.
    /// </summary>
    private void ResetButton()
    {
        m_drawBtn.isEnabled = false;
        m_cancleBtn.isEnabled = false;
        m_draw1.isEnabled = false;
        m_draw3.isEnabled = false;
        m_watchVideoBtn.isEnabled = false;
    }

    private void OnWatchVideo()
    {
        // The ad tip asks for confirmation first, and the spin starts only when the rewarded video
        // reports completed.
        var adTip = UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>();
        adTip.ShowADTip(() =>
        {
            SdkManager.Instance.PlayVideoAd((completed) =>
            {
                if (completed)
                {
                    if (GameEnviroment.Instance.CurSkin != SkinName.JellyJam)
                    {
                        // The video timestamp is stored for every skin except JellyJam, while the
                        // CountDownManager countdown below starts for all skins.
                        DB.SetLong(KEY_LUCKY_DRAW, DateTime.Now.Ticks);
                    }
                    if (PaymentManager.PurchaseInTotal > 0)
                    {
                        m_spinDraw.StartDraw(ActivityManager.Singleton.LuckyDrawRandCookyGold());
                    }
                    else
                        m_spinDraw.StartDraw(ActivityManager.Singleton.LuckyDrawRandCooky());
                    ResetButton();
                    // Starts the 3600-second local countdown that CanWatchVideo and
                    // RefreshWatchVideoCountDown check.
                    CountDownManager.Instance.StartCountDown(KEY_LUCKY_DRAW, WatchVideoTime, CountDownManager.CountDownType.Local);

                    // Re-arms polling so OnUpdate shows the new countdown and keeps the watch
                    // button disabled.
                    m_isRefreshWatchVideoHint = true;
                    SaveFreeDrawCount();
                }
            });

        }, "免费抽奖", "观看广告免费抽奖", "ItemDrawChance");
    }

    /// <summary>
    /// A video spin needs an available ad for the given id in every case. It is offered when no
    /// timestamp is stored, when interval control is disabled, or when the local countdown has
    /// ended. While the countdown runs, it returns false without asking the ad system.
    /// </summary>
    public static bool CanWatchVideo(string id = "")
    {
        if (!DB.HasKey(KEY_LUCKY_DRAW) || GameEnviroment.Instance.DisableRewardedVideoIntervalControll)
        {
            return GlobalVars.Ads.IsGiftAdAvailable(id);
        }
        else
        {
            if (!CountDownManager.Instance.CountDown(KEY_LUCKY_DRAW, CountDownManager.CountDownType.Local))
            {
                return GlobalVars.Ads.IsGiftAdAvailable(id);
            }
            else
            {
                return false;
            }
        }
    }

    private void RefreshWatchVideoCountDown()
    {
        if (!m_isRefreshWatchVideoHint)
            return;

        // While the countdown runs, the label shows the remaining time and the button stays
        // disabled. Once it ends, the label is hidden, the button is enabled and the flag is
        // cleared, so later calls return at once.
        if (CountDownManager.Instance.CountDown(KEY_LUCKY_DRAW, CountDownManager.CountDownType.Local))
        {
            if (m_countDown != null)
            {
                m_countDown.text = "免费 " + CountDownManager.Instance.GetCountDownStr(KEY_LUCKY_DRAW, CountDownManager.CountDownType.Local);
                m_countDown.gameObject.SetActive(true);
            }
                
            m_watchVideoBtn.isEnabled = false;
        }
        else
        {
            if (m_countDown != null)
            {
                m_countDown.gameObject.SetActive(false);
            }

            m_isRefreshWatchVideoHint = false;
            m_watchVideoBtn.isEnabled = true;
        }
    }

    /// <summary>
    /// Works from the stored tick timestamp rather than CountDownManager. It returns true when no
    /// timestamp exists or the hour has passed, and writes mm:ss into timeStr only when a timestamp
    /// exists.
    /// </summary>
    public static bool GetLuckyDrawWatchVideoCountDown(ref string timeStr)
    {
        bool ready = false;
        if (DB.HasKey(KEY_LUCKY_DRAW))
        {
            long lastVideoTik = DB.GetLong(KEY_LUCKY_DRAW);
            // Example: a timestamp from 10 minutes ago leaves 3600 - 600 = 3000 seconds, which
            // formats as 50:00.
            long countDown = lastVideoTik + WatchVideoTime * TimeSpan.TicksPerSecond - DateTime.Now.Ticks;
            timeStr = string.Format("{0:D2}:{1:D2}"
                , countDown / TimeSpan.TicksPerMinute
                , (countDown/ TimeSpan.TicksPerSecond) % 60);
            if (countDown <= 0)
            {
                ready = true;
            }
        }
        else
        {
            ready = true;
        }
        return ready;
    }

    /// <summary>
    /// Adds drawMultipleTime to a stored running total; called after item spins and completed video
    /// spins.
    /// </summary>
    private void SaveFreeDrawCount()
    {
        int freetimes = DB.GetInt("LukyDrawFreeTimes");
        DB.SetInt("LukyDrawFreeTimes", freetimes + m_spinDraw.drawMultipleTime);
    }


    /// <summary>
    /// Sets the multiple to one, then updates the coin price label and the item-or-coin display to
    /// match it.
    /// </summary>
    private void OnDraw1()
    {
        m_spinDraw.drawMultipleTime = 1;
        m_drawCoin.text = m_spinDraw.GetDarwCoin().ToString();
        m_spinDraw.RefreshDrawCoin();
        RefreshDrawTrans();
    }

    private void OnDraw3()
    {
        
    }

    private void RefreshDrawTimes()
    {
       
    }
}
