/*
 * Achievements screen with a Normal and a Special tab. OnCreate builds one row per achievement in
 * ArchivementManager: the template "Item" serves as the first row and is cloned for the rest, so
 * the pool size is fixed at creation. SelectTab animates the tabs and calls RefreshAchivements,
 * which filters and sorts that tab's achievements, fills rows through RefreshItem and hooks each
 * claim button. A claim only sets m_needRefreshList and the tab type; OnUpdate then redraws the
 * list using m_currentTap.
 */
#region 命名空间

using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
#endregion  


/// <summary>  
/// 成就界面
/// </summary>  
public class UIArchivement : UIWindow
{
    #region 变量类


    #endregion

    #region 属性变量
   
    #endregion


    #region 私有变量
    UIScrollView m_scrollview;
    UIButton m_tab1;
    UIButton m_tab2;
    Transform m_item;

    TweenPosition m_slidePos;

    /// <summary>
    /// Row pool with one entry per achievement at creation; rows beyond the current tab's count are
    /// hidden, never removed.
    /// </summary>
    List<Transform> m_list = new List<Transform>();
    UIButton m_currentTap;
    /// <summary>
    /// Set by a claim button and consumed by OnUpdate, so the list redraws outside the click
    /// handler.
    /// </summary>
    bool m_needRefreshList;
    ArchivementType m_ArchivementType;
    #endregion

    #region 构造函数
    public UIArchivement()
    {
    }
    #endregion

    #region 生命周期

    public override void OnCreate()
    {
        base.OnCreate();
        m_scrollview = GetChildComponent<UIScrollView>("List");
        m_item = GetChildComponent<Transform>("Item");

        m_tab1 = GetChildComponent<UIButton>("TabBtn1");
        m_tab2 = GetChildComponent<UIButton>("TabBtn2");
        // Row 0 is the template itself. Each clone gets the template's parent, scale and position,
        // and RefreshAchivements spaces the rows out later.
        for (int i = 0; i < ArchivementManager.Instance.ArchivementList.Count; i++)
		{
            GameObject go=null;
            if(i==0)
            {
                go = m_item.gameObject;
            }
            else
            {
                Transform item = GameObject.Instantiate(m_item.gameObject).transform;
                item.parent = m_item.parent;
                item.localScale = m_item.localScale;
                item.localPosition = m_item.localPosition;
                go = item.gameObject;
            }

            m_list.Add(go.transform);
        }

        AddChildComponentMouseClick("CancelBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        AddChildComponentMouseClick("TabBtn1",delegate
        {
            SelectTab(0);
        });
        AddChildComponentMouseClick("TabBtn2", delegate
        {
            SelectTab(1);
        });
        m_slidePos = GetChildComponent<TweenPosition>("SlideBtn");
    }

    /// <summary>
    /// tabindex must be 0 (Normal) or 1 (Special). It refreshes that tab's list and badge, then
    /// runs the tab animations.
    /// </summary>
    public void SelectTab(int tabindex=0)
    {
        UIButton currentTab = null;
        switch (tabindex)
        {
            case 0:
                currentTab = m_tab1;
                RefreshAchivements(ArchivementType.Normal, m_tab1);
                break;
            case 1:
                currentTab = m_tab2;
                RefreshAchivements(ArchivementType.Special, m_tab2);
                break;
        }

        // The previous tab shrinks back and is re-enabled only when its reverse scale tween
        // finishes. saveBtn keeps that button for the callback because m_currentTap is overwritten
        // below.
        if (m_currentTap != null && m_currentTap != currentTab)
        {
            var saveBtn = m_currentTap;
            var preTween = m_currentTap.GetComponent<TweenScale>();
            preTween.PlayReverse();
            EventDelegate.Set(preTween.onFinished, delegate
            {
                saveBtn.enabled = true;
            });
        }

        m_currentTap = currentTab;
        //跳动选中的图片
        var tabScale = currentTab.GetComponent<TweenScale>();
        // Disabling the selected button keeps it from being pressed again until another tab is
        // chosen.
        currentTab.enabled = false;


        //移动tab图片下面的slider
        m_slidePos.ResetToBeginning();
        // The slider tweens from its last target to the new tab's x and keeps its own y. Once it
        // arrives, the selected tab's scale tween plays forward.
        m_slidePos.from = m_slidePos.to;
        m_slidePos.to = new Vector3(currentTab.transform.localPosition.x, m_slidePos.from.y, currentTab.transform.localPosition.z);
        m_slidePos.PlayForward();
        EventDelegate.Set(m_slidePos.onFinished, delegate
        {
            tabScale.PlayForward();
        });
    }

