/*
 * Displays the piggy bank's status window: the coin slider with its open and max marks, the reward
 * slots, the description and, when the piggy is full, a countdown refreshed every frame. The open
 * button goes to UIPiggyBreak only when PiggyManager reports that the piggy can be opened;
 * otherwise it shows a message box. OnCreate sets the static videoid, which UIPiggyBreak reads, so
 * this window must be created first. OnShow and OnHide pair the banner ad for one skin, and in dev
 * mode a test field adds coins and redraws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPiggyInfo : UIWindow
{
    /// <summary>
    /// Shared with UIPiggyBreak; it stays empty until OnCreate here has run.
    /// </summary>
    public static string videoid = string.Empty;
    UIButton m_openBtn;
    UIButton m_closeBtn;
    UIButton m_helpBtn;

    UISlider m_coinSlider;
    UILabel m_zeroCoin;
    UILabel m_openCoin;
    UILabel m_maxCoin;
    UISprite[] m_itemGifts = new UISprite[3];
    UIButton[] m_itemMarks = new UIButton[3];
    UILabel[] m_itemCounts = new UILabel[3];
    UILabel m_title;
    UILabel m_desTop;
    UILabel m_desBottom;
    UILabel m_currCoin;
    UILabel m_countDown;
    UILabel m_price;

    Transform m_itemTips;

    public override void OnCreate()
    {
        m_openBtn = GetChildComponent<UIButton>("OpenBtn");
        AddChildComponentMouseClick("OpenBtn", OnOpenClick);
        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");
        AddChildComponentMouseClick("CloseBtn", delegate () { LoginState.Instance.ClosePopUpWindow(); });
        m_helpBtn = GetChildComponent<UIButton>("HelpBtn");
        AddChildComponentMouseClick("HelpBtn", delegate () { LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPiggyRule>()); });

        m_coinSlider = GetChildComponent<UISlider>("CoinSlider");
        m_zeroCoin = GetChildComponent<UILabel>("ZeroCoin");

        m_openCoin = GetChildComponent<UILabel>("OpenCoin");
        m_maxCoin = GetChildComponent<UILabel>("MaxCoin");
        m_title = GetChildComponent<UILabel>("Title");
        m_desTop = GetChildComponent<UILabel>("DesTop");
        m_desBottom = GetChildComponent<UILabel>("DesBottom");
        m_countDown = GetChildComponent<UILabel>("LabelCountDown");
        m_currCoin = GetChildComponent<UILabel>("LabelCurrCoin");
        m_price = GetChildComponent<UILabel>("OpenLabel");

        m_itemTips = GetChildComponent<Transform>("ItemTip");
        m_itemTips.gameObject.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            Debug.Log("GiftItem" + (i+1));
            m_itemGifts[i] = GetChildComponent<UISprite>("GiftItem" + (i + 1));
            m_itemMarks[i] = GetChildComponent<UIButton>("NotHave" + (i + 1));
            m_itemCounts[i] = GetChildComponent<UILabel>("LabelGiftCount" + (i + 1));
        }
        // Each locked-slot button moves the single shared tip under its gift sprite, 58 units
        // above it, before showing it.
        AddChildComponentMouseClick("NotHave1", delegate () {
            m_itemTips.SetParent(m_itemGifts[0].transform, false);
            m_itemTips.localPosition = new Vector3(0, 58);
            ShowItemTips(); });
        AddChildComponentMouseClick("NotHave2", delegate () {
            m_itemTips.SetParent(m_itemGifts[1].transform, false);
            m_itemTips.localPosition = new Vector3(0, 58);
            ShowItemTips(); });
        AddChildComponentMouseClick("NotHave3", delegate () { 
            m_itemTips.SetParent(m_itemGifts[2].transform, false);
            m_itemTips.localPosition = new Vector3(0, 58);
            ShowItemTips(); });

        AddChildComponentMouseClick("TestBtn", delegate ()
        {
            // The typed text is converted to an int, added as coins, and the whole window is
            // redrawn; the controls are visible only in dev mode.
            PiggyManager.Instance.AddCoinToPiggy(Convert.ToInt32(GetChildComponent<UIInput>("TestInput").value));
            OnShow();
        });

        videoid =GameEnviroment.Instance.GetAdsId(PlacementID.piggy);
    }

    void ShowItemTips()
    {
        m_itemTips.gameObject.SetActive(true);
        m_itemTips.localScale = Vector3.zero;
        TweenScale tween = m_itemTips.GetComponent<TweenScale>();
        // Old finish handlers are cleared first so repeated clicks do not stack hide callbacks;
        // the tip hides 0.5 s after its scale-in ends.
        tween.onFinished.Clear();
        tween.ResetToBeginning();
        tween.AddOnFinished(() => { Timer.AddDelayFunc(0.5f, () => { m_itemTips.gameObject.SetActive(false); }); });
        tween.PlayForward();
    }

    void OnOpenClick()
    {
        if (PiggyManager.Instance.IsCanOpen())
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPiggyBreak>());
        }
        else
        {
            UIMessageBox.Show("没有存储足够的金币，目前还不能开启！", true, null, "通知");
        }
    }

    public override void OnShow()
    {
        if (GameEnviroment.Instance.OpenDevModeOnMobile)
        {
            this.GetChildComponent<UIInput>("TestInput").gameObject.SetActive(true);
            this.GetChildComponent<UIButton>("TestBtn").gameObject.SetActive(true);
        }
        else
        {
            this.GetChildComponent<UIInput>("TestInput").gameObject.SetActive(false);
            this.GetChildComponent<UIButton>("TestBtn").gameObject.SetActive(false);
        }
        RefreshView();
        UnityEngine.Analytics.AnalyticsEvent.Custom("Piggy:window_emerge");
        // The banner shown here for the JewelWitch skin without remove-ads is hidden under the
        // same condition in OnHide.
        if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch
            && !GlobalVars.Ads.HasBuyRemoveAds)
        {
            GlobalVars.Ads.ShowBanner(GameEnviroment.Instance.GetAdsId(PlacementID.ProfileScreen));
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch
            && !GlobalVars.Ads.HasBuyRemoveAds)
        {
            GlobalVars.Ads.HideBanner();
        }
    }

    void RefreshView()
    {
        m_desBottom.text = "里面不仅有金币奖励，还有神秘的道具奖励！";
        Transform gifts = this.GetChildComponent<Transform>("Container");

        for (int i = 0; i< 3; i++)
        {
            // Slots up to the reward count start visible with their lock mark and no count; the
            // rest are hidden.
            if (i < PiggyManager.Instance.GetRewardsCount())
            {
                m_itemGifts[i].gameObject.SetActive(true);
                m_itemCounts[i].gameObject.SetActive(false);
                m_itemMarks[i].gameObject.SetActive(true);
            }
            else
            {
                m_itemGifts[i].gameObject.SetActive(false);
            }
            // Shifts the container so fewer slots stay centred: x 95 for one slot, 45 for two and
            // 0 otherwise; the switch runs on every loop pass with the same result.
            switch (PiggyManager.Instance.GetRewardsCount())
            {
                case 1:
                    gifts.localPosition = new Vector3(95, gifts.localPosition.y);
                    break;
                case 2:
                    gifts.localPosition = new Vector3(45, gifts.localPosition.y);
                    break;
                default:
                    gifts.localPosition = new Vector3(0, gifts.localPosition.y);
                    break;
            }
        }
        if (PiggyManager.Instance.IsCanOpen())
        {
            if (PiggyManager.Instance.IsPiggyFull())
            {
                m_desTop.text = Localization.Get("Piggy_Tip_Full");
            }
            else
            {
                m_desTop.text = Localization.Get("Piggy_Tip_CanOpen");
            }
            List<GameRewards.RewardValue> rewards = PiggyManager.Instance.GetPiggyRewards().Items;
            // The first reward entry is dropped, matching UIPiggyBreak, so the slots show the
            // later entries with counts and unlocked icons.
            rewards.RemoveAt(0);
            for (int i = 0; i < 3; i++)
            {
                if (i < rewards.Count)
                {
                    m_itemCounts[i].gameObject.SetActive(true);
                    m_itemCounts[i].text = rewards[i].Value.ToString();
                    m_itemGifts[i].spriteName = rewards[i].ItemId.ToString();
                    m_itemMarks[i].gameObject.SetActive(false);
                }
                else
                {
                    m_itemCounts[i].gameObject.SetActive(false);
                    m_itemMarks[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            // The localized text has its XXX placeholder replaced by the minimum coin amount
            // needed to open.
            string str = Localization.Get("Piggy_Tip_CantOpen").Replace("XXX", PiggyManager.Instance.GetMinOpenCoin().ToString());
            m_desTop.text = str;
        }

        m_coinSlider.value =PiggyManager.Instance.GetCoinSlider();
        m_openCoin.text = PiggyManager.Instance.GetMinOpenCoin().ToString();
        // Places the open mark between the zero and max labels by the can-open fraction; with zero
        // at x -200, max at x 200 and fraction 0.25, x = -200 + 400 × 0.25 = -100.
        m_openCoin.transform.localPosition = new Vector3(m_zeroCoin.transform.localPosition.x + (m_maxCoin.transform.localPosition.x - m_zeroCoin.transform.localPosition.x) * PiggyManager.Instance.GetCanOpenSlider()
            , m_openCoin.transform.localPosition.y, m_openCoin.transform.localPosition.z);

        m_maxCoin.text = PiggyManager.Instance.GetMaxCoin().ToString();

        m_currCoin.text = PiggyManager.Instance.CurrCoin.ToString();
        // The countdown label is shown only while the piggy is full, which is also the only case
        // in which ShowPiggyCountDown writes to it.
        if (PiggyManager.Instance.IsPiggyFull())
        {
            m_countDown.gameObject.SetActive(true);
        }
        else
        {
            m_countDown.gameObject.SetActive(false);
        }
        if (PiggyManager.Instance.CurrType == PiggyType.Free)
        {
            if (PiggyManager.Instance.IsCanOpen())
            {
                if (GlobalVars.Ads.CanPlayVideo(videoid))
                {
                    m_price.text = "免费开启";
                }
                else
                {
                    m_price.text = "免费开启";
                }
            }
            else
            {
                m_price.text = "免费开启";
            }
        }
        else
        {
            m_price.text = "免费开启";
        }
    }

    
    public override void OnUpdate()
    {
        ShowPiggyCountDown();
        base.OnUpdate();
    }

    void ShowPiggyCountDown()
    {
        if (PiggyManager.Instance.IsPiggyFull())
        {
            TimeSpan ts = PiggyManager.Instance.GetCountDown();
            // More than two days shows whole days only; otherwise the days are folded into the
            // hours, so 1 day 3:05:09 shows as "27:05:09".
            if (ts.TotalDays > 2)
            {
                m_countDown.text = (int)ts.TotalDays +"天";
            }
            else
            {
                m_countDown.text = (ts.Days * 24 + ts.Hours).ToString("D2") + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
            }            
        }
    }
}
