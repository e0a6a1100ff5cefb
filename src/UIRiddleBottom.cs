/*
 * Builds the bottom panel of the riddle screen. It lists the current stage's rewards as icons,
 * marks the ones already unlocked, shows the star count for the stage's three sub-levels, and owns
 * a dark overlay that other windows toggle through ShowDark. Refresh runs on every show and clones
 * the hidden "ItemTrans" template once per reward. DestroyItems removes those clones before each
 * rebuild and on hide.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static BaseApplication;

public class UIRiddleBottom : UIWindow {


    #region  Variables
    /// <summary>
    /// Holds the clones made by Refresh, in the same order as m_rewards. It is null when none
    /// exist, which DestroyItems checks.
    /// </summary>
    private Transform[] m_items = null;

    private UILabel m_starTxt;

    private List<GameRewards.RewardValue> m_rewards;

    private Transform m_dark;

    private UISprite m_progress;

    /// <summary>
    /// Holds cumulative reward counts per box: entry i counts the rewards in boxes 1 through i + 1.
    /// </summary>
    private int[] m_boxRewardCount;

    #endregion

    #region  Public Functions

    public override UIWindowManager.Anchor GetDefaultAnchor() {
        return UIWindowManager.Anchor.Bottom;
    }

    #endregion

    #region  Protected Functions

    /// <summary>
    /// Called by Unity engine when this window is created.
    /// </summary>
    public override void OnCreate() {
        base.OnCreate();

        float ratio = BaseSingleton.Height / 1136f;
        if(ratio > 1.0f) {
            mUIObject.transform.localScale = new Vector3(ratio, ratio, 1.0f);
        }

        m_starTxt = GetChildComponent<UILabel>("StarTxt");
        m_dark = GetChildComponent<Transform>("DarkScreen");
        m_progress = GetChildComponent<UISprite>("Progress");
    }

    /// <summary>
    /// Called by Unity engine upon this window is show on the screen.
    /// </summary>
    public override void OnShow() {
        base.OnShow();
        Refresh();
    }

    /// <summary>
    /// Called by Unity engine upon this window is hide from the screen.
    /// </summary>
    public override void OnHide() {
        base.OnHide();
        DestroyItems();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }

    #endregion

    #region Private Functions
    public void Refresh()
    {
        DestroyItems();

        Transform itemTrans = GetChildComponent<Transform>("ItemTrans");
        // The template stays hidden; only its clones are shown.
        itemTrans.gameObject.SetActive(false);
        m_rewards = RiddleManager.Singleton.GetStageRewards();

        m_items = new Transform[m_rewards.Count];
        for (int i = 0; i < m_rewards.Count; ++i)
        {
            GameObject itemObj = GameObject.Instantiate(itemTrans.gameObject);
            itemObj.transform.parent = itemTrans.parent;
            itemObj.transform.localScale = Vector3.one;
            // Lays the items out in four columns 120 apart starting at x = -180, with rows 140
            // apart going down from y = 70. For example, i = 5 lands at (-60, -70).
            itemObj.transform.localPosition = new Vector3(-180 + i % 4 * 120, 70 - i / 4 * 140);
            itemObj.SetActive(true);
            m_items[i] = itemObj.transform;
        }

        m_boxRewardCount = new int[RiddleManager.Singleton.GetCurStageRewardCount()];
        int count = 0;
        // For boxes with 2, 3 and 1 rewards the array becomes {2, 5, 6}.
        for (int i = 0; i < m_boxRewardCount.Length; ++i)
        {
            count += RiddleManager.Singleton.GetBoxRewards(i + 1).Count;
            m_boxRewardCount[i] = count;
        }
        int progress;
        // When the reward progress is 0, nothing is unlocked. Otherwise the cumulative count for
        // that box applies; for example, progress 2 with the counts above unlocks the first 5
        // items.
        if (RiddleManager.Singleton.GetCurrentRewardProgress() == 0)
        {
            progress = 0;
        }
        else
        {
            progress = m_boxRewardCount[RiddleManager.Singleton.GetCurrentRewardProgress() - 1];
        }
        for (int i = 0; i < m_items.Length; ++i)
        {
            if (i < progress)
            {
                RefreshUnlocked(i);
            }
            else
            {
                RefreshLocked(i);
            }
        }
    }

    public void RefreshStar()
    {
        int star1, star2, star3;
        RiddleManager.Singleton.GetSubLevelStar(RiddleManager.Singleton.CurStageNum, out star1, out star2, out star3);
        int totalProgress = star1 + star2 + star3;
        // Sums the three sub-levels' stars against a fixed maximum of 9; for example, 6 stars show
        // "6/9" and fill 0.67.
        int maxProgress = 9;
        m_starTxt.text = string.Format("{0}/{1}", totalProgress, maxProgress);
        m_progress.fillAmount = totalProgress/(float) maxProgress;
    }

    private void DestroyItems()
    {
        if (m_items == null)
        {
            return;
        }
        for (int i = 0; i < m_items.Length; ++i)
        {
            GameObject.Destroy(m_items[i].gameObject);
        }
        m_items = null;
    }

    private void RefreshUnlocked(int index)
    {
        UniIcon icon = m_items[index].Find("ItemIcon").GetComponent<UniIcon>();
        GameRewardType type = m_rewards[index].Type;
        // Reward types other than these three keep the icon cloned from the template.
        switch (type)
        {
            case GameRewardType.Gold:
            {
                icon.SetIcon("UISingle:BoxGold");
            }
                break;
            case GameRewardType.Item:
            {
                icon.SetIcon("UISingle:" + m_rewards[index].ItemId);
            }
                break;
            case GameRewardType.PetPoint:
            {
                icon.SetIcon("UISingle:BoxPetPoint");
            }
                break;
        }
    }

    private void RefreshLocked(int index)
    {
        UniIcon icon = m_items[index].Find("ItemIcon").GetComponent<UniIcon>();
        // Locked items show a placeholder icon instead of their reward.
        icon.SetIcon("UISingle:BoxNoItem");
    }

    public void ShowDark(bool b)
    {
        m_dark.gameObject.SetActive(b);
    }
    #endregion
}
