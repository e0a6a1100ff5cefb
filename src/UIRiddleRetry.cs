/*
 * Builds a scrolling list with one row per riddle chest and keeps each row's stars, lock visual
 * and countdown in step with RiddleManager. OnCreate clones a template row once per riddle whose
 * unlock stage is within the configured stage count. OnShow then redraws every row through
 * Refresh. Refresh swaps in a state-specific chest visual and fills it through the static
 * RefreshRiddle helpers. Rows in the OPENING state add their timer to m_refreshTime, which
 * OnUpdate ticks each frame and OnHide empties.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIRiddleRetry : UIWindow
{
    private UIScrollView m_list;
    private Transform m_riddles;
    private List<Transform> m_items = new List<Transform>();
    private List<RefreshTime> m_refreshTime = new List<RefreshTime>();

    public override void OnCreate()
    {
        base.OnCreate();
        m_list = GetChildComponent<UIScrollView>("List");
        m_riddles = GetChildComponent<Transform>("Riddles");

        // The scene's own row becomes m_items[0], so only later riddles need clones.
        Transform itemCopy = m_list.transform.Find("Item");
        float posY = itemCopy.localPosition.y;
        m_items.Add(itemCopy);

		// m_items[i] matches riddle i only while every earlier riddle also passed the stage check.
		for (int i = 0; i < RiddleManager.Singleton.GetRiddleTotoalCount(); ++i)
        {
            if (RiddleManager.m_datas[i].unlockStage <= CapsConfig.TotalStageCount)
            {
                if (i != 0)
                {
                    var itemGo = GameObject.Instantiate(itemCopy.gameObject);
                    itemGo.transform.parent = m_list.transform;
                    itemGo.transform.localPosition = itemCopy.localPosition;
                    itemGo.transform.localScale = Vector3.one;
                    // Rows are stacked 160 units apart below the template. For example, with a
                    // template at y=100, row 2 lands at 100-320 = -220.
                    itemGo.transform.LocalPositionY(posY - i * 160f);
                    m_items.Add(itemGo.transform);
                }

                UIButton playBtn = m_items[i].Find("PlayBtn").GetComponent<UIButton>();
                UIButton play2Btn = m_items[i].Find("Play2Btn").GetComponent<UIButton>();
                // A per-iteration copy of i, so each click handler keeps its own row index instead
                // of the shared loop variable.
                int index = i;
                UIToolkits.AddChildComponentMouseClick(playBtn.gameObject, () =>
                {
                    OnPlayClick(index);
                });
                UIToolkits.AddChildComponentMouseClick(play2Btn.gameObject, () =>
                {
                    OnPlayClick(index);
                });
            }
        }

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();


        // Scrolling is turned off while the UIFTUE window is visible.
        m_list.enabled = UIWindowManager.Singleton.IsVisible<UIFTUE>() == false ? true : false;
        for (int i = 0; i < m_items.Count; ++i)
        {
            Refresh(i);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        // Clearing here is needed because each show's Refresh calls append new timer entries.
        // Without it, timers from earlier shows would pile up.
        m_refreshTime.Clear();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Each OPENING row's timer is reset from its own level's remaining time.
        for (int i = 0; i < m_refreshTime.Count; ++i)
        {
            m_refreshTime[i].time.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime(m_refreshTime[i].level));
        }
    }

    public void Refresh(int index)
    {
        Transform item = m_items[index];
        UIButton playBtn = item.Find("PlayBtn").GetComponent<UIButton>();
        NumberDrawer numberId = item.Find("NumberId").GetComponent<NumberDrawer>();
        FractionNumber numberStar = item.Find("NumberStar").GetComponent<FractionNumber>();
        Transform riddleHost = item.Find("Riddle");

        // Rows are 0-based, while RiddleManager levels are 1-based, hence index+1 here and in the
        // calls below.
        RiddleManager.LevelState state = RiddleManager.Singleton.GetLevelState(index + 1);

        numberId.SetNumberRapid(index + 1);

        if (state != RiddleManager.LevelState.NOT_ARRIVED)
        {
            playBtn.isEnabled = true;
        }
        else
        {
            playBtn.isEnabled = false;
        }
        int star1 = 0;
        int star2 = 0;
        int star3 = 0;
        RiddleManager.Singleton.GetSubLevelStar(index + 1, out star1, out star2, out star3);

        // Three sub-levels of three stars each give the fixed total of 9. For example, 2+3+1 = 6
        // shows as a red 6/9, and only 9/9 turns green.
        int totalColorStar = star1 + star2 + star3;
        int total = 9;

        if (totalColorStar < total)
        {
            numberStar.NumeratorSurName = "RiddleProgressRedNum";
        }
        else
        {
            numberStar.NumeratorSurName = "RiddleProgressGreenNum";
        }
        numberStar.SetNumber(totalColorStar, total);

        // The old visual is removed first so the host holds exactly one chest visual for the
        // current state.
        NGUITools.DestroyChildren(riddleHost);
        // The visual template is picked by the state's integer value, as the child named "Riddle"
        // followed by that number under Riddles.
        Transform riddlePrefebs = m_riddles.Find("Riddle" + state.ToInt());
        var riddle = GameObject.Instantiate(riddlePrefebs.gameObject);

        riddle.transform.parent = riddleHost;
        riddle.transform.localPosition = Vector3.zero;
        riddle.transform.localScale = Vector3.one;
        riddle.SetActive(true);

        RefreshRiddle(riddle.transform, m_refreshTime, state, index);
    }

    void OnPlayClick(int index)
    {
        // The window closes only when the manager accepts the stage click.
        if (RiddleManager.Singleton.OnRiddleStageClick(index + 1))
        {
            LoginState.Instance.ClosePopUpWindow();
        }
    }

    /// <summary>
    /// Pairs a row's timer with its 1-based level, so OnUpdate can query that level's countdown.
    /// </summary>
    public struct RefreshTime
    {
        public TimeNumber time;
        public int level;
    }
    /// <summary>
    /// Static, with the timer list passed in, so it can fill any chest visual. Only the OPENING
    /// state adds to the list. CAN_NOT_OPEN and CAN_OPEN share the star display and differ only in
    /// the label.
    /// </summary>
    public static void RefreshRiddle(Transform riddle, List<RefreshTime> refreshTimeList, RiddleManager.LevelState state, int index)
    {
        switch (state)
        {
            case RiddleManager.LevelState.NOT_ARRIVED:
                RefreshRiddleNotArrived(riddle, index);
                break;
            case RiddleManager.LevelState.LOCKED:
                RefreshRiddleProgress(riddle, index);
                break;
            case RiddleManager.LevelState.CAN_NOT_OPEN:
                RefreshRiddleStar(riddle, index);
                RefreshRiddleCanGet(riddle, false);
                break;
            case RiddleManager.LevelState.CAN_OPEN:
                RefreshRiddleStar(riddle, index);
                RefreshRiddleCanGet(riddle, true);
                break;
            case RiddleManager.LevelState.OPENING:
                RefreshRiddleTime(riddle, refreshTimeList, index);
                break;
        }
    }

    static void RefreshRiddleNotArrived(Transform riddle, int index)
    {
        UILabel label = riddle.Find("UnlockLevelTxt").GetComponent<UILabel>();
        label.text = RiddleManager.Singleton.GetOpenStage(index + 1) + " 关解锁";
    }

    static void RefreshRiddleProgress(Transform riddle, int index)
    {
        FractionNumber number = riddle.Find("NumberProgress").GetComponent<FractionNumber>();
        // RiddleProgress is read with the 0-based index, unlike the 1-based level calls, and is
        // shown out of 3.
        number.SetNumber(LocalUser.Current.RiddleProgress[index], 3);
    }

    static void RefreshRiddleStar(Transform riddle, int index)
    {
        FractionNumber number = riddle.Find("NumberStar").GetComponent<FractionNumber>();
        int total = LocalUser.Current.TotalStar;
        int need = RiddleManager.Singleton.GetTotalStar(index + 1);

        // Compares the player's total stars with the amount this level needs. For example, 40
        // against 45 shows a red 40/45, and 45 or more turns green.
        if (total < need)
        {
            number.NumeratorSurName = "RiddleProgressRedNum";
        }
        else
        {
            number.NumeratorSurName = "RiddleProgressGreenNum";
        }


        number.SetNumber(total, need);
    }

    static void RefreshRiddleCanGet(Transform riddle, bool b)
    {
        UILabel bg = riddle.Find("UnlockTxt").GetComponent<UILabel>();
        if (b)
        {
            bg.text = "可以开启";
        }
        else
        {
            bg.text = "星星数量不足";
        }
    }

    static void RefreshRiddleTime(Transform riddle, List<RefreshTime> refreshTimeList, int index)
    {
        TimeNumber number = riddle.Find("NumberTime").GetComponent<TimeNumber>();

        // Sets the time at once so the first frame is already correct, then registers the timer
        // for the per-frame update.
        number.SetSecond(RiddleManager.Singleton.GetCountDownLeftTime(index + 1));
        refreshTimeList.Add(new RefreshTime() { level = index + 1, time = number });
    }
}
