/*
 * Drives the event's main window, with three target-stage boxes, a reward board with up to four
 * slots, a how-to-play panel and a live countdown. OnShow checks TimeStageManager and switches to
 * collect mode when the next uncollected reward's stage is finished. When the window's show effect
 * ends, OnShowEffectPlayOver may play a one-time intro and then calls PlayBoxAnim. PlayBoxAnim
 * staggers the box animations and, in collect mode, opens the reward board through
 * ShowRewardsInfo. onCollectRewards hands the reward slots to the manager, and OnHide clears the
 * collect state so the next show works it out again.
 */
using System;
using System.Linq;
using UnityEngine;

public class UITimeStage : UIWindow
{
    /// <summary>
    /// Per-stage widgets, indexed 0..2 in the same order as TimeStageManager.TargetStages, so index
    /// i always refers to the i-th target stage.
    /// </summary>
    private UISprite[] m_boxClosed = new UISprite[3];
    private UISprite[] m_boxOpened = new UISprite[3];
    private UILabel[] m_stageLbl = new UILabel[3];
    private Transform[] m_stageInfo = new Transform[3];
    private UISprite[] m_stageState = new UISprite[3];

    /// <summary>
    /// Reward slots on the board; a stage with fewer than four rewards leaves the extra slots
    /// hidden.
    /// </summary>
    private UnityEngine.Transform[] m_rewardItems = new Transform[4];

    UISprite m_npc;
    UILabel m_timelbl;
    UILabel m_howtoplay;
    UnityEngine.Transform m_timeBg;
    UnityEngine.Transform m_mask;
    /// <summary>
    /// Set by PlayBoxAnim and cleared in OnHide, so the countdown label only updates after the box
    /// animation has started.
    /// </summary>
    bool m_openCountDown;
    UIButton m_changeToRank;
    UIButton m_btnHowToPlay;
    UIButton m_btnCollect;
    UIButton m_btnCloseDark;
    TweenAlpha m_alpha;
    /// <summary>
    /// Index of the stage whose rewards are on the board; -1 until a box is clicked or collect mode
    /// picks a stage.
    /// </summary>
    int m_currentIndex = -1;
    /// <summary>
    /// True while the window is in collect mode. It hides the close button, changes the alert text
    /// and shows the collect button.
    /// </summary>
    bool m_collectReward = false;
    /// <summary>
    /// False during the first-activation intro and true again once it ends; callers read it through
    /// OpenBackKey.
    /// </summary>
    bool m_openBackKey = true;
    public bool ShowingReward
    {
        get
        {
            return m_collectReward;
        }
    }
    public override void OnCreate()
    {
        base.OnCreate();
        m_howtoplay = this.GetChildComponent<UILabel>("HowToPlayTips");
        m_mask = this.GetChildComponent<UnityEngine.Transform>("Mask");
        m_npc = this.GetChildComponent<UISprite>("Npc");
        // Children are found by one-based names: the loop over i = 0..2 binds Stage1..Stage3,
        // Box1..Box3 and Box1_1..Box3_1. Only the closed boxes BoxN get a click handler.
        for (int i = 0; i < 3; i++)
        {
            UnityEngine.Transform tran = this.GetChildComponent<UnityEngine.Transform>("Stage" + (i + 1));
            m_boxClosed[i] = this.GetChildComponent<UISprite>("Box" + (i + 1));
            m_boxOpened[i] = this.GetChildComponent<UISprite>("Box" + (i + 1) + "_1");
            m_stageLbl[i] = UI_Extensions.FindChild<UILabel>(tran, "StageInfo/StageNum");
            m_stageInfo[i] = UI_Extensions.FindChild<UnityEngine.Transform>(tran, "StageInfo");
            m_stageState[i] = UI_Extensions.FindChild<UISprite>(tran, "State");
            AddChildComponentMouseClick("Box" + (i + 1), onBoxClick);
        }
        m_timeBg = GetChildComponent<UnityEngine.Transform>("TimeImg");
        m_timelbl = GetChildComponent<UILabel>("Time");
        m_changeToRank = GetChildComponent<UIButton>("BtnRankBottom");
        m_btnHowToPlay = GetChildComponent<UIButton>("BtnHowToPlay");

        m_btnCollect = GetChildComponent<UIButton>("BtCollect");
        m_alpha = GetChildComponent<TweenAlpha>("Dark");


        for (int m = 0; m < 4; m++)
        {
            m_rewardItems[m] = GetChildComponent<UnityEngine.Transform>("Reward" + (m + 1));
        }



        AddChildComponentMouseClick("BtnRankBottom", () =>
        {

        });
        AddChildComponentMouseClick("BtnClose", () =>
        {
            // Clearing onFinished first stops a callback left from collect mode, such as closing
            // the event, from firing on this fade-out.
            m_alpha.onFinished.Clear();
            m_alpha.PlayReverse();
            m_mask.gameObject.SetActive(false);
        });

        m_btnCloseDark = this.GetChildComponent<UIButton>("BtnClose");
        AddChildComponentMouseClick("BtCollect", onCollectRewards);

        // Swaps the Main panel for the HowToPlay panel and fades in the dark layer. Only after the
        // fade do the close button and the NPC tween appear, and the tips typewriter starts only
        // when the NPC tween finishes.
        AddChildComponentMouseClick("BtnHowToPlay", () =>
        {
            GetChildComponent<Transform>("Main").gameObject.SetActive(false);
            GetChildComponent<Transform>("HowToPlay").gameObject.SetActive(true);
            m_mask.gameObject.SetActive(true);
            m_howtoplay.gameObject.SetActive(false);
            m_alpha.gameObject.SetActive(true);
            m_alpha.onFinished.Clear();
            m_alpha.ResetToBeginning();
            m_alpha.PlayForward();
            m_npc.gameObject.SetActive(false);
            EventDelegate.Set(m_alpha.onFinished, () =>
            {
                m_btnCloseDark.gameObject.SetActive(true);
                FlyEffectManager.Singleton.AddTweenerAnim("TimeStageNpc", m_npc.transform, () =>
                {
                    m_howtoplay.gameObject.SetActive(true);
                    m_howtoplay.text = "时间挑战者活动开启时，需要在48小时内完成提示中的关卡，以获得丰富的奖励";
                    TypewriterEffect tpeffect = m_howtoplay.gameObject.GetComponent<TypewriterEffect>();
                    // Restarting the typewriter replays the text from the first character each
                    // time the tips are opened.
                    tpeffect.ResetToBeginning();
                });
            });
        });
    }

