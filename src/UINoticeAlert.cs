/*
 * Shows a notice with a row of reward slots and grants the rewards from the middle button.
 * SetPushItem fills m_list, cloning the Item1 template when there are more rewards than slots. The
 * click handler walks the same reward list by index, so each reward's fly effect starts from its
 * own slot. SetPushItem must run before the button is clicked, since the handler reads
 * m_noticeItem.
 */
using System.Collections.Generic;
using UnityEngine;

public class UINoticeAlert : UIWindow
{
    NotificationManager.NotificationItem m_noticeItem;
    Transform m_item;

    /// <summary>
    /// Slot i shows reward i; the list starts with the Item1 template and only grows.
    /// </summary>
    List<Transform> m_list = new List<Transform>();
    public UINoticeAlert()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("MidBtn", () =>
        {
            GlobalVars.ResourceSource = "BackUser";
            // Disabled at once so a second click cannot grant the rewards again.
            GetChildComponent<UIButton>("MidBtn").isEnabled = false;
            int index = 0;
            float delay = 0;
            // Each reward is added to its store (coins, items or pet points) and flown from the
            // slot with the same index.
            foreach (var reward in m_noticeItem.Rewards.Items)
            {
                if (reward.Type == GameRewardType.Gold)
                {
                    PaymentManager.GetInstance().AddCoins(reward.Value, true);
                    delay = Mathf.Max(delay, HudManager.Instance.PlayFlyEffect(
                        HudFlyEffect.Gold, m_list[index], reward.Value));
                    TDGAVirtualCurrency.OnReward(
                        reward.Value, "NoticeReward");
                }
                else if (reward.Type == GameRewardType.Item)
                {
                    GameUserItemManager.Instance.AddItem(
                        reward.ItemId, reward.Value);
                    HudManager.Instance.PlayFlyItem(
                        reward.ItemId, m_list[index], reward.Value);
                    delay = Mathf.Max(delay, 1.5f);
                }
                else if (reward.Type == GameRewardType.PetPoint)
                {
                    PetManager.Singleton.AddPetPoint(reward.Value);
                    delay = Mathf.Max(delay, HudManager.Instance.PlayFlyEffect(
                        HudFlyEffect.PetPoint, m_list[index], reward.Value));
                }
                index++;
            }
            if (GameEnviroment.Instance.EnableGA)
            {                
            }
            // The popup closes through LoginState after a fixed 2 seconds.
            Timer.AddDelayFunc(2f, () =>
            {
                LoginState.Instance.ClosePopUpWindow();
            });

        });
        m_item = this.GetChildComponent<Transform>("Item1");
        m_list.Add(m_item);

    }
    public void SetPushItem(NotificationManager.NotificationItem notice)
    {
        m_noticeItem = notice;
        // Hides every slot first, so slots from a notice with more rewards don't stay visible.
        foreach (var item in m_list)
        {
            item.gameObject.SetActive(false);
        }
        for (int i = 0; i < notice.Rewards.Items.Count; ++i)
        {
            Transform item = null;
            // Clones the template only when the list is short; for example, three rewards with one
            // slot clone two.
            if (m_list.Count <= i)
            {
                item = UIToolkits.Instantiate(m_item.gameObject).transform;
                m_list.Add(item);
            }
            else
            {
                item = m_list[i];
            }
            item.gameObject.SetActive(true);
            // Slots are spaced 170 units from the first: rewards 0, 1 and 2 sit at x0, x0+170 and
            // x0+340.
            item.transform.LocalPositionX(m_list[0].localPosition.x + 170 * i);
            if (notice.Rewards.Items[i].Type == GameRewardType.Gold)
            {
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = "BoxGold";
            }
            if (notice.Rewards.Items[i].Type == GameRewardType.Item)
            {
                // Item sprites are named after the item id's string form.
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = notice.Rewards.Items[i].ItemId.ToString();
            }
            if (notice.Rewards.Items[i].Type == GameRewardType.PetPoint)
            {
                UIToolkits.FindComponent<UISprite>(item, "Img").spriteName = "BoxPetPoint";
            }
            UIToolkits.FindComponent<UILabel>(item, "Num").text = notice.Rewards.Items[i].Value.ToString();
        }
        GetChildComponent<UILabel>("MessageLabel").text = notice.Content;
    }
}
