/*
 * Shows the subscriber reward popup. When SubscribeManager.isClickReward is set, a closing tween
 * plays on a gift box and then reveals the open button; opening the box swaps to the reward board.
 * Otherwise the reward board appears directly. Either reward button claims the reward and flies
 * three item sprites from their icons to HUD targets, and the first item to land closes the popup.
 * The isClickOpen and isClickReward flags are reset on every show.
 */
using System;
using UnityEngine;

public class UISubscribeReward : UIWindow
{
    private UISprite[] itemsIcon = new UISprite[4];
    private UISprite[] loginItemsIcon = new UISprite[5];

    private Transform boxBoard;
    private Transform openBoard;
    private Transform rewardBoard;

    private UIButton openBoxBtn;
    private UIButton getRewardBtn;
    private UIButton loginRewardBtn;

    private Transform boxIcon;

    private bool isClickReward;
    private bool isClickOpen;

    public override void OnCreate()
    {
        base.OnCreate();
        
        boxBoard = GetChildComponent<Transform>("BoxBoard");
        openBoard = GetChildComponent<Transform>("OpenBoard");
        rewardBoard = GetChildComponent<Transform>("RewardBoard");

        openBoxBtn = GetChildComponent<UIButton>("OpenBtn");
        AddChildComponentMouseClick("OpenBtn", OnClickOpenBox);

        getRewardBtn = GetChildComponent<UIButton>("GetRewardBtn");
        AddChildComponentMouseClick("GetRewardBtn", OnClickGetReward);

        loginRewardBtn = GetChildComponent<UIButton>("LoginRewardBtn");
        AddChildComponentMouseClick("LoginRewardBtn", OnClickLoginReward);

        boxIcon = GetChildComponent<Transform>("RewardIcon");

        // Slots 0 to 3 map to ItemIcon1 to ItemIcon4; OnClickGetReward flies slots 1 to 3.
        for (var i = 0; i < 4; i++)
        {
            itemsIcon[i] = GetChildComponent<UISprite>("ItemIcon" + (i + 1));
        }
        // The loop fills slots 0 to 3 from UISingleIcon1 to UISingleIcon4; OnClickLoginReward
        // flies slots 1 to 3.
        for (var i = 0; i < 4; i++)
        {
            loginItemsIcon[i] = GetChildComponent<UISprite>("UISingleIcon" + (i + 1));
        }
    }

    public override void OnShow()
    {
        base.OnShow();

        // The buff board is shown half a second after the window, on the HUD whose buffScoreBtn
        // and buffColorBtn later serve as fly targets. The cast requires the HUD to be a
        // CookyHudManager.
        Timer.AddDelayFunc(0.5f, delegate()
        {
            ((CookyHudManager)HudManager.Instance).ShowBuffBoard();
        });
        
        isClickReward = false;
        isClickOpen = false;

        openBoard.gameObject.SetActive(false);
        if (SubscribeManager.Instance.isClickReward)
        {
            rewardBoard.gameObject.SetActive(false);
            boxBoard.gameObject.SetActive(true);
            PlayBoxEffect();
        }
        else
        {
            boxBoard.gameObject.SetActive(false);
            rewardBoard.gameObject.SetActive(true);
        }
    }

    private void OnClickGetReward()
    {
        if (isClickReward) return;
        isClickReward = true;

        // The reward is claimed before any effect starts. Only the star item's callback closes the
        // popup; the other two items pass none.
        SubscribeManager.Instance.GetSubscribeReward();

        CookyHudManager HUD = ((CookyHudManager)HudManager.Instance);
        FlyItem("ItemPreGame_Star_1", itemsIcon[1].transform, HUD.buffScoreBtn.transform, 1, delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        FlyItem("Item_InfiniteHeart_3", itemsIcon[2].transform, HudManager.Instance.Heart.transform, 1, null);
        FlyItem("ItemPreGame_AddEatColor_1", itemsIcon[3].transform, HUD.buffColorBtn.transform, 1, null);
    }
    
    private void OnClickLoginReward()
    {
        // This handler shares isClickReward with OnClickGetReward, so one claim per showing covers
        // both buttons.
        if (isClickReward) return;
        isClickReward = true;

        SubscribeManager.Instance.GetSubscribeReward();
		
        CookyHudManager HUD = ((CookyHudManager)HudManager.Instance);
        FlyItem("ItemPreGame_Star_1", loginItemsIcon[1].transform, HUD.buffScoreBtn.transform, 1, delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
        FlyItem("Item_InfiniteHeart_3", loginItemsIcon[2].transform, HudManager.Instance.Heart.transform, 1, null);
        FlyItem("ItemPreGame_AddEatColor_1", loginItemsIcon[3].transform, HUD.buffColorBtn.transform, 1, null);
    }

    private void OnClickOpenBox()
    {
        if (isClickOpen) return;
        isClickOpen = true;

        FlyEffectManager.Singleton.AddTweenerAnim("SubscribeGiftOpen", boxIcon, 0, delegate
        {
            boxBoard.gameObject.SetActive(false);
            rewardBoard.gameObject.SetActive(true);
        });
    }

    private void PlayBoxEffect()
    {
        // The open button stays hidden until the SubscribeGiftClose tween calls back, so
        // OnClickOpenBox cannot fire while that tween is playing.
        openBoxBtn.gameObject.SetActive(false);

        FlyEffectManager.Singleton.AddTweenerAnim("SubscribeGiftClose", boxIcon, 0.5f, delegate
        {
            openBoxBtn.gameObject.SetActive(true);
        });
    }

    public void FlyItem(string item, Transform from, Transform to, int num, System.Action endCb)
    {
        // Both endpoints are converted to screen positions with the UIArchivement window's camera,
        // so they share one coordinate space.
        Camera UIVirtualCamera = UIWindowManager.Singleton.GetUIWindow<UIArchivement>().CurCamera;
        
        Vector2 fromPos = UIToolkits.GetUIObjectScreenPos(from, UIVirtualCamera);
        Vector2 toPos = Vector2.zero;
        toPos = UIToolkits.GetUIObjectScreenPos(to, UIVirtualCamera);

        int offsetX = (int) BaseApplication.BaseSingleton.Width / 2 ;
        string FlyType = string.Empty;

        // The arc direction depends on which half of the screen the start lies in and whether the
        // target has a larger y. For example, width 1080 gives offsetX 540; a start at x 800, y
        // 600 with a target at y 1200 picks ItemRewardFlyRight, while the same target from x 300
        // picks ItemRewardFlyLeft.
        if (fromPos.x > offsetX)
        {
            FlyType = toPos.y > fromPos.y ? "ItemRewardFlyRight" : "ItemRewardFlyLeft";
        }
        else
        {
            FlyType = toPos.y > fromPos.y ? "ItemRewardFlyLeft" : "ItemRewardFlyRight";
        }


        // Each copy's delay argument grows by 0.05, so num 3 gives 0, 0.05 and 0.1. Every copy
        // receives the same endCb.
        for (int i = 0; i < num; i++)
        {
            FlyEffectManager.Singleton.AddFlyEffect(
                EffectSprite.UISingleSpriteOnUI,
                item,
                FlyType,
                fromPos,
                toPos,
                0,
                0.05f * i,
                endCb);
        }
    }
}
