// Halloween festival (万圣节), beside ChristmasActivity: stages are played on the activity's regenerating energy, and a failed stage costs one energy.
using System;
using System.Collections.Generic;

public class HalloweenActivity : FestivalActivity
{
    public override bool IsActive
    {
        get
        {
            return isActive;
        }

        set
        {
            isActive = value;
        }
    }

    public HalloweenActivity()
    {
        FestivalManager.Instance.LoadActivityConfig("HalloweenActivity", this);
        Init();
    }

    public override void RefreshActive()
    {
        if (!GameEnviroment.Instance.OpenHalloween)
        {
            IsActive = false;
            return;
        }

        if (GetActivityCountDown().CompareTo(TimeSpan.Zero) <= 0 || LocalUser.Current.StageAvailableCount < openLevel)
        {
            IsActive = false;
            return;
        }
        IsActive = true;

        //检查体力更新
        energy.RefreshEnergy();

        //设置公共活动参数
        FestivalManager.Instance.SetCurrentActivity(FestivalType.Halloween);
    }

    public override void ShowFestivalMap()
    {
        UIWindowManager.Singleton.GetUIWindow<UIHalloweenMap>().ShowWindow();
    }

    public override void LevelFail()
    {
        if (!IsGetAllReward())
        {
            energy.UseEnergy();
        }
    }

    public override void AllLevelFinished()
    {
        currentStageId = 0;
    }

    public override List<GameRewards.RewardValue> GetRewardItems(int index = -1)
    {
        if (index == -1)
        {
            index = GetRewardIndex();
        }
        if (index < 0)
        {
            return new List<GameRewards.RewardValue>();
        }
        return rewards[index].rewardItems.Items;
    }

    public override int GetActivityEnergy()
    {
        return energy.EnergyCount;
    }
}
