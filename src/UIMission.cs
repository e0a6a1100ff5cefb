/*
 * Shows the current mission from MissionManager, with its text, progress bar and up to two reward
 * slots, and drives what happens when the player acts on it. Refresh rebuilds every widget from
 * MissionManager and runs on each show and after each claim. OnClickMission takes one of three
 * paths: claim the rewards when progress has reached the target, jump to another screen when the
 * mission names a target, or just close. A claim grants each reward through GetMissionRewards and
 * also lists it in the UINewItem window. Buttons stay locked until that window hides and calls
 * FlyEffectEnd, which starts the next mission and refreshes. The double button plays a rewarded
 * video and then claims with every amount doubled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIMission : UIWindow
{
    UILabel m_missionTitle;
    UILabel m_missionContent;
    UILabel m_missionDiscribe;
    UniIcon m_missionIcon;
    GameRewards m_missionRewards;
    Transform m_reward0;
    Transform m_reward1;
    /// <summary>
    /// Running totals of gold and pet points granted by the current claim. OnClickMission zeroes
    /// them before each claim and GetMissionRewards adds to them.
    /// </summary>
    int m_goldWhenGetReward;
    int m_CPWhenGetReward;
    UIButton m_okBtn;
    UIButton m_cancelBtn;
    UIButton m_doubleBtn;
    Transform m_rewardTrans;
    Transform m_missionFinishTrans;
    Transform m_missionBoard;
    UILabel m_finishContent;
    UISprite m_background;
    /// <summary>
    /// Holds the two reward slot transforms Reward0 and Reward1, filled once in OnCreate. Refresh
    /// can show at most this many rewards.
    /// </summary>
    List<Transform> m_rewards = new List<Transform>();
    /// <summary>
    /// Ad placement id for the mission video. The click handlers read it when clicked, so assigning
    /// it at the end of OnCreate is still in time.
    /// </summary>
    string videoId;

    public UIMission()
        : base()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_missionTitle = GetChildComponent<UILabel>("MissionTitle");
        m_missionContent = GetChildComponent<UILabel>("MissionContent");
        m_missionDiscribe = GetChildComponent<UILabel>("MissionDiscribe");
        m_missionIcon = GetChildComponent<UniIcon>("MissionIcon");
        m_okBtn = GetChildComponent<UIButton>("OKBtn");
        m_cancelBtn = GetChildComponent<UIButton>("CancelBtn");
        m_rewardTrans = GetChildComponent<Transform>("RewardBoard");
        m_missionFinishTrans = GetChildComponent<Transform>("MissionFinishPic");
        m_missionBoard = GetChildComponent<Transform>("MissionBoard");
        m_finishContent = GetChildComponent<UILabel>("FinishContent");
        m_background = GetChildComponent<UISprite>("Background");
        m_doubleBtn = GetChildComponent<UIButton>("DoubleBtn");
        // Exactly two reward slots are looked up. Refresh sizes its loop from this list.
        for (int i = 0; i < 2; i++)
        {
            m_rewards.Add(GetChildComponent<Transform>("Reward" + i));
        }
        AddChildComponentMouseClick("CancelBtn", () => { LoginState.Instance.ClosePopUpWindow(); });
        AddChildComponentMouseClick("OKBtn", () =>
        {
            OnClickMission();
        });
        // Acts only if a video can play now. The doubled claim runs only from the video's
        // completion callback, after the ad tip is accepted.
        AddChildComponentMouseClick("DoubleBtn", () =>
        {
            if (GlobalVars.Ads.CanPlayVideo(videoId))
            {
                UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>().ShowADTip(() =>
                {
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        UnityEngine.Analytics.AnalyticsEvent.Custom("Ads:MissionReward", null);
                    }

                    GlobalVars.Ads.ShowVideo(() =>
                    {
                        OnClickMission(true);
                    }, videoId);
                });
            }
        });
        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.mission);
    }

    /// <summary>
    /// Uses the same progress test as Refresh, so the action matches the OK label Refresh chose.
    /// With no mission left, the button only closes the popup.
    /// </summary>
    private void OnClickMission(bool isdouble = false)
    {
        if (!MissionManager.Instance.MissionAvailable())
        {
            LoginState.Instance.ClosePopUpWindow();
        }
        else
        {
            if (MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
            {
                // A finished mission is not claimed offline. The notice is shown, the popup stays
                // open and the mission is unchanged.
                if (Application.internetReachability == NetworkReachability.NotReachable)//网络畅通检测
                {
                    InGameNoticeManager.Instance.AddNotice("请确认网络畅通", 1.5f);
                }
                else
                {
                    m_goldWhenGetReward = 0;
                    m_CPWhenGetReward = 0;
                    // Rewards are fetched again at claim time rather than reusing what Refresh
                    // displayed.
                    m_missionRewards = MissionManager.Instance.GetCurMissionReward();
                    GetMissionRewards(m_missionRewards, isdouble);
                    ShowFlash();

                    // Locks both buttons and stretches the background collider to 2048 by 2048 so
                    // it swallows clicks while the reward window plays. FlyEffectEnd restores the
                    // collider to the sprite size.
                    m_okBtn.isEnabled = false;
                    m_cancelBtn.isEnabled = false;
                    m_background.GetComponent<BoxCollider>().size = new Vector3(2048f, 2048f, 0.0f);
                    // FlyEffectEnd runs as the hide callback of UINewItem, so the next mission
                    // starts only after the reward window closes.
                    UINewItem.ShowItems(()=>{ FlyEffectEnd(); });
                }
            }
            else
            {
                if (MissionManager.Instance.CurrentIsRiddleMission())
                {
                    CameraEffectManager.Singleton.EndBlurRapid();
                    LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRiddleRetry>());
                }
                else
                {
                    int stageNumber = 0;
                    // stageNumber is only meaningful for the Stage target, where it picks the map
                    // stage to move to and click.
                    MissionManager.MissionJumpTo jumpto = MissionManager.Instance.GetCurMissionJumpTo(out stageNumber);
                    if (jumpto != MissionManager.MissionJumpTo.None)
                    {
                        // The jump runs 0.3 seconds later, after this popup has already been
                        // closed on the line below.
                        Timer.AddDelayFunc(0.3f, () =>
                        {
                            if (jumpto == MissionManager.MissionJumpTo.Challenge)
                            {
                                HudManager.Instance.OnChallengeBtnClick();
                            }
                            else if (jumpto == MissionManager.MissionJumpTo.UserInfo)
                            {
                                HudManager.Instance.OnClickMyInfo();
                            }
                            else if (jumpto == MissionManager.MissionJumpTo.Stage)
                            {
                                MapController.Instance.MoveToStage(stageNumber, () => { MapController.Instance.ClickStage(stageNumber); });
                            }
                            else if (jumpto == MissionManager.MissionJumpTo.Social)
                            {
                                UIWindowManager.Singleton.GetUIWindow<UIAddFriend>().ShowAddFriendUI();
                            }
                        });
                    }

                    LoginState.Instance.ClosePopUpWindow();
                }
            }
        }
    }

    /// <summary>
    /// Undoes the lock set in OnClickMission and advances MissionManager. It then saves user data
    /// and refreshes, so the window shows the next mission or the all-done state.
    /// </summary>
    private void FlyEffectEnd()
    {
        m_okBtn.isEnabled = true;
        m_cancelBtn.isEnabled = true;
        m_background.GetComponent<BoxCollider>().size = new Vector3(m_background.width, m_background.height, 0.0f);
        MissionManager.Instance.StartNewMission();
        m_okBtn.SetState(UIButtonColor.State.Normal, false);
        m_cancelBtn.SetState(UIButtonColor.State.Normal, false);
        CloudLoginManager.Instance.UploadUserData(null, null);
        Refresh();
    }

    private void ShowFlash()
    {
    }

    /// <summary>
    /// Applies every reward entry to the matching game system and records it in UINewItem with the
    /// same amount. For example, a Gold entry of 100 with isDouble set adds 200 coins, adds 200 to
    /// m_goldWhenGetReward and appends 200 gold to the reward window. Entries of any other type are
    /// skipped.
    /// </summary>
    void GetMissionRewards(GameRewards reward, bool isDouble = false)
    {
        // Tags the resource source as "Mission" before any coins or points are added.
        GlobalVars.ResourceSource = "Mission";

        int multiplier = 1;
        if (isDouble)
        {
            multiplier = 2;
        }

		foreach (GameRewards.RewardValue rewardvalue in reward.Items)
		{
			if (rewardvalue.Type == GameRewardType.Gold) {
				
				m_goldWhenGetReward += rewardvalue.Value * multiplier;
                PaymentManager.GetInstance().AddCoins(rewardvalue.Value * multiplier, true);
                UINewItem.AppendGold(rewardvalue.Value * multiplier);
                TDGAVirtualCurrency.OnReward(rewardvalue.Value * multiplier, "Mission");
                
            } else if (rewardvalue.Type == GameRewardType.PetPoint) {
				
				m_CPWhenGetReward += rewardvalue.Value * multiplier;
				
                PetManager.Singleton.AddPetPoint( rewardvalue.Value * multiplier);
                UINewItem.AppendPetPoint(rewardvalue.Value * multiplier);
            } else if (rewardvalue.Type == GameRewardType.Item) {
				
                // Items keep their TimeLimit both in the inventory and in the reward window entry.
                GameUserItemManager.Instance.AddItem(rewardvalue.ItemId, rewardvalue.Value * multiplier, rewardvalue.TimeLimit);

                UINewItem.AppendItem(rewardvalue.ItemId, rewardvalue.Value * multiplier, rewardvalue.TimeLimit);
            }

		}
	}
    
    /// <summary>
    /// Rebuilds the whole window from MissionManager's current mission. The all-done case hides the
    /// mission board and the rewards and returns early.
    /// </summary>
    private void Refresh()
    {
        UILabel okBtnLabel = GetChildComponent<UILabel>("OKBtnLabel");
        if (!MissionManager.Instance.MissionAvailable())
        {
            m_missionTitle.text = "任务全部完成！";
            m_finishContent.text = "你完成了所有的任务！接下来挑战自我并等待我们的更新吧！";
            m_missionDiscribe.text = "高手总是寂寞的，试试精英汇聚的挑战赛吧！";
            m_missionFinishTrans.gameObject.SetActive(true);
            okBtnLabel.text = "了解！";
            m_finishContent.gameObject.SetActive(true);
            m_missionBoard.gameObject.SetActive(false);
            m_rewardTrans.gameObject.SetActive(false);
            return;
        }

        m_missionTitle.text = MissionManager.Instance.GetCurMissionTitle();
        m_missionContent.text = MissionManager.Instance.GetCurMissionContent();
        m_missionDiscribe.text = MissionManager.Instance.GetCurMissionDiscribe();
        m_missionIcon.SetIcon(MissionManager.Instance.GetCurMissionIconName(), false);
        m_missionRewards = MissionManager.Instance.GetCurMissionReward();
        m_missionFinishTrans.gameObject.SetActive(false);
        m_finishContent.gameObject.SetActive(false);
        m_rewardTrans.gameObject.SetActive(true);
        m_missionBoard.gameObject.SetActive(true);

        // Walks whichever is longer, the rewards or the slots. With one reward and two slots, slot
        // 0 is filled and slot 1 hidden. With three rewards, the third has no slot and is not
        // shown.
        int slotCount = Math.Max(m_missionRewards.Items.Count, m_rewards.Count);

        for (int i = 0; i < slotCount; ++i)
        {
            if (i < m_missionRewards.Items.Count && i < m_rewards.Count)
            {
                m_rewards[i].gameObject.SetActive(true);
                UIMission.RefreshReward(m_rewards[i], m_missionRewards.Items[i]);
            }
            else
            {
                if (m_rewards.Count > i)
                    m_rewards[i].gameObject.SetActive(false);
            }
        }
        // One reward is shifted to x 123 to sit centred, and two rewards sit at x 0. Any other
        // count leaves the position unchanged.
        if (m_missionRewards.Items.Count == 1)
        {
            GetChildComponent<Transform>("RewardTrans").LocalPositionX(123f);
        }
        else if (m_missionRewards.Items.Count == 2)
        {
            GetChildComponent<Transform>("RewardTrans").LocalPositionX(0f);
        }

        UILabel progressLabel = GetChildComponent<UILabel>("ProgressLabel");
        
        progressLabel.text = MissionManager.Instance.GetCurMissionProgress().ToString() + "/" + MissionManager.Instance.GetCurMissionTargetProgress();
        UISprite progressBar = GetChildComponent<UISprite>("ProgressBar");
        // Fill is progress over target, for example 3 of 5 gives 0.6. A completed mission can
        // reach 1 or more.
        progressBar.fillAmount = ((float)MissionManager.Instance.GetCurMissionProgress() / (float)MissionManager.Instance.GetCurMissionTargetProgress());
        if (m_doubleBtn != null)
        {
            // The double button is hidden by default and shown below only for a claimable mission
            // with a playable video.
            m_doubleBtn.gameObject.SetActive(false);
        }
        m_okBtn.GetComponent<Animation>().enabled = true;
        // The OK label follows the three outcomes of OnClickMission. A mission with no jump target
        // and no riddle gets "了解！" with the button animation turned off.
        if (MissionManager.Instance.GetCurMissionProgress() >= MissionManager.Instance.GetCurMissionTargetProgress())
        {
            okBtnLabel.text = "领取奖励";

            if (m_doubleBtn != null)
            {
                m_doubleBtn.gameObject.SetActive(GlobalVars.Ads.CanPlayVideo(videoId));
            }
        }
        else
        {
            int jumpStageNumber = 0;
            if (!MissionManager.Instance.CurrentIsRiddleMission() && MissionManager.Instance.GetCurMissionJumpTo(out jumpStageNumber) == MissionManager.MissionJumpTo.None)
            {
                okBtnLabel.text = "了解！";
                m_okBtn.GetComponent<Animation>().enabled = false;
            }
            else
            {
                okBtnLabel.text = "走起！";
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        Refresh();
        // The banner is shown only for the JewelWitch skin when ads have not been removed. OnHide
        // hides it under the same test.
        if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch && !GlobalVars.Ads.HasBuyRemoveAds)
        {
            GlobalVars.Ads.ShowBanner(GameEnviroment.Instance.GetAdsId(PlacementID.ProfileScreen));
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch && !GlobalVars.Ads.HasBuyRemoveAds)
        {
            GlobalVars.Ads.HideBanner();
        }
    }

    /// <summary>
    /// Static so other screens can draw a reward into a slot with the same child layout:
    /// RewardIcon, TimeLimit and CountLabel. Gold and pet points use fixed icons and hide the
    /// time-limit badge.
    /// </summary>
    public static void RefreshReward(Transform trans, GameRewards.RewardValue rewardvalue)
    {
        UniIcon icon = UIToolkits.FindComponent<UniIcon>(trans, "RewardIcon");
		if (rewardvalue.Type == GameRewardType.Gold) 
        {
            icon.SetIcon("UIBoard:Item_Coins",false);
            UIToolkits.FindComponent<UISprite>(trans, "TimeLimit").gameObject.SetActive(false);
        }
		else if (rewardvalue.Type == GameRewardType.PetPoint)
        {
            icon.SetIcon("UIBoard:IconCP", false);
            UIToolkits.FindComponent<UISprite>(trans, "TimeLimit").gameObject.SetActive(false);
		}
		else if (rewardvalue.Type == GameRewardType.Item) {
            if (rewardvalue.ItemId == PurchasedItem.Item_InfiniteHeart)
            {
                // The infinite heart icon name carries its duration. For example, a TimeLimit of
                // 24 gives "UISingle:Item_InfiniteHeart_24".
                icon.SetIcon("UISingle:" + rewardvalue.ItemId + "_" + rewardvalue.TimeLimit,false);
            }
            else
            {
                icon.SetIcon("UISingle:" + rewardvalue.ItemId, false);
            }
            if (rewardvalue.TimeLimit > 0)
            {
                UIToolkits.FindComponent<UISprite>(trans, "TimeLimit").gameObject.SetActive(true);
            }
            else
            {
                UIToolkits.FindComponent<UISprite>(trans, "TimeLimit").gameObject.SetActive(false);
            }
		}
        // The count shows the raw value with no doubling, for example "x100".
        UILabel countLabel = UIToolkits.FindComponent<UILabel>(trans, "CountLabel");
        countLabel.text = "x" + rewardvalue.Value;
	}

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

}
