/*
 * Static text helpers for the UI: localized and digital countdown strings, comma-separated int
 * arrays, and Chinese numerals up to 999. The three countdown overloads that take a running total
 * share one static last-second value. It is seeded on first use and lowered as the remaining time
 * drops, which lets callers detect when a new whole second has been reached.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// 警告！！！本类只有按照规则命名才会读取到对应语言字符串！！！
/// </summary>
public class StringHelper
{
    /// <summary>
    /// Shared by every caller of the countdown overloads. It stays 0 until the first call, and a
    /// total of 0 re-seeds it on each call.
    /// </summary>
    private static long m_lastSecond;

    public static string GetQQGroupStr()
    {
        return Localization.Get("UIQQGroup");
    }

    public static string GetTimeCountDownStringCn(TimeSpan span)
    {
        // Days are shown whenever at least one whole day remains. Under a minute with seconds left,
        // the literal 1Min is returned, and a zero span returns an empty string.
        if (span.Days > 0)
        {
            return span.Days + Localization.Get("TxtDays") + span.Hours + Localization.Get("TxtHours") + span.Minutes + Localization.Get("TxtMin");
        }
        else if (span.Hours > 0)
        {
            return span.Hours + Localization.Get("TxtHours") + span.Minutes + Localization.Get("TxtMin");
        }
        else if (span.Minutes > 0)
        {
            return span.Minutes + Localization.Get("TxtMin");
        }
        else if (span.Seconds > 0)
        {
            return "1Min";
        }
        else
        {
            return string.Empty;
        }
    }

    public static string GetTimeCountDownString(TimeSpan span)
    {
        if (span.Days == 0)
        {
            return span.Hours.ToString("D2") + ":" + span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2");
        }
        else
        {
            // Days are folded into hours: 1 day 2 h 3 min 4 s becomes 26:03:04.
            return (span.Hours + span.Days * 24).ToString("D2") + ":" + span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2");
        }
    }

    /// <summary>
    /// 分割字符串，转成各个值
    /// </summary>
    /// <param name="str"></param>
    /// <param name="arraySize"></param>
    /// <returns></returns>
    public static int[] TransStringToIntArray(string str, int arraySize)
    {
        int[] ret = null;
        try
        {
            // Splits on commas and pipes and drops empty pieces, so 3,|5 with size 4 gives
            // [3,5,0,0]. Slots without a value stay 0.
            string[] strarray = str.Split(new char[2] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries);
            ret = new int[arraySize];
            for (int i = 0; i < strarray.Length; ++i)
            {
                ret[i] = Convert.ToInt32(strarray[i]);
            }
            return ret;
        }
        catch (Exception)
        {
            // A null string, a piece that is not an integer, or more pieces than arraySize all end
            // here and yield an all-zero array of the requested size.
            return new int[arraySize];
        }
    }

    public static string TransArrayIntToString(int[] arrays)
    {
        // Returns 0 when no stage is available yet, when the array is null, or when it is empty.
        // Otherwise the values are joined with commas, so [1,2,3] gives 1,2,3.
        if (LocalUser.Current.StageAvailableCount > 0 && arrays != null)
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < arrays.Length; i++)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(",");
                }
                stringBuilder.Append(arrays[i]);
            }
            if (stringBuilder.Length > 0)
            {
                return stringBuilder.ToString();
            }
            return "0";
        }
        return "0";
    }

    public static string GetChineseNumber(int number)
    {
        string result = string.Empty;
        // Numbers above 999 give an empty string. Because a zero digit maps to an empty string, 0
        // gives one too.
        if (number > 999)
        {
            return result;
        }
        int hundreds = number / 100;
        int tens = number % 100 / 10;
        int mod = number % 10;
        if (number >= 100)
        {
            // Whole hundreds such as 300 stop after the hundreds marker.
            if (number % 100 == 0)
            {
                return GetChineseSingleNumber(hundreds) + "百";
            }
            // A zero tens digit inside a hundred needs the 零 joiner, so 105 gives 一百零五.
            if (tens == 0 && mod != 0)
            {
                return GetChineseSingleNumber(hundreds) + "百零" + GetChineseSingleNumber(mod);
            }
            return GetChineseSingleNumber(hundreds) + "百" + GetChineseSingleNumber(tens) + "十" + GetChineseSingleNumber(mod);
        }
        else if (number >= 10)
        {
            // Ten to nineteen omit the leading one, so 15 gives 十五. 20 gives 二十 because the zero
            // unit maps to empty.
            if (tens == 1)
            {
                return "十" + GetChineseSingleNumber(mod);
            }
            return GetChineseSingleNumber(tens) + "十" + GetChineseSingleNumber(mod);
        }
        else
        {
            return GetChineseSingleNumber(mod);
        }
    }

    private static string GetChineseSingleNumber(int number)
    {
        switch (number)
        {
            case 1:
                return "一";
            case 2:
                return "二";
            case 3:
                return "三";
            case 4:
                return "四";
            case 5:
                return "五";
            case 6:
                return "六";
            case 7:
                return "七";
            case 8:
                return "八";
            case 9:
                return "九";
            default:
                return string.Empty;
        }
    }

    public static string GetTimeCountDownString(out long leftSecond, out bool secondChange,TimeSpan timeSpan)
    {
        leftSecond = 0;
        secondChange = false;
        // Truncates to whole seconds. The three fields are whole hours, minutes within the hour
        // and the remaining seconds, so 3725 gives 01:02:05.
        long totalMili = (long)timeSpan.TotalSeconds;
        if (m_lastSecond == 0)
        {
            m_lastSecond = totalMili;
        }
        long hour = totalMili / 3600;
        long mili = totalMili / 60 % 60;
        long sec = totalMili - hour * 60 * 60 - 60 * mili;
        // A negative total, as with -65 or -60, returns zeros and leaves
        // leftSecond at 0.
        if (totalMili < 0)
        {
            leftSecond = 0;
            return "00:00:00";
        }
        leftSecond = totalMili;
        // secondChange is true only when the total has dropped at least one second below the last
        // recorded value. That value is then lowered to the new total.
        if (m_lastSecond - totalMili >= 1)
        {
            m_lastSecond = totalMili;
            secondChange = true;
        }
        return hour.ToString("D2") + ":" + mili.ToString("D2") + ":" + sec.ToString("D2");
    }

    public static string GetTimeCountDownString(DateTime start,DateTime end, out long leftSecond, out bool secondChange)
    {
        leftSecond = 0;
        secondChange = false;
        // Same formatting and shared-state rules as the TimeSpan overload, with the span taken as
        // end minus start.
        TimeSpan source = end - start;
        long totalMili = (long)source.TotalSeconds;
        if (m_lastSecond == 0)
        {
            m_lastSecond = totalMili;
        }
        long hour = totalMili / 3600;
        long mili = totalMili / 60 % 60;
        long sec = totalMili - hour * 60 * 60 - 60 * mili;
        if (totalMili < 0)
        {
            leftSecond = 0;
            return "00:00:00";
        }
        leftSecond = totalMili;
        if (m_lastSecond - totalMili >= 1)
        {
            m_lastSecond = totalMili;
            secondChange = true;
        }
        return hour.ToString("D2") + ":" + mili.ToString("D2") + ":" + sec.ToString("D2");
    }

    public static string GetTimeCountDownString(int leftTime, bool showHour = true)
    {
        long totalMili = leftTime;
        if (m_lastSecond == 0)
        {
            m_lastSecond = totalMili;
        }
        long hour = totalMili / 3600;
        long mili = totalMili / 60 % 60;
        long sec = totalMili - hour * 60 * 60 - 60 * mili;
        if (totalMili < 0)
        {
            if (showHour)
            {
                return "00:00:00";
            }
            else
            {
                return "00:00";
            }
        }
        // Keeps the shared value in step without reporting a change to the caller.
        if (m_lastSecond - totalMili >= 1)
        {
            m_lastSecond = totalMili;
        }
        // Without hours, the hour field is dropped rather than folded into minutes, so 3725 gives
        // 02:05.
        if (showHour)
        {
            return hour.ToString("D2") + ":" + mili.ToString("D2") + ":" + sec.ToString("D2");
        }
        else
        {
            return mili.ToString("D2") + ":" + sec.ToString("D2");
        }
    }
}
