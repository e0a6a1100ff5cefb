using System.Collections.Generic;
using UnityEngine;

public class SpinDraw
{
	public void OnCreate(Transform t, List<ActivityManager.ActivityLuckyDrawReward> datas, string spinBoardname, EventDelegate.Callback onGetItem)
	{
		this.parent = t;
		this.rewards = datas;
		this.onGetItemCallback = onGetItem;
		this.spinTrans = UIToolkits.FindComponent<Transform>(this.parent, spinBoardname);
		this.startSpeed = CustomConfig.LukyDrawStartSpeed;
		this.m_wheel = UIToolkits.FindComponent<Transform>(this.parent, "Wheel");
		this.m_bgAnim = UIToolkits.FindComponent<Animation>(this.parent, "BG");
		this.m_drawTotalCount = DB.GetInt("LukyDrawWithTotalCount");
		this.rewardTrans = UIToolkits.FindComponent<Transform>(this.parent, "RewardTrans");
		if (onGetItem != null)
		{
			UIToolkits.AddChildComponentMouseClick(this.spinTrans, "GetBtn", delegate
			{
				this.rewardTrans.gameObject.SetActive(false);
				if (this.onGetItemCallback != null)
				{
					this.onGetItemCallback();
				}
			});
		}
		Transform transform = this.m_wheel.Find("Fan");
		for (int i = 0; i < 12; i++)
		{
			Transform transform2 = transform;
			if (i != 0)
			{
				GameObject gameObject = Object.Instantiate<GameObject>(transform.gameObject);
				gameObject.transform.parent = transform.parent;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				transform2 = gameObject.transform;
			}
			transform2.localRotation = Quaternion.Euler(new Vector3(0f, 0f, (float)(180 + 30 * i)));
			UISprite uisprite = UI_Extensions.FindChild<UISprite>(transform2, "BG");
			if (i < this.rewards.Count && this.rewards[i].isGoldBoard)
			{
				uisprite.spriteName = "ActivityFan3";
			}
			else
			{
				uisprite.spriteName = ((i % 2 == 0) ? "ActivityFan1" : "ActivityFan2");
			}
			Transform transform3 = transform2.Find("Item");
			if (i < this.rewards.Count)
			{
				transform3.gameObject.SetActive(true);
				this.RefreshItem(transform3, this.rewards[i]);
			}
			else
			{
				transform3.gameObject.SetActive(false);
			}
			this.m_itemNums.Add(UI_Extensions.FindChild<UILabel>(transform3, "Count"));
		}
	}

	public void Reset()
	{
		this.isRotating = false;
		if (this.m_effectObj != null)
		{
			this.m_effectObj.gameObject.SetActive(false);
		}
	}

	private void RefreshItem(Transform trans, ActivityManager.ActivityLuckyDrawReward reward)
	{
		UISprite icon = UI_Extensions.FindChild<UISprite>(trans, "Icon");
		UILabel name = UI_Extensions.FindChild<UILabel>(trans, "ItemName");
		if (reward.rewards != null && reward.rewards.Items.Count > 0)
		{
			this.RefreshIcon(icon, name, reward);
		}
		UILabel uilabel = UI_Extensions.FindChild<UILabel>(trans, "Count");
		Transform transform = trans.Find("LimitTimeImg");
		if (reward.rewards != null && reward.rewards.Items.Count > 0)
		{
			uilabel.gameObject.SetActive(reward.rewards.Items[0].Type != GameRewardType.Gift);
			if (reward.rewards.Items[0].ItemId == PurchasedItem.Item_InfiniteHeart || reward.rewards.Items[0].ItemId == PurchasedItem.ItemPreGame_AddEatColor)
			{
				transform.gameObject.SetActive(false);
			}
			else
			{
				transform.gameObject.SetActive(reward.rewards.Items[0].TimeLimit > 0);
			}
			if (reward.rewards.Items[0].TimeLimit > 0)
			{
				if (reward.rewards.Items[0].TimeLimit > 5)
				{
					uilabel.text = "0:" + reward.rewards.Items[0].TimeLimit;
				}
				else
				{
					uilabel.text = reward.rewards.Items[0].TimeLimit + ":00";
				}
			}
			else
			{
				uilabel.text = "x" + (reward.rewards.Items[0].Value * this.drawMultipleTime).ToString();
			}
		}
		else
		{
			uilabel.gameObject.SetActive(false);
			transform.gameObject.SetActive(false);
		}
	}

	private void RefreshIcon(UISprite icon, UILabel name, ActivityManager.ActivityLuckyDrawReward reward)
	{
		GameRewards.RewardValue rewardValue = reward.rewards.Items[0];
		if (rewardValue.Type == GameRewardType.Gold)
		{
			icon.spriteName = "BoxGold";
			if (name != null)
			{
				name.text = "金币";
			}
		}
		if (rewardValue.Type == GameRewardType.PetPoint)
		{
			icon.spriteName = "BoxPetPoint";
			if (name != null)
			{
				name.text = "宠物点";
			}
		}
		if (rewardValue.Type != GameRewardType.Item)
		{
			return;
		}
		if (rewardValue.ItemId == PurchasedItem.Item_InfiniteHeart)
		{
			icon.spriteName = rewardValue.ItemId.ToString() + "_3";
			if (name != null)
			{
				name.text = "无限体力";
			}
		}
		else if (rewardValue.ItemId == PurchasedItem.ItemPreGame_AddEatColor)
		{
			if (rewardValue.TimeLimit > 0)
			{
				icon.spriteName = rewardValue.ItemId.ToString() + "_1";
				if (name != null)
				{
					name.text = "无限彩虹";
				}
			}
			else
			{
				icon.spriteName = rewardValue.ItemId.ToString();
				if (name != null)
				{
					name.text = Localization.GetItemName((int)rewardValue.ItemId);
				}
			}
		}
		else
		{
			icon.spriteName = rewardValue.ItemId.ToString();
			if (name != null)
			{
				name.text = Localization.GetItemName((int)rewardValue.ItemId);
			}
		}
	}

