/*
 * Presents the rewards of a finished chase, lets the player claim them once, and offers a rewarded
 * video that grants extra coins. OnCreate caches five reward slots and resolves the video
 * placement id. OnShow resets the click guards, sets up the buttons and fills the slots through
 * ShowReward. Claiming sends the rewards through ChasingManager and plays a fly-in animation. The
 * window then closes or, if a video is available and not yet used, leaves the video and close
 * buttons usable. The two bool flags stop each action from running twice per showing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.Analytics;

public class UIChasingReward : UIWindow 
{
    /// <summary>
    /// Three parallel slot arrays indexed together: the icon transform, its count label and its
    /// time-limit marker.
    /// </summary>
    private Transform[] spriteItems = new Transform[5];
    private UILabel[] labelItems = new UILabel[5];
    private UISprite[] spriteItemsLimit = new UISprite[5];

    private UIButton buttonClaim;
    private UIButton buttonClaimDouble;
    private UIButton buttonClose;
    private Transform coinFrom;

    /// <summary>
    /// Coins granted by one watched video; the same number drives the fly effect and the balance
    /// change.
    /// </summary>
    int adsCoins = 10;

    private bool isClickClaim = false;
    private bool isClickClaimDouble = false;

    List<GameRewards.RewardValue> rewards;
    string videoId = string.Empty;
	public UIChasingReward()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        buttonClose = GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", delegate ()
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        buttonClaim = GetChildComponent<UIButton>("ButtonClaim");
        AddChildComponentMouseClick("ButtonClaim", OnClickClaim);

        buttonClaimDouble = GetChildComponent<UIButton>("ButtonClaimDouble");
        AddChildComponentMouseClick("ButtonClaimDouble", delegate () 
        {
            // The guard is set before the availability check, so with no video available the click
            // is used up and the button does nothing until OnShow resets it.
            if (!isClickClaimDouble)
            {
                isClickClaimDouble = true;
                if (GlobalVars.Ads.IsGiftAdAvailable(videoId))
                {
                    GlobalVars.Ads.ShowGiftAd(OnClickClaimDouble, videoId);
                }
            }
        });

        for (int i = 0; i < spriteItems.Length; i++)
        {
            spriteItems[i] = GetChildComponent<Transform>("Item" + (i + 1));
            labelItems[i] = UIToolkits.FindComponent<UILabel>(spriteItems[i], "Label");
            spriteItemsLimit[i] = UIToolkits.FindComponent<UISprite>(spriteItems[i].transform, "SpriteLimit");
        }

        coinFrom = GetChildComponent<Transform>("SpriteCoinFrom");

        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.chasingReward);
	}

    public override void OnShow()
    {
        base.OnShow();

        isClickClaim = false;
        isClickClaimDouble = false;

        buttonClaim.gameObject.SetActive(true);
        // The close button stays hidden until a claim finishes, so the player has to claim before
        // dismissing.
        buttonClose.gameObject.SetActive(false);

        buttonClaimDouble.gameObject.SetActive(true);
        if (GlobalVars.Ads.IsGiftAdAvailable(videoId))
        {
            buttonClaimDouble.isEnabled = true;
        }
        else
        {
            buttonClaimDouble.isEnabled = false;
        }

        ShowReward();
    }

    void OnClickClaim()
    {
        if (!isClickClaim)
        {
            isClickClaim = true;

            // Rewards are fetched again at claim time, and this one list drives both the send and
            // the per-slot fly animation.
            rewards = ChasingManager.Instance.GetRewardItems();

            ChasingManager.Instance.SendRewards(rewards);

            HudManager.Instance.PlayFlyItems(rewards.Select(x => x.ItemId).ToList(), spriteItems.ToList(), rewards.Select(x => x.Value).ToList(), delegate ()
            {
                // After the fly-in and a 0.2 second pause: if a video was already started, the
                // window closes. Otherwise, if a video is available, claim is disabled and the
                // video and close buttons are shown; if not, the window closes.
                Timer.AddDelayFunc(0.2f, delegate ()
                {
                    if (isClickClaimDouble)
                    {
                        LoginState.Instance.ClosePopUpWindow();
                    }
                    else
                    {
                        if (GlobalVars.Ads.IsGiftAdAvailable(videoId))
                        {
                            buttonClaim.isEnabled = false;
                            buttonClose.gameObject.SetActive(true);
                            buttonClaimDouble.gameObject.SetActive(true);
                            buttonClaimDouble.isEnabled = true;
                        }
                        else
                        {
                            LoginState.Instance.ClosePopUpWindow();
                        }
                    }
                });
            });
        }
    }

    /// <summary>
    /// Callback passed to ShowGiftAd. It grants adsCoins with the source tagged WatchVideo and
    /// disables the video button; in the Finish state the window also closes after 0.5 seconds.
    /// </summary>
    void OnClickClaimDouble()
    {
        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, coinFrom, adsCoins);

        GlobalVars.ResourceSource = "WatchVideo";
        PaymentManager.GetInstance().AddCoins(adsCoins);
        buttonClaimDouble.isEnabled = false;

        if (ChasingManager.Instance.State == ChasingManager.ChasingState.Finish)
        {
            Timer.AddDelayFunc(0.5f, delegate ()
            {
                LoginState.Instance.ClosePopUpWindow();
            });
        }

        AnalyticsEvent.Custom("reindeer:ads_reindeer");
    }

    public void ShowReward()
    {
        // This local list hides the rewards field, which stays as OnClickClaim last set it.
        List<GameRewards.RewardValue> rewards = ChasingManager.Instance.GetRewardItems();

        // Slots past the reward count are hidden: e.g. three rewards show Item1 to Item3 and hide
        // Item4 and Item5.
        for (int i = 0; i < spriteItems.Length; i++)
        {
            if (i < rewards.Count)
            {
                if (rewards[i].Type == GameRewardType.Gold)
                {
                    spriteItems[i].GetComponent<UISprite>().spriteName = "BoxGold";
                    labelItems[i].text = "x" + rewards[i].Value;
                    spriteItemsLimit[i].alpha = 0;
                }
                else if (rewards[i].Type == GameRewardType.Item)
                {
                    // Infinite-heart rewards and timed colour boosts show their duration in
                    // minutes instead of a count and hide the limit marker. Other items show the
                    // count, with the marker only when TimeLimit is positive.
                    if (rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                    {
                        spriteItems[i].GetComponent<UISprite>().spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                        labelItems[i].text = "+" + rewards[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }
                    else if (rewards[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && rewards[i].TimeLimit > 0)
                    {
                        spriteItems[i].GetComponent<UISprite>().spriteName = PurchasedItem.ItemPreGame_AddEatColor + "_1";
                        labelItems[i].text = "+" + rewards[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }
                    else
                    {
                        if (rewards[i].TimeLimit > 0)
                        {
                            spriteItemsLimit[i].alpha = 1;
                        }
                        else
                        {
                            spriteItemsLimit[i].alpha = 0;
                        }

                        spriteItems[i].GetComponent<UISprite>().spriteName = rewards[i].ItemId.ToString();
                        labelItems[i].text = "x" + rewards[i].Value;
                    }
                }

                spriteItems[i].gameObject.SetActive(true);
            }
            else
            {
                spriteItems[i].gameObject.SetActive(false);
            }
        }

        // Requests a new table layout after slots were shown or hidden.
        GetChildComponent<UITable>("Table").repositionNow = true;
    }
}
