/*
 * Shows a window that switches between a rules panel and a reward table, and always opens on the
 * reward table. The reward table has one row per rank threshold in m_reward. Rows are built on the
 * first ShowReward call and cached in m_list, so later calls reuse them. Each row shows the gold
 * and reputation that ChallengeManager returns for that threshold and the current challenger
 * count, and it marks the first row whose threshold covers the player's rank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIChallengeRuleAndReward : UIWindow
{
	public override void OnCreate()
	{
		base.OnCreate();
		base.AddChildComponentMouseClick("CancelBtn", delegate()
		{
			this.HideWindow(true);
		});
		base.AddChildComponentMouseClick("ChangeBtn", delegate()
		{
			// The flag is flipped first, so the panel shown is the new mode, and the button label
			// is set to text for switching back.
			this.m_bShowRewards = !this.m_bShowRewards;
			if (this.m_bShowRewards)
			{
				this.GetChildComponent<UILabel>("ChangeBtnLabel").text = "\u6311\u6218\u8d5b\u73a9\u6cd5";
			}
			else
			{
				this.GetChildComponent<UILabel>("ChangeBtnLabel").text = "\u5956\u52b1\u89c4\u5219";
			}
			if (this.m_bShowRewards)
			{
				this.ShowReward();
			}
			else
			{
				this.ShowRule();
			}
		});
	}

	public void ShowRule()
	{
		this.GetChildComponent<Transform>("rule").gameObject.SetActive(true);
		this.GetChildComponent<Transform>("reward").gameObject.SetActive(false);
		this.GetChildComponent<UILabel>("Title").text = "\u6e38\u620f\u73a9\u6cd5";
	}

	public override void OnShow()
	{
		base.OnShow();
		// Resetting the flag here means a reopened window starts on rewards, whatever mode it was
		// left in.
		this.m_bShowRewards = true;
		this.GetChildComponent<UILabel>("ChangeBtnLabel").text = "\u6311\u6218\u8d5b\u73a9\u6cd5";
		this.ShowReward();
	}

	public void ShowReward()
	{
		// Replace strips the trailing '>', so the title is only the text before it.
		this.GetChildComponent<UILabel>("Title").text = "奖励>".Replace(">", string.Empty);
		this.GetChildComponent<Transform>("rule").gameObject.SetActive(false);
		this.GetChildComponent<Transform>("reward").gameObject.SetActive(true);
		bool rankMarked = false;
		int index = 0;
		while (index < this.m_reward.Length)
		{
			string spriteName = string.Empty;
			// Even-indexed rows get a dark background and odd rows an empty sprite name, which
			// stripes the table.
			if (index % 2 == 0)
			{
				spriteName = "bg-wt-ranklist_dark";
			}
			else
			{
				spriteName = string.Empty;
			}
			Transform transform;
			// New rows are created only while the cache is shorter than the index. After the first
			// pass, every row comes from m_list.
			if (this.m_list.Count <= index)
			{
				if (index > 0)
				{
					Transform template = this.GetChildComponent<Transform>("item1");
					Transform clone = UnityEngine.Object.Instantiate<Transform>(template);
					clone.parent = template.parent;
					clone.localPosition = template.localPosition;
					clone.localScale = template.localScale;
					if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
					{
						// Row spacing depends on the skin. For index 2, BillingCrush gives y = 60
						// - 72 = -12, and any other skin gives -20 - 64 = -84.
						clone.LocalPositionY(60f - 36f * index);
					}
					else
					{
						clone.LocalPositionY(-20f - 32f * index);
					}
					transform = clone;
				}
				else
				{
					// Index 0 reuses the existing "item1" object in place, at y 60 or -20, and
					// also serves as the template for the clones.
					transform = this.GetChildComponent<Transform>("item" + (index + 1));
					if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
					{
						transform.LocalPositionY(60f - 36f * index);
					}
					else
					{
						transform.LocalPositionY(-20f - 32f * index);
					}
				}
				this.m_list.Add(transform);
			}
			else
			{
				transform = this.m_list[index];
			}
			int gold;
			int reputation;
			int nextRank;
			int nextGold;
			int nextReputation;
			ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, this.m_reward[index], out gold, out reputation, out nextRank, out nextGold, out nextReputation);
			UIToolkits.FindComponent<UILabel>(transform, "GoldTxt").text = gold.ToString();
			UIToolkits.FindComponent<UILabel>(transform, "ReputationTxt").text = reputation.ToString();
			UIToolkits.FindComponent<UILabel>(transform, "PetPointTxt").text = reputation.ToString();
			UIToolkits.FindComponent<UISprite>(transform, "bg").spriteName = spriteName;
			// Only the first matching threshold is marked. With MyRank 7, thresholds 1 to 5 fail
			// and 10 at index 5 matches, so every later row hides its marker. A rank of 0 or less
			// marks no row.
			if (!rankMarked)
			{
				if (RankManager.Singleton.MyRank <= this.m_reward[index] && RankManager.Singleton.MyRank > 0)
				{
					rankMarked = true;
					UIToolkits.FindComponent<UISprite>(transform, "select").gameObject.SetActive(true);
				}
				else
				{
					UIToolkits.FindComponent<UISprite>(transform, "select").gameObject.SetActive(false);
				}
			}
			else
			{
				UIToolkits.FindComponent<UISprite>(transform, "select").gameObject.SetActive(false);
			}
			UILabel codeLabel = UIToolkits.FindComponent<UILabel>(transform, "code");
			// These labels assume the 11 thresholds in m_reward. Any index past 10 would keep the
			// template's text.
			if (index < 5)
			{
				codeLabel.text = "No." + (index + 1);
			}
			else if (index == 5)
			{
				codeLabel.text = "No.6~10";
			}
			else if (index == 6)
			{
				codeLabel.text = "No.11~20";
			}
			else if (index == 7)
			{
				codeLabel.text = "No.21~50";
			}
			else if (index == 8)
			{
				codeLabel.text = "No.51~100";
			}
			else if (index == 9)
			{
				codeLabel.text = "No.101~200";
			}
			else if (index == 10)
			{
				codeLabel.text = "No.>200";
			}
			index++;
		}
	}

	/// <summary>
	/// Ascending upper rank bounds, one per row. The last value catches every rank above 200.
	/// </summary>
	private int[] m_reward = new int[]
	{
		1,
		2,
		3,
		4,
		5,
		10,
		20,
		50,
		100,
		200,
		99999
	};

	/// <summary>
	/// Row transforms kept across ShowReward calls, indexed in parallel with m_reward.
	/// </summary>
	private List<Transform> m_list = new List<Transform>();

	private bool m_bShowRewards = true;
}