    void onCollectRewards()
    {
        // Runs only when the clicked stage has been finished and is exactly the next reward after
        // RewardIndex. For example, with RewardIndex 0 and FinishedStageIndex 1, only index 1
        // passes; index 0 is already collected and index 2 is not finished.
        if ((TimeStageManager.Instance.FinishedStageIndex) >= m_currentIndex && m_currentIndex == TimeStageManager.Instance.RewardIndex + 1)
        {
            // Disabled before the call so a second tap cannot start another collection;
            // ShowRewardsInfo turns it back on next time.
            m_btnCollect.isEnabled = false;
            TimeStageManager.Instance.CollectRewards(m_rewardItems, () =>
            {
                HudManager.Instance.HideAllExtendBtn();
                HudManager.Instance.HideAllItem(false);
                m_alpha.onFinished.Clear();
                m_alpha.PlayReverse();
                m_mask.gameObject.SetActive(false);
                m_collectReward = false;
                // Once every stage is cleared, the event window is closed, but only after the
                // fade-out ends.
                if (TimeStageManager.Instance.StageClear)
                {
                    EventDelegate.Set(m_alpha.onFinished, () =>
                    {
                        TimeStageManager.Instance.CloseTimeStage();
                    });
                }
                // Tells the map to redraw the stage that was just rewarded.
                MapController.Instance.RefreshStage(TimeStageManager.Instance.TargetStages[m_currentIndex].Stage);
            });
        }
    }

    void onBoxClick()
    {
        // Gets the index from the clicked object's name: "Box3" becomes 3, minus one gives index
        // 2.
        m_currentIndex = UIButton.current.name.Replace("Box", string.Empty).ToInt() - 1;
        ShowRewardsInfo();
    }

