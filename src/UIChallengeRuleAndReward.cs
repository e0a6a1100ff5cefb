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
		this.m_bShowRewards = true;
		this.GetChildComponent<UILabel>("ChangeBtnLabel").text = "\u6311\u6218\u8d5b\u73a9\u6cd5";
		this.ShowReward();
	}

	public void ShowReward()
	{
		this.GetChildComponent<UILabel>("Title").text = "奖励>".Replace(">", string.Empty);
		this.GetChildComponent<Transform>("rule").gameObject.SetActive(false);
		this.GetChildComponent<Transform>("reward").gameObject.SetActive(true);
		bool flag = false;
		int num = 0;
		while (num < this.m_reward.Length)
		{
			string spriteName = string.Empty;
			if (num % 2 == 0)
			{
				spriteName = "bg-wt-ranklist_dark";
			}
			else
			{
				spriteName = string.Empty;
			}
			Transform transform;
			if (this.m_list.Count <= num)
			{
				if (num > 0)
				{
					Transform childComponent = this.GetChildComponent<Transform>("item1");
					Transform transform2 = UnityEngine.Object.Instantiate<Transform>(childComponent);
					transform2.parent = childComponent.parent;
					transform2.localPosition = childComponent.localPosition;
					transform2.localScale = childComponent.localScale;
					if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
					{
						transform2.LocalPositionY(60f - 36f * (float)num);
					}
					else
					{
						transform2.LocalPositionY(-20f - 32f * (float)num);
					}
					transform = transform2;
				}
				else
				{
					transform = this.GetChildComponent<Transform>("item" + (num + 1));
					if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
					{
						transform.LocalPositionY(60f - 36f * (float)num);
					}
					else
					{
						transform.LocalPositionY(-20f - 32f * (float)num);
					}
				}
				this.m_list.Add(transform);
			}
			else
			{
				transform = this.m_list[num];
			}
			int num2;
			int num3;
			int num4;
			int num5;
			int num6;
			ChallengeManager.GetChallengeReward(RankManager.Singleton.CurrChallengeUserCount, this.m_reward[num], out num2, out num3, out num4, out num5, out num6);
			UIToolkits.FindComponent<UILabel>(transform, "GoldTxt").text = num2.ToString();
			UIToolkits.FindComponent<UILabel>(transform, "ReputationTxt").text = num3.ToString();
			UIToolkits.FindComponent<UILabel>(transform, "PetPointTxt").text = num3.ToString();
			UIToolkits.FindComponent<UISprite>(transform, "bg").spriteName = spriteName;
			if (!flag)
			{
				if (RankManager.Singleton.MyRank <= this.m_reward[num] && RankManager.Singleton.MyRank > 0)
				{
					flag = true;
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
			UILabel uilabel = UIToolkits.FindComponent<UILabel>(transform, "code");
			if (num < 5)
			{
				uilabel.text = "No." + (num + 1);
			}
			else if (num == 5)
			{
				uilabel.text = "No.6~10";
			}
			else if (num == 6)
			{
				uilabel.text = "No.11~20";
			}
			else if (num == 7)
			{
				uilabel.text = "No.21~50";
			}
			else if (num == 8)
			{
				uilabel.text = "No.51~100";
			}
			else if (num == 9)
			{
				uilabel.text = "No.101~200";
			}
			else if (num == 10)
			{
				uilabel.text = "No.>200";
			}
			num++;
		}
	}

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

	private List<Transform> m_list = new List<Transform>();

	private bool m_bShowRewards = true;
}
