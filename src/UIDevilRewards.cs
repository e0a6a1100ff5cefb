/*
 * A reward panel for hard stage 18. OnShow fills up to two reward slots from that stage's config,
 * hides the double and close buttons, and records whether a gift ad is ready. Claiming with
 * NextLevelBtn grants the rewards, plays fly effects and then calls RefreshVideoBtn.
 * RefreshVideoBtn either offers DoubleBtn once or moves on to the retry window. Watching the ad
 * through DoubleBtn grants the same rewards a second time. After that, m_hasWatchVideo is set, so
 * the next RefreshVideoBtn goes to the retry window.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class UIDevilRewards : UIWindow
{
	public UIDevilRewards()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		// Only the two slot transforms Reward0 and Reward1 are cached, so config items beyond two
		// have no slot.
		for (int i = 0; i < 2; i++)
		{
			this.m_rewards.Add(base.GetChildComponent<UnityEngine.Transform>("Reward" + i));
		}
		this.m_nextLevelBtn = base.GetChildComponent<UIButton>("NextLevelBtn");
		this.m_doubleBtn = base.GetChildComponent<UIButton>("DoubleBtn");
		this.m_closeBtn = base.GetChildComponent<UIButton>("CloseBtn");
		base.AddChildComponentMouseClick("CloseBtn", new EventDelegate.Callback(this.OnBackKey));
		base.AddChildComponentMouseClick("NextLevelBtn", new EventDelegate.Callback(this.OnNormalReward));
		base.AddChildComponentMouseClick("DoubleBtn", new EventDelegate.Callback(this.OnDoubleReward));
		// The ad placement id is fetched once, at creation, and reused for every availability
		// check and ad show.
		this.videoId = GameEnviroment.Instance.GetAdsId(PlacementID.hardLevelReward);
	}

	public void OnBackKey()
	{
		GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
	}

	public override void OnShow()
	{
		base.OnShow();
		this.m_nextLevelBtn.isEnabled = true;
		this.m_closeBtn.gameObject.SetActive(false);
		this.m_hardStage = CapsConfig.GetHardStage(18);
		// Loops over the larger of the slot count and the item count. A slot with an item is shown
		// and filled, a spare slot is hidden, and an item without a slot is skipped.
		int slotCount = Math.Max(this.m_hardStage.Rewards.Items.Count, this.m_rewards.Count);
		for (int i = 0; i < slotCount; i++)
		{
			if (i < this.m_rewards.Count && i < this.m_hardStage.Rewards.Items.Count)
			{
				this.m_rewards[i].gameObject.SetActive(true);
				UIMission.RefreshReward(this.m_rewards[i], this.m_hardStage.Rewards.Items[i]);
				if (this.m_hardStage.Rewards.Items[i].Type == GameRewardType.Item)
				{
					UILabel nameLabel = this.m_rewards[i].FindComponent<UILabel>("ItemName");
					string itemName = Localization.GetItemName(TypeExtend.ToInt(this.m_hardStage.Rewards.Items[i].ItemId));
					nameLabel.text = itemName;
				}
				else if (this.m_hardStage.Rewards.Items[i].Type == GameRewardType.Gold)
				{
					UILabel nameLabel = this.m_rewards[i].FindComponent<UILabel>("ItemName");
					nameLabel.text = "金币";
				}
			}
			else if (this.m_rewards.Count > i)
			{
				this.m_rewards[i].gameObject.SetActive(false);
			}
		}
		// Positions the reward row: one item sets RewardTrans to x 123, two items set it to 0, and
		// any other count leaves its previous position.
		if (this.m_hardStage.Rewards.Items.Count == 1)
		{
			base.GetChildComponent<UnityEngine.Transform>("RewardTrans").LocalPositionX(123f);
		}
		else if (this.m_hardStage.Rewards.Items.Count == 2)
		{
			base.GetChildComponent<UnityEngine.Transform>("RewardTrans").LocalPositionX(0f);
		}
		// Ad availability is sampled once per show, and RefreshVideoBtn relies on this snapshot
		// instead of a fresh check.
		this.m_hasVideo = GlobalVars.Ads.IsGiftAdAvailable(this.videoId);
		this.m_hasWatchVideo = false;
		this.m_nextLevelBtn.transform.LocalPositionX(0f);
		this.m_nextLevelBtn.gameObject.SetActive(true);
		if (this.m_doubleBtn != null)
		{
			this.m_doubleBtn.gameObject.SetActive(false);
		}
		else
		{
			UnityEngine.Debug.LogError("缺少Double按钮!");
		}
	}

	private void RefreshVideoBtn()
	{
		// The ad offer needs an ad that was ready at show time and no ad watched yet. After the ad
		// reward this test fails, and the flow moves to the retry window.
		if (this.m_hasVideo && !this.m_hasWatchVideo)
		{
			this.m_closeBtn.gameObject.SetActive(true);
			this.m_doubleBtn.gameObject.SetActive(true);
			this.m_nextLevelBtn.gameObject.SetActive(false);
			this.m_doubleBtn.transform.LocalPositionX(0f);
			this.m_doubleBtn.isEnabled = true;
			this.m_doubleBtn.transform.FindComponent<UILabel>().text = "免费";
		}
		else
		{
			GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
		}
	}

	private void GetRewards(GameRewards reward)
	{
		// Gold and pet points are added up for the fly effects and granted after a one-second
		// delay. Items are added right away.
		GlobalVars.ResourceSource = "HardLevel";
		this.m_goldWhenGetReward = 0;
		this.m_CPWhenGetReward = 0;
		foreach (GameRewards.RewardValue rewardValue in reward.Items)
		{
			// A per-iteration copy for the delayed callbacks below, so each callback grants its
			// own reward's value.
			GameRewards.RewardValue capturedValue = rewardValue;
			if (rewardValue.Type == GameRewardType.Gold)
			{
				this.m_goldWhenGetReward += capturedValue.Value;
				Timer.AddDelayFunc(1f, delegate()
				{
					PaymentManager.GetInstance().AddCoins(capturedValue.Value, true);
				});
			}
			else if (rewardValue.Type == GameRewardType.PetPoint)
			{
				this.m_CPWhenGetReward += capturedValue.Value;
				Timer.AddDelayFunc(1f, delegate()
				{
					PetManager.Singleton.AddPetPoint(capturedValue.Value);
				});
			}
			else if (rewardValue.Type == GameRewardType.Item)
			{
				GameUserItemManager.Instance.AddItem(rewardValue.ItemId, capturedValue.Value, rewardValue.TimeLimit);
			}
		}
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
	}

	private void OnNormalReward()
	{
		this.GetReward();
	}

	private void OnDoubleReward()
	{
		// The tip dialog's first callback checks ad availability again and does nothing if no ad
		// is ready. Its last callback goes straight to the retry window.
		UIWindowManager.Singleton.GetUIWindow<UIADVideoTip>().ShowADTip(delegate
		{
			if (GameEnviroment.Instance.EnableGA)
			{
				AnalyticsEvent.Custom("Ads:DevilLevelReward", null);
			}
			if (GlobalVars.Ads.IsGiftAdAvailable(this.videoId))
			{
				GlobalVars.Ads.ShowGiftAd(delegate
				{
					this.m_hasWatchVideo = true;
					this.GetReward();
				}, this.videoId);
			}
		}, "免费奖励", "观看广告领取奖励", string.Empty, true, delegate()
		{
			GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIRetry>());
		});
	}

	/// <summary>
	/// Returns true while the double button is shown, and also when the button is missing.
	/// </summary>
	public bool OpenBackKey()
	{
		if (this.m_doubleBtn == null)
		{
			return true;
		}
		if (this.m_doubleBtn.gameObject.activeSelf)
		{
			return true;
		}
		return false;
	}

	private void GetReward()
	{
		// Both claim buttons are disabled first, so a repeated click cannot start a second grant
		// during the fly animations.
		this.m_nextLevelBtn.isEnabled = false;
		this.m_doubleBtn.isEnabled = false;
		bool hasItemFly = false;
		this.GetRewards(this.m_hardStage.Rewards);
		for (int i = 0; i < this.m_rewards.Count && i < this.m_hardStage.Rewards.Items.Count; i++)
		{
			if (this.m_hardStage.Rewards.Items[i].Type == GameRewardType.Item)
			{
				Action onFinished = null;
				// Only the first item fly carries the RefreshVideoBtn callback, so it runs once
				// after that animation. Gold and pet point flies show the totals summed in
				// GetRewards.
				if (!hasItemFly)
				{
					onFinished = new Action(this.RefreshVideoBtn);
				}
				HudManager.Instance.PlayFlyItem(this.m_hardStage.Rewards.Items[i].ItemId, this.m_rewards[i], this.m_hardStage.Rewards.Items[i].Value, onFinished);
				hasItemFly = true;
			}
			else if (this.m_hardStage.Rewards.Items[i].Type == GameRewardType.PetPoint)
			{
				HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, this.m_rewards[i], this.m_CPWhenGetReward);
			}
			else if (this.m_hardStage.Rewards.Items[i].Type == GameRewardType.Gold)
			{
				HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, this.m_rewards[i], this.m_goldWhenGetReward);
			}
		}
		// With no item rewards there is no fly callback, so a 1.5-second timer calls
		// RefreshVideoBtn instead.
		if (!hasItemFly)
		{
			Timer.AddDelayFunc(1.5f, delegate()
			{
				this.RefreshVideoBtn();
			});
		}
	}

	private List<UnityEngine.Transform> m_rewards = new List<UnityEngine.Transform>();

	private UIButton m_nextLevelBtn;

	private UIButton m_doubleBtn;

	private UIButton m_closeBtn;

	/// <summary>
	/// The totals set by GetRewards for the fly effects; they are reset to zero on each grant.
	/// </summary>
	private int m_goldWhenGetReward;

	private int m_CPWhenGetReward;

	private HardStage m_hardStage;

	private bool m_hasVideo;

	private bool m_hasWatchVideo;

	private string videoId = string.Empty;
}
