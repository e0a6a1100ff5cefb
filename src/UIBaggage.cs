/*
 * Bag screen that lists the user's items in a three-column grid. RefreshItems rebuilds the grid
 * from GameUserItemManager on show, after use, and when items time out while the bag is visible.
 * It grows a pool of slots cloned from the first. Tapping a slot fills and plays the intro board,
 * records m_currentItem, and decides whether the countdown and use button show. UseBtn then
 * consumes one unit through UseItem, and OnUpdate rewrites the countdown once a second while it is
 * visible.
 */
#region 命名空间

using UnityEngine;
using System.Collections.Generic;
using System;
#endregion  


/// <summary>  
/// 背包界面
/// </summary>  
public class UIBaggage : UIWindow
{
    #region 变量类
    #endregion

    #region 属性变量

    #endregion


    #region 私有变量
    /// <summary>
    /// Slot pool: entry 0 is the scene template, and the rest are clones that RefreshItems adds and
    /// keeps between refreshes.
    /// </summary>
    List<Transform> m_items = new List<Transform>();
    UITweener m_introBoard;
    GameUserItemManager.GameUserItem m_currentItem;
    List<GameUserItemManager.GameUserItem> m_storeItems;
    UILabel m_timeCountDown;
    float m_originTimeCountY;
    /// <summary>
    /// Time of the last countdown update; a slot tap sets it to 0 so the next OnUpdate writes the
    /// text at once.
    /// </summary>
    float m_lastupdatetime;
    #endregion

    #region 构造函数
    #endregion

    #region 生命周期

    public override void OnCreate()
    {

        m_items.Add(GetChildComponent<Transform>("ItemTrans"));
        m_introBoard = GetChildComponent<UITweener>("IntroBoard");

        m_timeCountDown = GetChildComponent<UILabel>("TimeCount");

        // Subscribed once at creation, so expired items drop out of the grid while the bag is
        // open.
        GameUserItemManager.Instance.OnItemTimeOut += Instance_OnItemTimeOut;

        UIToolkits.AddChildComponentMouseClick(m_introBoard.gameObject, delegate
        {
            // Clearing onFinished first drops any earlier callback, so the reverse tween ends by
            // deactivating the board.
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            EventDelegate.Set(m_introBoard.onFinished, delegate{
                m_introBoard.gameObject.SetActive(false);
            });
        });

        AddChildComponentMouseClick("CloseBtn", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });

        AddChildComponentMouseClick("UseBtn", delegate
        {
            UseItem();
            m_introBoard.onFinished.Clear();
            m_introBoard.PlayReverse();
            EventDelegate.Set(m_introBoard.onFinished, delegate
            {
                m_introBoard.gameObject.SetActive(false);
            });
        });
        // The countdown's starting y is kept so each tap can place the countdown relative to the
        // same base.
        Vector3 tempPos = m_timeCountDown.transform.localPosition;

