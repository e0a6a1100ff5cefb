/*
 * Tracks named countdowns against one of three clocks: local time, UTC, or local time shifted by a
 * stored server offset. Each name is stored internally as "name_Type", so one name can exist once
 * per clock. End times are persisted to DB as comma-separated "key|ticks" pairs. Load must run
 * first, because until then every public query returns a default and StartCountDown refuses.
 * Update recomputes each remaining span from its end time, so spans go negative once a countdown
 * expires.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

public class CountDownManager
{
    #region Fields

    public const string COUNT_DOWN_KKEY = "CountDownString";
    /// <summary>
    /// The constructor fills this static, and constructing a second manager throws.
    /// </summary>
    public static CountDownManager Instance;

    /// <summary>
    /// Seconds added to local time to get server time, read from DB on every Load.
    /// </summary>
    private int m_ServerToLocalInterval;
    private bool needInit = true;
    private Dictionary<string, TimeSpan> m_countDownMap = new Dictionary<string, TimeSpan>();
    private Dictionary<string, DateTime> m_countDownEndTimeMap = new Dictionary<string, DateTime>();
    private Dictionary<string, CountDownType> m_countDownTypeMap = new Dictionary<string, CountDownType>();
    /// <summary>
    /// Update walks this list by index instead of the dictionary. It is rebuilt after each
    /// StartCountDown and Load so new keys are picked up.
    /// </summary>
    private List<string> keys = new List<string>();
    #endregion

    #region ConstructFunc

    public CountDownManager()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            throw new System.Exception("重复的单例!");
        }
    }
    #endregion

    #region PublicFunc

    public bool StartCountDown(string key, int intervalSecond, CountDownType type = CountDownType.Local)
    {
        // The underscore is reserved because Load splits stored keys on "_" and parses the second
        // piece as the clock type.
        if (key.Contains("_"))
        {
            throw new Exception("key can not use '_' !");
        }
        if (needInit)
        {
            return false;
        }
        // For example, "Energy" with Server becomes "Energy_Server". Removing any earlier entries
        // first lets a running countdown be restarted without Add throwing on a duplicate key.
        key = key + "_" + type.ToString();
        this.m_countDownEndTimeMap.Remove(key);
        this.m_countDownMap.Remove(key);
        this.m_countDownTypeMap.Remove(key);
        DateTime dateTime = DateTime.MinValue;
        switch (type)
        {
            case CountDownType.Local:
                dateTime = GlobalVars.TimeNow;
                break;
            case CountDownType.LocalUTC:
                dateTime = GlobalVars.TimeUtcNow;
                break;
            case CountDownType.Server:
                //LocalTime + Intver = ServerTime
                dateTime = GlobalVars.TimeNow.AddSeconds(this.m_ServerToLocalInterval);
                break;
            default:
                break;
        }

        this.m_countDownEndTimeMap.Add(key, dateTime.AddSeconds(intervalSecond));
        // The initial remaining span equals intervalSecond exactly, before any Update runs.
        this.m_countDownMap.Add(key, this.m_countDownEndTimeMap[key] - dateTime);
        this.m_countDownTypeMap.Add(key, type);
        this.keys = this.m_countDownMap.Keys.ToList();
        // Every start immediately rewrites all stored end times, not just this one.
        this.Save();

        return true;
    }

    public bool CountDown(string key, CountDownType type = CountDownType.Local)
    {
        if (needInit)
        {
            return false;
        }
        key = key + "_" + type.ToString();
        // Returns true only while the end time is still ahead of the current clock. It is false
        // when not loaded, for an unknown key, or once expired, and it does not depend on Update
        // having run.
        if (this.m_countDownMap.ContainsKey(key) && this.m_countDownEndTimeMap.ContainsKey(key))
        {
            if (this.m_countDownEndTimeMap.ContainsKey(key))
            {
                DateTime dateTime = DateTime.MinValue;
                switch (type)
                {
                    case CountDownType.Local:
                        dateTime = GlobalVars.TimeNow;
                        break;
                    case CountDownType.LocalUTC:
                        dateTime = GlobalVars.TimeUtcNow;
                        break;
                    case CountDownType.Server:
                        //LocalTime + Intver = ServerTime
                        dateTime = GlobalVars.TimeNow.AddSeconds(this.m_ServerToLocalInterval);
                        break;
                    default:
                        break;
                }
                if ((this.m_countDownEndTimeMap[key] - dateTime).TotalSeconds > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        return false;
    }

    public string GetCountDownStr(string key, CountDownType type = CountDownType.Local)
    {
        if (needInit)
        {
            return "00:00:00";
        }
        key = key + "_" + type;
        if (!this.m_countDownMap.ContainsKey(key))
        {
            return "00:00:00";
        }
        // TimeSpan.Hours only covers 0 to 23, so whole days are folded into the hour field: 1 day,
        // 2 h, 3 m, 4 s formats as "26:03:04".
        if (this.m_countDownMap[key].Days > 0)
        {
            return string.Format("{0:00}:{1:00}:{2:00}", m_countDownMap[key].Days * 24 + m_countDownMap[key].Hours, m_countDownMap[key].Minutes, m_countDownMap[key].Seconds);
        }
        else
        {
            return string.Format("{0:00}:{1:00}:{2:00}", m_countDownMap[key].Hours, m_countDownMap[key].Minutes, m_countDownMap[key].Seconds);
        }
    }

    public TimeSpan GetCountDownValue(string key, CountDownType type = CountDownType.Local)
    {
        if (needInit)
        {
            // MinValue marks "not loaded or unknown key"; an expired countdown instead returns its
            // own negative span.
            return TimeSpan.MinValue;
        }
        key = key + "_" + type;
        if (this.m_countDownMap.ContainsKey(key))
        {
            return (this.m_countDownMap[key]);
        }
        return TimeSpan.MinValue;
    }

    private void Save()
    {
        StringBuilder builder = new StringBuilder();
        foreach (var d in m_countDownEndTimeMap)
        {
            if (builder.Length > 0)
            {
                builder.Append(",");
            }
            // Ticks keep the full DateTime precision, and Load rebuilds the end time from them.
            builder.Append(d.Key + "|" + d.Value.Ticks);
        }
        DB.SetString(COUNT_DOWN_KKEY, builder.ToString());
    }

    public void Load()
    {
        this.m_ServerToLocalInterval = DB.GetInt("ServerTimeToLocalInterval");
        if (DB.HasKey(COUNT_DOWN_KKEY))
        {
            m_countDownEndTimeMap.Clear();
            m_countDownMap.Clear();
            m_countDownTypeMap.Clear();
            // needInit stays true while rebuilding and is cleared at the end. It is also cleared
            // when nothing is stored, so a first Load with empty storage still enables the
            // manager.
            needInit = true;
            string[] data = DB.GetString(COUNT_DOWN_KKEY).Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in data)
            {
                var pair = item.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);
                // Malformed entries, and keys without an underscore, are skipped without error.
                if (pair.Length < 2) { continue; }
                var reKey = pair[0].Split(new string[] { "_" }, System.StringSplitOptions.RemoveEmptyEntries);
                if (reKey.Length >= 2)
                {
                    var key = pair[0];
                    this.m_countDownEndTimeMap.Add(key, new DateTime(pair[1].ToInt64()));
                    // Enum.Parse throws if the second key piece is not a CountDownType name.
                    var theType = (CountDownType)Enum.Parse(typeof(CountDownType), reKey[1]);
                    switch (theType)
                    {
                        case CountDownType.Local:
                            this.m_countDownMap.Add(key, this.m_countDownEndTimeMap[key] - GlobalVars.TimeNow);
                            break;
                        case CountDownType.LocalUTC:
                            this.m_countDownMap.Add(key, this.m_countDownEndTimeMap[key] - GlobalVars.TimeUtcNow);
                            break;
                        case CountDownType.Server:
                            this.m_countDownMap.Add(key, this.m_countDownEndTimeMap[key] - GlobalVars.TimeNow.AddSeconds(this.m_ServerToLocalInterval));
                            break;
                        default:
                            break;
                    }

                    this.m_countDownTypeMap.Add(key, theType);
                }
            }
            this.keys = this.m_countDownMap.Keys.ToList();
        }
        needInit = false;
    }

    public void Update()
    {
        if (needInit)
            return;

        for (int i = 0; i < this.keys.Count; i++)
        {
            string key = this.keys[i];
            // Each remaining span is recalculated from the stored end time rather than
            // decremented, so frame timing cannot make it drift.
            if (this.m_countDownTypeMap[key] == CountDownType.Local)
            {
                this.m_countDownMap[key] = this.m_countDownEndTimeMap[key] - GlobalVars.TimeNow;
            }
            else if (this.m_countDownTypeMap[key] == CountDownType.LocalUTC)
            {
                this.m_countDownMap[key] = this.m_countDownEndTimeMap[key] - GlobalVars.TimeUtcNow;
            }
            else if (this.m_countDownTypeMap[key] == CountDownType.Server)
            {
                //Local + interval = Server
                this.m_countDownMap[key] = this.m_countDownEndTimeMap[key] - GlobalVars.TimeNow.AddSeconds(this.m_ServerToLocalInterval);
            }
        }
    }



    #endregion

    #region Fields
    public enum CountDownType
    {
        Local,
        LocalUTC,
        Server,
    }
    #endregion
}