    void ShowRewardsInfo()
    {
        UnityEngine.Transform main = GetChildComponent<UnityEngine.Transform>("Main");
        main.gameObject.SetActive(true);
        UnityEngine.Transform rewards = main.Find("RewardBoards");
        GetChildComponent<UnityEngine.Transform>("HowToPlay").gameObject.SetActive(false);
        m_howtoplay.gameObject.SetActive(false);
        m_btnCollect.gameObject.SetActive(false);
        // Re-enables the button here because onCollectRewards left it disabled after the last
        // collection.
        m_btnCollect.isEnabled = true;
        m_mask.gameObject.SetActive(true);
        UILabel lblalert = GetChildComponent<UILabel>("lblAlert");
        lblalert.gameObject.SetActive(false);
        // All slots start hidden, and each one is shown only when its fly-in effect arrives.
        for (int i = 0; i < 4; i++)
        {
            m_rewardItems[i].gameObject.SetActive(false);
        }
        m_alpha.gameObject.SetActive(true);
        m_alpha.ResetToBeginning();
        m_alpha.PlayForward();
        m_alpha.onFinished.Clear();
        // Everything after this waits for the dark fade-in, so the slot positions read for the fly
        // targets come from the finished layout.
        EventDelegate.Set(m_alpha.onFinished, () =>
        {
            TimeStageManager.TimeStage stage = TimeStageManager.Instance.TargetStages[m_currentIndex];
            // Shifts the board left by the number of rewards so the visible slots sit centred: 4
            // gives -125, 3 gives -80, 2 gives -40, and 1 or none gives 0.
            if (stage.Rewards.Items.Count == 4)
            {
                UI_Extensions.LocalPositionX(rewards, -125f);
            }
            else if (stage.Rewards.Items.Count == 3)
            {
                UI_Extensions.LocalPositionX(rewards, -80f);
            }
            else if (stage.Rewards.Items.Count == 2)
            {
                UI_Extensions.LocalPositionX(rewards, -40f);
            }
            else
            {
                UI_Extensions.LocalPositionX(rewards, 0);
            }
            if (!m_collectReward)
            {
                lblalert.text = string.Format("成功挑战第 {0} 关来领取奖励", stage.Stage);
            }
            else
            {
                lblalert.text = string.Format("太棒了！你成功挑战了第 {0} 关", stage.Stage);
            }
            TypewriterEffect txtEffect = lblalert.GetComponent<TypewriterEffect>();
            Vector2 boxvec = UIToolkits.GetUIObjectScreenPos(m_boxClosed[m_currentIndex].transform, CurCamera);
            // Keeps the value returned by the last AddFlyEffect. It is later passed to the collect
            // button's tween, so that button appears in step with the final flight.
            float tween = 0;
            for (int i = 0; i < 4; i++)
            {
                // Copies i so each arrival callback shows its own slot and not the loop's final
                // value.
                int tmp = i;
                if (i < stage.Rewards.Items.Count)
                {
                    UIMission.RefreshReward(m_rewardItems[i], stage.Rewards.Items[i]);
                    Vector2 rwardVec = UIToolkits.GetUIObjectScreenPos(m_rewardItems[i], CurCamera);
                    string spName = string.Empty;
                    if (stage.Rewards.Items[i].Type == GameRewardType.Gold)
                    {
                        spName = "BoxGold";
                    }
                    else if (stage.Rewards.Items[i].Type == GameRewardType.Item)
                    {
                        // Infinite-heart items use a sprite name made from the item id plus its
                        // time limit, such as id + "_" + limit. Other items use the id alone.
                        spName = stage.Rewards.Items[i].ItemId == PurchasedItem.Item_InfiniteHeart ? (stage.Rewards.Items[i].ItemId.ToString() + "_" + stage.Rewards.Items[i].TimeLimit.ToString()) : (stage.Rewards.Items[i].ItemId.ToString());
                    }
                    else if (stage.Rewards.Items[i].Type == GameRewardType.PetPoint)
                    {
                        spName = "BoxPetPoint";
                    }
                    string randomName = "TimeStageBoxRewardShow" + m_currentIndex;
                    tween = FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, spName, randomName, boxvec, rwardVec, 0, 0, () =>
                    {
                        m_rewardItems[tmp].gameObject.SetActive(true);
                        // Only the first arrival shows the alert and starts its typewriter; later
                        // arrivals find it already active.
                        if (!lblalert.gameObject.activeSelf)
                        {
                            lblalert.gameObject.SetActive(true);
                            txtEffect.ResetToBeginning();
                        }
                    });
                }
            }

            // The close button is hidden in collect mode, so the board is left through the collect
            // button.
            m_btnCloseDark.gameObject.SetActive(!m_collectReward);
            if (m_collectReward)
            {
                HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxShowCollectBtn", m_btnCollect.transform, tween);
            }
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        m_alpha.gameObject.SetActive(false);
        for (int i = 0; i < 3; i++)
        {
            // Only one i can equal RewardIndex + 1, and it enters collect mode only if that stage
            // is finished. The collect flag stays set until OnHide, so a later OnShow without a
            // hide keeps the earlier choice.
            if (!m_collectReward && (TimeStageManager.Instance.FinishedStageIndex) >= i && i == TimeStageManager.Instance.RewardIndex + 1)
            {
                m_currentIndex = i;
                m_collectReward = true;
                m_mask.gameObject.SetActive(true);
            }
            m_boxClosed[i].gameObject.SetActive(false);
            m_boxOpened[i].gameObject.SetActive(false);
            m_boxClosed[i].transform.localScale = Vector3.one;
            m_stageLbl[i].text = TimeStageManager.Instance.TargetStages[i].Stage.ToString();
            m_stageInfo[i].gameObject.SetActive(false);
            m_stageState[i].gameObject.SetActive(false);
        }

        if (TimeStageManager.Instance.FirstActivite)
        {
            m_timeBg.gameObject.SetActive(false);
            m_openBackKey = false;
        }
        else
        {
            m_timeBg.gameObject.SetActive(true);
        }
        // Both buttons stay disabled until PlayBoxAnim finishes its work, so the how-to-play panel
        // cannot interrupt the box animation.
        m_btnHowToPlay.isEnabled = false;
        m_changeToRank.isEnabled = false;
    }

    public bool OpenBackKey()
    {
        return m_openBackKey;
    }

    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);
        // The first activation runs two tweens on the time banner before the boxes animate, and
        // the back key stays blocked until both finish. FirstActivite is cleared here, so later
        // shows go straight to PlayBoxAnim.
        if (TimeStageManager.Instance.FirstActivite)
        {
            m_openBackKey = false;
            TimeStageManager.Instance.FirstActivite = false;
            FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBoxTime", m_timeBg,
                () =>
                {
                    m_timeBg.gameObject.SetActive(true);
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowBoxTimeScale", m_timeBg, () =>
                     {
                         PlayBoxAnim();
                         m_openBackKey = true;
                     });
                });
        }
        else
        {
            PlayBoxAnim();
        }

    }
    void PlayBoxAnim()
    {
        m_openCountDown = true;
        bool showCollectBtn = false;
        // Boxes are staggered by i * 0.2 seconds, starting at 0, 0.2 and 0.4. A box whose index is
        // above RewardIndex is still unopened; the others are shown already opened.
        for (int i = 0; i < 3; i++)
        {
            int index = i;
            if (TimeStageManager.Instance.RewardIndex < i)
            {
                // In collect mode the first unopened box is the one at RewardIndex + 1, which
                // equals m_currentIndex. It plays the opening animation and then opens the reward
                // board.
                if (m_collectReward && !showCollectBtn)
                {
                    FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_boxOpened[i].transform, i * 0.2f, () =>
                    {
                        m_boxOpened[index].transform.gameObject.SetActive(true);
                        m_boxOpened[index].transform.localScale = Vector3.one;
                        ShowRewardsInfo();
                    });
                    m_stageState[i].gameObject.SetActive(false);
                    m_stageInfo[i].gameObject.SetActive(false);
                    FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_stageState[i].transform, i * 0.2f);
                    showCollectBtn = true;
                }
                else
                {
                    FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBox", m_boxClosed[i].transform, i * 0.2f, () =>
                    {
                        m_boxClosed[index].transform.gameObject.SetActive(true);
                        m_boxClosed[index].transform.localScale = Vector3.one;
                        TweenScale tweenscale = m_boxClosed[index].transform.gameObject.GetComponent<TweenScale>();
                        tweenscale.ResetToBeginning();
                    });
                }
            }
            else
            {
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_boxOpened[i].transform, i * 0.2f, () =>
                {
                    m_boxOpened[index].transform.gameObject.SetActive(true);
                    m_boxOpened[index].transform.localScale = Vector3.one;
                });
                m_stageState[i].gameObject.SetActive(false);
                m_stageInfo[i].gameObject.SetActive(false);
                FlyEffectManager.Singleton.AddTweenerAnim("TimeBoxFinished", m_stageState[i].transform, i * 0.2f);
            }
        }

        // While stages remain, the stage labels from CurrentIndex onward fade in after one second,
        // and the buttons unlock at the same moment. When every stage is cleared, the buttons
        // unlock at once.
        if (!TimeStageManager.Instance.StageClear)
        {
            Timer.AddDelayFunc(1.0f, () =>
            {
                for (int i = 0; i < 3; i++)
                {
                    if (TimeStageManager.Instance.CurrentIndex <= i)
                    {
                        m_stageState[i].gameObject.SetActive(false);
                        m_stageInfo[i].gameObject.SetActive(true);
                        FlyEffectManager.Singleton.AddTweenerAnim("ShowTimeBoxStageAlpha", m_stageInfo[i].transform, null);
                    }
                }
                m_btnHowToPlay.isEnabled = true;
                m_changeToRank.isEnabled = true;
            });
        }
        else
        {
            m_btnHowToPlay.isEnabled = true;
            m_changeToRank.isEnabled = true;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_openCountDown)
        {
            bool canRes;
            long ts;
            // Only the formatted string is used; the remaining-time and status outputs are
            // ignored.
            string str = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, TimeStageManager.Instance.EndTime, out ts, out canRes);
            m_timelbl.text = str;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        m_openCountDown = false;
        // Clearing the collect state and index lets the next OnShow work out collect mode again.
        m_collectReward = false;
        m_currentIndex = -1;
        m_mask.gameObject.SetActive(false);
    }
}
