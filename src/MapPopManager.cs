/*
 * Queues map pop-up windows into a ten-slot list indexed by priority and hands them back lowest
 * slot first. Each Pop method checks its own conditions, such as purchases, stage progress, the
 * first-time-user flow and cooldowns measured with Time.realtimeSinceStartup. When the conditions
 * pass, it calls SetPopWindowInMap with a preferred slot, and a taken slot pushes the window to
 * the next free one. Callers test for a pending window with HasMapPopWindow, then remove and show
 * the first one with GetMapPopWindow, while ClearMapPopWindow empties every slot. The list and the
 * cooldown timestamps are static, so all callers share them for the whole session.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// 地圖的彈窗管理：按順位存放需要彈出的彈窗，再依照順序逐個取出彈出。
/// 新版本彈窗只在安裝版本低於伺服器版本時出現，非強制更新時一天最多彈一次。
/// </summary>
public class MapPopManager
{
    /// <summary>
    /// Priority slots for pending windows. The list starts empty and is padded to ten null entries
    /// on the first SetPopWindowInMap; after that, this class only nulls slots and never removes
    /// them, so Count stays at ten.
    /// </summary>
    public static List<UIWindow> InMapNeedPopWindowList = new List<UIWindow>();
    /// <summary>
    /// Realtime seconds of the last activity pop. Zero means none yet this session, which lets the
    /// first check through without a cooldown.
    /// </summary>
    private static float m_lastPopActivity = 0;
    private static float m_lastPopDailyTime = 0;
    /// <summary>
    /// Realtime of the last gift pack pop, used for the cooldown in PopGiftBag.
    /// </summary>
    private static float m_lastPopGiftPackTime = 0;
    /// <summary>
    /// Realtime after which PopStartChallengeFromNormalGame may queue the challenge notice again.
    /// It stores a deadline, not a start time.
    /// </summary>
    private static float m_challengePopSpace = 0;

    #region 按啟動順序來
    /// <summary>
    /// 旧版本强制更新彈窗
    /// </summary>
    public static void PopNewVersion()
    {
        // Skips entirely while a message box is on screen, so no version prompt is queued over it.
        if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
        {
            return;
        }
        // Any exception, for example a stored NewVersion string that Convert.ToInt32 cannot parse,
        // is logged and the prompt is skipped.
        try
        {
            int serverReviseNumber = 0;
            int localReviseNumber = 0;
            bool forceUpdate = DB.GetInt("ForceUpdate") > 0;
            // Without a stored server version nothing is compared and no prompt is queued.
            if (DB.HasKey("NewVersion"))
            {
                localReviseNumber = GameEnviroment.Instance.clientVersionNumber;
                serverReviseNumber = Convert.ToInt32(DB.GetString("NewVersion"));
                // -1 never equals a DayOfYear, which runs from 1 to 366, so a missing record
                // counts as not shown today.
                int lastShowDay = -1;
                if (DB.HasKey("LastShowNewVersionDay"))
                {
                    lastShowDay = DB.GetInt("LastShowNewVersionDay");
                }
                bool needPop = true;
                if (localReviseNumber >= serverReviseNumber)
                {
                    needPop = false;
                }
                else
                {
                    GlobalVars.HasNewVersion = true;
                    // Forced updates always pop. Otherwise the device must be online and the
                    // prompt must not have been shown on today's day of year. Example: local 120,
                    // server 125, not forced, online, lastShowDay 40 and today 41 gives needPop
                    // true.
                    needPop = (forceUpdate || (Application.internetReachability != NetworkReachability.NotReachable && lastShowDay != DateTime.Today.DayOfYear));
                }
                if (needPop)
                {
                    var newVer = UIWindowManager.Singleton.GetUIWindow<UINewVersion>();
                    newVer.SetNewVersion(serverReviseNumber, localReviseNumber);
                    // Slot 0 puts the version prompt ahead of every other map pop.
                    SetPopWindowInMap(newVer, 0);
                }
            }
        }catch(Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }
    /// <summary>
    /// 活动彈窗
    /// </summary>
    public static bool PopActivite()
    {
        // Cooldown in realtime seconds, 720 or 12 minutes, cut to 1 in dev mode on mobile.
        int interval = 720;

        if (GameEnviroment.Instance.OpenDevModeOnMobile) interval = 1;
        if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
            return false;
        if (m_lastPopActivity > 0 && Time.realtimeSinceStartup - m_lastPopActivity < interval)
        {
            return false;
        }

        // The timestamp is set before LoginPush runs, so the cooldown starts even when LoginPush
        // returns false.
        m_lastPopActivity = Time.realtimeSinceStartup;
        return FestivalManager.Instance.LoginPush();
    }
    public static void PopNewNotice()
    {
        if (CloudStore.Instance != null)
        {
            // Queues the notice window in slot 2 when at least one local notice is unread.
            if(CloudStore.Instance.LocalNotice.Count(p=>!p.IsRead)>0)
            {
                UIServerNotice sn = UIWindowManager.Singleton.CreateWindow<UIServerNotice>();
                SetPopWindowInMap(sn, 2);
            }
        }
    }
    /// <summary>
    /// 每日獎勵彈窗
    /// </summary>
    public static bool PopDailyReward()
    {
        // Players with any purchase, and players below the configured stage count, never get the
        // daily reward pop.
        if (PaymentManager.PurchaseCount > 0)
        {
            return false;
        }
        if(LocalUser.Current.StageAvailableCount < CapsConfig.Instance.OpenDailyRewardsStageNum)
        {
            return false;
        }
        int RewardDays = 0;
        bool hasRewards = LocalUser.Current.CanGetDailyReward(out RewardDays);
        if (hasRewards)
        {
            SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIDailyRewards>(), 3);
        }
        return hasRewards;     
    }

    /// <summary>
    /// 彈出通知提示
    /// </summary>
    public static void PopNoticaions()
    {
        NotificationManager.Singleton.PopNotification();
    }

    /// <summary>
    /// withSpace false bypasses the time cooldown but none of the other checks.
    /// </summary>
    public static void PopGiftBag(GiftBagManager.PopPos popPos, bool withSpace = true)
    {
        int interval = 300;
        if (GameEnviroment.Instance.OpenDevModeOnMobile)
            interval = 1;
        //根據server情況來判定彈 礼包pos
        if (GiftBagManager.Instance.Active && UIGift.popPos == GiftBagManager.PopPos.None)
        {
            // Example: last pop at 1000 s, now 1200 s, interval 300 gives 200 < 300, so nothing
            // happens. The first call passes because the timestamp is still 0.
            if (withSpace && m_lastPopGiftPackTime > 0 && Time.realtimeSinceStartup - m_lastPopGiftPackTime < interval)
            {
                return;
            }
            if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
                return;
            if (FtueManager.Instance != null && FtueManager.Instance.HasFtue()) return;

            m_lastPopGiftPackTime = Time.realtimeSinceStartup;

            // The callback records the position and queues UIGift in slot 5. A non-None popPos
            // then blocks further gift pops until ClearMapPopWindow resets it.
            GiftBagManager.Instance.PopGift(popPos, () => 
            {
                UIGift.popPos = popPos;
                SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIGift>(), 5);
            }, false);
        }
    }
    /// <summary>
    /// 挑战 入口，活动关，跟彈窗
    /// </summary>
    public static void PopStartChallenge()
    {
        // Stage 30 is the threshold here. A claimable past-challenge reward is queued in place of
        // the notice.
        if (GameEnviroment.Instance.UseChallenge && LocalUser.Current.StageAvailableCount >= 30)
        {
            if (ChallengeManager.HasChallengeBeforeNow() && ChallengeManager.CanGetChallengeReward())
            {
                SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>(), 5);
            }
            else
            {
                SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>(), 5);
            }
        }
    }
    //普通關卡地圖，ins彈窗
    public static bool PopStartChallengeFromNormalGame()
    {
        // Challenge notice cooldown, 480 realtime seconds or 1 in dev mode.
        int interval = 480;
        if (GameEnviroment.Instance.OpenDevModeOnMobile)
            interval = 1;
        if(!GameEnviroment.Instance.UseChallenge)
        {
            return false;
        }
        if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
            return false;
        if (LocalUser.Current.StageAvailableCount < 30)
            return false;
        // Players beyond the total stage count are excluded, as are those below stage 30.
        if (LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
            return false;

        // Queues only when no challenge was played today and the previous deadline has passed. For
        // example, queuing at 100 s sets the next earliest pop to 580 s.
        if (!ChallengeManager.HasChallengeToday() && Time.realtimeSinceStartup>m_challengePopSpace)
        {
            m_challengePopSpace = Time.realtimeSinceStartup + interval;
            SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>(), 5);
            return true;
        }
        return false;
    }
    public static void PopLuckyDraw()
    {
        //付款用户不彈出
        if (PaymentManager.PurchaseCount>0)
        {
            return;
        }
        if(LocalUser.Current.FinishedStageCount < CustomConfig.OpenLuckyDrawStage)
        {
            return;
        }
        if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
        {
            return;
        }
        UIActivityDraw.freeSpin = GameEnviroment.Instance.GetAdsId(PlacementID.freeSpin);
        UIActivityDraw.spinReward = GameEnviroment.Instance.GetAdsId(PlacementID.spinReward);
        UIActivityDraw.enterSpin = GameEnviroment.Instance.GetAdsId(PlacementID.spin);
        //每日第一次上線，如果沒有免費抽奖次數，加一次，也记录免費抽奖次數。
        if(BaseApplication.TodayLoginCount==0 )
        {
            // On the day's first login, a draw chance is granted if gold draws plus the stored
            // free-draw count are under 3 and the player holds none. Example: 1 gold draw and 1
            // free gives 2 < 3, so one chance is added and LuckyDrawItemFreeCount goes up by one.
            int loginCount = DB.GetInt("LukyDrawFreeTimes");
            if(LocalUser.Current.LukyDrawWithGoldCount + loginCount<3)
            {
                if(GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance) == 0)
                {
                    int itemCount = DB.GetInt("LuckyDrawItemFreeCount");
                    DB.SetInt("LuckyDrawItemFreeCount", itemCount + 1);
                    GlobalVars.ResourceSource = "Spin";
                    GameUserItemManager.Instance.AddItem(PurchasedItem.ItemDrawChance, 1, 0);
                }
            }
        }
        // Queued in slot 3 if a free-spin video can be watched or a draw chance is held, including
        // one just granted. If daily rewards already hold slot 3, the wheel moves to 4.
        if (UIActivityDraw.CanWatchVideo(UIActivityDraw.freeSpin) || GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance) > 0)
        {
            SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIActivityDraw>(), 3);      
        }            
    }
    #endregion
#region 新增彈窗按 SetPopWindowInMap 規定執行順位存取
    /// <summary>
    /// Places the window at order or the next higher free slot. Returns false for a negative order,
    /// for a window already queued anywhere, or when every slot up to 9 is taken. Example: with
    /// slots 3 and 4 filled, order 3 recurses to 4, then 5, and stores the window there.
    /// </summary>
    public static bool SetPopWindowInMap(UIWindow window, int order = 5)
    {
        if (order < 0)
        {
            return false;
        }
        if(InMapNeedPopWindowList.Count==0)
        {
            // Lazily sizes the list to ten null slots so indices 0 to 9 can be assigned directly.
            for (int i = 0; i < 10; ++i)
            {
                InMapNeedPopWindowList.Add(null);
            }
        }

        // The duplicate check covers every slot, so re-queuing the same window at another order is
        // rejected.
        if (InMapNeedPopWindowList.Contains(window) ) return false;

        if (InMapNeedPopWindowList[order] == null)
        {
            InMapNeedPopWindowList[order] = window;
            return true;
        }
        else
        {
            if (order >= 9)
            {
                Debug.LogError("Too more pop ui in map please check again!");
                return false;
            }
            return SetPopWindowInMap(window, order += 1);
        }
    }
    public static void ClearMapPopWindow()
    {
        for(int i=0;i<InMapNeedPopWindowList.Count;++i)
        {
            // Clearing a queued UIGift also resets UIGift.popPos to None so PopGiftBag can pop a
            // gift again.
            if (InMapNeedPopWindowList[i] is UIGift)
                UIGift.popPos = GiftBagManager.PopPos.None;
            InMapNeedPopWindowList[i] = null;
        }
    }

    public static UIWindow GetMapPopWindow()
    {
        UIWindow window = null;
        // Scans from slot 0, nulls the first filled slot and returns its window. Returns null when
        // nothing is queued.
        for(int i=0;i<InMapNeedPopWindowList.Count;++ i)
        {
            if (InMapNeedPopWindowList[i] != null)
            {
                window = InMapNeedPopWindowList[i];
                InMapNeedPopWindowList[i] = null;
                break;
            }
        }
        return window;
    }
    public static bool HasMapPopWindow()
    {
        for (int i = 0; i < InMapNeedPopWindowList.Count; ++i)
        {
            if (InMapNeedPopWindowList[i] != null)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Counts filled slots; the count is 0 before the list has been sized.
    /// </summary>
    public static int GetPopWindowCount()
    {
        int Count = 0;
        for (int i = 0; i < InMapNeedPopWindowList.Count; ++i)
        {
            if (InMapNeedPopWindowList[i] != null)
            {
                Count ++;
            }
        }
        return Count;
    }
    #endregion
}
