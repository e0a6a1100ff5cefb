/*
 * Popup that shows up to three reward slots and grants or claims them when closed. OnCreate clones
 * the single prefab slot into three, and SetRewards must store the list before OnShow fills and
 * lays out the slots. Behaviour splits on whether the app flow is the riddle screen. In that flow,
 * OnOk flies every reward, claims it through the riddle manager after 1 s, and closes the popup.
 * Otherwise only the first reward is flown, the popup closes and stage 0 is clicked, and
 * OnCloseWindow adds that item to the user's inventory.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIUnlockItem : UIWindow
{
	private UILabel m_msgLabel;
	private List<GameRewards.RewardValue> m_rewards;
	private UIButton m_okBtn;
	private UILabel m_titleLabel;
	private UISprite m_background;
	/// <summary>
	/// Slot 0 is the prefab child "Item"; slots 1 and 2 are clones of it.
	/// </summary>
	private Transform[] m_items = new Transform[3];

	public UIUnlockItem() : base()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		m_background = GetChildComponent<UISprite>("Background");
		m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
		m_okBtn = GetChildComponent<UIButton>("OKBtn");
		m_titleLabel = GetChildComponent<UILabel>("TitleLabel");
		AddChildComponentMouseClick("OKBtn", OnOk);
		m_items[0] = GetChildComponent<Transform>("Item");
		for (int i = 1; i < m_items.Length; ++i)
		{
			// Clones share the template's parent and start hidden at the origin; OnShow activates
			// and positions them.
			GameObject go = UnityEngine.Object.Instantiate(m_items[0].gameObject) as GameObject;
			go.transform.parent = m_items[0].parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(false);
			m_items[i] = go.transform;
		}
	}

	public void SetRewards(GameRewards rewards)
	{
		// The error is only logged; m_rewards still becomes null, so OnShow then fills no slots.
		if (rewards.Items == null)
		{
			Debug.LogError("rewards is null");
		}
		m_rewards = rewards.Items;
	}

	/// <summary>
	/// The caller's list instance itself is kept.
	/// </summary>
	public void SetRewards(List<GameRewards.RewardValue> rewards)
	{
		m_rewards = rewards;
	}

	public override void OnShow()
	{
		base.OnShow();
		if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
		{   
			m_titleLabel.text = "宝藏奖励";
			m_msgLabel.text = string.Empty;
			m_msgLabel.gameObject.SetActive(false);
		}
		else
		{
			m_msgLabel.gameObject.SetActive(true);
			m_titleLabel.text = "解锁增强道具";
			// The message comes from the first reward's item id; ids GetMsg does not list leave
			// the label empty.
			if (m_rewards != null && m_rewards.Count > 0 && m_rewards[0] != null)
			{
				m_msgLabel.text = GetMsg((int)m_rewards[0].ItemId);
			}
			m_background.gameObject.SetActive(true);
		}
		// Re-enabled on each show because OnOk disables it.
		m_okBtn.isEnabled = true;
		if (m_rewards != null)
		{
			// At most three rewards are drawn; any beyond m_items.Length get no slot.
			for (int i = 0; i < m_rewards.Count && i < m_items.Length; ++i)
			{
				RefreshItem(i);
			}
			// Slots are centred by count: for example, 2 rewards sit at x = -100 and x = 100, and
			// 3 or more sit at -185, 0 and 185.
			switch (m_rewards.Count)
			{
				case 0:
					break;
				case 1:
					m_items[0].localPosition = Vector3.zero;
					break;
				case 2:
					m_items[0].localPosition = new Vector3(-100, 0);
					m_items[1].localPosition = new Vector3(100, 0);
					break;
				default:
					m_items[0].localPosition = new Vector3(-185, 0);
					m_items[1].localPosition = Vector3.zero;
					m_items[2].localPosition = new Vector3(185, 0);
					break;
			}
		}
	}

	public override void OnHide()
	{
		base.OnHide();
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
		// Only the first reward is granted here, and only outside the riddle flow; riddle rewards
		// are claimed in RiddleGetReward.
		if (m_rewards != null && GlobalVars.CurAppFlow != TAppFlow.RiddleScreen)
		{
			GlobalVars.ResourceSource = "UnLock";
			GameUserItemManager.Instance.AddItem(m_rewards[0].ItemId, m_rewards[0].Value, 0);
		}
		m_rewards = null;
		// Every slot is hidden so the next show reveals only the slots RefreshItem activates.
		for (int i = 0; i < m_items.Length; ++i)
		{
			m_items[i].gameObject.SetActive(false);
		}
	}

	private void OnOk()
	{
		// Disabled at once so a second tap cannot start the effects again.
		m_okBtn.isEnabled = false;
		if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
		{
			List<PurchasedItem> items = new List<PurchasedItem>();
			List<Transform> transforms = new List<Transform>();
			List<int> result = new List<int>();
			// Gold and pet points fly immediately. Item rewards are gathered into three parallel
			// lists, where the same index holds the id, the source slot and the count, and they
			// fly as one batch.
			for (int i = 0; i < m_rewards.Count && i < m_items.Length; ++i)
			{
				switch (m_rewards[i].Type)
				{
					case GameRewardType.Gold:
						HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, m_items[i], m_rewards[i].Value);
						break;
					case GameRewardType.PetPoint:
						HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, m_items[i], m_rewards[i].Value);
						break;
					case GameRewardType.Item:
						{
							items.Add(m_rewards[i].ItemId);
							transforms.Add(m_items[i]);
							result.Add(m_rewards[i].Value);
							break;
						}
				}
			}
			// With item rewards, the popup closes in the fly callback; without them, it closes
			// after a fixed 2 s.
			if (items.Count > 0)
			{
				HudManager.Instance.PlayFlyItems(items, transforms, result, () =>
				{
					BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
				});
			}
			else
			{
				Timer.AddDelayFunc(2f, () =>
				{
					BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
				});
			}
			// The claim is scheduled 1 s after the tap, whichever close path runs.
			Timer.AddDelayFunc(1f, RiddleGetReward);
		}

		else
		{
			HudManager.Instance.PlayFlyItem(m_rewards[0].ItemId, m_items[0], m_rewards[0].Value, FlyItemEnd);
		}
	}

	private void FlyItemEnd()
	{
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
		MapController.Instance.OnStageClicked(0);
	}

	private void RiddleGetReward()
	{
		// The reward is claimed first, then both riddle windows refresh to show it.
		RiddleManager.Singleton.GetReward();
		UIWindowManager.Singleton.GetUIWindow<UIRiddle>().Refresh();
		UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>().Refresh();
	}

	private void RefreshItem(int index)
	{
		m_items[index].gameObject.SetActive(true);

		UILabel countLabel = m_items[index].FindChild<UILabel>("UnlockitemCount");
		UISprite countSprite = m_items[index].FindChild<UISprite>("UnlockitemImg");
		if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
		{
			countLabel.text = " x " + m_rewards[index].Value;
		}
		else
		{
			countLabel.text = " X " + m_rewards[index].Value;
		}

		if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
		{
			switch (m_rewards[index].Type)
			{
				case GameRewardType.Gold:
					countSprite.spriteName = "BoxGold";
					break;
				case GameRewardType.Item:
					countSprite.spriteName = m_rewards[index].ItemId.ToString();
					break;
				case GameRewardType.PetPoint:
					countSprite.spriteName = "BoxPetPoint";
					break;
			}
		}
		else
		{
			// Outside the riddle flow, the sprite name is the PurchasedItem member name of the
			// item id.
			countSprite.spriteName = Enum.GetName(typeof(PurchasedItem), m_rewards[index].ItemId);
		}
	}

	/// <summary>
	/// Maps an item id to a fixed unlock message; any unlisted id returns the empty string.
	/// </summary>
	private string GetMsg(int index)
	{
		string result = string.Empty;
		switch (index)
		{
			case 0:
				result = "免费奖励1个[FFD038]额外步数道具[-]";
				break;
			case 1:
				result = "免费奖励1个[FFD038]彩虹道具[-]";
				break;
			case 4:
				result = "免费奖励1个[FFD038]重排道具[-]";
				break;
			case 5:
				result = "免费奖励1个[FFD038]小勺道具[-]";
				break;
			case 12:
				result = "免费奖励1个[FFD038]炸弹道具[-]";
				break;
			case 13:
				result = "免费奖励1个[FFD038]交换道具[-]";
				break;
			case 14:
				result = "免费奖励1个[FFD038]调色盘道具[-]";
				break;
			case 10:
				result = "有机会获得免费补满所有体力的奖励！";
				break;
		}
		return result;
	}
}