        m_originTimeCountY = tempPos.y;
    }

    private void Instance_OnItemTimeOut(List<GameUserItemManager.GameUserItem> timeOutItems)
    {
        // Refreshes only while the bag is visible; OnShow refreshes anyway.
        if (Visible)
        {
            RefreshItems();
        }
    }

    #endregion

    #region 公开方法

    public override void OnShow()
    {
        base.OnShow();
        RefreshItems();
        // The board starts hidden each time the bag opens.
        m_introBoard.gameObject.SetActive(false);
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

    #endregion

    private void RefreshItems()
    {
        m_storeItems = GameUserItemManager.Instance.GetBagItems();
        // All slots are hidden first, so slots beyond the current item count stay hidden.
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < m_storeItems.Count; i++)
        {
            Transform itemTrans = null;

            // A clone is added whenever the pool is smaller than the item list. With 1 slot and 3
            // items, i=1 and i=2 each add one, giving 3 slots.
            if (i > 0 && m_items.Count < m_storeItems.Count)
            {
                itemTrans = UIToolkits.Instantiate(m_items[0].gameObject).transform;
                m_items.Add(itemTrans);
            }
            GameUserItemManager.GameUserItem data = m_storeItems[i];
            itemTrans = m_items[i];
            itemTrans.gameObject.SetActive(true);
            itemTrans.name = "Item" + i;

            // Slots fill rows of three, using column i%3 and row i/3. For example, i=4 is column
            // 1, row 1, so x+150 and y-200, or x+120 and y-180 for BillingCrush.
            if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)//事件水泡位置特殊处理
            {
                itemTrans.LocalPositionX(m_items[0].localPosition.x + i % 3 * 120);
                itemTrans.LocalPositionY(m_items[0].localPosition.y - i / 3 * 180);
            }
            else
            {
                itemTrans.LocalPositionX(m_items[0].localPosition.x + i % 3 * 150);
                itemTrans.LocalPositionY(m_items[0].localPosition.y - i / 3 * 200);
            }
            
            UILabel itemName = UIToolkits.FindComponent<UILabel>(itemTrans, "ItemName");
            itemName.text = Localization.GetItemName(m_storeItems[i].Item.ToInt());
            UILabel itemNum = UIToolkits.FindComponent<UILabel>(itemTrans, "ItemNum");
            itemNum.text = "x" + data.Count;

            if (data.Type == GameUserItemManager.UserItemType.Time)
            {
                UIToolkits.FindComponent<UISprite>(itemTrans, "TimeItem").gameObject.SetActive(true);
            }
            else
            {
                UIToolkits.FindComponent<UISprite>(itemTrans, "TimeItem").gameObject.SetActive(false);
            }

            UIButton btn = UIToolkits.FindComponent<UIButton>(itemTrans, "ItemBtn");
            btn.normalSprite = m_storeItems[i].Item.ToString();
            // itemTrans and data are declared inside the loop, so each handler opens the board for
            // its own slot.
            UIToolkits.AddChildComponentMouseClick(btn.gameObject, delegate
            {
                m_introBoard.transform.position = itemTrans.position;

                UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemName").text = Localization.GetItemName(data.Item.ToInt());
                UIToolkits.FindComponent<UILabel>(m_introBoard.transform, "ItemIntro").text = Localization.GetItemDes(data.Item.ToInt());
                m_introBoard.gameObject.SetActive(true);
                m_introBoard.onFinished.Clear();

                m_introBoard.ResetToBeginning();
                m_introBoard.PlayForward();
                m_lastupdatetime = 0;
                // The countdown shows only for items that have an end time and some time left.
                if (data.EndTime != DateTime.MinValue && data.LeftTime > TimeSpan.Zero)
                {
                    m_timeCountDown.gameObject.SetActive(true);
                    
                }
                else
                {
                    m_timeCountDown.gameObject.SetActive(false);
                }
                m_currentItem = data;
                // By default the countdown sits 20 units lower; it returns to its base y only when
                // the use button is shown.
                m_timeCountDown.LocalPositionY(m_originTimeCountY - 20);
                // The use button shows only for items usable from the bag, and only while hearts
                // are below the maximum.
                if (!data.ItemData.UseInBag)
                {
                    UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn").gameObject.SetActive(false);
                }
                else if (HeartManager.HeartCount != HeartManager.MaxHeartCount)
                {
                    m_timeCountDown.LocalPositionY(m_originTimeCountY);
                    UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn").gameObject.SetActive(true);
                }
                else
                {
                    UIToolkits.FindComponent<UIButton>(m_introBoard.transform, "UseBtn").gameObject.SetActive(false);
                }
            });
        }


        // The "Empty" placeholder shows only when the bag holds no items.
        if (m_storeItems.Count == 0)
        {
            GetChildComponent<Transform>("Empty").gameObject.SetActive(true);
        }
        else
        {
            GetChildComponent<Transform>("Empty").gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Consumes one unit of the item chosen on the board. The two heart items then add 1 or 6
    /// hearts, and the grid is redrawn.
    /// </summary>
    void UseItem()
    {
        GlobalVars.ResourceSource = "UserBag";
        GameUserItemManager.Instance.UseItem(m_currentItem.Item, 1);
        AudioController.Play("Purchase");
        switch (m_currentItem.Item)
        {
            case PurchasedItem.Item_AddOneHeart:
                HeartManager.AddHeart(1);
                break;
            case PurchasedItem.Item_Hearts:
                HeartManager.AddHeart(6);
                break;
        }

        RefreshItems();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // 1s刷新一次界面
        if (m_timeCountDown.gameObject.activeSelf && Timer.GetSysTimeSinceStartUp() - m_lastupdatetime > 1.0f)
        {
            // Limits updates to once a second while the countdown is shown, using m_currentItem's
            // remaining time.
            m_lastupdatetime = Timer.GetSysTimeSinceStartUp();
            m_timeCountDown.text = string.Format("它 {0} 过期啦", GetTimeCountDownString(m_currentItem.LeftTime));
        }
    }

    /// <summary>
    /// English uses StringHelper; other languages lead with the largest non-zero unit among days,
    /// hours and minutes. For example, 1 day 3 h 20 min gives all three parts, and 45 seconds gives
    /// "1Min". A zero span gives an empty string.
    /// </summary>
    public static string GetTimeCountDownString(TimeSpan span)
    {
        if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            return StringHelper.GetTimeCountDownString(span);
        }
        else
        {
            if (span.Days > 0)
            {
                return span.Days + "天 " + span.Hours + "小时 " + span.Minutes + "分钟";
            }

            if (span.Hours > 0)
            {
                return span.Hours + "小时 " + span.Minutes + "分钟";
            }

            if (span.Minutes > 0)
            {
                return  span.Minutes + "分钟";
            }
            if (span.Seconds > 0)
            {
                return "1Min";
            }
            return string.Empty;
        }

    }
}
