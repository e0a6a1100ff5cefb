/*
 * Keeps a static stamina ("heart") pool that is saved through DB keys, refilled over time, spent
 * on entering a stage and refunded on exit. ReadHeart loads and clamps the saved count and the
 * regeneration timestamp, then calls RefreshHeart, which turns elapsed whole intervals into
 * hearts. EnterStage spends hearts through UseHeart only outside the timed unlimited mode that
 * IsFreeHeart checks, and ExitStageRecoverHeart gives them back. AddHeart and UseHeart also tally
 * amounts per GlobalVars.ResourceSource, and SubmitDataToAnalytics zeroes those tallies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 生命管理器
/// </summary>
public class HeartManager
{
    /// <summary>
    /// 当前体力数量
    /// </summary>
    public static int HeartCount = 15;
    /// <summary>
    /// Upper bound that AddHeart, ReadHeart and the free-heart starters clamp or fill HeartCount
    /// to.
    /// </summary>
    public static int MaxHeartCount = 30;
    public const string GET_HEART_TIME_KEY = "GetHeartTime1";
    public const string GET_HEART_FREE_TIME_KEY = "FreeHeartEndTime1";
    /// <summary>
    /// Moment from which regeneration intervals are counted, saved as ticks under
    /// GET_HEART_TIME_KEY.
    /// </summary>
    public static DateTime GetHeartTime;
    public static DateTime freeHeartEndTime;
    /// <summary>
    /// Set once IsFreeHeart has parsed the stored end time, so later calls skip the parse until the
    /// mode expires.
    /// </summary>
    private static bool isFreeHeartEndTimeLoaded;
    private static readonly int NewPlayerGiftId = 9;
    /// <summary>
    /// Set when EnterStage has charged hearts, which lets ExitStageRecoverHeart refund them.
    /// </summary>
    private static bool isRedueceHeartTemporary = false;
    /// <summary>
    /// Hearts gained per resource source; the consume map below counts spend events per source
    /// instead.
    /// </summary>
    private static Dictionary<string, int> m_heartsGetAnalyticsData = new Dictionary<string, int>();
    private static Dictionary<string, int> m_heartsConsumeAnalyticsData = new Dictionary<string, int>();
    /// <summary>
    /// Counts logged gain and spend events; SubmitDataToAnalytics does nothing while it is zero.
    /// </summary>
    private static int m_analyticsCounter = 0;
    /// <summary>
    /// Scratch key list, so dictionary values are changed only after enumeration of the keys ends.
    /// </summary>
    private static List<string> m_tmp = new List<string>();
    /// <summary>
    /// 生命值是否已经满了
    /// </summary>
    /// <returns></returns>
    public static bool IsFullHeart()
    {
        // Plain equality is enough because every write path clamps HeartCount to at most
        // MaxHeartCount.
        return MaxHeartCount == HeartCount;
    }

    /// <summary>
    /// 体力回复间隔（秒）
    /// </summary>
    /// <returns></returns>
    public static int GetHeartInterval()
    {
        int result = CapsConfig.Instance.GetHeartInterval;
        if (PetManager.Singleton != null)
        {
            // Pets shorten the configured interval, e.g. 1800 - 300 gives one heart per 1500
            // seconds.
            result -= PetManager.Singleton.GetReduceHeartInterval();
        }
        return result;
    }

    /// <summary>
    /// 添加体力
    /// </summary>
    /// <param name="count"></param>
    public static void AddHeart(int count)
    {
        //增加体力后，恢复到可游戏状态
        if (GlobalVars.NoMoreHeartState)
        {
            // Gaining any hearts clears the out-of-hearts state even if the amount added is zero.
            GlobalVars.NoMoreHeartState = false;
        }
             
        HeartCount += count;
        if (HeartCount > MaxHeartCount)
        {
            HeartCount = MaxHeartCount;
        }
        
        // The count is saved after clamping, so storage never holds more than MaxHeartCount.
        DB.SetInt("HeartCount", HeartCount);

        // 打体力来源日志
        if (!String.IsNullOrEmpty(GlobalVars.ResourceSource))
        { 
            m_analyticsCounter++;
            if (m_heartsGetAnalyticsData.ContainsKey(GlobalVars.ResourceSource))
            { 
                Dictionary<string, int> tmp = new Dictionary<string, int>();
                string tmpKey = string.Empty;
                tmp = m_heartsGetAnalyticsData;
                tmpKey = GlobalVars.ResourceSource;
                // Sums the added amount, so two gains of 5 from one source give 10.
                tmp[tmpKey] = tmp[tmpKey] + count;            
            }
            else
            { 
                m_heartsGetAnalyticsData.Add(GlobalVars.ResourceSource, count);                    
            }
        }
    }

    /// <summary>
    /// 获取距离上一次使用体力的时间
    /// </summary>
    /// <returns></returns>
    public static TimeSpan GetNextHeartSpan()
    {
        return GlobalVars.TimeUtcNow - HeartManager.GetHeartTime;
    }

    /// <summary>
    /// 刷新体力
    /// </summary>
    public static void RefreshHeart()
    {
        if(HeartCount < MaxHeartCount)
        {
            //增加体力
            TimeSpan ts = GetNextHeartSpan();
            int halfHour = GetHeartInterval(); 
            // Strictly greater, so exactly one interval elapsed does not yet add a heart.
            if (ts.TotalSeconds > halfHour)
            { 
                // The cast truncates the seconds first, then integer division counts whole
                // intervals: 4000 s with a 1800 s interval gives 2 hearts.
                int count = (int) ts.TotalSeconds / halfHour;
                AddHeart(count);
                // Advancing by whole intervals instead of resetting to now keeps the remainder,
                // e.g. 400 s of 4000, toward the next heart.
                GetHeartTime = GetHeartTime.AddSeconds(count * halfHour);

                //保存吃体力的时间
                DB.SetLong(GET_HEART_TIME_KEY, GetHeartTime.Ticks);
            }
        }
    }

    /// <summary>
    /// 读取体力
    /// </summary>
    public static void ReadHeart()
    {
        if(DB.HasKey("HeartCount"))
        {
            HeartCount = DB.GetInt("HeartCount");

            if (HeartCount > MaxHeartCount)
            { 
                HeartCount = MaxHeartCount;          
            }
            else if (HeartCount < 0)
            { 
                HeartCount = 0;
            }


            // A stored value of 0 means no timestamp has been saved yet.
            long time = DB.GetLong(GET_HEART_TIME_KEY, 0);
            if (time == 0)
            {
                //第一次获取吃生命的时间，保存吃体力的时间
                GetHeartTime = GlobalVars.TimeUtcNow;
                DB.SetLong(GET_HEART_TIME_KEY, GetHeartTime.Ticks);
            }
            else
            {
                GetHeartTime = new DateTime(time);          
            }
        }
        else
        {
            // Without a saved count the player starts full, with the timer starting now.
            HeartCount = MaxHeartCount;
            GetHeartTime = GlobalVars.TimeUtcNow;
        }
        // Catches up on hearts earned while the game was closed.
        RefreshHeart();
    }

    /// <summary>
    /// 使用体力
    /// </summary>
    public static void UseHeart()
    {
        if (HeartCount == MaxHeartCount)
        {
            // While full no time accrues, so the first spend restarts the regeneration clock from
            // now.
            GetHeartTime = GlobalVars.TimeUtcNow;

            //保存吃体力的时间
            DB.SetLong(GET_HEART_TIME_KEY, GetHeartTime.Ticks);
        }

        // Each use costs 5 hearts, clamped so the count never goes below zero.
        HeartCount -= 5;
        if (HeartCount <= 0)
        {
            HeartCount = 0;
        }

        DB.SetInt("HeartCount", HeartCount);

        LocalUser.Current.GameStatistics.TotalUseHeart++;

        // 打体力消费统计日志
        if (!String.IsNullOrEmpty(GlobalVars.ResourceSource))
        {
            m_analyticsCounter++;
            if (m_heartsConsumeAnalyticsData.ContainsKey(GlobalVars.ResourceSource))
            {
                Dictionary<string, int> tmp = new Dictionary<string, int>();
                string tmpKey = string.Empty;
                tmp = m_heartsConsumeAnalyticsData;
                tmpKey = GlobalVars.ResourceSource;
                // Counts consume events, not hearts: each call adds 1 regardless of the 5 spent.
                tmp[tmpKey] = tmp[tmpKey] + 1;
            }
            else
            {
                m_heartsConsumeAnalyticsData.Add(GlobalVars.ResourceSource, 1);
            }
        }
    }

    /// <summary>
    /// Zeroes every positive tally in both maps, resets the event counter and clears the current
    /// resource source.
    /// </summary>
    public static void SubmitDataToAnalytics()
    {
        if (m_analyticsCounter > 0)
        { 
            foreach(string key in m_heartsConsumeAnalyticsData.Keys)
            {
                if (m_heartsConsumeAnalyticsData[key] > 0)
                {
                    m_tmp.Add(key);
                }
            }
            foreach(string str in m_tmp)
            {
                m_heartsConsumeAnalyticsData[str] = 0;
            }
            m_tmp.Clear();

            foreach (string key in m_heartsGetAnalyticsData.Keys)
            {
                if (m_heartsGetAnalyticsData[key] > 0)
                {
                    m_tmp.Add(key);
                }
            }
            foreach (string str in m_tmp)
            {
                m_heartsGetAnalyticsData[str] = 0;
            }
            m_tmp.Clear();


            m_analyticsCounter = 0;
            GlobalVars.ResourceSource = string.Empty;
        }
    }

    public static bool CanUseHeart()
    {
        return HeartCount > 0;
    }

    public static void StartFreeHeart(int lastMinute)
    {
        if (DB.HasKey("FreeHeartEndTime"))
        { 
            // An active or stored end time is extended rather than replaced, so bonuses stack: 30
            // minutes added to a stored end time moves that end 30 minutes later.
            freeHeartEndTime = DateTime.Parse(DB.GetString("FreeHeartEndTime"));
            freeHeartEndTime = freeHeartEndTime.AddMinutes(lastMinute);
        }
        else
        {
            freeHeartEndTime = GlobalVars.TimeUtcNow.AddMinutes(lastMinute);
        }
        // Starting unlimited mode also refills the pool to the maximum.
        HeartCount = MaxHeartCount;
        DB.SetString("FreeHeartEndTime", freeHeartEndTime.ToString());
    }

    /// <summary>
    /// 开始无限体力
    /// </summary>
    public static void StartFreeHeart1(int lastHours)
    {
        if (DB.HasKey("FreeHeartEndTime"))
        {
            freeHeartEndTime = DateTime.Parse(DB.GetString("FreeHeartEndTime"));
            freeHeartEndTime = freeHeartEndTime.AddHours(lastHours);
        }
        else
        {
            freeHeartEndTime = GlobalVars.TimeUtcNow.AddHours(lastHours);
        }
        HeartCount = MaxHeartCount;
        DB.SetString("FreeHeartEndTime", freeHeartEndTime.ToString());
    }

    /// <summary>
    /// 判断无限体力是否结束
    /// </summary>
    /// <returns></returns>
    public static bool IsFreeHeart()
    {
        if (!isFreeHeartEndTimeLoaded && DB.HasKey("FreeHeartEndTime"))
        {
            freeHeartEndTime = DateTime.Parse(DB.GetString("FreeHeartEndTime"));
            isFreeHeartEndTimeLoaded = true;
        }
        if (isFreeHeartEndTimeLoaded)
        {
            // Free mode holds only strictly before the end time; once it is reached, the stored
            // key and cached value are cleared.
            int span = GlobalVars.TimeUtcNow.CompareTo(freeHeartEndTime);
            if (span < 0)
            {
                return true;
            }
            else
            {
                DB.DeleteKey("FreeHeartEndTime");
                freeHeartEndTime = DateTime.MinValue;
                isFreeHeartEndTimeLoaded = false;
            }
        } 
        return false;
    }

    public static string GetFreeHeartRestTimeStr()
    {
        TimeSpan span = freeHeartEndTime - GlobalVars.TimeUtcNow;
        // Total hours are used so spans over a day keep counting, e.g. 1 day 2 h 3 min 4 s shows
        // as 26:03:04.
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }

    /// <summary>
    /// 进入关卡
    /// </summary>
    public static void EnterStage()
    {
        // Clearing the source first keeps the stage cost out of the consume tallies in UseHeart.
        GlobalVars.ResourceSource = string.Empty;
        if (!HeartManager.IsFreeHeart())
        {
            HeartManager.isRedueceHeartTemporary = true;
            HeartManager.UseHeart();
        }
    }

    /// <summary>
    /// 退出关卡，如果扣过体力则恢复体力
    /// </summary>
    public static void ExitStageRecoverHeart()
    {
        if (HeartManager.isRedueceHeartTemporary)
        {
            // Refunds the 5 hearts that UseHeart charged, still capped at MaxHeartCount.
            HeartManager.AddHeart(5);
        }
    }
}
