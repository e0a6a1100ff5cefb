/*
 * Shows up to five Christmas reward slots and lets the player claim them. ShowReward or
 * ShowBoxReward must run first. Each one fetches a reward list from the festival's Christmas
 * activity, stores it in rewards, records its source in isBoxReward and fills the slots.
 * OnClickGetReward then reads that same list to start one fly animation per entry, and calls the
 * send method that matches isBoxReward. The last entry's animation callback, when one is
 * registered, closes the popup after 0.3 seconds and re-shows the Christmas map window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIChristmasReward : UIWindow
{
    private UIButton buttonGetReward;
    /// <summary>
    /// The three slot arrays are parallel: index i in spriteItems, spriteItemsLimit and labelItems
    /// all belong to the same child ItemN, so five is the most entries this window can display.
    /// </summary>
    private Transform[] spriteItems = new Transform[5];
    private UISprite[] spriteItemsLimit = new UISprite[5];
    private UILabel[] labelItems = new UILabel[5];

    /// <summary>
    /// Set by ShowReward or ShowBoxReward and read on claim; it stays null until one of them has
    /// run.
    /// </summary>
    private List<GameRewards.RewardValue> rewards;
    /// <summary>
    /// Picks which send call OnClickGetReward makes; it is true only after ShowBoxReward.
    /// </summary>
    private bool isBoxReward = false;

    public override void OnCreate()
    {
        base.OnCreate();
        buttonGetReward = GetChildComponent<UIButton>("ButtonGetReward");
        AddChildComponentMouseClick("ButtonGetReward", OnClickGetReward);
        // Children are looked up by name, Item1 through Item5, and each must hold a Label and a
        // SpriteLimit child.
        for (int i = 0; i < spriteItems.Length; i++)
        {
            spriteItems[i] = GetChildComponent<Transform>("Item" + (i + 1));
            labelItems[i] = spriteItems[i].FindComponent<UILabel>("Label");
            spriteItemsLimit[i] = spriteItems[i].transform.FindComponent<UISprite>("SpriteLimit");
        }
    }

    public override void OnShow()
    {
        base.OnShow();
    }

    public void ShowReward(int index)
    {
        isBoxReward = false;
        rewards = FestivalManager.Instance.christmasActivity.GetRewardItems(index);
        // Slots past the end of rewards are hidden, and entries past the fifth are not displayed.
        // For three rewards, slots 0 to 2 are filled and activated and slots 3 and 4 are
        // deactivated.
        for (int i = 0; i < spriteItems.Length; i++)
        {
            if (i < rewards.Count)
            {
                // Gold shows the BoxGold sprite with an "x" count. An entry whose Type is neither
                // Gold nor Item keeps whatever sprite and label the slot had before, yet the slot
                // is still activated.
                if (rewards[i].Type == GameRewardType.Gold)
                {
                    spriteItems[i].GetComponent<UISprite>().spriteName = "BoxGold";
                    labelItems[i].text = "x" + rewards[i].Value;
                    spriteItemsLimit[i].alpha = 0;

                }
                else if (rewards[i].Type == GameRewardType.Item)
                {
                    // Infinite hearts are labeled by duration rather than count: TimeLimit 30
                    // reads "+30min", and the "_3" sprite variant is used.
                    if(rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                    {
                        spriteItems[i].GetComponent<UISprite>().spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                        labelItems[i].text = "+" + rewards[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }else if(rewards[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor  && rewards[i].TimeLimit > 0)
                    {
                        spriteItems[i].GetComponent<UISprite>().spriteName = PurchasedItem.ItemPreGame_AddEatColor + "_1";
                        labelItems[i].text = "+" + rewards[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }
                    else
                    {
                        // The limit badge is visible only for timed items, so an item with Value 3
                        // and TimeLimit 0 shows "x3" with no badge.
                        if(rewards[i].TimeLimit > 0)
                        {
                            spriteItemsLimit[i].alpha = 1;
                        }
                        else
                        {
                            spriteItemsLimit[i].alpha = 0;
                        }
                        // The item id's string form is used directly as the sprite name.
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
        // Asks the table to lay out again, because slots were just shown or hidden.
        GetChildComponent<UITable>("Table").repositionNow = true;
    }

    public void ShowBoxReward(int index)
    {
        isBoxReward = true;
        // Box rewards come from the activity cast to ChristmasActivity, and the cast throws if
        // christmasActivity is some other type. The slots are filled with the same rules as in
        // ShowReward.
        rewards = ((ChristmasActivity)FestivalManager.Instance.christmasActivity).GetBoxItems(index);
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
                    if (rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                    {
                        spriteItems[i].GetComponent<UISprite>().spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                        labelItems[i].text = "+" + rewards[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }
                    else if(rewards[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && rewards[i].TimeLimit > 0)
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
        GetChildComponent<UITable>("Table").repositionNow = true;
    }

    private void OnClickGetReward()
    {
        GlobalVars.ResourceSource = "Christmas";
        // Disabling the button stops further clicks from flying and sending the same list again.
        buttonGetReward.isEnabled = false;
        for (int i = 0; i < rewards.Count; i++)
        {
            // Gold uses PlayFlyEffect, infinite hearts use FlyItem and every other entry uses
            // PlayFlyItem. Each call gets the slot's transform as its start point and the entry's
            // Value.
            if (rewards[i].Type == GameRewardType.Gold)
            {
                HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, spriteItems[i].transform, rewards[i].Value);
            }else if (rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart)
            {
                // Only the last entry registers a completion callback, so the close-and-show-map
                // step runs once, after the final animation. If the last entry is Gold, no such
                // callback is registered here.
                if(i == rewards.Count - 1)
                {
                    HudManager.Instance.FlyItem(rewards[i].ItemId, spriteItems[i].transform, rewards[i].Value, () =>
                    {
                        Timer.AddDelayFunc(0.3f, () =>
                        {
                            LoginState.Instance.ClosePopUpWindow();
                            UIWindowManager.Singleton.GetUIWindow<UIChristmasMap>().OnShow();
                        });
                    });
                }
                else
                {
                    HudManager.Instance.FlyItem(rewards[i].ItemId, spriteItems[i].transform, rewards[i].Value);
                }
            } else
            {
                if (i == rewards.Count - 1)
                {
                    HudManager.Instance.PlayFlyItem(rewards[i].ItemId, spriteItems[i].transform, rewards[i].Value,()=>
                    {
                        Timer.AddDelayFunc(0.3f, () =>
                        {
                            LoginState.Instance.ClosePopUpWindow();
                            UIWindowManager.Singleton.GetUIWindow<UIChristmasMap>().OnShow();
                        });
                    });
                }
                else
                {
                    HudManager.Instance.PlayFlyItem(rewards[i].ItemId, spriteItems[i].transform, rewards[i].Value);
                }
            }
        }
        // The send call runs as soon as the animations have been started, not after they finish.
        // With an empty list nothing flies and only this send runs.
        if (isBoxReward)
        {
            ((ChristmasActivity)FestivalManager.Instance.christmasActivity).SendBoxReward();
        }
        else
        {
            FestivalManager.Instance.christmasActivity.SendReward();
        }
    }


}
