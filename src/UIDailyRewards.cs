/*
 * The daily sign-in reward. A week has seven rewards (Resources/Config/DailyRewards: one
 * "day<TAB>rewards" row per day, rewards written as CapsConfig.TranslateStrToRewards reads them).
 * LocalUser decides which day the player is on; the days before it show as taken. Taking the
 * reward grants and flies it, records the day, and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDailyRewards : UIWindow
{
    private const int DayCount = 7;

    private static List<GameRewards> s_rewards;

    private Transform[] m_days = new Transform[DayCount];
    private UIButton m_getBtn;
    private int m_rewardIndex;
    private bool m_canGet;

    public override void OnCreate()
    {
        base.OnCreate();
        for (int i = 0; i < DayCount; i++)
        {
            m_days[i] = GetChildComponent<Transform>("Day" + (i + 1));
        }
        m_getBtn = GetChildComponent<UIButton>("GetBtn");
        AddChildComponentMouseClick("GetBtn", OnGet);
        AddChildComponentMouseClick("CloseBtn", () => BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true));
    }

    private static List<GameRewards> Rewards
    {
        get
        {
            if (s_rewards == null)
            {
                s_rewards = new List<GameRewards>();
                TextAsset table = Resources.Load("Config/DailyRewards") as TextAsset;
                if (table != null)
                {
                    foreach (string line in table.text.Split('\n'))
                    {
                        string[] cols = line.Trim().Split('\t');
                        if (cols.Length >= 2 && !line.StartsWith("//"))
                        {
                            s_rewards.Add(CapsConfig.TranslateStrToRewards(cols[1]));
                        }
                    }
                }
            }
            return s_rewards;
        }
    }

    /// <summary>0..6: where the reward being offered sits in its week (a new week starts at each multiple of seven).</summary>
    private int WeekDay
    {
        get { return m_rewardIndex % DayCount; }
    }

    public override void OnShow()
    {
        base.OnShow();
        m_canGet = LocalUser.Current.CanGetDailyReward(out m_rewardIndex);
        for (int i = 0; i < DayCount; i++)
        {
            UILabel reward = m_days[i].FindComponent<UILabel>("Reward");
            if (i < Rewards.Count && Rewards[i].Items.Count > 0)
            {
                GameRewards.RewardValue first = Rewards[i].Items[0];
                reward.text = (first.Type == GameRewardType.Item ? Localization.GetItemName((int)first.ItemId) : first.Type.ToString()) + " x" + first.Value;
            }
            UIToolkits.SetActive(m_days[i].FindChild("Got"), i < WeekDay || (i == WeekDay && !m_canGet));
            UIToolkits.SetActive(m_days[i].FindChild("Today"), i == WeekDay && m_canGet);
        }
        m_getBtn.isEnabled = m_canGet;
    }

    private void OnGet()
    {
        if (!m_canGet)
        {
            return;
        }
        m_canGet = false;
        m_getBtn.isEnabled = false;
        System.DateTime now = GameEnviroment.Instance.OffLineMode ? GlobalVars.TimeNow : GlobalVars.ServerTime;
        LocalUser.Current.DailyRewardedDay = m_rewardIndex;
        LocalUser.Current.DailyGetRewardDay = now.Year % 100 * 10000 + now.Month * 100 + now.Day;
        DB.SetInt("DailyRewardedDay", LocalUser.Current.DailyRewardedDay);
        DB.SetInt("DailyGetRewardDay", LocalUser.Current.DailyGetRewardDay);
        UIToolkits.SetActive(m_days[WeekDay].FindChild("Got"), true);
        UIToolkits.SetActive(m_days[WeekDay].FindChild("Today"), false);
        GlobalVars.ResourceSource = "DailyReward";
        if (WeekDay >= Rewards.Count)
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            return;
        }
        HudManager.Instance.PlayFlyRewards(Rewards[WeekDay], m_days[WeekDay], () =>
        {
            if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() == this)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, true);
            }
        }, 0.3f);
    }
}
