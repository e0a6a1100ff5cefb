/*
 * Collection event window. It shows the current tier's rewards in up to five slots, a progress bar
 * with a count, and a countdown refreshed each frame. The Go button opens the next available
 * stage, or the no-hearts popup. When CheckRewardState reports a reward is due, Close and Go are
 * disabled. After the bar animation, PlayGiftEffect reveals the finish sprite and opens
 * UICollectionReward. A test button, shown only in mobile dev mode, raises the collect count by 50
 * and redraws the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICollectionInfo : UIWindow
{
    private UIButton buttonTest;
    private UIButton buttonClose;
    private UISprite spriteSliderIcon;
    private UISprite spriteItemIcon;
    private UISlider sliderCollect;
    private UILabel labelCount;
    private UILabel labelCountDown;
    private UIButton buttonGo;
    private UISprite spriteFinish;

    /// <summary>
    /// Parallel slot arrays for children Item1 to Item5; here the slot itself is the UISprite.
    /// </summary>
    private UISprite[] spriteItems = new UISprite[5];
    private UISprite[] spriteItemsLimit = new UISprite[5];
    private UILabel[] labelItems = new UILabel[5];


    public override void OnCreate()
    {
        base.OnCreate();
        buttonClose = GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
        spriteSliderIcon = GetChildComponent<UISprite>("SpriteSliderIcon");
        spriteItemIcon = GetChildComponent<UISprite>("SpriteItemIcon");
        spriteFinish = GetChildComponent<UISprite>("SpriteFinish");
        sliderCollect = GetChildComponent<UISlider>("SliderCollect");
        // Starting at 0 means the first OnShow animates the bar, unless GetCollectProcess(false)
        // is also 0.
        sliderCollect.value = 0;
        labelCount = GetChildComponent<UILabel>("LabelCount");
        labelCountDown = GetChildComponent<UILabel>("LabelCountDown");
        buttonGo = GetChildComponent<UIButton>("ButtonGo");
        AddChildComponentMouseClick("ButtonGo", OnClickGo);

        for (int i = 0; i < spriteItems.Length; i++)
        {
            spriteItems[i] = GetChildComponent<UISprite>("Item" + (i + 1));
            labelItems[i] = spriteItems[i].transform.FindComponent<UILabel>("Label");
            spriteItemsLimit[i] = spriteItems[i].transform.FindComponent<UISprite>("SpriteLimit");
        }


        buttonTest = GetChildComponent<UIButton>("ButtonTest");
        AddChildComponentMouseClick("ButtonTest", () =>
        {
            CollectionManager.Instance.CollectCount += 50;
            // The count is capped at the last tier's count. Example: last tier 300 and count 280
            // become 330, which is clamped to 300. This reads the last element of rewards, so the
            // list must not be empty.
            if (CollectionManager.Instance.CollectCount >= CollectionManager.Instance.rewards[CollectionManager.Instance.rewards.Count - 1].count)
            {
                CollectionManager.Instance.CollectCount = CollectionManager.Instance.rewards[CollectionManager.Instance.rewards.Count - 1].count;
            }
            // The window is only redrawn while the event is active.
            if (CollectionManager.Instance.IsActive)
            {
                OnShow();
            }
        });

        // The test button is visible only when dev mode on mobile is turned on.
        if (GameEnviroment.Instance.OpenDevModeOnMobile)
        {
            buttonTest.SetActive(true);
        }
        else
        {
            buttonTest.SetActive(false);
        }
    }




    public override void OnShow()
    {
        base.OnShow();

        // The DesNew label is hidden for English and shown for every other language.
        if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            GetChildComponent<UILabel>("DesNew").SetActive(false);
        }
        else
        {
            GetChildComponent<UILabel>("DesNew").SetActive(true);
        }
      
        

        ShowReward();
        spriteFinish.gameObject.SetActive(false);
        spriteSliderIcon.spriteName = CollectionManager.Instance.GetCollectionIcon();
        spriteItemIcon.spriteName = CollectionManager.Instance.GetCollectionIcon();
        // While a reward is due, the player cannot close the window or leave it through Go.
        if (CollectionManager.Instance.CheckRewardState())
        {
            buttonClose.isEnabled = false;
            buttonGo.isEnabled = false;
        }
        else
        {
            buttonClose.isEnabled = true;
            buttonGo.isEnabled = true;
        }
        labelCount.text = CollectionManager.Instance.CollectCount + "/" + CollectionManager.Instance.GetRweardNeedCount();
        // If the bar differs from GetCollectProcess(false), it first snaps to GetCollectProcess().
        // After 0.5 seconds it tweens for 0.8 seconds to the GetCollectProcess(false) value, and
        // only then checks for a due reward. If the bar already matches, the gift effect just
        // waits 0.5 seconds when a reward is due.
        if (sliderCollect.value != CollectionManager.Instance.GetCollectProcess(false))
        {
            sliderCollect.value = CollectionManager.Instance.GetCollectProcess();

            Timer.AddDelayFunc(0.5f, () =>
            {

                TweenSlider.Begin(sliderCollect, 0.8f, CollectionManager.Instance.GetCollectProcess(), CollectionManager.Instance.GetCollectProcess(false)).AddOnFinished(() =>
                {
                    if (CollectionManager.Instance.CheckRewardState())
                    {
                        PlayGiftEffect();
                    }
                });
            });

        }
        else
        {
            if (CollectionManager.Instance.CheckRewardState())
            {
                Timer.AddDelayFunc(0.5f, PlayGiftEffect);
            }
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Recomputed every frame from the manager's remaining time.
        labelCountDown.text = StringHelper.GetTimeCountDownString(CollectionManager.Instance.GetActiveCountDown());
    }

    private void OnClickGo()
    {
        // Go always targets the stage numbered StageAvailableCount.
        GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
        if (!HeartManager.CanUseHeart())
        {
            // The no-hearts popup is told which stage was requested.
            UINoMoreHearts.ClickedStageNumber = GlobalVars.CurStageNum;
            Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
        }
        else
        {
            LoginState.Instance.PopUpStageInfo();
            MapController.Instance.MoveToStage(GlobalVars.CurStageNum);
        }
    }

    public void ShowReward()
    {

        List<GameRewards.RewardValue> items = CollectionManager.Instance.GetRewardItems();
        // With no reward list the slots keep their previous content.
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
                    // Same display rules as the other reward windows: duration labels for infinite
                    // hearts and timed AddEatColor, and "x" counts with a limit badge for other
                    // timed items.
                    if (items[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                    {
                        spriteItems[i].spriteName = PurchasedItem.Item_InfiniteHeart + "_3";
                        labelItems[i].text = "+" + items[i].TimeLimit + "min";
                        spriteItemsLimit[i].alpha = 0;
                    }
                    else if (items[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && items[i].TimeLimit > 0)
                    {
                        spriteItems[i].spriteName = PurchasedItem.ItemPreGame_AddEatColor + "_1";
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
                        spriteItems[i].spriteName = items[i].ItemId.ToString();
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
        // Lays out the table again after slots were shown or hidden.
        GetChildComponent<UITable>("Table").repositionNow = true;
    }

    public void PlayGiftEffect()
    {
        // The finish sprite is revealed only in the animation's completion callback.
        FlyEffectManager.Singleton.AddTweenerAnim("CollectGiftBtn", spriteFinish.transform, 0, () =>
          {
              spriteFinish.gameObject.SetActive(true);
              // Example with three tiers: RewardState 0 or 1 opens the reward window as a sub
              // popup, and RewardState 2, the last tier, opens it with PopUpWindow.
              if (CollectionManager.Instance.RewardState < CollectionManager.Instance.rewards.Count - 1)
              {
                  LoginState.Instance.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UICollectionReward>());
              }
              else
              {
                  LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UICollectionReward>());
              }
          });
    }
}