	private void ShowReward()
	{
		this.rewardTrans.gameObject.SetActive(true);
		this.randReward = this.rewards[this.m_rewardIndex];
		Transform transform = this.rewardTrans.Find("Item");
		this.RefreshItem(transform, this.randReward);
		this.m_bgAnim["lucklightcelebrate"].time = 0f;
		this.m_bgAnim.Sample();
		this.m_bgAnim.Play("lucklightcelebrate");
		GameRewards.RewardValue rewardValue = this.randReward.rewards.Items[0];
		if ((rewardValue.Type == GameRewardType.Gold && rewardValue.Value > 30) || (rewardValue.Type != GameRewardType.Gold && this.randReward.sellPrice > 15))
		{
			this.RewardEffect();
			this.m_luckyDraw = true;
		}
	}

	private void RewardEffect()
	{
	}

	public int GetRewardWorth()
	{
		return this.randReward.sellPrice * 2 * this.drawMultipleTime;
	}

	public int GetDarwCoin()
	{
		return CustomConfig.DrawCoin * this.drawMultipleTime;
	}

	public void RefreshDrawCoin()
	{
		for (int i = 0; i < 12 && i < this.rewards.Count; i++)
		{
			if (this.rewards[i].rewards.Items[0].TimeLimit > 0)
			{
				if (this.rewards[i].rewards.Items[0].TimeLimit > 5)
				{
					this.m_itemNums[i].text = this.rewards[i].rewards.Items[0].TimeLimit + "分钟";
				}
				else
				{
					this.m_itemNums[i].text = this.rewards[i].rewards.Items[0].TimeLimit + "小时";
				}
			}
			else
			{
				this.m_itemNums[i].text = "x" + (this.rewards[i].rewards.Items[0].Value * this.drawMultipleTime).ToString();
			}
		}
	}

	public void Update()
	{
		if (this.isRotating)
		{
			if (this.m_curTime > this.m_endTime)
			{
				this.isRotating = false;
				this.ShowReward();
				this.m_curRotate = this.m_endRotate;
			}
			else if (this.m_curTime > this.m_beginAccelerateTime)
			{
				float num = this.m_curTime + Time.deltaTime - this.m_beginAccelerateTime;
				float num2 = this.startSpeed * num + this.a * num * num / 2f;
				this.m_curRotate = this.m_accelerateRotate + num2;
			}
			else if (this.m_curTime + Time.deltaTime > this.m_beginAccelerateTime)
			{
				this.m_curRotate = this.m_accelerateRotate;
			}
			else
			{
				this.m_curRotate += this.m_curSpeed * Time.deltaTime;
			}
			this.m_curTime += Time.deltaTime;
			this.m_wheel.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -this.m_curRotate));
		}
	}

	public void Stop()
	{
		this.m_bgAnim["lucklightrotate"].time = 0f;
		this.m_bgAnim.Sample();
		this.m_bgAnim.Stop();
	}

	public void Hide()
	{
		this.spinTrans.gameObject.SetActive(false);
	}

	public void StartDraw(int rewardIndex)
	{
		this.spinTrans.gameObject.SetActive(true);
		if (this.m_drawTotalCount <= 5)
		{
			this.a = CustomConfig.LuckyDrawAccelerate - (float)(30 * this.m_drawTotalCount);
		}
		else
		{
			this.a = CustomConfig.LuckyDrawAccelerate - 300f;
		}
		this.m_curTime = 0f;
		this.m_curSpeed = this.startSpeed;
		this.m_curRotate = 0f;
		this.isRotating = true;
		this.m_rewardIndex = rewardIndex;
		this.m_endRotate = (float)(1080 - (12 - this.m_rewardIndex) * 30);
		float num = Mathf.Abs(this.startSpeed / this.a);
		float num2 = this.startSpeed * num + this.a * num * num / 2f;
		this.m_accelerateRotate = this.m_endRotate - num2;
		this.m_beginAccelerateTime = this.m_accelerateRotate / this.startSpeed;
		this.m_endTime = num + this.m_beginAccelerateTime;
		this.m_bgAnim["lucklightrotate"].time = 0f;
		this.m_bgAnim.Sample();
		this.m_bgAnim.Play("lucklightrotate");
		this.m_drawTotalCount += this.drawMultipleTime;
		DB.SetInt("LukyDrawWithTotalCount", this.m_drawTotalCount);
	}

	public ActivityManager.ActivityLuckyDrawReward randReward;

	public int drawMultipleTime = 1;

	private Transform m_wheel;

	public Transform rewardTrans;

	public bool isRotating;

	private float m_beginAccelerateTime;

	private float m_curTime;

	private float m_curSpeed;

	private float m_curRotate;

	private float m_accelerateRotate;

	private float m_endRotate;

	private float m_endTime;

	private int m_rewardIndex;

	private float a;

	private float startSpeed;

	private List<UILabel> m_itemNums = new List<UILabel>();

	private int m_drawTotalCount;

	private bool m_luckyDraw;

	private GameObject m_effectObj;

	private Animation m_bgAnim;

	private Transform parent;

	private Transform spinTrans;

	private List<ActivityManager.ActivityLuckyDrawReward> rewards;

	private EventDelegate.Callback onGetItemCallback;
}
