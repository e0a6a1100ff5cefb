/*
 * Claim window for a collection tier. OnShow resets the one-shot flags, shows only the Claim
 * button and fills the slots from GetRewardItems. Claim sends the rewards and flies them. After
 * the flight and a 0.2-second delay it advances the reward state, then either offers Close plus a
 * rewarded-ad double claim, or closes the popup. The ad's callback, OnClickClaimDouble, sends the
 * stored list again without its timed entries and closes the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class UICollectionReward : UIWindow
{
    private UIButton buttonClaim;
    private UIButton buttonClaimDouble;
    private UIButton buttonClose;
    private UISprite spriteRewardIcon;

    /// <summary>
    /// One-shot guards that keep each button from acting twice; OnShow resets both.
    /// </summary>
    private bool isClickClaim = false;
    private bool isClickClaimDouble = false;

    private UnityEngine.Transform[] spriteItems = new UnityEngine.Transform[5];
    private UILabel[] labelItems = new UILabel[5];
    private UISprite[] spriteItemsLimit = new UISprite[5];
    List<GameRewards.RewardValue> rewards;
    /// <summary>
    /// Ad placement id, fetched once in OnCreate and used for both the availability check and the
    /// ad call.
    /// </summary>
    private string videoId = string.Empty;

    public override void OnCreate()
    {
        base.OnCreate();
        buttonClose = GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
        buttonClaim = GetChildComponent<UIButton>("ButtonClaim");
        AddChildComponentMouseClick("ButtonClaim", OnClickClaim);
        buttonClaimDouble = GetChildComponent<UIButton>("ButtonClaimDouble");
        AddChildComponentMouseClick("ButtonClaimDouble", () =>
        {
            // The guard is set before the ad check, so a tap when no ad is available still uses up
            // the one try for this showing.
            if (!isClickClaimDouble)
            {
                isClickClaimDouble = true;
                if(GlobalVars.Ads.IsGiftAdAvailable(videoId))
                {
                    // OnClickClaimDouble runs as the ad's callback and reuses rewards stored by
                    // OnClickClaim.
                    GlobalVars.Ads.ShowGiftAd(OnClickClaimDouble, videoId);
                }
            }
        });

        spriteRewardIcon = GetChildComponent<UISprite>("SpriteRewardIcon");
        for (int i = 0; i < spriteItems.Length; i++)
        {
            spriteItems[i] = GetChildComponent<Transform>("Item" + (i + 1));
            labelItems[i] = spriteItems[i].FindComponent<UILabel>("Label");
            spriteItemsLimit[i] = spriteItems[i].transform.FindComponent<UISprite>("SpriteLimit");
        }

        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.rainbow);
    }
    
    public override void OnShow()
    {
        base.OnShow();
        isClickClaim = false;
        isClickClaimDouble = false;
        // Each showing starts with only Claim visible.
        buttonClaim.gameObject.SetActive(true);
        buttonClose.gameObject.SetActive(false);
        buttonClaimDouble.gameObject.SetActive(false);
        ShowReward();
    }

    private void OnClickClaim()
    {
        if (!isClickClaim)
        {
            isClickClaim = true;
            rewards = CollectionManager.Instance.GetRewardItems();
            // With no rewards only Close appears, and because isClickClaim stays true, Claim does
            // nothing more.
            if (rewards == null)
            {
                buttonClose.gameObject.SetActive(true);
                return;
            }
            // Rewards are sent before the animation starts, not when it ends.
            CollectionManager.Instance.SendRewards(rewards);
            HudManager.Instance.PlayFlyItems(rewards.Select(x => x.ItemId).ToList(), spriteItems.ToList(), rewards.Select(x => x.Value).ToList(), () =>
            {
                Timer.AddDelayFunc(0.2f, () =>
                {
                    // The reward state advances only after the flight and the 0.2-second delay.
                    CollectionManager.Instance.ChangeRewardState();
                    if(GlobalVars.Ads.IsGiftAdAvailable(videoId))
                    {
                        buttonClaim.gameObject.SetActive(false);
                        buttonClose.gameObject.SetActive(true);
                        buttonClaimDouble.gameObject.SetActive(true);
                    }
                    else
                    {
                        LoginState.Instance.ClosePopUpWindow();
                    }
                   
                });
            });
        }
    }

    private void OnClickClaimDouble()
    {
        // Timed entries are dropped before the second send. Example: gold 100, an infinite heart
        // and an item x2 become gold 100 and item x2.
        rewards.RemoveAll(x => x.ItemId == PurchasedItem.Item_InfiniteHeart || (x.ItemId == PurchasedItem.ItemPreGame_AddEatColor && x.TimeLimit > 0));
        CollectionManager.Instance.SendRewards(rewards);

        HudManager.Instance.PlayFlyItems(rewards.Select(x => x.ItemId).ToList(), spriteItems.ToList(), rewards.Select(x => x.Value).ToList(), () =>
        {
            Timer.AddDelayFunc(0.2f, () =>
            {
                LoginState.Instance.ClosePopUpWindow();
            });
        });
        // A custom analytics event is logged once the double claim has been sent.
        UnityEngine.Analytics.AnalyticsEvent.Custom("crushtime:Ads_crushtime", null);
    }


    public void ShowReward()
    {

        // The slots are rebuilt from the current reward items each time the window shows; a null
        // list leaves them unchanged.
        List<GameRewards.RewardValue> items = CollectionManager.Instance.GetRewardItems();
        if (items == null)
        {
            return;
        }

        for (int i = 0; i < spriteItems.Length; i++)
        {
            if (i < items.Count)
            {
                if (items[i].Type == GameRewardType.Gold)
                {
                    spriteItems[i].GetComponent<UISprite>().spriteName = "BoxGold";
                    labelItems[i].text = "x" + items[i].Value;
                    spriteItemsLimit[i].alpha = 0;
                }
                else if (items[i].Type == GameRewardType.Item)
                {
                    if (items[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                    {
                        spriteItems[i].GetComponent<UISprite>().spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                        labelItems[i].text = "+" + items[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }
                    else if (items[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && items[i].TimeLimit > 0)
                    {
                        spriteItems[i].GetComponent<UISprite>().spriteName = PurchasedItem.ItemPreGame_AddEatColor + "_1";
                        labelItems[i].text = "+" + items[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }
                    else
                    {
                        if (items[i].TimeLimit > 0)
                        {
                            spriteItemsLimit[i].alpha = 1;
                        }
                        else
                        {
                            spriteItemsLimit[i].alpha = 0;
                        }
                        spriteItems[i].GetComponent<UISprite>().spriteName = items[i].ItemId.ToString();
                        labelItems[i].text = "x" + items[i].Value;
                    }
                }
                spriteItems[i].gameObject.SetActive(true);
            }
            else
            {
                spriteItems[i].gameObject.SetActive(false);
            }
        }
        GetChildComponent<UITable>("Table").repositionNow = true;
    }

   
}
