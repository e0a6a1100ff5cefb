/*
 * Keeps per-item time limits in persistent storage as two keys per item, a start-time string and a
 * length in minutes, each named by a key prefix plus the item's string form. IsItemLimitActive
 * reads both keys, reports whether fewer minutes than the stored length have passed, and deletes
 * both once the limit has run out. SetItemTimeLimit calls it first, so the minutes still left on
 * an active limit are added to the new one before both keys are rewritten from the current time.
 */
using System;
using UnityEngine;

public class ItemTimeLimitManager : BaseManager
{
    public const string Key_Limit_Start_Time = "Key_Limit_Start_Time";
    public const string Key_Item_Limit_Time = "Key_Item_Limit_Time";

    public static ItemTimeLimitManager Instance { get; private set; }
    /// <summary>
    /// Only one instance may exist: a second construction while Instance is set throws.
    /// </summary>
    public ItemTimeLimitManager()
    {
        if (Instance == null)
        {
            Instance = this;
            Init();
        }
        else
        {
            throw new Exception();
        }
    }

    /// <summary>
    /// Instance must be cleared first, or the new construction would throw.
    /// </summary>
    public override void Reload()
    {
        Instance = null;
        new ItemTimeLimitManager();
    }


    private void Init()
    {

    }

    public bool IsItemLimitActive(PurchasedItem item)
    {

        // With no start key the item has no limit, so the stored default values below are never
        // used for it.
        if (!DB.HasKey(Key_Limit_Start_Time + item) )
        {
            return false;
        }

        int limit_item = DB.GetInt(Key_Item_Limit_Time + item, 0);
        DateTime limit_start_time = Convert.ToDateTime(DB.GetString(Key_Limit_Start_Time + item, Convert.ToString(DateTime.MinValue)));
        // Example: a 30-minute limit started 10 minutes ago gives 10 < 30, so it is still active.
        if ((GlobalVars.TimeUtcNow - limit_start_time).TotalMinutes < limit_item)
        {
            return true;
        }
        else
        {
            // An expired limit is removed here, so a later HasKey check returns false straight
            // away.
            DB.DeleteKey(Key_Item_Limit_Time + item);
            DB.DeleteKey(Key_Limit_Start_Time + item);
        }

        return false;
    }

    public void SetItemTimeLimit(PurchasedItem item, int Limit)
    {

        if (IsItemLimitActive(item))
        {
            int limit_item = DB.GetInt(Key_Item_Limit_Time + item, 0);
            DateTime limit_start_time = Convert.ToDateTime(DB.GetString(Key_Limit_Start_Time + item, Convert.ToString(DateTime.MinValue)));
            // Example: a new Limit of 20 on an active 30-minute limit started 10 minutes ago
            // becomes 20 + 30 - 10 = 40; the cast drops partial minutes.
            Limit += limit_item - (int)(GlobalVars.TimeUtcNow - limit_start_time).TotalMinutes;
        }

        DB.SetString(Key_Limit_Start_Time + item, Convert.ToString(GlobalVars.TimeUtcNow));
        DB.SetInt(Key_Item_Limit_Time + item, Limit);
    }

}
