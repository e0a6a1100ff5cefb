/*
 * Gates ad pops per platform and ad type by checking overridable limits against persisted history:
 * ConditionMatch compares the virtual settings with the stored last-pop time and daily count, and
 * callers record a shown ad through ReducePopCount and SetPopTime. The base limits allow nearly
 * every pop, so subclasses supply the real values. History lives in DB under keys built from the
 * platform and ad type names.
 */
using System;
using UnityEngine;

public class SDKRule
{
    protected TelviDor.AdPlatform m_sdk;

    public SDKRule()
    {
    }

    public virtual SDKRule Init(TelviDor.AdPlatform sdk)
    {
        return this;
    }

    public virtual void SetMaxPopCount(int maxPopCount)
    {
    }

    public virtual void SetPopTimeSpace(int timeSpace)
    {
    }

    /// <summary>
    /// Checks run in this order and the first failure wins, so a closed ad reports NotOpen even
    /// when other limits are also hit; the stage check is skipped in challenge mode.
    /// </summary>
    public AdsRuleState ConditionMatch(TelviDor.AdType adtype)
    {
        AdsRuleState state;
        if (!this.Open(adtype))
        {
            this.Log("失败! 未开启！");
            state = AdsRuleState.NotOpen;
        }
        else if ((GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge) && (GlobalVars.CurStageNum < this.getOpenStage(adtype)))
        {
            this.Log("失败! 当前" + GlobalVars.CurStageNum + " 未达到指定关卡" + this.getOpenStage(adtype));
            state = AdsRuleState.NotArrivedStage;
        }
        else if ((DateTime.Now - this.lastPopTime(adtype)).TotalSeconds < this.getPopSpace(adtype))
        {
            this.Log("失败! 弹出间隔小于" + this.getPopSpace(adtype) + "秒!");
            state = AdsRuleState.SpaceError;
        }
        else if (this.getPopCount(adtype) >= this.getPopMaxcount(adtype))
        {
            this.Log("失败! 弹出次数为" + this.getPopCount(adtype) + " 全局最大:" + this.getPopMaxcount(adtype));
            state = AdsRuleState.LimitPopCount;
        }
        else
        {
            state = AdsRuleState.Success;
        }

        return state;
    }

    public virtual bool Open(TelviDor.AdType adtype)
    {
        return true;
    }

    private string getKey(TelviDor.AdType adtype)
    {
        return this.m_sdk.ToString() + adtype.ToString();
    }

    protected void Log(string msg)
    {
        Debug.Log("sdk:" + this.m_sdk + " msg:" + msg);
    }

    public DateTime lastPopTime(TelviDor.AdType adtype)
    {
        string key = this.getKey(adtype) + "Time";
        DateTime time = DateTime.MinValue;
        return new DateTime(DB.GetLong(key, time.Ticks));
    }

    public virtual int getPopMaxcount(TelviDor.AdType adtype)
    {
        // 999999, so the base count limit is practically never reached.
        return 0x000f423f;
    }

    public virtual int getPopSpace(TelviDor.AdType adtype)
    {
        return 0;
    }

    public virtual int getOpenStage(TelviDor.AdType adtype)
    {
        return 0;
    }

    public int getPopCount(TelviDor.AdType adtype)
    {
        // Compares calendar dates, not elapsed hours: a pop at 23:50 yesterday and a check at
        // 00:10 today differ by one day and clear the count.
        if ((DateTime.Now.Date - this.lastPopTime(adtype).Date).TotalDays >= 1.0)
        {
            DB.SetInt(this.getKey(adtype) + "PopCount", 0);
        }
        return DB.GetInt(this.getKey(adtype) + "PopCount", 0);
    }

    /// <summary>
    /// Despite its name this increments the stored count, stopping at getPopMaxcount; the day check
    /// reads the stored pop time, so this needs to run before SetPopTime or a new day's first pop
    /// keeps the old count.
    /// </summary>
    public void ReducePopCount(TelviDor.AdType adtype)
    {
        if ((DateTime.Now.Date - this.lastPopTime(adtype).Date).TotalDays >= 1.0)
        {
            DB.SetInt(this.getKey(adtype) + "PopCount", 0);
        }
        int popCount = this.getPopCount(adtype);
        if (popCount < this.getPopMaxcount(adtype))
        {
            DB.SetInt(this.getKey(adtype) + "PopCount", ++popCount);
        }
        this.Log("已弹出" + popCount + "次!");
    }

    public void SetPopTime(TelviDor.AdType adtype)
    {
        DB.SetLong(this.getKey(adtype) + "Time", DateTime.Now.Ticks);
    }

    public virtual void Dump()
    {
        this.Log("Dump Base");
    }
}