    void RefreshAchivements(ArchivementType type,UIButton tab)
    {
        GlobalVars.ResourceSource = "Achievement";
        m_scrollview.ResetPosition();
        // OrderByDescending on a bool puts achievements that are ready to claim first. The sort is
        // stable, so the rest keep the manager's order.
        List<ArchivementData> dataList = ArchivementManager.Instance.ArchivementList.Where(p => p.type == type).OrderByDescending(p => p.state == ArchivementState.CanGetReward).ToList();

        // This count of claimable achievements fills the tab's "Count" badge; the badge's parent
        // is hidden when the count is 0.
        int count = dataList.Count(p => p.state == ArchivementState.CanGetReward);
        UILabel labCount = UIToolkits.FindComponent<UILabel>(tab.transform, "Count");
        if(count > 0)
        {
            labCount.transform.parent.gameObject.SetActive(true);
            labCount.text = count.ToString();
        }
        else
        {
            labCount.transform.parent.gameObject.SetActive(false);
        }

        // Loops over the whole pool: row i shows dataList[i] when it exists and is hidden
        // otherwise.
        for (int i = 0; i < ArchivementManager.Instance.ArchivementList.Count; i++)
        {
            if (dataList.Count > i)
            {
                UIButton btnGet = UIToolkits.FindComponent<UIButton>(m_list[i], "GetRewardBtn");

                // data and tempType are declared inside the loop, so each click handler keeps its
                // own achievement and tab type.
                ArchivementData data = dataList[i];
                
                ArchivementType tempType = type;
                UIToolkits.AddChildComponentMouseClick(btnGet.gameObject, delegate
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        InGameNoticeManager.Instance.AddNotice("请确认网络畅通", 1.5f);
                        return;
                    }
                    GameRewards.RewardValue reward;
                    // GetArchivementReward decides whether the claim succeeds and returns the
                    // reward; on false, the click does nothing more.
                    if (!ArchivementManager.Instance.GetArchivementReward(data.id, out reward))
                    {
                        return;
                    }
                    
                    // UIButton.current is the clicked button, so its parent row's "RewardImg" is
                    // where the flying reward effect starts.
                    var gift_transform = UIButton.current.transform.parent;
                    UISprite gift_img = UIToolkits.FindComponent<UISprite>(gift_transform, "RewardImg");

                    if (reward.Type == GameRewardType.Gold)
                    {
                        HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, gift_img, reward.Value);
                    }
                    if(reward.Type == GameRewardType.PetPoint)
                    {
                        HudManager.Instance.PlayFlyEffect(HudFlyEffect.PetPoint, gift_img, reward.Value);
                    }
                    // Items are added to the user's item store right here; gold and pet points
                    // only get the fly effect in this handler.
                    if (reward.Type == GameRewardType.Item)
                    {
                        GameUserItemManager.Instance.AddItem(reward.ItemId, reward.Value, reward.TimeLimit);
                    }
                    m_needRefreshList = true;
                    m_ArchivementType = tempType;
                });
                // Rows sit 140 units apart below the template; for example, row 2 is at template y
                // minus 280.
                m_list[i].LocalPositionY(m_item.localPosition.y - 140 * i);
                RefreshItem(dataList[i], m_list[i]);
            }
            else
            {
                m_list[i].gameObject.SetActive(false);
            }
        }
    }

    #endregion

    #region 公开方法

    public override void OnShow()
    {
        base.OnShow();
        // Refreshing the Special tab first brings its badge up to date. SelectTab() then refreshes
        // and shows the Normal tab, so both badges are current.
        RefreshAchivements(ArchivementType.Special, m_tab2);
        SelectTab();
        // A banner shows only for the JewelWitch skin when remove-ads has not been bought; OnHide
        // uses the same test to hide it.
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

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_needRefreshList)
        {
            // Runs after a claim, using the tab type the claim stored and the selected tab for the
            // badge.
            RefreshAchivements(m_ArchivementType, m_currentTap);
            m_needRefreshList = false;
        }
    }


    #endregion

    /// <summary>
    /// Fills one row: up to five progress stars, the claim button or done mark, the description and
    /// progress text, the target image, and the reward for the current stage.
    /// </summary>
    void RefreshItem(ArchivementData data, Transform item)
    {
        item.gameObject.SetActive(true);
        for (int i = 0; i < 5; i++)
        {
            UISprite sprite = UIToolkits.FindComponent<UISprite>(item, "star" + (i + 1));
            sprite.spriteName = "starComment1";

            // Only stars below targets.Count are shown, one per target stage.
            if (data.targets.Count > i)
            {
                sprite.transform.gameObject.SetActive(true);
                // With several stages, stars below currentProgress are lit, and all of them are
                // lit once the last stage is Finished. For example, with 3 targets,
                // currentProgress 1 lights only star 1. currentProgress 2 with Finished lights
                // star 3 through the second branch.
                if (data.targets.Count > 1)
                {
                    if (data.currentProgress > i)
                    {
                        sprite.spriteName = "starComment";
                    }
                    else if (data.currentProgress == data.targets.Count - 1 && data.state == ArchivementState.Finished)
                    {
                        sprite.spriteName = "starComment";
                    }
                    else
                    {
                        sprite.spriteName = "starComment1";
                    }
                }
                else
                {
                    // A single-stage achievement lights its star only when Finished.
                    if (data.state != ArchivementState.Finished)
                    {
                        sprite.spriteName = "starComment1";
                    }
                    else
                    {
                        sprite.spriteName = "starComment";
                    }
                }
            }
            else
            {
                sprite.transform.gameObject.SetActive(false);
            }

        }
        UIButton btnGet = UIToolkits.FindComponent<UIButton>(item, "GetRewardBtn");
        
        // An unfinished row shows the claim button, enabled only when its reward can be claimed. A
        // finished row swaps the button for the "Done" mark.
        if (data.state != ArchivementState.Finished)
        {
            btnGet.transform.gameObject.SetActive(true);
            UIToolkits.FindComponent<UISprite>(item, "Done").gameObject.SetActive(false);

            btnGet.gameObject.SetActive(true);
            if (data.state == ArchivementState.CanGetReward)
            {
                btnGet.isEnabled = true;
            }
            else
            {
                btnGet.isEnabled = false;  
            }
        }
        else
        {
            btnGet.transform.gameObject.SetActive(false);
            UIToolkits.FindComponent<UISprite>(item, "Done").gameObject.SetActive(true);
        }

        UILabel progress = UIToolkits.FindComponent<UILabel>(item, "TargetCount");
        progress.transform.gameObject.SetActive(true);
        // The description is the localized text keyed by "Archivement" plus the id, formatted with
        // the current stage's target, so currentProgress must be a valid index into targets.
        UIToolkits.FindComponent<UILabel>(item, "CollectInfo").text = string.Format(Localization.Get("Archivement" + data.id.ToInt()),data.targets[data.currentProgress]);
        if (data.showProgress)
        {
            if (data.state == ArchivementState.CanGetReward)
            {
                // These are NGUI colour tags: the collected count turns green when the reward is
                // ready, inside the black count/target text.
                progress.text = "[000000][34ab1e]" + data.getNum + "[-]/" + data.targets[data.currentProgress] + "[-]";
            }
            else
            {
                progress.text = "[000000]" + data.getNum + "/" + data.targets[data.currentProgress] + "[-]";
            }
        }
        else
        {
            progress.transform.gameObject.SetActive(false);
        }

        UISprite sprit2 = UIToolkits.FindComponent<UISprite>(item, "CollectImg");
        sprit2.MakePixelPerfect();
        // Width is fixed at 38 and height follows the sprite's aspect; the shadow is hidden when
        // targetImg is "None".
        sprit2.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
        sprit2.width = 38;
        sprit2.spriteName = data.targetImg;
        if (data.targetImg == "None")
            UIToolkits.FindChild(sprit2.transform, "shadow").gameObject.SetActive(false);
        else
            UIToolkits.FindChild(sprit2.transform, "shadow").gameObject.SetActive(true);

        string resName = string.Empty;

        // The reward shown is the one for the current stage; item rewards use the item id as the
        // sprite name.
        GameRewards.RewardValue reward = data.rewards.Items[data.currentProgress];
        switch (reward.Type)
        {
            case GameRewardType.Gold:
                resName = "IconCoin";
                UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = resName;
                UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString();
                break;
            case GameRewardType.PetPoint:
                resName = "IconCP";
                UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = resName;
                UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString();
                break;
            case GameRewardType.Item:
                resName = reward.ItemId.ToString();
                UIToolkits.FindComponent<UISprite>(item, "RewardImg").spriteName = resName;
                UIToolkits.FindComponent<UILabel>(item, "RewardCount").text = reward.Value.ToString();
                break;
        }
       
    }

}
