/*
 * Runs the confirm-to-break popup for the piggy bank: OnShow fills in the description, the
 * open-button price or skin and the reward icons from PiggyManager's current state. A click then
 * routes through OnClickBreak according to the piggy type. A free piggy is broken directly, or
 * after a rewarded video when one can play. A paid piggy buys gift bag 16, 17 or 18 and then opens
 * the piggy through BreakEnd. The isOpenClick flag, reset on every show, lets only one break
 * attempt start per display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPiggyBreak : UIWindow
{
    UILabel m_price;
    UILabel m_des;
    UIButton m_openBtn;
    UIButton m_closeBtn;

    Transform m_reward;
    Transform m_coin;
    /// <summary>
    /// Three fixed reward slots, filled from the children named GiftItem1 to GiftItem3.
    /// </summary>
    UISprite[] spritesReward = new UISprite[3];

    /// <summary>
    /// Set on the first open click and cleared only in OnShow, so repeated taps while a video or
    /// purchase is pending are ignored.
    /// </summary>
    bool isOpenClick;
    UILabel labelCoin;
    UITable tableReward;

    public override void OnCreate()
    {
        m_reward = GetChildComponent<Transform>("Reward");
        m_coin = GetChildComponent<Transform>("Coin");

        m_price = GetChildComponent<UILabel>("Price");
        m_des = GetChildComponent<UILabel>("Des");
        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");
        AddChildComponentMouseClick("CloseBtn", delegate () { LoginState.Instance.ClosePopUpWindow(); });
        m_openBtn = GetChildComponent<UIButton>("OpenBtn");
        AddChildComponentMouseClick("OpenBtn", OnClickBreak);
        labelCoin = GetChildComponent<UILabel>("LabelCoin");
        tableReward = GetChildComponent<UITable>("RewardBoard");
        for (int i = 0; i < spritesReward.Length; i++)
        {
            spritesReward[i] = GetChildComponent<UISprite>("GiftItem" + (i + 1));
        }
    }

    public override void OnShow()
    {
        isOpenClick = false;

        // The description text changes only with whether the piggy is already full.
        if (PiggyManager.Instance.IsPiggyFull())
        {
            m_des.text = "存钱罐已经存不下了！快来打碎它领取奖励！不仅有大量金币，同时还有神秘道具奖励";
        }
        else
        {
            m_des.text = "存钱罐还没有存满呢，存储的金币越多，开启所获得的奖励越丰富，确定现在就要打开它吗？";
        }

        if (PiggyManager.Instance.CurrType == PiggyType.Free)
        {
            // The video id is the static field set when UIPiggyInfo is created; the button shows
            // the video skin with no price text only when a video can actually play.
            if (GlobalVars.Ads.CanPlayVideo(UIPiggyInfo.videoid))
            {
                m_price.text = string.Empty;
                m_openBtn.normalSprite = "VideoRewardBtn";
            }
            else
            {
                m_openBtn.normalSprite = "Piggy_Btn_Green";
                m_price.text = "免费开启";
            }
        }
        else
        {
            // Each paid level reads the price string of the gift bag whose id OnClickBreak later
            // buys: Level1 to 16, Level2 to 17, Level3 to 18; any other type shows no price.
            switch (PiggyManager.Instance.CurrType)
            {
                case PiggyType.Level1:
                    m_price.text = PaymentManager.GetInstance().GetPaymentSubItem(CapsConfig.GiftBags.Find(x => x.Id==16).PayIndex).PriceStr;                    
                    break;
                case PiggyType.Level2:
                    m_price.text = PaymentManager.GetInstance().GetPaymentSubItem(CapsConfig.GiftBags.Find(x => x.Id == 17).PayIndex).PriceStr;
                    break;
                case PiggyType.Level3:
                    m_price.text = PaymentManager.GetInstance().GetPaymentSubItem(CapsConfig.GiftBags.Find(x => x.Id == 18).PayIndex).PriceStr;
                    break;
                default:
                    m_price.text = string.Empty;
                    break;
            }
            m_openBtn.normalSprite = "Piggy_Btn_Green";
        }
        // The sprite name may have changed above, so the button is resized to the new image.
        m_openBtn.GetComponent<UISprite>().MakePixelPerfect();

        if (labelCoin != null)
        {
            labelCoin.text = PiggyManager.Instance.CurrCoin.ToString();
        }

        // A layout without a RewardBoard table skips the reward icons entirely.
        if (tableReward == null)
        {
            return;
        }

        List<GameRewards.RewardValue> rewards = PiggyManager.Instance.GetPiggyRewards().Items;
        // The first reward entry is dropped and the slots show only the entries after it; with
        // three entries, slots 0 and 1 are filled and slot 2 is hidden.
        rewards.RemoveAt(0);
        for (int i = 0; i < spritesReward.Length; i++)
        {
            if (i<rewards.Count)
            {
                spritesReward[i].gameObject.SetActive(true);
                // The count label under each slot reads "x" plus the reward value, and the sprite
                // name is the item id.
                UIToolkits.FindComponent<UILabel>(spritesReward[i].transform, "LabelGiftCount").text = "x"+rewards[i].Value;
                spritesReward[i].spriteName = rewards[i].ItemId.ToString();
            }
            else
            {
                spritesReward[i].gameObject.SetActive(false);
            }
        }
        // Asks the table to lay out the active slots again after some were hidden.
        tableReward.repositionNow = true;
    }

    void OnClickBreak()
    {
        if (isOpenClick)
        {
            return;
        }
        // Tags resources granted from here with the "Piggy" source before any branch grants them.
        GlobalVars.ResourceSource = "Piggy";
        isOpenClick = true;
        switch (PiggyManager.Instance.CurrType)
        {
            case PiggyType.Free:
                // When no video can play, the free piggy breaks at once without an ad.
                if (GlobalVars.Ads.CanPlayVideo(UIPiggyInfo.videoid))
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        UnityEngine.Analytics.AnalyticsEvent.Custom("Ads:" + "PiggyFree");
                    }
                    GlobalVars.Ads.ShowVideo(() => { BreakPiggy(); }, UIPiggyInfo.videoid);
                }
                else
                {
                    BreakPiggy();
                }
                break;
            case PiggyType.Level1:
                UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(16, BreakEnd);
                break;
            case PiggyType.Level2:
                UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(17, BreakEnd);
                break;
            case PiggyType.Level3:
                UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(18, BreakEnd);
                break;
        }
    }

    void BreakEnd()
    {
        // Called back by the gift-bag purchase; only the paid path reaches this.
        PiggyManager.Instance.OpenPiggy();
    }

    /// <summary>
    /// Plays the reward animation for the free path and then opens the free piggy.
    /// </summary>
    void BreakPiggy()
    {
        foreach (var item in PiggyManager.Instance.GetRewardItem())
        {
            HudManager.Instance.PlayFlyItem(item.Key, m_reward, item.Value);
        }
        // The coin amount is read before OpenFreePiggy is called, so the flying gold reflects the
        // coins held at break time.
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_coin, PiggyManager.Instance.CurrCoin);
        PiggyManager.Instance.OpenFreePiggy();
        // The popup closes two seconds later, leaving time for the fly effects.
        Timer.AddDelayFunc(2, () => { BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(); });
    }
}
