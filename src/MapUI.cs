/*
 * Drives map-screen UI: a three-phase timed sequence for clearing a stage blocker, and checks that
 * decide which pop-ups to show or queue in MapPopManager. SetBlockerHidePointStart starts the
 * sequence, and each poll of UpdateBlocker advances it through hide point, flash in and flash out,
 * after which MapController starts the move to the new stage. CheckPopUpWindow hands the first
 * queued window to LoginState when the move flow is at judgement and nothing else is popped. The
 * protected constructor sets the static Instance, and Create returns a CookyMapUI.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Linq;


//_GameMap的UI接口
public class MapUI
{
    /// <summary>
    /// Holds the most recently constructed MapUI, assigned in the constructor.
    /// </summary>
    public static MapUI Instance;
#region Map UI display and animation
    public static readonly float HidePointTime = 1.0f;			// 隐藏关卡时间
    public static readonly float FlashInTime = 0.3f;				// 漂亮闪光显示时间
    public static readonly float FlashOutTime = 1.2f;				// 進入下一关时间

    /// <summary>
    /// Phase start times in seconds from Timer.GetSysTimeSinceStartUp; zero marks a phase as
    /// inactive.
    /// </summary>
    float m_passBlocker_FlashInStartTime = 0;	// Flash in star time
    float m_passBlocker_HidePointStartTime = 0;	// Mask token after collect time
    float m_passBlocker_FlashOutStartTime = 0;	// 漂亮框出现-隐藏 闪光显示的时间

    /// <summary>
    /// Returns true while any phase runs. When a phase's duration elapses, it zeroes its own
    /// timestamp and sets the next one. Example: hide point started at 10.0 s; at 11.1 s, latency
    /// 1.1 &gt; 1.0, so UIFlash is shown and flash-in begins.
    /// </summary>
    public bool UpdateBlocker()
    {
        if (m_passBlocker_HidePointStartTime > 0)
        {
            float latency = Timer.GetSysTimeSinceStartUp() - m_passBlocker_HidePointStartTime;
            // The back button stays locked for the whole phase, is unlocked on the poll that hands
            // over, and is locked again by the next phase's first poll.
            GlobalVars.LockBackButton = true;
            if (latency > HidePointTime)
            {
                m_passBlocker_HidePointStartTime = 0;   // Stop this update.

                // Start flash in.
                m_passBlocker_FlashInStartTime = Timer.GetSysTimeSinceStartUp();
                UIWindow window = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFlash", UIWindowManager.Anchor.Center, false, true);
                window.ShowWindow();
                GlobalVars.LockBackButton = false;
            }
            return true;
        }
        else if (m_passBlocker_FlashInStartTime > 0)
        {
            float latency = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashInStartTime;
            GlobalVars.LockBackButton = true;
            if (latency > FlashInTime)
            {
                // The blocker is refreshed at the end of flash-in, before the flash window is
                // hidden.
                MapController.Instance.RefreshBlocker();
                m_passBlocker_FlashInStartTime = 0;		// Stop this update.

                // Start flash out.
                m_passBlocker_FlashOutStartTime = Timer.GetSysTimeSinceStartUp();
                UIWindow window = UIWindowManager.Singleton.CreateWindow("UIFlash", UIWindowManager.Anchor.Center, false, true);
                window.HideWindow(true);
                GlobalVars.LockBackButton = false;
            }
            return true;
        }
        else if (m_passBlocker_FlashOutStartTime > 0)
        {
            float latency = Timer.GetSysTimeSinceStartUp() - m_passBlocker_FlashOutStartTime;
            GlobalVars.LockBackButton = true;
            if (latency > FlashOutTime)
            {
                m_passBlocker_FlashOutStartTime = 0;  // Stop this update.
                // The final phase ends by starting the move to the new stage.
                MapController.Instance.SetNewStageMoveStart();
                GlobalVars.LockBackButton = false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Entry point of the blocker sequence; UpdateBlocker returns false until this sets a non-zero
    /// time.
    /// </summary>
    public void SetBlockerHidePointStart()
    {
        m_passBlocker_HidePointStartTime = Timer.GetSysTimeSinceStartUp();
    }

#endregion
    protected float LastCheckPopTime = 0;

    protected MapUI()
    {
        Instance = this;
    }

    /// <summary>
    /// Constructing the CookyMapUI sets Instance.
    /// </summary>
    public static MapUI Create()
    {
            return new CookyMapUI();
    }
    public virtual void CheckPopUpWindow(MapController.MoveFlow moveToType)
    {
        // Runs only on the map flow outside festival mode. A window is dequeued only for the
        // Judgement move flow, with no window currently popped, and with either no FtueManager or
        // one reporting no active first-time-user flow.
        if (GlobalVars.CurAppFlow == TAppFlow.Map && !FestivalManager.Instance.isFestivalMode)
        {
            if (FtueManager.Instance != null && !FtueManager.Instance.HasFtue() && MapPopManager.HasMapPopWindow() && moveToType == MapController.MoveFlow.Judgement && LoginState.Instance.GetPopUpWindow() == null)
                LoginState.Instance.PopUpWindow(MapPopManager.GetMapPopWindow());
            else if ((FtueManager.Instance == null) && MapPopManager.HasMapPopWindow() && moveToType == MapController.MoveFlow.Judgement && LoginState.Instance.GetPopUpWindow() == null)
            {
                LoginState.Instance.PopUpWindow(MapPopManager.GetMapPopWindow());
            }
        }
    }

    private bool m_isPopedDailyReward = false;
    private bool m_hasCheckedPopNotification = false;
    public void ShowMapStory()
    {
            // Nothing runs while UIFTUENew is visible.
            if (!UIWindowManager.Singleton.IsVisible<UIFTUENew>())
            {
            if (LocalUser.Current.StageAvailableCount == 2)
                {
                    GlobalVars.InvokeStarterStep(StarterStep.SawMap);
                }
                // The area-tip flag is cleared and persisted before the story window shows, so the
                // tip plays once.
                if (GlobalVars.NeedPlayArearTip == 1)
                {
                    GlobalVars.NeedPlayArearTip = 0;
                    DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
                    LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStory>());
                    UIWindowManager.Singleton.GetUIWindow<UIStory>().ShowAreaText(MapController.Instance.BirdFly);
                }            
            }
    }

    /// <summary>
    /// Returns false without showing anything when OpenGoldRate is 0 and NeedPopRate is not 1, or
    /// when the player already commented. Otherwise it shows a confirm box and returns true.
    /// </summary>
    public bool PopRate()
    {
        if(ServerFlag.Instance.GetIntFlag("OpenGoldRate")==0 && DB.GetInt("NeedPopRate")!=1)
        {
            return false;
        }
        if (GlobalVars.HasComment == 1)
        {
            return false;
        }
        if (GameEnviroment.Instance.EnableGA)
        {
            AnalyticsEvent.Custom("Social:Rate Start", null);
        }
        string tip = "可以在应用商店里给我们五星好评吗？我们会赠送100金币表达谢意。";
        // With OpenGoldRate 0, the message without the coin offer is used.
        if(ServerFlag.Instance.GetIntFlag("OpenGoldRate")==0)
        {
            tip ="可以在应用商店里给我们好评吗？";
        }
        // The first delegate handles declining: it marks the player as commented, deletes
        // NeedPopRate and closes the pop-up, so the prompt is not offered again.
        UIMessageBox.ShowConfirm(tip, false, delegate ()
        {
            //not rate now
            GlobalVars.HasComment = 1;
            DB.SetInt("HasComment", GlobalVars.HasComment);
            DB.DeleteKey("NeedPopRate");
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
        },
              delegate ()
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                AnalyticsEvent.Custom("Social:RateUS", null);
            }
            //jump to rate our app
            GlobalVars.Ads.SetResumeAdOff(true);
            Application.OpenURL(GameEnviroment.Instance.RateUrl);
            if(ServerFlag.Instance.GetIntFlag("OpenGoldRate")==1)
            {
                // Coins are added only while HasComment is still 0. Both buttons then set
                // HasComment to 1 and persist it.
                if (GlobalVars.HasComment == 0)
                {
                    GlobalVars.ResourceSource = "Comment";
                    PaymentManager.GetInstance().AddCoins(100, true);
                }
                UIMessageBox.Show("感谢你的评论，免费赠送您100金币！", false, null, "通知");
            }
            GlobalVars.HasComment = 1;
            DB.SetInt("HasComment", GlobalVars.HasComment);
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            DB.DeleteKey("NeedPopRate");
            if(ServerFlag.Instance.GetIntFlag("OpenGoldRate") == 1)
            {
                TDGAVirtualCurrency.OnReward(100, "RateUs");
            }
        }, "算了", "当然", "通知");
        return true;
    }
    public bool CheckRatePop(int newStageNumber)
    {
        // True only for players who have not commented, at stages 23, 42, 82 and 122.
        if (GlobalVars.HasComment ==0)
        {
            if(newStageNumber== 23
                || newStageNumber== 42
                || newStageNumber== 82
                || newStageNumber== 122
                )
            {
                return true;
            }
        }
        return false;
    }
    
    public virtual bool CheckMapRewardPop(LevelRewards rewardData)
    {
        // Queues the unlock window in default slot 5, or the next free one, when rewards exist.
        if (rewardData != null && rewardData.rewards != null)
        {
            UIUnlockItem ui = UIWindowManager.Singleton.CreateWindow<UIUnlockItem>();
            ui.SetRewards(rewardData.rewards);
            MapPopManager.SetPopWindowInMap(ui);
            return true;
        }
        return false;
    }
    //挑战入口
    public virtual bool CheckChallengeNoticePop()
    {
        // Fires only at exactly the configured opening stage, online and with challenges enabled.
        // It records HasOpenChallenge both in memory and in DB.
        if (LocalUser.Current.StageAvailableCount == CapsConfig.Instance.OpenChallengeStageNum && !GameEnviroment.Instance.OffLineMode && GameEnviroment.Instance.UseChallenge)
        {
            UIChallengeNotice ui = UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>();
            ui.BackWindow = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
            MapPopManager.SetPopWindowInMap(ui);
            ChallengeManager.HasOpenChallenge = 1;
            DB.SetInt("HasOpenChallenge", 1);
            return true;
        }
      
        return false;
    }
    //谜题入口
    public bool CheckRiddleStagePop()
    {
        // Pops when any riddle's unlock stage equals the finished stage count.
        if(RiddleManager.m_datas.Count(p=>p.unlockStage==LocalUser.Current.FinishedStageCount)>0)
        {
            MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIUnlockRiddle>());
            return true;
        }
        return false;
    }
}
