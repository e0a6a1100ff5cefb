/*
 * Runs the seasonal reward popup in one of two modes, chosen by FestivalManager's isSeeReward
 * flag. In list mode it shows the board at full scale with the stage-based reward tier and no
 * collect button. In delivery mode a gift-cart sprite flies in, the board scales up, and each
 * prize flies from its effect slot to its item slot one after another. The cart then flies off and
 * the collect button pops in. Collecting flies the prizes to the HUD, then shrinks the board,
 * closes the popup and asks UIHalloweenMap to change the map. OnCreate must run first, since every
 * other method uses the children it caches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIHalloweenReward : UIWindow
{
    /// <summary>
    /// Eight parallel slots indexed together: itemEffects[i] is where prize i starts its flight,
    /// items[i] is where it lands, and itemCounts[i] is its amount label.
    /// </summary>
    private UISprite[] itemEffects = new UISprite[8];
    private UIButton buttonGetReward;
    private UISprite[] items = new UISprite[8];
    private UILabel[] itemCounts = new UILabel[8];
    private Transform effectBoard;
    private TweenScale rewardBoard;
    private UISprite spriteCar;
    private Transform carFrom;
    private Transform carTo;
    private Transform carHide;
    private Transform rewardList;
    private UIButton buttonRewardList;
    /// <summary>
    /// Set by PlayRewardEffect and read again by its delayed callbacks, so the cart's entry and
    /// exit flights use the same sprite.
    /// </summary>
    private string carSpriteName;
   

    public override void OnCreate()
    {
        base.OnCreate();
        buttonGetReward = GetChildComponent<UIButton>("ButtonGetReward");
        AddChildComponentMouseClick("ButtonGetReward", OnClickGetReward);

        // Children are looked up by a one-based suffix, so slot 0 maps to ItemEffect1 and Item1,
        // and each Item child needs a Label under it.
        for (int i = 0; i < itemEffects.Length; i++)
        {
            itemEffects[i] = GetChildComponent<UISprite>("ItemEffect" + (i + 1));
            items[i] = GetChildComponent<UISprite>("Item" + (i + 1));
            itemCounts[i] = UIToolkits.FindComponent<UILabel>(items[i].transform, "Label");
        }
        effectBoard = GetChildComponent<Transform>("EffectBoard");
        rewardBoard = GetChildComponent<TweenScale>("RewardBoard");
        spriteCar = GetChildComponent<UISprite>("SpriteCar");
        carFrom = GetChildComponent<Transform>("CarFrom");
        carTo = GetChildComponent<Transform>("CarTo");
        carHide = GetChildComponent<Transform>("CarHide");
        rewardList = GetChildComponent<Transform>("RewardList");
        buttonRewardList = GetChildComponent<UIButton>("ButtonRewardList");
        AddChildComponentMouseClick("ButtonRewardList", OnClickRewardList);
    }

    private void OnClickRewardList() {
        LoginState.Instance.ClosePopUpWindow();
    }

    public override void OnShow()
    {
 	   base.OnShow();

        // The flag is reset as soon as it is read, so only the next showing after it was set opens
        // in list mode; every other showing replays the delivery.
        if (FestivalManager.Instance.isSeeReward) {
            FestivalManager.Instance.isSeeReward = false;
            rewardList.gameObject.SetActive(true);
            effectBoard.gameObject.SetActive(false);
            rewardBoard.gameObject.SetActive(true);
            // Scale is forced to one because the board is otherwise brought up by its scale tween,
            // which list mode skips.
            rewardBoard.transform.localScale = Vector3.one;
            buttonGetReward.gameObject.SetActive(false);
            ShowRewardsList();
        } else {
            rewardList.gameObject.SetActive(false);
            effectBoard.gameObject.SetActive(true);
            rewardBoard.gameObject.SetActive(false);
            buttonGetReward.gameObject.SetActive(false);
            buttonGetReward.isEnabled = true;
            PlayRewardEffect();
        }
    }

    private void ShowRewardsList() {
        List<GameRewards.RewardValue> rewards = null;
        // The tier is chosen by progress: FinishedStageId 5 or more uses rewards[1], while 4, for
        // example, uses rewards[0].
        if (FestivalManager.Instance.halloweenActivity.FinishedStageId >= 5) {
            rewards = FestivalManager.Instance.halloweenActivity.rewards[1].rewardItems.Items;
        } else {
            rewards = FestivalManager.Instance.halloweenActivity.rewards[0].rewardItems.Items;
        }

        // With exactly seven prizes the seventh slot is placed at x 0; any other count puts it at
        // x -60.
        if (rewards.Count == 7) {
            items[6].transform.localPosition = new Vector3(0, 120, 0);
        } else {
            items[6].transform.localPosition = new Vector3(-60, 120, 0);
        }

        for (int i = 0; i < items.Length; i++) {
            if (i < rewards.Count) {
                if (rewards[i].Type == GameRewardType.Gold) {
                    items[i].spriteName = "BoxGold";
                    itemCounts[i].text = "x" + rewards[i].Value.ToString();
                } else if (rewards[i].Type == GameRewardType.Item) {
                    // Some items use a variant sprite name; the rest use the item id's name as the
                    // sprite name.
                    if (rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart) {
                        items[i].spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                    } else if (rewards[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && rewards[i].TimeLimit > 0) {
                        items[i].spriteName = PurchasedItem.ItemPreGame_AddEatColor + "_1";
                    } else {
                        items[i].spriteName = rewards[i].ItemId.ToString();
                    }

                    // Timed rewards show minutes instead of a count, e.g. TimeLimit 30 shows
                    // "30min".
                    if (rewards[i].TimeLimit > 0) {
                        itemCounts[i].text = rewards[i].TimeLimit.ToString() + "min";
                    } else {
                        itemCounts[i].text = rewards[i].Value.ToString();
                    }
                }
                items[i].gameObject.SetActive(true);
                
            } else {
                // Slots past the reward count are hidden, so with five rewards slots 5 to 7 stay
                // off.
                items[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnClickGetReward() {
        // Disabled first so a second click cannot start another collection while the flight is
        // running; OnShow re-enables it.
        buttonGetReward.isEnabled = false;
        // GetRewardItems is read twice into two lists that stay aligned by index with each other
        // and with items, so the fly animation pairs prize i with slot i and count i.
        List<PurchasedItem> purchaseItems = FestivalManager.Instance.halloweenActivity.GetRewardItems().Select(p => p.ItemId).ToList();
        List<int> counts = FestivalManager.Instance.halloweenActivity.GetRewardItems().Select(p => p.Value).ToList();

        HudManager.Instance.PlayFlyItems(purchaseItems, items.Select(p => p.transform).ToList(), counts, delegate() {
            // After a 0.3 s pause following the flight, HUD items are hidden, the board shrinks
            // and closes the popup, and the map is switched.
            Timer.AddDelayFunc(0.3f, () => {
                HudManager.Instance.HideAllItem();
                CloseRewardBoard();
                UIWindowManager.Singleton.GetUIWindow<UIHalloweenMap>().ChangeMap();
            });
        });
        // Runs immediately, not after the animation finishes.
        FestivalManager.Instance.halloweenActivity.SendReward();
        HudManager.Instance.JustShowMainMenu();
    }

    private void PlayRewardEffect() {
        // The cart sprite depends on progress: FinishedStageId 6 or more uses gift_2, while 5, for
        // example, uses gift_1.
        if (FestivalManager.Instance.halloweenActivity.FinishedStageId > 5) {
            carSpriteName = "gift_2";
        } else {
            carSpriteName = "gift_1";
        }
        spriteCar.spriteName = carSpriteName;
        spriteCar.MakePixelPerfect();

        List<GameRewards.RewardValue> rewards = FestivalManager.Instance.halloweenActivity.GetRewardItems();
        // Both sprites of a slot get the same name so the flying copy matches what lands; every
        // slot, used or not, starts hidden and is only revealed when its flight ends.
        for (int i = 0; i < items.Length; i++) {
            if (i < rewards.Count) {
                if (rewards[i].Type == GameRewardType.Gold) {
                    items[i].spriteName = "BoxGold";
                    itemEffects[i].spriteName = "BoxGold";
                    itemCounts[i].text = rewards[i].Value.ToString();
                } else if (rewards[i].Type == GameRewardType.Item) {
                    if (rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart) {
                        items[i].spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                        itemEffects[i].spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                    } else if (rewards[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && rewards[i].TimeLimit > 0) { 
                        items[i].spriteName = PurchasedItem.ItemPreGame_AddEatColor + "_1";
                        itemEffects[i].spriteName = PurchasedItem.ItemPreGame_AddEatColor + "_1";
                    } else {
                        items[i].spriteName = rewards[i].ItemId.ToString();
                        itemEffects[i].spriteName = rewards[i].ItemId.ToString();
                    }
                    if (rewards[i].TimeLimit > 0) {
                        itemCounts[i].text = rewards[i].TimeLimit.ToString() + "min";
                    } else {
                        itemCounts[i].text = rewards[i].Value.ToString();
                    }
                }
            }
            itemEffects[i].gameObject.SetActive(false);
            items[i].gameObject.SetActive(false);
        }
        spriteCar.gameObject.SetActive(false);
        if (rewards.Count == 7) {
            items[6].transform.localPosition = new Vector3(0, 120, 0);
        } else {
            items[6].transform.localPosition = new Vector3(-60, 120, 0);
        }
        // Flights start 0.2 s after showing, and screen positions are taken inside the callback
        // from the anchor transforms and the current camera.
        Timer.AddDelayFunc(0.2f, delegate() { 
            Vector2 oriPos1 = UIToolkits.GetUIObjectScreenPos(carFrom, CurCamera);
            Vector2 oriPos2 = UIToolkits.GetUIObjectScreenPos(carTo, CurCamera);
            FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIActivitySpriteOnUI, carSpriteName, "HalloweenRewardMove2"
                                                        , "ScoreGetStar", oriPos1, oriPos2, 0, 0, delegate () {
                spriteCar.gameObject.SetActive(true);
                ShowRewardBoard();
                // Prizes start 0.5 s after the cart arrives and the board begins scaling up.
                Timer.AddDelayFunc(0.5f, delegate() 
                { 
                    for (int j = 0; j < rewards.Count; j++) {
                        // k copies j because the landing callback runs later, when the shared loop
                        // variable j would already hold rewards.Count.
                        int k = j;
                        Vector2 oriPos3 = UIToolkits.GetUIObjectScreenPos(itemEffects[j].transform, CurCamera);
                        Vector2 targetPos3 = UIToolkits.GetUIObjectScreenPos(items[j].transform, CurCamera);

                        itemEffects[j].gameObject.SetActive(false);
                        items[j].gameObject.SetActive(false);
                        // Each flight is delayed by j * 0.2 s, e.g. three prizes leave at 0, 0.2
                        // and 0.4 s.
                        FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, itemEffects[j].spriteName, "HalloweenRewardFly"
                                                                    , "ScoreGetStar", oriPos3, targetPos3, 0, j * 0.2f, delegate () {
                                items[k].gameObject.SetActive(true);
                            // The landing of the last prize ends the sequence: the parked cart
                            // hides, a copy flies from carTo to carHide, and the collect button
                            // tweens up from zero scale.
                            if (k == rewards.Count - 1) {
                                spriteCar.gameObject.SetActive(false);
                                Vector2 oriPos4 = UIToolkits.GetUIObjectScreenPos(carHide, CurCamera);
                                FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UIActivitySpriteOnUI, carSpriteName, "HalloweenRewardMove2"
                                                                         , "ScoreGetStar", oriPos2, oriPos4, 0, 0, delegate () {
                                });

                                buttonGetReward.gameObject.SetActive(true);
                                buttonGetReward.transform.localScale = Vector3.zero;
                                buttonGetReward.GetComponent<TweenScale>().ResetToBeginning();
                                buttonGetReward.GetComponent<TweenScale>().PlayForward();
                            }
                        });
                    }
                });
               
            });
        });
        
    }

    public void ShowRewardBoard() {
        buttonGetReward.gameObject.SetActive(false);
        rewardBoard.gameObject.SetActive(true);
        // Clears any close callback that CloseRewardBoard left; without this, finishing the
        // forward tween would close the popup.
        rewardBoard.onFinished.Clear();
        rewardBoard.PlayForward();
    }

    public void CloseRewardBoard() {
        // The popup closes only when the reverse scale tween finishes, so the board visibly
        // shrinks first.
        rewardBoard.AddOnFinished(delegate() {
            LoginState.Instance.ClosePopUpWindow();
        });
        rewardBoard.PlayReverse();
    }
}
