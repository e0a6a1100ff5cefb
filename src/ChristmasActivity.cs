/*
 * Runs a Christmas festival activity on top of FestivalActivity. It keeps a per-refresh count of
 * up to three plays stored in DB, and reward boxes are unlocked by the stars collected across
 * stages. The constructor loads the shared activity config and the star-box rewards, then Init
 * hooks the energy refill so each refill resets the play count and may show a push popup.
 * RefreshActive decides activity from the environment flag, the remaining countdown and player
 * progress. Running out of plays uses one unit of shared energy and restarts from stage 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
//圣诞节
public class ChristmasActivity : FestivalActivity
{
    public const string Key_Energy_Count = "Christmas_Key_Energy_Count";
    //检查服务器是否下发开启圣诞节日历活动
    public new const string Key_ServerFlag = "OpenChristmas";
    //每次刷新提供3关
    public const int MaxEnergyCount = 3;
    // 圣诞许愿星宝箱
    public List<FestivalReward> starsBox;

    public int newStarsCount;
    public int newStarsLevel;

    private int energyCount;
    public int EnergyCount
    {
        get
        {
            return energyCount;
        }

        set
        {
            energyCount = value;
            DB.SetInt(Key_Energy_Count, energyCount);
        }
    }

    public override bool IsActive
    {
        get
        {
            //服务器开关判断
            if (ServerFlag.Instance.GetIntFlag(Key_ServerFlag) != 1) return false;

            return isActive;
        }

        set
        {
            isActive = value;
        }
    }

    public ChristmasActivity()
    {
        FestivalManager.Instance.LoadActivityConfig("ChristmasActivity", this);
        starsBox = FestivalManager.Instance.LoadActivityRewards("ChristmasStarsBox", new ConfigOperator(), festivalName);
        Init();
    }

    public override void Init()
    {
        base.Init();
        energy.onAddEneryg += OnAddEnergy;
        // With shared energy available, the stored play count is restored, or the maximum of 3 is
        // used when none is stored. Otherwise the field is zeroed without writing to DB.
        if (energy.EnergyCount > 0)
        {
            //如果该活动缓存了体力
            if (DB.HasKey(Key_Energy_Count))
            {
                //当前体力
                EnergyCount = DB.GetInt(Key_Energy_Count);
            }
            else
            {
                EnergyCount = MaxEnergyCount;
            }
        }
        else
        {
            energyCount = 0;
        }
    }

    public override void RefreshActive()
    {
        if (!GameEnviroment.Instance.OpenChristmas)
        {
            IsActive = false;
            return;
        }

        // The event stays inactive once the countdown reaches zero or while the player is below
        // openLevel.
        if (GetActivityCountDown().CompareTo(TimeSpan.Zero) <= 0 || LocalUser.Current.StageAvailableCount < openLevel)
        {
            IsActive = false;
            return;
        }
        IsActive = true;

        //检查体力更新
        energy.RefreshEnergy();

        //设置公共活动参数
        FestivalManager.Instance.SetCurrentActivity(FestivalType.Christmas);
    }

    public override void ShowFestivalMap()
    {
        UIWindowManager.Singleton.GetUIWindow<UIChristmasMap>().ShowWindow();
    }

    public override void LevelFail()
    {
        // Fails count only while rewards remain. For example, starting at 3, the third fail
        // reaches 0, uses one shared energy and restarts progress at stage 1.
        if (!IsGetAllReward())
        {
            //更新体力值
            EnergyCount--;
            if (EnergyCount <= 0)
            {
                energy.UseEnergy();
                FinishedStageId = 0;
                currentStageId = FinishedStageId + 1;
                AnalyticsEvent.Custom("christmas:christmas_reset");//统计
            }
        }
    }

    public override void AllLevelFinished()
    {
        currentStageId = 0;
    }

    public override List<GameRewards.RewardValue> GetRewardItems(int index = -1)
    {
        // The index must be a valid position in rewards; the default -1 is not.
        return rewards[index].rewardItems.Items;
    }

    public override int GetActivityEnergy()
    {
        return EnergyCount;
    }

    private void OnAddEnergy()
    {
        // Each refill restores the full three plays before the popup check.
        EnergyCount = MaxEnergyCount;
        ActivityPush();
    }

    public void ActivityPush()
    {
        if (IsActive && !IsGetAllReward())
        {
            MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChristmasPush>(), 5);
            AnalyticsEvent.Custom("christmas:christmas_pop");//统计notify 1
        }
    }

    #region Stars

    public FestivalReward GetCurrentBox()
    {
        // Returns the first unclaimed box in list order, or null when every box is claimed.
        for (int i = 0; i < starsBox.Count; ++i)
        {
            if (!starsBox[i].HadReward)
            {
                return starsBox[i];
            }
        }
        return null;
    }

    //全部宝箱领取完毕
    public bool IsOpenAllBox()
    {
        // An empty box list also counts as all opened.
        for (int i = 0; i < starsBox.Count; ++i)
        {
            if (!starsBox[i].HadReward)
            {
                return false;
            }
        }
        return true;
    }

    public int GetStarsCount()
    {
        int totalCount = 0;
        for (int i = 0; i < StageStars.Length; ++i)
        {
            totalCount += StageStars[i];
        }
        return totalCount;
    }

    //是否能达成奖励领取任意宝箱
    public bool IsOpenBox()
    {
        for (int i = 0; i < starsBox.Count; ++i)
        {
            if (starsBox[i].IsSendRewards(GetStarsCount()))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gives the first box whose IsSendRewards accepts the current star total, or -1 when none
    /// does.
    /// </summary>
    public int GetBoxIndex()
    {
        for (int i = 0; i < starsBox.Count; ++i)
        {
            if (starsBox[i].IsSendRewards(GetStarsCount()))
            {
                return i;
            }
        }
        return -1;
    }

    public void SendBoxReward()
    {
        GlobalVars.ResourceSource = "Christmas";
        // Only valid when IsOpenBox is true; with no qualifying box the index is -1 and the lookup
        // fails.
        List<GameRewards.RewardValue> rewards = starsBox[GetBoxIndex()].rewardItems.Items;
        if (rewards == null)
        {
            return;
        }
        for (int i = 0; i < rewards.Count; ++i)
        {
            if (rewards[i].Type == GameRewardType.Gold)
            {
                PaymentManager.GetInstance().AddCoins(rewards[i].Value, true);
            }
            else if (rewards[i].Type == GameRewardType.Item)
            {
                if (rewards[i].ItemId == PurchasedItem.Item_InfiniteHeart)
                {
                    HeartManager.StartFreeHeart(rewards[i].TimeLimit);
                }
                else if (rewards[i].ItemId == PurchasedItem.ItemPreGame_AddEatColor && rewards[i].TimeLimit > 0)
                {
                    ItemTimeLimitManager.Instance.SetItemTimeLimit(rewards[i].ItemId, rewards[i].TimeLimit);
                }
                else
                {
                    GameUserItemManager.Instance.AddItem(rewards[i].ItemId, rewards[i].Value, rewards[i].TimeLimit);
                }
            }
        }
        AnalyticsEvent.Custom("christmas:bouns_star", new Dictionary<string, object> { { "stage", GetBoxIndex() + 1 } });//统计notify 2
        // GetBoxIndex is computed again here but finds the same box, because its HadReward flag is
        // set only by this line. A null reward list returns earlier and leaves the box unclaimed.
        starsBox[GetBoxIndex()].HadReward = true;
    }


    //获得关联的礼包盒子
    public List<GameRewards.RewardValue> GetBoxItems(int index = -1)
    {
        // The index must point into starsBox; the default -1 does not.
        return starsBox[index].rewardItems.Items;
    }
    #endregion
}
