/*
 * Extension helpers for conversions, JSON key checks, string casing, date formatting and integer
 * sums used across the game. Some conversions use the invariant culture, while ToInt64, ToDate and
 * WeekOfYear follow the current culture.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// 类型扩展
/// </summary>
public static class TypeExtend
{
    /// <summary>
    /// 安全convert类型
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static int ToInt(this object value)
    {
        // A null value throws NullReferenceException here.
        Type type = value.GetType();
        bool isValueType = type.IsValueType;
        if (isValueType)
        {
            // Value types and enums convert directly, so DayOfWeek.Friday gives 5. A double is
            // rounded to even, so 2.5 gives 2 and 2.7 gives 3.
            return Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        // Reference types are parsed from their text, so "42" gives 42 and non-numeric text throws
        // FormatException.
        return Convert.ToInt32(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
    }

    public static long ToInt64(this string value)
    {
        return Convert.ToInt64(value);
    }

    public static DateTime ToMongoDate(this DateTime value)
    {
        // Milliseconds are dropped and the kind is relabelled as Utc without any time-zone shift.
        return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, DateTimeKind.Utc);
    }

    public static bool Has(this JObject value, string key)
    {
        // JObject's indexer returns null for an absent key, so a missing key gives false.
        return value[key] != null;
    }

    /// <summary>
    /// 首字母转换成大写
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string ToFirstUper(this string value)
    {
        // An empty string throws, because Substring(0, 1) needs at least one character.
        return (value.Substring(0, 1).ToUpperInvariant() + value.Substring(1, value.Length - 1));
    }

    public static DateTime ToDate(this string value)
    {
        return Convert.ToDateTime(value);
    }

    public static float ToSingle(this string value)
    {
        return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string ToChallengeDay(this DateTime value)
    {
        // Month and day are zero-padded, and each part is joined by underscores.
        return value.ToString("yyyy_MM_dd");
    }

    public static bool IsNullOrWhiteSpace(this string value)
    {
        if (value == null) return true;
        if (value == string.Empty) return true;
        // Only spaces are removed, so a string holding only a tab or a newline returns false.
        if (value.Replace(" ", string.Empty).Length == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 返回该时间为今年第几周
    /// </summary>
    public static int WeekOfYear(this DateTime date)
    {
        System.Globalization.CultureInfo myCI
            = System.Globalization.CultureInfo.CurrentCulture;
        // With FirstDay, week 1 is the week containing January 1, and weeks start on Sunday.
        return myCI.Calendar.GetWeekOfYear(date,
                System.Globalization.CalendarWeekRule.FirstDay,
                DayOfWeek.Sunday);
    }

    /// <summary>
    /// 数组中的数字求和
    /// </summary>
    /// <param name="array"></param>
    /// <returns></returns>
    public static int Sum(this int[] array)
    {
        int sum = 0;
        for (int i = 0; i < array.Length; i++)
        {
            // Sums wrap on overflow, since C# arithmetic is unchecked by default; an empty array
            // gives 0.
            sum += array[i];
        }
        return sum;
    }

    /// <summary>
    /// 列表int类型求和
    /// </summary>
    /// <param name="list"></param>
    /// <returns></returns>
    public static int Sum(this List<int> list)
    {
        int sum = 0;
        for (int i = 0; i < list.Count; i++)
        {
            // Same as the array version: an empty list gives 0.
            sum += list[i];
        }
        return sum;
    }
}
