/*
 * Drives a twelve-slot lucky-draw wheel. OnCreate lays out the slots from a reward list. StartDraw
 * works out a spin that spins at a constant speed, then slows down and stops on a chosen slot.
 * Update must be called every frame to turn the wheel; when the spin ends it shows the reward
 * panel. The persisted draw count makes the slowing-down rate of later draws differ from earlier
 * ones.
 */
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
		// The GetBtn handler is wired only when a callback is given; it hides the reward panel
		// before calling back.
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
		Transform fanTemplate = this.m_wheel.Find("Fan");
		// The template itself becomes slot 0 and each other slot is a clone, so the wheel always
		// has twelve slots whatever the reward count; slots past rewards.Count keep their fan but
		// hide the item.
		for (int i = 0; i < 12; i++)
		{
			Transform fan = fanTemplate;
			if (i != 0)
			{
				GameObject clone = Object.Instantiate<GameObject>(fanTemplate.gameObject);
				clone.transform.parent = fanTemplate.parent;
				clone.transform.localPosition = Vector3.zero;
				clone.transform.localScale = Vector3.one;
				fan = clone.transform;
			}
			// Slots sit 30 degrees apart starting at 180, e.g. slot 3 at 270.
			fan.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180 + 30 * i));
			UISprite bg = UI_Extensions.FindChild<UISprite>(fan, "BG");
			if (i < this.rewards.Count && this.rewards[i].isGoldBoard)
			{
				bg.spriteName = "ActivityFan3";
			}
			else
			{
				bg.spriteName = ((i % 2 == 0) ? "ActivityFan1" : "ActivityFan2");
			}
			Transform item = fan.Find("Item");
			if (i < this.rewards.Count)
			{
				item.gameObject.SetActive(true);
				this.RefreshItem(item, this.rewards[i]);
			}
			else
			{
				item.gameObject.SetActive(false);
			}
			// Added for every slot, including hidden ones, so m_itemNums[i] always matches slot i.
			this.m_itemNums.Add(UI_Extensions.FindChild<UILabel>(item, "Count"));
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
		UILabel countLabel = UI_Extensions.FindChild<UILabel>(trans, "Count");
		Transform limitTimeImg = trans.Find("LimitTimeImg");
		if (reward.rewards != null && reward.rewards.Items.Count > 0)
		{
			this.RefreshIcon(icon, name, reward);
			countLabel.gameObject.SetActive(reward.rewards.Items[0].Type != GameRewardType.Gift);
			if (reward.rewards.Items[0].ItemId == PurchasedItem.Item_InfiniteHeart || reward.rewards.Items[0].ItemId == PurchasedItem.ItemPreGame_AddEatColor)
			{
				limitTimeImg.gameObject.SetActive(false);
			}
			else
			{
				limitTimeImg.gameObject.SetActive(reward.rewards.Items[0].TimeLimit > 0);
			}
			// A time limit above 5 reads as "0:N", e.g. 30 gives "0:30"; otherwise it reads as
			// "N:00", e.g. 2 gives "2:00".
			if (reward.rewards.Items[0].TimeLimit > 0)
			{
				if (reward.rewards.Items[0].TimeLimit > 5)
				{
					countLabel.text = "0:" + reward.rewards.Items[0].TimeLimit;
				}
				else
				{
					countLabel.text = reward.rewards.Items[0].TimeLimit + ":00";
				}
			}
			else
			{
				// The count is scaled by drawMultipleTime, e.g. Value 5 at multiple 3 shows "x15".
				countLabel.text = "x" + (reward.rewards.Items[0].Value * this.drawMultipleTime).ToString();
			}
		}
		else
		{
			countLabel.gameObject.SetActive(false);
			limitTimeImg.gameObject.SetActive(false);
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
		// Gold and pet-point rewards stop here after their icon is set; only item rewards go on to
		// the item cases.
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
		// m_rewardIndex is the slot passed to StartDraw, so the panel shows the slot the wheel
		// stopped on.
		this.randReward = this.rewards[this.m_rewardIndex];
		Transform item = this.rewardTrans.Find("Item");
		this.RefreshItem(item, this.randReward);
		this.m_bgAnim["lucklightcelebrate"].time = 0f;
		this.m_bgAnim.Sample();
		this.m_bgAnim.Play("lucklightcelebrate");
		GameRewards.RewardValue rewardValue = this.randReward.rewards.Items[0];
		// Gold above 30 or any other reward with a sell price above 15 counts as a big win and
		// sets m_luckyDraw.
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
		// E.g. sell price 10 at multiple 3 gives 60.
		return this.randReward.sellPrice * 2 * this.drawMultipleTime;
	}

	public int GetDarwCoin()
	{
		return CustomConfig.DrawCoin * this.drawMultipleTime;
	}

	/// <summary>
	/// Relabels the slot counts after drawMultipleTime changes. Unlike RefreshItem, a time limit
	/// above 5 takes the minutes suffix and a smaller one the hours suffix.
	/// </summary>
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
			// On the finishing frame the angle snaps to m_endRotate before the rotation is applied
			// below, so the wheel rests exactly on the target slot.
			if (this.m_curTime > this.m_endTime)
			{
				this.isRotating = false;
				this.ShowReward();
				this.m_curRotate = this.m_endRotate;
			}
			else if (this.m_curTime > this.m_beginAccelerateTime)
			{
				// Uses the time at the end of this frame, so it matches s = v0·t + a·t²/2 measured
				// from the start of slowing down.
				float elapsed = this.m_curTime + Time.deltaTime - this.m_beginAccelerateTime;
				float distance = this.startSpeed * elapsed + this.a * elapsed * elapsed / 2f;
				this.m_curRotate = this.m_accelerateRotate + distance;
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
			// The angle is negated, so positive m_curRotate turns the wheel the opposite way to
			// the slot layout angles.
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
		// The slowing-down rate drops by 30 per past draw up to 5, e.g. 2 past draws give base
		// minus 60; after that it is fixed at base minus 300.
		if (this.m_drawTotalCount <= 5)
		{
			this.a = CustomConfig.LuckyDrawAccelerate - 30 * this.m_drawTotalCount;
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
		// Three full turns less the target's offset, e.g. index 3 gives 1080 − 270 = 810 degrees.
		this.m_endRotate = 1080 - (12 - this.m_rewardIndex) * 30;
		// Plans the slowing-down phase backwards from the end angle. With speed 720 and a = −360:
		// T = 2, distance = 1440 − 720 = 720, slowing starts at 90 degrees at time 0.125, and the
		// spin ends at 2.125. If the distance exceeds m_endRotate, the start time is negative and
		// Update goes straight to slowing down.
		float decelTime = Mathf.Abs(this.startSpeed / this.a);
		float decelDistance = this.startSpeed * decelTime + this.a * decelTime * decelTime / 2f;
		this.m_accelerateRotate = this.m_endRotate - decelDistance;
		this.m_beginAccelerateTime = this.m_accelerateRotate / this.startSpeed;
		this.m_endTime = decelTime + this.m_beginAccelerateTime;
		this.m_bgAnim["lucklightrotate"].time = 0f;
		this.m_bgAnim.Sample();
		this.m_bgAnim.Play("lucklightrotate");
		// The count is raised only after a is computed, so this draw uses the earlier total.
		this.m_drawTotalCount += this.drawMultipleTime;
		DB.SetInt("LukyDrawWithTotalCount", this.m_drawTotalCount);
	}

	public ActivityManager.ActivityLuckyDrawReward randReward;

	/// <summary>
	/// Scales shown counts, coin cost, reward worth and how much each draw adds to the persisted
	/// count.
	/// </summary>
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

	/// <summary>
	/// The rate of change of speed while slowing down; StartDraw sets it, and its magnitude sets
	/// how long slowing down lasts.
	/// </summary>
	private float a;

	private float startSpeed;

	/// <summary>
	/// One count label per slot, indexed like the slots.
	/// </summary>
	private List<UILabel> m_itemNums = new List<UILabel>();

	/// <summary>
	/// Loaded from and saved to DB under "LukyDrawWithTotalCount".
	/// </summary>
	private int m_drawTotalCount;

	private bool m_luckyDraw;

	private GameObject m_effectObj;

	private Animation m_bgAnim;

	private Transform parent;

	private Transform spinTrans;

	private List<ActivityManager.ActivityLuckyDrawReward> rewards;

	private EventDelegate.Callback onGetItemCallback;
}
